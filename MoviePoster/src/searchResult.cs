/*
 * Plain data for one search hit: type, id, title and image.
 */
using System;

namespace MoviePoster
{
   public class searchResult
    {
        public String type { get; set; }
        public String id { get; set; }
        public String title { get; set; }
        public String image { get; set; }
    }
}
