// Plain stand-in for the USB HID library (the USB control board is not rebuilt): it finds no
// device, so it never connects, sends nothing and receives nothing. Only the members MoviePoster
// uses.
using System;
using UsbHid.USB.Classes.Messaging;

namespace UsbHid
{
    public class UsbHidDevice
    {
        public UsbHidDevice(int vendorId, int productId)
        {
        }

        public event Action<byte[]> DataReceived;

        public bool IsDeviceConnected
        {
            get { return false; }
        }

        public bool Connect()
        {
            return false;
        }

        public void SendMessage(IMesage message)
        {
        }
    }
}

namespace UsbHid.USB.Classes.Messaging
{
    public interface IMesage
    {
        byte[] MessageData { get; }
    }
}
