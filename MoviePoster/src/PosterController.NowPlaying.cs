/*
 * Drives what the poster screen shows on timer ticks. It chooses between the now-playing display
 * and the next poster, rebuilds the shuffled poster queue from every enabled source, and refreshes
 * the playback progress shown on each view. showNowPlaying and showNowPlayingTask check the active
 * media player plugins and either hand off to the playback handler or call showNext.
 * getPosterListTask merges custom, network, plugin-library and cache lists, weights them by user
 * rating, filters them and stores the result as NotViewedPosters. getTimeTask polls the playing
 * plugin and pushes progress and start and finish times to the views, sharing currentlyplaying,
 * currentPlayerProgress, runTimer and the DisplayGroups views with the other methods.
 */
#define collageFlag
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Xml.Serialization;
using MoviePosterCommon;
using System.Collections.Generic;
using MediaPlayerInterface;
using PosterUtilities;
using IMediaPlayerInterface = MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface;

namespace MoviePoster
{
    public partial class PosterController
    {

        #region timerevents
        /// <summary>
        /// Decides what a tick shows. If any active plugin is connected and playing, the playback
        /// handler builds the now-playing display. Otherwise the next poster is shown, unless
        /// rotation is held by the saved paused setting or by tempPause. A failure on the playback
        /// path falls back to the home screen and restarts runTimer.
        /// </summary>
        public async void showNowPlaying()
        {
            try
            {
                // Clearing currentlyplaying means the file being played no longer matches it, and
                // getTimeTask compares the playing file against this value before rebuilding the
                // display.
                currentlyplaying = "";
                try
                {
                    bool pluginroutine = false;
                    foreach (IMediaPlayerInterface plugin in activePlugins)
                    {
                        if (plugin != null)
                        {
                            if (plugin.isActive())
                            {
                                // A plugin qualifies only when its host property array has more
                                // than one entry and its status is playing. Result blocks this
                                // thread until the properties task completes.
                                if (plugin.getConnectedHostProperties().Result.Length > 1 && plugin.getPlaybackStatus() == playbackStatus.playing)
                                {
                                    // The loop does not stop at a match, so the flag ends up true
                                    // when at least one plugin qualifies.
                                    pluginroutine = true;

                                }
                            }
                        }
                    }

                    if (pluginroutine)
                    {
                        try
                        {
                            // Calls the playback-started handler directly, with this controller as
                            // sender and no event data.
                            pluginclass_PlaybackStarted(this, null);
                        }
#pragma warning disable 467
                        catch (Exception e)
                        {
                            LogWriter.WriteLine("Unable to update display from plugin in ShowNowPlaying - " + e.Message);
                            // The recovery runs in a fixed order: the home screen is shown, the
                            // time-update thread is aborted, and runTimer is started again so
                            // regular rotation resumes on the next tick.
                            showHomeScreen();
                            updateTimeThread.Abort();
                            runTimer.Start();

                        }


                    }
                    else
                    {
                        // Both the persisted paused setting and the in-memory tempPause must be
                        // false for rotation to advance. Either one being true keeps the current
                        // poster on screen.
                        if (Properties.Settings.Default.paused == false && tempPause == false)
                        {
                            showNext();
                        }

                    }
                }
                catch (Exception e)
                {

                    // Any failure while checking plugins is handled like no playback. The error is
                    // logged, then rotation advances under the same pause rules.
                    LogWriter.WriteLine("Error in showNowPlaying: " + e.Message);
                    if (Properties.Settings.Default.paused == false && tempPause == false)
                    {
                        showNext();
                    }
                }

            }
            catch (Exception e)
            {
                // This last catch keeps an exception from showNext in the handlers above from
                // escaping this async void method. Such an exception would otherwise be raised on
                // the synchronization context, not returned to a caller.
                LogWriter.WriteLine("Unable to update display from tmdb in ShowNowPlaying" + e.Message);
            }



        }



