/*
 * Builds a minimal poster display object from just an id and a duration in seconds, using the id
 * as filename, title and imdbid and filling other fields with empty or zero values.
 */
using System;
using MediaPlayerInterface;
using MoviePosterCommon;

namespace ManualNowPlayingMediaInterface
{
    public static class pdoBuilder
    {
        /// <summary>
        /// Build a Basic PosterDisplayObject with the minimum properties required for poster
        /// </summary>
        /// <returns>A PosterDisplayObject with the minimum properties required for poster</returns>
        public static PosterDisplayObject BuildPdo(string imdbid, double duration)
        {
            PosterDisplayObject pdo = new PosterDisplayObject();

            pdo.type = PosterDisplayMediaType.mediaTypeMovie;

            // This later assignment is the one kept, so the object always carries the episode
            // media type.
            pdo.type = PosterDisplayMediaType.mediaTypeEpisode;

            pdo.thumbnail = "";
            pdo.tagline = "";
            pdo.filename = imdbid;
            pdo.header = PosterDisplayHeader.headerPoster;
            pdo.title = imdbid;
            pdo.mpaaRating = "";
            pdo.aspectRatio = 0.0;
            pdo.studio = "";
            
            pdo.audioCodec = "";
            pdo.audioChanels = 0;
            pdo.videoCodec = "";
            pdo.totalTime = duration;
            pdo.year = 0;
            pdo.trailerURL = "";
            pdo.resolution = "0";
            pdo.imdbid = imdbid;
            pdo.plot = "";

            pdo.motionPosterPath = "";
            pdo.ShowMotionPoster = false;
            // The runtime text is a DateTime at the start of year one plus the rounded duration,
            // shown as a short time of day: 5400 seconds shows as 1:30 in the current culture's
            // format, and 24 hours or more wraps past midnight.
            TimeSpan t = new TimeSpan(0, 0, Convert.ToInt32(duration));
            DateTime timeSpan = new DateTime(t.Ticks);

            pdo.runtime = timeSpan.ToShortTimeString();

            pdo.thumbnail = "";
            pdo.background = "";
            return pdo;
        }
    }
}
