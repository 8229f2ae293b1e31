/*
 * Serves the web pages and JSON answers for searching games, movies and TV shows, listing cached
 * movies for showtimes, picking alternate posters, and showing the about, settings, remote and
 * poster-option pages. Most handlers take a value written as ?key(value) in the raw URL and query
 * a lookup service or the movie cache with it. Each usable hit becomes an HTML list item or a
 * searchResult record. HTML handlers load a template from the Webserver folder and fill its
 * placeholders, while JSON handlers serialize an array. Each then writes the UTF-8 body with
 * status OK and returns SendResponse, reading shared settings and folder paths from static state.
 */
using HttpServer;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;



namespace MoviePoster
{
    partial class processModule : HttpServer.Modules.IModule
    {

        /// <summary>
        /// Builds the game search page. The decoded query value goes to getGamesDBByCriteria with a
        /// null second argument. Each hit with a cover URL becomes a poster list item whose id is
        /// thegamedbid.
        /// </summary>
        private ProcessingResult handleGameSearch(RequestContext context)
        {
            ProcessingResult processed = ProcessingResult.Abort;

            //Open file and load into string.
            String webString;
            // The template path is built from the process's current directory, so the page is
            // found only when the server runs from the folder holding Webserver. A missing file
            // throws out of this handler before any response is written.
            webString = System.IO.File.ReadAllText(System.Environment.CurrentDirectory + @"\Webserver\gamesearchResult.html");
            String searchstring = "";
           

            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                // The query is parsed by hand rather than as name=value pairs. For a URL ending
                // ?q(star wars), group 1 is q and group 2 is star wars. The greedy groups make
                // group 2 run to the final ")" and group 1 end at the last "(" that still has text
                // and a ")" after it.
                Regex regex = new Regex(@"\?(.+)\((.+)\)");
                Match match = regex.Match(context.Request.Uri.OriginalString);
                // Groups.Count reports the pattern's two groups plus the whole match, so it is 3
                // here even when Match fails. In that case both values are empty strings and
                // searchstring ends up empty.
                if (match.Groups.Count == 3)
                {
                    string key = match.Groups[1].Value;
                    string value = match.Groups[2].Value;
                    // UrlDecode turns %20 and + into spaces, so a query of star%20wars is searched
                    // as star wars.
                    searchstring = WebUtility.UrlDecode(value);
                }
            }
            String returnHTML = "";

           
           // The page and the JSON game handler make the same criteria call, so both start from
           // the same hits. They differ only in the filter each applies afterwards.
           System.Collections.Generic.List<xbox360MediaInterface.gameData> results = xbox360MediaInterface.giantBomb.getGamesDBByCriteria(searchstring, null);
                                  
           
            foreach(xbox360MediaInterface.gameData item in results)
            { 
                //ignore those with no covers for now.
                if (item.coverURL != null && item.coverURL.Length > 1)
                {
                    // Only hits whose coverURL is longer than one character reach here, yet the
                    // image shown is thumbnailURL. The URL goes into data-original while src stays
                    // black.jpg, and the title is HTML-encoded for both the title attribute and
                    // the heading.
                    returnHTML += "<li class=\"movie\"  id=\"" + item.thegamedbid + "\"  title=\"" + WebUtility.HtmlEncode(item.title) + "\"><a class=\"poster\" href=\"#\"><img data-original=\"" + item.thumbnailURL + "\" src=\"black.jpg\" height=\"100\" class=\"lazy\"/> <h3>" + WebUtility.HtmlEncode(item.title) + " </h3></a><a href='#' class='confirm_add' >Add Poster</a></li>";

                }
            }
                // All list items replace the {0} placeholder in one step. With no usable hits the
                // placeholder becomes an empty string and the page shows no items.
                string returnString = webString.Replace("{0}", returnHTML);
                // The search text is echoed HTML-encoded into {searchString}. Here the %20
                // replacement changes nothing, because the value was already URL-decoded.
                returnString = returnString.Replace("{searchString}", WebUtility.HtmlEncode(searchstring.Replace("%20", " ")));

                // Every handler ends the same way. The whole page is built in memory, encoded as
                // UTF-8 and written to the body in a single call.
                context.Response.Status = HttpStatusCode.OK;
                var buffer = System.Text.Encoding.UTF8.GetBytes(returnString);
                context.Response.Body.Write(buffer, 0, buffer.Length);
                processed = ProcessingResult.SendResponse;
                return processed;

           
        }

        /// <summary>
        /// Answers the game search as JSON. A hit is kept only when both thegamedbid and
        /// thumbnailURL have non-blank text, and it becomes a searchResult with type game. For
        /// example, two hits where one lacks a thumbnail serialize to a one-element array.
        /// </summary>
        private ProcessingResult handleGameSearchJSON(RequestContext context)
        {
            ProcessingResult processed = ProcessingResult.Abort;

            
            String searchstring = "";


            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex regex = new Regex(@"\?(.+)\((.+)\)");
                Match match = regex.Match(context.Request.Uri.OriginalString);
                if (match.Groups.Count == 3)
                {
                    string key = match.Groups[1].Value;
                    string value = match.Groups[2].Value;
                    searchstring = WebUtility.UrlDecode(value);
                }
            }


