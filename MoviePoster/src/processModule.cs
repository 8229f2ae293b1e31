/*
 * Turns incoming requests into typed events: each private handler wraps a single string in an
 * InputEventArgs and raises the matching event, so subscribers receive only that string as the
 * event data. Most handlers pass their argument through unchanged. handleShowMovieByName first
 * rewrites spoken number words as digits, then looks for an IMDb id in the local cache and,
 * failing that, through a TMDb search, before raising showPoster. handleCachePoster raises one
 * cachePoster event per id in its list.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

using HttpServer;
using HttpServer.Modules;
using MoviePosterCommon;

namespace MoviePoster
{
    partial class processModule : IModule
    {
        /// <summary>
        /// Assigned only by the constructor.
        /// </summary>
        PosterController controller;
        /// <summary>
        /// Built from the blacklist location each time a processModule is constructed.
        /// </summary>
        customList blackListedMovies = new customList(locations.blacklistLocation);

        /// <summary>
        /// Raised by handleControl with the raw control string.
        /// </summary>
        public event EventHandler input;
        protected virtual void OnInput(EventArgs e)
        {
            // The delegate is copied to a local first, so a subscriber removing itself between the
            // null check and the call cannot make the call throw NullReferenceException; every OnX
            // method below follows the same pattern.
            EventHandler handler = input;
            if (handler != null)
            {
                // Listeners get this module as sender and must cast e to InputEventArgs to read
                // the string.
                handler(this, e);
            }
        }

        public event EventHandler showWebpage;
        protected virtual void OnShowWebPage(EventArgs e)
        {
            EventHandler handler = showWebpage;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler showPoster;
        protected virtual void OnShowPoster(EventArgs e)
        {
            EventHandler handler = showPoster;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler showUserPoster;
        protected virtual void OnShowUserPoster(EventArgs e)
        {
            EventHandler handler = showUserPoster;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler showGame;
        protected virtual void OnShowGame(EventArgs e)
        {
            EventHandler handler = showGame;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler showTv;
        protected virtual void OnShowTV(EventArgs e)
        {
            EventHandler handler = showTv;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler cachePoster;
        protected virtual void OnCachePoster(EventArgs e)
        {
            EventHandler handler = cachePoster;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler copyPoster;
        protected virtual void OnCopyPoster(EventArgs e)
        {
            EventHandler handler = copyPoster;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler selectCustomList;
        protected virtual void OnSelectCustomList(EventArgs e)
        {
            EventHandler handler = selectCustomList;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        
        public event EventHandler disablePoster;
        protected virtual void OnDisablePoster(EventArgs e)
        {
            EventHandler handler = disablePoster;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler deletePoster;
        protected virtual void OnDeletePoster(EventArgs e)
        {
            EventHandler handler = deletePoster;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        // constructor
        public processModule(PosterController c)
        {
            // The controller is stored as given; this constructor does not check it for null.
            controller = c;
        }

        private void handleControl(String input)
        {
            // Only the input field is set; handleShowMovieByName is the only handler here that
            // does any work before raising its event.
            InputEventArgs arg = new InputEventArgs();
            arg.input = input;
            OnInput(arg);
        }

        private void handleSetCustomList(String input)
        {
            InputEventArgs arg = new InputEventArgs();
            arg.input = input;
            OnSelectCustomList(arg);
        }

        private void handleShowWebPage(String address)
        {
            InputEventArgs arg = new InputEventArgs();
            arg.input = address;
            OnShowWebPage(arg);
        }

        private void handleShowMovie(String imdbid)
        {
            InputEventArgs arg = new InputEventArgs();
            arg.input = imdbid;
            OnShowPoster(arg);
        }

        /// <summary>
        /// Always raises showPoster, even when nothing matches; in that case the id sent is the
        /// empty string that imdbid starts with.
        /// </summary>
        private void handleShowMovieByName(String searchString)
        {
            InputEventArgs arg = new InputEventArgs();
            String imdbid = "";
            bool bFound = false;

            // The table is rebuilt on every call and holds the words one through twenty plus
            // "twenty one", all as distinct keys.
            Dictionary<String, String> numbers = new Dictionary<String, String>();
            numbers.Add("one", "1");
            numbers.Add("two", "2");
            numbers.Add("three", "3");
            numbers.Add("four", "4");
            numbers.Add("five", "5");
            numbers.Add("six", "6");
            numbers.Add("seven", "7");
            numbers.Add("eight", "8");
            numbers.Add("nine", "9");
            numbers.Add("ten", "10");
            numbers.Add("eleven", "11");
            numbers.Add("twelve", "12");
            numbers.Add("thirteen", "13");
            numbers.Add("fourteen", "14");
            numbers.Add("fifteen", "15");
            numbers.Add("sixteen", "16");
            numbers.Add("seventeen", "17");
            numbers.Add("eighteen", "18");
            numbers.Add("nineteen", "19");
            numbers.Add("twenty", "20");
            numbers.Add("twenty one", "21");

            // Example: "Ocean's%20Eleven" becomes "ocean's eleven" here and "ocean's 11" after the
            // loop below, matching titles that are stored with digits.
            String newSearch = searchString.Replace("%20", " ").ToLower();
            // Longer number words are replaced first, so "twenty one" becomes "21" rather than "20
            // 1", and "seventeen" becomes "17" rather than "7teen".
            // Only whole words are replaced, so "often" keeps its "ten"; "%20" counts as a break.
            foreach (KeyValuePair<String, String> kvp in numbers.OrderByDescending(n => n.Key.Length))
            {
                newSearch = Regex.Replace(newSearch, @"(?<!\p{L})" + Regex.Escape(kvp.Key) + @"(?!\p{L})", kvp.Value);
            }

            //look in local db, then online in tmdb
            List<PosterDisplayObject> localResults = PosterUtilities.nfo_tools.getPosterDisplayObjectsFromCache(false, newSearch, 0, 10, "title_asc");

            foreach (PosterDisplayObject pdo in localResults)
            {
                // The first cached result with an id longer than one character wins; bFound stops
                // later results from overwriting it, although the loop still runs to the end of
                // the list.
                if (pdo.imdbid != null && pdo.imdbid.Length > 1 && bFound == false)
                {
                    bFound = true;
                    imdbid = pdo.imdbid;
                }
            }
            //now try online Tmdb
            if (bFound == false)
            {
                // This second search string starts again from the original searchString,
                // lowercased, and is not the decoded string that was sent to the cache.
                newSearch = searchString.ToLower();
                foreach (KeyValuePair<String, String> kvp in numbers.OrderByDescending(n => n.Key.Length))
                {
                    newSearch = Regex.Replace(newSearch, @"(?<!\p{L})" + Regex.Escape(kvp.Key) + @"(?!\p{L})", kvp.Value);
                }
                // The TMDb search runs in the language set in the application settings, so the
                // same title may give different results under another setting.
                List<WatTmdb.V3.TmdbMovie> tmdbResult = PosterUtilities.nfo_tools.tmdbSearch(newSearch, Properties.Settings.Default.language);
                foreach (WatTmdb.V3.TmdbMovie tm in tmdbResult)
                {
                    // The same first-match rule as the cache loop applies, using the TMDb imdb_id
                    // field.
                    if (tm.imdb_id != null && tm.imdb_id.Length > 1 && bFound == false)
                    {
                        bFound = true;
                        imdbid = tm.imdb_id;
                    }
                }
            }

            // imdbid holds either the first id found in the cache, the first id found on TMDb, or
            // "" if neither search found one.
            arg.input = imdbid;
            OnShowPoster(arg);
        }

        private void handleShowUserPoster(String file)
        {
            InputEventArgs arg = new InputEventArgs();
            arg.input = file;
            OnShowUserPoster(arg);
        }

        private void handleShowGame(String title)
        {
            InputEventArgs arg = new InputEventArgs();
            arg.input = title;
            OnShowGame(arg);
        }

        private void handleShowTVPoster(String title)
        {
            InputEventArgs arg = new InputEventArgs();
            arg.input = title;
            OnShowTV(arg);
        }

        private void handleCachePoster(List<String> imdbids)
        {
            // Events are raised in list order, one per entry; an empty list raises none, and
            // duplicate ids raise duplicate events.
            foreach (String imdbid in imdbids)
            {
                InputEventArgs arg = new InputEventArgs();
                arg.input = imdbid;
                OnCachePoster(arg);
            }
        }

        private void handleCopyPoster(String imdbid)
        {
            InputEventArgs arg = new InputEventArgs();
            arg.input = imdbid;
            OnCopyPoster(arg);
        }
    }
}
