// A working replacement of the outside library RadarrSharp: a client of the Radarr REST API
// (http://server:port/api/..., key in the X-Api-Key header) with the calls the program makes.
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RadarrSharp.Models;

namespace RadarrSharp
{
    public class RadarrClient
    {
        private readonly string baseAddress;
        private readonly string apiKey;

        public RadarrClient(string server, int port, string apiKey)
        {
            baseAddress = "http://" + server + ":" + port + "/api/";
            this.apiKey = apiKey;
            Wanted = new WantedEndpoint(this);
        }

        public WantedEndpoint Wanted { get; private set; }

        internal Task<T> Get<T>(string path)
        {
            return Task.Run(() =>
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers["X-Api-Key"] = apiKey;
                    return JsonConvert.DeserializeObject<T>(client.DownloadString(baseAddress + path));
                }
            });
        }
    }

    public class WantedEndpoint
    {
        private readonly RadarrClient client;

        internal WantedEndpoint(RadarrClient client)
        {
            this.client = client;
        }

        /// <summary>One page of the monitored movies not yet downloaded (GET /api/wanted/missing).</summary>
        public Task<MissingPage> GetMissing(int page, int pageSize)
        {
            return client.Get<MissingPage>("wanted/missing?page=" + page + "&pageSize=" + pageSize);
        }
    }
}

namespace RadarrSharp.Models
{
    public class MissingPage
    {
        public List<Movie> Records { get; set; } = new List<Movie>();
    }

    public class Movie
    {
        public string ImdbId { get; set; }
    }
}
