using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace xbox360MediaInterface
{
    /// <summary>
    /// A game as the poster code shows it. thegamedbid is "gdb" plus the GiantBomb id, the form
    /// the cache and nfo_tools.cacheGame read back.
    /// </summary>
    public class gameData
    {
        public string thegamedbid { get; set; }
        public string title { get; set; }
        public string developer { get; set; }
        public string description { get; set; }
        public DateTime releaseDate { get; set; }
        public string esrb { get; set; }
        public string resolution { get; set; }
        public string trailer { get; set; }
        public string coverURL { get; set; }
        public string thumbnailURL { get; set; }
        public string bannerURL { get; set; }
        public string fanartURL { get; set; }
        public string clearartURL { get; set; }
    }

    /// <summary>
    /// Client of the GiantBomb web API (game details, game search, the game's images). Failures
    /// are logged to the console and give an empty game or list.
    /// </summary>
    public static class giantBomb
    {
        /// <summary>The GiantBomb API root; a run or test can point it at another server.</summary>
        public static string baseAddress = "https://www.giantbomb.com/api/";
        public static string apiKey = "YOUR_GIANTBOMB_API_KEY";

        /// <summary>GETs an API path and returns the answer's "results", or null on an error answer.</summary>
        static JToken getResults(string path, string query)
        {
            string url = baseAddress.TrimEnd('/') + "/" + path + "?api_key=" + Uri.EscapeDataString(apiKey) + "&format=json" + query;
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                // GiantBomb turns away requests without a User-Agent.
                client.Headers[HttpRequestHeader.UserAgent] = "MoviePoster";
                JObject answer = JObject.Parse(client.DownloadString(url));
                return (int?)answer["status_code"] == 1 ? answer["results"] : null;
            }
        }

        static gameData toGameData(JToken g)
        {
            gameData game = new gameData();
            game.thegamedbid = "gdb" + (string)g["id"];
            game.title = (string)g["name"];
            game.description = (string)g["deck"];
            game.developer = (string)g.SelectToken("developers[0].name");
            game.trailer = (string)g.SelectToken("videos[0].site_detail_url");
            DateTime released;
            if (DateTime.TryParse((string)g["original_release_date"], CultureInfo.InvariantCulture, DateTimeStyles.None, out released))
            {
                game.releaseDate = released;
            }
            // Ratings read like "ESRB: T"; the letters after the prefix are kept.
            foreach (JToken rating in g["original_game_rating"] ?? new JArray())
            {
                string name = (string)rating["name"];
                if (name != null && name.StartsWith("ESRB: "))
                {
                    game.esrb = name.Substring(6);
                }
            }
            game.coverURL = (string)(g.SelectToken("image.original_url") ?? g.SelectToken("image.super_url"));
            game.thumbnailURL = (string)g.SelectToken("image.small_url");
            game.fanartURL = (string)g.SelectToken("image.screen_large_url");
            return game;
        }

        public static gameData getGamesDBByID(int id)
        {
            try
            {
                JToken results = getResults("game/3030-" + id + "/", "");
                if (results is JObject)
                {
                    return toGameData(results);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error getting game " + id + " from GiantBomb: " + e.Message);
            }
            return new gameData();
        }

        /// <summary>
        /// Searches games by name. A platform (name or abbreviation, any case) keeps only the games
        /// released on it; null or empty keeps all.
        /// </summary>
        public static List<gameData> getGamesDBByCriteria(string name, string platform)
        {
            List<gameData> games = new List<gameData>();
            try
            {
                JToken results = getResults("search/", "&resources=game&query=" + Uri.EscapeDataString(name));
                foreach (JToken g in results ?? new JArray())
                {
                    bool onPlatform = string.IsNullOrEmpty(platform) || (g["platforms"] ?? new JArray()).Any(p =>
                        string.Equals((string)p["name"], platform, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals((string)p["abbreviation"], platform, StringComparison.OrdinalIgnoreCase));
                    if (onPlatform)
                    {
                        games.Add(toGameData(g));
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error searching GiantBomb for " + name + ": " + e.Message);
            }
            return games;
        }

        /// <summary>The full-size address of every image GiantBomb holds for the game.</summary>
        public static List<string> getAlternatePosters(int id)
        {
            List<string> posters = new List<string>();
            try
            {
                JToken results = getResults("game/3030-" + id + "/", "&field_list=images");
                foreach (JToken image in results?["images"] ?? new JArray())
                {
                    string url = (string)image["original"] ?? (string)image["super_url"];
                    if (url != null)
                    {
                        posters.Add(url);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error getting images of game " + id + " from GiantBomb: " + e.Message);
            }
            return posters;
        }
    }
}
