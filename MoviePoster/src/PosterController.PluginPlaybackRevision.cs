/*
 * Turns a playing media player plugin's state into the now-playing poster and its progress bar.
 * updateDisplayFromPlugin finds plugins that are playing, records the file in currentlyplaying and
 * queues updatePlayerDelegate on the dispatcher. updatePlayerDelegate loads the cached poster
 * record, tags it with times, source plugin, running time, media kind and a rating or technology
 * label, then passes it to updatePlaybackDisplay with updatingNowPlaying set.
 * updateTimeFromPlaylist works out progress from the current poster's start date and running time
 * instead of asking the plugin.
 */
using System;
using System.IO;
using System.Windows.Threading;
using WatTmdb.V3;
using System.Threading.Tasks;
using MoviePosterCommon;
using MediaPlayerInterface;
using System.Linq;
using EventGhost;
using PosterUtilities;
using System.Globalization;
using IMediaPlayerInterface = MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface;

namespace MoviePoster
{
    public partial class PosterController
    {


        #region timedEvents
        /// <summary>
        /// Returns true when at least one plugin passed the playing test and had its update queued.
        /// The UI work runs later on the dispatcher at Render priority, so true does not mean the
        /// display has already changed.
        /// </summary>
        async Task<bool> updateDisplayFromPlugin()
        {
            playerProgress playprog = null;
            playbackStatus status;

            bool result = false;
            foreach (IMediaPlayerInterface plugin in activePlugins)
            {
                if (plugin != null)
                {

                    status = plugin.getPlaybackStatus();

                    if (status == playbackStatus.playing)
                    {
                        playprog = plugin.getPlayerProgress().Result;
                        System.Console.WriteLine("updating poster content type: " + playprog.currentPosterContentType.ToString());
                        // Music is accepted even at position 0, while other content needs a
                        // non-zero position; for example, a movie reported as playing at position
                        // 0 queues nothing.
                        if (playprog.currentPosterContentType == MoviePosterCommon.posterContentType.music || playprog.position != 0)
                        {
                            currentlyplaying = playprog.file;

                            // Errors inside the UI update are caught and logged so that they cannot crash
                            // the dispatcher.
                            BeginInvoke(new Action(() =>
                            { try { updatePlayerDelegate(playprog, plugin); } catch (Exception e) { updatingNowPlaying = false; LogWriter.WriteLine("Something happened updating display from plugin: \n\t" + e.Message); } }),
                                DispatcherPriority.Render, null);
                            result = true;
                        }
                    }

                    
                }
            }



            return result;
        }

        /// <summary>
        /// Runs on the dispatcher. The display record comes from the cache keyed by the playing
        /// file, and automatic download is allowed unless disableAutoDownloadPosters is set.
        /// </summary>
        void updatePlayerDelegate(playerProgress playprog, IMediaPlayerInterface plugin)
        {
            if (MPevents.isSystemRunning() && Properties.Settings.Default.TurnDisplayOnForNowPlaying)
            {
                MPevents.TurnDisplayOn();
            }

            if (playprog != null)
            {

                DateTime start;
                DateTime finish;

                start = playprog.startTime;
                finish = playprog.finishTime;

                MoviePosterCommon.MoviePosterDisplay display = nfo_tools.getPosterDisplayObjectFromCache(playprog.file, !Properties.Settings.Default.disableAutoDownloadPosters, statusMessages);
                 
                display.startDate = start;
                display.finishDate = finish;
                display.playerOrigin = plugin.getSettings().pluginName;
                display.runningtime = playprog.runningTime.TotalMinutes;

                // The kind flag comes from media_type, not from the currentPosterContentType
                // checked when the update was queued. playon sets no flag, and channel is marked
                // as a game.
                switch (playprog.media_type)
                {
                    case posterContentType.tvshow:
                    display.isShow = true;
                    break;
                    case posterContentType.movie:
                    display.isMovie = true;
                    break;
                    case posterContentType.episode:
                    display.isEpisode = true;

                    break;
                    case posterContentType.wtw:
                    display.isWtw = true;
                    break;
                    case posterContentType.music:
                    display.isSong = true;
                    break;
                    case posterContentType.video:
                    display.isVideo = true;
                    break;
                    case posterContentType.playon:
                    break;
                    case posterContentType.trailer:
                    display.isTrailer = true;
                    break;
                    case posterContentType.channel:
                    display.isGame = true;
                    break;

                }
                // A rating is applied only when IMDBResults holds this IMDB id; otherwise
                // userRating and technology keep what the cache supplied. With a rating, the label
                // uses the player's reported technology when diplayCurrentTech is on and one is
                // present. Failing that, it shows rating text such as 7.8 (IMDB) when
                // diplayUserRatings is on, and an empty string otherwise.
                if (IMDBRating.IMDBResults.Contains(display.imdbid))
                {
                    display.userRating = IMDBRating.IMDBResults[display.imdbid];
                    if (playprog.movieMetadata != null)
                    {
                        if (playprog.movieMetadata.technology != MoviePosterCommon.movieTechnology.noTechnology && Properties.Settings.Default.diplayCurrentTech)
                        {
                            display.technology = playprog.movieMetadata.technology.ToString();
                        }
                        else
                        {

                            if (Properties.Settings.Default.diplayUserRatings)
                            {
                                display.technology = display.userRating + " (IMDB)";
                            }
                            else
                            {
                                display.technology = "";
                            }
                        }
                    }
                    else
                    {
                        if (Properties.Settings.Default.diplayUserRatings)
                        {
                            display.technology = display.userRating + " (IMDB)";
                        }
                        else
                        {
                            display.technology = "";
                        }
                    }
                }


                // With auto-download off, a path to a file that is not on disk is cleared, so the
                // view receives null instead of a missing image.
                if (Properties.Settings.Default.disableAutoDownloadPosters) { if (display.imagePath != null) { if (!File.Exists(display.imagePath)) { display.imagePath = null; } } }



                // The flag makes updatePosterView skip its status message and now-showing update
                // during this call. If the call throws, the catch in updateDisplayFromPlugin
                // clears the flag instead.
                updatingNowPlaying = true;


                updatePlaybackDisplay(display, plugin, playprog);
                updatingNowPlaying = false;

            }



        }

