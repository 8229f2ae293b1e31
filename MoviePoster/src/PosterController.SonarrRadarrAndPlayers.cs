/*
 * Builds poster lists from the TV and movie library sources, and rebuilds the shared display
 * object from what the active media-player plugins report as playing. Each list method raises the
 * getting and ready events around a single fetch and copies its items, skipping repeats.
 * UpdateDasplayFromMediaPlayer stops the trailer thread and replaces the display field. For each
 * plugin that is not stopped and reports a file other than the one last shown, it fills the
 * display from the local cache, from a lookup by IMDb id, or from the player's own artwork and
 * metadata, then passes it to updateDisplayFromPlugin. The currentlyplaying field carries the last
 * shown filename between calls, and after each plugin the call waits for the views to report that
 * their update is complete.
 */
namespace MoviePoster
{
    using System;
    using System.Collections.Generic;
    using System.Timers;
    using System.Windows;
    using MediaPlayerInterface;
    using MediaPlayerInterface.MediaPlayerInterface;
    using MoviePosterCommon;
    using PosterUtilities;
    using WatTmdb;
    using RadarrSharp;
    using SonarrSharp;
    using SonarrSharp.Models;

    /// <summary>
    ///     Poster Controller Class
    /// </summary>
    public partial class PosterController
    {

        #region Properties

        /// <summary>
        /// Gets the Sonarr posters.
        /// </summary>
        /// <returns>
        /// The Sonarr posters.
        /// </returns>
        public async System.Threading.Tasks.Task<List<posterListObject>> GetSonarrPosters(bool cache)
        {
            // There is no await, so the method runs synchronously on the caller's thread and
            // returns a task that has already completed. The cache flag goes straight to
            // getSonarrTVList.
            List<posterListObject> returnPosterList;
            returnPosterList = new List<posterListObject>();
            try
            {
                // Listeners get the getting event before the fetch and the ready event after it;
                // if the fetch throws, the ready event is never raised.
                OnGettingNewPosters(new EventArgs());
                LogWriter.WriteLine("Getting New Poster List From Sonarr");
                List<posterListObject> SonarrPosters = getSonarrTVList(cache);
                foreach (posterListObject o in SonarrPosters)
                {
                    // Contains uses posterListObject's Equals. Unless that type overrides it, only
                    // a repeat of the same instance is skipped.
                    if (!(returnPosterList.Contains(o)))
                    {
                        returnPosterList.Add(o);
                    }
                }
                OnNewPostersReady(new EventArgs());
                LogWriter.WriteLine("New Posters List from Sonarr Ready");
            }
            catch (Exception e)
            {
                // On any exception the tmdb field is cleared and the list is returned as built so
                // far, which is empty when the fetch itself threw. Nothing is logged.
                tmdb = null;
            }
            return returnPosterList;
        }

        /// <summary>
        /// Gets the Radarr posters.
        /// </summary>
        /// <returns>
        /// The Radarr posters.
        /// </returns>
        public async System.Threading.Tasks.Task<List<posterListObject>> GetRadarrPosters(bool cache)
        {
            List<posterListObject> returnPosterList;
            returnPosterList = new List<posterListObject>();
            try
            {
                OnGettingNewPosters(new EventArgs());
                LogWriter.WriteLine("Getting New Poster List From Radarr");
                // Same flow as the TV method but fed by getRadarrMovieList. Both raise the same
                // event pair, so a listener cannot tell which source raised them.
                List<posterListObject> RadarrPosters = getRadarrMovieList(cache);
                foreach (posterListObject o in RadarrPosters)
                {
                    if (!(returnPosterList.Contains(o)))
                    {
                        returnPosterList.Add(o);
                    }
                }
                OnNewPostersReady(new EventArgs());
                LogWriter.WriteLine("New Posters List from Radarr Ready");
            }
            catch (Exception e)
            {
                tmdb = null;
            }
            return returnPosterList;
        }

