/*
 * Minimal HTTP server over HttpListener that answers each request with the string returned by a
 * caller-supplied function. The constructor checks platform support, the prefixes and the
 * function, registers the prefixes and starts listening; any failure there is logged, not thrown,
 * and leaves a listener that is not listening. Run starts a thread-pool loop that accepts requests
 * while the listener listens, and Stop ends it.
 */
using System;
using System.Windows;
using System.Text;
using System.Net;
using System.Threading;

namespace MoviePoster
{
    class WebServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<HttpListenerRequest, string> _responderMethod;

        /// <summary>
        /// A null or empty prefix array or a null method throws inside the try and is only logged.
        /// </summary>
        public WebServer(string[] prefixes, Func<HttpListenerRequest, string> method)
        {
            try
            {
                if (!HttpListener.IsSupported)
                    throw new NotSupportedException("Needs Windows XP SP2, Server 2003 or later.");

                // URI prefixes are required, for example 
                // "http://localhost:8080/index/".
                if (prefixes == null || prefixes.Length == 0)
                    throw new ArgumentException("prefixes");

                // A responder method is required
                if (method == null)
                    throw new ArgumentException("method");
                foreach (string s in prefixes)
                    _listener.Prefixes.Add(s);

                _responderMethod = method;
                _listener.Start();

            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("HttpListener Error " + ex.Message);
            }
        }

        public WebServer(Func<HttpListenerRequest, string> method, params string[] prefixes)
            : this(prefixes, method)
        { }

        public void Run()
        {
            ThreadPool.QueueUserWorkItem((o) =>
            {
                Console.WriteLine("Webserver running...");
                try
                {
                    while (_listener.IsListening)
                    {
                        // GetContext is evaluated as the argument, so the loop thread blocks there
                        // until a request arrives and each request then runs on its own pool work
                        // item; once Stop closes the listener, the blocked call throws and the
                        // outer catch ends the loop.
                        ThreadPool.QueueUserWorkItem((c) =>
                        {
                            var ctx = c as HttpListenerContext;
                            try
                            {

                                string rstr = _responderMethod(ctx.Request);
                                
                                byte[] buf = Encoding.UTF8.GetBytes(rstr);
                                // Length is the UTF-8 byte count, not the character count; "é" is
                                // 2 bytes.
                                ctx.Response.ContentLength64 = buf.Length;
                                ctx.Response.OutputStream.Write(buf, 0, buf.Length);
                            }
                            catch { } // suppress any exceptions
                            finally
                            {
                                // always close the stream
                                ctx.Response.OutputStream.Close();
                            }
                        }, _listener.GetContext());
                    }
                }
                catch { } // suppress any exceptions
            });
        }

        public void Stop()
        {
            _listener.Stop();
            _listener.Close();
        }



    }
}
