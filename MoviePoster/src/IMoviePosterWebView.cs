using System.Collections.Generic;

namespace MoviePoster
{
    /// <summary>
    /// A display drawn by a web page (WebView): the page polls its queued commands.
    /// </summary>
    public interface IMoviePosterWebView
    {
        List<string> getCurrentCommandList();
        void setLayout(displayLayout layout);
        void setAutoStartCast(bool autostart);
        void setCastTarget(string castTarget);
        void startCast(string castdevicename);
        void stopCast();
    }
}
