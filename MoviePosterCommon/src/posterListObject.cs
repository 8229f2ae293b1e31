namespace MoviePosterCommon
{
    /// <summary>
    /// One entry of a poster list: the id a poster is cached and shown under, with where it came
    /// from. Two entries are equal when their posterid matches, whatever their title or source, so
    /// Contains and Distinct drop the same poster reached through two sources.
    /// </summary>
    public class posterListObject
    {
        public string posterid { get; set; }
        public string title { get; set; }
        public string source { get; set; }
        public string webThumbnail { get; set; }
        public string preferreddisplayid { get; set; }
        public bool? cached { get; set; }

        public posterListObject(string posterid, string title, string source, string webThumbnail = "", string preferreddisplayid = "", bool? cached = null)
        {
            this.posterid = posterid;
            this.title = title;
            this.source = source;
            this.webThumbnail = webThumbnail;
            this.preferreddisplayid = preferreddisplayid;
            this.cached = cached;
        }

        public override bool Equals(object obj)
        {
            posterListObject other = obj as posterListObject;
            return other != null && other.posterid == posterid;
        }

        public override int GetHashCode()
        {
            return posterid == null ? 0 : posterid.GetHashCode();
        }
    }
}
