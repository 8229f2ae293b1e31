using System.Windows;
using System.Windows.Controls;

namespace MoviePoster
{
    /// <summary>
    /// Interaction logic for ChromeCastSelectionWindow.xaml
    /// </summary>
    public partial class ChromeCastSelectionWindow : Window
    {
        /// <summary>
        /// Tag of the last selected item; stays empty if nothing was picked, even after Submit.
        /// </summary>
        public string selectedValue = "";

        public ChromeCastSelectionWindow()
        {
            InitializeComponent();
        }
        private void scanButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        private void submitButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }

        private void chromeCastlList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Items must be ListBoxItem objects whose Tag holds a string; the Tag is what is
            // returned.
            ListBoxItem li = (ListBoxItem)chromeCastlList.SelectedItem;
            selectedValue = (string)li.Tag;
        }
    }
}