            System.Collections.Generic.List<searchResult> searchResultList = new System.Collections.Generic.List<searchResult>();



            // This is the same criteria call as the HTML game page, but this handler tests the id
            // and thumbnail instead of coverURL. So a hit can appear in one form of the search and
            // not the other.
            System.Collections.Generic.List<xbox360MediaInterface.gameData> results = xbox360MediaInterface.giantBomb.getGamesDBByCriteria(searchstring, null);


            foreach (xbox360MediaInterface.gameData item in results)
            {
                //ignore those with no covers for now.
                if (!string.IsNullOrEmpty(item.thegamedbid) && !String.IsNullOrWhiteSpace(item.thegamedbid) && !string.IsNullOrEmpty(item.thumbnailURL) && !String.IsNullOrWhiteSpace(item.thumbnailURL))
                {
                    searchResult newsearch = new searchResult();
                    newsearch.id = item.thegamedbid;
                    newsearch.type = "game";
                    newsearch.title = item.title;
                    newsearch.image = item.thumbnailURL;

                    searchResultList.Add(newsearch);
                }
            }

            
            // The list is turned into an array and Json.NET writes one object per kept hit. When
            // nothing passed the filter, the body is [].
            string returnString =  Newtonsoft.Json.JsonConvert.SerializeObject(searchResultList.ToArray());

