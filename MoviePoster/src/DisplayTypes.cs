namespace MoviePoster
{
    /// <summary>
    /// A display's window type. displayconfig.xml and the remote's display form store it as its
    /// number, in the order of the Layout list of the display settings (DisplayConfigTab).
    /// </summary>
    public enum displayLayout { portrait, portraitvlc, landscape, webportrait, weblandscape }

    /// <summary>
    /// What a display shows in its group; stored as its number. primary, auxilary and info are the
    /// choices of the display settings; the views start as NORMAL (WebView) or controlable
    /// (MainWindow) until setDisplayFunction gives them their configured one.
    /// </summary>
    public enum displayFunction { primary, auxilary, info, NORMAL, controlable }

    /// <summary>
    /// The action an irCommand runs.
    /// </summary>
    public delegate void Irfunction();
}
