// A working replacement of the outside library GameCast: reads the day's games of a league from
// ESPN's public scoreboard JSON (BaseAddress + sport/league + "/scoreboard").
using System.Collections.Generic;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameCast
{
    public class EspnData
    {
        public string game_id;
        public string summary;
    }

    public class Client
    {
        public static string BaseAddress = "http://site.api.espn.com/apis/site/v2/sports/";

        private static readonly Dictionary<string, string> leagues = new Dictionary<string, string>
        {
            { "nfl", "football/nfl" },
            { "ncf", "football/college-football" },
            { "nba", "basketball/nba" },
            { "ncb", "basketball/mens-college-basketball" },
            { "ncw", "basketball/womens-college-basketball" },
            { "nhl", "hockey/nhl" },
            { "mlb", "baseball/mlb" }
        };

        /// <summary>
        /// The scoreboard's games of the league (nfl, ncf, nba, ncb, ncw, nhl, mlb): the ESPN game id
        /// and "name (status)", e.g. "Team A at Team B (Final)".
        /// </summary>
        public List<EspnData> getGameList(string league)
        {
            List<EspnData> games = new List<EspnData>();
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                JObject scoreboard = JObject.Parse(client.DownloadString(BaseAddress + leagues[league] + "/scoreboard"));
                foreach (JToken game in scoreboard["events"] ?? new JArray())
                {
                    string status = (string)game.SelectToken("status.type.shortDetail");
                    games.Add(new EspnData
                    {
                        game_id = (string)game["id"],
                        summary = (string)game["name"] + (string.IsNullOrEmpty(status) ? "" : " (" + status + ")")
                    });
                }
            }
            return games;
        }
    }
}
