/*
 * Holds the controller's poster-view state and the operations that push a poster record into views
 * or send collection requests to the media player plugins. The one-argument updatePosterView makes
 * the record currentMoviePoster and picks either every display group or the single _view. It also
 * reports the title unless updatingNowPlaying is set. The three-argument overload updates one
 * given view. The collection methods pass currentMoviePoster's posterid to a connected plugin's AV
 * player. The file also declares the event delegate types and the videoType enum.
 */
#define collageFlag
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MoviePosterCommon;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using WatTmdb.V3;
using WindowsFormsApp1;
using System.Runtime.InteropServices;
using TransitionEffects;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Threading;
using Microsoft.Win32;
using MediaPlayerInterface;
using IMediaPlayerInterface = MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface;

namespace MoviePoster
{
    public delegate void postUpdateTime(object sender, playerProgress img);
    public delegate void postUpdateGUIWithPoster(object sender);
    public delegate void postUpdateAiringsToday(object sender, int count);
    public delegate void postUpdateUpcoming(object sender, int count);

    public enum videoType { Movie, Video, Crossroads, Other };




    public partial class PosterController
    {
        /// <summary>
        /// _view is the single view updated when multi-display upcoming posters are off.
        /// </summary>
        IMoviePosterView _view;
        /// <summary>
        /// Set by updatePosterView and by updateTimeFromPlaylist; the collection methods read its
        /// posterid and title.
        /// </summary>
        public MoviePosterCommon.MoviePosterDisplay currentMoviePoster { get; set; }
        public string PageTitle;
        IMoviePosterView _showpageView;
        public IMoviePosterView showpageView
        {
            get { return _showpageView; }

            set
            {
                _showpageView = value;


            }

        }

