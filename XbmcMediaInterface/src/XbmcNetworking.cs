/*
 * Watches an XBMC host for player notifications and reports connection changes through events.
 * startListening starts a background thread that connects to the JSON-RPC TCP port through
 * ClientConnect, reads raw text from the shared clientStream, and raises playback started or
 * stopped events when it finds matching method names. ClientConnect pings the host first and
 * retries the socket once a second while listenForXBMC stays true. It raises status events whose
 * host description comes from getConnectedHostProperties over the HTTP port. tcpConnected holds
 * the last reported state, so failure events fire only on a change; stopListening clears the flag
 * and aborts the thread.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using MediaPlayerInterface;
using XBMCRPC;

namespace XbmcMediaInterface
{
      class XbmcNetworking
   {
      #region Internet Connectivity Check

      /// <summary>
      /// Bit values of the state word filled in by the Windows InternetGetConnectedState call;
      /// HasConnection tests only the offline bit.
      /// </summary>
      [Flags]
      enum ConnectionStatusEnum : int
      {
         INTERNET_CONNECTION_MODEM = 0x1,
         INTERNET_CONNECTION_LAN = 0x2,
         INTERNET_CONNECTION_PROXY = 0x4,
         INTERNET_RAS_INSTALLED = 0x10,
         INTERNET_CONNECTION_OFFLINE = 0x20,
         INTERNET_CONNECTION_CONFIGURED = 0x40
      }

      /// <summary>
      /// Win32 call from wininet; the second argument is reserved and is passed as 0.
      /// </summary>
      [DllImport("wininet", CharSet = CharSet.Auto)]
      static extern bool InternetGetConnectedState(ref ConnectionStatusEnum flags, int dw);

      #endregion

      /// <summary>
      /// Host address used by the ping check, the TCP notification socket and the HTTP property
      /// query.
      /// </summary>
      IPAddress ipaddress;
      /// <summary>
      /// Port for the XBMCRPC Client in getConnectedHostProperties; JSONRPCPort is the port of the
      /// raw notification socket.
      /// </summary>
      int httpPort;
      int JSONRPCPort;
      string xbmcusername;
      string xbmcpassword;

      /// <summary>
      /// Stream of the current notification socket. ClientConnect assigns it and the listener
      /// thread reads it, so it stays null until the first GetStream succeeds and keeps the old
      /// stream if a later one fails.
      /// </summary>
      NetworkStream clientStream = null;
      Client xbmcRPCclient;

      /// <summary>
      /// Last connection state passed to xbmcConnectionStatusChanged; ClientConnect compares
      /// against it so that a lost link is reported once, not on every retry.
      /// </summary>
      public bool tcpConnected { get; internal set; }

      Thread listenThread;
      /// <summary>
      /// Written by startListening and stopListening and read on the listener thread, both as the
      /// loop condition and to end the retry loop in ClientConnect.
      /// </summary>
      bool listenForXBMC;
      
      public XbmcNetworking(IPAddress ip, int port, int jsonport, string user, string pass)
      {
         ipaddress = ip;
         httpPort = port;
         JSONRPCPort = jsonport;
         xbmcusername = user;
         xbmcpassword = pass;
         tcpConnected = false;
      }

      /// <summary>
      /// Returns false only when the offline bit is set. The API's own return value is not checked,
      /// so if the call leaves the flags at 0 the machine counts as connected.
      /// </summary>
      static bool HasConnection()
      {
         XbmcNetworking.ConnectionStatusEnum flag = 0;


         InternetGetConnectedState(ref flag, 0);

         if ((flag & ConnectionStatusEnum.INTERNET_CONNECTION_OFFLINE) > 0)
         {
            //offline
            return false;
         }
         else
         {
            return true;
         }
      }
      
      /// <summary>
      /// Pings with a 10 second timeout and returns true only for a Success reply. No local
      /// connection, a failed reply, or a Ping or Socket exception all give false, with the reason
      /// written to the console instead of thrown.
      /// </summary>
      public static bool isHostOnline(IPAddress ipaddress)
      {
         bool isOnline = false;
         String errorMessage = String.Empty;
         
         // TTL of 128 with Don't Fragment set; the 32-byte zero buffer below is the echo payload.
         PingOptions options = new PingOptions(128, true);
         Ping ping = new Ping();
         byte[] buffer = new byte[32];

         if (HasConnection())
         {

            try
            {
               PingReply reply = ping.Send(ipaddress, 10000, buffer, options);
               if (reply != null)
               {
                  if (reply.Status == IPStatus.Success)
                  {
                     isOnline = true;
                  }
               }
               else
               {
                  errorMessage = "Connection failed for an unknown reason...";
               }
            }
            catch (PingException exception)
            {
               errorMessage = String.Format("Connection Error: {0}", exception.Message);
            }
            catch (SocketException exception)
            {
               errorMessage = String.Format("Connection Error: {0}", exception.Message);
            }

         }
         else
         {
            errorMessage = "No Internet connection found...";
         }

         // A non-null reply with a non-Success status, such as TimedOut, leaves the message empty,
         // so that case returns false without printing anything.
         if (errorMessage.Length > 0)
         {
            Console.WriteLine("Could not find " + ipaddress + " on the network. " + errorMessage);
         }

         return isOnline;

      }

      #region Event Handling

      // listen for xbmc notifications
      public void startListening()
      {
         try
         {
            // The flag is set before the thread starts so that the first loop check sees true.
            // Calling this twice starts a second thread, and the field keeps only the newest one.
            listenForXBMC = true;
            listenThread = new Thread(new ThreadStart(listenForXBMCNotifications));
            listenThread.Name = "Listen Thread";
            listenThread.Start();
         }
         catch
         {
            Console.WriteLine("Failed to Start listening for xbmc Notifications");
         }
         
      }

      //stop listening
      public void stopListening()
      {
         try
         {
            // Cleared first so that the retry loop in ClientConnect and the listen loop can end on
            // their own; Abort then interrupts a blocked read or sleep. If listening never
            // started, listenThread is null, and the resulting exception is caught and printed.
            listenForXBMC = false;
            listenThread.Abort();
         }
         catch
         { 
            Console.WriteLine("Failed to Stop listening for xbmc Notifications");
         }
      }


      public event EventHandler xbmcCommandRecieved;
      protected virtual void OnXbmcCommandRecieved(EventArgs e)
      {
         // Copying the delegate to a local keeps the null check and the call on the same
         // subscriber list if another thread unsubscribes in between; each On method below uses
         // this pattern.
         EventHandler handler = xbmcCommandRecieved;
         if (handler != null)
         {
            handler(this, e);
         }
      }

      public event EventHandler xbmcPlaybackStarted;
      protected virtual void OnXbmcPlaybackStarted(EventArgs e)
      {
         EventHandler handler = xbmcPlaybackStarted;
         if (handler != null)
         {
            handler(this, e);
         }
      }

      public event EventHandler xbmcPlaybackStopped;
      protected virtual void OnXbmcPlaybackStopped(EventArgs e)
      {
         EventHandler handler = xbmcPlaybackStopped;
         if (handler != null)
         {
            handler(this, e);
         }
      }


      public event EventHandler xbmcProgressUpdated;
      protected virtual void OnXbmcProgressUpdated(EventArgs e)
      {
         EventHandler handler = xbmcProgressUpdated;
         if (handler != null)
         {
            handler(this, e);
         }
      }

      public event EventHandler showTheaterInfo;
      protected virtual void OnShowTheaterInfo(EventArgs e)
      {
         EventHandler handler = showTheaterInfo;
         if (handler != null)
         {
            handler(this, e);
         }
      }

      public event EventHandler showPoster;
      protected virtual void OnShowPoster(EventArgs e)
      {
         EventHandler handler = showPoster;
         if (handler != null)
         {
            handler(this, e);
         }
      }

      public event EventHandler showTrailer;
      protected virtual void OnShowTrailer(EventArgs e)
      {
         EventHandler handler = showTrailer;
         if (handler != null)
         {
            handler(this, e);
         }
      }

      public event EventHandler hideTrailer;
      protected virtual void OnHideTrailer(EventArgs e)
      {
         EventHandler handler = hideTrailer;
         if (handler != null)
         {
            handler(this, e);
         }
      }
      
      public event EventHandler xbmcConnectionStatusChanged;
      protected virtual void OnXbmcConnectionStatusChanged(EventArgs e)
      {
         EventHandler handler = xbmcConnectionStatusChanged;
         if (handler != null)
         {
            handler(this, e);
         }
      }

      #endregion

      #region Catch Xbmc Response

      /// <summary>
      /// Runs on the listen thread: it reconnects when the socket drops, reads up to 4096 bytes per
      /// pass and raises events by searching the text for JSON-RPC method names. Any exception that
      /// escapes the loop is printed and ends the thread.
      /// </summary>
      private async void listenForXBMCNotifications()
      {
         try
         {
            TcpClient client = this.ClientConnect(ipaddress, JSONRPCPort);
            Byte[] bytes = new Byte[4096];
            while (listenForXBMC)
            {
               // ClientConnect blocks until the socket connects or listening stops, and returns an
               // unconnected client when the ping fails; in that case the next pass tries again.
               if (!client.Connected)
               {
                  //reconnect
                  client = this.ClientConnect(ipaddress, JSONRPCPort);
               }
               else
               {
                  try
                  {
                     Int32 bytecount = 0;

                     try
                     {
                        // If clientStream is null or the read fails for another reason, the
                        // exception holds no SocketException, bytecount stays 0, and the socket is
                        // dropped below.
                        if (clientStream.CanRead)
                           bytecount = clientStream.Read(bytes, 0, bytes.Length);
                     }
                     catch (Exception ex)
                     {
                        //timeout?
                        SocketException se = ex.InnerException as SocketException;
                        // NetworkStream reports the 10 second ReadTimeout as an exception wrapping
                        // a TimedOut SocketException. An idle but live link therefore just reads
                        // again and skips the one-second sleep.
                        if (se != null && se.SocketErrorCode == SocketError.TimedOut)
                           continue;
                     }
                     // Zero bytes means the peer closed the stream, or the read failed or could
                     // not run. The fresh TcpClient is unconnected, so the next pass goes through
                     // ClientConnect.
                     if (bytecount == 0)
                     {
                        client.Close();
                        client = new TcpClient();

                     }
                     if (bytecount > 0)
                     {
                        // Matching is a plain substring search on each chunk. A chunk holding both
                        // OnPlay and OnStop raises only the start event, because OnPlay is checked
                        // first.
                        ASCIIEncoding encoder = new ASCIIEncoding();
                        string rawresponse = encoder.GetString(bytes, 0, bytecount);

                        if (rawresponse.Contains("Player.OnPlay"))
                        {
                           playbackEventArgs p = new playbackEventArgs();
                           p.status = playbackStatus.start;
                           OnXbmcPlaybackStarted(p);
                           // Skips the sleep so that a stop arriving soon after is read without
                           // delay; the stop branch falls through to the sleep.
                           continue;
                        }
                        else if (rawresponse.Contains("Player.OnStop"))
                        {
                           playbackEventArgs p = new playbackEventArgs();
                           p.status = playbackStatus.stop;
                           OnXbmcPlaybackStopped(p);
                        }
                     }

                  }
                  catch (Exception)
                  {
                     Console.WriteLine("Error recieving status from xbmc....");
                  }
               }

               // Paces both polling and reconnect attempts to about once a second.
               Thread.Sleep(1000);
            }
         }
         catch (Exception e)
         {
            Console.WriteLine("TCP Listener Failed - " + e.Message);
         }
      }

      #endregion



      /// <summary>
      /// If the host answers ping, retries until a socket connects, waiting a second between
      /// attempts and giving up once listening stops. If the host does not answer, returns an
      /// unconnected client at once.
      /// </summary>
      public TcpClient ClientConnect(IPAddress ip, int port)
      {
         bool connected = false;
         // Returned unconnected when the host does not answer ping, so callers must check
         // Connected.
         TcpClient client = new TcpClient();

         if (isHostOnline(ip))
         {
            //xbmc machine is switched on
            while (!client.Connected)
            {
               try
               {
                  // Each attempt builds a new client and endpoint.
                  client = new TcpClient();
                  IPEndPoint connPoint = new IPEndPoint(ip, port);
                  client.Connect(connPoint);

                  connected = true;
                  
                  connectionStatusEventArgs ce = new connectionStatusEventArgs();
                  ce.ipAddress = ip.ToString();
                  ce.isConnected = tcpConnected;
                  // .Result blocks this thread until getConnectedHostProperties finishes, which
                  // pings again and queries the HTTP port; that method catches its own errors, so
                  // it yields a string instead of throwing.
                  ce.connectedHostProperties = this.getConnectedHostProperties().Result;
                  this.OnXbmcConnectionStatusChanged(ce);

               }
               catch (Exception ex)
               {
                  Console.WriteLine("TCP Listener Unable to Connect " + ex.Message);
                  connected = false;

                  // Raises a disconnect only on a true-to-false transition, so repeated failures
                  // while XBMC is unreachable produce one event, not one per second.
                  if (tcpConnected != connected)
                  {
                     tcpConnected = connected;

                     connectionStatusEventArgs e = new connectionStatusEventArgs();
                     e.ipAddress = ip.ToString();
                     e.isConnected = tcpConnected;
                     e.connectedHostProperties = this.getConnectedHostProperties().Result;
                     this.OnXbmcConnectionStatusChanged(e);


                     playbackEventArgs p = new playbackEventArgs();

                     p.status = playbackStatus.stop;
                  }

                  // When listening has stopped, the loop ends with an unconnected client;
                  // GetStream below then throws, and the catch leaves clientStream unchanged.
                  if (!listenForXBMC)
                     break;
                  Thread.Sleep(1000);
               }
            }


            //If a connection exists, the server will create a new socket 
            try
            {
               clientStream = client.GetStream();
               // Makes a quiet link throw after 10 seconds instead of blocking forever; the
               // listener catches that and keeps the link open.
               clientStream.ReadTimeout = 10000;
            }
            catch
            {
               //stream not available?
            }
         }

         // After a successful connect this sets tcpConnected to true and reports it. If the ping
         // failed, connected stays false, so a previously connected state is reported as lost
         // here.
         if (tcpConnected != connected)
         {
            tcpConnected = connected;

            connectionStatusEventArgs e = new connectionStatusEventArgs();
            e.ipAddress = ip.ToString();
            e.isConnected = tcpConnected;
            e.connectedHostProperties = this.getConnectedHostProperties().Result;
            this.OnXbmcConnectionStatusChanged(e);


            playbackEventArgs p = new playbackEventArgs();

            p.status = playbackStatus.stop;
         }


         return client;
      }

      /// <summary>
      /// Returns an empty string when the host does not answer ping, the bare address text when the
      /// property query fails, and otherwise the name plus the version. For example, name XBMC with
      /// major 12 and minor 2 gives "XBMC 12.2 " followed by the tag.
      /// </summary>
      public async Task<string> getConnectedHostProperties()
      {
         string ret = "";
         try
         {

            if (XbmcNetworking.isHostOnline(ipaddress))
            {
               ret = ipaddress.ToString();
               // A new HTTP JSON-RPC client is built on each call with the configured credentials,
               // separate from the notification socket.
               Client client = new Client(ipaddress.ToString(), httpPort, xbmcusername, xbmcpassword);

               Application.Property.Name[] appproperties = new Application.Property.Name[2] { Application.Property.Name.name, Application.Property.Name.version };

               Application.Property.Value appProps = await client.Application.GetProperties(appproperties);

               ret = appProps.name + " " + appProps.version.major + "." + appProps.version.minor + " " + appProps.version.tag;
            }
            else
            {
               Console.WriteLine("xbmc host is offline");
            }
         }
         catch (Exception e)
         {
            Console.WriteLine("Error getting XBMC Properties: " + e.Message);
         }

         return ret;
      }
   }


}
