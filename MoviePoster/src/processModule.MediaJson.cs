/*
 * Serves the JSON endpoints of the embedded HTTP module. Each handler reads its arguments from the
 * request URI, gathers data from nfo_tools, ImageGetter, the theme folders or the controller's
 * shared state, serializes it with Json.NET and writes it as a UTF-8 body. Arguments arrive in one
 * form, a path followed by ?name(a,b,...), taken from a single regex match and split on commas;
 * most handlers use them only when the part count is what they expect, and otherwise keep their
 * defaults. Every handler ends with the same response setup (200 OK, keep-alive, application/json,
 * cache-suppressing headers, then the body) and returns ProcessingResult.Abort. The two add
 * handlers load the saved display or display-group list, append one entry with the next free id
 * and save the list back; the other handlers call no save method.
 */
using HttpServer;
using HttpServer.Headers;
using HttpServer.Modules;
using MediaPlayerInterface;
using MoviePosterCommon;
using Newtonsoft.Json;
using PosterUtilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using WatTmdb.V3;
using System.Diagnostics.Eventing.Reader;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Web;
using MoviePoster.Properties;
using System.Windows.Interop;
using System.Net.NetworkInformation;
using Microsoft.SqlServer.Server;
using System.Windows.Documents;
using System.Drawing.Drawing2D;
using System.Windows.Shapes;
using Path = System.IO.Path;

namespace MoviePoster
{
    internal partial class processModule : IModule
    {
        /// <summary>
        /// Returns the media-store listing filtered by file extension. With a query like
        /// ?store(jpg,.mp4) the list becomes ".jpg", ".mp4", because each comma part gets a leading
        /// dot if it lacks one. Without a query the four default extensions are used.
        /// nfo_tools.getMediaStore does the actual search; this method only builds the extension
        /// list and serializes what comes back.
        /// </summary>
        private ProcessingResult handleMediaStoreJSON(RequestContext context)
        {
            List<string> exts = new List<string>();
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                // Both groups are greedy. Group 1 runs to the last "(" that still has text and a
                // ")" after it, and group 2 is the text between them. For
                // "/media.json?get(jpg,png)" group 1 is "get" and group 2 is "jpg,png".
                Regex parseAlternateImagesRegEx = new Regex(@"\?(.+)\((.+)\)");
                Match m = parseAlternateImagesRegEx.Match(context.Request.Uri.OriginalString);
                // Groups.Count reflects the groups in the pattern, so it is 3 even when the match
                // fails. In that case both group values are empty strings, and the split below
                // yields a single empty part.
                if (m.Groups.Count == 3)
                {
                    string f = m.Groups[1].Value;
                    string s = m.Groups[2].Value;
                    foreach (string x in s.Split(','))
                    {
                        // An empty part, as from "?x" with no parentheses or from "?x(a,,b)",
                        // becomes "." after the prefix step and is passed on as an extension.
                        string ext0 = x;
                        if (!ext0.StartsWith("."))
                        {
                            ext0 = ("." + ext0);
                        }
                        exts.Add(ext0);
                    }
                }
            }
            else
            {
                // Default set when the URI has no query: two still-image, one video and one
                // animation extension.
                exts.Add(".jpg");
                exts.Add(".png");
                exts.Add(".mp4");
                exts.Add(".gif");
            }
            List<mediaFlagJSON> mediaFlags = new List<mediaFlagJSON>();
            mediaFlags = nfo_tools.getMediaStore(exts);
            // The list is serialized as a JSON array of mediaFlagJSON objects; an empty result
            // gives "[]".
            string x1 = JsonConvert.SerializeObject(mediaFlags);
            ProcessingResult rs = ProcessingResult.SendResponse;
            context.Response.Status = HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.KeepAlive;
            byte[] response = Encoding.UTF8.GetBytes(x1);
            context.Response.ContentType = new HttpServer.Headers.ContentTypeHeader("application/json");            
            // Cache-Control no-cache together with an Expires value already in the past makes
            // clients revalidate rather than reuse a stored copy, so repeated polls see current
            // data.
            context.Response.Add(new HttpServer.Headers.StringHeader("Cache-Control", "no-cache,public"));
            context.Response.Add(new HttpServer.Headers.StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            // The length written is the UTF-8 byte count rather than the string length, so names
            // with non-ASCII characters are sent in full.
            context.Response.Body.Write(response, 0, response.Length);
            rs = ProcessingResult.Abort;
            return rs;
        }

