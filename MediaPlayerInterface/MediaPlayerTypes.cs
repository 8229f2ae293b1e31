using System;
using System.Drawing;

namespace MediaPlayerInterface
{
    public enum playbackStatus { stopped, playing, paused, start, stop };

    /// <summary>
    /// Where the player is in the current file. startTime and finishTime are clock times;
    /// default(DateTime) means unknown.
    /// </summary>
    public class playerProgress
    {
        public double progress { get; set; }
        public DateTime startTime { get; set; }
        public DateTime finishTime { get; set; }
        public string file { get; set; }
        public string duration { get; set; }

        public playerProgress(double progress, DateTime startTime, DateTime finishTime, string file, string duration)
        {
            this.progress = progress;
            this.startTime = startTime;
            this.finishTime = finishTime;
            this.file = file;
            this.duration = duration;
        }

        /// <summary>Same progress, times, file and duration.</summary>
        public bool equals(playerProgress other)
        {
            return other != null && progress == other.progress && startTime == other.startTime
                && finishTime == other.finishTime && file == other.file && duration == other.duration;
        }
    }

    /// <summary>The artwork of what is playing; an image the player has not got is null.</summary>
    public class MediaArtwork
    {
        public Image posterImage { get; set; }
        public Image fanartImage { get; set; }
        public Image logoImage { get; set; }
        public Image discImage { get; set; }
    }

    public class PluginTestResult
    {
        public bool success { get; set; }
        public string message { get; set; }

        public PluginTestResult(bool success, string message)
        {
            this.success = success;
            this.message = message;
        }
    }

    /// <summary>
    /// A plug-in's connection state, shown as an icon per plug-in (pluginID) on the displays and
    /// sent as JSON to the web view.
    /// </summary>
    public class connectionStatusEventArgs : EventArgs
    {
        public bool isConnected { get; set; }
        public string connectedHostProperties { get; set; }
        public string ipAddress { get; set; }
        public string pluginID { get; set; }
        public Image icon { get; set; }
        public string iconWebPath { get; set; }
    }
}
