// Working replacement of the EventGhost network event sender: speaks the network event receiver's
// TCP protocol (greeting, cookie, MD5 of "cookie:password", payload lines, event name, close).
// Only the member MoviePoster uses.
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace EventGhost
{
    public static class NetworkEventHandler
    {
        public static void SendEventToNetworkEventReceiver(string host, int port, string password, string eventName, string[] payloads)
        {
            using (TcpClient client = new TcpClient(host, port))
            using (NetworkStream stream = client.GetStream())
            using (StreamReader reader = new StreamReader(stream, Encoding.ASCII))
            {
                Send(stream, "quintessence\n\r");
                string cookie = reader.ReadLine();
                Send(stream, Md5Hex(cookie + ":" + password) + "\n");
                if (reader.ReadLine() != "accept")
                {
                    throw new IOException("The event receiver did not accept the password.");
                }
                foreach (string payload in payloads)
                {
                    Send(stream, "payload " + payload + "\n");
                }
                Send(stream, eventName + "\n");
                Send(stream, "close\n");
            }
        }

        private static void Send(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static string Md5Hex(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder hex = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
                {
                    hex.Append(b.ToString("x2"));
                }
                return hex.ToString();
            }
        }
    }
}
