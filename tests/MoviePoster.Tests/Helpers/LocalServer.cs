using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MoviePoster.Tests.Helpers
{
    /// <summary>
    /// A local HTTP server on 127.0.0.1 that answers from a table of path (with query) to body and
    /// records every request it gets. Unknown paths answer 404.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly ConcurrentDictionary<string, string> Answers = new ConcurrentDictionary<string, string>();
        public readonly List<string> Requests = new List<string>();
        public Func<HttpListenerRequest, string> Handler;
        public int Port { get; }
        public string BaseUrl => "http://127.0.0.1:" + Port + "/";

        public LocalServer()
        {
            Port = FreePort();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; }
                string key = ctx.Request.RawUrl;
                lock (Requests) Requests.Add(key);
                string body = Handler != null ? Handler(ctx.Request) : null;
                if (body == null) Answers.TryGetValue(key, out body);
                if (body == null) ctx.Response.StatusCode = 404;
                byte[] bytes = Encoding.UTF8.GetBytes(body ?? "not found");
                try
                {
                    ctx.Response.ContentLength64 = bytes.Length;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
                catch { }
            }
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch { }
        }
    }

    /// <summary>
    /// Routes requests that the code makes to a fixed web address (http or https) to a local
    /// server, through WebRequest.RegisterPrefix: the path and query are kept, scheme, host and
    /// port are replaced. Each prefix is registered once per process; tests set its target.
    /// </summary>
    public static class Redirect
    {
        static readonly ConcurrentDictionary<string, string> targets = new ConcurrentDictionary<string, string>();

        public static void To(string prefix, LocalServer server)
        {
            bool isNew = !targets.ContainsKey(prefix);
            targets[prefix] = server.BaseUrl;
            if (isNew) WebRequest.RegisterPrefix(prefix, new Creator(prefix));
        }

        sealed class Creator : IWebRequestCreate
        {
            readonly string prefix;
            public Creator(string prefix) { this.prefix = prefix; }
            public WebRequest Create(Uri uri)
            {
                var local = new Uri(new Uri(targets[prefix]), uri.PathAndQuery);
                return WebRequest.CreateDefault(local);
            }
        }
    }
}
