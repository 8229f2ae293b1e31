// A working replacement of the outside library HttpServer: a small HTTP/1.1 server on a
// TcpListener that runs the added modules in order for each request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using HttpServer.Modules;

namespace HttpServer
{
    public enum ProcessingResult { Continue, SendResponse, Abort }

    /// <summary>
    /// Runs the modules in the order they were added until one does not return Continue; the
    /// buffered response is then sent (Abort sends it too). 404 when every module continues, 500
    /// when one throws. Each connection is served on its own thread and closed after one response.
    /// </summary>
    public class Server
    {
        private readonly List<IModule> modules = new List<IModule>();
        private readonly List<HttpListener> listeners = new List<HttpListener>();
        /// <summary>Set by the program; bodies of any length are read.</summary>
        public long MaxContentSize { get; set; }
        public bool _isStarted;

        public void Add(IModule module) { modules.Add(module); }

        public void Add(BodyDecoders.MultiPartDecoder decoder) { }

        public void Add(HttpListener listener) { listeners.Add(listener); }

        /// <summary>Binds every listener and returns at once; connections are accepted in the background.</summary>
        public bool Start(int backlog)
        {
            foreach (HttpListener listener in listeners)
                listener.Start(backlog, this);
            _isStarted = listeners.Count > 0;
            return _isStarted;
        }

        /// <summary>Stops accepting connections; requests already being served finish either way.</summary>
        public void Stop(bool graceful)
        {
            foreach (HttpListener listener in listeners)
                listener.Stop();
            _isStarted = false;
        }

        internal void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    client.ReceiveTimeout = 60000;
                    NetworkStream stream = client.GetStream();
                    Stream input = new BufferedStream(stream);
                    string line = ReadLine(input);
                    if (line == null)
                        return;
                    Request request = new Request();
                    Response response = new Response();
                    string[] parts = line.Split(' ');
                    while ((line = ReadLine(input)) != null && line != "")
                    {
                        int colon = line.IndexOf(':');
                        if (colon > 0)
                            request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                    if (line == null)
                        return;
                    long length;
                    long.TryParse(request.Headers["Content-Length"], out length);
                    request.Method = parts[0];
                    string host = request.Headers["Host"] ?? client.Client.LocalEndPoint.ToString();
                    request.Uri = new Uri(parts[1].StartsWith("/") ? "http://" + host + parts[1] : parts[1]);
                    byte[] body = new byte[length];
                    for (int read = 0, n; read < length; read += n)
                        if ((n = input.Read(body, read, (int)Math.Min(length - read, 65536))) <= 0)
                            return;
                    request.Body = new MemoryStream(body, 0, body.Length, true, true);

                    response = Process(new RequestContext(request, response, new HttpClientContext(stream, request)));
                    Send(stream, response);
                }
                catch (Exception) { }
            }
        }

        private Response Process(RequestContext context)
        {
            try
            {
                foreach (IModule module in modules)
                    if (module.Process(context) != ProcessingResult.Continue)
                        return context.Response;
                return Error(HttpStatusCode.NotFound);
            }
            catch (Exception ex)
            {
                Console.WriteLine("HttpServer: " + ex.Message);
                return Error(HttpStatusCode.InternalServerError);
            }
        }

        private static Response Error(HttpStatusCode status)
        {
            Response response = new Response();
            response.Status = status;
            byte[] text = Encoding.UTF8.GetBytes((int)status + " " + Reason(status));
            response.Body.Write(text, 0, text.Length);
            return response;
        }

        private static string Reason(HttpStatusCode status)
        {
            return Regex.Replace(status.ToString(), "(?<=[a-z])(?=[A-Z])", " ");
        }

        private static void Send(Stream stream, Response response)
        {
            using (Stream body = response.Body)
            {
                StringBuilder head = new StringBuilder();
                head.Append("HTTP/1.1 ").Append((int)response.Status).Append(' ')
                    .Append(String.IsNullOrEmpty(response.Reason) ? Reason(response.Status) : response.Reason).Append("\r\n");
                head.Append("Content-Type: ").Append(response.ContentType.HeaderValue).Append("\r\n");
                head.Append("Content-Length: ").Append(body.Length).Append("\r\n");
                head.Append("Connection: close\r\n");
                head.Append(response.Headers).Append("\r\n");
                Write(stream, head.ToString());
                body.Position = 0;
                body.CopyTo(stream);
                stream.Flush();
            }
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>One line without its CR LF; null when the connection ends first.</summary>
        private static string ReadLine(Stream input)
        {
            List<byte> bytes = new List<byte>();
            int b;
            while ((b = input.ReadByte()) != '\n')
            {
                if (b < 0)
                    return null;
                bytes.Add((byte)b);
            }
            if (bytes.Count > 0 && bytes[bytes.Count - 1] == '\r')
                bytes.RemoveAt(bytes.Count - 1);
            return Encoding.UTF8.GetString(bytes.ToArray());
        }
    }

    /// <summary>A listening socket on one address and port.</summary>
    public class HttpListener
    {
        private readonly IPAddress address;
        private readonly int port;
        private TcpListener listener;

        private HttpListener(IPAddress address, int port)
        {
            this.address = address;
            this.port = port;
        }

        public static HttpListener Create(IPAddress address, int port)
        {
            return new HttpListener(address, port);
        }

        internal void Start(int backlog, Server server)
        {
            TcpListener tcp = new TcpListener(address, port);
            tcp.Start(backlog);
            listener = tcp;
            Thread accept = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = tcp.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    Thread worker = new Thread(() => server.Serve(client));
                    worker.IsBackground = true;
                    worker.Start();
                }
            });
            accept.IsBackground = true;
            accept.Start();
        }

        internal void Stop()
        {
            if (listener != null)
                listener.Stop();
            listener = null;
        }
    }
}
