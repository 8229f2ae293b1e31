/*
 * Switches a display on or off over two channels: a configured serial string and a one-byte USB
 * HID command. turnDisplayOn and turnDisplayOff call sendSerial first and then sendUSB, and both
 * channels swallow their own errors, so a failure on one does not stop the other. USB sends run on
 * a background thread held in the static sendthread field. A new send waits briefly for the
 * previous thread and then aborts it before starting its own thread.
 */
using System.Threading;
using System;
using System.IO.Ports;
using Microsoft.Win32;

namespace MoviePoster
{
    class DisplayControl
    {
        /// <summary>
        /// Command bytes for the USB device; POWER_ON_CMD and POWER_OFF_CMD are the only ones sent
        /// by the code here.
        /// </summary>
        private const byte REBOOT_CMD = 0xAA;
        private const byte RESETTODEFAULTS = 0xD1;
        private const byte POWER_ON_CMD = 0xD2;
        private const byte POWER_OFF_CMD = 0xD3;

        private const byte SET_TIMEOUT_CMD = 0xB0;
        private const byte SET_PCTIMEOUT_CMD = 0xB1;
        private const byte SET_PCOFFDELAY = 0xB2;
        private const byte SET_PCONDELAY = 0xB3;
        private const byte SET_TVOFFDELAY = 0xB4;
        private const byte SET_TVONDELAY = 0xB5;
        private const byte SET_MODE = 0xB6;
        private const byte SET_RAWCODE = 0xB7;
        private const byte SET_CODETYPE = 0xB8;
        private const byte SET_CODELEN = 0xB9;
        private const byte SET_CODEVALUE = 0xBA;
        private const byte SET_RELAY1_MODE = 0xBE;
        private const byte SET_RELAY2_MODE = 0xBF;
        private const byte ACTIVATE_REALAY1 = 0xBE;
        private const byte ACTIVATE_REALAY2 = 0xBF;

        private const byte GET_STATUS = 0xF0;
        private const byte TURNTVOFF = 0xF1;
        private const byte TURNTVON = 0xF2;
        private const byte TURNPCOFF = 0xF3;
        private const byte TURNPCON = 0xF4;
        private const byte SENDING_IR = 0xF5;
        private const byte GET_SWVER = 0xF8;
        private const byte GET_DEVICE = 0xF9;

        private const byte GET_RAWSCODE = 0xE0;
        private const byte GET_RAWCODE = 0xE1;
        private const byte GET_CODETYPE = 0xE2;
        private const byte GET_CODELEN = 0xE3;
        private const byte GET_CODEVALUE = 0xE4;
        private const byte GET_MODE = 0xE5;
        private const byte TEST_POWER1 = 0xE6;	// gets level of power detection on the TV control
        private const byte TEST_POWER2 = 0xE7;  // gets level of power detection on the PC control

        private const byte MOTION_DETECT = 0xBB;
        private const byte EXTMOTION_DETECT = 0xBC;
        private const byte IRLEARNED = 0xBD;		// an IR code has been received and correctly decoded

        private const byte GET_TIME = 0xE8; //sends back current time
        private const byte SET_TIME = 0xE9; // takes an Epoch for the date
        private const byte GET_ALARMS = 0xEA; // sends back timer 1 & 2 (hour, min of turned on and off times
        private const byte SET_ALARMS = 0xFA;
        private const byte GET_SETTINGS = 0xFB; // return the IsUSBPowered, TVavailState, PCavailState, MCEavailState info
        private const byte SET_SETTINGS = 0xFC; // pass the IsUSBPowered, TVavailState, PCavailState, MCEavailState info

        private const byte GET_TVPOWERVAL = 0xEC; //returns the compared value sent from display over TV power
        private const byte GET_PCPOWERVAL = 0xED; //returns the compared value sent from display over PC power

        /// <summary>
        /// Holds the most recently started USB send thread and is shared by every call.
        /// </summary>
        static private Thread sendthread;

        public static void turnDisplayOn()
        {
            sendSerial(Properties.Settings.Default.DisplayOnString);
            sendUSB(POWER_ON_CMD);
        }
        public static void turnDisplayOff()
        {

            sendSerial(Properties.Settings.Default.DisplayOffString);
            sendUSB(POWER_OFF_CMD);
        }

