// A working replacement of the outside library SonarrSharp: a client of the Sonarr REST API
// (http://server:port/api/..., key in the X-Api-Key header) with the calls the program makes.
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SonarrSharp.Models;

namespace SonarrSharp
{
    public class SonarrClient
    {
        private readonly string baseAddress;
        private readonly string apiKey;

        public SonarrClient(string server, int port, string apiKey)
        {
            baseAddress = "http://" + server + ":" + port + "/api/";
            this.apiKey = apiKey;
            Series = new SeriesEndpoint(this);
        }

        public SeriesEndpoint Series { get; private set; }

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

    public class SeriesEndpoint
    {
        private readonly SonarrClient client;

        internal SeriesEndpoint(SonarrClient client)
        {
            this.client = client;
        }

        /// <summary>Every series in the library (GET /api/series).</summary>
        public Task<List<Series>> GetSeries()
        {
            return client.Get<List<Series>>("series");
        }
    }
}

namespace SonarrSharp.Models
{
    public class Series
    {
        public string Title { get; set; }
        public string ImdbId { get; set; }
    }
}
