/*
 * Turns a Plex playback item, either a Video or a Track, into a PosterDisplayObject for the poster
 * display. Each overload creates a new object and fills its fields inside one try block. If any
 * step throws, the message is printed and the partly filled object is still returned. Image URLs
 * are built from the item's connection URI plus an image path, with the user's authentication
 * token added as a query parameter when there is one.
 */
using System;
using JimBobBennett.RestAndRelaxForPlex.PlexObjects; 
using MoviePosterCommon; 

namespace PlexMediaInterface
{
    public static class pdoBuilder
    {
        public static PosterDisplayObject BuildPdo(Video vid)
        {
            PosterDisplayObject pdo = new PosterDisplayObject(); 

            // Any exception below, for example from a null Media, ExternalIds or
            // PlexServerConnection, stops the filling; fields already set keep their values and
            // the rest keep their defaults.
            try { 
                // Types other than "episode" or "movie" stay unknown and get no tagline; the
                // thumbnail is still set by the authentication step further down.
                pdo.type = PosterDisplayMediaType.unknown;

                switch (vid.Type)
                {                    
                    case ("episode"):
                        pdo.type = PosterDisplayMediaType.tv;
                        pdo.thumbnail = vid.ConnectionUri + vid.VideoImageSource; // this is a hacky way to get the TV show's poster                         
                        pdo.tagline = vid.Title ?? ""; // there is no tag on TV shows, so we'll use this 
                        break; 
                    
                    case ("movie"):
                        pdo.type = PosterDisplayMediaType.movie;
                        pdo.thumbnail = vid.ConnectionUri + vid.VideoImageSource;
                        pdo.tagline = vid.Tagline;
                        break; 
                }

                pdo.filename = vid.Title;
                pdo.header = PosterDisplayHeader.pressH;
                pdo.title = vid.Title;
                pdo.mpaaRating = vid.contentRating;
                pdo.studio = vid.Studio;
                pdo.audioChanels = 0;
                pdo.aspectRatio = 0;
                string vCodec = "";
                string aCodec = ""; 
                string aChans = "";
                string vRes = "";
                double aRatio = 0; 
                


				// TrimEnd removes every trailing 'p', so "1080p" becomes "1080" while "4k" is left
				// as it is. A null resolution throws here and ends the build through the outer
				// catch.
				vRes = vid.Media.videoResolution.TrimEnd('p');

                // Every stream of every part is scanned and later matches overwrite earlier ones.
                // The last selected audio stream and the last video stream win. Video streams are
                // taken whether or not they are selected.
                foreach (var p in vid.Media.Parts)
                {
                    foreach (var s in p.Streams)
                    {
                        if ((s.StreamType == StreamType.Audio) && (s.selected != null))
                        {
                            // get the audio info 
                            aChans = s.channels;
                            aCodec = s.codec; 
                            try 
                            {
                                // A channels value that is not a number throws and is ignored, so
                                // the count keeps its previous value while the codec is still
                                // recorded.
                                pdo.audioChanels = Convert.ToInt32(aChans);
                            } 
                            catch {} 
                        }
                        else if (s.StreamType == StreamType.Video)
                        {
                            vCodec = s.codec;
                            aRatio = s.aspectRatio; 
                            pdo.aspectRatio = aRatio; 
                        }
                    }
                }

                // The Plex rating stands in for the vote average, and a count of 1 marks that a
                // rating exists. A rating of 7.5 gives 7.5 and 1; a rating of 0 or below gives 0.0
                // and 0.
                pdo.TmdbVoteAverage = (vid.rating > 0 ) ?  vid.rating : 0.0;
                pdo.TmdbVoteCount = (vid.rating > 0) ? 1 : 0; 

                pdo.audioCodec = aCodec;
                pdo.videoCodec = vCodec;
                pdo.totalTime = vid.Duration;
                pdo.year = vid.Year;
                pdo.trailerURL = "";
                pdo.resolution = vRes;
                pdo.imdbid = vid.ExternalIds.ImdbId;
                try 
                {
                    // A TMDB id that is not numeric is swallowed, and tmdbid keeps its default.
                    pdo.tmdbid = Convert.ToInt32(vid.ExternalIds.TmdbId);
                } 
                catch {}

                pdo.plot = vid.Summary;
                pdo.motionPosterPath = "";
                pdo.ShowMotionPoster = false; 
                // Duration is used as a DateTime tick count, so the runtime is the time of day
                // that many ticks past midnight on day one; spans of a day or more wrap around.
                pdo.runtime = new DateTime(vid.Duration).ToShortTimeString();


                pdo.cast = new System.Collections.Generic.Dictionary<string, string>();
                // Dictionary.Add throws on a duplicate role key, which skips the URL step below
                // and leaves background unset.
                foreach (var m in vid.Roles)
                {

                    // add any cast members 
                    pdo.cast.Add(m.Key, m.Tag); 
                }

                // Overwrites the thumbnail set in the switch. A null or whitespace token gives
                // bare URLs with no query string.
                string Auth = vid.PlexServerConnection.User.AuthenticationToken;
                // append the necessary authentication token for this installation  
                if (!String.IsNullOrWhiteSpace(Auth))
                {
                    pdo.thumbnail = vid.ConnectionUri + vid.VideoImageSource + "?X-Plex-Token=" + Auth;
                    pdo.background = vid.ConnectionUri + vid.Art + "?X-Plex-Token=" + Auth; 
                } else {
                    pdo.thumbnail = vid.ConnectionUri + vid.VideoImageSource;
                    pdo.background = vid.ConnectionUri + vid.Art;
                    
                }


            } catch (Exception e) 
            {
                Console.WriteLine("Error getting now playing video: " + e.Message); 
            }


            return pdo;
        }


