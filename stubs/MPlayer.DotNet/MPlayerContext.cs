// Plain stand-in for the mplayer wrapper (the external player is not rebuilt): it starts the
// mplayer program the caller names, in slave mode inside the given window, if that program is
// there; without it nothing plays and the end of the stream is reported at once. Only the members
// MoviePoster uses.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace MPlayer.DotNet
{
    public enum MPlayerVideoModeName
    {
        Directx,
        ThreeOneTwoFormat
    }

    public class MPlayerContext
    {
        private int windowId;
        private List<string> options = new List<string>();
        private Process process;

        public event EventHandler EndOfStream;
        public event EventHandler PlayBackStarted;

        public string ExecutablePath { get; set; }
        public string ExecutableName { get; set; }
        // mplayer picks its own video output; the mode is kept only as the caller set it.
        public MPlayerVideoModeName VideoMode { get; set; }
        public string YoutubeDLExecutablePath { get; set; }
        public string YoutubeDLExecutableName { get; set; }
        public string YoutubeCookiePath { get; set; }
        // The YouTube format code asked of youtube-dl, e.g. "22".
        public string fmt { get; set; }
        public int VideoWidth { get; private set; }
        public int VideoHeight { get; private set; }

        public void Initialize(int windowId, List<string> options)
        {
            this.windowId = windowId;
            this.options = options;
        }

        // The stand-in waits for no start, so the timeout is not used.
        public void OpenFile(string path, int timeout)
        {
            Play(path);
        }

        // youtube-dl, if it is there, turns the page address into the stream's own address.
        public void OpenYouTubeStream(string url)
        {
            string youtubeDL = Path.Combine(YoutubeDLExecutablePath ?? "", YoutubeDLExecutableName ?? "");
            if (File.Exists(youtubeDL))
            {
                string args = "-g" + (string.IsNullOrEmpty(fmt) ? "" : " -f " + fmt) + (string.IsNullOrEmpty(YoutubeCookiePath) ? "" : " --cookies \"" + YoutubeCookiePath + "\"") + " \"" + url + "\"";
                ProcessStartInfo info = new ProcessStartInfo(youtubeDL, args) { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
                using (Process dl = Process.Start(info))
                {
                    string stream = dl.StandardOutput.ReadLine();
                    dl.WaitForExit();
                    if (!string.IsNullOrEmpty(stream))
                    {
                        url = stream;
                    }
                }
            }
            Play(url);
        }

        public void SendCommand(string command)
        {
            Process p = process;
            if (p != null && !p.HasExited)
            {
                p.StandardInput.WriteLine(command);
                p.StandardInput.Flush();
            }
        }

        public void CloseAll()
        {
            Process p = process;
            if (p != null && !p.HasExited)
            {
                p.Kill();
            }
        }

        private void Play(string path)
        {
            string mplayer = Path.Combine(ExecutablePath ?? "", ExecutableName ?? "");
            if (!File.Exists(mplayer))
            {
                ThreadPool.QueueUserWorkItem(delegate { Raise(EndOfStream); });
                return;
            }
            ProcessStartInfo info = new ProcessStartInfo(mplayer, "-slave -quiet -identify -wid " + windowId + " " + string.Join(" ", options) + " \"" + path + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            Process p = new Process { StartInfo = info, EnableRaisingEvents = true };
            p.OutputDataReceived += Output;
            p.Exited += delegate { Raise(EndOfStream); };
            process = p;
            p.Start();
            p.BeginOutputReadLine();
        }

        // With -identify mplayer prints ID_VIDEO_WIDTH/HEIGHT before "Starting playback...".
        private void Output(object sender, DataReceivedEventArgs e)
        {
            string line = e.Data;
            if (line == null)
            {
                return;
            }
            int value;
            if (line.StartsWith("ID_VIDEO_WIDTH=") && int.TryParse(line.Substring(15), out value))
            {
                VideoWidth = value;
            }
            else if (line.StartsWith("ID_VIDEO_HEIGHT=") && int.TryParse(line.Substring(16), out value))
            {
                VideoHeight = value;
            }
            else if (line.StartsWith("Starting playback") && VideoWidth > 0 && VideoHeight > 0)
            {
                Raise(PlayBackStarted);
            }
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
