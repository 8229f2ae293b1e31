// A working replacement of the outside library HttpServer: the request, the buffered response and
// the context a module gets.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using HttpServer.Headers;

namespace HttpServer
{
    public class RequestContext
    {
        public RequestContext(Request request, Response response, HttpClientContext httpContext)
        {
            Request = request;
            Response = response;
            HttpContext = httpContext;
        }

        public Request Request { get; private set; }
        public Response Response { get; private set; }
        public HttpClientContext HttpContext { get; private set; }
    }

    /// <summary>The connection a request came in on.</summary>
    public class HttpClientContext
    {
        public HttpClientContext(Stream stream, Request request)
        {
            Stream = stream;
            Request = request;
        }

        public Stream Stream { get; private set; }
        public Request Request { get; private set; }
    }

    public class Request
    {
        internal readonly NameValueCollection Headers = new NameValueCollection(StringComparer.OrdinalIgnoreCase);

        public string Method { get; internal set; }

        /// <summary>OriginalString is "http://" + Host + the request target as sent: path and query undecoded.</summary>
        public Uri Uri { get; internal set; }

        /// <summary>The raw body (a MemoryStream at position 0, empty when none was sent).</summary>
        public Stream Body { get; internal set; }
    }

    /// <summary>A response buffered in Body and sent with its Content-Length once the module is done.</summary>
    public class Response
    {
        public HttpStatusCode Status { get; set; } = HttpStatusCode.OK;

        /// <summary>The reason phrase; when empty, the standard one for Status is sent.</summary>
        public string Reason { get; set; } = "";

        public ConnectionHeader Connection { get; } = new ConnectionHeader();

        public ContentTypeHeader ContentType { get; set; } = new ContentTypeHeader("text/html; charset=utf-8");

        public HeaderCollection Headers { get; } = new HeaderCollection();

        public Stream Body { get; internal set; } = new MemoryStream();

        public void Add(IHeader header)
        {
            Headers.Add(header);
        }
    }
}
