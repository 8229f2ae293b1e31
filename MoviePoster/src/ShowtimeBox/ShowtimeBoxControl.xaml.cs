using System.Windows.Media.Imaging;

namespace ShowtimeBox
{
    /// <summary>
    /// One showtime entry on a display: the title's background art, its logo (clear art), its
    /// rating image and the showtime text.
    /// </summary>
    public partial class ShowtimeBoxControl
    {
        public ShowtimeBoxControl()
        {
            InitializeComponent();
        }

        public void setShowtimetext(string text)
        {
            showtimeText.Text = text;
        }

        public void setBackgroundImage(BitmapImage image)
        {
            backgroundImage.Source = image;
        }

        public void setClearArtImage(BitmapImage image)
        {
            clearArtImage.Source = image;
        }

        public void setMpaaImage(BitmapImage image)
        {
            mpaaImage.Source = image;
        }
    }
}