            context.Response.Status = HttpStatusCode.OK;
            var buffer = System.Text.Encoding.UTF8.GetBytes(returnString);
            context.Response.Body.Write(buffer, 0, buffer.Length);
            processed = ProcessingResult.SendResponse;
            return processed;


        }

        /// <summary>
        /// Answers the movie search as JSON. The raw query value goes to tmdbSearch with the
        /// configured language, and hits without a non-blank imdb_id or poster_path are dropped.
        /// The rest become searchResult records of type movie keyed by their imdb_id.
        /// </summary>
        private ProcessingResult handleMovieSearchJSON(RequestContext context)
        {
            ProcessingResult processed = ProcessingResult.Abort;


            String searchstring = "";


            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex regex = new Regex(@"\?(.+)\((.+)\)");
                Match match = regex.Match(context.Request.Uri.OriginalString);
                if (match.Groups.Count == 3)
                {
                    string key = match.Groups[1].Value;
                    string value = match.Groups[2].Value;
                    // Unlike the game handlers, this value is not URL-decoded, so percent escapes
                    // such as %20 reach tmdbSearch as written.
                    searchstring = value;
                }
            }

            //inefficient but once?
            WatTmdb.V3.Tmdb tmdb = new WatTmdb.V3.Tmdb(MoviePosterCommon.APIKeys.tmdbkey, Properties.Settings.Default.language);
            // A new Tmdb client and configuration are fetched on every call only to learn the
            // image base URL that poster paths are appended to.
            WatTmdb.V3.TmdbConfiguration tmdbconfig = tmdb.GetConfiguration();
            string tmdburl = tmdbconfig.images.base_url;
            string tmdbthumbsize = "w185";


            //do a move search        
            System.Collections.Generic.List<WatTmdb.V3.TmdbMovie> movieResults = PosterUtilities.nfo_tools.tmdbSearch(searchstring, Properties.Settings.Default.language);

            System.Collections.Generic.List<searchResult> searchResultList = new System.Collections.Generic.List<searchResult>();



            foreach (WatTmdb.V3.TmdbMovie item in movieResults)
            {
                //ignore those with no imdb id or poster
                if (!string.IsNullOrEmpty(item.imdb_id) && !String.IsNullOrWhiteSpace(item.imdb_id) && !string.IsNullOrEmpty(item.poster_path) && !String.IsNullOrWhiteSpace(item.poster_path))
                {
                    searchResult newsearch = new searchResult();
                    newsearch.id = item.imdb_id;
                    newsearch.type = "movie";
                    newsearch.title = item.title;
                    // The image URL is the base URL, then tmdbthumbsize, then the poster path. A
                    // poster path of /abc.jpg gives base_url followed by w185/abc.jpg.
                    newsearch.image = tmdburl + tmdbthumbsize + item.poster_path;

                    searchResultList.Add(newsearch);
                }
            }


            // As with the game JSON, an empty search or a search with no hit that has both fields
            // yields [].
            string returnString = Newtonsoft.Json.JsonConvert.SerializeObject(searchResultList.ToArray());

            context.Response.Status = HttpStatusCode.OK;
            var buffer = System.Text.Encoding.UTF8.GetBytes(returnString);
            context.Response.Body.Write(buffer, 0, buffer.Length);
            processed = ProcessingResult.SendResponse;
            return processed;


        }

        /// <summary>
        /// Works like the movie JSON handler but searches through tmdbTVSearch. Only poster_path is
        /// required, the show's id is written with ToString as the id, name becomes the title, and
        /// the type is tvshow.
        /// </summary>
        private ProcessingResult handleTvSearchJSON(RequestContext context)
        {
            ProcessingResult processed = ProcessingResult.Abort;


            String searchstring = "";


            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex regex = new Regex(@"\?(.+)\((.+)\)");
                Match match = regex.Match(context.Request.Uri.OriginalString);
                if (match.Groups.Count == 3)
                {
                    string key = match.Groups[1].Value;
                    string value = match.Groups[2].Value;
                    searchstring = value;
                }
            }


            //inefficient but once?
            WatTmdb.V3.Tmdb tmdb = new WatTmdb.V3.Tmdb(MoviePosterCommon.APIKeys.tmdbkey, Properties.Settings.Default.language);
            WatTmdb.V3.TmdbConfiguration tmdbconfig = tmdb.GetConfiguration();
            string tmdburl = tmdbconfig.images.base_url;
            // The TV results use the same base URL and size segment as the movie results, so
            // poster URLs from both searches have the same shape.
            string tmdbthumbsize = "w185";


            //do a TV search        
            System.Collections.Generic.List<WatTmdb.V3.TmdbTv> tvResults = PosterUtilities.nfo_tools.tmdbTVSearch(searchstring, Properties.Settings.Default.language);

            System.Collections.Generic.List<searchResult> searchResultList = new System.Collections.Generic.List<searchResult>();



            foreach (WatTmdb.V3.TmdbTv item in tvResults)
            {
                //ignore those with no poster
                if (!string.IsNullOrEmpty(item.poster_path) && !String.IsNullOrWhiteSpace(item.poster_path))
                {
                    searchResult newsearch = new searchResult();
                    newsearch.id = item.id.ToString();
                    newsearch.type = "tvshow";
                    newsearch.title = item.name;
                    newsearch.image = tmdburl + tmdbthumbsize + item.poster_path;

                    searchResultList.Add(newsearch);
                }
            }


            // The serialized array keeps the order in which tmdbTVSearch returned the shows, minus
            // those without a poster.
            string returnString = Newtonsoft.Json.JsonConvert.SerializeObject(searchResultList.ToArray());

            context.Response.Status = HttpStatusCode.OK;
            var buffer = System.Text.Encoding.UTF8.GetBytes(returnString);
            context.Response.Body.Write(buffer, 0, buffer.Length);
            processed = ProcessingResult.SendResponse;
            return processed;


        }

        /// <summary>
        /// Builds the movie search page from searchResult.html. Each hit whose poster_path is
        /// longer than one character becomes a list item with an image URL of base URL, then w185,
        /// then the poster path. Unlike the JSON form, hits with no imdb_id are still listed, with
        /// an empty id attribute.
        /// </summary>
        private ProcessingResult handleSearch(RequestContext context)
        {
            ProcessingResult processed = ProcessingResult.Abort;

            //Open file and load into string.
            String webString;
            webString = System.IO.File.ReadAllText(System.Environment.CurrentDirectory + @"\Webserver\searchResult.html");
            String searchstring = "";



            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex regex = new Regex(@"\?(.+)\((.+)\)");
                Match match = regex.Match(context.Request.Uri.OriginalString);
                if (match.Groups.Count == 3)
                {
                    string key = match.Groups[1].Value;
                    string value = match.Groups[2].Value;
                    // The raw value is searched as written. Only the echo into {searchString}
                    // turns %20 into spaces, so star%20wars is searched with the escape but shown
                    // as star wars.
                    searchstring = value;
                }
            }
            String returnHTML = "";

            //inefficient but once?
            WatTmdb.V3.Tmdb tmdb = new WatTmdb.V3.Tmdb(MoviePosterCommon.APIKeys.tmdbkey, Properties.Settings.Default.language);
            WatTmdb.V3.TmdbConfiguration tmdbconfig = tmdb.GetConfiguration();
            string tmdburl = tmdbconfig.images.base_url;
            string tmdbthumbsize = "w185";


            //do a move search        
            System.Collections.Generic.List<WatTmdb.V3.TmdbMovie> movieResults = PosterUtilities.nfo_tools.tmdbSearch(searchstring, Properties.Settings.Default.language);
               
            foreach (WatTmdb.V3.TmdbMovie movie in movieResults)
            { 
                //ignore those with no poster
                if (movie.poster_path != null && movie.poster_path.Length > 1)
                {
                    // The title is HTML-encoded for the title attribute and the heading. The
                    // confirm_add link is the same markup the game page emits.
                    returnHTML += "<li class=\"movie\"  id=\"" + movie.imdb_id + "\"  title=\"" + WebUtility.HtmlEncode(movie.title) + "\"><a class=\"poster\" href=\"#\"><img data-original=\"" + tmdburl + tmdbthumbsize + movie.poster_path + "\" src=\"black.jpg\" height=\"100\" class=\"lazy\"/> <h3>" + WebUtility.HtmlEncode(movie.title) + " </h3></a><a href='#' class='confirm_add' >Add Poster</a></li>";

                }
            }
                string returnString = webString.Replace("{0}", returnHTML);
                returnString = returnString.Replace("{searchString}", WebUtility.HtmlEncode(searchstring.Replace("%20", " ")));

                context.Response.Status = HttpStatusCode.OK;
                var buffer = System.Text.Encoding.UTF8.GetBytes(returnString);
                context.Response.Body.Write(buffer, 0, buffer.Length);
                processed = ProcessingResult.SendResponse;
                return processed;

           
        }

        /// <summary>
        /// Builds the TV search page from tvsearchResult.html in the same way as the movie page,
        /// but through tmdbTVSearch. Each show with a poster_path longer than one character is
        /// listed with its id and HTML-encoded name, reusing the movie class and markup.
        /// </summary>
        private ProcessingResult handleTVSearch(RequestContext context)
        {
            ProcessingResult processed = ProcessingResult.Abort;

            //Open file and load into string.
            String webString;
            webString = System.IO.File.ReadAllText(System.Environment.CurrentDirectory + @"\Webserver\tvsearchResult.html");
            String searchstring = "";



            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex regex = new Regex(@"\?(.+)\((.+)\)");
                Match match = regex.Match(context.Request.Uri.OriginalString);
                if (match.Groups.Count == 3)
                {
                    string key = match.Groups[1].Value;
                    string value = match.Groups[2].Value;
                    searchstring = value;
                }
            }
            String returnHTML = "";

            //inefficient but once?
            WatTmdb.V3.Tmdb tmdb = new WatTmdb.V3.Tmdb(MoviePosterCommon.APIKeys.tmdbkey, Properties.Settings.Default.language);
            WatTmdb.V3.TmdbConfiguration tmdbconfig = tmdb.GetConfiguration();
            string tmdburl = tmdbconfig.images.base_url;
            string tmdbthumbsize = "w185";


            //do a TV search        

            System.Collections.Generic.List<WatTmdb.V3.TmdbTv> tvResults = PosterUtilities.nfo_tools.tmdbTVSearch(searchstring, Properties.Settings.Default.language);
            foreach (WatTmdb.V3.TmdbTv t in tvResults)
            { 
                //ignore those with no poster
                if (t.poster_path != null && t.poster_path.Length > 1)
                {
                    returnHTML += "<li class=\"movie\"  id=\"" + t.id + "\"  title=\"" + WebUtility.HtmlEncode(t.name) + "\"><a class=\"poster\" href=\"#\"><img data-original=\"" + tmdburl + tmdbthumbsize + t.poster_path + "\" src=\"black.jpg\" height=\"100\" class=\"lazy\"/> <h3>" + WebUtility.HtmlEncode(t.name) + " </h3></a><a href='#' class='confirm_add' >Add Poster</a></li>";
                }
            }
            string returnString = webString.Replace("{0}", returnHTML);
            // The echoed text is the raw query with %20 turned into spaces and then HTML-encoded.
            returnString = returnString.Replace("{searchString}", WebUtility.HtmlEncode(searchstring.Replace("%20", " ")));

            context.Response.Status = HttpStatusCode.OK;
            var buffer = System.Text.Encoding.UTF8.GetBytes(returnString);
            context.Response.Body.Write(buffer, 0, buffer.Length);
            processed = ProcessingResult.SendResponse;
            return processed;


        }




        /// <summary>
        /// Lists cached movies whose folder name contains the query, each with a text box and an
        /// Add Showtime button keyed by its imdbid. The first .nfo file in each matching folder is
        /// read into a PosterDisplayObject. Missing banner art is fetched and thumbnailed before
        /// the item's markup is written.
        /// </summary>
        private ProcessingResult handleshowtimeSearch(RequestContext context)
        {
            ProcessingResult processed = ProcessingResult.Abort;

            //Open file and load into string.
            String webString;
            webString = System.IO.File.ReadAllText(System.Environment.CurrentDirectory + @"\Webserver\showtimesearchResult.html");
            String searchstring = "";



            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex regex = new Regex(@"\?(.+)\((.+)\)");
                Match match = regex.Match(context.Request.Uri.OriginalString);
                if (match.Groups.Count == 3)
                {
                    string key = match.Groups[1].Value;
                    string value = match.Groups[2].Value;
                    searchstring = value;
                }
            }
            String returnHTML = "";



            //Go through each folder
            searchstring = searchstring.Replace("%20", " ");
            
            // Wrapping the query in * makes it a substring match on folder names at the top level
            // of the cache only. For example, wars matches a folder named tt1-Star Wars. An empty
            // query becomes ** and lists every folder.
            String[] folders = System.IO.Directory.GetDirectories(locations.movieCacheLocation, "*" +searchstring + "*");

            foreach (String folder in folders)
            {
                // Folders without any .nfo file are skipped. When several exist, only the first
                // name GetFiles returns is used.
                String[] nfofiles = System.IO.Directory.GetFiles(folder, "*.nfo", SearchOption.TopDirectoryOnly);
                if (nfofiles != null && nfofiles.Length > 0)
                {

                    MoviePosterCommon.PosterDisplayObject pdo = PosterUtilities.nfo_tools.ImportPosterDisplayObject(nfofiles[0], false, null);

                    //thumbnail check
                    String webthumb = "";
                    try
                    {
                        // The cache folder name is rebuilt from imdbid, a hyphen and the title
                        // passed through MakeValidFileName. The banner check below looks for the
                        // file inside that folder.
                        String cachefolder = System.IO.Path.Combine(locations.movieCacheLocation, pdo.imdbid + "-" + PosterUtilities.nfo_tools.MakeValidFileName(pdo.title));


                        // Art is fetched when pdo.banner is null or names a file missing from the
                        // rebuilt cache folder.
                        if (pdo.banner == null || !System.IO.File.Exists(System.IO.Path.Combine(cachefolder, pdo.banner != null ? pdo.banner : "")))
                        {
                            // After cacheExtraArt the object is imported again so pdo.banner
                            // reflects the new art. webthumb is set only on this path. Any
                            // exception here, including a null banner after the re-import, is
                            // swallowed and leaves webthumb empty.
                            PosterUtilities.nfo_tools.cacheExtraArt(pdo.imdbid, cachefolder, Properties.Settings.Default.language);
                            //re fetch object
                            pdo = PosterUtilities.nfo_tools.ImportPosterDisplayObject(nfofiles[0], false, null);
                            webthumb = locations.weblocation + pdo.banner.TrimStart(new Char[] { '/' });
                        }
                    }
                    catch { }

                    // When banner art already existed, webthumb is still empty, and File.Exists on
                    // an empty path is false. So saveExtraArtThumb runs for each listed movie
                    // unless the freshly fetched banner is already in the web folder. Its failures
                    // are ignored too.
                    if (!System.IO.File.Exists(webthumb))
                    {
                        try
                        {
                            PosterUtilities.nfo_tools.saveExtraArtThumb(pdo);
                        }
                        catch { }
                    }

                   
                    // The image points at /temp/ plus the banner name, and the input and button
                    // ids derive from imdbid, so tt1 gives an input named tt1_text. The title is
                    // HTML-encoded in the attribute and the heading.
                    returnHTML += "<p><form><ul data-role=\"listview\" data-inset=\"true\" class=\"mobilelist2\"><li class=\"movie\"  id=\"" + pdo.imdbid + "\"  title=\"" + WebUtility.HtmlEncode(pdo.title) + "\" data-role=\"fieldcontain\"><div class=\"poster\" href=\"#\"><img data-original=\"/temp/" + pdo.banner + "\" src=\"black.jpg\" height=\"100\" class=\"lazy\"/> <h3>" + WebUtility.HtmlEncode(pdo.title) + " </h3></div></li><li><label for=\"" + pdo.imdbid + "_text\">Showtime Text:</label><input type=\"text\" class=\"txtinput\" name=\"" + pdo.imdbid + "_text\" id=\"" + pdo.imdbid + "_text\" value=\"\"></li><li><button id=\"" + pdo.imdbid + "\" type=\"submit\" data-theme=\"a\">Add Showtime</button></li></ul></form></p>";

                }
            }
            string returnString = webString.Replace("{0}", returnHTML);
            // The query already had %20 replaced before the folder search, so here it is only
            // HTML-encoded.
            returnString = returnString.Replace("{searchString}", WebUtility.HtmlEncode(searchstring));

            context.Response.Status = HttpStatusCode.OK;
            var buffer = System.Text.Encoding.UTF8.GetBytes(returnString);
            context.Response.Body.Write(buffer, 0, buffer.Length);
            processed = ProcessingResult.SendResponse;
            return processed;


        }


        /// <summary>
        /// Lists alternative posters for one item named by the query value. A value starting with
        /// tt in any case lists TMDB posters with their size, and one starting with gdb lists the
        /// game service's poster URLs. Anything else gives an empty list. Each item carries the
        /// query as its id and the poster path or URL as its title.
        /// </summary>
        private ProcessingResult handleAlternatePosters(RequestContext context)
        {
            ProcessingResult processed = ProcessingResult.Abort;

            //Open file and load into string.
            String webString;
            webString = System.IO.File.ReadAllText(System.Environment.CurrentDirectory + @"\Webserver\alternatePosters.html");
            // The value test is kept only when the URL has no "?". Once a "?" is present, a
            // non-matching query replaces it with an empty string.
            String searchstring = "test";



            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex regex = new Regex(@"\?(.+)\((.+)\)");
                Match match = regex.Match(context.Request.Uri.OriginalString);
                if (match.Groups.Count == 3)
                {
                    string key = match.Groups[1].Value;
                    string value = match.Groups[2].Value;
                    searchstring = value;
                }
            }

            //Gey posters for Movie, determine if valid imdb id first
            String returnHTML = "";
            if (searchstring.ToLower().StartsWith("tt"))
            {
                WatTmdb.V3.Tmdb tmdb = new WatTmdb.V3.Tmdb(MoviePosterCommon.APIKeys.tmdbkey, Properties.Settings.Default.language);
                WatTmdb.V3.TmdbConfiguration tmdbconfig = tmdb.GetConfiguration();
                string tmdburl = tmdbconfig.images.base_url;
                string tmdbthumbsize = "w185";

                // Each poster's file_path is appended to the base URL and w185 for the thumbnail.
                // Its pixel size becomes the heading, for example 1000 x 1500.
                foreach (WatTmdb.V3.Poster p in ImageGetter.getAlternatePosters(searchstring, Properties.Settings.Default.language))
                {
                    returnHTML += "<li class=\"movie\"  id=\"" + WebUtility.HtmlEncode(searchstring) + "\"  title=\"" + p.file_path + "\"><a class=\"poster\" href=\"#\"><img data-original=\"" + tmdburl + tmdbthumbsize + p.file_path + "\" src=\"black.jpg\" height=\"100\" class=\"lazy\"/> <h3>" + p.width + " x " + p.height + " </h3></a></li>";
                }
            }
            //Get posters for game
            else if (searchstring.ToLower().StartsWith("gdb"))
            {
              
                    // The numeric id is whatever remains after removing gdb, so gdb1234 becomes
                    // 1234. Text that does not parse as an int throws out of the handler before
                    // any response is written.
                    foreach (String p in xbox360MediaInterface.giantBomb.getAlternatePosters(Convert.ToInt32(searchstring.Replace("gdb", ""))))
                    {
                        // Game posters are full URLs, used unchanged both as the title attribute
                        // and as the image source, and their heading is left blank.
                        returnHTML += "<li class=\"movie\"  id=\"" + WebUtility.HtmlEncode(searchstring) + "\"  title=\"" + p + "\"><a class=\"poster\" href=\"#\"><img data-original=\"" + p + "\" src=\"black.jpg\" height=\"100\" class=\"lazy\"/> <h3> </h3></a></li>";
                        
                    }
                
            }


            // {0} gets the list items. {movieTitle} and {imdb} both receive the same encoded query
            // value, so {movieTitle} holds the id rather than a title.
            string returnString = webString.Replace("{0}", returnHTML);
            returnString = returnString.Replace("{movieTitle}", WebUtility.HtmlEncode(searchstring));
            returnString = returnString.Replace("{imdb}", WebUtility.HtmlEncode(searchstring));
            context.Response.Status = HttpStatusCode.OK;
            var buffer = System.Text.Encoding.UTF8.GetBytes(returnString);
            context.Response.Body.Write(buffer, 0, buffer.Length);
            processed = ProcessingResult.SendResponse;
            return processed;


        }




        /// <summary>
        /// Fills {version} in about.html with the product version of the running assembly's file,
        /// followed by a space and PosterController.versionsuffix.
        /// </summary>
        private ProcessingResult handleAbout(RequestContext context)
        {
            ProcessingResult processed = ProcessingResult.Abort;

            //Open file and load into string.
            String webString;
            webString = System.IO.File.ReadAllText(System.Environment.CurrentDirectory + @"\Webserver\about.html");
            

            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // ProductVersion is read from the version resource of the file at assembly.Location,
            // so it reflects the built binary on disk.
            System.Diagnostics.FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location);
            String productVersion = fileVersionInfo.ProductVersion + " " + PosterController.versionsuffix;
              
            
            string returnString = webString.Replace("{version}", productVersion);

            context.Response.Status = HttpStatusCode.OK;
            var buffer = System.Text.Encoding.UTF8.GetBytes(returnString);
            context.Response.Body.Write(buffer, 0, buffer.Length);
            processed = ProcessingResult.SendResponse;
            return processed;


        }


        /// <summary>
        /// Renders settings.html with the current saved settings. Each of six on/off settings
        /// selects one option of its pair, and the upcoming poster interval is inserted as text.
        /// Each custom list name becomes an option, with the saved customListName marked selected.
        /// </summary>
        private ProcessingResult handleSettings(RequestContext context)
        {
            ProcessingResult processed = ProcessingResult.Abort;

            //Open file and load into string.
            String webString;
            webString = System.IO.File.ReadAllText(System.Environment.CurrentDirectory + @"\Webserver\settings.html");

            string customListOn = "";
            string customListOff = "";
            string pauseOn = "";
            string pauseOff = "";
            string muteOn = "";
            string muteOff = "";
            string autoPlayOn = "";
            string autoPlayOff = "";
            string showtimesOn = "";
            string showtimesOff = "";
            string triviaOn = "";
            string triviaOff = "";
            string upcomingPosterInterval = "";
           

            // For each boolean, exactly one of its On and Off strings gets selected='selected' and
            // the other stays empty, so the template's pair always has one option chosen. For
            // example, paused set to true fills {pauseOn} and blanks {pauseOff}.
            if (Properties.Settings.Default.useCustomList == true)
            {
                customListOn = "selected='selected'";
            }
            else
            {
                customListOff = "selected='selected'";
            }

            if (Properties.Settings.Default.paused == true)
            {
                pauseOn = "selected='selected'";
            }
            else
            {
                pauseOff = "selected='selected'";
            }

            if (Properties.Settings.Default.MuteOn == true)
            {
                muteOn = "selected='selected'";
            }
            else
            {
                muteOff = "selected='selected'";
            }

            if (Properties.Settings.Default.AutoPlayTrailers == true)
            {
                autoPlayOn = "selected='selected'";
            }
            else
            {
                autoPlayOff = "selected='selected'";
            }

            if (Properties.Settings.Default.useShowtimes == true)
            {
                showtimesOn = "selected='selected'";
            }
            else
            {
                showtimesOff = "selected='selected'";
            }

            if (Properties.Settings.Default.ShowTriviaSlides == true)
            {
                triviaOn = "selected='selected'";
            }
            else
            {
                triviaOff = "selected='selected'";
            }

            // The interval is written with ToString into {intervalsec}. This placeholder is the
            // one the settings page has that the remote page does not.
            upcomingPosterInterval = Properties.Settings.Default.upcomingPosterInterval.ToString();

            
            string returnString = webString.Replace("{customListOff}", customListOff);
            returnString = returnString.Replace("{customListOn}", customListOn);
            returnString = returnString.Replace("{pauseOff}", pauseOff);
            returnString = returnString.Replace("{pauseOn}", pauseOn);
            returnString = returnString.Replace("{muteOff}", muteOff);
            returnString = returnString.Replace("{muteOn}", muteOn);
            returnString = returnString.Replace("{autoPlayOff}", autoPlayOff);
            returnString = returnString.Replace("{autoPlayOn}", autoPlayOn);
            returnString = returnString.Replace("{showtimesOff}", showtimesOff);
            returnString = returnString.Replace("{showtimesOn}", showtimesOn);
            returnString = returnString.Replace("{triviaOff}", triviaOff);
            returnString = returnString.Replace("{triviaOn}", triviaOn);
            returnString = returnString.Replace("{intervalsec}", upcomingPosterInterval);

            string selectString = "selected='selected'";
            string customlist = "";
            foreach (String entry in CustomLists.getCustomLists())
            {
                string innerselectString = "";
                // Names are compared with ordinal, case-sensitive equality, so a list whose name
                // differs only in case is not selected. A saved name missing from getCustomLists
                // leaves every option unselected.
                if (Properties.Settings.Default.customListName == entry)
                {
                    innerselectString = selectString;
                }

                // Each entry serves as both the option value and its visible text, so the value
                // posted back is the list name itself.
                string listitem = "<option value='" + entry + "' reRender='selectCustomList' " + innerselectString + ">" + entry + "</option>";
                customlist += listitem;
            }
            returnString = returnString.Replace("{customList}", customlist);
            
            context.Response.Status = HttpStatusCode.OK;
            var buffer = System.Text.Encoding.UTF8.GetBytes(returnString);
            context.Response.Body.Write(buffer, 0, buffer.Length);
            processed = ProcessingResult.SendResponse;
            return processed;


        }

        /// <summary>
        /// Renders remote.html with the same six on/off selections and custom list options as the
        /// settings page, but without the interval placeholder. The two handlers build their values
        /// separately, so a change to one is not seen in the other.
        /// </summary>
        private ProcessingResult handleRemote(RequestContext context)
        {
            ProcessingResult processed = ProcessingResult.Abort;

            //Open file and load into string.
            String webString;
            webString = System.IO.File.ReadAllText(System.Environment.CurrentDirectory + @"\Webserver\remote.html");

            string customListOn = "";
            string customListOff = "";
            string pauseOn = "";
            string pauseOff = "";
            string muteOn = "";
            string muteOff = "";
            string autoPlayOn = "";
            string autoPlayOff = "";
            string showtimesOn = "";
            string showtimesOff = "";
            string triviaOn = "";
            string triviaOff = "";
                      

            if (Properties.Settings.Default.useCustomList == true)
            {
                customListOn = "selected='selected'";
            }
            else
            {
                customListOff = "selected='selected'";
            }

            if (Properties.Settings.Default.paused == true)
            {
                pauseOn = "selected='selected'";
            }
            else
            {
                pauseOff = "selected='selected'";
            }

            if (Properties.Settings.Default.MuteOn == true)
            {
                muteOn = "selected='selected'";
            }
            else
            {
                muteOff = "selected='selected'";
            }

            if (Properties.Settings.Default.AutoPlayTrailers== true)
            {
                autoPlayOn = "selected='selected'";
            }
            else
            {
                autoPlayOff = "selected='selected'";
            }

            if (Properties.Settings.Default.useShowtimes == true)
            {
                showtimesOn = "selected='selected'";
            }
            else
            {
                showtimesOff = "selected='selected'";
            }

            if (Properties.Settings.Default.ShowTriviaSlides ==  true)
            {
                triviaOn = "selected='selected'";
            }
            else
            {
                triviaOff = "selected='selected'";
            }

            
            

            string returnString = webString.Replace("{customListOff}", customListOff);
            returnString = returnString.Replace("{customListOn}", customListOn);
            returnString = returnString.Replace("{pauseOff}", pauseOff);
            returnString = returnString.Replace("{pauseOn}", pauseOn);
            returnString = returnString.Replace("{muteOff}", muteOff);
            returnString = returnString.Replace("{muteOn}", muteOn);
            returnString = returnString.Replace("{autoPlayOff}", autoPlayOff);
            returnString = returnString.Replace("{autoPlayOn}", autoPlayOn);
            returnString = returnString.Replace("{showtimesOff}", showtimesOff);
            returnString = returnString.Replace("{showtimesOn}", showtimesOn);
            returnString = returnString.Replace("{triviaOff}", triviaOff);
            returnString = returnString.Replace("{triviaOn}", triviaOn);
            
            string selectString = "selected='selected'";
            string customlist = "";
            foreach (String entry in CustomLists.getCustomLists())
            {
                string innerselectString = "";
                // Selection uses the same ordinal comparison against customListName as the
                // settings page.
                if (MoviePoster.Properties.Settings.Default.customListName== entry)
                {
                    innerselectString = selectString;
                }
                    
                string listitem = "<option value='" + entry + "' reRender='selectCustomList' " + innerselectString  +">" + entry + "</option>";
                customlist += listitem;
            }
            returnString = returnString.Replace("{customList}", customlist);
            
            
            context.Response.Status = HttpStatusCode.OK;
            var buffer = System.Text.Encoding.UTF8.GetBytes(returnString);
            context.Response.Body.Write(buffer, 0, buffer.Length);
            processed = ProcessingResult.SendResponse;
            return processed;


        }

        /// <summary>
        /// Renders PosterOptions.html for the item whose id is the query value, loading it through
        /// getPosterDisplayObjectFromCache. It fills in the id, user rating and title. The
        /// {ManualNP} placeholder always receives the fixed text manualNP =true;.
        /// </summary>
        private ProcessingResult handlePosterOptions(RequestContext context)
        {
            ProcessingResult processed = ProcessingResult.Abort;

            //Open file and load into string.
            String webString;
            webString = System.IO.File.ReadAllText(System.Environment.CurrentDirectory + @"\Webserver\PosterOptions.html");
            // With no "?" in the URL, the cache lookup is made for the id test.
            String searchstring = "test";



            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex regex = new Regex(@"\?(.+)\((.+)\)");
                Match match = regex.Match(context.Request.Uri.OriginalString);
                if (match.Groups.Count == 3)
                {
                    string key = match.Groups[1].Value;
                    string value = match.Groups[2].Value;
                    searchstring = value;
                }
            }

            //get pdo 
            MoviePosterCommon.PosterDisplayObject pdo = PosterUtilities.nfo_tools.getPosterDisplayObjectFromCache(searchstring, false, null);

            // The id is HTML-encoded before it goes into {imdb}, and userRating is written with
            // ToString.
            string returnString = webString.Replace("{imdb}", WebUtility.HtmlEncode(searchstring));
            returnString = returnString.Replace("{userrating}", pdo.userRating.ToString());
            returnString = returnString.Replace("{title}", pdo.title);
            returnString = returnString.Replace("{ManualNP}", "manualNP =true;");
            context.Response.Status = HttpStatusCode.OK;
            var buffer = System.Text.Encoding.UTF8.GetBytes(returnString);
            context.Response.Body.Write(buffer, 0, buffer.Length);
            processed = ProcessingResult.SendResponse;
            return processed;


        }

        /// <summary>
        /// Makes a thumbnail of OriginalFile in the web folder under thumbfilename and returns temp
        /// joined with that name. For example, abc.jpg gives temp\abc.jpg on Windows. An existing
        /// file of that name is reused whatever its size. If loading or saving fails, the error is
        /// logged and an empty string is returned.
        /// </summary>
        private string saveWebThumb(string OriginalFile, string thumbfilename, int height, int width)
        {
            //thumbnail check
            String webthumb = System.IO.Path.Combine(locations.weblocation, thumbfilename);
            if (!System.IO.File.Exists(webthumb))
            {

                try
                {
                    System.Drawing.Image image = System.Drawing.Image.FromFile(OriginalFile);
                    // GetThumbnailImage takes width before height, the reverse of this method's
                    // parameter order. The abort callback always returns false, and the data
                    // pointer is passed as IntPtr.Zero.
                    System.Drawing.Image thumb = image.GetThumbnailImage(width, height, () => false, IntPtr.Zero);
                    thumb.Save(webthumb);
                }
                catch (Exception ex)
                {
                    PosterController.LogWriter.WriteLine("Unable to save web thumb " + ex.Message);
                    return "";
                }


            }
            // The returned path comes from Path.Combine, so its separator is the platform's. When
            // the thumbnail already existed, this path is returned without touching the file.
            return System.IO.Path.Combine(@"temp", thumbfilename);
        }
    }
}
