/*
 * Turns song, movie and TV episode records from the XBMC JSON-RPC client, in both the
 * v.11-and-lower and the v.12 shapes, into PosterDisplayObject values for the poster display. Each
 * BuildPdo overload creates a fresh object, copies what it can from the record and fills the
 * remaining fields with fixed defaults such as empty strings, zero or "audio". Per-stream values
 * (aspect, codecs, channels, duration, height) come from the first video or audio stream. Each of
 * these reads has its own try, so a missing stream blanks only that field. The episode overloads
 * also make a blocking request to the server for the parent show, using the connection settings on
 * xbmcMediaInterface, and prefer the show's artwork, rating and studio.
 */
using MoviePosterCommon;
using System;
namespace XbmcMediaInterface
{
	/// <summary>
	/// Holds no state, so the overloads are independent of each other. The compiler picks one by
	/// the static type of the first argument, which keeps the v.11 and v.12 record types on
	/// separate paths.
	/// </summary>
	public static class pdoBuilder
	{
        /// <summary>
        /// v.11 and lower song
        /// </summary>
        /// <param name="useInfoLabels">not used</param>
		public static PosterDisplayObject BuildPdo(XBMCRPC.Audio.Details.Song audio, bool useInfoLabels)
		{
			// A null audio still yields a Music object, carrying only the defaults set after the
			// if block.
			PosterDisplayObject pdo = new PosterDisplayObject ();

            if (audio != null)
            {
                // If any assignment in this block throws, the fields assigned before it keep their
                // copied values. The ones after it keep the object's initial values, and the
                // exception is swallowed without any log.
                try
                {
                    pdo.filename = audio.file;
                    pdo.title = audio.title;
                    // Joins artist and title with " - ", so artist "A" and title "B" give "A - B".
                    pdo.tagline = audio.artist + " - " + audio.title;
                    pdo.studio = audio.label;
                    pdo.totalTime = (double)audio.duration;
                    pdo.year = (int)audio.year;
                }
                catch
                {

                }
            }	
			// These assignments sit outside the try, so they apply whether audio was null, copied
			// fully or copied only in part.
			pdo.type = PosterDisplayMediaType.Music;
			pdo.header = PosterDisplayHeader.Title;
			pdo.mpaaRating = "";
			pdo.aspectRatio = 1.00;
			pdo.audioCodec = "audio";
			pdo.audioChanels = 0;
			pdo.videoCodec = "";
			pdo.trailerURL = "";
			// The v.11 song path sets resolution to "0", while the v.12 song path sets "none".
			pdo.resolution = "0";
			pdo.imdbid = "";
            pdo.motionPosterPath = "";
            pdo.ShowMotionPoster = false;
			
			return pdo;
		}

        /// <summary>
        /// v.12 song
        /// </summary>
		public static PosterDisplayObject BuildPdo(XBMCRPC.Audio12.Details.Song audio, bool useInfoLabels)
		{
            // There is no try here, so an exception from any assignment, including the duration
            // and year casts, propagates to the caller.
            PosterDisplayObject pdo = new PosterDisplayObject();

            pdo.filename = audio.file;
            pdo.type = PosterDisplayMediaType.Music;
            pdo.header = PosterDisplayHeader.Title;

            pdo.title = audio.title;
            // artist is an array in v.12. An empty or null array gives an empty artist name. A
            // null audio argument throws, unlike the v.11 overload.
            pdo.tagline = (audio.artist != null && audio.artist.Length > 0 ? audio.artist[0] : "") + " - " + audio.title;
            pdo.mpaaRating = "";
            pdo.aspectRatio = 1.00;
            // The v.12 path leaves studio empty; the v.11 path copies the record's label into it.
            pdo.studio = "";
            pdo.audioCodec = "audio";
            pdo.audioChanels = 0;
            pdo.videoCodec = "";
            pdo.totalTime = (double)audio.duration;
            pdo.year = (int)audio.year;
            pdo.trailerURL = "";
            pdo.resolution = "none";
            pdo.imdbid = "";
            pdo.motionPosterPath = "";
            pdo.ShowMotionPoster = false;

            return pdo;
		}

