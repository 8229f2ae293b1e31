// Working replacement of the outside library XBMCRPC (the Kodi JSON-RPC client): the song types
// of the older schema (XBMC 11, artist a plain string) and of XBMC 12 and later (artist a list).
using System;
using System.Collections.Generic;

namespace XBMCRPC.Audio.Details
{
    public class Song
    {
        public string file { get; set; }
        public string title { get; set; }
        public string artist { get; set; }
        public string label { get; set; }
        public int? duration { get; set; }
        public int? year { get; set; }
    }
}

namespace XBMCRPC.Audio.Fields
{
    public enum SongItem { file, title, artist, duration, year }

    public class Song : List<SongItem>
    {
        public static Song AllFields()
        {
            Song fields = new Song();
            fields.AddRange((SongItem[])Enum.GetValues(typeof(SongItem)));
            return fields;
        }
    }
}

namespace XBMCRPC.Audio12.Details
{
    public class Song
    {
        public string file { get; set; }
        public string title { get; set; }
        public string[] artist { get; set; }
        public int? duration { get; set; }
        public int? year { get; set; }
        public string thumbnail { get; set; }
        public string fanart { get; set; }
    }
}

namespace XBMCRPC.Audio12.Fields
{
    public enum SongItem { album, artist, title, thumbnail, year, albumartist, displayartist, duration, file, track, fanart }

    public class Song : List<SongItem> { }
}
