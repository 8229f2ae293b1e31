/*
 * Loads the pictures a poster display needs: logos, banners, backgrounds and default posters from
 * theme folders on disk, plus artwork fetched from TMDB, fanart.tv, GiantBomb or any URL. Most
 * theme lookups first build a path under locations.defaultThemesPath for the current Theme
 * setting, switch to locations.themeLocation when that theme folder exists there, and then read a
 * PNG with System.Drawing. GetBitmapFromImage then re-encodes that image as a frozen WPF
 * BitmapImage, and nearly every getter returns its result. Errors are caught and logged through
 * PosterController.LogWriter, and most getters then return an empty BitmapImage; the two TMDB
 * thumbnail getters return null instead. The header banners and the theater logo are cached in
 * static fields and reused until a cached image is null or too small, while FixedSize and
 * addOverlay compose System.Drawing images for callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;
using System.Net;
using System.Drawing.Drawing2D;
using System.Windows.Threading;
using System.Threading;
using System.Xml.Serialization;
using WatTmdb.V3;
using System.Windows.Media;
using fanartTV;
using MoviePosterCommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MoviePoster 
{
    public class ImageGetter
    {
        /// <summary>
        /// Cached theater logo shared by every getTheaterLogo call. It holds a 1×1 placeholder
        /// while loading or after a failed load, and its small height makes the next call try to
        /// load again.
        /// </summary>
        static System.Drawing.Image Logo;
        /// <summary>
        /// Cached banners for getHeaderImage, one per header kind. Each one is reloaded when it is
        /// null or under 10 pixels high; the None banner uses 1 pixel as its limit.
        /// </summary>
        static BitmapImage nowplaying;
        static BitmapImage welcome;
        static BitmapImage comingsoon;
        static BitmapImage featuring;
        static BitmapImage user;
        static BitmapImage none;

        /// <summary>
        /// Returns the theme's Logos/Resolution/&lt;resolution&gt;.png as a frozen BitmapImage; for
        /// example "1080p" looks for 1080p.png. A missing file or a load error gives an empty
        /// BitmapImage, and the name is matched as given, with no case folding of its own.
        /// </summary>
        public static BitmapImage getResolutionImage(string resolution)
        {
            BitmapImage image = new BitmapImage();
            string path = System.IO.Path.Combine(locations.defaultThemesPath, Properties.Settings.Default.Theme, "Logos", "Resolution");
            string themeLocation = System.IO.Path.Combine(locations.themeLocation, Properties.Settings.Default.Theme);
            // The user theme folder takes precedence when it exists; otherwise the bundled default
            // theme path built above stays in use.
            if (System.IO.Directory.Exists(themeLocation))
            {
                path = System.IO.Path.Combine(themeLocation, "Logos", "Resolution");
            }
            string filepath = "";
            try
            {
                filepath = System.IO.Path.Combine(path, resolution + ".png");
                if (File.Exists(filepath))
                {
                    System.Drawing.Image img = System.Drawing.Image.FromFile(filepath);
                    image = GetBitmapFromImage(img);
                    // GetBitmapFromImage has already copied the pixels into the BitmapImage, so
                    // disposing here releases the file handle that Image.FromFile keeps open for
                    // the life of the image.
                    img.Dispose();
                }
                else
                {
                    image = new BitmapImage();
                }
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting resolution image - " + resolution + ".  The file may not exist.");

            }
            
            return image;
        }

        /// <summary>
        /// Loads the theme's Theater/moviedefault.jpg and fits it to PosterController.fanartWidth ×
        /// fanartHeight on black with FixedSize, so the fallback poster fills the same frame as
        /// downloaded fanart. A missing file or any error returns an empty BitmapImage.
        /// </summary>
        public static BitmapImage getDefaultMoviePoster()
        {
            BitmapImage image = new BitmapImage();
            string path = System.IO.Path.Combine(locations.defaultThemesPath, Properties.Settings.Default.Theme, "Theater");
            string themeLocation = System.IO.Path.Combine(locations.themeLocation, Properties.Settings.Default.Theme);
            if (System.IO.Directory.Exists(themeLocation))
            {
                path = System.IO.Path.Combine(themeLocation, "Theater");
            }
            string filepath = "";
            try
            {
                filepath = System.IO.Path.Combine(path, "moviedefault.jpg");
                if (File.Exists(filepath))
                {
                    System.Drawing.Image img = System.Drawing.Image.FromFile(filepath);
                
                    // Passing null as the colour makes FixedSize use black bars, and "center"
                    // splits the bars evenly on both sides of the scaled image.
                    img = FixedSize(img, PosterController.fanartWidth, PosterController.fanartHeight, null, "center");
                    image = GetBitmapFromImage(img);
                    img.Dispose();
                }
                else
                {
                    image = new BitmapImage();
                }
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting default movie image");

            }

            return image;
        }

        /// <summary>
        /// Same lookup and sizing as getDefaultMoviePoster, but for Theater/audiodefault.jpg; its
        /// error log line uses the same wording as the movie version.
        /// </summary>
        public static BitmapImage getDefaultAudioPoster()
        {
            BitmapImage image = new BitmapImage();
            string path = System.IO.Path.Combine(locations.defaultThemesPath, Properties.Settings.Default.Theme, "Theater");
            string themeLocation = System.IO.Path.Combine(locations.themeLocation, Properties.Settings.Default.Theme);
            if (System.IO.Directory.Exists(themeLocation))
            {
                path = System.IO.Path.Combine(themeLocation, "Theater");
            }
            string filepath = "";
            try
            {
                filepath = System.IO.Path.Combine(path, "audiodefault.jpg");
                if (File.Exists(filepath))
                {
                    System.Drawing.Image img = System.Drawing.Image.FromFile(filepath);

                    img = FixedSize(img, PosterController.fanartWidth, PosterController.fanartHeight, null, "center");
                    image = GetBitmapFromImage(img);
                    img.Dispose();
                }
                else
                {
                    image = new BitmapImage();
                }
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting default movie image");

            }

            return image;
        }

        /// <summary>
        /// Downloads a TMDB poster at the "original" size and converts it to a frozen BitmapImage.
        /// Unlike most getters here it returns null on any failure, so callers must check for null
        /// before use.
        /// </summary>
        public static BitmapImage getThumbnailFromTMDB(string poster_path, string lang)
        {
            BitmapImage image = new BitmapImage();
            try
            {
                System.Net.WebRequest request = null;
                bool isFinished = false;
                int count = 0;
                // Builds the request with up to 50 attempts and a 5-second sleep after each
                // failure, so a lasting outage blocks the calling thread for about 250 seconds. If
                // every attempt fails, request stays null and the Timeout assignment below throws,
                // which the outer catch turns into a null result.
                while (request == null && isFinished == false && count < 50)
                {
                    try
                    {
                        // A new client and a new configuration call are made on each attempt; the
                        // configuration supplies the image base URL that the size and the file
                        // path are appended to.
                        Tmdb tmdb = new Tmdb(MoviePosterCommon.APIKeys.tmdbkey, lang);
                        TmdbConfiguration config = tmdb.GetConfiguration();

                        string baseUrl = config.images.base_url;
                        string posterSize = "original";
                        string posterPath = poster_path;
                        // The URL is built by plain concatenation, so a leading slash is added
                        // when it is missing: "abc.jpg" becomes "/abc.jpg" and the URL ends in
                        // original/abc.jpg. An empty or null poster_path throws here and counts as
                        // a failed attempt, sleep included.
                        if (poster_path[0] != '/')
                        {
                            posterPath = '/' + poster_path;
                        }
                        // Path.Combine with a single argument returns that string unchanged, so
                        // the URL is exactly base URL + size + path.
                        request = System.Net.WebRequest.Create(System.IO.Path.Combine(baseUrl + posterSize + posterPath));
                        isFinished = true;
                    } catch (Exception e)
                    {
                        count++;
                        System.Threading.Thread.Sleep(5000);
                        isFinished = false;
                        Console.WriteLine("Error creating webrequest: " + e.Message);
                    }
                }
                if (count > 0)
                {
                    Console.WriteLine("Webrequest took " + count + " times to create");
                }
                Console.Write("Created request");
                // The timeout is in milliseconds, so the download may take up to 100 seconds.
                request.Timeout = 100000;
                using (System.Net.WebResponse response = request.GetResponse())
                {
                    Console.Write("got response");
                    // The poster is decoded straight from the response stream and disposed once
                    // GetBitmapFromImage has re-encoded it into memory.
                    using (System.Drawing.Image img = System.Drawing.Image.FromStream(response.GetResponseStream()))
                    {
                        Console.Write("Created poster from stream");
                        image = GetBitmapFromImage(img);
                    }
                }
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting poster from TMDB - " + poster_path + "   : " + ex.Message);
                return null;
            }
            return image;
        }

        /// <summary>
        /// Downloads an image from a full URL and returns it as a BitmapImage. Each "+" in the URL
        /// is sent as "%20", and on failure the empty BitmapImage created at the start is returned
        /// after the error is logged.
        /// </summary>
        public static BitmapImage getThumbnailFromGiantBomb(string poster_path)
        {
            BitmapImage image = new BitmapImage();
            try
            {
                var webClient = new WebClient();
                // Adds a User-Agent header to the request before the download.
                webClient.Headers.Add("User-Agent: Other");
                byte[] imageBytes = webClient.DownloadData(poster_path.Replace("+", "%20"));
                Bitmap bitmap = new Bitmap(32, 32);
                // The downloaded bytes are decoded from memory, so no file or response stream has
                // to stay open for this bitmap.
                bitmap = new Bitmap(new MemoryStream(imageBytes));
                image = GetBitmapFromImage(bitmap);
                image.Freeze();
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting poster from GiantBomb- " + poster_path + " - " + ex.Message);
            }
            return image;
        }

        /// <summary>
        /// Fetches a small "w185" preview of a TMDB image and returns it as a frozen BitmapImage,
        /// or null when the configuration call, the download or the decode fails.
        /// </summary>
        public static BitmapImage getPreviewThumbnailFromTMDB(string poster_path, string lang)
        {
            BitmapImage image = null;
            try
            {
                Tmdb tmdb = new Tmdb(MoviePosterCommon.APIKeys.tmdbkey, lang);
                TmdbConfiguration config = tmdb.GetConfiguration();
                
                string baseUrl = config.images.base_url;
                string posterSize = "w185";
                // TrimStart takes a set of characters, not a prefix. It strips every leading
                // character found in "poster_", then every leading one found in "fanart_". For
                // example, "poster_/abc.jpg" becomes "/abc.jpg" and "fanart_/xyz.jpg" becomes
                // "/xyz.jpg".
                System.Net.WebRequest request = System.Net.WebRequest.Create(baseUrl + posterSize + poster_path.TrimStart("poster_".ToCharArray()).TrimStart("fanart_".ToCharArray()));
                using (System.Net.WebResponse response = request.GetResponse())
                using (System.Drawing.Image img = System.Drawing.Image.FromStream(response.GetResponseStream()))
                {
                    image = GetBitmapFromImage(img);
                }
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting preview poster - " + poster_path);
            }
            return image;
        }

        /// <summary>
        /// Builds the fixed list of header choices: Coming Soon, Now Playing, Welcome, Featuring,
        /// None and NotSet, in that order. Each has an id, a display name and a banner path
        /// relative to a theme root, with spaces written as %20; None and NotSet carry empty image
        /// paths.
        /// </summary>
        public static List<PosterDisplayHeaderObject> getHeaderListJSON()
        {
            List<PosterDisplayHeaderObject> HeaderImagePaths = new List<PosterDisplayHeaderObject>();
            PosterDisplayHeaderObject comingsoon = new PosterDisplayHeaderObject();
            comingsoon.id = PosterDisplayHeader.COMINGSOON;
            comingsoon.Name = "Coming Soon";
            comingsoon.Imagepath = "theme/Banners/Coming%20Soon.png";
            HeaderImagePaths.Add(comingsoon);
            PosterDisplayHeaderObject ns = new PosterDisplayHeaderObject();
            ns.id = PosterDisplayHeader.NOWSHOWING;
            ns.Name = "Now Playing";
            ns.Imagepath = "theme/Banners/Now%20Playing.png";
            HeaderImagePaths.Add(ns);
            PosterDisplayHeaderObject wp = new PosterDisplayHeaderObject();
            wp.id = PosterDisplayHeader.WELCOME;
            wp.Name = "Welcome";
            wp.Imagepath = "theme/Banners/Welcome.png";
            HeaderImagePaths.Add(wp);
            PosterDisplayHeaderObject feat = new PosterDisplayHeaderObject();
            feat.id = PosterDisplayHeader.FEATURING;
            feat.Name = "Featuring";
            feat.Imagepath = "theme/Banners/Featuring.png";
            HeaderImagePaths.Add(feat);
            PosterDisplayHeaderObject none = new PosterDisplayHeaderObject();
            none.id = PosterDisplayHeader.NONE;
            none.Name = "None";
            none.Imagepath = "";
            HeaderImagePaths.Add(none);
            // NotSet has neither a name nor an image, so it marks an unselected header at the end
            // of the list.
            PosterDisplayHeaderObject nada = new PosterDisplayHeaderObject();
            nada.id = PosterDisplayHeader.NotSet;
            nada.Name = "";
            nada.Imagepath = "";
            HeaderImagePaths.Add(nada);

            return HeaderImagePaths;
        }

        /// <summary>
        /// Looks up a movie on TMDB by its IMDb id and returns every poster TMDB lists for it,
        /// logging each one. On an error the list gathered so far is returned, which is usually
        /// empty.
        /// </summary>
        public static List<WatTmdb.V3.Poster> getAlternatePosters(string imdbID, string lang)
        {
            List<WatTmdb.V3.Poster> tmdbPosters = new List<WatTmdb.V3.Poster>();
            try
            {
                Tmdb tmdb = new Tmdb(MoviePosterCommon.APIKeys.tmdbkey, lang);
                // Everything from the first underscore on is dropped before the lookup; for
                // example "tt0111161_2" becomes "tt0111161".
                string cleanImdbId = imdbID.Contains('_') ? imdbID.Substring(0, imdbID.IndexOf('_')) : imdbID;
                // lang is only given to the client constructor; both lookups here pass an empty
                // string as their own language argument.
                TmdbMovie movie = tmdb.GetMovieByIMDB(cleanImdbId, "");
                TmdbMovieImages images = tmdb.GetMovieImages(movie.id, "");

                for (int i = 0; i < images.posters.Count; i++)
                {
                    WatTmdb.V3.Poster poster = images.posters[i];
                    PosterController.LogWriter.WriteLine("Found alternate Poster: " + poster.file_path + " for " + movie.title);
                    tmdbPosters.Add(poster);
                }
            } catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting alternate posters: " + ex.Message);
            }
            return tmdbPosters;
        }

        /// <summary>
        /// Same lookup as getAlternatePosters but collects backdrops instead. The client here is
        /// built without a language, and the log lines reuse the poster wording.
        /// </summary>
        public static List<WatTmdb.V3.Backdrop> getAlternateBackdrops(string imdbID, string lang)
        {
            List<WatTmdb.V3.Backdrop> tmdbBackdrops = new List<WatTmdb.V3.Backdrop>();
            try
            {
                Tmdb tmdb = new Tmdb(MoviePosterCommon.APIKeys.tmdbkey);
                string cleanImdbId = imdbID.Contains('_') ? imdbID.Substring(0, imdbID.IndexOf('_')) : imdbID;
                TmdbMovie movie = tmdb.GetMovieByIMDB(cleanImdbId, "");
                TmdbMovieImages images = tmdb.GetMovieImages(movie.id, "");

                for (int i = 0; i < images.backdrops.Count; i++)
                {
                    WatTmdb.V3.Backdrop backdrop = images.backdrops[i];
                    PosterController.LogWriter.WriteLine("Found alternate Poster: " + backdrop.file_path + " for " + movie.title);
                    tmdbBackdrops.Add(backdrop);
                }
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting alternate posters: " + ex.Message);
            }
            return tmdbBackdrops;
        }


        /// <summary>
        /// Maps a rating string to an image path under the rating image root without checking that
        /// the file exists. A null or empty rating returns an empty string.
        /// </summary>
        public static string getMpaaImageFile(string mpaa, string mpaaImageRoot)
        {
            string path = "";
            try
            {
                if (!string.IsNullOrEmpty(mpaa))
                {
                    // Upper-casing makes the match case-insensitive, so "rated r" and "Rated R"
                    // both reach the R case.
                    mpaa = mpaa.ToUpper();
                    // When themeLocation is set and its theme folder exists, <theme>/Logos/MPAA
                    // replaces the mpaaImageRoot passed by the caller.
                    if (MoviePoster.locations.themeLocation != null && MoviePoster.locations.themeLocation != string.Empty)
                    {
                        string tlocation = System.IO.Path.Combine(MoviePoster.locations.themeLocation, MoviePoster.Properties.Settings.Default.Theme);
                        if (System.IO.Directory.Exists(tlocation))
                        {
                            mpaaImageRoot = System.IO.Path.Combine(tlocation, "Logos", "MPAA");
                        }
                    }
                    switch (mpaa)
                    {
                        case "US:R":
                        case "USA:R":
                        case "RATED R":
                        case "R":
                            path = System.IO.Path.Combine(mpaaImageRoot, "mpaa_r.png");
                            break;
                        case "PG-13":
                            path = System.IO.Path.Combine(mpaaImageRoot, "mpaa_pg13.png");
                            break;
                        case "US:G":
                        case "USA:G":
                        case "RATED G":
                        case "G":
                            path = System.IO.Path.Combine(mpaaImageRoot, "mpaa_g.png");
                            break;
                        case "PG":
                        case "RATED PG":
                            path = System.IO.Path.Combine(mpaaImageRoot, "mpaa_pg.png");
                            break;
                        case "NC-17":
                        case "US:NC-17":
                        case "USA:NC-17":
                        case "RATED NC-17":
                            path = System.IO.Path.Combine(mpaaImageRoot, "mpaa_nc17.png");
                            break;
                        case "NR":
                        case "NOT YET RATED":
                        case "NOT RATED":
                            path = System.IO.Path.Combine(mpaaImageRoot, "mpaa_nr.png");
                            break;
                        // An unknown rating is used as a file name as it stands, upper-cased and
                        // without a .png suffix; for example "tv-14" gives <root>/TV-14.
                        default:
                            path = System.IO.Path.Combine(mpaaImageRoot, mpaa);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting rating image location: " + mpaa + " -" + ex.Message);
            }
            return path;
        }

        /// <summary>
        /// Queries fanart.tv for one kind of movie art and returns preview/full URL pairs as
        /// mediaFlagJSON items. The id must start with "tt" and not with "ttc"; otherwise, or on
        /// any error, the returned list is empty or partial.
        /// </summary>
        public static List<mediaFlagJSON> getFanartTVMovieArt(string imdbid, string fanarttvapikey, string lang, string type)
        {
            List<mediaFlagJSON> images = new List<mediaFlagJSON>();
            try
            {
                // The ordinal prefix checks accept an id such as "tt0111161" and reject null,
                // empty, "ttc…" ids and ids without the tt prefix.
                if (imdbid != null && imdbid.Length > 0 && imdbid.StartsWith("tt", StringComparison.Ordinal) && !imdbid.StartsWith("ttc", StringComparison.Ordinal))
                {
                    string mykey = MoviePosterCommon.APIKeys.fanartTVkey;
                    // A non-empty key from the caller replaces the built-in fanart.tv key. A null
                    // key throws here and ends in the logged catch below.
                    if (fanarttvapikey.Length > 0)
                    {
                        mykey = fanarttvapikey;
                    }
                    Client fanClient = new Client(mykey);
                    // A suffix after the first underscore is removed, the same way the TMDB
                    // lookups do it.
                    string imdblocal = imdbid.Contains('_') ? imdbid.Substring(0, imdbid.IndexOf('_')) : imdbid;
                    WebClient wc = new WebClient();

                    // type is matched case-insensitively against background, poster, disc, banner
                    // and logo; any other value returns the empty list.
                    switch (type.ToLower())
                    {
                        case "background":
                            MovieData movieData = fanClient.getMovieData(imdblocal, fanartTV.Type.all, fanartTV.Sort.mostPopular, lang);
                            Console.WriteLine("");
                            foreach (MovieBackground bg in movieData.MovieBackground)
                            {
                                // Each item is built inside its own try, so a bad entry is skipped
                                // without losing the ones already added.
                                try
                                {
                                    mediaFlagJSON imageitem = new mediaFlagJSON("fanart.tv", bg.previewUrl, bg.url, "image", 0);
                                    images.Add(imageitem);
                                }
                                catch
                                {
                                }
                            }
                            break;
                        case "poster":
                            movieData = fanClient.getMovieData(imdblocal, fanartTV.Type.all, fanartTV.Sort.mostPopular, lang);
                            foreach (fanartTV.MoviePoster bg in movieData.MoviePoster)
                            {
                                try
                                {
                                    mediaFlagJSON imageitem = new mediaFlagJSON("fanart.tv", bg.previewUrl, bg.url, "image", 0);
                                    images.Add(imageitem);
                                }
                                catch
                                {
                                }
                            }
                            break;
                        case "disc":
                            // Disc, banner and logo ask fanart.tv for just that art type, while
                            // background and poster request every type and read their own list
                            // from the answer.
                            movieData = fanClient.getMovieData(imdblocal, fanartTV.Type.moviedisc, fanartTV.Sort.mostPopular, lang);
                            foreach (MovieDisc bg in movieData.movieDiscs)
                            {
                                try
                                {
                                    mediaFlagJSON imageitem = new mediaFlagJSON("fanart.tv", bg.previewUrl, bg.url, "image", 0);
                                    images.Add(imageitem);
                                }
                                catch
                                {
                                }
                            }
                            break;
                        case "banner":
                            movieData = fanClient.getMovieData(imdblocal, fanartTV.Type.moviebanner, fanartTV.Sort.mostPopular, lang);
                            foreach (MovieBanner bg in movieData.MovieBanner)
                            {
                                try
                                {
                                    mediaFlagJSON imageitem = new mediaFlagJSON("fanart.tv", bg.previewUrl, bg.url, "image", 0);
                                    images.Add(imageitem);
                                }
                                catch
                                {
                                }
                            }
                            break;
                        case "logo":
                            movieData = fanClient.getMovieData(imdblocal, fanartTV.Type.movielogo, fanartTV.Sort.mostPopular, lang);
                            foreach (MovieLogo bg in movieData.movieLogos)
                            {
                                try
                                {
                                    mediaFlagJSON imageitem = new mediaFlagJSON("fanart.tv", bg.previewUrl, bg.url, "image", 0);
                                    images.Add(imageitem);
                                }
                                catch
                                {
                                }
                            }
                            // Logos take two requests: standard logos are added first and HD logos
                            // are appended after them, so both kinds share one returned list.
                            movieData = fanClient.getMovieData(imdblocal, fanartTV.Type.hdmovielogo, fanartTV.Sort.mostPopular, lang);
                            foreach (HDMovieLogo bg in movieData.HDMovieLogos)
                            {
                                try
                                {
                                    mediaFlagJSON imageitem = new mediaFlagJSON("fanart.tv", bg.previewUrl, bg.url, "image", 0);
                                    images.Add(imageitem);
                                }
                                catch
                                {
                                }
                            }
                            break;

                    }
                }
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting ExtraArtJSON for " + imdbid + ". " + ex.Message);
            }
            return images;
        }

        /// <summary>
        /// Collects one URL for each art kind (background, banner, logo and disc), taking the first
        /// entry of each list from a fanart.tv request sorted by popularity. Only the background
        /// falls back to TMDB.
        /// </summary>
        public static ExtraArtObject getExtraMovieArt(string imdbid, string fanarttvapikey, string lang)
        {
            ExtraArtObject images = new ExtraArtObject();
            try
            {
                // Unlike getFanartTVMovieArt, this accepts any id that contains "tt" anywhere.
                if (imdbid != null && imdbid.Length > 0 && imdbid.Contains("tt"))
                {
                    string mykey = MoviePosterCommon.APIKeys.fanartTVkey;
                    if (fanarttvapikey.Length > 0)
                    {
                        mykey = fanarttvapikey;
                    }
                    Client fanClient = new Client(mykey);
                    string imdblocal = imdbid.Contains('_') ? imdbid.Substring(0, imdbid.IndexOf('_')) : imdbid;
                    // The fanart.tv request always asks for English art; lang reaches only the
                    // TMDB fallback below.
                    MovieData movieData = fanClient.getMovieData(imdblocal, fanartTV.Type.all, fanartTV.Sort.mostPopular, "en",false);
                    // The full id, suffix included, is written back onto the returned data.
                    movieData.imdb_id = imdbid;
                    WebClient wc = new WebClient();
                    if (movieData.MovieBackground.Count > 0)
                    {
                        string imgsource = movieData.MovieBackground[0].url;
                        // Building the Uri throws on a malformed URL. That ends the whole method
                        // in the catch and leaves the later fields unset.
                        Uri uri = new Uri(imgsource);
                        images.backgroundImage = imgsource;
                    }
                    else
                    {
                        //fanart.tv does NOT have a background try tmdb
                        Tmdb tmdb = new Tmdb(MoviePosterCommon.APIKeys.tmdbkey, lang);
                        // TMDB fallback: when the movie has a backdrop path, the URL is base URL +
                        // "original" + path. A failure inside the inner try skips only the
                        // background, but a null backdrop_path throws at the length check and ends
                        // in the outer catch.
                        TmdbMovie movie = tmdb.GetMovieByIMDB(imdblocal, lang);
                        if (movie.backdrop_path.Length > 0)
                        {
                            try
                            {
                                TmdbConfiguration config = tmdb.GetConfiguration();
                                string baseUrl = config.images.base_url;
                                string posterSize = "original";
                                string start = baseUrl + posterSize;
                                string pathExtended = start + movie.backdrop_path;
                                Uri uri = new Uri(pathExtended);
                                images.backgroundImage = pathExtended;
                            } catch (Exception) { }
                        }
                    }
                    if (movieData.MovieBanner.Count > 0)
                    {
                        string imgsource = movieData.MovieBanner[0].url;
                        Uri uri = new Uri(imgsource);
                        images.bannerImage = imgsource;
                    }
                    if (movieData.movieLogos.Count > 0)
                    {
                        string imgsource = movieData.movieLogos[0].url;
                        Uri uri = new Uri(imgsource);
                        images.logo = imgsource;
                    }
                    // HD logos are used only when no standard logo gave a URL of at least five
                    // characters.
                    if (images.logo == null || images.logo.Length < 5)
                    {
                        if (movieData.HDMovieLogos.Count > 0)
                        {
                            string imgsource = movieData.HDMovieLogos[0].url;
                            Uri uri = new Uri(imgsource);
                            images.logo = imgsource;
                        }
                    }
                    if (movieData.movieDiscs.Count > 0)
                    {
                        string imgsource = movieData.movieDiscs[0].url;
                        Uri uri = new Uri(imgsource);
                        images.discImage = imgsource;
                    }
                }
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting ExtraArt for " + imdbid + ". " + ex.Message);
            }

            return images;
        }    

        /// <summary>
        /// Resolves a rating to a file in the same way as getMpaaImageFile, with extra game and TV
        /// rating cases, and then loads that file. No match, a missing file or any error gives an
        /// empty BitmapImage.
        /// </summary>
        public static BitmapImage getMpaaImage(string mpaa, string mpaaImageRoot)
        {
            BitmapImage image = new BitmapImage();
            try
            {
                if (!string.IsNullOrEmpty(mpaa))
                {
                    string path = "";
                    if (MoviePoster.locations.themeLocation != null && MoviePoster.locations.themeLocation != string.Empty)
                    {
                        string tlocation = System.IO.Path.Combine(MoviePoster.locations.themeLocation, MoviePoster.Properties.Settings.Default.Theme);
                        if (System.IO.Directory.Exists(tlocation))
                        {
                            mpaaImageRoot = System.IO.Path.Combine(tlocation, "Logos", "MPAA");
                        }
                    }
                    // Only the switch sees the upper-cased value; the default case below works
                    // with mpaa as it was passed in.
                    switch (mpaa.ToUpper())
                    {
                        case "US:R":
                        case "USA:R":
                        case "RATED R":
                        case "R":
                            path = System.IO.Path.Combine(mpaaImageRoot, "mpaa_r.png");
                            break;
                        case "PG-13":
                            path = System.IO.Path.Combine(mpaaImageRoot, "mpaa_pg13.png");
                            break;
                        case "US:G":
                        case "USA:G":
                        case "RATED G":
                        case "G":
                            path = System.IO.Path.Combine(mpaaImageRoot, "mpaa_g.png");
                            break;
                        case "PG":
                        case "RATED PG":
                            path = System.IO.Path.Combine(mpaaImageRoot, "mpaa_pg.png");
                            break;
                        case "NC-17":
                        case "US:NC-17":
                        case "USA:NC-17":
                        case "RATED NC-17":
                            path = System.IO.Path.Combine(mpaaImageRoot, "mpaa_nc17.png");
                            break;
                        case "NR":
                        case "NOT YET RATED":
                        case "NOT RATED":
                            path = System.IO.Path.Combine(mpaaImageRoot, "mpaa_nr.png");
                            break;
                        case "E - EVERYONE":
                        case "E":
                            path = System.IO.Path.Combine(mpaaImageRoot, "esrb-everyone.png");
                            break;
                        case "E10+ - EVERYONE 10+":
                        case "E10+":
                            path = System.IO.Path.Combine(mpaaImageRoot, "esrb-e10.png");
                            break;
                        case "EC - EARLY CHILDHOOD":
                        case "EC":
                            path = System.IO.Path.Combine(mpaaImageRoot, "esrb-ec.png");
                            break;
                        case "T - TEEN":
                        case "T":
                            path = System.IO.Path.Combine(mpaaImageRoot, "esrb-teen.png");
                            break;
                        case "M - MATURE":
                        case "M":
                            path = System.IO.Path.Combine(mpaaImageRoot, "esrb-mature.png");
                            break;
                        case "TV-G":
                            path = System.IO.Path.Combine(mpaaImageRoot, "TV-G_Certificate_US.png");
                            break;
                        case "TV-MA":
                            path = System.IO.Path.Combine(mpaaImageRoot, "TV-MA_Certificate_US.png");
                            break;
                        case "TV-PG":
                            path = System.IO.Path.Combine(mpaaImageRoot, "TV-PG_Certificate_US.png");
                            break;
                        case "TV-Y":
                            path = System.IO.Path.Combine(mpaaImageRoot, "tv-y.png");
                            break;
                        case "TV-Y7":
                            path = System.IO.Path.Combine(mpaaImageRoot, "tv-y7.png");
                            break;
                        case "TV-14":
                            path = System.IO.Path.Combine(mpaaImageRoot, "TV-14_Certificate_US.png");
                            break;
                        default:
                            // An unknown rating is treated as a file name: ".png" is added when it
                            // is missing, and the path is kept only if that file exists. For
                            // example, "12A" looks for <root>/12A.png and otherwise leaves path
                            // empty.
                            if (!mpaa.EndsWith(".png"))
                            {
                                mpaa = mpaa + ".png";
                            }
                            if (File.Exists(System.IO.Path.Combine(mpaaImageRoot, mpaa)))
                            {
                                path = System.IO.Path.Combine(mpaaImageRoot, mpaa);
                            } else
                            {
                                path = "";
                            }
                            break;
                    }
                    // File.Exists returns false for an empty path, so unmatched ratings and
                    // missing logo files both end with an empty image.
                    if (File.Exists(path))
                    {
                        System.Drawing.Image img = System.Drawing.Image.FromFile(path);
                         image = GetBitmapFromImage(img);
                        img.Dispose();
                    } else { 
                        image = new BitmapImage();
                    }
                    
                }
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting rating image: " + mpaa + " -" + ex.Message);
                image = new BitmapImage();
            }
            return image;
        }


        /// <summary>
        /// Loads Logos/Audio/&lt;format&gt;&lt;channels&gt;.png; for example ("DTS", 6) gives
        /// DTS6.png and ("AAC", 0) gives AAC.png. When the file is missing, the empty BitmapImage
        /// created at the start is returned.
        /// </summary>
        public static BitmapImage getAudioFormatImage(string audioFormat, int channels)
        {
            BitmapImage image = new BitmapImage();
            string path = System.IO.Path.Combine(locations.defaultThemesPath, Properties.Settings.Default.Theme, "Logos", "Audio");
            string themeLocation = System.IO.Path.Combine(locations.themeLocation, Properties.Settings.Default.Theme);
            if (System.IO.Directory.Exists(themeLocation))
            {
                path = System.IO.Path.Combine(themeLocation, "Logos", "Audio");
            }
            string filepath = "";
            try
            {
                string ch = "";
                
                // Zero channels means no numeric suffix, so the plain format logo is used.
                if (channels != 0)
                {
                    ch = channels.ToString();
                }
                filepath = System.IO.Path.Combine(path, audioFormat + ch + ".png");
                if (File.Exists(filepath))
                {
                    System.Drawing.Image img = System.Drawing.Image.FromFile(filepath);
                    image = GetBitmapFromImage(img);
                    img.Dispose();
                }
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting audio format image - " + audioFormat + " " + channels);
            }

            return image;
        }

        /// <summary>
        /// Maps a critic or audience rating word to a logo under Logos/RottenTomatoes and loads it,
        /// returning an empty image when the file is missing or fails to load.
        /// </summary>
        public static BitmapImage getRottenTomatoesImage(string type)
        {
            BitmapImage image = new BitmapImage();
            try
            {
                string file = "";
                string path = System.IO.Path.Combine(locations.defaultThemesPath, Properties.Settings.Default.Theme, "Logos", "RottenTomatoes");
                string themeLocation = System.IO.Path.Combine(locations.themeLocation, Properties.Settings.Default.Theme);
                if (System.IO.Directory.Exists(themeLocation))
                {
                    path = System.IO.Path.Combine(themeLocation, "Logos", "RottenTomatoes");
                }

                // Matching is case-sensitive, and "Spilled" maps to the Tipped file. An unmatched
                // type leaves file empty, so the lookup is for ".png" and normally yields an empty
                // image.
                switch (type)
                {
                    case "Certified Fresh":
                        file = "RTcritic-CertifiedFresh";

                        break;
                    case "Fresh":
                        file = "RTcritic-Fresh";
                        break;
                    case "Rotten":
                        file = "RTcritic-Rotten";
                        break;
                    case "Upright":
                        file = "RTaudience-Upright";
                        break;
                    case "Spilled":
                        file = "RTaudience-Tipped";
                        break;
                }

                string filepath = System.IO.Path.Combine(path, file + ".png");
                if (File.Exists(filepath))
                {
                    System.Drawing.Image img = System.Drawing.Image.FromFile(filepath);
                    image = GetBitmapFromImage(img);
                    img.Dispose();
                }
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting RottenTomatoes image - " + type);
            }

            return image;
        }

        /// <summary>
        /// Move the image to the requested center - add background color if needed
        /// </summary>
        /// <param name="imgPhoto"></param>
        /// <param name="Width"></param>
        /// <param name="Height"></param>
        /// <returns></returns>
        public static System.Drawing.Image FixedSize(System.Drawing.Image imgPhoto, int Width, int Height, System.Drawing.Color? back = null, String justify = "center")
        {
            // Black fills the bars when no background colour is passed.
            System.Drawing.Color background = System.Drawing.Color.Black;
            if (back.HasValue == true)
            {
                background = back.Value;
            }
            int sourceWidth = imgPhoto.Width;
            int sourceHeight = imgPhoto.Height;
            int sourceX = 0;
            int sourceY = 0;
            int destX = 0;
            int destY = 0;

            float nPercent = 0;
            float nPercentW = 0;
            float nPercentH = 0;

            // These are the scale factors for each axis; the smaller one fits the whole image
            // inside Width × Height without cropping.
            nPercentW = ((float)Width / (float)sourceWidth);
            nPercentH = ((float)Height / (float)sourceHeight);

            // Height is the limiting axis, so the image fills the height and the bars go left and
            // right. With "left" the image sits at x = 0 and all of the bar width ends up on the
            // right.
            if (nPercentH < nPercentW)
            {
                if (justify.Contains("left"))
                {
                    nPercent = nPercentH;
                    destX = 0;
                } else
                {
                    nPercent = nPercentH;
                    // Example: a 1000×1500 source into 1920×1080 gives nPercentW 1.92 and
                    // nPercentH 0.72. The scale is 0.72, the drawn size is 720×1080 and destX is
                    // (1920 − 720) / 2 = 600.
                    destX = System.Convert.ToInt16((Width - (sourceWidth * nPercent)) / 2);
                }
            }
            else
            {
                // Width limits here, and equal ratios also land in this branch. The image fills
                // the width with bars above and below it, or only above it when justify contains
                // "bottom".
                nPercent = nPercentW;
                if (justify.Contains("bottom"))
                {
                    // Convert.ToInt16 rounds to the nearest integer and throws OverflowException
                    // for offsets outside the Int16 range.
                    destY = System.Convert.ToInt16(Height - (sourceHeight * nPercent));
                } else
                {
                    destY = System.Convert.ToInt16((Height - (sourceHeight * nPercent)) / 2);
                }
                
            }

            // Truncation can leave the drawn area a pixel short of the frame, and the cleared
            // background shows in that gap.
            int destWidth = (int)(sourceWidth * nPercent);
            int destHeight = (int)(sourceHeight * nPercent);

            // The output is always exactly Width × Height with an alpha channel, and it keeps the
            // source image's DPI.
            System.Drawing.Bitmap bmPhoto = new System.Drawing.Bitmap(Width, Height,
                               System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            bmPhoto.SetResolution(imgPhoto.HorizontalResolution,
                                    imgPhoto.VerticalResolution);

            System.Drawing.Graphics grPhoto = System.Drawing.Graphics.FromImage(bmPhoto);
            // Clearing first paints the bars; the scaled image is drawn over them afterwards.
            grPhoto.Clear(background);
            grPhoto.SmoothingMode = SmoothingMode.HighQuality;
            grPhoto.CompositingQuality = CompositingQuality.HighQuality;
            grPhoto.InterpolationMode = InterpolationMode.HighQualityBicubic;

            // Drawing the full source rectangle into the smaller or larger destination rectangle
            // is what performs the scaling.
            grPhoto.DrawImage(imgPhoto,
                new Rectangle(destX, destY, destWidth, destHeight),
                new Rectangle(sourceX, sourceY, sourceWidth, sourceHeight),
                GraphicsUnit.Pixel);

            grPhoto.Dispose();
            // The caller owns the returned bitmap; imgPhoto is not disposed here and stays the
            // caller's to release.
            return bmPhoto;
        }

        /// <summary>
        /// Copies imgPhoto into a new 24-bit RGB bitmap of the same size and draws imgOverlay on it
        /// at (xPos, yPos) at the overlay's own size. Overlay parts past the photo's edges are
        /// clipped, and the result has no alpha channel.
        /// </summary>
        public static System.Drawing.Image addOverlay(System.Drawing.Image imgPhoto, System.Drawing.Image imgOverlay, int xPos, int yPos)
        {
            int sourceWidth = imgPhoto.Width;
            int sourceHeight = imgPhoto.Height;

            Bitmap bmPhoto = new Bitmap(imgPhoto.Width, imgPhoto.Height,
                                         System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            bmPhoto.SetResolution(imgPhoto.HorizontalResolution,
                                    imgPhoto.VerticalResolution);
            Bitmap bmOverlay = new Bitmap(imgOverlay.Width, imgOverlay.Height,
                                         System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            bmPhoto.SetResolution(imgOverlay.HorizontalResolution,
                                    imgOverlay.VerticalResolution);
            Graphics grPhoto = Graphics.FromImage(bmPhoto);
            grPhoto.InterpolationMode = InterpolationMode.HighQualityBicubic;
            // The photo is drawn first so the overlay lands on top of it.
            grPhoto.DrawImage(imgPhoto,
                new Rectangle(0, 0, imgPhoto.Width, imgPhoto.Height),
            new Rectangle(0, 0, imgPhoto.Width, imgPhoto.Height),
                GraphicsUnit.Pixel);
            grPhoto.DrawImage(imgOverlay,
                new Rectangle(xPos, yPos, imgOverlay.Width, imgOverlay.Height),
                new Rectangle(0, 0, imgOverlay.Width, imgOverlay.Height),
                GraphicsUnit.Pixel);
            grPhoto.Dispose();
            return bmPhoto;
        }

        /// <summary>
        /// Returns the cached theater logo, loading it on first use or whenever the cache is under
        /// 10 pixels high. The source is the user's poster file when that setting is non-empty, at
        /// least five characters long and the file exists; otherwise it is the theme's
        /// Theater/Home.jpg.
        /// </summary>
        public static System.Drawing.Image getTheaterLogo()
        {
            if (Logo == null || Logo.Height < 10)
            {
                // The 1×1 placeholder is what callers get when neither file exists or loading
                // fails. Its height keeps it below the reload limit, so the next call tries again.
                Logo = new Bitmap(1, 1);
                try
                {
                    string path = System.IO.Path.Combine(locations.defaultThemesPath, Properties.Settings.Default.Theme, "Theater");
                    string themeLocation = System.IO.Path.Combine(locations.themeLocation, Properties.Settings.Default.Theme);
                    if (System.IO.Directory.Exists(themeLocation))
                    {
                        path = System.IO.Path.Combine(themeLocation, "Theater");
                    }
                    string file = "";

                    if (string.IsNullOrEmpty(Properties.Settings.Default.userPosterFile) || Properties.Settings.Default.userPosterFile.Length < 5 || !File.Exists(Properties.Settings.Default.userPosterFile))
                    {
                        file = System.IO.Path.Combine(path, "Home.jpg");
                    }
                    else
                    {
                        file = Properties.Settings.Default.userPosterFile;
                    }
                    if (File.Exists(file))
                    {
                        // Image.FromFile keeps this file open for as long as the cached logo
                        // lives.
                        Logo = System.Drawing.Image.FromFile(file);
                    }
                }
                catch (Exception ex)
                {
                    PosterController.LogWriter.WriteLine("Error getting Theater Logo image: " + ex.Message);
                }
            }
            return Logo;
        }

        /// <summary>
        /// Loads Logos/Studio/&lt;studioName&gt;.png and returns it as a BitmapImage; the name must
        /// match the file name. A missing file or a load error gives the empty BitmapImage.
        /// </summary>
        public static BitmapImage getStudioImage(string studioName)
        {
            BitmapImage image = new BitmapImage();
            string path = System.IO.Path.Combine(locations.defaultThemesPath, Properties.Settings.Default.Theme, "Logos", "Studio");
            string themeLocation = System.IO.Path.Combine(locations.themeLocation, Properties.Settings.Default.Theme);
            if (System.IO.Directory.Exists(themeLocation))
            {
                path = System.IO.Path.Combine(themeLocation, "Logos", "Studio");
            }
            string filepath = "";
            try
            {
                if (image != null)
                {
                    filepath = System.IO.Path.Combine(path, studioName + ".png");
                    if (File.Exists(filepath))
                    {
                        System.Drawing.Image img = System.Drawing.Image.FromFile(filepath);
                        image = GetBitmapFromImage(img);
                    }
                }
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting studio image - " + studioName);

            }

            return image;
        }

        /// <summary>
        /// Returns the System.Drawing image for Logos/Source/&lt;sourceType&gt;.png, or null when
        /// the file is missing or fails to load. The caller owns the returned image, and FromFile
        /// keeps the file open until it is disposed.
        /// </summary>
        public static System.Drawing.Image getSourceTypeImage(string sourceType)
        {
            System.Drawing.Image img = null;
            string path = System.IO.Path.Combine(locations.defaultThemesPath, Properties.Settings.Default.Theme, "Logos", "Source");
            string themeLocation = System.IO.Path.Combine(locations.themeLocation, Properties.Settings.Default.Theme);
            if (System.IO.Directory.Exists(themeLocation))
            {
                path = System.IO.Path.Combine(themeLocation, "Logos", "Source");
            }
            string filepath = "";
            try
            {
                filepath = System.IO.Path.Combine(path, sourceType + ".png");

                if (File.Exists(filepath))
                {
                    System.Drawing.Image wimg = System.Drawing.Image.FromFile(filepath);
                    img = wimg;
                }
            }

            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting source image - " + sourceType);
            }

            return img;
        }

        /// <summary>
        /// Returns the banner for a header kind and caches each one in its static field, so
        /// repeated calls for the same kind return the same frozen object. A cached banner is
        /// reused until it is null or under 10 pixels high (under 1 for None).
        /// </summary>
        public static BitmapImage getHeaderImage(PosterDisplayHeader h)
        {
            var image = new BitmapImage();
            try
            {
                string path = System.IO.Path.Combine(locations.defaultThemesPath, Properties.Settings.Default.Theme, "Banners");
                string themeLocation = System.IO.Path.Combine(locations.themeLocation, Properties.Settings.Default.Theme);
                if (System.IO.Directory.Exists(themeLocation))
                {
                    path = System.IO.Path.Combine(themeLocation, "Banners");
                }

                // NotSet and any kind without a case here fall through and return a fresh empty
                // BitmapImage.
                switch (h)
                {
                    case PosterDisplayHeader.NOWSHOWING:
                        if (nowplaying == null || nowplaying.Height < 10)
                        {
                            try
                            {
                                string filepath = System.IO.Path.Combine(path, "Now Playing.png");
                                System.Drawing.Image wimg = System.Drawing.Image.FromFile(filepath);
                                image = GetBitmapFromImage(wimg);
                                nowplaying = image;
                                wimg.Dispose();
                            }
                            catch (Exception ex)
                            {
                                // The fallback builds a path to Now Playing.png under the bundled
                                // default themes path for the current theme, which may resolve as
                                // an absolute or a relative URI.
                                PosterController.LogWriter.WriteLine("Error getting NowPlayingImage, using default");
                                string filepath = System.IO.Path.Combine(locations.defaultThemesPath, Properties.Settings.Default.Theme, "Banners", "Now Playing.png");
                                image = new BitmapImage(new Uri(filepath, UriKind.RelativeOrAbsolute));
                                nowplaying = image;
                            }
                        }
                        else { image = nowplaying; }
                        break;

                    case PosterDisplayHeader.COMINGSOON:
                        if (comingsoon == null || comingsoon.Height < 10)
                        {
                            try
                            {
                                string filepath = System.IO.Path.Combine(path, "Coming Soon.png");
                                System.Drawing.Image wimg = System.Drawing.Image.FromFile(filepath);
                                image = GetBitmapFromImage(wimg);
                                comingsoon = image;
                                wimg.Dispose();
                            }
                            catch (Exception ex)
                            {
                                PosterController.LogWriter.WriteLine("Error getting NowPlayingImage, using default");
                                // The other cases fall back to a relative URI into the
                                // application's bundled default banners. Whatever loads is cached
                                // even if it is small, so later calls reuse it.
                                image = new BitmapImage(new Uri("/Images/Themes/Default/Banners/Coming Soon.png", UriKind.Relative));
                                comingsoon = image;
                            }
                        }
                        else { image = comingsoon; }
                        break;

                    case PosterDisplayHeader.FEATURING:
                        if (featuring == null || featuring.Height < 10)
                        {
                            try
                            {
                                string filepath = System.IO.Path.Combine(path, "Featuring.png");
                                System.Drawing.Image wimg = System.Drawing.Image.FromFile(filepath);
                                image = GetBitmapFromImage(wimg);
                                featuring = image;
                                wimg.Dispose();
                            }
                            catch (Exception ex)
                            {
                                PosterController.LogWriter.WriteLine("Error getting FeaturingImage, using default");
                                image = new BitmapImage(new Uri("/Images/Themes/Default/Banners/Featuring.png", UriKind.Relative));
                                featuring = image;
                            }
                        }
                        else { image = featuring; }
                        break;

                    // USERDEFINED has no cache field, so each call loads it again, using the
                    // default Welcome banner on failure.
                    case PosterDisplayHeader.USERDEFINED:
                        try
                        {
                            string filepath = System.IO.Path.Combine(path, "");
                            System.Drawing.Image wimg = System.Drawing.Image.FromFile(filepath);
                            image = GetBitmapFromImage(wimg);
                            wimg.Dispose();
                        }
                        catch (Exception ex)
                        {
                            PosterController.LogWriter.WriteLine("Error getting userHeaderImage, using default");
                            image = new BitmapImage(new Uri("/Images/Themes/Default/Banners/Welcome.png", UriKind.Relative));
                        }
                        break;

                    case PosterDisplayHeader.NONE:
                        // None uses a limit of 1 pixel rather than 10, so even a very short None
                        // banner stays cached.
                        if (none == null || none.Height < 1)
                        {
                            try
                            {
                                string filepath = System.IO.Path.Combine(path, "None.png");
                                System.Drawing.Image wimg = System.Drawing.Image.FromFile(filepath);
                                image = GetBitmapFromImage(wimg);
                                none = image;
                                wimg.Dispose();
                            }
                            catch (Exception ex)
                            {
                                PosterController.LogWriter.WriteLine("Error getting NoneImage, using default");
                                image = new BitmapImage(new Uri("/Images/Themes/Default/Banners/None.png", UriKind.Relative));
                                none = image;
                            }
                        }
                        else { image = none; }
                        break;

                    case PosterDisplayHeader.WELCOME:
                        if (welcome == null || welcome.Height < 10)
                        {
                            string file = "";
                            // A user banner file replaces the theme's Welcome.png only when the
                            // setting is non-empty, at least five characters long and the file
                            // exists.
                            if (string.IsNullOrEmpty(Properties.Settings.Default.userBannerFile) || Properties.Settings.Default.userBannerFile.Length < 5 || !File.Exists(Properties.Settings.Default.userBannerFile))
                            {
                                file = System.IO.Path.Combine(path, "Welcome.png");
                            }
                            else
                            {
                                file = Properties.Settings.Default.userBannerFile;
                            }
                            try
                            {
                                System.Drawing.Image wimg = System.Drawing.Image.FromFile(file);
                                image = GetBitmapFromImage(wimg);
                                welcome = image;
                                wimg.Dispose();
                            }
                            catch (Exception ex)
                            {
                                PosterController.LogWriter.WriteLine("Error getting NowPlayingImage, using default");
                                image = new BitmapImage(new Uri("/Images/Themes/Default/Banners/Welcome.png", UriKind.Relative));
                                welcome = image;
                            }
                        }
                        else { image = welcome; }

                        break;
                }

            }
            catch { }
            return image;
        }

        /// <summary>
        /// Loads Logos/AspectRatio/&lt;aspect&gt;.png, where the file name comes from the double's
        /// ToString; for example 2.35 gives 2.35.png. ToString follows the current culture, so the
        /// decimal separator in the name does too. A zero aspect or a missing file returns an empty
        /// image.
        /// </summary>
        public static BitmapImage getAspectImage(double aspect)
        {
            BitmapImage image = new BitmapImage();
            string path = System.IO.Path.Combine(locations.defaultThemesPath, Properties.Settings.Default.Theme, "Logos", "AspectRatio");
            string themeLocation = System.IO.Path.Combine(locations.themeLocation, Properties.Settings.Default.Theme);
            if (System.IO.Directory.Exists(themeLocation))
            {
                path = System.IO.Path.Combine(themeLocation, "Logos", "AspectRatio");
            }
            string filepath = "";
            try
            {
                if (aspect == 0)
                {
                    image = new BitmapImage();
                }
                else
                {
                    filepath = System.IO.Path.Combine(path, aspect.ToString() + ".png");
                    if (File.Exists(filepath))
                    {
                        System.Drawing.Image img = System.Drawing.Image.FromFile(filepath);
                        image = GetBitmapFromImage(img);
                        img.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Only a thrown error leads to defaultaspect.png; a file that simply does not
                // exist returns the empty image without trying the default.
                try
                {
                    filepath = System.IO.Path.Combine(path, "defaultaspect.png");
                    System.Drawing.Image img = System.Drawing.Image.FromFile(filepath);
                    image = GetBitmapFromImage(img);
                    img.Dispose();
                }
                catch { }
                PosterController.LogWriter.WriteLine("Error getting aspect image - " + aspect);

            }

            return image;
        }

        /// <summary>
        /// Loads the theme's Background/background.png. No existence check is made first, so a
        /// missing file is caught, logged and returned as an empty image.
        /// </summary>
        public static BitmapImage getBackgroundImage()
        {
            BitmapImage image = new BitmapImage();
            string path = System.IO.Path.Combine(locations.defaultThemesPath, Properties.Settings.Default.Theme, "Background");
            string themeLocation = System.IO.Path.Combine(locations.themeLocation, Properties.Settings.Default.Theme);
            if (System.IO.Directory.Exists(themeLocation))
            {
                path = System.IO.Path.Combine(themeLocation, "Background");
            }
            string filepath = "";
            try
            {
                filepath = System.IO.Path.Combine(path, "background.png");
                System.Drawing.Image img = System.Drawing.Image.FromFile(filepath);
                image = GetBitmapFromImage(img);
                img.Dispose();
            }
            catch (Exception ex)
            {
                image = new BitmapImage();
                PosterController.LogWriter.WriteLine("Error getting background image");

            }

            return image;
        }


        /// <summary>
        /// Converts a GDI+ image to a WPF BitmapImage by saving it as PNG into memory and decoding
        /// that stream. The result is frozen, which makes it read-only and usable from other
        /// threads. On any error, the BitmapImage created at the start is returned as it stands
        /// after logging.
        /// </summary>
        public static BitmapImage GetBitmapFromImage(System.Drawing.Image retreievedImage)
        {
            BitmapImage img = new BitmapImage();
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    retreievedImage.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    // Save leaves the position at the end, so the stream is rewound before the
                    // decoder reads it.
                    ms.Position = 0;
                    img.BeginInit();
                    img.StreamSource = ms;
                    // OnLoad decodes the whole stream during EndInit, which is what allows the
                    // MemoryStream to be disposed when the using block ends.
                    img.CacheOption = BitmapCacheOption.OnLoad;
                    img.EndInit();
                    img.Freeze();
                }
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error in GetBipmapFromImage");
            }
            return img;
        }

        /// <summary>
        /// Downloads a URL into a System.Drawing image. A failure leaves the 1×1 placeholder, so
        /// callers get a non-null image either way.
        /// </summary>
        public static System.Drawing.Image getBitmapFromUrl(string url)
        {
            System.Drawing.Image image = new Bitmap(1, 1);
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                Stream stream = webResponse.GetResponseStream();
                image = System.Drawing.Image.FromStream(stream);
                stream.Close();
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting image from URL: " + url + " - " + ex.Message);
            }
            return image;
        }


        /// <summary>
        /// Downloads and decodes a URL straight into a WPF BitmapImage without going through GDI+.
        /// On failure the uninitialised image is returned after logging.
        /// </summary>
        public static BitmapImage getImageFromUrl(string url)
        {
            BitmapImage image = new BitmapImage();
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                using (Stream stream = webResponse.GetResponseStream())
                {
                    image.BeginInit();
                    // OnLoad makes EndInit read the full image while the response stream is still
                    // open; the using blocks close it right after.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                }
                // The image is frozen only when it can be; an exception before this point skips
                // the freeze entirely.
                if (image.CanFreeze)
                {
                    image.Freeze();
                }

            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error getting image from URL: " + url + " - " + ex.Message);
            }
            return image;
        }
        /// <summary>
        /// Points the image's StreamSource at a one-byte stream so that it no longer refers to its
        /// old stream. Null images are ignored, and any exception from the assignment is swallowed.
        /// </summary>
        public static void DisposeImage(BitmapImage image)
        {
            if (image != null)
            {
                try
                {
                    using (var stream = new System.IO.MemoryStream(new byte[1]))
                        image.StreamSource = stream;
                }
                catch (Exception e) { }
                }
        }

    }

}
