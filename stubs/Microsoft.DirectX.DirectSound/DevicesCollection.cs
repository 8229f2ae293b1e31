// Plain stand-in for Managed DirectX's DirectSound device list (a sound device is not rebuilt):
// it lists only the system's default device, which is mplayer's "-ao dsound:device=0". Only the
// members MoviePoster uses.
using System.Collections;

namespace Microsoft.DirectX.DirectSound
{
    public struct DeviceInformation
    {
        public string Description { get; set; }
    }

    public class DevicesCollection : IEnumerable
    {
        public IEnumerator GetEnumerator()
        {
            yield return new DeviceInformation { Description = "Primary Sound Driver" };
        }
    }
}
