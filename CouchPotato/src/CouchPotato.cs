/*
 * Talks to a media server's HTTP API and defines plain data classes for its replies. The static
 * getApiKey asks the server for an API key from hashed credentials, with no Client needed. A
 * Client built with that key and the host and port then calls getWantedMovieList, which reads the
 * server's movie list and maps each entry to a MovieData. The fanartBase subclasses and TVData are
 * property bags for image records, and getFanartbase copies the shared image fields from a JSON
 * token into one of them.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CouchPotato
{
    /// <summary>
    /// Groups image-type names as static string fields; the struct has no instance data, so the
    /// values are read through the type name.
    /// </summary>
    public struct Type
    {
        public static string
            all = "all",
            movielogo = "movielogo",
            movieart = "movieart",
            moviebackground = "moviebackground",
            hdmovielogo = "hdmovielogo",
            hdmovieclearart = "hdmovieclearart",
            moviebanner = "moviebanner",
            moviethumb = "moviethumb",
            moviedisc = "moviedisc";
    }
    /// <summary>
    /// Maps sort names to the text codes "1", "2" and "3", kept as strings so they can be placed
    /// straight into text such as a URL.
    /// </summary>
    public struct Sort
    {
        public static string
            mostPopular = "1",
            newestFirst = "2",
            oldestFirst = "3";
    }

    /// <summary>
    /// Holds one server target and its key; every request URL is built from these three fields,
    /// which the constructor sets and nothing later changes.
    /// </summary>
    public class Client
    {
        private string apiKey;
        private int port;
        private string host;

        /// <summary>
        /// Values are stored unchecked; ip is later placed directly into URLs as the host part.
        /// </summary>
        public Client(string ip, int port, string apiKey)
        {
            this.port = port;
            this.host = ip;
            this.apiKey = apiKey;
        }


        /// <summary>
        /// Builds "/getkey/?p=...&amp;u=..." with the arguments concatenated as given, so they must
        /// already be valid URL text. It reads the whole body, parses it as a JSON object, and
        /// returns its "api_key" value, which is null if the field is absent. JObject.Parse throws
        /// if the body is not a JSON object.
        /// </summary>
        public static string getApiKey(string ip, int port, string md5username, string md5password)
        {
            string apiKey = "";
            string url = "http://" + ip + ":" + port + "/getkey/?p=" + md5password + "&u=" + md5username;
            System.Net.WebClient wc = new System.Net.WebClient();
            System.IO.Stream response = wc.OpenRead(url);
            System.IO.StreamReader reader = new System.IO.StreamReader(response);
            string json = reader.ReadToEnd();
            Newtonsoft.Json.Linq.JObject details = Newtonsoft.Json.Linq.JObject.Parse(json);
            apiKey = (string)details["api_key"];
            response.Close();
            return apiKey;
        }


        public List<MovieData> getWantedMovieList()
        {
            List<MovieData> lmd = new List<MovieData>();

            // Any network, parse or missing-field error is written to the console and passed on,
            // so the caller never takes a partial list for the whole one.
            try
            {
                string url = "http://" + host + ":" + port + "/api/" + apiKey + "/media.list/";
                System.Net.WebClient wc = new System.Net.WebClient();
                System.IO.Stream response = wc.OpenRead(url);
                System.IO.StreamReader reader = new System.IO.StreamReader(response);
                string json = reader.ReadToEnd();
                var wantedMovies = JObject.Parse(json);

                // Closing here is fine because the parsed JObject already holds the whole reply.
                response.Close();

                JToken jsonArr = wantedMovies;                
                // A missing "movies" key gives null from the indexer, and the cast keeps it null,
                // so an empty list is returned. A non-array value throws InvalidCastException and
                // goes to the catch below.
                JArray dataArr = (JArray)jsonArr["movies"];

                // A null or empty array skips the loop, so the caller gets an empty list rather
                // than an error.
                if (dataArr != null && dataArr.Count>0)
                {
                    for (int i = 0; i < dataArr.Count; i++)
                    {
                        MovieData lmvi = new MovieData();
                        var wVal = dataArr[i]["info"];

                        // The string cast yields null when "imdb" is absent or JSON null,
                        // replacing the constructor's "" default.
                        lmvi.imdb_id = (string)wVal["imdb"];
                        // ToString is used instead of a string cast, so a numeric tmdb_id is read
                        // as its text; a missing "tmdb_id" or "info" throws and fails the whole
                        // list.
                        lmvi.tmdb_id = wVal["tmdb_id"].ToString();
                        // Title and type come from the movie entry itself, not from its "info"
                        // object.
                        lmvi.title = (string)dataArr[i]["title"];
                        lmvi.type = (string)dataArr[i]["type"];
                        lmd.Add(lmvi);
                    }
                
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error getting movie data. " + ex.Message);
                // A bare throw rethrows the original exception with its stack trace after the
                // console message.
                throw;
            }
            return lmd;
        }

        private void getFanartbase(JToken jFanBase, fanartBase f)
        {
            try
            {
                f.id = (string)jFanBase["id"];
                f.lang = (string)jFanBase["lang"];
                f.likes = (string)jFanBase["likes"];
                f.url = (string)jFanBase["url"];
                f.previewUrl = ((string)jFanBase["url"]).TrimEnd('/') + "/preview/";
            }
            catch
            {
            }
        }

    }

    /// <summary>
    /// A flat record for one movie. The constructor sets every field to "", so a new instance has
    /// no null fields until a reader assigns null.
    /// </summary>
    public class MovieData
    {
        public string imdb_id { get; set; }
        public string tmdb_id { get; set; }
        public string title { get; set; }
        public string type { get; set; }

        public MovieData()
        {
            this.imdb_id = "";
            this.tmdb_id = "";
            this.title = "";
            this.type = "";
        }
    }

    /// <summary>
    /// The common shape of an image record. The subclasses below add either nothing or a few extra
    /// fields, so getFanartbase can fill any of them.
    /// </summary>
    public class fanartBase
    {
        public fanartBase()
        {
        }

        public string id { get; set; }
        public string url { get; set; }
        public string lang { get; set; }
        public string likes { get; set; }
        public string previewUrl { get; set; }
    }
    /// <summary>
    /// Adds disc and disc_type on top of the shared image fields.
    /// </summary>
    public class MovieDisc : fanartBase
    {
        public MovieDisc()
            : base()
        {
        }
        public string disc { get; set; }
        public string disc_type { get; set; }
    }
    public class MovieLogo : fanartBase
    {
        public MovieLogo()
            : base()
        {
        }
    }
    public class HDMovieLogo : fanartBase
    {
        public HDMovieLogo()
            : base()
        {
        }
    }
    public class HDMovieClearArt : fanartBase
    {
        public HDMovieClearArt()
            : base()
        {
        }
    }
    public class MovieBackground : fanartBase
    {
        public MovieBackground()
            : base()
        {
        }
    }

    public class MovieThumb : fanartBase
    {
        public MovieThumb()
            : base()
        {
        }
    }

    public class MovieBanner : fanartBase
    {
        public MovieBanner()
            : base()
        {
        }
    }

    public class MovieArt : fanartBase
    {
        public MovieArt()
            : base()
        {
        }
    }

    /// <summary>
    /// Groups a show's identifiers with one list per image kind. The constructor creates every list
    /// empty, so callers can Add without null checks.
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
        
        public TVData()
        {
            this.thetvdb_id = "";
            this.name = "";
            this.clearLogo = new List<ClearLogo>(); 
            this.hdtvlogo=   new List<HDTVLogo>();
   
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
    public class ClearLogo : fanartBase
    {
        public ClearLogo()
            : base()
        {
        }
    }
    public class HDTVLogo : fanartBase
    {
        public HDTVLogo()
            : base()
        {
        }
    }
    public class HDClearArt : fanartBase
    {
        public HDClearArt()
            : base()
        {
        }
    }
    public class CharacterArt : fanartBase
    {
        public CharacterArt()
            : base()
        {
        }
    }
    public class TVPoster : fanartBase
    {
        public TVPoster()
            : base()
        {
        }
    }
    public class ClearArt : fanartBase
    {
        public ClearArt()
            : base()
        {
        }
    }
    public class SeasonThumb : fanartBase
    {
        public SeasonThumb()
            : base()
        {
        }
    }
    /// <summary>
    /// season is a public field, not a property; it is the only member this type adds.
    /// </summary>
    public class SeasonBanner : fanartBase
    {
        public string season;
        public SeasonBanner()
            : base()
        {
        }
    }
    public class ShowBackground : fanartBase
    {
        public ShowBackground()
            : base()
        {
        }
    }
    public class TvThumb : fanartBase
    {
        public TvThumb()
            : base()
        {
        }
    }
    public class TVBanner : fanartBase
    {
        public TVBanner()
            : base()
        {
        }
    }
    public class SeasonPoster : fanartBase
    {
        /// <summary>
        /// Like SeasonBanner, this type adds only a public season field.
        /// </summary>
        public string season;
        public SeasonPoster()
            : base()
        {
        }
    }



    /// <summary>
    /// Has no members beyond an empty constructor, and being internal it is visible only inside
    /// this assembly.
    /// </summary>
    class WantedList
    {
        public WantedList()
        {
        }
    }
}