        /// <summary>
        /// v.12 movie collection
        /// </summary>
        /// <param name="movie"></param>
        /// <param name="getPosterFromTMDB"></param>
        /// <returns></returns>
        public static PosterDisplayObject BuildPdo(XBMCRPC.Video12.Details.Movie12 movie, bool getPosterFromTMDB)
        {
            // An outer try covers the whole build. A step with no guard of its own that throws,
            // such as a null movie or the year cast, is logged to the console, and the partly
            // filled object is still returned.
            PosterDisplayObject pdo = new PosterDisplayObject();

            try
            {
                // Type and header are set first, so even a build that fails straight away comes
                // back tagged as a titled Movie.
                pdo.type = PosterDisplayMediaType.Movie;
                pdo.header = PosterDisplayHeader.Title;

                // In v.12 genre is an array and only its first entry is kept: ["Drama","Crime"]
                // gives "Drama". A null or empty array gives "".
                if (movie.genre != null && movie.genre.Length > 0)
                {
                    pdo.genre = movie.genre[0];
                }
                else
                {
                    pdo.genre = "";
                }

                // Null text fields become "", so consumers of the object never see null for these.
                pdo.title = movie.title == null ? "" : movie.title;
                pdo.tagline = movie.tagline == null ? "" : movie.tagline;
                pdo.mpaaRating = movie.mpaa == null ? "" : movie.mpaa;
                pdo.plot = movie.plot == null ? "" : movie.plot;
                pdo.plotOutline = movie.plotoutline == null ? "" : movie.plotoutline;
                pdo.motionPosterPath = "";
                pdo.ShowMotionPoster = false;
                
                //specific to XBMC
                try
                {
                    // A null streamdetails or video list, or an empty one, throws here (null
                    // reference or index out of range). That is caught locally and the aspect
                    // ratio becomes 0.
                    pdo.aspectRatio = movie.streamdetails.video[0].aspect;
                }
                catch
                {
                    pdo.aspectRatio = 0;
                }

                // Studio is also an array in v.12, and only its first entry is kept.
                if (movie.studio != null && movie.studio.Length > 0)
                {
                    pdo.studio = movie.studio[0];
                }
                else
                {
                    pdo.studio = "";
                }

                try
                {
                    pdo.audioCodec = movie.streamdetails.audio[0].codec;
                }
                catch
                {
                    pdo.audioCodec = "";
                }

                try
                {
                    pdo.audioChanels = movie.streamdetails.audio[0].channels;
                }
                catch
                {
                    pdo.audioChanels = 0;
                }

                try
                {
                    pdo.videoCodec = movie.streamdetails.video[0].codec;
                }
                catch (Exception e)
                {
                    pdo.videoCodec = "";

                }

                try
                {
                    // This is the duration reported by the first video stream. It is separate from
                    // the runtime text copied just below.
                    pdo.totalTime = (double)movie.streamdetails.video[0].duration;
                }
                catch
                {
                    pdo.totalTime = 0;
                }
                pdo.runtime = movie.runtime == null ? "" : movie.runtime;

                
                // This cast is not guarded locally. If it throws, control jumps to the outer catch
                // and the thumbnail, background, trailer, resolution and imdbid steps are skipped.
                pdo.year = (int)movie.year;

                pdo.thumbnail = movie.thumbnail == null ? "" : movie.thumbnail;
                pdo.background = movie.fanart == null ? "" : movie.fanart;

                // The trailer type is always YouTube, whatever the trailer field holds.
                pdo.trailerType =  PosterDisplayTrailerType.YouTube;
                pdo.trailerURL = movie.trailer == null ? "" : movie.trailer;

                try
                {
                    // The resolution is the pixel height of the first video stream as text, so a
                    // height of 1080 gives "1080".
                    pdo.resolution = movie.streamdetails.video[0].height.ToString();
                }
                catch
                {
                    pdo.resolution = "";
                }

                pdo.imdbid = movie.imdbnumber == null ? "" : movie.imdbnumber;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error in pdobuilder/xbmcmovie12: " + e.Message);
            }

            return pdo;
        }

