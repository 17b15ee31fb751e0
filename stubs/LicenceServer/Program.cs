// Stand-in for the activation and validation web server (the licence server). It grants nothing:
// every request gets a refusal, never an ACTIVATION= or VALIDATION= answer.
// Start: mono LicenceServer.exe <port>   (listens on 127.0.0.1 until stopped)
using System;
using System.Net;
using System.Text;

namespace LicenceServer
{
    public static class Program
    {
        public const string Refusal = "REFUSED: this licence server grants no key";

        public static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", int.Parse(args[0])));
            listener.Start();
            Console.WriteLine("Licence server refusing on 127.0.0.1:{0}", args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                byte[] reply = Encoding.UTF8.GetBytes(Refusal);
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }
    }
}