        /// <summary>
        /// Lists alternate artwork for one movie as mediaFlagJSON entries. The argument must be
        /// exactly two parts, id and art type, such as ?alt(tt123,background). Any other count
        /// leaves the id empty, which matches neither branch below and yields "[]". Ids starting
        /// with "tt" (but not "ttc") go to TMDb and then fanart.tv, ids starting with "gdb" go to
        /// GiantBomb, and any other id returns an empty array.
        /// </summary>
        private ProcessingResult handleAlternateImagesJSON(RequestContext context)
        {
            string movieid = "";
            string Type = "poster";
            List<mediaFlagJSON> mediaFlags = new List<mediaFlagJSON>();
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex parseAlternateImagesRegEx = new Regex(@"\?(.+)\((.+)\)");
                Match m = parseAlternateImagesRegEx.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string f = m.Groups[1].Value;
                    // The split is on commas, so an id or type that contains a comma changes the
                    // part count and the two-part rule below rejects it.
                    string[] s = m.Groups[2].Value.Split(',');
                    if (s.Length == 2)
                    {
                        movieid = s[0];
                        Type = s[1];
                    }
                }
            }

            string results = "";
            // The "ttc" test comes first because such ids also start with "tt" and would otherwise
            // reach the TMDb branch; they get an empty result. Lower-casing lets "TT" and "GDB"
            // prefixes match as well.
            if (!movieid.ToLower().StartsWith("ttc"))
            {
                if (movieid.ToLower().StartsWith("tt"))
                {
                    // A client and a configuration fetch are created on each request, so the image
                    // base URL comes from the live TMDb configuration.
                    Tmdb tmdb = new Tmdb(APIKeys.tmdbkey, Settings.Default.language);
                    TmdbConfiguration config = tmdb.GetConfiguration();
                    String imgBase = config.images.base_url;
                    // Thumbnails use the "w185" size segment and full images the "original"
                    // segment. With base "B" and file path "/p.jpg", the entry gets thumbnail
                    // "Bw185/p.jpg" and full image "Boriginal/p.jpg".
                    String imgSize = "w185";

                    switch (Type)
                    {
                        // "logo" and unrecognized types add nothing from TMDb, but they still
                        // reach the fanart.tv call below with the same type string.
                        case "logo":
                            break;
                        case "poster":
                            {
                                // Each returned poster becomes one entry, in the order
                                // getAlternatePosters returns them.
                                List<WatTmdb.V3.Poster> posters = ImageGetter.getAlternatePosters(movieid, Settings.Default.language);
                                foreach (var p in posters)
                                {
                                    String thumb = imgBase + imgSize + p.file_path;
                                    string full = imgBase + "original" + p.file_path;
                                    // The label records the source and pixel size; a poster 1000
                                    // wide and 1500 high reads "themoviedb.org 1000 x 1500".
                                    mediaFlagJSON m = new mediaFlagJSON(String.Format("{0} {1} x {2}", "themoviedb.org", p.width, p.height), thumb, full, "image", 0);
                                    mediaFlags.Add(m);
                                }
                                break;
                            }
                        case "background":
                            {
                                List<WatTmdb.V3.Backdrop> backdrops = ImageGetter.getAlternateBackdrops(movieid, Settings.Default.language);
                                foreach (var b in backdrops)
                                {
                                    String thumb = imgBase + imgSize + b.file_path;
                                    string full = imgBase + "original" + b.file_path;

                                    mediaFlagJSON m = new mediaFlagJSON(String.Format("{0} {1} x {2}", "themoviedb.org", b.width, b.height), thumb, full, "image", 0);
                                    mediaFlags.Add(m);
                                }
                                break;
                            }
                        default:
                            break;
                    }
                    // This call runs after the switch for every Type, so fanart.tv results always
                    // follow the TMDb ones in the array.
                    mediaFlags.AddRange(ImageGetter.getFanartTVMovieArt(movieid, "", "", Type));
                }
                else if(movieid.ToLower().StartsWith("gdb"))
                {
                    // A "gdb" id carries a numeric part: "gdb123" looks up 123. A non-numeric
                    // remainder makes Convert.ToInt32 throw.
                    foreach (string img in xbox360MediaInterface.giantBomb.getAlternatePosters(Convert.ToInt32(movieid.Replace("gdb",""))))
                        {
                            results = results + "<li class=\"movie\"  id=\"" + movieid + "\"  title=\"" + img + "\"><a class=\"poster\" href=\"#\"><img data-original=\"" + img + "\" src=\"black.jpg\" height=\"100\" class=\"lazy\"/> <h3> </h3></a></li>";
                            // A GiantBomb image URL serves as the label, the thumbnail and the
                            // full image alike.
                            mediaFlagJSON m = new mediaFlagJSON(img, img, img, "image", 0);
                            mediaFlags.Add(m);
                        }
                }
            }

