using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Timers;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using MoviePoster;
using MoviePosterCommon;
using System.Threading;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Threading;
using System.Net.Sockets;
using System.IO;
using ShowtimeBox;
using Awesomium.Windows.Controls;
using Registration;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Dialogs;
namespace MoviePoster
{
    /// <summary>
    /// MainWindow class for portrait layout MoviePoster window
    /// </summary>
    public partial class MainWindow : Window, IMoviePosterView
    {
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern bool SetCursorPos(int X, int Y);
        public PosterController controller;
        private System.Timers.Timer mouseTimer, headerTimer;
        static int headertimeoutms = 10000;
        public bool ShowTrilersOnThisDisplay = true;
        bool allowmousehide = true;
        Thread updateUIThread;
        String previewUrl;
        String motionPosterPath;
        bool mplayerInitialized = false;
        int volume = 100;
        private MPlayer.DotNet.MPlayerContext mplayer = new MPlayer.DotNet.MPlayerContext();
        private MPlayer.DotNet.MPlayerContext mplayerposter = new MPlayer.DotNet.MPlayerContext();
        TimeSpan TimeoutToHide;
        DateTime LastMouseMove;
        bool IsHidden;
        displayLayout layout;
        bool theaterHeaderOn = false;
        public PosterDisplayObject currentPoster { get; set; }
        public int displayid { get; set; }
        public int monitorid { get; set; }
        bool isUpdated = false;

        private double xpos { get; set; }
        private double ypos { get; set; }
        private double height { get; set; }
        private double width { get; set; }
        private int rotation { get; set; }
        private bool startMaximized { get; set; }
        private int audioDevice { get; set; }
        WindowState previousWindowState = WindowState.Maximized;

        private bool onlyshowonmonitor {get;set;}

        BitmapImage currentThumbnail = new BitmapImage();
        BitmapImage oldThumbnail = new BitmapImage();
        public bool ShowTriviaOnThisDisplay = true;
        public bool ShowShowtimesOnThisDisplay = true;
        public bool ShowMotionPostersOnThisDisplay = true;
        public displayFunction function = displayFunction.controlable;
        int ShowtimeCount = 0;
        int imageIndex = 0;
        List<BitmapImage> imageList = new List<BitmapImage>();
        BitmapImage currentHeader = new BitmapImage();
        BitmapImage oldHeader = new BitmapImage();
        BitmapImage theaterHeader = new BitmapImage();
        TextBlock tagorig;
        String currentlyPlayingFile;
        Storyboard fadeOutSB = new Storyboard();
        Storyboard fadeInSB = new Storyboard();
        PosterDisplayHeader headerStatus = PosterDisplayHeader.Blank;
        System.Random rand = new System.Random();
        bool _useOrder = true;
        private int _nextEffect;
        private int _usedTimes;

        Dictionary<string, Image> pluginicons = new Dictionary<string, Image>();
        private System.Timers.Timer posterTimer = new System.Timers.Timer();
        int subinterval;
        bool dimmed;
        String friendlyname = "";
        #region constructor

        public MainWindow(PosterController con)
        {
            // The window stays hidden until show() has placed it on its monitor, so the 1280x720
            // default frame never appears at a wrong spot.
            Hide();
            // No caching: each image reads its source when it loads, so a replaced poster file is
            // not served from a cached copy.
            currentThumbnail.CacheOption = BitmapCacheOption.None;
            oldThumbnail.CacheOption = BitmapCacheOption.None;
            currentHeader.CacheOption = BitmapCacheOption.None;
            oldHeader.CacheOption = BitmapCacheOption.None;
            PosterController.LogWriter.WriteLine("Init Portrait Layout");
            isUpdated = false;
            InitializeComponent();
            registrationStatusText.Text = "";
            this.Visibility = System.Windows.Visibility.Hidden;
            updateRegistrationStatus("");
            volume = 100;
            ControlsGrid.Visibility = Visibility.Hidden;
            // Round-trips the tagline block through XAML to keep a detached copy of its
            // design-time properties before any settings change the font or colour.
            tagorig = System.Windows.Markup.XamlReader.Parse(
                            System.Windows.Markup.XamlWriter.Save(taglineText)) as TextBlock;
            allowmousehide = true;

            try
            {
                fadeOutSB = new Storyboard();
                DoubleAnimation fadeOutAnimation = new DoubleAnimation();
                // fadeTimeSecs sets how long both dim fades run, in seconds.
                fadeOutAnimation.Duration = new System.Windows.Duration(TimeSpan.FromSeconds(Properties.Settings.Default.fadeTimeSecs));
                fadeOutAnimation.From = 1.0;
                // fadePercent is the target opacity of the dimmed window, on WPF's 0 to 1 scale;
                // 0.3 leaves the poster at 30 % brightness.
                fadeOutAnimation.To = Convert.ToDouble(Properties.Settings.Default.fadePercent);
                Storyboard.SetTargetName(fadeOutAnimation, WindowGrid.Name);
                Storyboard.SetTargetProperty(fadeOutAnimation, new PropertyPath("Opacity", new object[0]));
                fadeOutSB.Children.Add(fadeOutAnimation);

                fadeInSB = new Storyboard();
                DoubleAnimation fadeInAnimation = new DoubleAnimation();
                fadeInAnimation.Duration = new System.Windows.Duration(TimeSpan.FromSeconds(Properties.Settings.Default.fadeTimeSecs));
                // The fade-in starts at the same dim level, so a dim followed by an undim returns
                // exactly to full opacity.
                fadeInAnimation.From = Convert.ToDouble(Properties.Settings.Default.fadePercent);
                fadeInAnimation.To = 1.0;
                Storyboard.SetTargetName(fadeInAnimation, WindowGrid.Name);
                Storyboard.SetTargetProperty(fadeInAnimation, new PropertyPath("Opacity", new object[0]));
                fadeInSB.Children.Add(fadeInAnimation);
            }
            catch (Exception ex)
            {
                // A bad fade setting leaves both storyboards empty; dimming then does nothing, but
                // the window still opens.
                Console.WriteLine("Error setting fade duration: " + ex.Message);
            }

            theaterHeaderOn = false;
            // Loaded once here; headerTimer_Elapsed alternates between this image and the poster's
            // own header.
            theaterHeader = ImageGetter.getHeaderImage(PosterDisplayHeader.Theater);
            if (Properties.Settings.Default.ShowConnectionStatus)
            {
                ConnectionStatusGrid.Visibility = Visibility.Visible;
            }
            else
            {
                ConnectionStatusGrid.Visibility = Visibility.Hidden;
            }

            // DragMove needs the primary button held down and throws otherwise, so a right click
            // or a press already captured elsewhere is swallowed here.
            this.MouseDown += (param0, param1) =>
            {
                try
                {
                    DragMove();
                }
                catch (Exception ex)
                {
                    // this mouse down sometimes is called while other mousedown or mouseup events are capture.
                    // we ignore this generic mouse down event.
                };
            };

            //again, for the little bs that is the scroller
            ShowtimeScroll.MouseDown += (param0, param1) =>
            {
                // The scroller handles its own mouse input, so the drag has to be wired on it
                // separately, or the window could not be moved by grabbing the showtimes.
                try
                {
                    DragMove();
                }
                catch (Exception ex)
                {
                    // this mouse down sometimes is called while other mousedown or mouseup events are capture.
                    // we ignore this generic mouse down event.
                };
            };

            // Same for the stack inside the scroller, which receives the press before the scroller
            // does.
            showtimeStack.MouseDown += (param0, param1) =>
            {
                try
                {
                    DragMove();
                }
                catch (Exception ex)
                {
                    // this mouse down sometimes is called while other mousedown or mouseup events are capture.
                    // we ignore this generic mouse down event.
                };
            };
            

            TrailerImage.Visibility = Visibility.Hidden;
            MPlayerWPFControlgrid.Visibility = Visibility.Hidden;
            totalTimeTextBlock_Copy.Visibility = Visibility.Hidden;
            totalTimeTextBlock_Copy1.Visibility = Visibility.Hidden;
            progressbar.Visibility = Visibility.Hidden;
            TimeTextBlock.Text = "";
            totalTimeTextBlock.Text = "";

            backgroundImage.Source = ImageGetter.getBackgroundImage();
            

            try
            {
                string wpfcolor = "#FFFFFF"; //white
                string wpftimecolor = "#A9A9A9";//darkgray
                string wpftimeclockcolor = "#FFFFFF"; //white
                

                // A setting of 3 characters or fewer counts as unset, so the defaults above stay;
                // e.g. "#FFF" is ignored while "#FFFFFF" is used.
                if (Properties.Settings.Default.TextColorHex.Length > 3)
                {
                    wpfcolor = Properties.Settings.Default.TextColorHex;
                    
                }
                if (Properties.Settings.Default.TextColorHex.Length > 3)
                {
                    wpftimeclockcolor = Properties.Settings.Default.timeClockColor;

                }
                if (Properties.Settings.Default.TextColorHex.Length > 3)
                {
                    wpftimecolor = Properties.Settings.Default.timeTextColor;
                }
                
                Color c = (Color)System.Windows.Media.ColorConverter.ConvertFromString(wpfcolor);
                Brush b = new SolidColorBrush(c);
                

                Color c2 = (Color)System.Windows.Media.ColorConverter.ConvertFromString(wpftimecolor);
                Brush b2 = new SolidColorBrush(c2);

                Color c3 = (Color)System.Windows.Media.ColorConverter.ConvertFromString(wpftimeclockcolor);
                Brush b3 = new SolidColorBrush(c3);

                // A font name that can't be turned into a FontFamily leaves the XAML fonts as they
                // are; the colours below are still applied.
                try
                {
                    totalTimeTextBlock.FontFamily = new FontFamily(Properties.Settings.Default.timeClockFont);
                    taglineText.FontFamily = new FontFamily(Properties.Settings.Default.textFont);
                    statusMessageText.FontFamily = new FontFamily(Properties.Settings.Default.textFont);
                    TimeTextBlock.FontFamily = new FontFamily(Properties.Settings.Default.timeClockFont);
                    totalTimeTextBlock_Copy.FontFamily = new FontFamily(Properties.Settings.Default.timeTextFont);
                    totalTimeTextBlock_Copy1.FontFamily = new FontFamily(Properties.Settings.Default.timeTextFont);

                }
                catch
                {
                }

                totalTimeTextBlock.Foreground = b3;
                TimeTextBlock.Foreground = b3;
                totalTimeTextBlock_Copy.Foreground = b2;
                totalTimeTextBlock_Copy1.Foreground = b2;
                taglineText.Foreground = b;
                statusMessageText.Foreground = b;


            }
            catch
            {

            }

            
            this.MouseMove += new System.Windows.Input.MouseEventHandler(Form1_MouseMove);

            // The timer ticks every second against a 5 s idle limit, so the cursor goes away
            // between 5 and 6 s after the last move.
            TimeoutToHide = TimeSpan.FromSeconds(5);
            mouseTimer = new System.Timers.Timer();
            mouseTimer.Interval = 1000;
            mouseTimer.Elapsed += new ElapsedEventHandler(mouseTimer_Elapsed);
            mouseTimer.Start();
            

            headerTimer = new System.Timers.Timer();
            // With CycleBanner off the timer is never started and the header stays on the poster's
            // own banner.
            if (Properties.Settings.Default.CycleBanner)
            {
                // 10000 ms: the header switches between theater and poster banners every 10 s.
                headerTimer.Interval = headertimeoutms;
                headerTimer.Elapsed += new ElapsedEventHandler(headerTimer_Elapsed);
                headerTimer.Start();
            }
            controller = con;
            controller.gettingNewPosters += new EventHandler(controller_gettingNewPosters);
            controller.newPostersReady += new EventHandler(controller_newPostersReady);
            controller.xbmcConnectionStatusChanged += new EventHandler(controller_xbmcConnectionStatusChanged);
            // Shows the theater logo as the first poster, before the controller delivers any
            // content.
            showTheaterInfo();
            isUpdated = true;

            // Creates the effect once at startup and drops the instance; nothing here keeps a
            // reference to it.
            new TransitionEffects.ShrinkTransitionEffect();
            PosterController.LogWriter.WriteLine(" MainWindow ready");
        }

