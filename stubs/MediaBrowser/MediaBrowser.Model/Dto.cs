// Working replacement of the outside library MediaBrowser.Model (the MediaBrowser/Emby data
// model): the items, sessions and server information the server sends as JSON, read by name.
using System.Collections.Generic;
using MediaBrowser.Model.Entities;

namespace MediaBrowser.Model.Dto
{
    public class BaseItemDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>The item kind, for example "Movie" or "Episode".</summary>
        public string Type { get; set; }
        public string OfficialRating { get; set; }
        /// <summary>For example "16:9".</summary>
        public string AspectRatio { get; set; }
        /// <summary>Outside ids by provider, for example "Imdb" and "Tmdb".</summary>
        public Dictionary<string, string> ProviderIds { get; set; }
        public List<MediaStream> MediaStreams { get; set; }
        /// <summary>One tag per backdrop image of the item.</summary>
        public List<string> BackdropImageTags { get; set; }
    }

    /// <summary>Scaling and format asked of the server for an image address; unset parts are left out.</summary>
    public class ImageOptions
    {
        public int? Height { get; set; }
        public Drawing.ImageFormat? Format { get; set; }
        public bool? CropWhitespace { get; set; }
    }
}

namespace MediaBrowser.Model.Entities
{
    /// <summary>The server's stream kinds that the plug-in reads.</summary>
    public enum MediaStreamType { Audio, Video }

    public class MediaStream
    {
        public MediaStreamType Type { get; set; }
        public string Codec { get; set; }
        public int? Channels { get; set; }
        public int? Height { get; set; }
        public string AspectRatio { get; set; }
    }
}

namespace MediaBrowser.Model.Drawing
{
    public enum ImageFormat { Jpg }
}

namespace MediaBrowser.Model.Session
{
    public class SessionInfoDto
    {
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string UserId { get; set; }
        /// <summary>The client program's name.</summary>
        public string Client { get; set; }
        /// <summary>Null while nothing plays.</summary>
        public BaseItemInfo NowPlayingItem { get; set; }
        public PlayerStateInfo PlayState { get; set; }
    }

    public class BaseItemInfo
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public long? RunTimeTicks { get; set; }
    }

    public class PlayerStateInfo
    {
        public bool IsPaused { get; set; }
        public long? PositionTicks { get; set; }
    }

    /// <summary>What a client can play and where it takes messages.</summary>
    public class ClientCapabilities
    {
        public Dlna.DeviceProfile DeviceProfile { get; set; }
        public string MessageCallbackUrl { get; set; }
        public List<string> PlayableMediaTypes { get; set; }
    }
}

namespace MediaBrowser.Model.Dlna
{
    public class DeviceProfile
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string FriendlyName { get; set; }
        public string Manufacturer { get; set; }
        public string UserId { get; set; }
    }
}

namespace MediaBrowser.Model.Querying
{
    /// <summary>Filters the session list; an empty or null value filters nothing.</summary>
    public class SessionQuery
    {
        public string ControllableByUserId { get; set; }
    }
}

namespace MediaBrowser.Model.System
{
    public class SystemInfo
    {
        public string Version { get; set; }
        public string ServerName { get; set; }
    }
}
