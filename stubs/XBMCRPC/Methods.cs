// Working replacement of the outside library XBMCRPC (the Kodi JSON-RPC client): the method
// groups of the client, each method one JSON-RPC call with Kodi's parameter names.
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace XBMCRPC.Methods
{
    public class Application
    {
        readonly Client client;
        internal Application(Client client) { this.client = client; }

        public Task<XBMCRPC.Application.Property.Value> GetProperties(XBMCRPC.Application.Property.Name[] properties)
        {
            return client.Invoke<XBMCRPC.Application.Property.Value>("Application.GetProperties", new { properties });
        }
    }

    public class Player
    {
        readonly Client client;
        internal Player(Client client) { this.client = client; }

        public class GetActivePlayersResponse
        {
            public int playerid { get; set; }
            public XBMCRPC.Player.Type type { get; set; }
        }

        public class GetItemResponse
        {
            public XBMCRPC.List.Item.All item { get; set; }
        }

        public Task<GetActivePlayersResponse[]> GetActivePlayers()
        {
            return client.Invoke<GetActivePlayersResponse[]>("Player.GetActivePlayers", null);
        }

        public Task<GetItemResponse> GetItem(int playerid, XBMCRPC.List.Fields.All properties)
        {
            return client.Invoke<GetItemResponse>("Player.GetItem", new { playerid, properties });
        }
    }

    public class Playlist
    {
        readonly Client client;
        internal Playlist(Client client) { this.client = client; }

        public class GetItemsResponse
        {
            public XBMCRPC.List.Item.All[] items { get; set; }
        }

        /// <param name="sort">Kodi's List.Sort object, sent as given.</param>
        public Task<GetItemsResponse> GetItems(int playlistid, XBMCRPC.List.Fields.All properties, XBMCRPC.List.Limits limits, object sort)
        {
            return client.Invoke<GetItemsResponse>("Playlist.GetItems", new { playlistid, properties, limits, sort });
        }
    }

    public class XBMC
    {
        readonly Client client;
        internal XBMC(Client client) { this.client = client; }

        /// <summary>The result maps each label asked for to its text.</summary>
        public Task<JObject> GetInfoLabels(string[] labels)
        {
            return client.Invoke<JObject>("XBMC.GetInfoLabels", new { labels });
        }
    }

    public class VideoLibrary
    {
        readonly Client client;
        internal VideoLibrary(Client client) { this.client = client; }

        public class GetMovieDetailsResponse
        {
            public XBMCRPC.Video.Details.Movie moviedetails { get; set; }
        }

        public class GetEpisodeDetailsResponse
        {
            public XBMCRPC.Video.Details.Episode episodedetails { get; set; }
        }

        public class GetTVShowDetailsResponse
        {
            public XBMCRPC.Video.Details.TVShow tvshowdetails { get; set; }
        }

        public Task<GetMovieDetailsResponse> GetMovieDetails(int movieid, XBMCRPC.Video.Fields.Movie properties)
        {
            return client.Invoke<GetMovieDetailsResponse>("VideoLibrary.GetMovieDetails", new { movieid, properties });
        }

        public Task<GetEpisodeDetailsResponse> GetEpisodeDetails(int episodeid, XBMCRPC.Video.Fields.Episode properties)
        {
            return client.Invoke<GetEpisodeDetailsResponse>("VideoLibrary.GetEpisodeDetails", new { episodeid, properties });
        }

        public Task<GetTVShowDetailsResponse> GetTVShowDetails(int tvshowid, XBMCRPC.Video.Fields.TVShow properties)
        {
            return client.Invoke<GetTVShowDetailsResponse>("VideoLibrary.GetTVShowDetails", new { tvshowid, properties });
        }
    }

    public class AudioLibrary
    {
        readonly Client client;
        internal AudioLibrary(Client client) { this.client = client; }

        public class GetSongDetailsResponse
        {
            public XBMCRPC.Audio.Details.Song songdetails { get; set; }
        }

        public Task<GetSongDetailsResponse> GetSongDetails(int songid, XBMCRPC.Audio.Fields.Song properties)
        {
            return client.Invoke<GetSongDetailsResponse>("AudioLibrary.GetSongDetails", new { songid, properties });
        }
    }
}

namespace XBMCRPC.Methods12
{
    public class VideoLibrary12
    {
        readonly Client client;
        internal VideoLibrary12(Client client) { this.client = client; }

        public class GetMovieDetailsResponse
        {
            public XBMCRPC.Video12.Details.Movie12 moviedetails { get; set; }
        }

        public class GetEpisodeDetailsResponse
        {
            public XBMCRPC.Video12.Details.Episode12 episodedetails { get; set; }
        }

        public class GetTVShowDetailsResponse
        {
            public XBMCRPC.Video12.Details.TVShow12 tvshowdetails { get; set; }
        }

        public class GetMoviesResponse
        {
            public XBMCRPC.Video12.Details.Movie12[] movies { get; set; }
        }

        public class GetRecentlyAddedMoviesResponse
        {
            public XBMCRPC.Video12.Details.Movie12[] movies { get; set; }
        }

        /// <summary>Made by callers only; no call here fills it.</summary>
        public class GetSeasonsResponse
        {
        }

        /// <summary>The genre filter of VideoLibrary.GetMovies.</summary>
        public class GetMoviesfilter1
        {
            public int genreid { get; set; }
        }

        public Task<GetMovieDetailsResponse> GetMovieDetails(int movieid, XBMCRPC.Video12.Fields.Movie properties)
        {
            return client.Invoke<GetMovieDetailsResponse>("VideoLibrary.GetMovieDetails", new { movieid, properties });
        }

        public Task<GetEpisodeDetailsResponse> GetEpisodeDetails(int episodeid, XBMCRPC.Video12.Fields.Episode properties)
        {
            return client.Invoke<GetEpisodeDetailsResponse>("VideoLibrary.GetEpisodeDetails", new { episodeid, properties });
        }

        public Task<GetTVShowDetailsResponse> GetTVShowDetails(int tvshowid, XBMCRPC.Video12.Fields.TVShow12 properties)
        {
            return client.Invoke<GetTVShowDetailsResponse>("VideoLibrary.GetTVShowDetails", new { tvshowid, properties });
        }

        /// <param name="sort">Kodi's List.Sort object, sent as given.</param>
        public Task<GetMoviesResponse> GetMovies(XBMCRPC.Video12.Fields.Movie properties, XBMCRPC.List.Limits limits, object sort)
        {
            return client.Invoke<GetMoviesResponse>("VideoLibrary.GetMovies", new { properties, limits, sort });
        }

        /// <param name="sort">Kodi's List.Sort object, sent as given.</param>
        public Task<GetRecentlyAddedMoviesResponse> GetRecentlyAddedMovies(XBMCRPC.Video12.Fields.Movie properties, XBMCRPC.List.Limits limits, object sort)
        {
            return client.Invoke<GetRecentlyAddedMoviesResponse>("VideoLibrary.GetRecentlyAddedMovies", new { properties, limits, sort });
        }
    }

    public class AudioLibrary12
    {
        readonly Client client;
        internal AudioLibrary12(Client client) { this.client = client; }

        public class GetSongDetailsResponse
        {
            public XBMCRPC.Audio12.Details.Song songdetails { get; set; }
        }

        public Task<GetSongDetailsResponse> GetSongDetails(int songid, XBMCRPC.Audio12.Fields.Song properties)
        {
            return client.Invoke<GetSongDetailsResponse>("AudioLibrary.GetSongDetails", new { songid, properties });
        }
    }
}
