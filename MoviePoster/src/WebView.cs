/*
 * Acts as a poster display that draws nothing itself: each display action becomes a command string
 * such as UpdatePoster with JSON or SetDim with a percentage, appended to comandList.
 * getCurrentCommandList hands over and clears that queue, so each command is delivered once to
 * whoever reads it. The constructor subscribes to the controller's poster-download and connection
 * events and queues the theater screen. getURL builds the address of this display's web page,
 * which startCast sends to a cast device. Settings such as rotation, layout and the show flags are
 * stored and reported back through getCurrentDisplayConfig.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ChromeCast;
using MediaPlayerInterface;
using Microsoft.WindowsAPICodePack.Shell;
using MoviePosterCommon;
using MPlayer;
using Newtonsoft.Json;
using PosterUtilities;
using ShowtimeBox;
namespace MoviePoster
{
    /// <summary>
    /// The queued commands and casting are the only output. Window, volume and mouse methods of the
    /// interfaces return without doing anything.
    /// </summary>
    class  WebView : IMoviePosterView, IMoviePosterWebView
    {

        /// <summary>
        /// Interval in milliseconds given to headerTimer when it is constructed.
        /// </summary>
        private static int headertimeoutms = 10000;
        public int displayid { get; set; }
        public int monitorid { get; set; }

        
        public bool ShowTrilersOnThisDisplay = true;
        
        public bool ShowTriviaOnThisDisplay = true;
        public bool ShowShowtimesOnThisDisplay = true;
        public bool ShowMotionPostersOnThisDisplay = true;
        public PosterController controller;
        
        /// <summary>
        /// Device name that show uses when autostartcast is set.
        /// </summary>
        public string casttargetname = "";
        /// <summary>
        /// The last poster sent through InvokeDisplayUpdate or showTheaterInfo, returned by
        /// getCurrentPoster.
        /// </summary>
        public PosterDisplayObject currentPoster;
        public bool autostartcast = false;
        public displayFunction function = displayFunction.NORMAL;
        Thread updateUIThread;
        string previewUrl;
        private bool onlyshowonmonitor { get; set; }
        /// <summary>
        /// Pending command strings, kept in the order they were queued. showTheaterInfo clears the
        /// list and getCurrentCommandList drains it.
        /// </summary>
        private List<string> comandList = new List<string>();

        private double xpos{ get; set; }
        private double ypos { get; set; }
        private double height { get; set; }
        private double width { get; set; }
        private int rotation { get; set; }
        
        private bool startMaximized { get; set; }
        private System.Timers.Timer headerTimer = new System.Timers.Timer(headertimeoutms);
        private bool allowmousehide = true;
        public string registrationtext = "";

        private string motionPosterPath = "";
        private bool mplayerInitialized = false;
        private displayLayout layout= displayLayout.webportrait;
        private bool theaterHeaderOn = false;
        private BitmapImage currentThumbnail = new BitmapImage();
        private BitmapImage oldThumbnail = new BitmapImage();
        private List<BitmapImage> imageList = new List<BitmapImage>();
        private BitmapImage currentHeader = new BitmapImage();
        private BitmapImage oldHeader = new BitmapImage();
        private BitmapImage theaterHeader = new BitmapImage();
        private PosterDisplayHeader headerStatus = PosterDisplayHeader.MOVIELIST;
        private bool isUpdated;
        private int ShowtimeCount = 0;
        
        private int audioDevice { get; set; }
        private int imageIndex = 0;
        /// <summary>
        /// Records whether a dimming command was the last one queued, so InvokeDisplayUpdate sends
        /// SetDim only when the state changes.
        /// </summary>
        private bool dimmed = false;
        private string friendlyname = "";
        private string currentlyPlayingFile;
        /// <summary>
        /// The registration command is queued first, but showTheaterInfo clears the list, so after
        /// construction the queue holds only the theater poster command. From the subscriptions on,
        /// download and connection changes reported by the controller are queued as commands.
        /// </summary>
        public WebView(PosterController con)
        {
            comandList = new List<string>();
            ShowtimeCount = 0;
            rotation = 0;
            startMaximized = true;
            ShowTrilersOnThisDisplay = true;
            onlyshowonmonitor = true;
            currentThumbnail.CacheOption = BitmapCacheOption.None;
            oldThumbnail.CacheOption = BitmapCacheOption.None;
            currentHeader.CacheOption = BitmapCacheOption.None;
            oldHeader.CacheOption = BitmapCacheOption.None;
            PosterController.LogWriter.WriteLine("Init Web Portrait Layout");
            isUpdated = false;
            this.updateRegistrationStatus("");
            theaterHeaderOn = false;
            theaterHeader = ImageGetter.getHeaderImage(PosterDisplayHeader.THEATERLOGO);
            controller = con;
            controller.gettingNewPosters += controller_gettingNewPosters;
            controller.newPostersReady += controller_newPostersReady;
            controller.xbmcConnectionStatusChanged += controller_xbmcConnectionStatusChanged;
            showTheaterInfo();
            isUpdated = true;
            PosterController.LogWriter.WriteLine("WebView ready");
           

        }

        private void controller_xbmcConnectionStatusChanged(object sender, EventArgs e)
        {
            // The cast assumes the controller raises this event with connectionStatusEventArgs;
            // any other EventArgs type makes it throw.
            updateConnectionStatus((MediaPlayerInterface.connectionStatusEventArgs)e);
        }

        private void updateConnectionStatus(MediaPlayerInterface.connectionStatusEventArgs e)
        {
            // Serializes the whole event args object, so its public properties become the JSON
            // fields passed to UpdateConnectionStatusJSON.
            string datafield = JsonConvert.SerializeObject(e);

            comandList.Add("UpdateConnectionStatusJSON(" + datafield + " )");
        }

        /// <summary>
        /// Pairs with controller_gettingNewPosters. Fetching queues updateDownloadStatus(True) and
        /// ready queues updateDownloadStatus(False), because bool.ToString writes the values
        /// capitalized.
        /// </summary>
        private void controller_newPostersReady(object sender, EventArgs e)
        {
            this.updateDownloadStatus(false);
        }

        private void controller_gettingNewPosters(object sender, EventArgs e)
        {
            this.updateDownloadStatus(true);
        }

        /// <summary>
        /// Reports true at once, since commands are only queued here and never drawn.
        /// </summary>
        public bool isUpdateComplete()
        {
            return true;
        }
        public void updatePlayerStatus()
        {
        }
        /// <summary>
        /// Resets the display to the theater screen. Pending commands are dropped so the theater
        /// poster is the only command queued, and currentPoster becomes the theater object.
        /// </summary>
        public void showTheaterInfo()
        {
            PosterDisplayObject pdo = new PosterDisplayObject();
            pdo.header = PosterDisplayHeader.THEATERLOGO;
            pdo.tagline = Properties.Settings.Default.TheaterInfoTagline;
            if (comandList.Count > 0) { comandList.Clear(); }
            currentPoster = pdo;
            PosterJSON p = new PosterJSON(pdo,true);
            // Poster and background both point at the same theater image path.
            p.poster = getTheaterLogoLocation();
            p.background = getTheaterLogoLocation();
            string datafield = JsonConvert.SerializeObject(p);
            Console.WriteLine(datafield);

            comandList.Add("UpdatePoster(" + datafield+ ")");
        }
        /// <summary>
        /// Returns the web path of the theater image. The built-in theme image is used when
        /// userPosterFile is empty, shorter than five characters, or names a missing file.
        /// Otherwise the file is copied once into locations.weblocation, named from
        /// nfo_tools.CalculateMD5Hash of the setting, and an existing copy is reused. On an
        /// exception the method logs and returns whatever path was assigned so far, which is an
        /// empty string if none was.
        /// </summary>
        public string getTheaterLogoLocation()
        {
            string theaterlogopath = "";
            try
            {
                if (String.IsNullOrEmpty(Properties.Settings.Default.userPosterFile) || Properties.Settings.Default.userPosterFile.Length < 5 || !File.Exists(Properties.Settings.Default.userPosterFile))
                {
                    theaterlogopath = @"theme/Theater/Home.jpg";
                }
                else
                {
                    var filename = nfo_tools.CalculateMD5Hash(Properties.Settings.Default.userPosterFile);
                    theaterlogopath = @"/temp/" + filename + "." + Path.GetExtension(Properties.Settings.Default.userPosterFile);
                    string nf = Path.Combine(locations.weblocation, filename + "." + Path.GetExtension(Properties.Settings.Default.userPosterFile));
                    if (!File.Exists(nf))
                    {
                        File.Copy(Properties.Settings.Default.userPosterFile, nf);

                    }
                }
            }
            catch (Exception w)
            {
                PosterController.LogWriter.WriteLine("Error getting Theater Logo image location: " + w.Message);
            }
            return theaterlogopath;
        }
        /// <summary>
        /// Both trailer methods queue nothing while ShowTrilersOnThisDisplay is false.
        /// </summary>
        public void showTrailerForCurrent()
        {
            if (ShowTrilersOnThisDisplay)
            {
                comandList.Add("ShowTrailerForCurrent()");
            }
        }
        public void showTrailer(string trailerUrl)
        {
            if (ShowTrilersOnThisDisplay)
            {
                comandList.Add("ShowTrailer(" + trailerUrl + ")");
            }
        }
        public void pausePosters()
        {
            return;
        }
        public void unPausePosters()
        {
            return;
        }
        /// <summary>
        /// Booleans go through bool.ToString, so true becomes updateLoadingStatus(True).
        /// </summary>
        public void updateLoadingStatus(bool isLoading)
        {
            comandList.Add("updateLoadingStatus(" + isLoading + ")");
        }
        public void updateDownloadStatus(bool isLoading)
        {
            comandList.Add("updateDownloadStatus(" + isLoading + ")");
        }
        /// <summary>
        /// Keeps the text in registrationtext as well as queuing it.
        /// </summary>
        public void updateRegistrationStatus(String RegistrationText)
        {
            registrationtext = RegistrationText;
            comandList.Add("UpdateRegistrationStatus(" + RegistrationText + ")");
        }
        public void updateStatusMessage(String MessageText)
        {
            comandList.Add("UpdateStatusMessage(" + MessageText + ")");
        }
        public void updateTimeDelegate(double progress, string startTime, string finishTime, bool show)
        {

            // Packs the progress value and the start and finish times into TimeJSON, and the JSON
            // is also written to the console.
            string datafield = JsonConvert.SerializeObject(new TimeJSON(progress,startTime,finishTime,show));
            Console.WriteLine(datafield);
            comandList.Add("UpdateTime(" + datafield + ")");
           

        }

        /// <summary>
        /// Queues the commands for a new poster in this order: clearShowTimes, SetRotation with the
        /// stored rotation, UpdatePoster, then ShowMotionPoster when a motion poster applies, and
        /// last any dim change. An exception is logged, and any commands already queued stay in the
        /// list.
        /// </summary>
        public void InvokeDisplayUpdate(PosterDisplayObject poster, string name)
        { 
            try
            {
                currentPoster = poster;
                PosterJSON pj = new PosterJSON(poster,true);
                // A logo string of one to three characters is replaced by the poster path. A null
                // logo is left as it is.
                if (poster.logo != null && poster.logo.Length < 4) //blank for some reason, use the poster for the logo.
                { pj.logo = pj.poster;  }
                // When this display allows motion posters and the poster has a motion path longer
                // than three characters, the still poster and background become transparent.png.
                // That same JSON is then passed to both UpdatePoster and ShowMotionPoster.
                if (ShowMotionPostersOnThisDisplay && pj.ShowMotionPoster && pj.motionPosterPath != null && pj.motionPosterPath.Length > 3)
                {
                    pj.poster = "transparent.png";
                    pj.background = "transparent.png";
                }
                   
                string JSONdata = JsonConvert.SerializeObject(pj);


                clearShowTimes();
                comandList.Add("SetRotation(" + rotation + ")");
                comandList.Add("UpdatePoster(" + JSONdata + ")");
                if (ShowMotionPostersOnThisDisplay && pj.ShowMotionPoster && pj.motionPosterPath != null && pj.motionPosterPath.Length > 3)
                {
                    
                    comandList.Add("ShowMotionPoster("+JSONdata+")");
                }
                    //Dim the screen when in the movie player.
                if (poster.header == PosterDisplayHeader.NOWPLAYING && Properties.Settings.Default.dimForNowPlaying) 
                {
                    if (!dimmed)
                    {
                        dimmed = true;
                        comandList.Add("SetDim(" + Properties.Settings.Default.fadePercent + ")");
                    }
                }
                else
                {
                    if (dimmed)
                    {
                        comandList.Add("SetDim(0)");
                        dimmed = false;
                    }
                }
            }
            catch (Exception g)
            {
                PosterController.LogWriter.WriteLine("Error in Invoke Web Display Update: " + g.Message);
            }

        }
        public void setVolume(int vol)
        {
            return;
        }
        public void setMute(bool muted)
        {
            return;
        }
        public void minimize()
        {
            return;
        }

        public string current()
        {
            return "";
        }
        public void showUpdateMessage(Registration.UpdateInfo info)
        {
            // Version and release notes are joined with a space into a single argument.
            comandList.Add("ShowUpdateMessage(" + info.Version + " " + info.releaseNotes + ")");
        }
        public void showRegistrationWindow()
        {
            return;
        }
        public void showSettingsWindow()
        {
            return;
        }
        public void showMessageBox(string message)
        {
            comandList.Add("ShowMessageBox(" + message + ")");
        }
        public void addShowtime(ShowTimeObject showtime)
        {
        }
        /// <summary>
        /// Called by InvokeDisplayUpdate before every poster, so each poster change also queues a
        /// clear of the showtimes.
        /// </summary>
        public void clearShowTimes()
        {
                comandList.Add("clearShowTimes()");//show time span
               
                
           


        }
        /// <summary>
        /// Sends all showtimes as one ShowTimeListJSON. When there are more than three, the list is
        /// appended a second time in the same order, so four showtimes give eight entries while
        /// three give three. ShowtimeCount keeps the number passed in.
        /// </summary>
        public void displayShowTimes(List<ShowTimeObject> showtimelist)
        {
            List<ShowTimeJSON> showtimelistjson = new List<ShowTimeJSON>();
            ShowtimeCount = 0;
            string datafield;
            foreach(ShowTimeObject showtime in showtimelist)
            {
                addShowtime(showtime);
                showtimelistjson.Add(new ShowTimeJSON(showtime));
                ShowtimeCount++;
            }
            if (ShowtimeCount > 3)
            {
                foreach (ShowTimeObject showtime in showtimelist)
                {
                    showtimelistjson.Add(new ShowTimeJSON(showtime));
                    addShowtime(showtime);
                }
            }
            datafield = JsonConvert.SerializeObject(new ShowTimeListJSON(showtimelistjson));
            comandList.Add("displayShowTimes(" + datafield + ")");




        }
        /// <summary>
        /// This and the other show toggles store the flag and return the new value.
        /// </summary>
        public bool showTrailersOnThisDisplay(bool show)
        {
            ShowTrilersOnThisDisplay = show;
            return ShowTrilersOnThisDisplay;
        }
        public bool showMotionPostersOnThisDisplay(bool show)
        {
            ShowMotionPostersOnThisDisplay = show;
            return show;
        }
        /// <summary>
        /// Queues Show() and, when autostartcast is set, also starts casting to casttargetname.
        /// </summary>
        public void show()
        {
            comandList.Add("Show()");
            if (autostartcast)
            {
                startCast(casttargetname);
            }
        }
        /// <summary>
        /// Position and size are only stored; getCurrentDisplayConfig reports fixed values for
        /// them.
        /// </summary>
        public void setxpos(double xpos)
        {
            this.xpos = xpos;
        }
        public void setypos(double ypos)
        {
            this.ypos = ypos;
        }
        public void setWidth(double width)
        {
            this.width = width;
        }
        public void setHeight(double height)
        {
            this.height = height;
        }
        public void setDisplayID(int displayid,string friendlyname)
        {
            this.friendlyname = friendlyname;
            this.displayid = displayid;
        }
        public void setMonitorID(int monitorid)
        {
            this.monitorid = monitorid;
        }
        public void setOnlyShowOnMonitor(bool onlyShowOnMonitor)
        {
            this.onlyshowonmonitor = onlyShowOnMonitor;
        }
        public void setStartmaximized(bool startmaximized)
        {
            this.startMaximized = startmaximized;
        }
        /// <summary>
        /// Queues SetRotation at once and keeps the value, which InvokeDisplayUpdate resends with
        /// every poster.
        /// </summary>
        public void setRotation(int rotation)
        {
            this.rotation = rotation;
            comandList.Add("SetRotation(" + rotation + ")");
        }
        public void setAudioDevice(int audiodevice)
        {
            audioDevice = audiodevice;
        }
        /// <summary>
        /// Draws displayid in large white text on a 600 by 850 bitmap. The bitmap is shown through
        /// InvokeDisplayUpdate as a theater-logo poster whose tagline holds the id and friendly
        /// name. Dispatcher.CurrentDispatcher belongs to the calling thread, so Invoke runs the
        /// work synchronously on that thread. Errors go to the console.
        /// </summary>
        public void identifyDisplay()
        {
            
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
            {
                try
                {


                    Bitmap b = new Bitmap(600, 850);
                    RectangleF rectf = new RectangleF(0, 0, 600, 850);
                    Graphics g = Graphics.FromImage(b);
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;


                    g.DrawString(displayid.ToString(), new Font("Thaoma", 500), System.Drawing.Brushes.White, rectf);
                    g.Flush();
                    g.Dispose();
                    PosterDisplayObject pdo = new PosterDisplayObject();
                    pdo.title = "DisplayID-" + displayid;
                    pdo.thumbnail = "";
                    pdo.header = PosterDisplayHeader.THEATERLOGO;
                    pdo.imdbid = "0";
                    pdo.tagline = "ID:" + displayid + " | " + this.friendlyname;
                    // The same converted image serves as both poster and fan art.
                    pdo.poster = ImageGetter.GetBitmapFromImage(b);
                    pdo.fanartImage = pdo.poster;
                    InvokeDisplayUpdate(pdo, "identify display thread");
                }
                catch (Exception f)
                {
                    System.Console.WriteLine(f.Message);
                }
            }));
            return;
        }

        public void enableHideMouse(bool allowhide)
        {
            return;
        }
        public void showOnMonitor(int showOnMonitor)
        {
            return;
        }
        public void showWebPage(string url)
        {
            comandList.Add("ShowWebPage(" + url + ")");

        }
        /// <summary>
        /// Height 1920, width 1080 and position 0,0 are fixed here instead of coming from the
        /// setters. Rotation, show flags, ids, layout, function and cast settings come from the
        /// stored fields.
        /// </summary>
        public displayConfig getCurrentDisplayConfig()
        {
            displayConfig cd = new displayConfig();
            cd.layout = this.layout;
            cd.audiodevice = audioDevice;
            cd.height = 1920d;
            cd.width = 1080d;
            cd.xpos = 0d;
            cd.ypos = 0d;
            cd.rotation = rotation;
            cd.startmaximized = startMaximized;
            cd.showtrailers = ShowTrilersOnThisDisplay;
            cd.showmotionposters = ShowMotionPostersOnThisDisplay;
            cd.monitorid = monitorid;
            cd.displayid = displayid;
            cd.onlyShowOnMonitor = onlyshowonmonitor;
            cd.layout = layout;
            cd.showtrivia = ShowTriviaOnThisDisplay;
            cd.showshowtimes = ShowShowtimesOnThisDisplay;
            cd.function = this.function;
            cd.castdevicename = this.casttargetname;
            cd.autostartcast = this.autostartcast;
            return cd;
        }

        public PosterDisplayObject getCurrentPoster()
        {
            return this.currentPoster;
        }

        public string getURL()
        {
            var allIpAddresses = Dns.GetHostAddresses(Dns.GetHostName());
            string ipaddress= System.Net.Dns.GetHostName();
            if (allIpAddresses.Count() > 0)
            {
                foreach (var address in allIpAddresses)
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        ipaddress = address.ToString();
                    }
                }
            }
            string url = "";
            url = "http://"+ipaddress+":"+Properties.Settings.Default.remotePort+"/webview.html?displayid("+this.displayid+")";

            return url;
        }

        /// <summary>
        /// Copies the queue and then clears it, so each command is returned once and the next call
        /// returns only commands queued after this one. The copy is returned even if the first
        /// clear throws.
        /// </summary>
        public List<string> getCurrentCommandList()
        {
            List<string> returnList = new List<string>(comandList);
            try
            {

                comandList.Clear();

            }
            catch (Exception g)
            {
                PosterController.LogWriter.WriteLine("Failed to clear webview command list: " + g.Message);
                comandList.Clear();
            }
            return returnList;

        }

        public void setLayout(displayLayout layout)
        {
            this.layout = layout;
        }

        public bool showTriviaOnThisDisplay(bool show)
        {
            this.ShowTriviaOnThisDisplay = show;
            return ShowTriviaOnThisDisplay;
        }

        public bool showShowtimesOnThisDisplay(bool show)
        {
            ShowShowtimesOnThisDisplay = show;
            return ShowShowtimesOnThisDisplay;
        }

        public void setDisplayFunction(displayFunction function)
        {
            this.function = function;
        }

        public void showStatusMessage(string message)
        {
            updateStatusMessage(message);
        }

        /// <summary>
        /// The device currently casting, or null. startCast replaces it and stopCast stops and
        /// clears it.
        /// </summary>
        private CastDevice castDevice;

        /// <summary>
        /// Does nothing when no cast is active.
        /// </summary>
        public async void stopCast()
        {
            if (castDevice != null)
            {
                castDevice.Stop();
                castDevice = null;
            }
            return;
        }

        /// <summary>
        /// Hands this display's web page (getURL) to the cast device of that name, if one is found.
        /// </summary>
        public async void startCast(string castdevicename)
        {
            // Takes the first discovered device whose name equals castdevicename exactly; the ==
            // comparison is case-sensitive.
            castDevice = CastDevices.Find().FirstOrDefault(d => d.Name == castdevicename);
            if (castDevice == null)
            {
                PosterController.LogWriter.WriteLine("Cast device not found: " + castdevicename);
                return;
            }
            castDevice.Show(getURL());
            return;
        }
        public void setAutoStartCast(bool autostart)
        {
            this.autostartcast = autostart;
        }
        public void setCastTarget(string castTarget)
        {
            this.casttargetname = castTarget;
        }

        /// <summary>
        /// Queues SetDim with the given percentage directly, without updating the dimmed flag that
        /// InvokeDisplayUpdate keeps.
        /// </summary>
        public void setDisplayDim(decimal dimPercentage, Int32? dimDuration)
        {
            comandList.Add("SetDim(" + dimPercentage + ")");
            
        }
    }
}
