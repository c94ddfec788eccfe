// A stand-in for the licence server Eel activates against. It always refuses: every key, on
// activate, validate and deactivate, gets a refusal in the server's JSON shape. Started by hand.
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace LicenceStandIn
{
    public sealed class RefusingLicenceServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>Listens at the prefix, such as http://127.0.0.1:8765/v1/licenses/.</summary>
        public RefusingLicenceServer(string prefix)
        {
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                Answer(context);
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            string endpoint = context.Request.Url.AbsolutePath.TrimEnd('/');
            endpoint = endpoint.Substring(endpoint.LastIndexOf('/') + 1);
            string flag = endpoint == "activate" ? "activated" : endpoint == "validate" ? "valid" : endpoint == "deactivate" ? "deactivated" : null;
            string body = flag == null
                ? "{\"error\":\"not found\"}"
                : "{\"" + flag + "\":false,\"error\":\"license_key not found\",\"license_key\":null,\"instance\":null,\"meta\":null}";
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = 404;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }

        private static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8765/v1/licenses/";
            using (new RefusingLicenceServer(prefix))
            {
                Console.WriteLine("Refusing every licence key at " + prefix + " until stopped with Ctrl+C.");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
