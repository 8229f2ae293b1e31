/*
 * Shows one IR command's name and code, and lets the user capture a new code from the shared USB
 * device. The Learn button opens a five-second learn window, and each device report is handed to a
 * background task. Inside that window, the first report carrying the received-code marker is
 * turned into a hex string. That string is stored in Command and shown in the text box, which also
 * closes the window.
 */
namespace MoviePoster
{
    ///<summary>
    /// Interaction logic for IrCommandConfig.xaml
    ///</summary>

    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Threading;
    using MediaPlayerInterface;
    using System.Windows.Threading;
    using System.Threading.Tasks;
    using UsbHid;
    using System.Timers;

    public partial class IrCommandConfig : UserControl
    {
        const byte REC_IRCODEVALUE = 0xf6;           // received ir code value
        public irCommand Command;
        private System.Timers.Timer timer;
        private bool learnMode;

        public IrCommandConfig(irCommand command)
        {
            // Once started, Elapsed fires every 5000 ms and only clears learnMode, so a code must
            // arrive within five seconds of the last Learn click.
            timer = new System.Timers.Timer(5000);
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
            Command = command;
            InitializeComponent();
            irCodeName.Text = Command.name;
            irCodeValue.Text = Command.irCode;
            // From here on, every report from the shared device reaches processUSBData.
            PosterController.Device.DataReceived += Device_DataReceived;
        }

        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            learnMode = false;
        }

        private void Device_DataReceived(byte[] data)
        {
            // The work runs off the receiving thread, so the text box is updated through the
            // dispatcher.
            Task.Factory.StartNew(() =>
            {
                processUSBData(data);
            });
        }

        void processUSBData(byte[] data)
        {
            // Byte 1 identifies the report kind; reports of any other kind are ignored.
            byte returnValue = data[1];
            string irCode;
            if (returnValue != REC_IRCODEVALUE)
                return;
            if (learnMode == true)
            {
                irCode = getHexValue(data);
                Command.irCode = irCode;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    irCodeValue.Text = Command.irCode;
                });
                learnMode = false;
            }
        }
        string getHexValue(byte[] data)
        {
            string tmpIRCode = "";

            // Byte 2 gives the code length, and the code bytes start at index 5: data[2]=3 with 1A
            // 02 FF at indexes 5 to 7 gives "1A02FF".
            int size = Convert.ToInt32(data[2]);
            for (int i = 0; i < size; i++)
            {
                tmpIRCode += string.Format("{0:X2}", data[i + 5]);
            }
            return (tmpIRCode);
        }


        private void clearButton_Click(object sender, RoutedEventArgs e)
        {
            Command.irCode = "00000000";
            Application.Current.Dispatcher.Invoke(() =>
            {
                irCodeValue.Text = Command.irCode;
            });

        }

        private void learnButton_Click(object sender, RoutedEventArgs e)
        {
            learnMode = true;
            // Stop followed by Start restarts the five-second window, so each click extends it.
            timer.Stop();
            timer.Start();
        }
    }
}
