/*
 * Turns commands into actions on the poster displays. Each configured display gets a view, and
 * views are kept in named display groups. Commands from the menu and from the HTTP server then
 * reach every view or change a setting. Trailer downloads are queued in memory and in a saved
 * queue. A polling loop drains the queue onto worker threads, and the shared downloadsInProgress
 * counter limits how many run at once. Methods that act on every view walk DisplayGroups group by
 * group, and initView is the only place a view is added. Most setting changes are saved as soon as
 * they are made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading;
using MoviePosterCommon;
using MoviePoster.Properties;
using System.Diagnostics;
using HttpServer;
using System.Net;

namespace MoviePoster
{
    public partial class PosterController
    {
        /// <summary>
        /// Builds one view for a display configuration, registers it in a display group and shows
        /// it. The layout picks the window class. The view gets every field it needs from the
        /// configuration before show() is called at the end.
        /// </summary>
        private void initView(displayConfig display)
        {
            IMoviePosterView v = null;
            // Landscape displays use SecondaryWindow. Both web layouts use WebView, and the exact
            // layout reaches it later through setLayout. Any other layout value falls through to
            // MainWindow.
            if (display.layout == displayLayout.landscape)
            {
                v = new SecondaryWindow(this); //always use secondary window for landscape

            }
            else if (display.layout == displayLayout.webportrait)
            {
                v = new WebView(this); //use web interface using view

            }
            else if (display.layout == displayLayout.weblandscape)
            {
                v = new WebView(this); //use web interface using view

            }
            else
            {
                //portrait displays, VLC ones too, go to the main gui
                v = new MainWindow(this);

            }
            // These setters take their values straight from the configuration without checks, so
            // whatever the configuration holds reaches the view as is.
            v.showTrailersOnThisDisplay(display.showtrailers);
            v.showMotionPostersOnThisDisplay(display.showmotionposters);
            v.setDisplayID(display.displayid,display.friendlyname);
            v.setHeight(display.height);
            v.setWidth(display.width);
            v.setxpos(display.xpos);
            v.setypos(display.ypos);
            v.setRotation(display.rotation);
            v.setStartmaximized(display.startmaximized);
            v.setAudioDevice(display.audiodevice);
            v.setMonitorID(display.monitorid);
            v.setOnlyShowOnMonitor(display.onlyShowOnMonitor);
            v.showTriviaOnThisDisplay(display.showtrivia);
            v.showShowtimesOnThisDisplay(display.showshowtimes);
            v.setDisplayFunction(display.function);
            // Layout, cast autostart and cast target only apply to views that implement
            // IMoviePosterWebView. Other view types never receive these fields.
            if (v is IMoviePosterWebView)
            {
                ((IMoviePosterWebView)v).setLayout(display.layout);
                ((IMoviePosterWebView)v).setAutoStartCast(display.autostartcast);
                ((IMoviePosterWebView)v).setCastTarget(display.castdevicename);

            }

            // Groups are matched by exact name. The loop does not stop at the first match, so the
            // view is added to every group with that name. A new group is created only when no
            // group matches.
            bool foundgroup = false;
            foreach (displayGroup g in DisplayGroups)
            {
                if (g.name == display.displaygroupid)
                {
                    g.addView(v);
                    foundgroup = true;
                }
            }
            if (!foundgroup)
            {
                // Creates a group on first use. Its name comes from the display's displaygroupid,
                // so displays that share that ID end up in one group.
                displayGroup g = new displayGroup();
                g.name = display.displaygroupid;
                g.addView(v);
                DisplayGroups.Add(g);
            }

            // The view is shown only after it is in a group, so the methods that walk the groups
            // can already reach it.
            v.show();

        }

        /// <summary>
        /// Returns true when any existing view in any group reports the same displayid as d. It
        /// scans every view on each call, so the result reflects views created up to this moment.
        /// </summary>
        private bool viewIsActive(displayConfig d)
        {
            bool active = false;
            foreach (displayGroup g in DisplayGroups)
            {
                foreach (IMoviePosterView v in g.views)
                {
                    if (v.getCurrentDisplayConfig().displayid == d.displayid)
                    {
                        active = true;
                    }
                }
            }

            return active;
        }



        /// <summary>
        /// Runs when the display settings change. It first moves each existing view to its
        /// configured monitor. It then reloads the display configuration and creates views for
        /// displays that have none. Next it moves every view again, including the new ones, and
        /// finally returns to the home screen. Most steps ignore their own errors, so one failing
        /// view or step does not stop the ones after it.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            try
            {
                foreach (displayGroup g in DisplayGroups)
                {
                    // Indexed loop with a try per view, so an error in one view's showOnMonitor
                    // skips only that view.
                    for (int xx = 0; xx < g.views.Count; xx ++)
                    {

                        try
                        {
                            IMoviePosterView view = g.views[xx];
                            view.showOnMonitor(view.getCurrentDisplayConfig().monitorid);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {

            }

            // This call is outside any try, so an exception here leaves the handler before missing
            // views are created or the home screen is shown.
            List<displayConfig> config = PosterUtilities.nfo_tools.getDisplayConfig(-1);

            foreach (displayConfig d in config)
            {
                // viewIsActive rescans the groups for each configuration, so a view created
                // earlier in this loop counts as active for later entries with the same displayid.
                if (!viewIsActive(d))
                {
                    initView(d);
                }
            }

            // The second positioning pass also covers views that initView created just above.
            foreach (displayGroup g in DisplayGroups)
            {
                foreach (IMoviePosterView v in g.views)
                {
                    try
                    {
                        v.showOnMonitor(v.getCurrentDisplayConfig().monitorid);
                    }
                    catch
                    {
                    }
                }
            }

            try
            {
                // Any error from returning to the home screen is ignored, which keeps the handler
                // from throwing back into the event source.
                showHomeScreen(null);
            }
            catch
            {

            }

        }
        /// <summary>
        /// Creates views for configured displays that have none yet, and leaves existing views
        /// alone. Display IDs are collected once before the loop and the list is not updated while
        /// views are created. So only views that existed before the call count as active. For
        /// example, with active IDs {1, 2} and configured IDs {1, 2, 3}, only display 3 gets a new
        /// view.
        /// </summary>
        public void ShowDisplays()
        {
            List<int> activeValues = new List<int>();
            foreach (displayGroup g in DisplayGroups)
            {
                foreach (IMoviePosterView v in g.views)
                {
                    activeValues.Add(v.getCurrentDisplayConfig().displayid);
                }
            }
             List<displayConfig> config = PosterUtilities.nfo_tools.getDisplayConfig(-1);

            foreach (displayConfig d in config)
            {
                bool isActive = false;
                foreach (int ac in activeValues)
                {
                    if ( ac == d.displayid)
                    {
                        isActive = true;
                    }
                }

                if (!isActive)
                {
                    initView(d);
                }
            }
        }
        /// <summary>
        /// Asks every view to identify its display, and ignores a failure in any one view.
        /// </summary>
        public void IdentifyDisplays()
        {
            foreach (displayGroup g in DisplayGroups)
            {
                foreach (IMoviePosterView v in g.views)
                {
                    try
                    {
                        v.identifyDisplay();
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Removes the view from every group, so a view registered under several groups leaves all
        /// of them. Nothing here closes or disposes the view.
        /// </summary>
        public void closeView(IMoviePosterView v)
        {
            foreach (displayGroup g in DisplayGroups)
            {
                g.removeView(v);
            }
        }
        /// <summary>
        /// Menu handlers ignore sender and event args and forward to the matching command method.
        /// </summary>
        private void OnShowSettings(object sender, EventArgs e)
        {
            showSettings();
        }

        private void OnCentextQuit(object sender, EventArgs e)
        {
            quit();
        }
        private void OnOpenWebRemote(object sender, EventArgs e)
        {
            showWebRemote();
        }

        private void OnCentextIdentify(object sender, EventArgs e)
        {
            IdentifyDisplays();
        }
        private void OnCentextShow(object sender, EventArgs e)
        {
            ShowDisplays();
        }

        /// <summary>
        /// Queues a trailer download, but only while DownloadTrailersToCache is on. Three
        /// conditions apply: imdbid must be non-null and longer than 5 characters, and trailerURL
        /// must be longer than 7 characters. For example, "tt12345" (7 characters) passes the ID
        /// check and "tt123" (5) does not. A null trailerURL throws when its length is read, and
        /// the catch below logs it.
        /// </summary>
        private void addToTrailerDownloads(PosterDisplayObject pdo)
        {
            try
            {
                if (MoviePoster.Properties.Settings.Default.DownloadTrailersToCache)
                {
                    if (pdo.imdbid != null && pdo.imdbid.Length > 5 && pdo.trailerURL.Length > 7)//make sure it has a valid imdb id
                    {
                        //add it to the saved queue and then remove it later.
                        //if movieposter closes while downloading a trailer, it can start that one up again later.

                        TrailerDownloader.addToSavedDownloadQueue(locations.downloadQueueLocation, pdo);

                        // The in-memory entry is a new object that carries only title, imdbid,
                        // trailerType and trailerURL. The other fields of pdo do not travel with
                        // it.
                        PosterDisplayObject pdos = new PosterDisplayObject();
                        pdos.title = pdo.title;
                        pdos.imdbid = pdo.imdbid;
                        pdos.trailerType = pdo.trailerType;
                        pdos.trailerURL = pdo.trailerURL;
                        downloadQueue.Enqueue(pdos);

                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged, not rethrown, so the caller always continues.
                LogWriter.WriteLine("Error adding trailer to download queue: " + e.Message);
            }
        }

        /// <summary>
        /// Caches the item named in the HTTP input, choosing the source by a case-insensitive
        /// prefix. "tt1234567" goes to the movie lookup, using the UHD and language settings.
        /// "GB42" or "gdb42" goes to the game cache. Any other text, such as "12345", is looked up
        /// as a TV show. A null input throws at ToLower.
        /// </summary>
        private void http_cachePoster(object sender, EventArgs e)
        {
            string i = ((InputEventArgs)e).input;
            PosterDisplayObject d = null;
            
            if (i.ToLower().StartsWith("tt"))
            {
                 d = PosterUtilities.nfo_tools.cacheMovieFromTMDB(statusMessages, i, MoviePoster.Properties.Settings.Default.preferUHDposters, MoviePoster.Properties.Settings.Default.language,null);
            }
            else if (i.ToLower().StartsWith("gb") || i.ToLower().StartsWith("gdb"))
            {
                 d = PosterUtilities.nfo_tools.cacheGame(statusMessages, i, null);
            }else
            {
                d = PosterUtilities.nfo_tools.cacheTVSshowFromTMDB(statusMessages, i, MoviePoster.Properties.Settings.Default.language, null);

            }

            // Only items that were actually returned are offered for trailer download, and
            // addToTrailerDownloads filters them further.
            if (d != null)
            {
                addToTrailerDownloads(d);
            }
           
        }

        /// <summary>
        /// trailer download queue
        /// </summary>
        private void processDownloadQueue()
        {
            // Loop that drains downloadQueue. It starts by calling cleanPartFiles on the movie
            // cache folder, and ignores any error from it. While DownloadTrailersToCache stays on,
            // each pass starts at most one download, and only while downloadsInProgress is below
            // MaxConcurrentTrailerDownloads. Every pass then sleeps 30 seconds. With a limit of 2
            // and five queued items, two downloads are running after two passes. The third starts
            // on the first pass after one of them finishes. Turning the setting off ends the loop
            // after the current sleep, and one more 30-second sleep follows before the method
            // returns.
            try
            {
                TrailerDownloader.cleanPartFiles(locations.movieCacheLocation);
            }
            catch
            {
                
            }
            while (MoviePoster.Properties.Settings.Default.DownloadTrailersToCache)
            {
                try
                {
                    ThreadStart tStart;
                    if (downloadQueue.Count > 0 && downloadsInProgress < MoviePoster.Properties.Settings.Default.MaxConcurrentTrailerDownloads)
                    {
                        MoviePosterCommon.PosterDisplayObject pdo = downloadQueue.Dequeue();
                        // Each download gets its own thread. Dispatcher.CurrentDispatcher on that
                        // new thread is that thread's own dispatcher, so Invoke runs
                        // downloadTrailer right there on the worker thread.
                        tStart = new ThreadStart(delegate
                            {
                                System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(new System.Action<PosterDisplayObject>(downloadTrailer), pdo);
                            });
                        Thread th = new Thread(tStart);
                        // The thread name includes the title, which tells the download threads
                        // apart in a debugger.
                        th.Name = "Download " + pdo.title + " Trailer Thread";
                        th.Start();
                    }
                }
                catch
                {

                }
                // Errors in a pass are ignored, so one bad queue entry does not end the loop.
                Thread.Sleep(30000);
            }
            Thread.Sleep(30000);
        }

        /// <summary>
        /// Starts an asynchronous download. Completed runs when the transfer ends. The catch only
        /// sees errors raised while the download starts, such as a malformed URL rejected by the
        /// Uri constructor. For those it shows an error balloon.
        /// </summary>
        public void downloadFile(string sourceURL, string destinationFolder)
        {
            System.Net.WebClient webclient = new System.Net.WebClient();
            try
            {
                webclient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(Completed);
                webclient.DownloadFileAsync(new Uri(sourceURL), destinationFolder);
            }
            catch
            {
                ni.BalloonTipText = "There was an error downloading, try again later.";
                ni.ShowBalloonTip(5000);

            }
           
        }

        /// <summary>
        /// Stores the IR flag. showSettings turns it off while its dialog is open.
        /// </summary>
        public void enableIrProcessing(bool process)
        {
            processIR = process;
        }

        /// <summary>
        /// Passes the mouse-hide choice to every view. One try wraps both loops, so an exception in
        /// one view skips all the views after it without any report.
        /// </summary>
        public void enableMouseHide(bool allowhide)
        {
            try{
            
            foreach (displayGroup g in DisplayGroups)
            {
                foreach(IMoviePosterView v in g.views    ){
                    v.enableHideMouse(allowhide);
                }
            }
            }catch
            {
                
            }
        }

        /// <summary>
        /// Builds the remote page address on the loopback interface from remotePort, and lets the
        /// shell open it with the default handler.
        /// </summary>
        private void showWebRemote()
        {
            Process.Start("Http://127.0.0.1:" + Settings.Default.remotePort + "/remote.html");
        }

        /// <summary>
        /// Opens the settings dialog modally. Mouse hiding and IR processing are off while it is
        /// open and are turned back on after ShowDialog returns. The app restarts only when
        /// DialogResult is true; false or null leaves it running. If something throws before the
        /// re-enable calls, the catch logs it and both stay off.
        /// </summary>
        private void showSettings()
        {
            try
            {
                enableMouseHide(false);
                enableIrProcessing(false);
                SettingsWindow Settingswindow = new SettingsWindow(this);
                Settingswindow.ShowDialog();
                enableIrProcessing(true);
                enableMouseHide(true);
                
                

                if (Settingswindow.DialogResult.HasValue)
                {
                    if (Settingswindow.DialogResult.Value)
                    {
                        restartApp();
                    }
                }
            }
            catch (Exception e)
            {
                // The inner exception's message is appended when there is one, because the outer
                // message alone can hide the real cause.
                LogWriter.WriteLine("Error opening settings! : " + e.Message + " " + (e.InnerException != null ? e.InnerException.Message : ""));

            }
           


        }
        /// <summary>
        /// Like showSettings, but it only suspends mouse hiding around the modal registration
        /// dialog, and it never restarts the app.
        /// </summary>
        private void showRegistration()
        {
            try { 
           
            enableMouseHide(false);
            
            RegistrationWindow rwindow = new RegistrationWindow();
            rwindow.ShowDialog();

            enableMouseHide(true);
            }catch(Exception e){
                LogWriter.WriteLine("Error showing registration Window: " + e.Message);
            }

        }

        // Notify the user that the file was downloaded.
        private void Completed(object sender,
         System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // The balloon text is fixed, and ShowBalloonTip is given 5000.
            string msg = "The update file has been successfully downloaded. Please manually update." + Environment.NewLine + " View the included changelog or visit http://updates.example for information on the newest release.";
            ni.BalloonTipText = msg;
            ni.ShowBalloonTip(5000);
        }
      

        /// <summary>
        /// Downloads one queued trailer on a worker thread. The counter goes up first, and the
        /// finally always lowers it, so a failed download still frees its slot for
        /// processDownloadQueue. If the poster is not cached yet, it is cached first. The format
        /// comes from the TrailerDownloadFmt code. The entry leaves the saved queue only after
        /// downloadtrailer returns without an exception. So a failed or interrupted download is
        /// still in the saved queue for a later run.
        /// </summary>
        private void downloadTrailer(PosterDisplayObject p)
        {
            try
            {
                downloadsInProgress++;
                if(!PosterUtilities.nfo_tools.isCached(p.imdbid))
                {
                    cachePosterFromTMDB(p.imdbid);
                }

                PosterUtilities.nfo_tools.downloadtrailer(statusMessages, p, YouTubeFormats.getFormatFromCode(MoviePoster.Properties.Settings.Default.TrailerDownloadFmt));

                TrailerDownloader.removeFromSavedDownloadQueue(locations.downloadQueueLocation, p);
            }
            catch (Exception e)
            {
                LogWriter.WriteLine("Error saving trailer for " + p.title + " to cache: " + e.Message);
            }
            finally
            {
                downloadsInProgress--;
            }
        }

        /// <summary>
        /// Passes the HTTP input text straight to setCustomList as the list to use.
        /// </summary>
        private void http_selectCustomList(object sender, EventArgs e)
        {
            setCustomList(((InputEventArgs)e).input);
        }

        /// <summary>
        /// Shows a cached poster named by the HTTP input. It overwrites the shared display field
        /// and pushes the poster onto the ViewedPosters undo stack. It then refreshes with an empty
        /// group name and starts a new autoplay thread. The delegate reads the field display when
        /// the thread runs, not when it was created. A later call that replaces display first would
        /// therefore hand the newer poster to this thread. The new thread also replaces
        /// autoPlayTrailerThread, which is the one displayShowtimes aborts.
        /// </summary>
        private void http_showPoster(object sender, EventArgs e)
        {
            display = PosterUtilities.nfo_tools.getPosterDisplayObjectFromCache(((InputEventArgs)e).input, true);
            ViewedPosters.Push(new posterListObject(display.imdbid, display.title, "", "", "",null)); //add it to the undo stack
            updateDisplayFromCache("",display);
            autoPlayTrailerThread = new Thread(delegate() { autoPlayTrailer(display); });
            autoPlayTrailerThread.Start();

        }

        /// <summary>
        /// Same steps as http_showPoster, but the refresh goes to the named display group instead
        /// of the empty group name.
        /// </summary>
        public void showPosterOnDisplayGroup(string imdbid, string displaygroupname)
        {
            display = PosterUtilities.nfo_tools.getPosterDisplayObjectFromCache(imdbid, true);
            ViewedPosters.Push(new posterListObject(display.imdbid, display.title, "", "","",null)); //add it to the undo stack
            updateDisplayFromCache(displaygroupname,display);
            autoPlayTrailerThread = new Thread(delegate() { autoPlayTrailer(display); });
            autoPlayTrailerThread.Start();
        }

        /// <summary>
        /// Looks up alternate posters for the poster currently shown, in the configured language.
        /// The return value is dropped.
        /// </summary>
        public void testGetAlternatePosters()
        {
            ImageGetter.getAlternatePosters(currentPosterImdb, MoviePoster.Properties.Settings.Default.language);
        }

        /// <summary>
        /// Dispatches text commands from the HTTP server. Input without '=' is matched exactly and
        /// case-sensitively against the command names, and unknown names do nothing. Input with '='
        /// is read as key=value, the matching setting is changed, and settings are saved. Number
        /// values use Convert.ToInt32 with no catch here. So "SetMinPosters=abc" throws
        /// FormatException and leaves before Save. A null input throws at Contains.
        /// </summary>
        private void http_input(object sender, EventArgs e)
        {
            string combo = ((InputEventArgs)e).input;

            if (!combo.Contains("="))
            {
                // Bare commands save nothing at this level; the setters they call save for
                // themselves.
                switch (((InputEventArgs)e).input)
                {


                    case "Next":
                        showNext();
                        break;

                    case "Previous":
                        showPrevious();
                        break;

                    case "PlayPause":
                        TogglePause();
                        break;

                    case "AutoplayTrailersOn":
                        AutoPlayTrailers(true);
                        break;

                    case "AutoplayTrailersOff":
                        AutoPlayTrailers(false);
                        break;

                    case "Pause":
                        pause();
                        break;
                    // tempPause and tempUnpause call tPause and tUnpause, which are separate from
                    // the Pause and Play commands.
                    case "tempPause":
                        tPause();
                        break;

                    case "tempUnpause":
                        tUnpause();
                        break;

                    case "Play":
                        unpause();
                        break;

                    case "Trailer":
                        showTrailers();
                        break;

                    case "enableCustomList":
                        enableCustomList(true);
                        break;
                    case "disableCustomList":
                        enableCustomList(false);
                        break;
                    case "enableUHDPosters":
                        enableUHDPosters(true);
                        break;
                    case "disableUHDPosters":
                        enableUHDPosters(false);
                        break;
                    case "showNowPlaying":
                        showNowPlaying();
                        break;

                    case "cacheOnlinePosters":
                        startCacheOnlinePostersThread();
                        break;

                    case "decreaseVolume":
                        decreaseVolume();
                        break;

                    case "increaseVolume":
                        increaseVolume();
                        break;

                    case "muteOff":
                        setMute(false);
                        break;

                    case "muteOn":
                        setMute(true);
                        break;

                    // quit ends this process. shutdown and reboot schedule an operating system
                    // shutdown or restart. restart calls restartApp.
                    case "quit":
                        quit();
                        break;

                    case "shutdown":
                        shutdown();
                        break;

                    case "reboot":
                        reboot();
                        break;
                    case "restart":
                        restartApp();
                        break;
                    case "minimize":
                        minimize();
                        break;

                    case "displayshowtimes":
                        displayShowtimes();
                        break;
                    case "hideshowtimes":
                        // hideshowtimes only clears the showtimes on each view. clearshowtimes,
                        // below, clears the stored showtime data instead.
                        foreach (displayGroup g in DisplayGroups)
                        {
                            foreach (IMoviePosterView v in g.views)
                            {
                                v.clearShowTimes();
                            }
                        }
                        break;
                        
                    case "clearshowtimes":
                        PosterUtilities.nfo_tools.clearShowtimes();
                        break;

                    case "ShowtimesOn":
                        setShowtimes(true);
                        break;

                    case "ShowtimesOff":
                        setShowtimes(false);
                        break;

                    case "TriviaOn":
                        setTrivia(true);
                        break;
                    case "TriviaOff":
                        setTrivia(false);
                        break;
                    case "TriviaSubOn":
                        setTriviaSub(true);
                        break;
                    case "TriviaSubOff":
                        setTriviaSub(false);
                        break;
                    case "cleanCacheOn":
                        setCleanCache(true);
                        break;
                    case "cleanCacheOff":
                        setCleanCache(false);
                        break;

                    case "downloadTrailersOn":
                        setDownloadTrailers(true);
                        break;
                    case "downloadTrailersOff":
                        setDownloadTrailers(false);
                        break;

                    case "dimForNowPlayingOn":
                        setDimForNowPlaying(true);
                        break;
                    case "dimForNowPlayingOff":
                        setDimForNowPlaying(false);
                        break;

                    case "trailerIconOn":
                        setTrailerIconVisible(true);
                        break;
                    case "trailerIconOff":
                        setTrailerIconVisible(false);
                        break;

                    case "motionPosterOn":
                        setShowMotionPoster(true);
                        break;
                    case "motionPosterOff":
                        setShowMotionPoster(false);
                        break;

                    case "connectionStatusOn":
                        setShowConnectionStatus(true);
                        break;
                    case "connectionStatusOff":
                        setShowConnectionStatus(false);
                        break;

                    case "cycleHeaderOn":
                        setCycleHaders(true);
                        break;
                    case "cycleHeaderOff":
                        setCycleHaders(false);
                        break;

                    case "tmdbPopularOn":
                        setTmdbPopular(true);
                        break;
                    case "tmdbPopularOff":
                        setTmdbPopular(false);
                        break;

                    case "tmdbNowPlayingOn":
                        setTmdbNowPlaying(true);
                        break;
                    case "tmdbNowPlayingOff":
                        setTmdbNowPlaying(false);
                        break;

                    case "tmdbUpcomingOn":
                        setTmdbUpcoming(true);
                        break;
                    case "tmdbUpcomingOff":
                        setTmdbUpcoming(false);
                        break;

                    case "tmdbTopRatedOn":
                        setTmdbTopRated(true);
                        break;
                    case "tmdbTopRatedOff":
                        setTmdbTopRated(false);
                        break;

                    case "customPostersOn":
                        setShowCustomPosters(true);
                        break;
                    case "customPostersOff":
                        setShowCustomPosters(false);
                        break;

                    // Source toggles pass true or false to the matching enableSource method.
                    case "enableCache":
                        enableSourceCache(true);
                        break;
                    case "disableCache":
                        enableSourceCache(false);
                        break;
                    case "enableTMDB":
                        enableSourceTMDB(true);
                        break;
                    case "disableTMDB":
                        enableSourceTMDB(false);
                        break;
                    case "enablePluginLibrary":
                        enableSourcePluginLibrary(true);
                        break;
                    case "disablePluginLibrary":
                        enableSourcePluginLibrary(false);
                        break;
                    
                    case "enableCouchPotato":
                        enableSourceCouchPotato(true);
                        break;
                    case "disableCouchPotato":
                        enableSourceCouchPotato(false);
                        break;
                    
                    case "enableRedbox":
                        enableSourceRedbox(true);
                        break;
                    case "disableRedbox":
                        enableSourceRedbox(false);
                        break;

                    case "render4kOn":
                        render4k(true);
                        break;
                    case "render4kOff":
                        render4k(false);
                        break;


                    // showHome passes null to showHomeScreen, the same call the display-change
                    // handler makes.
                    case "showHome":
                        showHomeScreen(null);
                        break;


                }
            }
            else
            {
                // The split is at the first '=', so later '=' signs stay in the value: "a=b=c"
                // gives key "a" and value "b=c".
                string settingStr = combo.Substring(0, combo.IndexOf("="));
                string value = combo.Substring(combo.IndexOf("=") + 1);

                // "%20" is the only escape decoded. "Science%20Fiction" becomes "Science Fiction",
                // and any other percent escape stays as written.
                value = value.Replace("%20", " ");


                // Keys are compared exactly as written, including their spelling. An unknown key
                // changes nothing, but Save still runs after the switch.
                switch (settingStr)
                {
                    // The value names one rating flag to clear. An unknown value matches no case
                    // and changes nothing.
                    case "removeMpaaRating":
                        switch (value)
                        {
                            case "Rated_G":
                                MoviePoster.Properties.Settings.Default.Rating_G = false;
                                break;
                            case "Rated_PG":
                                MoviePoster.Properties.Settings.Default.Rating_PG = false;
                                break;
                            case "Rated_PG13":
                                MoviePoster.Properties.Settings.Default.Rating_PG13 = false;
                                break;
                            case "Rated_NC17":
                                MoviePoster.Properties.Settings.Default.Rating_NC17 = false;
                                break;
                            case "Rated_R":
                                MoviePoster.Properties.Settings.Default.Rating_R = false;
                                break;
                            case "Rated_NR":
                                MoviePoster.Properties.Settings.Default.Rating_NR = false;
                                break;
                            case "Rated_Unknown":
                                MoviePoster.Properties.Settings.Default.Rating_Unknown = false;
                                break;

                        }
                        break;
                    // Mirror of removeMpaaRating that sets the named rating flag instead.
                    case "addMpaaRating":
                        switch (value)
                        {
                            case "Rated_G":
                                MoviePoster.Properties.Settings.Default.Rating_G = true;
                                break;
                            case "Rated_PG":
                                MoviePoster.Properties.Settings.Default.Rating_PG = true;
                                break;
                            case "Rated_PG13":
                                MoviePoster.Properties.Settings.Default.Rating_PG13 = true;
                                break;
                            case "Rated_NC17":
                                MoviePoster.Properties.Settings.Default.Rating_NC17 = true;
                                break;
                            case "Rated_R":
                                MoviePoster.Properties.Settings.Default.Rating_R = true;
                                break;
                            case "Rated_NR":
                                MoviePoster.Properties.Settings.Default.Rating_NR = true;
                                break;
                            case "Rated_Unknown":
                                MoviePoster.Properties.Settings.Default.Rating_Unknown = true;
                                break;

                        }
                        break;
                    // Genres, trivia subfolders and transitions are lists. add appends the decoded
                    // value and remove takes it out.
                    case "addGenre":
                        MoviePoster.Properties.Settings.Default.Genres.Add(value);
                        break;

                    case "removeGenre":
                        MoviePoster.Properties.Settings.Default.Genres.Remove(value);
                        break;

                    case "addTriviaSubFolder":
                        MoviePoster.Properties.Settings.Default.triviaSubFolders.Add(value);
                        break;

                    case "removeTriviaSubFolder":
                        MoviePoster.Properties.Settings.Default.triviaSubFolders.Remove(value);
                        break;

                    // The number settings below store Convert.ToInt32(value) with no range check.
                    // For example, "SetMaxTrailerDownloads=3" lets processDownloadQueue run up to
                    // three downloads.
                    case "SetTrailerDownloadQuality":
                        int dlqint = Convert.ToInt32(value);

                        MoviePoster.Properties.Settings.Default.TrailerDownloadFmt = dlqint;

                        break;
                    case "SetTrailerStreamQuality":
                        int sqint = Convert.ToInt32(value);
                        MoviePoster.Properties.Settings.Default.youtubefmt = sqint;
                        break;

                    case "SetAutoPlayTrailerDelay":
                        int dint = Convert.ToInt32(value);
                        MoviePoster.Properties.Settings.Default.AutoPlayDelay = dint;
                        break;

                    case "SetTrailerFrequency":
                        int trintv = Convert.ToInt32(value);
                        MoviePoster.Properties.Settings.Default.TrailerFrequency = trintv;
                        break;

                    case "SetMaxTrailerDownloads":
                        int maxintv = Convert.ToInt32(value);
                        MoviePoster.Properties.Settings.Default.MaxConcurrentTrailerDownloads = maxintv;
                        break;

                    case "SetMinPosters":
                        int mintv = Convert.ToInt32(value);
                        MoviePoster.Properties.Settings.Default.minimumPosters = mintv;
                        break;

                    case "SetDaysToKeepPosters":
                        int dtkint = Convert.ToInt32(value);
                        MoviePoster.Properties.Settings.Default.daysToKeepPosters = dtkint;
                        break;

                    case "addTransitionEffect":
                        MoviePoster.Properties.Settings.Default.Transistions.Add(value);
                        break;

                    case "removeTransitionEffect":
                        MoviePoster.Properties.Settings.Default.Transistions.Remove(value);
                        break;

                    case "SetPosterInterval":
                        int pintint = Convert.ToInt32(value);
                        MoviePoster.Properties.Settings.Default.upcomingPosterInterval = pintint;
                        break;


                    case "SetDimFadeDuration":
                        int secint = Convert.ToInt32(value);
                        MoviePoster.Properties.Settings.Default.fadeTimeSecs = secint; //seconds
                        break;
                    // Converts a whole percent into a fraction. The cast to decimal comes before
                    // the division, so "40" becomes 0.40; integer division would give 0.
                    case "SetDimPercent":

                        int pecint = Convert.ToInt32(value);
                        MoviePoster.Properties.Settings.Default.fadePercent = (decimal)pecint / 100; // 1.00 - 100 %
                        break;

                    // Dims every view at once. Unlike SetDimPercent, the decimal is passed as
                    // given with no division by 100, and fadeTimeSecs sets the fade length. A
                    // failure in one view is ignored, so the other views still dim.
                    case "DimDisplay":

                        decimal dimp = Convert.ToDecimal(value);
                        
                        foreach (displayGroup g in DisplayGroups)
                        {
                            foreach (IMoviePosterView v in g.views)
                            {
                                try
                                {
                                    v.setDisplayDim(dimp, MoviePoster.Properties.Settings.Default.fadeTimeSecs); //seconds
                                }
                                catch
                                {
                                }
                            }
                        }
                        break;


                    // Page limits for the four TMDB lists, each stored as given.
                    case "SetTmdbTopRatedPages":
                        int trppint = Convert.ToInt32(value);
                        MoviePoster.Properties.Settings.Default.topRatedPageLimit = trppint;
                        break;
                    case "SetTmdbNowPlayingPages":
                        int npppint = Convert.ToInt32(value);
                        MoviePoster.Properties.Settings.Default.nowPlayingPageLimit = npppint;
                        break;

                    case "SetTmdbUpcomingPages":
                        int upppint = Convert.ToInt32(value);
                        MoviePoster.Properties.Settings.Default.upcomingPageLimit = upppint;
                        break;

                    case "SetTmdbPopularPages":
                        int pppint = Convert.ToInt32(value);
                        MoviePoster.Properties.Settings.Default.popularPageLimit = pppint;

                        break;
                    case "SetTriviaFrequency":
                        int frint = Convert.ToInt32(value);
                        MoviePoster.Properties.Settings.Default.TriviaFrequency = frint;

                        break;

                    case "SetShowtimeFrquency":
                        int stint = Convert.ToInt32(value);
                        MoviePoster.Properties.Settings.Default.showtimeFrequency = stint;

                        break;

                    case "SetCustomPosterFrquency":
                        int cpint= Convert.ToInt32(value);
                        MoviePoster.Properties.Settings.Default.CustomFrequency = cpint;

                        break;



                }

                //save changes here
                MoviePoster.Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// This setter and the ones after it each write one boolean setting and save at once, so
        /// the change outlasts a restart.
        /// </summary>
        public void setShowtimes(bool on)
        {
            MoviePoster.Properties.Settings.Default.useShowtimes = on;
            MoviePoster.Properties.Settings.Default.Save();
        }

        public void setCleanCache(bool on)
        {
            MoviePoster.Properties.Settings.Default.autoPurge = on;
            MoviePoster.Properties.Settings.Default.Save();
        }

        public void setDownloadTrailers(bool on)
        {

            MoviePoster.Properties.Settings.Default.DownloadTrailersToCache = on;
            MoviePoster.Properties.Settings.Default.Save();
        }

        public void setDimForNowPlaying(bool on)
        {
            MoviePoster.Properties.Settings.Default.dimForNowPlaying = on;
            MoviePoster.Properties.Settings.Default.Save();
        }

        public void setTrailerIconVisible(bool on)
        {
            MoviePoster.Properties.Settings.Default.ShowTrailerIcon = on;
            MoviePoster.Properties.Settings.Default.Save();
        }
        public void setShowMotionPoster(bool on)
        {

            MoviePoster.Properties.Settings.Default.UseMotionPosters = on;
            MoviePoster.Properties.Settings.Default.Save();
        }
        public void setShowConnectionStatus(bool on)
        {
            MoviePoster.Properties.Settings.Default.ShowConnectionStatus = on;
            MoviePoster.Properties.Settings.Default.Save();
        }

        public void setCycleHaders(bool on)
        {
            MoviePoster.Properties.Settings.Default.CycleBanner = on;
            MoviePoster.Properties.Settings.Default.Save();
        }

        public void setTmdbPopular(bool on)
        {

            MoviePoster.Properties.Settings.Default.tmdbPopular = on;
            MoviePoster.Properties.Settings.Default.Save();
        }
        public void setTmdbNowPlaying(bool on)
        {
            MoviePoster.Properties.Settings.Default.tmdbNowPlaying = on;
            MoviePoster.Properties.Settings.Default.Save();
        }
        public void setTmdbUpcoming(bool on)
        {
            MoviePoster.Properties.Settings.Default.tmdbUpcoming = on;
            MoviePoster.Properties.Settings.Default.Save();
        }
        public void setTmdbTopRated(bool on)
        {
            MoviePoster.Properties.Settings.Default.tmdbTopRated = on;
            MoviePoster.Properties.Settings.Default.Save();
        }
        public void setShowCustomPosters(bool on)
        {
            MoviePoster.Properties.Settings.Default.UseCustomFolder = on;
            MoviePoster.Properties.Settings.Default.Save();
        }
        public void setTrivia(bool on)
        {
            MoviePoster.Properties.Settings.Default.ShowTriviaSlides = on;
            MoviePoster.Properties.Settings.Default.Save();
        }
        public void setTriviaSub(bool on)
        {
            MoviePoster.Properties.Settings.Default.useTriviaSubfolders = on;
            MoviePoster.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Starts a now-playing session in every active plugin. It sends "start" with the ID and
        /// minDuration as text, which is the time the session should run. With no active plugins it
        /// does nothing.
        /// </summary>
        public void startNowPlaying(string imdbid, int minDuration)
        {
            Console.WriteLine("Start Dummy now playing session..... ");
            
            foreach (MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface p in activePlugins)
            {
                String[] p2 = { imdbid, minDuration.ToString() };
                p.executeCommand("start", p2); //start now playing with time for the movie to play
            }
        }

        /// <summary>
        /// Overload that works out the duration from the poster's runtime, converting minutes to
        /// seconds. A runtime of 142 sends "8520". A runtime that fails to convert, or converts to
        /// 0, sends "7200" instead.
        /// </summary>
        public void startNowPlaying(string imdbid)
        {
            PosterDisplayObject mov = getPosterDisplayObjectByIMDB(imdbid);
            Console.WriteLine("Start Dummy now playing session..... ");
            foreach (MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface p in activePlugins)
            {
                
                string dur = mov.runtime.ToString();
                int durInt = 0;
                try
                {
                    durInt = Convert.ToInt32(dur) *60;
                }
                catch
                {
                }
                
                String[] p2 = new String[2];
                p2[0] = imdbid;
                if (durInt == 0)
                {
                    p2[1] = "7200";
                }
                else
                {
                    p2[1] = durInt.ToString();
                }
                p.executeCommand("start", p2); //start now playing with time for the movie to play
            }
        }
        /// <summary>
        /// Sends "stop" with an empty argument array to every active plugin.
        /// </summary>
        public void stopNowPlaying()
        {
            Console.WriteLine("Stop Dummy now playing session..... ");
            foreach (MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface p in activePlugins)
            {
                String[] p2 = {};
                p.executeCommand("stop", p2); //stop now playing
            }
        }

        /// <summary>
        /// Asks every view to show the trailer for its current poster.
        /// </summary>
        public void showTrailers()
        {

            foreach (displayGroup g in DisplayGroups)
            {
                foreach (IMoviePosterView v in g.views)
                {
                    v.showTrailerForCurrent();

                }
            }
        }

        /// <summary>
        /// Shows showtimes on the views set for them. It aborts the autoplay thread first, and
        /// ignores any error from that, such as a thread that was never created. It copies each
        /// instance's showtimeData into a new showTimeObjectList and then empties
        /// showTimeinstanceList. Only views whose configuration has showshowtimes get the theater
        /// info and the list. A failure in one view is logged and the loop moves on.
        /// </summary>
        public void displayShowtimes()
        {
            try
            {
                autoPlayTrailerThread.Abort();
            }
            catch
            {
                
            }
            showTimeinstanceList = PosterUtilities.nfo_tools.getShowtimeInstances();
            showTimeObjectList = new List<ShowtimeBox.ShowTimeObject>();
            foreach (ShowtimeBox.showtimeinstance showtiminst in showTimeinstanceList)
            { 
                showTimeObjectList.Add(showtiminst.showtimeData);
            }
            showTimeinstanceList.Clear();
            foreach (displayGroup g in DisplayGroups)
            {

                foreach (IMoviePosterView v in g.views)
                {

                    try
                    {
                        if (v.getCurrentDisplayConfig().showshowtimes)
                        {
                            v.showTheaterInfo();
                            v.displayShowTimes(showTimeObjectList);
                        }
                    }
                    catch (Exception e)
                    {
                        LogWriter.WriteLine("error displaying showtimes: " + e.Message);
                    }

                }
            }

        }

        /// <summary>
        /// Hides and disposes ni, calls stop() and shuts down the WPF application. Errors in those
        /// steps are ignored, so the process exit below still runs.
        /// </summary>
        public void quit()
        {
            try
            {
                ni.Visible = false;
                ni.Dispose();
                stop();
                System.Windows.Application.Current.Shutdown();
            }
            catch { }
            //we have to call it with status 1 to cause the web server 
            //to release the bound ports, other wise the restart command sometimes waits forever.
            Environment.Exit(1);
        }

        /// <summary>
        /// Minimizes every view. Nothing here restores them.
        /// </summary>
        public void minimize()
        {
            foreach (displayGroup g in DisplayGroups)
            {
                foreach (IMoviePosterView v in g.views)
                {
                    v.minimize();
                }
            }
        }
        /// <summary>
        /// Aborts the three worker threads in one try, so an exception on the first skips the rest.
        /// It then runs the shutdown command with /s /t 5, which shuts the machine down after 5
        /// seconds. It does not call quit, so the app keeps running until the system closes it.
        /// </summary>
        public void shutdown()
        {
            try
            {
                downloadThread.Abort();
                cacheOnlinePostersPostersThread.Abort();
                createMovieCacheThread.Abort();
            }
            catch
            {

            }
            Process.Start("shutdown", "/s /t 5");
        }

        /// <summary>
        /// Same as shutdown, except /r restarts the machine instead of powering it off.
        /// </summary>
        public void reboot()
        {
            try
            {
                downloadThread.Abort();
                cacheOnlinePostersPostersThread.Abort();
                createMovieCacheThread.Abort();
            }
            catch { }
            Process.Start("shutdown", "/r /t 5");
        }

        /// <summary>
        /// Applies mute to every view first, then saves it as MuteOn.
        /// </summary>
        public void setMute(bool on)
        {
            foreach (displayGroup g in DisplayGroups)
            {
                foreach (IMoviePosterView v in g.views)
                {
                    v.setMute(on);
                }
            }
            MoviePoster.Properties.Settings.Default.MuteOn = on;
            MoviePoster.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Raises volume in steps of 5, capped at 100: 97 becomes 102 and is clamped to 100. At 100
        /// the value stays the same, but it is still sent to every view.
        /// </summary>
        public void increaseVolume()
        {
            if (volume < 100)
            {
                volume += 5;
                if (volume > 100)
                {
                    volume = 100;
                }
            }


            foreach (displayGroup g in DisplayGroups)
            {
                foreach (IMoviePosterView v in g.views)
                {
                    v.setVolume(volume);
                }
            }
        }

        /// <summary>
        /// Lowers volume in steps of 5, floored at 0: 3 becomes -2 and is clamped to 0. volume is
        /// shared with increaseVolume.
        /// </summary>
        public void decreaseVolume()
        {
            if (volume > 0)
            {
                volume -= 5;
                if (volume < 0)
                {
                    volume = 0;
                }
            }

            foreach (displayGroup g in DisplayGroups)
            {
                foreach (IMoviePosterView v in g.views)
                {
                    v.setVolume(volume);
                }
            }
        }

        /// <summary>
        /// Aborts any earlier caching thread, ignoring errors such as an unset field. It then
        /// stores and starts a new one, so the field always holds the latest thread.
        /// </summary>
        public void startCacheOnlinePostersThread()
        {
            try
            {
                cacheOnlinePostersPostersThread.Abort();
            }
            catch
            {
            }
            cacheOnlinePostersPostersThread = new Thread(cacheOnlinePosters);
            cacheOnlinePostersPostersThread.Start();
        }
    }
}
