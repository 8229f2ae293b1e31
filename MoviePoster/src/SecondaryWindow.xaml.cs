/*
 * Presents one poster display in a WPF window and plays its media: UpdateUI fills a fanart area
 * using shader transitions, a banner header, the tagline, ratings and format logos, and starts
 * looping motion posters through an MPlayer context or the Awesomium web control, while trailers
 * play in a second MPlayer context. Callers on any thread use public methods such as
 * InvokeDisplayUpdate, showTheaterInfo and displayShowTimes, which reach the UI through
 * Dispatcher.Invoke, often from a short-lived helper thread kept in the shared updateUIThread
 * field that the next update aborts. Three System.Timers timers run on pool threads: one hides the
 * cursor, one alternates the banner, one steps through fanart. Fanart and header each keep a
 * current/old bitmap pair that has to be swapped before a transition starts, because the effect
 * draws the old image beneath the new one.
 */
using Awesomium.Windows.Controls;
using fanartTV;
using MoviePosterCommon;
using PosterUtilities;
using MediaPlayerInterface;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.IO;
using TransitionEffects;
using Registration;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Drawing;
using Microsoft.WindowsAPICodePack.Shell;
using System.Windows.Media.Imaging;
using Color = System.Windows.Media.Color;
using FontFamily = System.Windows.Media.FontFamily;
using Size = System.Windows.Size;
using Rect = System.Windows.Rect;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using ThreadState = System.Threading.ThreadState;

namespace MoviePoster
{
   /// <summary>
    /// Interaction logic for SecondaryWindow.xaml
   /// </summary>
   public partial class SecondaryWindow : Window, IMoviePosterView
    {
        #region PrivateVariables
       /// <summary>
       /// Source of poster data and playback control. Its gettingNewPosters, newPostersReady and
       /// xbmcConnectionStatusChanged events are hooked in the constructor, and key presses,
       /// buttons and the scroll loop call back into it for next, previous and pause.
       /// </summary>
       private PosterController controller;
       /// <summary>
       /// Banner cycle period in milliseconds: 10000 ms, so with CycleBanner set the header
       /// alternates every 10 seconds.
       /// </summary>
       private const int headertimeoutms = 10000;
       private System.Timers.Timer mouseTimer;
       /// <summary>
       /// Replaced by a fresh timer in the constructor; only that replacement is ever started, and
       /// only when CycleBanner is set.
       /// </summary>
       private System.Timers.Timer headerTimer = new System.Timers.Timer(headertimeoutms);
       /// <summary>
       /// Last display passed to InvokeDisplayUpdate, including the theater, showtime and identify
       /// screens built in this class; getCurrentPoster hands it back.
       /// </summary>
       public MoviePosterCommon.PosterDisplayObject currentPoster;
       public bool ShowTrilersOnThisDisplay = true;
       /// <summary>
       /// Helper thread shared by InvokeDisplayUpdate and the status, registration and connection
       /// updaters. Each of them aborts whatever thread the field holds before storing its own, and
       /// ShowTrailerWindow, ShowMotionPosterMP and Window_Closed_1 abort it as well. It is null
       /// until the first such call, so that first Abort throws and is ignored.
       /// </summary>
       private System.Threading.Thread updateUIThread;
       /// <summary>
       /// Trailer URL of the display last applied by UpdateUI; the T key, the trailer icon and
       /// showTrailerForCurrent all play from it.
       /// </summary>
       private String previewUrl;
       private String motionPosterPath;
       /// <summary>
       /// Player context for trailers and the start-up clip. playYouTubeVideo, playLocalVideo and
       /// initMplayer each replace it with a new context, and the volume keys, setVolume and
       /// setMute send commands to whichever context is current.
       /// </summary>
       private MPlayer.DotNet.MPlayerContext mplayer = new MPlayer.DotNet.MPlayerContext();
       /// <summary>
       /// Player context for looping motion posters, replaced by playLocalVideoPoster on every
       /// start and closed by stopMotionPosterMP.
       /// </summary>
       private MPlayer.DotNet.MPlayerContext mplayerposter = new MPlayer.DotNet.MPlayerContext();
       /// <summary>
       /// State restored when minimize is called a second time.
       /// </summary>
       private WindowState previousWindowState = WindowState.Maximized;
       /// <summary>
       /// Current and previous fanart bitmaps. The transition effect renders the old one under the
       /// new one, so each update first moves current into old and then loads a new current.
       /// </summary>
       private BitmapImage currentThumbnail = new BitmapImage();
       private BitmapImage oldThumbnail = new BitmapImage();
       /// <summary>
       /// Gate for stopTrailer. It is set only in mplayer_EndOfStream, so stopping a trailer does
       /// nothing until some playback in the trailer context, such as the init.avi clip, has
       /// reached its end once.
       /// </summary>
       private bool mplayerInitialized;
       /// <summary>
       /// Volatile because enableHideMouse writes it while timer and helper threads read it.
       /// </summary>
       private volatile bool allowmousehide = true;
       /// <summary>
       /// Trailer volume from 0 to 100. The + and - keys move it in steps of 5, and every new
       /// player context starts at this value unless MuteOn is set.
       /// </summary>
       private int volume = 100;
       /// <summary>
       /// Idle time after which mouseTimer_Elapsed hides the cursor. LastMouseMove is refreshed by
       /// every mouse move, and IsHidden records whether the override cursor is currently hidden.
       /// </summary>
       private TimeSpan TimeoutToHide = TimeSpan.FromSeconds(5);
       private DateTime LastMouseMove;
       private bool IsHidden;
       private displayLayout layout;
       /// <summary>
       /// Flipped on every headerTimer tick. A tick that finds it true shows the theater banner;
       /// one that finds it false shows the display's own header.
       /// </summary>
       private bool theaterHeaderOn = false;
       /// <summary>
       /// Reported by isUpdateComplete. InvokeDisplayUpdate clears it on entry and sets it again
       /// once the update thread has been started.
       /// </summary>
       private bool isUpdated = false;
       public displayFunction function;
       public bool ShowTriviaOnThisDisplay = true;
       public bool ShowShowtimesOnThisDisplay = true;
       public bool ShowMotionPostersOnThisDisplay = true;
       /// <summary>
       /// Fanart images of the current display, shown one by one by showNextPoster.
       /// </summary>
       private List<BitmapImage> imageList = new List<BitmapImage>();
       /// <summary>
       /// Number of showtime entries in the last list. scroll uses it as the point where it wraps
       /// back to the top.
       /// </summary>
       private int ShowtimeCount = 0;
       /// <summary>
       /// Next position in imageList; UpdateUI resets it to 0 for every display.
       /// </summary>
       private int imageIndex = 0;
       private BitmapImage currentHeader = new BitmapImage();
       private BitmapImage oldHeader = new BitmapImage();
       private BitmapImage theaterHeader = new BitmapImage();
       /// <summary>
       /// Independent copy of taglineText, made by saving it to XAML and parsing the text back, so
       /// later changes to the tagline do not reach it.
       /// </summary>
       private System.Windows.Controls.TextBlock tagorig;
       private string currentlyPlayingFile;
       /// <summary>
       /// Window dim storyboards, rebuilt in the constructor from the fade settings and run by
       /// WindowFadeOut and WindowFadeIn.
       /// </summary>
       private Storyboard fadeOutSB = new Storyboard();
       private Storyboard fadeInSB = new Storyboard();
       /// <summary>
       /// Header currently shown. While it is none, the banner timer leaves the header alone.
       /// </summary>
       private PosterDisplayHeader headerStatus = PosterDisplayHeader.none;
       private int _nextEffect;
       private int _usedTimes;
       Random rand = new Random();
       private bool _useOrder = true;
       /// <summary>
       /// Milliseconds between fanart images. UpdateUI sets it and posterTimer_Elapsed applies it.
       /// </summary>
       private int subinterval;
       /// <summary>
       /// Status icons keyed by plugin id, so repeated connection events update one icon per plugin
       /// instead of adding more.
       /// </summary>
       private Dictionary<String, System.Windows.Controls.Image> pluginicons = new Dictionary<string, System.Windows.Controls.Image>();
       /// <summary>
       /// Drives the fanart slideshow. UpdateUI stops it and creates a new one for each display.
       /// </summary>
       private System.Timers.Timer posterTimer = new System.Timers.Timer();
       /// <summary>
       /// True while the window is dimmed for a now-playing display, so the dim and undim
       /// animations run once per change instead of on every update.
       /// </summary>
       private bool dimmed = false;
       private string friendlyname = "";
       private bool _scrollerReady = true;
       #endregion
       
       #region Properties
        public int displayid { get; set; }
        public int monitorid { get; set; }
        /// <summary>
        /// Only stored, and reported back in getCurrentDisplayConfig.
        /// </summary>
        private bool onlyshowonmonitor { get; set; }
        /// <summary>
        /// Window position and size in device-independent units.
        /// nfo_tools.updateDisplaySizeAndPosition writes them to the display settings on mouse up,
        /// resize and close.
        /// </summary>
        private double xpos { get; set; }
        private double ypos { get; set; }
        private double height { get; set; }
        private double width { get; set; }
        /// <summary>
        /// Rotation in degrees. setRotation uses it for the layout transform, and the player
        /// methods map 90, 180 and 270 to player options.
        /// </summary>
        private int rotation { get; set; }
        private bool startMaximized { get; set; }
        /// <summary>
        /// Audio device number passed to the trailer player; motion posters use the
        /// mPlayerAudioDevice setting instead.
        /// </summary>
        private int audioDevice { get; set; }
       #endregion
       
