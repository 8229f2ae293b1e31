/*
 * Chooses and pushes posters to grouped views in three situations: when nothing is playing, when a
 * player plugin reports a title, and when the user steps forward or back. updateDisplayFromCache
 * first prepares the chosen title. It then gathers similar titles once per group and dispatches
 * each view on its display function. Primary views get the title, auxiliary views get a cached
 * similar title, and info views get a ticket image built from a zipped layout. showNext and
 * showPrevious share the postersSince* counters and displaygroupindex to decide between a user
 * poster, trivia, showtimes or a regular poster, and which group is next. The setting toggles save
 * the change, and most of them restart the refresh thread. The list builders merge titles from the
 * TMDB categories or an RSS new-releases feed into posterListObject lists, optionally caching each
 * title and queuing its trailer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.IO;
using ShowtimeBox;
using Microsoft.DirectX.DirectSound;
using TransitionEffects;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using MoviePoster;
using MoviePoster.Properties;
using Xceed.Wpf.Toolkit;

namespace MoviePoster
{
    using nfo_tools = PosterUtilities.nfo_tools;

    public partial class PosterController
    {
        /// <summary>
        /// A null or empty displaygroupname gathers similar titles for every group; any other name
        /// limits that to the matching group, while every group's views are still updated.
        /// Exceptions not handled per view end the whole update and are only logged.
        /// </summary>
        public async void updateDisplayFromCache(string displaygroupname, MoviePosterCommon.PosterDisplayObject title)
        {
            try
            {
                try
                {
                    // The empty catch lets the update go on even if aborting throws, for example
                    // when the field is null.
                    autoPlayTrailerThread.Abort();
                }
                catch
                {
                }
                currentPosterImdb = title.imdbid;
                // previewUrl is set again by every preparePosterForDisplay call below, including
                // those for similar posters, so it ends on the trailer URL of the last poster
                // prepared.
                previewUrl = null;
                LogWriter.WriteLine("Nothing Is Playing.....Updating From Cache");
                // Mutates title in place: queues a trailer download if none is local, finds a
                // motion poster, refreshes art, sets the quote header, caches ratings and applies
                // default flags.
                preparePosterForDisplay(title);

                foreach (displayGroup g in DisplayGroups)
                {
                    // A fresh list per group; auxiliary views remove entries from it as they try
                    // them, so later auxiliary views in the same group draw only from what earlier
                    // views left.
                    List<MoviePosterCommon.posterListObject> SimilarPosters = new List<MoviePosterCommon.posterListObject>();

                    bool hasAuxDisplayConfig = false;
                    // Only decides whether the group has at least one auxiliary view, since
                    // gathering similar titles costs disk and network work; views whose config
                    // lookup throws are skipped.
                    foreach (IMoviePosterView view in g.views)
                    {
                        try
                        {
                            displayConfig dc = view.getCurrentDisplayConfig();
                            displayFunction fc = dc.function;
                            if (fc == displayFunction.auxilary)
                            {
                                hasAuxDisplayConfig = true;
                                break;
                            }
                        }
                        catch
                        {
                        }
                    }
                    if (hasAuxDisplayConfig)
                    {
                        #region similar posters
                        //get similar posters
                        if ((displaygroupname == null || g.name == displaygroupname || displaygroupname == ""))
                        {
                            // The local related-movies XML is used when present; otherwise the
                            // list is rebuilt and saved into the title's cache folder.
                            if (nfo_tools.hasLocalRelatedMoviesXML(display.imdbid))
                            {
                                var localrelatedmovies = nfo_tools.getRelatedMoviesXML(display.imdbid);
                                SimilarPosters.AddRange(localrelatedmovies);
                            }
                            else
                            {
                                string moviecachedir = "";
                                // The cache folder is found by prefix, for example "tt1234567-*"
                                // matches "tt1234567-Some Title", and the first match wins. If
                                // movieCacheLocation is missing this throws, and the outer handler
                                // ends the update.
                                List<string> cresult = Directory.GetDirectories(locations.movieCacheLocation, display.imdbid + "-*").ToList();
                                if (cresult.Count > 0)
                                {
                                    moviecachedir = cresult[0];
                                }

                                // With no match moviecachedir stays "", Directory.Exists returns
                                // false, and nothing is fetched or written.
                                if (Directory.Exists(moviecachedir))
                                {
                                    string path = Path.Combine(moviecachedir, "relatedmovies.xml");
                                    customListXML r = new customListXML(path, false);

                                    // Up to 20 ids from the call with the true flag are added and
                                    // then written into relatedmovies.xml in that folder through
                                    // customListXML.
                                    SimilarPosters.AddRange(nfo_tools.getSimilarMovieIds(display.imdbid, Settings.Default.language, 20, true));
                                    r.addRange(SimilarPosters, true, true);
                                }

                            }

                            //get related from tmdb
                            if (SimilarPosters.Count < g.views.Count && title.type == MoviePosterCommon.PosterDisplayMediaType.movie)
                            {
                                SimilarPosters.AddRange(nfo_tools.getSimilarMovieIds(display.imdbid, Settings.Default.language, 20, false));
                            }

                            // The cap counts only uncached titles. With numReatedPostersToGet 2
                            // and a list whose first entry is cached, the second and third entries
                            // are fetched from TMDB and queued, and the rest are skipped.
                            if (Settings.Default.getRelatedPosters && title.type == MoviePosterCommon.PosterDisplayMediaType.movie)
                            {
                                int downloaded = 0;
                                foreach (MoviePosterCommon.posterListObject sp in SimilarPosters)
                                {
                                    if (downloaded < Settings.Default.numReatedPostersToGet && !nfo_tools.isCached(sp.posterid))
                                    {
                                        // A failed TMDB lookup here is not caught per group, so it
                                        // reaches the outer handler and ends the update.
                                        MoviePosterCommon.PosterDisplayObject movie = new MoviePosterCommon.PosterDisplayObject(tmdb.GetMovieByIMDB(sp.posterid, Settings.Default.language), Settings.Default.language);
                                        addToTrailerDownloads(movie);
                                        downloaded++;
                                    }
                                }
                            }

                        }
                        #endregion

                    }


                    // Second pass: each view is handled by its current function. A failure is
                    // logged with that view's display id, and the loop moves on to the next view.
                    foreach (IMoviePosterView view in g.views)
                    {
                        #region DisplayConfig logic
                        try
                        {

                            displayConfig dc = view.getCurrentDisplayConfig();
                            displayFunction fc = dc.function;
                            switch (fc)
                            {

                                #region primary
                                case displayFunction.primary:
                                    view.updateTimeDelegate(0, "", "", false);

                                    // With an empty imdbid the view is not updated and keeps what
                                    // it showed before.
                                    if (!string.IsNullOrWhiteSpace(title.imdbid))
                                    {
                                        view.InvokeDisplayUpdate(title, "UpdateUI cache imdbid");

                                        LogWriter.WriteLine("Showing poster for '" + title.title + "' on displaygroup: " + g.name);
                                    }
                                    break;
                                #endregion

                                #region auxilary
                                case displayFunction.auxilary:
                                    //we're going to look through the similar posters list to see if we have a preferred display id match
                                    #region PreferredDisplayId
                                    int selectedindex = -1;
                                    bool hasPreferredMatch = false;
                                    foreach (MoviePosterCommon.posterListObject so in SimilarPosters)
                                    {
                                        try
                                        {
                                            if (!string.IsNullOrEmpty(so.preferreddisplayid))
                                            {
                                                if (dc.displayid == Convert.ToInt32(so.preferreddisplayid))
                                                {
                                                    hasPreferredMatch = true;
                                                    selectedindex = SimilarPosters.IndexOf(so);
                                                }
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    #endregion

                                    string id = title.imdbid;
                                    // With no preferred match, a random index in [0, Count) is
                                    // taken; with an empty list selectedindex stays -1 and the
                                    // loop below goes straight to the playing title.
                                    if (SimilarPosters.Count > 0 && selectedindex == -1)
                                    {
                                        //select a random similar title
                                        selectedindex = new Random().Next(SimilarPosters.Count);
                                    }
                                    bool postershown = false;
                                    // Count is never negative, so this condition is always true;
                                    // the loop ends once a poster is shown or once the "no
                                    // similar posters left" path below has tried the playing
                                    // title, which is shown whenever it is cached.
                                    while (!postershown && SimilarPosters.Count >= 0)
                                    {

                                        // Each pass takes the selected entry, removes it and draws
                                        // a new random index for the next pass. For [A, B] with
                                        // index 1: B is tried first and the list becomes [A]; if B
                                        // is uncached, the next pass takes A and empties the list,
                                        // so its id becomes the playing title's. That title is
                                        // tried, then the loop breaks.
                                        if (SimilarPosters.Count > 0)
                                        {
                                            id = SimilarPosters.ElementAt(selectedindex).posterid;
                                            // A playing title whose imdbid contains "tt0000"
                                            // always tries itself instead of the similar entry.
                                            if (SimilarPosters.Count == 0 || title.imdbid.Contains("tt0000"))
                                            {
                                                id = title.imdbid;
                                            }
                                            if (selectedindex < SimilarPosters.Count)
                                            {
                                                SimilarPosters.RemoveAt(selectedindex);
                                            }
                                        }
                                        if (!postershown && SimilarPosters.Count == 0)
                                        {
                                            id = title.imdbid;
                                        }
                                        if (SimilarPosters.Count > 0)
                                        {
                                            selectedindex = new Random().Next(SimilarPosters.Count);//pick another random movie to try, if this one doesn't work out
                                        }


                                        if (nfo_tools.isCached(id))
                                        {
                                            MoviePosterCommon.PosterDisplayObject displaymovie = nfo_tools.getPosterDisplayObjectFromCache(id, true, null);

                                            // The filter is bypassed for the playing title itself
                                            // and, once the view had a preferred match, for every
                                            // candidate tried in this view.
                                            if (nfo_tools.passesFilterCheck(displaymovie) || hasPreferredMatch || id == title.imdbid)
                                            {
                                                postershown = true;
                                                preparePosterForDisplay(displaymovie);
                                                // The trivia header has to be set after
                                                // preparePosterForDisplay, because that call sets
                                                // the quote header.
                                                displaymovie.header = MoviePosterCommon.PosterDisplayHeader.trivia;
                                                view.updateTimeDelegate(0, "", "", false);

                                                if (!string.IsNullOrWhiteSpace(displaymovie.imdbid))
                                                {
                                                    view.InvokeDisplayUpdate(displaymovie, "UpdateUI cache imdbid");

                                                    LogWriter.WriteLine("Showing similar poster '" + displaymovie.title + "' for '" + title.title + "' on displaygroup: " + g.name);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            LogWriter.WriteLine("similar poster '" + id + "' for '" + title.title + "' is not cached and will not be shown");
                                        }
                                        // Ends the loop once the list is empty, after the fallback
                                        // id has been tried, so a group's later auxiliary views
                                        // start from an empty list.
                                        if (SimilarPosters.Count == 0)
                                        {
                                            break;
                                        }
                                    }
                                    // Reached when no id tried was cached, including the playing
                                    // title; the playing title is then loaded from the cache and
                                    // shown anyway.
                                    if (!postershown)
                                    {
                                        MoviePosterCommon.PosterDisplayObject displaymovie = nfo_tools.getPosterDisplayObjectFromCache(title.imdbid, true, null);

                                        preparePosterForDisplay(displaymovie);
                                        title.header = MoviePosterCommon.PosterDisplayHeader.trivia;
                                        view.updateTimeDelegate(0, "", "", false);
                                        view.InvokeDisplayUpdate(displaymovie, "UpdateUI cache imdbid");

                                    }
                                    break;
                                #endregion

                                #region info
                                case displayFunction.info:
                                    try
                                    {
                                        view.updateTimeDelegate(0, "", "", false);
                                        // A new object is filled instead of reusing title, because
                                        // the ticket image assigned to poster and fanartImage
                                        // below would otherwise replace the picture that primary
                                        // views show for title.
                                        MoviePosterCommon.PosterDisplayObject infomovie = new MoviePosterCommon.PosterDisplayObject();
                                        infomovie.imdbid = title.imdbid;
                                        infomovie.movie = title.movie;
                                        infomovie.cast = title.cast;
                                        infomovie.plotOutline = title.plotOutline;

                                        infomovie.updatePlotInfo();
                                        infomovie.updateCastInfo();

                                        // Art is resolved against "<imdbid>-<valid file name of
                                        // title>"; a null background or logo becomes "", so
                                        // Path.Combine yields the folder path itself.
                                        string moviefolder = Path.Combine(locations.movieCacheLocation, title.imdbid + "-" + nfo_tools.MakeValidFileName(title.title));
                                        infomovie.tagline = title.tagline;
                                        infomovie.mpaaRating = title.mpaaRating;
                                        infomovie.runtime = title.runtime;
                                        infomovie.studio = title.studio;
                                        infomovie.header = title.header;
                                        infomovie.userHeader = title.userHeader;
                                        infomovie.background = Path.Combine(moviefolder, title.background == null ? "" : title.background);
                                        infomovie.logo = Path.Combine(moviefolder, title.logo == null ? "" : title.logo);
                                        infomovie.poster = title.poster;
                                        infomovie.aspectRatio = title.aspectRatio;
                                        infomovie.audioChanels = title.audioChanels;
                                        infomovie.audioCodec = title.audioCodec;
                                        infomovie.resolution = title.resolution;
                                        infomovie.userRating = title.userRating;
                                        infomovie.RTaudienceRating = title.RTaudienceRating;
                                        infomovie.RTaudienceScore = title.RTaudienceScore;
                                        infomovie.RTcriticRating = title.RTcriticRating;
                                        infomovie.RTcriticScore = title.RTcriticScore;
                                        infomovie.TmdbVoteAverage = title.TmdbVoteAverage;
                                        infomovie.TmdbVoteCount = title.TmdbVoteCount;
                                        #region create ticket
                                        string layoutpath = "";
                                        displayConfig c = view.getCurrentDisplayConfig();
                                        string filename = "";
                                        string fullfilename = "";
                                        // Landscape and web-landscape views use the landscape
                                        // layout and "<imdbid>_l_info.jpg"; every other layout
                                        // uses the portrait layout and "<imdbid>_p_info.jpg".
                                        if (c.layout == displayLayout.landscape || c.layout == displayLayout.weblandscape)
                                        {
                                            layoutpath = locations.defaultInfoLandscapeLayoutPath;
                                            filename = title.imdbid + "_l_info.jpg";
                                            fullfilename = Path.Combine(locations.weblocation, filename);
                                        }
                                        else
                                        {
                                            layoutpath = locations.defaultInfoPortraitLayoutPath;
                                            filename = title.imdbid + "_p_info.jpg";
                                            fullfilename = Path.Combine(locations.weblocation, filename);
                                        }
                                        // Without the layout file, the info view shows the copied
                                        // data with the unchanged poster and no ticket image.
                                        if (File.Exists(layoutpath))
                                        {
                                            //Open up the Zipfile


                                            FileInfo info = new FileInfo(layoutpath);
                                            string appFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MoviePoster");
                                            string tempfolder = Path.Combine(appFolder, "Temp");
                                            if (!Directory.Exists(tempfolder))
                                            {
                                                Directory.CreateDirectory(tempfolder);
                                            }

                                            // A layout "info.zip" extracts to "info_<new guid>"
                                            // under the temp folder. The unique name keeps
                                            // ExtractToDirectory from hitting files left by an
                                            // earlier extraction.
                                            string extractDir = Path.Combine(tempfolder, info.Name.Remove(info.Name.Length - info.Extension.Length) + "_" + Guid.NewGuid().ToString());
                                            DirectoryInfo di = new DirectoryInfo(extractDir);
                                            System.IO.Compression.ZipFile.ExtractToDirectory(layoutpath, extractDir);
                                            di.Attributes = FileAttributes.Directory | FileAttributes.Hidden;

                                            string layoutLocation = Path.Combine(extractDir, "layout.xml");




                                            TicketPrinter.TicketLayout layout = TicketPrinter.TicketGenerator.importExsistingLayout(layoutLocation);
                                            // Fields are bound from infomovie with a default
                                            // DateTime, fresh TicketPrinter settings and an empty
                                            // list.
                                            layout = TicketPrinter.TicketGenerator.bindFields(layout, infomovie, new DateTime(), new TicketPrinter.Settings(), new List<string>());



                                            System.Drawing.Image ticket = TicketPrinter.TicketGenerator.createTicket(layout, 1, new List<int>());
                                            // The same bitmap becomes both the poster and the
                                            // fanart, so either slot the view draws shows the
                                            // ticket.
                                            BitmapImage b = ImageGetter.GetBitmapFromImage(ticket);
                                            infomovie.poster = b;
                                            infomovie.fanartImage = b;

                                            // Web portrait views get the JPEG on disk under
                                            // weblocation, referenced as a "temp/" thumbnail path,
                                            // with a transparent logo. Any existing file is
                                            // deleted first, and a failure leaves only the
                                            // in-memory bitmap.
                                            if (c.layout == displayLayout.webportrait)
                                            {
                                                try
                                                {

                                                    if (File.Exists(fullfilename))
                                                    {
                                                        File.Delete(fullfilename);
                                                    }
                                                    ticket.Save(fullfilename, ImageFormat.Jpeg);
                                                    infomovie.thumbnail = "temp/" + filename;
                                                    infomovie.logo = "transparent.png";
                                                }
                                                catch
                                                {
                                                }
                                            }
                                            // Web landscape views get the same file treatment, but
                                            // the path goes into background instead of thumbnail.
                                            if (c.layout == displayLayout.weblandscape)
                                            {
                                                try
                                                {

                                                    if (File.Exists(fullfilename))
                                                    {
                                                        File.Delete(fullfilename);
                                                    }
                                                    ticket.Save(fullfilename, ImageFormat.Jpeg);
                                                    infomovie.background = "temp/" + filename;
                                                    infomovie.logo = "transparent.png";
                                                }
                                                catch
                                                {
                                                }
                                            }
                                            try
                                            {
                                                // Extracted layouts are cleared after every ticket;
                                                // a failure here does not stop the view update.
                                                TicketPrinter.TicketGenerator.clearTempFiles(tempfolder);
                                            }
                                            catch
                                            {
                                            }
                                        }

                                        #endregion
                                        if (!string.IsNullOrWhiteSpace(infomovie.imdbid))
                                        {
                                            view.InvokeDisplayUpdate(infomovie, "UpdateUI cache imdbid");


                                            LogWriter.WriteLine("Showing poster for '" + title.title + "' on displaygroup: " + g.name);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Info-view errors go to the console rather than
                                        // LogWriter, and break lets the remaining views continue.
                                        Console.WriteLine("Error in info display " + ex.Message);
                                    }
                                    break;
                                #endregion
                            }
                        }
                        catch (Exception ex)
                        {
                            // The config is fetched again only for the log message; if that call
                            // throws too, the exception reaches the outer handler and ends the
                            // update.
                            displayConfig c = view.getCurrentDisplayConfig();
                            LogWriter.WriteLine("Error loading poster on displayid: " + c.displayid + " : " + c.friendlyname + " - " + ex.Message);
                        }
                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Error updating display from cache. - " + ex.Message);
            }


        }
        /// <summary>
        /// Mutates the object it is given, so callers must pass the instance they will display; it
        /// also sets the shared previewUrl and posterStatus fields.
        /// </summary>
        private void preparePosterForDisplay(MoviePosterCommon.PosterDisplayObject title)
        {
            if (!nfo_tools.hasLocalTrailer(title.imdbid))
            {
                addToTrailerDownloads(title);
            }
            previewUrl = title.trailerURL;
            string moviecachedir = "";
            string[] cresult = Directory.GetDirectories(locations.movieCacheLocation, title.imdbid + "-*");
            if (cresult.Length > 0)
            {
                moviecachedir = cresult[0];
            }
            // A motion poster path that is null or at most 3 characters counts as absent. If no
            // cache folder matched, moviecachedir is "" and Directory.GetFiles throws, which
            // reaches the caller.
            if (title.motionPosterPath == null || title.motionPosterPath.Length <= 3)//no local motionpath
            {
                List<string> motionPages = Directory.GetFiles(moviecachedir, "*-motionposter*").ToList();
                if (motionPages.Count > 0)
                {
                    title.motionPosterPath = motionPages[0];
                    // ShowMotionPoster follows the UseMotionPosters setting only when a motion
                    // poster file was found.
                    title.ShowMotionPoster = Settings.Default.UseMotionPosters;
                }
            }
            updatePDOart(title);
            title.header = MoviePosterCommon.PosterDisplayHeader.quote;
            // posterStatus mirrors the header just set, so it reads quote while a cached poster is
            // up.
            posterStatus = title.header;
            try
            {
                // The rating .nfo path is built from the title name, not from the folder found
                // above; any failure is ignored so that display preparation continues.
                string moviecachefolder = Path.Combine(locations.movieCacheLocation, title.imdbid + "-" + nfo_tools.MakeValidFileName(title.title));
                nfo_tools.cacheRatingInfo(title, Path.Combine(moviecachefolder, title.imdbid + ".nfo"));
            }
            catch
            {
            }

            title.applyDefaultFlags(Settings.Default.defaultResolutionFlag, Settings.Default.defaultAudioFlag, Settings.Default.defaultAspectFlag);


        }
        /// <summary>
        /// Calling with the current value does nothing; a real change is saved and the refresh
        /// thread restarts so that the poster list is rebuilt from the new setting.
        /// </summary>
        public void enableCustomList(bool isEnabled)
        {
            if (Settings.Default.useCustomList != isEnabled)
            {
                Settings.Default.useCustomList = isEnabled;
                Settings.Default.Save();
                startRefreshDisplayObjectThread();
            }
        }
        public void enableUHDPosters(bool isEnabled)
        {
            if (Settings.Default.preferUHDposters != isEnabled)
            {
                Settings.Default.preferUHDposters = isEnabled;
                Settings.Default.Save();
                startRefreshDisplayObjectThread();
            }
        }
        public void enableSourceCache(bool isEnabled)
        {
            if (Settings.Default.getPostersFromCache != isEnabled)
            {
                Settings.Default.getPostersFromCache = isEnabled;
                Settings.Default.Save();
                startRefreshDisplayObjectThread();
            }
        }
        public void enableSourceRedbox(bool isEnabled)
        {
            if (Settings.Default.getposterlistfromredbox != isEnabled)
            {
                Settings.Default.getposterlistfromredbox = isEnabled;
                Settings.Default.Save();
                startRefreshDisplayObjectThread();
            }
        }
        public void enableSourceCouchPotato(bool isEnabled)
        {
            if (Settings.Default.getPostersFromCouchPotato != isEnabled)
            {
                Settings.Default.getPostersFromCouchPotato = isEnabled;
                Settings.Default.Save();
                startRefreshDisplayObjectThread();
            }
        }
        public void enableSourceTMDB(bool isEnabled)
        {
            if (Settings.Default.getPostersFromTMDB != isEnabled)
            {
                Settings.Default.getPostersFromTMDB = isEnabled;
                Settings.Default.Save();
                startRefreshDisplayObjectThread();
            }
        }
        public void enableSourcePluginLibrary(bool isEnabled)
        {
            if (Settings.Default.getposterlistfrompluginlibrary != isEnabled)
            {
                Settings.Default.getposterlistfrompluginlibrary = isEnabled;
                Settings.Default.Save();
                startRefreshDisplayObjectThread();
            }
        }
        /// <summary>
        /// Only saved; unlike the source toggles, it does not restart the refresh thread.
        /// </summary>
        public void render4k(bool isEnabled)
        {
            if (Settings.Default.renderat4k != isEnabled)
            {
                Settings.Default.renderat4k = isEnabled;
                Settings.Default.Save();
            }
        }
        /// <summary>
        /// Compared with ordinal string equality; a new name is saved and the list is refreshed.
        /// </summary>
        public void setCustomList(string listName)
        {
            if (Settings.Default.customListName != listName)
            {
                Settings.Default.customListName = listName;
                Settings.Default.Save();
                startRefreshDisplayObjectThread();
            }
        }
        /// <summary>
        /// The group name falls back to "Primary Display Group" when displaygroupindex is out of
        /// range. The priority order is user poster, trivia, showtimes, then a regular poster.
        /// </summary>
        public void showPrevious()
        {
            string displayGroupName = "Primary Display Group";
            try
            {
                displayGroupName = DisplayGroups[displaygroupindex].name;
            }
            catch
            {
            }
            LogWriter.WriteLine("Show Previous");

            if (Settings.Default.UseCustomFolder && postersSinceUserPoster >= Settings.Default.CustomFrequency)
            {
                showUserPoster();
                // Stepping back resets the shown kind's counter to 0 and lowers the others by one,
                // stopping at 0, so walking back delays the next special slide.
                postersSinceUserPoster = 0;
            }
            else if (Settings.Default.ShowTriviaSlides && postersSinceTrivia >= Settings.Default.TriviaFrequency)
            {
                showTrivia(displayGroupName);
                postersSinceTrivia = 0;
            }
            else if (Settings.Default.useShowtimes && postersSinceShowtimes >= Settings.Default.showtimeFrequency)
            {

                displayShowtimes();
                postersSinceShowtimes = 0;
            }
            else
            {
                // Called with false where showNext passes true, and repeated until it returns
                // true; the loop has no other exit.
                bool updateComplete = updateDisplayFromTMDB(displayGroupName, false);
                while (!updateComplete)
                {
                    updateComplete = updateDisplayFromTMDB(displayGroupName, false);
                }
            }
            
            

            if (postersSinceTrivia > 0)
            {
                postersSinceTrivia = postersSinceTrivia - 1;
            }
            if (postersSinceUserPoster > 0)
            {
                postersSinceUserPoster = postersSinceUserPoster - 1;
            }
            if (postersSinceShowtimes > 0)
            {
                postersSinceShowtimes = postersSinceShowtimes - 1;
            }
            
            // Rotates through the groups: with 2 groups the index goes 0, 1, 0.
            displaygroupindex++;
            if (displaygroupindex >= DisplayGroups.Count())
            {
                displaygroupindex = 0;
            }
        }
        public void showNext()
        {
            // Falls back to "Primary" here, unlike the name used by showPrevious.
            string displayGroupName = "Primary";
            try
            {
                displayGroupName = DisplayGroups[displaygroupindex].name;
            }
            catch
            {
            }

            try
            {
                ni.Visible = true;

                if (showTimeObjectList != null)
                {
                    try
                    {
                        // Any stored showtime objects are dropped before the next poster; a
                        // failing Clear is ignored.
                        showTimeObjectList.Clear();
                    }
                    catch
                    {
                    }
                }

                // Counts views across every group; with no views nothing is shown and no counter
                // changes, but the group index still rotates.
                viewcount = 0;
                foreach (displayGroup g in DisplayGroups)
                {
                    viewcount = viewcount + g.views.Count;
                }
                if (viewcount > 0)
                {
                    LogWriter.WriteLine("Show Next");

                    if (Settings.Default.UseCustomFolder && postersSinceUserPoster >= Settings.Default.CustomFrequency)
                    {
                        showUserPoster();
                        // The shown kind's counter is set to -1 so that the increments below bring
                        // it to 0.
                        postersSinceUserPoster = -1;
                    }
                    else if (Settings.Default.ShowTriviaSlides && postersSinceTrivia >= Settings.Default.TriviaFrequency)
                    {
                        showTrivia(displayGroupName);
                        postersSinceTrivia = -1;
                    }
                    else if (Settings.Default.useShowtimes && postersSinceShowtimes >= Settings.Default.showtimeFrequency && nfo_tools.getShowtimeCount() > 0)
                    {

                        displayShowtimes();
                        postersSinceShowtimes = -1;
                    }
                    else
                    {
                        // While no update succeeds: posters are retried only if NotViewedPosters
                        // has entries; otherwise a downloaded new list restarts the refresh
                        // thread. With neither, the loop makes no call and spins until another
                        // thread changes one of them.
                        bool updateComplete = updateDisplayFromTMDB(displayGroupName, true);
                        while (!updateComplete)
                        {
                            if (NotViewedPosters.Count > 0)
                            {
                                updateComplete = updateDisplayFromTMDB(displayGroupName, true);
                            }
                            else if(newPosterListDownloaded)
                            {
                                startRefreshDisplayObjectThread();
                            }
                        }
                    }
                    // With TriviaFrequency 5, trivia sets its counter to -1, this raises it to 0,
                    // and five regular posters take it from 0 to 5, so the sixth slot is trivia
                    // again when nothing of higher priority is due.
                    postersSinceUserPoster = postersSinceUserPoster + 1;
                    postersSinceTrivia = postersSinceTrivia + 1;
                    postersSinceShowtimes = postersSinceShowtimes + 1;
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteLine("Error showing next poster.: " + e.Message);
            }
            // Outside the try, so the group rotates even after an error; with no groups the index
            // goes 1 and then back to 0.
            displaygroupindex++;
            if (displaygroupindex >= DisplayGroups.Count())
            {
                displaygroupindex = 0;
            }
        }

        /// <summary>
        /// Exceptions from updateTimeFromPlugin are logged here instead of leaving the timer
        /// handler.
        /// </summary>
        private void playerTimeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                updateTimeFromPlugin();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("PlayerTimer elapsed exception" + ex.Message);
            }
        }

        /// <summary>
        /// Pushes the same object to every view in every group, whatever their function;
        /// posterStatus is set to nowplaying.
        /// </summary>
        private void updateDisplayFromPlugin(MoviePosterCommon.PosterDisplayObject display)
        {
            try
            {
                try
                {
                    LogWriter.WriteLine("Now Playing: " + display.title);
                    previewUrl = display.trailerURL;
                    posterStatus = MoviePosterCommon.PosterDisplayHeader.nowplaying;

                }
                catch
                {

                }
                try
                {
                    string moviecachefolder = Path.Combine(locations.movieCacheLocation, display.imdbid + "-" + nfo_tools.MakeValidFileName(display.title));
                    nfo_tools.cacheRatingInfo(display, Path.Combine(moviecachefolder, display.imdbid + ".nfo"));
                }
                catch
                {
                }

                if (Settings.Default.TurnDisplayOnForNowPlaying)
                {
                    MPevents.TurnDisplayOn();
                }



                display.applyDefaultFlags(Settings.Default.defaultResolutionFlag, Settings.Default.defaultAudioFlag, Settings.Default.defaultAspectFlag);

                // A title without an imdbid is still shown when its header is nowplaying.
                if (!string.IsNullOrWhiteSpace(display.imdbid) || display.header == MoviePosterCommon.PosterDisplayHeader.nowplaying)
                {
                    foreach (displayGroup g in DisplayGroups)
                    {
                        foreach (IMoviePosterView view in g.views)
                        {
                            view.InvokeDisplayUpdate(display, "UpdateUI from plugin");
                        }
                    }
                }

                // A playing title not yet cached is fetched from TMDB and its trailer queued only
                // when cachePluginThumb is set.
                if (!nfo_tools.isCached(display.imdbid) && Settings.Default.cachePluginThumb)
                {
                    MoviePosterCommon.PosterDisplayObject cachemovie = nfo_tools.cacheMovieFromTMDB(statusMessages, display.imdbid, Settings.Default.preferUHDposters, Settings.Default.language, null);
                    addToTrailerDownloads(cachemovie);
                }

                
                ThreadStart updateTimeThreadStart = () => Dispatcher.CurrentDispatcher.Invoke((Action)updateTimeFromPlugin);
                updateTimeThread = new System.Threading.Thread(updateTimeThreadStart);

            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Error updateing plugin display NEW METHOD - " + ex.Message);
            }
        }
        public void addProductionCountry(string ISOCode)
        {
            // Saved straight away; unlike the source toggles, this does not restart the refresh
            // thread.
            Settings.Default.tmdbProductionCountries.Add(ISOCode);
            Settings.Default.Save();
        }
        public void removeProductionCountry(string ISOCode)
        {
            Settings.Default.tmdbProductionCountries.Remove(ISOCode);
            Settings.Default.Save();
        }


        /// <summary>
        /// Blacklisted or already cached ids are skipped, so repeated calls fetch a title from TMDB
        /// at most once while it stays cached.
        /// </summary>
        public void cachePosterFromTMDB(string imdbid)
        {
            if (!blackListedMovies.contains(imdbid))
            {
                if (!nfo_tools.isCached(imdbid))
                {
                    //get the poster from tmdb.
                    nfo_tools.cacheMovieFromTMDB(statusMessages, imdbid, Settings.Default.preferUHDposters, Settings.Default.language, null);
                }
            }
        }

        /// <summary>
        /// Merges the enabled categories in the order NowPlaying, Popular, Upcoming, TopRated; a
        /// title that appears in several categories keeps its first position, as judged by
        /// posterListObject's Equals.
        /// </summary>
        public List<MoviePosterCommon.posterListObject> getNewPostersListFromTMDB(bool cache)
        {
            List<MoviePosterCommon.posterListObject> returnList = new List<MoviePosterCommon.posterListObject>();
            try
            {
                OnGettingNewPosters(new EventArgs());
                LogWriter.WriteLine("Getting New Poster List");
                if (Settings.Default.tmdbNowPlaying)
                {
                    List<MoviePosterCommon.posterListObject> nowPlayingList = getTMDBMoviesList("NowPlaying", cache);
                    foreach (MoviePosterCommon.posterListObject po in nowPlayingList)
                    {
                        if (!returnList.Contains(po))
                        {
                            returnList.Add(po);
                        }
                    }
                }
                if (Settings.Default.tmdbPopular)
                {
                    List<MoviePosterCommon.posterListObject> popular = getTMDBMoviesList("Popular", cache);
                    foreach (MoviePosterCommon.posterListObject po in popular)
                    {
                        if (!returnList.Contains(po))
                        {
                            returnList.Add(po);
                        }
                    }
                }
                if (Settings.Default.tmdbUpcoming)
                {
                    List<MoviePosterCommon.posterListObject> upcomingList = getTMDBMoviesList("Upcoming", cache);

                    foreach (MoviePosterCommon.posterListObject po in upcomingList)
                    {
                        if (!returnList.Contains(po))
                        {
                            returnList.Add(po);
                        }
                    }
                }
                if (Settings.Default.tmdbTopRated)
                {
                    List<MoviePosterCommon.posterListObject> topRatedList = getTMDBMoviesList("TopRated", cache);

                    foreach (MoviePosterCommon.posterListObject po in topRatedList)
                    {
                        if (!returnList.Contains(po))
                        {
                            returnList.Add(po);
                        }
                    }
                }

                OnNewPostersReady(new EventArgs());
                LogWriter.WriteLine("New Posters List Ready");
            }
            catch (Exception)
            {
                // On any failure tmdb is set to null, OnNewPostersReady is not raised, and the
                // entries gathered so far are returned.
                tmdb = null;
            }

            return returnList;
        }
        /// <summary>
        /// Each id from the RSS new-releases reader is looked up on TMDB. Blacklisted titles are
        /// dropped, each remaining title is added once, and with cache set an uncached title is
        /// cached and its trailer queued.
        /// </summary>
        public List<MoviePosterCommon.posterListObject> getNewPostersListFromRedBox(bool cache)
        {
            List<MoviePosterCommon.posterListObject> returnList = new List<MoviePosterCommon.posterListObject>();
            try
            {

                OnGettingNewPosters(new EventArgs());
                LogWriter.WriteLine("Getting New Poster List From RedBox");

                try
                {
                    List<string> redboxIdstList = new List<string>();
                    redboxIdstList = RssReader.redboxnewreleasesRssReader.getList(Settings.Default.redboxnewreleasespages);
                    foreach (string redboxId in redboxIdstList)
                    {
                        try
                        {
                            WatTmdb.V3.TmdbMovie rbm = new WatTmdb.V3.TmdbMovie();
                            rbm = tmdb.GetMovieByIMDB(redboxId, "");
                            if (!blackListedMovies.contains(rbm.imdb_id))
                            {
                                MoviePosterCommon.PosterDisplayObject tmdbpos = new MoviePosterCommon.PosterDisplayObject(rbm);
                                bool exists = false;
                                // The duplicate check compares stored posterids with the feed id,
                                // while new entries are stored under the imdb_id returned by TMDB.
                                foreach (MoviePosterCommon.posterListObject po in returnList)
                                {
                                    if (po.posterid == redboxId)
                                    {
                                        exists = true;
                                    }
                                }
                                if (rbm.imdb_id != null && !exists)
                                {
                                    returnList.Add(new MoviePosterCommon.posterListObject(rbm.imdb_id, rbm.title, "redboxnewreleases"));
                                }

                                if (rbm != null)
                                {
                                    if (rbm.imdb_id != null)
                                    {
                                        if (cache && !nfo_tools.isCached(rbm.imdb_id))
                                        {
                                            string moviecachefolder = Path.Combine(locations.movieCacheLocation, tmdbpos.imdbid + "-" + nfo_tools.MakeValidFileName(tmdbpos.title));
                                            nfo_tools.cacheMovie(statusMessages, tmdbpos, moviecachefolder, Settings.Default.language);
                                            addToTrailerDownloads(tmdbpos);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            LogWriter.WriteLine("Error getting posterdetail from redbox: " + e.Message);
                            // A failed lookup still adds the feed id with an empty title, so the
                            // title stays in the list.
                            returnList.Add(new MoviePosterCommon.posterListObject(redboxId, "","redboxnewreleases"));
                        }
                    }
                }
                catch (Exception e)
                {
                    LogWriter.WriteLine("Error getting poster list from redbox: " + e.Message);
                }

                OnNewPostersReady(new EventArgs());
                LogWriter.WriteLine("New Posters List from RedBox ready");

            }
            catch (Exception)
            {
                // As in the TMDB builder, any outer failure sets tmdb to null and skips the ready
                // event.
                tmdb = null;
            }
            // Drops null entries; the i-- re-checks the slot that the removal shifted down. For
            // [a, null, null, b], index 1 is removed twice and the result is [a, b].
            for (int i = 0; i < returnList.Count; i++)
            {
                try
                {
                    if (returnList[i] == null)
                    {
                        returnList.RemoveAt(i);
                        i--;
                    }
                }
                catch
                {
                }
            }
            return returnList;
        }
    }
}
