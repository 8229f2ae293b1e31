// Working replacement of the outside library XBMCRPC (the Kodi JSON-RPC client): the shared
// Kodi types (application properties, player types, list items, field lists and limits). Enum
// values are sent and read as Kodi's own names.
using System.Collections.Generic;

namespace XBMCRPC
{
    public static class Application
    {
        public static class Property
        {
            public enum Name { name, version }

            public class Value
            {
                public string name { get; set; }
                public Version version { get; set; }

                public class Version
                {
                    public int major { get; set; }
                    public int minor { get; set; }
                    public string tag { get; set; }
                }
            }
        }
    }

    public static class Player
    {
        public enum Type { video, audio, picture }
    }
}

namespace XBMCRPC.Media.Details
{
    public class Base
    {
        public string thumbnail { get; set; }
    }
}

namespace XBMCRPC.List
{
    public class Limits
    {
        public int start { get; set; }
        public int end { get; set; }
    }
}

namespace XBMCRPC.List.Item
{
    public enum typeEnum { unknown, movie, episode, musicvideo, song, picture, channel }

    public class All : Media.Details.Base
    {
        public int id { get; set; }
        public string label { get; set; }
        public typeEnum type { get; set; }
    }
}

namespace XBMCRPC.List.Fields
{
    public enum AllItem { comment, originaltitle, showtitle, thumbnail }

    public class All : List<AllItem> { }
}
