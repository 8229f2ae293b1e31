/*
 * Tests the media-player plug-ins through IMediaPlayerInterface, in the order the host uses:
 * config location, settings load, InitInterface, then startListening or direct status and progress
 * calls. The remote players are LocalServer instances whose Handler computes answers per request,
 * so a test can change what the player reports between two calls. Asynchronous events are awaited
 * by polling with WaitFor, and each plug-in's listening is stopped at the end of the test that
 * starts it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ManualNowPlayingMediaInterface;
using MediaBrowser3MediaInterface;
using MediaPlayerInterface;
using MediaPlayerInterface.MediaPlayerInterface;
using MoviePoster.Tests.Helpers;
using Newtonsoft.Json.Linq;
using XbmcMediaInterface;
using Xunit;

namespace MoviePoster.Tests
{
    /// <summary>
    /// Shared steps for the plug-in tests below.
    /// </summary>
    static class Plugins
    {
        /// <summary>
        /// Polls the condition every 50 ms and fails the test once 30 seconds have passed.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!condition())
            {
                // The check sits inside the loop, so a condition that never comes true fails the
                // test instead of hanging it.
                Assert.True(sw.Elapsed < TimeSpan.FromSeconds(30), "timed out");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// As the host does: config location, settings read, edited, saved and read again. The
        /// plug-ins read their config.xml only in loadSettings, so the folder goes afterwards.
        /// </summary>
        public static void Configure(IMediaPlayerInterface plugin, params string[] nameValues)
        {
            // A fresh folder per call keeps tests from sharing a config.xml.
            string root = Path.Combine(Path.GetTempPath(), "plugins-" + Guid.NewGuid());
            plugin.setPluginConfigLocation(root, 0);
            plugin.loadSettings();
            MediaPlayerSettings settings = plugin.getSettings();
            // nameValues holds name, value pairs. Single throws unless exactly one setting has
            // that name, so a misspelt name fails the test.
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                settings.settingsList.Single(s => s.settingName == nameValues[i]).settingData = nameValues[i + 1];
            }
            // Settings are written to the file the plug-in reports and then loaded again, so the
            // plug-in sees the values exactly as it would read them from disk.
            MediaPlayerSettings.saveSettingsToFile(settings.settingsList, settings.fileLocation);
            plugin.loadSettings();
            Directory.Delete(root, true);
        }
    }

    public class ManualNowPlayingPluginTests
    {
        [Fact]
        public void StartCountsDownAsPlayingWithProgressAndStopStops()
        {
            var plugin = new manualNowPlayingMediaInterface();
            var events = new List<string>();
            plugin.PlaybackStarted += (s, e) => { lock (events) events.Add("started"); };
            // A stop with null arguments is recorded as "cleared", to tell it apart from a real
            // stop.
            plugin.PlaybackStopped += (s, e) => { lock (events) events.Add(e == null ? "cleared" : "stopped"); };
            // With no pairs, Configure only loads and saves the default settings.
            Plugins.Configure(plugin);
            plugin.InitInterface();
            plugin.startListening();
            try
            {
                // as the settings tab sends a command, through the plug-in its settings name
                Assert.Equal("", plugin.getSettings().plugin.executeCommand("start", new[] { "tt0111161", "100" }));
                // The status changes as soon as the command returns; the Started event comes
                // later, hence the wait.
                Assert.Equal(playbackStatus.playing, plugin.getPlaybackStatus());
                Plugins.WaitFor(() => { lock (events) return events.Contains("started"); });

                playerProgress progress = null;
                // The length is 100 seconds, so one second of play is one percent. Waiting for 2
                // and allowing up to 5 leaves about three seconds for scheduling delays.
                Plugins.WaitFor(() => (progress = plugin.getPlayerProgress().Result).progress >= 2);
                Assert.InRange(progress.progress, 2, 5);
                Assert.Equal("tt0111161", progress.file);
                // The second command argument is the length in seconds: finish minus start is 100
                // s.
                Assert.Equal(TimeSpan.FromSeconds(100), progress.finishTime - progress.startTime);
                Assert.InRange((DateTime.Now - progress.startTime).TotalSeconds, 1, 6);

                // "STOP" in capitals must work like "start" above, so command names are matched
                // without regard to case.
                Assert.Equal("", plugin.executeCommand("STOP", new string[0]));
                Assert.Equal(playbackStatus.stopped, plugin.getPlaybackStatus());
                Plugins.WaitFor(() => { lock (events) return events.Contains("stopped"); });
                // progress asked for after the stop reports the stop, and no new start
                plugin.getPlayerProgress().Wait();
                // A later "started" or "cleared" entry would show the progress call restarted or
                // reset the playback.
                lock (events) Assert.Equal("stopped", events.Last());
            }
            finally
            {
                // Stops the plug-in's background work even when an assertion has failed.
                plugin.stopListening();
            }
        }

        [Fact]
        public void AnUnknownCommandChangesNothing()
        {
            var plugin = new manualNowPlayingMediaInterface();
            // Commands work on a plug-in that has not been configured or initialised.
            plugin.executeCommand("start", new[] { "tt0068646", "600" });

            // An unknown command also returns "", so only the unchanged status and file show that
            // it was ignored.
            Assert.Equal("", plugin.executeCommand("pause", new string[0]));

            Assert.Equal(playbackStatus.playing, plugin.getPlaybackStatus());
            Assert.Equal("tt0068646", plugin.getPlayerProgress().Result.file);
            plugin.executeCommand("stop", new string[0]);
        }
    }

    public class MediaBrowser3PluginTests
    {
        /// <summary>
        /// One minute in 100 ns ticks: 60 × 10,000,000 = 600,000,000.
        /// </summary>
        const long Minute = 600000000;
        /// <summary>
        /// Builds one session for a device. The item's runtime is 100 minutes and the play position
        /// 25 minutes; the device id is "id-" plus the name.
        /// </summary>
        static string session(string device, string type, bool paused) =>
            "{\"DeviceId\":\"id-" + device + "\",\"DeviceName\":\"" + device + "\",\"UserId\":\"u1\",\"Client\":\"Emby Theater\","
            + "\"NowPlayingItem\":{\"Id\":\"i1\",\"Type\":\"" + type + "\",\"RunTimeTicks\":" + 100 * Minute + "},"
            + "\"PlayState\":{\"IsPaused\":" + (paused ? "true" : "false") + ",\"PositionTicks\":" + 25 * Minute + "}}";

        /// <summary>
        /// Every request's token header is recorded. /Sessions is computed on each call, so a test
        /// can change it between calls; other paths return null and fall back to Answers.
        /// </summary>
        static LocalServer Server(Func<string> sessions, List<string> tokens)
        {
            var server = new LocalServer();
            server.Handler = r =>
            {
                lock (tokens) tokens.Add(r.Headers["X-Emby-Token"]);
                return r.RawUrl == "/Sessions" ? sessions() : null;
            };
            // The version and server name here make up the host text the tests expect.
            server.Answers["/System/Info"] = "{\"Version\":\"3.0.5\",\"ServerName\":\"Den\"}";
            server.Answers["/Users/u1/Items/i1"] = "{\"Id\":\"i1\",\"Name\":\"The Film\",\"Type\":\"Movie\",\"ProviderIds\":{\"Imdb\":\"tt0111161\"},\"MediaStreams\":[]}";
            return server;
        }

        static mb3MediaInterface Plugin(LocalServer server)
        {
            var plugin = new mb3MediaInterface();
            // The watched device is "KIOSK"; the isActive check shows these settings are enough to
            // activate the plug-in.
            Plugins.Configure(plugin, "serveraddress", "127.0.0.1", "serverport", server.Port.ToString(), "deviceidtowatch", "KIOSK", "apikey", "k3y");
            Assert.True(plugin.isActive());
            plugin.InitInterface();
            return plugin;
        }

        [Fact]
        public void TheWatchedDeviceSessionGivesPlayingPausedOrStopped()
        {
            string sessions = "";
            var tokens = new List<string>();
            using (var server = Server(() => sessions, tokens))
            {
                var plugin = Plugin(server);
                var connection = new List<connectionStatusEventArgs>();
                // Only the first connection event is needed, so listening stops at once; the
                // status checks below call the plug-in directly.
                plugin.mediaPlayerConnectionStatusChanged += (s, e) => { lock (connection) connection.Add((connectionStatusEventArgs)e); };
                plugin.startListening();
                Plugins.WaitFor(() => { lock (connection) return connection.Count > 0; });
                plugin.stopListening();
                Assert.True(connection[0].isConnected);
                Assert.Equal("MediaBrowserServer 3.0.5 on Den", connection[0].connectedHostProperties);

                // The other device's session is paused, but only the watched device's playing
                // session decides the result: playing.
                sessions = "[" + session("OTHER", "Episode", true) + "," + session("KIOSK", "Movie", false) + "]";
                Assert.Equal(playbackStatus.playing, plugin.getPlaybackStatus());
                // A paused session for the watched device gives paused, whatever the item type.
                sessions = "[" + session("KIOSK", "Episode", true) + "]";
                Assert.Equal(playbackStatus.paused, plugin.getPlaybackStatus());
                // No session for the watched device gives stopped.
                sessions = "[" + session("OTHER", "Movie", false) + "]";
                Assert.Equal(playbackStatus.stopped, plugin.getPlaybackStatus());
                // Every request, across all the calls, carried the configured key.
                Assert.Equal(new[] { "k3y" }, tokens.Distinct());
            }
        }

        [Fact]
        public void ProgressComesFromTheSessionPositionAndRunTime()
        {
            var tokens = new List<string>();
            using (var server = Server(() => "[" + session("KIOSK", "Movie", false) + "]", tokens))
            {
                playerProgress progress = Plugin(server).getPlayerProgress().Result;

                // Position 25 min of a 100 min runtime gives 25, and the runtime is shown as
                // "01:40:00".
                Assert.Equal(25, progress.progress, 6);
                Assert.Equal("01:40:00", progress.duration);
                // The file is the session's item Id, not the provider id.
                Assert.Equal("i1", progress.file);
                Assert.Equal(TimeSpan.FromMinutes(100), progress.finishTime - progress.startTime);
                // The start is the current time less the 25 minutes already played.
                Assert.InRange((DateTime.Now - progress.startTime).TotalMinutes, 25, 25.2);
            }
        }

        [Fact]
        public void TestConnectionTriesTheGivenSettings()
        {
            var tokens = new List<string>();
            using (var server = Server(() => "[]", tokens))
            {
                // This plug-in is only configured, not initialised, so testConnection must work
                // from the settings it is given.
                var plugin = new mb3MediaInterface();
                Plugins.Configure(plugin, "serverport", server.Port.ToString(), "apikey", "k3y");
                var results = new List<connectionStatusEventArgs>();
                plugin.testMediaPlayerConnectionStatusChanged += (s, e) => results.Add((connectionStatusEventArgs)e);
                MediaPlayerSettings settings = plugin.getSettings();

                // as the settings tab's Test button calls it
                Assert.True(settings.plugin.testConnection(settings).success);
                // A port that was just free has no listener, so the connection is refused.
                settings.settingsList.Single(s => s.settingName == "serverport").settingData = LocalServer.FreePort().ToString();
                Assert.False(settings.plugin.testConnection(settings).success);

                Assert.Equal(new[] { true, false }, results.Select(r => r.isConnected));
                Assert.Equal("MediaBrowserServer 3.0.5 on Den", results[0].connectedHostProperties);
                // The token list holds exactly one entry: the successful test made one request and
                // the refused one reached nothing.
                Assert.Equal(new[] { "k3y" }, tokens);
            }
        }
    }

    public class XbmcPluginTests
    {
        /// <summary>
        /// The host text is the name, then major.minor, then the tag, separated by spaces.
        /// </summary>
        const string Properties = "{\"name\":\"Kodi\",\"version\":{\"major\":17,\"minor\":6,\"tag\":\"stable\"}}";

        /// <summary>A Kodi JSON-RPC endpoint answering each method with the given result.</summary>
        static LocalServer Kodi(Func<string, string> result)
        {
            var server = new LocalServer();
            server.Handler = r =>
            {
                // Each call's body is parsed to find its method; the request id is echoed in the
                // reply so the client can pair them.
                JObject call = JObject.Parse(new StreamReader(r.InputStream).ReadToEnd());
                string res = result((string)call["method"]);
                // A null result falls through to the empty Answers table and so answers 404.
                return res == null ? null : "{\"jsonrpc\":\"2.0\",\"id\":" + call["id"] + ",\"result\":" + res + "}";
            };
            return server;
        }

        /// <summary>
        /// The constructor builds a PosterDisplayObject, whose WPF fields cannot load under Mono: the
        /// plug-in is made without it, with the two things the constructor sets that the tests use.
        /// </summary>
        static xbmcMediaInterface Plugin(LocalServer kodi, int jsonPort)
        {
            // Skipping the constructor also skips every field initialiser, so each field the tests
            // rely on is set by hand below.
            var plugin = (xbmcMediaInterface)FormatterServices.GetUninitializedObject(typeof(xbmcMediaInterface));
            typeof(xbmcMediaInterface).GetField("pluginSettings", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(plugin, new MediaPlayerSettings());
            // ConnectionSettings is static, so each test replaces it to avoid keeping another
            // test's values.
            xbmcMediaInterface.ConnectionSettings = new xbmcMediaInterface.xbmcConnectionSettings();
            // httpport is the JSON-RPC server above; jsonport is the TCP port the plug-in connects
            // to for notifications.
            Plugins.Configure(plugin, "active", "True", "httpport", kodi.Port.ToString(), "jsonport", jsonPort.ToString());
            Assert.True(plugin.isActive());
            plugin.InitInterface();
            return plugin;
        }

        [Fact]
        public void StatusAndProgressComeFromJsonRpc()
        {
            string players = "[{\"playerid\":1,\"type\":\"video\"}]";
            using (var kodi = Kodi(method =>
                method == "Application.GetProperties" ? Properties
                : method == "Player.GetActivePlayers" ? players
                : method == "XBMC.GetInfoLabels" ? "{\"Player.Time\":\"00:30:00\",\"Player.Duration\":\"02:00:00\",\"Player.TimeRemaining\":\"01:30:00\",\"Player.FinishTime\":\"22:30\",\"Player.Filenameandpath\":\"/movies/film.mkv\"}"
                : null))
            {
                // Nothing listens on this port, so only the HTTP calls are used.
                var plugin = Plugin(kodi, LocalServer.FreePort());

                Assert.Equal("Kodi 17.6 stable", plugin.getConnectedHostProperties().Result);
                Assert.Equal(playbackStatus.playing, plugin.getPlaybackStatus());
                players = "[]";
                // One active video player gives playing; an empty list gives stopped.
                Assert.Equal(playbackStatus.stopped, plugin.getPlaybackStatus());

                // Progress comes from the info labels alone, even with no active player: 30
                // minutes of 120 gives 25, and the start is the current time less 30 minutes.
                playerProgress progress = plugin.getPlayerProgress().Result;
                Assert.Equal(25, progress.progress, 6);
                Assert.Equal("/movies/film.mkv", progress.file);
                Assert.Equal(new TimeSpan(22, 30, 0), progress.finishTime.TimeOfDay);
                Assert.InRange((DateTime.Now - progress.startTime).TotalMinutes, 30, 30.2);
            }
        }

        [Fact]
        public void TestConnectionGivesUpOnARefusedPortAndReportsABadPortAsFailed()
        {
            // Every method answers 404.
            using (var kodi = Kodi(method => null))
            {
                var plugin = Plugin(kodi, LocalServer.FreePort());
                var results = new List<connectionStatusEventArgs>();
                plugin.testMediaPlayerConnectionStatusChanged += (s, e) => results.Add((connectionStatusEventArgs)e);
                MediaPlayerSettings settings = plugin.getSettings();

                // The notification port is refused, and testConnection must return within 30
                // seconds rather than keep retrying.
                Assert.True(Task.Run(() => settings.plugin.testConnection(settings)).Wait(30000), "the test kept retrying the refused port");
                // A port that is not a number must not make testConnection throw.
                settings.settingsList.Single(s => s.settingName == "jsonport").settingData = "ninety";
                settings.plugin.testConnection(settings);

                // Across the two calls exactly one test event is raised, and it reports no
                // connection.
                Assert.Equal(new[] { false }, results.Select(r => r.isConnected));
            }
        }

        [Fact]
        public void TheEventStreamReportsTheConnectionAndStartsAndStopsPlayback()
        {
            // This listener stands in for the notification socket that the plug-in connects to.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (var kodi = Kodi(method => method == "Application.GetProperties" ? Properties : method == "Player.GetActivePlayers" ? "[]" : null))
            {
                var plugin = Plugin(kodi, ((IPEndPoint)listener.LocalEndpoint).Port);
                var statuses = new List<connectionStatusEventArgs>();
                var events = new List<string>();
                plugin.mediaPlayerConnectionStatusChanged += (s, e) => { lock (statuses) statuses.Add((connectionStatusEventArgs)e); };
                plugin.PlaybackStarted += (s, e) => { lock (events) events.Add("started"); };
                plugin.PlaybackStopped += (s, e) => { lock (events) events.Add("stopped"); };
                plugin.startListening();
                try
                {
                    var accept = listener.AcceptTcpClientAsync();
                    Assert.True(accept.Wait(30000), "the plug-in did not connect");
                    using (TcpClient client = accept.Result)
                    {
                        NetworkStream stream = client.GetStream();
                        Action<string> send = method =>
                        {
                            // Each notification has no id and carries a movie item.
                            byte[] b = Encoding.ASCII.GetBytes("{\"jsonrpc\":\"2.0\",\"method\":\"" + method + "\",\"params\":{\"data\":{\"item\":{\"id\":1,\"type\":\"movie\"}},\"sender\":\"xbmc\"}}");
                            stream.Write(b, 0, b.Length);
                        };

                        Plugins.WaitFor(() => { lock (statuses) return statuses.Any(st => st.isConnected); });
                        connectionStatusEventArgs status;
                        lock (statuses) status = statuses.First(st => st.isConnected);
                        Assert.Equal("Kodi 17.6 stable", status.connectedHostProperties);
                        Assert.Equal("127.0.0.1", status.ipAddress);
                        // The plug-in id is the name of the folder the tests run from, and the
                        // icon path is built from it.
                        Assert.Equal(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Name, status.pluginID);
                        Assert.Equal("plugins/" + status.pluginID + "/icon_connected.png", status.iconWebPath);
                        Assert.NotNull(status.icon);

                        // Each step waits for its own event, so the order started, then stopped,
                        // is checked exactly.
                        send("Player.OnPlay");
                        Plugins.WaitFor(() => { lock (events) return events.Count == 1; });
                        send("Player.OnStop");
                        Plugins.WaitFor(() => { lock (events) return events.Count == 2; });
                        Assert.Equal(new[] { "started", "stopped" }, events);

                        // After stopping, a further play notification must raise nothing; the
                        // sleeps give the stop time to finish and a stray event time to arrive.
                        plugin.stopListening();
                        Thread.Sleep(500);
                        send("Player.OnPlay");
                        Thread.Sleep(2000);
                        lock (events) Assert.Equal(2, events.Count);
                    }
                }
                finally
                {
                    // On the success path this is a second stopListening call, so calling it twice
                    // must not fail.
                    plugin.stopListening();
                    listener.Stop();
                }
            }
        }
    }
}
