/*
 * xUnit tests that run SamplePlan from the test's base directory, both locally through
 * ProdGraphLoad and remotely through ProductServer.exe under mono. A server started by Fetch is
 * kept in Server and killed by Dispose, which xUnit calls after each test on its own class
 * instance. The expected figures come from 100 paid yearly at 5 percent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Library;
using Xunit;

namespace PGen_BaseDLL.Tests
{
    public class ProdGraphLoadTests : IDisposable
    {
        /// <summary>
        /// Exactly one trailing slash, since file names are appended to it directly.
        /// </summary>
        private string Dir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";
        private Process Server;

        private Packet Inputs(string a_years)
        {
            Packet TheIn;

            TheIn = new Packet();
            TheIn["Payment"] = "100";
            TheIn["Rate"] = "5";
            TheIn["Years"] = a_years;
            return TheIn;
        }

        private Graph Fetch(string a_key)
        {
            TcpListener ThePort;
            string TheUrl;
            Graph TheGraph;

            // Port 0 lets the system pick a free loopback port, and the listener is stopped again
            // so the server can bind that port.
            ThePort = new TcpListener(IPAddress.Loopback, 0);
            ThePort.Start();
            TheUrl = "http://127.0.0.1:" + ((IPEndPoint)ThePort.LocalEndpoint).Port + "/";
            ThePort.Stop();
            Server = Process.Start(new ProcessStartInfo("mono", "ProductServer.exe " + TheUrl + " " + Dir + " gate key") { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the server prints its "Listening on" line, which it does only after
            // starting its listener, so the request cannot arrive too early.
            Server.StandardOutput.ReadLine();
            TheGraph = new Graph();
            ProdGraphLoad.Service(new Form(), new ProxySetup(), TheUrl, 10000, "gate", a_key, "SamplePlan", new Packet(), Inputs("3"), new Packet(), new Packet(), TheGraph);
            return TheGraph;
        }

        public void Dispose()
        {
            if (Server != null)
            {
                Server.Kill();
            }
        }

        [Fact]
        public void GetInfoXMLGivesThePlugInsInfo()
        {
            // Info markup comes without a Data root, in the order SamplePlan's constructor sets
            // it.
            Assert.Equal("<VNum Data=\"1.0\" />\r\n<Comment Data=\"Sample savings plan\" />\r\n<Inputs Data=\"Payment Rate Years\" />\r\n", ProdGraphLoad.GetInfoXML(Dir, "SamplePlan"));
        }

        [Fact]
        public void GetInfoOfAMissingFileThrows()
        {
            // Expects a load failure for a plug-in name with no file in Dir.
            Assert.StartsWith("ProdGraphLoad.GetInfo - Cannot load file", Assert.Throws<Exception>(() => ProdGraphLoad.GetInfo(Dir, "NoPlan")).Message);
        }

        [Fact]
        public void InvokeFillsTheGraphAndOut()
        {
            Packet TheOut = new Packet();
            Graph TheGraph = new Graph();

            ProdGraphLoad.Invoke(Dir, "SamplePlan", new ProdProfile(), new Packet(), Inputs("3"), TheOut, new Packet(), TheGraph);
            // Year3 is (215.25 + 100) * 1.05 = 331.0125, printed as 331.01.
            Assert.Equal("<Data>\r\n<Year1 Data=\"105.00\" />\r\n<Year2 Data=\"215.25\" />\r\n<Year3 Data=\"331.01\" />\r\n</Data>\r\n", TheGraph.MarkupOut(true));
            Assert.Equal("331.01", TheOut["Total"]);
        }

        [Fact]
        public void InvokeReportsAnErrorInThePlugIn()
        {
            // An empty Years makes int.Parse throw inside DoGraph, and Invoke reports it with the
            // class name, Comment and VNum.
            Exception TheError = Assert.Throws<Exception>(() => ProdGraphLoad.Invoke(Dir, "SamplePlan", new ProdProfile(), new Packet(), Inputs(string.Empty), new Packet(), new Packet(), new Graph()));
            Assert.StartsWith("ProdGraphLoad.Invoke - Error in class \"SamplePlan\" (Sample savings plan Version 1.0) {", TheError.Message);
        }

        [Fact]
        public void GraphFileInReadsBackAnEscapedValue()
        {
            Graph TheGraph = new Graph();
            string TheFile = Path.GetTempFileName();

            // Holds characters that MarkupOut has to escape.
            TheGraph["Note"] = "a <b> & \"c\"";
            File.WriteAllText(TheFile, TheGraph.MarkupOut(true));
            TheGraph = new Graph();
            TheGraph.FileIn(TheFile);
            File.Delete(TheFile);
            Assert.Equal("a <b> & \"c\"", TheGraph["Note"]);
        }

        [Fact]
        public void ServiceFetchesTheGraphFromTheServer()
        {
            Assert.Equal("<Data>\r\n<Year1 Data=\"105.00\" />\r\n<Year2 Data=\"215.25\" />\r\n<Year3 Data=\"331.01\" />\r\n</Data>\r\n", Fetch("key").MarkupOut(true));
        }

        [Fact]
        public void ServiceWithAWrongKeyThrowsTheRefusal()
        {
            // The server was started with key "key", so a check made with "wrong" fails there, and
            // its Error message comes back prefixed by Service.
            Assert.Equal("ProdGraphLoad.Service - ProductServer.Answer - Check does not match the data", Assert.Throws<Exception>(() => Fetch("wrong")).Message);
        }
    }
}
