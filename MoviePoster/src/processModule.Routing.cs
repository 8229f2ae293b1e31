/*
 * Routes each request that reaches this HTTP server module by testing the raw request URI for page
 * and endpoint names in a fixed order, and either renders a page itself or hands the context to a
 * dedicated handler. Five pages (movie list, blacklist, custom lists, add-to-list form and single
 * custom list) are built here. Each loads an HTML template from the Webserver folder under the
 * current directory and replaces placeholders such as {0}, {5} and {listName}. JSON endpoints from
 * display_settings.json onward return straight after their handler. Page handlers, search handlers
 * and the ping reply fall through to a second stage, which reads a "?key(a,b,c)" action from the
 * URI and dispatches it by key and argument count to the controller, the cache tools, custom lists
 * or plugin settings. A custom list file is only opened when isInsideFolder confirms that its
 * resolved path lies under the list folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using MediaPlayerInterface;
using System.Diagnostics;
using PosterUtilities;
using MoviePosterCommon;
using System.Text.RegularExpressions;

using System.Windows.Controls;
using System.Windows.Media.Animation;

using System.Net.NetworkInformation;

using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using HttpServer;



namespace MoviePoster
{
    partial class processModule : HttpServer.Modules.IModule
    {
        #region IModule Members
        /// <summary>
        /// The if-chain mostly uses case-sensitive Contains on OriginalString, with ToLower on some
        /// routes, so the order matters wherever one name contains another. Only the first matching
        /// name is handled. Returns Continue when no branch or action selects SendResponse.
        /// </summary>
        public ProcessingResult Process(RequestContext context)
        {
            // Default result. It stays Continue for unmatched URIs with no recognised action.
            ProcessingResult procResult = ProcessingResult.Continue;

		// Only the bare page is rendered here. /movielist.html?refresh(tt1) skips this branch and
		// every later name test, and only runs the refresh action in the second stage.
		if (context.Request.Uri.OriginalString.Contains("movielist.html") && !context.Request.Uri.OriginalString.Contains("?"))
            {
                // The template read is movielist2.html, although the route is movielist.html. A
                // missing template file throws out of Process because nothing here catches it.
                string movielist = File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\movielist2.html");
                List<PosterDisplayObject> movies = nfo_tools.getPosterDisplayObjectsFromCache(false, "");
                String movieList = "";
                // The count comes from the full cached list, so it includes blacklisted posters
                // that the loop below leaves out of the markup.
                String movieCount = movies.Count.ToString();
                // The blacklist field is recreated from the blacklist location on every request,
                // so the page uses the list as stored at the time of the request.
                blackListedMovies = new customList(locations.blacklistLocation);
                foreach (PosterDisplayObject movie in movies)
                {
                    // An exception for one poster is swallowed, so that poster is left out and the
                    // rest of the page is still built.
                    try
                    {
                        // The read-only star widget span is built before the blacklist test and
                        // carries the imdb id in its element id. userRating fills
                        // data-rateit-value on the 0 to 5 scale set by the min and max attributes.
                        String rating = "<span class=\"rateit\" id=\"rateit" + movie.imdbid  + "\"  data-rateit-value=\"" + movie.userRating + "\"  data-rateit-min=\"0\" data-rateit-max=\"5\" data-rateit-ispreset=\"true\" data-rateit-readonly=\"true\"></span>";
                        if (!blackListedMovies.contains(movie.imdbid))
                        {
                            // Called before any markup refers to /temp/ plus the thumbnail name.
                            // If it throws, the catch below drops this poster from the list.
                            nfo_tools.saveWebThumb(movie, MoviePoster.Properties.Settings.Default.language);
                            String trailerString = "";
                            String ratingString = "";
                            
                            // Without a local trailer, trailerString stays empty and the second
                            // image is emitted with an empty data-original.
                            if (nfo_tools.hasLocalTrailer(movie.imdbid))
                            {
                                trailerString = "trailer.png";
                            }
                            ratingString = movie.userRating.ToString();
                                // Each shown poster becomes one li whose id is the imdb id. The
                                // img keeps transparent.png as src, and the real thumbnail path
                                // sits in data-original for the lazy class.
                                movieList += "<li class=\"movie\"  id=\"" + movie.imdbid + "\"  title=\"" + movie.title + "\"><a class=\"title\" href=\"#\"><img class=\"lazy\" data-original=\"/temp/" + movie.thumbnail + "\" src=\"transparent.png\" height=\"100\" />";
                            movieList += " <h3>" + movie.title + " </h3>";

                            movieList += "<p><img class=\"lazy\" data-original=\"" + trailerString + "\" src=\"transparent.png\" height=\"30\" />";
                            movieList += " <h3>User Rating: " + ratingString + " " + rating + " </h3></p>";
                            movieList += "</a><a href='#' class='confirm_delete'>Options</a></li>";
                        }
                    }
                    catch { }
                }


                // {5} is replaced before {0}. A literal {5} inside a poster title therefore
                // survives, because titles only enter the page with the later {0} replacement.
                String output = movielist.Replace("{5}",movieCount);
                output = 	output.Replace("{0}", movieList);
                context.Response.Status = System.Net.HttpStatusCode.OK;


                // The page is UTF-8 encoded and written straight to the response body stream.
                byte[] message2 = Encoding.UTF8.GetBytes(output);
                context.Response.Body.Write(message2, 0, message2.Length);
                // This branch does not return, so control still reaches the action stage below.
                // That stage finds no query string on this route and changes nothing.
                procResult = ProcessingResult.SendResponse;

            }
            else if (context.Request.Uri.OriginalString.Contains("blacklist.html"))
            {
                // Matches blacklist.html with or without a query string. blacklistEdit.html is not
                // caught here because its text differs right after "blacklist".
                string blacklist = File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\blacklist.html");
                String blacklistList = "";
                // Recreated from the same location as on the movie list page, so both pages read
                // the list as currently stored.
                blackListedMovies = new customList(locations.blacklistLocation);
                foreach (posterListObject movie in blackListedMovies.getCustomList())
                {
                    try
                    {
                        // Leading slashes are trimmed because Path.Combine discards the base
                        // folder when its second argument is rooted. A name like "/abc.jpg" would
                        // otherwise resolve against the drive root.
                        char[] MyChar = { '/' };
                        String posterid = "";
                        String title = "";
                        String thumbnail = "";
                        // An entry with a cached poster shows that poster's id, title and
                        // thumbnail. Other entries fall back to the list entry's own id and title
                        // and get an empty thumbnail.
                        if (nfo_tools.isCached(movie.posterid))
                        {
                            PosterDisplayObject poster = nfo_tools.getPosterDisplayObjectFromCache(movie.posterid,false);
                            posterid = poster.imdbid;
                            title = poster.title;
                            String tumbName = poster.thumbnail.TrimStart(MyChar);
                            // The web copy path is made by plain string concatenation, so this
                            // branch depends on weblocation ending with a directory separator.
                            String webThumb = locations.weblocation + tumbName;
                            // A thumbnail is generated only when no web copy exists. An existing
                            // file is reused as is, even if the cached image has changed since.
                            if (!File.Exists(webThumb))
                            {
                                try
                                {
                                    // The source image is read from the movie cache folder. A
                                    // failure to load or save is printed to the console, and the
                                    // entry is still listed.
                                    System.Drawing.Image orig = System.Drawing.Image.FromFile(Path.Combine(locations.movieCacheLocation, tumbName));
                                    // GetThumbnailImage scales to exactly 120 by 120 whatever the
                                    // source proportions. The abort callback returning false and
                                    // IntPtr.Zero are the required arguments for that call.
                                    System.Drawing.Image thumb = orig.GetThumbnailImage(120, 120, () => false, IntPtr.Zero);
                                    thumb.Save(webThumb);
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine(e.Message);
                                }
                            }
                            thumbnail = poster.thumbnail;
                        }
                        else
                        {
                            posterid = movie.posterid;
                            // A blank or whitespace-only title falls back to the id, so an entry
                            // stored with only an id still gets a visible label.
                            title = String.IsNullOrWhiteSpace(movie.title)? movie.posterid : movie.title;
                        }

                        // Items use black.jpg as the placeholder src while the /temp/ thumbnail
                        // path goes in data-original. Each title has a Delete link with class
                        // confirm_delete.
                        blacklistList = blacklistList + "<li class=\"movie\"  id=\"" + posterid + "\"  title=\"" + title + "\"><a class=\"title\" href=\"#\"><img data-original=\"/temp/" + thumbnail + "\"  src=\"black.jpg\" height=\"100\" class=\"lazy\"/> <h3>" + title + " </h3></a><a href='#' class='confirm_delete'>Delete</a></li>";
                    }
                    catch { }
                }
                // Only {0} is filled in this template. String.Replace leaves the template
                // unchanged if the placeholder is absent.
                String output = blacklist.Replace("{0}", blacklistList);
                context.Response.Status = System.Net.HttpStatusCode.OK;


                byte[] message2 = Encoding.UTF8.GetBytes(output);
                context.Response.Body.Write(message2, 0, message2.Length);
                procResult = ProcessingResult.SendResponse;

            }
            else if (context.Request.Uri.OriginalString.Contains("customlists.html"))
            {
                // Renders customlists.html with one item per custom list.
                string list = File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\customlists.html");
               
                     String listOfLists = "";
                    List<string> Lists = CustomLists.getCustomLists();
                    // The list named Showtimes is removed by name so it is never offered here.
                    // List.Remove simply returns false when no such name exists.
                    Lists.Remove("Showtimes");
                    foreach (String item in Lists)
                    {
                        try
                        {
                           char[] MyChar2 = { '/' };
                           
                           String name = "";
                           String display = "";
                           name = item;
                           display = item;
                            
                           // The list name is used unchanged as the element id, the title
                           // attribute and the visible heading.
                           listOfLists = listOfLists + "<li class=\"list\"  id=\"" + name + "\"  title=\"" + display + "\"><a class=\"title\" href=\"#\"><h3>" + display + " </h3></a><a href='#' class='confirm_delete'>Delete</a></li>";
                        }
                        catch { }
                    }

                    // The generated items replace {0}, and the page is sent like the other list
                    // pages.
                    String output = list.Replace("{0}", listOfLists);
                context.Response.Status = System.Net.HttpStatusCode.OK;


                byte[] message2 = Encoding.UTF8.GetBytes(output);
                context.Response.Body.Write(message2, 0, message2.Length);
                procResult = ProcessingResult.SendResponse;

            }
            else if (context.Request.Uri.OriginalString.Contains("addToCustomList.html"))
            {
                // Renders the add-to-list form with the requested list name filled into
                // {listName}.
                string list = File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\addToCustomList.html");
                List<string> Lists = CustomLists.getCustomLists();
              
                string listDisplay = "";
                if (context.Request.Uri.OriginalString.Contains("?"))
                {
                    // Both groups are greedy. The key runs from the first ? up to the last ( that
                    // is followed by more text and a closing ), and the value runs from there to
                    // the last ). For example, addToCustomList.html?list(My%20Films) gives key
                    // "list" and value "My%20Films".
                    var regexObjmovie = new Regex(@"\?(.+)\((.+)\)");
                    Match matchResultsmovie = regexObjmovie.Match(context.Request.Uri.OriginalString);
                    if (matchResultsmovie.Groups.Count == 3)
                    {
                        String key = matchResultsmovie.Groups[1].Value;
                        String value = matchResultsmovie.Groups[2].Value;
                        // The value is URL-decoded here, so %20 becomes a space. HtmlEncode below
                        // then escapes characters such as < and & before the name enters the page.
                        listDisplay = WebUtility.UrlDecode(value);
                    }
                }



                // Without a query string, or when the pattern finds no value, listDisplay stays
                // empty and {listName} is cleared.
                String output = list.Replace("{listName}", WebUtility.HtmlEncode(listDisplay));
                context.Response.Status = System.Net.HttpStatusCode.OK;


                byte[] message2 = Encoding.UTF8.GetBytes(output);
                context.Response.Body.Write(message2, 0, message2.Length);
                procResult = ProcessingResult.SendResponse;

            }
            else if (context.Request.Uri.OriginalString.Contains("customlist.html"))
            {
                // Shows the posters of one custom list whose name arrives in the query, for
                // example customlist.html?list(Favorites).
                string list = File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\customlist.html");
                String listofmovies = "";
                String listName = "";

                if (context.Request.Uri.OriginalString.Contains("?"))
                {
                    var regexObjmovie = new Regex(@"\?(.+)\((.+)\)");
                    Match matchResultsmovie = regexObjmovie.Match(context.Request.Uri.OriginalString);
                    if (matchResultsmovie.Groups.Count == 3)
                    {
                        String key = matchResultsmovie.Groups[1].Value;
                        String value = matchResultsmovie.Groups[2].Value;
                        // The list name is URL-decoded before it becomes part of a file name.
                        listName = WebUtility.UrlDecode(value);
                    }

                    // The list file is the decoded name plus .txt inside the list folder. If no
                    // name was parsed, this is just ".txt" in that folder.
                    String customListFile = Path.Combine(locations.listLocation, listName + ".txt");
                    // The resolved file must sit under the list folder. A name such as ..\other
                    // resolves outside it, the check fails, and the page is sent with an empty
                    // list.
                    if (isInsideFolder(locations.listLocation, customListFile))
                    {
                    customList list2 = new customList(customListFile);
                    foreach(posterListObject movie in list2.getCustomList())
                    {
                        try
                        {
                            char[] MyChar = { '/' };
                            String posterid = "";
                            String title = "";
                            String thumbnail = "";
                            // Same fallback rules as the blacklist page: cached posters supply
                            // their id, title and thumbnail, and others use the list entry's id
                            // and title.
                            if (nfo_tools.isCached(movie.posterid))
                            {
                                PosterDisplayObject poster = nfo_tools.getPosterDisplayObjectFromCache(movie.posterid,false);
                                posterid = poster.imdbid;
                                title = poster.title;
                                String tumbName = poster.thumbnail.TrimStart(MyChar);
                                // Unlike the blacklist page, this branch builds the web copy path
                                // with Path.Combine and reads the source from Cache\Movies under
                                // the current directory.
                                String webThumb = Path.Combine(locations.weblocation, tumbName);
                                if (!File.Exists(webThumb) )
                                {
                                    try
                                    {
                                        // Load and save failures are ignored without logging, and
                                        // the entry is listed regardless.
                                        System.Drawing.Image orig = System.Drawing.Image.FromFile(Environment.CurrentDirectory + "\\Cache\\Movies\\" + tumbName);
                                        System.Drawing.Image thumb = orig.GetThumbnailImage(120, 120, () => false, IntPtr.Zero);
                                        thumb.Save(webThumb);
                                    }
                                    catch
                                    {

                                    }
                                }
                                thumbnail = poster.thumbnail;
                            }
                            else
                            {
                                posterid = movie.posterid;
                                title = String.IsNullOrWhiteSpace(movie.title) ? movie.posterid : movie.title;
                            }

                            // Uses the same item layout as the blacklist page, keyed by poster id,
                            // with a Delete link per entry.
                            listofmovies = listofmovies + "<li class=\"movie\"  id=\"" + posterid + "\"  title=\"" + title + "\"><a class=\"title\" href=\"#\"><img data-original=\"/temp/" + thumbnail + "\" src=\"black.jpg\" height=\"100\" class=\"lazy\"/> <h3>" + title + " </h3></a><a href='#' class='confirm_delete'>Delete</a></li>";
                        }
                        catch { }
                    }
                    }
                }

                // {0} is replaced before {listName}. A movie title containing the text {listName}
                // would therefore also receive the encoded list name.
                String output = list.Replace("{0}", listofmovies);
                output = output.Replace("{listName}", WebUtility.HtmlEncode(listName));
                context.Response.Status = System.Net.HttpStatusCode.OK;


                byte[] message2 = Encoding.UTF8.GetBytes(output);
                context.Response.Body.Write(message2, 0, message2.Length);
                procResult = ProcessingResult.SendResponse;

            }
            else if (context.Request.Uri.OriginalString.Contains("customListEdit.html"))
            {

                // Delegated handlers set procResult. Control then continues to the action stage,
                // so a query on these URIs is also read as an action.
                procResult = handleCustomListEdit(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("blacklistEdit.html"))
            {
                procResult = handleBlacklistEdit(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("showtimesearchResult.html"))
            {

                // Tested before searchResult.html, because this name contains that one. The same
                // applies to tvsearchResult.html below.
                procResult = handleshowtimeSearch(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("tvsearchResult.html"))
            {

                procResult = handleTVSearch(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("searchResult.html"))
            {

                // Reached only by search URIs that are not TV or showtime searches, since those
                // were matched above. gameSearchResult.html does not match here, because the
                // case-sensitive test sees a capital S in it.
                procResult = handleSearch(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("movieSearchResult.json"))
            {

                // Unlike the JSON routes after settings_listsourceoptions.html, the three search
                // JSON routes do not return here and pass on to the action stage.
                procResult = handleMovieSearchJSON(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("tvSearchResult.json"))
            {

                procResult = handleTvSearchJSON(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("gameSearchResult.json"))
            {

                procResult = handleGameSearchJSON(context);
            }
			
			else if (context.Request.Uri.OriginalString.Contains("gameSearchResult.html"))
            {

                procResult = handleGameSearch(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("remote.html"))
            {
                procResult = handleRemote(context);
            }		
			else if (context.Request.Uri.OriginalString.Contains("about.html"))
            {
                procResult = handleAbout(context);
            }
			else if (context.Request.Uri.OriginalString.Contains("PosterOptions.html"))
            {
                procResult = handlePosterOptions(context);
            }		
            else if (context.Request.Uri.OriginalString.ToLower().Contains("webviewl.html"))
            {
                // Lowercased, so any casing of webviewl.html matches. Neither this name nor
                // webview.html contains the other.
                procResult = handleNowPlayingLandscape(context);
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("webview.html"))
            {
                procResult = handleNowPlaying(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("alternatePosters.html"))
            {
                procResult = handleAlternatePosters(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("userPosters.html"))
            {
                procResult = handleUserPosters(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("showtimes.html"))
            {
                procResult = handleShowtimes(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("settings_displayoptions.html"))
            {
                procResult = handleSettingsDisplayOptions(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("settings_cachemanagement.html"))
            {
                procResult = handleSettingsCacheManagement(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("settings_plugins.html"))
            {
                procResult = handleSettingsPlugins(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("settings_pluginoptions.html"))
            {
                procResult = handleSettingsPluginOptions(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("settings_filters.html"))
            {
                procResult = handleSettingsFilters(context);
            }
			else if (context.Request.Uri.OriginalString.Contains("settings_tmdboptions.html"))
            {
                procResult = handleSettingsTmdbOptions(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("events.evnt"))
            {
                // Three URI names, events.evnt, events.php and /events.json, share one event
                // handler. Their query then also runs through the action stage below.
                procResult = handleEvent(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("events.php"))
            {
                procResult = handleEvent(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("/events.json"))
            {
                procResult = handleEvent(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("/status.json"))
            {
                procResult = handleStatus(context);
            }
            else if (context.Request.Uri.OriginalString.Contains("settings_couchpotato.html"))
            {
                procResult = handleSettingsCouchPotato(context);
            }
             else if (context.Request.Uri.OriginalString.Contains("settings_traileroptions.html"))
            {
                procResult = handleSettingsTrailerOptions(context);
            }
		    else if (context.Request.Uri.OriginalString.Contains("gamecast.html"))
            {
                procResult = handleGameCast(context);
            }
			
			else if (context.Request.Uri.OriginalString.Contains("settings_userposters.html"))
            {
                procResult = handleSettingsUserPosters(context);
            }
			else if (context.Request.Uri.OriginalString.Contains("settings_listsourceoptions.html"))
            {
                procResult = handleSettingsSources(context);
            }
            
            else if (context.Request.Uri.OriginalString.Contains("display_settings.json"))
            {
                // From here on, each JSON route returns straight after its handler, so a query on
                // these URIs is never read as an action.
                procResult = handledisplaysettingsJSON(context);
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.Contains("displaysingroup.json"))
            {
                procResult = handledisplaysingroupJSON(context);
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.Contains("/displaygroups.json"))
            {
                procResult = handledisplaygroupsJSON(context);
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.Contains("/posterlist.json"))
            {
                procResult = handlePosterListJSON(context);
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/postercount.json"))
            {
                procResult = handlePosterCountJSON(context);
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/rawposterdetails.json"))
            {
                // rawposterdetails.json passes false and posterdetails.json passes true to the
                // same handler. The leading slash in /posterdetails.json keeps it from matching
                // /rawposterdetails.json.
                procResult = handlePosterDetailsJSON(context,false);
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/posterdetails.json"))
            {
                procResult = handlePosterDetailsJSON(context,true);
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/plugin_status.json"))
            {
                procResult = handlePluginStatusJSON(context);
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/updatedetails.json"))
            {
                procResult = handleUpdatePosterDetailsJSON(context);
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/addnewdisplay.json"))
            {
                procResult = handleAddNewDisplayJSON(context);
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/playlist.json"))
            {
                procResult = handlePlaylistJSON(context);
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/relatedposters.json"))
            {
                procResult = handleLocalRelatedPostersJSON(context);
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/relatedpostersfromweb.json"))
            {
                procResult = handleWebRelatedPostersJSON(context);
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/addnewdisplaygroup.json"))
            {
                procResult = handleAddNewDisplayGroupJSON(context);
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/updatedisplaysettings.json"))
            {
                procResult = handleUpdateDisplayDetailsJSON(context);
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/updatedisplaygroupsettings.json"))
            {
                procResult = handleUpdateDisplayGroupDetailsJSON(context);
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/audioformatcount.json"))
            {
                // Media flag routes share two handlers, one for counts and one for lists, selected
                // by a category name: Audio, AspectRatio, Resolution, MPAA or Studio.
                procResult = handleMediaFlagCountJSON(context, "Audio");
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/audioformatlist.json"))
            {
                procResult = handlemediaFlagListJSON(context, "Audio");
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/aspectratiocount.json"))
            {
                procResult = handleMediaFlagCountJSON(context, "AspectRatio");
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/aspectratiolist.json"))
            {
                procResult = handlemediaFlagListJSON(context, "AspectRatio");
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/resolutioncount.json"))
            {
                procResult = handleMediaFlagCountJSON(context, "Resolution");
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/resolutionlist.json"))
            {
                procResult = handlemediaFlagListJSON(context, "Resolution");
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/ratingscount.json"))
            {
                procResult = handleMediaFlagCountJSON(context, "MPAA");
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/ratingslist.json"))
            {
                procResult = handlemediaFlagListJSON(context, "MPAA");
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/studiocount.json"))
            {
                procResult = handleMediaFlagCountJSON(context, "Studio");
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/studiolist.json"))
            {
                procResult = handlemediaFlagListJSON(context, "Studio");
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/genrelist.json"))
            {
                procResult = handleGenreListJSON(context);
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/headerlist.json"))
            {
                procResult = handleHeaderListJSON(context);
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("/newposterid.json"))
            {
                procResult = handleGetNewPosterIdJSON(context);
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("customlists.json"))
            {
                // This and the next two routes are lowercased and have no leading slash, so the
                // name matches anywhere in the URI.
                procResult = handleCustomListsJSON(context);
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("mediacache.json"))
            {
                procResult = handleMediaStoreJSON(context);
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.ToLower().Contains("alternateimages.json"))
            {
                procResult = handleAlternateImagesJSON(context);
                return procResult;
            }
            else if (context.Request.Uri.OriginalString.Contains("ping.html"))
            {
                // The ping replies with the plain text Status:Connected under an application/json
                // content type and asks the client to close the connection.
                procResult = ProcessingResult.Continue;
                context.Response.Status = System.Net.HttpStatusCode.OK;
                context.Response.Reason = "";
                context.Response.Connection.Type = HttpServer.Headers.ConnectionType.Close;
                byte[] message2 = Encoding.UTF8.GetBytes("Status:Connected");
                context.Response.ContentType = new HttpServer.Headers.ContentTypeHeader("application/json");
                // No-cache together with an Expires value long in the past stops clients from
                // reusing an earlier reply, so every ping reaches the server.
                HttpServer.Headers.StringHeader caching = new HttpServer.Headers.StringHeader("Cache-Control", "no-cache,public");
                context.Response.Add(caching);
                context.Response.Add(new HttpServer.Headers.StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
                // With a query string, the ping answers status OK with an empty body, and the
                // query then goes through the action stage.
                if (!context.Request.Uri.OriginalString.Contains("?"))
                {
                    context.Response.Body.Write(message2, 0, message2.Length);
                }
                procResult = ProcessingResult.SendResponse;
            }
            // Second stage: any GET or POST, including the pages rendered above, is checked for an
            // action of the form ?key(arg1,arg2,...) in the URI.
            if (context.Request.Method == "POST" || context.Request.Method == "GET")
            {
                // The request body is read to the end with encoding detected from a byte order
                // mark. The actions below take their arguments from the URI only.
                StreamReader reader = new StreamReader(context.Request.Body, true);
                string body = reader.ReadToEnd();

                if (context.Request.Uri.OriginalString.Contains("?"))
                {
                    // Same greedy pattern as the page branches. For example,
                    // events.evnt?addToList(My%20List,tt1,tt2) gives key "addToList" and value
                    // "My%20List,tt1,tt2".
                    var regexObjmovie = new Regex(@"\?(.+)\((.+)\)");
                    Match matchResultsmovie = regexObjmovie.Match(context.Request.Uri.OriginalString);
                    if (matchResultsmovie.Groups.Count == 3)
                    {
                        String key = matchResultsmovie.Groups[1].Value;
                        // Arguments are split on commas before any URL decoding. A comma encoded
                        // as %2C therefore stays inside one argument until a case decodes it.
                        String[] value = matchResultsmovie.Groups[2].Value.Split(',');
                        // This switch runs for any argument count. The count-specific switches
                        // below run afterwards as well, so one key can act in both places.
                        switch (key)
                        {
                            // The delete actions accept any number of ids. disableAndDeletePoster
                            // blacklists the ids before removing them from the cache.
                            case "deletePoster":
                                nfo_tools.deleteFromCache(controller.statusMessages, value);
                                break;
                            case "disableAndDeletePoster":
                                controller.addToBlackList(value);
                                nfo_tools.deleteFromCache(controller.statusMessages, value);
                                break;
                            // Every argument must parse as an Int32. One bad id throws before
                            // removeDisplay runs, so no display is removed and only a log line is
                            // written.
                            case "deleteDisplay":
                                try
                                {
                                    int[] displays = new int[value.Length];
                                    for (int i = 0; i < value.Length; i++)
                                    {
                                        displays[i] = Convert.ToInt32(value[i]);
                                    }
                                    nfo_tools.removeDisplay(displays);
                               }
                                catch (Exception ex)
                                {
                                    PosterController.LogWriter.WriteLine("error deleting displays: " + ex.Message);

                                }
                                break;
                            // On success, the text returned by removeDisplayGroup becomes the body
                            // and Process returns at once. On failure, it logs and breaks with the
                            // earlier result kept.
                            case "deleteDisplayGroup":
                                try
                                {
                                    int[] displays = new int[value.Length];
                                    for (int i = 0; i < value.Length; i++)
                                    {
                                        displays[i] = Convert.ToInt32(value[i]);
                                    }
                                    String resultsStr = nfo_tools.removeDisplayGroup(displays);
                                    context.Response.Status = System.Net.HttpStatusCode.OK;
                                    byte[] message2 = Encoding.UTF8.GetBytes(resultsStr);
                                    context.Response.Body.Write(message2, 0, message2.Length);
                                    procResult = ProcessingResult.SendResponse;
                                    return procResult;
                                }
                                catch (Exception ex)
                                {
                                    PosterController.LogWriter.WriteLine("error deleting displays: " + ex.Message);
                                    break;
                                }
                                
                           // The first argument is the URL-decoded list name, and the rest are ids
                           // to add. addToList(My%20List,tt1,tt2) adds tt1 and tt2 to "My List".
                           // With only a name, an empty id list is passed.
                           case "addToList":
                                List<string> movies = new List<string>();
                                for (int i = 1; i < value.Length; i++)
                                {
                                    movies.Add(value[i]);
                                }
                                CustomLists.addToCustomList(WebUtility.UrlDecode(value[0]), movies);
                                break;
                            // refresh re-caches every given id here. The single-argument refresh
                            // case below is empty, so one id is handled only by this call.
                            case "refresh":
                                handleCachePoster(new List<String>(value));
                                break;
                        }
                        // Single-argument actions. data is that one argument exactly as it came
                        // from the URI.
                        if (value.Length == 1)
                        {
                            string data = value[0];
                            switch (key)
                            {
                                // Errors from starting or stopping now playing are swallowed, so a
                                // failing player call still ends in the normal response path.
                                case "startNowPlaying":
                                    try{
                                      controller.startNowPlaying(value[0]);
                                      }catch{}
                                    break;
                                case "stopNowPlaying":
                                    try{
                                      controller.stopNowPlaying();
                                      }catch{}
                                    break;
                                case "showWebpage":
                                    handleShowWebPage(data);
                                    break;
                                // List names are URL-decoded here and in createList and
                                // deleteList. Other single arguments are passed on undecoded.
                                case "SetCustomList":
                                    handleSetCustomList(WebUtility.UrlDecode(data));
                                    break;
                                case "Control":
                                    handleControl(data);
                                    break;
                                case "showPoster":
                                    handleShowMovie(data);
                                    break;
                                case "showPosterByName":
                                    handleShowMovieByName(data);
                                    break;
                                case "showTVPoster":
                                    handleShowTVPoster(data);
                                    break;
                                case "showUserPoster":
                                    handleShowUserPoster(data);
                                    break;
                                case "showGame":
                                    handleShowGame(data);
                                    break;
                                // addPoster caches the given id through the same call as refresh.
                                case "addPoster":
                                    handleCachePoster(new List<String>(value));
                                    break;
                                case "copyPoster":
                                    handleCopyPoster(data);
                                    break;
                                case "deletePoster":
                                    nfo_tools.deleteFromCache(controller.statusMessages, value);
                                    break;
                                case "deleteDisplay":
                                    try
                                    {
                                        int[] displays = new int[value.Length];
                                        for (int i = 0; i < value.Length; i++)
                                        {
                                            displays[i] = Convert.ToInt32(value[i]);
                                        }
                                        nfo_tools.removeDisplay(displays);
                                    }
                                    catch (Exception ex)
                                    {
                                        PosterController.LogWriter.WriteLine("error deleting displays: " + ex.Message);
                                    }
                                    break;
                                case "deleteDisplayGroup":
                                    try
                                    {
                                        int[] displays = new int[value.Length];
                                        for (int i = 0; i < value.Length; i++)
                                        {
                                            displays[i] = Convert.ToInt32(value[i]);
                                        }
                                        String resultsStr = nfo_tools.removeDisplayGroup(displays);
                                        context.Response.Status = System.Net.HttpStatusCode.OK;
                                        byte[] message2 = Encoding.UTF8.GetBytes(resultsStr);
                                        context.Response.Body.Write(message2, 0, message2.Length);
                                        procResult = ProcessingResult.SendResponse;
                                        return procResult;
                                    }
                                    catch (Exception ex)
                                    {
                                        PosterController.LogWriter.WriteLine("error deleting displays: " + ex.Message);
                                        break;
                                    }
                                // disablePoster only blacklists the id. enablePoster removes one
                                // id from the blacklist.
                                case "disablePoster":
                                    controller.addToBlackList(value);
                                    break;
                                case "disableAndDeletePoster":
                                    controller.addToBlackList(value);
                                    nfo_tools.deleteFromCache(controller.statusMessages, value);
                                    break;
                                case "enablePoster":
                                    controller.removeFromBlackList(data);
                                    break;
                                case "createList":
                                    CustomLists.createList(WebUtility.UrlDecode(data));
                                    break;
                                case "deleteList":
                                    CustomLists.deleteList(WebUtility.UrlDecode(data));
                                    break;
                                case "refresh":
                                    break;
                                case "removeShowtime":
                                    nfo_tools.removeShowtime(data);
                                    break;
                                // Setting changes are forwarded to handleControl as one key=value
                                // string. For example, SetPosterInterval(30) becomes
                                // "SetPosterInterval=30".
                                case "removeMpaaRating":
                                    handleControl(key + "=" + data);
                                    break;
                                case "addMpaaRating":
                                    handleControl(key + "=" + data);
                                    break;
                                case "addGenre":
                                    handleControl(key + "=" + data);
                                    break;
                                case "removeGenre":
                                    handleControl(key + "=" + data);
                                    break;
                                case "SetTrailerDownloadQuality":
                                    handleControl(key + "=" + data);
                                    break;
                                case "SetTrailerStreamQuality":
                                    handleControl(key + "=" + data);
                                    break;
                                case "SetAutoPlayTrailerDelay":
                                    handleControl(key + "=" + data);
                                    break;
                                case "SetTrailerFrequency":
                                    handleControl(key + "=" + data);
                                    break;
                                case "SetMaxTrailerDownloads":
                                    handleControl(key + "=" + data);
                                    break;
                                case "SetMinPosters":
                                    handleControl(key + "=" + data);
                                    break;
                                case "SetDaysToKeepPosters":
                                    handleControl(key + "=" + data);
                                    break;
                                case "addTransitionEffect":
                                    handleControl(key + "=" + data);
                                    break;
                                case "removeTransitionEffect":
                                    handleControl(key + "=" + data);
                                    break;
                                case "SetPosterInterval":
                                    handleControl(key + "=" + data);
                                    break;
                                case "SetDimFadeDuration":
                                    handleControl(key + "=" + data);
                                    break;
                                case "SetDimPercent":
                                    handleControl(key + "=" + data);
                                    break;
                                case "SetTmdbTopRatedPages":
                                    handleControl(key + "=" + data);
                                    break;
                                case "SetTmdbNowPlayingPages":
                                    handleControl(key + "=" + data);
                                    break;
                                case "SetTmdbUpcomingPages":
                                    handleControl(key + "=" + data);
                                    break;
                                case "SetTmdbPopularPages":
                                    handleControl(key + "=" + data);
                                    break;
                                case "SetTriviaFrequency":
                                    handleControl(key + "=" + data);
                                    break;
                                case "SetShowtimeFrquency":
                                    handleControl(key + "=" + data);
                                    break;
                                case "SetCustomPosterFrquency":
                                    handleControl(key + "=" + data);
                                    break;
                                case "addTriviaSubFolder":
                                    handleControl(key + "=" + data);
                                    break;
                                case "removeTriviaSubFolder":
                                    handleControl(key + "=" + data);
                                    break;

                            }

                        }
                        else if (value.Length == 2)
                        {
                            switch (key)
                            {
                                case "addToList":
                                    break;
                                // The second argument must be an integer. A conversion error is
                                // swallowed along with any error from the controller.
                                case "startNowPlaying":
                                    try
                                    {
                                        controller.startNowPlaying(value[0], Convert.ToInt32(value[1]));
                                    }
                                    catch { }
                                    break;
                                // Both the list name and the id are URL-decoded before the entry
                                // is removed.
                                case "removeFromList":
                                    CustomLists.removeFromCustomList(WebUtility.UrlDecode(value[0]), WebUtility.UrlDecode(value[1]));
                                    break;
                                // The id prefix, compared case-insensitively, picks the source. tt
                                // ids are cached from TMDB with the second argument passed
                                // through, and gdb ids are cached as games. Any other prefix does
                                // nothing.
                                case "setPoster":
                                    String id = value[0];
                                    if (id.ToLower().StartsWith("tt"))
                                    {
                                      nfo_tools.cacheMovieFromTMDB(controller.statusMessages, id, MoviePoster.Properties.Settings.Default.preferUHDposters, MoviePoster.Properties.Settings.Default.language, value[1]);
                                    }
                                    else if (id.ToLower().StartsWith("gdb"))
                                    {
                                        // The whole image address is lowercased, then its
                                        // /scale_tiny/ segment is swapped for /original/. So
                                        // /banners/Scale_Tiny/A.jpg becomes
                                        // /banners/original/a.jpg.
                                        nfo_tools.cacheGame(controller.statusMessages, id, value[1].ToLower().Replace("/scale_tiny/", "/original/"));
                                    }
                                    break;
                                case "addShowtime":
                                    String movieid = value[0];
                                    String showtime = value[1];
                                    // Only %20 is turned into a space, and other escapes stay as
                                    // sent. 7%3A30%20PM becomes "7%3A30 PM".
                                    showtime = showtime.Replace("%20", " ");
                                    nfo_tools.addShowtime(movieid, showtime);
                                    break;
                                case "setRating":
                                    string movieID = value[0];
                                    double rating = Convert.ToDouble(value[1]);
                                    nfo_tools.setRating(movieID, rating);
                                    break;
                                // The arguments arrive as display then id, while the controller
                                // call takes id first and display second.
                                case "showOnDisplay":
                                    string display = value[0];
                                    string imdbID = value[1];
                                    controller.showPosterOnDisplayGroup(imdbID, display);
                                    break;
                            }
                        }
                        else if (value.Length == 3)
                        {
                            // Three-argument actions change one setting of a loaded plugin, given
                            // the plugin name, the setting name and the new value.
                            switch (key)
                            {
                                case "SetPluginTextSetting":
                                    try
                                    {
                                        String plugin = value[0];
                                        String settingName = value[1];
                                        String settingValue = value[2];
                                        // Each loaded plugin whose settings name matches is
                                        // updated and its settings list saved to its own file. An
                                        // unknown setting name changes nothing, but the file is
                                        // still written.
                                        foreach (MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface plug in controller.loadedPlugins)
                                        {
                                            MediaPlayerSettings set = plug.getSettings();
                                            if (set.pluginName == plugin)
                                            {
                                                foreach (MediaPlayerSetting sett in set.settingsList)
                                                {
                                                    if (sett.settingName == settingName)
                                                    {
                                                        // The value is URL-decoded only after the comma
                                                        // split, so an encoded comma can end up inside a
                                                        // stored text setting.
                                                        sett.settingData = WebUtility.UrlDecode(settingValue);
                                                    }
                                                }
                                                MediaPlayerInterface.MediaPlayerSettings.saveSettingsToFile(set.settingsList, set.fileLocation);
                                            }
                                        }
                                    }
                                    catch { }
                                    break;
                                case "SetPluginToggleSetting":
                                    try
                                    {
                                        String plugin = value[0];
                                        String settingName = value[1];
                                        String settingValue = value[2];
                                        foreach (MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface plug in controller.loadedPlugins)
                                        {
                                            MediaPlayerSettings set = plug.getSettings();
                                            if (set.pluginName == plugin)
                                            {
                                                foreach (MediaPlayerSetting sett in set.settingsList)
                                                {
                                                    if (sett.settingName == settingName)
                                                    {
                                                        // "on", "true" and "yes" map to True, and "no",
                                                        // "false" and "off" map to False, all
                                                        // case-insensitively. Any other value leaves the
                                                        // setting unchanged.
                                                        if (settingValue.ToLower() == "on" || settingValue.ToLower() == "true" || settingValue.ToLower() == "yes")
                                                        {
                                                            sett.settingData = "True";
                                                        }
                                                        else if (settingValue.ToLower() == "no" || settingValue.ToLower() == "false" || settingValue.ToLower() == "off")
                                                        {
                                                            sett.settingData = "False";
                                                        }
                                                    }
                                                }
                                                MediaPlayerInterface.MediaPlayerSettings.saveSettingsToFile(set.settingsList, set.fileLocation);
                                            }
                                        }
                                    }
                                    catch { }
                                    break;
                            }
                        }
                    }
                }
            }
            else
            {
                // For methods other than GET and POST, only the method name is printed. The result
                // chosen by the routing above is still returned.
                Console.WriteLine(context.Request.Method);
            }
            // Continue unless a branch or action selected SendResponse.
            return procResult;
        }
        #endregion

        /// <summary>
        /// Path containment test applied before a custom list file is opened.
        /// </summary>
        private static bool isInsideFolder(string baseFolder, string path)
        {
            // A null or empty base folder means the current directory. GetFullPath resolves
            // relative and .. segments in both paths before they are compared.
            string root = Path.GetFullPath(String.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            // A trailing separator is added so a sibling folder sharing the prefix is rejected.
            // With base C:\Lists, the path C:\ListsOld\a.txt does not start with C:\Lists\ and
            // returns false.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            // The comparison ignores case. A path equal to the folder itself, with no trailing
            // separator, returns false.
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }

}
