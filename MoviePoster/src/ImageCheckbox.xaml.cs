/*
 * A user control that shows its `Image` element only while the mouse is over the checkbox and
 * hides it again when the mouse leaves.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MoviePoster
{
    /// <summary>
    /// Interaction logic for ImageCheckbox.xaml
    /// </summary>
    public partial class ImageCheckbox : UserControl
    {
        public ImageCheckbox()
        {
            InitializeComponent();
        }

        private void Checkbox_MouseEnter(object sender, MouseEventArgs e)
        {
            Image.Visibility = Visibility.Visible;
        }

        private void Checkbox_MouseLeave(object sender, MouseEventArgs e)
        {
            // `Hidden` keeps the image's layout space, so the control does not resize as the image
            // toggles.
            Image.Visibility = Visibility.Hidden;
        }
    }
}