        #region Constructors
        /// <summary>
        /// Builds the window hidden, applies colours, fonts and fade settings, and starts the mouse
        /// and banner timers. It then subscribes to the controller and finally queues the theater
        /// info screen. InitializeComponent has to run before any named element is touched.
        /// </summary>
        public SecondaryWindow(PosterController con)
        {
            // Caching is turned off on the placeholder bitmaps, which are replaced when real
            // images are assigned.
            currentThumbnail.CacheOption = BitmapCacheOption.None;
            oldThumbnail.CacheOption = BitmapCacheOption.None;
            currentHeader.CacheOption = BitmapCacheOption.None;
            oldHeader.CacheOption = BitmapCacheOption.None;

            PosterController.LogWriter.WriteLine("Init Landscape Layout");
            
            isUpdated = false;
            InitializeComponent();
            registrationStatusText.Text = "";
            
            Visibility = System.Windows.Visibility.Hidden; //default to hidden until called to show.
            // Clears the registration text through a helper thread. updateUIThread is still null
            // here, so its Abort throws inside the method and is ignored.
            updateRegistrationStatus("");
            volume = 100;


            ControlsGrid.Visibility = System.Windows.Visibility.Hidden;
            // Must follow InitializeComponent, which creates taglineText.
            tagorig = XamlReader.Parse(XamlWriter.Save(taglineText)) as System.Windows.Controls.TextBlock;

            allowmousehide = true;


            try
            {
                // Dim storyboard: WindowGrid opacity runs from 1 to fadePercent over fadeTimeSecs,
                // so fadePercent 0.3 and 2 seconds drop the window to 30 % over 2 s. The target is
                // set by name, so Begin(this) resolves it in the window's name scope.
                fadeOutSB = new Storyboard();
                DoubleAnimation fadeout = new DoubleAnimation();
                fadeout.Duration = new Duration(TimeSpan.FromSeconds(Properties.Settings.Default.fadeTimeSecs));
                fadeout.From = (double)1;
                fadeout.To = Convert.ToDouble(Properties.Settings.Default.fadePercent);
                Storyboard.SetTargetName(fadeout, WindowGrid.Name);
                Storyboard.SetTargetProperty(fadeout, new PropertyPath(System.Windows.Controls.Image.OpacityProperty));
                fadeOutSB.Children.Add(fadeout);

                // Reverse animation from fadePercent back to full opacity with the same duration,
                // used to undim.
                fadeInSB = new Storyboard();
                DoubleAnimation fadein = new DoubleAnimation();
                fadein.Duration = new Duration(TimeSpan.FromSeconds(Properties.Settings.Default.fadeTimeSecs));
                fadein.From = Convert.ToDouble(Properties.Settings.Default.fadePercent);
                fadein.To = (double)1;
                Storyboard.SetTargetName(fadein, WindowGrid.Name);
                Storyboard.SetTargetProperty(fadein, new PropertyPath(System.Windows.Controls.Image.OpacityProperty));
                fadeInSB.Children.Add(fadein);
            }
            catch (Exception ex)
            {
                // A bad fade setting leaves at least one storyboard with no animation, since the
                // catch does not rebuild it.
                Console.WriteLine("Error setting fade duration: " + ex.Message);

            }
            theaterHeaderOn = false;
            // Loaded once and reused by every banner tick.
            theaterHeader = ImageGetter.getHeaderImage(PosterDisplayHeader.in_theaters);
            if (Properties.Settings.Default.ShowConnectionStatus)
            {
                // The connection status strip is shown or hidden once, at start-up, from
                // ShowConnectionStatus.
                ConnectionStatusGrid.Visibility = Visibility.Visible;
            }
            else
            {
                ConnectionStatusGrid.Visibility = Visibility.Hidden;
            }
        
        //Bind Mouse Events
            ThumbnailImage.MouseDown += (param0, param1) =>
            {
                try
                {
                    // DragMove lets the window be dragged by its picture and showtime areas. It
                    // throws when the left button is not down, for example on a right click, and
                    // the empty catch drops that.
                    DragMove();
                }
                catch (Exception ex)
                {

                }
            };
            OldThumbnailImage.MouseDown += (param0, param1) =>
            {
                try
                {
                    DragMove();
                }
                catch (Exception ex)
                {

                }
            };
            showtimeStack.MouseDown += (param0, param1) =>
            {
                try
                {
                    DragMove();
                }
                catch (Exception ex)
                {

                }
            };

            ShowtimeScroll.MouseDown += (param0, param1) =>
            {
                try
                {
                    DragMove();
                }
                catch (Exception ex)
                {

                }
            };

            ShowtimeScroll.MouseDown += (param0, param1) =>
            {
                try
                {
                    DragMove();
                }
                catch (Exception ex)
                {

                }
            };
            // Trailer icon, player area, clock and progress bar start hidden and blank until a
            // display with a trailer or a progress update arrives.
            TrailerImage.Visibility = System.Windows.Visibility.Hidden;
            MPlayerWPFControlgrid.Visibility = System.Windows.Visibility.Hidden;

            totalTimeTextBlock_Copy.Visibility = System.Windows.Visibility.Hidden;
            totalTimeTextBlock_Copy1.Visibility = System.Windows.Visibility.Hidden;
            progressbar.Visibility = System.Windows.Visibility.Hidden;

            TimeTextBlock.Text = "";
            totalTimeTextBlock.Text = "";

            backgroundImage.Source = ImageGetter.getBackgroundImage();


            try
            {
                // Fallback colours used when the settings are not applied.
                String timeClockColor = "#FFFFFF";
                String timeTextColor = "#A9A9A9";
                String tagTextColor = "#FFFFFF";

                // All three overrides depend only on the length of TextColorHex, so the clock and
                // time colours come from their own settings whenever TextColorHex is longer than
                // three characters.
                if (Properties.Settings.Default.TextColorHex.Length > 3)
                {
                    tagTextColor = Properties.Settings.Default.TextColorHex;

                }
                if (Properties.Settings.Default.TextColorHex.Length > 3)
                {
                    timeClockColor = Properties.Settings.Default.timeClockColor;
                }
                if (Properties.Settings.Default.TextColorHex.Length > 3)
                {
                    timeTextColor = Properties.Settings.Default.timeTextColor;
                }

                // A string that ColorConverter cannot parse throws here, and the outer catch then
                // keeps every colour defined in the XAML.
                Color c = (Color)System.Windows.Media.ColorConverter.ConvertFromString(timeClockColor);
                SolidColorBrush b = new SolidColorBrush(c);

                Color c2 = (Color)System.Windows.Media.ColorConverter.ConvertFromString(timeTextColor);
                SolidColorBrush b2 = new SolidColorBrush(c2);

                Color c3 = (Color)System.Windows.Media.ColorConverter.ConvertFromString(tagTextColor);
                SolidColorBrush b3 = new SolidColorBrush(c3);

                try
                {
                    // An unusable font name throws. Fonts assigned before the failing one keep
                    // their new family, and the rest keep their XAML fonts.
                    totalTimeTextBlock.FontFamily = new FontFamily(Properties.Settings.Default.timeClockFont);
                    taglineText.FontFamily = new FontFamily(Properties.Settings.Default.textFont);
                    statusMessageText.FontFamily = new FontFamily(Properties.Settings.Default.textFont);
                    TimeTextBlock.FontFamily = new FontFamily(Properties.Settings.Default.timeClockFont);
                    totalTimeTextBlock_Copy.FontFamily = new FontFamily(Properties.Settings.Default.timeTextFont);
                    totalTimeTextBlock_Copy1.FontFamily = new FontFamily(Properties.Settings.Default.timeTextFont);
                }
                catch
                {
                    //if no font selected use default      
                }
                //set header time colors
                totalTimeTextBlock.Foreground = b;
                TimeTextBlock.Foreground = b;

                //set current time color
                totalTimeTextBlock_Copy.Foreground = b2;
                totalTimeTextBlock_Copy1.Foreground = b2;

                //text front
                taglineText.Foreground = b3;
                statusMessageText.Foreground = b3;
            }
            catch
            {
                //using default colors
            }


            // Each mouse move stamps LastMouseMove and restores the cursor, which mouseTimer hides
            // again after TimeoutToHide.
            this.MouseMove += new MouseEventHandler(Form1_MouseMove);

            TimeoutToHide = TimeSpan.FromSeconds(5);
            // Polls once a second on a thread-pool thread, so the cursor disappears between 5 and
            // 6 seconds after the last move.
            mouseTimer = new System.Timers.Timer();
            mouseTimer.Interval = 1000;
            mouseTimer.Elapsed += new
              System.Timers.ElapsedEventHandler(mouseTimer_Elapsed);
            mouseTimer.Start();


            // The timer is wired and started only when CycleBanner is set; otherwise the banner
            // never alternates.
            headerTimer = new System.Timers.Timer();
            
            if (Properties.Settings.Default.CycleBanner)
            {
                headerTimer.Interval = headertimeoutms;
                headerTimer.Elapsed += new
                  System.Timers.ElapsedEventHandler(headerTimer_Elapsed);
                headerTimer.Start();

            }
            //hook up controller events
            controller = con;
            // These events arrive on the controller's threads, so their handlers route UI work
            // through the dispatcher or a helper thread.
            controller.gettingNewPosters += new EventHandler(controller_gettingNewPosters);
            controller.newPostersReady += new EventHandler(controller_newPostersReady);
            controller.xbmcConnectionStatusChanged += new EventHandler(controller_xbmcConnectionStatusChanged);
             
            // Toggling Visibility leaves the window visible once construction finishes, even
            // though it was set hidden earlier.
            Visibility = Visibility.Hidden;
            Visibility = Visibility.Visible;
            // The first content is the theater logo screen. isUpdated is set afterwards because
            // showTheaterInfo only queues the update.
            showTheaterInfo();
            isUpdated = true;
            new ShrinkTransitionEffect(); // hook for reflection
        }
        #endregion
        #region EventHandlers
        /// <summary>
        /// Runs every headertimeoutms on a thread-pool thread. The first tick finds theaterHeaderOn
        /// false and re-shows currentHeader. The second finds it true and shows theaterHeader,
        /// which changeHeaderImage also writes into currentHeader. swap then puts the display's
        /// header back, so the next tick shows it again. The display header and theater banner
        /// therefore alternate every 10 seconds while headerStatus is not none.
        /// </summary>
        private void headerTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            BitmapImage swap = currentHeader;
            if (headerStatus != PosterDisplayHeader.none)
            {
                if (theaterHeaderOn)
                {
                    changeHeaderImage(theaterHeader);
                }
                else
                {
                    changeHeaderImage(currentHeader);
                }
                currentHeader = swap;
                theaterHeaderOn = !theaterHeaderOn;
            }
        }

        /// <summary>
        /// Starts the fadeOut storyboard from the window resources; sender and e are ignored. A
        /// missing resource is logged and nothing fades.
        /// </summary>
        public void FadeOut(object sender, RoutedEventArgs e)
        {
            try
            {
                Storyboard sb = (Storyboard)FindResource("fadeOut");
                sb.Begin(this);
            }
            catch
            {
                PosterController.LogWriter.WriteLine("Error on FadeOut");
            }

        }

        /// <summary>
        /// Counterpart of FadeOut using the fadeIn resource. UpdateUI runs it after the metadata
        /// has been filled in.
        /// </summary>
        public void FadeIn(object sender, RoutedEventArgs e)
        {
            try
            {
                Storyboard sb = (Storyboard)FindResource("fadeIn");
                sb.Begin(this);
            }
            catch
            {
                PosterController.LogWriter.WriteLine("Error on FadeIn");
            }
        }

          /// <summary>
          /// Runs the dim storyboard built in the constructor; failures are dropped without a log
          /// entry.
          /// </summary>
          public void WindowFadeOut(object sender, RoutedEventArgs e)
        {
            try
            {
                fadeOutSB.Begin(this);
            }
            catch { }
          }
          /// <summary>
          /// Runs the undim storyboard built in the constructor; failures are dropped without a log
          /// entry.
          /// </summary>
          public void WindowFadeIn(object sender, RoutedEventArgs e)
          {
              try
              {
                  fadeInSB.Begin(this);
              }
              catch { }

          }
        

        /// <summary>
        /// Blends OldThumbnailImage into ThumbnailImage with a shader transition. A passed
        /// transition wins; otherwise one is picked at random from Transitions.active. The random
        /// pick runs first, so the list must hold at least one effect even when a transition is
        /// given. Must run on the UI thread because it touches the image elements directly.
        /// </summary>
        private void ApplyTransitionEffect(TransitionEffect transition)//any transition will do for the main display.  special effects will apply for headers alone
        {
            //handle getting the randomized transition
            try
            {
                // rand.Next(Count) returns 0 to Count-1, so with three active effects the index is
                // 0, 1 or 2.
                TransitionEffect selectedTransition = Transitions.active[rand.Next(Transitions.active.Count)];
                if (transition != null)
                {
                    selectedTransition = transition;
                }
                Console.WriteLine("Using Transition Effect: " + selectedTransition.Name);
 
                RandomizedTransitionEffect randEffect = selectedTransition as RandomizedTransitionEffect;
                if (randEffect != null)
                {
                    // Randomised effects get a fresh seed on each use, so repeated uses of one
                    // effect vary.
                    randEffect.RandomSeed = rand.NextDouble();
                }

                // Progress runs from 0 to 1 over 2 seconds, half accelerating and half
                // decelerating. It holds at 1 until TransitionCompleted removes the effect.
                DoubleAnimation anim = new DoubleAnimation(0.0, 1.0, new Duration(TimeSpan.FromSeconds(2.0)), FillBehavior.HoldEnd);
                anim.AccelerationRatio = 0.5;
                anim.DecelerationRatio = 0.5;
                anim.Completed += new EventHandler(TransitionCompleted);
                selectedTransition.BeginAnimation(TransitionEffect.ProgressProperty, anim);

                // The old picture is captured as a live VisualBrush of OldThumbnailImage. Its
                // absolute viewbox matches the element's rendered size, so the brush covers
                // exactly that element.
                VisualBrush oldImage = new VisualBrush(OldThumbnailImage);
                oldImage.Viewbox = new Rect(0, 0, OldThumbnailImage.ActualWidth, OldThumbnailImage.ActualHeight);
                oldImage.ViewboxUnits = BrushMappingMode.Absolute;
                selectedTransition.OldImage = oldImage;

                // Setting the effect starts drawing the blend; SwapChildren has already put the
                // new bitmap in ThumbnailImage.Source.
                ThumbnailImage.Effect = selectedTransition;
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error in apply transition effect: " + ex.Message);
            }
        }
        /// <summary>
        /// Ends a transition: it removes the effect and empties the old image, so that image no
        /// longer renders or holds the previous bitmap. Showtime fades also call it when they
        /// finish.
        /// </summary>
        private void TransitionCompleted(object sender, EventArgs e)
        {
            ThumbnailImage.Effect = null;
            OldThumbnailImage.Source = new BitmapImage();
        }

