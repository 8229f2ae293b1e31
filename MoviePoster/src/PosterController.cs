/*
 * Data classes whose public properties carry poster and display information, plus a helper that
 * animates a scroll position. PosterJSON does the main work: its constructor reads a
 * PosterDisplayObject and turns its local file names into web-relative paths under "movies/<cache
 * folder>/" and "temp/". It also picks theme image paths for the rating, studio, audio,
 * resolution, aspect ratio, Rotten Tomatoes and header badges, using "transparent.png" when
 * nothing matches. ScrollBarAnimater runs a DoubleAnimation on its own dependency property and
 * copies each animated value into a ScrollViewer's horizontal offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Media.Animation;
using MoviePosterCommon;
using PosterUtilities;
using ScrollViewer = System.Windows.Controls.ScrollViewer;

namespace MoviePoster
{
    /// <summary>
    /// Holds a progress value, start and finish times as preformatted strings, and a visibility
    /// flag; the constructor only copies its four arguments.
    /// </summary>
    public class TimeJSON
    {
        public double Progress { get; set; }
        public string StartTime { get; set; }
        public string FinishTime { get; set; }
        public bool Show { get; set; }
        public TimeJSON(double progress, string startTime, string finishTime, bool show)
        {
            this.Progress = progress;
            this.StartTime = startTime;
            this.FinishTime = finishTime;
            this.Show = show;
        }
    }

    /// <summary>
    /// Holds the result of removing a display: a success flag, the display id and friendly name,
    /// and a message.
    /// </summary>
    public class removedisplayJSON
    {
        public bool success { get; set; }
        public int id { get; set; }
        public string friendlyname { get; set; }
        public string message { get; set; }
    }


    /// <summary>
    /// Describes one media flag badge. Type defaults to "image" and Sort to 0.
    /// </summary>
    public class mediaFlagJSON
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string ImagePath { get; set; }
        public string Type { get; set; }
        public int Sort { get; set; }
        /// <summary>
        /// The constructor takes imagePath before value, which is not the order the properties are
        /// declared in, so positional callers must pass (name, imagePath, value).
        /// </summary>
        public mediaFlagJSON(string name, string imagePath, string value, string type = "image", int sort = 0)
        {
            this.Sort = sort;
            this.Value = value;
            this.Name = name;
            this.ImagePath = imagePath;
            this.Type = type;
        }
    }


    public class PosterJSON
    {
        /// <summary>
        /// header, userHeader, trailerURL, poster, the thumbnail paths, refreshIntervalSecs, cast,
        /// locked and isprotected have public setters and can be changed after construction. Every
        /// other property can only be set inside this assembly.
        /// </summary>
        public MoviePosterCommon.PosterDisplayHeader header { get; set; }
        public string userHeader { get; set; }
        public MoviePosterCommon.PosterDisplayMediaType type { get; internal set; }
        /// <summary>
        /// Both lists are assigned by reference in the constructor, so they are the same list
        /// instances the source PosterDisplayObject holds.
        /// </summary>
        public List<string> posterPathList { get; internal set; }
        public List<string> fanartPathList { get; internal set; }
        public MoviePosterCommon.PosterDisplayTrailerType trailerType { get; internal set; }
        public string filename { get; internal set; }
        public string title { get; internal set; }
        public string tagline { get; internal set; }
        public string mpaaRating { get; internal set; }
        public double aspectRatio { get; internal set; }
        public string studio { get; internal set; }
        public string audioCodec { get; internal set; }
        public int audioChanels { get; internal set; }
        public string videoCodec { get; internal set; }
        public double totalTime { get; internal set; }
        public string runtime { get; internal set; }
        public string country { get; internal set; }
        public int year { get; internal set; }
        public string released { get; internal set; }
        public string dateAdded { get; internal set; }
        public string trailerURL { get; set; }
        public string resolution { get; internal set; }
        public string imdbid { get; internal set; }
        public string posterThumbnail { get; set; }
        public string poster { get; set; }
        public string genre { get; internal set; }
        public string plot { get; internal set; }
        public string plotOutline { get; internal set; }
        public string motionPosterPath { get; internal set; }
        public string discImage { get; internal set; }
        public string discImageThumbnail { get; set; }
        public string background { get; internal set; }
        public string backgroundThumbnail { get; set; }
        public string logo { get; internal set; }
        public string logoThumbnail { get; set; }
        public string banner { get; internal set; }
        public string bannerThumbnail { get; internal set; }
        public string TmdbHomepage { get; internal set; }
        public bool hasLocalTrailer { get; internal set; }
        public bool hasLocalMotionPoster { get; internal set; }
        public bool ShowMotionPoster { get; internal set; }
        public string RTcriticRating { get; internal set; }
        public string RTaudienceRating { get; internal set; }
        public string RTcriticScore { get; internal set; }
        public string RTaudienceScore { get; internal set; }
        public double userRating { get; internal set; }
        public double TmdbVoteAverage { get; internal set; }
        public int TmdbVoteCount { get; internal set; }
        /// <summary>
        /// The *IMG properties hold theme-relative image paths chosen by the constructor, or
        /// "transparent.png" when no badge applies.
        /// </summary>
        public string headerIMG { get; internal set; }
        public string resolutionIMG { get; internal set; }
        public string studioIMG { get; internal set; }
        public string audioIMG { get; internal set; }
        public string aspectIMG { get; internal set; }
        public string rtCriticIMG { get; internal set; }
        public string rtAudienceIMG { get; internal set; }
        public string mpaaIMG { get; internal set; }
        /// <summary>
        /// Filled from the upcomingPosterInterval setting, not from the source object.
        /// </summary>
        public int refreshIntervalSecs { get; set; }
        public Dictionary<string, string> cast { get; set; }
        public bool locked { get; set; }
        public bool isprotected { get; set; }

        /// <summary>
        /// Maps a Rotten Tomatoes rating word to a badge path. Critic words give "RTcritic-*" files
        /// and audience words give "RTaudience-*" files; "Spilled" uses the "Tipped" file. Any
        /// other input leaves tmpVal empty, which fails the length check and returns
        /// "transparent.png".
        /// </summary>
        private static string getRottenTomatoesImagePath(string type)
        {
            string imgNm = "";
            string tmpVal = "";

            try
            {
                // RTcritic-CertifiedFresh.png
                // RTaudience-Upright.png

                //formats:
                //RTCritic: "", "Certified Fresh", "Fresh", "Rotten"
                //RTAudience: "", "Upright", "Spilled"
                switch (type)
                {
                    case "Certified Fresh":
                        tmpVal = "RTcritic-CertifiedFresh"; break;
                    case "Fresh":
                        tmpVal = "RTcritic-Fresh"; break;
                    case "Rotten":
                        tmpVal = "RTcritic-Rotten"; break;
                    case "Upright":
                        tmpVal = "RTaudience-Upright"; break;
                    case "Spilled":
                        tmpVal = "RTaudience-Tipped"; break;
                }
                // Every mapped name is longer than three characters, so this test only separates a
                // matched rating from the empty default.
                if (tmpVal.Length > 3)
                {
                    imgNm = "theme/Logos/RottenTomatoes/" + tmpVal + ".png";
                }
                else
                {
                    imgNm = "transparent.png";
                }
            }
            catch (Exception)
            {
                // When an exception is caught, imgNm keeps its initial empty string and that is
                // returned.
                PosterController.LogWriter.WriteLine("Error getting RottenTomatoes image - " + type);
            }
            return imgNm;
        }

        /// <summary>
        /// The whole conversion runs inside one try block. If any step throws, the message is
        /// logged and every property not yet assigned keeps its default (null or 0). For example, a
        /// missing movieCacheLocation makes Directory.GetDirectories throw, so no image paths are
        /// set. The forDisplay parameter is not read here.
        /// </summary>
        public PosterJSON(PosterDisplayObject pdo, bool forDisplay = true)
        {
            try
            {
                this.header = pdo.header;
                this.type = pdo.type;
                this.refreshIntervalSecs = Properties.Settings.Default.upcomingPosterInterval;
                this.trailerType = pdo.trailerType;
                this.filename = pdo.filename != null ? pdo.filename : "";
                this.title = pdo.title != null ? pdo.title : "";
                this.tagline = pdo.tagline != null ? pdo.tagline : "";
                this.mpaaRating = pdo.mpaaRating != null ? pdo.mpaaRating.Trim() : "";
                this.aspectRatio = pdo.aspectRatio;
                this.studio = pdo.studio != null ? pdo.studio.Trim() : "";
                this.audioCodec = string.IsNullOrWhiteSpace(pdo.audioCodec) == false ? pdo.audioCodec.Trim() : "";
                this.audioChanels = pdo.audioChanels;
                this.videoCodec = pdo.videoCodec != null ? pdo.videoCodec.Trim() : "";
                this.totalTime = pdo.totalTime;
                this.runtime = pdo.runtime != null ? pdo.runtime : "";
                this.country = pdo.country != null ? pdo.country : ""; ;
                this.year = pdo.year;
                this.released = pdo.released.ToShortDateString();
                this.posterPathList = pdo.posterPathList;
                this.fanartPathList = pdo.fanartPathList;
                this.TmdbHomepage = pdo.TmdbHomepage;
                this.TmdbVoteAverage = pdo.TmdbVoteAverage;
                this.TmdbVoteCount = pdo.TmdbVoteCount;
                this.locked = pdo.locked;
                this.isprotected = pdo.isprotected;
                this.resolution = pdo.resolution != null ? pdo.resolution : "";
                this.imdbid = pdo.imdbid;
                string tmpOldPath = "";
                // The movie's cache folder is normally named "<imdbid>-<title>" after
                // MakeValidFileName. For example, imdbid "tt123" and title "Alien" give
                // "tt123-Alien".
                string cachePath = Path.Combine(locations.movieCacheLocation, nfo_tools.MakeValidFileName(pdo.imdbid + "-" + pdo.title));
                if (Directory.Exists(cachePath))
                {
                    tmpOldPath = nfo_tools.MakeValidFileName(pdo.imdbid + "-" + pdo.title);
                }
                else
                {
                    List<string> fl = Directory.GetDirectories(locations.movieCacheLocation, pdo.imdbid + "-*").ToList();
                    if (fl.Count > 0)
                        tmpOldPath = new DirectoryInfo(fl[0]).Name;
                }
                // Thumbnails already under custom/, trivia/ or temp/ are used unchanged, except
                // for leading slashes, as both the full image and the thumbnail.
                if (pdo.thumbnail != null && (pdo.thumbnail.Contains("custom/") || pdo.thumbnail.Contains("trivia/") || pdo.thumbnail.Contains("temp/")))
                {
                    this.poster = pdo.thumbnail.TrimStart(new char[] { '/' });
                    this.posterThumbnail = pdo.thumbnail.TrimStart(new char[] { '/' });
                }
                else
                {
                    // Otherwise the full image is served from the movie's cache folder and the
                    // thumbnail from temp/. For example, "/poster.jpg" with folder "tt123-Alien"
                    // gives "movies/tt123-Alien/poster.jpg" and "temp/poster.jpg".
                    this.poster = pdo.thumbnail == null ? "" : "movies/" + tmpOldPath + "/" + pdo.thumbnail.TrimStart(new char[] { '/' });
                    this.posterThumbnail = pdo.thumbnail == null ? "" : "temp/" + pdo.thumbnail.TrimStart(new char[] { '/' });
                }
                // Backgrounds follow the same custom/trivia/temp rule as the poster thumbnail.
                if (pdo.background != null && (pdo.background.Contains("custom/") || pdo.background.Contains("trivia/") || pdo.background.Contains("temp/")))
                {
                    this.background = pdo.background.TrimStart(new char[] { '/' });
                    this.backgroundThumbnail = pdo.background.TrimStart(new char[] { '/' });
                }
                else
                {
                    this.background = pdo.background == null ? "" : "movies/" + tmpOldPath + "/" + pdo.background.TrimStart(new char[] { '/' });
                    this.backgroundThumbnail = pdo.background == null ? "" : "temp/" + pdo.background.TrimStart(new char[] { '/' });
                }
                string tmpTURL = "";
                // Values of five characters or fewer are treated as no trailer. Only the file name
                // is kept, and the trailer is assumed to sit in the cache folder.
                if (pdo.trailerURL != null && pdo.trailerURL.Length > 5)
                {
                    try
                    {
                        // If FileInfo rejects the path, the empty catch leaves tmpTURL as "", so
                        // trailerURL ends up empty.
                        tmpTURL = "movies/" + tmpOldPath + "/" + new FileInfo(pdo.trailerURL).Name;
                    }
                    catch
                    {
                    }
                }
                // Spaces are URL-encoded. The escaped literal removes the four-character text
                // backslash-r-backslash-n, not a real line break. For example, "My Movie.mp4"
                // becomes "movies/tt123-Alien/My%20Movie.mp4".
                this.trailerURL = tmpTURL.Replace(" ", "%20").Replace("\\r\\n", ""); //destination trailer
                this.genre = pdo.genre != null ? pdo.genre : "";
                this.plot = pdo.plot != null ? pdo.plot : "";
                this.plotOutline = pdo.plotOutline != null ? pdo.plotOutline : "";
                try
                {
                    // Only the file name of the motion poster is kept. If FileInfo throws, the
                    // empty catch leaves the property null rather than "".
                    this.motionPosterPath = pdo.motionPosterPath == null ? "" : "movies/" + tmpOldPath + "/" + new FileInfo(pdo.motionPosterPath).Name.TrimStart(new char[] { '/' });
                }
                catch
                {
                }
                // Unlike poster and background, disc, logo and banner images always map to the
                // cache folder, whatever prefix they already have.
                this.discImage = pdo.discImage == null ? "" : "movies/" + tmpOldPath + "/" + pdo.discImage.TrimStart(new char[] { '/' });
                this.logo = pdo.logo == null ? "" : "movies/" + tmpOldPath + "/" + pdo.logo.TrimStart(new char[] { '/' });
                this.banner = pdo.banner == null ? "" : "movies/" + tmpOldPath + "/" + pdo.banner.TrimStart(new char[] { '/' });
                this.discImageThumbnail = pdo.discImage == null ? "" : "temp/" + pdo.discImage.TrimStart(new char[] { '/' });
                this.logoThumbnail = pdo.logo == null ? "" : "temp/" + pdo.logo.TrimStart(new char[] { '/' });
                this.bannerThumbnail = pdo.banner == null ? "" : "temp/" + pdo.banner.TrimStart(new char[] { '/' });
                this.ShowMotionPoster = pdo.ShowMotionPoster;
                // These lookups are keyed by imdbid and skipped when it is null, giving false or
                // "".
                this.hasLocalTrailer = pdo.imdbid == null ? false : nfo_tools.hasLocalTrailer(pdo.imdbid);
                this.hasLocalMotionPoster = pdo.imdbid == null ? false : nfo_tools.hasLocalMotionPoster(pdo.imdbid);
                // In a .NET custom format string "/" is the current culture's date separator, so
                // this may not print slashes on every system.
                this.dateAdded = pdo.imdbid == null ? "" : nfo_tools.getDateAdded(pdo.imdbid).ToString("yyyy/MM/dd HH:mm");
                this.RTcriticRating = pdo.RTcriticRating == null ? "" : pdo.RTcriticRating;
                this.RTaudienceRating = pdo.RTaudienceRating == null ? "" : pdo.RTaudienceRating;
                this.RTcriticScore = pdo.RTcriticScore == null ? "" : pdo.RTcriticScore;
                this.RTaudienceScore = pdo.RTaudienceScore == null ? "" : pdo.RTaudienceScore;
                this.userRating = pdo.userRating;
                // image tags
                string audioImagePath = @"theme/Logos/Audio/";
                string studioImagePath = @"theme/Logos/Studio/";
                string mpaaImagePath = @"theme/Logos/MPAA/";
                // The rating is matched after ToUpper, so only upper-case case labels can ever
                // match. The default branch uses the original, untrimmed text.
                string mpaaTmp = pdo.mpaaRating != null ? pdo.mpaaRating : "";
                //http://www.filmratings.com/TheRatings/ratings_list.aspx
                switch (mpaaTmp.ToUpper())
                {
                    case "US:R":
                    case "USA:R":
                    case "RATED R":
                    case "R":
                        mpaaImagePath += "mpaa_r.png"; break;
                    case "PG-13":
                        mpaaImagePath += "mpaa_pg13.png"; break;
                    case "US:G":
                    case "USA:G":
                    case "RATED G":
                    case "G":
                        mpaaImagePath += "mpaa_g.png"; break;
                    case "PG":
                    case "RATED PG":
                        mpaaImagePath += "mpaa_pg.png"; break;
                    case "NC-17":
                    case "US:NC-17":
                    case "USA:NC-17":
                    case "RATED NC-17":
                        mpaaImagePath += "mpaa_nc17.png"; break;
                    case "NR":
                    case "NOT YET RATED":
                    case "NOT RATED":
                        mpaaImagePath += "mpaa_nr.png"; break;
                    case "E - EVERYONE":
                    case "E":
                        // The base path ends in '/', so Path.Combine adds no second separator and
                        // gives the same form as the += branches.
                        mpaaImagePath = Path.Combine(mpaaImagePath, "esrb-everyone.png"); break;
                    case "E10+ - EVERYONE 10+":
                    case "E10+ - Everyone 10+":
                    case "E10+":
                        mpaaImagePath = Path.Combine(mpaaImagePath, "esrb-e10.png"); break;
                    case "EC - EARLY CHILDHOOD":
                    case "EC":
                        mpaaImagePath = Path.Combine(mpaaImagePath, "esrb-ec.png"); break;
                    case "T - TEEN":
                    case "T":
                        mpaaImagePath = Path.Combine(mpaaImagePath, "esrb-teen.png"); break;
                    case "M - MATURE":
                    case "M":
                        mpaaImagePath = Path.Combine(mpaaImagePath, "esrb-mature.png"); break;
                    case "TV-G":
                        mpaaImagePath += "TV-G_Certificate_US.png"; break;
                    case "TV-MA":
                        mpaaImagePath += "TV-MA_Certificate_US.png"; break;
                    case "TV-PG":
                        mpaaImagePath += "TV-PG_Certificate_US.png"; break;
                    case "TV-Y":
                        mpaaImagePath += "tv-y.png"; break;
                    case "TV-Y7":
                        mpaaImagePath += "tv-y7.png"; break;
                    case "TV-14":
                        mpaaImagePath += "TV-14_Certificate_US.png"; break;
                    // An unknown rating is looked up as a file in the current theme's Logos/MPAA
                    // folder, adding ".png" if needed. For example, "PG-15" checks
                    // "<theme>/Logos/MPAA/PG-15.png". If the file is missing, the badge is
                    // transparent.
                    default:
                        string themeDir = Path.Combine(locations.themeLocation, Properties.Settings.Default.Theme);
                        string tmpEND = pdo.mpaaRating != null ? pdo.mpaaRating : "";
                        if (tmpEND.EndsWith(".png") == false)
                            tmpEND += ".png";
                        if (File.Exists(Path.Combine(themeDir, "Logos", "MPAA", tmpEND)))
                        {
                            mpaaImagePath += tmpEND;
                        }
                        else
                        {
                            mpaaImagePath = "transparent.png";
                        }
                        break;
                }
                string chanels = "";
                // The channel count is added to the audio badge name only when it is positive. For
                // example, codec "DTS" with 6 channels later gives "theme/Logos/Audio/DTS6.png".
                if (pdo.audioChanels > 0)
                {
                    chanels = "" + pdo.audioChanels.ToString();
                }
                // set header first.
                MoviePosterCommon.PosterDisplayHeader h = default(MoviePosterCommon.PosterDisplayHeader);
                // userHeader at the enum's default value means "not set", so the object's own
                // header is used. A user choice equal to that default cannot be told apart from no
                // choice.
                if (pdo.userHeader == default(MoviePosterCommon.PosterDisplayHeader))
                {
                    h = pdo.header;
                }
                else
                {
                    h = (MoviePosterCommon.PosterDisplayHeader)pdo.userHeader;
                }
                string headerImgPath = "";
                // A header value not listed here leaves headerImgPath "" and this.userHeader null.
                switch (h)
                {
                    case MoviePosterCommon.PosterDisplayHeader.COMING_SOON:
                        this.userHeader = "Coming Soon"; headerImgPath = "theme/Banners/Coming%20Soon.png"; break;
                    case MoviePosterCommon.PosterDisplayHeader.NOW_PLAYING:
                        this.userHeader = "Now Playing"; headerImgPath = "theme/Banners/Now%20Playing.png"; break;
                    case MoviePosterCommon.PosterDisplayHeader.NEW:
                        this.userHeader = "Featuring"; headerImgPath = "theme/Banners/Featuring.png"; break;
                    case MoviePosterCommon.PosterDisplayHeader.WELCOME:
                        this.userHeader = "Welcome"; headerImgPath = "theme/Banners/Welcome.png";
                        // The custom banner is used only when the setting is non-empty, at least
                        // five characters long and names an existing file. Otherwise the theme's
                        // Welcome banner stays.
                        if (string.IsNullOrEmpty(Properties.Settings.Default.userBannerFile) || Properties.Settings.Default.userBannerFile.Length < 5 || File.Exists(Properties.Settings.Default.userBannerFile) == false)
                        {

                            headerImgPath = "theme/Banners/Welcome.png";
                        }
                        else
                        {
                            // The banner is copied into the web folder under a hash-based name and
                            // served from /temp/. It is copied only if that name is not present
                            // yet, so a changed file with the same hash name is not copied again.
                            string m = nfo_tools.CalculateMD5Hash(Properties.Settings.Default.userBannerFile);
                            // Path.GetExtension returns the extension with its dot, so the URL and
                            // the copied file name both take the form "<hash>..png". Because both
                            // are built the same way, they match.
                            headerImgPath = "/temp/" + m + "." + Path.GetExtension(Properties.Settings.Default.userBannerFile);
                            string cachedBJPath = Path.Combine(locations.weblocation, m + "." + Path.GetExtension(Properties.Settings.Default.userBannerFile));
                            if (File.Exists(cachedBJPath) == false)
                                File.Copy(Properties.Settings.Default.userBannerFile, cachedBJPath);
                        }
                        break;
                    case MoviePosterCommon.PosterDisplayHeader.NONE:
                        this.userHeader = "None"; headerImgPath = "transparent.png"; break; //blank for no header
                }
                this.mpaaIMG = mpaaImagePath;
                this.headerIMG = headerImgPath;
                // These checks use the already-normalized properties, so null has become "" and
                // studio and audio codec are trimmed. A value must be at least two characters long
                // to get a badge.
                this.resolutionIMG = resolution != null && resolution.Length > 1 ? @"theme/Logos/Resolution/" + resolution + ".png" : "transparent.png";
                // The double is turned into text with the current culture. For example, 2.35 gives
                // "theme/Logos/AspectRatio/2.35.png" where the decimal separator is a dot.
                this.aspectIMG = aspectRatio > 0 ? @"theme/Logos/AspectRatio/" + aspectRatio + ".png" : "transparent.png";
                this.studioIMG = studio != null && studio.Length > 1 ? studioImagePath + studio + ".png" : "transparent.png";
                this.audioIMG = audioCodec != null && audioCodec.Length > 1 ? audioImagePath + audioCodec + chanels + ".png" : "transparent.png";
                this.rtCriticIMG = pdo.RTcriticRating != null && pdo.RTcriticRating.Length > 1 ? getRottenTomatoesImagePath(pdo.RTcriticRating) : "transparent.png";
                this.rtAudienceIMG = pdo.RTaudienceRating != null && pdo.RTaudienceRating.Length > 1 ? getRottenTomatoesImagePath(pdo.RTaudienceRating) : "transparent.png";
                // A null cast becomes an empty dictionary, so readers can enumerate it without a
                // null check.
                this.cast = pdo.cast != null ? pdo.cast : new Dictionary<string, string>();

            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error creating PosterJSON: " + ex.Message);
            }
        }
    }
    /// <summary>
    /// Derives from UIElement so it can own an animatable dependency property. Each step of the
    /// DoubleAnimation changes ScrollOffset, and the change callback pushes that value to the
    /// ScrollViewer as a horizontal offset.
    /// </summary>
    internal class ScrollBarAnimater : UIElement
    {
        private ScrollViewer sv;

        /// <summary>
        /// The property defaults to 0.0, and OnScrollOffsetChanged runs on every value change,
        /// including each animation tick.
        /// </summary>
        public static readonly DependencyProperty ScrollOffsetProperty =
          DependencyProperty.Register("ScrollOffset",
            typeof(double), typeof(ScrollBarAnimater),
            new FrameworkPropertyMetadata(0.0, OnScrollOffsetChanged));

        public double ScrollOffset
        {
            get { return (double)GetValue(ScrollOffsetProperty); }
            set { SetValue(ScrollOffsetProperty, value); }
        }

        private static void OnScrollOffsetChanged(DependencyObject obj,
          DependencyPropertyChangedEventArgs args)
        {
            ScrollBarAnimater sba = obj as ScrollBarAnimater;

            // Callbacks for objects that are not ScrollBarAnimater instances are ignored.
            if (sba != null)
                sba.sv.ScrollToHorizontalOffset(sba.ScrollOffset);
        }

        public ScrollBarAnimater(ScrollViewer scrollViewer, DoubleAnimation doubleAnimation)
        {
            // sv must be stored before BeginAnimation, because the animation can raise the change
            // callback at once and the callback dereferences sv.
            this.sv = scrollViewer;
            // The animation starts as soon as the object is constructed. There is no separate
            // start call.
            this.BeginAnimation(ScrollOffsetProperty, doubleAnimation);
        }
    }
}
