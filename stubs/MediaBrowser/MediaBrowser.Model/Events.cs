// Working replacement of the outside library MediaBrowser.Model (the MediaBrowser/Emby data
// model): the logger contract and the events of the client.
using System;

namespace MediaBrowser.Model.Logging
{
    /// <summary>The client writes no log, so the logger has no members.</summary>
    public interface ILogger
    {
    }

    public class NullLogger : ILogger
    {
    }
}

namespace MediaBrowser.Model.Events
{
    /// <summary>The handler does not read the argument, so it is not kept.</summary>
    public class GenericEventArgs<T> : EventArgs
    {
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