        /// <summary>
        /// Fades the header out, with progress running from 1 back to 0 over 2 seconds;
        /// HeaderTransitionCompleted then fades the new header in. Reached through ChangeHeader,
        /// which changeHeaderImage calls only when NoHeaderEffect is false.
        /// </summary>
        private void ApplyHeaderTransitionEffect()
        {           
            TransitionEffect selectedTransition = new FadeTransitionEffect();
            PosterController.LogWriter.WriteLine("Using Header Transition Effect: " + selectedTransition.Name);
            
            DoubleAnimation anim = new DoubleAnimation(1.0, 0.0, new Duration(TimeSpan.FromSeconds(2.0)), FillBehavior.HoldEnd);

            anim.AccelerationRatio = 0.5;
            anim.DecelerationRatio = 0.5;
 
            VisualBrush oldImage = new VisualBrush(StatusImage);
            // The brush shows StatusImage but is sized by OldStatusImage's rendered size.
            oldImage.Viewbox = new Rect(0, 0, OldStatusImage.ActualWidth, OldStatusImage.ActualHeight);
            oldImage.ViewboxUnits = BrushMappingMode.Absolute;
            selectedTransition.OldImage = oldImage;
            StatusImage.Effect = selectedTransition;

            //this fires after the fade out is complete, bringing in the new May 21 2014.
            anim.Completed += new EventHandler(HeaderTransitionCompleted);
            selectedTransition.BeginAnimation(TransitionEffect.ProgressProperty, anim);

           

        }
        /// <summary>
        /// Second half of the header change. It drops the effect and the old image, releases
        /// oldHeader through ImageGetter.DisposeImage, then runs a fresh fade on StatusImage with
        /// progress from 0 to 1 over 2 seconds.
        /// </summary>
        private void HeaderTransitionCompleted(object sender, EventArgs e)
        {
            TransitionEffect selectedTransition = new FadeTransitionEffect();
            
            StatusImage.Effect = null;
            OldStatusImage.Source = null;
            ImageGetter.DisposeImage(oldHeader);
            
            DoubleAnimation anim = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(2)), FillBehavior.HoldEnd);

            anim.AccelerationRatio = 0.5;
            anim.DecelerationRatio = 0.5;
 
            VisualBrush nextImage = new VisualBrush(StatusImage);
            nextImage.Viewbox = new Rect(0, 0, StatusImage.ActualWidth, StatusImage.ActualHeight);
            nextImage.ViewboxUnits = BrushMappingMode.Absolute;
            selectedTransition.OldImage = nextImage;
            StatusImage.Effect = selectedTransition;
            
            selectedTransition.BeginAnimation(TransitionEffect.ProgressProperty, anim);

        }
        #endregion

        /// <summary>
        /// These change the UI in the dispatcher to Prevent System.NotSupportedException
        /// </summary>
        private void ChangeHeader()
        {
            // Swaps the header sources and starts the fade. A null currentHeader skips both, and
            // any error is logged.
            try
            {
                if (currentHeader != null)
                {
                    SwapHeaderImages();
                    ApplyHeaderTransitionEffect();
                }
            }
            catch (Exception er)
            {
                PosterController.LogWriter.WriteLine("Error changing header image " + er.Message);
            }
        }


        /// <summary>
        /// Shows currentThumbnail. With applyTransitionEffect the sources are swapped and a
        /// transition runs, where a null transition means a random one; without it only the two
        /// sources are set. A null currentThumbnail does nothing.
        /// </summary>
        private void ChangePhoto(bool applyTransitionEffect, TransitionEffect transition)
        {
            try
            {
                if (currentThumbnail != null)
                {
                    if (applyTransitionEffect)
                    {
                        SwapChildren();
                        ApplyTransitionEffect(transition);
                    }
                    else
                    {
                        // Each assignment is its own synchronous Invoke on the application
                        // dispatcher; when the caller is already on that thread it runs inline.
                        Application.Current.Dispatcher.Invoke(new Action(() => ThumbnailImage.Source = currentThumbnail));
                        Application.Current.Dispatcher.Invoke(new Action(() => OldThumbnailImage.Source = oldThumbnail));
                    }
                }
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error changePhoto: " + e.Message);
            }

        }

        /// <summary>
        /// These can only be exorted from a seperate thread if they are run in the dispatcher
        /// </summary>
        private void SwapHeaderImages()
        {
            // Same three-step swap as SwapChildren, applied to the header pair.
            Application.Current.Dispatcher.Invoke(new Action(() => StatusImage.Source = currentHeader));
            Application.Current.Dispatcher.Invoke(new Action(() => OldStatusImage.Source = oldHeader));
            Application.Current.Dispatcher.Invoke(new Action(() => OldStatusImage.Effect = null));
        }
        private void SwapChildren()
        {
            try
            {
                // Order matters: the new bitmap goes on top and the old one below. Any leftover
                // effect on the lower image is cleared before ApplyTransitionEffect captures it.
                Application.Current.Dispatcher.Invoke(new Action(() => ThumbnailImage.Source = currentThumbnail));
                Application.Current.Dispatcher.Invoke(new Action(() => OldThumbnailImage.Source = oldThumbnail));
                Application.Current.Dispatcher.Invoke(new Action(() => OldThumbnailImage.Effect = null));
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error in swap Children: " + ex.Message);
            }
        }

        /// <summary>
        /// Moves the window to the top-left corner of the screen at index showOnMonitor in
        /// Screen.AllScreens. An index outside the array throws, which is logged and closes this
        /// window.
        /// </summary>
        public void showOnMonitor(int showOnMonitor)
        {
            try
            {
                System.Windows.Forms.Screen[] screens = System.Windows.Forms.Screen.AllScreens;
                this.Left = screens[showOnMonitor].Bounds.Left;
                this.Top = screens[showOnMonitor].Bounds.Top;

            // Setting Normal first makes the following Maximized a real state change after the
            // move; assigning Maximized to an already maximised window would change nothing.
            if (startMaximized)
                {
                    this.WindowState = System.Windows.WindowState.Normal;
                    this.WindowState = System.Windows.WindowState.Maximized;
                }
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error starting displayID-" + this.displayid + " on screen " + showOnMonitor + ". Closing window.");
                this.Close();
            }
        }

        /// <summary>
        /// Updates the status icon of one plugin. The whole body runs on the UI thread because it
        /// creates or edits elements. A failed cast of e is thrown inside Invoke and only written
        /// to the console.
        /// </summary>
        void controller_xbmcConnectionStatusChanged(object sender, EventArgs e)
        {
            try
            {
                System.Windows.Controls.Image icon;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    icon = getNextIconPosition(((connectionStatusEventArgs)e).pluginID);
                    icon.Source = ImageGetter.GetBitmapFromImage(((connectionStatusEventArgs)e).icon);
                    if (((connectionStatusEventArgs)e).isConnected)
                    {
                        // A connected plugin shows its host details as the tooltip, or an empty
                        // tooltip when none were supplied.
                        icon.ToolTip = (((connectionStatusEventArgs)e).connectedHostProperties != null) ? ((connectionStatusEventArgs)e).connectedHostProperties : "";
                    }
                    else
                    {    
                        icon.ToolTip = "No Connection";
                    }
                }));
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("error setting plugin icon: " + ex.Message);
                
            }
        }
        /// <summary>
        /// Returns the cached icon for id, creating it on first use as a 16 by 19 generic image
        /// followed by a 0.1-wide spacer, both added to ConnectionStatusGrid. This keeps one icon
        /// per plugin however often its status changes. The caller must be on the UI thread.
        /// </summary>
        private System.Windows.Controls.Image getNextIconPosition(string id)
        {
            System.Windows.Controls.Image icon;
            if (pluginicons.ContainsKey(id))
            {
                icon = pluginicons[id];
                DockPanel.SetDock(icon, Dock.Right);
            }
            else
            {
                icon = new System.Windows.Controls.Image();
                icon.Height = 16;
                icon.Width = 19;
                icon.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                icon.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                Uri blankUri = new Uri("/MoviePoster;component/Images/icon-generic-connected.png", UriKind.Relative);
                icon.Source = new BitmapImage(blankUri);
                ConnectionStatusGrid.Children.Add(icon);
                DockPanel.SetDock(icon, Dock.Right);
                System.Windows.Controls.Image space = new System.Windows.Controls.Image();
                space.Height = 10;
                space.Width = 0.1;
                ConnectionStatusGrid.Children.Add(space);
                DockPanel.SetDock(space, Dock.Right);
                ConnectionStatusGrid.InvalidateVisual();
                pluginicons.Add(id, icon);
            }
            return icon;
        }

        private void controller_newPostersReady(object sender, EventArgs e)
        {
            updateDownloadStatus(false);
        }

        /// <summary>
        /// The download spinner shows while the controller fetches posters and hides again when
        /// they are ready.
        /// </summary>
        private void controller_gettingNewPosters(object sender, EventArgs e)
        {
            updateDownloadStatus(true);
        }

        /// <summary>
        /// Any movement brings the cursor back at once; hiding it again is left to mouseTimer.
        /// </summary>
        private void Form1_MouseMove(object sender, MouseEventArgs e)
        {
            LastMouseMove = DateTime.Now;
            if (IsHidden)
            {
                showmouseThread(true);
            }
        }
        /// <summary>
        /// Runs every second on a thread-pool thread. The cursor is hidden when at least
        /// TimeoutToHide has passed since the last move, it is not already hidden, and hiding is
        /// allowed. With a 5-second timeout and a move at t = 0 s, the first tick at or after t = 5
        /// s hides it.
        /// </summary>
        void mouseTimer_Elapsed(object sender, EventArgs e)
        {
            TimeSpan Timeout = DateTime.Now - LastMouseMove;
            if (Timeout >= TimeoutToHide & IsHidden == false && allowmousehide)
                showmouseThread(false);

            if (mplayerpostergrid.Visibility == System.Windows.Visibility.Visible && allowmousehide)
            {
                showmouseThread(false);
            }
        }

        /// <summary>
        /// Switches the cursor from any thread. A short-lived thread dispatches showmouse to the
        /// window's thread, and the caller returns immediately. When hiding is disabled, the
        /// request is turned into a show.
        /// </summary>
        private void showmouseThread(bool show)
        {
            try
            {
                ThreadStart updateUIDelegate = new ThreadStart(delegate
                {
                    if (!allowmousehide)
                    {
                        show = true;
                    }
                    this.Dispatcher.Invoke(new Action<bool>(showmouse), (new object[] { show }));
                });
                Thread a = new Thread(updateUIDelegate);
                a.Name = "ShowMouseThread";
                a.Start();
            }
            catch
            {
                //ignore
            }
        }

        /// <summary>
        /// Applies the cursor to the whole application through Mouse.OverrideCursor. When the
        /// window is maximised and allowMousemoveHide is set, the real pointer is also moved to the
        /// configured mouseHideX, mouseHideY screen position.
        /// </summary>
        private void showmouse(bool show)
        {

            if (show)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                IsHidden = false;
            }
            else
            {
                Mouse.OverrideCursor = Cursors.None;
                IsHidden = true;
            }
            if (this.WindowState == WindowState.Maximized)
            {
                if (Properties.Settings.Default.allowMousemoveHide)
                {
                    SetCursorPos(Properties.Settings.Default.mouseHideX, Properties.Settings.Default.mouseHideY);
                }

            }
            // Forces the new override cursor to take effect without waiting for the next mouse
            // move.
            Mouse.UpdateCursor();
        }

        //When we do CPU intensive work on the UI thread, we can call UIAllowUpdates about other UI elements to update.
        private void AllowUIToUpdate()
        {
            // Pushes a nested dispatcher frame and queues a Render-priority callback that ends it,
            // so queued work at Render priority or above, such as layout and drawing, runs before
            // this returns. It uses the calling thread's dispatcher, so it only helps on the UI
            // thread.
            try
            {
                DispatcherFrame frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render, new DispatcherOperationCallback(delegate(object parameter)
                {
                    frame.Continue = false;
                    return null;
                }), null);
                Dispatcher.PushFrame(frame);
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error in AllowUItoUpdate: " + ex.Message);
            }
        }
        //Show / HIDE LOCAL AND motionPosters
        //_________________________________________________________________

        [DllImport("User32.dll")]
        private static extern bool SetCursorPos(int X, int Y);

        /// <summary>
        /// Queues ShowTrailerWindow on the UI thread from a new thread. The method contains no
        /// await, so it runs synchronously and returns before the visibility changes.
        /// </summary>
        async void ShowTrailerWindowThread(bool show)
        {
            //handles the delegation of method invocation to worker thread
            ThreadStart updateUIDelegate = new ThreadStart(delegate { this.Dispatcher.Invoke(new Action<bool>(ShowTrailerWindow), (new object[] { show })); });
            Thread updateUIThread = new Thread(updateUIDelegate);
            updateUIThread.Name = "UpdateUI trailer window visibility";
            try
            {
                updateUIThread.Start();
            }
            catch
            {
                //ignore
            }
        }
        
        /// <summary>
        /// Same pattern for the motion-poster player grid; thread creation errors are ignored.
        /// </summary>
        async void ShowMotionPosterMPThread(bool show)
        {
            try
            {
                ThreadStart updateUIDelegate = new ThreadStart(delegate { this.Dispatcher.Invoke(new Action<bool>(ShowMotionPosterMP), (new object[] { show })); });
                Thread updateUIThread = new Thread(updateUIDelegate);
                updateUIThread.Name = "UpdateUI trailer window visibility";
                updateUIThread.Start();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same pattern for the web motion-poster control.
        /// </summary>
        async void ShowMotionPosterWBThread(bool show)
        {
            //handles the delegation of method invocation to worker thread
            ThreadStart updateUIDelegate = new ThreadStart(delegate { this.Dispatcher.Invoke(new Action<bool>(ShowMotionPosterWB), (new object[] { show })); });
            Thread updateUIThread = new Thread(updateUIDelegate);
            updateUIThread.Name = "UpdateUI trailer window visibility";
            try
            {
                updateUIThread.Start();
            }
            catch
            {
                //ignore
            }
        }

        /// <summary>
        /// Aborts the shared helper thread, then starts a new one that shows the connection text
        /// through UpdateUI(bool, string). On the first call the field is null, so Abort throws and
        /// the error is ignored.
        /// </summary>
        public async void updateConnectionStatus(System.Net.IPAddress ip, bool tcpConnected, string HostProperties)
        {
            try
            {
                updateUIThread.Abort();
            }
            catch
            {
                //ignore
            }
            try
            {
                //handles the delegation of method invocation to worker thread
                ThreadStart updateUIDelegate = new ThreadStart(delegate { this.Dispatcher.Invoke(new Action<bool, string>(UpdateUI), (new object[] { tcpConnected, HostProperties })); });
                updateUIThread = new Thread(updateUIDelegate);
                updateUIThread.Name = "UpdateUI Connection Status";
                updateUIThread.Start();
            }
            catch
            {
                //ignore
            }
        }

        /// <summary>
        /// Same abort-then-start pattern as updateConnectionStatus, applied to the registration
        /// text.
        /// </summary>
        public async void updateRegistrationStatus(String registrationText)
        {
            try
            {
                updateUIThread.Abort();
            }
            catch
            {
                //ignore
            }
            try
            {
                //handles the delegation of method invocation to worker thread
                ThreadStart updateUIDelegate = new ThreadStart(delegate { this.Dispatcher.Invoke(new Action<string>(UpdateUIRegistrationtext), (new object[] { registrationText })); });
                updateUIThread = new Thread(updateUIDelegate);
                updateUIThread.Name = "UpdateUI Registration Status";
                updateUIThread.Start();
            }
            catch
            {
                //ignore
            }
        }

        /// <summary>
        /// Same pattern for statusMessageText; showStatusMessage forwards here.
        /// </summary>
        public async void updateStatusMessage(String statusText)
        {
            try
            {
                updateUIThread.Abort();
            }
            catch
            {
                //ignore
            }
            try
            {
                //handles the delegation of method invocation to worker thread
                ThreadStart updateUIDelegate = new ThreadStart(delegate { this.Dispatcher.Invoke(new Action<String>(UpdateUIStatustext), (new object[] { statusText })); });
                updateUIThread = new Thread(updateUIDelegate);
                updateUIThread.Name = "UpdateUI Status Message";

                updateUIThread.Start();
            }
            catch
            {
                //ignore
            }
        }

        /// <summary>
        /// Uses a local thread and leaves updateUIThread alone, so spinner changes never abort a
        /// pending display update.
        /// </summary>
        public async void updateLoadingStatus(bool isLoading)
        {
            try
            {
                //handles the delegation of method invocation to worker thread
                ThreadStart updateUIDelegate = new ThreadStart(delegate { this.Dispatcher.Invoke(new Action<bool>(showLoadingSpinner), (new object[] {isLoading})); });
                Thread updateUIThread = new Thread(updateUIDelegate);
                updateUIThread.Name = "UpdateUI loading spinner";
                updateUIThread.Start();
            }
            catch
            {
                //ignore
            }
        }
        

        /// <summary>
        /// Carries a new viewport height from the player's event onto the UI thread.
        /// </summary>
        public async void UpdateVideoHeight(mPlayerWPFViewPort view, int height)
        {
            try
            {
                //handles the delegation of method invocation to worker thread
                ThreadStart updateUIDelegate = new ThreadStart(delegate { this.Dispatcher.Invoke(new Action<mPlayerWPFViewPort, int>(setVideoHeight), (new object[] { view, height })); });
                Thread updateUIThread = new Thread(updateUIDelegate);
                updateUIThread.Name = "UpdateUI postervideoheight";
                updateUIThread.Start();
            }
            catch
            {
                //ignore
            }
        }

        /// <summary>
        /// Download spinner counterpart of updateLoadingStatus, driven by the controller's poster
        /// events.
        /// </summary>
        public async void updateDownloadStatus(bool isLoading)
        {
            try
            {
                //handles the delegation of method invocation to worker thread
                ThreadStart updateUIDelegate = new ThreadStart(delegate { this.Dispatcher.Invoke(new Action<bool>(showDownloadSpinner), (new object[] { isLoading })); });
                Thread updateUIThread = new Thread(updateUIDelegate);
                updateUIThread.Name = "UpdateUI downloading spinner";
                updateUIThread.Start();
            }
            catch
            {
                //ignore
            }
        }

        /// <summary>
        /// Sends playback progress to UpdateUI(double, string, string, bool) on the UI thread;
        /// thread start failures are logged.
        /// </summary>
        public void updateTimeDelegate(double progress, String startTime, String endTime, bool visible)
        {
            //handles the delegation of method invocation to worker thread
            ThreadStart updateUIDelegate = new ThreadStart(delegate { this.Dispatcher.Invoke(new Action<double, String, String, Boolean>(UpdateUI), (new object[] { progress, startTime, endTime, visible })); });
            Thread updateUIThread = new Thread(updateUIDelegate);
            updateUIThread.Name = "UpdateUI time progress";
            try
            {
                updateUIThread.Start();
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error in updateTimeDelegate - " + e.Message);
            }
        }

        /// <summary>
        /// Shows or hides the trailer area, pausing the controller while it is shown and resuming
        /// it when hidden. It first aborts the shared helper thread, whichever update method
        /// started it.
        /// </summary>
        private void ShowTrailerWindow(bool show)
        {
            try
            {
                updateUIThread.Abort();
            }
            catch
            {
                //ignore
            }
            if (show)
            {
                MPlayerWPFControlgrid.Visibility = System.Windows.Visibility.Visible;
                controller.tPause();
            }
            else
            {
                MPlayerWPFControlgrid.Visibility = System.Windows.Visibility.Hidden;
                controller.tUnpause();
            }
        }

        /// <summary>
        /// Shows or hides the motion-poster player grid after aborting the shared helper thread.
        /// Showing the grid also requests that the cursor be hidden.
        /// </summary>
        private void ShowMotionPosterMP(bool show)
        {
            try
            {
                updateUIThread.Abort();
            }
            catch
            {
                //ignore
            }
            if (show)
            {
                mplayerpostergrid.Visibility = System.Windows.Visibility.Visible;
                showmouseThread(false);
            }
            else
            {
                mplayerpostergrid.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Hides the web control after loading a one-character page into it, which replaces
        /// whatever it was showing; errors are ignored.
        /// </summary>
        private void ShowMotionPosterWB(bool show)
        {
            try
            {
                if (show)
                {
                    MotionPosterWSC.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    MotionPosterWSC.LoadHTML(".");
                    MotionPosterWSC.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch { }
        }

        /// <summary>
        /// Progress values are applied only when progress is above 0, so a call with 0 and visible
        /// true keeps the previous readings. With visible false the bar and texts are reset and the
        /// time blocks hidden.
        /// </summary>
        private void UpdateUI(double progress, string startTime, string EndTime, bool visible)
        {
            try
            {
                if (progress > 0)
                {
                    progressbar.Value = progress;
                    TimeTextBlock.Text = startTime;
                    totalTimeTextBlock.Text = EndTime;
                }
                if (visible)
                {
                    totalTimeTextBlock_Copy.Visibility = System.Windows.Visibility.Visible;
                    totalTimeTextBlock_Copy1.Visibility = System.Windows.Visibility.Visible;
                    progressbar.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    progressbar.Value = 0;
                    TimeTextBlock.Text = "";
                    totalTimeTextBlock.Text = "";
                    //hide the time
                    totalTimeTextBlock_Copy.Visibility = System.Windows.Visibility.Hidden;
                    totalTimeTextBlock_Copy1.Visibility = System.Windows.Visibility.Hidden;
                    progressbar.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shows the host after the Connected prefix, or No Connection.
        /// </summary>
        public void UpdateUI(bool connectionStatus, string connectedHost)
        {
            if (connectionStatus)
            {
                connectonStatusText.Text =  "Connected: " +  connectedHost;
            }
            else
            {
                connectonStatusText.Text = "No Connection";
            }

        }
        public void UpdateUIRegistrationtext(String registrationText)
        {

            registrationStatusText.Text = registrationText;
        }
        public void UpdateUIStatustext(String registrationText)
        {

            statusMessageText.Text = registrationText;
        }

        public void setVideoHeight(mPlayerWPFViewPort view, int height)
        {
            view.Height = height;
        }

        private void showLoadingSpinner(bool show)
        {
            if (show)
            {
                loadingSpinner.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                loadingSpinner.Visibility = System.Windows.Visibility.Hidden;
            } 
        }
        private void showDownloadSpinner(bool show)
        {
            if (show)
            {

                downloadSpinner.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {

                downloadSpinner.Visibility = System.Windows.Visibility.Hidden;
            } 
        }

        /// <summary>
        /// Sets the header image. NoHeaderEffect is fixed at true, so the new image is simply
        /// assigned to currentHeader and StatusImage. The other branch keeps the previous image in
        /// oldHeader and runs ChangeHeader's fade.
        /// </summary>
        private void changeHeaderImage(BitmapImage newHeaderImage)
        {
            bool NoHeaderEffect = true; // for performance, maybe make this a user setting?
            try
            {
                if (NoHeaderEffect)
                {
                    currentHeader = newHeaderImage;
                    Application.Current.Dispatcher.Invoke(new Action(() => StatusImage.Source = currentHeader));
                }
                else
                {
                    try
                    {
                        oldHeader = currentHeader;
                    }
                    catch
                    {
                    }
                    try
                    {
                        currentHeader = newHeaderImage;
                    }
                    catch
                    {
                    }

                    try
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            StatusImage.Source = currentHeader;
                            OldStatusImage.Source = oldHeader;
                            OldStatusImage.Effect = null;
                        }));
                    }
                    catch { }

                    try
                    { 
                        ChangeHeader();
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error changing header Image : " + ex.Message);
            }
        }

        #region masterUpdateUI
        /// <summary>
        /// Applies one display to the window on the UI thread. It restarts the slideshow timer,
        /// stops trailers and showtimes, and loads background, tagline, ratings, header and logos.
        /// It then starts any motion poster, fades the metadata back in, and dims or undims for
        /// now-playing displays. Any exception is logged and the rest of the update is skipped.
        /// </summary>
        private void UpdateUI(MoviePosterCommon.PosterDisplayObject display)
        {

            // The previous display's timer is stopped and replaced, so its later ticks no longer
            // come from this field's timer. The new timer has no handler until the fanart branch
            // below wires one.
            posterTimer.Stop();
            posterTimer.Enabled = false;
            imageIndex = 0;
            // Counted from posterList, while the slideshow steps through fanartList, and used to
            // split the interval: upcomingPosterInterval 30 gives 30000 ms, and 3 posters make
            // subinterval 10000 ms.
            int imagelistcount = display.posterList == null ? 0 : display.posterList.Count;
            posterTimer = new System.Timers.Timer();
            int interval = Properties.Settings.Default.upcomingPosterInterval * 1000;
            subinterval = interval;
            
            // Metadata fades out before it changes and fades back in near the end of the update.
            this.FadeOut(MetadataGrid, null);
            try
            {
                PosterController.LogWriter.WriteLine("Updating UI started for " + display.title);

                // Both run before the new content appears; stopTrailer can block this UI thread
                // for about a second while it closes the player.
                clearShowTimes();
                stopTrailer();

                currentlyPlayingFile = display.filename;

                try
                {
                    // The outgoing picture becomes the lower layer of the next transition.
                    oldThumbnail = currentThumbnail;
                }
                catch
                { }
                imageList = display.fanartList;
                // With fanart, the slideshow timer takes over. Its first tick comes after 10 ms,
                // and posterTimer_Elapsed then stretches the interval to subinterval.
                if ((imageList != null) && (imageList.Count > 0))
                {
                    try
                    {
                        if (imagelistcount > 0)
                        {
                            subinterval = interval / imagelistcount;
                        }
                        posterTimer.Elapsed += new ElapsedEventHandler(posterTimer_Elapsed);
                        posterTimer.Interval = 10; //start as fast as we can.
                        posterTimer.Enabled = true;
                        posterTimer.Start();
                    }
                    catch { }
                }
                else
                {
                    try
                    {
                        // A motion poster on a display without fanart replaces poster and
                        // background with a 1 by 1 transparent bitmap, so no still artwork is
                        // drawn in the picture area.
                        if (ShowMotionPostersOnThisDisplay && display.ShowMotionPoster && display.motionPosterPath != null && display.motionPosterPath.Length > 3)
                        {
                            display.thumbnail = "transparent.png";
                            Bitmap img = new Bitmap(1, 1, PixelFormat.Format32bppArgb);
                            using (Graphics g = Graphics.FromImage(img))
                            {
                                g.Clear(System.Drawing.Color.Transparent);
                            }
                            display.poster = ImageGetter.GetBitmapFromImage(img);
                            display.background = "transparent.png";
                            display.fanartImage = ImageGetter.GetBitmapFromImage(img);
                        }
                        // Freezing needs a poster. If display.poster is null this throws, the
                        // message goes to the console, and the picture is not changed.
                        display.poster.Freeze();
                        //if there is no fanart atall we want to just not show anything for the bg.
                        if (display.fanartImage != null)
                        {
                            // GetAsFrozen yields a frozen copy that the image and other threads
                            // can share. Without fanart, an empty bitmap leaves the area blank.
                            currentThumbnail = (BitmapImage)display.fanartImage.GetAsFrozen();
                        }
                        else
                        {
                            currentThumbnail = new BitmapImage();
                        }
                        ThumbnailImage.Source = currentThumbnail;
                        OldThumbnailImage.Source = oldThumbnail;
                        OldThumbnailImage.Effect = null;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("error : " + ex.Message);
                    }
                    try
                    {
                        // Theater and theater-info displays always use a fade; null lets
                        // ApplyTransitionEffect pick a random active effect.
                        TransitionEffect selectedTransition = null;
                        // use the poster's transition effect, otherwise use the program settings
                        // Use fade in only for the poster switch - give the poster time to display.
                        if (display.type == PosterDisplayMediaType.in_theaters || display.type == PosterDisplayMediaType.TheaterInfo)
                        {
                            FadeTransitionEffect fade = new FadeTransitionEffect();
                            fade.Name = "Fade";
                            selectedTransition = fade;
                        }

                        ChangePhoto(true, selectedTransition);
                    }
                    catch
                    { }
                }

                try
                {
                    // The tagline is measured in an off-screen TextBlock with the same font
                    // settings and unlimited space, which gives its natural one-line width.
                    // taglineText is then sized to exactly that width.
                    TextBlock taglineTestText = new TextBlock();
                    taglineTestText.FontFamily = this.taglineText.FontFamily;
                    taglineTestText.FontSize = this.taglineText.FontSize;
                    taglineTestText.FontStyle = this.taglineText.FontStyle;
                    taglineTestText.FontWeight = this.taglineText.FontWeight;
                    taglineTestText.FontStretch = this.taglineText.FontStretch;
                    taglineTestText.Text = display.tagline;
                    taglineTestText.UpdateLayout();
                    taglineTestText.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    this.taglineText.Width = taglineTestText.DesiredSize.Width;
                    this.taglineText.Text = display.tagline;
                    taglineTestText = null;

                }
                catch
                {
                    // "problem animating tagline";
                }

                StarGrid.Visibility = System.Windows.Visibility.Hidden;
                // Rotten Tomatoes ratings are shown when the audience rating string is longer than
                // five characters; otherwise the star grid is used.
                if ((display.RTaudienceRating != null) && display.RTaudienceRating.Length > 5)
                {
                    try
                    {
                        StarGrid.Visibility = System.Windows.Visibility.Hidden;
                        RottenTomatoesGrid.Visibility = System.Windows.Visibility.Visible;
                        RTcriticImage.Source = ImageGetter.getRottenTomatoesImage(display.RTcriticRating);
                        RTaudienceImage.Source = ImageGetter.getRottenTomatoesImage(display.RTaudienceRating);
                        CriticScoreText.Text = display.RTcriticScore;
                        AudienceScoreText.Text = display.RTaudienceScore;
                    }
                    catch { }
                }
                else
                {
                    RottenTomatoesGrid.Visibility = System.Windows.Visibility.Hidden;
                    // Stars show only for a positive TMDB average, scaled from the 0–10 range to a
                    // fraction, so 7.4 becomes 0.74.
                    if (display.TmdbVoteAverage > 0)
                    {
                        StarGrid.Visibility = System.Windows.Visibility.Visible;
                        starRating.Value = (display.TmdbVoteAverage / 10);
                    }
                    else
                    {
                        StarGrid.Visibility = System.Windows.Visibility.Hidden;
                    }
                }

                // A user-chosen header wins unless it is unknown. headerStatus records which one
                // is shown, so the banner timer knows whether to cycle.
                if (display.userHeader == PosterDisplayHeader.unknown)
                {
                    currentHeader = ImageGetter.getHeaderImage(display.header);
                    StatusImage.Source = currentHeader;
                    this.headerStatus = display.header;
                }
                else
                {
                    currentHeader = ImageGetter.getHeaderImage(display.userHeader);
                    StatusImage.Source = currentHeader;
                    this.headerStatus = display.userHeader;

                }
                // MPAA logos come from the current theme's Logos/MPAA folder under
                // defaultThemesPath.
                mpaaImage.Source = ImageGetter.getMpaaImage(display.mpaaRating,
                    Path.Combine(locations.defaultThemesPath, Properties.Settings.Default.Theme, "Logos", "MPAA"));
                studioImage.Source = ImageGetter.getStudioImage(display.studio);
                resolutionImage.Source = ImageGetter.getResolutionImage(display.resolution);
                audioFormatImage.Source = ImageGetter.getAudioFormatImage(display.audioCodec, display.audioChanels);
                aspectImage.Source = ImageGetter.getAspectImage(display.aspectRatio);
                // Stored for later use: the trailer key and icon read previewUrl, and
                // showCurrentMotionPoster reads motionPosterPath.
                previewUrl = display.trailerURL;
                motionPosterPath = display.motionPosterPath;

                // Paths of three characters or fewer are treated as absent.
                if (ShowMotionPostersOnThisDisplay && display.ShowMotionPoster && motionPosterPath != null && motionPosterPath.Length > 3)
                {
                    showCurrentMotionPoster();
                }

                // The trailer icon appears only when ShowTrailerIcon is set and the URL is longer
                // than seven characters.
                if (Properties.Settings.Default.ShowTrailerIcon && display.trailerURL != null && display.trailerURL.Length > 7)
                {
                    TrailerImage.Visibility = System.Windows.Visibility.Visible;
                }
                else//don't show the trailer icon if we cant play a trailer (doesnt have trailerURL)
                {
                    stopTrailer();
                    TrailerImage.Visibility = System.Windows.Visibility.Hidden;
                }

                PosterController.LogWriter.WriteLine("Updating UI Finished");

                try
                {
                    this.FadeIn(MetadataGrid, null);
                }
                catch
                {
                }

                // A now-playing display dims the whole window once when dimForNowPlaying is set;
                // the first later display with another header undims it.
                if (display.header == PosterDisplayHeader.now_playing && Properties.Settings.Default.dimForNowPlaying)
                {
                    if (!dimmed)
                    {
                        dimmed = true;
                        WindowFadeOut(WindowGrid, null);
                    }
                }
                else
                {
                    if (dimmed)
                    {
                        WindowFadeIn(WindowGrid, null);
                        dimmed = false;
                    }
                }
            }
            catch (Exception e)
            {
                // A failure after the early FadeOut leaves the metadata faded, because FadeIn sits
                // inside the same try.
                PosterController.LogWriter.WriteLine("Error Updating UI - " + e.Message);
            }
         }


        /// <summary>
        /// Runs on a thread-pool thread. After the first quick tick the interval becomes
        /// subinterval, which must be positive. System.Timers.Timer rejects an interval of zero or
        /// less, so an upcomingPosterInterval of 0 stops the slideshow at this line.
        /// </summary>
        private void posterTimer_Elapsed(object sender, EventArgs e)
        {
            
            posterTimer.Interval = subinterval;
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => showNextPoster()));

        }

        /// <summary>
        /// Shows imageList[imageIndex] with a fade and advances the index. At the end of the list
        /// the timer keeps ticking but nothing changes: with three images, indices 0, 1 and 2 are
        /// shown and later ticks do nothing until the next UpdateUI.
        /// </summary>
        private void showNextPoster()
        {
            if (imageIndex < imageList.Count)
            {
                try
                {
                    oldThumbnail = currentThumbnail;
                    PosterController.LogWriter.WriteLine("Showing Poster " + (imageIndex + 1) + " of " + imageList.Count);
                    currentThumbnail = (BitmapImage)imageList[imageIndex].GetAsFrozen();
                    imageIndex++;
                    // Integer division, so a subinterval of 7500 ms is logged as 7 seconds.
                    PosterController.LogWriter.WriteLine("Next Image for this poster will show in " + (subinterval/1000) + " seconds");
                    ThumbnailImage.Source = currentThumbnail;
                    OldThumbnailImage.Source = oldThumbnail;
                    OldThumbnailImage.Effect = null;
                        TransitionEffect selectedTransition = null;
                        // Playlist backgrounds need fade effect in between
                        FadeTransitionEffect fade = new FadeTransitionEffect();
                        fade.Name = "Fade";
                        selectedTransition = fade;

                        ChangePhoto(true, selectedTransition);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error showing landscape poster: " + e.Message);
                }

            }
        }

        /// <summary>
        /// Entry point for showing a display from any thread. It stores the poster and stops any
        /// running motion poster. It then starts a helper thread that runs UpdateUI on the window's
        /// dispatcher, and the caller does not wait for that update.
        /// </summary>
        public void InvokeDisplayUpdate(PosterDisplayObject display, string threadName)
        {
            isUpdated = false;
            try
            {
                currentPoster = display;
                currentlyPlayingFile = display.filename;
                updateLoadingStatus(true);
                try
                {
                    // Stopping motion posters here can sleep for about a second. Errors are
                    // swallowed so the update still goes ahead.
                    stopMotionPosterMP();
                    if (MotionPosterWSC.Visibility == System.Windows.Visibility.Visible)
                    {
                        stopMotionPosterWB();
                    }
                }
                catch { }

                try
                {

                    //handles the delegation of method invocation to worker thread
                    ThreadStart updateUIDelegate = new ThreadStart(delegate { this.Dispatcher.Invoke(new Action<PosterDisplayObject>(UpdateUI), (new object[] { display })); });
                    updateUIThread = new Thread(updateUIDelegate);
                    while ((updateUIThread.ThreadState != ThreadState.Stopped) && (updateUIThread.ThreadState != ThreadState.Unstarted) && (updateUIThread.ThreadState != ThreadState.Aborted))
                    {
                        Thread.Sleep(100);
                        updateUIThread.Abort();
                    }
                        updateUIThread = new Thread(updateUIDelegate);
                        updateUIThread.Name = threadName;
                    updateUIThread.Start();
                }
                catch (Exception ex)
                {
                    PosterController.LogWriter.WriteLine("Error in InvokeDisplayUpdate: " + ex.Message);
                }
                // isUpdated turns true once the thread has started, not when UpdateUI has
                // finished.
                updateLoadingStatus(false);
                isUpdated = true;
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("ERROR INVOKING DISPLAY UPDATE: " + ex.Message);
            }
        }

        /// <summary>
        /// Chooses the player by file extension, compared in lower case so .MP4 and .mp4 match.
        /// .swf and .gif open in the web control, the listed video extensions open in the looping
        /// player, and any other extension shows nothing. Each failure is logged with its path.
        /// </summary>
        public void showCurrentMotionPoster()
        {
            if (ShowMotionPostersOnThisDisplay && motionPosterPath != null && motionPosterPath.Length > 3)
            {

                string ext = Path.GetExtension(motionPosterPath).ToLower();
                switch (ext)
                {
                    case ".swf":
                        try
                        {
                            showMotionPosterWB(motionPosterPath);
                        }
                        catch (Exception ex)
                        {
                            PosterController.LogWriter.WriteLine("Failed to show MotionPosterWB for " + motionPosterPath + " - " + ex.Message);
                        }
                        break;
                    case ".gif":
                        try
                        {
                            showMotionPosterWB(motionPosterPath);
                        }
                        catch (Exception ex)
                        {
                            PosterController.LogWriter.WriteLine("Failed to show MotionPosterWB for " + motionPosterPath + " - " + ex.Message);
                        }
                        break;
                    case ".mp4":
                        try
                        {
                            showMotionPosterMP(motionPosterPath);
                        }
                        catch (Exception ex)
                        {
                            PosterController.LogWriter.WriteLine("Failed to show MotionPosterMP for " + motionPosterPath + " - " + ex.Message);
                        }
                        break;
                    case ".avi":
                        try
                        {
                            showMotionPosterMP(motionPosterPath);
                        }
                        catch (Exception ex)
                        {
                            PosterController.LogWriter.WriteLine("Failed to show MotionPosterMP for " + motionPosterPath + " - " + ex.Message);
                        }
                        break;
                    case ".mkv":
                        try
                        {
                            showMotionPosterMP(motionPosterPath);
                        }
                        catch (Exception ex)
                        {
                            PosterController.LogWriter.WriteLine("Failed to show MotionPosterMP for " + motionPosterPath + " - " + ex.Message);
                        }
                        break;
                    case ".m4v":
                        try
                        {
                            showMotionPosterMP(motionPosterPath);
                        }
                        catch (Exception ex)
                        {
                            PosterController.LogWriter.WriteLine("Failed to show MotionPosterMP for " + motionPosterPath + " - " + ex.Message);
                        }
                        break;
                    case ".mov":
                        try
                        {
                            showMotionPosterMP(motionPosterPath);
                        }
                        catch (Exception ex)
                        {
                            PosterController.LogWriter.WriteLine("Failed to show MotionPosterMP for " + motionPosterPath + " - " + ex.Message);
                        }
                        break;
                    case ".flv":
                        try
                        {
                            showMotionPosterMP(motionPosterPath);
                        }
                        catch (Exception ex)
                        {
                            PosterController.LogWriter.WriteLine("Failed to show MotionPosterMP for " + motionPosterPath + " - " + ex.Message);
                        }
                        break;
                    case ".mpg":
                        try
                        {
                            showMotionPosterMP(motionPosterPath);
                        }
                        catch (Exception ex)
                        {
                            PosterController.LogWriter.WriteLine("Failed to show MotionPosterMP for " + motionPosterPath + " - " + ex.Message);
                        }
                        break;

                    case ".divx":
                        try
                        {
                            showMotionPosterMP(motionPosterPath);
                        }
                        catch (Exception ex)
                        {
                            PosterController.LogWriter.WriteLine("Failed to show MotionPosterMP for " + motionPosterPath + " - " + ex.Message);
                        }
                        break;
                    case ".xvid":
                        try
                        {
                            showMotionPosterMP(motionPosterPath);
                        }
                        catch (Exception ex)
                        {
                            PosterController.LogWriter.WriteLine("Failed to show MotionPosterMP for " + motionPosterPath + " - " + ex.Message);
                        }
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Builds and shows the theater logo screen. A call from another thread is re-run
        /// synchronously on the window's thread first, because the method stops the players and
        /// reads element state.
        /// </summary>
        public void showTheaterInfo()
        {
            if (!Dispatcher.CheckAccess()) { Dispatcher.Invoke(() => showTheaterInfo()); return; }
            stopTrailer();
            stopMotionPosterMP();
            stopMotionPosterWB();
            ImageGetter.FixedSize(ImageGetter.getTheaterLogo(), PosterController.fanartWidth, PosterController.fanartHeight, null, "center");
            // The logo is fitted to the fanart size and centred, then frozen so the bitmap can
            // cross to the update thread.
            BitmapImage BIMG = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(ImageGetter.getTheaterLogo(), PosterController.fanartWidth, PosterController.fanartHeight, null, "center"));
            BIMG.Freeze();
            PosterDisplayObject newDisplay = new PosterDisplayObject();
            newDisplay.poster = BIMG;
            newDisplay.fanartImage = BIMG;
            newDisplay.header = PosterDisplayHeader.in_theaters;
            // The TheaterInfo type makes UpdateUI use a fade instead of a random effect.
            newDisplay.type = PosterDisplayMediaType.TheaterInfo;

            newDisplay.tagline = Properties.Settings.Default.TheaterInfoTagline;

            InvokeDisplayUpdate(newDisplay, "Invoke Show Theater Info");
        }

        /// <summary>
        /// Switches to the blank showtimes screen on the UI thread. It stops all media, starts a
        /// metadata fade-out on a separate thread, and queues a display with an empty poster, no
        /// fanart and the in-theaters header forced as the user header.
        /// </summary>
        public void showShowtimeInfo()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                stopTrailer();
                stopMotionPosterMP();
                stopMotionPosterWB();

                BitmapImage BIMG = new BitmapImage();
                BIMG.Freeze();


                PosterDisplayObject newDisplay = new PosterDisplayObject();
                newDisplay.poster = BIMG;
                newDisplay.header = PosterDisplayHeader.in_theaters;
                newDisplay.userHeader = PosterDisplayHeader.in_theaters;

                newDisplay.tagline = "";

                Thread fadeOutThread = new Thread(fadeoutthread);
                fadeOutThread.Start();

                InvokeDisplayUpdate(newDisplay, "Invoke Show showtime Info");
            }));
        }
        public void fadeoutthread(){
            FadeOut(MetadataGrid, null); }

        /// <summary>
        /// Rotates the content and swaps window width and height for quarter turns. angle/90 uses
        /// integer division: 90 gives 1 and 270 gives 3, both odd, so the stored width becomes the
        /// height. 0 and 180 keep the sizes, and so does 45, which gives 0.
        /// </summary>
        private void setRotation(int angle)
        {
            WindowGrid.LayoutTransform = new RotateTransform(angle);
            if ((angle/90) % 2 != 0)
            {
                Window.Height = width;
                Window.Width = height;
            }
            else
            {
                Window.Height = height;
                Window.Width = width;      
            }
        }
        //BUTTON EVENTS
        //______________________________________________________

        #region FormEvents



        private void Window_Closed_1(object sender, EventArgs e)
        {
            // Stops the shared helper thread when the window closes; a null thread is ignored.
            try
            {
                updateUIThread.Abort();
            }
            catch
            {
                //ignore
            }
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
                this.Close();
        }
        #endregion

        #region ToolBarEvents
        /// <summary>
        /// The controller is stopped before the window closes, and quit runs last.
        /// </summary>
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            controller.stop();
            this.Close();
            controller.quit();
        }

        /// <summary>
        /// Shows the settings dialog modally, with the cursor visible and mouse hiding and IR input
        /// disabled for its duration. A true result restarts the application and returns without
        /// restarting mouseTimer. Cancel or close restores the timer and reloads the theater
        /// screen.
        /// </summary>
        private void showSettings()
        {
            mouseTimer.Stop();
            showmouseThread(true);
            controller.enableMouseHide(false);
            controller.enableIrProcessing(false);
 
            SettingsWindow settings = new SettingsWindow(controller);
            settings.ShowDialog();
          
            controller.enableIrProcessing(true);
            controller.enableMouseHide(true);
            if(settings.DialogResult!= null){
                if (((Boolean)settings.DialogResult))
                {
                controller.restartApp();
                return;
            }
            }
            
            
            mouseTimer.Start();
            showTheaterInfo();
        }

        /// <summary>
        /// Same modal pattern for registration, without changing the controller's input settings.
        /// </summary>
        private void showRegistration()
        {
            try
            {
           
                mouseTimer.Stop();
                showmouseThread(true);
               
                RegistrationWindow registration = new RegistrationWindow();
                registration.ShowDialog();
              
                mouseTimer.Start();
                showTheaterInfo();
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error showing registration Window: " + e.Message);
            }
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            showSettings();
        }

       

        private void CloseButton_Copy_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Normal)
            {
                WindowState = WindowState.Maximized;
                Hide();                
          Show();
            }
            else
            {
                WindowState = WindowState.Normal;
            }
        }
        #endregion
        #endregion
        
        /// <summary>
        /// Plays the URL only when trailers are enabled for this display. nfo_tools classifies it,
        /// and types other than youtube and local are ignored.
        /// </summary>
        public void playTrailer(String TrailerUrl)
        {
            if (ShowTrilersOnThisDisplay)
            {
                PosterDisplayTrailerType thisTrailerType = PosterUtilities.nfo_tools.getTrailerType(TrailerUrl);
                switch (thisTrailerType)
                {
                    case PosterDisplayTrailerType.youtube:
                        playYouTubeVideo(TrailerUrl);
                        break;
                    case PosterDisplayTrailerType.local:
                        playLocalVideo(TrailerUrl);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Starts a motion poster in its own player context, replacing the previous one. The grid
        /// is shown first, the player is bound to MPlayerWPFControlPoster's handle with the built
        /// options, and the file is opened with the controller's timeout. A null or empty path does
        /// nothing.
        /// </summary>
        private void playLocalVideoPoster(String path, bool loop)
        {
            if (path != null && path.Length > 0)
            {
                mplayerposter = new MPlayer.DotNet.MPlayerContext();
                //Hook MPlayer.StateChanged Event to get notifications
                mplayerposter.EndOfStream += new EventHandler(mplayerposter_EndOfStream);
                mplayerposter.PlayBackStarted += new EventHandler(mplayerposter_PlayBackStarted);
                mplayerposter.ExecutablePath = PosterController.mPlayerLocation;
                mplayerposter.ExecutableName = "mplayer.exe";
                mplayer.VideoMode = MPlayer.DotNet.MPlayerVideoModeName.ThreeOneTwoFormat;
                //set YoutubeDL path in case there is a youtube url in queue
                mplayerposter.YoutubeDLExecutablePath = PosterController.mPlayerLocation;
                mplayerposter.YoutubeDLExecutableName = "youtube-dl.exe";
                mplayerposter.YoutubeCookiePath = PosterController.mPlayerLocation + "ytcookie.txt";

                List<string> options = new List<string>();
                // Rotation is matched as text: 90, 180 and 270 each add a player option, while 0
                // and any other value add none.
                switch (rotation.ToString())//for the life of me I cannot find the mplayer flag format for rotate...  http://en.wikibooks.org/wiki/MPlayer/Command_Line_Tricks#Mirroring.2FRotating_Video
                {
                    case "0":
                        break;
                    case "90":
                        options.Add("vf rotate=1");
                        break;
                    case "180":
                        options.Add("flip");
                        break;
                    case "270":
                        options.Add("vf rotate=2");
                        break;
                    default:
                        break;
                }
                // The audio device comes from the mPlayerAudioDevice setting, not audioDevice, and
                // MuteOn forces volume 0.
                options.Add("-ao dsound:device=" + Properties.Settings.Default.mPlayerAudioDevice);
                options.Add("-fixed-vo");
                if (Properties.Settings.Default.MuteOn)
                {
                    options.Add("-volume 0");
                }
                else
                {
                    options.Add("-volume " + volume);
                }
                options.Add("-monitoraspect 16:9");
                //loop
                if (loop)
                {
                    // A loop count of 0 makes the player repeat the file endlessly.
                    options.Add("-loop 0");
                }
                // The grid becomes visible through a helper thread, so it may appear after
                // Initialize has begun.
                ShowMotionPosterMPThread(true);
                mplayerposter.Initialize(MPlayerWPFControlPoster.handle(), options);
                PosterController.LogWriter.WriteLine("Playing motion Poster File: " + path);

                mplayerposter.OpenFile(path, PosterController.mplayertimeout);
            }
        }

        /// <summary>
        /// Scales the viewport height to the video's aspect ratio at a fixed base of 103. A 1920 by
        /// 1080 video gives 1080/1920 = 0.5625, times 103 = 57.94, floored to 57. A reported width
        /// of 0 makes the ratio infinite, and Convert.ToInt32 throws.
        /// </summary>
        private void mplayerposter_PlayBackStarted(object sender, EventArgs e)
        {
            int height = ((MPlayer.DotNet.MPlayerContext)sender).VideoHeight;
            int width = ((MPlayer.DotNet.MPlayerContext)sender).VideoWidth;
            double hscale = 1 / ((double)width / (double)height);
            double newheight = hscale * 103;
            UpdateVideoHeight(MPlayerWPFControlPoster, Convert.ToInt32(Math.Floor(newheight)));

        }

        private void mplayerposter_EndOfStream(object sender, EventArgs e)
        {

            PosterController.LogWriter.WriteLine("mPlayer motionPoster playback has ended." );
        }
        
        #region YouTubeDL - mPlayer Initialization

        /// <summary>
        /// Plays a YouTube trailer in the trailer context. After the shared setup it adds on-top,
        /// no-fontconfig and cookie-file options and picks the stream format from youtubefmt. A
        /// value lacking the site prefix is treated as a bare video id and prefixed with the /v/
        /// address form.
        /// </summary>
        private void playYouTubeVideo(String TrailerUrl)
        {
            if (TrailerUrl != null && TrailerUrl.Length > 0)
            {
                mplayer = new MPlayer.DotNet.MPlayerContext();
                mplayer.EndOfStream += new EventHandler(mplayer_EndOfStream);
                mplayer.PlayBackStarted += new EventHandler(mplayer_PlayBackStarted);
                mplayer.ExecutablePath = PosterController.mPlayerLocation;
                mplayer.ExecutableName = "mplayer.exe";
                mplayer.VideoMode = MPlayer.DotNet.MPlayerVideoModeName.ThreeOneTwoFormat;
                
                //set YoutubeDL path in case there is a youtube url in queue
                mplayer.YoutubeDLExecutablePath = PosterController.mPlayerLocation;
                mplayer.YoutubeDLExecutableName = "youtube-dl.exe";
                mplayer.YoutubeCookiePath = PosterController.mPlayerLocation + "ytcookie.txt";

                List<string> options = new List<string>();
                switch (rotation.ToString())//for the life of me I cannot find the mplayer flag format for rotate...  http://en.wikibooks.org/wiki/MPlayer/Command_Line_Tricks#Mirroring.2FRotating_Video
                {
                    case "0":
                        break;
                    case "90":
                        options.Add("vf rotate=1");
                        break;
                    case "180":
                        options.Add("flip");
                        break;
                    case "270":
                        options.Add("vf rotate=2");
                        break;
                    default:
                        break;
                }
                options.Add("-ao dsound:device=" + audioDevice);
                options.Add("-fixed-vo");
                options.Add("-monitoraspect 16:9");
                options.Add("-ontop");
                options.Add("-nofontconfig");
                // The cookie path is wrapped in quotes, so a folder name with spaces stays one
                // argument.
                options.Add("-cookies-file \"" + mplayer.YoutubeCookiePath + "\" ");
           
                if (Properties.Settings.Default.MuteOn)
                {
                    options.Add("-volume 0");
                }
                else
                {
                    options.Add("-volume " + volume);
                }

                // Shows the trailer area, which also pauses the controller through
                // ShowTrailerWindow.
                ShowTrailerWindowThread(true);
                mplayer.Initialize(MPlayerWPFControl1.handle(), options);
                mplayer.fmt = Properties.Settings.Default.youtubefmt.ToString();//hd 720
                if (!TrailerUrl.Contains("http://www.youtube.com/"))
                {
                    
                    TrailerUrl = "http://www.youtube.com/v/" + TrailerUrl;
                }

                PosterController.LogWriter.WriteLine("Playing trailer Stream: " + TrailerUrl);
                mplayer.OpenYouTubeStream(TrailerUrl);
            }
        }
        /// <summary>
        /// Same height rule as the motion-poster handler, applied to the trailer viewport.
        /// </summary>
        void mplayer_PlayBackStarted(object sender, EventArgs e)
        {
            int height = ((MPlayer.DotNet.MPlayerContext)sender).VideoHeight;
            int width = ((MPlayer.DotNet.MPlayerContext)sender).VideoWidth;
            double hscale = 1 / ((double)width / (double)height);
            double newheight = hscale * 103;
            UpdateVideoHeight(MPlayerWPFControl1, Convert.ToInt32(Math.Floor(newheight)));

        }

        /// <summary>
        /// Plays a trailer file from disk with the same options as the YouTube path except the
        /// cookie file, using the controller's normal open timeout.
        /// </summary>
        private void playLocalVideo(String TrailerUrl)
        {
            if (TrailerUrl != null && TrailerUrl.Length > 0)
            {
                mplayer = new MPlayer.DotNet.MPlayerContext();
                //Hook MPlayer.StateChanged Event to get notifications
                mplayer.EndOfStream += new EventHandler(mplayer_EndOfStream);
                mplayer.PlayBackStarted += new EventHandler(mplayer_PlayBackStarted);
                mplayer.ExecutablePath = PosterController.mPlayerLocation;
                mplayer.ExecutableName = "mplayer.exe";
                //set YoutubeDL path in case there is a youtube url in queue
                mplayer.YoutubeDLExecutablePath = PosterController.mPlayerLocation;
                mplayer.YoutubeDLExecutableName = "youtube-dl.exe";
                mplayer.YoutubeCookiePath = PosterController.mPlayerLocation + "ytcookie.txt";

                List<string> options = new List<string>();
                switch (rotation.ToString())//for the life of me I cannot find the mplayer flag format for rotate...  http://en.wikibooks.org/wiki/MPlayer/Command_Line_Tricks#Mirroring.2FRotating_Video
                {
                    case "0":
                        break;
                    case "90":
                        options.Add("vf rotate=1");
                        break;
                    case "180":
                        options.Add("flip");
                        break;
                    case "270":
                        options.Add("vf rotate=2");
                        break;
                    default:
                        break;
                }
                options.Add("-ao dsound:device=" + audioDevice);
                options.Add("-monitoraspect 16:9");
                options.Add("-fixed-vo");
                if (Properties.Settings.Default.MuteOn)
                {
                    options.Add("-volume 0");
                }
                else
                {
                    options.Add("-volume " + volume);
                }
                options.Add("-ontop");
                options.Add("-nofontconfig");
                ShowTrailerWindowThread(true);
                mplayer.Initialize(MPlayerWPFControl1.handle(), options);
                mplayer.fmt = Properties.Settings.Default.youtubefmt.ToString();//hd 720
                PosterController.LogWriter.WriteLine("Playing trailer File: " + TrailerUrl);
                mplayer.OpenFile(TrailerUrl, PosterController.mplayertimeout);
            }
        }
        
    

        

       /// <summary>
       /// Warms up the trailer player by playing init.avi from the player folder, if present, with
       /// the trailer area hidden and twenty times the normal open timeout. Its end of stream runs
       /// mplayer_EndOfStream, which sets mplayerInitialized and so enables stopTrailer. Errors
       /// only reach the console.
       /// </summary>
       private void initMplayer()
        {
            try
            {
                string file = Path.Combine(PosterController.mPlayerLocation, "init.avi");//start - load init movie
                if (file != null && file.Length > 0 && File.Exists(file))
                {

                    mplayer = new MPlayer.DotNet.MPlayerContext();
                    //Hook MPlayer.StateChanged Event to get notifications
                    mplayer.EndOfStream += new EventHandler(mplayer_EndOfStream);
                    mplayer.PlayBackStarted += new EventHandler(mplayer_PlayBackStarted);
                    mplayer.ExecutablePath = PosterController.mPlayerLocation;
                    mplayer.ExecutableName = "mplayer.exe";
                    //set YoutubeDL path in case there is a youtube url in queue
                    mplayer.YoutubeDLExecutablePath = PosterController.mPlayerLocation;
                    mplayer.YoutubeDLExecutableName = "youtube-dl.exe";
                    mplayer.YoutubeCookiePath = PosterController.mPlayerLocation + "ytcookie.txt";

                    List<string> options = new List<string>();
                    switch (rotation.ToString())//for the life of me I cannot find the mplayer flag format for rotate...  http://en.wikibooks.org/wiki/MPlayer/Command_Line_Tricks#Mirroring.2FRotating_Video
                    {
                        case "0":
                            break;
                        case "90":
                            options.Add("vf rotate=1");
                            break;
                        case "180":
                            options.Add("flip");
                            break;
                        case "270":
                            options.Add("vf rotate=2");
                            break;
                        default:
                            break;
                    }
                    options.Add("-ao dsound:device=" + audioDevice);
                    options.Add("-monitoraspect 16:9");
                    options.Add("-fixed-vo");

                    if (Properties.Settings.Default.MuteOn)
                    {
                        options.Add("-volume 0");
                    }
                    else
                    {
                        options.Add("-volume " + volume);
                    }
                    options.Add("-ontop");
                    options.Add("-nofontconfig");
                    // Hiding goes through ShowTrailerWindow, which also resumes the controller.
                    ShowTrailerWindowThread(false);
                    mplayer.Initialize(MPlayerWPFControl1.handle(), options);
                    mplayer.fmt = Properties.Settings.Default.youtubefmt.ToString();//hd 720
                    PosterController.LogWriter.WriteLine("Initializing mPlayer on DisplayID" + displayid + ":Playing File: " + file);
                    mplayer.OpenFile(file, PosterController.mplayertimeout * 20);
                }//: load init movie
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error initializing mPlayer: " + ex.Message);
            }
        }

        
        

        /// <summary>
        /// Hides the trailer area and closes the player five times with 200 ms pauses, blocking the
        /// caller for about one second. Nothing happens until mplayerInitialized is set.
        /// </summary>
        private  void stopTrailer()
        {
            if (mplayerInitialized)
            {
                ShowTrailerWindowThread(false);
                //try stopping the player multiple times to handle issues with loading youtube urls
                for (int i = 0; i < 5; i++)
                {
                    mplayer.CloseAll();
                    System.Threading.Thread.Sleep(200); //timeout to wait for mplayer to close the url
                }
            }
        }

              

        /// <summary>
        /// Runs only while the motion-poster grid is visible. It hides the grid and closes the
        /// player five times, blocking for about one second.
        /// </summary>
        private  void stopMotionPosterMP()
        {
            if (mplayerpostergrid.Visibility == System.Windows.Visibility.Visible)
            {
                ShowMotionPosterMPThread(false);
                //try stopping the player multiple times to handle issues with loading  urls
                for (int i = 0; i < 5; i++)
                {
                    mplayerposter.CloseAll();
                    System.Threading.Thread.Sleep(200); //timeout to wait for mplayer to close the url
                }
            }
        }

        /// <summary>
        /// Hides the web motion poster only while it is showing.
        /// </summary>
        private void stopMotionPosterWB()
        {
            if (MotionPosterWSC.Visibility == System.Windows.Visibility.Visible)
            {
                ShowMotionPosterWBThread(false);
            }
        }

        /// <summary>
        /// Playback in the trailer context has ended. The player is marked initialised, which lets
        /// stopTrailer act, and the area is then hidden and the controller resumed.
        /// </summary>
        void mplayer_EndOfStream(object sender, EventArgs e)
        {
            PosterController.LogWriter.WriteLine("mPlayer trailer playback has ended.");
            mplayerInitialized = true;
            this.stopTrailer();
        }
        #endregion

        #region mediaButtons

        /// <summary>
        /// A double click opens the picture's context menu.
        /// </summary>
        private void ThumbnailImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
             ThumbnailImage.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// The trailer icon toggles playback: a hidden player area starts the current trailer, and
        /// a visible one stops it.
        /// </summary>
        private void TrailerImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (MPlayerWPFControlgrid.Visibility == Visibility.Hidden)
            {
                playTrailer(previewUrl);

            }
            else
            {
                stopTrailer();
            }
        }

        /// <summary>
        /// Keyboard shortcuts: T toggles the trailer, A asks for alternate posters, the arrows move
        /// through posters, and Space toggles pause. P shows showtimes, numpad plus and minus
        /// change the trailer volume, and 0 sends m to the trailer player.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            var key = e.Key;
            switch (key)
            {
                case Key.T:
                    showTrailer(previewUrl);
                    break;
                case Key.A:
                    controller.testGetAlternatePosters();
                    break;
                case Key.Left:
                    controller.showPrevious();
                    break;
                case Key.Right:
                    controller.showNext();
                    break;
                case Key.Space:
                    controller.TogglePause();
                    break;
                case Key.P:
                    controller.displayShowtimes();
                    break;
                case Key.Add:
                    // Steps of 5, clamped to 0–100: 97 becomes 100 instead of 102, and 3 becomes 0
                    // instead of -2. The value goes to the current trailer context as an absolute
                    // volume; the motion-poster player picks it up only when next started.
                    if (volume < 100)
                    {
                        volume = volume + 5;
                        if (volume > 100)
                        {
                            volume = 100;
                        }

                    }
                    mplayer.SendCommand("volume " + volume + " 1");
                    break;
                case Key.Subtract:
                    if (volume > 0)
                    {
                        volume = volume - 5;
                        if (volume < 0)
                        {
                            volume = 0;
                        }
                    }
                    mplayer.SendCommand("volume " + volume + " 1");
                    break;
                case Key.D0:
                    mplayer.SendCommand("m");
                    break;
                default:
                    break;
            }


        }

        /// <summary>
        /// Toggles the given trailer after moving to the window's thread; whether it plays or stops
        /// depends on the trailer area's visibility.
        /// </summary>
        public void showTrailer(String TrailerUrl)
        {
            if (!Dispatcher.CheckAccess()) { Dispatcher.Invoke(() => showTrailer(TrailerUrl)); return; }
            if (MPlayerWPFControlgrid.Visibility == Visibility.Hidden)
            {
                PosterController.LogWriter.WriteLine("Show Trailer");
                playTrailer(TrailerUrl);

            }
            else
            {
                PosterController.LogWriter.WriteLine("Hide Trailer");
                stopTrailer();
            }

        }

        /// <summary>
        /// Toggle: starts the file looping when the motion-poster grid is hidden, and otherwise
        /// stops both the motion poster and the trailer.
        /// </summary>
        public void showMotionPosterMP(String TrailerUrl)
        {
            if (mplayerpostergrid.Visibility == Visibility.Hidden)
            {
                PosterController.LogWriter.WriteLine("Show MotionPosterMP");
                playLocalVideoPoster(TrailerUrl, true);

            }
            else
            {
                PosterController.LogWriter.WriteLine("Hide MotionPosterMP");
                stopMotionPosterMP();
                stopTrailer();
            }

        }

        /// <summary>
        /// Same toggle for the web control, which navigates to an HTML wrapper file that nfo_tools
        /// builds for the given path.
        /// </summary>
        public void toggleMotionPosterWB(String TrailerUrl)
        {
           if(MotionPosterWSC.Visibility == Visibility.Hidden){
            ShowMotionPosterWBThread(true);
            PosterController.LogWriter.WriteLine("Show MotionPosterWB");
            try
            {
                MotionPosterWSC.Source = new Uri("file:///" + nfo_tools.getMotionPosterHTML(TrailerUrl));
                ShowMotionPosterWBThread(true);
                
            }
            catch
            {
                PosterController.LogWriter.WriteLine("Failed to Navigate to " + TrailerUrl);
            }
           }
           else
           {
          PosterController.LogWriter.WriteLine("Hide MotionPosterWB");
           stopMotionPosterWB();
           stopTrailer();
           }
           
          
        }
        /// <summary>
        /// Shows a web page on the blank showtimes screen. It pauses the controller, resets the
        /// display, and pauses again after that reset. It then shows the web control and navigates
        /// to Url. Navigation errors are logged with their message.
        /// </summary>
        public void showWebPage(String Url) //add a javascript url wrapper for scroll
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                controller.tPause();
            
            showShowtimeInfo();
            controller.tPause();

            ShowMotionPosterWBThread(true);
            PosterController.LogWriter.WriteLine("Show Web Page: " + Url);
            try
            {
                MotionPosterWSC.Source = new Uri(Url);
                MotionPosterWSC.ExecuteJavascript("body { font:normal 10pt Tahoma;overflow:hidden; }");
                ShowMotionPosterWBThread(true);
                }
            catch(Exception ex)
            {
                PosterController.LogWriter.WriteLine("Failed to Navigate to " + Url + "    - " + ex.Message);
            }
            }));
        }
        /// <summary>
        /// Shows the web control and loads the HTML wrapper for the path without toggling;
        /// showCurrentMotionPoster calls it for .swf and .gif files.
        /// </summary>
        public void showMotionPosterWB(String TrailerUrl) //add a javascript url wrapper for scroll
        {
            ShowMotionPosterWBThread(true);
            PosterController.LogWriter.WriteLine("Show MotionPosterWB");
            try
            {
                    MotionPosterWSC.Source = new Uri("file:///" + nfo_tools.getMotionPosterHTML(TrailerUrl));
                ShowMotionPosterWBThread(true);
            }
            catch
            {
                PosterController.LogWriter.WriteLine("Failed to Navigate to " + TrailerUrl);
            }
        }
        #endregion

        //CLOSE-CLEANUP
        //________________________________________________________________
        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
                    // Detaches the view from the controller, then saves the final position
                    // together with the stored width and height for this display id.
                    try
                    {
                        controller.closeView(this);
                        xpos = this.Window.Left;
                        ypos = this.Window.Top;

                        PosterUtilities.nfo_tools.updateDisplaySizeAndPosition(displayid, xpos, ypos, width, height);

                    }
                    catch (Exception ex)
                    {
                        PosterController.LogWriter.WriteLine("Error closing view: " + ex.Message);
                    }
        }
        private void PrevControlImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            controller.showPrevious();            
        }

        private void PlayPauseControlImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            controller.TogglePause();            
        }

        private void NextControlImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            controller.showNext();
        }

        //ADD
        //__________________________________________________________________

        public void updatePlayerStatus()
        {
        }
        
        public PosterDisplayObject getCurrentPoster()
        {
            return currentPoster;
        }

        
        public void pausePosters()
        {
            // Moves to the window's thread and swaps the play/pause button image; unPausePosters
            // swaps it back.
            if (!Dispatcher.CheckAccess()) { Dispatcher.Invoke(() => pausePosters()); return; }
            PlayPauseControlImage.Source = new BitmapImage(new Uri(@"Images\buttons\OSDPauseNF.png", UriKind.Relative));
        }
        public void unPausePosters()
        {
            if (!Dispatcher.CheckAccess()) { Dispatcher.Invoke(() => unPausePosters()); return; }
            PlayPauseControlImage.Source = new BitmapImage(new Uri(@"Images\buttons\OSDPlayNF.png", UriKind.Relative));
        }
        /// <summary>
        /// Toggles minimised. The state before minimising is remembered, so a maximised window
        /// comes back maximised.
        /// </summary>
        public void minimize()
        {
            if (!Dispatcher.CheckAccess()) { Dispatcher.Invoke(() => minimize()); return; }
            if(WindowState != WindowState.Minimized){
                previousWindowState = WindowState;
                WindowState = WindowState.Minimized;
            }
            else{
                WindowState = previousWindowState;
            }
        }

        /// <summary>
        /// Applies the saved position once the window is loaded, then forces it visible. With
        /// startMaximized it drops to Normal, moves, and maximises, so the window fills the screen
        /// it was moved to.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Window.Left = xpos;
            this.Window.Top = ypos;

            Window.Visibility = System.Windows.Visibility.Hidden;
            Window.Visibility = System.Windows.Visibility.Visible;

            if (startMaximized)
            {
                //turn off the maximized state
                this.WindowState = WindowState.Normal;

                //move the window
                this.Window.Left = xpos;
                this.Window.Top = ypos;

                //change to maximized
                this.WindowState = WindowState.Normal;
                this.WindowState = System.Windows.WindowState.Maximized;
            }
        }

        public bool isUpdateComplete()
        {
            return isUpdated;
        }

        public void showTrailerForCurrent()
        {
            showTrailer(previewUrl);
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Saves the position after a drag, since DragMove returns on mouse up.
        /// </summary>
        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
        {
            xpos = this.Window.Left;
            ypos = this.Window.Top;

            PosterUtilities.nfo_tools.updateDisplaySizeAndPosition(displayid, xpos, ypos, width, height);
        }
        //SETTINGS
        //_____________________________________________________________
        #region MPlayerInteruptFix
        public void setVolume(int vol)
        {
            // Stored for later player starts and sent at once to the trailer player as an absolute
            // volume.
            volume = vol;
            mplayer.SendCommand("volume " + vol + " 1");
        }

        public void setMute(Boolean muted)
        {
            // Sends mute 1 or mute 0 to the trailer player.
            int state = 0;
            if (muted)
            {
                state=1;
                
            }
            mplayer.SendCommand("mute "+state+" 1");
        }

        public String current()
        {
            return currentlyPlayingFile;
        }
        #endregion
        /// <summary>
        /// Shows the update prompt on the UI thread through a helper thread; errors are logged.
        /// </summary>
        public void showUpdateMessage(UpdateInfo info)
        {
            try
            {

                ThreadStart updateUIDelegate = new ThreadStart(delegate { this.Dispatcher.Invoke(new Action<UpdateInfo>(showUpdateMessageUI), (new object[] { info })); });
                Thread updateUIThread = new Thread(updateUIDelegate);
                while ((this.updateUIThread.ThreadState != ThreadState.Stopped) && (this.updateUIThread.ThreadState != ThreadState.Unstarted) && (this.updateUIThread.ThreadState != ThreadState.Aborted))
                {
                    Thread.Sleep(100);
                    updateUIThread.Abort();
                }
                    updateUIThread = new Thread(updateUIDelegate);
                    updateUIThread.Name = "AutoUpdateMessage";
                updateUIThread.Start();
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error in InvokeDisplayUpdate: " + e.Message);
            }

        }

        /// <summary>
        /// Does nothing without a version. A download URL that is null or shorter than five
        /// characters gives an information box only. Otherwise a Yes answer asks for a folder and
        /// hands the URL and destination to controller.downloadFile.
        /// </summary>
        private void showUpdateMessageUI(UpdateInfo info)
        {
            if (info.Version != null && info.Version.Length > 0)
            {
                if (info.DownloadURL == null || info.DownloadURL.Length < 5)
                {
                    MessageBox.Show("Version " + info.Version + " is now available for download. " + Environment.NewLine + info.releaseNotes + Environment.NewLine + "Please visit http://www.cinema-display.example for more details on the newest release.", "Update Available");
                }
                else
                {
                    System.Windows.MessageBoxResult result = MessageBox.Show("Version " + info.Version + " is now available for download. " + Environment.NewLine + info.releaseNotes + Environment.NewLine + "Would you like to download the update now?", "Update Available", MessageBoxButton.YesNo);
                    if (result == System.Windows.MessageBoxResult.Yes)
                    {

                        String DestinationPath = "";
                        if (CommonFileDialog.IsPlatformSupported)
                        {
                            CommonOpenFileDialog saveFileDialog = new CommonOpenFileDialog();
                            saveFileDialog.IsFolderPicker = true;
                            saveFileDialog.EnsureReadOnly = true;
                            saveFileDialog.AllowNonFileSystemItems = false;
                            saveFileDialog.Multiselect = false;
                            saveFileDialog.EnsurePathExists = true;
                            // The file name is the text after the last slash: a URL ending in
                            // /setup.zip yields setup.zip. With no slash, LastIndexOf gives -1, so
                            // the whole URL is used.
                            int idx = info.DownloadURL.LastIndexOf('/') + 1;
                            string fileName = info.DownloadURL.Substring(idx);
                            saveFileDialog.DefaultFileName = fileName;
                            try
                            {
                                saveFileDialog.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                            }
                            catch
                            {
                                //do nothing
                            }
                            saveFileDialog.Title = "Download Location";
                            try
                            {
                                CommonFileDialogResult resu = saveFileDialog.ShowDialog();
                                if (resu == CommonFileDialogResult.Ok)
                                {
                                    ShellContainer soFldr = null;

                                    try
                                    {
                                        soFldr = saveFileDialog.FileAsShellObject as ShellContainer;

                                    }
                                    catch
                                    {
                                        MessageBox.Show("Error: Could not create a ShellObject from the selected item");

                                    }
                                    if (soFldr != null)
                                    {
                                        DestinationPath = System.IO.Path.Combine(soFldr.ParsingName, fileName);
                                    }
                                    else
                                    {
                                        DestinationPath = string.Empty;
                                    }
                                }
                            }
                            catch (Exception er)
                            {
                                MessageBox.Show("Couldnt Open File dialog. " + er.Message);
                            }
                        }

                            // Also reached when the folder dialog is unsupported, cancelled or
                            // fails; in that case DestinationPath is still the empty string.
                            controller.downloadFile(info.DownloadURL, DestinationPath);

                    }
                }
            }
        }

        public void showRegistrationWindow()
        {
            showRegistration();
        }

        public void showSettingsWindow()
        {
            showSettings();
        }

        public void showMessageBox(String message)
        {
            System.Windows.MessageBox.Show(message);
        }

        //ShowTimeStack
        private void updateShowtimeUI(){
        }
        /// <summary>
        /// Adds one showtime box on the UI thread. The control sits in a 332-wide Viewbox with a
        /// margin of 10 above and 30 below, registered under a fresh unique name in the window's
        /// name scope. It then fades in over 5 seconds.
        /// </summary>
        public void addShowtime(ShowtimeBox.ShowTimeObject showtime)
        {
            this.Dispatcher.Invoke(new Action(() => 
                { 
                    ShowtimeBox.ShowtimeBoxControl showtimeControl = new ShowtimeBox.ShowtimeBoxControl();
                    showtimeControl.setShowtimetext(showtime.ShowtimeText);
                showtimeControl.setBackgroundImage(showtime.backgroundImage);
                showtimeControl.setClearArtImage(showtime.logo);
                showtimeControl.setMpaaImage(showtime.mpaaImage);
                    Viewbox box = new Viewbox();
                    box.Child = showtimeControl;
                box.Width = 332;
                box.Margin = new System.Windows.Thickness(0,10,0,30);
                    box.Name = "UniqueName" + Guid.NewGuid().ToString("N");
                this.RegisterName(box.Name, box);
                    //make the container visible
                    if (showtimeStack.Opacity == 0)
                    {
                        // Makes the stack visible again after clearShowTimesProcess has set its
                        // opacity to 0.
                        showtimeStack.Opacity = 100;
                    }

                    showtimeStack.Children.Add(box);
                applyShowtimesTransition(box);
            }));
        }

        /// <summary>
        /// Fades a box in. The VisualBrush has no visual, so the old image is empty and the box
        /// appears from nothing over 5 seconds. Completion calls TransitionCompleted, which also
        /// resets the fanart effect.
        /// </summary>
        private void applyShowtimesTransition(Viewbox view)
        {
            TransitionEffect selectedTransition = new FadeTransitionEffect();
            Console.WriteLine("Using Transition Effect: " + selectedTransition.Name);

            RandomizedTransitionEffect randEffect = selectedTransition as RandomizedTransitionEffect;
            if (randEffect != null)
            {
                randEffect.RandomSeed = rand.NextDouble();
            }

            DoubleAnimation anim = new DoubleAnimation(0.0, 1.0, new Duration(TimeSpan.FromSeconds(5.0)), FillBehavior.HoldEnd);
            anim.AccelerationRatio = 0.5;
            anim.DecelerationRatio = 0.5;
            anim.Completed += new EventHandler(TransitionCompleted);
            selectedTransition.BeginAnimation(TransitionEffect.ProgressProperty, anim);

            VisualBrush oldImage = new VisualBrush();
            oldImage.Viewbox = new Rect(0, 0, view.ActualWidth, view.ActualHeight);
            oldImage.ViewboxUnits = BrushMappingMode.Absolute;
            selectedTransition.OldImage = oldImage;

            view.Effect = selectedTransition;
        }

        /// <summary>
        /// Empties the showtime stack on the UI thread. Children are detached from each Viewbox
        /// first, then the stack is cleared and made transparent. A child that is not a Viewbox
        /// stops the detaching loop, but Clear still runs.
        /// </summary>
        private void clearShowTimesProcess()
        {
            this.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            try
                            {
                                foreach (Viewbox box in showtimeStack.Children)
                                {
                                    box.Child = null;
                                }
                            }
                            catch
                            {
                            }
                            showtimeStack.Children.Clear();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Error clearing showtimestack: " + ex.Message);
                        }
                        showtimeStack.Opacity = 0;
                    }));
        }

        /// <summary>
        /// Queues the clear: a new thread started from the dispatcher invokes
        /// clearShowTimesProcess, so the stack is emptied after the current UI work, while
        /// ShowtimeCount is reset at once.
        /// </summary>
        public void clearShowTimes()
        {
            
            this.Dispatcher.Invoke(new Action(() =>
            {
                Thread fadeOutThread = new Thread(clearShowTimesProcess);
            fadeOutThread.Start(); 
            }));
            
            
            ShowtimeCount = 0;

        }

        /// <summary>
        /// Fills the showtime screen and starts scrolling it. More than three entries are added
        /// twice, so five entries produce ten boxes while ShowtimeCount stays 5. The scroll thread
        /// starts in every case.
        /// </summary>
        public void displayShowTimes(List<ShowtimeBox.ShowTimeObject> showtimelist)
        {
                try
                {
                    ShowtimeCount = 0;
                showShowtimeInfo();
                    foreach (ShowtimeBox.ShowTimeObject showtime in showtimelist)
                    {
                        addShowtime(showtime);
                        ShowtimeCount++;
                    }
                    if (ShowtimeCount > 3)
                    {
                        foreach (ShowtimeBox.ShowTimeObject showtime in showtimelist)
                        {
                            addShowtime(showtime);
                        }
                    }
                        {
                            Thread scrollThread = new Thread(scroll);
                    scrollThread.Start();
                        }
                }
                catch
                {
                    PosterController.LogWriter.WriteLine("Error displaying showtimes");
                }
        }
        
        public bool showTrailersOnThisDisplay(Boolean show)
        {
            ShowTrilersOnThisDisplay = show;
            return show;
        }

        public bool showMotionPostersOnThisDisplay(Boolean show)
        {
            ShowMotionPostersOnThisDisplay = show;
            return show;
        }
        public void setxpos(double xpos)
        {
            // Stores and applies the left edge; the visibility toggle leaves the window shown
            // after the move.
            this.xpos = xpos;
                    this.Window.Left = this.xpos;
                    Window.Visibility = System.Windows.Visibility.Hidden;
                    Window.Visibility = System.Windows.Visibility.Visible;
        }
        public void setypos(double ypos)
        {
            this.ypos = ypos;
                    this.Window.Top = this.ypos;
                    Window.Visibility = System.Windows.Visibility.Hidden;
                    Window.Visibility = System.Windows.Visibility.Visible;
        }
        public void setWidth(double width)
        {
            // Stores and applies the width; Window_SizeChanged then writes the new size to the
            // settings.
            this.width = width;
            this.Width = this.width;
        }
        public void setHeight(double height)
        {
            this.height = height;
            this.Height = this.height;
        }
        public void setDisplayID(int displayid, String friendlyname)
        {
            // The title shows the display id and its friendly name, and identifyDisplay uses both
            // as well.
            this.friendlyname = friendlyname;
            this.displayid = displayid;
            this.Title = "MoviePoster | ID-" + displayid + " | "+ friendlyname;
        }
        public void setStartmaximized(bool startmaximized)
        {
            
            // Applies the maximise at once: drop to Normal, move to the stored position, maximise,
            // then toggle visibility so the window is shown.
            startMaximized = startmaximized;
            if (startMaximized)
            {
                //turn off the maximized state
                this.WindowState = WindowState.Normal;

                //move the window
                this.Window.Left = xpos;
                this.Window.Top = ypos;

                //change to maximized
                this.WindowState = WindowState.Normal;
                this.WindowState = System.Windows.WindowState.Maximized;

                Window.Visibility = System.Windows.Visibility.Hidden;
                Window.Visibility = System.Windows.Visibility.Visible;
            }
        }

        void IMoviePosterView.setRotation(int rotation)
        {
            // Explicit interface member: it stores the angle for later player starts and applies
            // it to the layout at once.
            this.rotation = rotation;
            this.setRotation(this.rotation);
        }


        public void setAudioDevice(int audioDevice)
        {
            this.audioDevice = audioDevice;
        }
        public void show()
        {
            // Places the window on its monitor, shows it and warms up the trailer player, in that
            // order; any failure is ignored.
            try
            {
                showOnMonitor(monitorid);//showOnMonitor
                this.Show();
                initMplayer();
            }
            catch
            {
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Every size change is written to the settings together with the stored position.
            height = this.Height;
            width = this.Width;
            PosterUtilities.nfo_tools.updateDisplaySizeAndPosition(displayid, xpos, ypos, width, height);
        }

        public void identifyDisplay()
        {
            // Draws the display id in white in a 600 by 850 bitmap at font size 500 and shows it
            // as both poster and fanart, with the tagline ID:<id> | <friendly name>.
            Bitmap bmp = new Bitmap(600, 850);
            RectangleF r = new RectangleF(0, 0, 600, 850);
            Graphics g = Graphics.FromImage(bmp);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality; 
g.DrawString(displayid+"", new Font("Thaoma", 500),
    System.Drawing.Brushes.White, r);
            g.Flush();
            g.Dispose();
            PosterDisplayObject newDisplay = new PosterDisplayObject();
            newDisplay.header = PosterDisplayHeader.in_theaters;
                newDisplay.imdbid = "0";

                newDisplay.tagline = "ID:" + displayid + " | "+friendlyname;
                newDisplay.poster = ImageGetter.GetBitmapFromImage(bmp);
                newDisplay.fanartImage = newDisplay.poster;


            InvokeDisplayUpdate(newDisplay, "identify display thread");

            
        }
        public void enableHideMouse(bool allowhide)
        {
            allowmousehide = allowhide;
        }
        public void setMonitorID(int monitorid)
        {
            // Stores the monitor index and moves the window there at once; an invalid index closes
            // the window.
            this.monitorid = monitorid;
            showOnMonitor(this.monitorid);
        }

        public void setOnlyShowOnMonitor(bool onlyShowOnMonitor)
        {
            this.onlyshowonmonitor = onlyShowOnMonitor;
        }

        public displayConfig getCurrentDisplayConfig()
        {
            // Collects this window's settings. The reads run on the dispatcher because Height and
            // Width must be read on the window's thread. Layout is always reported as landscape.
            displayConfig current = new displayConfig();
            this.Dispatcher.Invoke(new Action(() =>
            {
                current.layout = displayLayout.landscape;
                current.audiodevice = audioDevice;
                current.height = this.Height;
                current.width = this.Width;
                current.xpos = xpos;
                current.ypos = ypos;
                current.rotation = rotation;
                current.startmaximized = startMaximized;
                current.showtrailers = ShowTrilersOnThisDisplay;
                current.showmotionposters = ShowMotionPostersOnThisDisplay;
                current.monitorid = monitorid;
                current.displayid = displayid;
                current.onlyShowOnMonitor = onlyshowonmonitor;
                current.showtrivia = ShowTriviaOnThisDisplay;
                current.showshowtimes = ShowShowtimesOnThisDisplay;
                current.function = function;
            }));
            return current;
        }

        public bool showTriviaOnThisDisplay(bool show)
        {
            ShowTriviaOnThisDisplay = show;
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

        //used for auto scrolling showtimes
        public void animateScrollViewerHeight(string direction,double percentageOfHeight)
        {
            // Animates the mediator's ScrollableHeightMultiplier over 2 seconds with a quartic
            // ease-out. For up, the target is the current offset ratio plus the percentage: offset
            // 200, ScrollableWidth 400 and 25 give 0.5 + 0.25 = 0.75. For down, the target is 100.
            DoubleAnimation PositionAnimation = new DoubleAnimation();

            if (_scrollerReady)
            {
            if (direction == "up")
            {
                PositionAnimation.From = 0;
                PositionAnimation.To = ((ShowtimeScroll.VerticalOffset / ShowtimeScroll.ScrollableWidth) + (percentageOfHeight / 100));

            }
            if (direction == "down")
            {
                PositionAnimation.From = 0;
                PositionAnimation.To = (100);
            }
            }

            PositionAnimation.Duration = new Duration(TimeSpan.FromSeconds(2));
            QuarticEase ease = new QuarticEase();
            ease.EasingMode = EasingMode.EaseOut;
            PositionAnimation.EasingFunction = ease;
            // Animate the values of the ScrollableHeightMultiplier   
            // Dependency Property.   
            _scrollerReady = false;
            Mediator.BeginAnimation(ScrollViewerOffsetMediator.ScrollableHeightMultiplierProperty,
            PositionAnimation);
            
            
        }

        private void ScrollToPosition(double x, double y, double duration)
        {
            // Animates the scroll viewer's CurrentVerticalOffset and CurrentHorizontalOffset from
            // their present values to y and x over duration milliseconds, decelerating over the
            // last 70 %.
            DoubleAnimation verticalOffsetAnimation =  new DoubleAnimation();
            verticalOffsetAnimation.From = ShowtimeScroll.VerticalOffset;
            verticalOffsetAnimation.To = y;
            verticalOffsetAnimation.DecelerationRatio = .7;
            verticalOffsetAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(duration));

            DoubleAnimation horizontalOffsetAnimation = new DoubleAnimation();
            horizontalOffsetAnimation.From = ShowtimeScroll.HorizontalOffset;
            horizontalOffsetAnimation.To = x;
            horizontalOffsetAnimation.DecelerationRatio = .7;
            horizontalOffsetAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(duration));    
            
            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(verticalOffsetAnimation);
            storyboard.Children.Add(horizontalOffsetAnimation);
            Storyboard.SetTarget(verticalOffsetAnimation, ShowtimeScroll);
            Storyboard.SetTargetProperty(verticalOffsetAnimation, new PropertyPath(AnimatedScrollViewer.CurrentVerticalOffsetProperty));
            Storyboard.SetTarget(horizontalOffsetAnimation, ShowtimeScroll);
            Storyboard.SetTargetProperty(horizontalOffsetAnimation, new PropertyPath(AnimatedScrollViewer.CurrentHorizontalOffsetProperty));
            storyboard.Begin();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // Starts the showtime scroll loop by hand.
            Thread scrollThread = new Thread(scroll);
            scrollThread.Start();
        }

        private void scrollThread(int l,double duration)
        {
            // Vertical scroll to l, with the horizontal offset kept at 0.
            ScrollToPosition(0, l, duration);

        }
        
        /// <summary>
        /// Endless scroll loop on its own thread. Every 10 seconds it scrolls to row i at i times
        /// 201 pixels over 2 seconds, or jumps to the top at once for row 0. When i reaches
        /// ShowtimeCount it wraps to 0 and, unless paused, resumes the controller and shows the
        /// next poster. With ShowtimeCount 3 the offsets are 0, 201 and 402, then 0 again.
        /// </summary>
        private void scroll()
        {
            // The controller is paused for the whole pass, so the poster does not change while the
            // rows scroll.
            controller.tPause();
            for (int i =0; i <= ShowtimeCount; i++)           
            {
                if (i==ShowtimeCount)
                {
                        i = 0;
                        if (!Properties.Settings.Default.paused)
                        {
                            controller.tUnpause();
                            controller.showNext();
                        }
                }
                 ThreadStart updateUIDelegate = new ThreadStart(delegate { this.Dispatcher.Invoke(new Action<int,double>(scrollThread), (new object[] { i * 201, (i == 0)?0:2000 })); });
                 Thread updateUIThread = new Thread(updateUIDelegate);
                while ((updateUIThread.ThreadState != ThreadState.Stopped) && (updateUIThread.ThreadState != ThreadState.Unstarted) && (updateUIThread.ThreadState != ThreadState.Aborted))
                {
                    Thread.Sleep(100);
                    updateUIThread.Abort();
                }
                    updateUIThread = new Thread(updateUIDelegate);
                    updateUIThread.Name = "scrollthread";
                updateUIThread.Start();
                int sleepTime;
       
                sleepTime = 10000;
                Thread.Sleep(sleepTime);
            }
        }
        
        public void showStatusMessage(String message)
        {
            updateStatusMessage(message);
        }

        //Dims the window at the percentage. If dimDuration != null it will animate showing the screen dim over the time
        public void setDisplayDim(Decimal dimPercentage, int? dimDuration)
        {
            // dimPercentage is used directly as an opacity, so 0.4 leaves the window at 40 %. The
            // animation starts from the current opacity, and a dimDuration of 0 makes the change
            // immediate.
            this.Dispatcher.Invoke(new Action(() =>
            {
                int duration = Properties.Settings.Default.fadeTimeSecs;
                if (dimDuration != null)
                {
                    duration = (int)dimDuration;
                }
                Storyboard windowDimSB = new Storyboard();
                DoubleAnimation dim = new DoubleAnimation();
                dim.Duration = new Duration(TimeSpan.FromSeconds((double)duration));
                dim.From = WindowGrid.Opacity;
                dim.To = Convert.ToDouble(dimPercentage);
                Storyboard.SetTargetName(dim, WindowGrid.Name);
                Storyboard.SetTargetProperty(dim, new PropertyPath(System.Windows.Controls.Image.OpacityProperty));
                windowDimSB.Children.Add(dim);

                try
                {
                    windowDimSB.Begin(this);
                }
                catch { }
            }));
        }
    }
}