        #endregion

        /// <summary>
        /// Alternates the header between the theater banner and the current poster's banner, but
        /// only while a poster banner is set; with Blank the header never changes.
        /// </summary>
        private void headerTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            BitmapImage tmpimage = currentHeader;
            if (headerStatus != PosterDisplayHeader.Blank)
            {
                if (theaterHeaderOn)
                {
                    changeHeaderImage(theaterHeader);
                }
                else
                {
                    changeHeaderImage(currentHeader);
                }
                // Restores the poster banner into currentHeader after changeHeaderImage overwrote
                // it, so the next tick can switch back to it.
                currentHeader = tmpimage;
                theaterHeaderOn = !theaterHeaderOn;
            }
        }

        #region Animations

        /// <summary>
        /// Fades only the metadata row (tagline, logos, time bar) using the 1 s storyboards from
        /// the XAML resources.
        /// </summary>
        public void FadeOut(object sender, RoutedEventArgs e)
        {
            try
            {
                Storyboard sB = (Storyboard)FindResource("fadeOut");
                sB.Begin(this);
            }
            catch
            {
                PosterController.LogWriter.WriteLine("Error on FadeOut");
            };
        }

        public void FadeIn(object sender, RoutedEventArgs e)
        {
            try
            {
                Storyboard sB = (Storyboard)FindResource("fadeIn");
                sB.Begin(this);
            }
            catch
            {
                PosterController.LogWriter.WriteLine("Error on FadeIn");
            };
        }

        /// <summary>
        /// Dims the whole WindowGrid to fadePercent; WindowFadeIn reverses it.
        /// </summary>
        public void WindowFadeOut(object sender, RoutedEventArgs e)
        {

            try
            {
                fadeOutSB.Begin(this);

            }
            catch
            {
            };
        }

        public void WindowFadeIn(object sender, RoutedEventArgs e)
        {

            try
            {
                fadeInSB.Begin(this);

            }
            catch
            {

            };
        }
        /// <summary>
        /// A passed-in effect wins; otherwise one is drawn at random from Transitions.active, which
        /// must not be empty or rand.Next throws.
        /// </summary>
        private void ApplyTransitionEffect(TransitionEffects.TransitionEffect transition)
        {
            TransitionEffects.TransitionEffect effect = Transitions.active[rand.Next(Transitions.active.Count)];
            if (transition != null)
            {
                effect = transition;
            }
                

            PosterController.LogWriter.WriteLine("Using Transition Effect: " + effect.Name);

            TransitionEffects.RandomizedTransitionEffect randomEffect = effect as TransitionEffects.RandomizedTransitionEffect;
            // Randomized effects get a new seed each time, so two runs of the same effect don't
            // look alike.
            if (randomEffect != null)
                randomEffect.RandomSeed = rand.NextDouble();

            // Progress runs from 0 to 1 over 2 s and stays at 1 until TransitionCompleted removes
            // the effect.
            DoubleAnimation animation = new DoubleAnimation(0, 1, new System.Windows.Duration(TimeSpan.FromSeconds(2)), FillBehavior.HoldEnd);
            // Seems to look better with some smoothing
            animation.AccelerationRatio = 0.5;
            animation.DecelerationRatio = 0.5;
            animation.Completed += TransitionCompleted;
            effect.BeginAnimation(TransitionEffects.TransitionEffect.ProgressProperty, animation);

            // The old poster is drawn through a brush sized to its own pixels, so it blends at the
            // same size and place as the new one.
            VisualBrush targetBrush = new VisualBrush(OldThumbnailImage);
            targetBrush.Viewbox = new Rect(0, 0, OldThumbnailImage.ActualWidth, OldThumbnailImage.ActualHeight);
            targetBrush.ViewboxUnits = BrushMappingMode.Absolute;
            effect.OldImage = targetBrush;

            Application.Current.Dispatcher.Invoke(new Action(() => { ThumbnailImage.Effect = effect; }));
        }

        /// <summary>
        /// Runs when the 2 s transition ends: removes the shader and lets the previous poster go,
        /// so only one poster bitmap stays referenced.
        /// </summary>
        void TransitionCompleted(object sender, EventArgs e)
        {
            ThumbnailImage.Effect = null;
            // This should free up the old image for GC
            OldThumbnailImage.Source = null;
            ImageGetter.DisposeImage(oldThumbnail);
        }

        private void ApplyHeaderTransitionEffect()
        {
            TransitionEffects.TransitionEffect effect = new TransitionEffects.FadeTransitionEffect();
            

            PosterController.LogWriter.WriteLine("Using Header Transition Effect: " + effect.Name);
            

            // The header fades out (progress 1 to 0); HeaderTransitionCompleted then fades it back
            // in with a second 2 s animation, about 4 s in all.
            DoubleAnimation animation = new DoubleAnimation(1, 0, new System.Windows.Duration(TimeSpan.FromSeconds(2)), FillBehavior.HoldEnd);
            // Seems to look better with some smoothing
            animation.AccelerationRatio = 0.5;
            animation.DecelerationRatio = 0.5;

            VisualBrush targetBrush = new VisualBrush(StatusImage);
            targetBrush.Viewbox = new Rect(0, 0, OldStatusImage.ActualWidth, OldStatusImage.ActualHeight);
            targetBrush.ViewboxUnits = BrushMappingMode.Absolute;
            effect.OldImage = targetBrush;
            StatusImage.Effect = effect;

            animation.Completed += HeaderTransitionCompleted;
            effect.BeginAnimation(TransitionEffects.TransitionEffect.ProgressProperty, animation);
        }

        /// <summary>
        /// Second half of the header change: releases the old banner, then fades StatusImage from 0
        /// back to 1.
        /// </summary>
        void HeaderTransitionCompleted(object sender, EventArgs e)
        {
            TransitionEffects.TransitionEffect effect = new TransitionEffects.FadeTransitionEffect();
            StatusImage.Effect = null;
            OldStatusImage.Source = null;
            ImageGetter.DisposeImage(oldHeader);

            DoubleAnimation animation = new DoubleAnimation(0, 1, new System.Windows.Duration(TimeSpan.FromSeconds(2)), FillBehavior.HoldEnd);
            // Seems to look better with some smoothing
            animation.AccelerationRatio = 0.5;
            animation.DecelerationRatio = 0.5;

            VisualBrush targetBrush = new VisualBrush(StatusImage);
            targetBrush.Viewbox = new Rect(0, 0, StatusImage.ActualWidth, StatusImage.ActualHeight);
            targetBrush.ViewboxUnits = BrushMappingMode.Absolute;
            effect.OldImage = targetBrush;
            StatusImage.Effect = effect;


            effect.BeginAnimation(TransitionEffects.TransitionEffect.ProgressProperty, animation);
        }

        private void ChangeHeader()
        {
            try
            {
                if (currentHeader != null)
                {
                    SwapHeaderImages();
                    ApplyHeaderTransitionEffect();
                }
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error changing header image " + e.Message);
            }
        }

        /// <summary>
        /// Each assignment goes through the dispatcher, so this may be called from timer threads.
        /// </summary>
        private void SwapHeaderImages()
        {
            Application.Current.Dispatcher.Invoke(new Action(() => { StatusImage.Source = currentHeader; }));
            Application.Current.Dispatcher.Invoke(new Action(() => { OldStatusImage.Source = oldHeader; }));
            Application.Current.Dispatcher.Invoke(new Action(() => { OldStatusImage.Effect = null; }));
        }

