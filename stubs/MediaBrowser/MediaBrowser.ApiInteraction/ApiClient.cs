// Working replacement of the outside library MediaBrowser.ApiInteraction (the MediaBrowser/Emby
// REST client): GET requests with JSON answers against the server address given, and image
// addresses built for the caller to fetch.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MediaBrowser.ApiInteraction.Cryptography;
using MediaBrowser.Model.ApiClient;
using MediaBrowser.Model.Dto;
using MediaBrowser.Model.Events;
using MediaBrowser.Model.Logging;
using MediaBrowser.Model.Querying;
using MediaBrowser.Model.Session;
using MediaBrowser.Model.System;
using Newtonsoft.Json;

namespace MediaBrowser.ApiInteraction
{
    /// <summary>
    /// Sends GET requests to the server address, with any trailing slash trimmed, plus the client
    /// authorization header and, once SetAuthenticationInfo has set a token, the token headers.
    /// Answers are read as JSON. A 401 raises RemoteLoggedOut, and then any non-success status
    /// throws. Image addresses are built from the item id, image type, optional index and the
    /// options that are set, and are never fetched here.
    /// </summary>
    public class ApiClient
    {
        static readonly HttpClient http = new HttpClient();

        readonly string serverAddress;
        readonly string authorization;
        string accessToken;

        /// <summary>Raised when the server answers 401: the access token is not (or no longer) valid.</summary>
        public event EventHandler<GenericEventArgs<RemoteLogoutReason>> RemoteLoggedOut;

        /// <param name="serverAddress">For example http://127.0.0.1:8096</param>
        /// <param name="username">Not sent: this client signs in with an access token (SetAuthenticationInfo).</param>
        public ApiClient(ILogger logger, string serverAddress, string clientName, Device device, string username, CryptographyProvider cryptographyProvider)
        {
            this.serverAddress = serverAddress.TrimEnd('/');
            authorization = "MediaBrowser Client=\"" + clientName + "\", Device=\"" + device.DeviceName + "\", DeviceId=\"" + device.DeviceId + "\"";
        }

        /// <summary>Sets the access token (an API key) sent with every request.</summary>
        public void SetAuthenticationInfo(string accessToken)
        {
            this.accessToken = accessToken;
        }

        /// <summary>GET /Sessions: the server's current sessions.</summary>
        public Task<SessionInfoDto[]> GetClientSessionsAsync(SessionQuery query)
        {
            string url = "/Sessions";
            if (!String.IsNullOrEmpty(query.ControllableByUserId))
            {
                url += "?ControllableByUserId=" + Uri.EscapeDataString(query.ControllableByUserId);
            }
            return GetAsync<SessionInfoDto[]>(url, CancellationToken.None);
        }

        /// <summary>GET /System/Info</summary>
        public Task<SystemInfo> GetSystemInfoAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return GetAsync<SystemInfo>("/System/Info", cancellationToken);
        }

        /// <summary>GET /Users/{userId}/Items/{id}: one item as that user sees it.</summary>
        public Task<BaseItemDto> GetItemAsync(string id, string userId)
        {
            return GetAsync<BaseItemDto>("/Users/" + Uri.EscapeDataString(userId) + "/Items/" + Uri.EscapeDataString(id), CancellationToken.None);
        }

        public string GetImageUrl(BaseItemDto item, ImageOptions options)
        {
            return ImageUrl(item, "Primary", null, options);
        }

        /// <summary>One address per backdrop of the item; none when it has no backdrop.</summary>
        public string[] GetBackdropImageUrls(BaseItemDto item, ImageOptions options)
        {
            int count = item.BackdropImageTags == null ? 0 : item.BackdropImageTags.Count;
            return Enumerable.Range(0, count).Select(i => ImageUrl(item, "Backdrop", i, options)).ToArray();
        }

        public string GetLogoImageUrl(BaseItemDto item, ImageOptions options)
        {
            return ImageUrl(item, "Logo", null, options);
        }

        string ImageUrl(BaseItemDto item, string imageType, int? index, ImageOptions options)
        {
            List<string> query = new List<string>();
            if (options.Height.HasValue)
            {
                query.Add("height=" + options.Height.Value.ToString(CultureInfo.InvariantCulture));
            }
            if (options.Format.HasValue)
            {
                query.Add("format=" + options.Format.Value);
            }
            if (options.CropWhitespace.HasValue)
            {
                query.Add("cropWhitespace=" + (options.CropWhitespace.Value ? "true" : "false"));
            }
            return serverAddress + "/Items/" + Uri.EscapeDataString(item.Id) + "/Images/" + imageType
                + (index.HasValue ? "/" + index.Value : "")
                + (query.Count > 0 ? "?" + String.Join("&", query) : "");
        }

        async Task<T> GetAsync<T>(string path, CancellationToken cancellationToken)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, serverAddress + path);
            request.Headers.TryAddWithoutValidation("X-Emby-Authorization", authorization);
            request.Headers.Accept.ParseAdd("application/json");
            if (!String.IsNullOrEmpty(accessToken))
            {
                request.Headers.Add("X-MediaBrowser-Token", accessToken);
                request.Headers.Add("X-Emby-Token", accessToken);
            }
            using (HttpResponseMessage response = await http.SendAsync(request, cancellationToken).ConfigureAwait(false))
            {
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    RemoteLoggedOut?.Invoke(this, new GenericEventArgs<RemoteLogoutReason>());
                }
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException("GET " + path + ": HTTP " + (int)response.StatusCode + " " + response.ReasonPhrase);
                }
                string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return JsonConvert.DeserializeObject<T>(json);
            }
        }
    }
}
