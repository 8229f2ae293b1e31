/*
 * Builds a throwaway layout folder with a 4×4 red PNG and a layout.xml, imports it with
 * TicketGenerator, renders a ticket and checks its size, image, background and text pixels. It
 * then calls clearTempFiles on the root and expects every subfolder gone.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using TicketPrinter;
using Xunit;

namespace MoviePoster.Tests
{
    public class TicketGeneratorTests
    {
        [Fact]
        public void DrawsTheCardFromLayoutXmlThenClearsTheTempFolder()
        {
            // The GUID in "N" form makes the folder name unique per run.
            string temp = Path.Combine(Path.GetTempPath(), "tickets" + Guid.NewGuid().ToString("N"));
            string layoutFolder = Path.Combine(temp, "infodisplay_1");
            Directory.CreateDirectory(layoutFolder);
            using (var red = new Bitmap(4, 4))
            {
                using (var g = Graphics.FromImage(red)) { g.Clear(Color.Red); }
                red.Save(Path.Combine(layoutFolder, "frame.png"), ImageFormat.Png);
            }
            File.WriteAllText(Path.Combine(layoutFolder, "layout.xml"),
                "<ticket width=\"200\" height=\"100\" color=\"#0000FF\">"
                + "<image x=\"0\" y=\"0\" width=\"50\" height=\"50\" src=\"frame.png\" />"
                + "<text x=\"0\" y=\"60\" width=\"200\" height=\"40\" size=\"30\" color=\"#FFFFFF\">Showing</text></ticket>");

            TicketLayout layout = TicketGenerator.importExsistingLayout(Path.Combine(layoutFolder, "layout.xml"));
            using (var card = (Bitmap)TicketGenerator.createTicket(layout, 1, new List<int>()))
            {
                Assert.Equal(new Size(200, 100), card.Size);
                Assert.Equal(Color.Red.ToArgb(), card.GetPixel(25, 25).ToArgb());
                // Pixel (125,25) lies outside the 50×50 image and above the text box at y 60, so
                // only the ticket's #0000FF background shows there.
                Assert.Equal(Color.Blue.ToArgb(), card.GetPixel(125, 25).ToArgb());
                // Scans the whole 200×40 text box for any non-blue pixel, since exact glyph pixels
                // depend on the font.
                bool textDrawn = Enumerable.Range(0, 200).Any(x => Enumerable.Range(60, 40).Any(y => card.GetPixel(x, y).ToArgb() != Color.Blue.ToArgb()));
                Assert.True(textDrawn);
            }

            TicketGenerator.clearTempFiles(temp);
            // Only subfolders are expected removed; the root itself is left for Directory.Delete.
            Assert.Empty(Directory.GetDirectories(temp));
            Directory.Delete(temp);
        }
    }
}
