/*
 * Builds an editor for a media player plugin's settings. Each entry in settingsList becomes a row
 * holding a label and an input control chosen by its datatype, and the control's Tag holds the
 * setting object. Change handlers write the new value back into that setting and into every list
 * entry with the same name, then raise configurationChanged. Button-type settings run a plugin
 * command on a worker thread and report back through the dispatcher. The test button starts a
 * plugin connection test whose result arrives through a one-shot event subscription.
 */
namespace MoviePoster
{
    ///<summary>
    /// Interaction logic for PluginConfigTab.xaml
    ///</summary>

    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Threading;
    using MediaPlayerInterface;
    using System.Windows.Threading;

    public partial class PluginConfigTab : UserControl
    {
        /// <summary>
        /// Handlers mutate this same object in place, and getConfig hands it back, so callers see
        /// edits without any copy step.
        /// </summary>
        public MediaPlayerSettings settings;
        /// <summary>
        /// Stays false until every row is built; the change and command handlers do nothing while
        /// it is false.
        /// </summary>
        private bool isInitialized;
        
        ///<summary>
        /// Occurs when configurationChanged.
        ///</summary>
        public event EventHandler configurationChanged;

        ///<summary>
        /// Raises the configurationChanged event.
        ///</summary>
        protected virtual void OnConfigurationChanged(EventArgs e)
        {
            // The change handlers below invoke the event directly, inside their own try blocks,
            // rather than going through this method.
            if (this.configurationChanged != null)
                configurationChanged(this, e);
        }

        /// <summary>
        /// Builds no rows and leaves settings null, so getConfig returns null for an instance made
        /// this way.
        /// </summary>
        public PluginConfigTab()
        {
            InitializeComponent();
        }

        public PluginConfigTab(MediaPlayerSettings pluginSettings)
        {
            InitializeComponent();
            isInitialized = false;
            settings = pluginSettings;
            foreach (var setting in settings.settingsList)
            {
                //main setting label
                Label settingLabel = new Label();
                settingLabel.Content = setting.settingName;

                //main setting data control
                Control settingData = new Control();
                settingData.Width = 200;
                switch (setting.datatype)
                {
                    // A masked value is edited in a PasswordBox, so its text is not shown.
                    case "maskedstring":
                        settingData = new PasswordBox();
                        ((PasswordBox)settingData).Password = setting.settingData;
                        ((PasswordBox)settingData).Width = 250;
                        ((PasswordBox)settingData).Height = 25;
                        ((PasswordBox)settingData).ToolTip = setting.settingDescription;
                        settingData.Tag = setting;
                        //handlers
                        ((PasswordBox)settingData).PasswordChanged += PluginConfigTab_PasswordChanged;
                        break;
                    case "string":
                        settingData = new TextBox();
                        ((TextBox)settingData).Text = setting.settingData;
                        ((TextBox)settingData).Width = 250;
                        ((TextBox)settingData).Height = 25;
                        ((TextBox)settingData).ToolTip = setting.settingDescription;
                        settingData.Tag = setting;
                        //handlers
                        ((TextBox)settingData).TextChanged += PluginConfigTab_TextChanged;
                        break;
                    // An int setting gets the same TextBox as a string, and its text is stored
                    // exactly as typed.
                    case "int":
                        settingData = new TextBox();
                        ((TextBox)settingData).Text = setting.settingData;
                        ((TextBox)settingData).Width = 250;
                        ((TextBox)settingData).Height = 25;
                        ((TextBox)settingData).ToolTip = setting.settingDescription;
                        settingData.Tag = setting;
                        //handlers
                        ((TextBox)settingData).TextChanged += PluginConfigTab_TextChanged;
                        break;
                    // The check box is ticked only when the stored text is "true" in any letter
                    // case; every other value leaves it unticked.
                    case "bool":
                        settingData = new CheckBox();
                        ((CheckBox)settingData).IsChecked = (setting.settingData.ToLower() == "true") ? true : false;
                        ((CheckBox)settingData).ToolTip = setting.settingDescription;
                        settingData.Tag = setting;
                        //handlers
                        ((CheckBox)settingData).Unchecked += PluginConfigTab_CheckedChanged;
                        ((CheckBox)settingData).Checked += PluginConfigTab_CheckedChanged;
                        break;
                    // The options are added as plain items, so SelectedValue picks the item equal
                    // to the stored text.
                    case "combo":
                        settingData = new ComboBox();
                        foreach (var item in setting.settingOptions)
                            ((ComboBox)settingData).Items.Add(item);
                        ((ComboBox)settingData).Width = 250;
                        ((ComboBox)settingData).Height = 25;
                        ((ComboBox)settingData).SelectedValue = setting.settingData;
                        ((ComboBox)settingData).ToolTip = setting.settingDescription;
                        settingData.Tag = setting;
                        //handlers
                        ((ComboBox)settingData).SelectionChanged += PluginConfigTab_SelectionChanged;
                        break;
                    // For a button, settingData serves both as the caption and as the command
                    // string sent to the plugin.
                    case "button":
                        settingData = new Button();
                        ((Button)settingData).Content = setting.settingData;
                        ((Button)settingData).Width = 250;
                        ((Button)settingData).Height = 25;
                        ((Button)settingData).ToolTip = setting.settingDescription;
                        settingData.Tag = setting;
                        //handlers
                        ((Button)settingData).Click += PluginConfigTab_ButtonClicked;
                        break;
                    default:
                        break;
                }

                //put in panel
                StackPanel mainPanel = new StackPanel();
                mainPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                settingLabel.Width = 120;
                settingLabel.HorizontalAlignment = HorizontalAlignment.Left;

                mainPanel.Children.Add(settingLabel);
                mainPanel.Children.Add(settingData);
                // Every row is 30 high, takes the panel's width and has a 120-wide label, so the
                // rows line up in columns.
                mainPanel.Width = settingsPanel.Width;
                mainPanel.Height = 30; ;

                settingsPanel.Children.Add(mainPanel);
                settingsPanel.CanVerticallyScroll = true;
            }
            // Only from this point does user input start writing back to the settings.
            isInitialized = true;
        }