        /// <summary>
        /// While the player is not closed, updates the progress bar from the current poster's own
        /// start date and running time. Every path returns false.
        /// </summary>
        public async Task<bool> updateTimeFromPlaylist()
        {

            IMediaPlayerInterface player = await getPlaybackMediaPlayer();
            playbackStatus status = player.getPlaybackStatus();
            currentMoviePoster = player.getCurrentPoster();


            if (currentMoviePoster != null)
            {
                if (status != playbackStatus.closed)
                {
                    // Progress is refreshed on one-second ticks; the assignment is skipped when
                    // the interval is already 1000.
                    if (runTimer.Interval != (double)1000)
                    {
                        runTimer.Interval = (double)1000;
                    }


                    try
                    {
                        TimeSpan span = DateTime.Now - currentMoviePoster.startDate;
                        double d = 0;
                        // With no time elapsed, d stays 0 and the progress is 0.
                        if (span.TotalMinutes > 0)
                        {
                            // d is the running time divided by the elapsed minutes, so progress =
                            // 100 / d = 100 × elapsed / running time. A 120-minute title 30
                            // minutes in gives d = 4 and progress 25. The value is not clamped:
                            // 150 minutes in gives 125. A running time of 0 leaves d at 0, so
                            // progress is 0.
                            d = currentMoviePoster.runningtime / span.TotalMinutes;
                        }

                        playerProgress pprog = new playerProgress();
                        // ToLocalTime treats a DateTime of Unspecified kind as UTC when
                        // converting.
                        pprog.startTime = (currentMoviePoster.startDate.ToLocalTime());
                        pprog.finishTime = (currentMoviePoster.finishDate.ToLocalTime());
                        pprog.progress = d > 0 ? ((100 / d)) : 0;
                        pprog.file = currentMoviePoster.posterid;



                        foreach (displayGroup group in DisplayGroups)
                        {
                            foreach (IMoviePosterView display in group.views)
                            {
                                if (pprog.startTime != null && pprog.startTime != default(DateTime))
                                {

                                    if (pprog.finishTime != null && pprog.finishTime != default(DateTime))
                                    {
                                        string timeformat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;

                                        display.updateTimeDelegate(pprog.progress, pprog.startTime.ToString(timeformat), pprog.finishTime.ToString(timeformat), true);
                                    }
                                    else
                                    {
                                        display.updateTimeDelegate(pprog.progress, "", "", true);
                                    }
                                }
                                else
                                {
                                    display.updateTimeDelegate(pprog.progress, "", "", true);
                                }
                            }
                        }

                        return false;
                    }
                    catch (Exception e)
                    {
                        LogWriter.WriteLine("Something happened updating time from plugin: \n\t" + e.Message);
                    }



                }
                else
                {
                    // A closed player, or no current poster in the branch below, hides the time on
                    // every view and resets currentPlayerProgress.
                    foreach (displayGroup group in DisplayGroups)
                    {
                        foreach (IMoviePosterView display in group.views)
                        {
                            display.updateTimeDelegate(0, "", "", false);

                        }
                    }

                    currentPlayerProgress = new playerProgress(0, new DateTime(), new DateTime(), "", "");
                }
            }
            else
            {
                foreach (displayGroup group in DisplayGroups)
                {
                    foreach (IMoviePosterView display in group.views)
                    {
                        display.updateTimeDelegate(0, "", "", false);

                    }
                }

                currentPlayerProgress = new playerProgress(0, new DateTime(), new DateTime(), "", "");
            }
            return false;

        }
        #endregion




    }
}
