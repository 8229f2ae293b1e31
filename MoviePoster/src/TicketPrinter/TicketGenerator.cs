/*
 * Builds a card image from an XML layout in three steps. importExsistingLayout parses the layout
 * file into a TicketLayout of positioned text and image fields. bindFields fills text placeholders
 * and attaches the title's art to bound image fields, and createTicket paints everything onto a
 * new bitmap. bindFields changes and returns the same TicketLayout, so a layout must be imported
 * again for each title, because once bound its placeholders are gone.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Xml;
using MoviePosterCommon;

namespace TicketPrinter
{
    /// <summary>
    /// Makes a ticket or info-card image from a layout (see TicketLayout for layout.xml).
    /// </summary>
    public static class TicketGenerator
    {
        /// <summary>
        /// Reads layout.xml; the files it names are taken from its folder.
        /// </summary>
        public static TicketLayout importExsistingLayout(string layoutLocation)
        {
            // Relative background and src paths are resolved against this folder, so a layout
            // works wherever it was extracted.
            string folder = Path.GetDirectoryName(layoutLocation);
            XmlDocument doc = new XmlDocument();
            doc.Load(layoutLocation);
            XmlElement root = doc.DocumentElement;

            TicketLayout layout = new TicketLayout();
            // GetAttribute returns an empty string when the attribute is missing, and
            // Convert.ToInt32 throws FormatException on it, so width and height are required.
            layout.width = Convert.ToInt32(root.GetAttribute("width"));
            layout.height = Convert.ToInt32(root.GetAttribute("height"));
            if (root.HasAttribute("color"))
            {
                layout.backgroundColor = ColorTranslator.FromHtml(root.GetAttribute("color"));
            }
            if (root.HasAttribute("background"))
            {
                layout.backgroundFile = Path.Combine(folder, root.GetAttribute("background"));
            }

            // OfType skips comments and text nodes. Every child element becomes a field, and any
            // element not named "image" is treated as text.
            foreach (XmlElement element in root.ChildNodes.OfType<XmlElement>())
            {
                TicketField field = new TicketField();
                field.isImage = element.Name == "image";
                // Every field needs x, y, width and height; a missing one throws for the same
                // reason as the layout's size.
                field.bounds = new Rectangle(Convert.ToInt32(element.GetAttribute("x")), Convert.ToInt32(element.GetAttribute("y")),
                    Convert.ToInt32(element.GetAttribute("width")), Convert.ToInt32(element.GetAttribute("height")));

                if (field.isImage)
                {
                    if (element.HasAttribute("src"))
                    {
                        field.src = Path.Combine(folder, element.GetAttribute("src"));
                    }
                    // bind is empty when absent, so bindFields leaves the field's image unset and
                    // createTicket falls back to src.
                    field.bind = element.GetAttribute("bind");
                }
                else
                {
                    // InnerText keeps placeholders such as {title} for bindFields to replace.
                    field.text = element.InnerText;
                    if (element.HasAttribute("font")) { field.font = element.GetAttribute("font"); }
                    // The invariant culture makes "12.5" parse the same on any system locale.
                    if (element.HasAttribute("size")) { field.size = Convert.ToSingle(element.GetAttribute("size"), System.Globalization.CultureInfo.InvariantCulture); }
                    if (element.HasAttribute("bold")) { field.bold = Convert.ToBoolean(element.GetAttribute("bold")); }
                    if (element.HasAttribute("color")) { field.color = ColorTranslator.FromHtml(element.GetAttribute("color")); }
                    // Any other value, including a missing align, keeps the field's existing
                    // alignment.
                    switch (element.GetAttribute("align"))
                    {
                        case "center": field.align = StringAlignment.Center; break;
                        case "right": field.align = StringAlignment.Far; break;
                    }
                }
                layout.fields.Add(field);
            }
            return layout;
        }

        /// <summary>
        /// Fills the layout's placeholders from the title and loads the title's art into the bound
        /// images; the program's one call passes no showtime, settings or seats, so they are not read.
        /// </summary>
        public static TicketLayout bindFields(TicketLayout layout, PosterDisplayObject movie, DateTime showtime, Settings settings, List<string> seats)
        {
            Dictionary<string, string> values = new Dictionary<string, string>
            {
                { "{title}", movie.title },
                { "{tagline}", movie.tagline },
                { "{mpaa}", movie.mpaaRating },
                { "{runtime}", movie.runtime },
                { "{studio}", movie.studio },
                { "{plot}", string.IsNullOrEmpty(movie.plotOutline) ? movie.plot : movie.plotOutline },
                { "{cast}", movie.cast == null ? "" : string.Join(", ", movie.cast.Keys) },
                { "{rating}", movie.userRating > 0 ? movie.userRating.ToString("0.#") : "" },
            };

            foreach (TicketField field in layout.fields)
            {
                if (!field.isImage)
                {
                    foreach (KeyValuePair<string, string> value in values)
                    {
                        // Null values become empty strings, so a missing tagline removes its
                        // placeholder instead of leaving the raw token on the card.
                        field.text = field.text.Replace(value.Key, value.Value ?? "");
                    }
                }
                else if (field.bind == "poster" && movie.poster != null)
                {
                    // The poster is a WPF bitmap; re-encoding it to PNG in memory is how it
                    // becomes a GDI+ Bitmap that Graphics can draw.
                    MemoryStream stream = new MemoryStream();
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(movie.poster));
                    encoder.Save(stream);
                    field.image = new Bitmap(stream);
                }
                else if (field.bind == "background" || field.bind == "logo")
                {
                    // A missing or empty art path makes loadImage return null, and createTicket
                    // then draws the field's src file instead.
                    field.image = loadImage(field.bind == "logo" ? movie.logo : movie.background);
                }
            }
            return layout;
        }

        /// <summary>
        /// Draws the card: the background colour and file, then each field in layout order. The
        /// program's one call passes ticket 1 and no fields to skip, so neither is read.
        /// </summary>
        public static Image createTicket(TicketLayout layout, int ticketNumber, List<int> skipFields)
        {
            // The caller owns the returned bitmap and must dispose it.
            Bitmap card = new Bitmap(layout.width, layout.height);
            using (Graphics g = Graphics.FromImage(card))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                // The clear comes first so the colour shows wherever the background file is
                // missing or transparent.
                g.Clear(layout.backgroundColor);

                using (Image background = loadImage(layout.backgroundFile))
                {
                    if (background != null)
                    {
                        g.DrawImage(background, 0, 0, layout.width, layout.height);
                    }
                }

                foreach (TicketField field in layout.fields)
                {
                    if (field.isImage)
                    {
                        // The file is only loaded when nothing was bound, and it is disposed right
                        // after drawing. A bound field.image belongs to the layout and is left
                        // alone here.
                        using (Image fileImage = field.image == null ? loadImage(field.src) : null)
                        {
                            Image image = field.image ?? fileImage;
                            if (image != null)
                            {
                                g.DrawImage(image, field.bounds);
                            }
                        }
                    }
                    else
                    {
                        // The size is in pixels, so text keeps its place in the bounds whatever
                        // the screen DPI.
                        using (Font font = new Font(field.font, field.size, field.bold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel))
                        using (SolidBrush brush = new SolidBrush(field.color))
                        using (StringFormat format = new StringFormat { Alignment = field.align, Trimming = StringTrimming.EllipsisWord })
                        {
                            g.DrawString(field.text, font, brush, field.bounds, format);
                        }
                    }
                }
            }
            return card;
        }

        /// <summary>
        /// Deletes the layout folders extracted into the temp folder.
        /// </summary>
        public static void clearTempFiles(string tempFolder)
        {
            // Only subfolders are deleted, each with everything inside it; files directly in
            // tempFolder remain.
            foreach (string folder in Directory.GetDirectories(tempFolder))
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// A copy of the image file, so the file itself is not held open; null when there is none.
        /// </summary>
        private static Image loadImage(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            // Image.FromFile keeps the file locked until it is disposed. Copying into a new Bitmap
            // and disposing the original releases the file, so the temp folders can be deleted
            // later.
            using (Image image = Image.FromFile(path))
            {
                return new Bitmap(image);
            }
        }
    }
}
