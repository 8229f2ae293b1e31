/*
 * Plain data containers that Client fills from parsed fanart.tv JSON: TVData and MovieData each
 * hold a title's identifiers plus one list per artwork kind. Every artwork class derives from
 * fanartBase, which carries the fields getFanartbase copies from a JSON element. A few subclasses
 * add their own fields. The constructors start every list empty, so a caller can loop over any
 * list without a null check, even when a fetch failed part-way.
 */
using System.Collections.Generic;

namespace fanartTV
{
    /// <summary>
    /// Holds one show's name, id and artwork lists. getTVData fills only ShowBackground, hdtvlogo,
    /// clearLogo and TVBanner; the other lists stay empty.
    /// </summary>
    public class TVData
    {
        public string thetvdb_id { get; set; }
        public string name { get; set; }
        public List<ClearLogo> clearLogo { get; set; }
        public List<HDTVLogo> hdtvlogo { get; set; }
        public List<HDClearArt> HDClearArt { get; set; }
        public List<CharacterArt> CharacterArt { get; set; }
        public List<TVPoster> TVPoster { get; set; }
        public List<ClearArt> ClearArt { get; set; }
        public List<SeasonThumb> SeasonThumb { get; set; }
        public List<SeasonBanner> SeasonBanner { get; set; }
        public List<ShowBackground> ShowBackground { get; set; }
        public List<TvThumb> TvThumb { get; set; }
        public List<TVBanner> TVBanner { get; set; }
        public List<SeasonPoster> SeasonPoster { get; set; }
        /// <summary>
        /// Strings start as "" and lists as empty. getTVData later assigns name and thetvdb_id
        /// straight from the JSON, so either can become null if the reply lacks that key.
        /// </summary>
        public TVData()
        {
            this.thetvdb_id = "";
            this.name = "";
            this.clearLogo = new List<ClearLogo>();
            this.hdtvlogo = new List<HDTVLogo>();
            this.HDClearArt = new List<HDClearArt>();
            this.CharacterArt = new List<CharacterArt>();
            this.TVPoster = new List<TVPoster>();
            this.ClearArt = new List<ClearArt>();
            this.SeasonThumb = new List<SeasonThumb>(); 
            this.SeasonBanner = new List<SeasonBanner>();
            this.ShowBackground = new List<ShowBackground>();
            this.TvThumb = new List<TvThumb>();
            this.TVBanner = new List<TVBanner>();
            this.SeasonPoster = new List<SeasonPoster>();
        }
    }

    /// <summary>
    /// Fields shared by every image record. All are strings, likes included, cast directly from the
    /// JSON element. previewUrl is not read from JSON but derived from url by the Client.
    /// </summary>
    public class fanartBase
    {
        public string id { get; set; }
        public string url { get; set; }
        public string lang { get; set; }
        public string likes { get; set; }
        public string previewUrl { get; set; }
    }
    public class ClearLogo : fanartBase
    {

    }
    public class HDTVLogo : fanartBase
    {

    }
    public class HDClearArt : fanartBase
    {

    }
    public class CharacterArt : fanartBase
    {

    }
    public class TVPoster : fanartBase
    {

    }
    public class ClearArt : fanartBase
    {

    }
    public class SeasonThumb : fanartBase
    {

    }
    public class SeasonBanner : fanartBase
    {
        /// <summary>
        /// A public field rather than a property. Nothing in Client assigns it, so it stays null on
        /// objects Client builds.
        /// </summary>
        public string season;
    }
    public class ShowBackground : fanartBase
    {

    }
    public class TvThumb : fanartBase
    {

    }
    public class TVBanner : fanartBase
    {

    }
    public class SeasonPoster : fanartBase
    {
        public string season;
    }
    /// <summary>
    /// Holds one movie's ids, title and artwork lists. getMovieData fills all nine lists;
    /// getMovieData_old fills every list except MoviePoster.
    /// </summary>
    public class MovieData
    {
        public string imdb_id { get; set; }
        public string tmdb_id { get; set; }
        public string title { get; set; }
        public List<MovieDisc> movieDiscs { get; set; }
        public List<MovieLogo> movieLogos { get; set; }
        public List<HDMovieLogo> HDMovieLogos { get; set; }
        public List<HDMovieClearArt> HDMovieClearArt { get; set; }
        public List<MovieBackground> MovieBackground { get; set; }
        public List<MovieThumb> MovieThumb { get; set; }
        public List<MovieBanner> MovieBanner { get; set; }
        public List<MoviePoster> MoviePoster { get; set; }
        public List<MovieArt> MovieArt { get; set; }
        /// <summary>
        /// As with TVData, the strings start as "" but can be replaced by null when the JSON lacks
        /// the matching key.
        /// </summary>
        public MovieData()
        {
            this.imdb_id = "";
            this.tmdb_id = "";
            this.title = "";
            this.movieDiscs = new List<MovieDisc>();
            this.movieLogos = new List<MovieLogo>();
            this.HDMovieLogos = new List<HDMovieLogo>();
            this.HDMovieClearArt = new List<HDMovieClearArt>();
            this.MovieBackground = new List<MovieBackground>();
            this.MovieThumb = new List<MovieThumb>();
            this.MovieBanner = new List<MovieBanner>();
            this.MoviePoster = new List<MoviePoster>();
            this.MovieArt = new List<MovieArt>();
        }
    }
    /// <summary>
    /// Adds disc and disc_type. Client fills these in its disc loops by reading the element's
    /// fields directly, because getFanartbase copies only the base fields.
    /// </summary>
    public class MovieDisc : fanartBase
    {
        public string disc { get; set; }
        public string disc_type { get; set; }
        public MovieDisc():base()
        {

        }
    }
    public class MovieLogo : fanartBase
    {

    }
    public class HDMovieLogo : fanartBase
    {

    }
    public class HDMovieClearArt : fanartBase
    {

    }
    public class MovieBackground : fanartBase
    {

    }
    public class MovieThumb : fanartBase
    {

    }
    public class MovieBanner : fanartBase
    {

    }
    public class MoviePoster : fanartBase
    {

    }
    public class MovieArt : fanartBase
    {

    }
}
