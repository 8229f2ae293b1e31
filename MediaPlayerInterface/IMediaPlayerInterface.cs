using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MoviePosterCommon;

namespace MediaPlayerInterface.MediaPlayerInterface
{
    /// <summary>
    /// A media-player plug-in as the program loads and drives it: the loader sets its config
    /// folder, loads its settings and, when it is active, starts it and hooks its events; the
    /// controller then polls what is playing.
    /// </summary>
    public interface IMediaPlayerInterface
    {
        event EventHandler PlaybackStarted;
        event EventHandler PlaybackStopped;
        /// <summary>Raised with a connectionStatusEventArgs.</summary>
        event EventHandler mediaPlayerConnectionStatusChanged;
        /// <summary>Raised with a connectionStatusEventArgs when a testConnection finishes.</summary>
        event EventHandler testMediaPlayerConnectionStatusChanged;

        /// <summary>The plug-in keeps its config.xml in its own folder under configRootPath; instance numbers a second copy.</summary>
        void setPluginConfigLocation(string configRootPath, int instance = 0);
        void loadSettings();
        MediaPlayerSettings getSettings();
        bool isActive();
        bool InitInterface();
        void startListening();
        void stopListening();

        Task<string> getConnectedHostProperties();
        playbackStatus getPlaybackStatus();
        Task<playerProgress> getPlayerProgress();
        PosterDisplayObject getNowPlaying();
        MediaArtwork getNowPlayingArtwork();
        /// <summary>Runs a named command (e.g. "start", "stop" or a settings button's command); the text is shown to the user when not empty.</summary>
        string executeCommand(string command, string[] args);

        bool getlistfromlibrary();
        List<posterListObject> getPosterLibrary();
        /// <summary>Tries the given settings; the outcome may come later through testMediaPlayerConnectionStatusChanged.</summary>
        PluginTestResult testConnection(MediaPlayerSettings settings);
    }
}
