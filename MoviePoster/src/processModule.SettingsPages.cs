/*
 * Serves the web control pages and the JSON endpoints of the HTTP module: each handler builds a
 * response body, writes its UTF-8 bytes to context.Response.Body and returns
 * ProcessingResult.SendResponse. The HTML handlers read a template from the Webserver folder under
 * the current working directory and fill named placeholders from Settings.Default, marking exactly
 * one option of each on/off pair as selected. Requests that carry an argument use the form
 * ?name(value), split by the same regular expression; the value in parentheses is a folder path
 * for the poster browser or a display id for the display lookups. Display lookups walk every view
 * of every controller.DisplayGroups entry inside Dispatcher.CurrentDispatcher.Invoke and copy the
 * result into a local before the response is built. The JSON handlers share one header set: status
 * 200, connection close, no-cache and a fixed Expires value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using MoviePoster.Properties;
using WatTmdb.V3;
using HttpServer;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using Xceed.Wpf.Toolkit;
using xbox360MediaInterface;
using Newtonsoft.Json;
using MoviePosterCommon;
using Newtonsoft.Json.Linq;

using HttpServer.Headers;




namespace MoviePoster 
{
    partial class processModule : HttpServer.Modules.IModule
    {
                
        /// <summary>
        /// Lists the subfolders and poster files of one folder under the user poster location as
        /// &lt;li&gt; items and returns the userPosters.html template with them in place. The
        /// folder comes from the ?name(value) argument; without an argument, or when the decoded
        /// path lies outside the root, the root itself is listed. Items that throw while being
        /// built are dropped silently, so one unreadable entry does not stop the page.
        /// </summary>
        private ProcessingResult handleUserPosters(RequestContext context)
        {
            ProcessingResult result = ProcessingResult.Continue;
            // The template path depends on the process working directory, so the Webserver folder
            // must sit there; a missing file throws out of this handler.
            string template = File.ReadAllText(System.Environment.CurrentDirectory + "\\Webserver\\userPosters.html");
            
            
            string requestedpath = "";

            // Root of the browsable tree; it is also the folder listed when no valid folder is
            // requested.
            string currentbrowsepath = PosterUtilities.nfo_tools.getUserPosterLocation();
            // Accumulates the HTML items in order: the '..' entry if any, then subfolders, then
            // poster files.
            string li = "";
            // Without '?' nothing is parsed and the root folder is listed.
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                // Group 1 is the text between '?' and the opening parenthesis, group 2 the text
                // inside the parentheses; for '?folder(C:%5CPosters)' these are 'folder' and
                // 'C:%5CPosters'. Only group 2 is used here.
                Regex r = new Regex(@"\?(.+)\((.+)\)");
                Match m = r.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string id = m.Groups[1].Value;
                    string path = m.Groups[2].Value;
                    requestedpath = path;
                    // Only backslash and space escapes are decoded, so
                    // 'C:%5CPosters%5CNew%20Releases' becomes 'C:\Posters\New Releases'; any other
                    // percent escape stays as it is.
                    requestedpath = requestedpath.Replace("%5C", "\\");
                    requestedpath = requestedpath.Replace("%20", " ");
                    // Parent of the requested folder, used as the id of the '..' item so that
                    // choosing it requests the level above.
                    string parent = Directory.GetParent(requestedpath).ToString().TrimEnd('\\');
                    string userposterroot = currentbrowsepath.TrimEnd('\\');
                    // The requested path is accepted only at or below the root; anything else
                    // leaves currentbrowsepath at the root.
                    if (isWithinFolder(requestedpath, userposterroot))
                    {
                        // No '..' item is added at the root itself, so the page offers no way to
                        // step above it.
                        if (requestedpath.Contains(userposterroot) && requestedpath != userposterroot)
                        {
                            try
                            {
                                // The folder id and title carry the full path that the page sends
                                // back as the argument of the next request.
                                li += "<li class=\"folder\"  id=\"" + parent + "\"  title=\"" + parent + "\"><a class=\"titlef\" href=\"#\"><img class=\"lazy\" data-original=\"folder_icon.png\" src=\"black.jpg\" height=\"100\" /> <h3> ..  </h3></a></li>";

                            }
                            catch { }

                        }
                        // From here on the listing uses the requested folder instead of the root.
                        currentbrowsepath = requestedpath;
                    }
                }
            }
            List<String> files = PosterUtilities.nfo_tools.getUserPosters(currentbrowsepath);
            List<string> subfolders = PosterUtilities.nfo_tools.getSubFolders(currentbrowsepath);
            // Each subfolder item carries its full path as id; only the last path segment is shown
            // as the caption.
            foreach (string s in subfolders)
            {
                try
                {
                    // DirectoryInfo is used only for the display name; a path it rejects throws
                    // and that folder is skipped by the empty catch.
                    DirectoryInfo di = new DirectoryInfo(s);
                    string name = di.Name;

                    li += "<li class=\"folder\"  id=\"" + s + "\"  title=\"" + s + "\"><a class=\"titlef\" href=\"#\"><img class=\"lazy\" data-original=\"folder_icon.png\" src=\"black.jpg\" height=\"100\" /> <h3>" + name + " </h3></a></li>";

                }
                catch
                {

                }
            }
            // Each poster item uses the full file path as id and the hash value as title and as
            // thumbnail name.
            foreach (String s in files)
            {
                try
                {
                    FileInfo fi = new FileInfo(s);
                    string name = fi.Name;

                    // The hash value is passed to saveUserThumb and also forms the
                    // /temp/<hash>.jpg address in the item's data-original, so both refer to the
                    // same name.
                    string md5 = PosterUtilities.nfo_tools.CalculateMD5Hash(s);
                    PosterUtilities.nfo_tools.saveUserThumb(s, md5, false);
                    // src starts as black.jpg while the thumbnail address sits in data-original
                    // for the element with the lazy class.
                    li += "<li class=\"userPoster\"  id=\"" + s + "\"  title=\"" + md5 + "\"><a class=\"title\" href=\"#\"><img class=\"lazy\" data-original=\"/temp/" +
                    md5 + ".jpg\" src=\"black.jpg\" height=\"100\" /> <h3>" + name + " </h3></a></li>";

                }
                catch
                {

                }
            }

            // Replace substitutes every '{0}' in the template, not only the first one.
            string output = template.Replace("{0}", li);
            string pauseon = "";
            string pauseoff = "";
            // Exactly one of the two strings is set, so exactly one option of the pause select is
            // preselected; this page and the power management page read the same setting.
            if (Settings.Default.paused)
            {
                pauseon = "selected='selected'";
            }
            else
            {
                pauseoff = "selected='selected'";
            }
            output = output.Replace("{pauseOff}", pauseoff);
            output = output.Replace("{pauseOn}", pauseon);
            context.Response.Status = System.Net.HttpStatusCode.OK;
            {
                // The filled template is written as UTF-8 bytes, and SendResponse is returned in
                // place of the initial Continue.
                byte[] res = Encoding.UTF8.GetBytes(output);
                context.Response.Body.Write(res, 0, res.Length);
                result = ProcessingResult.SendResponse;
                return result;
            }







        }

        /// <summary>
        /// Reports whether path is root itself or lies beneath it, after both are normalized with
        /// Path.GetFullPath and stripped of a trailing backslash. The comparison ignores case and
        /// demands a backslash after the root, so with root 'C:\Posters' the path
        /// 'c:\posters\Action' passes while 'C:\Posters2' does not. An empty or null root stands
        /// for the current directory, and any exception from path handling yields false.
        /// </summary>
        private static bool isWithinFolder(string path, string root)
        {
            try
            {
                // GetFullPath resolves relative parts, so 'C:\Posters\..\Other' becomes 'C:\Other'
                // before the prefix test and is rejected.
                string fullRoot = Path.GetFullPath(string.IsNullOrEmpty(root) ? "." : root).TrimEnd('\\');
                string fullPath = Path.GetFullPath(path).TrimEnd('\\');
                // Appending the separator keeps a sibling folder whose name merely starts with the
                // same characters from counting as inside.
                return fullPath.Equals(fullRoot, StringComparison.OrdinalIgnoreCase)
                    || fullPath.StartsWith(fullRoot + "\\", StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Fills settings_displayoptions.html with six on/off selects, the poster interval, fade
        /// time and dim percentage, and one checkbox per transition effect.
        /// </summary>
        private ProcessingResult handleSettingsDisplayOptions(RequestContext context)
        {
            ProcessingResult result = ProcessingResult.Continue;
            string template = File.ReadAllText(System.Environment.CurrentDirectory + "\\Webserver\\settings_displayoptions.html");
            string dimon = "";
            string dimoff = "";
            string trailericonoff = "";
            string trailericonon = "";
            string motionposteroff = "";
            string motionposteron = "";
            string connectionstatusoff = "";
            string connectionstatuson = "";
            string cycleheaderoff = "";
            string cycleheaderon = "";
            string render4koff = "";
            string render4kon = "";






            // Each block below sets exactly one of its pair to selected='selected', leaving the
            // other empty so its placeholder disappears from the page.
            if (Settings.Default.dimForNowPlaying)
            {
                dimon = "selected='selected'";
            }
            else
            {
                dimoff = "selected='selected'";
            }
            if (Settings.Default.ShowTrailerIcon)
            {
                trailericonon = "selected='selected'";
            }
            else
            {
                trailericonoff = "selected='selected'";
            }
            if (Settings.Default.UseMotionPosters)
            {
                motionposteron = "selected='selected'";
            }
            else
            {
                motionposteroff = "selected='selected'";
            }
            if (Settings.Default.ShowConnectionStatus)
            {
                connectionstatuson = "selected='selected'";
            }
            else
            {
                connectionstatusoff = "selected='selected'";
            }
            if (Settings.Default.CycleBanner)
            {
                cycleheaderon = "selected='selected'";
            }
            else
            {
                cycleheaderoff = "selected='selected'";
            }
            if (Settings.Default.renderat4k)
            {
                render4kon = "selected='selected'";
            }
            else
            {
                render4koff = "selected='selected'";
            }





            // Placeholder names must match the template text exactly; a placeholder with no
            // matching Replace stays in the page as literal text.
            string output = template.Replace("{dimOff}", dimoff);
            output = output.Replace("{dimOn}", dimon);
            output = output.Replace("{trailerIconOff}", trailericonoff);
            output = output.Replace("{trailerIconOn}", trailericonon);
            output = output.Replace("{motionPosterOff}", motionposteroff);
            output = output.Replace("{motionPosterOn}", motionposteron);
            output = output.Replace("{connectionStatusOff}", connectionstatusoff);
            output = output.Replace("{connectionStatusOn}", connectionstatuson);
            output = output.Replace("{cycleHeaderOff}", cycleheaderoff);
            output = output.Replace("{cycleHeaderOn}", cycleheaderon);
            output = output.Replace("{render4kOff}", render4koff);
            output = output.Replace("{render4kOn}", render4kon);
            // Interval and fade seconds are inserted with ToString(), so the page shows the stored
            // values unchanged.
            output = output.Replace("{intervalsec}", Settings.Default.upcomingPosterInterval.ToString());
            output = output.Replace("{fadesec}", Settings.Default.fadeTimeSecs.ToString());
            // fadePercent is treated as a fraction and shown as a whole percentage: 0.4 becomes
            // 40, with Convert.ToInt32 rounding to the nearest integer rather than truncating.
            output = output.Replace("{dimpercent}", Convert.ToInt32((Settings.Default.fadePercent * 100)).ToString());

            // create list of transitions 
            string transitionList = "";
            // Transitions.list supplies the effects; their names become the checkbox ids and
            // labels.
            foreach (TransitionEffects.TransitionEffect t in Transitions.list)
            {
                // An effect without a Name gets one from the text after the last dot of
                // ToString(), so 'Effects.Fade' yields 'Fade'; with no dot the name stays null.
                // The name is stored on the effect object, so later requests skip this step.
                if (t.Name == null)
                {
                    string fullname = t.ToString();
                    int startpos = fullname.LastIndexOf('.');
                    if (startpos != -1)
                    {
                        t.Name = fullname.Substring(startpos + 1);
                    }
                }
                string selected = "";
                // Membership in the saved transition collection decides which boxes start checked.
                if (Settings.Default.Transistions.Contains(t.Name))
                {
                    selected = "checked";

                }
                // Each effect gets its own fieldset and list item; the checkbox id and the label's
                // for attribute share the name, so clicking the label toggles the box.
                transitionList += "<fieldset data-role='controlgroup'>\r\n";
                transitionList += "<li><input type='checkbox' id='" + t.Name + "' class='transition' " + selected + "/>\r\n";
                transitionList += "<label for='" + t.Name + "'> <h3>" + t.Name + "</h3> </label>\r\n";
                transitionList += "</li></fieldset>\r\n";

            }

            output = output.Replace("{transitions}", transitionList);







            context.Response.Status = System.Net.HttpStatusCode.OK;
            {
                byte[] res = Encoding.UTF8.GetBytes(output);
                context.Response.Body.Write(res, 0, res.Length);
                result = ProcessingResult.SendResponse;
                return result;
            }







        }
        /// <summary>
        /// Fills settings_cachemanagement.html with the auto-purge and UHD-poster toggles and the
        /// two numeric cache limits from settings.
        /// </summary>
        private ProcessingResult handleSettingsCacheManagement(RequestContext context)
        {
            ProcessingResult result = ProcessingResult.Continue;
            string template = File.ReadAllText(System.Environment.CurrentDirectory + "\\Webserver\\settings_cachemanagement.html");
            string cleancacheon = "";
            string cleancacheoff = "";
            string uhdoff = "";
            string uhdon = "";

            if (Settings.Default.autoPurge)
            {
                cleancacheon = "selected='selected'";
            }
            else
            {
                cleancacheoff = "selected='selected'";
            }
            if (Settings.Default.preferUHDposters)
            {
                uhdon = "selected='selected'";
            }
            else
            {
                uhdoff = "selected='selected'";
            }

            

           


            


            string output = template.Replace("{cleanCacheOff}", cleancacheoff);
            output = output.Replace("{cleanCacheOn}", cleancacheon);
            output = output.Replace("{uhdOff}", uhdoff);
            output = output.Replace("{uhdOn}", uhdon);
            output = output.Replace("{minposters}", Settings.Default.minimumPosters.ToString());
            output = output.Replace("{daystokeep}", Settings.Default.daysToKeepPosters.ToString());
           

         







            context.Response.Status = System.Net.HttpStatusCode.OK;
            byte[] res = Encoding.UTF8.GetBytes(output);
            context.Response.Body.Write(res, 0, res.Length);
            result = ProcessingResult.SendResponse;
            return result;
               

            







        }

        /// <summary>
        /// Builds settings_filters.html with genre checkboxes and rating checkboxes. The genre list
        /// is first refreshed from TMDb in the configured language, merged into
        /// Settings.Default.GenreList and saved, so viewing this page changes stored settings.
        /// Genres present in the saved Genres selection start checked.
        /// </summary>
        private ProcessingResult handleSettingsFilters(RequestContext context)
        {
            ProcessingResult result = ProcessingResult.Continue;
            string template = File.ReadAllText(System.Environment.CurrentDirectory + "\\Webserver\\settings_filters.html");

            // create list of genres 
            string genreList = "";
            try
            {

                // The client is built with the API key and the language setting; the same language
                // is passed again to GetGenreList.
                Tmdb api = new Tmdb(APIKeys.tmdbkey, Settings.Default.language);
                TmdbGenre genregroup;
                // Inner try: a failed TMDb call leaves GenreList as it was, and the page is built
                // from the stored list.
                try
                {
                    genregroup = api.GetGenreList(Settings.Default.language);
                    // GenreList is created on first use so fetched names have somewhere to go.
                    if (Settings.Default.GenreList == null)
                    {
                        Settings.Default.GenreList = new StringCollection();
                    }
                    // Names are only added, never removed, so genres TMDb no longer returns
                    // remain; the Contains check skips duplicates.
                    foreach (MovieGenre genre in genregroup.genres)
                    {
                        if (genre != null)
                        {
                            if (!Settings.Default.GenreList.Contains(genre.name))
                            {
                                Settings.Default.GenreList.Add(genre.name);
                            }
                        }

                    }

                    // An empty entry and 'Unknown' are each added once, so both are offered as
                    // checkboxes next to the fetched genres.
                    if (!Settings.Default.GenreList.Contains(""))
                    { Settings.Default.GenreList.Add(""); }
                    if (!Settings.Default.GenreList.Contains("Unknown"))
                    { Settings.Default.GenreList.Add("Unknown"); }

                    // Save persists the merged list, and the in-memory list is what
                    // handleGenreListJSON reads.
                    Settings.Default.Save();
                }
                catch
                {

                }


                // Outer try: if GenreList is still null, for example because the first fetch
                // failed, iterating it throws and the page gets no genre checkboxes.
                foreach (string genre in Settings.Default.GenreList)
                {
                    string selected = "";
                    if (Settings.Default.Genres.Contains(genre))
                    {
                        selected = "checked";

                    }
                    // The genre name serves as checkbox id, label target and caption.
                    genreList += "<fieldset data-role='controlgroup'>\r\n";
                    genreList += "<li><input type='checkbox' id='" + genre + "' class='genre' " + selected + "/>\r\n";
                    genreList += "<label for='" + genre + "'> <h3>" + genre + "</h3> </label>\r\n";
                    genreList += "</li></fieldset>\r\n";
                }
            }
            catch
            {

            }



            // The genre placeholder is replaced even when the list is empty, which removes it from
            // the page.
            string output = template.Replace("{genres}", genreList);
            // add mpaa ratings content
            string ratingsList = "";
            // Seven fixed rating checkboxes follow, one per Rating_* setting; selected1 is reset
            // after each so a checked state never carries over to the next box.
            string selected1 = "";
            if (Settings.Default.Rating_G)
            {
                selected1 = "checked";
            }
            // The ids Rated_G, Rated_PG and so on name each box, and the mpaarating class groups
            // them.
            ratingsList += "<fieldset data-role='controlgroup'>\r\n";
            ratingsList += "<li><input type='checkbox' id='Rated_G' class='mpaarating' " + selected1 + "/>\r\n";
            ratingsList += "<label for='Rated_G'><h3>Rated G</h3> </label>\r\n";
            ratingsList += "</li></fieldset>\r\n";
            selected1 = "";
            if (Settings.Default.Rating_PG)
            {
                selected1 = "checked";
            }
            ratingsList += "<fieldset data-role='controlgroup'>\r\n";
            ratingsList += "<li><input type='checkbox' id='Rated_PG' class='mpaarating' " + selected1 + "/>\r\n";
            ratingsList += "<label for='Rated_PG'><h3>Rated PG</h3> </label>\r\n";
            ratingsList += "</li></fieldset>\r\n";
            selected1 = "";
            if (Settings.Default.Rating_PG13)
            {
                selected1 = "checked";
            }
            ratingsList += "<fieldset data-role='controlgroup'>\r\n";
            ratingsList += "<li><input type='checkbox' id='Rated_PG13' class='mpaarating' " + selected1 + "/>\r\n";
            ratingsList += "<label for='Rated_PG13'><h3>Rated PG-13</h3> </label>\r\n";
            ratingsList += "</li></fieldset>\r\n";
            selected1 = "";
            if (Settings.Default.Rating_NC17)
            {
                selected1 = "checked";
            }
            ratingsList += "<fieldset data-role='controlgroup'>\r\n";
            ratingsList += "<li><input type='checkbox' id='Rated_NC17' class='mpaarating' " + selected1 + "/>\r\n";
            ratingsList += "<label for='Rated_NC17'><h3>Rated NC-17</h3> </label>\r\n";
            ratingsList += "</li></fieldset>\r\n";
            selected1 = "";
            if (Settings.Default.Rating_R)
            {
                selected1 = "checked";
            }
            ratingsList += "<fieldset data-role='controlgroup'>\r\n";
            ratingsList += "<li><input type='checkbox' id='Rated_R' class='mpaarating' " + selected1 + "/>\r\n";
            ratingsList += "<label for='Rated_R'><h3>Rated R</h3> </label>\r\n";
            ratingsList += "</li></fieldset>\r\n";
            selected1 = "";
            if (Settings.Default.Rating_NR)
            {
                selected1 = "checked";
            }
            ratingsList += "<fieldset data-role='controlgroup'>\r\n";
            ratingsList += "<li><input type='checkbox' id='Rated_NR' class='mpaarating' " + selected1 + "/>\r\n";
            ratingsList += "<label for='Rated_NR'><h3>Rated NR</h3> </label>\r\n";
            ratingsList += "</li></fieldset>\r\n";
            selected1 = "";
            if (Settings.Default.Rating_Unknown)
            {
                selected1 = "checked";
            }
            ratingsList += "<fieldset data-role='controlgroup'>\r\n";
            ratingsList += "<li><input type='checkbox' id='Rated_Unknown' class='mpaarating' " + selected1 + "/>\r\n";
            ratingsList += "<label for='Rated_Unknown'><h3>Unknown</h3> </label>\r\n";
            ratingsList += "</li></fieldset>\r\n";
            selected1 = "";


            output = output.Replace("{ratings}", ratingsList);



            context.Response.Status = System.Net.HttpStatusCode.OK;
            {
                byte[] res = Encoding.UTF8.GetBytes(output);
                context.Response.Body.Write(res, 0, res.Length);
                result = ProcessingResult.SendResponse;
                return result;
            }







        }



        /// <summary>
        /// Fills settings_powermanagement.html with six on/off selects (custom list, pause, mute,
        /// trailer autoplay, showtimes, trivia slides) and a dropdown of custom list names.
        /// </summary>
        private ProcessingResult handleSettingsPowerManagement(RequestContext context)
        {
            ProcessingResult result = ProcessingResult.Continue;
            string template = File.ReadAllText(System.Environment.CurrentDirectory + "\\Webserver\\settings_powermanagement.html");

            string customliston = "";
            string customlistoff = "";
            string pauseon = "";
            string pauseoff = "";
            string muteon = "";
            string muteoff = "";
            string autoplayon = "";
            string autoplayoff = "";
            string showtimeson = "";
            string showtimesoff = "";
            string triviaon = "";
            string triviaoff = "";


            if (Settings.Default.useCustomList)
            {
                customliston = "selected='selected'";
            }
            else
            {
                customlistoff = "selected='selected'";
            }
            if (Settings.Default.paused)
            {
                pauseon = "selected='selected'";
            }
            else
            {
                pauseoff = "selected='selected'";
            }
            if (Settings.Default.MuteOn)
            {
                muteon = "selected='selected'";
            }
            else
            {
                muteoff = "selected='selected'";
            }
            if (Settings.Default.AutoPlayTrailers)
            {
                autoplayon = "selected='selected'";
            }
            else
            {
                autoplayoff = "selected='selected'";
            }
            if (Settings.Default.useShowtimes)
            {
                showtimeson = "selected='selected'";
            }
            else
            {
                showtimesoff = "selected='selected'";
            }
            if (Settings.Default.ShowTriviaSlides)
            {
                triviaon = "selected='selected'";
            }
            else
            {
                triviaoff = "selected='selected'";
            }


            string output = template.Replace("{customListOff}", customlistoff);
            output = output.Replace("{customListOn}", customliston);
            output = output.Replace("{pauseOff}", pauseoff);
            output = output.Replace("{pauseOn}", pauseon);
            output = output.Replace("{muteOff}", muteoff);
            output = output.Replace("{muteOn}", muteon);
            output = output.Replace("{autoPlayOff}", autoplayoff);
            output = output.Replace("{autoPlayOn}", autoplayon);
            output = output.Replace("{showtimesOff}", showtimesoff);
            output = output.Replace("{showtimesOn}", showtimeson);
            output = output.Replace("{triviaOff}", triviaoff);
            output = output.Replace("{triviaOn}", triviaon);




            // Shared attribute text for the option matching the saved list name.
            string selected = "selected='selected'";
            string customlists = "";
            // One option per name from CustomLists.getCustomLists(); the name is both value and
            // caption.
            foreach (string customlist in CustomLists.getCustomLists())
            {
                string select = "";
                // Plain string equality: the saved name must match a list name exactly, including
                // case, to be preselected; if none matches, no option carries the attribute.
                if (Settings.Default.customListName == customlist)
                {
                    select = selected;
                }
                string li = "<option value='" + customlist + "' reRender='selectCustomList' " + select + ">" + customlist + "</option>";
                customlists += li;
            }

            // An empty set of custom lists leaves the dropdown with no options.
            output = output.Replace("{customList}", customlists);
            context.Response.Status = System.Net.HttpStatusCode.OK;
            {
                byte[] res = Encoding.UTF8.GetBytes(output);
                context.Response.Body.Write(res, 0, res.Length);
                result = ProcessingResult.SendResponse;
                return result;
            }


        }

        /// <summary>
        /// Fills settings_couchpotato.html with the single on/off select driven by
        /// getPostersFromCouchPotato.
        /// </summary>
        private ProcessingResult handleSettingsCouchPotato(RequestContext context)
        {
            ProcessingResult result = ProcessingResult.Continue;
            string template = File.ReadAllText(System.Environment.CurrentDirectory + "\\Webserver\\settings_couchpotato.html");

            string cpoptionon = "";
            string cpoptionoff = "";
            if (Settings.Default.getPostersFromCouchPotato)
            {
                cpoptionon = "selected='selected'";
            }
            else
            {
                cpoptionoff = "selected='selected'";
            }

            string output = template.Replace("{couchpotatoOff}", cpoptionoff);
            output = output.Replace("{couchpotatoOn}", cpoptionon);
            context.Response.Status = System.Net.HttpStatusCode.OK;
            {
                byte[] res = Encoding.UTF8.GetBytes(output);
                context.Response.Body.Write(res, 0, res.Length);
                result = ProcessingResult.SendResponse;
                return result;
            }


        }

        /// <summary>
        /// Returns the pending command list of one display as text, each command followed by '|',
        /// so ['next','pause'] becomes 'next|pause|'. The display id is the value inside the
        /// parentheses of ?name(value) and defaults to 0 when the URL has no '?'.
        /// </summary>
        private ProcessingResult handleEvent(RequestContext context)
        {
            string party = "0";

            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex r = new Regex(@"\?(.+)\((.+)\)");
                Match m = r.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string id = m.Groups[1].Value;
                    string path = m.Groups[2].Value;
                    party = path;
                }
            }
            List<string> commands = new List<string>();
             // A non-numeric id makes Convert.ToInt32 throw a FormatException, which this method
             // does not catch.
             int did = Convert.ToInt32(party );
               // Invoke returns only after the delegate has run, so commands is filled before it
               // is joined below.
               Dispatcher.CurrentDispatcher.Invoke(new Action(delegate
               {
                   foreach (displayGroup group in controller.DisplayGroups)
                   {

                       foreach (IMoviePosterView v in group.views)
                       {
                           // Every view in every group is checked; if several share the id the
                           // last one wins, and if none does, commands stays empty and the body is
                           // empty.
                           if (v.getCurrentDisplayConfig ().displayid == did)
                           {
                               // The matching view has to implement IMoviePosterWebView, or the
                               // cast throws.
                               commands = ((IMoviePosterWebView)v).getCurrentCommandList();
                           }

                       }
                   }
               }));
                ProcessingResult result = ProcessingResult.Continue;
                string commandsoutput = "";
                foreach (string command in commands)
                {
                    commandsoutput = commandsoutput + command + "|";
                }
                context.Response.Status = System.Net.HttpStatusCode.OK;
                context.Response.Reason = "";
                // Connection close, no-cache and an already passed Expires value keep clients and
                // proxies from reusing an old answer, so each poll gets current data.
                context.Response.Connection.Type = ConnectionType.Close;
                byte[] output = Encoding.UTF8.GetBytes(commandsoutput);
                context.Response.ContentType = new ContentTypeHeader("application/json");
                StringHeader s = new StringHeader("Cache-Control", "no-cache,public");
                context.Response.Add(s);
                context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
                // The response headers are also echoed to the console on every call.
                Console.WriteLine(context.Response.Headers.ToString());
                context.Response.Body.Write(output, 0, output.Length);
                result = ProcessingResult.SendResponse;
                return result;

        }

        /// <summary>
        /// Returns the controller's queued status messages as a JSON array.
        /// </summary>
        private ProcessingResult handleStatus(RequestContext context)
        {

            Regex r;
            Match m ;
            string requestid;
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
               r = new Regex(@"\?(.+)\((.+)\)");
               m = r.Match(context.Request.Uri.OriginalString);
               if (m.Groups.Count == 3)
                {
                    requestid = m.Groups[1].Value;
                    string path = m.Groups[2].Value;
                }
            }
            // The queue is copied with ToArray before serializing, giving an array in queue order.
            string retval = Newtonsoft.Json.JsonConvert.SerializeObject(controller.statusMessages.queue.ToArray());
            ProcessingResult result = ProcessingResult.Continue;
            context.Response.Status = System.Net.HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.Close;
            byte[] output = Encoding.UTF8.GetBytes(retval);
            context.Response.ContentType = new ContentTypeHeader("application/json");
            StringHeader s = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(s);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(output, 0, output.Length);
            result = ProcessingResult.SendResponse;
            return result;

        }

        private ProcessingResult handleCustomListsJSON(RequestContext context)
        {
            string retval = "";
            // JSON array of the custom list names, in the order getCustomLists returns them.
            retval = Newtonsoft.Json.JsonConvert.SerializeObject(CustomLists.getCustomLists().ToArray());
            ProcessingResult result = ProcessingResult.Continue;
            context.Response.Status = System.Net.HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.Close;
            byte[] output = Encoding.UTF8.GetBytes(retval);
            context.Response.ContentType = new ContentTypeHeader("application/json");
            StringHeader s = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(s);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(output, 0, output.Length);
            result = ProcessingResult.SendResponse;
            return result;

        }

        private ProcessingResult handleGenreListJSON(RequestContext context)
        {
            string retval = "";
            // Copying into a List and then an array gives a plain JSON string array in stored
            // order, including any empty and 'Unknown' entries added by the filters page.
            List<string> genrelist = new List<string>();

            foreach (string genre in Settings.Default.GenreList)
            {
                genrelist.Add(genre);
                        
            }
            retval = Newtonsoft.Json.JsonConvert.SerializeObject(genrelist.ToArray());
            ProcessingResult result = ProcessingResult.Continue;
            context.Response.Status = System.Net.HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.Close;
            byte[] output = Encoding.UTF8.GetBytes(retval);
            context.Response.ContentType = new ContentTypeHeader("application/json");
            StringHeader s = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(s);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(output, 0, output.Length);
            result = ProcessingResult.SendResponse;
            return result;

        }

        private ProcessingResult handleHeaderListJSON(RequestContext context)
        {
            // Serializes whatever ImageGetter.getHeaderListJSON returns, with the same no-cache
            // headers as the other JSON handlers.
            string r = Newtonsoft.Json.JsonConvert.SerializeObject(ImageGetter.getHeaderListJSON());
            ProcessingResult result = ProcessingResult.Continue;
            context.Response.Status = System.Net.HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.Close;
            byte[] output = Encoding.UTF8.GetBytes(r);
            context.Response.ContentType = new ContentTypeHeader("application/json");
            StringHeader s = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(s);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(output, 0, output.Length);
            result = ProcessingResult.SendResponse;
            return result;
        }

        private ProcessingResult handleGetNewPosterIdJSON(RequestContext context)
        {
            // The value from getNewPosterID is sent JSON-encoded, so a string id arrives quoted
            // and a number arrives bare.
            string r = Newtonsoft.Json.JsonConvert.SerializeObject(PosterUtilities.nfo_tools.getNewPosterID());
            ProcessingResult result = ProcessingResult.Continue;
            context.Response.Status = System.Net.HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.Close;
            byte[] output = Encoding.UTF8.GetBytes(r);
            context.Response.ContentType = new ContentTypeHeader("application/json");
            StringHeader s = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(s);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(output, 0, output.Length);
            result = ProcessingResult.SendResponse;
            return result;
        }

        /// <summary>
        /// Returns display configuration as JSON: with a ?name(id) argument, the configuration of
        /// the view whose displayid equals id; without one, an array of every view's configuration
        /// in group order.
        /// </summary>
        private ProcessingResult handleDisplaySettingsJSON(RequestContext context)
        {
            string displayid = "";
            string r = "";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex re = new Regex(@"\?(.+)\((.+)\)");
                Match m = re.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string id = m.Groups[1].Value;
                    string path = m.Groups[2].Value;
                    displayid = path;

                }
            
                // Starts as a new displayConfig and is replaced by the matching view's
                // configuration.
                displayConfig dc = new displayConfig();
                // As in handleEvent, a non-numeric id makes Convert.ToInt32 throw, uncaught here.
                int did = Convert.ToInt32(displayid);
                Dispatcher.CurrentDispatcher.Invoke(new Action(delegate
                {
                    foreach (displayGroup group in controller.DisplayGroups)
                    {

                        foreach (IMoviePosterView v in group.views)
                        {
                            // If no view matches, r stays empty and the response body is empty; if
                            // several match, the last one serialized wins.
                            if (v.getCurrentDisplayConfig().displayid == did)
                            {
                                dc = (displayConfig)v.getCurrentDisplayConfig();
                                r = Newtonsoft.Json.JsonConvert.SerializeObject(dc);

                            }

                        }
                    }
                }));
            }
            else
            {
                // No argument: collect every view's configuration, in group order and then view
                // order.
                List<displayConfig> displaylist = new List<displayConfig>();
                Dispatcher.CurrentDispatcher.Invoke(new Action(delegate
               {
                   foreach (displayGroup group in controller.DisplayGroups)
                   {

                       foreach (IMoviePosterView v in group.views)
                  {

                      displaylist.Add(v.getCurrentDisplayConfig());


                  }
                  }
              }));
                // Serialized after Invoke returns, so the list is complete.
                r = Newtonsoft.Json.JsonConvert.SerializeObject(displaylist.ToArray());
            }
            ProcessingResult result = ProcessingResult.Continue;
            context.Response.Status = System.Net.HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.Close;
            byte[] output = Encoding.UTF8.GetBytes(r);
            context.Response.ContentType = new ContentTypeHeader("application/json");
            StringHeader s = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(s);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(output, 0, output.Length);
            result = ProcessingResult.SendResponse;
            return result;

        }

    }
}
