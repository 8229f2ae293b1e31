using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace MoviePosterCommon
{
    /// <summary>
    /// Conversions between GDI+ images and WPF bitmaps for the poster objects. Internal, so that
    /// code importing both MoviePosterCommon and MoviePoster still means the program's ImageGetter.
    /// </summary>
    internal static class ImageGetter
    {
        /// <summary>
        /// Re-encodes a GDI+ image as PNG in memory and decodes it into a frozen BitmapImage, so
        /// it can be handed to other threads. On failure the uninitialised BitmapImage comes back.
        /// </summary>
        public static BitmapImage GetBitmapFromImage(System.Drawing.Image image)
        {
            BitmapImage img = new BitmapImage();
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    ms.Position = 0;
                    img.BeginInit();
                    img.StreamSource = ms;
                    img.CacheOption = BitmapCacheOption.OnLoad;
                    img.EndInit();
                    img.Freeze();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in GetBitmapFromImage: " + ex.Message);
            }
            return img;
        }

        /// <summary>
        /// Drops the image's reference to its source stream by swapping in a one-byte stream; a
        /// frozen image refuses the change, which is ignored.
        /// </summary>
        public static void DisposeImage(BitmapImage image)
        {
            if (image != null)
            {
                try
                {
                    using (MemoryStream stream = new MemoryStream(new byte[1]))
                        image.StreamSource = stream;
                }
                catch { }
            }
        }
    }
}
