/*
 * Holds one item shown as a poster: a movie, TV show or game, with its text details, ratings,
 * artwork paths and optional loaded images. The constructors copy fields from TMDb movie or TV
 * objects or from game data, and the movie constructor also calls TMDb for the cast, the
 * certification and a trailer. applyDefaultFlags then fills resolution, audio and aspect values
 * that are still empty. The update methods look the item up again by the prefix of imdbid: "tt"
 * means a movie looked up by IMDb id, and other ids not starting with "gb" or "gdb" are parsed as
 * a TMDb TV id. Every network or parse failure is swallowed, so fields keep whatever they held
 * before the failing step; Dispose releases the two bitmaps through ImageGetter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Net;
using WatTmdb.V3;

namespace MoviePosterCommon
{            
    // The files spell one header, media type or trailer type in several ways: each other
    // spelling shares the value of the name it stands for.
    public enum PosterDisplayHeader { undefined = 0, nowPlaying = 1, comingSoon = 2, welcome = 3, none = 4, featuring = 5, user = 6,
        /// <summary>
        /// Names without an initializer continue counting from user (6), so MOVIELIST through
        /// trivia take the values 7 to 19. Because the aliases below share values, ToString on a
        /// shared value may return any of its names, while Enum.Parse accepts every spelling.
        /// </summary>
        MOVIELIST, MovTrailers, NowPosting, SimilarHeader, SonarrOnDeckGrid, Specials,
        TheaterInfo, Title, headerPoster, opacityoff, pressH, quote, trivia,
        Default = undefined, Defaultheader = undefined, NotSet = undefined, Undefined = undefined,
        Unknown = undefined, unknown = undefined,
        NOWPLAYING = nowPlaying, NOWSHOWING = nowPlaying, NOW_PLAYING = nowPlaying, NowPlaying = nowPlaying,
        NowPlayingheader = nowPlaying, Now_Playing = nowPlaying, now_playing = nowPlaying,
        nowplaying = nowPlaying, movieInProgress = nowPlaying, MovNowPlaying = nowPlaying,
        COMINGSOON = comingSoon, COMING_SOON = comingSoon, ComingSoon = comingSoon, ComingSoonheader = comingSoon,
        WELCOME = welcome, Welcome = welcome, Welcomeheader = welcome, Rules = welcome, Theater = welcome,
        THEATERLOGO = welcome, in_theaters = welcome, banner = welcome,
        NONE = none, None = none, Noheader = none, Blank = none,
        FEATURING = featuring, Featuring = featuring, Featuringheader = featuring, NEW = featuring,
        USERDEFINED = user, Userheader = user, custom = user };
    /// <summary>
    /// movie through unknown take the values 0 to 10, so a default value of this type is movie; an
    /// object built by the parameterless constructor therefore reports movie.
    /// </summary>
    public enum PosterDisplayMediaType { movie, audio, video, movie3d, game, other, trivia, home, TV, imsgram, unknown,
        Movie = movie, mediaTypeMovie = movie, Music = audio, music = audio, Game = game, Special = trivia,
        Theater = home, TheaterInfo = home, in_theaters = home, tv = TV, mediaTypeEpisode = TV };
    
    /// <summary>
    /// local is 0 and is the default, and the TMDb movie constructor never sets trailerType, so a
    /// movie keeps local even when its trailerURL holds a YouTube source.
    /// </summary>
    public enum PosterDisplayTrailerType { local, youTube, none, Music, Stream, XBMCTV,
        Local = local, YouTube = youTube, Youtube = youTube, youtube = youTube, Online = youTube };    

    public class PosterDisplayObject : IDisposable
    {
        #region member variables                
        /// <summary>
        /// The movie and TV constructors set comingSoon and the game constructor sets welcome; the
        /// other constructors leave it at undefined.
        /// </summary>
        public PosterDisplayHeader header { get; set; }
        public PosterDisplayHeader userHeader { get; set; }
        public String userHeaderImage { get; set; }
        public PosterDisplayMediaType type { get; set; }
        public List<String> posterPathList { get; set; }
        public List<String> fanartPathList { get; set; }
        /// <summary>
        /// Filled only by the game constructor when getPoster is true; Dispose passes it to
        /// ImageGetter.DisposeImage.
        /// </summary>
        public BitmapImage poster { get; set; }
        public BitmapImage fanartImage { get; set; }
        public List<BitmapImage> posterList { get; set; }
        public List<BitmapImage> fanartList { get; set; }
        public PosterDisplayTrailerType trailerType { get; set; }
        public String filename { get; set; }
        public String title { get; set; }
        public String tagline { get; set; }
        public String mpaaRating { get; set; }
        /// <summary>
        /// Zero means not known; applyDefaultFlags replaces a zero with the caller's flag or 2.35.
        /// </summary>
        public double aspectRatio { get; set; }
        public String studio { get; set; }
        public String audioCodec { get; set; }
        public int audioChanels { get; set; }
        public String videoCodec { get; set; }
        /// <summary>
        /// The movie constructor copies movie.runtime here as a double and sets 0 if the conversion
        /// throws.
        /// </summary>
        public double totalTime { get; set; }
        public String runtime { get; set; }
        public String country { get; set; }
        /// <summary>
        /// Set only from the TMDb release date in the movie constructor; it stays 0 when that date
        /// is missing or does not parse.
        /// </summary>
        public int year { get; set; }
        public DateTime released { get; set; }
        public String trailerURL { get; set; }
        public String resolution { get; set; }
        /// <summary>
        /// Holds an IMDb id such as "tt1234567" for TMDb movies, the TMDb TV id as a decimal string
        /// for TV shows, and the game database id for games. updateRatingInfo, updatePlotInfo,
        /// updateCastInfo and updateRottenTomatoesInfo all branch on its prefix.
        /// </summary>
        public String imdbid { get; set; }
        public String thumbnail { get; set; }
        public String genre { get; set; }        
        public String plot { get; set; }
        public String plotOutline { get; set; }        
        public String motionPosterPath { get; set; }
        public String discImage { get; set; }
        public String background { get; set; }
        public String logo { get; set; }
        public String banner { get; set; }     
        public bool ShowMotionPoster { get; set; }
        /// <summary>
        /// The two ratings count as missing while null or at most two characters long;
        /// updateRottenTomatoesInfo then refetches all four RT values.
        /// </summary>
        public string RTcriticRating { get; set; }
        public string RTaudienceRating { get; set; }
        /// <summary>
        /// Scores are stored with a "%" suffix, and a critics score of "-1" is stored as three
        /// spaces.
        /// </summary>
        public string RTcriticScore { get; set; }
        public string RTaudienceScore { get; set; }        
        public double userRating { get; set; }        
        public string TmdbHomepage { get; set; }
        public double TmdbVoteAverage { get; set; }
        public int TmdbVoteCount { get; set; }
        public int tmdbid { get; set; }
        /// <summary>
        /// Every constructor sets both flags to false.
        /// </summary>
        public bool locked { get; set; }
        public bool isprotected { get; set; }
        /// <summary>
        /// Maps actor name to character name. Dictionary.Add throws on a repeated name, so the
        /// movie constructor wraps each add and keeps the first character listed for an actor.
        /// </summary>
        public Dictionary<string, string> cast { get; set; }        
        /// <summary>
        /// Kept by the TMDb movie constructors, so the source object stays reachable after
        /// construction.
        /// </summary>
        public TmdbMovie movie = null;        
        #endregion member variables

        #region TmdbApi
        /// <summary>
        /// One client per object, used by the movie constructor for cast and trailers and by the
        /// update methods; getMovieRating builds its own client with APIKeys.tmdbkey and the
        /// caller's language.
        /// </summary>
        Tmdb tmdb = new Tmdb("YOUR_TMDB_API_KEY", "en");
        #endregion TmdbApi

        /// <summary>
        /// Apart from the two flags every field stays at its default, so imdbid is null and the
        /// update methods throw inside their try blocks and return false.
        /// </summary>
        public PosterDisplayObject()
        {
            locked = false;
            isprotected = false;
        }

        /// <summary>
        /// Builds an item from a TMDb TV show but keeps type as movie. imdbid receives the numeric
        /// TV id, which routes later updates to GetTVInfo rather than the IMDb lookup.
        /// </summary>
        public PosterDisplayObject(TmdbTv tv)
        {
            type = PosterDisplayMediaType.movie;
            header = PosterDisplayHeader.comingSoon;
            try
            {                
                locked =false;
                isprotected = false;
                title = tv.name ?? "";                    
                tagline = tv.name ?? "";
                aspectRatio = 0;
                audioCodec = "";
                audioChanels = 0;
                videoCodec = "";
                totalTime = 0;
                cast = new Dictionary<string, string>();
                motionPosterPath = "";
                ShowMotionPoster = false;
                // "0" is one character long, so applyDefaultFlags treats it as missing and
                // replaces it.
                resolution = "0";
                int id = tv.id;                                    
                imdbid = Convert.ToString(tv.id);
                thumbnail = tv.poster_path ?? "";
                System.ComponentModel.DateTimeConverter dtConverter = new System.ComponentModel.DateTimeConverter();
                
                // Reading networks is the last step, so if it throws, the catch keeps every field
                // already set and leaves studio unset; studio is stored in lower case.
                if (tv.networks.Count > 0)
                {
                    studio = tv.networks[0].name.ToLower();
                }
            }                       
            catch (Exception ex)
            {                 
            }            
        }

        /// <summary>
        /// Fills resolution, audio codec and aspect ratio only where they are still empty, in that
        /// order. For example, resolution "0" with an empty resolution flag becomes "1080", and a
        /// title of "Avatar 3D" then forces "3dbd" whatever the flag was.
        /// </summary>
        public void applyDefaultFlags(string defaultResolutionFlag, string defaultAudioFlag, double defaultAspectFlag)
        {
            try
            {
                // Any value shorter than two characters counts as missing, which covers null,
                // empty and the "0" the constructors set.
                if (resolution == null || resolution.Length < 2 || 
                    string.IsNullOrWhiteSpace(resolution) || string.IsNullOrEmpty(resolution))
                {
                    if (string.IsNullOrEmpty(defaultResolutionFlag))
                    {
                        resolution = "1080";
                    }
                    else
                    {
                        resolution = defaultResolutionFlag;
                    }
                }
                // Runs after the resolution default so that a 3D title (case-insensitive)
                // overrides any flag. A null title throws here, and the outer catch then skips the
                // audio and aspect defaults.
                if (title.ToUpper().Contains("3D"))
                {
                    resolution = "3dbd";
                }

                if (audioCodec == null || audioCodec.Length < 2 
                    || string.IsNullOrWhiteSpace(audioCodec) || string.IsNullOrEmpty(audioCodec))
                {
                    // With no caller flag the codec becomes "dtshd_ma" and audioChanels is left as
                    // it was; only a caller flag resets the channel count to 0.
                    if (string.IsNullOrEmpty(defaultAudioFlag))
                    {
                        audioCodec = "dtshd_ma";
                    }
                    else
                    {
                        audioCodec = defaultAudioFlag;
                        audioChanels = 0;
                    }
                }


                if (aspectRatio == 0)
                {
                    // Written as !(x > 0) so that zero, negative and NaN flags all fall back to
                    // 2.35; for example, a flag of -1 gives 2.35.
                    if (!(defaultAspectFlag > 0))
                    {
                        aspectRatio = 2.35;
                    }
                    else
                    {
                        try
                        {
                            aspectRatio = defaultAspectFlag;
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }                

        /// <summary>
        /// The (movie, lang) constructor runs first and sets background from backdrop_path. A
        /// non-null extra then overwrites background, banner and logo, even with null values.
        /// </summary>
        public PosterDisplayObject(TmdbMovie movie, ExtraArtObject extra, string lang)
            : this(movie, lang)
        {
            if (extra != null)
            {
                background = extra.backgroundImage;
                banner = extra.bannerImage;
                logo = extra.logo;                
            }
        }

             
        /// <summary>
        /// Looks up the certification for country "US" among the movie's release countries. The
        /// loop does not stop at a match, so the last US entry wins. Any failure or a missing US
        /// entry returns "".
        /// </summary>
        public static string getMovieRating(TmdbMovie movie, string lang)
        {
            string rating = "";
            try
            {
                Tmdb tmdbTemp = new Tmdb(MoviePosterCommon.APIKeys.tmdbkey, lang);
                TmdbMovieReleases movieRelease = tmdbTemp.GetMovieReleases(movie.id);
                
                if (movieRelease!=null)
                {
                    foreach (ReleaseCountry country in movieRelease.countries)
                    {
                        if (country.iso_3166_1 == "US")
                        {
                            rating = country.certification;
                        }
                    }
                }
            }
            catch
            {
            }     
            return rating;
        }

        /// <summary>
        /// Fills the item from a TMDb movie in one pass and makes further TMDb calls for the cast,
        /// the certification and trailers. The steps share one outer try, so a throw from
        /// production_companies, genres or the date stops the later steps and leaves those fields
        /// unset.
        /// </summary>
        public PosterDisplayObject(TmdbMovie movie, string lang)
        {
            type = PosterDisplayMediaType.movie;
            header = PosterDisplayHeader.comingSoon;
            this.movie = movie;
            try
            {
                locked = false;
                isprotected = false;
                title = movie.title ?? "";
                tagline = movie.tagline ?? "";
                thumbnail = movie.poster_path ?? "";
                background = movie.backdrop_path ?? "";
                TmdbHomepage = movie.homepage ?? "";
                TmdbVoteAverage = movie.vote_average;
                TmdbVoteCount = movie.vote_count;
                tmdbid = movie.id;
                aspectRatio = 0;
                runtime = movie.runtime.ToString();
                cast = new Dictionary<string, string>();
                // A failed cast request leaves cast as an empty dictionary rather than null.
                try
                {
                    TmdbMovieCast cast1 = tmdb.GetMovieCast(movie.id);
                    foreach (Cast castMember in cast1.cast)
                    {
                        // Per-member try: a repeated actor name makes Add throw, and only that
                        // member is skipped.
                        try
                        {
                            cast.Add(castMember.name, castMember.character);
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
                audioCodec = "";
                audioChanels = 0;
                videoCodec = "";
                plotOutline = movie.overview ?? "";
                try
                {
                    int temp = movie.runtime;
                    totalTime = Convert.ToDouble(movie.runtime);
                }
                catch
                {
                    totalTime = 0;
                }
            
                motionPosterPath = "";
                ShowMotionPoster = false;
                resolution = "0";
                imdbid = movie.imdb_id ?? "";
                System.ComponentModel.DateTimeConverter dtConverter = new System.ComponentModel.DateTimeConverter();
                try
                {
                    // getMovieRating already returns "" on failure, so mpaaRating is "" rather
                    // than null whenever the call completes.
                    mpaaRating = getMovieRating(movie, lang);
                }
                catch
                {
                }
                try
                {
                    // Picks the trailer in three steps: the first YouTube entry, then the first
                    // whose name contains "official", and only if none does, the first whose name
                    // contains "trailer". For example, with names "Teaser", "Trailer 2" and
                    // "Official Trailer", the choice is "Official Trailer" and the second loop
                    // does nothing because found is already true.
                    TmdbMovieTrailers trailers = tmdb.GetMovieTrailers(movie.id, lang);
                    if (trailers.youtube.Count > 0)
                    {
                        trailerURL = trailers.youtube[0].source;
                        bool found = false;
                        foreach (Youtube you in trailers.youtube)
                        {
                            if (!found && you.name.ToLower().Contains("official"))
                            {
                                trailerURL = you.source;
                                found = true;
                            }
                        }
                        foreach (Youtube you in trailers.youtube)
                        {
                            if (!found && you.name.ToLower().Contains("trailer"))
                            {
                                trailerURL = you.source;
                                found = true;
                            }
                        }
                    }

                }
                catch
                {
                }
                if (movie.production_companies.Count > 0)
                {
                    // Only the first production company is kept, in lower case.
                    studio = movie.production_companies[0].name.ToLower();
                }
                if (movie.genres.Count > 0)
                {
                    genre = movie.genres[0].name;
                }
                // The date string is parsed with DateTimeConverter; a string that does not parse
                // throws, and the outer catch leaves year at 0.
                if (movie.release_date != null)
                {
                    year = ((DateTime)dtConverter.ConvertFromString(movie.release_date)).Year;
                }
            }
            catch (Exception ex)
            {               
            }
        }

        /// <summary>
        /// Refreshes the vote count and average from TMDb and returns true only when the vote count
        /// changed. Ids starting with "tt" and without "_" are looked up as movies, and tmdbid is
        /// updated too; ids not starting with "gb" or "gdb" are parsed as TV ids, for example
        /// "12345" calls GetTVInfo(12345). An id that does not parse throws inside the inner try,
        /// and the method returns false.
        /// </summary>
        public bool updateRatingInfo()
        {
            bool updated = false;
            try
            {
                if (imdbid.StartsWith("tt") && !imdbid.Contains("_"))
                {
                    try
                    {
                        TmdbMovie tm = tmdb.GetMovieByIMDB(imdbid, "en");
                        if (tm != null)
                        {
                            int curVoteCount = TmdbVoteCount;
                            // Only a change in vote count triggers the update; an equal count
                            // leaves the stored average as it is.
                            if (curVoteCount != tm.vote_count)
                            {
                                tmdbid = tm.id;
                                int newVoteCount = tm.vote_count;
                                TmdbVoteCount = tm.vote_count;
                                double voteAve = tm.vote_average;
                                TmdbVoteAverage = tm.vote_average;

                                updated = true;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                else if (!imdbid.StartsWith("gb") && !imdbid.StartsWith("gdb"))
                {
                    try
                    {
                        TmdbTv tm = tmdb.GetTVInfo(Convert.ToInt32(imdbid), "en");
                        if (tm != null)
                        {
                            int curVoteCount = TmdbVoteCount;
                            // Unlike the movie branch, this branch leaves tmdbid unchanged.
                            if (curVoteCount != tm.vote_count)
                            {
                                int newVoteCount = tm.vote_count;
                                TmdbVoteCount = tm.vote_count;
                                double voteAve = tm.vote_average;
                                TmdbVoteAverage = tm.vote_average;
                                updated = true;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {                
            }
            return updated;
        }

        /// <summary>
        /// Fetches the overview only when plotOutline is null or at most two characters long, and
        /// returns true once a lookup succeeds, even if the overview comes back null and is stored
        /// as "".
        /// </summary>
        public bool updatePlotInfo()
        {
            bool updated = false;
            try
            {
                if (plotOutline == null || plotOutline.Length <= 2)
                {
                    // Unlike updateRatingInfo, ids with "_" are not excluded here. A throw from
                    // GetMovieByIMDB is outside any inner try, so it reaches the outer catch and
                    // the method returns false.
                    if (imdbid.StartsWith("tt"))
                    {
                        TmdbMovie tm = tmdb.GetMovieByIMDB(imdbid, "en");
                        if (tm != null)
                        {
                            try
                            {
                                plotOutline = tm.overview ?? "";
                                updated = true;
                            }
                            catch
                            {
                            }
                        }
                    }
                    else if (!imdbid.StartsWith("gb") && !imdbid.StartsWith("gdb"))
                    {
                        try
                        {
                            TmdbTv tm = tmdb.GetTVInfo(Convert.ToInt32(imdbid), "en");
                            if (tm != null)
                            {
                                plotOutline = tm.overview ?? "";
                                updated = true;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return updated;
        }

        /// <summary>
        /// Refetches the cast when fewer than five entries are stored. The old entries are dropped
        /// before any lookup, so a failed lookup returns false and leaves cast empty.
        /// </summary>
        public bool updateCastInfo()
        {
            bool updated = false;
            try
            {
                if (cast == null || cast.Count < 5)
                {
                    cast = new Dictionary<string, string>();
                    if (imdbid.StartsWith("tt"))
                    {
                        TmdbMovie tm = tmdb.GetMovieByIMDB(imdbid, "en");
                        if (tm != null)
                        {
                            try
                            {
                                TmdbMovieCast cast1 = tmdb.GetMovieCast(tm.id);
                                foreach (Cast castMember in cast1.cast)
                                {
                                    // These adds are not wrapped one by one: a repeated name
                                    // throws, ends the loop with the names added so far, and
                                    // leaves updated false.
                                    cast.Add(castMember.name, castMember.character);
                                }
                                updated = true;
                            }
                            catch
                            {
                            }
                        }
                    }
                    else if (!imdbid.StartsWith("gdb")&& !imdbid.StartsWith("gb"))
                    {
                        try
                        {
                            TmdbTv tm = tmdb.GetTVInfo(Convert.ToInt32(imdbid), "en");
                            if (tm != null)
                            {
                                TmdbTvCredits cast1 = tmdb.GetTVCredits(tm.id, "");
                                foreach (TvCast castMember in cast1.cast)
                                {
                                    cast.Add(castMember.name, castMember.character_name);
                                }
                                updated = true;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return updated;
        }

        /// <summary>
        /// Fetches the four RT values through the CherryTomato client when either rating is
        /// missing. Each rating entry is handled in its own try, so one bad entry does not stop the
        /// others.
        /// </summary>
        public void updateRottenTomatoesInfo()
        {
            try
            {
                if (RTcriticRating == null || RTcriticRating.Length <= 2 || RTaudienceRating == null || RTaudienceRating.Length <= 2)
                {
                    CherryTomato.Tomato cherry = new CherryTomato.Tomato(APIKeys.rottenTomatoeskey);
                    // Strips the leading 't' characters and any suffix from the first "_" on, so
                    // "tt1234567_2" becomes "1234567".
                    string imdbUse2 = imdbid.TrimStart('t');
                    imdbUse2 = imdbid.Contains('_') ? imdbUse2.Substring(0, imdbUse2.IndexOf('_')) : imdbUse2;
                    CherryTomato.Entities.Movie rottenMovie = cherry.FindMovieByIMDB(imdbUse2);
                    if (rottenMovie != null)
                    {
                        if (rottenMovie.Ratings.Count > 0)
                        {
                            foreach (var rating in rottenMovie.Ratings)
                            {
                                try
                                {
                                    switch (rating.Type)
                                    {
                                        case "critics_rating":
                                            RTcriticRating = rating.Score;
                                            break;
                                        case "critics_score":
                                            // The three-space value is longer than two characters,
                                            // so for the ratings, which use the same value, it
                                            // counts as present on later calls and blocks a
                                            // refetch.
                                            if (rating.Score != "-1")
                                                RTcriticScore = rating.Score + "%";
                                            else
                                                RTcriticScore = "   ";
                                            break;
                                        case "audience_rating":
                                            // On "-1" the audience rating is stored as three
                                            // spaces, as for the critics score.
                                            if (rating.Score != "-1")
                                                RTaudienceRating = rating.Score;
                                            else
                                                RTaudienceRating = "   ";
                                            break;
                                        case "audience_score":
                                            RTaudienceScore = rating.Score + "%";
                                            break;
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
                
        /// <summary>
        /// Stores only the movie; type stays movie, header stays undefined and the text fields stay
        /// null.
        /// </summary>
        public PosterDisplayObject(TmdbMovie movie)
        {
            this.movie = movie;
            locked = false;
            isprotected = false;
        }

        /// <summary>
        /// Builds a game item with header welcome and a YouTube trailer type. When getPoster is
        /// true it also downloads the cover and fanart synchronously while the constructor runs.
        /// </summary>
        public PosterDisplayObject(xbox360MediaInterface.gameData game, bool getPoster)
        {
            type = PosterDisplayMediaType.game;
            header = PosterDisplayHeader.welcome;
            // Any exception here is swallowed, so construction goes on to the field copies below.
            try
            {
                poster.CacheOption = BitmapCacheOption.None;
                fanartImage.CacheOption = BitmapCacheOption.None;
            }
            catch
            {
            }
            try
            {
                locked = false;
                isprotected = false;
                title = game.title ?? "";
                studio = game.developer ?? "";
                tagline = game.title ?? "";
                type = PosterDisplayMediaType.game;
                header = PosterDisplayHeader.welcome;
                trailerURL = game.trailer ?? "";
                trailerType = PosterDisplayTrailerType.youTube;
                ShowMotionPoster = false;
                resolution = game.resolution ?? "0";
                mpaaRating = game.esrb ?? "";
                aspectRatio = 0;
                filename = game.title ?? "";
                int year = game.releaseDate.Year;
                released = game.releaseDate;
                thumbnail = game.thumbnailURL ?? "";
                banner = game.bannerURL ?? "";
                background = game.fanartURL ?? "";
                plotOutline = game.description;
                cast = new Dictionary<string, string>();
                // The update methods skip the TMDb TV lookup for ids starting with "gb" or "gdb".
                imdbid = game.thegamedbid ?? "";
                logo = game.clearartURL ?? "";

                // Both downloads share one try, so a failed cover download or decode also skips
                // the fanart. "+" in the URLs is replaced with "%20" before downloading. Freeze
                // makes each bitmap read-only, which lets other threads read it.
                if (getPoster)
                {
                    try
                    {
                        System.Net.WebClient webClient = new WebClient();
                        byte[] thumbnailData = webClient.DownloadData(game.coverURL.Replace("+", "%20"));
                        System.Drawing.Bitmap thumbnailImage = new System.Drawing.Bitmap(32, 32);
                        thumbnailImage = new System.Drawing.Bitmap(new System.IO.MemoryStream(thumbnailData));
                        poster = ImageGetter.GetBitmapFromImage(thumbnailImage);
                        this.poster.Freeze();

                        System.Net.WebClient webClient2 = new WebClient();
                        byte[] thumbnailData2 = webClient2.DownloadData(game.fanartURL.Replace("+", "%20"));
                        System.Drawing.Bitmap thumbnailImage2 = new System.Drawing.Bitmap(32, 32);
                        thumbnailImage2 = new System.Drawing.Bitmap(new System.IO.MemoryStream(thumbnailData2));
                        fanartImage = ImageGetter.GetBitmapFromImage(thumbnailImage2);
                        this.fanartImage.Freeze();
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true for every object; nothing in this class tracks playback.
        /// </summary>
        public bool isPlaying()
        {
            return true;
        }

        /// <summary>
        /// Hands fanartImage, then poster, to ImageGetter.DisposeImage; the path and artwork fields
        /// are left untouched.
        /// </summary>
        public void Dispose()
        {
            ImageGetter.DisposeImage(fanartImage);
            ImageGetter.DisposeImage(poster);
        }
    }
}
