/*
 * Command-line demo: prints SamplePlan's info from plug-in folder a_args[0], runs the plan locally
 * on Payment, Rate and Years from a_args[1] to a_args[3], and prints the graph and the outputs.
 * Given more arguments, it then asks the server at a_args[4] (gate a_args[5], key a_args[6]) for
 * the same graph. Any exception stops the run and prints only its message.
 */
using System;
using System.Windows.Forms;
using Library;

namespace Demo
{
    public class Demo
    {
        public static void Main(string[] a_args)
        {
            Packet TheIn;
            Packet TheOut;
            Graph TheGraph;

            try
            {
                Console.Write(ProdGraphLoad.GetInfoXML(a_args[0], "SamplePlan"));
                TheIn = new Packet();
                TheIn["Payment"] = a_args[1];
                TheIn["Rate"] = a_args[2];
                TheIn["Years"] = a_args[3];
                TheOut = new Packet();
                TheGraph = new Graph();
                ProdGraphLoad.Invoke(a_args[0], "SamplePlan", new ProdProfile(), new Packet(), TheIn, TheOut, new Packet(), TheGraph);
                Console.Write(TheGraph.MarkupOut(true));
                // Outputs print without a Data root.
                Console.Write(TheOut.MarkupOut(false));
                if (a_args.Length > 4)
                {
                    TheGraph = new Graph();
                    ProdGraphLoad.Service((Form)null, new ProxySetup(), a_args[4], 10000, a_args[5], a_args[6], "SamplePlan", new Packet(), TheIn, new Packet(), new Packet(), TheGraph);
                    Console.Write(TheGraph.MarkupOut(true));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
