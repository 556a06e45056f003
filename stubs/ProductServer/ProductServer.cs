// Stand-in for the product server, which cannot be had: an HttpListener program that checks a request's gate,
// key and command, runs the asked plug-in through ProdGraphLoad.Invoke and answers with its graph file.
// mono ProductServer.exe <prefix such as http://127.0.0.1:PORT/> <plug-in folder ending in /> <gate> <key>
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml;
using Library;

namespace ProductServer
{
    public class ProductServer
    {
        public static void Main(string[] a_args)
        {
            HttpListener TheListener;
            HttpListenerContext TheContext;
            NameValueCollection TheFields;
            string TheReply;
            byte[] TheBytes;

            TheListener = new HttpListener();
            TheListener.Prefixes.Add(a_args[0]);
            TheListener.Start();
            Console.WriteLine("Listening on " + a_args[0]);
            while (true)
            {
                TheContext = TheListener.GetContext();
                TheFields = HttpUtility.ParseQueryString(new StreamReader(TheContext.Request.InputStream, Encoding.UTF8).ReadToEnd());
                try
                {
                    TheReply = "<Data><File>" + Convert.ToBase64String(Encoding.UTF8.GetBytes(Answer(TheFields["Data"], TheFields["Check"], a_args[1], a_args[2], a_args[3]))) + "</File></Data>";
                }
                catch (Exception e)
                {
                    TheReply = "<Data><Error Data=\"" + SecurityElement.Escape(e.Message) + "\" /></Data>";
                }
                TheBytes = Encoding.UTF8.GetBytes(TheReply);
                TheContext.Response.ContentType = "text/xml; charset=utf-8";
                TheContext.Response.OutputStream.Write(TheBytes, 0, TheBytes.Length);
                TheContext.Response.Close();
            }
        }

        private static string Answer(string a_data, string a_check, string a_dir, string a_gate, string a_key)
        {
            XmlElement TheData;
            XmlElement TheParameter;
            XmlDocument TheDocument;
            Graph TheGraph;

            TheDocument = new XmlDocument();
            TheDocument.LoadXml(a_data);
            TheData = TheDocument["Data"];
            if (TheData["Gate"].GetAttribute("Data") != a_gate)
            {
                throw new Exception("ProductServer.Answer - Unknown gate \"" + TheData["Gate"].GetAttribute("Data") + "\"");
            }
            if (Convert.ToBase64String(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(a_data + a_key))) != a_check)
            {
                throw new Exception("ProductServer.Answer - Check does not match the data");
            }
            if (TheData["Service"].GetAttribute("Data") != "Product" || TheData["Command"].GetAttribute("Data") != "ObjectGraph")
            {
                throw new Exception("ProductServer.Answer - Unknown command");
            }
            TheParameter = TheData["Parameter"];
            TheGraph = new Graph();
            ProdGraphLoad.Invoke(a_dir, TheParameter["Product"].GetAttribute("Data"), new ProdProfile(), Values(TheParameter["Personal"]), Values(TheParameter["In"]), Values(TheParameter["Out"]), Values(TheParameter["Option"]), TheGraph);
            return TheGraph.MarkupOut(true);
        }

        private static Packet Values(XmlElement a_element)
        {
            Packet ThePacket;

            ThePacket = new Packet();
            foreach (XmlNode TheNode in a_element.ChildNodes)
            {
                if (TheNode.NodeType == XmlNodeType.Element)
                {
                    ThePacket[TheNode.Name] = ((XmlElement)TheNode).GetAttribute("Data");
                }
            }
            return ThePacket;
        }
    }
}
