using System.Windows;

namespace MoviePoster
{
    /// <summary>
    /// Interaction logic for cacheManager.xaml
    /// </summary>
    public partial class cacheManager : Window
    {

        /// <summary>
        /// The window holds only an empty grid; construction just loads the XAML.
        /// </summary>
        public cacheManager()
        {
            InitializeComponent();
        }
    }
}