        /// <summary>
        /// Sends the delete to the first plugin that is connected, not closed and has an AV player,
        /// and returns that player's result. A plugin without a player only enqueues a status
        /// message, and the loop moves on. Exceptions are logged per plugin, and false is returned
        /// if no plugin handled the request.
        /// </summary>
        public async Task<bool> deleteCurrentFromCollections(string listname)
        {
            foreach (IMediaPlayerInterface plugin in activePlugins)
            {
                try
                {
                    if (plugin.getConnectedHostProperties().Result.Length > 1 && plugin.getPlaybackStatus() != playbackStatus.closed)
                    {
                        iPlayer player = plugin.getAVPlayer();

                        if (player != null)
                        {
                            var result = await player.deleteFromCollection(currentMoviePoster.posterid, listname);

                            return result;
                        }
                        else
                        {
                            statusMessage msg = new statusMessage();
                            msg.message = "no plugin player found";
                            statusMessages.Enqueue(msg);
                        }


                    }
                }
                catch (Exception e)
                {
                    LogWriter.WriteLine("Error getting add to Collections from plugins" + "\n\t" + e.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same plugin selection as the delete method, but also reports the outcome as a
        /// status message naming the title and the collection.
        /// </summary>
        public async Task<bool> addCurrentMovieToCollection(string collectionName)
        {
            foreach (IMediaPlayerInterface plugin in activePlugins)
            {
                try
                {
                    if (plugin.getConnectedHostProperties().Result.Length > 1 && plugin.getPlaybackStatus() != playbackStatus.closed)
                    {
                        iPlayer player = plugin.getAVPlayer();

                        if (player != null)
                        {
                            bool result = await player.addToCollection(currentMoviePoster.posterid, collectionName);
                            statusMessage msg = new statusMessage();
                            if (result)
                                msg.message = "Added " + currentMoviePoster.title + " to " + collectionName;
                            else
                                msg.message = "Failed to add " + currentMoviePoster.title + " to " + collectionName;
                            statusMessages.Enqueue(msg);
                            return result;
                        }
                        else
                        {
                            statusMessage msg = new statusMessage();
                            msg.message = "no plugin player found";
                            statusMessages.Enqueue(msg);
                        }


                    }
                }
                catch (Exception e)
                {
                    LogWriter.WriteLine("Error getting add to Collections from plugins" + "\n\t" + e.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike add and delete, this does not check playback status and does not stop at a match,
        /// so the names come from the last connected plugin that has a player. It returns null when
        /// no plugin qualifies. Nothing is awaited, so the method completes synchronously.
        /// </summary>
        public async Task<string[]> getCollections()
        {

            string[] collectionNames = null;

            foreach (IMediaPlayerInterface plugin in activePlugins)
            {
                try
                {
                    if (plugin.getConnectedHostProperties().Result.Length > 1)
                    {
                        iPlayer player = plugin.getAVPlayer();

                        if (player != null)
                        {
                            collectionNames = player.getCollections();
                        }
                        else
                        {
                            statusMessage msg = new statusMessage();
                            msg.message = "no plugin player found";
                            statusMessages.Enqueue(msg);
                        }


                    }
                }
                catch (Exception e)
                {
                    LogWriter.WriteLine("Error getting library from plugin" + "\n\t" + e.Message);
                }
            }


            return collectionNames;
        }

        [DllImport("gdi32.dll")]
        static extern bool DeleteObject(IntPtr hObject);
        /// <summary>
        /// Converts a GDI+ bitmap to a WPF image by encoding it as BMP into memory and decoding it
        /// from there.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage convertToBitmapImage(System.Drawing.Bitmap src)
        {

            MemoryStream ms = new MemoryStream();
            ((System.Drawing.Bitmap)src).Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
            System.Windows.Media.Imaging.BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
            image.BeginInit();
            // Save leaves the stream at its end, so it is rewound before the image reads it.
            ms.Seek(0, System.IO.SeekOrigin.Begin);
            image.StreamSource = ms;
            image.EndInit();

            // freeze
            image.Freeze();

            // The frozen image is read-only and can be used from threads other than the one that
            // created it.
            return image;

        }

        /// <summary>
        /// In multi-display mode with upcoming posters enabled, every view in every group is
        /// updated; otherwise only _view is.
        /// </summary>
        public void updatePosterView(MoviePosterDisplay display)
        {

            currentMoviePoster = display;

            if (userSettings.multidisplay && userSettings.multidisplayupcomingposters)
            {
                foreach (displayGroup group in DisplayGroups)
                {
                    foreach (IMoviePosterView view in group.views)
                    {
                        UpdateView(display, view);
                    }
                }
            }
            else
            {
                UpdateView(display, _view);
            }
            // During a now-playing update the status message and now-showing update are skipped.
            // Otherwise the message is the title plus the year, e.g. a 1979 release gives Title
            // (1979).
            if (!updatingNowPlaying)
            {
                statusMessage msg = new statusMessage();
                msg.message = display.title + " (" + display.release_date.Year.ToString() + ")";
                statusMessages.Enqueue(msg);


                if (Properties.Settings.Default.updateNowShowing)
                {

                    nfo_tools.updateNowShowing(currentMoviePoster.posterid);
                }
            }




        }

        /// <summary>
        /// Overwrites every field of the view, including technology and userRating, and marks the
        /// media source as downloading. The filter list is copied, so later changes to
        /// display.filter do not reach the view; a null filter would throw from the List
        /// constructor.
        /// </summary>
        void UpdateView(MoviePosterDisplay display, IMoviePosterView view)
        {
            view.movieArt = display.imagePath;

            if (userSettings.showOriginalYear)
            {
                view.movieTitle = display.title + " (" + display.release_date.Year + ")";
            }
            else
            {
                view.movieTitle = display.title;
            }
            view.runLength = display.runningtime;
            view.synopsis = display.overview;
            view.movieRatings = display.userRatings;
            view.movieYear = display.release_date.Year.ToString();
            view.movieActors = display.cast;
            view.technology = display.technology;
            view.userRating = display.userRating;
            view.mediaSource = MediaSourceStatus.downloading;
            view.filter = new List<string>(display.filter);
        }

        /// <summary>
        /// When the title changes and dontClear is false, technology and rating are reset. An
        /// unchanged title leaves them as they were.
        /// </summary>
        public void updatePosterView(MoviePosterDisplay display, IMoviePosterView view, bool dontClear)
        {
            // A null title becomes empty, so the comparison below works and the view never
            // receives null. Unlike UpdateView, this overload leaves mediaSource alone and touches
            // technology and rating only when clearing them.
            if (display.title == null)
            {
                display.title = "";
            }
            if (view.movieTitle != display.title)
            {
                view.movieTitle = display.title;
                if (!dontClear)
                {
                    view.technology = "";
                    view.userRating = 0;
                }
            }

            view.movieArt = display.imagePath;

            view.runLength = display.runningtime;
            view.synopsis = display.overview;
            view.movieRatings = display.userRatings;
            view.movieYear = display.release_date.Year.ToString();
            view.movieActors = display.cast;
            view.filter = new List<string>(display.filter);
        }
    }
}
