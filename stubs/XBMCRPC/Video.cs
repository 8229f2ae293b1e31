// Working replacement of the outside library XBMCRPC (the Kodi JSON-RPC client): the video
// library types of the older schema (XBMC 11), where genre, studio and runtime are plain strings.
using System;
using System.Collections.Generic;

namespace XBMCRPC.Video
{
    public class Streams
    {
        public audioItem[] audio { get; set; }
        public videoItem[] video { get; set; }

        public class audioItem
        {
            public string codec { get; set; }
            public int channels { get; set; }
        }

        public class videoItem
        {
            public double aspect { get; set; }
            public string codec { get; set; }
            public int duration { get; set; }
            public int height { get; set; }
        }
    }
}

namespace XBMCRPC.Video.Details
{
    public class Movie
    {
        public string file { get; set; }
        public string title { get; set; }
        public string genre { get; set; }
        public string tagline { get; set; }
        public string mpaa { get; set; }
        public string plot { get; set; }
        public string plotoutline { get; set; }
        public string studio { get; set; }
        public string runtime { get; set; }
        public int? year { get; set; }
        public string thumbnail { get; set; }
        public string fanart { get; set; }
        public string trailer { get; set; }
        public string imdbnumber { get; set; }
        public Streams streamdetails { get; set; }
    }

    public class Episode
    {
        public int tvshowid { get; set; }
        public string file { get; set; }
        public string title { get; set; }
        public string showtitle { get; set; }
        public string runtime { get; set; }
        public string thumbnail { get; set; }
        public string fanart { get; set; }
        public Streams streamdetails { get; set; }
    }

    public class TVShow
    {
        public string mpaa { get; set; }
        public string studio { get; set; }
        public string thumbnail { get; set; }
        public string fanart { get; set; }
    }
}

namespace XBMCRPC.Video.Fields
{
    public enum MovieItem { imdbnumber, mpaa, genre, title, thumbnail, fanart, tagline, streamdetails, trailer, file, studio }

    public class Movie : List<MovieItem> { }

    public enum EpisodeItem { tvshowid, file, title, showtitle, runtime, thumbnail, fanart, streamdetails }

    public class Episode : List<EpisodeItem>
    {
        public static Episode AllFields()
        {
            Episode fields = new Episode();
            fields.AddRange((EpisodeItem[])Enum.GetValues(typeof(EpisodeItem)));
            return fields;
        }
    }

    public enum TVShowItem { mpaa, studio, thumbnail, fanart }

    public class TVShow : List<TVShowItem>
    {
        public static TVShow AllFields()
        {
            TVShow fields = new TVShow();
            fields.AddRange((TVShowItem[])Enum.GetValues(typeof(TVShowItem)));
            return fields;
        }
    }
}
