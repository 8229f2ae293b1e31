using System.Collections.Generic;
using System.Drawing;

namespace TicketPrinter
{
    /*
     * A ticket or info-card layout. A .ticx file is a zip of layout.xml and the images it names;
     * layout.xml reads:
     *
     *   <ticket width="1000" height="1500" color="#000000" background="back.jpg">
     *     <image x="0" y="0" width="1000" height="560" src="frame.png" />
     *     <image x="40" y="40" width="920" height="480" bind="background" />
     *     <text x="40" y="600" width="920" height="80" font="Arial" size="40" bold="true"
     *           color="#FFFFFF" align="center">{title}</text>
     *   </ticket>
     *
     * Sizes and positions are pixels of the card; color and background (a file beside
     * layout.xml, drawn over the whole card) are optional, as are a text's font (Arial), size
     * (24), bold (false), color (#FFFFFF) and align (left, center or right). An image shows
     * either a file beside layout.xml (src) or the title's art (bind: poster, background or
     * logo), stretched to its box. A text's placeholders are filled by bindFields: {title},
     * {tagline}, {mpaa}, {runtime}, {studio}, {plot}, {cast}, {rating}.
     */
    public class TicketLayout
    {
        public int width;
        public int height;
        public Color backgroundColor = Color.Black;
        public string backgroundFile;
        public List<TicketField> fields = new List<TicketField>();
    }

    public class TicketField
    {
        public bool isImage;
        public Rectangle bounds;
        // text fields
        public string text = "";
        public string font = "Arial";
        public float size = 24;
        public bool bold;
        public Color color = Color.White;
        public StringAlignment align = StringAlignment.Near;
        // image fields: a file of the layout, or the art bindFields sets for a bind name
        public string src;
        public string bind;
        public Image image;
    }
}
