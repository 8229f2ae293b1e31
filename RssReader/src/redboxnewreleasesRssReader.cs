/*
 * Collects IMDb title ids from a feed and up to five numbered release pages by scanning their raw
 * text for IMDb links. All URLs are built first, then fetched in order; any exception stops the
 * rest, is printed, and the ids found so far are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace RssReader
{
    public static class redboxnewreleasesRssReader
    {
        static Uri baseurl = new Uri("http://www.redboxnewreleases.com/rss.xml");

        public static List<String> getList(int pages)
        {
            List<String> list = new List<String>();
            List<Uri> myurls = new List<Uri>();
            myurls.Add(baseurl);

            if(pages > 1)
            {
                int numpages = pages-1;

                for (int i = 0; i < numpages; i++)
                {
                    // Only i from 0 to 4 is added, so pages = 10 gives the feed plus release/0 to
                    // release/4.
                    if (i <= 4)
                    {
                        myurls.Add(new Uri("http://www.redboxnewreleases.com/release/"+i));
                    }
                }

            }

            try
            {
                using (WebClient webclient = new WebClient())
                {
                    foreach (Uri url in myurls)
                    {
                        string content = webclient.DownloadString(url);
                        while (content.Contains("http://www.imdb.com"))
                        {

                            int linkindex = content.IndexOf("http://www.imdb.com");
                            int linkendindex = content.IndexOf('"', linkindex);
                            string link = content.Substring(linkindex, linkendindex - linkindex);
                            // A link ending in /title/tt0111161/ yields tt0111161, since the cut
                            // starts just after the slash before tt and the trailing slash is
                            // trimmed.
                            string movieId = link.Substring(link.IndexOf("/tt") + 1).TrimEnd('/');
                            if (!list.Contains(movieId))
                                list.Add(movieId);
                            // Dropping text before the closing quote moves the search past this
                            // link.
                            content = content.Substring(linkendindex);
                        }

                    }
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("Error in getting list from redbox rss. " + e.Message);
            }
            return list;

        }

    }
}
