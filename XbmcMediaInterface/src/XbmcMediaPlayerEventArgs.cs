/*
 * Event argument types; playbackEventArgs carries the playbackStatus sent with playback events.
 */
using System;
using MediaPlayerInterface;

namespace XbmcMediaInterface
{
   public class posterEventArgs : EventArgs
   {
   }

   public class playbackEventArgs : EventArgs
   {
      public playbackStatus status { get; set; }
   }


}