        #region ButtonClicked

        void PluginConfigTab_ButtonClicked(object sender, RoutedEventArgs e)
        {
            // The command text is read here on the UI thread, before the worker thread starts.
            var command = ((MediaPlayerSetting)((Button)sender).Tag).settingData;
            // A separate thread keeps a slow plugin command from freezing the window; all control
            // changes go back through the dispatcher.
            Thread commandThread = new Thread(() => executeCommand(sender, command));
            commandThread.Start();
        }

        void executeCommand(object sender, string command)
        {
            if (isInitialized == true)
            {
                try
                {
                    // This queues the button disable, so it may run slightly after the plugin call
                    // has begun.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ((Button)sender).IsEnabled = false;
                        ((Button)sender).Content = "Please Wait......";
                    }));
                    string[] args = {};
                    // This call blocks the worker thread until the plugin returns its result text.
                    var ret = settings.plugin.executeCommand(command, args);

                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The inner try only guards the result check and message box, so the
                        // button is re-enabled and its caption restored even if showing the result
                        // fails.
                        try
                        {
                            if (ret.Length > 0)
                            {
                                // Passing the owning window makes the message box that window's
                                // child.
                                MessageBox.Show(Window.GetWindow(this), ret);
                            }
                        }
                        catch
                        {
                        }
                        ((Button)sender).Content = ((MediaPlayerSetting)((Button)sender).Tag).settingData;
                        ((Button)sender).IsEnabled = true;
                        ((Button)sender).Content = ((MediaPlayerSetting)((Button)sender).Tag).settingData;
                    }));
                }
                catch (Exception ex)
                {
                    // The exception is kept in a local so that the queued lambda can read its
                    // message later.
                    var errmsg = ex;
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ((Button)sender).IsEnabled = true;
                        ((Button)sender).Content = ((MediaPlayerSetting)((Button)sender).Tag).settingData;
                        MessageBox.Show("Error: " + errmsg.Message);
                    }));
                }
            }
        }

        #endregion

        void PluginConfigTab_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (isInitialized == true)
            {
                try
                {
                    ((MediaPlayerSetting)((PasswordBox)sender).Tag).settingData = ((PasswordBox)sender).Password;
                    // The Tag object is itself an entry of settingsList, so this loop also copies
                    // the value to any other entry with the same name.
                    foreach (var tmpSetting in settings.settingsList)
                    {
                        if (tmpSetting.settingName == ((MediaPlayerSetting)((PasswordBox)sender).Tag).settingName)
                        {
                            tmpSetting.settingData = ((MediaPlayerSetting)((PasswordBox)sender).Tag).settingData;
                        }
                    }
                    // This is raised after every change, and any exception is swallowed by the
                    // empty catch.
                    configurationChanged(this, new EventArgs());
                }
                catch
                {
                }
            }
        }

        void PluginConfigTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (isInitialized == true)
                {
                    ((MediaPlayerSetting)((ComboBox)sender).Tag).settingData = (string)((ComboBox)sender).SelectedValue;
                    foreach (var tmpSetting in settings.settingsList)
                    {
                        if (tmpSetting.settingName == ((MediaPlayerSetting)((ComboBox)sender).Tag).settingName)
                        {
                            tmpSetting.settingData = ((MediaPlayerSetting)((ComboBox)sender).Tag).settingData;
                        }
                    }
                    configurationChanged(this, new EventArgs());
                }
            }
            catch
            {
            }
        }
        void PluginConfigTab_CheckedChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isInitialized == true)
                {
                    ((MediaPlayerSetting)((CheckBox)sender).Tag).settingData = ((CheckBox)sender).IsChecked.ToString();
                    foreach (var tmpSetting in settings.settingsList)
                    {
                        if (tmpSetting.settingName == ((MediaPlayerSetting)((CheckBox)sender).Tag).settingName)
                        {
                            tmpSetting.settingData = ((MediaPlayerSetting)((CheckBox)sender).Tag).settingData;
                        }
                    }
                    configurationChanged(this, new EventArgs());
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// This fires on each keystroke, so configurationChanged is raised once per edit rather
        /// than once per field.
        /// </summary>
        void PluginConfigTab_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (isInitialized == true)
            {
                try
                {
                    ((MediaPlayerSetting)((TextBox)sender).Tag).settingData = ((TextBox)sender).Text;
                    foreach (var tmpSetting in settings.settingsList)
                    {
                        if (tmpSetting.settingName == ((MediaPlayerSetting)((TextBox)sender).Tag).settingName)
                        {
                            tmpSetting.settingData = ((MediaPlayerSetting)((TextBox)sender).Tag).settingData;
                        }
                    }
                    configurationChanged(this, new EventArgs());
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Raises configurationChanged only; it stores no value in any setting.
        /// </summary>
        void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (isInitialized == true)
                {
                    configurationChanged(this, new EventArgs());
                }
            }
            catch
            {
            }
        }

        public MediaPlayerSettings getConfig()
        {
            return (settings);
        }

        private void testButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                testButton.IsEnabled = false;
                testButton.Content = "Connection Test in Progress......";
                // The handler is attached before testConnection is called, so a result raised
                // during the call is not missed; the handler removes itself afterwards.
                settings.plugin.testMediaPlayerConnectionStatusChanged += new EventHandler(plugin_testMediaPlayerConnectionStatusChanged);
                settings.plugin.testConnection(settings);
            }
            catch (Exception ex)
            {
                testButton.IsEnabled = true;
                testButton.Content = "Test Connection";
                MessageBox.Show("Conection Test Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Updates the button and shows the result directly, without going through the dispatcher.
        /// </summary>
        void plugin_testMediaPlayerConnectionStatusChanged(object sender, EventArgs e)
        {
            // The event args are cast to connectionStatusEventArgs to read the outcome and the
            // host description included in both messages.
            var isConnected = ((connectionStatusEventArgs)e).isConnected;
            var connectedHostProperties = ((connectionStatusEventArgs)e).connectedHostProperties;
            testButton.IsEnabled = true;
            testButton.Content = "Test Connection";
            if (isConnected)
            {
                MessageBox.Show("Sucess! " + connectedHostProperties);
            }
            else
            {
                MessageBox.Show("Connection Failed! " + connectedHostProperties + System.Environment.NewLine + "Please verify your settings."); 
            }
            // Detaching keeps each click down to one subscription, so a later test shows a single
            // message box.
            settings.plugin.testMediaPlayerConnectionStatusChanged -= plugin_testMediaPlayerConnectionStatusChanged;
        }
    }
}
