// A working replacement of the outside library HttpServer: the response headers.
using System;
using System.Collections.Generic;
using System.Text;

namespace HttpServer.Headers
{
    public interface IHeader
    {
        string Name { get; }
        string HeaderValue { get; }
    }

    public class StringHeader : IHeader
    {
        public StringHeader(string name, string value)
        {
            Name = name;
            HeaderValue = value;
        }

        public string Name { get; private set; }
        public string HeaderValue { get; private set; }
    }

    public class ContentTypeHeader : IHeader
    {
        public ContentTypeHeader(string value)
        {
            HeaderValue = value;
        }

        public string Name { get { return "Content-Type"; } }
        public string HeaderValue { get; private set; }
    }

    public enum ConnectionType { Close, KeepAlive }

    /// <summary>The server closes the connection after each response, whatever Type says.</summary>
    public class ConnectionHeader
    {
        public ConnectionType Type { get; set; }
    }

    /// <summary>Headers by name; adding a name again replaces the earlier value.</summary>
    public class HeaderCollection
    {
        private readonly List<IHeader> headers = new List<IHeader>();

        public void Add(IHeader header)
        {
            headers.RemoveAll(h => String.Equals(h.Name, header.Name, StringComparison.OrdinalIgnoreCase));
            headers.Add(header);
        }

        /// <summary>"Name: value" lines, each ended by CR LF.</summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            foreach (IHeader header in headers)
                text.Append(header.Name).Append(": ").Append(header.HeaderValue).Append("\r\n");
            return text.ToString();
        }
    }
}
