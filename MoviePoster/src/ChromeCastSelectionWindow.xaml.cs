/*
 * Shows a dialog that scans for cast devices, lists them by name and records the one the user
 * picks. The scan button refills the list, a selection copies the chosen name into selectedValue,
 * and submit or cancel closes the dialog with a true or false result. The caller checks that
 * result before reading selectedValue.
 */
using System.Windows;
using System.Windows.Controls;
using ChromeCast;

namespace MoviePoster
{
    /// <summary>
    /// Interaction logic for ChromeCastSelectionWindow.xaml
    /// </summary>
    public partial class ChromeCastSelectionWindow : Window
    {
        /// <summary>
        /// Keeps its last value across rescans and stays empty if nothing was ever selected, so
        /// submit can return true with an empty name.
        /// </summary>
        public string selectedValue = "";

        public ChromeCastSelectionWindow()
        {
            InitializeComponent();
        }
        private void scanButton_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the items also clears the selection, which fires the selection handler with
            // no selected item.
            chromeCastlList.Items.Clear();
            foreach (CastDevice device in CastDevices.Find())
            {
                // The name goes into both Content and Tag, and the selection handler reads it back
                // from Tag.
                chromeCastlList.Items.Add(new ListBoxItem { Content = device.Name, Tag = device.Name });
            }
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
            ListBoxItem li = (ListBoxItem)chromeCastlList.SelectedItem;
            // A null item, for example after the list is cleared, leaves the previous value in
            // place.
            if (li != null) { selectedValue = (string)li.Tag; }
        }
    }
}
