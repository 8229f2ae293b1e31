/*
 * Lists everything a poster controller can ask of one display, whatever kind of window it is. It
 * covers showing posters, trailers, trivia, showtimes, web pages and status text; placing, sizing,
 * rotating and identifying the window; setting its sound and dimming; and turning content types on
 * or off for this display. It also lets the caller read back the display's current configuration
 * and poster.
 */
using System.Collections.Generic;
using MoviePosterCommon;
using ShowtimeBox;

namespace MoviePoster
{
    /// <summary>
    /// One poster display (MainWindow, SecondaryWindow or WebView) as the controller drives it.
    /// </summary>
    public interface IMoviePosterView
    {
        bool isUpdateComplete();
        void showTheaterInfo();
        void showTrailerForCurrent();
        void showTrailer(string TrailerUrl);
        void pausePosters();
        void unPausePosters();
        void updateLoadingStatus(bool isLoading);
        void updateDownloadStatus(bool isLoading);
        void updateRegistrationStatus(string registrationText);
        void updateTimeDelegate(double progress, string startTime, string endTime, bool visible);
        void InvokeDisplayUpdate(PosterDisplayObject display, string threadName);
        void setVolume(int vol);
        void setMute(bool muted);
        void minimize();
        void showUpdateMessage(Registration.UpdateInfo info);
        void addShowtime(ShowTimeObject showtime);
        void clearShowTimes();
        void displayShowTimes(List<ShowTimeObject> showtimelist);
        bool showTrailersOnThisDisplay(bool show);
        bool showMotionPostersOnThisDisplay(bool show);
        bool showTriviaOnThisDisplay(bool show);
        bool showShowtimesOnThisDisplay(bool show);
        void show();
        void setxpos(double xpos);
        void setypos(double ypos);
        void setWidth(double width);
        void setHeight(double height);
        void setDisplayID(int displayid, string friendlyname);
        void setMonitorID(int monitorid);
        void setOnlyShowOnMonitor(bool onlyShowOnMonitor);
        void setStartmaximized(bool startmaximized);
        void setRotation(int rotation);
        void setAudioDevice(int audioDevice);
        void identifyDisplay();
        void enableHideMouse(bool allowhide);
        void showOnMonitor(int showOnMonitor);
        void showWebPage(string Url);
        displayConfig getCurrentDisplayConfig();
        PosterDisplayObject getCurrentPoster();
        void setDisplayFunction(displayFunction function);
        void showStatusMessage(string message);
        void setDisplayDim(decimal dimPercentage, int? dimDuration);
    }
}
