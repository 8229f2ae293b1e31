/*
 * Keeps a queue of trailers to download in an XML file and runs an external downloader for a
 * single trailer. The three queue methods each make sure the file exists and load it. When the
 * file is empty or not valid XML, they fall back to a fresh document with a declaration and a
 * Trailers root. Add and remove save the document back, while getSavedDownloadQueue only reads it
 * and returns cached, title-unique entries. SaveYouTubeStream starts the downloader process and
 * returns at once; dl_OutputDataReceived later sets isDownloadComplete from its output, so a
 * caller polls that field on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using MoviePosterCommon;
using PosterUtilities;

namespace MoviePoster
{
    /// <summary>
    /// The static members handle the queue file and leftover partial files. Each download needs its
    /// own instance, because completion is tracked in the instance field isDownloadComplete.
    /// </summary>
    public class TrailerDownloader
    {
        /// <summary>
        /// Appends one Movie element under the top-level Trailers element and saves the file. The
        /// element has an id attribute from imdbid plus Title and TrailerURL children. Existing
        /// entries are not checked, so adding the same movie twice leaves two elements;
        /// getSavedDownloadQueue later keeps only the first per title.
        /// </summary>
        public static void addToSavedDownloadQueue(string fileLocation, PosterDisplayObject pdo)
        {
            //Create empty file if it does not exist so we can write to it
            if (!File.Exists(fileLocation))
            {
                // Dispose closes the handle that File.Create returns, so the Load below can open
                // the file. An empty file then fails to parse, and that failure is how a new queue
                // file gets its Trailers root.
                System.IO.File.Create(fileLocation).Dispose();
            }

            //Prepare our document
            XmlDocument xmlDoc = new XmlDocument();

            //Load our file. On error, create new document
            try
            {
                xmlDoc.Load(fileLocation);
            }
            catch (XmlException)
            {
                // Starts over instead of keeping a half-loaded document, so any earlier content of
                // an unparseable file is replaced when the document is saved.
                xmlDoc = new XmlDocument();
                // xml declaration is recommended, but not mandatory
                XmlNode declaration = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                xmlDoc.AppendChild(declaration);

                // create root element
                XmlElement root = xmlDoc.CreateElement("Trailers");
                xmlDoc.AppendChild(root);
            }
            catch
            { }

            //find Trailers section
            foreach (XmlNode node in xmlDoc.ChildNodes)
            {
                // Only direct children of the document are checked, so new Movie elements go under
                // the root element named Trailers and never under a nested one.
                if (node.Name == "Trailers")
                {
                    //Create a new element for our movie

                    XmlElement movie = xmlDoc.CreateElement("Movie");
                    movie.SetAttribute("id", pdo.imdbid);
                    node.AppendChild(movie);

                    //Append details to element
                    movie.AppendChild(xmlDoc.CreateElement("Title")).InnerText = pdo.title;
                    movie.AppendChild(xmlDoc.CreateElement("TrailerURL")).InnerText = pdo.trailerURL;

                }
            }


            //Save Document
            xmlDoc.Save(fileLocation);



        }
        /// <summary>
        /// Removes every Movie element whose id matches pdo.imdbid, not just the first, and then
        /// saves the file. Any error in that stage, such as a document with no root element, is
        /// swallowed and nothing is saved.
        /// </summary>
        public static void removeFromSavedDownloadQueue(String fileLocation, PosterDisplayObject pdo)
        {
            //Create blank file if it doesn't exist - allows us to save to it later on.
            if (!File.Exists(fileLocation))
            {
                System.IO.File.Create(fileLocation).Dispose();
            }

            //Prepare our document
            XmlDocument xmlDoc = new XmlDocument();

            //Load our file. On error, create new document
            try
            {
                xmlDoc.Load(fileLocation);
            }
            catch (XmlException)
            {
                xmlDoc = new XmlDocument();
                // xml declaration is recommended, but not mandatory
                XmlNode declaration = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                xmlDoc.AppendChild(declaration);

                // create root element
                XmlElement root = xmlDoc.CreateElement("Trailers");
                xmlDoc.AppendChild(root);
            }
            catch
            { }

            try
            {
                //Keep looking until no more instances of our movie id are found
                bool itemsremain = false;

                // Each pass does one lookup and at most one removal. The loop ends when the lookup
                // returns null, which sets itemsremain. Example: two Movie elements with id 123
                // take two removals and a third lookup that ends the loop.
                while (!itemsremain)
                {
                    // The path is relative to DocumentElement, so only Movie elements that are
                    // direct children of the root can match.
                    XmlElement node = (XmlElement)xmlDoc.DocumentElement.SelectSingleNode("Movie[@id='" + pdo.imdbid + "']");
                    if (node != null)
                    {
                        //Remove our node from its parent 
                        foreach (XmlNode xn in xmlDoc)
                        {
                            if (xn.Name == "Trailers")
                            {
                                xn.RemoveChild(node);
                            }
                        }
                    }
                    else
                    {
                        itemsremain = true;
                    }

                }
                //Save Document   
                xmlDoc.Save(fileLocation);
            }
            catch { }

        }
        /// <summary>
        /// Reads the queue into PosterDisplayObjects holding imdbid, title and trailerURL. The file
        /// is created if absent but never saved here, so a missing or invalid file yields an empty
        /// list without being rewritten.
        /// </summary>
        public static List<PosterDisplayObject> getSavedDownloadQueue(string fileLocation)
        {
            List<PosterDisplayObject> savedDownloads = new List<PosterDisplayObject>();

            //Create empty file if it does not exist so we can write to it
            if (!File.Exists(fileLocation))
            {
                System.IO.File.Create(fileLocation).Dispose();
            }

            //Prepare our document
            XmlDocument xmlDoc = new XmlDocument();

            //Load our file. On error, create new document
            try
            {
                xmlDoc.Load(fileLocation);
            }
            catch (XmlException)
            {
                xmlDoc = new XmlDocument();
                // xml declaration is recommended, but not mandatory
                XmlNode declaration = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                xmlDoc.AppendChild(declaration);

                // create root element
                XmlElement root = xmlDoc.CreateElement("Trailers");
                xmlDoc.AppendChild(root);
            }
            catch
            { }

            //Check each node in our file for the trailers element - that will contain our information.
            foreach (XmlNode xn in xmlDoc)
            {
                if (xn.Name == "Trailers")
                {
                    // Children that are not Movie elements are skipped, and the object created for
                    // them is discarded.
                    foreach (XmlNode node in xn)
                    {
                        PosterDisplayObject currentDownload = new PosterDisplayObject();

                        //Found a movie, let's get the details.
                        if (node.Name == "Movie")
                        {
                            // Each Movie element must carry an id attribute. GetNamedItem returns
                            // null when the attribute is absent, and reading Value then throws out
                            // of this method.
                            currentDownload.imdbid = node.Attributes.GetNamedItem("id").Value;
                            // The cast assumes every child of Movie is an element, as
                            // addToSavedDownloadQueue writes them. A later Title or TrailerURL
                            // overrides an earlier one.
                            foreach (XmlElement el in node.ChildNodes)
                            {

                                //Found the title
                                if (el.Name == "Title")
                                { currentDownload.title = el.InnerText; }

                                //Found our trailer URL!
                                if (el.Name == "TrailerURL")
                                { currentDownload.trailerURL = el.InnerText; }
                            }
                            //Sometimes duplicates sneak in, let's weed those out.
                            bool exists = false;
                            // Stops at the first kept entry with the same title, so matching is by
                            // title, not imdbid. Example: cached entries A/id1, A/id2 and B/id3
                            // give A/id1 and B/id3.
                            for (int x = 0; savedDownloads.Count > 0 && x < savedDownloads.Count && !exists; x++)
                            {
                                exists = savedDownloads[x].title == currentDownload.title;
                            }

                            //Only keep movies that are not duplicates and are cached
                            if (!exists && nfo_tools.isCached(currentDownload.imdbid))
                            {
                                savedDownloads.Add(currentDownload);

                            }
                        }

                    }
                }
            }
            return savedDownloads;
        }
        /// <summary>
        /// Deletes every *.part file under path and its subdirectories, logging each attempt. A
        /// file that cannot be deleted is logged and skipped. A failure to list the directory, such
        /// as a missing path, ends the method silently.
        /// </summary>
        public static void cleanPartFiles(string path)
        {
            try
            {
                List<string> partfiles = Directory.GetFiles(path, "*.part", SearchOption.AllDirectories).ToList();
                foreach (string file in partfiles)
                {
                    try
                    {
                        PosterController.LogWriter.WriteLine("Attempting to Remove Incomplete Trailer Download: " + file);
                        File.Delete(file);
                    }
                    catch { PosterController.LogWriter.WriteLine("Failed to Remove Incomplete Trailer Download: " + file); }

                }
            }
            catch
            { };
        }
        /// <summary>
        /// Set to true by dl_OutputDataReceived and never reset here, so one instance reports one
        /// download.
        /// </summary>
        public bool isDownloadComplete = false;
        /// <summary>
        /// Returns true as soon as the process starts and false if starting it throws; it does not
        /// wait for the download. Completion is only visible through isDownloadComplete.
        /// </summary>
        public bool SaveYouTubeStream(String streamPath, String saveAs, YouTubeFmt format)
        {
            Process dl = new Process();
            ProcessStartInfo dlStartInfo = new ProcessStartInfo();


            // Built by plain concatenation, so mPlayerLocation must end with a directory
            // separator.
            dlStartInfo.FileName = PosterController.mPlayerLocation + "youtube-dl.exe";
            // The command line is the quoted output path after -o, the format code after -f, then
            // --cookies with the quoted cookie path, and finally the quoted URL. Example: the 720p
            // format puts -f 22 on the line. A null streamPath becomes an empty quoted argument,
            // and double quotes inside the URL become %22 so they cannot end the quoted argument.
            dlStartInfo.Arguments = "-o \"" + saveAs + "\" -f " + format.Code + "  --cookies \"" + Properties.Settings.Default.cookieFilePath+ "\" \"" + (streamPath ?? "").Replace("\"", "%22") + "\"";
            // UseShellExecute must be false for the streams to be redirected. Only standard output
            // is read, through the OutputDataReceived handler.
            dlStartInfo.UseShellExecute = false;
            dlStartInfo.RedirectStandardInput = true;
            dlStartInfo.RedirectStandardOutput = true;
            dlStartInfo.RedirectStandardError = true;
            dlStartInfo.CreateNoWindow = true;
            dl.StartInfo = dlStartInfo;
            dl.OutputDataReceived += new DataReceivedEventHandler(dl_OutputDataReceived);

            try
            {
                dl.Start();
                // Asynchronous reading can only begin after Start. Each line then arrives in
                // dl_OutputDataReceived on a thread-pool thread.
                dl.BeginOutputReadLine();
            }
            catch (Exception e)
            {
                Console.WriteLine("Error opening stream - " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Logs each output line. Data is null once the output stream closes, so process exit also
        /// marks the download complete, as does any line containing 100.0%.
        /// </summary>
        private void dl_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            PosterController.LogWriter.WriteLine("Youtube-DL output: " + e.Data)    ;
            if (e.Data == null || e.Data.Contains("100.0%"))
            {
                this.isDownloadComplete = true;
            }

        }

    }
    /// <summary>
    /// Holds the known formats as a chain from highest to lowest quality: 1080p points to 22, 720p
    /// points to 18, and 360p points to 0, which ends the chain.
    /// </summary>
    internal struct YouTubeFormats
    {
        public static YouTubeFmt mp4_360p = new YouTubeFmt("360p MP4", 18, "mp4", 0);
        /// <summary>
        /// Static field initializers run in declaration order, and each format reads the Code of
        /// the one above it. Moving mp4_720p above mp4_360p would leave it with NextLowestFmt 0.
        /// </summary>
        public static YouTubeFmt mp4_720p = new YouTubeFmt("720p MP4", 22, "mp4", mp4_360p.Code);
        public static YouTubeFmt mp4_1080p = new YouTubeFmt("1080p MP4", 37, "mp4", mp4_720p.Code);

        /// <summary>
        /// Codes 35 and 18 both give the 360p entry. Any other code returns the default YouTubeFmt,
        /// whose Name is null and Code is 0, so callers can check Code to detect a miss.
        /// </summary>
        public static YouTubeFmt getFormatFromCode(int fmtCode)
        {
            YouTubeFmt ytFormat = new YouTubeFmt();

            switch (fmtCode)
            {
                case 35: ytFormat = YouTubeFormats.mp4_360p; break;
                case 18: ytFormat = YouTubeFormats.mp4_360p; break;
                case 22: ytFormat = YouTubeFormats.mp4_720p; break;
                case 37: ytFormat = YouTubeFormats.mp4_1080p; break;
            }

            return ytFormat;
        }

        /// <summary>
        /// Builds a new list on each call, ordered from lowest to highest quality.
        /// </summary>
        public static List<YouTubeFmt> getFormats()
        {
            return new List<YouTubeFmt>() { mp4_360p, mp4_720p, mp4_1080p };
        }

    }
    /// <summary>
    /// Being a value type, every entry read from YouTubeFormats is a copy, so changing a returned
    /// value does not change the table.
    /// </summary>
    public struct YouTubeFmt
    {
        public string Name;
        public int Code;
        public string Extention;
        /// <summary>
        /// Code of the next lower format to try, or 0 when there is none.
        /// </summary>
        public int NextLowestFmt;

        public YouTubeFmt(string name, int code, string ext, int nextLowestCode)
        {
            this.Name = name;
            this.Code = code;
            this.Extention = ext;
            this.NextLowestFmt = nextLowestCode;
        }

        /// <summary>
        /// Lets lists and controls that display the struct show its Name.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
