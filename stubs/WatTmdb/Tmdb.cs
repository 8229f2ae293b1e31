// Working replacement of the outside library WatTmdb (namespace WatTmdb.V3), the client of the
// TMDb v3 web API: the calls the program makes, over real HTTP, answers read from JSON. A call
// that fails (HTTP error, no network, unreadable answer) returns null, as the callers expect.
using System;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace WatTmdb.V3
{
    public class Tmdb
    {
        /// <summary>The TMDb v3 API root; a run or test can point it at another server.</summary>
        public static string BaseAddress = "https://api.themoviedb.org/3/";

        static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        readonly string apiKey;
        readonly string language;

        public Tmdb(string apiKey, string language = null)
        {
            this.apiKey = apiKey;
            this.language = language;
        }

        /// <summary>
        /// GETs BaseAddress + path with api_key, language (the call's own, else the client's; none
        /// when both are empty) and the given name/value pairs, and maps the JSON answer to T.
        /// </summary>
        T Get<T>(string path, string lang, params object[] query) where T : class
        {
            StringBuilder url = new StringBuilder(BaseAddress.TrimEnd('/') + "/" + path + "?api_key=" + Uri.EscapeDataString(apiKey ?? ""));
            string l = string.IsNullOrEmpty(lang) ? language : lang;
            if (!string.IsNullOrEmpty(l))
                url.Append("&language=" + Uri.EscapeDataString(l));
            for (int i = 0; i + 1 < query.Length; i += 2)
                url.Append("&" + query[i] + "=" + Uri.EscapeDataString(Convert.ToString(query[i + 1])));
            try
            {
                using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    client.Headers[HttpRequestHeader.Accept] = "application/json";
                    return JsonConvert.DeserializeObject<T>(client.DownloadString(url.ToString()), jsonSettings);
                }
            }
            catch (WebException) { return null; }
            catch (JsonException) { return null; }
        }

        public TmdbConfiguration GetConfiguration() { return Get<TmdbConfiguration>("configuration", null); }

        public TmdbMovie GetMovieInfo(int id, string language = null) { return Get<TmdbMovie>("movie/" + id, language); }

        /// <summary>TMDb's movie path takes an IMDb id ("tt...") in place of its own id.</summary>
        public TmdbMovie GetMovieByIMDB(string imdbId, string language = null) { return Get<TmdbMovie>("movie/" + Uri.EscapeDataString(imdbId), language); }

        public TmdbMovieImages GetMovieImages(int id, string language = null) { return Get<TmdbMovieImages>("movie/" + id + "/images", language); }

        public TmdbMovieReleases GetMovieReleases(int id) { return Get<TmdbMovieReleases>("movie/" + id + "/releases", null); }

        public TmdbMovieCast GetMovieCast(int id) { return Get<TmdbMovieCast>("movie/" + id + "/casts", null); }

        public TmdbMovieTrailers GetMovieTrailers(int id, string language = null) { return Get<TmdbMovieTrailers>("movie/" + id + "/trailers", language); }

        public TmdbCollection GetCollectionInfo(int id, string language = null) { return Get<TmdbCollection>("collection/" + id, language); }

        public TmdbRecommendedMovies GetRecommendedMovies(int id, int page, string language = null) { return Get<TmdbRecommendedMovies>("movie/" + id + "/recommendations", language, "page", page); }

        public TmdbSimilarMovies GetSimilarMovies(int id, int page, string language = null) { return Get<TmdbSimilarMovies>("movie/" + id + "/similar", language, "page", page); }

        public TmdbMovieSearch SearchMovie(string query) { return Get<TmdbMovieSearch>("search/movie", null, "query", query); }

        public TmdbTvSearch SearchTV(string query, int page, string language = null) { return Get<TmdbTvSearch>("search/tv", language, "query", query, "page", page); }

        public TmdbTv GetTVInfo(int id, string language = null) { return Get<TmdbTv>("tv/" + id, language); }

        public TmdbTvCredits GetTVCredits(int id, string language = null) { return Get<TmdbTvCredits>("tv/" + id + "/credits", language); }

        public TmdbTvExternal GetTVExternal(int id, string language = null) { return Get<TmdbTvExternal>("tv/" + id + "/external_ids", language); }

        public TmdbTvImages GetTVImages(int id, string language = null) { return Get<TmdbTvImages>("tv/" + id + "/images", language); }

        public TmdbUpcoming GetUpcomingMovies(int page) { return Get<TmdbUpcoming>("movie/upcoming", null, "page", page); }

        public TmdbNowPlaying GetNowPlayingMovies(int page) { return Get<TmdbNowPlaying>("movie/now_playing", null, "page", page); }

        public TmdbTopRated GetTopRatedMovies(int page) { return Get<TmdbTopRated>("movie/top_rated", null, "page", page); }

        public TmdbPopular GetPopularMovies(int page) { return Get<TmdbPopular>("movie/popular", null, "page", page); }

        public TmdbGenre GetGenreList(string language) { return Get<TmdbGenre>("genre/movie/list", language); }
    }
}
