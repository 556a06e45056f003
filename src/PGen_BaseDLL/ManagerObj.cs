/*
 * Sends one form-encoded POST of Data and Check to Url through the proxy given at construction,
 * and returns the reply body decoded as UTF-8. The caller sets Url, Timeout (in milliseconds, as
 * HttpWebRequest takes it) and the optional Parent beforehand. While the call runs, Parent shows a
 * wait cursor, which finally restores even when the request throws; errors otherwise propagate to
 * the caller.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace Library
{
    public class ManagerObj
    {
        public Form Parent;
        public string Url;
        public int Timeout;
        private IWebProxy Proxy;

        public ManagerObj(IWebProxy a_proxy)
        {
            Proxy = a_proxy;
        }

        public string Service(string a_data, string a_check)
        {
            HttpWebRequest TheRequest;
            byte[] TheBody;
            Stream TheStream;
            StreamReader TheReader;
            string TheAnswer;

            // EscapeDataString keeps & and = inside values from splitting fields, so "a&b" is sent
            // as "a%26b".
            TheBody = Encoding.UTF8.GetBytes("Data=" + Uri.EscapeDataString(a_data) + "&Check=" + Uri.EscapeDataString(a_check));
            if (Parent != null)
            {
                Parent.Cursor = Cursors.WaitCursor;
            }
            try
            {
                TheRequest = (HttpWebRequest)WebRequest.Create(Url);
                TheRequest.Method = "POST";
                TheRequest.ContentType = "application/x-www-form-urlencoded";
                TheRequest.Timeout = Timeout;
                TheRequest.Proxy = Proxy;
                // The length is the byte count of the encoded body.
                TheRequest.ContentLength = TheBody.Length;
                TheStream = TheRequest.GetRequestStream();
                TheStream.Write(TheBody, 0, TheBody.Length);
                TheStream.Close();
                TheReader = new StreamReader(TheRequest.GetResponse().GetResponseStream(), Encoding.UTF8);
                TheAnswer = TheReader.ReadToEnd();
                TheReader.Close();
            }
            finally
            {
                if (Parent != null)
                {
                    Parent.Cursor = Cursors.Default;
                }
            }
            return TheAnswer;
        }
    }
}
