using System;
using System.IO;
using System.Reflection;

namespace Log
{
    /// <summary>
    /// Writes time-stamped lines to the console and/or a daily log file, as the constructor's
    /// flags say. The file goes in the program's log folder (locations.logLocation) once that is
    /// set, and beside the executable before then.
    /// </summary>
    public class LogWriter
    {
        private readonly bool logToConsole;
        private readonly bool logToFile;
        private readonly object fileLock = new object();

        public LogWriter(bool logToConsole, bool logToFile)
        {
            this.logToConsole = logToConsole;
            this.logToFile = logToFile;
        }

        public void WriteLine(string message)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message;

            if (logToConsole)
            {
                Console.WriteLine(line);
            }

            if (logToFile)
            {
                string folder = MoviePoster.locations.logLocation ?? Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                try
                {
                    lock (fileLock)
                    {
                        File.AppendAllText(Path.Combine(folder, "MoviePoster_" + DateTime.Now.ToString("yyyyMMdd") + ".log"), line + Environment.NewLine);
                    }
                }
                catch
                {
                    // A log line that cannot be written is dropped; logging never stops the program.
                }
            }
        }
    }
}
