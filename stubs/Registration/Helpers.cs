// Plain helper of the licence client stand-in: reads a text resource embedded in the calling
// assembly. It returns null when the assembly holds no such resource (MoviePoster ships no key).
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Registration
{
    public static class Helpers
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetResourceString(string resourceName)
        {
            using (Stream stream = Assembly.GetCallingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    return null;
                }
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
