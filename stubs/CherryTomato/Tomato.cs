// Working replacement of the outside library CherryTomato, the client of the Rotten Tomatoes web
// API (v1.0): the IMDb lookup the program makes, over real HTTP, answer read from JSON.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace CherryTomato
{
    public class Tomato
    {
        /// <summary>The Rotten Tomatoes API root; a run or test can point it at another server.</summary>
        public static string BaseAddress = "http://api.rottentomatoes.com/api/public/v1.0/";

        readonly string apiKey;

        public Tomato(string apiKey)
        {
            this.apiKey = apiKey;
        }

        /// <summary>
        /// Looks a movie up by its IMDb number without the "tt" (movie_alias, type imdb). Returns
        /// null when the service fails or answers with an error. Each entry of the answer's
        /// "ratings" object becomes one rating, e.g. critics_score 91 gives Type "critics_score",
        /// Score "91".
        /// </summary>
        public Entities.Movie FindMovieByIMDB(string imdbId)
        {
            string url = BaseAddress.TrimEnd('/') + "/movie_alias.json?apikey=" + Uri.EscapeDataString(apiKey ?? "") + "&type=imdb&id=" + Uri.EscapeDataString(imdbId);
            try
            {
                JObject answer;
                using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
                    answer = JObject.Parse(client.DownloadString(url));
                if (answer["error"] != null)
                    return null;
                Entities.Movie movie = new Entities.Movie();
                if (answer["ratings"] is JObject ratings)
                {
                    foreach (JProperty r in ratings.Properties())
                        movie.Ratings.Add(new Entities.Rating { Type = r.Name, Score = (string)r.Value });
                }
                return movie;
            }
            catch (WebException) { return null; }
            catch (Newtonsoft.Json.JsonException) { return null; }
        }
    }
}

namespace CherryTomato.Entities
{
    public class Movie
    {
        public List<Rating> Ratings { get; } = new List<Rating>();
    }

    public class Rating
    {
        public string Type { get; set; }
        public string Score { get; set; }
    }
}
