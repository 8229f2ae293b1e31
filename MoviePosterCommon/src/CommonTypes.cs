namespace MoviePosterCommon
{
    /// <summary>Extra artwork of a title (fanart.tv or TMDb addresses, or the cached file names).</summary>
    public class ExtraArtObject
    {
        public string backgroundImage { get; set; }
        public string bannerImage { get; set; }
        public string logo { get; set; }
        public string discImage { get; set; }
    }

    /// <summary>A header choice offered to the web remote: its id, shown name and image address.</summary>
    public class PosterDisplayHeaderObject
    {
        public PosterDisplayHeader id { get; set; }
        public string Name { get; set; }
        public string Imagepath { get; set; }
    }

    /// <summary>
    /// The keys of the web services the program calls. These are placeholders: each user puts in
    /// keys of their own.
    /// </summary>
    public static class APIKeys
    {
        public static string tmdbkey = "YOUR_TMDB_API_KEY";
        public static string fanartTVkey = "YOUR_FANARTTV_API_KEY";
        public static string rottenTomatoeskey = "YOUR_ROTTENTOMATOES_API_KEY";
    }
}
