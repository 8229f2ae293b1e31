/*
 * Builds the settings dialog and writes the user's choices back to the application settings, the
 * per-display and display-group configuration, the IR command list, plugin settings files and the
 * Startup-folder shortcut. The constructor fills every control from Properties.Settings.Default,
 * nfo_tools and the controller's loaded plugins. Many selection and button handlers write straight
 * into the in-memory Settings.Default as the user edits. SaveButton_Click then gathers the
 * list-style controls, persists everything and closes. CancelButton_Click calls Reload, which
 * discards those in-memory edits. The displays and displaygroups lists are the working copies that
 * the tab, group and add/remove handlers keep in step with the UI.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using WatTmdb.V3;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.IO;
using Microsoft.Win32;
using System.Xml.Serialization;
using MoviePosterCommon;
using System.Xml.Linq;
using MediaPlayerInterface;
using System.Collections;
using System.Reflection;
using TransitionEffects;
using System.Globalization;
using Registration;
using System.IO.Compression;
using PosterUtilities;

namespace MoviePoster
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Working copy of the display configurations. addDisplayTab and Button_Click_11 add to it,
        /// dc_configurationChanged replaces entries and dc_removeDisplay drops them. The group
        /// member list reads it, and SaveButton_Click replaces it with what the tabs hold.
        /// </summary>
        private List<displayConfig> displays = new List<displayConfig>();
        /// <summary>
        /// Display groups shown in DisplayGroupsListBox. The same list object is handed to every
        /// DisplayConfigTab, and the group buttons edit it in place. Each list item's Tag points at
        /// the same displayGroupConfig instance, so renaming through the Tag changes the saved
        /// entry too.
        /// </summary>
        private List<displayGroupConfig> displaygroups = new List<displayGroupConfig>();
        /// <summary>
        /// IR commands loaded from nfo_tools; on save they are rebuilt from the IrCommandConfig
        /// controls, not from this field.
        /// </summary>
        private List<irCommand> irCommands = new List<irCommand>();
        List<MediaPlayerInterface.MediaPlayerSettings> pluginsettings = new List<MediaPlayerInterface.MediaPlayerSettings>();
        /// <summary>
        /// Tmdb client created in the constructor with the API key and the stored language; it is
        /// used only to fetch the genre list.
        /// </summary>
        private Tmdb tmdb;
        private bool audiodevicesinitialized = false;
        /// <summary>
        /// Controller passed in by the caller; it supplies the loaded plugins and is handed on to
        /// each DisplayConfigTab.
        /// </summary>
        private PosterController controller;

        public SettingsWindow(PosterController contr)
        {
            InitializeComponent();
            controller = contr;

            //Populate the version number at the bottom
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The label shows the file's ProductVersion followed by the controller's version
            // suffix, e.g. "2.1.0" plus " beta".
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            string fullversionlabel = (fileVersionInfo.ProductVersion) + " " + PosterController.versionsuffix;
            versionlabel.Content = fullversionlabel;

            // Populate Download Quality Combo
            foreach (YouTubeFmt format in YouTubeFormats.getFormats())
            {
                // Each item's Tag carries the numeric format code that
                // downloadQualityCombo_SelectionChanged casts back to int, and the visible text is
                // the format name. An item is selected only when its code equals the stored
                // TrailerDownloadFmt; if no code matches, the combo starts empty.
                ListBoxItem formatItem = new ListBoxItem();
                formatItem.Tag = format.Code;
                formatItem.Content = format.Name;
                downloadQualityCombo.Items.Add(formatItem);
                if (Properties.Settings.Default.TrailerDownloadFmt == format.Code)
                {
                    downloadQualityCombo.SelectedItem = formatItem;
                }
            }

            //Populate Stream Quality Combo
            foreach (YouTubeFmt format in YouTubeFormats.getFormats())
            {
                // Same list of formats as the download combo, but matched against the youtubefmt
                // setting; streamQualityCombo_SelectionChanged reads the int code back from the
                // Tag.
                ListBoxItem formatItem = new ListBoxItem();
                formatItem.Tag = format.Code;
                formatItem.Content = format.Name;
                streamQualityCombo.Items.Add(formatItem);
                if (Properties.Settings.Default.youtubefmt == format.Code)
                {
                    streamQualityCombo.SelectedItem = formatItem;
                }
            }

            //Populate Run On Startup Checkbox

            string linkPath = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Startup),
                    "MoviePoster.lnk");

            // The checkbox reflects only whether a file named MoviePoster.lnk exists in the user's
            // Startup folder. A shortcut with another name that points at the program is not
            // counted here, although runOnStartup(false) would delete it.
            if (!String.IsNullOrEmpty(linkPath) && File.Exists(linkPath))
            {
                RunOnStartupCheckBox.IsChecked = true;
            }
            else
            {
                RunOnStartupCheckBox.IsChecked = false;
            }

            // Run Startup - ##don't run on startup
            {
                try
                {
                    // Opens the per-user Run key for writing and deletes any "MoviePoster" value,
                    // so the program is started only through the Startup-folder shortcut. The
                    // empty catch absorbs the case where the key or value is missing, which makes
                    // DeleteValue or the null rk throw.
                    string SubKey = "MoviePoster";
                    RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                    rk.DeleteValue(SubKey);
                }
                catch { }
            }

            // Populate Serial Port Combo Box
            foreach (string s in System.IO.Ports.SerialPort.GetPortNames())
            {
                // One item per serial port the system reports. The stored SerialPort is selected
                // only if that name is still present; otherwise nothing is selected and the stored
                // value stays as it is until the user picks a port.
                ListBoxItem comitem = new ListBoxItem();
                comitem.Content = s;
                ComPortCombo.Items.Add(comitem);
                if (Properties.Settings.Default.SerialPort == s)
                {
                    ComPortCombo.SelectedItem = comitem;
                }
                if (ComPortCombo.SelectedItem == null)
                {
                    try
                    {
                        ComPortCombo.SelectedIndex = -1;
                    }
                    catch { }
                }
            }

            //Populate Parity Combo Box
            ComboBoxItem item1 = new ComboBoxItem();
            item1.Content = "None";
            ComboBoxItem item2 = new ComboBoxItem();
            item2.Content = "Even";
            ComboBoxItem item3 = new ComboBoxItem();
            item3.Content = "Odd";
            ComboBoxItem item4 = new ComboBoxItem();
            item4.Content = "Mark";
            ComboBoxItem item5 = new ComboBoxItem();
            item5.Content = "Space";
            ParityCombo.Items.Add(item1);
            ParityCombo.Items.Add(item2);
            ParityCombo.Items.Add(item3);
            ParityCombo.Items.Add(item4);
            ParityCombo.Items.Add(item5);
            // Selection is by exact text match against SerialParity, so a stored "Even" selects
            // the second item. Any value that is not one of the five labels leaves the combo with
            // no selection.
            foreach (ComboBoxItem item in ParityCombo.Items)
            {
                if (item.Content.ToString() == Properties.Settings.Default.SerialParity)
                {
                    ParityCombo.SelectedItem = item;
                }
            }
            if (ParityCombo.SelectedItem == null)
            {
                ParityCombo.SelectedIndex = -1;
            }

            //Populate Handshake Combo Box
            item1 = new ComboBoxItem();
            item1.Content = "None";
            item2 = new ComboBoxItem();
            item2.Content = "RequestToSend";
            item3 = new ComboBoxItem();
            item3.Content = "RequestToSendXonXoff";
            item4 = new ComboBoxItem();
            item4.Content = "XonXoff";
            HandshakeCombo.Items.Add(item1);
            HandshakeCombo.Items.Add(item2);
            HandshakeCombo.Items.Add(item3);
            HandshakeCombo.Items.Add(item4);
            // Matched by exact text against SerialHandshake. HandshakeCombo_SelectionChanged later
            // stores the item text itself, so saved values are always one of these four labels.
            foreach (ComboBoxItem item in HandshakeCombo.Items)
            {
                if (item.Content.ToString() == Properties.Settings.Default.SerialHandshake)
                {
                    HandshakeCombo.SelectedItem = item;
                }
            }
            if (HandshakeCombo.SelectedItem == null)
            {
                HandshakeCombo.SelectedIndex = -1;
            }
            //Populate StopBit Combo Box
            item1 = new ComboBoxItem();
            item1.Content = "None";
            item2 = new ComboBoxItem();
            item2.Content = "One";
            item3 = new ComboBoxItem();
            item3.Content = "1.5";
            item4 = new ComboBoxItem();
            item4.Content = "Two";
            StopBitCombo.Items.Add(item1);
            StopBitCombo.Items.Add(item2);
            StopBitCombo.Items.Add(item3);
            StopBitCombo.Items.Add(item4);
            // Stop-bit labels are matched as text against SerialStop, including the literal "1.5";
            // StopBitCombo_SelectionChanged writes the chosen label back unchanged.
            foreach (ComboBoxItem item in StopBitCombo.Items)
            {
                if (item.Content.ToString() == Properties.Settings.Default.SerialStop)
                {
                    StopBitCombo.SelectedItem = item;
                }
            }
            if (StopBitCombo.SelectedItem == null)
            {
                StopBitCombo.SelectedIndex = -1;
            }


            // Loads all groups (the -1 argument is passed through to nfo_tools unchanged) and
            // lists them by friendly name. Each item's Tag keeps the config object, which the
            // delete, rename and selection handlers cast back.
            displaygroups = nfo_tools.getDisplayGroupConfig(-1);
            DisplayGroupsListBox.Items.Clear();
            foreach (displayGroupConfig Iconfig in displaygroups)
            {
                ListBoxItem lbitem = new ListBoxItem();
                lbitem.Tag = Iconfig;
                lbitem.Content = Iconfig.friendlyname;
                DisplayGroupsListBox.Items.Add(lbitem);
            }

            // Each display gets its own tab built by addDisplayTab. That call also fills in a
            // default friendly name when one is missing and tags the tab with the display id.
            displays = nfo_tools.getDisplayConfig(-1);
            DisplaysTabControl.Items.Clear();
            foreach (displayConfig config in displays)
            {
                addDisplayTab(config);  //Adds GD3 Configuration
            }

            // Populate IR_Codes Tab
            irCommands = nfo_tools.getIrConfig();
            // Each command is wrapped in its own IrCommandConfig control inside the stack panel.
            // getIrConfigFromControls reads the commands back from these children in the same
            // order when saving.
            foreach (irCommand command in irCommands)
            {
                IrCommandConfig commandConfig = new IrCommandConfig(command);  
                IrCodesStackpanel.Children.Add(commandConfig);
            }

            // Populate PluginSetting Tab 
            try {
                pluginsettings = new List<MediaPlayerSettings>();
            } catch (Exception e) {
                Console.WriteLine("Error initializing pluginsettings: " + e.Message);
            }
            try {
                // A tab is added for each plugin the controller has loaded. If getSettings or tab
                // creation throws for one plugin, the foreach is left and later plugins get no
                // tab; the error is only written to the console.
                PluginSettingsTabControl.Items.Clear();
                foreach (MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface plugin in controller.loadedPlugins) {
                    addPluginSettingsTab(plugin); //Adds plugin configurations
                }
            } catch (Exception e) {
                Console.WriteLine("Error adding pluginsettings to GUI" + e.Message);
            }
            // Populate Language Combobox
            CultureInfoConverter info_converter = new CultureInfoConverter();
            // Walks the standard culture list and keeps neutral cultures only, one entry per
            // two-letter code. Codes of any other length are skipped, and the Tag holds the code
            // that SaveButton_Click stores, e.g. an item shown as "English (en)" has Tag "en".
            ICollection info_collection = info_converter.GetStandardValues();

            List<string> str_collection = new List<string>();
            foreach(CultureInfo info in info_collection)
            {
                if (info.IsNeutralCulture &&
                    !str_collection.Contains(info.TwoLetterISOLanguageName) &&
                    info.TwoLetterISOLanguageName.Length == 2)
                {
                    ComboBoxItem item = new ComboBoxItem();
                    item.Tag = info.TwoLetterISOLanguageName;
                    item.Content = info.DisplayName + " (" + info.TwoLetterISOLanguageName + ")";
                    languageComboBox.Items.Add(item);
                    if (Properties.Settings.Default.language == info.TwoLetterISOLanguageName)
                    {
                        languageComboBox.SelectedItem = item;
                    }
                    str_collection.Add(info.TwoLetterISOLanguageName);
                }
            }

            // The client is built before the genre fetch and uses the language that was stored
            // when the window opened, not a choice made in this dialog.
            tmdb = new Tmdb(APIKeys.tmdbkey, Properties.Settings.Default.language);
            // Add the Film Genres to GenreList
            try
            {
                // Genres from the online list are merged into the stored GenreList without
                // duplicates; names already in the list are kept even if the service no longer
                // returns them. Any failure here, such as no network, is swallowed and the list
                // stays as stored.
                TmdbGenre result = tmdb.GetGenreList(Properties.Settings.Default.language);
                if (Properties.Settings.Default.GenreList == null) {
                    Properties.Settings.Default.GenreList = new System.Collections.Specialized.StringCollection();
                }
                foreach (MovieGenre filmGenre in result.genres)
                {
                    if (filmGenre != null)
                    {
                        if (!Properties.Settings.Default.GenreList.Contains(filmGenre.name))
                        {
                            Properties.Settings.Default.GenreList.Add(filmGenre.name);
                        }
                    }
                }
                // An empty entry and "Unknown" are always appended if absent, so both appear as
                // checkboxes even when the fetch fails.
                if (!Properties.Settings.Default.GenreList.Contains(""))
                {
                    Properties.Settings.Default.GenreList.Add("");
                }
                if (!Properties.Settings.Default.GenreList.Contains("Unknown"))
                {
                    Properties.Settings.Default.GenreList.Add("Unknown");
                }
                // Persists the merged genre list to disk straight away, independent of whether the
                // user later presses Save or Cancel.
                Properties.Settings.Default.Save();
            }
            catch
            { }
            // Repeats the null guard because the try block may have failed before it created the
            // collection, and the loop below needs a non-null list.
            if (Properties.Settings.Default.GenreList == null) {
                Properties.Settings.Default.GenreList = new System.Collections.Specialized.StringCollection();
            }
            // GenreList will fill the List Box
            foreach (string myGenre in Properties.Settings.Default.GenreList)
            {
                CheckBox aCheckBox = new CheckBox();            // New CheckBox for every item
                aCheckBox.Content = myGenre;                    // Set the display value for the CheckBox
                // Check each box if it is in the "Genres" delimited array
                aCheckBox.IsChecked = (Properties.Settings.Default.Genres.Contains(myGenre));
                GenresList.Items.Add(aCheckBox);
            }

            // FOR SUBFOLDERS
            foreach (string mySubfolder in locations.getTriviaSubFolders())
            {
                // One checkbox per trivia subfolder reported by locations; it is ticked when the
                // folder name is already in triviaSubFolders. saveTriviaSubFolders rebuilds that
                // setting from these boxes.
                CheckBox aSubFolderCheckBox = new CheckBox();            // New CheckBox for every item
                aSubFolderCheckBox.Content = mySubfolder;                    // Set the display value for the CheckBox
                // Check each box if it is in the "triviaSubFolders" list
                aSubFolderCheckBox.IsChecked = (Properties.Settings.Default.triviaSubFolders.Contains(mySubfolder));
                triviaSubFolderList.Items.Add(aSubFolderCheckBox);
            }
            //Populate theme combo box
            List<string> paths = Directory.GetDirectories(locations.themeLocation).ToList();
            paths.AddRange(Directory.GetDirectories(locations.defaultThemesPath).ToList());
            // Themes come from the user theme folder first and then the default themes folder,
            // named after each directory. A name present in both folders is listed twice, and the
            // later (default) entry is the one left selected.
            foreach (string path in paths)
            {
                ListBoxItem themeitem = new ListBoxItem();
                string themename = new DirectoryInfo(path).Name;
                themeitem.Content = themename;
                themeComboBox.Items.Add(themeitem);
                if (Properties.Settings.Default.Theme == themename)
                {
                    themeComboBox.SelectedItem = themeitem;
                }
            }

            //Populate Custom Trivia List Name combo box
            List<string> filepaths = Directory.GetFiles(locations.listLocation).ToList();

            // List names are the file names without extension, so "Classics.txt" appears as
            // "Classics". customListCombo_SelectionChanged stores exactly this text in
            // customListName.
            foreach (string filepath in filepaths)
            {
                ListBoxItem listitem = new ListBoxItem();
                string listname = System.IO.Path.GetFileNameWithoutExtension(new FileInfo(filepath).Name);
                listitem.Content = listname;
                customListCombo.Items.Add(listitem);
                if (Properties.Settings.Default.customListName == listname)
                {
                    customListCombo.SelectedItem = listitem;
                }
            }

            //Populate Transistion Effects
            foreach (TransitionEffect effect in Transitions.list)
            {
                // Effects with no Name get one derived from their type string, and that name is
                // written back onto the effect object. The checkbox text and the names saved by
                // saveEffects therefore match what Transitions.list carries from now on.
                if (effect.Name == null) { effect.Name = ExtractName(effect); }
                CheckBox aCheckBox = new CheckBox();            // New CheckBox for every item
                aCheckBox.IsChecked = (Properties.Settings.Default.Transistions.Contains(effect.Name));
                aCheckBox.Content = effect.Name;                    // Set the display value for the CheckBox
                effectsListBox.Items.Add(aCheckBox);
            }

            //Populate AutoReboot Day of week list box
            string[] days = new string[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
            // The day names are plain strings, and autoRebootDays is matched by exact text, so a
            // stored "Monday" ticks the second box.
            dayOfWeekListBox.Items.Clear();
            foreach (string day in days)
            {
                CheckBox aCheckBox = new CheckBox();            // New CheckBox for every item
                aCheckBox.IsChecked = (Properties.Settings.Default.autoRebootDays.Contains(day));
                aCheckBox.Content = day;                    // Set the display value for the CheckBox
                dayOfWeekListBox.Items.Add(aCheckBox);
            }

            //Populate AutoReboot Day of month list box
            dayOfMonthListBox.Items.Clear();
            // Days 1 to 31 are offered as the strings "1" to "31"; autoRebootDate holds the same
            // strings, so a stored "15" ticks the fifteenth box.
            for (int i = 1; i <= 31; i++)
            {
                string datevalue = i.ToString();
                CheckBox aCheckBox = new CheckBox();            // New CheckBox for every item
                aCheckBox.IsChecked = (Properties.Settings.Default.autoRebootDate.Contains(datevalue));
                aCheckBox.Content = datevalue;                    // Set the display value for the CheckBox
                dayOfMonthListBox.Items.Add(aCheckBox);
            }

            autoRebootCheckBox.IsChecked = Properties.Settings.Default.autoReboot;

            //Populate Reboot Frequency combo box
            // Set to selected item
            foreach (ComboBoxItem item in rebootFrequencyCombo.Items)
            {
                // The combo's items are not created in this file; the one whose text equals
                // autoRebootType is selected, otherwise the selection is left as it was.
                if (item.Content.ToString() == Properties.Settings.Default.autoRebootType)
                {
                    rebootFrequencyCombo.SelectedItem = item;
                }
            }

            //Populate AutoReboot Timepicker
            autoRebootTime.Value = new DateTime(Properties.Settings.Default.autoRebootTime.Ticks);

            //Populate Expanded Information for banner and Poster Images
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // The preview images are set through the application dispatcher; called from the
                // UI thread, Invoke runs the delegate right away.
                BannerPreviewImage.Source = ImageGetter.getHeaderImage(PosterDisplayHeader.banner);
            });
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                PosterPreviewImage.Source = ImageGetter.GetBitmapFromImage(ImageGetter.getTheaterLogo());
            });
            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // Each badge preview sits in its own try so a missing image for one flag in
                    // the current theme does not stop the others from loading.
                    AudioPreviewImage.Source = ImageGetter.getAudioFormatImage(Properties.Settings.Default.defaultAudioFlag, 0);
                });
            }
            catch { }
            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    ResolutionPreviewImage.Source = ImageGetter.getResolutionImage(Properties.Settings.Default.defaultResolutionFlag);
                });
            }
            catch { }
            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    AspectPreviewImage.Source = ImageGetter.getAspectImage(Properties.Settings.Default.defaultAspectFlag);
                });
            }
            catch { }
            // All three pickers fall back to defaultTextColorHex when their stored value is
            // missing or too short (see setTextColorPicker).
            setTextColorPicker(fontColor, Properties.Settings.Default.TextColorHex);
            setTextColorPicker(timeTextFontColor, Properties.Settings.Default.timeTextColor);
            setTextColorPicker(timeClockFontColor, Properties.Settings.Default.timeClockColor);

            try
            {
                string fontname = Properties.Settings.Default.defaultTextFont;
                if (Properties.Settings.Default.textFont.Length > 3) { fontname = Properties.Settings.Default.textFont; }
                var font = new System.Windows.Media.FontFamily(fontname);
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Returns the text after the last dot of the object's ToString. For an object whose
        /// ToString is its full type name, "TransitionEffects.FadeEffect" becomes "FadeEffect";
        /// text with no dot is returned unchanged.
        /// </summary>
        string ExtractName(object o)
        {
            string ret = o.ToString();

            int idx = ret.LastIndexOf('.');
            if (idx != -1) ret = ret.Substring(idx + 1);
            return ret;
        }

        /// <summary>
        /// Each plugin tab's Tag holds the plugin and its Grid holds PluginConfigTab controls. The
        /// config of the last child is written through MediaPlayerSettings.saveSettingsToFile to
        /// the file location that the config names.
        /// </summary>
        private void savePluginSettings()
        {
            foreach (TabItem item in this.PluginSettingsTabControl.Items)
            {
                MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface plugin = (MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface)item.Tag;
                MediaPlayerSettings tabconfig = null;
                // Each plugin tab built by addPluginSettingsTab has exactly one PluginConfigTab
                // child, so this loop picks that tab's current settings.
                foreach (PluginConfigTab configtab in ((Grid)item.Content).Children)
                {
                    tabconfig = configtab.getConfig();
                }

                // Creates and saves xml
                MediaPlayerSettings.saveSettingsToFile(tabconfig.settingsList, tabconfig.fileLocation);
            }
        }

        /// <summary>
        /// Rebuilds triviaSubFolders from scratch out of the ticked checkboxes, stripping
        /// surrounding double quotes from each name. If anything throws midway, the error is logged
        /// and the setting keeps only the folders added so far.
        /// </summary>
        private void saveTriviaSubFolders()
        {
            try
            {
                Properties.Settings.Default.triviaSubFolders.Clear();
                for (int i = 0; i < triviaSubFolderList.Items.Count; i++)
                {
                    // The cast to bool throws if a checkbox has no value; the catch below then
                    // ends the whole loop.
                    bool ischecked = (bool)((CheckBox)triviaSubFolderList.Items[i]).IsChecked;

                    if (ischecked == true)
                    {
                        string s = ((string)((CheckBox)triviaSubFolderList.Items[i]).Content).TrimStart('"').TrimEnd('"');
                        // add checked folder name to triviaSubFolders
                        Properties.Settings.Default.triviaSubFolders.Add(s);
                    }
                }
                
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error saving trivia Sub Folders: " + e.Message);
            }
        }

        /// <summary>
        /// Same clear-and-refill pattern as saveTriviaSubFolders, applied to the Genres setting
        /// from the GenresList checkboxes.
        /// </summary>
        private void saveGenres()
        {
            try
            {
                // Just start over with a new list
                Properties.Settings.Default.Genres.Clear();
                for (int i = 0; i < GenresList.Items.Count; i++)
                {
                    bool ischecked = (bool)((CheckBox)GenresList.Items[i]).IsChecked;

                    if (ischecked == true)
                    {
                        // add checked genre name to Genres
                        Properties.Settings.Default.Genres.Add(((string)((CheckBox)GenresList.Items[i]).Content).TrimStart('"').TrimEnd('"'));
                    }
                    
                }
                
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error saving Genres: " + e.Message);
            }
        }

        /// <summary>
        /// Clears Transistions and re-adds the name of each ticked effect. Because the names came
        /// from effect.Name in the constructor, they match the names on the effect objects.
        /// </summary>
        private void saveEffects()
        {
            try
            {
                Properties.Settings.Default.Transistions.Clear();
                for (int i = 0; i < effectsListBox.Items.Count; i++)
                {
                    bool ischecked = (bool)((CheckBox)effectsListBox.Items[i]).IsChecked;
                    if (ischecked == true)
                    {
                        // add checked effect name to Transistions
                        Properties.Settings.Default.Transistions.Add(((string)((CheckBox)effectsListBox.Items[i]).Content).TrimStart('"').TrimEnd('"'));
                    }
                }
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error saving effects: " + e.Message);
            }
        }

        /// <summary>
        /// Writes the reboot flag, frequency, time and the day-of-week and day-of-month selections.
        /// One try wraps everything, so an error such as no selected frequency logs a message and
        /// leaves the later fields unsaved.
        /// </summary>
        private void saveAutoReboot()
        {
            // Save Auto Reboot settings
            try
            {
                Properties.Settings.Default.autoReboot = (bool) autoRebootCheckBox.IsChecked; 
                // The frequency is stored as the selected item's visible text, the same text the
                // constructor matches when the window reopens.
                Properties.Settings.Default.autoRebootType = (string)((ComboBoxItem)rebootFrequencyCombo.SelectedItem).Content;
                // Only the time of day is kept. The constructor builds a DateTime from the stored
                // ticks, and TimeOfDay turns it back into the same TimeSpan, e.g. 03:30 stays
                // 03:30.
                Properties.Settings.Default.autoRebootTime = ((DateTime)(autoRebootTime.Value)).TimeOfDay;
                
                // Both lists are cleared before refilling, so unticking every box leaves them
                // empty.
                Properties.Settings.Default.autoRebootDays.Clear();
                Properties.Settings.Default.autoRebootDate.Clear();
                for (int i = 0; i < dayOfWeekListBox.Items.Count; i++)
                {
                    bool ischecked = (bool)((CheckBox)dayOfWeekListBox.Items[i]).IsChecked;
                    if (ischecked == true)
                    {
                        string s = ((string)((CheckBox)dayOfWeekListBox.Items[i]).Content).TrimStart('"').TrimEnd('"');
                        Properties.Settings.Default.autoRebootDays.Add(s);
                    }
                }
                for (int i = 0; i < dayOfMonthListBox.Items.Count; i++)
                {
                    bool ischecked = (bool)((CheckBox)dayOfMonthListBox.Items[i]).IsChecked;
                    if (ischecked == true)
                    {
                        string s = ((string)((CheckBox)dayOfMonthListBox.Items[i]).Content).TrimStart('"').TrimEnd('"');
                        Properties.Settings.Default.autoRebootDate.Add(s);
                    }
                }
            }
            catch (Exception e) {
                PosterController.LogWriter.WriteLine("Error saving autoReboot settings: " + e.Message);
            }
        }

        /// <summary>
        /// Closing the window by other means does nothing here. Unlike CancelButton_Click, values
        /// the handlers already wrote into Settings.Default are not reloaded.
        /// </summary>
        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        /// <summary>
        /// Gathers the configuration object from each DisplayConfigTab in tab order, so the saved
        /// list reflects the tabs as edited. It does not use the displays field.
        /// </summary>
        private List<displayConfig> getConfigFromtabs()
        {

            List<displayConfig> retList = new List<displayConfig>();

            foreach (TabItem tab in DisplaysTabControl.Items)
            {
                TabItem item = tab;
            }

            foreach (TabItem tab in DisplaysTabControl.Items)
            {
                foreach (DisplayConfigTab disconfig in ((Grid)tab.Content).Children)
                {
                    retList.Add(disconfig.configuration);
                }
            }

            return retList;
        }

        /// <summary>
        /// Reads back the command held by each IrCommandConfig child of the stack panel, in display
        /// order.
        /// </summary>
        private List<irCommand> getIrConfigFromControls()
        {
            List<irCommand> config = new List<irCommand>();
            foreach (IrCommandConfig IRCommand in IrCodesStackpanel.Children)
            {
                config.Add(IRCommand.Command);
            }

            return config;
        }

        /// <summary>
        /// Order matters: the checkbox-based settings and the language are written into
        /// Settings.Default first, then plugin, display, group and IR files are written, then the
        /// startup shortcut is updated. Settings.Default.Save runs last. Any exception skips every
        /// later step, is logged, and the window stays open with no DialogResult.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Save Genres
                saveGenres();
                saveEffects();
                saveAutoReboot();

                // Save Language
                Properties.Settings.Default.language = (string)((ComboBoxItem)languageComboBox.SelectedItem).Tag;
                
                // Stored as the Tag of the selected language item, e.g. "en"; with nothing
                // selected the cast above has already thrown into the catch.
                saveTriviaSubFolders();

                savePluginSettings();

                // Save Display Tab Settings
                displays = getConfigFromtabs();
                // The tab contents replace the displays field before being written.
                nfo_tools.saveDisplayConfig(displays);
                // Groups are saved straight from the list that the group buttons and rename
                // handler edit.
                nfo_tools.saveDisplayGroupConfig(displaygroups);

                // Save IR Settings
                irCommands = getIrConfigFromControls();
                // IR commands are rebuilt from the controls, then written through nfo_tools.
                nfo_tools.saveIrConfig(irCommands);

                // Save Run On Startup Settings
                runOnStartup((bool) RunOnStartupCheckBox.IsChecked);
                
                // Save these to disk
                Properties.Settings.Default.Save();
                // DialogResult can only be set when the window was shown as a dialog; the caller
                // sees true only after a full successful save.
                DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error saving settings: " + ex.Message);
            }
        }

        /// <summary>
        /// Reload discards every change the selection and button handlers pushed into
        /// Settings.Default since the last save, because those handlers write to settings
        /// immediately.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.Reload();
            this.Close();
        }

        private void downloadQualityCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores the numeric format code kept in the selected item's Tag, which the
            // constructor set from the format's Code.
            Properties.Settings.Default.TrailerDownloadFmt = (int) ((ListBoxItem) ((ComboBox) sender).SelectedItem).Tag;
        }

        private void streamQualityCombo_SelectionChanged(object sender, SelectionChangedEventArgs e) 
        {
            // Same as the download combo, for the streaming format setting.
            Properties.Settings.Default.youtubefmt = (int) ((ListBoxItem) ((ComboBox) sender).SelectedItem).Tag;
        }

        /// <summary>
        /// Builds a donation page address from fixed query fields and opens it with the default
        /// handler for web addresses.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            string kParamString = "";
            string kPaypalMail = "donate@donations.example";
            string kItem_name = "MoviePoster";
            string kCountry = "US";
            string kCurrency = "USD";

            kParamString += "https://www.paypal.com/cgi-bin/webscr?cmd=_donations";
            kParamString += "&business=" + kPaypalMail;
            kParamString += "&lc=" + kCountry;
            kParamString += "&item_name=" + kItem_name;
            kParamString += "&currency_code=" + kCurrency;
            kParamString += "&bn=PP%2dDonationsBF";
            Process.Start(kParamString);
        }
        /// <summary>
        /// Opens a fixed web address in the default browser.
        /// </summary>
        private void Button_Click_cv(object sender, RoutedEventArgs e)
        {
            string kParamString;
            kParamString = "http://cinemavision.tv";
            Process.Start(kParamString);
        }
        /// <summary>
        /// Opens ReadMe.txt with the program associated with .txt files; the name is resolved
        /// against the current working directory.
        /// </summary>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {

            Process.Start("ReadMe.txt");
        }

        /// <summary>
        /// Opens changeLog.txt the same way, relative to the working directory.
        /// </summary>
        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            Process.Start("changeLog.txt");
        }
        /// <summary>
        /// Opens the remote-control page served on the local machine at the port stored in
        /// remotePort.
        /// </summary>
        private void Button_Click_6(object sender, RoutedEventArgs e)
        {
            Process.Start("Http://127.0.0.1:" + Properties.Settings.Default.remotePort + "/remote.html");
        }

        /// <summary>
        /// Stores the list name text of the selected item, which is the file name without
        /// extension.
        /// </summary>
        private void customListCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Properties.Settings.Default.customListName = (string)((ListBoxItem)((ComboBox)sender).SelectedItem).Content;
        }

        /// <summary>
        /// The trivia source folder changes only when the user confirms the folder dialog with OK.
        /// </summary>
        private void Button_Click_7(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult result = folderDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // Get the selecteed path from the Dialog.
                Properties.Settings.Default.TriviaSourceFolder = folderDialog.SelectedPath;
            }
        }
        /// <summary>
        /// Calls straight into MPevents so the configured display-on command can be tried without
        /// saving.
        /// </summary>
        private void Test_On_Click(object sender, RoutedEventArgs e)
        {
            MPevents.TurnDisplayOn();
        }
        /// <summary>
        /// Counterpart of Test_On_Click for the display-off command.
        /// </summary>
        private void Test_Off_Click(object sender, RoutedEventArgs e)
        {
            MPevents.TurnDisplayOff();
        }
        /// <summary>
        /// The null checks in the serial combo handlers skip the events raised when a selection is
        /// cleared, such as SelectedIndex = -1 in the constructor.
        /// </summary>
        private void HandshakeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (HandshakeCombo.SelectedItem != null)
            {
                Properties.Settings.Default.SerialHandshake = ((ComboBoxItem)HandshakeCombo.SelectedItem).Content.ToString();
            }
        }

        /// <summary>
        /// Stores the port name text, the same text the constructor matches against the ports the
        /// system reports.
        /// </summary>
        private void ComPortCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComPortCombo.SelectedItem != null)
            {
                Properties.Settings.Default.SerialPort = ((ListBoxItem)ComPortCombo.SelectedItem).Content.ToString();
            }
        }

        /// <summary>
        /// Stores the parity label as text, one of the five items the constructor created.
        /// </summary>
        private void ParityCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ParityCombo.SelectedItem != null)
            {
                Properties.Settings.Default.SerialParity = ((ComboBoxItem)ParityCombo.SelectedItem).Content.ToString();
            }
        }

        /// <summary>
        /// Stores the stop-bit label as text, including "1.5" for that item.
        /// </summary>
        private void StopBitCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (StopBitCombo.SelectedItem != null)
            {
                Properties.Settings.Default.SerialStop = ((ComboBoxItem)StopBitCombo.SelectedItem).Content.ToString();
            }
        }

        /// <summary>
        /// The new theme is written to settings before the previews are reloaded, because the image
        /// lookups read the Theme setting when they build the paths.
        /// </summary>
        private void themeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (themeComboBox.SelectedItem != null)
            {
                string sel = ((ListBoxItem)themeComboBox.SelectedItem).Content.ToString();
                Properties.Settings.Default.Theme = sel;
                // Set audio preview image after theme change
                try
                {
                    // Each badge is reloaded in its own try, so a theme lacking one image still
                    // refreshes the others.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        AudioPreviewImage.Source = ImageGetter.getAudioFormatImage(Properties.Settings.Default.defaultAudioFlag, 0);
                    });
                }
                catch { }
                try
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        ResolutionPreviewImage.Source = ImageGetter.getResolutionImage(Properties.Settings.Default.defaultResolutionFlag);
                    });
                }
                catch { }
                try
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        AspectPreviewImage.Source = ImageGetter.getAspectImage(Properties.Settings.Default.defaultAspectFlag);
                    });
                }
                catch { }
            }
        }

        /// <summary>
        /// Sets the custom folder location only when the dialog returns OK.
        /// </summary>
        private void Button_Click_8(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult result = folderDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // Get the selected path from the Dialog.
                Properties.Settings.Default.CustomFolderLocation = folderDialog.SelectedPath;
            }   
        }

        /// <summary>
        /// Shows the registration window modally, so this dialog waits until it closes.
        /// </summary>
        private void Button_Click_9(object sender, RoutedEventArgs e)
        {
            RegistrationWindow win = new RegistrationWindow();
            win.ShowDialog();
            
        }

        /// <summary>
        /// Opens the same local remote-control page as Button_Click_6.
        /// </summary>
        private void Button_Click_10(object sender, RoutedEventArgs e)
        {
            Process.Start("http://127.0.0.1:" + Properties.Settings.Default.remotePort + "/remote.html");
        }

        /// <summary>
        /// Creates one tab holding a DisplayConfigTab for the given config. The tab's Tag is the
        /// int display id, which getNextDisplayID and dc_removeDisplay rely on. The shared
        /// displaygroups list and the controller are passed to the tab.
        /// </summary>
        private void addDisplayTab(displayConfig con)
        {
            TabItem display = new TabItem();

            // A missing or empty name is replaced on the config object itself, so display 3
            // becomes "DisplayID-3" and that name is saved.
            if ((con.friendlyname == null) || (con.friendlyname.Length == 0))
            {
                con.friendlyname = "DisplayID-" + con.displayid;
            }

            // Header text such as "ID: 3 : Lobby" for display 3 named "Lobby".
            display.Header = "ID: " + con.displayid + " : " + con.friendlyname;

            Grid displaygrid = new Grid();
            display.Content = displaygrid;
            displaygrid.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);

            // The tab raises removeDisplay and configurationChanged, which are handled below to
            // keep the displays field in step.
            DisplayConfigTab dctab = new DisplayConfigTab(con, displaygroups, controller);
            dctab.Margin = new Thickness(0.0);
            dctab.removeDisplay += dc_removeDisplay;                                        //Add Event Handler for dc_removeDislay event
            dctab.configurationChanged += dc_configurationChanged;                          //Add Event Handler for display config change

            displaygrid.Children.Add(dctab);

            display.Tag = con.displayid;

            DisplaysTabControl.Items.Add(display);
            DisplaysTabControl.InvalidateVisual();
        }

        /// <summary>
        /// Builds one settings tab per plugin with a PluginConfigTab for its settings. The plugin
        /// is kept in the tab's Tag so savePluginSettings can find it again. The local
        /// pluginsettings hides the field of the same name.
        /// </summary>
        private void addPluginSettingsTab(MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface Imterfaceplugin)
        {
            // The header uses the pluginName that the plugin's own settings report.
            MediaPlayerSettings pluginsettings = Imterfaceplugin.getSettings();
            
            TabItem settings = new TabItem();
            settings.Header = pluginsettings.pluginName;
            
            Grid pluginsettingsgrid = new Grid();
            settings.Content = pluginsettingsgrid;
            pluginsettingsgrid.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);

            PluginConfigTab ptab = new PluginConfigTab(pluginsettings);
            ptab.Margin = new Thickness(0.0);
            ptab.configurationChanged += plugin_configurationChanged;                          //Add Event Handler for plugin config change

            pluginsettingsgrid.Children.Add(ptab);

            settings.Tag = Imterfaceplugin;

            PluginSettingsTabControl.Items.Add(settings);
            PluginSettingsTabControl.InvalidateVisual();
        }

        /// <summary>
        /// Plugin edits are read from the tabs when saving, so no action is taken on change.
        /// </summary>
        void plugin_configurationChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Replaces every entry in displays that has the changed tab's display id with that tab's
        /// configuration. The new entry is appended at the end, so the list order can differ from
        /// the tab order.
        /// </summary>
        void dc_configurationChanged(object sender, EventArgs e)
        {
            displayConfig configuration = ((DisplayConfigTab)sender).configuration;
            //Remove Old Configurations
            for (int i = 0; i < displays.Count; i++)
            {
                if (displays[i].displayid == configuration.displayid)
                {
                    displays.Remove(displays[i]);
                    // Stepping back after Remove keeps the next element from being skipped, since
                    // the list shifts left.
                    i--;
                }
            }

            displays.Add(configuration);

        }

        /// <summary>
        /// Finds the tab whose Tag equals the id of the sending DisplayConfigTab and asks for
        /// confirmation. Only Yes removes the tab, deletes the display through nfo_tools right away
        /// and drops it from displays; No and Cancel leave everything as is.
        /// </summary>
        void dc_removeDisplay(object sender, EventArgs e)
        {
            int displayid = ((DisplayConfigTab)sender).configuration.displayid;

            for (int i = 0; i < this.DisplaysTabControl.Items.Count; i++)
            {
                try
                {
                    TabItem item = (TabItem)this.DisplaysTabControl.Items[i];
                    // Tag holds the boxed int display id set in addDisplayTab; the empty catch
                    // below swallows any failure for one tab and moves on to the next.
                    if (item.Tag != null && ((int)item.Tag) == displayid)
                    {
                        //Check User
                        System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("Are you sure you want to remove this display? This operation cannot be undone.", "Warning", System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Warning);
                        if (result == System.Windows.Forms.DialogResult.Yes)
                        {
                            DisplaysTabControl.Items.Remove(item);
                            // The deletion is written out at once through nfo_tools, independent
                            // of Save or Cancel.
                            nfo_tools.removeDisplay(new int[] { displayid });

                            for (int j = 0; j < displays.Count; j++)
                            {
                                if (displays[j].displayid == displayid)
                                {
                                    displays.Remove(displays[j]);
                                    j--;
                                }
                            }

                            // Compensates for the removed tab so the loop does not skip the tab
                            // that moved into this index.
                            i--;
                        }
                    }
                }
                catch
                {}
            }
        }

        /// <summary>
        /// Returns one more than the largest display id among the tabs, e.g. tabs tagged 1 and 3
        /// give 4, and no tabs give 1. Ids freed by removed tabs are not reused unless they were
        /// the highest.
        /// </summary>
        private int getNextDisplayID()
        {
            int highest = 0;
            foreach (TabItem item in DisplaysTabControl.Items)
            {
                if (item.Tag != null && ((int)item.Tag) > highest)
                {
                    highest = (int)item.Tag;
                }
            }

            return highest + 1;
        }

        /// <summary>
        /// Adds a display with fixed starting values: portrait 400 by 720 at 0,0, no rotation,
        /// audio device 0, trailers on, starts maximized, and in group "0".
        /// </summary>
        private void Button_Click_11(object sender, RoutedEventArgs e)
        {
            displayConfig config = new displayConfig();
            // The id comes from the existing tabs, so it must be taken before addDisplayTab adds
            // the new one.
            config.displayid = getNextDisplayID();
            config.audiodevice = 0;
            config.height = 720;
            config.width = 400;
            config.xpos = 0;
            config.ypos = 0;
            config.rotation = 0;
            config.showtrailers = true;
            config.startmaximized = true;
            config.layout = displayLayout.portrait;
            config.displaygroupid = "0";
            config.friendlyname = "DisplayID-" + config.displayid;

            addDisplayTab(config);

            //update displays object
            displays.Add(config);
        }

        /// <summary>
        /// Forces the arrow cursor for the window on each mouse move.
        /// </summary>
        private void Window_MouseMove_1(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.Arrow);
        }

        /// <summary>
        /// Only ticks the boxes; Transistions is updated from them on Save.
        /// </summary>
        private void Button_Click_12(object sender, RoutedEventArgs e)
        {
            try
            {
                for (int i = 0; i < effectsListBox.Items.Count; i++)
                {
                    ((CheckBox)effectsListBox.Items[i]).IsChecked = true;
                }

            }
            catch { }
        }

        /// <summary>
        /// Unticks every effect box; as with select-all, nothing is stored until Save.
        /// </summary>
        private void Button_Click_13(object sender, RoutedEventArgs e)
        {
            try
            {
                for (int i = 0; i < effectsListBox.Items.Count; i++)
                {
                    ((CheckBox)effectsListBox.Items[i]).IsChecked = false;
                }
            }
            catch { }
        }

        private void PluginSettingsTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// The checkbox is read only in SaveButton_Click through runOnStartup, so ticking it
        /// changes nothing by itself.
        /// </summary>
        private void RunOnStartupCheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// True creates or overwrites MoviePoster.lnk in the Startup folder. False removes every
        /// Startup shortcut whose target ends in MoviePoster.exe, whatever its name, and any error
        /// there is ignored.
        /// </summary>
        private void runOnStartup(bool add)
        {
            if (add == true)
            {
                CreateStartupFolderShortcut();
            }
            else
            {
                try
                {
                    DeleteStartupFolderShortcuts("MoviePoster.exe");
                }
                catch { }
            }
        }

        /// <summary>
        /// The cache location changes only when the folder dialog returns OK.
        /// </summary>
        private void CacheBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult result = folderDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // Get the selecteed path from the Dialog.
                Properties.Settings.Default.cacheLocation = folderDialog.SelectedPath;
            }
        }

        /// <summary>
        /// Resets the trivia folder to Cache\Trivia under MoviePoster in the user's Documents
        /// folder.
        /// </summary>
        private void triviaLocationClearButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.TriviaSourceFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MoviePoster", "Cache", "Trivia"); ;
        }

        /// <summary>
        /// Resets the custom folder to Cache\Custom under the same MoviePoster folder in Documents.
        /// </summary>
        private void customLcationClearButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.CustomFolderLocation = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MoviePoster", "Cache", "Custom"); ;
        }

        /// <summary>
        /// Resets the cache to the MoviePoster\Cache folder in Documents.
        /// </summary>
        private void cacheLocationClearButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.cacheLocation = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MoviePoster", "Cache"); ;
        }

        /// <summary>
        /// An empty userPosterFile stands for the built-in theater logo, and the preview is redrawn
        /// from getTheaterLogo.
        /// </summary>
        private void DefaultTheaterPosterButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.userPosterFile = "";
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                PosterPreviewImage.Source = ImageGetter.GetBitmapFromImage(ImageGetter.getTheaterLogo());
            });
        }

        /// <summary>
        /// Copies the chosen image into the user poster and banner folder and stores the copy's
        /// path, not the original. A file of the same name there is overwritten, and any failure is
        /// only logged.
        /// </summary>
        private void SetTheaterPosterButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Configure open file dialog box
                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
                dlg.FileName = "Welcome.png"; // Default file name
                dlg.Filter = "Image Files (*.png, *.jpg)|*.png;*.jpg"; //Filter files by extension
                dlg.CheckFileExists = true;

                // Show open file dialog box
                System.Windows.Forms.DialogResult result = dlg.ShowDialog();

                dlg.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                // Process open file dialog box results
                if (System.Windows.Forms.DialogResult.OK == result)
                {
                    // Open document
                    string filename = dlg.FileName;

                    // Only the file name is kept, so picking "C:\Pics\Welcome.png" stores a path
                    // ending in Welcome.png inside userPosterBannerLocation.
                    string destinationFile = System.IO.Path.Combine(locations.userPosterBannerLocation, System.IO.Path.GetFileName(filename));
                    System.IO.File.Copy(filename, destinationFile, true);
                    Properties.Settings.Default.userPosterFile = destinationFile;

                    // The preview is loaded from the copied file, so what is shown is what will be
                    // used.
                    System.Windows.Media.Imaging.BitmapImage poster = ImageGetter.GetBitmapFromImage(System.Drawing.Image.FromFile(destinationFile));

                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        PosterPreviewImage.Source = poster;
                    });
                }
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error setting user banner file: " + ex.Message);
            }
        }

        /// <summary>
        /// Clears the custom banner and redraws the preview from the default header image.
        /// </summary>
        private void DefaultTheaterBannerButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.userBannerFile = "";
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                BannerPreviewImage.Source = ImageGetter.getHeaderImage(PosterDisplayHeader.banner);
            });
        }

        /// <summary>
        /// Same copy-then-store steps as the poster button, applied to userBannerFile and the
        /// banner preview.
        /// </summary>
        private void SetTheaterBannerButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Configure open file dialog box
                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
                dlg.FileName = "Home.png"; // Default file name
                dlg.Filter = "Image Files (*.png, *.jpg)|*.png;*.jpg"; //Filter files by extension
                dlg.CheckFileExists = true;

                // Show open file dialog box
                System.Windows.Forms.DialogResult result = dlg.ShowDialog();

                dlg.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                //Process open file dialog box results 
                if (System.Windows.Forms.DialogResult.OK == result)
                {
                    // Open document
                    string filename = dlg.FileName;

                    string destinationFile = System.IO.Path.Combine(locations.userPosterBannerLocation, System.IO.Path.GetFileName(filename));
                    System.IO.File.Copy(filename, destinationFile, true);
                    Properties.Settings.Default.userBannerFile = destinationFile;

                    System.Windows.Media.Imaging.BitmapImage banner = ImageGetter.GetBitmapFromImage(System.Drawing.Image.FromFile(destinationFile));

                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        BannerPreviewImage.Source = banner;
                    });
                }
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error setting user poster file: " + ex.Message);
            }
        }

        /// <summary>
        /// Shows a file dialog limited to .7z theme archives; the chosen file name is read only
        /// when OK is returned.
        /// </summary>
        private void AddThemeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Configure open file dialog box
                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
                dlg.FileName = "Theme.7z"; // Default file name
                dlg.Filter = "MoviePoster Theme Files (*.7z)|*.7z"; //Filter files by extension
                dlg.CheckFileExists = true;

                // Show open file dialog box
                System.Windows.Forms.DialogResult result = dlg.ShowDialog();
                dlg.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                if (System.Windows.Forms.DialogResult.OK == result)
                {
                    string filename = dlg.FileName;
                }

            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error setting user poster file: " + ex.Message);
            }
        }
        
        /// <summary>
        /// OverrideCursor applies to the whole application and stays in force until it is set back
        /// to null.
        /// </summary>
        private void Grid_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }
        
        /// <summary>
        /// Lets the user choose the default audio badge from the current theme's Logos\Audio
        /// folder, trying the user theme first and then the default themes. The file name without
        /// extension becomes defaultAudioFlag.
        /// </summary>
        private void SetAudioButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Configure open file dialog box
                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
                dlg.FileName = ""; // Default file name
                dlg.Filter = "Image Files (*.png, *.jpg)|*.png;*.jpg"; //Filter files by extension
                dlg.CheckFileExists = true;
                // Path is theme folder, theme name, Logos, Audio; when the user theme has no such
                // folder, the default themes folder is used instead.
                string myFolder = System.IO.Path.Combine(locations.themeLocation, Properties.Settings.Default.Theme, "Logos", "Audio");
                if (!(Directory.Exists(myFolder)))
                {
                    myFolder = System.IO.Path.Combine(locations.defaultThemesPath, Properties.Settings.Default.Theme, "Logos", "Audio");
                }
                dlg.InitialDirectory = myFolder;
                // Show open file dialog box
                System.Windows.Forms.DialogResult result = dlg.ShowDialog();

                if (System.Windows.Forms.DialogResult.OK == result)
                {
                    // The directory of the chosen file must equal myFolder exactly as a string, or
                    // the dialog is shown again; cancelling at any point returns without changing
                    // the flag.
                    while (System.IO.Path.GetDirectoryName(dlg.FileName) != myFolder)
                    {
                        System.Windows.MessageBox.Show("Please select image from the theme", "Wrong folder");
                        result = dlg.ShowDialog();
                        if (System.Windows.Forms.DialogResult.OK != result)
                        {
                            return;
                        }
                    }

                    string filename = dlg.FileName;
                    FileInfo file = new FileInfo(filename);
                    // Drops the extension, e.g. "dtshd_ma.png" becomes "dtshd_ma", which is the
                    // key getAudioFormatImage is later called with.
                    string filenameWithoutExtension = file.Name.Substring(0, file.Name.Length - file.Extension.Length);

                    Properties.Settings.Default.defaultAudioFlag = filenameWithoutExtension;
                    try
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            AudioPreviewImage.Source = ImageGetter.getAudioFormatImage(Properties.Settings.Default.defaultAudioFlag, 0);
                        });
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error setting default audio flag: " + ex.Message);
            }
        }

        /// <summary>
        /// Same theme-folder selection as the audio button, using Logos\AspectRatio, but the file
        /// name must be a number because it is stored as a double.
        /// </summary>
        private void SetAspectButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Configure open file dialog box
                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
                dlg.FileName = ""; // Default file name
                dlg.Filter = "Image Files (*.png, *.jpg)|*.png;*.jpg"; //Filter files by extension
                dlg.CheckFileExists = true;
                string myFolder = System.IO.Path.Combine(locations.themeLocation, Properties.Settings.Default.Theme, "Logos", "AspectRatio");
                if (!(Directory.Exists(myFolder)))
                {
                    myFolder = System.IO.Path.Combine(locations.defaultThemesPath, Properties.Settings.Default.Theme, "Logos", "AspectRatio");
                }
                dlg.InitialDirectory = myFolder;
                // Show open file dialog box
                System.Windows.Forms.DialogResult result = dlg.ShowDialog();

                //Process open file dialog box results
                if (System.Windows.Forms.DialogResult.OK == result)
                {
                    while (System.IO.Path.GetDirectoryName(dlg.FileName) != myFolder)
                    {
                        System.Windows.MessageBox.Show("Please select image from the theme", "Wrong folder");
                        result = dlg.ShowDialog();
                        if (System.Windows.Forms.DialogResult.OK != result)
                        {
                            return;
                        }
                    }

                    string filename = dlg.FileName;
                    FileInfo file = new FileInfo(filename);
                    string filenameWithoutExtension = file.Name.Substring(0, file.Name.Length - file.Extension.Length);
                    // "2.35.png" gives the name "2.35", parsed with the current culture's number
                    // format. A name that is not a number throws, the outer catch logs it, and the
                    // flag is left unchanged.
                    Properties.Settings.Default.defaultAspectFlag = Convert.ToDouble(filenameWithoutExtension);
                    try
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            AspectPreviewImage.Source = ImageGetter.getAspectImage(Properties.Settings.Default.defaultAspectFlag);
                        });
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error setting default aspect flag: " + ex.Message);
            }
        }

        /// <summary>
        /// Same steps as the audio button with Logos\Resolution; "1080.png" stores "1080" as
        /// defaultResolutionFlag.
        /// </summary>
        private void SetResolutionButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Configure open file dialog box
                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
                dlg.FileName = ""; // Default file name
                dlg.Filter = "Image Files (*.png, *.jpg)|*.png;*.jpg"; //Filter files by extension
                dlg.CheckFileExists = true;
                string myFolder = System.IO.Path.Combine(locations.themeLocation, Properties.Settings.Default.Theme, "Logos", "Resolution");
                if (!(Directory.Exists(myFolder)))
                {
                    myFolder = System.IO.Path.Combine(locations.defaultThemesPath, Properties.Settings.Default.Theme, "Logos", "Resolution");
                }
                dlg.InitialDirectory = myFolder;
                // Show open file dialog box
                System.Windows.Forms.DialogResult result = dlg.ShowDialog();

                //Process open file dialog box results 
                if (System.Windows.Forms.DialogResult.OK == result)
                {
                    while (System.IO.Path.GetDirectoryName(dlg.FileName) != myFolder)
                    {
                        System.Windows.MessageBox.Show("Please select image from the theme", "Wrong folder");
                        result = dlg.ShowDialog();
                        if (System.Windows.Forms.DialogResult.OK != result)
                        {
                            return;
                        }
                    }

                    string filename = dlg.FileName;
                    FileInfo file = new FileInfo(filename);
                    string filenameWithoutExtension = file.Name.Substring(0, file.Name.Length - file.Extension.Length);
                    Properties.Settings.Default.defaultResolutionFlag = filenameWithoutExtension;
                    try
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            ResolutionPreviewImage.Source = ImageGetter.getResolutionImage(Properties.Settings.Default.defaultResolutionFlag);
                        });
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                PosterController.LogWriter.WriteLine("Error setting default resolution flag: " + ex.Message);
            }
        }

        /// <summary>
        /// Resets the audio flag to the built-in key "dtshd_ma" and redraws its preview from the
        /// current theme.
        /// </summary>
        private void DefaultAudioButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.defaultAudioFlag = "dtshd_ma";
            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    AudioPreviewImage.Source = ImageGetter.getAudioFormatImage(Properties.Settings.Default.defaultAudioFlag, 0);
                });
            }
            catch { }
        }

        /// <summary>
        /// Resets the aspect flag to 2.35 and reloads the matching badge.
        /// </summary>
        private void DefaultAspectButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.defaultAspectFlag = 2.35;
            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    AspectPreviewImage.Source = ImageGetter.getAspectImage(Properties.Settings.Default.defaultAspectFlag);
                });
            }
            catch { }
        }

        /// <summary>
        /// Resets the resolution flag to "1080" and reloads the matching badge.
        /// </summary>
        private void DefaultResolutionButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.defaultResolutionFlag = "1080";
            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    ResolutionPreviewImage.Source = ImageGetter.getResolutionImage(Properties.Settings.Default.defaultResolutionFlag);
                });
            }
            catch { }
        }

        /// <summary>
        /// Only writes the selected value to the console; the fonts are stored through other means.
        /// </summary>
        private void FontChooser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Console.WriteLine(FontChooser.SelectedValue);
        }

        /// <summary>
        /// Converts the picked color to a "#RRGGBB" string and stores it in TextColorHex. Alpha is
        /// dropped, so a half-transparent red is stored as "#FF0000".
        /// </summary>
        private void fontColor_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Nullable<System.Windows.Media.Color>> e)
        {
            System.Drawing.Color slctcolor = System.Drawing.Color.FromArgb((int)fontColor.SelectedColor.Value.R, (int)fontColor.SelectedColor.Value.G, (int)fontColor.SelectedColor.Value.B);
            String hex = HexConverter(slctcolor);
            Properties.Settings.Default.TextColorHex = hex;
        }

        /// <summary>
        /// Two hex digits per channel, e.g. R=255, G=128, B=0 gives "#FF8000".
        /// </summary>
        private static String HexConverter(System.Drawing.Color c)
        {
            return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }

        /// <summary>
        /// Decimal form of the same channels, e.g. "RGB(255,128,0)".
        /// </summary>
        private static String RGBConverter(System.Drawing.Color c)
        {
            return "RGB(" + c.R.ToString() + "," + c.G.ToString() + "," + c.B.ToString() + ")";
        }

        /// <summary>
        /// Copies the default font and color into the current text settings, then shows the default
        /// color in the picker.
        /// </summary>
        private void DefaultTextStyleButton_Click(object sender, RoutedEventArgs e)
        {
            // defaults are set so that pressing button this will display default
            Properties.Settings.Default.textFont = Properties.Settings.Default.defaultTextFont;
            Properties.Settings.Default.TextColorHex = Properties.Settings.Default.defaultTextColorHex;
            setTextColorPicker(fontColor, Properties.Settings.Default.TextColorHex);
        }

        /// <summary>
        /// Sets the text Colorpicker.  If empty set to default.
        /// </summary>
        /// <param name="picker"></param>
        /// <param name="colorHex"></param>
        private void setTextColorPicker(Xceed.Wpf.Toolkit.ColorPicker picker, String colorHex)
        {
            try
            {
                // A value of three characters or fewer (including empty) or null falls back to the
                // default color. A value that ColorConverter cannot parse, such as "nothex", makes
                // the catch leave the picker unchanged.
                string theColor = Properties.Settings.Default.defaultTextColorHex;
                if (colorHex != null && colorHex.Length > 3) { theColor = colorHex; }
                System.Windows.Media.Color theActualColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(theColor);

                picker.SelectedColor = theActualColor;
            }
            catch
            {
                //do nothing
            }
        }

        /// <summary>
        /// Resets the time text font and color to the general text defaults and refreshes its
        /// picker.
        /// </summary>
        private void DefaultTimeTextStyleButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.timeTextFont = Properties.Settings.Default.defaultTextFont;
            Properties.Settings.Default.timeTextColor = Properties.Settings.Default.defaultTextColorHex;
            setTextColorPicker(timeTextFontColor, Properties.Settings.Default.timeTextColor);
        }

        /// <summary>
        /// Resets the clock font and color to the same general text defaults.
        /// </summary>
        private void DefaultClockStyleButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.timeClockFont = Properties.Settings.Default.defaultTextFont;
            Properties.Settings.Default.timeClockColor = Properties.Settings.Default.defaultTextColorHex;
            setTextColorPicker(timeClockFontColor, Properties.Settings.Default.timeClockColor);
        }

        /// <summary>
        /// Stores the clock color as "#RRGGBB" using HexConverter; alpha is not kept.
        /// </summary>
        private void timeClockFontColor_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Nullable<System.Windows.Media.Color>> e)
        {
            System.Drawing.Color slctcolor = System.Drawing.Color.FromArgb((int)timeClockFontColor.SelectedColor.Value.R, (int)timeClockFontColor.SelectedColor.Value.G, (int)timeClockFontColor.SelectedColor.Value.B);
            String hex = HexConverter(slctcolor);
            Properties.Settings.Default.timeClockColor = hex;
        }

        /// <summary>
        /// Stores the time text color in the same "#RRGGBB" form.
        /// </summary>
        private void timeTextFontColor_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Nullable<System.Windows.Media.Color>> e)
        {
            System.Drawing.Color slctcolor = System.Drawing.Color.FromArgb((int)timeTextFontColor.SelectedColor.Value.R, (int)timeTextFontColor.SelectedColor.Value.G, (int)timeTextFontColor.SelectedColor.Value.B);
            String hex = HexConverter(slctcolor);
            Properties.Settings.Default.timeTextColor = hex;
        }

        /// <summary>
        /// Uses the WScript.Shell COM object through dynamic calls to write MoviePoster.lnk into
        /// the user's Startup folder, replacing any file of that name. The shortcut targets
        /// MoviePoster.exe in the running assembly's folder and starts there.
        /// </summary>
        public void CreateStartupFolderShortcut()
        {
            // Create shortcut at launch folder
            // Reference required COMObjects C:\Windows\syswow64\ # regsvr32 IWshRuntimeLibrary.dll
            dynamic wsh = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            dynamic shortcut;

            string startUpFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Startup);

            // Create Shortcut in Startup folder
            shortcut = wsh.CreateShortcut(startUpFolderPath + "\\" + "MoviePoster" + ".lnk");
            // The target and working directory both come from this assembly's location, so moving
            // the program folder leaves an existing shortcut pointing at the old path.
            shortcut.TargetPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "MoviePoster.exe");
            shortcut.WorkingDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            shortcut.Description = "Launch MoviePoster";
            shortcut.Save();
        }

        /// <summary>
        /// Resolves a .lnk file's target path through the Shell.Application COM object. Returns an
        /// empty string when the folder cannot find the item.
        /// </summary>
        public string GetShortcutTargetFile(string shortcutFilename)
        {
            string pathOnly = System.IO.Path.GetDirectoryName(shortcutFilename);
            string filenameOnly = System.IO.Path.GetFileName(shortcutFilename);

            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application"));
            dynamic folder = shell.NameSpace(pathOnly);
            dynamic folderItem = folder.ParseName(filenameOnly);
            // An empty result never ends with a non-empty exe name, so
            // DeleteStartupFolderShortcuts keeps such shortcuts.
            if (folderItem != null)
            {
                dynamic link = folderItem.GetLink;
                return link.Path;
            }

            return string.Empty;
        }

        /// <summary>
        /// Checks every .lnk in the Startup folder, not only MoviePoster.lnk. Each one whose target
        /// ends in the given name, ignoring case, is deleted, so a target ending in
        /// "moviePoster.EXE" matches too.
        /// </summary>
        public void DeleteStartupFolderShortcuts(string targetExeName)
        {
            string startupFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Startup);

            // helper class
            var directoryInfo = new System.IO.DirectoryInfo(startupFolderPath);

            var files = directoryInfo.GetFiles("*.lnk");
            foreach (System.IO.FileInfo fileInfo in files)
            {
                string shortcutTarget = GetShortcutTargetFile(fileInfo.FullName);
                if (shortcutTarget.EndsWith(targetExeName, StringComparison.InvariantCultureIgnoreCase))
                    System.IO.File.Delete(fileInfo.FullName);
            }
        }

        /// <summary>
        /// Returns one more than the largest group id, e.g. groups 0 and 2 give 3, and an empty
        /// list gives 1.
        /// </summary>
        private int getNextDisplayGroupID()
        {
            int highest = 0;
            foreach (displayGroupConfig aConfig in displaygroups)
            {
                if (aConfig.displaygroupid >= highest)
                {
                    highest = aConfig.displaygroupid;
                }
            }

            return highest + 1;
        }

        /// <summary>
        /// Appends a group with the next id and a default name such as "DisplayGroup-3", then
        /// rebuilds the list box so every item's Tag points at the current list entries. The new
        /// group is saved only by SaveButton_Click.
        /// </summary>
        private void addDisplayGroupButton_Click(object sender, RoutedEventArgs e)
        {
            displayGroupConfig config = new displayGroupConfig();
            config.displaygroupid = getNextDisplayGroupID();
            config.friendlyname = "DisplayGroup-" + config.displaygroupid;

            displaygroups.Add(config);

            DisplayGroupsListBox.Items.Clear();
            foreach (displayGroupConfig Iconfig in displaygroups)
            {
                ListBoxItem item = new ListBoxItem();
                item.Tag = Iconfig;
                item.Content = Iconfig.friendlyname;
                DisplayGroupsListBox.Items.Add(item);
            }

            
        }

        /// <summary>
        /// Refuses to delete a group that any display still uses or the last remaining group,
        /// explaining why in a message box. Otherwise it removes the group from displaygroups and
        /// the list and selects the first item.
        /// </summary>
        private void deleteDisplayGroupButton_Click(object sender, RoutedEventArgs e)
        {
            if (DisplayGroupsListBox.SelectedItem == null)
            {
                return;
            }

            // check no displays use this group before deleting

            bool nomatch = false;
            // The flag named nomatch is set to true when a display does reference the selected
            // group.
            foreach (displayConfig conf in displays)
            {
                // Display configs hold the group id as a string, so group 2 matches a display
                // whose displaygroupid is "2".
                if (conf.displaygroupid == ((displayGroupConfig)((ListBoxItem)DisplayGroupsListBox.SelectedItem).Tag).displaygroupid.ToString())  // Compare displaygroupid values if match clear select and continue
                {
                    nomatch = true;
                }

            }
            if (nomatch == true)
            {
                System.Windows.MessageBox.Show("Unable to remove DisplayGroup: " + ((displayGroupConfig)((ListBoxItem)DisplayGroupsListBox.SelectedItem).Tag).friendlyname + ". This DisplayGroup contains assigned displays. Please remove all displays from this DisplayGroup.");  // error message
            }

            else if (DisplayGroupsListBox.Items.Count <= 1)
            {
                System.Windows.MessageBox.Show("Unable to remove DisplayGroup: " + ((displayGroupConfig)((ListBoxItem)DisplayGroupsListBox.SelectedItem).Tag).friendlyname + ". There must be at least one DisplayGroup.");  // error message
            }
            
            else
            {
                // The Tag object is the same instance as in displaygroups, so Remove finds it by
                // reference.
                displaygroups.Remove((displayGroupConfig)((ListBoxItem)DisplayGroupsListBox.SelectedItem).Tag); // Remove Display group from displaygroups AND...
                DisplayGroupsListBox.Items.Remove(DisplayGroupsListBox.SelectedItem); // Remove Selected Item from List (listbox)
                if (DisplayGroupsListBox.Items.Count > 0)
                {
                    DisplayGroupsListBox.SelectedIndex = 0;  // Select first item in list
                }
            }

        }

        

        /// <summary>
        /// Shows the selected group's id and name and lists the displays in displays that belong to
        /// it.
        /// </summary>
        private void DisplayGroupsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (DisplayGroupsListBox.SelectedItem != null)
            {
                try
                {
                    displayGroupConfig tempdisp = (displayGroupConfig)((ListBoxItem)DisplayGroupsListBox.SelectedItem).Tag;
                    DisplayGroupIDLabel.Content = tempdisp.displaygroupid;
                    textboxDisplayGroupName.Text = tempdisp.friendlyname;

                    DisplayGroupMembersListBox.Items.Clear();

                    // Membership is read from the displays field, so a display added, changed or
                    // removed in this session is reflected before saving.
                    foreach (displayConfig conf in displays)
                    {
                        

                        if (conf.displaygroupid == tempdisp.displaygroupid.ToString())  // Compare displaygroupid values if match clear select and continue
                        {
                            
                            ListBoxItem item = new ListBoxItem();
                            // A display without a name is listed as "DisplayID-" plus its id,
                            // giving a line such as "ID:4 | DisplayID-4 | Function: " followed by
                            // its function.
                            string dispname = ((conf.friendlyname == null) || (conf.friendlyname.Length == 0)) ? "DisplayID-" + conf.displayid : conf.friendlyname;
                            item.Content = "ID:" + conf.displayid + " | " + dispname + " | Function: " + (conf.function);
                            DisplayGroupMembersListBox.Items.Add(item);  // Add matches to a listbox in Display Group Members Frame

                        }

                    }
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("Darn it.... " + ex.Message);
                }

            }
        }



        /// <summary>
        /// Copies the edited name into both the group object held in the Tag, which is the entry
        /// that gets saved, and the visible list item. With no group selected the text is ignored.
        /// </summary>
        private void textboxName_LostFocus(object sender, RoutedEventArgs e)
        {
            if (DisplayGroupsListBox.SelectedItem == null)
            {
                return;
            }
            ((displayGroupConfig)((ListBoxItem)DisplayGroupsListBox.SelectedItem).Tag).friendlyname = textboxDisplayGroupName.Text;
            ((ListBoxItem)DisplayGroupsListBox.SelectedItem).Content = textboxDisplayGroupName.Text;
        }

        /// <summary>
        /// The reboot frequency is read from the combo only in saveAutoReboot, so selecting an item
        /// stores nothing yet.
        /// </summary>
        private void rebootFrequencyCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
