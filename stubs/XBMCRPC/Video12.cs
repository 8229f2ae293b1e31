// Working replacement of the outside library XBMCRPC (the Kodi JSON-RPC client): the video
// library types of the schema of XBMC 12 and later, where genre and studio are lists.
using System;
using System.Collections.Generic;

namespace XBMCRPC.Video12
{
    /// <summary>The stream details are the same in both schemas.</summary>
    public class Streams : XBMCRPC.Video.Streams
    {
    }
}

namespace XBMCRPC.Video12.Details
{
    public class Movie12
    {
        public string file { get; set; }
        public string title { get; set; }
        public string[] genre { get; set; }
        public string tagline { get; set; }
        public string mpaa { get; set; }
        public string plot { get; set; }
        public string plotoutline { get; set; }
        public string[] studio { get; set; }
        public string runtime { get; set; }
        public int? year { get; set; }
        public string thumbnail { get; set; }
        public string fanart { get; set; }
        public string trailer { get; set; }
        public string imdbnumber { get; set; }
        public Streams streamdetails { get; set; }
    }

    /// <summary>The episode details are the same in both schemas.</summary>
    public class Episode12 : XBMCRPC.Video.Details.Episode
    {
    }

    public class TVShow12
    {
        public string mpaa { get; set; }
        public string[] studio { get; set; }
        public string thumbnail { get; set; }
        public string fanart { get; set; }
    }
}

namespace XBMCRPC.Video12.Fields
{
    public enum MovieItem12 { imdbnumber, mpaa, genre, title, thumbnail, fanart, tagline, streamdetails, trailer, file, studio }

    public class Movie : List<MovieItem12> { }

    public enum EpisodeItem12 { tvshowid, originaltitle, rating, title, thumbnail, fanart, file, streamdetails, episode, showtitle, season }

    public class Episode : List<EpisodeItem12> { }

    public enum TVShowItem { mpaa, studio, thumbnail, fanart }

    public class TVShow12 : List<TVShowItem>
    {
        public static TVShow12 AllFields()
        {
            TVShow12 fields = new TVShow12();
            fields.AddRange((TVShowItem[])Enum.GetValues(typeof(TVShowItem)));
            return fields;
        }
    }

    public enum SeasonItem { thumbnail }

    public class Season : List<SeasonItem> { }
}
