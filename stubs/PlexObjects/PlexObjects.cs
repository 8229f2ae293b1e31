// The outside data classes of JimBobBennett.RestAndRelaxForPlex.PlexObjects (replacement): the
// Plex media items and their parts, streams, ids, roles and server connection, with the members
// the plug-in reads.
using System.Collections.Generic;

namespace JimBobBennett.RestAndRelaxForPlex.PlexObjects
{
    public enum StreamType { Video = 1, Audio = 2 }

    public class Video
    {
        /// <summary>"movie" or "episode".</summary>
        public string Type { get; set; }
        public string Title { get; set; }
        public string Tagline { get; set; }
        public string Summary { get; set; }
        public string contentRating { get; set; }
        public string Studio { get; set; }
        public int Year { get; set; }
        public long Duration { get; set; }
        public double rating { get; set; }
        /// <summary>Server-relative path of the fanart.</summary>
        public string Art { get; set; }
        /// <summary>Server-relative path of the poster.</summary>
        public string VideoImageSource { get; set; }
        /// <summary>Base address of the server the item came from.</summary>
        public string ConnectionUri { get; set; }
        public Media Media { get; set; }
        public ExternalIds ExternalIds { get; set; }
        public List<Role> Roles { get; set; }
        public PlexServerConnection PlexServerConnection { get; set; }
    }

    public class Track
    {
        public string Artist { get; set; }
        public string Title { get; set; }
        public string Summary { get; set; }
        public int Year { get; set; }
        public long Duration { get; set; }
        public string VideoImageSource { get; set; }
        public string ConnectionUri { get; set; }
        public Media Media { get; set; }
        public PlexServerConnection PlexServerConnection { get; set; }
    }

    public class Media
    {
        public string videoResolution { get; set; }
        public List<Part> Parts { get; set; }
    }

    public class Part
    {
        public List<Stream> Streams { get; set; }
    }

    public class Stream
    {
        public StreamType StreamType { get; set; }
        /// <summary>Set only on the stream chosen for playback.</summary>
        public bool? selected { get; set; }
        public string channels { get; set; }
        public string codec { get; set; }
        public double aspectRatio { get; set; }
    }

    public class ExternalIds
    {
        public string ImdbId { get; set; }
        public string TmdbId { get; set; }
    }

    public class Role
    {
        public string Key { get; set; }
        public string Tag { get; set; }
    }

    public class PlexServerConnection
    {
        public User User { get; set; }
    }

    public class User
    {
        public string AuthenticationToken { get; set; }
    }
}