        /// <summary>
        /// Always sends a value of 0, and catches any exception from starting the thread so callers
        /// never see it.
        /// </summary>
        private static void sendUSB(byte Command)
        {
            try
            {
                sendUSBCommand(Command, 0);
            }
            catch { }
        }
        /// <summary>
        /// Polls at most 10 times at 100 ms each. Only the Running state keeps the loop waiting, so
        /// a thread that is sleeping or blocked ends the wait at once. Any previous thread is then
        /// aborted, whatever its state, before the new one starts.
        /// </summary>
        static private void sendUSBCommand(byte command, UInt16 value)
        {
            //give a running thread up to a second to finish
            for (int i = 0; sendthread != null && sendthread.ThreadState == ThreadState.Running && i < 10; i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            if (sendthread != null)
            {
                sendthread.Abort();
            }
            sendthread= new Thread(new ThreadStart(() => sendUSBCommandProcess(command, value)));
            sendthread.Start();
        }

        /// <summary>
        /// Sends only when IsDeviceConnected is false and Connect then succeeds; if the device
        /// already reports connected, nothing is sent. The 60-byte payload holds the value
        /// big-endian in its first two bytes and zeros after that. For example, 0x0102 gives bytes
        /// 0x01 and 0x02, and the 0 passed by sendUSB gives an all-zero payload. The first
        /// CommandMessage only supplies its Command to the second.
        /// </summary>
        static private void sendUSBCommandProcess(byte command, UInt16 value) {

            UsbHid.UsbHidDevice HidDevice = new UsbHid.UsbHidDevice(5824, 1158);
            bool connected = HidDevice.IsDeviceConnected;
            if (!connected)
            {
                connected = HidDevice.Connect();
                if (connected)
                {
                    CommandMessage commandMessage = new CommandMessage(command);
                    byte[] OutData = new byte[60];

                    byte[] myArray = new byte[2];
                    myArray[0] = (byte)(value >> 8);
                    myArray[1] = (byte)value;
                    for (int i = 0; i < 60; i++)
                    {
                        if (i < 2)
                        {
                            OutData[i] = myArray[i];
                        }
                        else
                        {
                            OutData[i] = 0;
                        }
                    }
                    commandMessage = new CommandMessage(commandMessage.Command, (byte)2, (byte)1, (byte)0, OutData);
                    HidDevice.SendMessage(commandMessage);
                }
            }

        }
        
        /// <summary>
        /// Does nothing unless UseSerialControl is set, and opens a new port from the settings on
        /// each call. Any parity, stop-bit or handshake string not matched by a case leaves the
        /// SerialPort default in place.
        /// </summary>
        private static void sendSerial(string Command)
        {
            if (Properties.Settings.Default.UseSerialControl)
            {
                SerialPort _serialPort = new SerialPort(Properties.Settings.Default.SerialPort);

               


                _serialPort.BaudRate = Properties.Settings.Default.SerialBaud;

                _serialPort.DataBits = Properties.Settings.Default.SerialBits;

                switch (Properties.Settings.Default.SerialParity)
                {
                    case "None":
                        _serialPort.Parity = Parity.None;
                        break;
                    case "Even":
                        _serialPort.Parity = Parity.Even;
                        break;
                    case "Mark":
                        _serialPort.Parity = Parity.Mark;
                        break;
                    case "Odd":
                        _serialPort.Parity = Parity.Odd;
                        break;
                    case "Space":
                        _serialPort.Parity = Parity.Space;
                        break;
                }

                switch (Properties.Settings.Default.SerialStop)
                {
                    case "One":
                        _serialPort.StopBits = StopBits.One;
                        break;
                    case "None":
                        // SerialPort does not accept StopBits.None, so choosing "None" leaves
                        // the SerialPort default value in place.
                        try
                        {
                            _serialPort.StopBits = StopBits.None;
                        }
                        catch (ArgumentOutOfRangeException) { }
                        break;
                    case "1.5":
                        _serialPort.StopBits = StopBits.OnePointFive;
                        break;
                    case "Two":
                        _serialPort.StopBits = StopBits.Two;
                        break;
                }

                switch (Properties.Settings.Default.SerialHandshake)
                {
                    case "None":
                        _serialPort.Handshake = Handshake.None;
                        break;
                    case "RequestToSend":
                        _serialPort.Handshake = Handshake.RequestToSend;
                        break;
                    case "RequestToSendXonXoff":
                        _serialPort.Handshake = Handshake.RequestToSendXOnXOff;
                        break;
                    case "XonXoff":
                        _serialPort.Handshake = Handshake.XOnXOff;
                        break;
                }

                // Any error while opening or writing, such as a port that is missing or busy, is
                // ignored. The display then simply does not change over serial.
                try
                {
                    _serialPort.Open();
                    _serialPort.Write(Command);
                    _serialPort.Close();
                }
                catch { }
            }
        }
    }
}