        /// <summary>
        /// v.11 and lower movie collection
        /// </summary>
        /// <param name="movie"></param>
        /// <param name="getPosterFromTMDB"></param>
        /// <returns></returns>
        public static PosterDisplayObject BuildPdo(XBMCRPC.Video.Details.Movie movie, bool getPosterFromTMDB)
        {
            // Same flow as the v.12 movie overload, but genre and studio are plain strings here,
            // copied whole. Type and header are never assigned, so they keep whatever values
            // PosterDisplayObject starts with.
            PosterDisplayObject pdo = new PosterDisplayObject();

            try
            {
                pdo.genre = movie.genre == null ? "" : movie.genre;
                pdo.title = movie.title == null ? "" : movie.title;
                pdo.tagline = movie.tagline == null ? "" : movie.tagline;
                pdo.mpaaRating = movie.mpaa == null ? "" : movie.mpaa;
                pdo.plot = movie.plot == null ? "" : movie.plot;
                pdo.plotOutline = movie.plotoutline == null ? "" : movie.plotoutline;
                pdo.motionPosterPath = "";
                pdo.ShowMotionPoster = false;

                try
                {
                    // Caught locally like the other stream reads: no stream information gives an
                    // aspect ratio of 0.
                    pdo.aspectRatio = movie.streamdetails.video[0].aspect;
                }
                catch
                {
                    pdo.aspectRatio = 0;
                }
                
                pdo.studio = movie.studio == null ? "" : movie.studio;

                try
                {
                    pdo.audioCodec = movie.streamdetails.audio[0].codec;
                }
                catch
                {
                    pdo.audioCodec = "";
                }

                try
                {
                    pdo.audioChanels = movie.streamdetails.audio[0].channels;
                }
                catch
                {
                    pdo.audioChanels = 0;
                }

                try
                {
                    pdo.videoCodec = movie.streamdetails.video[0].codec;
                }
                catch (Exception e)
                {
                    pdo.videoCodec = "";

                }

                try
                {
                    pdo.totalTime = (double)movie.streamdetails.video[0].duration;
                }
                catch
                {
                    pdo.totalTime = 0;
                }
                pdo.runtime = movie.runtime == null ? "" : movie.runtime;

                // If this cast throws, the outer catch skips every step below it, leaving those
                // fields at their initial values.
                pdo.year = (int)movie.year;
                
                pdo.thumbnail = movie.thumbnail == null ? "" : movie.thumbnail;
                pdo.background = movie.fanart == null ? "" : movie.fanart;

                pdo.trailerType =  PosterDisplayTrailerType.YouTube;
                pdo.trailerURL = movie.trailer == null ? "" : movie.trailer;

                try
                {
                    pdo.resolution = movie.streamdetails.video[0].height.ToString();
                }
                catch
                {
                    pdo.resolution = "";
                }

                pdo.imdbid = movie.imdbnumber == null ? "" : movie.imdbnumber;
            }
            catch (Exception e)
            {
                // The message names this overload's path so console output can tell it apart from
                // the v.12 movie builder.
                Console.WriteLine("Error in PosterDisplayObject/xbmcmovie Constructor: " + e.Message);
            }
                
            return pdo;
        }

