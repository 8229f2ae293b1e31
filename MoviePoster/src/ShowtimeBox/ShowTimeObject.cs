using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace ShowtimeBox
{
    /// <summary>
    /// The art and text of one showtime. The images are for the windows; the *WebPath values are
    /// the same images as paths under the web server, for the web displays.
    /// </summary>
    public class ShowTimeObject
    {
        public string ShowtimeText { get; set; }
        public BitmapImage backgroundImage { get; set; }
        public BitmapImage logo { get; set; }
        public BitmapImage mpaaImage { get; set; }
        public string backgroundImageWebPath { get; set; }
        public string logoWebPath { get; set; }
        public string mpaaImageWebPath { get; set; }
    }

    /// <summary>
    /// One entry of Showtimes.xml: the title, the entry's guid and its showtime data.
    /// </summary>
    public class showtimeinstance
    {
        public string imdbid { get; set; }
        public string showtimeguid { get; set; }
        public ShowTimeObject showtimeData { get; set; }
    }

    /// <summary>
    /// A showtime as the web display receives it in its displayShowTimes command.
    /// </summary>
    public class ShowTimeJSON
    {
        public string ShowtimeText { get; set; }
        public string backgroundImage { get; set; }
        public string logo { get; set; }
        public string mpaaImage { get; set; }

        public ShowTimeJSON(ShowTimeObject showtime)
        {
            ShowtimeText = showtime.ShowtimeText;
            backgroundImage = showtime.backgroundImageWebPath;
            logo = showtime.logoWebPath;
            mpaaImage = showtime.mpaaImageWebPath;
        }
    }

    public class ShowTimeListJSON
    {
        public List<ShowTimeJSON> showtimes { get; set; }

        public ShowTimeListJSON(List<ShowTimeJSON> showtimes)
        {
            this.showtimes = showtimes;
        }
    }
}
