/*
 * Starts from WebRequest.DefaultWebProxy and hands that proxy to each ManagerObj it creates.
 */
using System.Net;

namespace Library
{
    public class ProxySetup
    {
        public IWebProxy Proxy;

        public ProxySetup()
        {
            Proxy = WebRequest.DefaultWebProxy;
        }

        public ManagerObj GetManager()
        {
            return new ManagerObj(Proxy);
        }
    }
}
