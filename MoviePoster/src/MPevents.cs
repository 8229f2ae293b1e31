/*
 * Static notification helpers that send a fixed event name to an EventGhost network receiver, but
 * only when the `UseEventGhostControl` setting is on. The two display methods first switch the
 * display through `DisplayControl` and then send their event. The other methods only send an
 * event.
 */
using System;
using System.Windows.Media.Effects;

namespace MoviePoster
{
    class MPevents
    {
        public static void TurnDisplayOn()
        {
            DisplayControl.turnDisplayOn();
            SendToEventGhost("MoviePoster:TriggerDisplayOn");
        }
        public static void TurnDisplayOff()
        {
            DisplayControl.turnDisplayOff();
            SendToEventGhost("MoviePoster:TriggerDisplayOff");
        }
        public static void MediaPlaybackStarted()
        {

            SendToEventGhost("MoviePoster:MediaPlaybackStarted");
        }
        public static void MediaPlaybackStopped()
        {
           

            SendToEventGhost("MoviePoster:MediaPlaybackStopped");
        }
        public static void TrailerPlaybackStarted()
        {
            
            SendToEventGhost("MoviePoster:TrailerPlaybackStarted");
        }
        public static void TrailerPlaybackStopped()
        {            
            SendToEventGhost("MoviePoster:TrailerPlaybackStopped");
        }
        public static void PosterDisplayed(string imdbid, string title)
        {
            // The IMDb id and title are joined with a hyphen after the prefix, for example
            // "MoviePoster:PosterDisplayed:id-Title".
            SendToEventGhost("MoviePoster:PosterDisplayed:" + imdbid + "-" + title);
        }

        /// <summary>
        /// Reads the address, port and password from settings on every call, and sends a payload of
        /// one empty string. A send failure is logged and does not reach the caller.
        /// </summary>
        private static void SendToEventGhost(string Event)
        {
            if (Properties.Settings.Default.UseEventGhostControl)
            {
                try
                {
                    EventGhost.NetworkEventHandler.SendEventToNetworkEventReceiver(Properties.Settings.Default.EventGhostIP, Properties.Settings.Default.EventGhostPort, Properties.Settings.Default.EventGhostPassword, Event, new string[] { "" });
                }
                catch (Exception ex)
                {
                    PosterController.LogWriter.WriteLine("Error Sending Event to EventGhost: " + ex.Message);
                }
            }    
        }
    }
}
