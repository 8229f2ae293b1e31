// Working replacement of the outside library MediaBrowser.ApiInteraction (the MediaBrowser/Emby
// REST client): the client's own device, the server locator and the cryptography provider the
// client is built with.
namespace MediaBrowser.ApiInteraction
{
    /// <summary>The device this client runs on, as the server lists it.</summary>
    public class Device
    {
        public string DeviceName { get; set; }
        public string DeviceId { get; set; }
    }

    /// <summary>Made by callers that name the server address themselves; it finds nothing on its own.</summary>
    public class ServerLocator
    {
    }
}

namespace MediaBrowser.ApiInteraction.Cryptography
{
    /// <summary>Handed to the client; only a password sign-in would use it, and this client signs in with an access token.</summary>
    public class CryptographyProvider
    {
    }
}
