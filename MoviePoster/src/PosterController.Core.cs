/*
 * Starts the poster program and keeps the state its other parts share. The constructor sets the
 * program's folders, registers the chosen transition effects, builds one view per display
 * configuration, loads the media-player plug-ins and puts up a tray icon. Plug-in events flow back
 * through the status dictionary into xbmcConnectionStatusChanged, and playback start can start the
 * time-update thread. The poster rotation is held in stacks that the refill methods below replace
 * or push onto, and the rotation logic pops from them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using MediaPlayerInterface;
using MoviePosterCommon;
using PosterUtilities;
using Registration;
using TransitionEffects;
using IMediaPlayerInterface = MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface;
using Timer = System.Timers.Timer;

namespace MoviePoster
{
    public partial class PosterController
    {
        /// <summary>
        /// Must be set before a controller is constructed, because the error handlers in the
        /// constructor and loadPlugins write to it.
        /// </summary>
        public static Log.LogWriter LogWriter;
        /// <summary>
        /// Shared by every command sent through sendUSBCommand.
        /// </summary>
        public static UsbHid.UsbHidDevice Device = new UsbHid.UsbHidDevice(5824, 1158);
        public static int posterWidth, posterHeight, fanartWidth, fanartHeight, mplayertimeout;
        public static string versionsuffix, mPlayerLocation, mPlayer2Location;
        private static int minMovieCount;
        private static bool logtofile, logtoconsole;
        private static TransitionEffect[][] transitionEffects, transitionEffectsSingle;

        public event EventHandler gettingNewPosters;
        public event EventHandler newPostersReady;
        public event EventHandler xbmcConnectionStatusChanged;
        public event EventHandler showTheaterInfo;

        public List<displayGroup> DisplayGroups = new List<displayGroup>();
        public List<IMediaPlayerInterface> loadedPlugins = new List<IMediaPlayerInterface>();
        private List<IMediaPlayerInterface> activePlugins = new List<IMediaPlayerInterface>();
        public Dictionary<string, connectionStatusEventArgs> pluginstatus = new Dictionary<string, connectionStatusEventArgs>();
        public FixedSizedQueue<statusMessage> statusMessages = new FixedSizedQueue<statusMessage>(10);
        public ProductLicense license;
        public Stack<posterListObject> cachedMovies, ViewedPosters, NotViewedPosters;
        private Stack<string> viewedUserPosters, notViewedUserPosters;

        private System.Windows.Forms.NotifyIcon ni;
        private Timer runTimer, playerTimeTimer;
        private Timer usbrefresh = new Timer(), clocktimer = new Timer(), webserverwatchdog = new Timer();
        private HttpParser http;
        private Thread webserverThread, downloadThread, autoPlayTrailerThread, createMovieListThread, createMovieCacheThread, cacheOnlinePostersPostersThread, updateTimeThread;
        private ThreadStart webserv;
        private Queue<PosterDisplayObject> downloadQueue;
        private bool webserverstarted, processIR, isrunning, usbConnected, cachedListDownloading, newPosterListDownloaded, refreshinprogress, purgeinprogress, tempPause;
        private TriviaList trivia;
        private WatTmdb.V3.Tmdb tmdb;
        private customList blackListedMovies, custom;
        private playerProgress currentPlayerProgress;
        private PosterDisplayObject display;
        private string currentPosterImdb, previewUrl, currentlyplaying;
        private PosterDisplayHeader posterStatus;
        /// <summary>
        /// Volume starts at 100 until a setting or command changes it.
        /// </summary>
        private int volume = 100, downloadsInProgress, movieindex, postersSinceTrailer, postersSinceUserPoster, postersSinceTrivia, postersSinceShowtimes, displaygroupindex, viewcount;
        private displayGroup nextgrp;
        private List<ShowtimeBox.ShowTimeObject> showTimeObjectList;
        private List<ShowtimeBox.showtimeinstance> showTimeinstanceList;

        public PosterController()
        {
            // The location setters must run before the createMyDocs calls below, because those
            // calls take the folders the setters have just filled in.
            locations.setSystemLocations();
            locations.setCacheLocations();
            locations.setThemeLocation();
            locations.setWebTempLocations();
            locations.setPluginSettingLocations();
            locations.setUserPosterBannerLocations();
            locations.setNetworkSourceListLocations();
            createMyDocsSystem(locations.systemLocation);
            createMyDocsCache(locations.cacheRootLocation);
            createMyDocsThemes(locations.themeLocation);

            // The settings hold the names of the chosen effects.
            Transitions.list.AddRange(transitionEffects.SelectMany(g => g));
            // Only effects whose Name exactly matches a saved name become active. With the default
            // setting, which holds just Fade, only the effect named Fade is active.
            Transitions.active.AddRange(Transitions.list.Where(t => Properties.Settings.Default.Transistions.Contains(t.Name)));

            foreach (displayConfig d in nfo_tools.getDisplayConfig(-1))
            {
                // A display that fails to build is logged and skipped, and the remaining displays
                // are still created.
                try
                {
                    initView(d);
                }
                catch (Exception e)
                {
                    LogWriter.WriteLine("Unable to create display " + d.displayid + ": " + e.Message);
                }
            }
            // Loaded after the views, so their connection icons get the first status events.
            loadPlugins();

            // The tray icon uses the executable's own icon, and each menu item is wired to its
            // handler before the icon is made visible.
            ni = new System.Windows.Forms.NotifyIcon();
            ni.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location);
            ni.Text = "MoviePoster";
            ni.ContextMenu = new System.Windows.Forms.ContextMenu(new[] {
                new System.Windows.Forms.MenuItem("Settings", OnShowSettings),
                new System.Windows.Forms.MenuItem("Web Remote", OnOpenWebRemote),
                new System.Windows.Forms.MenuItem("Show Displays", OnCentextShow),
                new System.Windows.Forms.MenuItem("Identify Displays", OnCentextIdentify),
                new System.Windows.Forms.MenuItem("Quit", OnCentextQuit) });
            ni.Visible = true;

            // SystemEvents is static, so this subscription holds a reference to the controller
            // until it is removed.
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }

        /// <summary>
        /// Each folder under Plugins beside the exe holds one plug-in and its own copies of what it
        /// needs; a plug-in that fails to load is logged and left out.
        /// </summary>
        private void loadPlugins()
        {
            // Only DLLs one folder below Plugins are scanned. A DLL placed directly in Plugins, or
            // two levels down, is never loaded, and a missing Plugins folder simply leaves no
            // plug-ins.
            string pluginRoot = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Plugins");
            if (!Directory.Exists(pluginRoot))
                return;
            foreach (string dll in Directory.GetDirectories(pluginRoot).SelectMany(d => Directory.GetFiles(d, "*.dll")))
            {
                try
                {
                    // Every concrete type implementing the interface becomes a plug-in, so one DLL
                    // can supply several. If GetTypes or any plug-in call throws, the rest of that
                    // DLL is skipped.
                    foreach (Type t in Assembly.LoadFrom(dll).GetTypes().Where(t => typeof(IMediaPlayerInterface).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface))
                    {
                        IMediaPlayerInterface plugin = (IMediaPlayerInterface)Activator.CreateInstance(t);
                        plugin.setPluginConfigLocation(locations.pluginSettingRootLocation);
                        plugin.loadSettings();
                        // Every plug-in is listed here even when inactive, but only an active one
                        // is initialised, gets event handlers and goes into activePlugins. A
                        // plug-in whose InitInterface throws stays in loadedPlugins yet never
                        // becomes active.
                        loadedPlugins.Add(plugin);
                        if (plugin.isActive())
                        {
                            plugin.InitInterface();
                            // The handlers are attached before startListening, so events raised as
                            // soon as listening begins already have subscribers.
                            plugin.PlaybackStarted += pluginclass_PlaybackStarted;
                            plugin.PlaybackStopped += xbmcNetworking_xbmcPlaybackStopped;
                            plugin.mediaPlayerConnectionStatusChanged += plugin_mediaPlayerConnectionStatusChanged;
                            plugin.startListening();
                            activePlugins.Add(plugin);
                        }
                    }
                }
                catch (Exception e)
                {
                    LogWriter.WriteLine("Unable to load plugin " + dll + ": " + e.Message);
                }
            }
        }

        private void plugin_mediaPlayerConnectionStatusChanged(object sender, EventArgs e)
        {
            connectionStatusEventArgs status = e as connectionStatusEventArgs;
            if (status == null)
                return;
            // The key is the plug-in's pluginID, or the sender's type name when that is null, and
            // a newer status replaces the older one under the same key. Events whose arguments are
            // not connectionStatusEventArgs are ignored.
            pluginstatus[status.pluginID ?? sender.GetType().Name] = status;
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke. The three On... raisers below use
            // the same pattern.
            EventHandler handler = xbmcConnectionStatusChanged;
            if (handler != null)
                handler(this, status);
        }

        private void pluginclass_PlaybackStarted(object sender, EventArgs e)
        {
            // Result blocks until the display update finishes. The thread is started only from the
            // Unstarted state, because a Thread can be started only once and a second Start would
            // throw.
            if (UpdateDasplayFromMediaPlayer().Result && updateTimeThread != null && updateTimeThread.ThreadState == System.Threading.ThreadState.Unstarted)
                updateTimeThread.Start();
        }

        private void updateTimeFromPlugin()
        {
            getTimeTask();
        }

        private void OnGettingNewPosters(EventArgs e)
        {
            EventHandler handler = gettingNewPosters;
            if (handler != null)
                handler(this, e);
        }

        private void OnNewPostersReady(EventArgs e)
        {
            EventHandler handler = newPostersReady;
            if (handler != null)
                handler(this, e);
        }

        private void OnShowTheaterInfo(EventArgs e)
        {
            EventHandler handler = showTheaterInfo;
            if (handler != null)
                handler(this, e);
        }

        public void restartApp()
        {
            // The new instance is launched before quit runs, so for a moment both processes exist.
            Process.Start(Assembly.GetExecutingAssembly().Location);
            quit();
        }

        /// <summary>
        /// Sends one command to the USB board through the shared Device, the 16-bit value
        /// big-endian in the first two payload bytes, as DisplayControl does.
        /// </summary>
        private void sendUSBCommand(byte command, UInt16 value)
        {
            // The high byte goes first, then the low byte. For example, value 300 (0x012C) is sent
            // as bytes 1 and 44.
            Device.SendMessage(new CommandMessage(command, 2, 1, 0, new byte[] { (byte)(value >> 8), (byte)value }));
        }

        /// <summary>
        /// The rotation from the active plug-ins' libraries alone.
        /// </summary>
        private void getNewPostersListFromLibrary()
        {
            List<posterListObject> library = new List<posterListObject>();
            foreach (IMediaPlayerInterface plugin in activePlugins)
            {
                try
                {
                    // A plug-in contributes only when getlistfromlibrary returns true. One that
                    // throws is logged, and the other plug-ins still contribute.
                    if (plugin.getlistfromlibrary())
                        library.AddRange(plugin.getPosterLibrary());
                }
                catch (Exception e)
                {
                    LogWriter.WriteLine("Error getting library from plugin: " + e.Message);
                }
            }
            // Repeats are dropped by posterListObject's Equals, then blacklisted films are removed
            // before shuffling.
            library = library.Distinct().Where(p => !blackListedMovies.contains(p)).ToList();
            nfo_tools.Shuffle(library);
            // The stack replaces NotViewedPosters outright, so anything pushed onto the old one,
            // such as time-travel posters, is discarded. The flag is raised only after the new
            // stack is in place.
            NotViewedPosters = new Stack<posterListObject>(library);
            newPosterListDownloaded = true;
        }

        /// <summary>
        /// Refills the user posters, shuffled, so new files in the folder come into the rotation.
        /// </summary>
        private void addUserPosterToDisplay()
        {
            try
            {
                // If reading or shuffling the folder throws, notViewedUserPosters keeps its
                // previous stack.
                List<string> userposters = nfo_tools.getAllUserPosters();
                nfo_tools.Shuffle(userposters);
                notViewedUserPosters = new Stack<string>(userposters);
            }
            catch (Exception e)
            {
                LogWriter.WriteLine("Error getting user posters: " + e.Message);
            }
        }

        /// <summary>
        /// Puts the cached films released on this day in an earlier year on top of the rotation.
        /// </summary>
        private void addTimeTravelPosterToDisplay()
        {
            try
            {
                foreach (posterListObject pos in nfo_tools.getPosterDisplayListFromCache())
                {
                    DateTime released = nfo_tools.getPosterDisplayObjectFromCache(pos.posterid, false).released;
                    // A film matches only when its month and day equal today's and its year is
                    // earlier, so a release dated today in the current year is skipped. A 29
                    // February release matches only in leap years.
                    if (released.Month == DateTime.Today.Month && released.Day == DateTime.Today.Day && released.Year < DateTime.Today.Year && !blackListedMovies.contains(pos))
                        NotViewedPosters.Push(pos);
                }
            }
            catch (Exception e)
            {
                // An error part-way through ends the scan, but posters already pushed stay in the
                // rotation.
                LogWriter.WriteLine("Error getting time travel posters: " + e.Message);
            }
        }
    }
}
