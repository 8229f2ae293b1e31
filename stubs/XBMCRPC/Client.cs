// Working replacement of the outside library XBMCRPC (the Kodi JSON-RPC client): each call is a
// JSON-RPC 2.0 POST to http://host:port/jsonrpc with Basic credentials, its result read with
// Newtonsoft.Json into the classes of this assembly.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace XBMCRPC
{
    public class Client
    {
        static readonly HttpClient http = new HttpClient();
        static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new StringEnumConverter() }
        });
        static readonly object logLock = new object();
        static int lastId;

        readonly string baseUrl;
        readonly AuthenticationHeaderValue auth;

        public bool logtoconsole { get; set; }
        public bool logtofile { get; set; }
        /// <summary>How many more times a request that could not reach the host is sent again.</summary>
        public int retryCount { get; set; }

        public Methods.Application Application { get; }
        public Methods.Player Player { get; }
        public Methods.Playlist Playlist { get; }
        public Methods.XBMC XBMC { get; }
        public Methods.VideoLibrary VideoLibrary { get; }
        public Methods.AudioLibrary AudioLibrary { get; }
        public Methods12.VideoLibrary12 VideoLibrary12 { get; }
        public Methods12.AudioLibrary12 AudioLibrary12 { get; }

        public Client(string host, int port, string user, string pass)
        {
            baseUrl = "http://" + host + ":" + port + "/";
            if (!String.IsNullOrEmpty(user))
            {
                auth = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + pass)));
            }
            Application = new Methods.Application(this);
            Player = new Methods.Player(this);
            Playlist = new Methods.Playlist(this);
            XBMC = new Methods.XBMC(this);
            VideoLibrary = new Methods.VideoLibrary(this);
            AudioLibrary = new Methods.AudioLibrary(this);
            VideoLibrary12 = new Methods12.VideoLibrary12(this);
            AudioLibrary12 = new Methods12.AudioLibrary12(this);
        }

        /// <summary>
        /// Sends one call; parameters left null are not sent. A JSON-RPC error reply throws.
        /// </summary>
        internal async Task<T> Invoke<T>(string method, object parameters)
        {
            JObject request = new JObject
            {
                ["jsonrpc"] = "2.0",
                ["method"] = method,
                ["id"] = Interlocked.Increment(ref lastId),
                ["params"] = parameters == null ? new JObject() : JObject.FromObject(parameters, serializer)
            };
            string body = request.ToString(Formatting.None);
            Log("-> " + body);

            for (int attempt = 0; ; attempt++)
            {
                HttpResponseMessage response;
                try
                {
                    HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, baseUrl + "jsonrpc");
                    message.Headers.Authorization = auth;
                    message.Content = new StringContent(body, Encoding.UTF8, "application/json");
                    response = await http.SendAsync(message).ConfigureAwait(false);
                }
                catch (Exception e) when (attempt < retryCount && (e is HttpRequestException || e is TaskCanceledException))
                {
                    Log("retry " + (attempt + 1) + " of " + method + ": " + e.Message);
                    await Task.Delay(500).ConfigureAwait(false);
                    continue;
                }

                using (response)
                {
                    string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        Log("<- " + method + " HTTP " + (int)response.StatusCode);
                        throw new HttpRequestException(method + ": HTTP " + (int)response.StatusCode + " " + response.ReasonPhrase);
                    }
                    JObject reply = JObject.Parse(text);
                    JToken error = reply["error"];
                    if (error != null && error.Type != JTokenType.Null)
                    {
                        Log("<- " + method + " error " + error.ToString(Formatting.None));
                        throw new InvalidOperationException(method + ": " + (string)error["message"] + " (" + (string)error["code"] + ")");
                    }
                    JToken result = reply["result"];
                    Log("<- " + method + " ok");
                    return result == null || result.Type == JTokenType.Null ? default(T) : result.ToObject<T>(serializer);
                }
            }
        }

        /// <summary>
        /// Fetches a library image (a thumbnail or fanart value such as "image://...") through the
        /// host's /image/ path.
        /// </summary>
        public async Task<Stream> GetImageStream(string path)
        {
            HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, baseUrl + "image/" + Uri.EscapeDataString(path));
            message.Headers.Authorization = auth;
            Log("-> GET image/" + path);
            using (HttpResponseMessage response = await http.SendAsync(message).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                return new MemoryStream(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
            }
        }

        void Log(string line)
        {
            if (logtoconsole)
            {
                Console.WriteLine("XBMCRPC " + line);
            }
            if (logtofile)
            {
                try
                {
                    lock (logLock)
                    {
                        File.AppendAllText(Path.Combine(Path.GetTempPath(), "XBMCRPC.log"), DateTime.Now.ToString("s") + " " + line + Environment.NewLine);
                    }
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