        /// <summary>
        /// Rebuilds the poster queue from every enabled source and replaces NotViewedPosters with a
        /// shuffled, weighted and filtered list. A call made while refreshinprogress is set returns
        /// without doing anything. newPosterListDownloaded is false while the rebuild runs and
        /// becomes true once the new stack is in place.
        /// </summary>
        public async void getPosterListTask()
        {
            if (!refreshinprogress)
            {
                refreshinprogress = true;
                // The cache purge runs first and synchronously. Its own purgeinprogress flag makes
                // it skip while another purge is marked as running.
                if (Properties.Settings.Default.autoPurge && !purgeinprogress)
                {
                    purgeinprogress = true;
                    nfo_tools.purgeCache(statusMessages);
                    purgeinprogress = false;
                }
                movieindex = 0;
                try
                {
                    
                    newPosterListDownloaded = false;

                    try
                    {
                        // Every view is told a download is under way. Failures here are ignored,
                        // so a broken view cannot stop the rebuild.
                        foreach (displayGroup disp in DisplayGroups)
                        {
                            foreach (IMoviePosterView view in disp.views)
                            {
                                view.updateDownloadStatus(true);
                            }
                        }
                    }
                    catch
                    {

                    }


                    if (Properties.Settings.Default.useCustomList)
                    {
                        // The custom list is read from listLocation as the configured name plus
                        // .txt; for example, a name of Favorites reads Favorites.txt.
                        string listLocation = System.IO.Path.Combine(locations.listLocation, Properties.Settings.Default.customListName + ".txt");
                        custom = new customList(listLocation);
                        custom.getCustomList();
                    }

                    List<posterListObject> newPosterList = new List<posterListObject>();
                    newPosterList.Clear();

                    // A custom list with entries seeds the new list, and an empty one contributes
                    // nothing. custom is assigned only when useCustomList is on, and this
                    // condition checks that setting first.
                    if (Properties.Settings.Default.useCustomList && custom.count() > 0)
                    {

                        try
                        {
                            newPosterList = custom.getPosterDisplayObjectsList(statusMessages);
                        }
                        catch (Exception e)
                        {
                            LogWriter.WriteLine("Error getting posters from custom list: " + e.Message);
                        }
                    }

                    // The TMDB client is created lazily. The outer catch sets it to null after a
                    // failure, so the next rebuild constructs a fresh client with the current
                    // language setting.
                    if (tmdb == null) 
                    {
                        tmdb = new WatTmdb.V3.Tmdb(APIKeys.tmdbkey, Properties.Settings.Default.language);
                    }
                    if (Properties.Settings.Default.getPostersFromTMDB && tmdb != null)
                    {
                        try
                        {
                            // Every network source below follows one pattern. A non-empty fetch is
                            // stored under the source's list name through NetworkSourceLists. An
                            // empty fetch instead reads the list's .txt file from
                            // networkSourceListLocation. An exception is logged and skips only
                            // that source.
                            List<posterListObject> NewListFromTMDB = getNewPostersListFromTMDB(Properties.Settings.Default.immediatelyCacheOnlinePosters);
                            string filename = "TheMovieDB";
                            if (NewListFromTMDB.Count > 0)
                            {
                                NetworkSourceLists.createList(filename);
                                NetworkSourceLists.addRangeToList(filename, NewListFromTMDB);
                            }
                            else
                            {
                                string networkListLocation = Path.Combine(locations.networkSourceListLocation, filename + ".txt");
                                customList networkList = new customList(networkListLocation);
                                NewListFromTMDB = networkList.getCustomList();
                            }
                            newPosterList.AddRange(NewListFromTMDB);
                        }
                        catch (Exception e)
                        {
                            LogWriter.WriteLine("Error getting posters from tmdb: " + e.Message);
                        }
                    }

                    if (Properties.Settings.Default.getPostersFromCouchPotato)
                    {
                        try
                        {
                            List<posterListObject> NewListFromCouchPotato = getNewPostersListFromCouchPotato(Properties.Settings.Default.immediatelyCacheOnlinePosters);
                            string filename = "CouchPotato";
                            if (NewListFromCouchPotato.Count > 0)
                            {
                                NetworkSourceLists.createList(filename);
                                NetworkSourceLists.addRangeToList(filename, NewListFromCouchPotato);
                            }
                            else
                            {
                                string networkListLocation = Path.Combine(locations.networkSourceListLocation, filename + ".txt");
                                customList networkList = new customList(networkListLocation);
                                NewListFromCouchPotato = networkList.getCustomList();
                            }

                            newPosterList.AddRange(NewListFromCouchPotato);
                        }
                        catch (Exception e)
                        {
                            LogWriter.WriteLine("Error getting posters from couchpotato: " + e.Message);
                        }
                    }

                    if (Properties.Settings.Default.getPostersFromSonarr)
                    {
                        try
                        {
                            // Sonarr and Radarr are awaited, so the method yields here and
                            // continues once the fetch completes.
                            List<posterListObject> NewListFromSonarr = await getNewPostersListFromSonarr(Properties.Settings.Default.immediatelyCacheOnlinePosters);
                            string filename = "Sonarr";
                            if (NewListFromSonarr.Count > 0)
                            {
                                NetworkSourceLists.createList(filename);
                                NetworkSourceLists.addRangeToList(filename, NewListFromSonarr);
                            }
                            else
                            {
                                string networkListLocation = Path.Combine(locations.networkSourceListLocation, filename + ".txt");
                                customList networkList = new customList(networkListLocation);
                                NewListFromSonarr = networkList.getCustomList();
                            }
                            newPosterList.AddRange(NewListFromSonarr);
                        }
                        catch (Exception e)
                        {
                            LogWriter.WriteLine("Error getting posters from sonarr: " + e.Message);
                        }
                    }
                    if (Properties.Settings.Default.getPostersFromRadarr)
                    {
                        try
                        {
                            List<posterListObject> NewListFromRadarr = await getNewPostersListFromRadarr(Properties.Settings.Default.immediatelyCacheOnlinePosters);
                            string filename = "Radarr";
                            if (NewListFromRadarr.Count > 0)
                            {
                                NetworkSourceLists.createList(filename);
                                NetworkSourceLists.addRangeToList(filename, NewListFromRadarr);
                            }
                            else
                            {
                                string networkListLocation = Path.Combine(locations.networkSourceListLocation, filename + ".txt");
                                customList networkList = new customList(networkListLocation);
                                NewListFromRadarr = networkList.getCustomList();
                            }
                            newPosterList.AddRange(NewListFromRadarr);
                        }
                        catch (Exception e)
                        {
                            LogWriter.WriteLine("Error getting posters from radarr: " + e.Message);
                        }


                    }
                    



                    if (Properties.Settings.Default.getposterlistfrompluginlibrary)
                    {
                        foreach (IMediaPlayerInterface plugin in activePlugins)
                        {
                            try
                            {
                                // Each plugin decides through getlistfromlibrary whether its
                                // library is used. Its list name is plugin_ followed by the
                                // plugin's configured name; for example, a plugin named Player
                                // uses plugin_Player.
                                if (plugin.getlistfromlibrary())
                                {

                                    // Failures for one plugin, including the fallback file read,
                                    // are dropped without logging, and the loop moves on to the
                                    // next plugin.
                                    try
                                    {
                                        List<posterListObject> NewListFromLibrary = plugin.getPosterLibrary();


                                        string networkListName = plugin.getSettings().pluginName;
                                        string filename = "plugin_" + networkListName;
                                        if (NewListFromLibrary.Count > 0)
                                        {
                                            NetworkSourceLists.createList(filename);
                                            NetworkSourceLists.addRangeToList(filename, NewListFromLibrary);
                                        }
                                        else
                                        {
                                            try
                                            {
                                                string networkListLocation = Path.Combine(locations.networkSourceListLocation, filename + ".txt");
                                                customList networkList = new customList(networkListLocation);
                                                NewListFromLibrary = networkList.getCustomList();
                                            }
                                            catch { }
                                        }
                                        newPosterList.AddRange(NewListFromLibrary);
                                    }
                                    catch { }
                                }
                            }
                            catch (Exception e)
                            {
                                LogWriter.WriteLine("Error getting library from plugin: " + e.Message);

                            }
                        }

                    }

                    if (Properties.Settings.Default.getposterlistfromredbox)
                    {
                        try
                        {
                            List<posterListObject> newPosters = getNewPostersListFromRedBox(Properties.Settings.Default.immediatelyCacheOnlinePosters);
                            string filename = "RedboxNewReleases";
                            if (newPosters.Count > 0)
                            {
                                NetworkSourceLists.createList(filename);
                                NetworkSourceLists.addRangeToList(filename, newPosters);
                            }
                            else
                            {
                                string networkListLocation = Path.Combine(locations.networkSourceListLocation, filename + ".txt");
                                customList networkList = new customList(networkListLocation);
                                newPosters = networkList.getCustomList();
                            }
                            newPosterList.AddRange(newPosters);
                        }
                        catch (Exception e)
                        {
                            LogWriter.WriteLine("Error getting posters from redbox new releases: " + e.Message);
                        }
                    }




                    if (Properties.Settings.Default.getPostersFromCache)
                    {
                        try
                        {
                            // Cached posters skip the NetworkSourceLists step and are checked only
                            // against the blacklist before being added.
                            List<posterListObject> newPosters = nfo_tools.getPosterDisplayListFromCache();
                            foreach (posterListObject pos in newPosters)
                            {
                                if (!blackListedMovies.contains(pos))
                                {
                                    newPosterList.Add(pos);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            LogWriter.WriteLine("Error getting posters list from cache: " + e.Message);
                        }
                    }

                    // Duplicates across sources are removed here, using posterListObject's own
                    // equality, before the rating step deliberately adds copies back.
                    newPosterList = newPosterList.Distinct().ToList();
                    List<posterListObject> userRatingList = new List<posterListObject>();
                    // Each cached, non-blacklisted poster gets Math.Ceiling(userRating) extra
                    // copies, so higher-rated posters are drawn more often. For example, a rating
                    // of 7.2 rounds up to 8, giving 9 entries in total. A rating of 0 or below
                    // adds none. A poster whose cached record throws adds none, because the
                    // exception is swallowed.
                    foreach (posterListObject pos in newPosterList)
                    {
                        if (nfo_tools.isCached(pos.posterid) && !blackListedMovies.contains(pos))
                        {
                            int numtimesToAdd = 0;
                            try
                            {
                                numtimesToAdd = Convert.ToInt32(Math.Ceiling(nfo_tools.getPosterDisplayObjectFromCache(pos.posterid, false).userRating));

                                for (int i = 0; i < numtimesToAdd; i++)
                                {
                                    userRatingList.Add(pos);
                                }
                            }
                            catch { }
                        }
                    }

                    // The copies are appended after the loop, because adding to a List while
                    // enumerating it with foreach throws.
                    newPosterList.AddRange(userRatingList);

                    List<posterListObject> filteredList = new List<posterListObject>();

                    // The timing and the counts below are written only to the console.
                    DateTime start = DateTime.Now;
                    foreach (posterListObject singlePoster in newPosterList)
                    {
                        try
                        {
                            // Blacklisted entries are dropped. A cached poster must also pass
                            // passesFilterCheck against its cached record. An uncached poster has
                            // no record to test and is kept. An entry that throws during these
                            // checks is left out.
                            if (!blackListedMovies.contains(singlePoster))
                            {
                                if (nfo_tools.isCached(singlePoster.posterid))
                                {
                                    if (nfo_tools.passesFilterCheck(nfo_tools.getPosterDisplayObjectFromCache(singlePoster.posterid, false)))
                                    {
                                        filteredList.Add(singlePoster);
                                    }
                                }
                                else
                                {
                                    filteredList.Add(singlePoster);
                                }


                            }
                        }
                        catch { }
                    }

                    DateTime end = DateTime.Now;
                    TimeSpan ts = new TimeSpan(end.Ticks - start.Ticks);
                    Console.WriteLine("It took " + ts.TotalSeconds + " seconds to check the list for blacklist and filtercheck");
                    Console.WriteLine("original list contained " + newPosterList.Count + " items.");
                    
                    Console.WriteLine("filtered list contains " + filteredList.Count + " items.");



                    for (int i = 0; i < filteredList.Count; i++)
                    {
                        try
                        {
                            if (newPosterList[i] == null)
                            {
                                filteredList.RemoveAt(i);
                                i--;
                            }
                        }
                        catch { }
                    }

                    // After shuffling, the list is loaded into a new Stack. The constructor pushes
                    // items in list order, so the last shuffled item is on top and is the first
                    // one popped.
                    nfo_tools.Shuffle<posterListObject>(filteredList);
                    NotViewedPosters = new Stack<posterListObject>(filteredList);

                    // The flag is set only after NotViewedPosters has been replaced.
                    newPosterListDownloaded = true;

                    try
                    {
                        foreach (displayGroup disp in DisplayGroups)
                        {
                            foreach (IMoviePosterView view in disp.views)
                            {
                                view.updateDownloadStatus(false);
                            }
                        }
                    }
                    catch
                    {

                    }


                    LogWriter.WriteLine("New Posters List Ready");




                }
                catch (Exception)
                {
                    // Any error that reaches this catch discards the TMDB client, so the lazy
                    // creation above builds a new one on the next run.
                    tmdb = null;
                }
                // The in-progress flag is cleared after both success and the catch, which allows
                // the next rebuild.
                refreshinprogress = false;
            }


        }

        /// <summary>
        /// Sets runTimer to the upcoming-poster interval before running the now-playing check. The
        /// setting is in seconds and is multiplied by 1000, so 30 becomes 30000.
        /// </summary>
        public async void showNowPlayingTask()
        {
            runTimer.Interval = (double)(Properties.Settings.Default.upcomingPosterInterval * 1000);
            showNowPlaying();
        }

        /// <summary>
        /// While the header shows Now_Playing, polls the playing plugin and pushes its progress to
        /// every view. In any other state, the progress display is hidden and currentPlayerProgress
        /// is reset to an empty record. currentPlayerProgress holds the last reading pushed, and
        /// views are touched only when a new reading differs from it.
        /// </summary>
        public async void getTimeTask()
        {
            try
            {

                if (posterStatus == PosterDisplayHeader.Now_Playing)
                {

                    try
                    {
                        playerProgress playprog = null;

                        // If several plugins report playing, the last one in activePlugins wins,
                        // because each match overwrites playprog. Result blocks until that
                        // plugin's progress task completes.
                        foreach (IMediaPlayerInterface plugin in activePlugins)
                        {
                            if (plugin.getPlaybackStatus() == playbackStatus.playing)
                            {
                                playprog = plugin.getPlayerProgress().Result;
                            }
                        }

                        if (playprog != null)
                        {
                            Console.WriteLine("Now Playing " + playprog.file + " progress: " + playprog.progress);
                        }
                        if (playprog != null && !playprog.equals(currentPlayerProgress))
                        {
                            // A reading with no file name is treated as nothing playing. The views
                            // are hidden once, and the comparison with an empty record stops
                            // repeated hiding on later polls.
                            if (string.IsNullOrWhiteSpace(playprog.file) || string.IsNullOrEmpty(playprog.file))
                            {
                                playerProgress newPlayprog = new playerProgress(0, new DateTime(), new DateTime(), "", "");
                                if (!currentPlayerProgress.equals(newPlayprog))
                                {
                                    try
                                    {
                                        foreach (displayGroup disp in DisplayGroups)
                                        {
                                            foreach (IMoviePosterView view in disp.views)
                                            {
                                                view.updateTimeDelegate(0, "", "", false);

                                            }
                                        }
                                    }
                                    catch
                                    {

                                    }
                                    currentPlayerProgress = new playerProgress(0, new DateTime(), new DateTime(), "", "");
                                }
                            }
                            else
                            {
                                // runTimer is stopped while playback is shown, so the poster
                                // rotation does not replace the now-playing poster.
                                runTimer.Stop();
                                // The display is rebuilt only when the file name is longer than
                                // one character and differs from currentlyplaying. A new title
                                // therefore triggers one full update, and later polls of the same
                                // file only refresh the time.
                                if (playprog.file == null || (playprog.file.Length > 1 && currentlyplaying != playprog.file))
                                {
                                    runTimer.Stop();

                                    // When the media player update reports false, the time thread
                                    // is aborted and runTimer restarted, which hands control back
                                    // to the normal poster rotation.
                                    if (!await UpdateDasplayFromMediaPlayer())
                                    {
                                        if (updateTimeThread != null)
                                        {
                                            try
                                            {
                                                updateTimeThread.Abort();
                                            }
                                            catch
                                            {

                                            }
                                        }
                                        runTimer.Start();
                                    }




                                }
                                // With this setting on, each changed reading turns the display on,
                                // not only the first one.
                                if (Properties.Settings.Default.TurnDisplayOnForNowPlaying)
                                {
                                    MPevents.TurnDisplayOn();
                                }

                                try
                                {

                                    foreach (displayGroup disp in DisplayGroups)
                                    {
                                        foreach (IMoviePosterView view in disp.views)
                                        {
                                            try
                                            {
                                                // Start and finish times are sent only when both
                                                // differ from default(DateTime). They are formatted
                                                // with the current culture's short time pattern,
                                                // such as 8:15 PM; otherwise only the progress value
                                                // is sent. A view that throws still gets a
                                                // progress-only update from the catch.
                                                if (playprog.startTime != null && playprog.startTime != default(DateTime))
                                                {

                                                    if (playprog.finishTime != null && playprog.finishTime != default(DateTime))
                                                    {
                                                        string timeformat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;

                                                        view.updateTimeDelegate(playprog.progress, playprog.startTime.ToString(timeformat), playprog.finishTime.ToString(timeformat), true);
                                                    }
                                                    else
                                                    {
                                                        view.updateTimeDelegate(playprog.progress, "", "", true);
                                                    }

                                                }
                                                else
                                                {
                                                    view.updateTimeDelegate(playprog.progress, "", "", true);
                                                }
                                            }
                                            catch
                                            {
                                                view.updateTimeDelegate(playprog.progress, "", "", true);
                                            }
                                        }
                                    }
                                }
                                catch
                                {

                                }

                                // Storing the reading makes the next poll skip identical progress.
                                currentPlayerProgress = playprog;


                                // Thread.Sleep blocks the thread running this method for one
                                // second after each changed reading.
                                Thread.Sleep(1000);

                            }
                        }

                    }
                    catch (Exception e)
                    {
                        LogWriter.WriteLine("Something happened updating time from plugin: " + e.Message);

                    }
                }
                else
                {
                    // Outside Now_Playing, the views are hidden on every call, unlike the guarded
                    // resets elsewhere in this method.
                    try
                    {
                        foreach (displayGroup disp in DisplayGroups)
                        {
                            foreach (IMoviePosterView view in disp.views)
                            {
                                view.updateTimeDelegate(0, "", "", false);

                            }
                        }
                    }
                    catch
                    {

                    }
                    currentPlayerProgress = new playerProgress(0, new DateTime(), new DateTime(), "", "");
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteLine("Error in getTime - " + e.Message);
                playerProgress p = new playerProgress(0, new DateTime(), new DateTime(), "", "");
                // After an error, the views are hidden only if something was showing, judged by
                // comparing against an empty progress record.
                if (!currentPlayerProgress.equals(p))
                {
                    try
                    {
                        foreach (displayGroup disp in DisplayGroups)
                        {
                            foreach (IMoviePosterView view in disp.views)
                            {
                                view.updateTimeDelegate(0, "", "", false);

                            }
                        }
                    }
                    catch
                    {

                    }
                    currentPlayerProgress = new playerProgress(0, new DateTime(), new DateTime(), "", "");
                }
            }

        }





        #endregion

    }
}
