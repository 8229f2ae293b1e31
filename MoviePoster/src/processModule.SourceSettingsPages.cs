/*
 * Serves several settings and game-list pages for the embedded web server by filling HTML
 * templates with stored values. Each handler reads its template from the Webserver folder under
 * the current working directory on every request, then replaces {name} placeholders using
 * Settings.Default, plugin data, display configuration, or lists fetched from helper classes.
 * On/off toggles are built as pairs of strings where exactly one gets selected='selected' and the
 * other stays empty, so the template's matching option is preselected. Handlers write the finished
 * page to the response as UTF-8 with status OK and return SendResponse. The plugin options handler
 * returns Continue without writing anything when the request carries no query part.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using GameCast;
using HttpServer;
using HttpServer.Modules;
using PosterUtilities;
using MediaPlayerInterface;
using MoviePoster.Properties;

namespace MoviePoster
{
    partial class processModule : HttpServer.Modules.IModule
    {
        /// <summary>
        /// Builds the TMDB options page: six on/off toggles from boolean settings, the four
        /// page-limit numbers, and a dropdown of custom lists with the saved one preselected. The
        /// template is read from disk on each call, so edits to the HTML show up without
        /// restarting, and a missing file surfaces as an exception from File.ReadAllText.
        /// </summary>
        private ProcessingResult handleSettingsTmdbOptions(RequestContext context)
        {
            // Starts as Continue but is always overwritten with SendResponse before returning,
            // since this handler has no early exit.
            ProcessingResult result = ProcessingResult.Continue;
            String settingspageTemplate = File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\settings_tmdboptions.html");

            // Each On/Off pair ends with exactly one member set to the selected attribute and the
            // other left empty, so replacing both placeholders marks one option of the template's
            // select and removes the other marker.
            string customListOn = "";
            string customListOff = "";

            string popularOn = "";
            string popularOff = "";
            string topRatedOn = "";
            string topRatedOff = "";
            string upcomingOn = "";
            string upcomingOff = "";
            string nowPlayingOn = "";
            string nowPlayingOff = "";
            string uhdOn = "";
            string uhdOff = "";



            if (Settings.Default.useCustomList)
            {
                customListOn = "selected='selected'";
            }
            else
            {
                customListOff = "selected='selected'";
            }


            if (Settings.Default.tmdbPopular)
            {
                popularOn = "selected='selected'";
            }
            else
            {
                popularOff = "selected='selected'";
            }

            if (Settings.Default.tmdbTopRated)
            {
                topRatedOn = "selected='selected'";
            }
            else
            {
                topRatedOff = "selected='selected'";
            }

            if (Settings.Default.tmdbUpcoming)
            {
                upcomingOn = "selected='selected'";
            }
            else
            {
                upcomingOff = "selected='selected'";
            }

            if (Settings.Default.tmdbNowPlaying)
            {
                nowPlayingOn = "selected='selected'";
            }
            else
            {
                nowPlayingOff = "selected='selected'";
            }

            if (Settings.Default.preferUHDposters)
            {
                uhdOn = "selected='selected'";
            }
            else
            {
                uhdOff = "selected='selected'";
            }

            // String.Replace substitutes every occurrence of a placeholder, and the placeholder
            // names are all distinct, so the order of these calls does not change the result.
            var html = settingspageTemplate.Replace("{customListOff}", customListOff);

            html = html.Replace("{customListOn}", customListOn);
            html = html.Replace("{popularOff}", popularOff);

            html = html.Replace("{popularOn}", popularOn);
            html = html.Replace("{topRatedOff}", topRatedOff);

            html = html.Replace("{topRatedOn}", topRatedOn);
            html = html.Replace("{upcomingOff}", upcomingOff);

            html = html.Replace("{upcomingOn}", upcomingOn);
            html = html.Replace("{nowPlayingOff}", nowPlayingOff);

            html = html.Replace("{nowPlayingOn}", nowPlayingOn);
            html = html.Replace("{uhdOff}", uhdOff);

            html = html.Replace("{uhdOn}", uhdOn);



            // Page limits are written with ToString and the current culture, then dropped straight
            // into the template where the matching input's value is expected.
            html = html.Replace("{popular_val}", Settings.Default.popularPageLimit.ToString());
            html = html.Replace("{topRated_val}", Settings.Default.topRatedPageLimit.ToString());

            html = html.Replace("{upcoming_val}", Settings.Default.upcomingPageLimit.ToString());
            html = html.Replace("{nowPlaying_val}", Settings.Default.nowPlayingPageLimit.ToString());


            // Despite its name, selectedoff accumulates the full set of option tags for the
            // custom-list dropdown; selectedon is the attribute given to the one entry whose name
            // equals the saved customListName.
            string selectedon = "selected='selected'";
            string selectedoff = "";

            string prefix2 = "";


            // Example: lists "A" and "B" with customListName "B" produce an "A" option without the
            // attribute followed by a "B" option carrying selected='selected'. If no name matches,
            // none is marked and the browser shows the first; if there are no lists, {customList}
            // is replaced with nothing.
            foreach (string list in CustomLists.getCustomLists())
            {
                prefix2 = "";
                if (Settings.Default.customListName == list)
                {
                    prefix2 = selectedon;
                }
                string mid = "<option value='" + list + "' reRender='selectCustomList' " + prefix2 + ">" + list + "</option>";
                selectedoff +=mid;
            }

            html = html.Replace("{customList}", selectedoff);

            context.Response.Status = HttpStatusCode.OK;

            // Encoding.UTF8.GetBytes returns only the encoded characters without a byte-order
            // mark, so the body is exactly the page text.
            byte[] bytes = Encoding.UTF8.GetBytes(html);
            context.Response.Body.Write(bytes, 0, bytes.Length);
            result = ProcessingResult.SendResponse;

            return result;
        }


        /// <summary>
        /// Turns the games returned for one league into a string of list-item buttons. Each
        /// button's id is the game's game_id and its value is the league, and clicking it calls
        /// selectESPNgame2 with the league and that id. A new GameCast client is created on each
        /// call, and an empty game list yields an empty string.
        /// </summary>
        private String buildespngamelist(String league)
        {

            GameCast.Client g = new GameCast.Client();

            List<EspnData> games = g.getGameList(league);



            String html = "";

            foreach (EspnData d in games)
            {
                html += "\t    <li><a data-role='button' name='mobilebutton6' dsid='mobilebutton6' class='nfl'";
                // The league and game_id are placed inside the onclick script and the attributes
                // without encoding, so the script receives them exactly as the client returned
                // them.
                html += "onclick=\"selectESPNgame2('"+ league+"',this.id)\" value='"+ league + "' id='" + d.game_id + "' data-corners='true' data-icon='info' data-iconpos='left' data-inline='false'";
                html += "data-theme='a'>";
                // The game summary becomes the button's visible text as-is, so any markup it
                // contains is rendered by the browser.
                html += d.summary;
                html += "</a>";
                html += "</li>";
                
            }

            return html;
        }

        /// <summary>
        /// Renders the game cast page by filling seven league placeholders, each with a list built
        /// by buildespngamelist. The page is written only after all seven lists have been fetched,
        /// so the response time is the sum of the seven lookups.
        /// </summary>
        private ProcessingResult handleGameCast(RequestContext context)
        {
            ProcessingResult result = ProcessingResult.Continue;
            String settingspageTemplate = File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\gamecast.html");




            var autoplaydelay = Settings.Default.AutoPlayDelay;

            var trailerfrequency = Settings.Default.TrailerFrequency;

            var maxdownloads = Settings.Default.MaxConcurrentTrailerDownloads;

            var html = settingspageTemplate;
            
            // The league codes passed here are the keys handed to getGameList and also end up in
            // each button's selectESPNgame2 call. Adding a league therefore needs both a new call
            // here and the matching placeholder in gamecast.html.
            html = html.Replace("{nflgamelist}", buildespngamelist("nfl"));
            html = html.Replace("{nhlgamelist}", buildespngamelist("nhl"));
            html = html.Replace("{nbagamelist}", buildespngamelist("nba"));
            html = html.Replace("{mlbgamelist}", buildespngamelist("mlb"));
            html = html.Replace("{ncbgamelist}", buildespngamelist("ncb"));
            html = html.Replace("{ncwgamelist}", buildespngamelist("ncw"));
            html = html.Replace("{ncfgamelist}", buildespngamelist("ncf"));
            context.Response.Status = HttpStatusCode.OK;

            byte[] bytes = Encoding.UTF8.GetBytes(html);
            context.Response.Body.Write(bytes, 0, bytes.Length);
            result = ProcessingResult.SendResponse;

            return result;
        }

        /// <summary>
        /// Builds the trailer options page with two on/off toggles, three numeric settings, and two
        /// dropdowns of YouTube formats. One dropdown selects the download format and the other
        /// selects the streaming format.
        /// </summary>
        private ProcessingResult handleSettingsTrailerOptions(RequestContext context)
        {
            ProcessingResult result = ProcessingResult.Continue;
            String settingspageTemplate = File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\settings_traileroptions.html");

            string downloadOn = "";
            string downloadOff = "";

            string autoPlayOn = "";
            string autoPlayOff = "";

            // The numeric settings are turned into strings with the current culture before being
            // substituted into the template.
            var autoplaydelay = Settings.Default.AutoPlayDelay;
            var autoplaydelayStr = autoplaydelay.ToString();

            var trailerfrequency = Settings.Default.TrailerFrequency;
            var trailerfrequencyStr = trailerfrequency.ToString();

            var maxdownloads = Settings.Default.MaxConcurrentTrailerDownloads;
            var maxdownloadsStr = maxdownloads.ToString();


            if (Settings.Default.DownloadTrailersToCache)
            {
                downloadOn = "selected='selected'";
            }
            else
            {
                downloadOff = "selected='selected'";
            }

            if (Settings.Default.AutoPlayTrailers)
            {
                autoPlayOn = "selected='selected'";
            }
            else
            {
                autoPlayOff = "selected='selected'";
            }



            var html = settingspageTemplate.Replace("{downloadOff}", downloadOff);

            html = html.Replace("{downloadOn}", downloadOn);
            html = html.Replace("{autoPlayOff}", autoPlayOff);

            html = html.Replace("{autoPlayOn}", autoPlayOn);
            html = html.Replace("{autoplaydelay}", autoplaydelayStr);
            html = html.Replace("{maxdownloads}", maxdownloadsStr);
            html = html.Replace("{trailerfrequency}", trailerfrequencyStr);


            // One format list feeds both dropdowns. Each loop compares fmt.Code against a
            // different saved setting, so the two selects can preselect different entries.
            List<YouTubeFmt> formats = YouTubeFormats.getFormats();


            string formatbuildup = "";

            string selectedon = "selected='selected'";

            string prefix = "";
            foreach (YouTubeFmt fmt in formats)
            {
                prefix = "";
                // The match is by format code, not by display name; if the saved code is not in
                // the list, no option in the download dropdown is marked selected.
                if (Settings.Default.TrailerDownloadFmt == fmt.Code)
                {
                    prefix = selectedon;
                }
                // Every option carries reRender='selectDownloadFmt', which tells the two lists
                // apart for any page script that reads that attribute.
                string mid = "<option value='" + fmt.Code + "' reRender='selectDownloadFmt' " + prefix + ">" + fmt.Name + "</option>";
                formatbuildup += mid;
            }

            // Collects the streaming-format options, with the entry matching youtubefmt marked
            // selected.
            var selectedoff = "";

            string prefix2 = "";
            foreach (YouTubeFmt fmt in formats)
            {
                prefix2 = "";
                if (Settings.Default.youtubefmt == fmt.Code)
                {
                    prefix2 = selectedon;
                }
                string mid = "<option value='" + fmt.Code + "' reRender='selectStreamFmt' " + prefix2 + ">" + fmt.Name + "</option>";
                selectedoff += mid;
            }
            // The placeholder name must match the template's spelling exactly as written here, or
            // the download list never appears in the page.
            html = html.Replace("{doanloadFmtList}", formatbuildup);
            

            html = html.Replace("{streamFmtList}", selectedoff);


            context.Response.Status = HttpStatusCode.OK;

            byte[] bytes = Encoding.UTF8.GetBytes(html);
            context.Response.Body.Write(bytes, 0, bytes.Length);
            result = ProcessingResult.SendResponse;



            return result;
        }

        /// <summary>
        /// Lists every plugin in controller.loadedPlugins as an item whose id and title are the
        /// plugin's name, with "Active" shown beneath plugins whose isActive returns true.
        /// getSettings is called once per plugin to read that name.
        /// </summary>
        private ProcessingResult handleSettingsPlugins(RequestContext context)
        {
            ProcessingResult result = ProcessingResult.Continue;
            String settingspageTemplate = File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\settings_plugins.html");


            string html = "";

            foreach (MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface plugin in controller.loadedPlugins)
            {
                MediaPlayerSettings s = plugin.getSettings();

                String active = plugin.isActive() ? "Active" : "";
                // An exception while building one item discards only that plugin's entry, and the
                // loop continues with the next plugin.
                try
                {
                    html += "<li class=\"list\"  id=\"" + s.pluginName + "\"  title=\"" + s.pluginName + " text-align:\"left\" \"><a class=\"plugin\" href=\"#\"><div style=\"text-align:left\"> <h3>" + s.pluginName + " </h3><p>" + active + "</p></div></a></li>";
                }
                catch
                {
                
                }
            }


            var html2 = settingspageTemplate.Replace("{pluginlist}", html);

            context.Response.Status = HttpStatusCode.OK;

            byte[] bytes = Encoding.UTF8.GetBytes(html2);
            context.Response.Body.Write(bytes, 0, bytes.Length);
            result = ProcessingResult.SendResponse;



            return result;
        }


        /// <summary>
        /// Lists every display returned by nfo_tools.getDisplayConfig(-1) and labels each with the
        /// friendly name of its display group. The group is found by comparing each group's numeric
        /// id with the display's displaygroupid converted to an integer.
        /// </summary>
        private ProcessingResult handleSettingsDisplays(RequestContext context)
        {
            ProcessingResult result = ProcessingResult.Continue;
            String settingspageTemplate = File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\settings_displays.html");


            string html = "";


            List<displayConfig> displays = nfo_tools.getDisplayConfig(-1);

           List<displayGroupConfig> displaygroups = nfo_tools.getDisplayGroupConfig(-1);

            // The inner loop scans all groups for each display, so the cost grows with displays
            // times groups. A display with no matching group shows an empty group name, and if
            // several groups match, the last one wins.
            foreach (displayConfig d in displays)
            {
                String displaygroupfriendlyname = "";
                foreach (displayGroupConfig dg in displaygroups)
                {
                    try
                    {
                        // Convert.ToInt32 runs on every comparison. If the display's group id
                        // cannot be converted, each attempt throws and is swallowed, and the
                        // display ends up with no group name.
                        if (dg.displaygroupid == Convert.ToInt32(d.displaygroupid))
                        {
                            displaygroupfriendlyname = dg.friendlyname;
                        }
                    }
                    catch
                    {
                    
                    }
                }
                


                try
                {
                    // The display's id and friendly name go into the markup unencoded. A failure
                    // while building one item skips only that display.
                    html += "<li class=\"list\"  id=\"" + d.displayid + "\"  title=\"" + d.friendlyname + "\" text-align:\"left\" \"><a class=\"display\" href=\"#\"><div style=\"text-align:left\"> <h3>" + d.friendlyname + " </h3><p>DisplayGroup: " + displaygroupfriendlyname + "</p></div></a></li>";
                }
                catch
                {
                    
                }
            }


            var html2 = settingspageTemplate.Replace("{displaylist}", html);

            context.Response.Status = HttpStatusCode.OK;

            byte[] bytes = Encoding.UTF8.GetBytes(html2);
            context.Response.Body.Write(bytes, 0, bytes.Length);
            result = ProcessingResult.SendResponse;



            return result;
        }

        /// <summary>
        /// Renders the editable settings of one plugin, chosen by the name given in parentheses in
        /// the query part of the request URI. Only requests containing "?" are handled. Other
        /// requests return Continue with nothing written, leaving the response to later handlers.
        /// </summary>
        private ProcessingResult handleSettingsPluginOptions(RequestContext context)
        {
            ProcessingResult result = ProcessingResult.Continue;
            String settingspageTemplate = File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\settings_pluginoptions.html");

            string pluginName = "";

            if (context.Request.Uri.OriginalString.Contains("?"))
            {

                // Example: "...?edit(MyPlugin)" gives group 1 "edit" and group 2 "MyPlugin". Both
                // .+ parts are greedy, so "?a(b)(c)" gives group 1 "a(b)" and group 2 "c". Only
                // group 2 is used, as the plugin name.
                var regex = new Regex(@"\?(.+)\((.+)\)");
                Match match = regex.Match(context.Request.Uri.OriginalString);

                if (match.Groups.Count == 3)
                {
                    var type = match.Groups[1].Value;
                    var param = match.Groups[2].Value;

                    pluginName = param;
                }


                string html = "";
                // Every loaded plugin's settings are fetched, but only a plugin whose pluginName
                // equals the requested name exactly (case-sensitive ordinal comparison)
                // contributes rows. When no plugin matches, the page is sent with an empty
                // settings list.
                foreach (MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface plugin in controller.loadedPlugins)
                {
                    MediaPlayerSettings s = plugin.getSettings();

                    if (s.pluginName == pluginName)
                    {
                        foreach (MediaPlayerSetting mps in s.settingsList)
                        {
                            try
                            {
                                var settingData = mps.settingData;
                                var settingDescription = mps.settingDescription;
                                var settingName = mps.settingName;

                                // datatype picks the control for each setting. "string" becomes a
                                // text input, "maskedstring" becomes a password input, and "bool"
                                // becomes a Yes/No slider select. "combo" and any unlisted type
                                // add no row. Only the value is HTML-encoded; the name and
                                // description go into the markup unchanged.
                                switch (mps.datatype)
                                {
                                    case "string":
                                        // The setting name is both the input's name and its id,
                                        // and onchange hands the element to textPluginSetting. A
                                        // page script can therefore tell settings apart only by
                                        // name.
                                        html += "<tr><td colspan=1 rowspan=1><table class=\"mobilegrid3\" cellpadding=0 cellspacing=0><tr> <td  colspan=1 rowspan=1>" + settingName + "</td> <td  colspan=1 rowspan=1>" + settingDescription + "</td> <td colspan=1 rowspan=1><input onchange=\"textPluginSetting(this)\" type=\"text\" class=\"txtinput\" name=\"" + settingName + "\" id=\"" + settingName + "\" value=\"" + WebUtility.HtmlEncode(settingData) + "\"></td></tr></table></td></tr>";
                                        break;

                                    case "maskedstring":
                                        html += "<tr><td colspan=1 rowspan=1><table class=\"mobilegrid3\" cellpadding=0 cellspacing=0><tr> <td  colspan=1 rowspan=1>" + settingName + "</td> <td  colspan=1 rowspan=1>" + settingDescription + "</td> <td colspan=1 rowspan=1><input onchange=\"textPluginSetting(this)\" type=\"password\" class=\"txtinput\" name=\"" + settingName + "\" id=\"" + settingName + "\" value=\"" + WebUtility.HtmlEncode(settingData) + "\"></td></tr></table></td></tr>";
                                        break;
                                        

                                    case "bool":

                                        // Example: "True" and "TRUE" both become true, and any
                                        // other text, such as "yes" or "1", becomes false. If
                                        // settingData is null, ToLower throws and the catch below
                                        // skips that one setting.
                                        bool istrue = (settingData.ToLower() == "true") ? true : false;
                                        var selectedon = "";
                                        var selectedoff = "";

                                        if (istrue)
                                        {
                                            selectedon = "selected='selected'";
                                        }
                                        else
                                        {
                                            selectedoff = "selected='selected'";
                                        }

                                        // The option values are "off" and "on", not the stored
                                        // "true" and "false" text. togglePluginSetting receives
                                        // the select element and reads them from there.
                                        html += " <tr><td colspan=1 rowspan=1><table class=\"mobilegrid3\" cellpadding=0 cellspacing=0><tr><td  colspan=1 rowspan=1>" + settingName + "</td><td  colspan=1 rowspan=1>" + settingDescription + "</td><td colspan=1 rowspan=1><div data-role=\"fieldcontain\" class=\"mobiletoggle1\" name=\"" + settingName + "\"><select onchange=\"togglePluginSetting(this)\" data-role=\"slider\" class=\"mobiletogglePluginSetting\"  name=\"" + settingName + "\" id=\"" + settingName + "\"data-theme='a' data-track-theme='a' class=' mobiletoggle1 '><option value=\"off\" "+selectedoff+">No</option><option value=\"on\" " + selectedon+">Yes</option></select></div></td></tr></table></td></tr>";
                                        break;



                                    case "combo":
                                        break;

                                }
                            }
                            catch
                            { 
                            
                            }
                        }
                    }
                }

                var html2 = settingspageTemplate.Replace("{settinglist}", html);
                // The plugin name comes from the request URI, so it is HTML-encoded before being
                // placed in the page.
                html2 = html2.Replace("{pluginName}", WebUtility.HtmlEncode(pluginName));

                context.Response.Status = HttpStatusCode.OK;

                byte[] bytes = Encoding.UTF8.GetBytes(html2);
                context.Response.Body.Write(bytes, 0, bytes.Length);
                result = ProcessingResult.SendResponse;
            }
            return result;

        }

        /// <summary>
        /// Builds the user posters page: four on/off toggles, two folder paths, three frequency
        /// numbers, and a checkbox for each trivia subfolder. Each checkbox is ticked when the
        /// saved triviaSubFolders value contains that folder's name.
        /// </summary>
        private ProcessingResult handleSettingsUserPosters(RequestContext context)
        {
            ProcessingResult result = ProcessingResult.Continue;
            String settingspageTemplate = File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\settings_userposters.html");

            string customPostersOn = "";
            string customPostersOff = "";

            string showtimesOn = "";
            string showtimesOff = "";
            string triviaOn = "";
            string triviaOff = "";

            string triviaSubOn = "";
            string triviaSubOff = "";

            if (Settings.Default.UseCustomFolder)
            {
                customPostersOn = "selected='selected'";
            }
            else
            {
                customPostersOff = "selected='selected'";
            }


            if (Settings.Default.useShowtimes)
            {
                showtimesOn = "selected='selected'";
            }
            else
            {
                showtimesOff = "selected='selected'";
            }

            if (Settings.Default.ShowTriviaSlides)
            {
                triviaOn = "selected='selected'";
            }
            else
            {
                triviaOff = "selected='selected'";
            }

            if (Settings.Default.useTriviaSubfolders)
            {
                triviaSubOn = "selected='selected'";
            }
            else
            {
                triviaSubOff = "selected='selected'";
            }
            var customPath = Settings.Default.CustomFolderLocation;
            var triviaPath = Settings.Default.TriviaSourceFolder;


            var triviaFrequency = Settings.Default.TriviaFrequency.ToString();
            var customFrequency = Settings.Default.CustomFrequency.ToString();
            var showtimesFrequency = Settings.Default.showtimeFrequency.ToString();


            // Each folder name is used as both the checkbox id and the label's for target, so
            // clicking the label toggles the box. That pairing depends on folder names being
            // unique.
            string triviasubfolders = "";
            foreach (String s in locations.getTriviaSubFolders())
            {
                var checkedstr = "";
                // This relies on whatever Contains means for the type of triviaSubFolders; the
                // folder name is passed exactly as locations.getTriviaSubFolders returned it.
                if (Settings.Default.triviaSubFolders.Contains(s))
                {
                    checkedstr = "checked";
                }
                // Each checkbox sits inside its own controlgroup fieldset. The \r\n breaks only
                // affect the readability of the generated HTML, not how it renders.
                triviasubfolders += "<fieldset data-role='controlgroup'>\r\n";
                triviasubfolders += "<li><input type='checkbox' id='" + s + "' class='triviasubfolder' " + checkedstr + "/>\r\n";
                triviasubfolders += "<label for='" + s + "'> <h3>" + s + "</h3> </label>\r\n";
                triviasubfolders += "</li></fieldset>\r\n";

            }



            var html = settingspageTemplate.Replace("{customPostersOff}", customPostersOff);

            html = html.Replace("{customPostersOn}", customPostersOn);
            html = html.Replace("{showtimesOff}", showtimesOff);

            html = html.Replace("{showtimesOn}", showtimesOn);
            html = html.Replace("{triviaOff}", triviaOff);

            html = html.Replace("{triviaOn}", triviaOn);

            html = html.Replace("{triviaSubOff}", triviaSubOff);

            html = html.Replace("{triviaSubOn}", triviaSubOn);


            // The folder paths are inserted exactly as stored, so they appear in the page as the
            // user last saved them.
            html = html.Replace("{triviaPath}", triviaPath);
            html = html.Replace("{customPath}", customPath);

            html = html.Replace("{triviaFrequency}", triviaFrequency);
            html = html.Replace("{customFrequency}", customFrequency);
            html = html.Replace("{showtimeFrequency}", showtimesFrequency);

            html = html.Replace("{triviasubfolders}", triviasubfolders);


            context.Response.Status = HttpStatusCode.OK;

            byte[] bytes = Encoding.UTF8.GetBytes(html);
            context.Response.Body.Write(bytes, 0, bytes.Length);
            result = ProcessingResult.SendResponse;

            return result;
        }




        /// <summary>
        /// Builds the list sources page. It repeats the TMDB toggles, page limits, and custom-list
        /// dropdown from handleSettingsTmdbOptions, and adds toggles for five poster or list
        /// sources: TMDB, redbox, CouchPotato, the plugin library, and the cache. Changes to the
        /// shared toggles need making in both handlers so the two pages stay consistent.
        /// </summary>
        private ProcessingResult handleSettingsSources(RequestContext context)
        {
            ProcessingResult result = ProcessingResult.Continue;
            String settingspageTemplate = File.ReadAllText(Environment.CurrentDirectory + "\\Webserver\\settings_listsourceoptions.html");


            string customListOn = "";
            string customListOff = "";

            string popularOn = "";
            string popularOff = "";
            string topRatedOn = "";
            string topRatedOff = "";
            string upcomingOn = "";
            string upcomingOff = "";
            string nowPlayingOn = "";
            string nowPlayingOff = "";


            string tmdbOn = "";
            string tmdbOff = "";
            string redboxOn = "";
            string redboxOff = "";
            string couchpotatoOn = "";
            string couchpotatoOff = "";
            string pluginlibraryOn = "";
            // The variable name and its placeholder "{pluginlibaryOff}" use this spelling, while
            // the On half is spelled "pluginlibrary". The template must contain both spellings for
            // the pair to render.
            string pluginlibaryOff = "";
            string cacheOn = "";
            string cacheOff = "";




            if (Settings.Default.useCustomList)
            {
                customListOn = "selected='selected'";
            }
            else
            {
                customListOff = "selected='selected'";
            }


            if (Settings.Default.tmdbPopular)
            {
                popularOn = "selected='selected'";
            }
            else
            {
                popularOff = "selected='selected'";
            }

            if (Settings.Default.tmdbTopRated)
            {
                topRatedOn = "selected='selected'";
            }
            else
            {
                topRatedOff = "selected='selected'";
            }

            if (Settings.Default.tmdbUpcoming)
            {
                upcomingOn = "selected='selected'";
            }
            else
            {
                upcomingOff = "selected='selected'";
            }

            if (Settings.Default.tmdbNowPlaying)
            {
                nowPlayingOn = "selected='selected'";
            }
            else
            {
                nowPlayingOff = "selected='selected'";
            }


            if (Settings.Default.getPostersFromTMDB)
            {
                tmdbOn = "selected='selected'";
            }
            else
            {
                tmdbOff = "selected='selected'";
            }


            if (Settings.Default.getposterlistfromredbox)
            {
                redboxOn = "selected='selected'";
            }
            else
            {
                redboxOff = "selected='selected'";
            }

            if (Settings.Default.getPostersFromCouchPotato)
            {
                couchpotatoOn = "selected='selected'";
            }
            else
            {
                couchpotatoOff = "selected='selected'";
            }


            // The plugin library toggle reads getposterlistfrompluginlibrary, while the TMDB,
            // CouchPotato, and cache toggles read getPostersFrom... settings. Each pair maps to
            // its own independent boolean.
            if (Settings.Default.getposterlistfrompluginlibrary)
            {
                pluginlibraryOn = "selected='selected'";
            }
            else
            {
                pluginlibaryOff = "selected='selected'";
            }

            if (Settings.Default.getPostersFromCache)
            {
                cacheOn = "selected='selected'";
            }
            else
            {
                cacheOff = "selected='selected'";
            }



            // As in the other handlers, the placeholders are distinct, so the order of replacement
            // does not matter.
            var html = settingspageTemplate.Replace("{customListOn}", customListOn);

            html = html.Replace("{customListOff}", customListOff);
            html = html.Replace("{popularOff}", popularOff);

            html = html.Replace("{popularOn}", popularOn);
            html = html.Replace("{topRatedOff}", topRatedOff);

            html = html.Replace("{topRatedOn}", topRatedOn);
            html = html.Replace("{upcomingOff}", upcomingOff);

            html = html.Replace("{upcomingOn}", upcomingOn);
            html = html.Replace("{nowPlayingOff}", nowPlayingOff);

            html = html.Replace("{nowPlayingOn}", nowPlayingOn);


            html = html.Replace("{tmdbOn}", tmdbOn);
            html = html.Replace("{tmdbOff}", tmdbOff);
            html = html.Replace("{redboxOn}", redboxOn);
            html = html.Replace("{redboxOff}", redboxOff);
            html = html.Replace("{couchpotatoOn}", couchpotatoOn);
            html = html.Replace("{couchpotatoOff}", couchpotatoOff);
            html = html.Replace("{pluginlibraryOn}", pluginlibraryOn);
            html = html.Replace("{pluginlibaryOff}", pluginlibaryOff);
            html = html.Replace("{cacheOn}", cacheOn);
            html = html.Replace("{cacheOff}", cacheOff);

            html = html.Replace("{popular_val}", Settings.Default.popularPageLimit.ToString());
            html = html.Replace("{topRated_val}", Settings.Default.topRatedPageLimit.ToString());

            html = html.Replace("{upcoming_val}", Settings.Default.upcomingPageLimit.ToString());
            html = html.Replace("{nowPlaying_val}", Settings.Default.nowPlayingPageLimit.ToString());


            string selectedon = "selected='selected'";
            string selectedoff = "";

            string prefix2 = "";


            // The same option markup as the TMDB options page, including
            // reRender='selectCustomList', so the same page script can serve the custom-list
            // dropdown on both pages.
            foreach (string list in CustomLists.getCustomLists())
            {
                prefix2 = "";
                if (Settings.Default.customListName == list)
                {
                    prefix2 = selectedon;
                }
                string mid = "<option value='" + list + "' reRender='selectCustomList' " + prefix2 + ">" + list + "</option>";
                selectedoff += mid;
            }

            html = html.Replace("{customList}", selectedoff);

            // Status and body are set on the response, and the caller sends it because
            // SendResponse is returned.
            context.Response.Status = HttpStatusCode.OK;

            byte[] bytes = Encoding.UTF8.GetBytes(html);
            context.Response.Body.Write(bytes, 0, bytes.Length);
            result = ProcessingResult.SendResponse;

            return result;

        }



    }
}
