// Plain stand-in for a cast device (a networked receiver that shows a web page): no receiver or
// cast protocol is built here. Find() gives one stand-in device, named as such; a device takes a
// URL to show and keeps it until Stop().
using System.Collections.Generic;

namespace ChromeCast
{
    public class CastDevice
    {
        public CastDevice(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>The URL the device was told to show, or null when stopped.</summary>
        public string Url { get; private set; }

        public void Show(string url)
        {
            Url = url;
        }

        public void Stop()
        {
            Url = null;
        }
    }

    public static class CastDevices
    {
        private static readonly CastDevice standIn = new CastDevice("Stand-in cast device (not a real receiver)");

        public static List<CastDevice> Find()
        {
            return new List<CastDevice> { standIn };
        }
    }
}
