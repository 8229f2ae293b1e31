/*
 * Named string values for artwork types and sort orders. getMovieData_old places its type and sort
 * arguments as given into its URL path.
 */
using System;

namespace fanartTV
{
    /// <summary>
    /// Static fields that are not readonly, each holding a lowercase artwork kind name.
    /// </summary>
    public struct Type
    {
        public static string all = "all";
        public static string movielogo = "movielogo";
        public static string movieart = "movieart";
        public static string moviebackground = "moviebackground";
        public static string hdmovielogo = "hdmovielogo";
        public static string hdmovieclearart = "hdmovieclearart";
        public static string moviebanner = "moviebanner";
        public static string moviethumb = "moviethumb";
        public static string moviedisc = "moviedisc";
    }

    public struct Sort
    {
        /// <summary>
        /// Sort orders are plain strings, not numbers.
        /// </summary>
        public static string mostPopular = "1";
        public static string newestFirst = "2";
        public static string oldestFirst = "3";
    }
}
