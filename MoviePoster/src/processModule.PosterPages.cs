/*
 * Builds HTML pages for the embedded web server by reading a template from the Webserver folder
 * under the current directory and replacing brace placeholders such as {title}, {0} or
 * {additionaljs} with data from the poster cache, the live display views, user settings and the
 * license status. Most handlers first parse an optional "?action(args)" suffix from the raw
 * request URI with the same regex, then fill the template, write the UTF-8 bytes to the response
 * body and return SendResponse. The now-playing handlers read the current poster and display
 * config on the WPF dispatcher thread, and build a block of JavaScript calls that toScriptArgument
 * feeds with URI values. The two list editors share the blackListedMovies field and create 120x120
 * web thumbnails on demand.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows;
using HttpServer.Headers;
using HttpServer.Modules;
using MoviePosterCommon;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Drawing;
using PosterUtilities;


namespace MoviePoster
{
    partial class processModule : IModule
    {

        /// <summary>
        /// Renders posterdetail.html for one movie whose id is the parenthesised URI argument, e.g.
        /// "?show(tt123)". The poster comes from the cache, logo paths are derived from its codec,
        /// studio, resolution and rating, and artwork paths point into a "movies/&lt;id-title&gt;"
        /// web folder. The trailer path step sits outside any try block, so an exception there, or
        /// from the template read, leaves the method without writing a response.
        /// </summary>
        private HttpServer.ProcessingResult handlePosterDetails(HttpServer.RequestContext context)
        {
            // Starts as Abort and is switched to SendResponse only after the body is written; an
            // exception before that point propagates instead of returning Abort.
            HttpServer.ProcessingResult result = HttpServer.ProcessingResult.Abort;


            // The path is joined with a backslash onto Environment.CurrentDirectory, so the
            // template is found only when the process runs with the application folder as its
            // working directory.
            string view = System.IO.File.ReadAllText(Environment.CurrentDirectory + @"\Webserver\posterdetail.html");

            // Fallback id used when the URI has no query or the pattern does not match.
            String qimdbid = "test";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                // Greedy groups: "?show(tt123)" gives group 1 "show" and group 2 "tt123"; for
                // "?a(b)(c)" group 1 takes "a(b)" and group 2 "c", because the first group
                // backtracks only to the last "(" that still leaves a closing ")".
                Regex qreg = new Regex(@"\?(.+)\((.+)\)");
                Match match = qreg.Match(context.Request.Uri.OriginalString);
                String action = "";
                if (match.Groups.Count == 3)
                {
                    action = match.Groups[1].Value;
                    String args = match.Groups[2].Value;
                    // The whole argument text becomes the id, with no splitting on commas and no
                    // URL decoding.
                    qimdbid = args;
                }
            }

            // Looks the poster up in the cache by the parsed id; every field read below comes from
            // this object.
            PosterDisplayObject posterObject = nfo_tools.getPosterDisplayObjectFromCache(qimdbid
            , true, null);

            // Hands the configured default resolution, audio and aspect flags to the poster
            // object; this has to precede the Replace calls, which read those fields to build logo
            // file names.
            posterObject.applyDefaultFlags(Properties.Settings.Default.defaultResolutionFlag, Properties.Settings.Default.defaultAudioFlag
                        , Properties.Settings.Default.defaultAspectFlag);
            string audio_image_folder = @"theme/Logos/Audio/";
            string studio_image_folder = @"theme/Logos/Studio/";
            string mpaa_image_folder = @"theme/Logos/MPAA/";

            string movieCacheFolder =
                      @"\movies\";
            // Wildcard search for cache folders whose names start with the id, e.g. "tt123*"
            // matches "tt123-Some Title"; Directory.GetDirectories throws if movieCacheLocation
            // does not exist.
            List<String> cacheMovieFolders = Directory.GetDirectories(locations.movieCacheLocation, qimdbid + "*").ToList();

            if (cacheMovieFolders.Count > 0)
            {
                // Only the first match is used, and GetDirectories does not promise any particular
                // order.
                movieCacheFolder = movieCacheFolder + Path.GetFileName(cacheMovieFolders[0]); ;
            }


            // Exact, case-sensitive match of the rating text to a logo file, e.g. "USA:R" becomes
            // theme/Logos/MPAA/mpaa_r.png. A rating not listed here leaves just the folder path,
            // so {mpaa} then points at the folder with no file name.
            switch (posterObject.mpaaRating)
            {
                case "US:R":
                case "USA:R":
                case "RATED R":
                case "R":
                    mpaa_image_folder += @"mpaa_r.png";
                    break;
                case "PG-13":
                    mpaa_image_folder += @"mpaa_pg13.png";
                    break;
                case "US:G":
                case "USA:G":
                case "RATED G":
                case "G":
                    mpaa_image_folder += @"mpaa_g.png";
                    break;
                case "PG":
                case "RATED PG":
                    mpaa_image_folder += @"mpaa_pg.png";
                    break;
                case "NC-17":
                case "US:NC-17":
                case "USA:NC-17":
                case "RATED NC-17":
                    mpaa_image_folder += @"mpaa_nc17.png";
                    break;
                case "NR":
                case "NOT YET RATED":
                case "NOT RATED":
                    mpaa_image_folder += @"mpaa_nr.png";
                    break;

            }

            // String.Replace swaps every occurrence of each placeholder; the id is HTML-encoded
            // here, while title and tagline are inserted as stored.
            string html = view.Replace("{imdb}", System.Net.WebUtility.HtmlEncode(qimdbid)).Replace("{title}", posterObject.title).Replace("{tagline}", posterObject.tagline);

            string playsAudio = "";
            // The channel count is appended to the codec to form the audio logo name: codec "ac3"
            // with 6 channels gives theme/Logos/Audio/ac36.png, and a count of 0 or below gives
            // ac3.png. The int cast drops any fraction.
            if (posterObject.audioChanels > 0)
            {
                playsAudio = ((int)posterObject.audioChanels).ToString();
            }

            html = html.Replace("{audio}", audio_image_folder + posterObject.audioCodec + playsAudio + ".png");
            html = html.Replace("{studio}", studio_image_folder + posterObject.studio + ".png");
            html = html.Replace("{resolution}", "theme/Logos/Resolution/" + posterObject.resolution + ".png");
            // The folder is MakeValidFileName(imdbid + "-" + title); TrimStart removes leading
            // slashes so "/thumb.jpg" with id "tt1" and title "Up" yields "movies/<valid name of
            // tt1-Up>/thumb.jpg" without a doubled slash.
            html = html.Replace("{thumbnail}", "movies/" + nfo_tools.MakeValidFileName(posterObject.imdbid + "-" + posterObject.title) + "/" + posterObject.thumbnail.TrimStart('/'));
            html = html.Replace("{banner}", "movies/" + nfo_tools.MakeValidFileName(posterObject.imdbid + "-" + posterObject.title) + "/" + posterObject.banner.TrimStart('/'));
            html = html.Replace("{background}", "movies/" + nfo_tools.MakeValidFileName(posterObject.imdbid + "-" + posterObject.title) + "/" + posterObject.background.TrimStart('/'));
            html = html.Replace("{mpaa}", mpaa_image_folder);
            html = html.Replace("{rtcritic}", posterObject.RTcriticRating);
            html = html.Replace("{banner}", "movies/" + nfo_tools.MakeValidFileName(posterObject.imdbid + "-" + posterObject.title) + "/" + posterObject.banner.TrimStart('/'));
            // FileInfo.Name keeps only the last path segment of trailerURL, so a full path or URL
            // reduces to its file name; FileInfo throws on an empty string or invalid path
            // characters.
            String trailerFilename = "movies/" + nfo_tools.MakeValidFileName(posterObject.imdbid + "-" + posterObject.title) + "/" + new FileInfo(posterObject.trailerURL).Name;
            // Only spaces are percent-encoded; other characters stay as they are in the file name.
            html = html.Replace("{trailer}", trailerFilename.Replace(" ", "%20"));

            // Status and body are written only after all substitutions succeed; the response is
            // encoded as UTF-8 regardless of the template's charset declaration.
            context.Response.Status = HttpStatusCode.OK;
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(html);
            context.Response.Body.Write(bytes, 0, bytes.Length);
            result = HttpServer.ProcessingResult.SendResponse;

            return result;
        }


        /// <summary>
        /// Renders the live page for one display: the URI argument list
        /// "displayId[,width[,height]]" picks the display, whose current poster and config supply
        /// the template values. The template depends on the display layout. Width, height,
        /// rotation, font settings and a license notice are passed to the page as JavaScript calls
        /// placed at {additionaljs}. Artwork substitutions run inside a try so a failure there
        /// still sends the partly filled page.
        /// </summary>
        private HttpServer.ProcessingResult handleNowPlaying(HttpServer.RequestContext context)
        {
            displayConfig viewConfig;
            HttpServer.ProcessingResult result = HttpServer.ProcessingResult.Abort;


            string qimdbid = "0";
            // Default is already a quoted script literal, so the page receives setWidth('auto')
            // when no width is given.
            String playWith = "'auto'";
            // "0" acts as the no-height marker tested before setHeight is added.
            string qdid = "0";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex qreg = new Regex(@"\?(.+)\((.+)\)");
                Match match = qreg.Match(context.Request.Uri.OriginalString);
                String action = "";
                if (match.Groups.Count == 3)
                {
                    action = match.Groups[1].Value;
                    String args = match.Groups[2].Value;
                    // Splits on commas: "?np(2,800,600)" gives qimdbid "2", playWith "800" and
                    // qdid "600". With four or more arguments no branch matches and all three
                    // defaults remain.
                    String[] argList = args.Split(',');
                    if (argList.Length == 1)
                    {
                        qimdbid = argList[0];
                    }
                    else if (argList.Length == 2)
                    {

                        qimdbid = argList[0];
                        // Width and height are converted by toScriptArgument because they are
                        // spliced straight into JavaScript source.
                        playWith = toScriptArgument(argList[1]);
                    }
                    else if (argList.Length == 3)
                    {

                        qimdbid = argList[0];
                        playWith = toScriptArgument(argList[1]);
                        qdid = toScriptArgument(argList[2]);
                    }

                }
            }
            // These fresh objects are what the page shows when no display matches the requested
            // id.
            PosterDisplayObject posterObject = new PosterDisplayObject();

            viewConfig = new displayConfig();

            // The first argument is a display number here; Convert.ToInt32 throws FormatException
            // on non-numeric text, which ends the request without a response.
            int did = Convert.ToInt32(qimdbid);
            // Dispatcher.Invoke runs the lambda synchronously on the application's dispatcher
            // thread, so the view accessors are called there and the captured locals are assigned
            // before Invoke returns.
            System.Windows.Application.Current.Dispatcher.Invoke(
            new Action(() =>
            {
                foreach (displayGroup grp in controller.DisplayGroups)
                {
                    foreach (IMoviePosterView posterView in grp.views)
                    {
                        // There is no break, so when several views share the id the last one
                        // visited supplies the config and poster.
                        if (posterView.getCurrentDisplayConfig().displayid == did)
                        {
                            viewConfig = posterView.getCurrentDisplayConfig();
                            posterObject = posterView.getCurrentPoster();
                        }
                    }
                }
            }));

            string view = "";
            // Displays configured as weblandscape get the landscape template; any other layout
            // gets the portrait one.
            if (viewConfig.layout == displayLayout.weblandscape)
            {
                view = System.IO.File.ReadAllText(Environment.CurrentDirectory + @"\Webserver\webviewl.html");
            }
            else
            {
                view = System.IO.File.ReadAllText(Environment.CurrentDirectory + @"\Webserver\webview.html");
            }
            posterObject.applyDefaultFlags(Properties.Settings.Default.defaultResolutionFlag, Properties.Settings.Default.defaultAudioFlag
                        , Properties.Settings.Default.defaultAspectFlag);
            string audio_image_folder = @"theme/Logos/Audio/";
            string studio_image_folder = @"theme/Logos/Studio/";
            string aspect_image_folder = @"theme/Logos/AspectRatio/";
            string mpaa_image_folder = @"theme/Logos/MPAA/";

            string movieCacheFolder =
                      @"\movies\";
            // Same prefix lookup as in handlePosterDetails, here keyed by the first URI argument.
            List<String> cacheMovieFolders = Directory.GetDirectories(locations.movieCacheLocation, qimdbid + "*").ToList();
            if (cacheMovieFolders != null && cacheMovieFolders.Count > 0)
            {
                movieCacheFolder = movieCacheFolder + Path.GetFileName(cacheMovieFolders[0]);

            }

            // Extends the film rating map with game ratings (E, E10+, EC, T, M, in short and long
            // forms) and TV ratings; unmatched text again leaves the bare folder path.
            switch (posterObject.mpaaRating)
            {
                case "US:R":
                case "USA:R":
                case "RATED R":
                case "R":
                    mpaa_image_folder += @"mpaa_r.png";
                    break;
                case "PG-13":
                    mpaa_image_folder += @"mpaa_pg13.png";
                    break;
                case "US:G":
                case "USA:G":
                case "RATED G":
                case "G":
                    mpaa_image_folder += @"mpaa_g.png";
                    break;
                case "PG":
                case "RATED PG":
                    mpaa_image_folder += @"mpaa_pg.png";
                    break;
                case "NC-17":
                case "US:NC-17":
                case "USA:NC-17":
                case "RATED NC-17":
                    mpaa_image_folder += @"mpaa_nc17.png";
                    break;
                case "NR":
                case "NOT YET RATED":
                case "NOT RATED":
                    mpaa_image_folder += @"mpaa_nr.png";
                    break;
                case "E - EVERYONE":
                case "E":
                    mpaa_image_folder += @"esrb-everyone.png";
                    break;
                case "E10+ - EVERYONE 10+":
                case "E10+":
                    mpaa_image_folder += @"esrb-e10.png";
                    break;
                case "EC - EARLY CHILDHOOD":
                case "EC":
                    mpaa_image_folder += @"esrb-ec.png";
                    break;
                case "T - TEEN":
                case "T":
                    mpaa_image_folder += @"esrb-teen.png";
                    break;
                case "M - MATURE":
                case "M":
                    mpaa_image_folder += @"esrb-mature.png";
                    break;
                case "TV-G":
                    mpaa_image_folder += @"TV-G_Certificate_US.png";
                    break;
                case "TV-MA":
                    mpaa_image_folder += @"TV-MA_Certificate_US.png";
                    break;
                case "TV-PG":
                    mpaa_image_folder += @"TV-PG_Certificate_US.png";
                    break;
                case "TV-Y":
                    mpaa_image_folder += @"tv-y.png";
                    break;
                case "TV-Y7":
                    mpaa_image_folder += @"tv-y7.png";
                    break;
                case "TV-14":
                    mpaa_image_folder += @"TV-14_Certificate_US.png";
                    break;

            }

            // The first argument fills both {imdb} and {displayid}.
            string html = view.Replace("{imdb}", qimdbid).Replace("{title}", posterObject.title).Replace("{displayid}", qimdbid).Replace("{tagline}", posterObject.tagline);

            string playsAudio = "";
            if (posterObject.audioChanels > 0)
            {
                playsAudio = ((int)posterObject.audioChanels).ToString();
            }

            //set user default 
            string headerImage = "";
            // The user's header choice wins unless it is Default, in which case the poster's own
            // header is used.
            PosterDisplayHeader mode = new PosterDisplayHeader();

            if (posterObject.userHeader == PosterDisplayHeader.Default)
            {
                mode = posterObject.header;
            }
            else
            {
                mode = posterObject.userHeader;
            }

            // Maps the chosen header to a banner image; custom uses userHeaderImage as stored, and
            // Default or an unlisted value leaves the image empty.
            switch (mode)
            {
                case PosterDisplayHeader.comingSoon:
                    headerImage = @"theme/Banners/Coming%20Soon.png";
                    break;
                case PosterDisplayHeader.nowPlaying:
                    headerImage = @"theme/Banners/Now%20Playing.png";
                    break;
                case PosterDisplayHeader.Rules:
                    headerImage = @"theme/Banners/Welcome.png";
                    break;
                case PosterDisplayHeader.featuring:
                    headerImage = @"theme/Banners/Featuring.png";
                    break;
                case PosterDisplayHeader.custom:
                    headerImage = posterObject.userHeaderImage;
                    break;
                case PosterDisplayHeader.Default:
                    headerImage = "";
                    break;
                default:
                    break;
            }


            //add extra javascript for this display settings

            //rotation
            String additionalJS = "setRotation(" + viewConfig.rotation + ");";

            //set the width and height
            additionalJS = additionalJS + "setWidth(" + playWith + ");";
            // setHeight is added only when qdid is not the literal "0"; "?np(2,800)" yields
            // "setRotation(r);setWidth(800);" with no height call.
            if (qdid != "0")
            {
                additionalJS = additionalJS + "setHeight(" + qdid + ");";
            }

            String licenseInfo = "";
            // Statuses not listed here leave licenseInfo empty, the same as Licensed.
            switch (controller.license.Status)
            {
                case Registration.LicenseStatus.Trial:
                    licenseInfo = " Trial Version";
                    break;
                case Registration.LicenseStatus.Licensed:
                    licenseInfo = "";
                    break;
                case Registration.LicenseStatus.Expired:
                    licenseInfo = "Registration Has Expired";
                    break;
                case Registration.LicenseStatus.TrialEnded:
                    licenseInfo = "Not Registered";
                    break;
                case Registration.LicenseStatus.Setup:
                    licenseInfo = "Not Registered";
                    break;
                case Registration.LicenseStatus.None:
                    licenseInfo = "Not Registered";
                    break;
            }

            // Script that puts the license text into the element with id "rtext"; when licenseInfo
            // is empty it writes an empty font element.
            String licenseJS = "document.getElementById(\"rtext\").innerHTML=   \"<font color='red' style='font-family:Garamond;font-size:16px;margin:0;padding:0;align:center'>"+licenseInfo+"</font>\";";


            //set fonts
            string fonts = "setTaglineFont('" + Properties.Settings.Default.textFont + "','" + Properties.Settings.Default.TextColorHex + "');";
            // Font names and colours from settings are wrapped in single quotes as they are, with
            // no escaping.
            string clockFonts = "setClockFont('" + Properties.Settings.Default.timeClockFont + "','" + Properties.Settings.Default.timeClockColor + "');";
            string timeTextFonts = "setTimeTextFont('" + Properties.Settings.Default.timeTextFont + "','" + Properties.Settings.Default.timeTextColor + "');";

            // Call order in the page: rotation, width, optional height, tagline font, clock font,
            // time text font, license text.
            additionalJS = additionalJS + fonts + clockFonts + timeTextFonts + licenseJS;

            // {header} receives the poster's own header name, not the mode resolved above from
            // userHeader.
            html = html.Replace("{header}", posterObject.header.ToString());
            html = html.Replace("{headerimage}", headerImage);
            html = html.Replace("{refreshsecs}", Properties.Settings.Default.upcomingPosterInterval.ToString());
            html = html.Replace("{audio}", audio_image_folder + posterObject.audioCodec + playsAudio + ".png");
            html = html.Replace("{aspect}", aspect_image_folder + posterObject.aspectRatio + ".png");
            html = html.Replace("{studio}", studio_image_folder + posterObject.studio + ".png");
            // Halves TmdbVoteAverage, so an average of 8 becomes 4.
            html = html.Replace("{star}", (posterObject.TmdbVoteAverage / 2).ToString());

            // Must run after additionalJS is complete, since later changes to the string would not
            // reach the page.
            html = html.Replace("{additionaljs}", additionalJS);

            // Any exception here, such as a null thumbnail, banner or background or an empty
            // trailerURL, stops the remaining replacements; their placeholders stay in the page
            // and the response is still sent.
            try
            {
                html = html.Replace("{resolution}", "theme/Logos/Resolution/" + posterObject.resolution + ".png");
                html = html.Replace("{thumbnail}", "movies/" + nfo_tools.MakeValidFileName(posterObject.imdbid + "-" + posterObject.title) + "/" + posterObject.thumbnail.TrimStart('/'));
                html = html.Replace("{background}", "movies/" + nfo_tools.MakeValidFileName(posterObject.imdbid + "-" + posterObject.title) + "/" + posterObject.background.TrimStart('/'));
                html = html.Replace("{mpaa}", mpaa_image_folder);
                html = html.Replace("{rtcritic}", posterObject.RTcriticRating);
                html = html.Replace("{banner}", "movies/" + nfo_tools.MakeValidFileName(posterObject.imdbid + "-" + posterObject.title) + "/" + posterObject.banner.TrimStart('/'));
                String trailerFilename = "movies/" + nfo_tools.MakeValidFileName(posterObject.imdbid + "-" + posterObject.title) + "/" + new FileInfo(posterObject.trailerURL).Name;
                html = html.Replace("{trailer}", trailerFilename.Replace(" ", "%20"));
            }
            catch
            {
            }
            // Reached whether or not the artwork block above completed.
            context.Response.Status = HttpStatusCode.OK;
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(html);
            context.Response.Body.Write(bytes, 0, bytes.Length);
            result = HttpServer.ProcessingResult.SendResponse;

            return result;
        }

        /// <summary>
        /// Landscape variant of handleNowPlaying: it reads webviewl.html whatever the display
        /// layout, uses only the film rating map, and also fills {logoimage} from the poster's
        /// logo. Argument parsing, display lookup, header choice and the injected script are the
        /// same.
        /// </summary>
        private HttpServer.ProcessingResult handleNowPlayingLandscape(HttpServer.RequestContext context)
        {
            displayConfig viewConfig;
            HttpServer.ProcessingResult result = HttpServer.ProcessingResult.Abort;


            // Read up front, before the display is known, since this handler does not choose
            // between templates.
            string view = System.IO.File.ReadAllText(Environment.CurrentDirectory + @"\Webserver\webviewl.html");

            string qimdbid = "0";
            String playWith = "'auto'";
            string qdid = "0";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex qreg = new Regex(@"\?(.+)\((.+)\)");
                Match match = qreg.Match(context.Request.Uri.OriginalString);
                String action = "";
                if (match.Groups.Count == 3)
                {
                    action = match.Groups[1].Value;
                    String args = match.Groups[2].Value;
                    String[] argList = args.Split(',');
                    if (argList.Length == 1)
                    {
                        qimdbid = argList[0];
                    }
                    else if (argList.Length == 2)
                    {
                        qimdbid = argList[0];
                        playWith = toScriptArgument(argList[1]);
                    }
                    else if (argList.Length == 3)
                    {
                        qimdbid = argList[0];
                        playWith = toScriptArgument(argList[1]);
                        qdid = toScriptArgument(argList[2]);
                    }
                }
            }
            PosterDisplayObject posterObject = new PosterDisplayObject();

            viewConfig = new displayConfig();

            // Non-numeric first arguments throw here, as in handleNowPlaying.
            int did = Convert.ToInt32(qimdbid);
            // Synchronous lookup on the dispatcher thread; the last view with a matching id wins.
            System.Windows.Application.Current.Dispatcher.Invoke(
            new Action(() =>
            {
                foreach (displayGroup grp in controller.DisplayGroups)
                {
                    foreach (IMoviePosterView posterView in grp.views)
                    {
                        if (posterView.getCurrentDisplayConfig().displayid == did)
                        {
                            viewConfig = posterView.getCurrentDisplayConfig();
                            posterObject = posterView.getCurrentPoster();
                        }
                    }
                }
            }));

            posterObject.applyDefaultFlags(Properties.Settings.Default.defaultResolutionFlag, Properties.Settings.Default.defaultAudioFlag
                        , Properties.Settings.Default.defaultAspectFlag);
            string audio_image_folder = @"theme/Logos/Audio/";
            string studio_image_folder = @"theme/Logos/Studio/";
            string aspect_image_folder = @"theme/Logos/AspectRatio/";
            string mpaa_image_folder = @"theme/Logos/MPAA/";

            string movieCacheFolder = @"\movies\";
            List<String> cacheMovieFolders = Directory.GetDirectories(locations.movieCacheLocation, qimdbid + "*").ToList();
            if (cacheMovieFolders != null && cacheMovieFolders.Count > 0)
            {
                movieCacheFolder = movieCacheFolder + Path.GetFileName(cacheMovieFolders[0]);

            }

            // Only film ratings are mapped here; game and TV rating strings fall through to the
            // bare folder path.
            switch (posterObject.mpaaRating)
            {
                case "US:R":
                case "USA:R":
                case "RATED R":
                case "R":
                    mpaa_image_folder += @"mpaa_r.png";
                    break;
                case "PG-13":
                    mpaa_image_folder += @"mpaa_pg13.png";
                    break;
                case "US:G":
                case "USA:G":
                case "RATED G":
                case "G":
                    mpaa_image_folder += @"mpaa_g.png";
                    break;
                case "PG":
                case "RATED PG":
                    mpaa_image_folder += @"mpaa_pg.png";
                    break;
                case "NC-17":
                case "US:NC-17":
                case "USA:NC-17":
                case "RATED NC-17":
                    mpaa_image_folder += @"mpaa_nc17.png";
                    break;
                case "NR":
                case "NOT YET RATED":
                case "NOT RATED":
                    mpaa_image_folder += @"mpaa_nr.png";
                    break;

            }

            string html = view.Replace("{imdb}", qimdbid).Replace("{title}", posterObject.title).Replace("{displayid}", qimdbid).Replace("{tagline}", posterObject.tagline);

            string playsAudio = "";
            if (posterObject.audioChanels > 0)
            {
                playsAudio = ((int)posterObject.audioChanels).ToString();
            }

            //set user default 
            string headerImage = "";
            // No initializer is needed because both branches below assign it.
            PosterDisplayHeader mode;
            if (posterObject.userHeader == PosterDisplayHeader.Default)
            {
                mode = posterObject.header;
            }
            else
            {
                mode = posterObject.userHeader;
            }

            // Same banner mapping as the portrait page.
            switch (mode)
            {
                case PosterDisplayHeader.comingSoon:
                    headerImage = @"theme/Banners/Coming%20Soon.png";
                    break;
                case PosterDisplayHeader.nowPlaying:
                    headerImage = @"theme/Banners/Now%20Playing.png";
                    break;
                case PosterDisplayHeader.Rules:
                    headerImage = @"theme/Banners/Welcome.png";
                    break;
                case PosterDisplayHeader.featuring:
                    headerImage = @"theme/Banners/Featuring.png";
                    break;
                case PosterDisplayHeader.custom:
                    headerImage = posterObject.userHeaderImage;
                    break;
                case PosterDisplayHeader.Default:
                    headerImage = "";
                    break;
                default:
                    break;
            }


            //add extra javascript for this display settings

            //rotation
            String additionalJS = "setRotation(" + viewConfig.rotation + ");";

            //set the width and height
            additionalJS = additionalJS + "setWidth(" + playWith + ");";
            // Height call is skipped when qdid is the literal "0".
            if (qdid != "0")
            {
                additionalJS = additionalJS + "setHeight(" + qdid + ");";
            }

            String licenseInfo = "";
            switch (controller.license.Status)
            {
                case Registration.LicenseStatus.Trial:
                    licenseInfo = " Trial Version";
                    break;
                case Registration.LicenseStatus.Licensed:
                    licenseInfo = "";
                    break;
                case Registration.LicenseStatus.Expired:
                    licenseInfo = "Registration Has Expired";
                    break;
                case Registration.LicenseStatus.TrialEnded:
                    licenseInfo = "Not Registered";
                    break;
                case Registration.LicenseStatus.Setup:
                    licenseInfo = "Not Registered";
                    break;
                case Registration.LicenseStatus.None:
                    licenseInfo = "Not Registered";
                    break;
            }

            String licenseJS = "document.getElementById(\"rtext\").innerHTML=   \"<font color='red' style='font-family:Garamond;font-size:16px;margin:0;padding:0;align:center'>" + licenseInfo + "</font>\";";


            //set fonts
            string fonts = "setTaglineFont('" + Properties.Settings.Default.textFont + "','" + Properties.Settings.Default.TextColorHex + "');";
            string clockFonts = "setClockFont('" + Properties.Settings.Default.timeClockFont + "','" + Properties.Settings.Default.timeClockColor + "');";
            string timeTextFonts = "setTimeTextFont('" + Properties.Settings.Default.timeTextFont + "','" + Properties.Settings.Default.timeTextColor + "');";

            additionalJS = additionalJS + fonts + clockFonts + timeTextFonts + licenseJS;

            // {header} again gets the poster's header name rather than the resolved mode.
            html = html.Replace("{header}", posterObject.header.ToString());
            html = html.Replace("{headerimage}", headerImage);
            html = html.Replace("{refreshsecs}", Properties.Settings.Default.upcomingPosterInterval.ToString());
            html = html.Replace("{audio}", audio_image_folder + posterObject.audioCodec + playsAudio + ".png");
            html = html.Replace("{studio}", studio_image_folder + posterObject.studio + ".png");
            html = html.Replace("{aspect}", aspect_image_folder + posterObject.aspectRatio + ".png");
            html = html.Replace("{star}", (posterObject.TmdbVoteAverage / 2).ToString());

            html = html.Replace("{additionaljs}", additionalJS);

            try
            {
                html = html.Replace("{resolution}", "theme/Logos/Resolution/" + posterObject.resolution + ".png");
                html = html.Replace("{thumbnail}", "movies/" + nfo_tools.MakeValidFileName(posterObject.imdbid + "-" + posterObject.title) + "/" + posterObject.thumbnail.TrimStart('/'));
                html = html.Replace("{background}", "movies/" + nfo_tools.MakeValidFileName(posterObject.imdbid + "-" + posterObject.title) + "/" + posterObject.background.TrimStart('/'));
                // A null logo throws here, which also leaves {mpaa}, {rtcritic}, {banner} and
                // {trailer} unreplaced.
                html = html.Replace("{logoimage}", "movies/" + nfo_tools.MakeValidFileName(posterObject.imdbid + "-" + posterObject.title) + "/" + posterObject.logo.TrimStart('/'));
                html = html.Replace("{mpaa}", mpaa_image_folder);
                html = html.Replace("{rtcritic}", posterObject.RTcriticRating);
                html = html.Replace("{banner}", "movies/" + nfo_tools.MakeValidFileName(posterObject.imdbid + "-" + posterObject.title) + "/" + posterObject.banner.TrimStart('/'));
                String trailerFilename = "movies/" + nfo_tools.MakeValidFileName(posterObject.imdbid + "-" + posterObject.title) + "/" + new FileInfo(posterObject.trailerURL).Name;
                html = html.Replace("{trailer}", trailerFilename.Replace(" ", "%20"));
            }
            catch
            {
            }
            context.Response.Status = HttpStatusCode.OK;
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(html);
            context.Response.Body.Write(bytes, 0, bytes.Length);
            result = HttpServer.ProcessingResult.SendResponse;

            return result;
        }


        /// <summary>
        /// Renders customListEdit.html: a checkbox gallery of cached movies not on the blacklist,
        /// with boxes ticked for movies already in the named custom list. The list name is the
        /// URL-decoded URI argument and selects the file &lt;listLocation&gt;/&lt;name&gt;.txt.
        /// Missing web thumbnails are generated along the way, and a movie whose entry throws is
        /// left out.
        /// </summary>
        private HttpServer.ProcessingResult handleCustomListEdit(HttpServer.RequestContext context)
        {
            HttpServer.ProcessingResult result = HttpServer.ProcessingResult.Abort;


            string view = System.IO.File.ReadAllText(Environment.CurrentDirectory + @"\Webserver\customListEdit.html");

            // Loads the cached movies that make up the gallery.
            List<PosterDisplayObject> cacheMovies = nfo_tools.getPosterDisplayObjectsFromCache(false, "", 0, 0, "");
            string galleryDetails = "";
            String qlistName = "test";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex qreg = new Regex(@"\?(.+)\((.+)\)");
                Match match = qreg.Match(context.Request.Uri.OriginalString);
                String action = "";
                if (match.Groups.Count == 3)
                {
                    action = match.Groups[1].Value;
                    String args = match.Groups[2].Value;
                    qlistName = System.Net.WebUtility.UrlDecode(args);
                }
            }
            // Path.GetFileName keeps only the last segment of the decoded name, so "Kids" maps to
            // listLocation\Kids.txt and any directory part of the name is dropped before ".txt" is
            // appended.
            String fname = System.IO.Path.Combine(locations.listLocation, System.IO.Path.GetFileName(qlistName) + ".txt");
            customList cl = new customList(fname);
            List<String> clCodes = new List<string>();
            List<posterListObject> clObjects = cl.getCustomList();
            // Collects the ids already in the list so each gallery checkbox can be pre-ticked;
            // List.Contains is a linear scan per movie.
            foreach (posterListObject obj in clObjects)
            {
                clCodes.Add(obj.posterid);
            }

            // Reloads the blacklist into the shared field on each request so edits made elsewhere
            // are reflected.
            blackListedMovies = new customList(locations.blacklistLocation);
            //create gallery
            foreach (PosterDisplayObject obj in cacheMovies)
            {
                // An exception for one movie, e.g. a null thumbnail, drops that movie from the
                // gallery with nothing logged.
                try
                {
                    // Blacklisted movies are left out of the list editor entirely.
                    if (!blackListedMovies.contains(obj.imdbid))
                    {
                        // The thumbnail path without leading slashes serves both as the
                        // web-relative target under weblocation and as the source path under
                        // Cache\Movies.
                        string web_thumb = obj.thumbnail.TrimStart('/');
                        String web_thumb_fullpath = Path.Combine(
                                                       locations.weblocation, web_thumb);
                        //generate web thumbnails if they don't exist

                        if (!File.Exists(web_thumb_fullpath))
                        {
                            // The thumbnail is made only when the web copy is missing; the source
                            // is read from Cache\Movies under the current directory and a failure
                            // is logged, with the gallery entry still emitted.
                            try
                            {
                                System.Drawing.Image image = System.Drawing.Image.FromFile(
                                              System.Environment.CurrentDirectory +
                                              @"\Cache\Movies\" + web_thumb);
                                // Scales to a fixed 120x120 regardless of the source's aspect
                                // ratio; the abort callback returning false and IntPtr.Zero are
                                // the values this GDI+ API expects.
                                System.Drawing.Image thumb = image.GetThumbnailImage(
                                                            120, 120,
                                                            () => false, IntPtr.Zero);
                                thumb.Save(web_thumb_fullpath);

                            }

                            catch (Exception e)
                            {
                                PosterController.LogWriter.WriteLine("Unable to save web thumb " + e.Message);
                            }
                        }

                        String chkbx = "";
                        // Pre-ticks the box when the movie's imdbid is among the list's poster
                        // ids.
                        if (clCodes.Contains(obj.imdbid))
                        {
                            chkbx = "checked";
                        }
                        // Each movie becomes a fieldset holding a checkbox whose id is the imdbid,
                        // and a label whose image starts as black.jpg with the real thumbnail URL
                        // under /temp/ carried in data-original.
                        galleryDetails = galleryDetails + "<fieldset  title='" + obj.title + "' data-role='controlgroup'>\r\n";
                        galleryDetails = galleryDetails + @"<li><input type='checkbox' id='" + obj.imdbid + @"' class='custom' " + chkbx + "/>\r\n";
                        galleryDetails = galleryDetails + @"<label for='" + obj.imdbid + "'> " + obj.title + @" <img align= 'left' data-original=""/temp/" + obj.thumbnail + @""" src=""black.jpg"" height=""100"" class = ""lazy""/></label>" + "\r\n";
                        galleryDetails = galleryDetails + "</li></fieldset>\r\n";
                    }
                }
                catch
                {

                }

            }



            // {0} receives the whole gallery, and the list name is HTML-encoded before it is
            // echoed into the page.
            string html = view.Replace("{0}", galleryDetails);
            html = html.Replace("{listName}", System.Net.WebUtility.HtmlEncode(qlistName));
            context.Response.Status = HttpStatusCode.OK;
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(html);
            context.Response.Body.Write(bytes, 0, bytes.Length);
            result = HttpServer.ProcessingResult.SendResponse;

            return result;
        }


        /// <summary>
        /// Renders blacklistEdit.html: a checkbox gallery of every cached movie whose entry builds
        /// without an exception, ticked when it is on the blacklist. The URI argument is only
        /// echoed back as {listName}; it is not decoded and selects no file. Web thumbnails are
        /// generated as in handleCustomListEdit.
        /// </summary>
        private HttpServer.ProcessingResult handleBlacklistEdit(HttpServer.RequestContext context)
        {
            // Reloads the shared blacklist field before the gallery is built, so the ticks reflect
            // the file as it is now.
            blackListedMovies = new customList(locations.blacklistLocation);
            HttpServer.ProcessingResult result = HttpServer.ProcessingResult.Abort;


            string view = System.IO.File.ReadAllText(Environment.CurrentDirectory + @"\Webserver\blacklistEdit.html");

            List<PosterDisplayObject> cacheMovies = nfo_tools.getPosterDisplayObjectsFromCache(false, "", 0, 0, "");
            string galleryDetails = "";
            String qlistName = "test";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex qreg = new Regex(@"\?(.+)\((.+)\)");
                Match match = qreg.Match(context.Request.Uri.OriginalString);
                String action = "";
                if (match.Groups.Count == 3)
                {
                    action = match.Groups[1].Value;
                    String args = match.Groups[2].Value;
                    // Taken raw, without the URL decoding used by the custom list editor.
                    qlistName = args;
                }
            }

            //create gallery
            foreach (PosterDisplayObject obj in cacheMovies)
            {
                // A failing entry is skipped silently, so the gallery can be shorter than the
                // cache.
                try
                {
                    string web_thumb = obj.thumbnail.TrimStart('/');
                    String web_thumb_fullpath = Path.Combine(
                                                   locations.weblocation, web_thumb);
                    //generate web thumbnails if they don't exist

                    if (!File.Exists(web_thumb_fullpath))
                    {
                        // Thumbnail creation failures are logged and do not stop the entry from
                        // being added.
                        try
                        {
                            System.Drawing.Image image = System.Drawing.Image.FromFile(
                                          System.Environment.CurrentDirectory +
                                          @"\Cache\Movies\" + web_thumb);
                            System.Drawing.Image thumb = image.GetThumbnailImage(
                                                        120, 120,
                                                        () => false, IntPtr.Zero);
                            thumb.Save(web_thumb_fullpath);

                        }

                        catch (Exception e)
                        {
                            PosterController.LogWriter.WriteLine("Unable to save web thumb " + e.Message);
                        }
                    }

                    String chkbx = "";
                    // Tick state comes from the blacklist itself rather than from a named list.
                    if (blackListedMovies.contains(obj.imdbid))
                    {
                        chkbx = "checked";
                    }
                    // Same fieldset and checkbox markup as the custom list editor, keyed by
                    // imdbid.
                    galleryDetails = galleryDetails + "<fieldset  title='" + obj.title + "' data-role='controlgroup'>\r\n";
                    galleryDetails = galleryDetails + @"<li><input type='checkbox' id='" + obj.imdbid + @"' class='custom' " + chkbx + "/>\r\n";
                    galleryDetails = galleryDetails + @"<label for='" + obj.imdbid + "'> " + obj.title + @" <img align= 'left' data-original=""/temp/" + obj.thumbnail + @""" src=""black.jpg"" height=""100"" class = ""lazy""/></label>" + "\r\n";
                    galleryDetails = galleryDetails + "</li></fieldset>\r\n";
                }
                catch
                {

                }

            }



            // The list name is HTML-encoded before insertion.
            string html = view.Replace("{0}", galleryDetails);
            html = html.Replace("{listName}", System.Net.WebUtility.HtmlEncode(qlistName));
            context.Response.Status = HttpStatusCode.OK;
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(html);
            context.Response.Body.Write(bytes, 0, bytes.Length);
            result = HttpServer.ProcessingResult.SendResponse;

            return result;
        }


        /// <summary>
        /// Renders showtimes.html as a list with one item per showtime entry: the movie's banner,
        /// its title and the showtime text, plus an Options link. The item id carries showtimeguid
        /// so the page can address that entry. An entry whose poster lookup or thumbnail step
        /// throws is skipped.
        /// </summary>
        private HttpServer.ProcessingResult handleShowtimes(HttpServer.RequestContext context)
        {
            HttpServer.ProcessingResult result = HttpServer.ProcessingResult.Abort;


            string view = System.IO.File.ReadAllText(Environment.CurrentDirectory + @"\Webserver\showtimes.html");

            //get the showtime data
            List<ShowtimeBox.showtimeinstance> showtimes = nfo_tools.getShowtimeData();


            string galleryDetails = "";

            //create gallery
            foreach (ShowtimeBox.showtimeinstance showtimeinstance in showtimes)
            {
                try
                {
                    // Cache lookup by the showtime's imdbid; a failure here skips only this entry.
                    PosterDisplayObject obj = nfo_tools.getPosterDisplayObjectFromCache(showtimeinstance.imdbid, false, null);
                    // Runs before the markup that refers to the banner under /temp/.
                    nfo_tools.saveExtraArtThumb(obj);
                    // Builds one list item whose id is the showtime guid and whose image starts as
                    // black.jpg with the banner URL in data-original.
                    galleryDetails = galleryDetails + "<li class=\"movie\" " + " id=\"" + showtimeinstance.showtimeguid + "\" " + " title='" + obj.title + "' text-align:\"right\" \"><a class=\"title\" href=\"#\"><img class=\"lazy\" data-original=\"/temp/" + obj.banner + @""" src=""black.jpg"" height=""100"" /><div style=""text-align:right""> <h3>" + obj.title + @" </h3><p>" + showtimeinstance.showtimeData.ShowtimeText + "</p></div></a>" + "<a href='#' class='confirm_delete'>Options</a>" + "</li>";
                }
                catch
                {

                }

            }

            // Only {0} is filled on this page.
            string html = view.Replace("{0}", galleryDetails);
            context.Response.Status = HttpStatusCode.OK;
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(html);
            context.Response.Body.Write(bytes, 0, bytes.Length);
            result = HttpServer.ProcessingResult.SendResponse;

            return result;
        }

        private static string toScriptArgument(string value)
        {
            double number;
            // NumberStyles.Float allows surrounding whitespace, a sign, a decimal point and an
            // exponent but no thousands separator, and the value is returned as given rather than
            // reformatted.
            if (double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number))
            {
                return value;
            }
            // Strips one pair of matching single or double quotes, e.g. "\"wide\"" becomes wide; a
            // lone quote character has length 1, stays as is and is escaped below.
            if (value.Length >= 2 && ((value[0] == '\'' && value[value.Length - 1] == '\'') || (value[0] == '"' && value[value.Length - 1] == '"')))
            {
                value = value.Substring(1, value.Length - 2);
            }
            // The literal is always single-quoted, so quotes from the input never reach the script
            // unescaped.
            System.Text.StringBuilder sb = new System.Text.StringBuilder("'");
            foreach (char c in value)
            {
                // The c < 128 test keeps the pass-through to ASCII letters and digits, since
                // char.IsLetterOrDigit also accepts other Unicode letters.
                if (c < 128 && char.IsLetterOrDigit(c))
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                }
            }
            sb.Append("'");
            return sb.ToString();
        }
    }
}
