// Working replacement of the outside library MediaBrowser.Model (the MediaBrowser/Emby data
// model): the logger contract and the events of the client.
using System;

namespace MediaBrowser.Model.Logging
{
    public interface ILogger
    {
        void Debug(string message);
        void Error(string message);
    }

    /// <summary>A logger that drops every line.</summary>
    public class NullLogger : ILogger
    {
        public void Debug(string message) { }
        public void Error(string message) { }
    }
}

namespace MediaBrowser.Model.Events
{
    public class GenericEventArgs<T> : EventArgs
    {
        public T Argument { get; set; }

        public GenericEventArgs(T argument)
        {
            Argument = argument;
        }
    }
}

namespace MediaBrowser.Model.ApiClient
{
    public enum RemoteLogoutReason
    {
        /// <summary>The server refused the access token.</summary>
        Unauthorized
    }
}