        /// <summary>
        /// v.11 and lower episode
        /// </summary>
        /// <param name="useInfoLabels">not used</param>
        public static PosterDisplayObject BuildPdo(XBMCRPC.Video.Details.Episode episode, bool useInfoLabels)
        {
            // Unlike the movie paths, building an episode needs a server round trip to fetch its
            // parent show's details.
            PosterDisplayObject pdo = new PosterDisplayObject();

            try
            {
                // A new client is created on every call, from the address, port and credentials
                // held in xbmcMediaInterface.ConnectionSettings, with logging to both console and
                // file.
                XBMCRPC.Client c = new XBMCRPC.Client(xbmcMediaInterface.ConnectionSettings.ServerAddress, xbmcMediaInterface.ConnectionSettings.httpPort, xbmcMediaInterface.ConnectionSettings.xbmcusername, xbmcMediaInterface.ConnectionSettings.xbmcpassword);
                c.logtoconsole = true;
                c.logtofile = true;

                // Requests every TV show field for the episode's tvshowid. Reading .Result blocks
                // until the request finishes, and a failed task throws there. Since nothing has
                // been assigned yet, such a failure returns an object with no fields set.
                XBMCRPC.Methods.VideoLibrary.GetTVShowDetailsResponse dets = c.VideoLibrary.GetTVShowDetails(episode.tvshowid, XBMCRPC.Video.Fields.TVShow.AllFields()).Result;
                XBMCRPC.Video.Details.TVShow show = dets.tvshowdetails;

                // The show's fanart is used when present, so all episodes of a show share one
                // background. The episode's own fanart is the fallback.
                if (show.fanart != null)
                {
                    pdo.background = show.fanart;
                }
                else
                {
                    pdo.background = episode.fanart;
                }

                // Thumbnails follow the same rule: the show's image is preferred and the episode's
                // is the fallback.
                if (show.thumbnail != null)
                {
                    pdo.thumbnail = show.thumbnail;
                }
                else
                {
                    pdo.thumbnail = episode.thumbnail;
                }
                pdo.motionPosterPath = "";
                pdo.ShowMotionPoster = false;

                pdo.type = PosterDisplayMediaType.TV;
                pdo.header = PosterDisplayHeader.Title;

                pdo.title = episode.title == null ? "" : episode.title;
                // Built from the already null-normalised title, so showtitle "Show" and title
                // "Pilot" give "Show - Pilot".
                pdo.tagline = episode.showtitle + " - " + pdo.title;
                // The rating comes from the parent show, not from the episode record.
                pdo.mpaaRating = show.mpaa;
                
                try
                {
                    pdo.aspectRatio = episode.streamdetails.video[0].aspect;
                }
                catch
                {
                    pdo.aspectRatio = 0;
                }

                // In v.11 the show's studio is a single string, copied whole.
                pdo.studio = show.studio == null ? "" : show.studio;

                try
                {
                    pdo.audioCodec = episode.streamdetails.audio[0].codec;
                }
                catch
                {
                    pdo.audioCodec = "";
                }

                try
                {
                    pdo.audioChanels = episode.streamdetails.audio[0].channels;
                }
                catch
                {
                    pdo.audioChanels = 0;
                }

                try
                {
                    pdo.videoCodec = episode.streamdetails.video[0].codec;
                }
                catch (Exception e)
                {
                    pdo.videoCodec = "";

                }

                try
                {
                    pdo.totalTime = (double)episode.streamdetails.video[0].duration;
                }
                catch
                {
                    pdo.totalTime = 0;
                }
                pdo.runtime = episode.runtime == null ? "" : episode.runtime;

                // Episodes carry no year, trailer URL or IMDb id here. The year is fixed at 0, the
                // other two at "", and the trailer type is XBMCTV.
                pdo.year = 0;

                pdo.trailerType = PosterDisplayTrailerType.XBMCTV;
                pdo.trailerURL = "";

                try
                {
                    pdo.resolution = episode.streamdetails.video[0].height.ToString();
                }
                catch
                {
                    pdo.resolution = "";
                }

                pdo.imdbid = "";
            }
            catch (Exception e)
            {
                // The message names the v.11 episode path so console output can tell which builder
                // failed.
                Console.WriteLine("Error in PosterDisplayObject/xbmcEpisode11 Constructor: " + e.Message);
            }

            return pdo;
        }

