using System.Windows;
using System.Windows.Controls;

namespace MoviePoster
{
    /// <summary>
    /// Interaction logic for FadeOutButton.xaml
    /// </summary>
    public partial class FadeOutButton : UserControl
    {
        /// <summary>
        /// Standard WPF constructor that loads the XAML.
        /// </summary>
        public FadeOutButton()
        {
            InitializeComponent();
        }
    }
}
