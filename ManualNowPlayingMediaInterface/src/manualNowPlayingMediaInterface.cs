/*
 * Simulates a media player: a caller starts a run with an id and a length in seconds, and a
 * one-second timer counts secsRemaining down to zero. Playback counts as playing exactly while
 * secsRemaining is above zero, and getPlaybackStatus, isMediaPlaying, the polling listen thread
 * and getPlayerProgress all read that shared counter. The listen thread turns changes in it into
 * PlaybackStarted and PlaybackStopped events, and getPlayerProgress derives a percentage and start
 * and finish times from durationSecs and secsRemaining. setPluginConfigLocation must run before
 * loadSettings, because it sets the folder loadSettings reads and writes the default config.xml
 * there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MediaPlayerInterface;
using System.Net;
using System.Drawing;
using System.Drawing.Drawing2D;
using MediaPlayerInterface.MediaPlayerInterface;
using ManualNowPlayingMediaInterface;
using System.Timers;
using MoviePosterCommon;

namespace ManualNowPlayingMediaInterface
{
    public class manualNowPlayingMediaInterface : IMediaPlayerInterface
    {
        #region member variables


        public const string TMDbApiKey = @"YOUR_TMDB_API_KEY"; // Tmdb ApiKey

        /// <summary>
        /// Seconds left in the current run; the only source of playing versus stopped, decremented
        /// by the timer and set by the start and stop paths.
        /// </summary>
        private int secsRemaining = 0;
        private bool isPlaying = false;
        /// <summary>
        /// Fires every 1000 ms once started; with no synchronizing object its Elapsed handler runs
        /// on a thread-pool thread, so secsRemaining is changed on a different thread from the
        /// listen loop that polls it.
        /// </summary>
        private System.Timers.Timer secsTimer = new System.Timers.Timer(1000.0);
        /// <summary>
        /// Written to config.xml only when that file does not exist yet; its single setting,
        /// active, starts as False, so the plugin reports inactive until the file is changed.
        /// </summary>
        const string defaultconf = @"<?xml version=""1.0""?>
<settings>
  <setting>
   <settingorder>0</settingorder>
    <datatype>bool</datatype>
    <settingname>active</settingname>
    <settingdescription>Indicates whether this plugin should be active</settingdescription>
    <settingdata>False</settingdata>
  </setting>
</settings>";

        public event EventHandler<EventArgs> AddToLog;
        private bool connectioninProgress = false;
        private Thread listenThread;
        /// <summary>
        /// Last status the listen loop announced; comparing it with the live status makes each
        /// transition raise one event rather than one per poll.
        /// </summary>
        private playbackStatus playStatus;
        /// <summary>
        /// Set true by InitInterface; no socket is opened anywhere in this class.
        /// </summary>
        public bool tcpConnected { get; internal set; }
        private bool listenForMediaPlayer;
        
        private  MediaPlayerSettings pluginSettings = new MediaPlayerSettings();
        private int durationSecs;
        private string imdbid;
        private bool UseMyPlex;
        private string ApplicationVersion;
        private bool active;
        /// <summary>
        /// Duration seen by the previous getPlayerProgress call; a different durationSecs on the
        /// next call triggers a started or stopped event.
        /// </summary>
        private double medialength;
        /// <summary>
        /// Folder holding config.xml; null until setPluginConfigLocation runs.
        /// </summary>
        private string ConfigRootLocation;
        #endregion

        #region event handling
        public manualNowPlayingMediaInterface()
        {
            // The timer is wired here but not started; only startManualNowPlaying or the start
            // command start it.
            secsTimer.Elapsed += secsTimer_Elapsed;
            playStatus = playbackStatus.stopped;
            tcpConnected = false;
        }

        private void secsTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The guard holds the countdown at zero, so secsRemaining never goes negative and
            // later ticks after a run ends change nothing.
            if (secsRemaining > 0)
            {
                secsRemaining--;
            }
        }

        /// <summary>
        /// Occurs when [media player command recieved].
        /// </summary>
        public event EventHandler mediaPlayerCommandRecieved;
        /// <summary>
        /// Raises the <see cref="mediaPlayerCommandRecieved"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnMediaPlayerCommandRecieved(EventArgs e)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot turn into a null invocation.
            EventHandler handler = mediaPlayerCommandRecieved;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public class posterEventArgs : EventArgs
        {
            public posterEventArgs()
            {}
        }

        /// <summary>
        /// Occurs when [playback started].
        /// </summary>
        public event EventHandler PlaybackStarted;
        /// <summary>
        /// Raises the <see cref="PlaybackStarted"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnPlaybackStarted(EventArgs e)
        {
            EventHandler handler = PlaybackStarted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Occurs when [playback stopped].
        /// </summary>
        public event EventHandler PlaybackStopped;
        /// <summary>
        /// Raises the <see cref="PlaybackStopped"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnPlaybackStopped(EventArgs e)
        {
            EventHandler handler = PlaybackStopped;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Occurs when [progress updated].
        /// </summary>
        public event EventHandler ProgressUpdated;
        /// <summary>
        /// Raises the <see cref="ProgressUpdated"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnProgressUpdated(EventArgs e)
        {
            EventHandler handler = ProgressUpdated;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Occurs when [show theater info].
        /// </summary>
        public event EventHandler showTheaterInfo;
        /// <summary>
        /// Raises the <see cref="showTheaterInfo"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnShowTheaterInfo(EventArgs e)
        {
            EventHandler handler = showTheaterInfo;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Occurs when [show poster].
        /// </summary>
        public event EventHandler showPoster;
        /// <summary>
        /// Raises the <see cref="showPoster"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnShowPoster(EventArgs e)
        {
            EventHandler handler = showPoster;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Occurs when [show trailer].
        /// </summary>
        public event EventHandler showTrailer;
        /// <summary>
        /// Raises the <see cref="showTrailer"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnShowTrailer(EventArgs e)
        {
            EventHandler handler = showTrailer;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Occurs when [hide trailer].
        /// </summary>
        public event EventHandler hideTrailer;
        /// <summary>
        /// Raises the <see cref="hideTrailer"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnHideTrailer(EventArgs e)
        {
            EventHandler handler = hideTrailer;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Occurs when [media player connection status changed].
        /// </summary>
        public event EventHandler mediaPlayerConnectionStatusChanged;
        /// <summary>
        /// Raises the <see cref="mediaPlayerConnectionStatusChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnMediaPlayerConnectionStatusChanged(EventArgs e)
        {
            EventHandler handler = mediaPlayerConnectionStatusChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler testMediaPlayerConnectionStatusChanged;
        protected virtual void OnTestMediaPlayerConnectionStatusChanged(EventArgs e)
        {
            EventHandler handler = testMediaPlayerConnectionStatusChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// the connection status event transaction agruments
        /// </summary>
        public class connectionStatusEventArgs : EventArgs
        {
            private bool _statusConnected;
            private string _nowPlayingProperties;

            public bool isConnected
            {
                get { return _statusConnected; }
                set { _statusConnected = value; }
            }

            public string connectedHostProperties
            {
                get { return _nowPlayingProperties; }
                set { _nowPlayingProperties = value; }
            }
        }

        public class playbackEventArgs : EventArgs
        {
            private playbackStatus _status;
            public playbackStatus status
            {
                get { return _status; }
                set { _status = value; }
            }
        }

        

        #endregion

        #region MediaPlayerInterface Members

        /// <summary>
        /// Resetting medialength to zero makes the next getPlayerProgress call treat any nonzero
        /// durationSecs as new and raise PlaybackStarted. The method returns true whatever happens
        /// inside the try block.
        /// </summary>
        public bool InitInterface()
        {
            try
            {
                medialength = 0;

                playStatus = playbackStatus.stopped;
                tcpConnected = true;

            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Error initializing Manual Now Playing Interface: " + ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Nothing is awaited inside, so the returned task is already complete; that is why callers
        /// can read .Result without blocking.
        /// </summary>
        public async Task<string> getConnectedHostProperties()
        {
            string result = "";
            try
            {
                result = "Manual Now Playing";

            }
            catch
            { }

            return result;
        }
        /// <summary>
        /// Each call starts a new thread running the polling loop; listenThread keeps only the
        /// latest one, which is the one stopListening aborts.
        /// </summary>
        public void startListening()
        {
            try
            {
                listenForMediaPlayer = true;
                listenThread = new Thread(listenForMediaPlayerNotifications);
                listenThread.Name = "Listen Thread";
                listenThread.Start();
            }
            catch
            {
                System.Console.WriteLine("Failed to Start listening for manual Now Playing Notifications");
            }
        }

        public void stopListening()
        {
            try
            {
                listenForMediaPlayer = false;
                listenThread.Abort();
            }
            catch
            {
                System.Console.WriteLine("Failed to Stop listening for manual Now playing Notifications");
            }
        }

        /// <summary>
        /// First announces a connected status with the fixed host label, then polls once a second,
        /// comparing playStatus with the status derived from secsRemaining. Example: after a start
        /// with 90 seconds, the next poll sees playing while playStatus is stopped and raises
        /// PlaybackStarted once; about 90 ticks later secsRemaining reaches zero and the following
        /// poll raises PlaybackStopped once. Exceptions inside an iteration are swallowed so the
        /// loop keeps going.
        /// </summary>
        async void listenForMediaPlayerNotifications()
        {
            //notify that we are connected to the media player so it shows online status
            MediaPlayerInterface.connectionStatusEventArgs connStat = new MediaPlayerInterface.connectionStatusEventArgs();
                
            connStat.isConnected = true;

            connStat.connectedHostProperties = getConnectedHostProperties().Result;

            OnMediaPlayerConnectionStatusChanged(connStat);

            while (true)
            {

                try
                {
                    if ((playStatus != playbackStatus.playing) && (getPlaybackStatus() == playbackStatus.playing))
                    {
                        playStatus = playbackStatus.playing;
                        playbackEventArgs args = new playbackEventArgs();
                        args.status = playStatus;

                        OnPlaybackStarted(args);

                    }
                    else if ((playStatus != playbackStatus.stopped) && (getPlaybackStatus() == playbackStatus.stopped))
                    {
                        playStatus = playbackStatus.stopped;
                        playbackEventArgs args = new playbackEventArgs();
                        args.status = playStatus;
                        OnPlaybackStopped(args);

                    }

                    Thread.Sleep(1000);

                }
                catch
                { }

            }
        }

        /// <summary>
        /// Sets the countdown, id and duration and a flag, and starts secsTimer so secsRemaining
        /// counts down.
        /// </summary>
        public void startManualNowPlaying(string imdbid, int mediaLengthSecs)
        {
            // Unlike the start command, this path raises no event itself; the listen loop reports
            // the change on its next poll.
            this.imdbid = imdbid;
            durationSecs = mediaLengthSecs;
            secsRemaining = mediaLengthSecs;
            isPlaying = true;
            secsTimer.Start();
        }

        public playbackStatus getPlaybackStatus()
        {
            playbackStatus pstatus = playbackStatus.stopped;

            // Any positive countdown is playing and zero is stopped, so the stop command, a
            // finished countdown and a run that never started all report the same status.
            if (secsRemaining > 0)
            {
                pstatus = playbackStatus.playing;
            }
            else
            {
                pstatus= playbackStatus.stopped;
            }

            return pstatus;
        }



        public string getPosterDisplayObjectinfo(string ItemId, string UserId)
        {
            string result = "";

            result = "";
            return result;
        }

        #region commands
        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="args">The args.</param>
        public string executeCommand(string command, string[] args)
        {
            // The command name is matched case-insensitively; unknown names change nothing, every
            // path returns an empty string, and a null command throws NullReferenceException.
            switch (command.ToLower())
            {
                case "start":
                    // A stop is raised with null event args before the new run begins, so
                    // PlaybackStopped handlers have to accept a null e.
                    OnPlaybackStopped(null);
                    // args[0] is the id and args[1] the length in seconds; fewer than two entries
                    // throws IndexOutOfRangeException, and a non-numeric length throws
                    // FormatException after imdbid is set but before secsRemaining changes.
                    imdbid = args[0];
                    durationSecs = Convert.ToInt32(args[1]);

                    // The countdown restarts from the full length, so start with 300 gives five
                    // minutes of playing status even if a run was already counting.
                    secsRemaining = durationSecs;
                    secsTimer.Start();
                    break;

                case "stop":
                    // Stopping the timer and zeroing the counter makes the next poll of the listen
                    // loop see stopped and raise PlaybackStopped.
                    secsTimer.Stop();
                    imdbid = "";
                    durationSecs = 0;
                    secsRemaining = 0;
                    break;
            }
            return "";
        }

        #endregion


        /// <summary>
        /// Progress is the elapsed fraction of the run, and start and finish are placed around the
        /// current clock. Example: durationSecs 120 and secsRemaining 30 give progress 0.75,
        /// reported as 75, an elapsed span of 90 seconds, a start 90 seconds ago and a finish 30
        /// seconds from now.
        /// </summary>
        public async Task<playerProgress> getPlayerProgress()
        {
            playerProgress playerStat = new playerProgress(0.0, new DateTime(), new DateTime(), "", "");

            try
            {
                // playerPosition holds the duration, not a position; comparing it with the cached
                // medialength detects a newly started or cleared run.
                double playerPosition = durationSecs;
                double progress = ((double)durationSecs - (double)secsRemaining) / (double)durationSecs;
                double runTime = durationSecs;

                playbackEventArgs mediaInformation;

                // A duration that changed to zero, as after the stop command, is announced as
                // stopped; a change to any other value is announced as started, and the new value
                // is cached either way.
                if (playerPosition != medialength)
                {
                    if (playerPosition == 0)
                    {
                        mediaInformation = new playbackEventArgs();
                        mediaInformation.status = playbackStatus.stopped;
                        OnPlaybackStopped(mediaInformation);
                    }

                    medialength = playerPosition;
                    if (playerPosition != 0)
                    {
                        mediaInformation = new playbackEventArgs();
                        mediaInformation.status = playbackStatus.playing;
                        OnPlaybackStarted(mediaInformation);
                    }

                }
                // Near the end the stop event is raised on every call, not once: a duration of
                // 1000 with 3 seconds left gives 997 / 1000 = 0.997, and a finished countdown
                // gives 1.0.
                if (progress >= 0.997)
                {
                    mediaInformation = new playbackEventArgs();
                    mediaInformation.status = playbackStatus.stopped;
                    OnPlaybackStopped(mediaInformation);
                }
                
                playerStat.progress = progress * 100;
                // The int cast truncates, so fractional elapsed seconds are dropped from the start
                // time.
                TimeSpan t = new TimeSpan(0, 0, (int)(progress * (int)runTime));
                TimeSpan maxt = new TimeSpan(0, 0, (int)runTime);
                // The start time is worked backwards from the current clock, and the finish time
                // is that start plus the full duration.
                DateTime st = DateTime.Now.Subtract(t);
                playerStat.finishTime = st.Add(maxt);
                playerStat.startTime = st;

                // file carries the id, not a file path.
                playerStat.file = imdbid;
            }
            catch (Exception ex)
            {
                // Any failure reports zero progress and default times instead of throwing to the
                // caller.
                Console.WriteLine("Error in GetPlayer Progress - " + ex.Message);
                playerStat.progress = 0;
                playerStat.startTime = default(DateTime);
                playerStat.finishTime = default(DateTime);
            }
            return playerStat;
        }

        /// <summary>
        /// Sets the plugin config location.
        /// </summary>
        /// <param name="configRootPath"></param>
        public void setPluginConfigLocation(string configRootPath, int instance)
        {
            // Config lives in a ManualNowPlaying subfolder of the given root; the instance number
            // does not change this path, so every instance shares one config.xml.
            ConfigRootLocation = System.IO.Path.Combine(configRootPath, "ManualNowPlaying");
            string configFileLocation;

            if (!Directory.Exists(ConfigRootLocation))
            {
                Directory.CreateDirectory(ConfigRootLocation);
            }

            configFileLocation = System.IO.Path.Combine(ConfigRootLocation, "config.xml");

            // An existing config.xml is never overwritten, so edits to it persist; only a missing
            // file gets defaultconf.
            if (!File.Exists(configFileLocation))
            {
                File.WriteAllText(configFileLocation, defaultconf);
            }
        }

        /// <summary>
        /// Loads the settings.
        /// </summary>
        public void loadSettings()
        {
            // Uses the folder set by setPluginConfigLocation, so that method has to be called
            // before this one.
            List<MediaPlayerSetting> settingsList = MediaPlayerSettings.getSettingsFromFile(ConfigRootLocation);

            pluginSettings.settingsList = settingsList;
            pluginSettings.pluginName = "ManualNowPlaying";
            pluginSettings.fileLocation = ConfigRootLocation;
            // pluginSettings is the same object getSettings returns, so callers see these values
            // once loading finishes.
            pluginSettings.plugin = this;

            foreach (MediaPlayerSetting intSetting in settingsList)
            {
                switch (intSetting.settingName)
                {
					case "active":
                        // Only the text true, in any letter case, enables the plugin; any other
                        // value disables it, and if no active setting is present the previous
                        // value stays.
                        this.active = ((intSetting.settingData.ToLower() == "true")); break;
                }
            }


        }

        /// <summary>
        /// Determines whether this instance is active.
        /// </summary>
        /// <returns></returns>
        public bool isActive()
        {
            return active;
        }
        #endregion


        public MediaPlayerSettings getSettings()
        {
            return pluginSettings;
        }

        public PosterDisplayObject getNowPlaying()
        {

            PosterDisplayObject pdo =

                new PosterDisplayObject();


            
                // Passes the current id and the int durationSecs, widened to double; after the
                // stop command this yields an empty id and a zero duration.
                pdo = pdoBuilder.BuildPdo(imdbid, durationSecs);

            return pdo;
        }

        /// <summary>
        /// Scales the image to fit inside Width by Height without distorting it and centers it on a
        /// black canvas of exactly that size. The smaller scale factor is used and the leftover
        /// space is split evenly on the other axis. Example: 400 by 800 into 200 by 200 gives
        /// factors 0.5 and 0.25, so 0.25 is used, the drawn size is 100 by 200, and destX is (200 -
        /// 100) / 2 = 50.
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
            if (nPercentH < nPercentW)
            {
                nPercent = nPercentH;
                destX = System.Convert.ToInt16((Width - (sourceWidth * nPercent)) / 2);
            }
            else
            {
                nPercent = nPercentW;
                destY = System.Convert.ToInt16((Height - (sourceHeight * nPercent)) / 2);
            }

            int destWidth = (int)(sourceWidth * nPercent);
            int destHeight = (int)(sourceHeight * nPercent);

            // The canvas has no alpha channel, so transparent source areas end up showing the
            // black fill.
            Bitmap bmPhoto = new Bitmap(Width, Height,
                              System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            bmPhoto.SetResolution(imgPhoto.HorizontalResolution,
                             imgPhoto.VerticalResolution);

            Graphics grPhoto = Graphics.FromImage(bmPhoto);
            grPhoto.Clear(Color.Black);
            grPhoto.InterpolationMode =
                    InterpolationMode.HighQualityBicubic;

            grPhoto.DrawImage(imgPhoto,
                new Rectangle(destX, destY, destWidth, destHeight),
                new Rectangle(sourceX, sourceY, sourceWidth, sourceHeight),
                GraphicsUnit.Pixel);

            // Only the Graphics is disposed here; the input image and the returned bitmap remain
            // the caller's to dispose.
            grPhoto.Dispose();
            return bmPhoto;
        }

        /// <summary>
        /// Downloads the image at imageLocation and letterboxes it with FixedSize; a WebException,
        /// such as one raised for an HTTP error status, makes it return null. Locations of five
        /// characters or fewer skip the download.
        /// </summary>
        private Image imageHelper(string imageLocation, int scaleWidth, int scaleHeight)
        {
            Image image = null;

            if (imageLocation.ToUpper().Length > 5)
            {
                WebRequest request = WebRequest.Create(imageLocation);
                try
                {
                    WebResponse response = request.GetResponse();
                    Stream stream = response.GetResponseStream();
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

            image = FixedSize(image, scaleWidth, scaleHeight);

            return image;
        }

        /// <summary>
        /// Same rule as getPlaybackStatus: true exactly while secsRemaining is positive.
        /// </summary>
        public bool isMediaPlaying()
        {
            bool result = false;
            try
            {
                if (secsRemaining > 0)
                {
                    result = true;
                }
            }
            catch
            { }
            return result;
        }

        /// <summary>
        /// Gets the now playing artwork.
        /// </summary>
        /// <returns></returns>
        public MediaArtwork getNowPlayingArtwork()
        {
            // All three images are returned as null, so callers receive an artwork object with no
            // pictures.
            MediaArtwork mart = new MediaArtwork();

            try
            {
                mart.fanartImage = null;
                mart.logoImage = null;
                mart.posterImage = null;
            }
            catch
            {
            }

            return mart;
        }

        public bool getlistfromlibrary()
        {
            return false;
        }

        /// <summary>
        /// A new empty list is returned on each call.
        /// </summary>
        public List<posterListObject> getPosterLibrary()
        {
            return new List<posterListObject>();
        }

        /// <summary>
        /// There is no player to reach, so the test always succeeds.
        /// </summary>
        public PluginTestResult testConnection(MediaPlayerSettings settings)
        {
            // Raises the test event rather than mediaPlayerConnectionStatusChanged, so a
            // connection test does not fire the main connection event.
            MediaPlayerInterface.connectionStatusEventArgs connStat = new MediaPlayerInterface.connectionStatusEventArgs();
            connStat.isConnected = true;
            connStat.connectedHostProperties = getConnectedHostProperties().Result;
            OnTestMediaPlayerConnectionStatusChanged(connStat);
            return new PluginTestResult(true, connStat.connectedHostProperties);
        }
    }
}
