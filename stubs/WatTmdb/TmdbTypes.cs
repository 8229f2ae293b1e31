// Working replacement of the outside library WatTmdb (namespace WatTmdb.V3): the TMDb v3 answers
// the program reads, named as the program names them, fields named as TMDb's JSON names them.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WatTmdb.V3
{
    public class TmdbConfiguration { public ConfigImages images { get; set; } }
    public class ConfigImages { public string base_url { get; set; } }

    /// <summary>
    /// Each class here declares only the fields the program reads, fewer than the library's classes
    /// hold. Json.NET skips every other key of TMDb's answer.
    /// </summary>
    public class TmdbMovie
    {
        public int id { get; set; }
        public string imdb_id { get; set; }
        public string title { get; set; }
        public string tagline { get; set; }
        public string overview { get; set; }
        public string poster_path { get; set; }
        public string backdrop_path { get; set; }
        public string homepage { get; set; }
        public string release_date { get; set; }
        public int runtime { get; set; }
        public double vote_average { get; set; }
        public int vote_count { get; set; }
        public List<MovieGenre> genres { get; set; }
        public List<ProductionCompany> production_companies { get; set; }
        public List<ProductionCountry> production_countries { get; set; }
        public BelongsToCollection belongs_to_collection { get; set; }
    }
    public class MovieGenre { public string name { get; set; } }
    public class ProductionCompany { public string name { get; set; } }
    public class ProductionCountry { public string iso_3166_1 { get; set; } }
    public class BelongsToCollection { public int id { get; set; } }

    public class TmdbTv
    {
        public int id { get; set; }
        public string name { get; set; }
        public string overview { get; set; }
        public string poster_path { get; set; }
        public double vote_average { get; set; }
        public int vote_count { get; set; }
        public List<Network> networks { get; set; }
    }
    public class Network { public string name { get; set; } }

    public class Poster
    {
        public string file_path { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }
    public class Backdrop : Poster { }
    public class TmdbMovieImages
    {
        public List<Poster> posters { get; set; }
        public List<Backdrop> backdrops { get; set; }
    }
    public class TmdbTvImages { public List<Backdrop> backdrops { get; set; } }

    public class TmdbMovieReleases { public List<ReleaseCountry> countries { get; set; } }
    public class ReleaseCountry
    {
        public string iso_3166_1 { get; set; }
        public string certification { get; set; }
    }

    public class TmdbMovieCast { public List<Cast> cast { get; set; } }
    public class Cast
    {
        public string name { get; set; }
        public string character { get; set; }
    }
    public class TmdbTvCredits { public List<TvCast> cast { get; set; } }
    public class TvCast
    {
        public string name { get; set; }
        [JsonProperty("character")]
        public string character_name { get; set; }
    }

    public class TmdbMovieTrailers { public List<Youtube> youtube { get; set; } }
    public class Youtube
    {
        public string name { get; set; }
        public string source { get; set; }
    }

    public class TmdbTvExternal
    {
        public string imdb_id { get; set; }
        public int tvdb_id { get; set; }
    }

    public class TmdbGenre { public List<MovieGenre> genres { get; set; } }

    /// <summary>A movie as a list answer gives it (the ids the program looks up again).</summary>
    public class MovieListItem
    {
        public int id { get; set; }
        public string title { get; set; }
    }
    public class CollectionPart : MovieListItem { }
    public class RecommendedMovie : MovieListItem { }
    public class SimilarMovie : MovieListItem { }
    public class MovieResult : MovieListItem { }
    public class UpcomingResult : MovieListItem { }
    public class NowPlaying : MovieListItem { }
    public class TopRated : MovieListItem { }
    public class PopularMovie : MovieListItem { }
    /// <summary>The id is read as text: the program collects TV ids in a list of strings.</summary>
    public class TvResult { public string id { get; set; } }

    public class TmdbCollection { public List<CollectionPart> parts { get; set; } }

    /// <summary>One page of a paged TMDb answer.</summary>
    public class TmdbPage<T>
    {
        /// <summary>
        /// The library's paged answers also carry page and total_results. Here only total_pages and
        /// results are read from the JSON.
        /// </summary>
        public int total_pages { get; set; }
        public List<T> results { get; set; }
    }
    public class TmdbRecommendedMovies : TmdbPage<RecommendedMovie> { }
    public class TmdbSimilarMovies : TmdbPage<SimilarMovie> { }
    public class TmdbMovieSearch : TmdbPage<MovieResult> { }
    public class TmdbTvSearch : TmdbPage<TvResult> { }
    public class TmdbUpcoming : TmdbPage<UpcomingResult> { }
    public class TmdbNowPlaying : TmdbPage<NowPlaying> { }
    public class TmdbTopRated : TmdbPage<TopRated> { }
    public class TmdbPopular : TmdbPage<PopularMovie> { }
}
