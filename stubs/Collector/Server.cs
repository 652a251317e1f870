// Stands in for the servers AppAllianceSDK and the Google Analytics SDK post to. It takes requests
// sent to it as an HTTP proxy, prints one line each (method, full URL, body) and answers 400 to a
// JSON body that does not parse, else 200.
using System;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Threading;

namespace Collector
{
    public static class Server
    {
        public static HttpListener Start(int port, Action<string> received)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://+:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true) Answer(listener.GetContext(), received);
                }
                catch (HttpListenerException) { } // stopped
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Answer(HttpListenerContext context, Action<string> received)
        {
            HttpListenerRequest request = context.Request;
            string body = new StreamReader(request.InputStream).ReadToEnd().Trim();
            received(request.HttpMethod + " " + request.RawUrl + " " + body);
            bool json = (request.ContentType ?? "").StartsWith("application/json");
            context.Response.StatusCode = json && !IsJson(body) ? 400 : 200;
            context.Response.Close();
        }

        private static bool IsJson(string body)
        {
            try
            {
                JsonDocument.Parse(body).Dispose();
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8123;
            Start(port, Console.WriteLine);
            Console.WriteLine("Collector listening on port " + port + "; stop it with Ctrl+C.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
