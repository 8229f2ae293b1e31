/*
 * Holds the program's shared data types and two small collection helpers. Display and
 * display-group settings are plain property bags. `CommandMessage` packs a command byte, packet
 * header and up to 60 parameter bytes into one 65-byte buffer for a USB HID call. `irCommand` and
 * `displayGroup` pair a name with a delegate to run or a list of views to manage. `Transitions`
 * keeps two static lists that every part of the process shares. The helpers cap a `Stack` or a
 * concurrent queue at a fixed count, and `statusMessage` stamps a message with the local time and
 * a new GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;


namespace MoviePoster
{
    /// <summary>
    /// Because this is a struct, assigning it or passing it by value copies every setting, so
    /// changing a copy leaves the stored value as it was.
    /// </summary>
    public struct displayConfig
    {
        public int displayid
        { get; set; }
        public displayLayout layout
        { get; set; }
        public double xpos
        { get; set; }
        public double ypos
        { get; set; }
        public double height
        { get; set; }
        public double width
        { get; set; }
        public int rotation
        { get; set; }
        public bool onlyShowOnMonitor
        { get; set; }
        public int monitorid
        { get; set; }
        public bool showtrailers
        { get; set; }
        public bool showmotionposters
        { get; set; }
        public bool startmaximized
        { get; set; }
        public int audiodevice
        { get; set; }
        public string audiodevicename
        { get; set; }
        public string displaygroupid
        { get; set; }
        public bool showtrivia
        { get; set; }
        public bool showshowtimes
        { get; set; }
        public displayFunction function
        { get; set; }
        public string friendlyname
        { get; set; }
        public bool autostartcast
        { get; set; }
        public string castdevicename
        { get; set; }
    }
    public class displayGroupConfig
    {
        /// <summary>
        /// Starts with group id 0 and an empty name rather than null, so callers can read
        /// `friendlyname` without a null check.
        /// </summary>
        public displayGroupConfig() 
        {
            displaygroupid = 0;
            friendlyname = "";
        }
        public int displaygroupid
        { get; set; }
        public string friendlyname
        { get; set; }
    }

    class Transitions
    {
        /// <summary>
        /// Both lists are static, so every user of the class reads and changes the same two lists
        /// for the whole process.
        /// </summary>
        public static List<TransitionEffects.TransitionEffect> list = new List<TransitionEffects.TransitionEffect>();
        public static List<TransitionEffects.TransitionEffect> active = new List<TransitionEffects.TransitionEffect>();
    }

    public class CommandMessage : UsbHid.USB.Classes.Messaging.IMesage
    {
        private byte[] _parameters;
        public byte length;
        public byte numPackets;
        public byte packetIndex;

        /// <summary>
        /// Builds a new buffer on each read, so changes made to a returned array never reach the
        /// message.
        /// </summary>
        public byte[] MessageData
        {
            get { return GetMessageData(); }
        }

        /// <summary>
        /// The layout is byte 0 always zero, byte 1 the command, bytes 2 to 4 the length, packet
        /// count and packet index, and parameters from byte 5. Sixty parameter bytes end exactly at
        /// index 64. For example, command 0x10 with parameters {1, 2} gives data[5]=1 and
        /// data[6]=2, and the rest stays zero.
        /// </summary>
        private byte[] GetMessageData()
        {
            byte[] data = new byte[65];
            data[0] = 0;
            data[1] = Command;
            data[2] = length;
            data[3] = numPackets;
            data[4] = packetIndex;
            // With no parameters set, bytes 5 to 64 keep the zeros of the new array.
            if (Parameters != null)
            {
                Array.Copy(Parameters, 0, data, 5, Parameters.Length);
            }
            return data;
        }

        public byte Command
        { get; set; }

        public byte[] Parameters
        {
            get { return _parameters; }
            set
            {
                // A null value fails on `.Length` with a NullReferenceException before either
                // range check. The 1 to 60 range keeps the parameters inside the buffer after its
                // 5-byte header.
                if (value.Length < 1)
                    throw new ArgumentOutOfRangeException("value", "Paramater needs to be at least 1 byte long");
                if (value.Length > 60)
                    throw new ArgumentOutOfRangeException("value", "Paramater canot be longer than 60 bytes");
                _parameters = value;
            }
        }

        /// <summary>
        /// Defaults describe a single packet at index 0 with length 0 and no parameters.
        /// </summary>
        public CommandMessage(byte command)
        {
            Command = command;
            length = 0;
            numPackets = 1;
            packetIndex = 0;
        }

        /// <summary>
        /// Chains to the one-argument constructor and then overwrites its defaults. The parameters
        /// go through the property setter, so the 1 to 60 byte check still applies.
        /// </summary>
        public CommandMessage(byte command, byte length, byte numpackets, byte index, byte[] parameters)
            : this(command)
        {
            this.length = length;
            numPackets = numpackets;
            packetIndex = index;
            Parameters = parameters;
        }
    }

    public class irCommand
    {
        public string name
        { get; set; }
        public string irCode
        { get; set; }
        public Irfunction function
        { get; set; }
        public int sort
        { get; set; }

        public irCommand()
        {
            name = "irCommand";
            irCode = null;
            sort = 0;
        }

        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Calls the `function` delegate directly, so an `irCommand` whose function was never
        /// assigned throws when executed.
        /// </summary>
        public void Execute()
        {
            function();
        }
    }

    public class displayGroup
    {
        public string name
        { get; set; }
        public object tag
        { get; set; }
        public List<IMoviePosterView> views
        { get; set; }
        public bool isActive
        { get; set; }

        public displayGroup()
        {
            name = "DisplayGroup";
            tag = null;
            views = new List<IMoviePosterView>();
            isActive = true;
        }

        public displayGroup(string name, List<IMoviePosterView> views)
        {
            this.name = name;
            tag = null;
            // A null list is replaced with an empty one, so `addView` and `removeView` can always
            // use `views`.
            this.views = views ?? new List<IMoviePosterView>();
            isActive = true;
        }

        public void addView(IMoviePosterView view)
        {
            views.Add(view);
        }

        /// <summary>
        /// Removes only the first matching view, and swallows any exception, so failures here are
        /// silent.
        /// </summary>
        public void removeView(IMoviePosterView view)
        {
            try
            {
                if (views.Contains(view))
                    views.Remove(view);
            }
            catch { }
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// Keeps only the `trimCount` items nearest the top and leaves smaller stacks untouched.
        /// `ToArray` lists items top first, `Take` keeps the top ones, and `Reverse` restores push
        /// order. For example, pushing 1 to 5 and trimming to 2 gives {5,4}, reversed to {4,5}, and
        /// pushing these leaves 5 on top as before.
        /// </summary>
        public static void Trim<T>(this Stack<T> stack, int trimCount)
        {
            if (stack.Count <= trimCount)
                return;

            T[] kept = stack.ToArray().Take(trimCount).Reverse().ToArray();
            stack.Clear();
            foreach (T item in kept)
                stack.Push(item);
        }
    }

    public class FixedSizedQueue<T>
    {
        public int Size
        { get; private set; }

        private readonly object privateLockObject = new object();
        /// <summary>
        /// The queue is public, so items added to it directly bypass the size cap that `Enqueue`
        /// applies.
        /// </summary>
        public readonly ConcurrentQueue<T> queue = new ConcurrentQueue<T>();

        public FixedSizedQueue(int size)
        {
            Size = size;
        }

        /// <summary>
        /// Adds the item first, then drops the oldest items until the count is within `Size`. The
        /// lock makes concurrent callers trim one at a time. For example, with Size 3 and three
        /// items, a fourth pushes out the first, and with Size 0 every item is dropped at once.
        /// </summary>
        public void Enqueue(T obj)
        {
            queue.Enqueue(obj);
            lock (privateLockObject)
            {
                T overflow;
                while (queue.Count > Size)
                    queue.TryDequeue(out overflow);
            }
        }
    }

    public class statusMessage
    {
        public string id;
        public DateTime timestamp;
        public string message;

        /// <summary>
        /// Each instance gets the local creation time and a fresh GUID string as its id, and the
        /// JSON text is stored as given.
        /// </summary>
        public statusMessage(string messageJSON)
        {
            timestamp = DateTime.Now;
            id = Guid.NewGuid().ToString();
            message = messageJSON;
        }
    }
}