        /// <summary>
        /// Returns true when at least one plugin's item was handed to updateDisplayFromPlugin. It
        /// stays false when every plugin is stopped, is still on the file already shown, or failed
        /// first.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> UpdateDasplayFromMediaPlayer()
        {
            bool success = false;
            if (autoPlayTrailerThread != null)
            {
                try
                {
                    // Any exception from stopping the trailer thread is swallowed so the update
                    // goes on.
                    autoPlayTrailerThread.Abort();
                }
                catch
                {
                }
            }

            // The display is replaced before any plugin is asked, so when no plugin has anything
            // new, the field is left as this empty object.
            display = new PosterDisplayObject();

            // Each plugin may replace this.display, so with two plugins playing different files,
            // the later one is what remains.
            foreach (MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface i in this.activePlugins)
            {
                try
                {

                    playbackStatus currentPlayBackStatus = i.getPlaybackStatus();
                    PosterDisplayObject currentlyPlaying = i.getNowPlaying();
                    


                    // Rebuilds only for a non-stopped status with a filename that differs from the
                    // one last shown, so a file already on screen is skipped on the next call.
                    if (currentPlayBackStatus != MediaPlayerInterface.playbackStatus.stopped && this.currentlyplaying != currentlyPlaying.filename)
                    {
                        MediaArtwork playerArtwork = i.getNowPlayingArtwork();

                        // Freezing the bitmaps makes them read-only WPF objects that can be used
                        // from threads other than the one that created them.
                        currentlyPlaying.poster = ImageGetter.GetBitmapFromImage(playerArtwork.posterImage);
                        currentlyPlaying.poster.Freeze();

                        currentlyPlaying.fanartImage = ImageGetter.GetBitmapFromImage(playerArtwork.fanartImage);
                        currentlyPlaying.fanartImage.Freeze();

                        // Recorded before the lookups below, so a file whose lookup fails still
                        // counts as shown and is not retried while it keeps playing.
                        this.currentlyplaying = currentlyPlaying.filename;



                        //check if its cached....
                        if (!String.IsNullOrWhiteSpace(currentlyPlaying.imdbid) && nfo_tools.isCached(currentlyPlaying.imdbid))
                        {
                            // A non-blank id with a cache entry loads the saved display object and
                            // refreshes its rating info and artwork. Apart from the fields set
                            // after this branch, no player metadata is copied.
                            this.display = nfo_tools.getPosterDisplayObjectFromCache(currentlyPlaying.imdbid, true, null);
                            this.display.updateRottenTomatoesInfo();
                            this.updatePDOart(this.display);
                        }

                        else
                        {



                            try
                            {
                                // An id longer than three characters is looked up by IMDb id. A
                                // null or shorter id builds the display from the player's own
                                // data.
                                if (currentlyPlaying.imdbid != null && currentlyPlaying.imdbid.Length > 3)
                                {
                                    this.display = getPosterDisplayObjectByIMDB(currentlyPlaying.imdbid);
                                }
                                else
                                {

                                    // Artwork is saved under names built from the MD5 hash of the
                                    // filename, so hash H gives H_poster.jpg and H_fanart.jpg and
                                    // the same file always maps to the same names. Save failures
                                    // are ignored.
                                    String thumb = nfo_tools.CalculateMD5Hash(currentlyPlaying.filename) + "_poster.jpg";
                                    try
                                    {

                                        if (currentlyPlaying.poster != null)
                                        {
                                            nfo_tools.saveWebPoster(currentlyPlaying.poster, thumb);
                                        }
                                    }
                                    catch { }
                                    String background = nfo_tools.CalculateMD5Hash(currentlyPlaying.filename) + "_fanart.jpg";
                                    try
                                    {

                                        if (currentlyPlaying.fanartImage != null)
                                        {
                                            nfo_tools.saveWebPoster(currentlyPlaying.fanartImage, background);
                                        }
                                    }
                                    catch { }
                                    // The temp/ paths are set whether or not the matching image
                                    // was saved.
                                    this.display.background = "temp/" + background;
                                    this.display.thumbnail = "temp/" + thumb;
                                    this.display.fanartImage = currentlyPlaying.fanartImage;
                                    this.display.poster = currentlyPlaying.poster;


                                    this.display.studio = currentlyPlaying.studio;

                                    this.display.tagline = currentlyPlaying.tagline;

                                }

                                // Whichever source was used, missing artwork is filled from the
                                // player and the title and technical fields come from the player.
                                // A null MPAA rating becomes an empty string.
                                if (this.display.fanartImage == null)
                                {
                                    this.display.fanartImage = currentlyPlaying.fanartImage;
                                }

                                this.display.title = currentlyPlaying.title;

                                if (this.display.poster == null)
                                {
                                    this.display.poster = currentlyPlaying.poster;
                                }
                                this.display.audioChanels = currentlyPlaying.audioChanels;
                                this.display.audioCodec = currentlyPlaying.audioCodec;
                                this.display.aspectRatio = currentlyPlaying.aspectRatio;
                                this.display.filename = currentlyPlaying.filename;
                                this.display.resolution = currentlyPlaying.resolution;
                                this.display.mpaaRating = currentlyPlaying.mpaaRating == null ? "" : currentlyPlaying.mpaaRating;
                                this.display.TmdbVoteAverage = currentlyPlaying.TmdbVoteAverage;
                                this.display.TmdbVoteCount = currentlyPlaying.TmdbVoteCount;

                            }
                            catch (Exception e)
                            {
                                // The fallback copies the player's fields onto the display as it
                                // stands. Here the MPAA rating is copied without the empty-string
                                // substitution.
                                LogWriter.WriteLine("Error getting poster info from plugin: " + e.Message);
                                this.display.studio = currentlyPlaying.studio;

                                this.display.tagline = currentlyPlaying.tagline;

                                this.display.poster = currentlyPlaying.poster;


                                this.display.fanartImage = currentlyPlaying.fanartImage;

                                this.display.filename = currentlyPlaying.filename;
                                this.display.title = currentlyPlaying.title;
                                this.display.genre = currentlyPlaying.genre;
                                this.display.imdbid = currentlyPlaying.imdbid;
                                this.display.mpaaRating = currentlyPlaying.mpaaRating;


                                this.display.audioChanels = currentlyPlaying.audioChanels;
                                this.display.audioCodec = currentlyPlaying.audioCodec;
                                this.display.resolution = currentlyPlaying.resolution;
                            }
                        }

                        try
                        {
                            // A null or zero-width poster is replaced by the player's, and missing
                            // fanart falls back to the poster, so a player that has only a poster
                            // shows it in both places.
                            if (this.display.poster == null || this.display.poster.Width == 0)
                            {
                                this.display.poster = currentlyPlaying.poster;
                            }
                            if (this.display.fanartImage == null || this.display.fanartImage.Width == 0)
                            {
                                this.display.fanartImage = this.display.poster;
                            }
                            this.display.resolution = currentlyPlaying.resolution;
                            this.display.aspectRatio = currentlyPlaying.aspectRatio;
                            this.display.audioChanels = currentlyPlaying.audioChanels;
                            this.display.audioCodec = currentlyPlaying.audioCodec;
                            this.display.header = PosterDisplayHeader.movieInProgress;
                            this.display.filename = this.currentlyplaying;
                        }
                        catch { }
                        // Set again outside the try, so the in-progress header applies even if a
                        // step above threw.
                        this.display.header = PosterDisplayHeader.movieInProgress;
                        this.updateDisplayFromPlugin(this.display);

                        success = true;

                    }

                    // This blocks until the views report that their update is complete. Because
                    // each assignment overwrites the last, only the final view visited decides the
                    // outcome; with no views there is nothing to wait for.
                    bool wasUpdated = true;
                    foreach (displayGroup g in DisplayGroups)
                    {
                        foreach (IMoviePosterView m in g.views)
                        {
                            wasUpdated = m.isUpdateComplete();
                        }
                    }
                    // Polls every 100 ms with Thread.Sleep, blocking the calling thread, with no
                    // time limit. This wait runs after every plugin, even one that produced no
                    // update.
                    while (!wasUpdated)
                    {
                        foreach (displayGroup g in DisplayGroups)
                        {
                            foreach (IMoviePosterView m in g.views)
                            {
                                wasUpdated = m.isUpdateComplete();
                            }
                        }



                        System.Threading.Thread.Sleep(100);
                    }



                }
                catch (Exception e)
                {
                    // Failures in plugin calls, artwork conversion or view polling are logged, and
                    // the loop moves on to the next plugin.
                    LogWriter.WriteLine("Error updating display from plugin: " + e.Message);
                }
            }
            return success;
        }
        #endregion
    }
}
