/*
 * Picks the next poster, resolves it to a PosterDisplayObject and hands it to the display views,
 * and also builds poster and fanart art for a title from its cached files. getMovieFromTMDB takes
 * an id from NotViewedPosters, a custom list or the local cache, and resolves it through
 * getPosterDisplayObjectByIMDB, which prefers the cache over a TMDB lookup. updateDisplayFromTMDB
 * moves forward or back through the ViewedPosters and NotViewedPosters stacks, skips blacklisted
 * or thumbnail-less titles, caches new ones and pushes them to the views. It then starts
 * autoPlayTrailer on a new thread and restarts runTimer. These methods share previewUrl, display,
 * posterStatus and postersSinceTrailer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using Awesomium.Windows.Controls;
using MoviePosterCommon;
using WatTmdb.V3;
using System.Threading;
using System.Drawing.Imaging;
using System.Collections;
using Microsoft.WindowsAPICodePack.Shell;
using Xceed.Wpf.Toolkit;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace MoviePoster
{
    public partial class PosterController
    {
        /// <summary>
        /// Uncached ids starting with "tt" (any case) are fetched as movies, and uncached all-digit
        /// ids are fetched as TV shows by numeric id. Any other uncached id returns the empty
        /// object created below, so callers must check its imdbid.
        /// </summary>
        private PosterDisplayObject getPosterDisplayObjectByIMDB(string imdbid)
        {
            LogWriter.WriteLine("Getting posterDisplayObject by IMDB: " + imdbid);
            PosterDisplayObject r = new PosterDisplayObject();
            if (PosterUtilities.nfo_tools.isCached(imdbid))
            {
                LogWriter.WriteLine(imdbid + " is in the cache, loading from cache.");
                // Cleared first so that if the cache load throws, the previous title's trailer
                // does not remain as the preview.
                previewUrl = null;
                r = PosterUtilities.nfo_tools.getPosterDisplayObjectFromCache(imdbid, true, statusMessages);
                this.previewUrl = r.trailerURL;
            }
            else
            {
                if (imdbid.ToLower().StartsWith("tt"))
                {
                    LogWriter.WriteLine(imdbid + " is NOT in the cache, loading from themoviedb.org.");
                    // The movie record is fetched in the configured language, and the poster image
                    // is then downloaded separately from the record's thumbnail path.
                    r = new PosterDisplayObject(tmdb.GetMovieByIMDB(imdbid, ""), Properties.Settings.Default.language);
                    r.poster = ImageGetter.getThumbnailFromTMDB(r.thumbnail, Properties.Settings.Default.language);
                    // Extra art is optional. If the fanart lookup or image download fails, any
                    // fields not yet assigned keep their earlier values and the movie is still
                    // returned.
                    try
                    {
                        ExtraArtObject extraArt = ImageGetter.getExtraMovieArt(r.imdbid, APIKeys.fanartTVkey, Properties.Settings.Default.language);
                        r.background = extraArt.backgroundImage;
                        r.banner = extraArt.bannerImage;
                        r.logo = extraArt.logo;
                        r.fanartImage = ImageGetter.getImageFromUrl(r.background);
                    }
                    catch
                    {
                    }
                }    
                else if(!imdbid.ToLower().StartsWith("gb") && imdbid.All(char.IsDigit))
                {
                    //right now just check if tv show is all numbers (sonarr)
                    LogWriter.WriteLine(imdbid + " is NOT in the cache, loading from themoviedb.org.");
                    // Convert.ToInt32 parses the whole id, so an all-digit id beyond the int range
                    // throws OverflowException out of this method.
                    r = new PosterDisplayObject(tmdb.GetTVInfo(Convert.ToInt32(imdbid), Properties.Settings.Default.language));
                    r.poster = ImageGetter.getThumbnailFromTMDB(r.thumbnail, Properties.Settings.Default.language);
                }
                // Set on both the cache path and the fetch path, so the preview always follows the
                // object being returned.
                this.previewUrl = r.trailerURL;
            }
            LogWriter.WriteLine("Loaded PosterDisplayObject for " + r.imdbid + " - " + r.title);
            return r;
        }

        /// <summary>
        /// Returns the next title to show, or an empty PosterDisplayObject when no source applies.
        /// It also restarts background list building when the unviewed stack runs low.
        /// </summary>
        private PosterDisplayObject getMovieFromTMDB()
        {
            // Every view in every group shows its loading state during selection. Failures are
            // ignored so that a broken view cannot stop selection.
            try
            {
                foreach (displayGroup d in DisplayGroups)
                {
                    foreach (IMoviePosterView v in d.views)
                    {
                        v.updateLoadingStatus(true);
                    }
                }
            }
            catch
            {

            }

            previewUrl = null;
            PosterDisplayObject result = new PosterDisplayObject();
            // The downloaded list is used only once newPosterListDownloaded is set and entries
            // remain; otherwise selection falls back to the custom list or the cache.
            if (newPosterListDownloaded && NotViewedPosters.Count > 0)
            {
                posterListObject movie = NotViewedPosters.Pop();
                result = getPosterDisplayObjectByIMDB(movie.posterid);
                // An imdbid that is null or shorter than 3 characters counts as incomplete, such
                // as the empty object an unrecognised id produces. The next entry is popped, and
                // when the stack runs out the incomplete result is returned as is.
                while (result.imdbid == null || result.imdbid.Length < 3)
                {
                    LogWriter.WriteLine("Retrieved movie from list with incomplete data: ");
                    if (newPosterListDownloaded && NotViewedPosters.Count > 0)
                    {
                        movie = NotViewedPosters.Pop();
                        result = getPosterDisplayObjectByIMDB(movie.posterid);
                    }
                    else
                    {
                        break;
                    }
                }

                // Titles failing the rating or genre filter are skipped while entries remain. If
                // the stack empties, the last failing title is returned anyway. The refill check
                // sits inside the loop because skipping drains the stack faster than normal.
                while (!PosterUtilities.nfo_tools.passesFilterCheck(result) && (newPosterListDownloaded && NotViewedPosters.Count > 0))
                {
                    LogWriter.WriteLine("Retrieved movie with non allowed rating: " + result.mpaaRating + " or genre: " + result.genre);
                    movie = NotViewedPosters.Pop();
                    result = getPosterDisplayObjectByIMDB(movie.posterid);
                    //check for new list are we running low
                    if (NotViewedPosters.Count <= minMovieCount)
                    {
                        // A refresh starts only when createMovieListThread has stopped, so this
                        // path never launches a second list build while one runs.
                        if (createMovieListThread.ThreadState == System.Threading.ThreadState.Stopped)
                        {
                            startRefreshDisplayObjectThread();
                        }
                    }
                }

                // Low-water check after selection. With minMovieCount 5 and 5 entries left, a
                // refresh starts; if the downloaded flag is no longer set, a refresh starts
                // regardless of the count.
                if (newPosterListDownloaded)
                {
                    if (NotViewedPosters.Count <= minMovieCount)
                    {
                        if (createMovieListThread.ThreadState == System.Threading.ThreadState.Stopped)
                        {
                            startRefreshDisplayObjectThread();
                        }
                    }
                }
                else
                {
                    if (createMovieListThread.ThreadState == System.Threading.ThreadState.Stopped)
                    {
                        startRefreshDisplayObjectThread();
                    }
                }
            }
            else
            {
                // A custom list entry is chosen uniformly at random and loaded straight from the
                // cache, bypassing TMDB and the rating or genre filter.
                if (Properties.Settings.Default.useCustomList)
                {
                    List<posterListObject> theList = custom.getCustomList();
                    var rand = new Random();
                    var randomPosition = rand.Next(theList.Count);
                    result = PosterUtilities.nfo_tools.getPosterDisplayObjectFromCache(theList.ElementAt(randomPosition).posterid, true, null);
                }
                else
                {
                    // With neither the custom list nor cache posters enabled, result stays the new
                    // empty object.
                    if (Properties.Settings.Default.getPostersFromCache)
                    {
                        if (cachedMovies != null && cachedMovies.Count > 0)
                        {
                            posterListObject movie = cachedMovies.Pop();
                            result = getPosterDisplayObjectByIMDB(movie.posterid);
                        }
                        else
                        {
                            // When the cached list is empty, a refill starts unless one is already
                            // downloading. Meanwhile a random cached poster whose id is not
                            // blacklisted is used, so the display never waits for the refill.
                            if (!cachedListDownloading)
                            {
                                startRefreshDisplayObjectFromCacheThread();
                            }
                            List<String> bannedMovies = new List<string>();
                            foreach (posterListObject s in blackListedMovies.getCustomList())
                            {
                                bannedMovies.Add(s.posterid);
                            }
                            result = PosterUtilities.nfo_tools.getPosterDisplayObjectFromCache(bannedMovies);
                        }
                        LogWriter.WriteLine("themoviedb.org is unavailable or new poster not yet downloaded, loading random from cache.");
                    }
                }
            }

            // Loading state is cleared on all views whichever source was used.
            try
            {
                foreach (displayGroup d in DisplayGroups)
                {
                    foreach (IMoviePosterView v in d.views)
                    {
                        v.updateLoadingStatus(false);
                    }
                }
            }
            catch
            {

            }

            return result;
        }

        /// <summary>
        /// Returns true when a title passed the blacklist and thumbnail checks and was handed on,
        /// false when it was skipped. next selects a new title; false steps back to the previous
        /// one. displaygroupname limits which views get the loading flag and the poster, but the
        /// loading flag is cleared on every view at the end.
        /// </summary>
        private bool updateDisplayFromTMDB(string displaygroupname, bool next)
        {
            // Stops the previous title's pending autoplay so its trailer cannot start over the new
            // poster. Exceptions, such as the thread field not yet being set, are swallowed.
            try { autoPlayTrailerThread.Abort(); }
            catch { }

            foreach (displayGroup d in DisplayGroups)
            {
                if (d.name == displaygroupname)
                {
                    foreach (IMoviePosterView v in d.views)
                    {
                        v.updateLoadingStatus(true);
                    }
                }
            }

            bool returnbool = false;
            display = new PosterDisplayObject();
            // Moves forward on request, or when there is no history to step back into.
            if (next || ViewedPosters.Count == 0)
            {
                display = getMovieFromTMDB();
                // Trims history to the newest five entries. Stack.ToArray lists top first, so
                // Take(5) keeps the newest, and Reverse makes the constructor push the oldest
                // first. For example, 6,5,4,3,2,1 (top first) becomes 6,5,4,3,2 with 6 still on
                // top.
                if (ViewedPosters.Count > 5)
                {
                    try
                    {
                        LogWriter.WriteLine("VIEWED POSTERS has more than 5 items. ");
                        ViewedPosters = new Stack<posterListObject>(ViewedPosters.ToArray().Take(5).Reverse());
                    }
                    catch(Exception e)
                    {
                        LogWriter.WriteLine("Eror in viewed list trim: " + e.Message);
                    }
                }
                // Pushed even if the title is skipped below, with its other fields left empty.
                ViewedPosters.Push(new posterListObject(display.imdbid, display.title, "", "", "",null));
            }
            else
            {
                // The current title is popped and returned to NotViewedPosters so it comes up
                // again on the next forward step. The previous title is peeked, not popped,
                // because it stays in history while shown. With a single entry, Peek throws and
                // display stays the empty object.
                try
                {
                    posterListObject oldDisplay = ViewedPosters.Pop();
                    NotViewedPosters.Push(oldDisplay);
                    oldDisplay = ViewedPosters.Peek();
                    display = getPosterDisplayObjectByIMDB(oldDisplay.posterid);
                    if (oldDisplay.source.ToLower() == "sonarr")
                    {
                        display.userHeader = PosterDisplayHeader.SonarrOnDeckGrid;
                    }
                }
                catch
                {
                }
            }
            // Blacklist is checked first, then the missing thumbnail. Both give false but still
            // fall through to the trailer thread and timer restart below.
            if (blackListedMovies.contains(display.imdbid))
            {
                LogWriter.WriteLine(display.imdbid + " - " + display.title + " blacklisted, skipping.");
                returnbool = false;
            }
            else if (display.thumbnail == null)
            {
                LogWriter.WriteLine(display.imdbid + " - " + display.title + " had no thumbnail, skipping.");
                returnbool = false;
            }
            else
            {
                // A TMDB client plus an uncached id means a fresh download; every other case shows
                // the title from the cache.
                if (tmdb != null && !PosterUtilities.nfo_tools.isCached(display.imdbid))
                {
                    //download from tmdb and add to the cache
                    LogWriter.WriteLine("Updating display From themoviedb.org");
                    display.poster = ImageGetter.getThumbnailFromTMDB(display.thumbnail, Properties.Settings.Default.language);

                    if (!PosterUtilities.nfo_tools.isCached(display.imdbid) && Properties.Settings.Default.saveToCache)
                    {
                        // The folder name imdbid-title matches the imdbid-* pattern that
                        // updatePDOart searches.
                        string moviePath = Path.Combine(locations.movieCacheLocation, display.imdbid + "-" + PosterUtilities.nfo_tools.MakeValidFileName(display.title));
                        PosterUtilities.nfo_tools.cacheMovie(statusMessages, display, moviePath, Properties.Settings.Default.language);
                        //add trailer to downloads
                        addToTrailerDownloads(display);
                    }

                    // A frozen WPF bitmap is immutable and can be read from threads other than the
                    // one that created it, such as the views' dispatchers.
                    display.poster.Freeze();
                    // While posterStatus is MovNowPlaying, the title is still downloaded and
                    // cached but not shown, and the method still returns true.
                    if (posterStatus != PosterDisplayHeader.MovNowPlaying)
                    {
                        currentPosterImdb = display.imdbid;
                        LogWriter.WriteLine("Coming Soon: " + display.title);
                        try
                        {
                            string movieFolder = Path.Combine(locations.movieCacheLocation, display.imdbid + "-" + PosterUtilities.nfo_tools.MakeValidFileName(display.title));
                            // Failures here, such as the folder not existing when saveToCache is
                            // off, are ignored so the poster still displays.
                            PosterUtilities.nfo_tools.cacheRatingInfo(display, Path.Combine(movieFolder, display.imdbid + ".nfo"));
                        }
                        catch
                        {

                        }
                        display.applyDefaultFlags(Properties.Settings.Default.defaultResolutionFlag, Properties.Settings.Default.defaultAudioFlag, Properties.Settings.Default.defaultAspectFlag);
                        preparePosterForDisplay(display);
                        foreach (displayGroup d in DisplayGroups)
                        {
                            if (d.name == displaygroupname)
                            {
                                foreach (IMoviePosterView v in d.views)
                                {
                                    // Views receive nothing for a title with a blank imdbid.
                                    if(!String.IsNullOrWhiteSpace(display.imdbid))
                                    {
                                        v.updateTimeDelegate(0, "", "", false);
                                        v.InvokeDisplayUpdate(display, "Update display from themoviedb.org");
                                        LogWriter.WriteLine("Showing poster for '" + display.title + "' on displaygroup: " + d.name);
                                    }

                                }
                            }
                        }
                        posterStatus = PosterDisplayHeader.MovTrailers;
                    }
                }
                else
                {
                    // Cached titles are displayed by updateDisplayFromCache instead of the code
                    // above.
                    updateDisplayFromCache(displaygroupname, display);
                }
                returnbool = true;
            }

            // Any autoplay thread is stopped again before the field is replaced, so only the
            // newest thread is kept.
            try { autoPlayTrailerThread.Abort(); }
            catch { }
            // The lambda reads the display field when the new thread invokes it, not at this line.
            ThreadStart autoPlayTrailerThreadStart = new ThreadStart(() => autoPlayTrailer(display));
            this.autoPlayTrailerThread = new Thread(autoPlayTrailerThreadStart);
            this.autoPlayTrailerThread.Start();

            // The header is set to MovTrailers on every path, including skipped titles.
            posterStatus = PosterDisplayHeader.MovTrailers;
            display.header = posterStatus;
            foreach (displayGroup d in DisplayGroups)
            {
                foreach (IMoviePosterView v in d.views)
                {
                    v.updateLoadingStatus(false);
                }
            }

            // Stop then Start restarts the interval, so the next automatic change comes a full
            // period after this one.
            runTimer.Stop();
            runTimer.Start();
            return returnbool;
        }

        /// <summary>
        /// Runs on its own thread. It polls the views every 100 ms until they report the update
        /// complete, then decides whether to play the trailer. With TrailerFrequency 3, the counter
        /// goes 0, 1, 2 over three posters; on the fourth it is 3, so the trailer plays and the
        /// counter resets. If autoplay is off or there is no playable trailer, the counter stays at
        /// the threshold, so the next eligible title plays.
        /// </summary>
        private void autoPlayTrailer(PosterDisplayObject title)
        {
            try
            {
                bool loading = true;
                foreach (displayGroup d in DisplayGroups)
                {
                    foreach (IMoviePosterView v in d.views)
                    {
                        // Each pass overwrites the flag, so only the last view in the last group
                        // decides whether the wait ends; earlier views' completion is not
                        // combined. With no views there is nothing to wait for.
                        loading = v.isUpdateComplete();
                    }
                }
                while(!loading)
                {
                    foreach (displayGroup d in DisplayGroups)
                    {
                        foreach (IMoviePosterView v in d.views)
                        {
                            loading = v.isUpdateComplete();
                        }
                    }
                    Thread.Sleep(100);
                }
                if (postersSinceTrailer >= Properties.Settings.Default.TrailerFrequency)
                {
                    if (Properties.Settings.Default.AutoPlayTrailers)
                    {
                        // A trailer URL of 7 characters or fewer is treated as no trailer.
                        if (title.trailerURL != null && title.trailerURL.Length > 7)
                        {
                            // A local trailer needs an existing file not ending in ".part", which
                            // marks an incomplete download. A local trailer that fails this check
                            // falls to the else branch, which plays only Online trailers, so
                            // nothing plays and the counter is not reset.
                            if (title.trailerType == PosterDisplayTrailerType.Local && File.Exists(title.trailerURL) && !title.trailerURL.EndsWith(".part"))
                            {
                                postersSinceTrailer = 0;//reset counter

                                LogWriter.WriteLine("Local Trailer will AutoPlay in " + Properties.Settings.Default.AutoPlayDelay + " seconds");
                                // AutoPlayDelay is in seconds. An abort from updateDisplayFromTMDB
                                // during this sleep stops the trailer before showTrailer runs.
                                Thread.Sleep(Properties.Settings.Default.AutoPlayDelay * 1000);
                                LogWriter.WriteLine("Auto Play Local Trailer for " + title.title + " - " + title.filename);
                                // The trailer goes to every view in every group, not only the
                                // group that changed.
                                foreach (displayGroup d in DisplayGroups)
                                {
                                    foreach (IMoviePosterView v in d.views)
                                    {
                                        v.showTrailer(title.trailerURL);
                                    }
                                }
                            }
                            else
                            {
                                if (title.trailerType == PosterDisplayTrailerType.Online)
                                {
                                    postersSinceTrailer = 0;//reset counter

                                    LogWriter.WriteLine("Streaming Trailer will AutoPlay in " + Properties.Settings.Default.AutoPlayDelay + " seconds");
                                    Thread.Sleep(Properties.Settings.Default.AutoPlayDelay * 1000);
                                    LogWriter.WriteLine("Auto Play Streaming Trailer for " + title.title + " - " + title.filename);
                                    foreach (displayGroup d in DisplayGroups)
                                    {
                                        foreach (IMoviePosterView v in d.views)
                                        {
                                            v.showTrailer(title.trailerURL);
                                        }
                                    }
                                }
                            }

                        }


                    }
                }
                else
                {
                    postersSinceTrailer++; //increase counter
                }
            }
            catch(Exception e)
            {
                // Any failure, including a view throwing, only logs and leaves postersSinceTrailer
                // as it was at that point.
                LogWriter.WriteLine("Error in AutoPlayTrailer : " + e.Message);
            }

        }

        /// <summary>
        /// Rebuilds the poster and fanart bitmaps from files in the first cache folder matching
        /// imdbid-*. The poster is scaled to 2:3 (height 1.5 × width) using the image's own width,
        /// or posterWidth when rendering at 4K. For example, a 500-pixel-wide image becomes
        /// 500×750.
        /// </summary>
        private void updatePDOart(PosterDisplayObject title)
        {
            try
            {
                char[] charsToTrim = { '/' };
                var movieFolder = "";
                // With no matching folder, movieFolder stays empty and every path below resolves
                // relative to the working directory.
                string[] movieDirs = Directory.GetDirectories(locations.movieCacheLocation, title.imdbid + "-*");
                if (movieDirs.Length > 0)
                    movieFolder = movieDirs[0];

                // The leading '/' is trimmed because Path.Combine returns a rooted second argument
                // unchanged, which would discard movieFolder.
                var thumbnail = System.Drawing.Image.FromFile(Path.Combine(movieFolder, title.thumbnail.TrimStart(charsToTrim)));
                var ratios = 1.5;
                var width = thumbnail.Width;
                var height = (int)(width * ratios);
                if (Properties.Settings.Default.renderat4k)
                {
                    width = posterWidth;
                    height = (int)(width * ratios);
                }
                thumbnail = ImageGetter.FixedSize(thumbnail,
                    width, height, null, "center");

                System.Drawing.Image galleryThumbnail = null;

                // A missing or very short background path triggers extra art caching into the
                // imdbid-title folder before the background file is looked for.
                if (title.background == null || title.background.Length < 5)
                {
                    string moviePath = Path.Combine(locations.movieCacheLocation, title.imdbid + "-" + PosterUtilities.nfo_tools.MakeValidFileName(title.title));
                    PosterUtilities.nfo_tools.cacheExtraArt(title.imdbid, moviePath, Properties.Settings.Default.language);
                }

                try
                {
                    string backgroundImagePath = "";
                    if (title.background != null)
                        backgroundImagePath = Path.Combine(movieFolder, title.background.TrimStart(charsToTrim));

                    if (File.Exists(backgroundImagePath))
                    {
                        galleryThumbnail = System.Drawing.Image.FromFile(backgroundImagePath);
                        // Fanart is sized to 16:9 from its height, so a 1080-high image becomes
                        // 1920×1080, or fanartHeight high when rendering at 4K.
                        ratios = (double)16 / 9;
                        height = galleryThumbnail.Height;
                        width = (int)(galleryThumbnail.Height * ratios);
                        if (Properties.Settings.Default.renderat4k)
                        {
                            height = fanartHeight;
                            width = (int)(height * ratios);
                        }
                        galleryThumbnail = ImageGetter.FixedSize(galleryThumbnail,
                            width, height, null, "center");
                        try
                        {

                            //draw logo on images
                            string logoImagePath = title.logo;
                            Bitmap bit = new Bitmap(galleryThumbnail.Width, (int)(galleryThumbnail.Height * 0.12));
                            Graphics g = Graphics.FromImage(galleryThumbnail);
                            //for black border at bottom
                            var stripHeight = (int)(galleryThumbnail.Height * .15);
                            Rectangle rect = new Rectangle(0, galleryThumbnail.Height - stripHeight, galleryThumbnail.Width, stripHeight);
                            System.Drawing.Drawing2D.LinearGradientBrush gr = new System.Drawing.Drawing2D.LinearGradientBrush(rect, Color.Transparent, Color.Black, System.Drawing.Drawing2D.LinearGradientMode.Vertical);
                            g.FillRectangle(gr, 0, galleryThumbnail.Height - stripHeight + 1, galleryThumbnail.Width, stripHeight);
                            g.Dispose();

                            logoImagePath = Path.Combine(movieFolder, logoImagePath.TrimStart(charsToTrim));

                            string moviePosterPath = Path.Combine(movieFolder, title.thumbnail.TrimStart(charsToTrim));

                            // The logo box is about 20.8% of the width and 18.5% of the height, so
                            // 399×199 on a 1920×1080 image. It is placed 10 px from the left with
                            // its bottom 3.5% of the height (37 px) above the image's bottom edge.
                            var cropWidth = (int)(galleryThumbnail.Width * .208);
                            var cropHeight = (int)(galleryThumbnail.Height * .185);

                            if (File.Exists(logoImagePath))
                            {
                                System.Drawing.Image logoImage = ImageGetter.FixedSize(System.Drawing.Image.FromFile(logoImagePath), cropWidth,
                                    cropHeight, System.Drawing.Color.Transparent, "bottom-left");
                                galleryThumbnail = ImageGetter.addOverlay(galleryThumbnail, logoImage, 10, galleryThumbnail.Height - logoImage.Height - (int)(galleryThumbnail.Height * .035));

                                logoImage.Dispose();
                            }
                            else
                            {
                                // Without a logo file, the poster image is scaled into the same
                                // box and used in its place.
                                if (File.Exists(moviePosterPath))
                                {
                                    System.Drawing.Image logoImage = ImageGetter.FixedSize(System.Drawing.Image.FromFile(moviePosterPath), cropWidth,
                                        cropHeight, System.Drawing.Color.Transparent, "bottom-left");
                                    galleryThumbnail = ImageGetter.addOverlay(galleryThumbnail, logoImage, 10, galleryThumbnail.Height - logoImage.Height - (int)(galleryThumbnail.Height * .035));

                                    logoImage.Dispose();
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                }
                catch
                {

                }

                // If the conversion fails, title.poster keeps its previous value.
                try
                {
                    title.poster = ImageGetter.GetBitmapFromImage(thumbnail);
                    title.poster.Freeze();
                }
                catch
                {
                }

                if (galleryThumbnail != null)
                {
                    try
                    {
                        title.fanartImage = ImageGetter.GetBitmapFromImage(galleryThumbnail);
                    }
                    catch (Exception e)
                    {
                        LogWriter.WriteLine("Error updating fanartImage for '" + title.title + "' : " + e.Message);
                    }
                }
                else
                {
                    // With no usable background, the fanart is made from the poster at
                    // fanartWidth×fanartHeight. background is set to the thumbnail path so the
                    // title no longer appears to lack one.
                    try
                    {
                        title.background = title.thumbnail;
                        title.fanartImage = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(thumbnail,
                            fanartWidth, fanartHeight, null, "center"));
                        title.fanartImage.Freeze();
                    }
                    catch
                    {

                    }

                }

                // Releases the System.Drawing source images once their WPF bitmaps exist.
                try
                {
                    galleryThumbnail.Dispose();
                    thumbnail.Dispose();
                }
                catch
                {
                }


            }
            catch (Exception e)
            {
                // An outer failure, such as a missing thumbnail file making Image.FromFile throw,
                // is only logged, and the title's art is left as it was.
                LogWriter.WriteLine("Error updating PosterDisplayObject Art " + e.Message);
            }
        }

    }
}
