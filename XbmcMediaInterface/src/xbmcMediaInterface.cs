/*
 * Connects a Kodi (XBMC) media center to the host's media-player plugin contract. The host calls
 * setPluginConfigLocation, then loadSettings, then InitInterface, then startListening, because
 * each step reads what the one before it set: the config folder, then the connection settings,
 * then the networking object. After that the host polls getNowPlaying, getPlayerProgress,
 * getNowPlayingArtwork and getPosterLibrary, which issue blocking JSON-RPC calls through one
 * shared client. A one-second poll thread and the forwarded XbmcNetworking events turn Kodi player
 * state into PlaybackStarted and PlaybackStopped. Remote failures are mostly logged to the console
 * and replaced by defaults or empty results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MediaPlayerInterface;
using MoviePosterCommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using XBMCRPC;
using List = XBMCRPC.List;
using Video12 = XBMCRPC.Video12;
using Methods12 = XBMCRPC.Methods12;
using Audio = XBMCRPC.Audio;

namespace XbmcMediaInterface
{
    /// <summary>
    /// Implements the host's media-player plugin interface for one Kodi instance. Instances share
    /// state: ConnectionSettings is static, so the most recent constructor call or loadSettings
    /// call sets the address, ports and credentials that every instance then uses for new clients
    /// and artwork URLs.
    /// </summary>
    public class xbmcMediaInterface : MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface
    {
        /// <summary>
        /// Default settings document. setPluginConfigLocation writes it to config.xml only when
        /// that file does not exist yet, so an edit here affects only new config folders. Each
        /// settingname must match a case label in loadSettings exactly, or the value is stored in
        /// the settings list but never applied.
        /// </summary>
        private const string defaultconf = "<?xml version=\"1.0\"?>\r\n<settings>\r\n  <setting>\r\n   <settingorder>3</settingorder>\r\n    <datatype>string</datatype>\r\n    <settingname>serveraddress</settingname>\r\n    <settingdescription>IP address of the KODI Client</settingdescription>\r\n    <settingdata>127.0.0.1</settingdata>\r\n  </setting>\r\n  <setting>\r\n   <settingorder>0</settingorder>\r\n    <datatype>bool</datatype>\r\n    <settingname>active</settingname>\r\n    <settingdescription>Indicates whether this plugin should be active</settingdescription>\r\n    <settingdata>False</settingdata>\r\n  </setting>\r\n  <setting>\r\n    <settingorder>1</settingorder>\r\n    <datatype>int</datatype>\r\n    <settingname>priority</settingname>\r\n    <settingdescription>Plugin Priority. A lower Value indicates a higher priority.</settingdescription>\r\n    <settingdata>3</settingdata>\r\n  </setting>\r\n  <setting>\r\n   <settingorder>6</settingorder>\r\n    <datatype>maskedstring</datatype>\r\n    <settingname>password</settingname>\r\n    <settingdescription>Password for the KODI HTTP server (optional)</settingdescription>\r\n    <settingdata>xbmc</settingdata>\r\n  </setting>\r\n  <setting>\r\n   <settingorder>5</settingorder>\r\n    <datatype>string</datatype>\r\n    <settingname>username</settingname>\r\n    <settingdescription>Username for the KODI HTTP server (optional)</settingdescription>\r\n    <settingdata>xbmc</settingdata>\r\n  </setting>\r\n  <setting>\r\n   <settingorder>4</settingorder>\r\n    <datatype>int</datatype>\r\n    <settingname>jsonport</settingname>\r\n    <settingdescription>Network port the KODI JSON RPC server is running on</settingdescription>\r\n    <settingdata>9090</settingdata>\r\n  </setting>\r\n  <setting>\r\n   <settingorder>3</settingorder>\r\n    <datatype>int</datatype>\r\n    <settingname>httpport</settingname>\r\n    <settingdescription>Network port the KODI HTTP server is running on</settingdescription>\r\n    <settingdata>8080</settingdata>\r\n  </setting>\r\n  <setting>\r\n   <settingorder>7</settingorder>\r\n    <datatype>bool</datatype>\r\n    <settingname>uselibrary</settingname>\r\n    <settingdescription>Indicates whether this plugin should be used to populate the poster list from the KODI movie library.</settingdescription>\r\n    <settingdata>False</settingdata>\r\n  </setting>\r\n<setting>\r\n   <settingorder>8</settingorder>\r\n    <datatype>bool</datatype>\r\n    <settingname>onlyrecent</settingname>\r\n    <settingdescription>Indicates whether only recently added movies should be loaded from the KODI library.</settingdescription>\r\n    <settingdata>False</settingdata>\r\n  </setting>\r\n</settings>";
        /// <summary>
        /// Starts as a random GUID and is replaced in loadSettings by the name of the folder
        /// holding this assembly. It is stamped onto every live connection-status event, so the
        /// host can tell which plugin the status belongs to.
        /// </summary>
        private string pluginID;
        
        public class posterEventArgs : EventArgs
        {
            
        }
        /// <summary>
        /// Carries the new state when the poll thread raises PlaybackStarted or PlaybackStopped.
        /// The handlers forwarded from XbmcNetworking raise the same events with null args, so
        /// subscribers cannot rely on receiving this type.
        /// </summary>
        public class playbackEventArgs : EventArgs
        {
            public MediaPlayerInterface.playbackStatus status { get; set; }
        }
        
        public event EventHandler<EventArgs> AddToLog;
        /// <summary>
        /// Filled from the uselibrary setting. While it is false, getPosterLibrary returns an empty
        /// list and makes no RPC call.
        /// </summary>
        public bool getposterlistfromlibrary = false;
        /// <summary>
        /// Filled from the priority setting and returned by getPriority. A stored value that is not
        /// an integer becomes 10.
        /// </summary>
        private int priority = 0;

        /// <summary>
        /// Runs listenForMediaPlayerNotifications. startListening creates and starts it, and
        /// stopListening aborts it.
        /// </summary>
        Thread listenThread;
        /// <summary>
        /// Last state the poll loop reported. The loop raises an event only when the live state
        /// from getPlaybackStatus moves away from this value, so each transition fires once.
        /// </summary>
        playbackStatus playStatus;
        /// <summary>
        /// Raises AddToLog with a plain EventArgs and this instance as sender. The delegate is
        /// copied to a local before the null check, so a handler removed on another thread between
        /// the check and the call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnAddToLog(string log)
        {
            EventArgs e = new EventArgs();

            EventHandler<EventArgs> handler = AddToLog;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// The constructor and InitInterface both reset this to false.
        /// </summary>
        public bool tcpConnected { get; internal set; }
        /// <summary>
        /// Static, so one set of values serves all instances. The constructor overwrites it with
        /// defaults, loadSettings overwrites it with stored values, and InitInterface and
        /// ArtworkUri read whatever is current.
        /// </summary>
        public static xbmcConnectionSettings ConnectionSettings { get; set; }
        private bool listenForMediaPlayer;
        /// <summary>
        /// Built in InitInterface. startListening and stopListening call it directly, so they
        /// depend on InitInterface having succeeded. getConnectedHostProperties also calls it and
        /// returns its fallback text if the call throws.
        /// </summary>
        XbmcNetworking xbmcNetworking;
        private bool active = false;
        /// <summary>
        /// Key of the item the cached display was built for, normally a file path. getNowPlaying
        /// rebuilds display only when the current item's key differs from this, so repeated polls
        /// of the same item return the same object.
        /// </summary>
        private String currentlyplaying;
        /// <summary>
        /// JSON-RPC client on the HTTP port. It is replaced every time InitInterface runs,
        /// including the reconnect that getPlaybackStatus triggers after an error.
        /// </summary>
        private XBMCRPC.Client xbmcRPCclient;
        /// <summary>
        /// Chooses between the recently-added list and the full movie list in getPosterLibrary.
        /// loadSettings overwrites it from the onlyrecent setting.
        /// </summary>
        private bool onlygetrecentfromlibrary = true;
        /// <summary>
        /// Per-instance folder holding config.xml. setPluginConfigLocation sets it and loadSettings
        /// reads it, so setPluginConfigLocation must run first.
        /// </summary>
        private string ConfigRootLocation;
        /// <summary>
        /// Cached result of getNowPlaying. It is returned again unchanged, apart from its header,
        /// while the playing item's key stays the same.
        /// </summary>
        PosterDisplayObject display = new PosterDisplayObject();
        /// <summary>
        /// Returned by getSettings. loadSettings fills its list, name, location and owning plugin.
        /// </summary>
        MediaPlayerSettings pluginSettings = new MediaPlayerSettings();
        //--------------------------------------------IMediaPlayerInterface---------------------------------------------//

        // Events

        public event EventHandler mediaPlayerCommandRecieved;
        /// <summary>
        /// Uses the same copy-then-check pattern as OnAddToLog, and so does every raiser below it.
        /// </summary>
        protected virtual void OnMediaPlayerCommandRecieved(EventArgs e)
        {
            EventHandler handler = mediaPlayerCommandRecieved;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raised by the poll thread with a playbackEventArgs and by the XbmcNetworking forwarder
        /// with null args.
        /// </summary>
        public event EventHandler PlaybackStarted;
        protected virtual void OnPlaybackStarted(EventArgs e)
        {
            EventHandler handler = PlaybackStarted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raised by the poll thread, by the XbmcNetworking forwarder, and by getNowPlayingArtwork
        /// whenever Kodi reports no active player.
        /// </summary>
        public event EventHandler PlaybackStopped;
        protected virtual void OnPlaybackStopped(EventArgs e)
        {
            EventHandler handler = PlaybackStopped;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler ProgressUpdated;
        protected virtual void OnProgressUpdated(EventArgs e)
        {
            EventHandler handler = ProgressUpdated;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler showTheaterInfo;
        protected virtual void OnShowTheaterInfo(EventArgs e)
        {
            EventHandler handler = showTheaterInfo;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler showPoster;
        protected virtual void OnShowPoster(EventArgs e)
        {
            EventHandler handler = showPoster;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler showTrailer;
        protected virtual void OnShowTrailer(EventArgs e)
        {
            EventHandler handler = showTrailer;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler hideTrailer;
        protected virtual void OnHideTrailer(EventArgs e)
        {
            EventHandler handler = hideTrailer;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raised from the live connection's status handler after the args have been stamped with
        /// pluginID, an icon and an icon web path.
        /// </summary>
        public event EventHandler mediaPlayerConnectionStatusChanged;
        protected virtual void OnMediaPlayerConnectionStatusChanged(EventArgs e)
        {
            EventHandler handler = mediaPlayerConnectionStatusChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Carries the result of testConnection, because that method's return value does not report
        /// it.
        /// </summary>
        public event EventHandler testMediaPlayerConnectionStatusChanged;
        protected virtual void OnTestMediaPlayerConnectionStatusChanged(EventArgs e)
        {
            EventHandler handler = testMediaPlayerConnectionStatusChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        // Methods

        public xbmcMediaInterface()
        {
            this.pluginID = Guid.NewGuid().ToString();
            
            // defaults
            ConnectionSettings = new xbmcConnectionSettings();
            // These defaults apply until loadSettings runs. Because ConnectionSettings is static,
            // constructing another instance resets them for existing instances as well.
            ConnectionSettings.ServerAddress = "127.0.0.1";
            ConnectionSettings.jsonPort = 9090;
            ConnectionSettings.httpPort = 8080;
            ConnectionSettings.xbmcusername = "xbmc";
            ConnectionSettings.xbmcpassword = "xbmc";
            // Both start as stopped and not connected, so the first poll that sees an active
            // player raises PlaybackStarted.
            playStatus = playbackStatus.stopped;
            tcpConnected = false;
        }
        /// <summary>
        /// Holds the connection values. httpPort feeds the RPC client and the artwork URLs, and
        /// jsonPort feeds XbmcNetworking.
        /// </summary>
        public class xbmcConnectionSettings
        {
            public String ServerAddress { get; set; }
            public int httpPort { get; set; }
            public int jsonPort { get; set; }
            public String xbmcusername { get; set; }
            public String xbmcpassword { get; set; }
        }

        /// <summary>
        /// Rebuilds the RPC client and the XbmcNetworking connection from the current
        /// ConnectionSettings, then subscribes this instance to the connection's three events. It
        /// returns true whether or not setup succeeded, because the empty catch absorbs every
        /// exception.
        /// </summary>
        public bool InitInterface()
        {
            try
            {

                playStatus = playbackStatus.stopped;
                    xbmcRPCclient = new XBMCRPC.Client(ConnectionSettings.ServerAddress, ConnectionSettings.httpPort, ConnectionSettings.xbmcusername, ConnectionSettings.xbmcpassword);
                    xbmcRPCclient.logtoconsole = true;
                    xbmcRPCclient.logtofile = true;
                    // IPAddress.Parse accepts only a literal IPv4 or IPv6 address. A host name
                    // throws here, after the RPC client above has already been replaced, and
                    // xbmcNetworking keeps its previous value.
                    System.Net.IPAddress gwaddr = System.Net.IPAddress.Parse(ConnectionSettings.ServerAddress);
                    xbmcNetworking = new XbmcNetworking(gwaddr, ConnectionSettings.httpPort, ConnectionSettings.jsonPort, ConnectionSettings.xbmcusername, ConnectionSettings.xbmcpassword);
                    // The handlers are attached to the newly built object, so after a reconnect
                    // through InitInterface, later status and playback events come from the new
                    // connection.
                    xbmcNetworking.xbmcConnectionStatusChanged += xbmcNetworking_xbmcConnectionStatusChanged;
                    xbmcNetworking.xbmcPlaybackStarted += xbmcNetworking_xbmcPlaybackStarted;
                    xbmcNetworking.xbmcPlaybackStopped += xbmcNetworking_xbmcPlaybackStopped;
                    tcpConnected = false;
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// Forwards the connection's stop notice as PlaybackStopped with null args. It does not
        /// change playStatus, so the poll loop can raise its own stop event for the same
        /// transition.
        /// </summary>
        private void xbmcNetworking_xbmcPlaybackStopped(object sender, EventArgs e)
        {
            Console.WriteLine("XBMC Playback has stopped.");
            OnPlaybackStopped(null);
        }

        /// <summary>
        /// Forwards the connection's start notice as PlaybackStarted with null args, without
        /// touching playStatus.
        /// </summary>
        private void xbmcNetworking_xbmcPlaybackStarted(object sender, EventArgs e)
        {
            Console.WriteLine("XBMC Playback has started.");
            OnPlaybackStarted(null);
        }


        /// <summary>
        /// Accepts any command and returns an empty string without acting on it.
        /// </summary>
        public string executeCommand(String command, String[] args)
        {
            return "";
        }

        /// <summary>
        /// Casts the args to connectionStatusEventArgs, so it depends on XbmcNetworking raising
        /// that type. Any other type throws InvalidCastException, which the outer catch logs, and
        /// the host is not notified.
        /// </summary>
        void xbmcNetworking_xbmcConnectionStatusChanged(object sender, EventArgs e)
        {
            try
            {
                Console.WriteLine("Connection Status has changed: " + ((connectionStatusEventArgs)e).connectedHostProperties + " : " + ((connectionStatusEventArgs)e).isConnected);

                ((connectionStatusEventArgs)e).pluginID = this.pluginID;
                // Picks the connected or disconnected icon name from the isConnected flag.
                string iconname = "";
                if (((connectionStatusEventArgs)e).isConnected)
                {
                    iconname = "icon_connected.png";
                }
                else
                {
                    iconname = "icon_disconnected.png";
                }
                try
                {
                    // Finds this assembly's folder. CodeBase is a file URI, so its path is
                    // unescaped (%20 back to a space, for example) before FileInfo extracts the
                    // directory.
                    String strExeFilePath = Assembly.GetExecutingAssembly().CodeBase;
                    UriBuilder uri = new UriBuilder(strExeFilePath);
                    string strPath = Uri.UnescapeDataString(uri.Path);
                    string trailerLocation = new FileInfo(strPath).DirectoryName;
                    String FullPath = System.IO.Path.Combine(trailerLocation, iconname);
                    // The image is attached only if the icon file exists, but iconWebPath is set
                    // regardless. For example, an assembly in a folder named KodiPlugin gives
                    // plugins/KodiPlugin/icon_connected.png.
                    if (File.Exists(FullPath))
                    {
                        ((connectionStatusEventArgs)e).icon = Image.FromFile(FullPath);
                    }
                    ((connectionStatusEventArgs)e).iconWebPath = "plugins/" + new DirectoryInfo(trailerLocation).Name + "/" + iconname;
                }
                catch { }

                // Raised even when the icon lookup failed, because that failure is caught
                // separately above.
                OnMediaPlayerConnectionStatusChanged((connectionStatusEventArgs)e);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error showing connection status " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the Kodi movie library as poster entries when getposterlistfromlibrary is set,
        /// otherwise an empty list. Each entry carries the IMDb number, the title and a source tag
        /// of Plugin_ plus pluginName, which loadSettings sets to XBMC-KODI. On any exception the
        /// error is logged and the entries added before it are still returned.
        /// </summary>
        public List<posterListObject> getPosterLibrary()
        {
            List<posterListObject> pl = new List<posterListObject>();
            if (getposterlistfromlibrary == true)
            {
                try
                {
                    XBMCRPC.List.Limits limits = new List.Limits();
                    limits.start = 0;
                    limits.end = 10;
                    Methods12.VideoLibrary12.GetMoviesfilter1 filter = new Methods12.VideoLibrary12.GetMoviesfilter1();
                    filter.genreid = 0;
                    Video12.Fields.Movie fields = new Video12.Fields.Movie();

                    // Only the IMDb number and the title are requested, and those are the only
                    // library values posterListObject receives here.
                    fields.Add(Video12.Fields.MovieItem12.imdbnumber);
                    fields.Add(Video12.Fields.MovieItem12.title);
                    if (onlygetrecentfromlibrary == true)
                    {
                        // .Result blocks the calling thread until the RPC completes. A failure
                        // arrives wrapped in an AggregateException and lands in the catch below.
                        Methods12.VideoLibrary12.GetRecentlyAddedMoviesResponse res = xbmcRPCclient.VideoLibrary12.GetRecentlyAddedMovies(fields, null, null).Result;

                        foreach (Video12.Details.Movie12 m in res.movies)
                        {
                            // Movies whose IMDb number is null or shorter than three characters
                            // are dropped. A two-character value is skipped and a nine-character
                            // one is kept.
                            if (m.imdbnumber != null && m.imdbnumber.Length > 2)
                            {
                                pl.Add(new posterListObject(m.imdbnumber, m.title, "Plugin_" + pluginSettings.pluginName, "", "", null));
                            }
                        }
                    }
                    else
                    {
                        Methods12.VideoLibrary12.GetMoviesResponse res = xbmcRPCclient.VideoLibrary12.GetMovies(fields, null, null).Result;
                        foreach (Video12.Details.Movie12 m in res.movies)
                        {
                            if (m.imdbnumber != null && m.imdbnumber.Length > 2)
                            {
                                pl.Add(new posterListObject(m.imdbnumber, m.title, "Plugin_" + pluginSettings.pluginName, "", "",null));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("error in getting poster library: " + e.Message + ", " + e.StackTrace + ", " + e.Source + ", " + e.InnerException);

                }
            }
            return pl;
        }

        /// <summary>
        /// Builds a display object for whatever Kodi is playing. It lists the active players and
        /// reads the Kodi version, then asks each player for its current item's id and type. Video
        /// items read info labels, and movies and episodes also get library details, with a
        /// labels-only fallback when that lookup fails. Audio items get song details. A new display
        /// is built only when the item's key differs from currentlyplaying. Every path, including
        /// failure, returns display with its header set to opacityoff.
        /// </summary>
        public PosterDisplayObject getNowPlaying()
        {
            try
            {
                int activePlayer = 0;
                bool v12 = true;
                
            
                if (v12)
                {
                    xbmcRPCclient.retryCount = 5;
                    XBMCRPC.Methods.Player.GetActivePlayersResponse[] aps = xbmcRPCclient.Player.GetActivePlayers().Result;
                    activePlayer = 0;
                    try
                    {
                        // aps.Length throws NullReferenceException if the client returned no
                        // array. The catch keeps the count at 0, which skips all per-player work
                        // below.
                        activePlayer = aps.Length;

                        Console.WriteLine("found active xbmc players: " + activePlayer);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("found active xbmc players: " + activePlayer);
                    }
                    if (activePlayer > 0)
                    {
                        // get Version

                        XBMCRPC.Application.Property.Name[] appprops = new XBMCRPC.Application.Property.Name[2] { XBMCRPC.Application.Property.Name.name, XBMCRPC.Application.Property.Name.version };
                        XBMCRPC.Application.Property.Value appPropsRes = xbmcRPCclient.Application.GetProperties(appprops).Result;
                        // Version is major and minor joined by a dot, so major 17 and minor 6 give
                        // 17.6. The Contains tests further down match against this text.
                        String Version = appPropsRes.version.major + "." + appPropsRes.version.minor;
                        Console.WriteLine("XBMC Version is: " + Version.ToString());
                        // use version numbers to determine which 
                        for (int i = 0; i < activePlayer; i++)
                        {
                            int id = 0;
                            XBMCRPC.List.Item.typeEnum type = XBMCRPC.List.Item.typeEnum.unknown;
                            try
                            {
                                // GetItem is called with null properties, so only the item's id
                                // and type are used from the response.
                                XBMCRPC.Methods.Player.GetItemResponse itemres = xbmcRPCclient.Player.GetItem(aps[i].playerid, null).Result;
                                id = itemres.item.id;
                                type = itemres.item.type;
                            }
                            catch (Exception e)
                            { Console.WriteLine("Error in xbmcRPCclient.Player.getItem - " + e.Message); break; }
                            


                            // Branches on the player type (video or audio) first. The item type
                            // read above (movie, episode or other) decides the route inside the
                            // video branch.
                            if (aps[i].type == XBMCRPC.Player.Type.video)
                            {
                                // Ten Kodi info labels are fetched in one call. The returned
                                // JObject is keyed by the label text, so every key used below must
                                // match these strings exactly.
                                List<String> labels = new List<string> { "VideoPlayer.VideoResolution", "VideoPlayer.VideoAspect", "VideoPlayer.mpaa", "VideoPlayer.Studio", "VideoPlayer.Title", "VideoPlayer.Tagline", "VideoPlayer.AudioChannels", "VideoPlayer.AudioCodec", "VideoPlayer.VideoCodec", "Player.Filenameandpath"  };
                                List<String> vals = new List<string>();
                                
                                JObject vals2 = xbmcRPCclient.XBMC.GetInfoLabels(labels.ToArray()).Result;

                                vals.Add((String)vals2["VideoPlayer.VideoResolution"]);
                                vals.Add((String)vals2["VideoPlayer.VideoAspect"]);
                                vals.Add((String)vals2["VideoPlayer.mpaa"]);
                                vals.Add((String)vals2["VideoPlayer.Studio"]);
                                vals.Add((String)vals2["VideoPlayer.Title"]);
                                vals.Add((String)vals2["VideoPlayer.Tagline"]);
                                vals.Add((String)vals2["VideoPlayer.AudioChannels"]);
                                vals.Add((String)vals2["VideoPlayer.AudioCodec"]);
                                vals.Add((String)vals2["VideoPlayer.VideoCodec"]);
                                vals.Add((String)vals2["Player.Filenameandpath"]);

                                
                                // A library movie needs both a positive id and the movie type. Any
                                // other combination, including id 0, goes to the episode test and
                                // then to the labels-only branch at the end.
                                if (id > 0 && type == XBMCRPC.List.Item.typeEnum.movie)
                                {
                                    try
                                    {
                                        // we connected to the movie successfully, so it's probably a media center item
                                        if (Version.Contains("11.") == false || Version.Contains("12.") || Version.Contains("13.") || Version.Contains("14.")|| Version.Contains("15.")|| Version.Contains("16.") || Version.Contains("17."))
                                        {
                                            XBMCRPC.Video12.Fields.Movie movieFields = new XBMCRPC.Video12.Fields.Movie();
                                            movieFields.Add(XBMCRPC.Video12.Fields.MovieItem12.imdbnumber);
                                            movieFields.Add(XBMCRPC.Video12.Fields.MovieItem12.mpaa);
                                            movieFields.Add(XBMCRPC.Video12.Fields.MovieItem12.genre);
                                            movieFields.Add(XBMCRPC.Video12.Fields.MovieItem12.title);
                                            movieFields.Add(XBMCRPC.Video12.Fields.MovieItem12.thumbnail);
                                            movieFields.Add(XBMCRPC.Video12.Fields.MovieItem12.fanart);
                                            movieFields.Add(XBMCRPC.Video12.Fields.MovieItem12.tagline);
                                            movieFields.Add(XBMCRPC.Video12.Fields.MovieItem12.streamdetails);
                                            movieFields.Add(XBMCRPC.Video12.Fields.MovieItem12.trailer);
                                            movieFields.Add(XBMCRPC.Video12.Fields.MovieItem12.file);
                                            movieFields.Add(XBMCRPC.Video12.Fields.MovieItem12.studio);
                                            // Starts from an empty response, so a failed
                                            // GetMovieDetails is only logged here and processing
                                            // continues with this object.
                                            XBMCRPC.Methods12.VideoLibrary12.GetMovieDetailsResponse currentmovieDetails = new XBMCRPC.Methods12.VideoLibrary12.GetMovieDetailsResponse();
                                            try
                                            {
                                                currentmovieDetails = xbmcRPCclient.VideoLibrary12.GetMovieDetails(id, movieFields).Result;
                                            }
                                            catch (Exception e) {Console.WriteLine(String.Format("Error in xbmcRPCclient.VideoLibrary12.GetMovieDetails({0},)",id));}
                                            // This is a kodi work around. KODI 12
                                            if (currentmovieDetails.moviedetails.streamdetails.video.Length == 0)
                                            {
                                                currentmovieDetails.moviedetails.streamdetails.video = new XBMCRPC.Video12.Streams.videoItem[1];
                                                currentmovieDetails.moviedetails.streamdetails.video[0] = new XBMCRPC.Video12.Streams.videoItem();

                                            }
                                            currentmovieDetails.moviedetails.streamdetails.video[0].aspect = 0;
                                            try
                                            {
                                                currentmovieDetails.moviedetails.streamdetails.video[0].aspect = Convert.ToDouble((String)vals2["VideoPlayer.VideoAspect"]);
                                            }
                                            catch (Exception e)
                                            { Console.WriteLine("Error getting VideoPlayer.VideoAspect " + e.Message); }
                                            currentmovieDetails.moviedetails.streamdetails.video[0].height = 0;
                                            try
                                            {
                                                // Height is set only when VideoResolution is a plain
                                                // integer string such as 1080. Any other text leaves
                                                // 0.
                                                currentmovieDetails.moviedetails.streamdetails.video[0].height = Convert.ToInt32((String)vals2["VideoPlayer.VideoResolution"]);
                                            }
                                            catch (Exception e)
                                            { Console.WriteLine("Error getting VideoPlayer.VideoResolution " + e.Message); }

                                            currentlyplaying = currentmovieDetails.moviedetails.title;
                                            if (currentlyplaying != currentmovieDetails.moviedetails.file)
                                            {
                                                currentlyplaying = currentmovieDetails.moviedetails.file;
                                                // BuildPdo receives the library details with the
                                                // player's aspect and height already merged in. The
                                                // filename is set afterwards so the cached display
                                                // carries its key.
                                                display = pdoBuilder.BuildPdo(currentmovieDetails.moviedetails,true);
                                                
                                                display.filename = currentlyplaying;

                                            }
                                        }
                                        else // must be 11			
                                        {
                                            // The older API requests the same fields through the
                                            // Video types and has no empty-array guard. An item
                                            // without video stream details throws at index 0 and
                                            // falls to the labels-only catch below.
                                            XBMCRPC.Video.Fields.Movie movieFields = new XBMCRPC.Video.Fields.Movie();
                                            movieFields.Add(XBMCRPC.Video.Fields.MovieItem.imdbnumber);
                                            movieFields.Add(XBMCRPC.Video.Fields.MovieItem.mpaa);
                                            movieFields.Add(XBMCRPC.Video.Fields.MovieItem.genre);
                                            movieFields.Add(XBMCRPC.Video.Fields.MovieItem.title);
                                            movieFields.Add(XBMCRPC.Video.Fields.MovieItem.thumbnail);
                                            movieFields.Add(XBMCRPC.Video.Fields.MovieItem.fanart);
                                            movieFields.Add(XBMCRPC.Video.Fields.MovieItem.tagline);
                                            movieFields.Add(XBMCRPC.Video.Fields.MovieItem.streamdetails);
                                            movieFields.Add(XBMCRPC.Video.Fields.MovieItem.trailer);
                                            movieFields.Add(XBMCRPC.Video.Fields.MovieItem.file);
                                            movieFields.Add(XBMCRPC.Video.Fields.MovieItem.studio);
                                            XBMCRPC.Methods.VideoLibrary.GetMovieDetailsResponse currentmovieDetails = xbmcRPCclient.VideoLibrary.GetMovieDetails(id, movieFields).Result;
                                            currentmovieDetails.moviedetails.streamdetails.video[0].aspect = 0;
                                            try
                                            {
                                                currentmovieDetails.moviedetails.streamdetails.video[0].aspect = Convert.ToDouble((String)vals2["VideoPlayer.VideoAspect"]);
                                            }
                                            catch (Exception e)
                                            { Console.WriteLine("Error getting VideoPlayer.VideoAspect " + e.Message); }
                                            currentmovieDetails.moviedetails.streamdetails.video[0].height = 0;
                                            try
                                            {
                                                currentmovieDetails.moviedetails.streamdetails.video[0].height = Convert.ToInt32((String)vals2["VideoPlayer.VideoResolution"]);
                                            }
                                            catch (Exception e)
                                            { Console.WriteLine("Error getting VideoPlayer.VideoResolution " + e.Message); }
                                            currentlyplaying = currentmovieDetails.moviedetails.title;
                                            if (currentlyplaying != currentmovieDetails.moviedetails.file)
                                            {
                                                currentlyplaying = currentmovieDetails.moviedetails.file;
                                                display = pdoBuilder.BuildPdo(currentmovieDetails.moviedetails,true);
                                                
                                                display.filename = currentlyplaying;

                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // Labels-only fallback for a movie whose library lookup
                                        // failed. A Movie is assembled from the info labels, and
                                        // fields the labels cannot supply are set to empty strings
                                        // or 0.
                                        try
                                        {
                                            Console.WriteLine("Failed to get media info from xbmc Library. " + e.Message);
                                            XBMCRPC.Video.Details.Movie mov = new XBMCRPC.Video.Details.Movie();
                                            mov.title = (string)vals2["VideoPlayer.Title"];
                                            mov.mpaa = (string)vals2["VideoPlayer.mpaa"];
                                            mov.tagline = "";
                                            mov.tagline = (string)vals2["VideoPlayer.Title"];
                                            mov.studio = (string)vals2["VideoPlayer.Studio"];
                                            mov.file = (string)vals2["Player.Filenameandpath"];
                                            mov.imdbnumber = "";
                                            mov.runtime = "";
                                            mov.trailer = "";
                                            mov.year = 0;

                                            // The streams get one audio entry and one video entry
                                            // built from the labels. Numeric labels that fail to
                                            // parse stay at 0.
                                            XBMCRPC.Video.Streams streams = new XBMCRPC.Video.Streams();
                                            XBMCRPC.Video.Streams.audioItem aud = new XBMCRPC.Video.Streams.audioItem();
                                            XBMCRPC.Video.Streams.videoItem vid = new XBMCRPC.Video.Streams.videoItem();
                                            vid.aspect = 0;
                                            try
                                            {
                                                vid.aspect = Convert.ToDouble((String)vals2["VideoPlayer.VideoAspect"]);
                                            }
                                            catch (Exception ex)
                                            { Console.WriteLine("Error getting VideoPlayer.VideoAspect " + ex.Message); }
                                            vid.height = 0;
                                            try
                                            {
                                                vid.height = Convert.ToInt32((String)vals2["VideoPlayer.VideoResolution"]);
                                            }
                                            catch (Exception ex)
                                            { Console.WriteLine("Error getting VideoPlayer.VideoResolution " + ex.Message); }
                                            vid.codec =(String) vals2["VideoPlayer.VideoCodec"];
                                            aud.channels = 0;
                                            try
                                            {
                                                aud.channels = Convert.ToInt32((String)vals2["VideoPlayer.AudioChannels"]);
                                            }
                                            catch (Exception ex)
                                            { Console.WriteLine("Error getting VideoPlayer.AudioChannels " + ex.Message); }
                                            aud.codec =(String) vals2["VideoPlayer.AudioCodec"];
                                            streams.audio = new XBMCRPC.Video.Streams.audioItem[1];
                                            streams.video = new XBMCRPC.Video.Streams.videoItem[1];
                                            streams.video[0] = vid;
                                            streams.audio[0] = aud;


                                            mov.streamdetails = streams;
                                            // The file label is the cache key here, so the display
                                            // is rebuilt only when the player reports a different
                                            // path.
                                            if (currentlyplaying != mov.file)
                                            {
                                                currentlyplaying = mov.file;
                                                display = pdoBuilder.BuildPdo(mov,true);
                                               
                                                display.filename = currentlyplaying;

                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Console.WriteLine("Error updating media info from xbmc PlayerInfo - " + ex.Message);
                                        }
                                    }
                                }
                                else if (id > 0 && type == XBMCRPC.List.Item.typeEnum.episode)
                                {
                                    try
                                    {

                                        // we connected to the episode successfully, so it's probably a media center item
                                        if (Version.Contains("11.") == false || Version.Contains("12.") || Version.Contains("13.") || Version.Contains("14.")|| Version.Contains("15.")|| Version.Contains("16.")|| Version.Contains("17."))
                                        {
                                            XBMCRPC.Video12.Fields.Episode epFields = new XBMCRPC.Video12.Fields.Episode();
                                            epFields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.tvshowid);
                                            epFields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.originaltitle);
                                            epFields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.rating);
                                            epFields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.title);
                                            epFields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.thumbnail);
                                            epFields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.fanart);
                                            epFields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.file);
                                            epFields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.streamdetails);
                                            epFields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.episode);
                                            epFields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.showtitle);
                                            // This call has no local catch. Any failure here, or
                                            // at the video[0] writes just below, goes straight to
                                            // the labels-only fallback.
                                            XBMCRPC.Methods12.VideoLibrary12.GetEpisodeDetailsResponse currentmovieDetails = xbmcRPCclient.VideoLibrary12.GetEpisodeDetails(id, epFields).Result;

                                            currentmovieDetails.episodedetails.streamdetails.video[0].aspect = 0;
                                            try
                                            {
                                                currentmovieDetails.episodedetails.streamdetails.video[0].aspect = Convert.ToDouble((String)vals2["VideoPlayer.VideoAspect"]);
                                            }
                                            catch (Exception e)
                                            { Console.WriteLine("Error getting VideoPlayer.VideoAspect " + e.Message); }
                                            currentmovieDetails.episodedetails.streamdetails.video[0].height = 0;
                                            try
                                            {
                                                currentmovieDetails.episodedetails.streamdetails.video[0].height = Convert.ToInt32((String)vals2["VideoPlayer.VideoResolution"]);
                                            }
                                            catch (Exception e)
                                            { Console.WriteLine("Error getting VideoPlayer.VideoResolution " + e.Message); }
                                            // Compares the episode's file path with the cached
                                            // key, so the display is rebuilt only when the episode
                                            // file changes.
                                            if (currentlyplaying != currentmovieDetails.episodedetails.file)
                                            {
                                                currentlyplaying = currentmovieDetails.episodedetails.file;
                                                display = pdoBuilder.BuildPdo(currentmovieDetails.episodedetails, true);
                                                display.filename = currentlyplaying;
                                         
                                            }
                                        }

                                        else
                                        {
                                            // The version 11 path requests every episode field
                                            // through AllFields and does not merge the player's
                                            // aspect and height.
                                            XBMCRPC.Methods.VideoLibrary.GetEpisodeDetailsResponse currentmovieDetails = xbmcRPCclient.VideoLibrary.GetEpisodeDetails(id, XBMCRPC.Video.Fields.Episode.AllFields()).Result;

                                            currentlyplaying = currentmovieDetails.episodedetails.title;
                                            if (currentlyplaying != currentmovieDetails.episodedetails.file)
                                            {
                                                currentlyplaying = currentmovieDetails.episodedetails.file;
                                                display = pdoBuilder.BuildPdo(currentmovieDetails.episodedetails, true);
                                                display.filename = currentlyplaying;
                                              
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // Labels-only fallback for an episode, built the same way
                                        // as the movie fallback and passed to BuildPdo as a Movie.
                                        try
                                        {
                                            Console.WriteLine("Failed to get media info from xbmc Library. " + e.Message);
                                            XBMCRPC.Video.Details.Movie mov = new XBMCRPC.Video.Details.Movie();
                                            mov.title = (string)vals2["VideoPlayer.Title"];
                                            mov.mpaa = (string)vals2["VideoPlayer.mpaa"];
                                            mov.tagline = "";
                                            mov.tagline = (string)vals2["VideoPlayer.Title"];
                                            mov.studio = (string)vals2["VideoPlayer.Studio"];
                                            mov.file =(string) vals2["Player.Filenameandpath"];
                                            mov.imdbnumber = "";
                                            mov.runtime = "";
                                            mov.trailer = "";
                                            mov.year = 0;

                                            XBMCRPC.Video.Streams streams = new XBMCRPC.Video.Streams();
                                            XBMCRPC.Video.Streams.audioItem aud = new XBMCRPC.Video.Streams.audioItem();
                                            XBMCRPC.Video.Streams.videoItem vid = new XBMCRPC.Video.Streams.videoItem();
                                            vid.aspect = 0;
                                            try
                                            {
                                                vid.aspect = Convert.ToDouble((String)vals2["VideoPlayer.VideoAspect"]);
                                            }
                                            catch (Exception ex)
                                            { Console.WriteLine("Error getting VideoPlayer.VideoAspect " + ex.Message); }
                                            vid.height = 0;
                                            try
                                            {
                                                vid.height = Convert.ToInt32((String)vals2["VideoPlayer.VideoResolution"]);
                                            }
                                            catch (Exception ex)
                                            { Console.WriteLine("Error getting VideoPlayer.VideoResolution" + ex.Message); }
                                            vid.codec = (String)vals2["VideoPlayer.VideoCodec"];
                                            aud.channels = 0;
                                            try
                                            {
                                                aud.channels = Convert.ToInt32((String)vals2["VideoPlayer.AudioChannels"]);
                                            }
                                            catch (Exception ex)
                                            { Console.WriteLine("Error getting VideoPlayer.AudioChannels " + ex.Message); }
                                            aud.codec = (String)vals2["VideoPlayer.AudioCodec"];
                                            streams.audio = new XBMCRPC.Video.Streams.audioItem[1];
                                            streams.video = new XBMCRPC.Video.Streams.videoItem[1];
                                            streams.video[0] = vid;
                                            streams.audio[0] = aud;


                                            mov.streamdetails = streams;
                                            // If Kodi supplies no file label, the title becomes
                                            // both the cache key and the display's filename.
                                            if (mov.file == null)
                                            {
                                                mov.file = mov.title;
                                            }
                                            if (currentlyplaying != mov.file)
                                            {
                                                currentlyplaying = mov.file;
                                                display = pdoBuilder.BuildPdo(mov, true);
                                                display.filename = currentlyplaying;
                                            
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Console.WriteLine("Error updating media info from xbmc PlayerInfo - " + ex.Message);
                                        }
                                    }
                                }
                                else 
                                {
                                    // Handles video that is not a library movie or episode, or
                                    // whose id is 0. The display is built from info labels alone.
                                    try
                                    {
                                        
                                        Console.WriteLine("Could not determine the playing media.");
                                        XBMCRPC.Video.Details.Movie mov = new XBMCRPC.Video.Details.Movie();
                                        mov.title = (String)vals2["VideoPlayer.Title"];
                                        mov.mpaa = (String)vals2["VideoPlayer.mpaa"];
                                        mov.tagline = "";
                                        mov.tagline = (String)vals2["VideoPlayer.Title"];
                                        mov.file = (String)vals2["Player.Filenameandpath"];
                                        mov.studio = (String)vals2["VideoPlayer.Studio"];
                                        mov.imdbnumber = "";
                                        mov.runtime = "";
                                        mov.trailer = "";
                                        mov.year = 0;

                                        XBMCRPC.Video.Streams streams = new XBMCRPC.Video.Streams();
                                        XBMCRPC.Video.Streams.audioItem aud = new XBMCRPC.Video.Streams.audioItem();
                                        XBMCRPC.Video.Streams.videoItem vid = new XBMCRPC.Video.Streams.videoItem();
                                        aud.codec = (String)vals2["VideoPlayer.AudioCodec"];
                                        vid.aspect = 0;
                                        try
                                        {
                                            vid.aspect = Convert.ToDouble((String)vals2["VideoPlayer.VideoAspect"]);
                                        }
                                        catch (Exception ex)
                                        { Console.WriteLine("Error getting VideoPlayer.VideoAspect " + ex.Message); }
                                        vid.height = 0;
                                        try
                                        {
                                            vid.height = Convert.ToInt32((String)vals2["VideoPlayer.VideoResolution"]);
                                        }
                                        catch (Exception ex)
                                        { Console.WriteLine("Error getting VideoPlayer.VideoResolution" + ex.Message); }
                                        vid.codec = (String)vals2["VideoPlayer.VideoCodec"];
                                        aud.channels = 0;
                                        try
                                        {
                                            aud.channels = Convert.ToInt32((String)vals2["VideoPlayer.AudioChannels"]);
                                        }
                                        catch (Exception ex)
                                        { Console.WriteLine("Error getting VideoPlayer.AudioChannels " + ex.Message); }

                                        streams.audio = new XBMCRPC.Video.Streams.audioItem[1];
                                        streams.video = new XBMCRPC.Video.Streams.videoItem[1];
                                        streams.video[0] = vid;
                                        streams.audio[0] = aud;

                                        mov.streamdetails = streams;
                                        if (mov.file == null)
                                        {
                                            mov.file = mov.title;
                                        }
                                        if (currentlyplaying != mov.file)
                                        {
                                            currentlyplaying = mov.file;

                                            display = pdoBuilder.BuildPdo(mov, true);
                                        
                                            display.filename = currentlyplaying;

                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine("Error updating media info from xbmc PlayerInfo - " + ex.Message);
                                    }
                                }
                            }
                            else if (aps[i].type == XBMCRPC.Player.Type.audio)
                            {
                                // Audio reads only channels, codec and path labels. The path label
                                // is the cache key for songs.
                                List<String> labels = new List<string>();
                                List<String> vals = new List<string>();
                                labels.Add("AudioPlayer.AudioChannels");
                                labels.Add("AudioPlayer.AudioCodec");
                                labels.Add("Player.Filenameandpath");
                                JObject vals2 = xbmcRPCclient.XBMC.GetInfoLabels(labels.ToArray()).Result;

                                vals.Add((String)vals2["AudioPlayer.AudioChannels"]);
                                vals.Add((String)vals2["AudioPlayer.AudioCodec"]);
                                vals.Add((String)vals2["Player.Filenameandpath"]);
                                // With an id of 0 there is no song to look up, so this case only
                                // logs and keeps the current display.
                                if (id > 0)
                                {
                                    // we connected to the movie successfully, so it's probably a media center item
                                    if (Version.Contains("11.") == false || Version.Contains("12.") || Version.Contains("13.") || Version.Contains("14.")|| Version.Contains("15.")|| Version.Contains("16.") || Version.Contains("17."))
                                    {
                                        String theFilename = (String)vals2["Player.Filenameandpath"];
                                        // The key is updated before the lookup. If GetSongDetails
                                        // fails, the previous display is kept but relabelled with
                                        // the new file name, and later polls of the same file do
                                        // not repeat the lookup.
                                        if (currentlyplaying != theFilename)
                                        {
                                            currentlyplaying = theFilename;
                                            try
                                            {
                                                XBMCRPC.Audio12.Fields.Song songFields = new XBMCRPC.Audio12.Fields.Song();
                                                songFields.Add(XBMCRPC.Audio12.Fields.SongItem.album);
                                                songFields.Add(XBMCRPC.Audio12.Fields.SongItem.artist);
                                                songFields.Add(XBMCRPC.Audio12.Fields.SongItem.title);
                                                songFields.Add(XBMCRPC.Audio12.Fields.SongItem.thumbnail);
                                                songFields.Add(XBMCRPC.Audio12.Fields.SongItem.year);
                                                songFields.Add(XBMCRPC.Audio12.Fields.SongItem.albumartist);
                                                songFields.Add(XBMCRPC.Audio12.Fields.SongItem.displayartist);
                                                songFields.Add(XBMCRPC.Audio12.Fields.SongItem.duration);
                                                songFields.Add(XBMCRPC.Audio12.Fields.SongItem.file);
                                                songFields.Add(XBMCRPC.Audio12.Fields.SongItem.track);
                                                XBMCRPC.Methods12.AudioLibrary12.GetSongDetailsResponse currentmovieDetails = xbmcRPCclient.AudioLibrary12.GetSongDetails(id, songFields).Result;
                                                display = pdoBuilder.BuildPdo(currentmovieDetails.songdetails,true);
                                               

                                            }
                                            catch
                                            { }
                                            display.filename = currentlyplaying;
                                        }
                                    }
                                    else // must be 11			
                                    {
                                        // The version 11 path fetches song details on every poll,
                                        // before checking whether the file changed.
                                        XBMCRPC.Methods.AudioLibrary.GetSongDetailsResponse currentmovieDetails = xbmcRPCclient.AudioLibrary.GetSongDetails(id, XBMCRPC.Audio.Fields.Song.AllFields()).Result;
                                        String theFilename = (String)vals2["Player.Filenameandpath"]; 
                                        if (currentlyplaying != theFilename)
                                        {
                                            currentlyplaying = theFilename;
                                            display = pdoBuilder.BuildPdo(currentmovieDetails.songdetails,true);
                                           
                                            display.filename = currentlyplaying;

                                        }
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        Console.WriteLine("Could not determine the playing media.");

                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine("Unable to update display from theater info and start Runtimer after xbmc audio display - " + ex.Message);
                                    }
                                }
                            }
                        }
                    }
                    
                }
                

            }
            catch (Exception ex)
            {

                Console.WriteLine("Error updating media information from XBMC - " +ex.Message + " | " +ex.InnerException + " | " + ex.StackTrace);
            }
            // Set on every return, including the cached display and the failure path.
            display.header = PosterDisplayHeader.opacityoff;
            return display;
        }

        /// <summary>
        /// Contains no await, so it runs synchronously and returns an already completed task. The
        /// result is the networking layer's host description, or XBMC when that call throws, for
        /// example before InitInterface has built xbmcNetworking.
        /// </summary>
        public async Task<String> getConnectedHostProperties()
        {
            String id = "";
            try
            {
                id = "XBMC";
                id = xbmcNetworking.getConnectedHostProperties().Result;
            }
            catch
            {
            }

            return id;
        }

        /// <summary>
        /// Starts the networking listener, then the background poll thread. The first call sits
        /// outside the try, so a missing xbmcNetworking (InitInterface not run, or stopped at
        /// IPAddress.Parse) throws to the caller. The thread keeps the default IsBackground value
        /// of false.
        /// </summary>
        public void startListening()
        {
            xbmcNetworking.startListening();
            
                       
            try
            {
                listenForMediaPlayer = true;
                listenThread = new Thread(listenForMediaPlayerNotifications);
                listenThread.Name = "Listen Thread";
                listenThread.Start();
            }
            catch
            {
                Console.WriteLine("Failed to Start listening for xbmc Notifications");
            }
        }

        /// <summary>
        /// Clears the flag, stops the networking listener and aborts the poll thread, in that
        /// order. If one step throws, the remaining steps are skipped and only a message is logged.
        /// Calling this before startListening leaves listenThread null, and the catch absorbs the
        /// resulting error.
        /// </summary>
        public void stopListening()
        {

            try
            {
                listenForMediaPlayer = false;
                xbmcNetworking.stopListening();
                listenThread.Abort();
            }
            catch
            {
                Console.WriteLine("Failed to Stop listening for xbmc Notifications");
            }
        }

        /// <summary>
        /// Polls once a second. For example, when playStatus is stopped and Kodi has an active
        /// player, the status becomes playing and PlaybackStarted fires once. It fires again only
        /// after a poll has seen no player and raised PlaybackStopped. Being async void without an
        /// await, it runs on this thread like an ordinary method.
        /// </summary>
        async void listenForMediaPlayerNotifications()
        {
			playStatus = playbackStatus.stopped;
                
            while (true)
            {
				try
                {
				// getPlaybackStatus runs only when playStatus allows a transition. The else branch
				// queries Kodi again, so a single tick can make two rounds of RPC calls.
				if(playStatus != playbackStatus.playing && getPlaybackStatus() == playbackStatus.playing)
					{
						playStatus = playbackStatus.playing;
						playbackEventArgs e = new playbackEventArgs();
						e.status = playbackStatus.playing;
						OnPlaybackStarted(e);
					}
				else if (playStatus != playbackStatus.stopped && getPlaybackStatus() == playbackStatus.stopped)
					{
						playStatus = playbackStatus.stopped;
						playbackEventArgs e = new playbackEventArgs();
						e.status = playbackStatus.stopped;
						OnPlaybackStopped(e);
					}

				}
				catch
				{ }

                // The one-second sleep sets how long it can take to notice a start or a stop.
                Thread.Sleep(1000);
            }
        }

        
        /// <summary>
        /// Reports playing when the host description is longer than one character and Kodi lists at
        /// least one active player. Anything else, including an error, reports stopped. After an
        /// exception it calls InitInterface, so the next poll uses a new client and a new
        /// connection.
        /// </summary>
        public playbackStatus getPlaybackStatus()
        {
            playbackStatus rv = playbackStatus.stopped;
            try
            {
               // getConnectedHostProperties returns XBMC when its networking call throws, and that
               // passes this length test. Only an empty or one-character description skips the
               // player check.
               if(getConnectedHostProperties().Result.Length > 1)
                { 
                    int activePlayer = 0;
                    xbmcRPCclient.retryCount = 5;
                    XBMCRPC.Methods.Player.GetActivePlayersResponse[] aps = xbmcRPCclient.Player.GetActivePlayers().Result;
                    activePlayer = 0;
                    try
                    {
                        activePlayer = aps.Length;
                    }
                    catch (Exception ex)
                    {

                    }
                    if (activePlayer > 0)
                    {
                        rv = playbackStatus.playing;
                    }
                }
            }
            catch
            {
                Console.WriteLine("error getting status, reconnecting");
                this.InitInterface();
             }
            return rv;
            
        }

        /// <summary>
        /// Accepts any ids and returns an empty string.
        /// </summary>
        public string getPosterDisplayObjectinfo(string ItemId, string UserId)
        {
            string err = "";
            return err;
        }

        /// <summary>
        /// Reads five player labels in one RPC call and converts them to percent complete, start
        /// time, finish time and file. On any exception the progress and both times are reset to
        /// their defaults, and the object is still returned.
        /// </summary>
        public async Task<playerProgress> getPlayerProgress()
        {
            playerProgress pp = new playerProgress(0, new DateTime(), new DateTime(), "", "");
            List<String> labels = new List<string>();
            labels.Add("Player.Time");
            labels.Add("Player.Duration");
            labels.Add("Player.TimeRemaining");
            labels.Add("Player.FinishTime");
            labels.Add("Player.Filenameandpath");
            try
            {
                JObject vals2 = await xbmcRPCclient.XBMC.GetInfoLabels(labels.ToArray());

                List<String> lblarry = new List<string>();
                lblarry.Add((String)vals2["Player.Time"]);
                lblarry.Add((String)vals2["Player.Duration"]);
                lblarry.Add((String)vals2["Player.TimeRemaining"]);
                lblarry.Add((String)vals2["Player.FinishTime"]);
                lblarry.Add((String)vals2["Player.Filenameandpath"]);
                TimeSpan runningTime = new TimeSpan();
                // The length of the Player.Time text picks the parse format: five characters means
                // mm:ss and eight means hh:mm:ss. Any other length, including the d.hh:mm:ss case,
                // leaves the TimeSpan at zero.
                switch (((String)vals2["Player.Time"]).Length)
                {
                    case 5: //mm:ss
                        runningTime = TimeSpan.ParseExact((String)vals2["Player.Duration"], "mm\\:ss", CultureInfo.InvariantCulture);
                        break;
                    case 8: //hh:mm:ss
                        runningTime = TimeSpan.ParseExact((String)vals2["Player.Duration"], "hh\\:mm\\:ss", CultureInfo.InvariantCulture);
                        break;
                    default:
                    case 11: //d.hh:mm:ss
                        break;

                }
                TimeSpan Elapsed = new TimeSpan();
                switch (((String)vals2["Player.Time"]).Length)
                {
                    case 5: //mm:ss
                        Elapsed = TimeSpan.ParseExact((String)vals2["Player.Time"], "mm\\:ss", CultureInfo.InvariantCulture);
                        break;
                    case 8: //hh:mm:ss
                        Elapsed = TimeSpan.ParseExact((String)vals2["Player.Time"], "hh\\:mm\\:ss", CultureInfo.InvariantCulture);
                        break;
                    default:
                    case 11: //d.hh:mm:ss
                        break;

                }
              
                
                // Progress is elapsed ticks over total ticks, times 100. Time 12:30 with Duration
                // 45:00 gives 750 s / 2700 s × 100 ≈ 27.8. Because the division is in doubles, a
                // zero total gives NaN or infinity instead of throwing.
                pp.progress = (Convert.ToDouble(Elapsed.Ticks) / Convert.ToDouble(runningTime.Ticks))  * 100 ;
                DateTime now = DateTime.Now;
                // The start time is derived locally by subtracting the elapsed time from the
                // current clock, not read from Kodi.
                DateTime startTime = now.Subtract(Elapsed);
                // DateTime.Parse uses the current culture and adds today's date to a time-only
                // string. A string it cannot parse sends the whole method to the catch.
                pp.finishTime = DateTime.Parse((String)vals2["Player.FinishTime"]);
                pp.startTime = startTime;
                pp.file = (String)vals2["Player.Filenameandpath"];
            }
            catch (Exception e)
            {
                Console.WriteLine("Error in GetPlayer Progress - " + e.Message);
                pp.progress = 0;
                pp.startTime = new DateTime();
                pp.finishTime = new DateTime();
            }
            return pp;
        }

        /// <summary>
        /// Creates the per-instance config folder and a default config.xml if either is missing.
        /// Instance 0 uses XBMC-KODI_ plus the assembly version, while instance 2 adds _2. An
        /// existing file is left untouched.
        /// </summary>
        public void setPluginConfigLocation(String configRootPath, int instance)
        {
            String proper="";
            if (instance > 0)
            {
                proper = "_" + instance;
            }
            ConfigRootLocation = Path.Combine(configRootPath, "XBMC-KODI_" + Assembly.GetExecutingAssembly().GetName().Version + proper);
            if (!Directory.Exists(ConfigRootLocation))
            {
                Directory.CreateDirectory(ConfigRootLocation);
            }
            String filepath = Path.Combine(ConfigRootLocation, "config.xml");
            if (!File.Exists(filepath))
            {
                File.WriteAllText(filepath, defaultconf);
            }
 	    }
        /// <summary>
        /// Reads config.xml from ConfigRootLocation, so setPluginConfigLocation must run first. The
        /// values go into pluginSettings, and the known names are copied into fields and the static
        /// ConnectionSettings. InitInterface must run afterwards for new connection values to reach
        /// the client.
        /// </summary>
        public void loadSettings()
        {
            String exe = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(exe);
            string exp = Uri.UnescapeDataString(uri.Path);

            string plgl = new FileInfo(exp).DirectoryName;
            // pluginID becomes the name of this assembly's folder, replacing the constructor's
            // GUID.
            pluginID = new DirectoryInfo(plgl).Name;
            

 
            List<MediaPlayerSetting> ss = MediaPlayerSettings.getSettingsFromFile(ConfigRootLocation);
            pluginSettings.settingsList = ss;
            pluginSettings.pluginName = "XBMC-KODI";
            pluginSettings.fileLocation = ConfigRootLocation;
            pluginSettings.plugin = this;

            foreach (MediaPlayerSetting setting in ss)
            {
                try
                {
                    // Unknown setting names are ignored. An exception while applying one setting
                    // is logged and the loop moves on to the next.
                    switch (setting.settingName)
                    {
                        case "active":
                            // The comparison ignores case, so True and TRUE both enable the
                            // plugin. Any other text, including yes, disables it.
                            active =  (setting.settingData.ToLower()=="true")?true:false;
                            break;
                        case "priority":
                            try
                            {
                                priority = Convert.ToInt32(setting.settingData);
                            }
                            catch
                            {
                                priority = 10;
                            }
                            break;
                        case "serveraddress":
                            // The address is stored as text. A host name is accepted here but
                            // fails later at IPAddress.Parse in InitInterface.
                            ConnectionSettings.ServerAddress = setting.settingData;
                            break;
                        case "httpport":
                            try
                            {
                                // A non-numeric port falls back to 8080, just as jsonport falls
                                // back to 9090 below.
                                ConnectionSettings.httpPort = Convert.ToInt32(setting.settingData);
                            }
                            catch
                            {
                                ConnectionSettings.httpPort = 8080;
                            }
                            break;
                        case "jsonport":
                            try
                            {
                                ConnectionSettings.jsonPort = Convert.ToInt32(setting.settingData);
                            }
                            catch
                            {
                                ConnectionSettings.jsonPort = 9090;
                            }
                            break;
                        case "username":
                            ConnectionSettings.xbmcusername = setting.settingData;
                            break;
                        case "password":
                           ConnectionSettings.xbmcpassword = setting.settingData;
                            break;
                        case "uselibrary":
                            getposterlistfromlibrary = (setting.settingData.ToLower() == "true") ? true : false;
                            break;
                        case "onlyrecent":
                           onlygetrecentfromlibrary = (setting.settingData.ToLower() == "true") ? true : false;
                            break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error Loading Setting. " + e.Message);
                }
            }
            
        }

        /// <summary>
        /// Returns the value of the active setting read by loadSettings. It is false until then.
        /// </summary>
        public bool isActive()
        {
            return active;
        }

        public MediaPlayerSettings getSettings()
        {
            return pluginSettings;
        }

        /// <summary>
        /// Collects poster and fanart images for the current item. It looks up thumbnail and fanart
        /// paths per active player, then turns them into images through xbmcImageHelper. Empty
        /// paths lead to bundled default images. With no active player it raises PlaybackStopped
        /// and still returns the fallback images.
        /// </summary>
        public MediaArtwork getNowPlayingArtwork()
        {
            MediaArtwork ma = new MediaArtwork();

            Image posterimage = null;
            Image discImage = null;
            String fanArt = "";
            String thumbnail = "";
            try
            {
                XBMCRPC.Methods.Player.GetActivePlayersResponse[] aps = xbmcRPCclient.Player.GetActivePlayers().Result;
                int activePlayer = 0;
                try
                {
                    activePlayer = aps.Length;

                    Console.WriteLine("found active xbmc players: " + activePlayer);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("found active xbmc players: " + activePlayer);
                }
                if (activePlayer > 0)
                {
                    XBMCRPC.Application.Property.Name[] appprops = new XBMCRPC.Application.Property.Name[2] { XBMCRPC.Application.Property.Name.name, XBMCRPC.Application.Property.Name.version };
                    XBMCRPC.Application.Property.Value appPropsRes = xbmcRPCclient.Application.GetProperties(appprops).Result;
                    String Version = appPropsRes.version.major + "." + appPropsRes.version.minor;
                    Console.WriteLine("XBMC Version is: " + Version.ToString());
                    // use version numbers to determine which 
                    for (int i = 0; i < activePlayer; i++)
                    {
                        int id = 0;
                        XBMCRPC.List.Item.typeEnum type = XBMCRPC.List.Item.typeEnum.unknown;
                        try
                        {
                            XBMCRPC.Methods.Player.GetItemResponse itemres = xbmcRPCclient.Player.GetItem(aps[i].playerid, null).Result;
                            id = itemres.item.id;
                            type = itemres.item.type;
                        }
                        catch (Exception e)
                        { Console.WriteLine("Error in xbmcRPCclient.Player.getItem - " + e.Message); break; }



                        // Only video or audio players with a positive item id are looked up. For
                        // anything else, thumbnail and fanArt stay empty and the fallbacks below
                        // apply.
                        if (aps[i].type == XBMCRPC.Player.Type.video && id > 0) 
                        {
                            switch (type)
                            {

                                case XBMCRPC.List.Item.typeEnum.movie:
                                    try
                                    {
                                        // Movies request only the thumbnail and fanart. A failed
                                        // lookup is logged by the inner catch, and both strings
                                        // keep their previous values.
                                        if (Version.Contains("11.") == false || Version.Contains("12.") || Version.Contains("13.") || Version.Contains("14.")|| Version.Contains("15.")|| Version.Contains("16.") || Version.Contains("17."))
                                        {
                                            XBMCRPC.Video12.Fields.Movie movieFields = new XBMCRPC.Video12.Fields.Movie();
                                            movieFields.Add(XBMCRPC.Video12.Fields.MovieItem12.thumbnail);
                                            movieFields.Add(XBMCRPC.Video12.Fields.MovieItem12.fanart);
                                            XBMCRPC.Methods12.VideoLibrary12.GetMovieDetailsResponse currentmovieDetails = new XBMCRPC.Methods12.VideoLibrary12.GetMovieDetailsResponse();
                                            try
                                            {
                                                currentmovieDetails = xbmcRPCclient.VideoLibrary12.GetMovieDetails(id, movieFields).Result;
                                                thumbnail = currentmovieDetails.moviedetails.thumbnail;
                                                fanArt = currentmovieDetails.moviedetails.fanart;
                                            }
                                            catch (Exception e) { Console.WriteLine(String.Format("Error in xbmcRPCclient.VideoLibrary12.GetMovieDetails({0},)", id)); }
                                        }
                                    }
                                    catch
                                    {
                                       
                                        thumbnail = "moviedefault.jpg";
                                        fanArt = "moviedefault.jpg";
                                    }
                                    break;

                                // Episode art comes from the parent show: the episode's tvshowid
                                // fetches the show's details, and the show's thumbnail and fanart
                                // are used.
                                case XBMCRPC.List.Item.typeEnum.episode:
                                    try
                                    {
                                        if (Version.Contains("11.") == false || Version.Contains("12.") || Version.Contains("13.") || Version.Contains("14.") || Version.Contains("15.") || Version.Contains("16.") || Version.Contains("17."))
                                        {
                                            XBMCRPC.Video12.Fields.Episode epFields = new XBMCRPC.Video12.Fields.Episode();
                                            XBMCRPC.Video12.Fields.TVShow12 tvFields = new XBMCRPC.Video12.Fields.TVShow12();
                                            XBMCRPC.Video12.Fields.Season snFields = new XBMCRPC.Video12.Fields.Season();
                                            
                                            tvFields.Add(XBMCRPC.Video12.Fields.TVShowItem.thumbnail);
                                            snFields.Add(XBMCRPC.Video12.Fields.SeasonItem.thumbnail);

                                            epFields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.thumbnail);
                                            epFields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.season);
                                            epFields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.fanart);
                                            epFields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.tvshowid);

                                            XBMCRPC.Methods12.VideoLibrary12.GetEpisodeDetailsResponse currentmovieDetails = new XBMCRPC.Methods12.VideoLibrary12.GetEpisodeDetailsResponse();
                                            XBMCRPC.Methods12.VideoLibrary12.GetTVShowDetailsResponse currentTVDetails = new XBMCRPC.Methods12.VideoLibrary12.GetTVShowDetailsResponse();

                                            XBMCRPC.Methods12.VideoLibrary12.GetSeasonsResponse currentSeasonDetails = new XBMCRPC.Methods12.VideoLibrary12.GetSeasonsResponse();
                                            try
                                            {
                                                currentmovieDetails = xbmcRPCclient.VideoLibrary12.GetEpisodeDetails(id, epFields).Result;
                                                currentTVDetails = xbmcRPCclient.VideoLibrary12.GetTVShowDetails(currentmovieDetails.episodedetails.tvshowid, tvFields).Result;
                                                
                                                thumbnail = currentTVDetails.tvshowdetails.thumbnail;
                                                fanArt = currentTVDetails.tvshowdetails.fanart;
                                            }
                                            catch (Exception e) { Console.WriteLine(String.Format("Error in xbmcRPCclient.VideoLibrary12.GetEpisodeDetails({0},)", id)); }
                                        }
                                    }
                                    catch
                                    {
                                        
                                        thumbnail = "moviedefault.jpg";
                                        fanArt = "moviedefault.jpg";
                                    }
                                    break;

                            }
                        }
                        else  if (aps[i].type == XBMCRPC.Player.Type.audio && id > 0) 
                        {
                          
                                try
                                {
                                    if (Version.Contains("11.") == false || Version.Contains("12.") || Version.Contains("13.") || Version.Contains("14.") || Version.Contains("15.") || Version.Contains("16.") || Version.Contains("17."))
                                    {
                                        XBMCRPC.Audio12.Fields.Song songFields = new XBMCRPC.Audio12.Fields.Song();
                                        songFields.Add(XBMCRPC.Audio12.Fields.SongItem.thumbnail);
                                        songFields.Add(XBMCRPC.Audio12.Fields.SongItem.fanart);

                                        XBMCRPC.Methods12.AudioLibrary12.GetSongDetailsResponse currentmovieDetails = new XBMCRPC.Methods12.AudioLibrary12.GetSongDetailsResponse();

                                        try
                                        {
                                            currentmovieDetails = xbmcRPCclient.AudioLibrary12.GetSongDetails(id, songFields).Result;
                                            thumbnail = currentmovieDetails.songdetails.thumbnail;
                                            fanArt = currentmovieDetails.songdetails.fanart;
                                        }
                                        catch (Exception e) { Console.WriteLine(String.Format("Error in xbmcRPCclient.VideoLibrary12.GetMovieDetails({0},)", id)); }
                                    }
                                }
                                catch
                                {

                                    thumbnail = "moviedefault.jpg";
                                    fanArt = "moviedefault.jpg";
                                }
                            
                        }
                    }
                }
                else
                {
                    // Kodi has no active player, so PlaybackStopped is raised here too. Execution
                    // then continues to build fallback images from the empty paths.
                    OnPlaybackStopped(new EventArgs());
                }

                // The poster target is 1000 by 1500 and the fanart target is 1920 by 1080. Only
                // xbmcImageHelper's non-special route resizes to these targets. Empty fanart
                // reuses the thumbnail path.
                posterimage = xbmcImageHelper(thumbnail, 1000,1500);
                if (String.IsNullOrEmpty(fanArt))
                {
                    fanArt = thumbnail;
                }
                Image fanartimage = xbmcImageHelper(fanArt,1920,1080);

                try
                {
                    // If no poster image could be produced, the bundled moviedefault.jpg beside
                    // the assembly is used when it exists.
                    if (posterimage == null)
                    {
                        String iconname = "moviedefault.jpg";
                        String strExeFilePath = Assembly.GetExecutingAssembly().CodeBase;
                        UriBuilder uri = new UriBuilder(strExeFilePath);
                        string strPath = Uri.UnescapeDataString(uri.Path);
                        string trailerLocation = new FileInfo(strPath).DirectoryName;
                        String FullPath = System.IO.Path.Combine(trailerLocation, iconname);
                        if (File.Exists(FullPath))
                        {
                            posterimage = Image.FromFile(FullPath);
                        }
                    }
                }
                catch { };

                ma.posterImage = posterimage;
                ma.fanartImage = fanartimage;
                ma.discImage = discImage;
                ma.logoImage = null;

            }
            catch{}
            // If anything threw before the assignments above, the empty MediaArtwork created at
            // the start is returned.
            return ma;

        }






        /// <summary>
        /// Turns a Kodi image path into an Image by one of three routes. A path containing special:
        /// (any case) is downloaded from Kodi's web server. Any other non-blank path comes through
        /// the RPC client and is fitted to the requested size. A blank path yields a bundled image.
        /// imageLocation must not be null, because ToUpper is called on it first.
        /// </summary>
        private Image xbmcImageHelper(string imageLocation, int scaleWidth, int scaleHeight)
        {
            Console.WriteLine("KODI IMAGE: " + imageLocation);
            Image image = null;
            if (imageLocation.ToUpper().Contains("SPECIAL:"))
            {
                // The request goes to ArtworkUri with the configured Kodi credentials, and the
                // downloaded image is not resized.
                WebRequest request = WebRequest.Create(ArtworkUri(imageLocation));
                request.Credentials = new NetworkCredential(ConnectionSettings.xbmcusername, ConnectionSettings.xbmcpassword);

                try
                {
                    WebResponse images = request.GetResponse();
                    Stream stream = images.GetResponseStream();
                    if (stream != null)
                    {
                        image = new Bitmap(stream);
                        stream.Close();
                        stream.Dispose();
                    }
                }
                catch (WebException)
                {
                    // A WebException, such as a rejected login or a missing file, returns null.
                    // For the poster, getNowPlayingArtwork then substitutes its default.
                    return null;
                }
            }
            else if (!String.IsNullOrWhiteSpace(imageLocation))
            {
                // Non-special paths are fetched as a stream through the RPC client and letterboxed
                // to the requested size by FixedSize.
                Stream stream = xbmcRPCclient.GetImageStream(imageLocation).Result;
                image = new Bitmap(stream);
                stream.Close();
                image = FixedSize(image, scaleWidth, scaleHeight);
                
            }
            else
            {
                // With no artwork path, the items in playlist id 1 are scanned. If any label
                // contains cinemavision in any case, moviecinemavision.png is chosen, otherwise
                // moviedefaultkodi.png, both loaded from the assembly's folder if present.
                bool isCV = false;
                try
                {
                    XBMCRPC.List.Fields.All fields = new XBMCRPC.List.Fields.All();
                    fields.Add(XBMCRPC.List.Fields.AllItem.comment);
                    fields.Add(XBMCRPC.List.Fields.AllItem.originaltitle);
                    fields.Add(XBMCRPC.List.Fields.AllItem.showtitle);

                    XBMCRPC.Methods.Playlist.GetItemsResponse response = xbmcRPCclient.Playlist.GetItems(1,null,null,null).Result;
                    foreach (XBMCRPC.List.Item.All item in response.items)
                    {
                        if (!String.IsNullOrWhiteSpace(item.label) && item.label.ToLower().Contains("cinemavision"))
                        {
                            isCV = true;
                        }
                    }
                }
                catch
                {

                }
                try
                {
                    String iconname = "moviedefaultkodi.png";
                    if (isCV)
                    {
                    	iconname = "moviecinemavision.png";
                    }
                    String strExeFilePath = Assembly.GetExecutingAssembly().CodeBase;
                    UriBuilder uri = new UriBuilder(strExeFilePath);
                    string strPath = Uri.UnescapeDataString(uri.Path);
                    string trailerLocation = new FileInfo(strPath).DirectoryName;
                    String FullPath = System.IO.Path.Combine(trailerLocation, iconname);
                    if (File.Exists(FullPath))
                    {
                        image = Image.FromFile(FullPath);
                    }

                }

                catch { };
           
            }
            return image;
        }







        /// <summary>
        /// Fetches the thumbnail of the first active player's item directly. With no active player,
        /// aps[0] throws and the method returns null. If the item is not a Media.Details.Base, the
        /// as cast gives null and the thumbnail access throws into the same catch.
        /// </summary>
        public Image getNowPlayingPoster2()
        {
            Image image = null;
            try
            {
                if (xbmcRPCclient != null)
                {
                    XBMCRPC.Methods.Player.GetActivePlayersResponse[] aps = xbmcRPCclient.Player.GetActivePlayers().Result;
                    int id = aps[0].playerid;

                    XBMCRPC.List.Fields.All fields = new XBMCRPC.List.Fields.All();
                    fields.Add(XBMCRPC.List.Fields.AllItem.thumbnail);

                    XBMCRPC.Methods.Player.GetItemResponse item = xbmcRPCclient.Player.GetItem(id, fields).Result;
                    var res = item.item as XBMCRPC.Media.Details.Base;
                    if (res.thumbnail.ToUpper().Contains("SPECIAL:"))
                    {
                        WebRequest request = WebRequest.Create(ArtworkUri(res.thumbnail));
                        request.Credentials = new NetworkCredential(ConnectionSettings.xbmcusername, ConnectionSettings.xbmcpassword);

                        try
                        {
                            WebResponse images = request.GetResponse();
                            Stream stream = images.GetResponseStream();
                            if (stream != null)
                            {
                                image = new Bitmap(stream);
                                stream.Close();
                                stream.Dispose();
                            }
                        }
                        catch (WebException)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        Stream stream = xbmcRPCclient.GetImageStream(res.thumbnail).Result;
                        image = new Bitmap(stream);
                        stream.Close();
                        // Only the RPC route is resized to 1000 by 1500, matching the poster size
                        // used in getNowPlayingArtwork.
                        image = FixedSize(image, 1000,1500);
                    }
                }
            }
            catch
            {
                Console.WriteLine("Unable to retrieve Now Playing Thumbnail, using default.");
            }



            return image;
        }


        /// <summary>
        /// Scales an image to fit inside Width by Height with its aspect ratio kept, centered on a
        /// black canvas. For example, 2000×1000 into 1000×1500 gives scales of 0.5 wide and 1.5
        /// high. The smaller, 0.5, is used, so the image becomes 1000×500 placed at y = 500.
        /// </summary>
        public static Image FixedSize(Image imgPhoto, int Width, int Height)
        {
            int sourceWidth = imgPhoto.Width;
            int sourceHeight = imgPhoto.Height;
            int sourceX = 0;
            int sourceY = 0;
            int destX = 0;
            int destY = 0;

            float nPercent = 0;
            float nPercentW = 0;
            float nPercentH = 0;

            nPercentW = ((float)Width / (float)sourceWidth);
            nPercentH = ((float)Height / (float)sourceHeight);

            // The smaller of the two scales is used so the whole source fits. The leftover space
            // on the other axis is split evenly to center the image.
            if (nPercentH < nPercentW)
            {
                nPercent = nPercentH;
                destX = System.Convert.ToInt16((Width -
                              (sourceWidth * nPercent)) / 2);
            }
            else
            {
                nPercent = nPercentW;
                destY = System.Convert.ToInt16((Height -
                              (sourceHeight * nPercent)) / 2);
            }

            int destWidth = (int)(sourceWidth * nPercent);
            int destHeight = (int)(sourceHeight * nPercent);

            // The canvas is always exactly Width by Height. The 24bpp format has no alpha channel,
            // so transparent source pixels end up over the black fill.
            Bitmap bmPhoto = new Bitmap(Width, Height,
                          System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            bmPhoto.SetResolution(imgPhoto.HorizontalResolution,
                         imgPhoto.VerticalResolution);

            Graphics grPhoto = Graphics.FromImage(bmPhoto);
            grPhoto.Clear(Color.Black);
            grPhoto.InterpolationMode =
                    System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            grPhoto.DrawImage(imgPhoto,
                new Rectangle(destX, destY, destWidth, destHeight),
                new Rectangle(sourceX, sourceY, sourceWidth, sourceHeight),
                GraphicsUnit.Pixel);

            grPhoto.Dispose();
            return bmPhoto;
        }

        /// <summary>
        /// Joins the current server address and HTTP port with Kodi's vfs path and the thumbnail
        /// text as given. Because it reads the static ConnectionSettings, it follows the most
        /// recently loaded settings.
        /// </summary>
        private static Uri ArtworkUri(string thumbnail)
        {
            return new Uri(String.Format("http://{0}:{1}/vfs/{2}", ConnectionSettings.ServerAddress, ConnectionSettings.httpPort, thumbnail));
        }        


        /// <summary>
        /// Logs a message and always returns true. Actual player state comes from
        /// getPlaybackStatus.
        /// </summary>
        public bool isMediaPlaying()
        {
            Console.WriteLine("Method not implmented: xbmcMediaInterface:isMediaPlaying()");
            return true;
        }

        /// <summary>
        /// Returns the uselibrary setting that getPosterLibrary checks.
        /// </summary>
        public bool getlistfromlibrary()
        {
            return getposterlistfromlibrary;
        }

        /// <summary>
        /// Lower values mean higher priority, according to the setting's description. The value is
        /// 0 until loadSettings runs.
        /// </summary>
        public int getPriority()
        {
            return priority;
        }

        /// <summary>
        /// Builds a temporary client and connection from candidate settings without touching
        /// ConnectionSettings. Settings that are absent keep their type defaults, so a missing
        /// address stays null and makes IPAddress.Parse throw, as does a host name. That failure is
        /// reported as not connected. On success, the result arrives through
        /// testxbmcNetworking_xbmcConnectionStatusChanged after ClientConnect.
        /// </summary>
        async void testconnectionasync(MediaPlayerSettings settings)
        {
            xbmcConnectionSettings tcp = new xbmcConnectionSettings();

            try
            {
                foreach (MediaPlayerSetting ss in settings.settingsList)
                {
                    switch (ss.settingName)
                    {
                        case "serveraddress":
                            tcp.ServerAddress = ss.settingData;
                            break;
                        case "httpport":
                            // A non-numeric port throws here; the catch below logs it and reports
                            // a failed test.
                            tcp.httpPort =  Convert.ToInt32(ss.settingData);
                            break;
                        case "jsonport":
                            tcp.jsonPort = Convert.ToInt32(ss.settingData);
                            break;
                        case "username":
                            tcp.xbmcusername = ss.settingData;
                            break;
                        case "password":
                            tcp.xbmcpassword = ss.settingData;
                            break;
                   }
                }
                XBMCRPC.Client client112 = new XBMCRPC.Client(tcp.ServerAddress, tcp.httpPort, tcp.xbmcusername, tcp.xbmcpassword);
                client112.logtoconsole = true;
                client112.logtofile = true;
                
                System.Net.IPAddress gwaddr = System.Net.IPAddress.Parse(tcp.ServerAddress);

                XbmcNetworking testNetworking = new XbmcNetworking(gwaddr, tcp.httpPort, tcp.jsonPort, tcp.xbmcusername, tcp.xbmcpassword);
                
                testNetworking.xbmcConnectionStatusChanged += testxbmcNetworking_xbmcConnectionStatusChanged;
                // Only the JSON port is used to open the test connection.
                testNetworking.ClientConnect(gwaddr, tcp.jsonPort);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error testing connection " + ex.Message);
                // A fresh args object with an empty host description reports the failure, matching
                // what the status handler would send for no connection.
                connectionStatusEventArgs failed = new connectionStatusEventArgs();
                failed.isConnected = false;
                failed.connectedHostProperties = "";
                OnTestMediaPlayerConnectionStatusChanged(failed);
            }
        }




        /// <summary>
        /// Always returns false with an empty message. Callers learn the real result from
        /// testMediaPlayerConnectionStatusChanged.
        /// </summary>
        public PluginTestResult testConnection(MediaPlayerSettings settings)
        {
            testconnectionasync(settings);

                return new PluginTestResult(false, "");
        }

        /// <summary>
        /// Judges the test connection as connected from a non-empty host description, not from the
        /// incoming isConnected flag. It raises a fresh args object, so the test result carries no
        /// pluginID or icon.
        /// </summary>
        void testxbmcNetworking_xbmcConnectionStatusChanged(object sender, EventArgs e)
        {
            try
            {
                connectionStatusEventArgs connected = new connectionStatusEventArgs(); 
                Console.WriteLine("Connection Status has changed: " + ((connectionStatusEventArgs)e).connectedHostProperties + " : " + ((connectionStatusEventArgs)e).isConnected);
                connected.isConnected = ((connectionStatusEventArgs)e).connectedHostProperties.Length > 0;

                connected.connectedHostProperties = ((connectionStatusEventArgs)e).connectedHostProperties;
                OnTestMediaPlayerConnectionStatusChanged(connected);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error showing connection status " + ex.Message);
            }
        }

        public event EventHandler LibraryUpdated;
    }
}