        /// <summary>
        /// With applyTransitionEffect false the images just switch without animation; a null
        /// currentThumbnail leaves the display as it is.
        /// </summary>
        private void ChangePhoto(bool applyTransitionEffect, TransitionEffects.TransitionEffect transition)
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
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                           ThumbnailImage.Source = currentThumbnail; //Change the background to the new image
                        }));
                            
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            OldThumbnailImage.Source = oldThumbnail;
                        }));
                    }

                }
            }
            catch(Exception e)
            {
                PosterController.LogWriter.WriteLine("Error changing poster image: " + e.Message);
            }
        }

        private void SwapChildren()
        {
            Application.Current.Dispatcher.Invoke(new Action(() => { ThumbnailImage.Source = currentThumbnail; }));
            Application.Current.Dispatcher.Invoke(new Action(() => { OldThumbnailImage.Source = oldThumbnail; }));
            Application.Current.Dispatcher.Invoke(new Action(() => { OldThumbnailImage.Effect = null; }));
        }
        #endregion
       
        /// <summary>
        /// Steps Opacity up by 1 every 100 ms until it reaches 100; it blocks the calling thread
        /// for the whole loop.
        /// </summary>
        public  void  fadeWindowIn()
        {
            while (Opacity < 100)
            {
                Opacity += 1;
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// showOnMonitor indexes Screen.AllScreens; an index past the attached screens throws and
        /// the window closes.
        /// </summary>
        public void showOnMonitor(int showOnMonitor)
        {
            try
            {
                System.Windows.Forms.Screen[] screens = System.Windows.Forms.Screen.AllScreens;
                Left = screens[showOnMonitor].Bounds.Left;
                Top = screens[showOnMonitor].Bounds.Top;
                if (startMaximized)
                {
                    WindowState = WindowState.Maximized;
                }
                
            }
            catch (Exception e)
            {

                PosterController.LogWriter.WriteLine("Error starting displayID-" + displayid + " on screen " + showOnMonitor + ". Closing window.");
                this.Close();
            }
        }

        /// <summary>
        /// One status icon per plugin id; the event args come from the media-player plugins and are
        /// cast to connectionStatusEventArgs.
        /// </summary>
        void controller_xbmcConnectionStatusChanged(object sender, EventArgs e)
        {
            try
            {
                Image icon = null;
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    icon = getNextIconPosition(((MediaPlayerInterface.connectionStatusEventArgs)e).pluginID);
                    icon.Source = ImageGetter.GetBitmapFromImage(((MediaPlayerInterface.connectionStatusEventArgs)e).icon);

                    if (((MediaPlayerInterface.connectionStatusEventArgs)e).isConnected)
                    {
                        // A connected plugin with no host properties gets an empty tooltip instead
                        // of null.
                        icon.ToolTip = ((MediaPlayerInterface.connectionStatusEventArgs)e).connectedHostProperties != null ? ((MediaPlayerInterface.connectionStatusEventArgs)e).connectedHostProperties : "";

                    }
                    else
                    {
                        icon.ToolTip = "No Connection";
                    }
                }));
            }
            catch (Exception ex)
            {
                Console.WriteLine("error setting plugin icon: " + ex.Message);
            }

            
        }

        /// <summary>
        /// Returns the icon already registered for this id, or creates one and adds it to the
        /// status dock on the right.
        /// </summary>
        private Image getNextIconPosition(String id)
        {
            Image imgTrans;
            if (pluginicons.ContainsKey(id))
            {
                //get the icon for this id
                imgTrans = pluginicons[id];
                DockPanel.SetDock(imgTrans, Dock.Right);
            }
            else
            {
                //add to the stack and to the list
                imgTrans = new Image();
                imgTrans.Height = 11;
                imgTrans.Width = 14;
                imgTrans.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                imgTrans.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                Uri resourceUri = new Uri("/MoviePoster;component/Images/icon-generic-connected.png", UriKind.Relative);
                imgTrans.Source = new BitmapImage(resourceUri);

                ConnectionStatusGrid.Children.Add(imgTrans);
                DockPanel.SetDock(imgTrans, Dock.Right);

                // 0.1-wide spacer docked after each icon to keep a sliver of space between
                // neighbouring icons.
                Image img2 = new Image();
                img2.Height = 10;
                img2.Width = .1;
                ConnectionStatusGrid.Children.Add(img2);
                DockPanel.SetDock(img2, Dock.Right);


                ConnectionStatusGrid.InvalidateVisual();
                // The id is added only after the controls are in place, so a failure above leaves
                // no half-registered entry.
                pluginicons.Add(id, imgTrans);
            }
            return imgTrans;

        }

        void controller_newPostersReady(object sender, EventArgs e)
        {
            this.updateDownloadStatus(false);
        }

        void controller_gettingNewPosters(object sender, EventArgs e)
        {
            this.updateDownloadStatus(true);
        }

        private void Form1_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            LastMouseMove = System.DateTime.Now;
            if (IsHidden)
            {
                showmouseThread(true);
            }
        }

        /// <summary>
        /// Runs on a timer thread, so all cursor changes go through showmouseThread and the
        /// dispatcher.
        /// </summary>
        void mouseTimer_Elapsed(object sender, EventArgs e)
        {
            TimeSpan timeSinceLastMove = DateTime.Now - LastMouseMove;
            if (timeSinceLastMove >= TimeoutToHide)
            {
                if (IsHidden == false && allowmousehide)
                {
                    showmouseThread(false);
                }
            }

            // While a motion poster video is visible the cursor is hidden on every tick, even if
            // the mouse just moved.
            if (mplayerpostergrid.Visibility == System.Windows.Visibility.Visible)
            {
                if (allowmousehide)
                {
                    showmouseThread(false);
                }
            }
        }

        /// <summary>
        /// Hands the cursor change to a short-lived thread that invokes back to the UI, so timer
        /// threads never touch the cursor directly.
        /// </summary>
        private void showmouseThread(bool show)
        {
            
            try
            {
                ThreadStart work = new ThreadStart(() =>
                {
                    // When hiding is disabled any hide request turns into a show.
                    if (allowmousehide == false)
                    {
                        show = true;
                    }
                    object[] parameters = new object[] { show };
                    Dispatcher.Invoke(new Action<bool>(showmouse), parameters);
                });
                Thread workerThready = new Thread(work);
                workerThready.Name = "ShowMouseThread";
                workerThready.Start();
            }
            catch{}
        }
        
        private void showmouse(bool show)
        {
            if (show)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                IsHidden = false;
            }
            else
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.None;
                IsHidden = true;
            }
            // When maximized, the cursor is parked at the configured point, so a visible cursor
            // doesn't sit on the poster.
            if (this.WindowState == System.Windows.WindowState.Maximized && Properties.Settings.Default.allowMousemoveHide)
            {
                SetCursorPos(Properties.Settings.Default.mouseHideX, Properties.Settings.Default.mouseHideY);
            }

            System.Windows.Input.Mouse.UpdateCursor();
        }


        /// <summary>
        /// These wrappers start a thread that invokes back onto the dispatcher, so callers on any
        /// thread can toggle the video areas.
        /// </summary>
        private async void ShowTrailerWindowThread(bool show)
        {

            ThreadStart trailerVisibilityThreadstart = new ThreadStart(() =>
            {
                object[] parameters = new object[] { show };
                Dispatcher.Invoke(new Action<bool>(ShowTrailerWindow), parameters);
            });
            Thread trailerVisibilityThread = new Thread(trailerVisibilityThreadstart);
            trailerVisibilityThread.Name = "UpdateUI trailer window visibility";
            try
            {
                trailerVisibilityThread.Start();
            }
            catch (Exception e) { }

            

        }


        private async void ShowMotionPosterMPThread(bool show)
        {

            ThreadStart trailerVisibilityThreadstart = new ThreadStart(() =>
            {
                object[] parameters = new object[] { show };
                Dispatcher.Invoke(new Action<bool>(ShowMotionPosterMP), parameters);
            });
            Thread trailerVisibilityThread = new Thread(trailerVisibilityThreadstart);
            trailerVisibilityThread.Name = "UpdateUI trailer window visibility";
            try
            {
                trailerVisibilityThread.Start();
            }
            catch (Exception e) { }



        }
        private async void ShowMotionPosterWBThread(bool show)
        {

            ThreadStart trailerVisibilityThreadstart = new ThreadStart(() =>
            {
                object[] parameters = new object[] { show };
                Dispatcher.Invoke(new Action<bool>(ShowMotionPosterWB), parameters);
            });
            Thread trailerVisibilityThread = new Thread(trailerVisibilityThreadstart);
            trailerVisibilityThread.Name = "UpdateUI trailer window visibility";
            try
            {
                trailerVisibilityThread.Start();
            }
            catch (Exception e) { }



        }

        public async void updateConnectionStatus(IPAddress ip, bool tcpConnected, String HostProperties)
        {
            
            try
            {
                // Cuts short any earlier UI update still waiting to run; on the first call the
                // field is null and the exception is swallowed.
                updateUIThread.Abort();
            }
            catch { }
            
            try
            {

                ThreadStart work = new ThreadStart(() =>
                {
                    object[] parameters = new object[] { tcpConnected, HostProperties };
                    Dispatcher.Invoke(new Action<bool, String>(UpdateUI), parameters);

                });
                updateUIThread = new Thread(work);
                updateUIThread.Name = "UpdateUI Connection Status";
                updateUIThread.Start();
            }
            catch { }
            
        }

        public async void  updateRegistrationStatus(String registrationText)
        {
            
            try
            {
                updateUIThread.Abort();
            }
            catch { }
            
            try
            {

                ThreadStart work = new ThreadStart(() =>
                {
                    object[] parameters = new object[] { registrationText };
                    Dispatcher.Invoke(new Action<String>(UpdateUIRegistrationtext), parameters);
                });
                updateUIThread = new Thread(work);
                updateUIThread.Name = "UpdateUI Registration Status";
                updateUIThread.Start();
            }
            catch { }
        }

        public async void updateStatusMessage(String statusText)
        {

            try
            {
                updateUIThread.Abort();
            }
            catch { }

            try
            {

                ThreadStart work = new ThreadStart(() =>
                {
                    object[] parameters = new object[] { statusText };
                    Dispatcher.Invoke(new Action<String>(UpdateUIStatustext), parameters);
                });
                updateUIThread = new Thread(work);
                updateUIThread.Name = "UpdateUI Registration Status";
                updateUIThread.Start();
            }
            catch { }
        }
        
        /// <summary>
        /// No abort here, so spinner updates never cancel a pending poster or status update.
        /// </summary>
        public async void updateLoadingStatus(bool isLoading)
        {

            try
            {
                ThreadStart work = new ThreadStart(() =>
                {
                    object[] parameters = new object[] { isLoading };
                    Dispatcher.Invoke(new Action<bool>(showLoadingSpinner), parameters);
                });
                Thread workerThready = new Thread(work);
                workerThready.Name = "UpdateUI loading spinner";
                workerThready.Start();
                
                
            }
            catch{}
        }
        public async void UpdateVideoHeight(mPlayerWPFViewPort view, int height)
        {

            try
            {
                ThreadStart work = new ThreadStart(() =>
                {
                    object[] parameters = new object[] { view, height };
                    Dispatcher.Invoke(new Action<mPlayerWPFViewPort,int>(setVideoHeight), parameters);
                });
                Thread workerThready = new Thread(work);
                workerThready.Name = "UpdateUI postervideoheight";
                workerThready.Start();


            }
            catch { }
        }

        public async void updateDownloadStatus(bool isLoading)
        {

            try
            {
                ThreadStart work = new ThreadStart(() =>
                {
                    object[] parameters = new object[] { isLoading };
                    Dispatcher.Invoke(new Action<bool>(showDownloadSpinner), parameters);
                });
                Thread workerThready = new Thread(work);
                workerThready.Name = "UpdateUI downloading spinner";
                workerThready.Start();


            }
            catch { }
        }

        /// <summary>
        /// progress is on the bar's 0 to 100 scale; visible false clears the times and hides the
        /// bar.
        /// </summary>
        public void updateTimeDelegate(double progress, string startTime, string endTime, bool visible)
        {

            ThreadStart work = new ThreadStart(() =>
            {
                object[] parameters = new object[] { progress, startTime, endTime, visible };
                Dispatcher.Invoke(new Action<double, string, string, bool>(UpdateUI), parameters);
            });
            Thread workerThready = new Thread(work);
            workerThready.Name = "UpdateUI time progress";
            try
            {
                workerThready.Start();
            }
            catch (Exception e)
            {

                PosterController.LogWriter.WriteLine("Error in updateTimeDelegate - "+ e.Message);
            }
        }

        #region UI Updates
        /// <summary>
        /// While a trailer is shown the poster rotation is paused, and it resumes when the trailer
        /// is hidden.
        /// </summary>
        private void ShowTrailerWindow(bool show)
        {
            try
            {
                updateUIThread.Abort();
            }
            catch { }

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




        private void ShowMotionPosterMP(bool show)
        {
            try
            {
                updateUIThread.Abort();
            }
            catch { }

            if (show)
            {
                // Hiding the cursor right away keeps it off the video, which hosts its own window.
                mplayerpostergrid.Visibility = System.Windows.Visibility.Visible;

                showmouseThread(false);
            }
            else
            {
                mplayerpostergrid.Visibility = System.Windows.Visibility.Hidden;
            }

        }

        private void ShowMotionPosterWB(bool show)
        {

            if (show)
            {
                // Waits for the web control's Loaded event when it has not loaded yet, and only then shows it.
                if (MotionPosterWSC.IsLoaded== false)
                {
                    RoutedEventHandler onLoaded = null;
                    onLoaded = (s, a) =>
                    {
                        MotionPosterWSC.Loaded -= onLoaded;
                        ShowMotionPosterWB(true);
                    };
                    MotionPosterWSC.Loaded += onLoaded;
                    return;
                }
                MotionPosterWSC.Visibility = System.Windows.Visibility.Visible;
                showmouseThread(false);
            }
            else
            {
                try
                {
                    // Loads a near-empty page first so the previous motion poster or web page
                    // stops before the control is hidden.
                    MotionPosterWSC.LoadHTML(".");
                    MotionPosterWSC.Visibility = System.Windows.Visibility.Hidden;

                }
                catch
                {

                }
            }

        }
        private void UpdateUI(double progress, string startTime, string EndTime, bool visible)
        {
            try
            {
                // A progress of 0 or less keeps the old times and bar value; only visible false
                // resets them.
                if (progress > 0)
                {
                    progressbar.Value = progress;
                    TimeTextBlock.Text = startTime;
                    totalTimeTextBlock.Text = EndTime;
                }

                if (visible == true)
                {
                    totalTimeTextBlock_Copy.Visibility = Visibility.Visible;
                    totalTimeTextBlock_Copy1.Visibility = Visibility.Visible;
                    progressbar.Visibility = Visibility.Visible;
                }

                else
                {
                    progressbar.Value = 0;
                    TimeTextBlock.Text = "";
                    totalTimeTextBlock.Text = "";
                    totalTimeTextBlock_Copy.Visibility = Visibility.Hidden;
                    totalTimeTextBlock_Copy1.Visibility = Visibility.Hidden;
                    progressbar.Visibility = Visibility.Hidden;
                }

            }
            catch { }
        }

        public void UpdateUI(bool connectionStatus, String connectedHost)
        {
            if (connectionStatus)
            {
                connectonStatusText.Text = "Connected: " + connectedHost;
            }
            else
            {
                connectonStatusText.Text = "No Connection";
            }

        }
        public void UpdateUIRegistrationtext(String registrationText)
        {
            this.registrationStatusText.Text = registrationText;

        }
        public void UpdateUIStatustext(String registrationText)
        {
            this.statusMessageText.Text = registrationText;

        }
        public void setVideoHeight(mPlayerWPFViewPort view, int height)
        {
            view.Height = height;
        }
        private void showLoadingSpinner(bool show)
        {
            if (show)
            {
                FadeOut(this, null);
                this.loadingSpinner.Visibility = Visibility.Visible;
            }
            else
            {
                this.loadingSpinner.Visibility = Visibility.Hidden;
            }
        }
        private void showDownloadSpinner(bool show)
        {
            if (show)
            {
                downloadSpinner.Visibility = Visibility.Visible;
            }
            else
            {
                downloadSpinner.Visibility = Visibility.Hidden;
            }
        }
        private void changeHeaderImage(BitmapImage newHeaderImage)
        {

            try
            {
                currentHeader = newHeaderImage;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    StatusImage.Source = currentHeader;
                }));
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error changing header Image : " + e.Message);
            }
        }


        /// <summary>
        /// Runs on the dispatcher. Order: stop the old poster timer, clear showtimes and trailer,
        /// set the poster (cycling or single), then tagline, ratings, header, logos, motion poster,
        /// trailer icon and dim state.
        /// </summary>
        private void UpdateUI(PosterDisplayObject display)
        {
            try
            {
                // create new poster timer. stop old one if it exists
                posterTimer.Stop();
                // The old timer is stopped before being replaced, so its handler can no longer
                // advance the new image list.
                posterTimer.Enabled = false;
                imageIndex = 0;
                int totalImages = display.posterList!=null?display.posterList.Count:0;
                int totalFanArts = display.fanartList != null ? display.fanartList.Count : 0;

                posterTimer = new System.Timers.Timer();
                int timeMs = Properties.Settings.Default.upcomingPosterInterval * 1000;
                // Default: one image for the whole interval. E.g. upcomingPosterInterval 30 means
                // 30000 ms.
                subinterval = timeMs / 1;
                
                FadeOut(MetadataGrid, null);
                
                PosterController.LogWriter.WriteLine("Updating UI started for " + display.title + " : " + display.imdbid);
                clearShowTimes();
                stopTrailer();
                currentlyPlayingFile = display.filename;
                //change thumbnail and metadata to new values
                
                try
                {
                    oldThumbnail = currentThumbnail;

                }
                catch
                {

                }

                imageList = display.posterList;
                if (imageList != null && imageList.Count > 0)
                {
                    try
                    {
                        
                        // Splits the interval evenly over the set: 30000 ms over 3 posters shows
                        // each for 10000 ms.
                        if (totalImages > 0)
                        {
                            // calcualte how long to display each image on this header image set
                            subinterval = timeMs / totalImages;
                            
                        }
                        posterTimer.Elapsed += new ElapsedEventHandler(posterTimer_Elapsed);

                        // First tick after 10 ms, so the first poster appears almost at once;
                        // posterTimer_Elapsed then changes the interval to subinterval.
                        posterTimer.Interval = 10;
                        posterTimer.Enabled = true;

                        posterTimer.Start();
                        
                    }
                    catch{}
                    
                }
                else {
                    try
                    {
                        // we are using a motion poster, so set this to empty just in case.
                        if (ShowMotionPostersOnThisDisplay && display.ShowMotionPoster && display.motionPosterPath != null && display.motionPosterPath.Length > 3)
                        {

                            display.thumbnail = "transparent.png";
                            System.Drawing.Bitmap transparentImage = new System.Drawing.Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                            using (System.Drawing.Graphics graph = System.Drawing.Graphics.FromImage(transparentImage))
                            {
                                graph.Clear(System.Drawing.Color.Transparent);
                            }

                            display.poster = ImageGetter.GetBitmapFromImage(transparentImage);
                            display.background = "transparent.png";
                            display.fanartImage = ImageGetter.GetBitmapFromImage(transparentImage);

                        }
                        // Frozen so the bitmap can be shared with the render thread and with the
                        // effect brush.
                        display.poster.Freeze();
                        currentThumbnail = (BitmapImage)display.poster.GetAsFrozen();

                        ThumbnailImage.Source = currentThumbnail;
                        OldThumbnailImage.Source = oldThumbnail;
                        OldThumbnailImage.Effect = null;
                    }
                    catch { }

                    try
                    {
                        TransitionEffects.TransitionEffect transitioneffect = null;
                        // Social and theater posters always fade; other posters take a random
                        // effect.
                        if(display.type == PosterDisplayMediaType.imsgram || display.type == PosterDisplayMediaType.Theater)
                        {
                            //for social posters, just use fade
                            TransitionEffects.TransitionEffect tEffect = new TransitionEffects.FadeTransitionEffect();
                            tEffect.Name = "Fade";
                            transitioneffect  = tEffect;

                        }
                        ChangePhoto(true, transitioneffect);
                    }
                    catch { }
                }

                try
                {
                    // Measures an off-screen copy with unlimited space to get the tagline's
                    // single-line width; the Viewbox with DownOnly then shrinks it to fit but
                    // never enlarges it.
                    TextBlock textblock = new TextBlock();
                    textblock.FontFamily = taglineText.FontFamily;
                    textblock.FontSize = taglineText.FontSize;
                    textblock.FontStyle = taglineText.FontStyle;
                    textblock.FontWeight = taglineText.FontWeight;
                    textblock.FontStretch = taglineText.FontStretch;
                    textblock.Text = display.tagline;
                    
                    
                    textblock.UpdateLayout();
                    textblock.Measure(new System.Windows.Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    taglineText.Width = textblock.DesiredSize.Width;

                    

                    taglineText.Text = display.tagline;
                    textblock = null;

                }
                catch { }

                

                //show rotten tomato score if it exists
                StarGrid.Visibility = Visibility.Hidden;
                // Rotten Tomatoes ratings take precedence: more than 5 characters in the audience
                // rating shows them and the stars stay hidden.
                if (display.RTaudienceRating != null && display.RTaudienceRating.Length > 5)
                {
                    try
                    {
                        StarGrid.Visibility = Visibility.Hidden;
                        RottenTomatoesGrid.Visibility = Visibility.Visible;
                        RTcriticImage.Source = ImageGetter.getRottenTomatoesImage(display.RTcriticRating);
                        RTaudienceImage.Source = ImageGetter.getRottenTomatoesImage(display.RTaudienceRating);
                        CriticScoreText.Text = display.RTcriticScore;
                        AudienceScoreText.Text = display.RTaudienceScore;
                    }
                    catch{}
                    
                }
                else {
                    RottenTomatoesGrid.Visibility = Visibility.Hidden;
                    if (display.TmdbVoteAverage > 0)
                    {
                        StarGrid.Visibility = Visibility.Visible;
                        // The vote average is out of 10 and the rating control reads 0 to 1: 7.5
                        // becomes 0.75, shown across the 5 stars.
                        starRating.Value = display.TmdbVoteAverage/10;
                    }
                    else
                    {
                        StarGrid.Visibility = Visibility.Hidden;
                    }
                
                }
                // A user-chosen header overrides the computed one; headerStatus follows whichever
                // banner is shown so the banner cycle knows if one is set.
                if (display.userHeader == PosterDisplayHeader.undefined)
                {
                    changeHeaderImage(ImageGetter.getHeaderImage(display.header));
                    headerStatus = display.header;
                }
                else
                {
                    changeHeaderImage(ImageGetter.getHeaderImage(display.userHeader));
                    headerStatus = display.userHeader;
                }

                //show mpaa rating image if it exists

                mpaaImage.Source = ImageGetter.getMpaaImage(display.mpaaRating, System.IO.Path.Combine(locations.defaultThemesPath, MoviePoster.Properties.Settings.Default.Theme, "Logos", "MPAA"));

                //show studio if it exists
                studioImage.Source = ImageGetter.getStudioImage(display.studio);

                //show resoultion if it exists
                resolutionImage.Source = ImageGetter.getResolutionImage(display.resolution);

                //show audio format if it exists
                audioFormatImage.Source = ImageGetter.getAudioFormatImage(display.audioCodec, display.audioChanels);

                //show aspect format if it exists
                aspectImage.Source = ImageGetter.getAspectImage(display.aspectRatio);

                previewUrl = display.trailerURL;
                motionPosterPath = display.motionPosterPath;
                // Same test as above: a path of 3 characters or fewer counts as no motion poster.
                if (ShowMotionPostersOnThisDisplay && display.ShowMotionPoster && motionPosterPath != null && motionPosterPath.Length > 3)
                {
                    showCurrentMotionPoster();
                    
                }

                //show or hide trailer icon appropriately
                if (Properties.Settings.Default.ShowTrailerIcon && display.trailerURL != null && display.trailerURL.Length > 7)
                {
                    TrailerImage.Visibility = Visibility.Visible;
                }
                else
                {
                    stopTrailer();

                    TrailerImage.Visibility = Visibility.Hidden;
                }

                PosterController.LogWriter.WriteLine("Updating UI Finished");
                FadeIn(MetadataGrid, null);

                // Dims only for Now Playing with dimForNowPlaying on; the dimmed flag keeps the
                // fade from restarting on every update of the same state.
                if (display.header == PosterDisplayHeader.NowPlaying && Properties.Settings.Default.dimForNowPlaying)
                {
                    if (dimmed == false)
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
                PosterController.LogWriter.WriteLine("Error Updating UI for " + display.title + "-" + display.imdbid + " - " + e.Message);
            }

        }
        /// <summary>
        /// Runs on the timer thread; the poster change itself happens on the dispatcher.
        /// </summary>
        private void posterTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            //change intervat to whatever it was for currnet iteration
            posterTimer.Interval = subinterval;
            Application.Current.Dispatcher.Invoke(new Action(() =>
              {
                  showNextPoster();
              }
                ));
        }

        /// <summary>
        /// Once every image in the list has been shown, further ticks do nothing and the last
        /// poster stays.
        /// </summary>
        private void showNextPoster()
        {
            if (imageIndex < imageList.Count)
            {

                try
                {
                    oldThumbnail = currentThumbnail;
                    PosterController.LogWriter.WriteLine("Showing Poster " + (imageIndex + 1) + " of " + imageList.Count);

                    // A frozen copy, so the list entry stays untouched when the shown bitmap is
                    // released after its transition.
                    currentThumbnail = (BitmapImage)imageList[imageIndex].GetAsFrozen();

                    imageIndex++;

                    PosterController.LogWriter.WriteLine("Next Image for this poster will show in " + (subinterval / 1000) + " seconds");

                    ThumbnailImage.Source = currentThumbnail;
                    OldThumbnailImage.Source = oldThumbnail;
                    OldThumbnailImage.Effect = null;
                    TransitionEffects.TransitionEffect transitioneffect = null;
                    TransitionEffects.TransitionEffect tEffect = new TransitionEffects.FadeTransitionEffect();
                    tEffect.Name = "Fade";
                    transitioneffect = tEffect;
                    ChangePhoto(true, transitioneffect);
                }
                catch { }
            }
        }

        /// <summary>
        /// Entry point for every poster change. isUpdated is false while it runs and becomes true
        /// once the UI thread has been started, not when the update has finished.
        /// </summary>
        public void InvokeDisplayUpdate(PosterDisplayObject display, String threadName)
        {
            isUpdated = false;

            try
            {
                currentPoster = display;
                currentlyPlayingFile = display.filename;
                updateLoadingStatus(true);

                //need to test this every time because could be mid stream

                try
                {
                    // Stops any motion poster first; a video or web page would otherwise keep
                    // playing over the next poster.
                    stopMotionPosterMP();
                    if (MotionPosterWSC.Visibility == System.Windows.Visibility.Visible)
                    {
                        stopMotionPosterWB();
                    }
                }
                catch
                {

                }

                try
                {

                    ThreadStart work = new ThreadStart(() =>
                    {
                        object[] parameters = new object[] { display };
                        Dispatcher.Invoke(new Action<PosterDisplayObject>(UpdateUI), parameters);
                    });
                    updateUIThread = new Thread(work);
                    // Waits in 100 ms steps, aborting the previous UI thread, until it is no
                    // longer running, so two UpdateUI calls never queue up at once.
                    while (updateUIThread.ThreadState != ThreadState.Stopped && updateUIThread.ThreadState != ThreadState.Unstarted && updateUIThread.ThreadState != ThreadState.Aborted)
                    {
                        try
                        {
                            Thread.Sleep(100);
                            updateUIThread.Abort();
                        }
                        catch { }
                    }
                    updateUIThread = new Thread(work);
                    updateUIThread.Name = threadName;
                    updateUIThread.Start();
                }
                catch (Exception e) { PosterController.LogWriter.WriteLine("Error in InvokeDisplayUpdate: " + e.Message); }
                updateLoadingStatus(false);
                isUpdated = true;
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("ERROR INVOKING DISPLAY UPDATE: " + ex.Message);
            }
        }
        /// <summary>
        /// Picks the player by file extension: .swf and .gif go to the web control, common video
        /// types to MPlayer, anything else is ignored.
        /// </summary>
        public void showCurrentMotionPoster()
        {
            
            if (ShowMotionPostersOnThisDisplay && motionPosterPath != null && motionPosterPath.Length > 3)
            {
                string extension = System.IO.Path.GetExtension(motionPosterPath).ToLower();
                switch (extension)
                {
                    //Shockwaveflash

                    case ".swf":
                        
                        try
                        {
                            showMotionPosterWB(motionPosterPath);
                        }
                        catch(Exception e)
                        {
                            PosterController.LogWriter.WriteLine("Failed to show MotionPosterWB for "+motionPosterPath+" - "+e.Message);
                        }
                        break;
                    case ".gif":
                        try
                        {
                            showMotionPosterWB(motionPosterPath);
                        }
                        catch (Exception e)
                        {
                            PosterController.LogWriter.WriteLine("Failed to show MotionPosterWB for " + motionPosterPath + " - " + e.Message);
                        }
                        break;
                    
                    case ".mp4":
                        try
                        {
                            showMotionPosterMP(motionPosterPath);
                        }
                        catch (Exception e)
                        {
                            PosterController.LogWriter.WriteLine("Failed to show MotionPosterMP for " + motionPosterPath + " - " + e.Message);
                        }
                        break;
                    case ".avi":
                    case ".mkv":
                    case ".m4v":
                    case ".mov":
                    case ".flv":
                    case ".mpg":
                    case ".divx":
                    case ".xvid":
                        try
                        {
                            showMotionPosterMP(motionPosterPath);
                        }
                        catch (Exception e)
                        {
                            PosterController.LogWriter.WriteLine("Failed to show MotionPosterMP for " + motionPosterPath + " - " + e.Message);
                        }
                        break;
                    default:
                        break;
                }

            }
        }
        
        /// <summary>
        /// Builds a poster from the theater logo sized to PosterController's poster size, with the
        /// theater header and the configured tagline.
        /// </summary>
        public void showTheaterInfo()
        {
            if (!Dispatcher.CheckAccess()) { Dispatcher.Invoke(() => showTheaterInfo()); return; }
            
            stopTrailer();
            stopMotionPosterMP();
            stopMotionPosterWB();
            BitmapImage theaterdisplay = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(ImageGetter.getTheaterLogo(), PosterController.posterWidth, PosterController.posterHeight, null, "center"));
            theaterdisplay.Freeze();
            PosterDisplayObject theaterdisplayobject = new PosterDisplayObject();
            theaterdisplayobject.poster = theaterdisplay;
            theaterdisplayobject.header = PosterDisplayHeader.Theater;
            theaterdisplayobject.tagline = Properties.Settings.Default.TheaterInfoTagline;
            theaterdisplayobject.type = PosterDisplayMediaType.Theater;
            InvokeDisplayUpdate(theaterdisplayobject, "Invoke Show Theater Info");

        }

        /// <summary>
        /// Uses an empty poster with the theater header as the backdrop for the showtime list that
        /// displayShowTimes adds next.
        /// </summary>
        public void showShowtimeInfo()
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
            stopTrailer();
            stopMotionPosterMP();
            stopMotionPosterWB();
            BitmapImage theaterdisplay = new BitmapImage();
            theaterdisplay.Freeze();

            PosterDisplayObject theaterdisplayobject = new PosterDisplayObject();
            theaterdisplayobject.poster = theaterdisplay;
            theaterdisplayobject.header = PosterDisplayHeader.Theater;
            theaterdisplayobject.userHeader = PosterDisplayHeader.Theater;
            theaterdisplayobject.tagline = "";

            Thread fadeout = new Thread(fadeoutthread);
            fadeout.Start();
            
            InvokeDisplayUpdate(theaterdisplayobject, "Invoke Show showtime Info");
            }));

        }

        public void fadeoutthread()
        {
            try
            {
                ThreadStart work = new ThreadStart(() =>
                {
                    object[] parameters = new object[] { MetadataGrid, null };
                    Dispatcher.Invoke(new Action<object, RoutedEventArgs>(FadeOut), parameters);

                });
                Thread workerThready = new Thread(work);
                workerThready.Start();
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// The grid is rotated and, at 90 or 270 degrees, width and height swap so the long side
        /// stays vertical; e.g. 720x1280 at 90 becomes 1280 wide and 720 high. Angles that aren't
        /// multiples of 90 may still rotate but keep the size.
        /// </summary>
        private void setRotation(int angle)
        {

            WindowGrid.LayoutTransform = new RotateTransform(angle);
            if ((angle / 90) % 2 != 0)
            {
                Window.Height = width;
                Window.Width = height; ; // if rotated 90 or 270 degrees make sure that the longest side keeps the correct orientation
            }
            else
            {
                // This way we can possible make a logic test for special rotation angles
                Window.Height = height;
                Window.Width = width;
            }
        }

        #region UI controls
        private void Window_Closed_1(object sender, EventArgs e)
        {
            try
            {
                updateUIThread.Abort();
            }
            catch { }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            
            this.Close();
        }

        /// <summary>
        /// Stops the controller before closing, then calls quit.
        /// </summary>
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.controller.stop();
            this.Close();
            this.controller.quit();

        }

        /// <summary>
        /// Cursor hiding and IR input are off while the modal dialog is open; an OK result restarts
        /// the app, so the code after restart never runs.
        /// </summary>
        private void showSettings()
        {
            mouseTimer.Stop();

            showmouseThread(true);
            controller.enableMouseHide(false);
            controller.enableIrProcessing(false);

            SettingsWindow settingsview = new SettingsWindow(controller);
            settingsview.ShowDialog();
            controller.enableIrProcessing(true);

            controller.enableMouseHide(true);

            if (settingsview.DialogResult.HasValue)
            {
                if (settingsview.DialogResult.Value == true)
                {
                    //settings changed -- restart app
                    controller.restartApp();
                    return;
                }
            }
            mouseTimer.Start();
            showTheaterInfo();
        }

        private void showRegistration()
        {
            try
            {
                mouseTimer.Stop();

                showmouseThread(true);

                RegistrationWindow registrationPage = new RegistrationWindow();
                registrationPage.ShowDialog();


                mouseTimer.Start();
                showTheaterInfo();
            }
            catch(Exception e)
            {

                PosterController.LogWriter.WriteLine("Error showing registration Window: " + e.Message);
            }
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            showSettings();
        }

        

        /// <summary>
        /// Going to Maximized hides and shows the window again so the new state is applied right
        /// away.
        /// </summary>
        private void CloseButton_Copy_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == WindowState.Normal)
            {
                this.WindowState = WindowState.Maximized;
                this.Hide();
                this.Show();
            }
            else
            {
                this.WindowState = WindowState.Normal;
            }

            
        }


        public bool showTrailersOnThisDisplay(bool show)
        {
            this.ShowTrilersOnThisDisplay = show;
            return show;
        }
        public bool showMotionPostersOnThisDisplay(bool show)
        {
            this.ShowMotionPostersOnThisDisplay = show;
            return show;
        }

        public void playTrailer(String TrailerUrl)
        {
            
            if (ShowTrilersOnThisDisplay)
            {
                // Only YouTube and local trailers play; other link types do nothing.
                PosterDisplayTrailerType linkType = PosterUtilities.nfo_tools.getTrailerType(TrailerUrl);
                switch (linkType)
                {
                    case PosterDisplayTrailerType.Youtube:
                        playYouTubeVideo(TrailerUrl);
                        break;
                    case PosterDisplayTrailerType.Local:
                        playLocalVideo(TrailerUrl);
                        break;
                    default:
                        break;
                }
            }
        }

        
        /// <summary>
        /// Creates a new player context for each motion poster, so handlers from the previous one
        /// aren't called again for this file.
        /// </summary>
        private void playLocalVideoPoster(String path, bool loop)
        {
            if (path != null && path.Length > 0)
            {


                mplayerposter = new MPlayer.DotNet.MPlayerContext();
                mplayerposter.EndOfStream += new EventHandler(mplayerposter_EndOfStream);
                mplayerposter.PlayBackStarted += new EventHandler(mplayerposter_PlayBackStarted);

                mplayerposter.ExecutablePath = PosterController.mPlayerLocation;
                mplayerposter.ExecutableName = "mplayer.exe";
                
                mplayer.VideoMode = MPlayer.DotNet.MPlayerVideoModeName.Directx;
                mplayerposter.YoutubeDLExecutablePath = PosterController.mPlayerLocation;
                mplayerposter.YoutubeDLExecutableName = "youtube-dl.exe";
                mplayerposter.YoutubeCookiePath = PosterController.mPlayerLocation+"ytcookie.txt";
                
                List<String> parameters = new List<String>();
                // Passes the display's rotation to MPlayer as a video filter so the video turns
                // with the window: 90 uses rotate=1, 270 rotate=2, 180 flips.
                switch (rotation.ToString())
                {
                       //http://www.mplayerhq.hu/DOCS/man/en/mplayer.1.html#VIDEO%20FILTERS
                    case "0":
                        //do nothing
                        break;
                    case "90":
                        parameters.Add("vf rotate=1"); //90 degree rotation
                        break;
                    case "180":
                        parameters.Add("flip"); //180 degree rotation
                        break;
                    case "270":
                        parameters.Add("vf rotate=2"); //270 degree rotation
                        break;
                    default:
                        //do nothing
                        break;

                
                }
                //this makes it output sound to a dsound device, which matches movieposter.
                parameters.Add("-ao dsound:device=" + Properties.Settings.Default.mPlayerAudioDevice);
                parameters.Add("-fixed-vo");//disable monoscopic display when video is wider than screen
                
                if (Properties.Settings.Default.MuteOn)
                {
                    parameters.Add("-volume 0");
                }
                else
                {
                    parameters.Add("-volume " + volume);
                }

                // Portrait aspect, about 2:3, matching the poster area.
                parameters.Add("-monitoraspect 0.66");
                if (loop)
                {
                    // Loop 0 makes MPlayer repeat the clip until it is closed.
                    parameters.Add("-loop 0");//loop forever
                }
                // Shows the poster video area before Initialize, so MPlayer is given the handle of
                // the view that is now visible.
                this.ShowMotionPosterMPThread(true);
                mplayerposter.Initialize(MPlayerWPFControlPoster.handle(), parameters);
                PosterController.LogWriter.WriteLine("Playing motion Poster File: " + path);
                mplayerposter.OpenFile(path, PosterController.mplayertimeout);

            }
            
        }

         /// <summary>
         /// Fits the view's height to the video at the fixed 103-unit layout width: 1920x1080 gives
         /// 103 x 1080 / 1920 = 57.9, floored to 57.
         /// </summary>
         void mplayerposter_PlayBackStarted(object sender, EventArgs e)
        {
            int windowHeight = ((MPlayer.DotNet.MPlayerContext)sender).VideoHeight;
            int windowWidth = ((MPlayer.DotNet.MPlayerContext)sender).VideoWidth;
            double videoheigh = (1 / ((double)windowWidth / (double)windowHeight)) * 103;
            this.UpdateVideoHeight(MPlayerWPFControlPoster,Convert.ToInt32(Math.Floor(videoheigh)));
            
        }

         void mplayerposter_EndOfStream(object sender, EventArgs e)
         {
             PosterController.LogWriter.WriteLine("mPlayer motionPoster playback has ended.");
         }
        #endregion
        #region MPlayer
        
        private void playYouTubeVideo(String TrailerUrl)
        {
            if (TrailerUrl != null && TrailerUrl.Length > 0)
            {


                mplayer = new MPlayer.DotNet.MPlayerContext();
                mplayer.EndOfStream += new EventHandler(mplayer_EndOfStream);
                mplayer.PlayBackStarted += new EventHandler(mplayer_PlayBackStarted);

                mplayer.ExecutablePath = PosterController.mPlayerLocation;
                mplayer.ExecutableName = "mplayer.exe";
                
                mplayer.VideoMode = MPlayer.DotNet.MPlayerVideoModeName.Directx;
                mplayer.YoutubeDLExecutablePath = PosterController.mPlayerLocation;
                mplayer.YoutubeDLExecutableName = "youtube-dl.exe";
                mplayer.YoutubeCookiePath = System.IO.Path.Combine(PosterController.mPlayerLocation, "ytcookie.txt");
                
                List<String> parameters = new List<String>();
                switch (rotation.ToString())
                {
                    //http://www.mplayerhq.hu/DOCS/man/en/mplayer.1.html#VIDEO%20FILTERS
                    case "0":
                        //do nothing
                        break;
                    case "90":
                        parameters.Add("vf rotate=1"); //90 degree rotation
                        break;
                    case "180":
                        parameters.Add("flip"); //180 degree rotation
                        break;
                    case "270":
                        parameters.Add("vf rotate=2"); //270 degree rotation
                        break;
                    default:
                        //do nothing
                        break;

                
                }

                // Trailers use the per-display audio device; motion posters use the global
                // mPlayerAudioDevice setting.
                parameters.Add("-ao dsound:device=" + audioDevice);
                parameters.Add("-fixed-vo");
                parameters.Add("-monitoraspect 16:9");
                parameters.Add("-ontop");
                parameters.Add("-nofontconfig");
                if (Properties.Settings.Default.MuteOn)
                {
                    parameters.Add("-volume 0");
                }
                else
                {
                    parameters.Add("-volume " + volume);
                }

                ShowTrailerWindowThread(true);
                mplayer.Initialize(MPlayerWPFControl1.handle(), parameters);
                mplayer.fmt = Properties.Settings.Default.youtubefmt.ToString();

                // A bare video id is turned into a full YouTube URL; e.g. "abc123" becomes the
                // /v/abc123 link.
                if (!TrailerUrl.Contains("http://www.youtube.com/") && !TrailerUrl.Contains("https://www.youtube.com/"))
                {
                    TrailerUrl ="https://www.youtube.com/v/"+TrailerUrl;
                }
                PosterController.LogWriter.WriteLine("Playing trailer Stream: " + TrailerUrl);
                mplayer.OpenYouTubeStream(TrailerUrl);

            }
        }

        void mplayer_PlayBackStarted(object sender, EventArgs e)
        {
            int windowHeight = ((MPlayer.DotNet.MPlayerContext)sender).VideoHeight;
            int windowWidth = ((MPlayer.DotNet.MPlayerContext)sender).VideoWidth;
            double videoheigh = (1 / ((double)windowWidth / (double)windowHeight)) * 103;
            UpdateVideoHeight(MPlayerWPFControl1, Convert.ToInt32(Math.Floor(videoheigh)));
        }

        private void playLocalVideo(String TrailerUrl)
        {
            if (TrailerUrl != null && TrailerUrl.Length > 0)
            {


                mplayer = new MPlayer.DotNet.MPlayerContext();
                mplayer.EndOfStream += new EventHandler(mplayer_EndOfStream);
                
                mplayer.PlayBackStarted += new EventHandler(mplayer_PlayBackStarted);

                mplayer.ExecutablePath = PosterController.mPlayerLocation;
                mplayer.ExecutableName = "mplayer.exe";

                mplayer.YoutubeDLExecutablePath = PosterController.mPlayerLocation;
                mplayer.YoutubeDLExecutableName = "youtube-dl.exe";
                mplayer.YoutubeCookiePath = PosterController.mPlayerLocation + "ytcookie.txt";
                List<String> parameters = new List<String>();
                switch (rotation.ToString())
                {
                    //http://www.mplayerhq.hu/DOCS/man/en/mplayer.1.html#VIDEO%20FILTERS
                    case "0":
                        //do nothing
                        break;
                    case "90":
                        parameters.Add("vf rotate=1"); //90 degree rotation
                        break;
                    case "180":
                        parameters.Add("flip"); //180 degree rotation
                        break;
                    case "270":
                        parameters.Add("vf rotate=2"); //270 degree rotation
                        break;
                    default:
                        //do nothing
                        break;


                }

                parameters.Add("-ao dsound:device=" + audioDevice);
                parameters.Add("-monitoraspect 16:9");

                parameters.Add("-nosub");
                parameters.Add("-fixed-vo");//disable monoscopic display when video is wider than screen
                if (Properties.Settings.Default.MuteOn)
                {
                    parameters.Add("-volume 0");
                }
                else
                {
                    parameters.Add("-volume " + volume);
                }
                
                parameters.Add("-ontop");
                parameters.Add("-nofontconfig");
                ShowTrailerWindowThread(true);
                mplayer.Initialize(MPlayerWPFControl1.handle(), parameters);
                mplayer.fmt = Properties.Settings.Default.youtubefmt.ToString();
                PosterController.LogWriter.WriteLine("Playing trailer File: " + TrailerUrl);
                mplayer.OpenFile(TrailerUrl, PosterController.mplayertimeout);

            }
        }

        
        /// <summary>
        /// Plays init.avi with the trailer area still hidden; when it ends, mplayer_EndOfStream
        /// sets mplayerInitialized, which lets stopTrailer act. Without that file nothing is
        /// played.
        /// </summary>
        private void initMplayer()
        {
            try
            {
                String TrailerUrl = System.IO.Path.Combine(PosterController.mPlayerLocation, "init.avi");
                if (TrailerUrl != null && TrailerUrl.Length > 0 && System.IO.File.Exists(TrailerUrl))
                {

                    mplayer = new MPlayer.DotNet.MPlayerContext();
                    mplayer.EndOfStream += new EventHandler(mplayer_EndOfStream);

                    mplayer.PlayBackStarted += new EventHandler(mplayer_PlayBackStarted);

                    mplayer.ExecutablePath = PosterController.mPlayerLocation;
                    mplayer.ExecutableName = "mplayer.exe";

                    mplayer.YoutubeDLExecutablePath = PosterController.mPlayerLocation;
                    mplayer.YoutubeDLExecutableName = "youtube-dl.exe";
                    mplayer.YoutubeCookiePath = System.IO.Path.Combine(PosterController.mPlayerLocation, "ytcookie.txt");
                    

                    List<String> parameters = new List<String>();
                    switch (rotation.ToString())
                    {
                        //http://www.mplayerhq.hu/DOCS/man/en/mplayer.1.html#VIDEO%20FILTERS
                        case "0":
                            //do nothing
                            break;
                        case "90":
                            parameters.Add("vf rotate=1"); //90 degree rotation
                            break;
                        case "180":
                            parameters.Add("flip"); //180 degree rotation
                            break;
                        case "270":
                            parameters.Add("vf rotate=2"); //270 degree rotation
                            break;
                        default:
                            //do nothing
                            break;


                    }

                    parameters.Add("-ao dsound:device=" + audioDevice);
                    
                    parameters.Add("-monitoraspect 16:9");
                    parameters.Add("-fixed-vo");//disable monoscopic display when video is wider than screen
                    if (Properties.Settings.Default.MuteOn)
                    {
                        parameters.Add("-volume 0");
                    }
                    else
                    {
                        parameters.Add("-volume " + volume);
                    }
                    parameters.Add("-ontop");
                    parameters.Add("-nofontconfig");
                    ShowTrailerWindowThread(false);
                    mplayer.Initialize(MPlayerWPFControl1.handle(), parameters);
                    mplayer.fmt = Properties.Settings.Default.youtubefmt.ToString();
                    PosterController.LogWriter.WriteLine("Initializing mPlayer on DisplayID"+displayid+":Playing File: " + TrailerUrl);
                    
                    // The first start gets 20 times the usual timeout, because it includes
                    // MPlayer's first launch.
                    mplayer.OpenFile(TrailerUrl, PosterController.mplayertimeout * 20);
                    

                }
            }
            catch (Exception e)
            {

                System.Console.WriteLine("Error initializing mPlayer: " + e.Message);
            }
        }


        /// <summary>
        /// this stops trailer playback
        /// </summary>
        private void stopTrailer()
        {
            // Does nothing until a stream has ended once (see mplayer_EndOfStream).
            if (mplayerInitialized)
            {
                //Any work on the UI (including opening/closing media views) will cause MediaPlayer to crash when playing youtube
                ShowTrailerWindowThread(false);

                // Five close calls 200 ms apart; the calling thread blocks for about 1 s.
                for (int i = 0; i < 5; i++)
                {
                    mplayer.CloseAll();
                    Thread.Sleep(200);
                }

            }

        }

        //Poster Stuff
        /// <summary>
        /// this stops motion poster playback
        /// </summary>
        private void stopMotionPosterMP()
        {
            // Visibility of the poster video area is the only record that a motion poster is
            // playing.
            if (mplayerpostergrid.Visibility == System.Windows.Visibility.Visible)
            {
                //Any work on the UI (including opening/closing media views) will cause MediaPlayer to crash when playing youtube
                ShowMotionPosterMPThread(false);

                for (int i = 0; i < 5; i++)
                {
                    mplayerposter.CloseAll();
                    Thread.Sleep(200);
                }

            }

        }

        /// <summary>
        /// this hides the motion poster web view
        /// </summary>
        private void stopMotionPosterWB()
        {
            if (MotionPosterWSC.Visibility == System.Windows.Visibility.Visible)
            {
                ShowMotionPosterWBThread(false);

            }



        }
        /// <summary>
        /// Ends the trailer and marks the player as usable, so later stopTrailer calls take effect.
        /// </summary>
        void mplayer_EndOfStream(object sender, EventArgs e)
        {
            PosterController.LogWriter.WriteLine("mPlayer trailer playback has ended.");
            mplayerInitialized = true;
            stopTrailer();

        }

        #endregion

        private void ThumbnailImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A double click opens the context menu, giving a menu without a right button.
            if (e.ClickCount == 2)
            {
                ThumbnailImage.ContextMenu.IsOpen = true;
            }

        }

        private void TrailerImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (MPlayerWPFControlgrid.Visibility == System.Windows.Visibility.Hidden)
            {
                playTrailer(previewUrl);
            }
            else
            {
                stopTrailer();
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.T:
                    showTrailer(previewUrl);
                    break;
                case Key.P:
                    controller.showPrevious();
                    break;
                case Key.N:
                    controller.showNext();
                    break;
                case Key.S:
                    controller.displayShowtimes();
                    break;
                case Key.Space:
                    controller.TogglePause();
                    break;
                case Key.OemPlus:
                    // Volume moves in steps of 5 and is clamped to 0 to 100; e.g. 98 plus 5
                    // becomes 100. The trailing 1 makes the value absolute in MPlayer.
                    if(volume<100)
                    {
                        volume = volume + 5;
                        if (volume > 100)
                        {
                            volume = 100;
                        }
                    }
                    mplayer.SendCommand("volume " + volume + " 1");
                    break;
                case Key.OemMinus:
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
                case Key.A:
                    controller.testGetAlternatePosters();
                    break;
                case Key.D0:
                    // "m" is sent to the player as a raw command.
                    mplayer.SendCommand("m");
                    break;
                default:
                    //do nothing
                    break;
            }
        }

        public void showTrailer(String TrailerUrl)
        {
            if (!Dispatcher.CheckAccess()) { Dispatcher.Invoke(() => showTrailer(TrailerUrl)); return; }
            
            if (MPlayerWPFControlgrid.Visibility == System.Windows.Visibility.Hidden)
            {
                if (ShowTrilersOnThisDisplay)
                {
                    PosterController.LogWriter.WriteLine("Show Trailer");
                    playTrailer(TrailerUrl);
                    
                }
            }
            else
            {
                PosterController.LogWriter.WriteLine("Hide Trailer");
                stopTrailer();
            }
        }
        public void showMotionPosterMP(String TrailerUrl)
        {
            
            if (mplayerpostergrid.Visibility == System.Windows.Visibility.Hidden)
            {
                PosterController.LogWriter.WriteLine("Show MotionPosterMP");
                playLocalVideoPoster(TrailerUrl,true);

            }
            else
            {
                PosterController.LogWriter.WriteLine("Hide MotionPosterMP");
                stopMotionPosterMP();
                stopTrailer();
            }
        }
        /// <summary>
        /// Toggles: shows the web motion poster when hidden, or stops it and any trailer when
        /// visible.
        /// </summary>
        public void toggleMotionPosterWB(String TrailerUrl)
        {
            if (MotionPosterWSC.Visibility == System.Windows.Visibility.Hidden)
            {
                this.ShowMotionPosterWBThread(true);
                PosterController.LogWriter.WriteLine("Show MotionPosterWB");

                try
                {
                    MotionPosterWSC.Source = new Uri("file:///" + PosterUtilities.nfo_tools.getMotionPosterHTML(TrailerUrl));
                    this.ShowMotionPosterWBThread(true);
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

        
        
        public void showWebPage(String Url)
        {
            this.Dispatcher.Invoke((Action)(() =>{
                // Pauses before and after showShowtimeInfo, which pauses again on its own; the
                // poster rotation stays stopped while the page is shown.
                controller.tPause();
                showShowtimeInfo();
                controller.tPause();
                this.ShowMotionPosterWBThread(true);
                PosterController.LogWriter.WriteLine("Show Web Page: " + Url);

                try
                {
                    MotionPosterWSC.Source = new Uri(Url);

                    MotionPosterWSC.Reload(true);
                    try
                    {
                        MotionPosterWSC.ExecuteJavascript("body { font:normal 10pt Tahoma;overflow:hidden; }");
                    }
                    catch
                    {
                    }

                    this.ShowMotionPosterWBThread(true);
                }
                catch (Exception e)
                {
                    PosterController.LogWriter.WriteLine("Failed to Navigate to " + Url+"    - "+e.Message);
                }
            }));

            
        }

        public void showMotionPosterWB(String TrailerUrl)
        {
            
            this.ShowMotionPosterWBThread(true);
            PosterController.LogWriter.WriteLine("Show MotionPosterWB");

            //take the string motion poster path and generate an empty page with that motion swf in saved webpage\embed code

            try
            {
                MotionPosterWSC.Source = new Uri("file:///" + PosterUtilities.nfo_tools.getMotionPosterHTML(TrailerUrl));
                this.ShowMotionPosterWBThread(true);
            }
            catch
            {
                PosterController.LogWriter.WriteLine("Failed to Navigate to " + TrailerUrl);
            }
        }
        /// <summary>
        /// Stores the final position for this display id so the next start reopens it in the same
        /// place.
        /// </summary>
        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            controller.closeView(this);
            xpos = Window.Left;
            ypos = Window.Top;
            PosterUtilities.nfo_tools.updateDisplaySizeAndPosition(displayid, xpos, ypos, width, height);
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

        #region IMoviePosterView

        public void updatePlayerStatus()
        {
        }

        public void pausePosters()
        {
            if (!Dispatcher.CheckAccess()) { Dispatcher.Invoke(() => pausePosters()); return; }
            PlayPauseControlImage.Source = new BitmapImage(new Uri(@"Images\buttons\OSDPauseNF.png", UriKind.Relative));
        }

        public void unPausePosters()
        {
            if (!Dispatcher.CheckAccess()) { Dispatcher.Invoke(() => unPausePosters()); return; }
            PlayPauseControlImage.Source = new BitmapImage(new Uri(@"Images\buttons\OSDPlayNF.png", UriKind.Relative));
        }
        public void minimize()
        {
            if (!Dispatcher.CheckAccess()) { Dispatcher.Invoke(() => minimize()); return; }
            
            if (this.WindowState != WindowState.Minimized)
            {
                previousWindowState = this.WindowState;
                this.WindowState = WindowState.Minimized;
            }
            else
            {
                this.WindowState = previousWindowState;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Hiding and showing again makes the stored position take effect right after load.
            this.Window.Left = xpos;
            this.Window.Top = ypos;
            this.Window.Visibility = System.Windows.Visibility.Hidden;
            this.Window.Visibility = System.Windows.Visibility.Visible;

            
            // Restores to Normal at the stored position first, so the maximize happens on the
            // monitor that contains that position.
            if (startMaximized)
            {
                this.WindowState = WindowState.Normal;
                this.Window.Left = xpos;
                this.Window.Top = ypos;
                this.WindowState = WindowState.Normal;
                this.WindowState = WindowState.Maximized;
                this.Window.Visibility = System.Windows.Visibility.Hidden;
                this.Window.Visibility = System.Windows.Visibility.Visible;
            }
            

        }

        public bool isUpdateComplete()
        {
            //return true is ready to complete
            //or false if we need to wait for other things to complete first
            return isUpdated;
            
        }

        #endregion

        public void showTrailerForCurrent()
        {
            showTrailer(previewUrl);   
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {

        }

        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
        {
            xpos = Window.Left;
            ypos = Window.Top;
            PosterUtilities.nfo_tools.updateDisplaySizeAndPosition(displayid, xpos, ypos, width, height);
        }

        public void setVolume(int vol)
        {
            volume = vol;
            mplayer.SendCommand("volume " + vol + " 1");
        }
        public void setMute(Boolean muted)
        {
            // MPlayer's mute command takes 1 to mute and 0 to unmute.
            int unmute = 0;
            if(muted)
            {
                unmute = 1;
            }
            mplayer.SendCommand("mute " + unmute + " 1");
        }
        public String current()
        {
            return this.currentlyPlayingFile;
        }
        #region autoupdate UI

        public void showUpdateMessage(UpdateInfo info)
        {
            try
            {

                ThreadStart work = new ThreadStart(() =>
                {
                object[] parameters = new object[] { info };
                    Dispatcher.Invoke(new Action<UpdateInfo>(showUpdateMessageUI), parameters);
                });
                Thread thread = new Thread(work);
                // Waits on updateUIThread, which poster updates also use, so the update prompt
                // isn't shown in the middle of a poster change.
                while (updateUIThread.ThreadState != ThreadState.Stopped && updateUIThread.ThreadState != ThreadState.Unstarted && updateUIThread.ThreadState != ThreadState.Aborted)
                {
                    Thread.Sleep(100);
                    thread.Abort();
                }
                thread = new Thread(work);
                thread.Name = "AutoUpdateMessage";
                thread.Start();
            }
            catch (Exception e) { PosterController.LogWriter.WriteLine("Error in InvokeDisplayUpdate: " + e.Message); }
        }
        private void showUpdateMessageUI(UpdateInfo info)
        {
            // An empty version means no update, so nothing is shown.
            if (info.Version != null && info.Version.Length > 0)
            {
                // A download URL shorter than 5 characters counts as none; only the notice is
                // shown.
                if (info.DownloadURL == null || info.DownloadURL.Length < 5)
                {
                    System.Windows.MessageBox.Show("Version " + info.Version + " is now available for download. " + System.Environment.NewLine + info.releaseNotes + System.Environment.NewLine + "Please visit http://www.cinemadisplay.example for more details on the newest release.", "Update Available");
                }
                else
                {
                    MessageBoxResult res = System.Windows.MessageBox.Show("Version " + info.Version + " is now available for download. " + System.Environment.NewLine + info.releaseNotes + System.Environment.NewLine + "Would you like to download the update now?", "Update Available", MessageBoxButton.YesNo);
                    if (res == MessageBoxResult.Yes)
                    {
                        String downloadlocationpath = "";
                        // These classes are wrappers for the Vista-style File Open and File Save dialog.
                        //Set up CommonOpenFileDialog to save a file.
                        if (CommonFileDialog.IsPlatformSupported)
                        {
                            CommonOpenFileDialog saveFileDialog = new CommonOpenFileDialog();

                            saveFileDialog.IsFolderPicker = true;
                            saveFileDialog.EnsureReadOnly = true;
                            saveFileDialog.AllowNonFileSystemItems = false;
                            saveFileDialog.Multiselect = false;
                            saveFileDialog.EnsurePathExists = true;
                            // File name is everything after the last slash: ".../setup.exe" gives
                            // "setup.exe"; with no slash the whole URL is used.
                            int urlsplit = info.DownloadURL.LastIndexOf('/') + 1;
                            String filename = info.DownloadURL.Substring(urlsplit);
                            saveFileDialog.DefaultFileName = filename;
                            try
                            {
                                saveFileDialog.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                            }
                            catch{}
                            saveFileDialog.Title = "Download Location";
                            try
                            {
                                CommonFileDialogResult result = saveFileDialog.ShowDialog();
                                if (result == CommonFileDialogResult.Ok)
                                {

                                    ShellContainer destination = null;
                                    try
                                    {
                                        destination = saveFileDialog.FileAsShellObject as ShellContainer;
                                    }
                                    catch
                                    {
                                        System.Windows.MessageBox.Show("Error: Could not create a ShellObject from the selected item");
                                    }
                                    // Cancelling leaves the path empty, and downloadFile is still
                                    // called with it.
                                    downloadlocationpath = (destination != null) ? System.IO.Path.Combine(destination.ParsingName, filename) : String.Empty;

                                }
                            }
                            catch (Exception e2)
                            {
                                MessageBox.Show("Couldnt Open File dialog. " + e2.Message);
                            }


                        }

                        this.controller.downloadFile(info.DownloadURL, downloadlocationpath);
                    }
                }
            }
        }
        #endregion

                #region Showtimes

        public void showRegistrationWindow()
        {
            //from imovieposter interface
            this.showRegistration();
        }

        public void showSettingsWindow()
        {
            //from imovieposter interface
            this.showSettings();
        }

        public void showMessageBox(String message)
        {
            System.Windows.MessageBox.Show(message);
        }

        private void updateShowtimeUI()
        {
            
        }


        /// <summary>
        /// Each box goes in a Viewbox 103 units wide, the full layout width, with a 2-unit gap
        /// below.
        /// </summary>
        public void addShowtime(ShowTimeObject showtime)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                ShowtimeBoxControl box = new ShowtimeBoxControl();
                box.setShowtimetext(showtime.ShowtimeText);
                box.setBackgroundImage(showtime.backgroundImage);
                box.setClearArtImage(showtime.logo);
                box.setMpaaImage(showtime.mpaaImage);
                Viewbox globalViewbox = new Viewbox();
                globalViewbox.Child = box;
                globalViewbox.Width = 103;
                globalViewbox.Margin = new Thickness(0, 0, 0, 2);
                // A GUID in N format (32 hex digits) makes the name unique, as RegisterName
                // requires one name per element.
                globalViewbox.Name ="UniqueName"+Guid.NewGuid().ToString("N");
                this.RegisterName(globalViewbox.Name, globalViewbox);

                //show the stackpanel
                if (showtimeStack.Opacity == 0.0)
                {
                    // Any value from 1 up is fully opaque.
                    showtimeStack.Opacity = 100; 
                }
                
                //add display to stackpanel
                this.showtimeStack.Children.Add(globalViewbox);

                applyShowtimesTransition(globalViewbox);
                
            }));

        }
        private void applyShowtimesTransition(Viewbox view)
        {
            TransitionEffects.TransitionEffect effect = new TransitionEffects.FadeTransitionEffect();
            Console.WriteLine("Using Transition Effect: " + effect.Name);

            TransitionEffects.RandomizedTransitionEffect randomEffect = effect as TransitionEffects.RandomizedTransitionEffect;
            if (randomEffect != null)
                randomEffect.RandomSeed = rand.NextDouble();

            DoubleAnimation animation = new DoubleAnimation(0, 1, new System.Windows.Duration(TimeSpan.FromSeconds(5)), FillBehavior.HoldEnd);
            // Seems to look better with some smoothing
            animation.AccelerationRatio = 0.5;
            animation.DecelerationRatio = 0.5;
            // Uses the poster TransitionCompleted handler, which also clears the poster effect and
            // the old poster when this 5 s fade ends.
            animation.Completed += TransitionCompleted;
            effect.BeginAnimation(TransitionEffects.TransitionEffect.ProgressProperty, animation);

            VisualBrush targetBrush = new VisualBrush();
            targetBrush.Viewbox = new Rect(0, 0, view.ActualWidth, view.ActualHeight);
            targetBrush.ViewboxUnits = BrushMappingMode.Absolute;
            effect.OldImage = targetBrush;
            view.Effect = effect;

        }
        
        /// <summary>
        /// Each box is detached from its Viewbox before the list is cleared, so the controls can be
        /// used or released on their own.
        /// </summary>
        private void clearShowTimesProcess()
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                try
                {
                    

                    try
                    {
                        //have to clear the contents of each stackable displaybox first
                        foreach (Viewbox v in showtimeStack.Children)
                        {
                            v.Child = null;
                        }
                    }
                    catch
                    {

                    }
                    showtimeStack.Children.Clear();

                }
                catch (Exception e)
                {
                    Console.WriteLine("Error clearing showtimestack: " + e.Message);
                }
                
                showtimeStack.Opacity = 0;
                
            }));

        }

        /// <summary>
        /// Clearing runs on its own thread that invokes back, so the count is reset at once while
        /// the boxes may still be there for a moment.
        /// </summary>
        public void clearShowTimes()
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                Thread thread = new Thread(clearShowTimesProcess);
                thread.Start();            
            }));
            ShowtimeCount = 0;
        }

        public void displayShowTimes(List<ShowTimeObject> showtimelist)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                ShowtimeCount = 0;
                this.showShowtimeInfo();
                foreach (ShowTimeObject s in showtimelist)
                {
                    this.addShowtime(s);
                    ShowtimeCount++;
                }

                // With more than 3 showtimes the list is added twice, so the scroll has content
                // below the last entry while it moves on.
                if (ShowtimeCount > 3)
                {
                    //allows loop scroll
                    foreach (ShowTimeObject s in showtimelist)
                    {
                    this.addShowtime(s);
                    }
                
                }
            }));
            try
            {
                //cycle this thread 10 seconds per item
                
                Thread thread = new Thread(scroll);
                thread.Start();
            }
            catch{}
            
        }
        #endregion

        #region displayWindow
        
        
        public void setxpos(double xpos)
        {
            this.xpos = xpos;
            Window.Left = this.xpos;
            Window.Visibility = System.Windows.Visibility.Hidden;
            Window.Visibility = System.Windows.Visibility.Visible;
        }

        public void setypos(double ypos)
        {
            this.ypos = ypos;
            Window.Top = this.ypos;
            Window.Visibility = System.Windows.Visibility.Hidden;
            Window.Visibility = System.Windows.Visibility.Visible;
        }

        public void setWidth(double width)
        {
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
            this.friendlyname = friendlyname;
            this.displayid = displayid;
           this.Title = "MoviePoster | ID-"+displayid+" | "+friendlyname;
        }

        /// <summary>
        /// Same order as in Window_Loaded: Normal at the stored position first, then Maximized, so
        /// the right monitor is filled.
        /// </summary>
        public void setStartmaximized(bool startmaximized)
        {
            startMaximized = startmaximized;
            if (startMaximized)
            {
                this.WindowState = WindowState.Normal;
                this.Window.Left = xpos;
                this.Window.Top = ypos;
                this.WindowState = WindowState.Normal;
                this.WindowState = WindowState.Maximized;
                this.Window.Visibility = System.Windows.Visibility.Hidden;
                this.Window.Visibility = System.Windows.Visibility.Visible;
            }
        }

        void IMoviePosterView.setRotation(int rotation)
        {
            this.rotation = rotation;
            this.setRotation(this.rotation);
        }

        /// <summary>
        /// MPlayer start-up runs on its own thread, so init.avi loading doesn't hold up the window.
        /// </summary>
        public void show()
        {
            try
            {
                showOnMonitor(monitorid);
                Thread initmplayerthread = new Thread(initMplayer);
                initmplayerthread.Start();
                Show();
            }
            catch { }



        }

        public void setAudioDevice(int audioDevice)
        {
            this.audioDevice = audioDevice;
        }
        #endregion

        /// <summary>
        /// Every resize is stored right away with the current position for this display id.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                height = this.Height;
                width = this.Width;
                PosterUtilities.nfo_tools.updateDisplaySizeAndPosition(displayid, xpos, ypos, width, height);
            }
            catch
            {

            }
        }

        #region identifydisplays

        /// <summary>
        /// Shows the page first, then a poster with the display id in large white digits and the
        /// friendly name as tagline.
        /// </summary>
        public void identifyDisplay()
        {
            showWebPage(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "identifydisplay.html"));


            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke((Action)(() =>
            {
                
                System.Drawing.Bitmap disp = new System.Drawing.Bitmap(600, 850);
                
                System.Drawing.RectangleF r1 = new System.Drawing.RectangleF(0, 0, 600f, 850f);
                System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(disp);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                g.DrawString(""+this.displayid, new System.Drawing.Font("Thaoma", 500), System.Drawing.Brushes.White, r1);

                g.Flush();
                g.Dispose();
                PosterDisplayObject display = new PosterDisplayObject();
                display.header = PosterDisplayHeader.Theater;

                display.imdbid = "0";
                display.tagline = "ID:"+this.displayid+" | "+friendlyname;
                display.poster = ImageGetter.GetBitmapFromImage(disp);

                display.fanartImage = display.poster;
                InvokeDisplayUpdate(display, "identify display thread");
                display = null;
                disp = null;
            }));

            }
        public void enableHideMouse(bool allowhide)
        {
            allowmousehide = allowhide;
        }
        public void setMonitorID(int monitorid)
        {
            this.monitorid = monitorid;
            showOnMonitor(this.monitorid);

        }
        public void setOnlyShowOnMonitor(bool onlyShowOnMonitor)
        {
            this.onlyshowonmonitor = onlyShowOnMonitor;
        }

        public displayConfig getCurrentDisplayConfig()
        {
            displayConfig config = new displayConfig();
            // Read on the dispatcher so the sizes match the window's current state.
            this.Dispatcher.Invoke((Action)(() =>
            {
                config.layout = displayLayout.portrait;
                config.audiodevice = audioDevice;
                config.height = this.Height;
                config.width = this.Width;
                config.xpos = xpos;
                config.ypos = ypos;
                config.rotation = rotation;
                config.startmaximized = startMaximized;
                config.showtrailers = ShowTrilersOnThisDisplay;
                config.showmotionposters = ShowMotionPostersOnThisDisplay;
                config.monitorid = monitorid;
                config.displayid = displayid;
                config.onlyShowOnMonitor = onlyshowonmonitor;
                config.showtrivia = ShowTriviaOnThisDisplay;
                config.showshowtimes = ShowShowtimesOnThisDisplay;
                config.function = function;
            }));

            return config;
        }
        public Boolean showTriviaOnThisDisplay(Boolean show)
        {
            ShowTriviaOnThisDisplay = show;
            return ShowTriviaOnThisDisplay;
        }
        public Boolean showShowtimesOnThisDisplay(Boolean show)
        {
            ShowShowtimesOnThisDisplay = show;
            return ShowShowtimesOnThisDisplay;
        }

        public void setDisplayFunction(displayFunction function)
        {
            this.function = function;
        }
        #endregion

        private void Window_Initialized(object sender, EventArgs e)
        {

            
        }

        bool _scrollerReady = true;
        /// <summary>
        /// Only the first call sets From/To; later calls run an animation with no values, because
        /// _scrollerReady never turns true again.
        /// </summary>
        public void animateScrollViewerHeight(String direction, double percentageOfHeight)
        {
            DoubleAnimation animateDouble=new DoubleAnimation();
            if (_scrollerReady)
            {
               
                
                if (direction == "up")
                {
                    animateDouble.From = 0;
                    animateDouble.To = (((AnimatedScrollViewer)ShowtimeScroll).VerticalOffset / ((AnimatedScrollViewer)ShowtimeScroll).ScrollableWidth) + (percentageOfHeight / 100);
                    
                }
                if (direction == "down")
                {
                    animateDouble.From = 0;
                animateDouble.To = 100;
                }
                
            }
            

            animateDouble.Duration = new Duration(TimeSpan.FromSeconds(2));
            QuarticEase quarticEase = new QuarticEase();
            quarticEase.EasingMode = EasingMode.EaseOut;
            animateDouble.EasingFunction = quarticEase;
            _scrollerReady = false;
            Mediator.BeginAnimation(ScrollViewerOffsetMediator.ScrollableHeightMultiplierProperty, animateDouble);
        }

        /// <summary>
        /// Both offsets start where the scroller is now and slow down over the last 70 % of the
        /// duration, given in milliseconds.
        /// </summary>
        private void ScrollToPosition(double x, double y, double duration)
        {
            DoubleAnimation animationY = new DoubleAnimation();
            animationY.From = ShowtimeScroll.VerticalOffset;
            animationY.To = y;
            animationY.DecelerationRatio = 0.7;
            animationY.Duration = new Duration(TimeSpan.FromMilliseconds(duration));

            DoubleAnimation animationX = new DoubleAnimation();
            animationX.From = ShowtimeScroll.HorizontalOffset;
            animationX.To = x;
            animationX.DecelerationRatio = 0.7;
            animationX.Duration = new Duration(TimeSpan.FromMilliseconds(duration));

            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(animationY);
            storyboard.Children.Add(animationX);

            Storyboard.SetTarget(animationY, ShowtimeScroll);
            Storyboard.SetTargetProperty(animationY, new PropertyPath(AnimatedScrollViewer.CurrentVerticalOffsetProperty));
            Storyboard.SetTarget(animationX, ShowtimeScroll);
            Storyboard.SetTargetProperty(animationX, new PropertyPath(AnimatedScrollViewer.CurrentHorizontalOffsetProperty));
            storyboard.Begin();

        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            Thread thread = new Thread(scroll);
            thread.Start();
        }

        private void scrollThread(int l, double duration)
        {
            ScrollToPosition(0, l, duration);
            
        }

        /// <summary>
        /// Never returns by itself: after the last entry it goes back to 0 and, unless paused,
        /// resumes rotation and asks for the next poster.
        /// </summary>
        private void scroll()
        {
            controller.tPause();

            for (int i=0;i<=ShowtimeCount;i++)
            {
                if (i == ShowtimeCount)
                {
                    i = 0;
                    if (Properties.Settings.Default.paused == false)
                    {
                        controller.tUnpause();
                        controller.showNext();
                        
                    }
                    
                }
                
                ThreadStart work = new ThreadStart(() =>
                {
                    // Each entry scrolls 52 units further, e.g. the third entry to 104; the jump
                    // back to the top is instant (0 ms), other moves take 2000 ms.
                    object[] parameters = new object[] { i * 52, (i == 0 ? 0 : 2000) };
                    Dispatcher.Invoke(new Action<int, double>(scrollThread), parameters);
                });
                Thread thread = new Thread(work);
                while (thread.ThreadState != ThreadState.Stopped && thread.ThreadState != ThreadState.Unstarted && thread.ThreadState != ThreadState.Aborted)
                {
                    Thread.Sleep(100);
                    thread.Abort();
                }
                thread = new Thread(work);
                thread.Name = "scrollthread1";
                thread.Start();

                int scrollduration = 10000;
                // Each entry stays on screen 10 s before the next scroll.
                Thread.Sleep(scrollduration);
            }                
        }
        public PosterDisplayObject getCurrentPoster()
        {
            PosterDisplayObject pdo=null;
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke((Action)(() =>
            {
                pdo = currentPoster;
            }));
            return pdo;
        }
        public void showStatusMessage(String message)
        {
            updateStatusMessage(message);
        }

        private void conectionSlot0_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {

        }

        /// <summary>
        /// dimPercentage is the target opacity on the 0 to 1 scale, starting from the current one;
        /// a null duration falls back to fadeTimeSecs.
        /// </summary>
        public void setDisplayDim(decimal dimPercentage, int? dimDuration)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                int fadetime = Properties.Settings.Default.fadeTimeSecs;
                if(dimDuration!=null)
                {
                    fadetime = dimDuration.Value;
                }
                Storyboard sb = new Storyboard();
                DoubleAnimation a = new DoubleAnimation();
                a.Duration = new System.Windows.Duration(TimeSpan.FromSeconds(fadetime));
                a.From = WindowGrid.Opacity;
                a.To =Convert.ToDouble(dimPercentage);

                Storyboard.SetTargetName(a, WindowGrid.Name);
                Storyboard.SetTargetProperty(a, new PropertyPath("Opacity", new object[0]));

                sb.Children.Add(a);
                try
                {
                    sb.Begin(this);
                    
                }
                catch
                {
                }
            }));
        }
    }
}
