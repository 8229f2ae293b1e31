/*
 * Connects a poster display program to a MediaBrowser3 server and reports what one chosen client
 * device is playing. Settings flow from a per-plugin XML file, which is written with defaults when
 * absent, into fields. InitInterface turns those fields into an ApiClient. Each query method then
 * lists all server sessions and acts on those whose DeviceId or DeviceName equals the watched
 * value. A background thread polls playback once a second and raises PlaybackStarted or
 * PlaybackStopped on a change, while callers pull details, progress and artwork on demand. Calls
 * need the order setPluginConfigLocation, loadSettings, InitInterface, then startListening or any
 * query, because each step reads state the previous one sets.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Drawing;

using System.IO;
using System.Reflection;

using MediaBrowser.ApiInteraction;
using MediaBrowser.ApiInteraction.Cryptography;
using MediaBrowser.Model.ApiClient;
using MediaBrowser.Model.Querying;
using MediaBrowser.Model.Dto;
using MediaBrowser.Model.Dlna;
using MediaBrowser.Model.Logging;

using MediaBrowser.Model.System;
using MediaBrowser.Model.Session;
using MediaPlayerInterface;
using MoviePosterCommon;

namespace MediaBrowser3MediaInterface
{
    // MediaPlayerInterface for MediaBrowser3
    public class mb3MediaInterface : MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface
    {
        // MB3 Client connectivity and configuration parameters
        private const string defaultconf = "<?xml version=\"1.0\"?>\r\n<settings>\r\n  <setting>\r\n   <settingorder>0</settingorder>\r\n    <datatype>bool</datatype>\r\n    <settingname>active</settingname>\r\n\t<settingdescription>Indicates whether this plugin should be active</settingdescription>\r\n    <settingdata>true</settingdata>\r\n  </setting>\r\n  <setting>\r\n   <settingorder>1</settingorder>\r\n    <datatype>string</datatype>\r\n    <settingname>serveraddress</settingname>\r\n\t<settingdescription>IP address of the MediaBrowser3 server</settingdescription>\r\n    <settingdata>127.0.0.1</settingdata>\r\n  </setting>\r\n  <setting>\r\n   <settingorder>2</settingorder>\r\n    <datatype>int</datatype>\r\n    <settingname>serverport</settingname>\r\n\t<settingdescription>Newtwork port the MediaBrowser3 server is running on</settingdescription>\r\n    <settingdata>8096</settingdata>\r\n  </setting>\r\n  <setting>\r\n   <settingorder>3</settingorder>\r\n    <datatype>string</datatype>\r\n    <settingname>deviceidtowatch</settingname>\r\n\t<settingdescription>Device ID or Device Name for the MediaBrowser3 Client to watch</settingdescription>\r\n    <settingdata></settingdata>\r\n  </setting>\r\n  <setting>\r\n   <settingorder>4</settingorder>\r\n    <datatype>string</datatype>\r\n    <settingname>apikey</settingname>\r\n\t<settingdescription>MediaBrowser Api Key. This can be found or generated on MB server, Advanced, Security.</settingdescription>\r\n    <settingdata></settingdata>\r\n  </setting>\r\n</settings>";

        public class posterEventArgs : EventArgs { }    
        /// <summary>
        /// Carries the new state to PlaybackStarted and PlaybackStopped handlers; the listener sets
        /// status to playing or stopped to match the event it raises.
        /// </summary>
        public class playbackEventArgs : EventArgs { 
            public playbackStatus status {get;set;}
        }
        public class connectionStatusEventArgs : EventArgs { 
            public bool isConnected {get;set;}
            public string connectedHostProperties {get;set;}

        }

        //Events to broadcast for each command recieved
        public event EventHandler<EventArgs> AddToLog;
        public event EventHandler mediaPlayerCommandRecieved;
        public event EventHandler PlaybackStarted;
        public event EventHandler PlaybackStopped;
        public event EventHandler ProgressUpdated;
        public event EventHandler showTheaterInfo;
        public event EventHandler showPoster;
        public event EventHandler showTrailer;
        public event EventHandler hideTrailer;
        /// <summary>
        /// Raised once by the listener thread when it starts, carrying whether the server answered
        /// and its version text.
        /// </summary>
        public event EventHandler mediaPlayerConnectionStatusChanged;
        /// <summary>
        /// Raised by testConnection with the outcome of a trial connection built from the settings
        /// passed in, not from the loaded fields.
        /// </summary>
        public event EventHandler testMediaPlayerConnectionStatusChanged;


        //Media Player Client Properties
        private static string clientName = "MoviePoster";
        /// <summary>
        /// Sent as the DeviceId of this program's Device whenever an ApiClient is built, with
        /// deviceName as its DeviceName.
        /// </summary>
        private static string clientID = "e8bb22b2ae074d6fa0c80723335ff56d";
        private static string deviceName = "MoviePoster";
        /// <summary>
        /// Static, so the version read in loadSettings is shared by every instance; it is empty
        /// until loadSettings runs.
        /// </summary>
        private static string ApplicationVersion = "";

        // Needed for communication with a media player
        ApiClient mediaPlayerClient = null;
        /// <summary>
        /// Created by startListening and aborted by stopListening.
        /// </summary>
        private Thread listenThread;
        /// <summary>
        /// Last state the listener reported; fresh polls are compared with it so events fire only
        /// on a change.
        /// </summary>
        private playbackStatus playStatus;
        private bool listenForMediaPlayer;

        /// <summary>
        /// Loaded from the apikey setting and handed to SetAuthenticationInfo in InitInterface.
        /// </summary>
        private string apiKey = "";

        /// <summary>
        /// Compared with both DeviceId and DeviceName of every session, so either value selects the
        /// client; string equality here is exact and case-sensitive.
        /// </summary>
        private string deviceIDtoWatch;
        private string ServerAddress;
        private int ServerPort;
        private string ServerString;


        /// <summary>
        /// Folder that holds config.xml; set by setPluginConfigLocation and read by loadSettings,
        /// so that call must come first.
        /// </summary>
        private string ConfigRootLocation;
        /// <summary>
        /// Stays false until loadSettings reads the active setting; reported by isActive.
        /// </summary>
        private bool active = false;
        /// <summary>
        /// Set to false by the constructor and again by InitInterface.
        /// </summary>
        public bool tcpConnected { get; internal set; }

        /// <summary>
        /// Filled by loadSettings and handed out by getSettings.
        /// </summary>
        MediaPlayerSettings pluginSettings = new MediaPlayerSettings();
        /// <summary>
        /// Sets only the starting state: playback stopped, not connected, an empty API key, and an
        /// initial watched device name that loadSettings overwrites when the file has
        /// deviceidtowatch. No ApiClient is stored here, so InitInterface must run before any
        /// query.
        /// </summary>
        public mb3MediaInterface()
        {
            apiKey = "";
            deviceIDtoWatch = "THINKPAD";

            ClientCapabilities cr = new ClientCapabilities()
            {
                DeviceProfile = new DeviceProfile() { FriendlyName = "MoviePoster", Id = "MoviePoster", Name = "MoviePoster", UserId = "", Manufacturer = "MoviePoster" },
                MessageCallbackUrl = "",
                PlayableMediaTypes = new List<string>()
            };

            Device d = new Device() { DeviceName = mb3MediaInterface.deviceName, DeviceId = mb3MediaInterface.clientID };

            CryptographyProvider cp = new CryptographyProvider();
            playStatus = playbackStatus.stopped;
            try
            {
                ILogger l = new NullLogger();
            }
            catch {
            }

            //setup TCP Status
            tcpConnected = false;
        }


        /// <summary>
        /// Each raiser reads the event field once into a local before the null check, so a handler
        /// removed on another thread between the check and the call cannot leave a null delegate to
        /// invoke; with no subscribers nothing happens.
        /// </summary>
        protected virtual void OnMediaPlayerCommandRecieved(EventArgs e)
        {
            // Copy to a temporary variable to be thread-safe.
            EventHandler mb3CommandReceived = mediaPlayerCommandRecieved;
            if (mb3CommandReceived != null)
                mb3CommandReceived(this, e);
        }

        /// <summary>
        /// Called by the listener with a playbackEventArgs whose status is playing.
        /// </summary>
        protected virtual void OnPlaybackStarted(EventArgs e)
        {
            // Copy to a temporary variable to be thread-safe.
            EventHandler mb3PlaybackStarted = PlaybackStarted;
            if (mb3PlaybackStarted != null)
                mb3PlaybackStarted(this, e);
        }

        /// <summary>
        /// Called by the listener with a playbackEventArgs whose status is stopped.
        /// </summary>
        protected virtual void OnPlaybackStopped(EventArgs e)
        {
            // Copy to a temporary variable to be thread-safe.
            EventHandler mb3PlaybackStopped = PlaybackStopped;
            if (mb3PlaybackStopped != null)
                mb3PlaybackStopped(this, e);
        }

        protected virtual void OnProgressUpdated(EventArgs e)
        {
            // Copy to a temporary variable to be thread-safe.
            EventHandler mb3ProgressUpdated = ProgressUpdated;
            if (mb3ProgressUpdated != null)
                mb3ProgressUpdated(this, e);
        }

        protected virtual void OnShowTheaterInfo(EventArgs e)
        {
            // Copy to a temporary variable to be thread-safe.
            EventHandler mbTI = showTheaterInfo;
            if (mbTI != null)
                mbTI(this, e);
        }

        protected virtual void OnShowPoster(EventArgs e)
        {
            // Copy to a temporary variable to be thread-safe.
            EventHandler mbP = showPoster;
            if (mbP != null)
                mbP(this, e);
        }

        protected virtual void OnShowTrailer(EventArgs e)
        {
            // Copy to a temporary variable to be thread-safe.
            EventHandler mbT = showTrailer;
            if (mbT != null)
                mbT(this, e);
        }

        protected virtual void OnHideTrailer(EventArgs e)
        {
            // Copy to a temporary variable to be thread-safe.
            EventHandler mbHT = hideTrailer;
            if (mbHT != null)
                mbHT(this, e);
        }

        /// <summary>
        /// Called once by the listener at start-up with the result of the server check.
        /// </summary>
        protected virtual void OnMediaPlayerConnectionStatusChanged(EventArgs e)
        {
            // Copy to a temporary variable to be thread-safe.
            EventHandler mbCSC = mediaPlayerConnectionStatusChanged;
            if (mbCSC != null)
                mbCSC(this, e);
        }

        /// <summary>
        /// Called by testConnection just before it returns its result.
        /// </summary>
        protected virtual void OnTestMediaPlayerConnectionStatusChanged(EventArgs e)
        {
            // Copy to a temporary variable to be thread-safe.
            EventHandler mbTCSC = testMediaPlayerConnectionStatusChanged;
            if (mbTCSC != null)
                mbTCSC(this, e);
        }

        //Returns true if we have a valid connection to a Player
        public bool InitInterface()
        {

            try
            {
                string mb3URL = "http://" + ServerAddress + ":" + ServerPort;
                ClientCapabilities cr = new ClientCapabilities();

                Device d = new Device() { DeviceName = mb3MediaInterface.deviceName, DeviceId = mb3MediaInterface.clientID };

                CryptographyProvider cp = new CryptographyProvider();
                // Resetting the cached state makes the listener treat the next playing poll as a
                // new start.
                playStatus = playbackStatus.stopped;
                ILogger l = new NullLogger();

                
                ServerLocator sl=new ServerLocator();

                
                try
                {
                    string username = "";
                    // Replaces any earlier client. The user name is empty, so the only credential
                    // supplied is the API key set on the next line.
                    mediaPlayerClient = new ApiClient(new NullLogger(), mb3URL, mb3MediaInterface.clientName, d, username, cp);
                    mediaPlayerClient.SetAuthenticationInfo(this.apiKey);
                    // Each call attaches this handler to the newly built client; the handler only
                    // writes a console line.
                    mediaPlayerClient.RemoteLoggedOut += mediaPlayerClient_RemoteLoggedOut;
                }
                catch (ArgumentNullException ane)
                {
                    // If the ApiClient constructor throws, the assignment never happens and
                    // mediaPlayerClient keeps its previous value, which is null on the first call;
                    // later queries then fail inside their own catch blocks.
                    Console.WriteLine("Something is null: " + ane.Message + " " + ane.Source);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Something is null: " + e.Message + " " + e.Source);
                }

                tcpConnected = false;
            }
            catch (Exception exp)
            {
                Console.WriteLine("Error in MediaBrowser3  init: " + exp.Message);
            }
            // The result is the constant true. Whether client creation worked shows only in
            // console output, and real connectivity is reported by the listener's first server
            // query.
            return true;
        }

        /// <summary>
        /// Accepts no commands: any command and arguments give an empty string.
        /// </summary>
        public string executeCommand(string command, string[] args)
        {
            return "";
        }

        private void mediaPlayerClient_RemoteLoggedOut(object sender, MediaBrowser.Model.Events.GenericEventArgs<MediaBrowser.Model.ApiClient.RemoteLogoutReason> e)
        {
            Console.WriteLine("Remotely logged out by server.");
        }

        /// <summary>
        /// Declared async but awaits nothing, so it runs on the caller's thread and blocks on each
        /// server call. The session list and the system info must both come back, or the catch
        /// leaves the empty string. For version 3.0 on a server named HOME the result is
        /// MediaBrowserServer 3.0 on HOME.
        /// </summary>
        public async Task<string> getConnectedHostProperties()
        {
            string mbVersion = "";
            bool verified = true;
            try
            {
                SessionQuery sq=new SessionQuery();
                sq.ControllableByUserId="";
                SessionInfoDto[] si1=mediaPlayerClient.GetClientSessionsAsync(sq).Result;  //all sessions

                SystemInfo si = mediaPlayerClient.GetSystemInfoAsync().Result;
                mbVersion = "MediaBrowserServer " + si.Version + " on " + si.ServerName;
            }
            catch
            {
            }
            return mbVersion;
        }

        /// <summary>
        /// Starts a dedicated thread that runs listenForMediaPlayerNotifications. Without
        /// InitInterface the first check yields an empty host string and every poll triggers a
        /// reconnect. Calling this again starts another thread and replaces the reference, so
        /// stopListening then reaches only the newest thread.
        /// </summary>
        public void startListening()
        {
            //Start thread that watches the media player
            try
            {
                listenForMediaPlayer = true;
                listenThread = new Thread(listenForMediaPlayerNotifications);
                listenThread.Name = "Listen Thread";
                listenThread.Start();
            }
            catch
            {
                Console.WriteLine("Failed to Start listening for mb3 Notifications");
            }
        }

        /// <summary>
        /// Stops the listener by aborting its thread. If startListening never ran, listenThread is
        /// null, and the resulting exception is only logged.
        /// </summary>
        public void stopListening()
        {
            try
            {
                listenForMediaPlayer = false;

                listenThread.Abort();
            }
            catch
            {
                Console.WriteLine("Failed to Stop listening for mb3 Notifications");
            }
        }

        /// <summary>
        /// An async void method with no awaits, so the whole method, including the endless polling
        /// loop, runs on the listen thread. It first reports whether the server answers, where
        /// connected means a non-empty host string. It then compares a fresh playback poll with
        /// playStatus every second.
        /// </summary>
        private async void listenForMediaPlayerNotifications()
        {
            //notify whether the server answers so it shows online status
            MediaPlayerInterface.connectionStatusEventArgs connStat = new MediaPlayerInterface.connectionStatusEventArgs();
            connStat.connectedHostProperties = getConnectedHostProperties().Result;
            connStat.isConnected = connStat.connectedHostProperties.Length > 0;
            OnMediaPlayerConnectionStatusChanged(connStat);

            while (true)
            {
                //Raise events if the play state has changed
                try
                {
                    // Short-circuiting gives exactly one poll per pass: when the cache says
                    // stopped only the first test polls, and when it says playing only the second
                    // does. A paused result matches neither branch, so a pause after playing keeps
                    // playStatus at playing and raises nothing until the player reports stopped.
                    if (playStatus != playbackStatus.playing && getPlaybackStatus() == playbackStatus.playing)
                    {
                        playStatus = playbackStatus.playing;

                        playbackEventArgs pe = new playbackEventArgs();
                        pe.status = playbackStatus.playing;
                        OnPlaybackStarted(pe);
                    }
                    else if (playStatus != playbackStatus.stopped && getPlaybackStatus() == playbackStatus.stopped)
                    {
                        playStatus = playbackStatus.stopped;

                        playbackEventArgs pe = new playbackEventArgs();
                        pe.status = playbackStatus.stopped;
                        OnPlaybackStopped(pe);
                    }
                }
                catch
                {
                }


                // A one-second pause between polls; exceptions from a poll are swallowed above, so
                // the loop keeps running after a failed request.
                Thread.Sleep(1000);
            }
        }

        #region Media Player Status Sensors

        /// <summary>
        /// Starts at stopped, and each session matching deviceIDtoWatch overwrites the status, so
        /// with several matches the last one listed wins; no match gives stopped.
        /// </summary>
        public playbackStatus getPlaybackStatus()
        {
            playbackStatus status = playbackStatus.stopped;
            try
            {
                SessionQuery sq=new SessionQuery();
                sq.ControllableByUserId="";
                // A one-element array holding null. If the session request fails, the loop reads
                // DeviceId on that null entry and throws, and the outer catch rebuilds the client
                // through InitInterface while stopped is returned.
                SessionInfoDto[] si1=new SessionInfoDto[1];
                try
                {
                    si1 = mediaPlayerClient.GetClientSessionsAsync(sq).Result;  //all sessions
                }
                catch(Exception e)
                {
                    Console.WriteLine("Error getting active sessions: " + e.Message);
                }
                foreach (SessionInfoDto si in si1)
                {
                    if (si.DeviceId == deviceIDtoWatch || si.DeviceName == deviceIDtoWatch)
                    {
                        // A Movie as the now-playing item counts as playing even when PlayState
                        // says paused, because this test comes first. A paused item of another
                        // type gives paused, and anything else, including no item, gives stopped.
                        bool InTheater = si.NowPlayingItem != null && si.NowPlayingItem.Type=="Movie" ? true : false;

                        //Lets toss in some logic to try to determine if the player is in theater mode
                        if (InTheater) { status = playbackStatus.playing; }
                        else if (si.PlayState.IsPaused) { status = playbackStatus.paused; }
                        else { status = playbackStatus.stopped; }
                    }
                }

            }
            catch
            {
                Console.WriteLine("error getting status, reconnecting");
                // Recreates the ApiClient from the current settings, so the next poll uses the new
                // client.
                InitInterface();
            }
            return status;
        }

        /// <summary>
        /// Returns the item's Name. No exceptions are caught here: a failed fetch reaches the
        /// caller, and so does a video stream without Height or an audio stream without Channels,
        /// because reading Value of an empty nullable throws InvalidOperationException.
        /// </summary>
        public string getPosterDisplayObjectinfo(string ItemId, string UserId)
        { 
                  
            //Get the item

            BaseItemDto item1=mediaPlayerClient.GetItemAsync(ItemId,UserId).Result;
            string helloString="";

                //Check  the streams
            helloString = item1.Name;

                foreach (MediaBrowser.Model.Entities.MediaStream stream in item1.MediaStreams){
                    if (stream.Type == MediaBrowser.Model.Entities.MediaStreamType.Video)
                    {
                        
                        int height=stream.Height.Value;
                        string resolution = height.ToString();
                        string ar = item1.AspectRatio;
                    }

                    if (stream.Type == MediaBrowser.Model.Entities.MediaStreamType.Audio)
                        {
                        string codec = stream.Codec;
                        string channels = stream.Channels.Value.ToString();
                    }
                }
                return helloString;
        
        }

        /// <summary>
        /// Like the other queries it awaits nothing and blocks on each call. It starts from zero
        /// progress, empty strings and default times. Only a matching session with a now-playing
        /// item replaces them, and with several such sessions the last one wins.
        /// </summary>
        public async Task<playerProgress> getPlayerProgress()
        {
            playerProgress thisPlayerProgress = new playerProgress(0, new DateTime(), new DateTime(), "", "");
            try
            {
                SessionQuery sq=new SessionQuery();
                sq.ControllableByUserId="";
                SessionInfoDto[] si1=mediaPlayerClient.GetClientSessionsAsync(sq).Result;  //all sessions
                SystemInfo si2 = mediaPlayerClient.GetSystemInfoAsync().Result;
                foreach (SessionInfoDto si in si1)
                {
                    Console.WriteLine(si.DeviceName);
                    if (si.DeviceId == deviceIDtoWatch || si.DeviceName == deviceIDtoWatch)
                    {
                        if (si.NowPlayingItem != null)
                        {
                            try
                            {
                                BaseItemDto item1=mediaPlayerClient.GetItemAsync(si.NowPlayingItem.Id,si.UserId).Result;
                                // Positions and runtimes are in ticks of 100 nanoseconds. A
                                // missing value makes Value throw, and the inner catch then leaves
                                // the progress unchanged for that session.
                                long pos = si.PlayState.PositionTicks.Value;
                                long duration=si.NowPlayingItem.RunTimeTicks.Value;
                                // The hh specifier is only the hours component, so a runtime of 25
                                // hours formats as 01:00:00 because the day part is dropped.
                                string dur = new TimeSpan(duration).ToString(@"hh\:mm\:ss");

                                string curtime = new TimeSpan(pos).ToString(@"hh\:mm\:ss");
                                DateTime shouldFinish = DateTime.Now - new TimeSpan(si.PlayState.PositionTicks.Value);
                                DateTime potentialFinish = DateTime.Now + new TimeSpan(si.NowPlayingItem.RunTimeTicks.Value);

                                // A percentage from ticks: a position of 18,000,000,000 (30
                                // minutes) in a runtime of 72,000,000,000 (2 hours) gives 25. A
                                // zero runtime divides as doubles and gives NaN or infinity rather
                                // than an exception.
                                thisPlayerProgress.progress = Convert.ToDouble(pos)/Convert.ToDouble(duration)*100;
                                // The start is now minus the position, and the finish is the start
                                // plus the runtime. At 30 minutes into a 2-hour film, the start is
                                // 30 minutes ago and the finish is 90 minutes from now, on the
                                // local clock.
                                DateTime posFinish = (DateTime.Now).Subtract(new TimeSpan(si.PlayState.PositionTicks.Value));
                                thisPlayerProgress.finishTime = posFinish.Add(new TimeSpan(si.NowPlayingItem.RunTimeTicks.Value));
                                thisPlayerProgress.startTime = posFinish;
                                thisPlayerProgress.duration = dur;
                                // Holds the server item Id, not a file path.
                                thisPlayerProgress.file = si.NowPlayingItem.Id;
                                
                            }
                            catch { }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Reached when the session or system-info request fails, including when no client
                // exists yet; the result then carries zero progress and default times.
                Console.WriteLine("Error in GetPlayer Progress - " + e.Message);
                thisPlayerProgress.progress = 0;
                thisPlayerProgress.startTime = default(DateTime);
                thisPlayerProgress.finishTime = default(DateTime);

            }
            return thisPlayerProgress;
        }

        #endregion


        #region Settings

        public void setPluginConfigLocation(string configRootPath, int instance)
        {
            ConfigRootLocation = Path.Combine(configRootPath, "MediaBrowser3");

            if (!Directory.Exists(ConfigRootLocation))
            {
                Directory.CreateDirectory(ConfigRootLocation);
            }

            string configfile = Path.Combine(ConfigRootLocation, "config.xml");

            if (!File.Exists(configfile))
            {
                File.WriteAllText(configfile, defaultconf);
            }
        }

        /// <summary>
        /// Reads the settings from ConfigRootLocation, so setPluginConfigLocation must run first.
        /// Unknown names are ignored, and a name that appears twice keeps its last value.
        /// </summary>
        public void loadSettings()
        {
            List<MediaPlayerSetting> fromSetFile = MediaPlayerSettings.getSettingsFromFile(ConfigRootLocation);
            
            pluginSettings.settingsList = fromSetFile;
            pluginSettings.pluginName = "MediaBrowser3";
            pluginSettings.fileLocation = ConfigRootLocation;
            pluginSettings.plugin = this;

            foreach (MediaPlayerSetting mps in fromSetFile)
            {
                switch (mps.settingName)
                {
                    case "active":
                        // The comparison ignores case: True or TRUE activate the plugin, and any
                        // other text deactivates it.
                        this.active = (mps.settingData.ToLower() == "true") ? true : false;
                        break;
                    case "serveraddress":
                        ServerAddress = mps.settingData;
                        break;
                    case "serverport":
                        // A null value gives 0, while empty or non-numeric text throws
                        // FormatException out of loadSettings.
                        ServerPort = Convert.ToInt32(mps.settingData);
                        break;
                    case "deviceidtowatch":
                        deviceIDtoWatch = mps.settingData;
                        break;
                    case "apikey":
                        apiKey = mps.settingData;
                        break;
                    default:
                        break;
                }
            }


            // GetCallingAssembly is the assembly whose code called loadSettings, so
            // ApplicationVersion records that caller's version.
            Assembly current = Assembly.GetCallingAssembly();
            // Computed from the values just loaded.
            this.ServerString = "http://" + ServerAddress + ":" + ServerPort;
            ApplicationVersion = current.GetName().Version.ToString();
            //Get the ApplicationVersion from my assembly

        }

        public bool isActive()
        {
            return active;
        }

        public MediaPlayerSettings getSettings()
        {
            return pluginSettings;
        }
        #endregion
        /// <summary>
        /// Builds a PosterDisplayObject for the watched client's current item, holding the Imdb id,
        /// rating, item Id as filename, audio channels and codec, video codec and aspect ratio. The
        /// session and system-info requests sit outside any try, so their failures reach the
        /// caller. Failures for one item or one stream are swallowed and leave fields as already
        /// set.
        /// </summary>
        public PosterDisplayObject getNowPlaying()
        {
            PosterDisplayObject po = new PosterDisplayObject();
            ServerLocator sl = new ServerLocator();
            
            //Connect to MB and get playing session
            CancellationToken x;
                x = new CancellationToken();
                SessionQuery sq=new SessionQuery();
                sq.ControllableByUserId="";
                SessionInfoDto[] si1=mediaPlayerClient.GetClientSessionsAsync(sq).Result;  //all sessions
                SystemInfo si2 = mediaPlayerClient.GetSystemInfoAsync(x).Result;
                string watchMeID = this.deviceIDtoWatch;
                foreach (SessionInfoDto si in si1)
                {

                    Console.WriteLine(si.DeviceName);
                    if (si.DeviceId == watchMeID || si.DeviceName == watchMeID)
                    {
                        Console.WriteLine(si.DeviceName + " " + si.PlayState.PositionTicks + " " + si.Client + " " + si.DeviceId + " ");
                        if (si.NowPlayingItem != null)
                        {
                            try
                            {
                                BaseItemDto item1=mediaPlayerClient.GetItemAsync(si.NowPlayingItem.Id,si.UserId).Result;
                                string itemtype=item1.Type;
                                string IMDBID="";
                                // TryGetValue leaves IMDBID null when the item has no Imdb
                                // provider id.
                                item1.ProviderIds.TryGetValue("Imdb", out IMDBID);
                                string duration = new TimeSpan(si.NowPlayingItem.RunTimeTicks.Value).ToString(@"hh\:mm\:ss");

                                string curtime = new TimeSpan(si.PlayState.PositionTicks.Value).ToString(@"hh\:mm\:ss");
                                DateTime shouldFinish = DateTime.Now - new TimeSpan(si.PlayState.PositionTicks.Value);
                                DateTime potentialFinish = DateTime.Now + new TimeSpan(si.NowPlayingItem.RunTimeTicks.Value);
                                    
                                // These values stay when no video stream has a ratio that parses;
                                // this method sets header only to Unknown.
                                po.aspectRatio = 0; 
                                po.header = PosterDisplayHeader.Unknown;
                                po.imdbid = IMDBID;
                                po.mpaaRating = item1.OfficialRating;
                                po.filename = item1.Id;
                                foreach (MediaBrowser.Model.Entities.MediaStream stream in item1.MediaStreams)
                                {
                                    try
                                    {
                                        switch (stream.Type)
                                        {
                                            // With several audio streams each one overwrites the
                                            // previous, so the last one listed supplies channels
                                            // and codec. A stream without Channels throws before
                                            // its codec is copied.
                                            case MediaBrowser.Model.Entities.MediaStreamType.Audio:
                                                
                                                po.audioChanels = stream.Channels.Value;
                                                po.audioCodec = stream.Codec;
                                                
                                                break;
                                            case MediaBrowser.Model.Entities.MediaStreamType.Video:
                                                po.videoCodec = stream.Codec;
                                                string ar = stream.AspectRatio;
                                                try
                                                {
                                                    // Parses W:H text. For 16:9 the colon is at index 2,
                                                    // leftside is 16 and rightside is 9, giving about
                                                    // 1.778. Text without a colon gives index -1 and
                                                    // Substring throws, a null ratio throws too, and the
                                                    // catch then keeps the earlier value.
                                                    int index = ar.IndexOf(':');
                                                    string leftside = ar.Substring(0, index);
                                                    string rightside = ar.Substring(index + 1, ar.Length - (index + 1));
                                                    double answer = Convert.ToDouble(leftside)/Convert.ToDouble(rightside);
                                                    po.aspectRatio=answer;
                                                }
                                                catch
                                                {}
                                                break;
                                            default: break;
                                        }
                                    }
                                    catch { }
                                }
                            }
                            catch { }
                        }
                    }
                }
            return po;
        }


        /// <summary>
        /// Returns the watched client's current item image as a JPEG scaled to height 1920 with
        /// whitespace cropped, downloaded with a plain WebRequest. Any failure, or no matching
        /// session with an item, gives null; with several matches the last successful download
        /// wins.
        /// </summary>
        public Image getNowPlayingPoster()
        {
            Image i = null;
            
            //Connect to MB and get playing session
            try
            {


                System.Threading.CancellationToken x;
                x = new System.Threading.CancellationToken();
                SessionQuery sq = new SessionQuery();
                sq.ControllableByUserId = "";
                SessionInfoDto[] si1 = mediaPlayerClient.GetClientSessionsAsync(sq).Result;  //all sessions
                SystemInfo si2 = mediaPlayerClient.GetSystemInfoAsync(x).Result;
                string watchMeID = this.deviceIDtoWatch;
                foreach (SessionInfoDto si in si1)
                {

                    Console.WriteLine(si.DeviceName);
                    if (si.DeviceId == watchMeID || si.DeviceName == watchMeID)
                    {
                        Console.WriteLine(si.DeviceName + " " + si.PlayState.PositionTicks + " " + si.Client + " " + si.DeviceId + " ");
                        if (si.NowPlayingItem != null)
                        {
                            try
                            {
                                BaseItemDto item1 = mediaPlayerClient.GetItemAsync(si.NowPlayingItem.Id, si.UserId).Result;

                                ImageOptions o = new ImageOptions();
                                o.CropWhitespace = true;
                                o.Format = MediaBrowser.Model.Drawing.ImageFormat.Jpg;
                                o.Height = 1920;
                                // The URL returned here is fetched by the request below.
                                string url = mediaPlayerClient.GetImageUrl(item1, o);
                                System.Net.WebRequest request = System.Net.WebRequest.Create(url);
                                System.Net.WebResponse response = request.GetResponse();
                                i = Image.FromStream(response.GetResponseStream());
                             
                            }
                            catch { }
                        }
                    }
                }
            }
            catch
            { }
            return i;
        }

        /// <summary>
        /// True only when a session matching deviceIDtoWatch has a Movie as its now-playing item,
        /// the same test getPlaybackStatus uses for playing. A paused movie still counts, and any
        /// request failure gives false.
        /// </summary>
        public bool isMediaPlaying()
        {
            bool answer = false;
            
            //Connect to MB and get playing session
            try
            {


                System.Threading.CancellationToken x;
                x = new System.Threading.CancellationToken();
                SessionQuery sq = new SessionQuery();
                sq.ControllableByUserId = "";
                SessionInfoDto[] si1 = mediaPlayerClient.GetClientSessionsAsync(sq).Result;  //all sessions
                SystemInfo si2 = mediaPlayerClient.GetSystemInfoAsync(x).Result;
                string watchMeID = this.deviceIDtoWatch;
                foreach (SessionInfoDto si in si1)
                {

                    Console.WriteLine(si.DeviceName);
                    if (si.DeviceId == watchMeID || si.DeviceName == watchMeID)
                    {
                        Console.WriteLine(si.DeviceName + " " + si.PlayState.PositionTicks + " " + si.Client + " " + si.DeviceId + " ");
                        if (si.NowPlayingItem != null && si.NowPlayingItem.Type=="Movie")
                        {
                            answer = true;
                        }
                    }
                }
            }
            catch
            { }
            return answer;
        }

        /// <summary>
        /// Fetches three images for the watched client's item: the poster at height 1920, the first
        /// backdrop at 1080 as fanart, and the logo at 300. The poster comes first and shares the
        /// item's try block, so if it fails neither backdrop nor logo is tried. Backdrop and logo
        /// each have their own try block, so either can fail without losing the others.
        /// </summary>
        public MediaArtwork getNowPlayingArtwork()
        {
            MediaArtwork theseartworks = new MediaArtwork();

            Image i = null;
            
            //Connect to MB and get playing session
            try
            {


                System.Threading.CancellationToken x;
                x = new System.Threading.CancellationToken();
                SessionQuery sq = new SessionQuery();
                sq.ControllableByUserId = "";
                SessionInfoDto[] si1 = mediaPlayerClient.GetClientSessionsAsync(sq).Result;  //all sessions
                SystemInfo si2 = mediaPlayerClient.GetSystemInfoAsync(x).Result;
                string watchMeID = this.deviceIDtoWatch;
                foreach (SessionInfoDto si in si1)
                {

                    Console.WriteLine(si.DeviceName);
                    if (si.DeviceId == watchMeID || si.DeviceName == watchMeID)
                    {
                        Console.WriteLine(si.DeviceName + " " + si.PlayState.PositionTicks + " " + si.Client + " " + si.DeviceId + " ");
                        if (si.NowPlayingItem != null)
                        {
                            try
                            {
                                BaseItemDto item1 = mediaPlayerClient.GetItemAsync(si.NowPlayingItem.Id, si.UserId).Result;

                                ImageOptions o = new ImageOptions();
                                o.CropWhitespace = true;
                                o.Format = MediaBrowser.Model.Drawing.ImageFormat.Jpg;
                                o.Height = 1920;
                                string url = mediaPlayerClient.GetImageUrl(item1, o);
                                System.Net.WebRequest request = System.Net.WebRequest.Create(url);
                                System.Net.WebResponse response = request.GetResponse();
                                i = Image.FromStream(response.GetResponseStream());
                                theseartworks.posterImage = i;


                                try
                                {
                                    ImageOptions o1 = new ImageOptions();
                                    o1.CropWhitespace = true;
                                    o1.Format = MediaBrowser.Model.Drawing.ImageFormat.Jpg;
                                    o1.Height = 1080;
                                    Image i1;
                                    string[] url2 = mediaPlayerClient.GetBackdropImageUrls(item1, o1);
                                    // An item with no backdrops gives an empty array, and
                                    // fanartImage stays unset.
                                    if (url2.Length > 0)
                                    {
                                        url = url2[0];
                                        request = System.Net.WebRequest.Create(url);
                                        response = request.GetResponse();
                                        i1 = Image.FromStream(response.GetResponseStream());
                                        theseartworks.fanartImage = i1;
                                    }
                                }
                                catch
                                { }

                                try
                                {
                                    ImageOptions o2 = new ImageOptions();
                                    o2.CropWhitespace = true;
                                    o2.Format = MediaBrowser.Model.Drawing.ImageFormat.Jpg;
                                    o2.Height = 300;

                                    url = mediaPlayerClient.GetLogoImageUrl(item1, o2);
                                    request = System.Net.WebRequest.Create(url);
                                    response = request.GetResponse();
                                    // Reuses i for the logo; posterImage already holds its own
                                    // reference to the poster.
                                    i = Image.FromStream(response.GetResponseStream());
                                    theseartworks.logoImage = i;
                                }
                                catch { }
                            }
                            catch
                            { }
                        }
                    }
                }
            }
            catch
            { }
            return theseartworks;
        }

        /// <summary>
        /// Returns false without querying the server.
        /// </summary>
        public bool getlistfromlibrary()
        {
            return false;
        }

        /// <summary>
        /// Always an empty list; the server library is not read.
        /// </summary>
        public List<posterListObject> getPosterLibrary()
        {
            return new List<posterListObject>();
        }

        // Tries the settings being edited with a client of their own; the live client is left alone
        public PluginTestResult testConnection(MediaPlayerSettings settings)
        {
            // Maps setting names to values, and a repeated name keeps its last value. A missing
            // serveraddress, serverport or apikey throws KeyNotFoundException below, which is
            // caught and treated as a failed test.
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (MediaPlayerSetting mps in settings.settingsList)
                values[mps.settingName] = mps.settingData;

            MediaPlayerInterface.connectionStatusEventArgs result = new MediaPlayerInterface.connectionStatusEventArgs();
            result.connectedHostProperties = "";
            try
            {
                Device d = new Device() { DeviceName = mb3MediaInterface.deviceName, DeviceId = mb3MediaInterface.clientID };
                ApiClient testClient = new ApiClient(new NullLogger(), "http://" + values["serveraddress"] + ":" + values["serverport"], mb3MediaInterface.clientName, d, "", new CryptographyProvider());
                testClient.SetAuthenticationInfo(values["apikey"]);
                // Only system info is requested, so success means the server answered with this
                // address, port and key, not that the watched device exists.
                SystemInfo si = testClient.GetSystemInfoAsync().Result;
                result.isConnected = true;
                result.connectedHostProperties = "MediaBrowserServer " + si.Version + " on " + si.ServerName;
            }
            catch (Exception e)
            {
                // isConnected stays false and the host string stays empty when any step fails.
                Console.WriteLine("MediaBrowser3 connection test failed: " + e.Message);
            }
            // Handlers receive the same outcome the caller gets back in the PluginTestResult.
            OnTestMediaPlayerConnectionStatusChanged(result);
            return new PluginTestResult(result.isConnected, result.connectedHostProperties);
        }
    }
}