        /// <summary>
        /// v.12 episode
        /// </summary>
        /// <param name="episode"></param>
        /// <param name="useInfoLabels"></param>
        /// <returns></returns>
        public static PosterDisplayObject BuildPdo(XBMCRPC.Video12.Details.Episode12 episode, bool useInfoLabels)
        {
            // Same flow as the v.11 episode overload, but it uses the v.12 VideoLibrary12 request
            // and record types.
            PosterDisplayObject pdo = new PosterDisplayObject();

            try
            {
                XBMCRPC.Client c = new XBMCRPC.Client(xbmcMediaInterface.ConnectionSettings.ServerAddress, xbmcMediaInterface.ConnectionSettings.httpPort, xbmcMediaInterface.ConnectionSettings.xbmcusername, xbmcMediaInterface.ConnectionSettings.xbmcpassword);
                c.logtoconsole = true;
                c.logtofile = true;

                // The same blocking request as in v.11, through the v.12 API. A failure here
                // leaves the object without any copied fields.
                XBMCRPC.Methods12.VideoLibrary12.GetTVShowDetailsResponse dets = c.VideoLibrary12.GetTVShowDetails(episode.tvshowid, XBMCRPC.Video12.Fields.TVShow12.AllFields()).Result;
                XBMCRPC.Video12.Details.TVShow12 show = dets.tvshowdetails;

                if (show.fanart != null)
                {
                    pdo.background = show.fanart;
                }
                else
                {
                    pdo.background = episode.fanart;
                }

                if (show.thumbnail != null)
                {
                    pdo.thumbnail = show.thumbnail;
                }
                else
                {
                    pdo.thumbnail = episode.thumbnail;
                }

                pdo.type = PosterDisplayMediaType.TV;
                pdo.header = PosterDisplayHeader.Title;

                pdo.title = episode.title == null ? "" : episode.title;
                pdo.tagline = episode.showtitle + " - " + pdo.title;
                // Unlike the v.11 episode path, a null show rating is turned into "".
                pdo.mpaaRating = show.mpaa == null ? "" : show.mpaa;

                try
                {
                    pdo.aspectRatio = episode.streamdetails.video[0].aspect;
                }
                catch
                {
                    pdo.aspectRatio = 0;
                }

                // In v.12 the show's studio is an array, and only its first entry is kept; null or
                // empty gives "".
                if (show.studio != null && show.studio.Length > 0)
                {
                    pdo.studio = show.studio[0];
                }
                else
                {
                    pdo.studio = "";
                }

                try
                {
                    pdo.audioCodec = episode.streamdetails.audio[0].codec;
                }
                catch
                {
                    pdo.audioCodec = "";
                }

                try
                {
                    pdo.audioChanels = episode.streamdetails.audio[0].channels;
                }
                catch
                {
                    pdo.audioChanels = 0;
                }

                try
                {
                    pdo.videoCodec = episode.streamdetails.video[0].codec;
                }
                catch (Exception e)
                {
                    pdo.videoCodec = "";

                }

                try
                {
                    pdo.totalTime = (double)episode.streamdetails.video[0].duration;
                }
                catch
                {
                    pdo.totalTime = 0;
                }
                // The runtime is copied as it stands, with no null-to-empty conversion.
                pdo.runtime = episode.runtime;

                pdo.year = 0;

                pdo.trailerType = PosterDisplayTrailerType.XBMCTV;
                pdo.trailerURL = "";

                try
                {
                    pdo.resolution = episode.streamdetails.video[0].height.ToString();
                }
                catch
                {
                    pdo.resolution = "";
                }

                pdo.imdbid = "";

                // The motion poster fields are set last in this overload. If an earlier step
                // throws, they keep the object's initial values.
                pdo.motionPosterPath = "";
                pdo.ShowMotionPoster = false;
            }
            catch (Exception e)
            {
                // The message names the v.12 episode path for console output.
                Console.WriteLine("Error in PosterDisplayObject/xbmcEpisode12 Constructor: " + e.Message);
            }

            return pdo;
        }
	}
}
