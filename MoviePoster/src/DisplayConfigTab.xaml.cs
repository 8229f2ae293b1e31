/*
 * Edits one display's settings in place. The constructor copies a displayConfig into the controls,
 * fills the display-group, DirectSound device and monitor lists, and only then sets isInitialized.
 * After that, each control handler writes its value into that same displayConfig object and raises
 * configurationChanged, so the holder of the object sees the edit at once and is told to react.
 * The delete button only raises removeDisplay for the owner to act on. The cast buttons find the
 * live view with this display's id through the PosterController and start or stop casting on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Timers;

using System.Xml.Serialization;
using Microsoft.DirectX.DirectSound;

namespace MoviePoster
{
    /// <summary>
    /// Interaction logic for DisplayConfigTab.xaml
    /// </summary>
    public partial class DisplayConfigTab : UserControl
    {
        /// <summary>
        /// DirectSound device descriptions in enumeration order. An entry's index is the Tag of its
        /// combo item and ends up in configuration.audiodevice.
        /// </summary>
        List<string> audioDevices;
        /// <summary>
        /// Stays false while the audio list is filled. Otherwise the first programmatic selection
        /// of item 0 would overwrite configuration.audiodevicename before the loop compares the
        /// saved name against the items.
        /// </summary>
        bool audiodevicesinitialized = false;
             
        /// <summary>
        /// The caller's object, edited in place and handed back by getConfig as the same reference.
        /// </summary>
        public displayConfig configuration;
        /// <summary>
        /// False until the constructor has set every control. Handlers check it so the
        /// constructor's own assignments neither write back nor raise configurationChanged. The
        /// layout and function handlers still write the value before they check it.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// The caller's list, kept by reference. DisplayGroupCombo_DropDownOpened rebuilds the
        /// items from it each time, so groups added after construction still appear.
        /// </summary>
        private List<displayGroupConfig> displayGroups;
        /// <summary>
        /// Builds only the XAML. configuration, controller and the lists stay unset, and
        /// isInitialized stays false.
        /// </summary>
        public DisplayConfigTab()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wraps a DeviceInformation so that ToString gives its Description. soundCardTest reads
        /// only info.Description.
        /// </summary>
        struct myDeviceDescription
        {
            public DeviceInformation info;

            public override string ToString()
            {
                return info.Description;
            }

            public myDeviceDescription(DeviceInformation di)
            {
                info = di;
            }
        }

        /// <summary>
        /// Used only by the cast buttons, to reach the live views.
        /// </summary>
        private PosterController controller;
        private DevicesCollection myDevices;

        /// <summary>
        /// Controls are set while isInitialized is false, so their change handlers do not fire
        /// configurationChanged. isInitialized is switched on only after all lists and selections
        /// are in place.
        /// </summary>
        public DisplayConfigTab(displayConfig config, List<displayGroupConfig> DisplayGroups, PosterController Controller) {
            InitializeComponent();

            this.isInitialized = false;
            this.configuration = config;

            this.controller = Controller;

            //Find the IP Address of the system for WebView URLs
            IPAddress[] localIP = Dns.GetHostAddresses(Dns.GetHostName());

            string localip = Dns.GetHostName();

            if (localIP.Count() > 0) {
                foreach (IPAddress addr in localIP) {
                    if (addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) {
                        localip = addr.ToString();
                    }
                }
            }

            displayURL.NavigateUri = new Uri("http://" + localip + ":" + Properties.Settings.Default.remotePort + "/webview.html?displayid(" + config.displayid + ")");
            hyperlinkText.Text = "http://" + localip + ":" + Properties.Settings.Default.remotePort + "/webview.html?displayid(" + config.displayid + ")";

            this.widthTextBox.Text = this.configuration.width.ToString();
            this.HeightTextBox.Text = this.configuration.height.ToString();
            // The rotation is matched as a string. If no item's value equals it, the combo is left
            // without a selection.
            this.RotationComboBox.SelectedValue = this.configuration.rotation.ToString();
            this.startMaximizedCheckBox.IsChecked = this.configuration.startmaximized; ;
            
            this.showTrailersCheckBox.IsChecked = this.configuration.showtrailers;
            this.showTriviaCheckBox.IsChecked = this.configuration.showtrivia;
            this.showShowtimesCheckBox.IsChecked = this.configuration.showshowtimes;

            this.showMotionPostersCheckBox.IsChecked = this.configuration.showmotionposters;
            
            // Any exception here leaves both cast controls at their XAML defaults.
            try {
                this.autoStartCastCheckBox.IsChecked = this.configuration.autostartcast;
                this.targetChromeCastTextrBox.Text = this.configuration.castdevicename;
            } catch { }

            // A missing or empty name becomes "DisplayID-" plus the id. It is written into the
            // config itself, so it is kept when the config is saved, though no event is raised.
            if (configuration.friendlyname == null || configuration.friendlyname.Length == 0) {
                configuration.friendlyname = "DisplayID-" + configuration.displayid;
            }

            this.friendlynametextbox.Text = configuration.friendlyname;

            // A function value outside these three leaves the combo unselected and the config
            // unchanged.
            switch (this.configuration.function) {
                
                case displayFunction.primary:
                    FunctionComboBox.SelectedValue = "Primary";
                    break;
                case displayFunction.auxilary:
                    this.FunctionComboBox.SelectedValue = "Auxiliary";
                    break;
                 case(displayFunction.info):
                     this.FunctionComboBox.SelectedValue = "Info";
                     break;

            }

            
            // Each item's Tag holds its displayGroupConfig, so a selection maps back to the
            // group's id.
            DisplayGroupCombo.Items.Clear();
            this.displayGroups = DisplayGroups;

            foreach (displayGroupConfig displaygroup in this.displayGroups) {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = displaygroup.friendlyname;
                item.Tag = displaygroup;
                this.DisplayGroupCombo.Items.Add(item);
            }

            // Ids are compared as strings. If the saved id matches no group (say "2" when the
            // groups have ids 0 and 1), the first item is selected and the id is reset to "0",
            // whatever the first group's own id is.
            if (!string.IsNullOrEmpty(this.configuration.displaygroupid)) {

                foreach (ComboBoxItem item in DisplayGroupCombo.Items) {
                    //check the tag - is it the display group I'm looking for?
                    if (((displayGroupConfig)item.Tag).displaygroupid.ToString() == this.configuration.displaygroupid) {
                        DisplayGroupCombo.SelectedItem = item;             
                    }
                }
                if (DisplayGroupCombo.SelectedIndex < 0) {
                    DisplayGroupCombo.SelectedIndex = 0;
                    this.configuration.displaygroupid = "0";
                }
            }
            else {
                DisplayGroupCombo.SelectedIndex = 0;
                this.configuration.displaygroupid = "0";
            }   
            

            // Local layouts enable audio, monitor and start-maximized, and hide the web link and
            // web settings. The two WebView layouts do the reverse. Any other layout value shows
            // as "Portrait".
            switch (this.configuration.layout) {
                case displayLayout.landscape:
                    this.LayoutComboBox.SelectedValue = "Landscape";
                    this.AudioDeviceCombo.IsEnabled = true;
                    this.MonitorIDcomboBox.IsEnabled = true;
                    this.startMaximizedCheckBox.IsEnabled = true;
                    hyperlinkText.Visibility = System.Windows.Visibility.Hidden;
                    webviewSettingsGrid.Visibility = System.Windows.Visibility.Hidden;
                    break;
                case displayLayout.portrait:
                    this.LayoutComboBox.SelectedValue = "Portrait";
                    this.AudioDeviceCombo.IsEnabled = true;
                    this.MonitorIDcomboBox.IsEnabled = true;
                    this.startMaximizedCheckBox.IsEnabled = true;
                    hyperlinkText.Visibility = System.Windows.Visibility.Hidden;
                    webviewSettingsGrid.Visibility = System.Windows.Visibility.Hidden;
                    break;
                case displayLayout.portraitvlc:
                    this.LayoutComboBox.SelectedValue = "Portrait (VLC)";
                    this.AudioDeviceCombo.IsEnabled = true;
                    this.MonitorIDcomboBox.IsEnabled = true;
                    this.startMaximizedCheckBox.IsEnabled = true;
                    hyperlinkText.Visibility = System.Windows.Visibility.Hidden;
                    webviewSettingsGrid.Visibility = System.Windows.Visibility.Hidden;
                    break;
                case displayLayout.weblandscape:
                    this.LayoutComboBox.SelectedValue = "Landscape (WebView)";
                    this.AudioDeviceCombo.IsEnabled = false;
                    this.MonitorIDcomboBox.IsEnabled = false;
                    this.startMaximizedCheckBox.IsEnabled = false;
                    hyperlinkText.Visibility = System.Windows.Visibility.Visible;
                    webviewSettingsGrid.Visibility = System.Windows.Visibility.Visible;
                    break;
                case displayLayout.webportrait:
                    this.LayoutComboBox.SelectedValue = "Portrait (WebView)";
                    this.AudioDeviceCombo.IsEnabled = false;
                    this.MonitorIDcomboBox.IsEnabled = false;
                    this.startMaximizedCheckBox.IsEnabled = false;
                    hyperlinkText.Visibility = System.Windows.Visibility.Visible;
                    webviewSettingsGrid.Visibility = System.Windows.Visibility.Visible;
                    break;
                 default:
                    this.LayoutComboBox.SelectedValue = "Portrait";
                    this.AudioDeviceCombo.IsEnabled = true;
                    this.MonitorIDcomboBox.IsEnabled = true;
                    this.startMaximizedCheckBox.IsEnabled = true;
                    hyperlinkText.Visibility = System.Windows.Visibility.Hidden;
                    webviewSettingsGrid.Visibility = System.Windows.Visibility.Hidden;
                    break;
            }
            //Fill sound devices
            this.audioDevices = soundCardTest();
            // The list is rebuilt from soundCardTest's result. An empty result leaves the combo
            // empty and skips both selection steps below.
            this.AudioDeviceCombo.Items.Clear();
            // Tag is the device's index in audioDevices, which the selection handler stores as
            // configuration.audiodevice.
            for (int i = 0; i < this.audioDevices.Count; i++) {
                ListBoxItem newitem = new ListBoxItem();
                newitem.Tag = i;
                newitem.Content = this.audioDevices[i];
                this.AudioDeviceCombo.Items.Add(newitem);
            }

            if (this.AudioDeviceCombo.Items.Count > 0) {
                this.AudioDeviceCombo.SelectedIndex = 0;
            }

            // Each miss re-selects item 0, and a match selects that item and stops. With [A, B, C]
            // and saved "B": i=0 misses and selects A, then i=1 selects B. An unknown saved name
            // ends on A.
            for (int i = 0; i < this.AudioDeviceCombo.Items.Count; ++i) {
                if ((string)((ListBoxItem)this.AudioDeviceCombo.Items[i]).Content == this.configuration.audiodevicename) {
                    this.AudioDeviceCombo.SelectedItem = this.AudioDeviceCombo.Items[i];
                    break;
                }
                else {
                    if (this.AudioDeviceCombo.Items.Count > 0) {
                        this.AudioDeviceCombo.SelectedIndex = 0;
                    }
                }
            }
            // Set only after the saved device is selected, so from here on selection changes
            // record the device name.
            this.audiodevicesinitialized = true;
            // Tag is the index in Screen.AllScreens, which becomes configuration.monitorid. If
            // monitorid matches no screen, nothing is selected.
            System.Windows.Forms.Screen[] screens = System.Windows.Forms.Screen.AllScreens;
            for (int i = 0; i < screens.Length; i++) {
                string device = screens[i].DeviceName;

                ListBoxItem newitem = new ListBoxItem();
                newitem.Tag = i;
                newitem.Content = device;
                this.MonitorIDcomboBox.Items.Add(newitem);
                
                if (config.monitorid == i) {
                    this.MonitorIDcomboBox.SelectedItem = newitem;
                }
            }
            // From here on every handler writes back and raises configurationChanged.
            this.isInitialized = true;

            //If no sound device is set, select the first sound device in the list.
            try {
                // A name that is null or shorter than 3 characters counts as unset. The first
                // device's index 0 and name are written into the config without raising an event.
                if (configuration.audiodevicename == null || configuration.audiodevicename.Length < 3) {
                    if (AudioDeviceCombo.Items.Count > 0) {
                        configuration.audiodevice = 0;
                        configuration.audiodevicename = (string)((System.Windows.Controls.ListBoxItem)AudioDeviceCombo.Items[0]).Content;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Enumerates DirectSound output devices and logs each one. On any exception it logs the
        /// message and returns what it has collected so far, which may be an empty list.
        /// </summary>
        private List<string> soundCardTest()
        {
            List<string> devices = new List<string>();

            try
            {
                myDevices = new DevicesCollection();
                
                foreach(DeviceInformation device in myDevices)
                {
                    myDeviceDescription info = new myDeviceDescription(device);
                    devices.Add(info.info.Description);
                    PosterController.LogWriter.WriteLine("Found DirectSound Device: " + info.info.Description);
                }
            }
            catch(Exception ex)
            {
                PosterController.LogWriter.WriteLine("error getting directsound devices"+ex.Message);
            }
            return devices;
        }
             
        /// <summary>
        /// Backing delegates for the two custom events below.
        /// </summary>
        private EventHandler configurationChangedEvent;
        private EventHandler removedisplayEvent;
        

        /// <summary>
        /// Raises removeDisplay only. Removing the tab and the display is left to the subscribers.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.OnRemoveDisplay(e);
        }

        /// <summary>
        /// Convert.ToInt32 throws on a non-numeric value. The exception is swallowed and the
        /// rotation stays as it was.
        /// </summary>
        private void ComboBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.isInitialized) {
                    this.configuration.rotation = Convert.ToInt32(this.RotationComboBox.SelectedValue);
                    configurationChangedEvent(this, new EventArgs());
                }
            }
            catch { }
        }

        /// <summary>
        /// The device name is stored as soon as the list is filled. The index (the item's Tag) and
        /// the event wait for isInitialized.
        /// </summary>
        private void AudioDeviceCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try{
                if(this.audiodevicesinitialized)
                {
                    this.configuration.audiodevicename = (string)((ListBoxItem)((ComboBox)sender).SelectedItem).Content;
                    if(isInitialized)
                    {
                        this.configuration.audiodevice = (int)((ListBoxItem)((ComboBox)sender).SelectedItem).Tag;
                        this.configurationChangedEvent(this, new EventArgs());
                    }
                }
            }
            catch{}
        }

        /// <summary>
        /// Maps the shown text to a displayLayout and sets which controls apply. The layout is
        /// written before the isInitialized check, so a selection made in the constructor also
        /// lands in the config. Text not listed here leaves the layout unchanged. Rotation stays
        /// enabled for every layout.
        /// </summary>
        private void LayoutComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try {
                string selectedlayout = (string)this.LayoutComboBox.SelectedValue;

                switch (selectedlayout) {

                    case "Portrait":
                        this.RotationComboBox.IsEnabled = true;
                        this.AudioDeviceCombo.IsEnabled = true;
                        this.MonitorIDcomboBox.IsEnabled = true;
                        this.startMaximizedCheckBox.IsEnabled = true;
                        this.configuration.layout = displayLayout.portrait;
                        webviewSettingsGrid.Visibility = System.Windows.Visibility.Hidden;
                        break;
                    case "Portrait (VLC)":
                        this.RotationComboBox.IsEnabled = true;
                        this.AudioDeviceCombo.IsEnabled = true;
                        this.MonitorIDcomboBox.IsEnabled = true;
                        this.startMaximizedCheckBox.IsEnabled = true;
                        this.configuration.layout = displayLayout.portraitvlc;
                        webviewSettingsGrid.Visibility = System.Windows.Visibility.Hidden;
                        break;
                    case "Landscape":
                        this.RotationComboBox.IsEnabled = true;
                        this.AudioDeviceCombo.IsEnabled = true;
                        this.MonitorIDcomboBox.IsEnabled = true;
                        this.startMaximizedCheckBox.IsEnabled = true;
                        this.configuration.layout = displayLayout.landscape;
                        webviewSettingsGrid.Visibility = System.Windows.Visibility.Hidden;
                        break;
                    case "Portrait (WebView)":
                        this.RotationComboBox.IsEnabled = true;
                        this.AudioDeviceCombo.IsEnabled = false;
                        this.MonitorIDcomboBox.IsEnabled = false;
                        this.startMaximizedCheckBox.IsEnabled = false;
                        this.configuration.layout = displayLayout.webportrait;
                        webviewSettingsGrid.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case "Landscape (WebView)":
                        this.RotationComboBox.IsEnabled = true;
                        this.AudioDeviceCombo.IsEnabled = false;
                        this.MonitorIDcomboBox.IsEnabled = false;
                        this.startMaximizedCheckBox.IsEnabled = false;
                        webviewSettingsGrid.Visibility = System.Windows.Visibility.Visible;
                        this.configuration.layout = displayLayout.weblandscape;
                        break;
                }
                if (this.isInitialized) {
                    this.configurationChangedEvent(this, new EventArgs());
                }
            }
            catch { }

        }

        /// <summary>
        /// The same object the constructor received, with all edits made so far.
        /// </summary>
        public displayConfig getConfig()
        {
            return this.configuration;
        }


        /// <summary>
        /// A lock-free subscribe: read the current delegate, combine, and swap only if the field
        /// still holds what was read; otherwise retry with the newer value. Two threads subscribing
        /// at once therefore cannot drop each other's handler.
        /// </summary>
        public event EventHandler configurationChanged {
            add {
                EventHandler handler = configurationChangedEvent;
                EventHandler handler2;
                do {
                    handler2 = handler;
                    EventHandler value2 = (EventHandler)Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref	configurationChangedEvent, value2, handler2);
                }
                while (handler != handler2);
            }
            remove {
            EventHandler handler = configurationChangedEvent;
            EventHandler handler2;
            do {
                handler2 = handler;
                EventHandler value2 = (EventHandler)Delegate.Remove(handler2, value);
                handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref configurationChangedEvent, value2, handler2);
                }
             while (handler != handler2);
            }
        }

        /// <summary>
        /// Copies the delegate to a local before the null check, so an unsubscribe between the
        /// check and the call cannot leave it null. The handlers in this class call
        /// configurationChangedEvent directly rather than through this method.
        /// </summary>
        protected virtual void OnConfigurationChanged(EventArgs e)
        {
            EventHandler handler = this.configurationChangedEvent;
            if (handler != null) {
                handler(this, e);
            }
        }

        /// <summary>
        /// Same compare-exchange subscribe and unsubscribe loop as configurationChanged.
        /// </summary>
        public event EventHandler removeDisplay
        {
            add
            {
                EventHandler handler = this.removedisplayEvent;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler value2 = (EventHandler)Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.removedisplayEvent, value2, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                EventHandler handler = this.removedisplayEvent;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler value2 = (EventHandler)Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.removedisplayEvent, value2, handler2);
                }
                while (handler != handler2);
            }
        }

        /// <summary>
        /// Called only from Button_Click_1.
        /// </summary>
        protected virtual void OnRemoveDisplay(EventArgs e)
        {
            EventHandler handler = this.removedisplayEvent;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void HeightTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            if (this.isInitialized) {
                try {
                    this.configuration.height = Convert.ToDouble(this.HeightTextBox.Text);
                    configurationChangedEvent(this, new EventArgs());
                }
                catch { }
            }
        }

        /// <summary>
        /// Same parse-and-swallow rule as the height, applied to the width.
        /// </summary>
        private void widthTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            if (this.isInitialized) {
                try {
                    this.configuration.width = Convert.ToDouble(this.widthTextBox.Text);
                    this.configurationChangedEvent(this, new EventArgs());
                }
                catch { }
            }
        }

        /// <summary>
        /// Reads the box's current state rather than assuming true, so the value is right whichever
        /// check event calls it.
        /// </summary>
        private void startMaximizedCheckBox_Checked(object sender, RoutedEventArgs e) {
            try {
                if (this.isInitialized) {
                    this.configuration.startmaximized = this.startMaximizedCheckBox.IsChecked.Value;
                    configurationChangedEvent(this, new EventArgs());
                }
            }
            catch { }
        }

        private void showTrailersCheckBox_Checked(object sender, RoutedEventArgs e) {
            try {
                if (this.isInitialized) {
                    this.configuration.showtrailers = this.showTrailersCheckBox.IsChecked.Value;
                    configurationChangedEvent(this, new EventArgs());
                }
            }
            catch { }
        }

        /// <summary>
        /// The Tag is the index in Screen.AllScreens set in the constructor. A null selection
        /// throws and is swallowed.
        /// </summary>
        private void MonitorIDcomboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.isInitialized)
                {
                    this.configuration.monitorid = (int)((ListBoxItem)((ComboBox)sender).SelectedItem).Tag;
                    this.configurationChangedEvent(this, new EventArgs());
                }
            }
            catch { }
        }

        private void displaygrouptextbox_TextChanged(object sender, TextChangedEventArgs e) {
            
        }

        /// <summary>
        /// Opens the web view address through the shell's default handler. Handled stops the
        /// Hyperlink from trying to navigate on its own.
        /// </summary>
        private void displayURL_RequestNavigate(object sender, RequestNavigateEventArgs e) {
            System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        /// <summary>
        /// Like the layout handler, this writes the function before checking isInitialized, so the
        /// constructor's selection rewrites the same value without raising an event.
        /// </summary>
        private void FunctionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
             try {
                string selectedfunction = (string)this.FunctionComboBox.SelectedValue;

                switch (selectedfunction) {

                    case "Primary":
                        this.configuration.function = displayFunction.primary;
                        break;
                    case "Auxiliary":
                        this.configuration.function = displayFunction.auxilary;
                        break;
                    case "Info":
                        this.configuration.function = displayFunction.info;
                        break;
                }
                if (this.isInitialized) {
                    this.configurationChangedEvent(this, new EventArgs());
                }
            }
            catch { }
        }

        private void showTriviaCheckBox_Checked(object sender, RoutedEventArgs e) {
            try {
                if (this.isInitialized) {
                    this.configuration.showtrivia = this.showTriviaCheckBox.IsChecked.Value;
                    configurationChangedEvent(this, new EventArgs());
                }
            }
            catch { }
        }

        private void showShowtimesCheckBox_Checked(object sender, RoutedEventArgs e) {
            try {
                if (this.isInitialized) {
                    this.configuration.showshowtimes = this.showShowtimesCheckBox.IsChecked.Value;
                    configurationChangedEvent(this, new EventArgs());
                }
            }
            catch { }
        }

        /// <summary>
        /// The SelectedItem null check covers Items.Clear in the drop-down handler, which clears
        /// the selection. Without it the cast of a null item would throw, since there is no try
        /// block here.
        /// </summary>
        private void DisplayGroupCombo_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            
            if (this.isInitialized && DisplayGroupCombo.SelectedItem != null) {
                this.configuration.displaygroupid = ((displayGroupConfig)((ComboBoxItem)DisplayGroupCombo.SelectedItem).Tag).displaygroupid.ToString();
                configurationChangedEvent(this, new EventArgs());
            }
        }

        /// <summary>
        /// Rebuilds the list from displayGroups on every open, so new or renamed groups show.
        /// Reselecting the item with the stored id runs DisplayGroupCombo_SelectionChanged, which
        /// writes the same id back and raises configurationChanged. If no group matches, nothing is
        /// selected and the stored id is kept.
        /// </summary>
        private void DisplayGroupCombo_DropDownOpened(object sender, EventArgs e) {
            try {

                try {
                    if (DisplayGroupCombo.Items != null && DisplayGroupCombo.Items.Count > 0) {
                        DisplayGroupCombo.Items.Clear();
                    }
                } catch { }

                foreach (displayGroupConfig displaygroup in this.displayGroups) {
                    try {
                        ComboBoxItem item = new ComboBoxItem();
                        item.Content = displaygroup.friendlyname;
                        item.Tag = displaygroup;
                        DisplayGroupCombo.Items.Add(item);
                        if (displaygroup.displaygroupid.ToString() == this.configuration.displaygroupid) {
                            DisplayGroupCombo.SelectedItem = item;
                        }
                    }
                    catch (Exception ex) {
                        Console.WriteLine("Error refreshing displaygroup: " + ex.Message);
                    }
                    
                }
                // Redraws the items so changed friendly names show in the open list.
                DisplayGroupCombo.Items.Refresh();
            }
            catch (Exception ex) {
                Console.WriteLine("Error refreshing displaygroups: " + ex.Message);
            }
        }

        /// <summary>
        /// Every keystroke writes and raises. An empty name is accepted here; the "DisplayID-"
        /// default is applied only when the constructor loads the config.
        /// </summary>
        private void friendlynametextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.isInitialized)
            {
                try
                {
                    this.configuration.friendlyname = friendlynametextbox.Text;
                    this.configurationChangedEvent(this, new EventArgs());
                }
                catch { }
            }
        }

        private void DisplayGroupCombo_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
            
        }

        private void showMotionPostersCheckBox_Checked(object sender, RoutedEventArgs e) {
            try {
                if (this.isInitialized) {
                    this.configuration.showmotionposters = this.showMotionPostersCheckBox.IsChecked.Value;
                    configurationChangedEvent(this, new EventArgs());
                }
            }
            catch { }
        }

        /// <summary>
        /// Same body as autoStartCastCheckBox_Checked. Both read IsChecked, so each stores the
        /// box's real state.
        /// </summary>
        private void autoStartCastCheckBox_Unchecked(object sender, RoutedEventArgs e) {
            try {
                if (this.isInitialized) {
                    this.configuration.autostartcast = this.autoStartCastCheckBox.IsChecked.Value;
                    this.configurationChangedEvent(this, new EventArgs());
                }
            }
            catch { }
        }

        private void autoStartCastCheckBox_Checked(object sender, RoutedEventArgs e) {
            try {
                if (this.isInitialized) {
                    this.configuration.autostartcast = this.autoStartCastCheckBox.IsChecked.Value;
                    this.configurationChangedEvent(this, new EventArgs());
                }
            }
            catch { }
        }

        /// <summary>
        /// Shows a modal picker owned by this tab's window. On OK the chosen name goes into the
        /// text box, whose TextChanged handler then stores it in castdevicename.
        /// </summary>
        private void findChromeCastButton_Click(object sender, RoutedEventArgs e) {
            

            ChromeCastSelectionWindow selectwindow = new ChromeCastSelectionWindow();
            selectwindow.Owner = Window.GetWindow(this);
            selectwindow.Topmost = true;
            
            bool? result = selectwindow.ShowDialog();

            if (result == true) {
                if (selectwindow.DialogResult.Value) {
                    this.targetChromeCastTextrBox.Text = selectwindow.selectedValue;
                }
            }
        }

        /// <summary>
        /// Stores the typed or picked cast target on every change after initialization.
        /// </summary>
        private void targetChromeCastTextrBox_TextChanged(object sender, TextChangedEventArgs e) {
            if (this.isInitialized) {
                try {
                    this.configuration.castdevicename = this.targetChromeCastTextrBox.Text;
                    this.configurationChangedEvent(this, new EventArgs());
                }
                catch { }
            }
        }

        /// <summary>
        /// Scans every view in every display group and acts on each whose displayid matches, so a
        /// duplicated id starts casting on all of them. A matching view that is not an
        /// IMoviePosterWebView throws InvalidCastException, which is shown in a message box.
        /// </summary>
        private void startCastButton_Click(object sender, RoutedEventArgs e) {
            foreach (displayGroup group in this.controller.DisplayGroups) {
                foreach (IMoviePosterView view in group.views) {
                    if (view.getCurrentDisplayConfig().displayid == this.configuration.displayid) {
                        try {
                            ((IMoviePosterWebView)view).startCast(this.configuration.castdevicename);
                        }
                        catch (Exception ex) {
                            System.Windows.MessageBox.Show("Error Starting Casting: " + ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same scan as startCastButton_Click, calling stopCast on each matching view and showing
        /// any error in a message box.
        /// </summary>
        private void stopCastButton_Click(object sender, RoutedEventArgs e) {
            foreach (displayGroup group in this.controller.DisplayGroups) {
                foreach (IMoviePosterView view in group.views) {
                    if (view.getCurrentDisplayConfig().displayid == this.configuration.displayid) {
                        try {
                            ((IMoviePosterWebView)view).stopCast();
                        } catch (Exception ex) {
                            System.Windows.MessageBox.Show("Error Stopping Casting: " + ex.Message);
                        }
                    }
                }
            }
        }
    }
}