            // Serialization runs whichever branch was taken, so an unrecognized id still produces
            // a valid empty JSON array.
            string x = JsonConvert.SerializeObject(mediaFlags);
            ProcessingResult rs = ProcessingResult.SendResponse;
            context.Response.Status = HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.KeepAlive;
            byte[] response = Encoding.UTF8.GetBytes(x);
            context.Response.ContentType = new HttpServer.Headers.ContentTypeHeader("application/json");
            context.Response.Add(new HttpServer.Headers.StringHeader("Cache-Control", "no-cache,public"));
            context.Response.Add(new HttpServer.Headers.StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(response, 0, response.Length);
            rs = ProcessingResult.Abort;
            return rs;
        }

        /// <summary>
        /// Returns a single JSON number: how many flag files of the given Type match a search term.
        /// The term is the first argument. With two or three parts the extra ones must be integers,
        /// because Convert.ToInt32 throws on other text before any count is taken.
        /// </summary>
        private ProcessingResult handleMediaFlagCountJSON(RequestContext context, String Type )
        {
            string x = "";

            string candidate = "";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex parseAlternateImagesRegEx = new Regex(@"\?(.+)\((.+)\)");
                Match m = parseAlternateImagesRegEx.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string f = m.Groups[1].Value;
                    string[] s = m.Groups[2].Value.Split(',');
                    if (s.Length == 1)
                    {
                        // Only "%20" and "%26" are decoded, to a space and "&". "Dolby%20Digital"
                        // becomes "Dolby Digital", while other escapes such as "%2C" stay as they
                        // are.
                        candidate = s[0].Replace("%20", " ").Replace("%26","&");
                    }
                    // This if starts a new chain, separate from the length-1 test above; lengths
                    // 1, 2 and 3 each set candidate exactly once.
                    if (s.Length == 2)
                    {
                        candidate = s[0].Replace("%20", " ").Replace("%26", "&");
                        int per_page = Convert.ToInt32(s[1]);
                    }
                    else if (s.Length == 3)
                    {
                        candidate = s[0].Replace("%20", " ").Replace("%26", "&");
                        int per_page = Convert.ToInt32(s[1]);
                        int page = Convert.ToInt32(s[2]);
                    }

                }
            }

            // With no query, or a failed match, candidate stays empty and the helper receives an
            // empty search term.
            int numberOfResults = getMediaFlagCountFromCache(Type, candidate);
            x = JsonConvert.SerializeObject(numberOfResults);

            ProcessingResult rs = ProcessingResult.SendResponse;
            context.Response.Status = HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.KeepAlive;
            byte[] response = Encoding.UTF8.GetBytes(x);
            context.Response.ContentType = new HttpServer.Headers.ContentTypeHeader("application/json");
            context.Response.Add(new HttpServer.Headers.StringHeader("Cache-Control", "no-cache,public"));
            context.Response.Add(new HttpServer.Headers.StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(response, 0, response.Length);
            rs = ProcessingResult.Abort;
            return rs;
        }

        /// <summary>
        /// Counts cached movie .nfo files whose immediate folder name contains the search text.
        /// Case is ignored and spaces around the search are trimmed, so "alien " matches a folder
        /// named "Aliens". The empty default matches every folder, so the count is then all .nfo
        /// files at any depth under the cache.
        /// </summary>
        public static int getPosterDisplayObjectCountFromCache(string search="")
        {
            string[] nfos = Directory.GetFiles(locations.movieCacheLocation, "*.nfo", SearchOption.AllDirectories).Where(s => new FileInfo(s).Directory.Name.ToLower().Contains(search.ToLower().Trim())).ToArray();
            return nfos.Length;
        }
        public static int getMediaFlagCountFromCache(string Type, string search= "")
        {
            // The theme's Logos folder for this Type comes from the default themes location,
            // unless the same folder exists under the user theme location, in which case that one
            // is used. For theme "Dark" and Type "audio", both candidate paths end in
            // Dark\Logos\audio.
            string localThemeVideosPath = Path.Combine(locations.defaultThemesPath, Settings.Default.Theme, "Logos", Type);
            string customThemeVideosPath = Path.Combine(locations.themeLocation, Settings.Default.Theme, "Logos", Type);
            if (Directory.Exists(customThemeVideosPath))
            {
                localThemeVideosPath = customThemeVideosPath;
            }
            // Page and per-page of 0 are what the list handler passes for a request without
            // paging, so this count comes from the same call the list handler makes for an unpaged
            // request with the same term.
            var videoRets = nfo_tools.getFormatList(localThemeVideosPath, Type, search, 0, 0);
            return videoRets.Count;
        }


        /// <summary>
        /// Returns the flag files of one Type as a JSON array, optionally searched and paged. The
        /// arguments are term, then optionally per_page, page and a fourth part; for
        /// ?list(dts,10,2) the term is "dts", per_page is 10 and page is 2, and all three go to
        /// getFormatList. The folder choice repeats getMediaFlagCountFromCache, so a count and a
        /// list for the same term read the same folder.
        /// </summary>
        private ProcessingResult handlemediaFlagListJSON(RequestContext context, String Type)
        {
            string x = "";

            string candidate = "";
            // Both stay 0 when the request gives fewer than two or three parts, and getFormatList
            // receives the zeros.
            int per_page = 0;
            int page = 0;

            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex parseAlternateImagesRegEx = new Regex(@"\?(.+)\((.+)\)");
                Match m = parseAlternateImagesRegEx.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string f = m.Groups[1].Value;
                    string[] s = m.Groups[2].Value.Split(',');
                    if (s.Length == 1)
                    {
                        candidate = s[0].Replace("%20"," ").Replace("%26", "&");
                    }
                    if (s.Length == 2)
                    {
                        candidate = s[0].Replace("%20", " ").Replace("%26", "&");
                        // Convert.ToInt32 throws on non-numeric text, so "?list(dts,ten)" fails
                        // here rather than falling back to 0.
                        per_page = Convert.ToInt32(s[1]);
                    }
                    else if (s.Length == 3)
                    {
                        candidate = s[0].Replace("%20", " ").Replace("%26", "&");
                        per_page = Convert.ToInt32(s[1]);
                        page = Convert.ToInt32(s[2]);
                    }
                    else if (s.Length == 4)
                    {
                        candidate = s[0].Replace("%20", " ").Replace("%26", "&");
                        per_page = Convert.ToInt32(s[1]);
                        page = Convert.ToInt32(s[2]);
                        string getThumb = s[3].ToLower();
                    }
                }
            }

            List<mediaFlagJSON> numberOfResults = new List<mediaFlagJSON>();

            string localThemeVideosPath = Path.Combine(locations.defaultThemesPath, Settings.Default.Theme, "Logos", Type);
            string customThemeVideosPath = Path.Combine(locations.themeLocation, Settings.Default.Theme, "Logos", Type);
            if (Directory.Exists(customThemeVideosPath))
            {
                localThemeVideosPath = customThemeVideosPath;
            }

            numberOfResults = nfo_tools.getFormatList(localThemeVideosPath,Type,candidate, page, per_page);

            x = JsonConvert.SerializeObject(numberOfResults);

            ProcessingResult rs = ProcessingResult.SendResponse;
            context.Response.Status = HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.KeepAlive;
            byte[] response = Encoding.UTF8.GetBytes(x);
            context.Response.ContentType = new HttpServer.Headers.ContentTypeHeader("application/json");
            context.Response.Add(new HttpServer.Headers.StringHeader("Cache-Control", "no-cache,public"));
            context.Response.Add(new HttpServer.Headers.StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(response, 0, response.Length);
            rs = ProcessingResult.Abort;
            return rs;
        }






        /// <summary>
        /// Adds a display group and returns it as JSON. The id is one more than the highest
        /// existing group id: ids 1 and 3 give 4, and an empty list gives 1. Because the running
        /// maximum starts at 0, ids below 1 never lower the result below 1. The new group is
        /// appended to the loaded list and the whole list is saved through saveDisplayGroupConfig.
        /// </summary>
        private ProcessingResult handleAddNewDisplayGroupJSON(RequestContext context)
        {
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex parseAlternateImagesRegEx = new Regex(@"\?(.+)\((.+)\)");
                Match m = parseAlternateImagesRegEx.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string f = m.Groups[1].Value;
                    string[] s = m.Groups[2].Value.Split(',');
                    if (s.Length == 1)
                    {
                        int displayid = Convert.ToInt32(s[0]);
                    }
                }
            }
            int newId = 0;
            int highestId = 0;

            // The list returned for -1 is both scanned for the highest id and then extended and
            // saved, so the save writes back exactly what was loaded plus the new group.
            List<displayGroupConfig> dc = nfo_tools.getDisplayGroupConfig(-1);
            foreach (displayGroupConfig d in dc)
            {
                if (d.displaygroupid > highestId)
                {
                    highestId = d.displaygroupid;
                }
            }
            newId = highestId + 1;
            displayGroupConfig newDc = new displayGroupConfig();
            newDc.displaygroupid = newId;
            // The friendly name follows the id, for example "DisplayGroup-4".
            newDc.friendlyname = "DisplayGroup-" + newDc.displaygroupid;
            dc.Add(newDc);
            nfo_tools.saveDisplayGroupConfig(dc);

            string x = JsonConvert.SerializeObject(newDc);

            ProcessingResult rs = ProcessingResult.SendResponse;
            context.Response.Status = HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.KeepAlive;
            byte[] response = Encoding.UTF8.GetBytes(x);
            context.Response.ContentType = new HttpServer.Headers.ContentTypeHeader("application/json");
            context.Response.Add(new HttpServer.Headers.StringHeader("Cache-Control", "no-cache,public"));
            context.Response.Add(new HttpServer.Headers.StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(response, 0, response.Length);
            rs = ProcessingResult.Abort;
            return rs;
        }
        /// <summary>
        /// Adds a display with default settings: 400 wide, 720 high, portrait, at position 0,0,
        /// unrotated, started maximized, trailers on and audio device 0. Its id follows the same
        /// highest-plus-one rule as display groups, computed over displays only. The full display
        /// list, with the new display appended, is saved back.
        /// </summary>
        private ProcessingResult handleAddNewDisplayJSON(RequestContext context)
        {
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex parseAlternateImagesRegEx = new Regex(@"\?(.+)\((.+)\)");
                Match m = parseAlternateImagesRegEx.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string f = m.Groups[1].Value;
                    string[] s = m.Groups[2].Value.Split(',');
                    if (s.Length == 1)
                    {
                        int displayid = Convert.ToInt32(s[0]);
                    }
                }
            }
            int newId = 0;
            int highestId = 0;

            List<displayConfig> dc = nfo_tools.getDisplayConfig(-1);
            foreach (displayConfig d in dc)
            {
                if (d.displayid > highestId)
                {
                    highestId = d.displayid;
                }
            }
            newId = highestId + 1;
            displayConfig newDc = new displayConfig();
            newDc.displayid = newId;
            newDc.audiodevice = 0;
            newDc.height = 720;
            newDc.width = 400;
            newDc.xpos = 0;
            newDc.ypos = 0;
            newDc.rotation = 00;
            newDc.showtrailers = true;
            newDc.startmaximized = true;
            newDc.layout = displayLayout.portrait;
            // The group id is stored as the string "0". handledisplaysingroupJSON converts it back
            // with Convert.ToInt32, so a new display is listed under group 0.
            newDc.displaygroupid = "0";

            newDc.friendlyname = "DisplayID-" + newDc.displayid;
            dc.Add(newDc);
            nfo_tools.saveDisplayConfig(dc);

            string x = JsonConvert.SerializeObject(newDc);

            ProcessingResult rs = ProcessingResult.SendResponse;
            context.Response.Status = HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.KeepAlive;
            byte[] response = Encoding.UTF8.GetBytes(x);
            context.Response.ContentType = new HttpServer.Headers.ContentTypeHeader("application/json");
            context.Response.Add(new HttpServer.Headers.StringHeader("Cache-Control", "no-cache,public"));
            context.Response.Add(new HttpServer.Headers.StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(response, 0, response.Length);
            rs = ProcessingResult.Abort;
            return rs;
        }

        /// <summary>
        /// Returns one of the controller's poster collections as a JSON array, chosen by a single
        /// numeric argument: 0 for not viewed, 1 for viewed and 2 for cached movies. With no query
        /// channelid stays -1, which, like any other unlisted number, falls through to the
        /// not-viewed list.
        /// </summary>
        private ProcessingResult handlePlaylistJSON(RequestContext context)
        {
            int channelid = -1;
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex parseAlternateImagesRegEx = new Regex(@"\?(.+)\((.+)\)");
                Match m = parseAlternateImagesRegEx.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string f = m.Groups[1].Value;
                    string[] s = m.Groups[2].Value.Split(',');
                    if (s.Length == 1)
                    {
                        // A query whose match fails yields one empty part, and Convert.ToInt32("")
                        // throws FormatException instead of using the default.
                        channelid = Convert.ToInt32(s[0]);
                    }
                }
            }

            string x = "";
            switch (channelid)
            {
                case 0:
                    x = JsonConvert.SerializeObject(controller.NotViewedPosters.ToArray());
                    break;
                case 1:
                    x = JsonConvert.SerializeObject(controller.ViewedPosters.ToArray());
                    break;
                case 2:
                    x = JsonConvert.SerializeObject(controller.cachedMovies.ToArray());
                    break;
                default:
                    x = JsonConvert.SerializeObject(controller.NotViewedPosters.ToArray());
                    break;
            }

            ProcessingResult rs = ProcessingResult.SendResponse;
            context.Response.Status = HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.KeepAlive;
            byte[] response = Encoding.UTF8.GetBytes(x);
            context.Response.ContentType = new HttpServer.Headers.ContentTypeHeader("application/json");
            context.Response.Add(new HttpServer.Headers.StringHeader("Cache-Control", "no-cache,public"));
            context.Response.Add(new HttpServer.Headers.StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(response, 0, response.Length);
            rs = ProcessingResult.Abort;
            return rs;
        }

        /// <summary>
        /// Returns related movies for one id as poster list objects. For entries marked cached, the
        /// web thumbnail is replaced with the thumbnail from the poster cache. A failure on one
        /// entry is swallowed and the loop goes on, so that entry keeps whatever thumbnail
        /// getRelatedMoviesXML gave it.
        /// </summary>
        private ProcessingResult handleLocalRelatedPostersJSON(RequestContext context)
        {
            string movieid = "";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex parseAlternateImagesRegEx = new Regex(@"\?(.+)\((.+)\)");
                Match m = parseAlternateImagesRegEx.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string f = m.Groups[1].Value;
                    string[] s = m.Groups[2].Value.Split(',');
                    if (s.Length == 1)
                    {
                        movieid = s[0];
                    }
                }
            }

            // x starts empty and stays empty if any step below throws. The response is then still
            // 200, with a zero-length body rather than "[]".
            string x = "";
            try
            {
                List<posterListObject> posters = nfo_tools.getRelatedMoviesXML(movieid);

                foreach (var local in posters)
                {
                    try
                    {
                        // Only entries whose cached flag is true get a cache lookup, keyed by the
                        // poster id cast to string.
                        if (local.cached == true && local.cached != null)
                        {
                            //this sets the thumbnail
                            local.webThumbnail = nfo_tools.getPosterDisplayObjectFromCache((string)local.posterid, false).thumbnail;
                        }
                    }
                    catch { }
                }

                x = JsonConvert.SerializeObject(posters);
            }
            catch { }
            ProcessingResult rs = ProcessingResult.SendResponse;
            context.Response.Status = HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.KeepAlive;
            byte[] response = Encoding.UTF8.GetBytes(x);
            context.Response.ContentType = new HttpServer.Headers.ContentTypeHeader("application/json");
            context.Response.Add(new HttpServer.Headers.StringHeader("Cache-Control", "no-cache,public"));
            context.Response.Add(new HttpServer.Headers.StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(response, 0, response.Length);
            rs = ProcessingResult.Abort;
            return rs;
        }

        /// <summary>
        /// Returns similar movies from the web lookup for one id as JSON, using the configured
        /// language. Any exception leaves x empty, so the response is an empty 200 body, as in the
        /// local handler.
        /// </summary>
        private ProcessingResult handleWebRelatedPostersJSON(RequestContext context)
        {
            string movieid = "";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex parseAlternateImagesRegEx = new Regex(@"\?(.+)\((.+)\)");
                Match m = parseAlternateImagesRegEx.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string f = m.Groups[1].Value;
                    string[] s = m.Groups[2].Value.Split(',');
                    if (s.Length == 1)
                    {
                        movieid = s[0];
                    }
                }
            }

            string x = "";
            try
            {
                x = JsonConvert.SerializeObject(nfo_tools.getSimilarMovieIds(movieid, Settings.Default.language, 25, true));
            }
            catch { }
            ProcessingResult rs = ProcessingResult.SendResponse;
            context.Response.Status = HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.KeepAlive;
            byte[] response = Encoding.UTF8.GetBytes(x);
            context.Response.ContentType = new HttpServer.Headers.ContentTypeHeader("application/json");
            context.Response.Add(new HttpServer.Headers.StringHeader("Cache-Control", "no-cache,public"));
            context.Response.Add(new HttpServer.Headers.StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(response, 0, response.Length);
            rs = ProcessingResult.Abort;
            return rs;
        }

        /// <summary>
        /// Reports plugin connection status. With no name, or a name of only whitespace, every
        /// value in controller.pluginstatus is returned. With a name, the list holds only that
        /// plugin's entry, so the JSON is an array in both cases.
        /// </summary>
        private ProcessingResult handlePluginStatusJSON(RequestContext context)
        {
            string sysName = "";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex parseAlternateImagesRegEx = new Regex(@"\?(.+)\((.+)\)");
                Match m = parseAlternateImagesRegEx.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string f = m.Groups[1].Value;
                    string[] s = m.Groups[2].Value.Split(',');
                    if (s.Length == 1)
                    {
                        sysName = s[0];
                    }
                }
            }

            List<connectionStatusEventArgs> connList = new List<connectionStatusEventArgs>();
            if(String.IsNullOrWhiteSpace(sysName))
            {
                connList.AddRange(controller.pluginstatus.Values);
            }
            else
            {
                connList.Add(controller.pluginstatus[sysName]);
            }

            string x = JsonConvert.SerializeObject(connList);
            
            ProcessingResult rs = ProcessingResult.SendResponse;
            context.Response.Status = HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.KeepAlive;
            byte[] response = Encoding.UTF8.GetBytes(x);
            context.Response.ContentType = new HttpServer.Headers.ContentTypeHeader("application/json");
            context.Response.Add(new HttpServer.Headers.StringHeader("Cache-Control", "no-cache,public"));
            context.Response.Add(new HttpServer.Headers.StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(response, 0, response.Length);
            rs = ProcessingResult.Abort;
            return rs;
        }
        /// <summary>
        /// Lists the displays whose stored group id equals the requested one. Display group ids are
        /// strings in displayConfig and are converted for each entry, so a stored "07" matches 7.
        /// With no query the id stays -1, which matches only displays stored with group -1.
        /// </summary>
        private ProcessingResult handledisplaysingroupJSON(RequestContext context)
        {

            int displaygroupid = -1;
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex parseAlternateImagesRegEx = new Regex(@"\?(.+)\((.+)\)");
                Match m = parseAlternateImagesRegEx.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string f = m.Groups[1].Value;
                    string[] s = m.Groups[2].Value.Split(',');
                    if (s.Length == 1)
                    {
                        displaygroupid = Convert.ToInt32(s[0]);
                    }
                }
            }
            List<displayConfig> dc = nfo_tools.getDisplayConfig(-1);
            List<displayConfig> returns = new List<displayConfig>();
            foreach (displayConfig d in dc)
            {
                if (Convert.ToInt32(d.displaygroupid) == displaygroupid)
                    returns.Add(d);
            }
            string x = JsonConvert.SerializeObject(returns.ToArray());

            ProcessingResult rs = ProcessingResult.SendResponse;
            context.Response.Status = HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.KeepAlive;
            byte[] response = Encoding.UTF8.GetBytes(x);
            context.Response.ContentType = new HttpServer.Headers.ContentTypeHeader("application/json");
            context.Response.Add(new HttpServer.Headers.StringHeader("Cache-Control", "no-cache,public"));
            context.Response.Add(new HttpServer.Headers.StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(response, 0, response.Length);
            rs = ProcessingResult.Abort;
            return rs;
        }
        private ProcessingResult handledisplaysettingsJSON(RequestContext context)
        {

            int displayid = -1;
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex parseAlternateImagesRegEx = new Regex(@"\?(.+)\((.+)\)");
                Match m = parseAlternateImagesRegEx.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string f = m.Groups[1].Value;
                    string[] s = m.Groups[2].Value.Split(',');
                    if (s.Length == 1)
                    {
                        // Non-numeric text, or the empty part left by a failed match, makes
                        // Convert.ToInt32 throw here.
                        displayid = Convert.ToInt32(s[0]);
                    }
                }
            }
            // With no query, -1 is passed to getDisplayConfig.
            List<displayConfig> dc = nfo_tools.getDisplayConfig(displayid);
            string x = "";
            // Exactly one result is sent as a single JSON object; zero or several results are sent
            // as an array, so "[]" means no display was found and callers must accept both shapes.
            if (dc.Count == 1)
            {
                displayConfig dg = dc[0];
                x = JsonConvert.SerializeObject(dg);
            }
            else
            {
                x = JsonConvert.SerializeObject(dc.ToArray());
            }

            ProcessingResult rs = ProcessingResult.SendResponse;
            context.Response.Status = HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.KeepAlive;
            byte[] response = Encoding.UTF8.GetBytes(x);
            context.Response.ContentType = new HttpServer.Headers.ContentTypeHeader("application/json");
            context.Response.Add(new HttpServer.Headers.StringHeader("Cache-Control", "no-cache,public"));
            context.Response.Add(new HttpServer.Headers.StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(response, 0, response.Length);
            rs = ProcessingResult.Abort;
            return rs;
        }
    }
}