        /// <summary>
        /// Same flow for music. Fields a track lacks are fixed to empty, "none" or placeholder
        /// values, only audio streams are read, and no background is set.
        /// </summary>
        public static PosterDisplayObject BuildPdo(Track vid)
        {
            PosterDisplayObject pdo = new PosterDisplayObject();

            try
            {
                pdo.type = PosterDisplayMediaType.music; 

                pdo.thumbnail = vid.ConnectionUri + vid.VideoImageSource;
                pdo.tagline = vid.Artist + " - " + vid.Title;

                pdo.filename = vid.Title;
                pdo.header = PosterDisplayHeader.pressH;
                pdo.title = vid.Title;
                pdo.mpaaRating = "";
                pdo.studio = "";
                pdo.audioChanels = 0;
                pdo.aspectRatio = 1; // not quite right, but good enough  
                string aCodec = "";
                string aChans = "";
                string vRes = "none";


                foreach (var p in vid.Media.Parts)
                {
                    foreach (var s in p.Streams)
                    {
                        // This per-stream try lets one bad stream be skipped without ending the
                        // loop.
                        try {
                        if ((s.StreamType == StreamType.Audio) && (s.selected != null))
                        {
                            aChans = s.channels;
                            aCodec = s.codec;
                                try
                                {
                                    pdo.audioChanels = Convert.ToInt32(aChans);
                                }
                                catch { }
                            }
                        } catch {} 
                    }
                }

                pdo.audioCodec = aCodec;
                pdo.videoCodec = "";
                pdo.totalTime = vid.Duration;
                pdo.year = vid.Year;
                pdo.trailerURL = "";
                pdo.resolution = vRes;
                pdo.imdbid = "";
                pdo.plot = (vid.Summary == null ? "" : vid.Summary ); 
                pdo.motionPosterPath = "";
                pdo.ShowMotionPoster = false;
                pdo.runtime = new DateTime(vid.Duration).ToShortTimeString();


                // The token is read outside the inner try, so a null connection or user is caught
                // by the outer catch and the thumbnail from the start of the method stays.
                string Auth = vid.PlexServerConnection.User.AuthenticationToken;
                try
                {
                    // append the necessary authentication token for this installation  
                    if (!String.IsNullOrWhiteSpace(Auth))
                    {
                        pdo.thumbnail = vid.ConnectionUri + vid.VideoImageSource + "?X-Plex-Token=" + Auth;
                    }
                    else
                    {
                        pdo.thumbnail = vid.ConnectionUri + vid.VideoImageSource;

                    }
                }  catch {} 


            }
            catch (Exception e)
            {
                Console.WriteLine("Error getting now playing track: " + e.Message);
            }


            return pdo;
        }


    }
}
