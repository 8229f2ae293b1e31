using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace MediaPlayerInterface
{
    /// <summary>
    /// One plug-in setting as its config.xml holds it. datatype picks the editor: bool, string,
    /// int, maskedstring, combo (a choice of settingOptions) or button (settingData is the
    /// command it runs).
    /// </summary>
    public class MediaPlayerSetting
    {
        public int settingorder { get; set; }
        public string datatype { get; set; }
        public string settingName { get; set; }
        public string settingDescription { get; set; }
        public string settingData { get; set; }
        public List<string> settingOptions { get; set; } = new List<string>();
    }

    /// <summary>
    /// A plug-in's settings and the folder of its config.xml, shaped
    /// &lt;settings&gt;&lt;setting&gt;&lt;settingorder/&gt;&lt;datatype/&gt;&lt;settingname/&gt;&lt;settingdescription/&gt;&lt;settingdata/&gt;&lt;/setting&gt;...&lt;/settings&gt;.
    /// </summary>
    public class MediaPlayerSettings
    {
        public List<MediaPlayerSetting> settingsList { get; set; } = new List<MediaPlayerSetting>();
        public string pluginName { get; set; }
        /// <summary>The folder that holds config.xml.</summary>
        public string fileLocation { get; set; }
        public MediaPlayerInterface.IMediaPlayerInterface plugin { get; set; }

        /// <summary>
        /// Reads &lt;folder&gt;/config.xml, settings sorted by settingorder (equal orders keep
        /// their file order). A missing file gives an empty list.
        /// </summary>
        public static List<MediaPlayerSetting> getSettingsFromFile(string folder)
        {
            string file = Path.Combine(folder, "config.xml");
            if (!File.Exists(file))
            {
                return new List<MediaPlayerSetting>();
            }
            return XDocument.Load(file).Root.Elements("setting").Select(s =>
            {
                int order;
                int.TryParse((string)s.Element("settingorder"), out order);
                return new MediaPlayerSetting
                {
                    settingorder = order,
                    datatype = (string)s.Element("datatype") ?? "",
                    settingName = (string)s.Element("settingname") ?? "",
                    settingDescription = (string)s.Element("settingdescription") ?? "",
                    settingData = (string)s.Element("settingdata") ?? ""
                };
            }).OrderBy(s => s.settingorder).ToList();
        }

        /// <summary>Writes the settings, in list order, over &lt;folder&gt;/config.xml.</summary>
        public static void saveSettingsToFile(List<MediaPlayerSetting> settings, string folder)
        {
            XDocument doc = new XDocument(new XDeclaration("1.0", null, null),
                new XElement("settings", settings.Select(s => new XElement("setting",
                    new XElement("settingorder", s.settingorder),
                    new XElement("datatype", s.datatype),
                    new XElement("settingname", s.settingName),
                    new XElement("settingdescription", s.settingDescription),
                    new XElement("settingdata", s.settingData)))));
            doc.Save(Path.Combine(folder, "config.xml"));
        }
    }
}
