/*
 * Caches movie, show and game posters on disk and maintains the program's XML config files. Each
 * cached title gets a folder "<id>-<title>" under locations.movieCacheLocation, holding "<id>.nfo"
 * plus its images and trailers. cacheMovie saves the images, writes a fresh .nfo with writeNFO,
 * then lets cacheRatingInfo, cacheExtraArt and cacheExtraMovieInfo add elements; writeNFO must
 * come first because those only edit an existing file. ImportPosterDisplayObject reads an .nfo
 * back and feeds random picks, paged listings, purging and showtime art. The config files in
 * locations.systemLocation are loaded, edited and saved whole on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Drawing;
using System.Xml;
using System.Windows.Media.Imaging;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Threading;
using MoviePosterCommon;
using MoviePoster;
using fanartTV;
using xbox360MediaInterface;
using WatTmdb.V3;
using ShowtimeBox;

namespace PosterUtilities
{
    /// <summary>
    /// The class has no fields, so every method works only from its arguments, the application
    /// settings and the files on disk. Being static and not nested is what lets it declare the
    /// extension methods Shuffle, GetNextFilename and GetNextDirName.
    /// </summary>
    public static class nfo_tools
    {
        #region Helper Functions

        public static bool FilePathHasInvalidChars(string path)
        {
            // Returns false for null or empty input, so an empty path counts as valid here.
            // Callers that start with nfopath = "" rely on the File.Exists check that follows to
            // skip the work. Only the characters from GetInvalidPathChars are tested, not the
            // wider set that is invalid in a file name.
            return (!string.IsNullOrEmpty(path) && path.IndexOfAny(System.IO.Path.GetInvalidPathChars()) >= 0);
        }
        #endregion

        public static void setRating(string imdb, double rating)
        {
            string nfopath = "";
            string movieCachePath = "";
            // The pattern needs the id followed directly by a hyphen. Copies that copyPoster names
            // "<id>_1-<title>" are therefore not matched, while every folder whose name begins
            // "<imdb>-" is. Only the first folder returned is used.
            List<string> paths = Directory.GetDirectories(locations.movieCacheLocation, imdb + "-*").ToList();
            if (paths.Count > 0)
            {
                movieCachePath = paths[0];
            }

            // With no matching folder, movieCachePath is empty and Path.Combine yields the bare
            // file name. The log line and the File.Exists test below then refer to a path relative
            // to the current directory.
            PosterController.LogWriter.WriteLine("retrieving .nfo: " + Path.Combine(movieCachePath, imdb + ".nfo"));
            PosterDisplayObject display = new PosterDisplayObject();

            if (File.Exists(Path.Combine(movieCachePath, imdb + ".nfo")))
            {
                nfopath = Path.Combine(movieCachePath, imdb + ".nfo");
            }
            
            if (!FilePathHasInvalidChars(nfopath) && File.Exists(nfopath))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(nfopath);
                XmlNode MovieNode = doc.SelectSingleNode("movie");

                // A new element is appended even when one already exists, so repeated calls leave
                // several userRating elements. ImportPosterDisplayObject and
                // getMovieUserRatingFromNFO read them in order and keep the last one, which is the
                // one added here.
                XmlNode userratingNode = doc.CreateNode(XmlNodeType.Element, "userRating", null);
                userratingNode.InnerText = rating.ToString();
                MovieNode.AppendChild(userratingNode);

                // Save rewrites the whole file in place. Exceptions from Load or Save are not
                // caught here and reach the caller.
                doc.Save(nfopath);

            }

        }

        /// <summary>
        /// A linear scan by posterid using ordinal string equality, stopping at the first hit; an
        /// empty list gives false. getSimilarMovieIds uses it so that each id appears only once
        /// across its three sources.
        /// </summary>
        public static bool containsSimilar(List<posterListObject> list, posterListObject l)
        {
            bool retVal = false;

            foreach (posterListObject m in list)
            {
                if (m.posterid == l.posterid)
                {
                    retVal = true;
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Builds up to numtoget related titles for one IMDB id from TMDB, using three sources in
        /// turn: the other parts of the movie's collection, then page 1 of recommendations, then
        /// page 1 of similar movies. A later source is used only while the list is still short. The
        /// base movie and ids already listed are skipped. Errors on single titles are logged and
        /// skipped. An error fetching the base movie returns whatever has been collected, possibly
        /// an empty list.
        /// </summary>
        public static List<posterListObject> getSimilarMovieIds(string imdbid, string lang, int numtoget, bool gethumbs = false)
        {
            List<posterListObject> movies = new List<posterListObject>();
            // The client is created before the try so that all three sources share it. lang is
            // passed to the per-movie lookups so that titles come back in that language.
            Tmdb tmdb = new Tmdb(APIKeys.tmdbkey, lang);

            string coverimagepath = "";
            try
            {
                // Thumbnail URLs are the configured image base URL, then the size segment "w185",
                // then each movie's poster_path. If fetching the configuration fails, the empty
                // catch leaves coverimagepath as "" and thumbnails become the bare poster_path.
                TmdbConfiguration config = tmdb.GetConfiguration();
                string baseurl = config.images.base_url;
                string posterSize = "w185";
                coverimagepath = baseurl + posterSize;
            }
            catch
            {

            }

            try
            {
                if (imdbid != null && imdbid.Length > 0)
                {
                    string imdbidTmp = imdbid;

                    // Ids of copied posters carry a suffix after an underscore, as in
                    // "tt0000001_1". Only the part before it is an IMDB id that TMDB can look up,
                    // so "tt0000001_1" becomes "tt0000001".
                    if (imdbidTmp.Contains('_'))
                    {
                        imdbidTmp = imdbidTmp.Substring(0, imdbidTmp.IndexOf('_'));
                    }

                    // The base lookup passes an empty language, unlike the per-movie lookups. Its
                    // imdb_id drives the exclusion checks below, and its TMDB id drives the
                    // recommendation and similar requests.
                    TmdbMovie baseMovie = tmdb.GetMovieByIMDB(imdbidTmp, "");

                    BelongsToCollection collectionOb = baseMovie.belongs_to_collection;

                    // A movie outside any collection has belongs_to_collection null; then only
                    // recommendations and similar movies can fill the list.
                    if (collectionOb != null)
                    {
                        TmdbCollection details = tmdb.GetCollectionInfo(collectionOb.id, "");

                        if (details != null && details.parts != null && details.parts.Count > 0)
                        {
                            // Every part is fetched with GetMovieInfo even after the list is full,
                            // because the numtoget check sits just before the Add rather than
                            // before the fetch.
                            foreach (CollectionPart part in details.parts)
                            {
                                try
                                {
                                    TmdbMovie movie = tmdb.GetMovieInfo(part.id, lang);

                                    // isCached decides both where the thumbnail comes from and the
                                    // cached flag stored on the list entry.
                                    bool iscached = isCached(movie.imdb_id);

                                    string thumb = "";

                                    // These thumbnail rules are shared by all three loops. A
                                    // cached movie gets its cached thumbnail only when gethumbs is
                                    // true, and an empty string otherwise. An uncached movie
                                    // always gets the remote URL, for example the base URL +
                                    // "w185" + "/abc.jpg".
                                    if (gethumbs)
                                    {
                                        if (iscached)
                                        {
                                            thumb = getPosterDisplayObjectFromCache(movie.imdb_id, false).thumbnail;
                                        }
                                    }

                                    if (!iscached)
                                    {
                                        thumb = coverimagepath + movie.poster_path;
                                    }

                                    // The third argument labels where the entry came from, here
                                    // the collection. The recommended and similar loops pass their
                                    // own labels.
                                    posterListObject mMovie = new posterListObject(movie.imdb_id, movie.title, "Collection-themoviedb.org", thumb, "", iscached);

                                    if (!containsSimilar(movies, mMovie))
                                    {
                                        // The base movie is itself one of its collection's parts,
                                        // so this check drops it. A two-part collection therefore
                                        // adds at most one entry here.
                                        if (movie.imdb_id != baseMovie.imdb_id)
                                        {
                                            if (movies.Count < numtoget)
                                            {
                                                movies.Add(mMovie);
                                                Console.WriteLine("collection movie found for '" + baseMovie.title + "' : " + movie.imdb_id + "-" + part.title);
                                            }

                                        }
                                    }

                                    // Spaces successive TMDB requests at least 100 ms apart.
                                    // Filling 10 entries from this loop alone costs at least one
                                    // second of sleeping.
                                    System.Threading.Thread.Sleep(100);
                                }
                                catch (Exception Exc)
                                {
                                    Console.WriteLine("Error in get collection movies: " + Exc.Message);
                                }

                            }
                        }
                    }


                    // Reached only when the collection gave fewer than numtoget entries. Only the
                    // first page of results is read, so this source can add at most one page's
                    // worth.
                    if (movies.Count < numtoget)
                    {
                        TmdbRecommendedMovies recommended = tmdb.GetRecommendedMovies(baseMovie.id, 1, lang);
                        if (recommended != null && recommended.results != null)
                        {

                            foreach (RecommendedMovie rmovie in recommended.results)
                            {
                                // Unlike the collection loop, the count check comes before the
                                // fetch, so no lookup is made once the list is full. The foreach
                                // still runs to the end, doing nothing.
                                if (movies.Count < numtoget)
                                {
                                    try
                                    {
                                        TmdbMovie movie = tmdb.GetMovieInfo(rmovie.id, lang);

                                        bool iscached = isCached(movie.imdb_id);

                                        string thumb = "";

                                        if (gethumbs)
                                        {
                                            if (iscached)
                                            {
                                                thumb = getPosterDisplayObjectFromCache(movie.imdb_id, false).thumbnail;
                                            }
                                        }

                                        if (!iscached)
                                        {
                                            thumb = coverimagepath + movie.poster_path;
                                        }

                                        posterListObject mMovie = new posterListObject(movie.imdb_id, movie.title, "Recommended-themoviedb.org", thumb, "", iscached);

                                        if (!containsSimilar(movies, mMovie))
                                        {
                                            // Same exclusion rules as the collection loop: the id
                                            // must not already be listed and must not be the base
                                            // movie.
                                            if (baseMovie.imdb_id != movie.imdb_id)
                                            {
                                                movies.Add(mMovie);
                                                Console.WriteLine("recommended movie found for '" + baseMovie.title + "' : " + movie.imdb_id + "-" + rmovie.title);
                                            }
                                            
                                        }

                                        System.Threading.Thread.Sleep(100);
                                    }
                                    catch (Exception Exc)
                                    {
                                        Console.WriteLine("Error in get recommended movies: " + Exc.Message);
                                    }

                                }

                            }
                        }
                    }



                    // The last source, reached only if collection parts and recommendations
                    // together left the list short.
                    if (movies.Count < numtoget)
                    {
                        TmdbSimilarMovies similar = tmdb.GetSimilarMovies(baseMovie.id, 1, lang);
                        if (similar != null && similar.results != null)
                        {
                            foreach (SimilarMovie smovie in similar.results)
                            {
                                if (movies.Count < numtoget)
                                {
                                    try
                                    {
                                        TmdbMovie movie = tmdb.GetMovieInfo(smovie.id, lang);

                                        bool iscached = isCached(movie.imdb_id);

                                        string thumb = "";

                                        if (gethumbs)
                                        {
                                            if (iscached)
                                            {
                                                thumb = getPosterDisplayObjectFromCache(movie.imdb_id, false).thumbnail;
                                            }
                                        }

                                        if (!iscached)
                                        {
                                            thumb = coverimagepath + movie.poster_path;
                                        }

                                        posterListObject mMovie = new posterListObject(movie.imdb_id, movie.title, "Similar-themoviedb.org", thumb, "", iscached);


                                        if (!containsSimilar(movies, mMovie))
                                        {
                                            if (baseMovie.imdb_id != movie.imdb_id)
                                            {
                                                movies.Add(mMovie);
                                                Console.WriteLine("Similar movie found for '" + baseMovie.title + "' : " + movie.imdb_id + "-" + smovie.title);
                                            }

                                        }


                                        System.Threading.Thread.Sleep(100);
                                    }
                                    catch (Exception Exc)
                                    {
                                        Console.WriteLine("Error in get similar movies: " + Exc.Message);
                                    }

                                }

                            }
                        }
                    }


                }
            }
            catch (Exception Exc)
            {
                // Catches failures of the base lookup and of the recommendation and similar
                // requests themselves. The list built so far is still returned.
                Console.WriteLine("Error in get similar movies: " + Exc.Message);
            }

            return movies;
        }



        /// <summary>
        /// Writes four art file names (logo, discImage, bannerImage, backgroundImage) into an
        /// existing .nfo. Each element is created when absent and has its text overwritten
        /// otherwise, and a null value is stored as an empty string. A missing file, or a path with
        /// invalid characters, is left alone. Load and save errors are not caught here, so the
        /// art-caching callers catch them in their own try blocks.
        /// </summary>
        public static void updateNFO(ExtraArtObject movie, string filename)
        {
            if (!FilePathHasInvalidChars(filename))
            {
                if (File.Exists(filename))
                {


                    XmlDocument doc = new XmlDocument();

                    doc.Load(filename);

                    // SelectSingleNode("movie") on the document finds the root element that
                    // writeNFO writes. A file with a different root gives null, and the calls
                    // below then throw.
                    XmlNode MovieNode = doc.SelectSingleNode("movie");

                    //logo
                    if (MovieNode.SelectSingleNode("logo") == null)
                    {
                        XmlNode logo = doc.CreateNode(XmlNodeType.Element, "logo", null);
                        logo.InnerText = movie.logo == null ? "" : movie.logo;
                        MovieNode.AppendChild(logo);
                    }
                    else
                    {
                        // The new value replaces any earlier one. A later art fetch that finds no
                        // logo therefore writes an empty string over a logo name stored before.
                        MovieNode.SelectSingleNode("logo").InnerText = movie.logo == null ? "" : movie.logo;
                    }

                    //discimage
                    if (MovieNode.SelectSingleNode("discImage") == null)
                    {
                        XmlNode discImage = doc.CreateNode(XmlNodeType.Element, "discImage", null);
                        discImage.InnerText = movie.discImage == null ? "" : movie.discImage;
                        MovieNode.AppendChild(discImage);
                    }
                    else
                    {
                        MovieNode.SelectSingleNode("discImage").InnerText = movie.discImage == null ? "" : movie.discImage;
                    }

                    //bannerImage
                    if (MovieNode.SelectSingleNode("bannerImage") == null)
                    {
                        XmlNode bannerImage = doc.CreateNode(XmlNodeType.Element, "bannerImage", null);
                        bannerImage.InnerText = movie.bannerImage == null ? "" : movie.bannerImage;
                        MovieNode.AppendChild(bannerImage);
                    }
                    else
                    {
                        MovieNode.SelectSingleNode("bannerImage").InnerText = movie.bannerImage == null ? "" : movie.bannerImage;
                    }

                    //BackgroundImage
                    if (MovieNode.SelectSingleNode("backgroundImage") == null)
                    {
                        XmlNode backgroundImage = doc.CreateNode(XmlNodeType.Element, "backgroundImage", null);
                        backgroundImage.InnerText = movie.backgroundImage == null ? "" : movie.backgroundImage;
                        MovieNode.AppendChild(backgroundImage);
                    }
                    else
                    {
                        MovieNode.SelectSingleNode("backgroundImage").InnerText = movie.backgroundImage == null ? "" : movie.backgroundImage;
                    }
                    
                    // The save happens only after all four elements are set, so a failure partway
                    // through leaves the file on disk unchanged.
                    doc.Save(filename);

                }
            }
        }

        /// <summary>
        /// Refreshes the movie's TMDB vote figures through updateRatingInfo and stores
        /// tmdbVoteAverage and tmdbVoteCount in the given .nfo. Any failure, including one from
        /// updateRatingInfo, is logged and leaves the file untouched, because Save is the last
        /// step. cacheMovie calls it right after writeNFO.
        /// </summary>
        public static void cacheRatingInfo(PosterDisplayObject movie, string filename)
        {
            // This function saves new rating meta data to nfo file.
            try
            {
                // Runs before the path and file checks, so the object is refreshed even when the
                // file is then skipped.
                movie.updateRatingInfo();

                if (!FilePathHasInvalidChars(filename))
                {
                    if (File.Exists(filename))
                    {


                        XmlDocument doc = new XmlDocument();
                        XmlNamespaceManager nsMgr = new XmlNamespaceManager(doc.NameTable);

                        doc.Load(filename);

                        XmlNode MovieNode = doc.SelectSingleNode("movie");

                        //TmdbVoteAverage
                        try
                        {
                            // SelectSingleNode returns null for an absent element, so the
                            // assignment throws a NullReferenceException and the catch appends a
                            // new element instead. An existing element just has its text replaced.
                            // The same find-or-create pattern is used for every field in this
                            // method and in the two methods below it.
                            XmlNode tmdbVoteAverage = MovieNode.SelectSingleNode("tmdbVoteAverage");
                            tmdbVoteAverage.InnerText = movie.TmdbVoteAverage .ToString();
                        }
                        catch
                        {
                            XmlNode tmdbVoteAverage = doc.CreateNode(XmlNodeType.Element, "tmdbVoteAverage", null);
                            tmdbVoteAverage.InnerText = movie.TmdbVoteAverage.ToString();
                            MovieNode.AppendChild(tmdbVoteAverage);
                        }

                        //TmdbVoteCount

                        try
                        {
                            XmlNode tmdbVoteCount = MovieNode.SelectSingleNode("tmdbVoteCount");
                            tmdbVoteCount.InnerText = movie.TmdbVoteCount.ToString();
                        }
                        catch
                        {
                            XmlNode tmdbVoteCount = doc.CreateNode(XmlNodeType.Element, "tmdbVoteCount", null);
                            tmdbVoteCount.InnerText = movie.TmdbVoteCount.ToString();
                            MovieNode.AppendChild(tmdbVoteCount);
                        }

                        

                        doc.Save(filename);
                    }
                }
            }
            catch (Exception Exc)
            {
                PosterController.LogWriter.WriteLine("Error caching rating Info: " + Exc.Message);
            }
        }

        /// <summary>
        /// Refreshes plot and cast data on the movie object, then stores tmdbid, plot, webpage
        /// (from TmdbHomepage), outline and the full cast list in the .nfo. writeNFO must have
        /// created the file first, because nothing is written when it is missing. Errors are logged
        /// under a plot-related message and leave the file unchanged.
        /// </summary>
        public static void cacheExtraMovieInfo(PosterDisplayObject movie, string filename)
        {
            // This function caches data that is not needed for display from the xml document to the local cache for quicker retrieval.
            
            try
            {
                // Both refreshes run before the file check, so the object is updated even when the
                // file is then skipped.
                movie.updatePlotInfo();
                movie.updateCastInfo();

                if (!FilePathHasInvalidChars(filename))
                {
                    if (File.Exists(filename))
                    {
                        XmlDocument doc = new XmlDocument();
                        XmlNamespaceManager nsMgr = new XmlNamespaceManager(doc.NameTable);

                        doc.Load(filename);

                        XmlNode MovieNode = doc.SelectSingleNode("movie");

                        //TmdbID
                        try
                        {
                            XmlNode tmdbid = MovieNode.SelectSingleNode("tmdbid");
                            tmdbid.InnerText = movie.tmdbid.ToString();
                        }
                        catch
                        {
                            XmlNode tmdbid = doc.CreateNode(XmlNodeType.Element, "tmdbid", null);
                            tmdbid.InnerText = movie.tmdbid.ToString();
                            MovieNode.AppendChild(tmdbid);
                        }

                        //plot
                        try
                        {
                            XmlNode plot = MovieNode.SelectSingleNode("plot");
                            plot.InnerText = movie.plot == null ? "" : movie.plot;
                        }
                        catch
                        {
                            XmlNode plot = doc.CreateNode(XmlNodeType.Element, "plot", null);
                            plot.InnerText = movie.plot == null ? "" : movie.plot;
                            MovieNode.AppendChild(plot);
                        }

                        //homepage
                        try
                        {
                            // The homepage is stored under the element name "webpage", which is
                            // the name ImportPosterDisplayObject reads into TmdbHomepage.
                            XmlNode webpage = MovieNode.SelectSingleNode("webpage");
                            webpage.InnerText = movie.TmdbHomepage == null ? "" : movie.TmdbHomepage;
                        }
                        catch
                        {
                            XmlNode webpage = doc.CreateNode(XmlNodeType.Element, "webpage", null);
                            webpage.InnerText = movie.TmdbHomepage == null ? "" : movie.TmdbHomepage;
                            MovieNode.AppendChild(webpage);
                        }
                        //plotOutline
                        try
                        {
                            XmlNode outline = MovieNode.SelectSingleNode("outline");
                            outline.InnerText = movie.plotOutline == null ? "" : movie.plotOutline;
                        }
                        catch
                        {
                            XmlNode outline = doc.CreateNode(XmlNodeType.Element, "outline", null);
                            outline.InnerText = movie.plotOutline == null ? "" : movie.plotOutline;
                            MovieNode.AppendChild(outline);
                        }
                        
                        //cast
                        try
                        {
                            // The cast element is created when absent and then looked up again, so
                            // the code below always works on the one in the document.
                            if (MovieNode.SelectSingleNode("cast") == null)
                            {
                                XmlNode cast = doc.CreateNode(XmlNodeType.Element, "cast", null);
                                MovieNode.AppendChild(cast);
                            }

                            XmlNode castnode = MovieNode.SelectSingleNode("cast");
                            // RemoveAll drops every child and attribute of the cast element, so
                            // the list is rebuilt rather than merged, and members from an earlier
                            // save never survive.
                            castnode.RemoveAll();

                            // Each dictionary entry becomes castmember containing actor (the key)
                            // and character (the value), in the dictionary's enumeration order. A
                            // null cast throws here, and the empty catch then leaves an empty cast
                            // element, because RemoveAll has already run.
                            foreach (KeyValuePair<string, string> kv in movie.cast)
                            {

                                XmlNode castmember = doc.CreateNode(XmlNodeType.Element, "castmember", null);

                                XmlNode actor = doc.CreateNode(XmlNodeType.Element, "actor", null);
                                actor.InnerText = kv.Key;
                                castmember.AppendChild(actor);

                                XmlNode character = doc.CreateNode(XmlNodeType.Element, "character", null);
                                character.InnerText = kv.Value;
                                castmember.AppendChild(character);

                                castnode.AppendChild(castmember);

                            }
                            
                        }
                        catch
                        {
                        }


                        // The document is saved even when the cast step failed, so the four text
                        // fields set above are kept.
                        doc.Save(filename);
                    }
                }
            }
            catch (Exception Exc)
            {
                PosterController.LogWriter.WriteLine("Error caching plot Info: " + Exc.Message);
            }
        }


        /// <summary>
        /// Refreshes the four RT fields on the movie object through updateRottenTomatoesInfo, then
        /// stores RTcriticRating, RTaudienceRating, RTcriticScore and RTaudienceScore in the .nfo,
        /// using the same find-or-create pattern as cacheRatingInfo. Null values become empty
        /// strings. Any failure is logged and nothing is saved.
        /// </summary>
        public static void cacheRottenTomatoesInfo(PosterDisplayObject movie, string filename)
        {
            // This function caches data that is not needed for display from the xml document to the local cache for quicker retrieval.
            try
            {
                movie.updateRottenTomatoesInfo();

                if (!FilePathHasInvalidChars(filename))
                {
                    if (File.Exists(filename))
                    {
                        XmlDocument doc = new XmlDocument();
                        XmlNamespaceManager nsMgr = new XmlNamespaceManager(doc.NameTable);

                        doc.Load(filename);

                        XmlNode MovieNode = doc.SelectSingleNode("movie");

                        //RTcriticRating
                        try
                        {
                            // When the element is absent, the next line throws and control goes to
                            // the catch, which appends the element.
                            XmlNode RTcriticRating = MovieNode.SelectSingleNode("RTcriticRating");
                            RTcriticRating.InnerText = movie.RTcriticRating == null ? "" : movie.RTcriticRating;
                        }
                        catch
                        {
                            XmlNode RTcriticRating = doc.CreateNode(XmlNodeType.Element, "RTcriticRating", null);
                            RTcriticRating.InnerText = movie.RTcriticRating == null ? "" : movie.RTcriticRating;
                            MovieNode.AppendChild(RTcriticRating);
                        }

                        //RTaudienceRating
                        try
                        {
                            XmlNode RTaudienceRating = MovieNode.SelectSingleNode("RTaudienceRating");
                            RTaudienceRating.InnerText = movie.RTaudienceRating == null ? "" : movie.RTaudienceRating;
                        }
                        catch
                        {
                            XmlNode RTaudienceRating = doc.CreateNode(XmlNodeType.Element, "RTaudienceRating", null);
                            RTaudienceRating.InnerText = movie.RTaudienceRating == null ? "" : movie.RTaudienceRating;
                            MovieNode.AppendChild(RTaudienceRating);
                        }

                        //RTcriticScore
                        try
                        {
                            XmlNode RTcriticScore = MovieNode.SelectSingleNode("RTcriticScore");
                            RTcriticScore.InnerText = movie.RTcriticScore == null ? "" : movie.RTcriticScore;
                        }
                        catch
                        {
                            XmlNode RTcriticScore = doc.CreateNode(XmlNodeType.Element, "RTcriticScore", null);
                            RTcriticScore.InnerText = movie.RTcriticScore == null ? "" : movie.RTcriticScore;
                            MovieNode.AppendChild(RTcriticScore);
                        }

                        //RTaudienceScore
                        try
                        {
                            XmlNode RTaudienceScore = MovieNode.SelectSingleNode("RTaudienceScore");
                            RTaudienceScore.InnerText = movie.RTaudienceScore == null ? "" : movie.RTaudienceScore;
                        }
                        catch
                        {
                            XmlNode RTaudienceScore = doc.CreateNode(XmlNodeType.Element, "RTaudienceScore", null);
                            RTaudienceScore.InnerText = movie.RTaudienceScore == null ? "" : movie.RTaudienceScore;
                            MovieNode.AppendChild(RTaudienceScore);
                        }

                        doc.Save(filename);
                    }
                }
            }
            catch (Exception Exc)
            {
                PosterController.LogWriter.WriteLine("Error caching RottenTomatoes Info: " + Exc.Message);
            }
        }


        /// <summary>
        /// Makes an id for a user-made poster: "ttc" followed by the milliseconds since midnight on
        /// the local clock, repeated until no cache folder begins with that id and a hyphen. Only a
        /// folder on disk reserves an id. Two calls in the same millisecond, before either caller
        /// creates a folder, therefore return the same id. If a folder already exists for the
        /// current millisecond, the loop spins until the clock moves on.
        /// </summary>
        public static string getNewPosterID()
        {
            string posterid = "";
            string prefix = "ttc";

            bool isBad = true; ;

            while (isBad)
            {
                DateTime now = DateTime.Now;
                // DateTime.MinValue has Ticks of 0, so adding the current time of day to it gives
                // a value whose tick count is the time since midnight. Dividing by
                // TicksPerMillisecond turns that into whole milliseconds. At 13:45:12.345 the
                // result is 13×3600000 + 45×60000 + 12×1000 + 345 = 49512345.
                DateTime timeASpan = DateTime.MinValue.AddHours(now.Hour).AddMinutes(now.Minute).AddSeconds(now.Second).AddMilliseconds(now.Millisecond);
                Int64 millitime = timeASpan.Ticks / TimeSpan.TicksPerMillisecond;
                string millsecs = millitime.ToString();
                // A day has 86400000 ms, which fits in 8 digits, so keeping the last 8 digits
                // never cuts anything off. Early in the day the number is shorter: 5 seconds after
                // midnight gives "5000", and the id becomes "ttc5000" without zero-padding.
                millsecs = millsecs.Substring(Math.Max(0, millsecs.Length - 8));

                posterid = prefix + millsecs;

                // The check uses the same "<id>-*" pattern as the other cache lookups. An id
                // counts as taken exactly when those lookups would find a folder for it.
                List<string> paths = Directory.GetDirectories(locations.movieCacheLocation, posterid + "-*").ToList();

                if (paths.Count == 0)
                {
                    isBad = false;
                }


            }

            return posterid;
        }

        /// <summary>
        /// A find-or-create helper. When the root has no child of that name, it appends the element
        /// with the given text; otherwise it overwrites the text of the first such child. A missing
        /// element is detected with a null check here, rather than through the try/catch used in
        /// cacheRatingInfo.
        /// </summary>
        private static void updateNfoField(XmlDocument doc, XmlNode MovieNode, string fieldname, string fieldvalue)
        {
            if (MovieNode.SelectSingleNode(fieldname) == null)
            {
                XmlNode nfoField = doc.CreateNode(XmlNodeType.Element, fieldname, null);
                nfoField.InnerText = fieldvalue;
                MovieNode.AppendChild(nfoField);
            }
            else
            {
                MovieNode.SelectSingleNode(fieldname).InnerText = fieldvalue;
            }
        }

        /// <summary>
        /// Writes every field of a PosterDisplayObject into its cached .nfo, creating the folder
        /// and a fresh file first when needed. The first phase finds or creates the folder and file
        /// inside a try. Its empty catch leaves nfopath empty on failure, and the second phase then
        /// does nothing, because File.Exists("") is false. The second phase loads the document,
        /// sets each field with updateNfoField, rebuilds cast and saves; errors there reach the
        /// caller.
        /// </summary>
        public static void updateNFO(PosterDisplayObject movie)
        {
            string nfopath = "";
            try
            {

                string movieCachePath = "";

                // The first folder matching "<imdbid>-*" is used. Only when none exists is a new
                // one made from the id and the title passed through MakeValidFileName; for
                // example, id "tt0000001" with title "What?" gives "tt0000001-What-".
                List<string> paths = Directory.GetDirectories(locations.movieCacheLocation, movie.imdbid + "-*").ToList();

                if (paths.Count > 0)
                {
                    movieCachePath = paths[0];
                }
                else
                {
                    //create new folder if missing
                    movieCachePath = Path.Combine(locations.movieCacheLocation, movie.imdbid + "-" + MakeValidFileName(movie.title));

                    if (!Directory.Exists(movieCachePath))
                    {
                        Directory.CreateDirectory(movieCachePath);
                    }
                }


                PosterController.LogWriter.WriteLine("retrieving .nfo: " + Path.Combine(movieCachePath, movie.imdbid + ".nfo"));

                // When no .nfo exists, writeNFO creates one with the basic fields and the updates
                // below add the rest. A new file therefore ends up with the same elements as an
                // updated one.
                if (File.Exists(Path.Combine(movieCachePath, movie.imdbid + ".nfo")))
                {
                    nfopath = Path.Combine(movieCachePath, movie.imdbid + ".nfo");
                }
                else
                {
                    // need to write a new nfo if one doesn't exist 
                    string newnfo = Path.Combine(movieCachePath, movie.imdbid + ".nfo");
                    writeNFO(movie, newnfo);
                    nfopath = newnfo;
                    Console.WriteLine("Created new poster file: " + newnfo);
                }

            }
            catch
            {

            }

            if (!FilePathHasInvalidChars(nfopath))
            {
                if (File.Exists(nfopath))
                {

                    XmlDocument doc = new XmlDocument();
                    doc.Load(nfopath);

                    XmlNode MovieNode = doc.SelectSingleNode("movie");

                    ////header
                    string header = "";
                    // Maps the header enum to stored text; these strings are the ones
                    // ImportPosterDisplayObject maps back. PosterDisplayHeader.Undefined, and any
                    // value not listed, leaves header as an empty string, which the reader turns
                    // back into Undefined.
                    switch (movie.userHeader)
                    {
                        case PosterDisplayHeader.Welcome:
                            header = "Welcome";
                            break;
                        case PosterDisplayHeader.NowPlaying:
                            header = "Now Playing";
                            break;
                        case PosterDisplayHeader.ComingSoon:
                            header = "Coming Soon";
                            break;
                        case PosterDisplayHeader.Featuring:
                            header = "Featuring";
                            break;
                        case PosterDisplayHeader.None:
                            header = "None";
                            break;
                    }

                    // Each call from here on sets one element through updateNfoField. Null strings
                    // become empty text. Numeric and boolean values use ToString, so year 0 is
                    // written as "0" and booleans as "True" or "False", which Convert.ToBoolean
                    // reads back.
                    updateNfoField(doc, MovieNode, "header", header);


                    ////title
                    updateNfoField(doc, MovieNode, "title", movie.title == null ? "" : movie.title);


                    ////year
                    updateNfoField(doc, MovieNode, "year", movie.year.ToString());


                    ////tagline
                    updateNfoField(doc, MovieNode, "tagline", movie.tagline == null ? "" : movie.tagline);


                    ////outline
                    updateNfoField(doc, MovieNode, "outline", movie.plotOutline == null ? "" : movie.plotOutline);


                    ////plot
                    updateNfoField(doc, MovieNode, "plot", movie.plot == null ? "" : movie.plot);


                    ////runtime
                    updateNfoField(doc, MovieNode, "runtime", movie.runtime == null ? "" : movie.runtime);


                    ////thumb
                    updateNfoField(doc, MovieNode, "thumb", movie.thumbnail == null ? "" : movie.thumbnail);


                    ////mpaa
                    updateNfoField(doc, MovieNode, "mpaa", movie.mpaaRating == null ? "" : movie.mpaaRating);


                    ////id
                    updateNfoField(doc, MovieNode, "id", movie.imdbid == null ? "" : movie.imdbid);


                    ////trailer
                    updateNfoField(doc, MovieNode, "trailer", movie.trailerURL == null ? "" : movie.trailerURL);


                    ////genre
                    updateNfoField(doc, MovieNode, "genre", movie.genre == null ? "" : movie.genre);

                    ////studio
                    updateNfoField(doc, MovieNode, "studio", movie.studio == null ? "" : movie.studio);

                    ////audiocodec
                    updateNfoField(doc, MovieNode, "audiocodec", movie.audioCodec == null ? "" : movie.audioCodec);

                    ////audiochannels
                    updateNfoField(doc, MovieNode, "audiochannels", movie.audioChanels.ToString());

                    ////aspect
                    updateNfoField(doc, MovieNode, "aspect", movie.aspectRatio.ToString());

                    ////resolution
                    updateNfoField(doc, MovieNode, "resolution", movie.resolution == null ? "" : movie.resolution);

                    ////userrating
                    updateNfoField(doc, MovieNode, "userRating", movie.userRating.ToString());


                    //TmdbVoteAverage
                    updateNfoField(doc, MovieNode, "tmdbVoteAverage", movie.TmdbVoteAverage.ToString());


                    //TmdbVoteCount
                    updateNfoField(doc, MovieNode, "tmdbVoteCount", movie.TmdbVoteCount.ToString());



                    ////logo
                    updateNfoField(doc, MovieNode, "logo", movie.logo == null ? "" : movie.logo);

                    ////discImage
                    updateNfoField(doc, MovieNode, "discImage", movie.discImage == null ? "" : movie.discImage);

                    ////bannerImage
                    updateNfoField(doc, MovieNode, "bannerImage", movie.banner == null ? "" : movie.banner);

                    ////background
                    updateNfoField(doc, MovieNode, "backgroundImage", movie.background == null ? "" : movie.background);

                    ////TMDB stuff
                    //tmdbid
                    updateNfoField(doc, MovieNode, "tmdbid", movie.tmdbid.ToString());

                    //Webpage
                    updateNfoField(doc, MovieNode, "webpage", movie.TmdbHomepage == null ? "" : movie.TmdbHomepage);

                    //isprotected
                    updateNfoField(doc, MovieNode, "isprotected", movie.isprotected.ToString());


                    //locked
                    updateNfoField(doc, MovieNode, "locked", movie.locked.ToString());

                    XmlNode temp;

                    //cast
                    try
                    {
                        if (MovieNode.SelectSingleNode("cast") == null)
                        {
                            temp = doc.CreateNode(XmlNodeType.Element, "cast", null);
                            MovieNode.AppendChild(temp);
                        }

                        XmlNode castnode = MovieNode.SelectSingleNode("cast");
                        // As in cacheExtraMovieInfo, the cast element is emptied and rebuilt from
                        // movie.cast. A null cast leaves it empty, and the empty catch lets the
                        // save below go ahead.
                        castnode.RemoveAll();

                        foreach (KeyValuePair<string, string> kv in movie.cast)
                        {

                            XmlNode castmember = doc.CreateNode(XmlNodeType.Element, "castmember", null);

                            XmlNode actor = doc.CreateNode(XmlNodeType.Element, "actor", null);
                            actor.InnerText = kv.Key;
                            castmember.AppendChild(actor);

                            XmlNode character = doc.CreateNode(XmlNodeType.Element, "character", null);
                            character.InnerText = kv.Value;
                            castmember.AppendChild(character);

                            castnode.AppendChild(castmember);

                        }

                    }
                    catch
                    {
                    }


                    // Saved even if the cast step failed, since the other fields are already set
                    // in the document.
                    doc.Save(nfopath);
                }
            }


        }
  

        /// <summary>
        /// Creates a fresh .nfo holding the basic display fields under a movie root element,
        /// deleting any existing file first so nothing from it survives. Only these fields are
        /// written. TMDB votes, plot extras, cast, art names and the lock flags are added later by
        /// cacheRatingInfo, cacheExtraMovieInfo, updateNFO and the cacheExtraArt path. Paths with
        /// invalid characters are skipped silently, and IO errors reach the caller.
        /// </summary>
        public static void writeNFO(PosterDisplayObject movie, string filename)
        {

            if (!FilePathHasInvalidChars(filename))
            {
                if (File.Exists(filename))
                {
                    // The old file is deleted before File.Create runs. A failure between the two
                    // leaves no .nfo at all, and isCached then reports the title as not cached.
                    File.Delete(filename);
                }

                FileStream file;

                file = File.Create(filename);

                // With a null encoding, XmlTextWriter writes UTF-8 and leaves the encoding
                // attribute out of the XML declaration. Indented formatting puts each element on
                // its own line.
                XmlTextWriter writer = new XmlTextWriter(file, null);
                writer.Formatting = Formatting.Indented;

                writer.WriteStartDocument();



                writer.WriteStartElement("movie");

                //user chosen headers
                writer.WriteStartElement("header");
                // The header element is written empty here; updateNFO later fills it from
                // userHeader.
                writer.WriteEndElement();


                //title
                writer.WriteStartElement("title");
                writer.WriteString(movie.title == null ? "" : movie.title);
                writer.WriteEndElement();


                //year
                writer.WriteStartElement("year");
                // year, audiochannels, aspect and userRating are written with ToString in the
                // current culture, so an aspect of 1.85 can become "1,85" on a machine that uses a
                // decimal comma.
                writer.WriteString(movie.year.ToString());
                writer.WriteEndElement();

                //tagline
                writer.WriteStartElement("tagline");
                writer.WriteString(movie.tagline == null ? "" : movie.tagline);
                writer.WriteEndElement();

                //plotoutline
                writer.WriteStartElement("outline");
                writer.WriteString(movie.plotOutline == null ? "" : movie.plotOutline);
                writer.WriteEndElement();

                //plot
                writer.WriteStartElement("plot");
                writer.WriteString(movie.plot == null ? "" : movie.plot);
                writer.WriteEndElement();

                //runtime
                writer.WriteStartElement("runtime");
                writer.WriteString(movie.runtime == null ? "" : movie.runtime);
                writer.WriteEndElement();

                //thumbnail
                writer.WriteStartElement("thumb");
                writer.WriteString(movie.thumbnail == null ? "" : movie.thumbnail);
                writer.WriteEndElement();

                //mpaaratingimage
                writer.WriteStartElement("mpaa");
                writer.WriteString(movie.mpaaRating == null ? "" : movie.mpaaRating);
                writer.WriteEndElement();

                //imdbid
                writer.WriteStartElement("id");
                writer.WriteString(movie.imdbid == null ? "" : movie.imdbid);
                writer.WriteEndElement();

                //trailerURL
                writer.WriteStartElement("trailer");
                writer.WriteString(movie.trailerURL == null ? "" : movie.trailerURL);
                writer.WriteEndElement();

                //genre
                writer.WriteStartElement("genre");
                writer.WriteString(movie.genre == null ? "" : movie.genre);
                writer.WriteEndElement();

                //studio
                writer.WriteStartElement("studio");
                writer.WriteString(movie.studio == null ? "" : movie.studio.ToString());
                writer.WriteEndElement();

                //audio codec
                writer.WriteStartElement("audiocodec");
                writer.WriteString(movie.audioCodec == null ? "" : movie.audioCodec);
                writer.WriteEndElement();

                //audio channels
                writer.WriteStartElement("audiochannels");
                writer.WriteString(movie.audioChanels.ToString());
                writer.WriteEndElement();

                //aspectratio
                writer.WriteStartElement("aspect");
                writer.WriteString(movie.aspectRatio.ToString());
                writer.WriteEndElement();

                //resolution
                writer.WriteStartElement("resolution");
                writer.WriteString(movie.resolution == null ? "" : movie.resolution);
                writer.WriteEndElement();

                //user rating
                writer.WriteStartElement("userRating");
                writer.WriteString(movie.userRating.ToString());
                writer.WriteEndElement();



                // Closes the movie element. WriteEndDocument then closes anything still open, and
                // Close flushes the writer and closes the FileStream it was given.
                writer.WriteEndElement();

                writer.WriteEndDocument();


                writer.Close();

            }
        }

        /// <summary>
        /// Returns the path of a motionposter.html page that shows the motion poster, writing the
        /// page next to that file the first time. A .swf is embedded as a Flash plugin and a .gif
        /// is shown as an image, both stretched to 102% of the window on a dark grey background;
        /// any other extension gives an empty page. Once the html file exists it is returned
        /// unchanged, whatever mplocation is passed later. A failure while writing returns an empty
        /// string.
        /// </summary>
        public static string getMotionPosterWeb(string mplocation)
        {
            string retPath = "";

            // FileInfo only parses the path here; the motion poster itself does not need to exist
            // for the page to be written.
            FileInfo fi = new System.IO.FileInfo(mplocation);

            string mpfilename = fi.FullName;
            string cacheFolder = fi.Directory.FullName;

            string mpweb = System.IO.Path.Combine(cacheFolder, "motionposter.html");

            // Existence is the only check, so the page keeps pointing at the file that was named
            // when it was first created.
            if (!File.Exists(mpweb))
            {


                try
                {

                    string html = "";
                    string ext = Path.GetExtension(mplocation).ToLower();

                    #region gethtml

                    switch (ext)
                    {
                        case ".swf":
                            html = "<html><body marginwidth=\"0\" marginheight=\"0\" bgcolor=\"rgb(38,38,38)\" scroll=\"no\" style=\"overflow: hidden\"><div width=\"100%\" height=\"100%\" style=\"position:relative;top:-5\"><embed width=\"102%\" height=\"102%\" name=\"plugin\" src=\"" + mplocation + "\" type=\"application/x-shockwave-flash\"></div></body></html>";
                            break;
                        case ".gif":
                            html = "<html><body marginwidth=\"0\" marginheight=\"0\" bgcolor=\"rgb(38,38,38)\" scroll=\"no\" style=\"overflow: hidden\"><div width=\"100%\" height=\"100%\" style=\"position:relative;top:-5\"><img width=\"102%\" height=\"102%\" src=\"" + mplocation + "\" ></div></body></html>";
                            break;
                    }
                    #endregion

                    // The page is written, and both writer and stream are closed, before retPath
                    // is set. A non-empty return therefore always follows a completed write.
                    System.IO.FileStream fs = System.IO.File.Create(mpweb);
                    System.IO.StreamWriter Str = new System.IO.StreamWriter(fs);
                    Str.Write(html);
                    Str.Close();
                    fs.Close();
                    retPath = mpweb;

                }
                catch
                {
                    
                }

            }
            else
            {
                retPath = mpweb;
            }


            return retPath;
        }


        /// <summary>
        /// Uses the same page-building logic and the same file name as getMotionPosterWeb.
        /// Whichever of the two runs first writes motionposter.html, and the other returns it as it
        /// is.
        /// </summary>
        public static string getMotionPosterHTML(string mplocation)
        {
            string retPath = "";

            FileInfo fi = new System.IO.FileInfo(mplocation);

            string cacheFolder = fi.Directory.FullName;

            string mpweb = System.IO.Path.Combine(cacheFolder, "motionposter.html");

            if (!File.Exists(mpweb))
            {


                try
                {

                    string html = "";
                    string ext = Path.GetExtension(mplocation).ToLower();

                    #region gethtml

                    switch (ext)
                    {
                        case ".swf":
                            html = "<html><body marginwidth=\"0\" marginheight=\"0\" bgcolor=\"rgb(38,38,38)\" scroll=\"no\" style=\"overflow: hidden\"><div width=\"100%\" height=\"100%\" style=\"position:relative;top:-5\"><embed width=\"102%\" height=\"102%\" name=\"plugin\" src=\"" + mplocation + "\" type=\"application/x-shockwave-flash\"></div></body></html>";
                            break;
                        case ".gif":
                            html = "<html><body marginwidth=\"0\" marginheight=\"0\" bgcolor=\"rgb(38,38,38)\" scroll=\"no\" style=\"overflow: hidden\"><div width=\"100%\" height=\"100%\" style=\"position:relative;top:-5\"><img width=\"102%\" height=\"102%\" src=\"" + mplocation + "\" ></div></body></html>";
                            break;
                    }
                    #endregion

                    System.IO.FileStream fs = System.IO.File.Create(mpweb);
                    System.IO.StreamWriter Str = new System.IO.StreamWriter(fs);
                    Str.Write(html);
                    Str.Close();
                    fs.Close();
                    retPath = mpweb;

                }
                catch
                {

                }

            }
            else
            {
                retPath = mpweb;
            }


            return retPath;
        }


        /// <summary>
        /// Lists the flag images in imagedirectory as mediaFlagJSON entries with display names, web
        /// paths under "theme/Logos/&lt;type&gt;/", sort keys and sort values, then filters by
        /// search, sorts and cuts the list to one page. For type "mpaa", known rating file names
        /// get readable names. For type "audio", codec file names are looked up in a name table.
        /// For any other type, the file name is used as it is. The first entry is always a "None /
        /// Use Default" item with an empty path.
        /// </summary>
        public static List<mediaFlagJSON> getFormatList(string imagedirectory, string type, string search = "", int page = 0, int postersPerPage = 0)
        {
            // Keys are image file names without extension, compared case-sensitively, so a file
            // "DTS.png" does not find the "dts" entry and is shown as "DTS" from its own name.
            // Several keys share one label; for example "ac32", "dd20", "ac3-2" and "dolby20" all
            // show as "Dolby Digital 2.0". The table is rebuilt on every call.
            Dictionary<string, string> audioCrossReference = new Dictionary<string, string>();

            audioCrossReference.Add("aac2", "aac 2.0");
            audioCrossReference.Add("aac6", "aac 5.1");
            audioCrossReference.Add("ac31", "Dolby 1.0");
            audioCrossReference.Add("ac32", "Dolby Digital 2.0");
            audioCrossReference.Add("dd20", "Dolby Digital 2.0");
            audioCrossReference.Add("ac3-2", "Dolby Digital 2.0");
            audioCrossReference.Add("dolby20", "Dolby Digital 2.0");
            audioCrossReference.Add("ac36", "Dolby Digital 5.1");
            audioCrossReference.Add("ac-36", "Dolby Digital 5.1");
            audioCrossReference.Add("dd51", "Dolby Digital 5.1");
            audioCrossReference.Add("ac37", "Dolby Digital 6.1");
            audioCrossReference.Add("dd61", "Dolby Digital 6.1");
            audioCrossReference.Add("ac38", "Dolby Digital 7.1");
            audioCrossReference.Add("dd71", "Dolby Digital 7.1");
            audioCrossReference.Add("dolbydigital", "Dolby Digital");
            audioCrossReference.Add("dolbypro", "Dolby Pro Logic");
            audioCrossReference.Add("dolbyprologic", "Dolby Surround Pro Logic");
            audioCrossReference.Add("dolbytruehd", "Dolby TrueHD");
            audioCrossReference.Add("cook", "Real Audio");
            audioCrossReference.Add("cook2", "Real Audio 2.0");
            audioCrossReference.Add("dca", "DTS");
            audioCrossReference.Add("dca2", "DTS 5.1");
            audioCrossReference.Add("dca6", "DTS 5.1");
            audioCrossReference.Add("dca7", "DTS 6.1");
            audioCrossReference.Add("dca8", "DTS 7.1");
            audioCrossReference.Add("defaultsound", "Unknown");
            audioCrossReference.Add("dts", "DTS");
            audioCrossReference.Add("dts2", "DTS 5.1");
            audioCrossReference.Add("dts6", "DTS 5.1");
            audioCrossReference.Add("dts7", "DTS 6.1");
            audioCrossReference.Add("dts8", "DTS 7.1");
            audioCrossReference.Add("dts20", "DTS 2.0");
            audioCrossReference.Add("dts51", "DTS 5.1");
            audioCrossReference.Add("dts61", "DTS 6.1");
            audioCrossReference.Add("dts71", "DTS 7.1");
            audioCrossReference.Add("dtshd_hra", "DTS-HD High Resolution Audio");
            audioCrossReference.Add("dtshd_ma", "DTS-HD Master Audio");
            audioCrossReference.Add("dtshd_ma6", "DTS-HD Master Audio 5.1");
            audioCrossReference.Add("dtshd_ma8", "DTS-HD Master Audio 7.1");
            audioCrossReference.Add("dtshdma", "DTS-HD Master Audio");
            audioCrossReference.Add("dtshdma6", "DTS-HD Master Audio 5.1");
            audioCrossReference.Add("dtshdma8", "DTS-HD Master Audio 7.1");
            audioCrossReference.Add("eac3", "Dolby Digital Plus");
            audioCrossReference.Add("flac2", "Flac 2.0");
            audioCrossReference.Add("flac6", "Flac 5.1");
            audioCrossReference.Add("flac7", "Flac 6.1");
            audioCrossReference.Add("flac8", "Flac 7.1");

            audioCrossReference.Add("truehd", "Dolby TrueHD");
            audioCrossReference.Add("truehd6", "Dolby TrueHD 5.1");
            audioCrossReference.Add("truehd8", "Dolby TrueHD 7.1");

            List<mediaFlagJSON> mediaflags = new List<mediaFlagJSON>();

            // Every file is taken, whatever its extension. A missing directory throws to the
            // caller.
            List<string> files = Directory.GetFiles(imagedirectory).ToList();


            foreach (string file in files)
            {
                FileInfo fileinfo = new FileInfo(file);
                // Despite its name, this holds the file name without its extension, for example
                // "mpaa_pg13" for "mpaa_pg13.png". It serves as the switch key and as the fallback
                // name.
                string fileextension = Path.GetFileNameWithoutExtension(fileinfo.Name);

                bool add = false;

                string location = "theme/Logos/" + type + "/";
                // location ends with '/', so Path.Combine adds no separator and gives, for
                // example, "theme/Logos/MPAA/mpaa_g.png". Apostrophe, ampersand and hash are then
                // percent-encoded as %27, %26 and %23 for use in a URL. Other characters, spaces
                // included, are left as they are.
                string path = Path.Combine(location, fileinfo.Name).Replace("'", "%27").Replace("&", "%26").Replace("#", "%23");
                string name = "";
                string sort = "";
                int sortvalue = 0;
                // Declared inside the loop, so it is 11 again for every file. Each unrecognised
                // mpaa file gets sort value 11, just past the values 0 to 10 used by the known
                // names.
                int topnumber = 11;


                try
                {
                    // type is compared in lowercase, so "MPAA" and "mpaa" both select this branch.
                    // The file name is lowercased too, so "MPAA_G.png" still matches "mpaa_g".
                    if (type.ToLower() == "mpaa")
                    {
                        switch (fileextension.ToLower())
                        {
                            case "mpaa_g":
                                name = "G";
                                sort = name;
                                sortvalue = 0;
                                add = true;
                                break;
                            case "mpaa_pg":
                                name = "PG";
                                sort = name;
                                sortvalue = 1;
                                add = true;
                                break;
                            case "mpaa_pg13":
                                name = "PG-13";
                                sort = name;
                                sortvalue = 2;
                                add = true;
                                break;
                            case "mpaa_nc17g":
                                name = "NC-17";
                                sort = name;
                                sortvalue = 3;
                                add = true;
                                break;
                            case "mpaa_r":
                                name = "R";
                                sort = name;
                                sortvalue = 4;
                                add = true;
                                break;
                            case "mpaa_nr":
                                name = "NR";
                                sort = name;
                                sortvalue = 5;
                                add = true;
                                break;
                            case "esrb-e10":
                                name = "E10+ - Everyone 10+";
                                sort = name;
                                sortvalue = 6;
                                add = true;
                                break;
                            case "esrb-everyone":
                                name = "E - Everyone";
                                sort = name;
                                sortvalue = 7;
                                add = true;
                                break;
                            case "esrb-ec":
                                name = "EC - Early Childhood";
                                sort = name;
                                sortvalue = 8;
                                add = true;
                                break;
                            case "esrb-mature":
                                name = "M - Mature";
                                sort = name;
                                sortvalue = 9;
                                add = true;
                                break;
                            case "esrb-teen":
                                name = "T - Teen";
                                sort = name;
                                sortvalue = 10;
                                add = true;
                                break;
                            default:
                                name = fileextension;
                                sort = name;
                                sortvalue = topnumber++;
                                add = true;
                                break;
                        }
                    }
                    else if (type.ToLower() == "audio")
                    {
                        // For audio, the raw file name is the sort key and the mapped label is
                        // only the display name. Entries are therefore keyed by code, such as
                        // "dd51" or "dts", rather than by label.
                        sort = fileextension;
                        if (audioCrossReference.ContainsKey(sort))
                        {
                            name = audioCrossReference[sort];
                        }
                        else
                        {
                            name = sort;
                        }

                        add = true;


                    }
                    else
                    {
                        name = fileextension;
                        sort = name;
                        add = true;
                    }
                }
                catch
                {
                    // If anything in the branches above throws, the file is still listed, under
                    // its full name with extension and with an empty sort key.
                    name = fileinfo.Name;
                    add = true;
                }


                bool searchmatch = false;

                // Name and file name are lowercased but search is not, so search must already be
                // lowercase for letters to match. A null, empty or blank search matches every
                // file.
                if (string.IsNullOrWhiteSpace(search) || name.ToLower().Contains(search) || fileextension.ToLower().Contains(search))
                {
                    searchmatch = true;
                }

                if (add)
                {
                    if (searchmatch)
                    {
                        mediaflags.Add(new mediaFlagJSON(name, path, sort, "image", sortvalue));
                    }

                }

            }

            // Entries are ordered by their Sort property, not by the numeric sortvalue passed as
            // the constructor's last argument.
            mediaflags = mediaflags.OrderBy(o => o.Sort).ToList();

            int startindex = 0;
            int listsize = mediaflags.Count;

            // With postersPerPage 0, the whole list is returned. Otherwise page is zero-based:
            // page 2 with 10 per page covers indices 20 to 29. The bounds check below stops at the
            // end of the list, so a page past the end holds only the "None / Use Default" entry.
            if (postersPerPage > 0)
            {
                startindex = page * postersPerPage;
                listsize = ((page + 1) * postersPerPage);
            }


            List<mediaFlagJSON> retList = new List<mediaFlagJSON>();

            // This entry is added before the page, so every page starts with it and holds up to
            // postersPerPage + 1 items.
            retList.Add(new mediaFlagJSON("None / Use Default", "", "", "image", 0));

            for (int i = startindex; i < listsize; i++)
            {
                if (i < mediaflags.Count)
                {
                    retList.Add(mediaflags[i]);
                }
            }

            return retList;
        }

        /// <summary>
        /// Lists the files in the media store folder whose extension is in validextensions, as
        /// mediaFlagJSON entries with a "mediastore/" web path. The extension test is an exact,
        /// case-sensitive match including the dot, so ".jpg" in the list does not accept
        /// "photo.JPG". .mp4 files are typed "video"; every other accepted extension is typed
        /// "image". The order is whatever Directory.GetFiles returns, with no sorting or paging.
        /// </summary>
        public static List<mediaFlagJSON> getMediaStore(List<string> validextensions)
        {
            List<mediaFlagJSON> mediaflags = new List<mediaFlagJSON>();
            List<string> files = Directory.GetFiles(locations.mediaStoreLocation).ToList();
            string location = "mediastore/";


            foreach (string file in files)
            {
                FileInfo fileinfo = new FileInfo(file);
                string fileextension = fileinfo.Extension;

                if (validextensions.Contains(fileextension))
                {
                    // The same three characters as in getFormatList are percent-encoded. The
                    // result is passed as both the path and the sort key.
                    string path = Path.Combine(location, fileinfo.Name).Replace("'", "%27").Replace("&", "%26").Replace("#", "%23");
                    string name = "";
                    string type = "image";

                    try
                    {
                        name = Path.GetFileNameWithoutExtension(fileinfo.Name);
                    }
                    catch
                    {
                        name = fileinfo.Name;
                    }

                    switch (fileextension)
                    {
                        case ".jpg":
                            type = "image";
                            break;
                        case ".png":
                            type = "image";
                            break;
                        case ".mp4":
                            type = "video";
                            break;
                        case ".gif":
                            type = "image";
                            break;
                    }

                    mediaflags.Add(new mediaFlagJSON(name, path, path, type, 0));
                }

            }

            return mediaflags;
        }


        /// <summary>
        /// Deletes the cache folders for the given ids, one at a time, and reports each outcome on
        /// the message queue as a small JSON status string. Titles marked isprotected or locked are
        /// kept and reported as "deleteprotected" or "deletelocked". Protection is checked first,
        /// so a title that is both is reported as protected. A failure on one id is logged and the
        /// loop continues with the next.
        /// </summary>
        public static void deleteFromCache(FixedSizedQueue<statusMessage> messageQueue, string[] imdbids)
        {
            try
            {
                // path is reassigned for every id, so the log line in the inner catch always names
                // the folder of the id being handled.
                string path = "";




                foreach (string id in imdbids)
                {
                    string[] paths = Directory.GetDirectories(locations.movieCacheLocation, id + "-*");

                    // A folder is only taken when exactly one folder matches "<id>-*". Ids with
                    // zero or several matches get no path, so nothing is deleted for them.
                    if (paths.Length == 1)
                    {
                        path = paths[0];
                    }
                    else
                    {
                        path = "";
                    }

                    try
                    {
                        // Directory.Exists("") is false, so ids left without a path fall through
                        // here with no message at all.
                        if (Directory.Exists(path))
                        {
                            string title = "";
                            bool locked = false;
                            bool isprotected = false;

                            try
                            {
                                // getPosterDisplayObjectFromCache catches its own errors and
                                // returns a new PosterDisplayObject. An unreadable or missing .nfo
                                // therefore yields that object's title and flags. The empty catch
                                // here only covers exceptions thrown past that point.
                                PosterDisplayObject movie = getPosterDisplayObjectFromCache(id, true);
                                title = movie.title;
                                locked = movie.locked;
                                isprotected = movie.isprotected;
                            }
                            catch
                            {

                            }

                            // All three outcomes share one message format: an action, the id and
                            // the title.
                            if (isprotected)
                            {
                                string msg = "{\"action\": \"deleteprotected\", \"imdbid\": \"" + id + "\", \"title\": \"" + title + "\"}";
                                messageQueue.Enqueue(new statusMessage(msg));
                            }
                            else if (locked)
                            {
                                string msg = "{\"action\": \"deletelocked\", \"imdbid\": \"" + id + "\", \"title\": \"" + title + "\"}";
                                messageQueue.Enqueue(new statusMessage(msg));
                            }
                            else
                            {
                                PosterController.LogWriter.WriteLine("Attempting to delete '" + path + "' ");

                                // Forcing a collection and waiting for finalizers lets
                                // unreferenced objects that still hold files open release them
                                // before the recursive delete. Images loaded with Image.FromFile,
                                // for example, keep their file locked until disposed.
                                GC.Collect();
                                GC.WaitForPendingFinalizers();

                                // The recursive delete removes the .nfo, images and trailers
                                // together. An IOException from a file still in use goes to the
                                // catch below and can leave the folder partly emptied.
                                Directory.Delete(path, true);
                                string msg = "{\"action\": \"deleted\", \"imdbid\": \"" + id + "\", \"title\": \"" + title + "\"}";
                                messageQueue.Enqueue(new statusMessage(msg));
                            }
                        }
                    }
                    catch (Exception Exc)
                    {
                        PosterController.LogWriter.WriteLine("Failed to delete '" + path + "' " + Exc.Message);
                    }
                }
            }
            catch
            {

            }
        }




        /// <summary>
        /// Searches TMDB TV shows twice, once with the text as given and once with "%20" turned
        /// into spaces. The result ids are merged in first-seen order without duplicates, and full
        /// details are fetched for each. Any failure, in a search or in a single detail fetch, is
        /// logged and ends the method, which returns the shows fetched so far.
        /// </summary>
        public static List<TmdbTv> tmdbTVSearch(string searchString, string lang)
        {
            List<TmdbTv> ret = new List<TmdbTv>();

            try
            {

                Tmdb tmdb = new Tmdb(APIKeys.tmdbkey, lang);

                // Both searches read only page 1 and pass an empty language; the detail fetches
                // use lang.
                TmdbTvSearch searchResults1 = tmdb.SearchTV(searchString, 1, "");

                TmdbTvSearch searchResults2 = tmdb.SearchTV(searchString.Replace("%20", " "), 1, "");

                List<string> ids = new List<string>();
                foreach (TvResult tvr in searchResults1.results)
                {
                    ids.Add(tvr.id);
                }


                foreach (TvResult tvr in searchResults2.results)
                {
                    if (!ids.Contains(tvr.id))
                    {
                        ids.Add(tvr.id);
                    }
                }

                foreach (string id in ids)
                {
                    // TV result ids are strings here and are converted to int for the detail call.
                    // A non-numeric id throws and stops the loop.
                    ret.Add(tmdb.GetTVInfo(Convert.ToInt32(id), lang));
                }

                

            }
            catch (Exception Exc)
            {
                PosterController.LogWriter.WriteLine("Error Searching themoviedb.org for: " + searchString + Environment.NewLine + Exc.Message);
            }

            return ret;
        }

        /// <summary>
        /// Searches TMDB movies three ways and merges the ids: the text as given, the text with
        /// "%20" turned into spaces, and that text lowercased with number words turned into digits.
        /// Ids keep first-seen order with no duplicates, and each one is fetched in full. As in
        /// tmdbTVSearch, any failure is logged and the movies fetched so far are returned.
        /// </summary>
        public static List<TmdbMovie> tmdbSearch(string searchString, string lang)
        {
            Dictionary<string, string> numberConversion = new Dictionary<string, string>();

            numberConversion.Add("one", "1");
            numberConversion.Add("two", "2");
            numberConversion.Add("three", "3");
            numberConversion.Add("four", "4");
            numberConversion.Add("five", "5");
            numberConversion.Add("six", "6");
            numberConversion.Add("seven", "7");
            numberConversion.Add("eight", "8");
            numberConversion.Add("nine", "9");
            numberConversion.Add("ten", "10");
            numberConversion.Add("eleven", "11");
            numberConversion.Add("twelve", "12");
            numberConversion.Add("thirteen", "13");
            numberConversion.Add("fourteen", "14");
            numberConversion.Add("fifteen", "15");
            numberConversion.Add("sixteen", "16");
            numberConversion.Add("seventeen", "17");
            numberConversion.Add("eighteen", "18");
            numberConversion.Add("nineteen", "19");
            numberConversion.Add("twenty", "20");

            List<TmdbMovie> ret = new List<TmdbMovie>();

            try
            {

                Tmdb tmdb = new Tmdb(APIKeys.tmdbkey, lang);

                TmdbMovieSearch searchResults1 = tmdb.SearchMovie(searchString);

                TmdbMovieSearch searchResults2 = tmdb.SearchMovie(searchString.Replace("%20", " "));

                string searchWithConvertedNumbers = searchString.Replace("%20", " ").ToLower();

                // Each word is replaced wherever it appears as a substring. "Twelve%20Monkeys"
                // becomes "twelve monkeys" and then "12 monkeys", so a title stored with digits
                // can still be found when the user typed the word.
                foreach (KeyValuePair<string, string> kv in numberConversion)
                {
                    searchWithConvertedNumbers = searchWithConvertedNumbers.Replace(kv.Key, kv.Value);
                }


                TmdbMovieSearch searchResults3 = tmdb.SearchMovie(searchWithConvertedNumbers);

                List<int> ids = new List<int>();
                foreach (MovieResult mr in searchResults1.results)
                {
                    ids.Add(mr.id);
                }


                foreach (MovieResult mr in searchResults2.results)
                {
                    if (!ids.Contains(mr.id))
                    {
                        ids.Add(mr.id);
                    }
                }

                foreach (MovieResult mr in searchResults3.results)
                {
                    if (!ids.Contains(mr.id))
                    {
                        ids.Add(mr.id);
                    }
                }

                foreach (int id in ids)
                {
                    
                    // Details are requested with an empty language argument, so lang only affects
                    // the client created above.
                    ret.Add(tmdb.GetMovieInfo(id, ""));
                }

            }
            catch (Exception Exc)
            {
                PosterController.LogWriter.WriteLine("Error Searching themoviedb.org for: " + searchString + Environment.NewLine + Exc.Message);
            }

            return ret;
        }

        /// <summary>
        /// Makes a 100-pixel-high copy of the movie's banner in the web folder, under the banner's
        /// own file name, unless a file with that name is already there. The source is read from
        /// the folder "&lt;imdbid&gt;-&lt;valid title&gt;", built from the title rather than found
        /// by search. Returns true only when a new file was written. An existing file gives false,
        /// and any error is logged and gives false.
        /// </summary>
        public static bool saveExtraArtThumb(PosterDisplayObject pdo)
        {
            bool saved = false;
            try
            {
                // A banner value starting with '/' would count as rooted, and Path.Combine would
                // then drop the web folder. Trimming the slash keeps the path inside
                // locations.weblocation.
                string fp = pdo.banner.TrimStart('/');
                string savepath = System.IO.Path.Combine(locations.weblocation, fp);


                if (!File.Exists(savepath))
                {

                    string movieFolderPath = System.IO.Path.Combine(locations.movieCacheLocation, pdo.imdbid + "-" + MakeValidFileName(pdo.title));

                    Image im = Image.FromFile(System.IO.Path.Combine(movieFolderPath, fp));

                    int newHeight = 100;
                    // The width keeps the aspect ratio: width / (height / 100), rounded down. A
                    // 1000×185 banner gives 1000 / 1.85 = 540.5…, so the copy is 540×100.
                    int newWidth = Convert.ToInt32(Math.Floor(Convert.ToDouble(im.Width) / (Convert.ToDouble(im.Height) / Convert.ToDouble(newHeight))));

                    Bitmap bmp = new Bitmap(newWidth, newHeight);
                    Graphics tmpGraphics = Graphics.FromImage(bmp);
                    tmpGraphics.DrawImage(im, new Rectangle(0, 0, newWidth, newHeight));
                    // The pixels are stored in BMP format, whatever extension the target file name
                    // has.
                    bmp.Save(savepath, System.Drawing.Imaging.ImageFormat.Bmp);

                    tmpGraphics.Dispose();
                    im.Dispose();
                    bmp.Dispose();





                    saved = true;
                }
            }
            catch (Exception Exc)
            {
                PosterController.LogWriter.WriteLine("Error saving extraArt thumbs to web folder: " + Exc.Message);
            }

            return saved;
        }

        /// <summary>
        /// Picks the ids to purge. A title qualifies when its .nfo was last written more than
        /// daysToKeepPosters days ago; titles are taken oldest first, and only while more than
        /// minimumPosters titles would remain. Titles in any custom list, titles rated at or above
        /// autoPurgeProtectRating, and locked or protected titles are never picked. Any failure
        /// ends the search and returns the ids chosen so far.
        /// </summary>
        private static List<string> getMoviesToPurge(FixedSizedQueue<statusMessage> messageQueue)
        {
            List<string> remove_ids = new List<string>();

            try
            {

                List<string> protectedmovies = new List<string>();

                // cached starts with one id per .nfo file and shrinks as ids are picked. Its count
                // is what the minimumPosters limit is checked against.
                List<string> cached = new List<string>();

                foreach ( MoviePosterCommon.posterListObject po in getPosterDisplayListFromCache())
                {
                    cached.Add(po.posterid);
                }

                // Every custom list is read from "<name>.txt" in locations.listLocation, and every
                // id it contains is protected from purging.
                List<string> lists = CustomLists.getCustomLists();

                
                foreach (string listname in lists)
                {
                    string listpath = Path.Combine(locations.listLocation, listname + ".txt");
                    customList list = new customList(listpath);
                    List<posterListObject> pols = list.getPosterDisplayObjectsList(messageQueue);

                    foreach (posterListObject pol in pols)
                    {
                        try
                        {
                            protectedmovies.Add(pol.posterid);
                        }
                        catch
                        {

                        }
                    }
                }



                foreach (string pdo in cached)
                {
                    // Each cached title is loaded in full to read its rating and flags. A title
                    // that fails to load comes back from getPosterDisplayObjectFromCache as a new
                    // object and is judged by that object's values.
                    PosterDisplayObject po = getPosterDisplayObjectFromCache(pdo, false);

                    // The rating is checked first, then locked, then protected; the order only
                    // changes which log line is written, since any one of them protects the title.
                    if (po.userRating >= MoviePoster.Properties.Settings.Default.autoPurgeProtectRating)
                    {
                        PosterController.LogWriter.WriteLine( po.imdbid + " - " + po.title + " Has a user rating of " + po.userRating + " and will not be purged from the cache.");
                        protectedmovies.Add(pdo);
                    }
                    else if (po.locked)
                    {
                        PosterController.LogWriter.WriteLine(po.imdbid + " - " + po.title + " is LOCKED and will not be purged from the cache.");
                        protectedmovies.Add(pdo);
                    }
                    else if (po.isprotected)
                    {
                        PosterController.LogWriter.WriteLine(po.imdbid + " - " + po.title + " is PROTECTED and will not be purged from the cache.");
                        protectedmovies.Add(pdo);
                    }
                }

                var directory = new DirectoryInfo(locations.movieCacheLocation);

                // Ordered by LastWriteTime ascending, so the oldest .nfo files are considered
                // first. Anything that rewrites an .nfo, such as setRating or updateNFO, resets
                // its age.
                var myFiles = (from f in directory.GetFiles("*.nfo", SearchOption.AllDirectories)
                    orderby f.LastWriteTime
                    select f).ToList();

                DateTime dtNow = DateTime.Now;

                foreach (FileInfo file in myFiles)
                {
                    // The limit is checked before each file, against a count that drops with every
                    // pick. With minimumPosters at 50 and 52 cached titles, three old unprotected
                    // titles give two picks (52 to 51 to 50); the third is kept because 50 is not
                    // greater than 50.
                    if (cached.Count > MoviePoster.Properties.Settings.Default.minimumPosters)
                    {
                        try
                        {
                            // Despite its name, this value is in days, with a fractional part, and
                            // is compared against daysToKeepPosters.
                            double dDayHours = dtNow.Subtract(file.LastWriteTime).TotalDays;

                            if (dDayHours > MoviePoster.Properties.Settings.Default.daysToKeepPosters)
                            {
                                // The .nfo file name without extension is the id, the same value
                                // that protectedmovies and cached hold, so they compare directly.
                                string filename = Path.GetFileNameWithoutExtension(file.Name);

                                if (!protectedmovies.Contains(filename))
                                {
                                    remove_ids.Add(filename);
                                    cached.Remove(filename);
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }
            catch
            {

            }


            return remove_ids;
        }


        /// <summary>
        /// Logs the ids chosen by getMoviesToPurge and deletes them through deleteFromCache, which
        /// still refuses locked and protected titles and reports each deletion on the queue. Errors
        /// are swallowed, and the start and end log lines are written in every case.
        /// </summary>
        public static void purgeCache(FixedSizedQueue<statusMessage> messageQueue)
        {
            
            PosterController.LogWriter.WriteLine("purging cache started");
            

            //delete movies that were not viewed in the last few days.

            try
            {
                List<string> remove_ids = getMoviesToPurge(messageQueue);

                foreach (string id in remove_ids)
                {
                    PosterController.LogWriter.WriteLine(id + " will be purged.");
                }

                deleteFromCache(messageQueue, remove_ids.ToArray());
  
            }
            catch
            {
            }

            PosterController.LogWriter.WriteLine("purging cache completed");
            
        }

        /// <summary>
        /// Saves a BitmapImage as a JPEG under filename in the web folder, only once: if the file
        /// already exists or the image is null, nothing is written. The file name is returned in
        /// every case, so the result does not show whether anything was saved. Errors are not
        /// caught here.
        /// </summary>
        public static string saveWebPoster(BitmapImage im, string filename)
        {
            string retval = filename;

            string savepath = Path.Combine(locations.weblocation, retval);


            if (!File.Exists(savepath))
            {
                JpegBitmapEncoder enc = new JpegBitmapEncoder();

                if (im != null)
                {
                    enc.Frames.Add(BitmapFrame.Create(im));

                    using (var fs = new FileStream(savepath, FileMode.Create))
                    {
                        enc.Save(fs);
                    }

                }

            }


            return retval;
        }


        /// <summary>
        /// Makes a 100-pixel-high copy of the movie's cached thumbnail in the web folder, under the
        /// thumbnail's file name, unless that file already exists. Returns true only when a file
        /// was written. Errors are written to the console and give false.
        /// </summary>
        public static bool saveLocalThumb(PosterDisplayObject pdo)
        {

            bool saved = false;
            try
            {
                // Only the file name part of thumbnail is kept, so a TMDB path such as "/abc.jpg"
                // and a cache name such as "poster_abc.jpg" both reduce to a plain name.
                string fp = Path.GetFileName(pdo.thumbnail);
                fp = fp.TrimStart('/');
                string savepath = System.IO.Path.Combine(locations.weblocation, fp);

                if (!File.Exists(savepath))
                {



                    try
                    {
                        // The folder built from the current title is tried first. If it is
                        // missing, for example because the title differs from the one used when
                        // caching, the first folder matching "<imdbid>-*" is used instead. If
                        // neither exists, the image load below fails and the catch reports it.
                        string movieFolderPath = System.IO.Path.Combine(locations.movieCacheLocation, pdo.imdbid + "-" + MakeValidFileName(pdo.title));

                        if (!Directory.Exists(movieFolderPath))
                        {
                            List<string> paths = Directory.GetDirectories(locations.movieCacheLocation, pdo.imdbid + "-*").ToList();

                            if (paths.Count > 0)
                            {
                                movieFolderPath = paths[0];
                            }
                        }

                        Image im = Image.FromFile(System.IO.Path.Combine(movieFolderPath, fp));

                        int newHeight = 100;
                        int newWidth = Convert.ToInt32(Math.Floor(Convert.ToDouble(im.Width) / (Convert.ToDouble(im.Height) / Convert.ToDouble(newHeight))));

                        Bitmap bmp = new Bitmap(newWidth, newHeight);
                        Graphics tmpGraphics = Graphics.FromImage(bmp);
                        tmpGraphics.DrawImage(im, new Rectangle(0, 0, newWidth, newHeight));
                        bmp.Save(savepath, System.Drawing.Imaging.ImageFormat.Bmp);

                        tmpGraphics.Dispose();
                        im.Dispose();
                        bmp.Dispose();
                        saved = true;

                    }
                    catch (Exception Exc)
                    {
                        Console.WriteLine(Exc.Message);
                    }
                }
            }
            catch
            {

            }

            return saved;

        }


        /// <summary>
        /// Saves a web thumbnail for the movie. It first tries a JPEG of the preview that
        /// ImageGetter fetches for the thumbnail path; otherwise it writes a 100-pixel-high,
        /// BMP-format copy of the cached poster file. Nothing is done when the target file already
        /// exists. The fallback runs when the preview is null, and also when fetching or saving it
        /// throws.
        /// </summary>
        public static bool saveWebThumb(PosterDisplayObject pdo, string lang)
        {

            bool saved = false;
            string fp = Path.GetFileName(pdo.thumbnail);
            fp = fp.TrimStart('/');
            string savepath = System.IO.Path.Combine(locations.weblocation, fp);

            if (!File.Exists(savepath))
            {


                try
                {
                    JpegBitmapEncoder enc = new JpegBitmapEncoder();
                    BitmapImage im = ImageGetter.getPreviewThumbnailFromTMDB(pdo.thumbnail, lang);

                    if (im != null)
                    {
                        enc.Frames.Add(BitmapFrame.Create(im));

                        using (var fs = new FileStream(savepath, FileMode.Create))
                        {
                            enc.Save(fs);
                            saved = true;
                        }
                    }
                    else
                    {
                        // This fallback only tries the folder built from the current title; unlike
                        // saveLocalThumb, it does not search for other "<imdbid>-*" folders.
                        string movieFolderPath = System.IO.Path.Combine(locations.movieCacheLocation, pdo.imdbid + "-" + MakeValidFileName(pdo.title));

                        Image im2 = Image.FromFile(System.IO.Path.Combine(movieFolderPath, fp));

                        int newHeight = 100;
                        int newWidth = Convert.ToInt32(Math.Floor(Convert.ToDouble(im2.Width) / (Convert.ToDouble(im2.Height) / Convert.ToDouble(newHeight))));

                        Bitmap bmp = new Bitmap(newWidth, newHeight);
                        Graphics tmpGraphics = Graphics.FromImage(bmp);
                        tmpGraphics.DrawImage(im2, new Rectangle(0, 0, newWidth, newHeight));
                        bmp.Save(savepath, System.Drawing.Imaging.ImageFormat.Bmp);

                        tmpGraphics.Dispose();
                        im2.Dispose();
                        bmp.Dispose();
                        saved = true;
                    }

                }
                catch (Exception Exc)
                {
                    // This fallback runs inside the catch block, so an error it raises, such as a
                    // missing poster file, is not caught in this method and reaches the caller.
                    Console.WriteLine(Exc.Message);

                    string movieFolderPath = System.IO.Path.Combine(locations.movieCacheLocation, pdo.imdbid + "-" + MakeValidFileName(pdo.title));

                    Image im = Image.FromFile(System.IO.Path.Combine(movieFolderPath, fp));

                    int newHeight = 100;
                    int newWidth = Convert.ToInt32(Math.Floor(Convert.ToDouble(im.Width) / (Convert.ToDouble(im.Height) / Convert.ToDouble(newHeight))));

                    Bitmap bmp = new Bitmap(newWidth, newHeight);
                    Graphics tmpGraphics = Graphics.FromImage(bmp);
                    tmpGraphics.DrawImage(im, new Rectangle(0, 0, newWidth, newHeight));
                    bmp.Save(savepath, System.Drawing.Imaging.ImageFormat.Bmp);

                    tmpGraphics.Dispose();
                    im.Dispose();
                    bmp.Dispose();
                    saved = true;
                }
            }
            
            return saved;

        }

        /// <summary>
        /// Saves the image file at source to "&lt;hash&gt;.jpg" in the web folder, once per hash:
        /// as a 100-pixel-high thumbnail, or as a full-size copy when fullsize is true. The scaled
        /// width is computed first and then replaced when fullsize is set, so both cases read the
        /// source size. The pixels are written in BMP format despite the .jpg name. Errors are not
        /// caught here.
        /// </summary>
        public static void saveUserThumb(string source, string hash, bool fullsize)
        {
            string savepath = System.IO.Path.Combine(locations.weblocation, hash + ".jpg");

            if (!File.Exists(savepath))
            {

                Image im = Image.FromFile(source);

                int newHeight = 100;
                int newWidth = Convert.ToInt32(Math.Floor(Convert.ToDouble(im.Width) / (Convert.ToDouble(im.Height) / Convert.ToDouble(newHeight))));

                if (fullsize)
                {
                    newHeight = im.Height;
                    newWidth = im.Width;
                }

                Bitmap bmp = new Bitmap(newWidth, newHeight);
                Graphics tmpGraphics = Graphics.FromImage(bmp);
                tmpGraphics.DrawImage(im, new Rectangle(0, 0, newWidth, newHeight));
                bmp.Save(savepath, System.Drawing.Imaging.ImageFormat.Bmp);

                tmpGraphics.Dispose();
                im.Dispose();
                bmp.Dispose();
            }

        }


        /// <summary>
        /// Returns filename if no file exists there. Otherwise it returns the first free name with
        /// "(n)" inserted before the extension: if "poster.jpg" is taken it gives "poster(1).jpg",
        /// then "poster(2).jpg", and so on.
        /// </summary>
        private static string GetNextFilename(this string filename)
        {
            int count = 1;

            string fileLocation = System.IO.Path.GetDirectoryName(filename);
            // The "{0}" placeholder lets the loop format each new counter into the same base name,
            // so counters do not pile up as "poster(1)(2)".
            string fileName = System.IO.Path.GetFileNameWithoutExtension(filename) + "{0}";
            string fileExtension = System.IO.Path.GetExtension(filename);

            while (File.Exists(filename))
            {
                filename = System.IO.Path.Combine(fileLocation, string.Format(fileName, "(" + count++ + ")") + fileExtension);
            }

            return filename;
        }

        /// <summary>
        /// Returns a free folder name for a copy of a cache folder named
        /// "&lt;id&gt;-&lt;title&gt;". The id part loses any "_n" suffix and then gets "_1", "_2"
        /// and so on until no such folder exists. For "tt0000001-Title", or for its copy
        /// "tt0000001_1-Title", the result is the first free name among "tt0000001_1-Title",
        /// "tt0000001_2-Title", and so on. The name must contain '-', since Substring with an
        /// IndexOf of -1 throws. If the given folder does not exist, it is returned unchanged.
        /// </summary>
        private static string GetNextDirName(this string filename)
        {
            int count = 1;

            DirectoryInfo dir = new DirectoryInfo(filename);


            string fileLocation = System.IO.Path.GetDirectoryName(filename);

            string name = dir.Name;
            string idpart = name.Substring(0, name.IndexOf('-'));
            // titlepart keeps its leading '-', so appending it to the numbered id gives a complete
            // folder name again.
            string titlepart = name.Substring(name.IndexOf('-'), (name.Length - name.IndexOf('-')));

            if (idpart.Contains('_'))
            {
                idpart = idpart.Substring(0, idpart.IndexOf('_'));
            }

            string fileName = idpart + "{0}";

            while (Directory.Exists(filename))
            {
                filename = System.IO.Path.Combine(fileLocation, string.Format(fileName, "_" + count++) + titlepart);
            }

            return filename;
        }

        /// <summary>
        /// Duplicates a cached title under a new id "&lt;id&gt;_n". It creates the next free folder
        /// from GetNextDirName, copies every subfolder and file, renames files whose names carry
        /// the old id, rewrites the id element of the copied .nfo and posts a "cached" status for
        /// the copy. With no folder for id, path stays empty and GetNextDirName throws to the
        /// caller. Errors during copying are not caught either.
        /// </summary>
        public static void copyPoster(FixedSizedQueue<statusMessage> messageQueue, string id)
        {
            string path = "";
            List<string> paths = Directory.GetDirectories(locations.movieCacheLocation, id + "-*").ToList();

            if (paths.Count > 0)
            {
                path = paths[0];
            }


            string newpath = path.GetNextDirName();

            DirectoryInfo newdir = new DirectoryInfo(newpath);

            string name = newdir.Name;
            // idpart is the new id, for example "tt0000001_1". The copied .nfo and file names are
            // renamed to it.
            string idpart = name.Substring(0, name.IndexOf('-'));

            // Subfolders are recreated first by swapping the old folder path for the new one in
            // each path, and then every file is copied to the matching place. Files are renamed
            // where the old id is followed by '-' or '.': "tt0000001.nfo" becomes
            // "tt0000001_1.nfo", and "tt0000001-Title-trailer.mp4" becomes
            // "tt0000001_1-Title-trailer.mp4". Names such as "poster_abc.jpg" are unchanged.
            Directory.CreateDirectory(newpath);

            //copy directory structure
            foreach (string dirPath in Directory.GetDirectories(path, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(dirPath.Replace(path, newpath));

            //copy all files, renaming id in filename
            foreach (string newPath in Directory.GetFiles(path, "*.*", SearchOption.AllDirectories))
                
                File.Copy(newPath, newPath.Replace(path, newpath).Replace(id + "-", idpart + "-").Replace(id + ".", idpart + "."));

            //rename id in nfo
            string nfopath = "";

            // The renamed .nfo is looked up by the new id. If the original had no .nfo, nfopath
            // stays empty and both the rewrite and the status message are skipped.
            if (File.Exists(Path.Combine(newpath, idpart + ".nfo")))
            {
                nfopath = Path.Combine(newpath, idpart + ".nfo");
            }

            if (!FilePathHasInvalidChars(nfopath))
            {
                if (File.Exists(nfopath))
                {

                    XmlDocument doc = new XmlDocument();
                    doc.Load(nfopath);

                    XmlNode MovieNode = doc.SelectSingleNode("movie");
                    // Only the id element changes; every other field, including the title, is
                    // kept, so the copy shows the same data under its new id.
                    MovieNode.SelectSingleNode("id").InnerText = idpart;

                    doc.Save(nfopath);

                    string title = MovieNode.SelectSingleNode("title").InnerText;

                    // Uses the same status format as cacheMovie, so listeners treat the copy as a
                    // newly cached title.
                    string msg = "{\"action\": \"cached\", \"imdbid\": \"" + idpart + "\", \"title\": \"" + title + "\"}";
                    messageQueue.Enqueue(new statusMessage(msg));
                }

            }
        }

        /// <summary>
        /// Saves one title to MovieCacheFolder and writes its .nfo. The steps, in order: save the
        /// poster as "poster_&lt;name&gt;", save the background as "fanart_&lt;name&gt;" when there
        /// is one, make the web thumbnail, write a fresh .nfo, add TMDB votes, fetch extra art, add
        /// plot and cast, then post a "cached" status if a queue was given. thumbnail and
        /// background are switched to the local file names before the .nfo is written. A null or
        /// empty id is ignored, and any error is logged and stops the process at that step.
        /// </summary>
        public static void cacheMovie(FixedSizedQueue<statusMessage> messageQueue, PosterDisplayObject display, string MovieCacheFolder, string lang)
        {
            try
            {
                if (display.imdbid != null && display.imdbid.Length > 0)
                {
                    Console.WriteLine("Saving PosterObject " + display.imdbid + " to cache.");

                    JpegBitmapEncoder enc = new JpegBitmapEncoder();

                    // For a thumbnail of "/abc.jpg", fp is "abc.jpg" and the poster is saved as
                    // "poster_abc.jpg".
                    string fp = Path.GetFileName(display.thumbnail);
                    string savepath = System.IO.Path.Combine(MovieCacheFolder, "poster_" + fp.TrimStart('/'));

                    // A poster already set by the caller, as cacheMovieFromTMDB sets one, is
                    // reused; otherwise it is fetched here from the thumbnail path.
                    if (display.poster == null)
                    {
                        display.poster = ImageGetter.getThumbnailFromTMDB(display.thumbnail, lang);
                    }

                    // If the poster is still null, BitmapFrame.Create throws and caching of this
                    // title stops in the outer catch, before any .nfo is written.
                    enc.Frames.Add(BitmapFrame.Create(display.poster));


                    // CreateDirectory does nothing when the folder already exists, and it runs
                    // before the file stream is opened in that folder.
                    System.IO.Directory.CreateDirectory(MovieCacheFolder);

                    using (FileStream fs = new FileStream(savepath, System.IO.FileMode.Create))
                    {
                        enc.Save(fs);
                    }

                    // From here on, thumbnail holds the local name, which saveWebThumb and
                    // writeNFO below use.
                    display.thumbnail = "poster_" + fp.TrimStart('/');


                    // Background image

                    if (display.background != null && display.background.Length > 0)
                    {
                        // Background failures are caught separately, so a title without usable
                        // fanart is still cached; background then keeps its original value.
                        try
                        {
                            fp = Path.GetFileName(display.background);
                            enc = new JpegBitmapEncoder();
                            savepath = System.IO.Path.Combine(MovieCacheFolder, "fanart_" + fp.TrimStart('/'));

                            if (display.fanartImage == null)
                            {
                                display.fanartImage = ImageGetter.getThumbnailFromTMDB(display.background, lang);
                            }

                            if (display.fanartImage != null)
                            {
                                enc.Frames.Add(BitmapFrame.Create(display.fanartImage));

                                System.IO.Directory.CreateDirectory(MovieCacheFolder);

                                using (FileStream fs = new FileStream(savepath, System.IO.FileMode.Create))
                                {
                                    enc.Save(fs);
                                }

                                // Renamed only after a successful save, the same way as the
                                // poster.
                                display.background = "fanart_" + fp.TrimStart('/');
                            }
                        }
                        catch (Exception Exc)
                        {
                            Console.WriteLine("Error saving background : " + Exc.Message);
                            Console.WriteLine("path : " + display.background);
                        }
                    }

                    // Runs after thumbnail has been renamed, so the web thumbnail is named after
                    // "poster_<name>". Its fallback reads the poster just saved, as long as
                    // MovieCacheFolder is "<imdbid>-<valid title>", the form the callers in this
                    // class build.
                    saveWebThumb(display, lang);

                    //cache extra things
                    display.updateRottenTomatoesInfo();

                    // writeNFO must come before the three calls that follow, because each of them
                    // only edits an .nfo that already exists and otherwise does nothing.
                    writeNFO(display, System.IO.Path.Combine(MovieCacheFolder, display.imdbid + ".nfo"));
                    cacheRatingInfo(display, System.IO.Path.Combine(MovieCacheFolder, display.imdbid + ".nfo"));

                    // For ids beginning "gdb", the art comes from the display object itself. Other
                    // ids go through cacheExtraArt, which chooses movie or TV art from the id.
                    if (display.imdbid.StartsWith("gdb"))
                    {
                        cacheExtraGameArt(display, MovieCacheFolder);
                    }
                    else
                    {
                        cacheExtraArt(display.imdbid, MovieCacheFolder, lang);
                    }

                    cacheExtraMovieInfo(display, System.IO.Path.Combine(MovieCacheFolder, display.imdbid + ".nfo"));

                    Console.WriteLine(display.imdbid + " - " + display.title + " has been saved.");

                    // The status is built even when there is no queue, but it is only sent when
                    // one is given; ImportPosterDisplayObject's re-cache path can pass null.
                    string msg = "{\"action\": \"cached\", \"imdbid\": \"" + display.imdbid + "\", \"title\": \"" + display.title + "\"}";

                    if (messageQueue != null)
                    {
                        messageQueue.Enqueue(new statusMessage(msg));
                    }
                }
            }
            catch (Exception Exc)
            {
                PosterController.LogWriter.WriteLine("Error saving " + display.imdbid + "-" + display.title + "to the cache. - " + Exc.Message);
            }
        }

        /// <summary>
        /// Replaces characters that are invalid in a file name with '-'. Each run of them becomes a
        /// single '-', and trailing dots, together with any invalid characters just before them,
        /// also become one '-'. "What?: Now" becomes "What- Now" and "Title..." becomes "Title-".
        /// The character set is escaped so it can sit inside a regex character class. A null name
        /// throws.
        /// </summary>
        public static string MakeValidFileName(string name)
        {
            string invalidChars = Regex.Escape(new string(Path.GetInvalidFileNameChars()));
            string invalidRegStr = string.Format(@"([{0}]*\.+$)|([{0}]+)", invalidChars);

            return Regex.Replace(name, invalidRegStr, "-");
        }

        /// <summary>
        /// Downloads the trailer to the title's cache folder when the DownloadTrailersToCache
        /// setting is on and trailerURL is longer than 7 characters. It waits for the download by
        /// polling and posts "trailersaved" when the file appears. Otherwise it waits 30 seconds
        /// and tries again with the next lower format, recursively, until a format's NextLowestFmt
        /// is 0. It runs synchronously and swallows all errors.
        /// </summary>
        public static void downloadtrailer(FixedSizedQueue<statusMessage> messageQueue, PosterDisplayObject display, YouTubeFmt format)
        {
            try
            {
                if (MoviePoster.Properties.Settings.Default.DownloadTrailersToCache && display.trailerURL != null && display.trailerURL.Length > 7)
                {
                    PosterController.LogWriter.WriteLine("Preparing to download trailer for " + display.title);

                    string ytURL = display.trailerURL;

                    // A value that does not contain the YouTube address prefix is treated as a
                    // bare video id, and the prefix plus "v/" is put in front of it.
                    if (!ytURL.Contains("http://www.youtube.com/"))
                    {
                        ytURL = "http://www.youtube.com/v/" + ytURL;
                    }

                    TrailerDownloader trailer = new TrailerDownloader();
                    // The folder is built from the id and title the same way cacheMovieFromTMDB
                    // builds it, and is created when absent.
                    string saveLocation = System.IO.Path.Combine(locations.movieCacheLocation, display.imdbid + "-" + MakeValidFileName(display.title));

                    if (!Directory.Exists(saveLocation))
                    {
                        Directory.CreateDirectory(saveLocation);
                    }

                    // The whole name, extension included, goes through MakeValidFileName, giving
                    // "<imdbid>-<title>-trailer.<ext>", which is the pattern getLocalTailer
                    // searches for.
                    string fullPath = System.IO.Path.Combine(saveLocation, MakeValidFileName(display.imdbid + "-" + display.title + "-trailer." + format.Extention));

                    trailer.SaveYouTubeStream(ytURL, fullPath, format);

                    // Polls every 500 ms until the downloader reports completion. There is no
                    // timeout, so the calling thread waits as long as the download takes.
                    while (!trailer.isDownloadComplete)
                    {
                        Thread.Sleep(500);
                    }

                    // Completion alone is not success; only an existing file counts as saved.
                    if (File.Exists(fullPath))
                    {
                        PosterController.LogWriter.WriteLine("Trailer for " + display.title + " has been saved to the cache.");

                        string msg = "{\"action\": \"trailersaved\", \"imdbid\": \"" + display.imdbid + "\", \"title\": \"" + display.title + "\"}";
                        messageQueue.Enqueue(new statusMessage(msg));
                    }
                    else
                    {
                        PosterController.LogWriter.WriteLine(format + " Trailer for " + display.title + " was not saved.");

                        // Each retry steps one format down the chain, so the recursion depth is
                        // bounded by the chain's length, and every step adds a 30-second pause.
                        if (format.NextLowestFmt != 0)
                        {
                            PosterController.LogWriter.WriteLine("Trying to download " + format.NextLowestFmt + " for " + display.title);
                            YouTubeFmt fmt = YouTubeFormats.getFormatFromCode(format.NextLowestFmt);
                            Thread.Sleep(30000);
                            downloadtrailer(messageQueue, display, fmt);
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// True when getLocalTailer finds a finished trailer file; the folder is scanned on every
        /// call.
        /// </summary>
        public static bool hasLocalTrailer(string imdbid)
        {
            return (getLocalTailer(imdbid) != null);
        }

        /// <summary>
        /// Returns the path of a finished trailer in the title's cache folder, or null. Files
        /// matching "&lt;imdbid&gt;*-trailer.*" are candidates, and any whose path contains ".part"
        /// is skipped as an unfinished download. With several candidates, the last one GetFiles
        /// returns wins. When no folder matches, GetFiles receives an empty path and throws, and
        /// the empty catch returns null.
        /// </summary>
        public static string getLocalTailer(string imdbid)
        {
            string trailerpath = null;

            try
            {
                string movieCachePath = "";

                List<string> paths = Directory.GetDirectories(locations.movieCacheLocation, imdbid + "-*").ToList();

                if (paths.Count > 0)
                {
                    movieCachePath = paths[0];
                }

                foreach (string trailer in Directory.GetFiles(movieCachePath, imdbid + "*-trailer.*", SearchOption.TopDirectoryOnly))
                {
                    if (!trailer.ToLower().Contains(".part"))
                    {
                        PosterController.LogWriter.WriteLine("Found Local Trailer for " + imdbid);
                        trailerpath = trailer;
                    }
                }
            }
            catch
            {
            }

            return trailerpath;
        }

        /// <summary>
        /// Like getLocalTailer, but for a custom poster image. It looks in the image's folder for
        /// "&lt;image name&gt;*-trailer.*", ignores unfinished ".part" files and returns the last
        /// match or null. For "posters\night.jpg" it looks in "posters" for "night*-trailer.*".
        /// </summary>
        public static string getLocalCustomTailer(string imagelocation)
        {
            string trailerpath = null;

            try
            {
                string movieCachePath = "";

                FileInfo fi = new FileInfo(imagelocation);

                movieCachePath = fi.DirectoryName;
                string filename = fi.Name;
                // Replace removes every occurrence of the extension text, not just the final one;
                // for "night.jpg" that is only ".jpg", giving "night".
                filename = filename.Replace(fi.Extension, "");

                foreach (string trailer in Directory.GetFiles(movieCachePath, filename + "*-trailer.*", SearchOption.TopDirectoryOnly))
                {
                    if (!trailer.ToLower().Contains(".part"))
                    {
                        PosterController.LogWriter.WriteLine("Found Local Trailer for " + imagelocation);
                        trailerpath = trailer;
                    }
                }
            }
            catch
            {
            }

            return trailerpath;
        }

        /// <summary>
        /// True when getLocalMotionPoster finds a finished motion poster file.
        /// </summary>
        public static bool hasLocalMotionPoster(string imdbid)
        {
            return (getLocalMotionPoster(imdbid) != null);
        }

        /// <summary>
        /// Uses the creation time of the title's cache folder as the date it was added. With no
        /// folder, DirectoryInfo receives an empty path and throws, and the default DateTime value
        /// is returned.
        /// </summary>
        public static DateTime getDateAdded(string imdbid)
        {
            DateTime dateAdded = new DateTime();

            try
            {
                string movieCachePath = "";

                List<string> paths = Directory.GetDirectories(locations.movieCacheLocation, imdbid + "-*").ToList();

                if (paths.Count > 0)
                {
                    movieCachePath = paths[0];
                }

                DirectoryInfo di = new DirectoryInfo(movieCachePath);

                dateAdded = di.CreationTime;

            }
            catch
            {
            }

            return dateAdded;
        }

        /// <summary>
        /// Returns the last file in the title's folder that matches "*-motionposter.*" and is not a
        /// ".part" download, or null. The pattern does not include the id, so any motion poster
        /// file in the folder counts.
        /// </summary>
        public static string getLocalMotionPoster(string imdbid)
        {
            string mpposterpath = null;

            try
            {
                string movieCachePath = "";

                List<string> paths = Directory.GetDirectories(locations.movieCacheLocation, imdbid + "-*").ToList();

                if (paths.Count > 0)
                {
                    movieCachePath = paths[0];
                }

                foreach (string mposter in Directory.GetFiles(movieCachePath, "*-motionposter.*", SearchOption.TopDirectoryOnly))
                {
                    if (!mposter.ToLower().Contains(".part"))
                    {
                        PosterController.LogWriter.WriteLine("Found Local motionposter for " + imdbid);
                        mpposterpath = mposter;
                    }
                }
            }
            catch
            {
            }

            return mpposterpath;
        }

        /// <summary>
        /// Motion poster lookup next to a custom image, by the same rules as getLocalCustomTailer:
        /// "&lt;image name&gt;*-motionposter.*" in the image's folder, skipping ".part" files. The
        /// last match wins, and the result is null when there is none or on error.
        /// </summary>
        public static string getLocalCustomMotionPoster(string imagelocation)
        {
            string moviecachepath = "";
            string mpposterpath = null;

            try
            {
                

                FileInfo fi = new FileInfo(imagelocation);

                moviecachepath = fi.DirectoryName;
                string filename = fi.Name;
                filename = filename.Replace(fi.Extension, "");

                foreach (string mposter in Directory.GetFiles(moviecachepath, filename + "*-motionposter.*", SearchOption.TopDirectoryOnly))
                {
                    if (!mposter.ToLower().Contains(".part"))
                    {
                        PosterController.LogWriter.WriteLine("Found motionposter for " + imagelocation);
                        mpposterpath = mposter;
                    }
                }
            }
            catch
            {
            }

            return mpposterpath;
        }

        /// <summary>
        /// An in-place Fisher-Yates shuffle working from the end: each step swaps position n-1 with
        /// a random position from 0 to n-1, then shrinks n. For 3 items it makes two swaps, the
        /// first with k in 0..2 and the second with k in 0..1. Lists of 0 or 1 items are left
        /// unchanged.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            var n = list.Count;
            var random = new Random();
            while (n > 1)
            {
                // Next(0, n) already returns a value from 0 to n-1, so the modulo leaves k
                // unchanged.
                var k = (random.Next(0, n) % n);
                n--;
                var value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        /// <summary>
        /// True when the first folder matching "&lt;imdbID&gt;-*" holds "&lt;imdbID&gt;.nfo". The
        /// .nfo counts, not the folder, so a folder left without its .nfo reads as not cached.
        /// Errors give false.
        /// </summary>
        public static bool isCached(string imdbID)
        {
            bool ret = false;

            try
            {
                string[] paths = Directory.GetDirectories(locations.movieCacheLocation, imdbID + "-*");

                if (paths.Length > 0)
                {
                    string nfopath = System.IO.Path.Combine(paths[0], imdbID + ".nfo");
                    ret = File.Exists(nfopath);
                }
                else
                {
                    ret = false;
                }
            }
            catch
            {

            }

            return ret;
        }

        /// <summary>
        /// Returns the uppercase hex MD5 of the input's ASCII bytes, 32 characters long. Characters
        /// outside ASCII are encoded as '?', so strings that differ only in such characters hash
        /// alike. A null input throws.
        /// </summary>
        public static string CalculateMD5Hash(string input)
        {
            // step 1, calculate MD5 hash from input
            MD5 md5 = MD5.Create();
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            // step 2, convert byte array to hex string
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < hash.Length; i++)
            {
                // X2 writes each byte as two uppercase hex digits with a leading zero; 10 becomes
                // "0A".
                sb.Append(hash[i].ToString("X2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the top-level image files in folder, grouped by extension in the order jpg, png,
        /// bmp, jpeg rather than sorted. A missing folder gives an empty list.
        /// </summary>
        public static List<string> getUserPosters(string folder)
        {
            List<string> ret = new List<string>();

            if (Directory.Exists(folder))
            {

                ret = Directory.GetFiles(folder, "*.jpg", SearchOption.TopDirectoryOnly).ToList();
                ret.AddRange(Directory.GetFiles(folder, "*.png", SearchOption.TopDirectoryOnly).ToList());
                ret.AddRange(Directory.GetFiles(folder, "*.bmp", SearchOption.TopDirectoryOnly).ToList());
                ret.AddRange(Directory.GetFiles(folder, "*.jpeg", SearchOption.TopDirectoryOnly).ToList());
            }

            return ret;
        }

        /// <summary>
        /// Direct subfolders only; a missing folder gives an empty list.
        /// </summary>
        public static List<string> getSubFolders(string folder)
        {
            List<string> ret = new List<string>();

            if (Directory.Exists(folder))
            {
                ret = Directory.GetDirectories(folder).ToList();
            }

            return ret;
        }

        /// <summary>
        /// Uses the CustomFolderLocation setting when that folder exists and
        /// locations.customCacheLocation otherwise, so an unset or stale setting falls back
        /// quietly.
        /// </summary>
        public static string getUserPosterLocation()
        {
            string defaultpath = locations.customCacheLocation;

            string retPath = "";

            if (Directory.Exists(MoviePoster.Properties.Settings.Default.CustomFolderLocation))
            {
                retPath = MoviePoster.Properties.Settings.Default.CustomFolderLocation;
            }
            else
            {
                retPath = defaultpath;
            }

            return retPath;
        }
        
        /// <summary>
        /// Returns all jpg and png files under the user poster folder and its subfolders, jpg files
        /// first. Unlike getUserPosters, bmp and jpeg files are not included, and a missing folder
        /// throws.
        /// </summary>
        public static List<string> getAllUserPosters()
        {

            string userposterpath = getUserPosterLocation();

            List<string> ret = Directory.GetFiles(userposterpath, "*.jpg", SearchOption.AllDirectories).ToList();
            ret.AddRange(Directory.GetFiles(userposterpath, "*.png", SearchOption.AllDirectories).ToList());

            return ret;

        }
        
        /// <summary>
        /// Streams through an .nfo and returns the number in its tmdbVoteAverage element, or 0.0
        /// when there is none or it does not parse. The tmdb sort cases of
        /// getPosterDisplayObjectsFromCache call it once per file; it reads forward through the
        /// file instead of loading a whole document.
        /// </summary>
        public static double getMovieTmdbRatingFromNFO(string filename)
        {

            string sMoviePath;

            sMoviePath = filename;

            XmlTextReader objXmlTextReader = new XmlTextReader(sMoviePath);

            double ret = 0.0;

            try
            {

                // At each element start that matches, the reader moves one node further onto the
                // element's text, whose Value is parsed. If several matching elements exist, the
                // last one that parses wins.
                while (objXmlTextReader.Read())
                {
                    try
                    {
                        XmlNodeType nType = objXmlTextReader.NodeType;

                        switch (nType)
                        {
                            case XmlNodeType.Element:
                                switch (objXmlTextReader.Name)
                                {


                                    case "tmdbVoteAverage":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret = Convert.ToDouble(objXmlTextReader.Value.ToString().Replace("\r\n", ""));
                                        }
                                        catch
                                        {

                                        }
                                        break;


                                }
                                break;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception Exc)
            {
                // A malformed file makes Read throw an XmlException. It is logged here, and the
                // value read before the fault is returned.
                if (Exc is XmlException)
                {
                    objXmlTextReader.Close();
                    PosterController.LogWriter.WriteLine(filename + " was corrupt and has been re-cached: " + Exc.Message);
                }

                PosterController.LogWriter.WriteLine("Error loading userRating from cache: " + Exc.Message);
            }

            objXmlTextReader.Close();
            objXmlTextReader.Dispose();

            return ret;
        }

        /// <summary>
        /// The same streaming read as getMovieTmdbRatingFromNFO, for the userRating element.
        /// setRating appends a new element on each call, so keeping the last value read means the
        /// most recent rating wins.
        /// </summary>
        public static double getMovieUserRatingFromNFO(string filename)
        {

            string sMoviePath;

            sMoviePath = filename;

            XmlTextReader objXmlTextReader = new XmlTextReader(sMoviePath);

            double ret = 0.0;

            try
            {

                while (objXmlTextReader.Read())
                {
                    try
                    {

                        XmlNodeType nType = objXmlTextReader.NodeType;

                        switch (nType)
                        {
                            case XmlNodeType.Element:
                                switch (objXmlTextReader.Name)
                                {


                                    case "userRating":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret = Convert.ToDouble(objXmlTextReader.Value.ToString().Replace("\r\n", ""));
                                        }
                                        catch
                                        {

                                        }
                                        break;


                                }
                                break;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception Exc)
            {
                if (Exc is XmlException)
                {
                    objXmlTextReader.Close();
                    PosterController.LogWriter.WriteLine(filename + " was corrupt and has been re-cached: " + Exc.Message);
                }

                PosterController.LogWriter.WriteLine("Error loading userRating from cache: " + Exc.Message);
            }

            objXmlTextReader.Close();
            objXmlTextReader.Dispose();

            return ret;
        }



        /// <summary>
        /// Loads the related-movie list stored as relatedmovies.xml in the title's cache folder, or
        /// returns an empty list when there is none.
        /// </summary>
        public static List<posterListObject> getRelatedMoviesXML(string imdbID)
        {
            string movieCachePath = "";

            // The leading '*' lets folder names with text before the id match as well; the first
            // match is used.
            List<string> paths = Directory.GetDirectories(locations.movieCacheLocation, "*" + imdbID + "-*").ToList();

            if (paths.Count > 0)
            {
                movieCachePath = paths[0];
            }

            List<posterListObject> ret = new List<posterListObject>();

            if (hasLocalRelatedMoviesXML(imdbID))
            {
                string filename = Path.Combine(movieCachePath, "relatedmovies.xml");

                if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
                {
                    customListXML list = new customListXML(filename, true);
                    ret = list.getCustomList();
                }
            }

            return ret;
        }

        /// <summary>
        /// True when the first folder found for the id holds relatedmovies.xml.
        /// </summary>
        public static bool hasLocalRelatedMoviesXML(string imdbID)
        {
            bool ret = false;

            string movieCachePath = "";

            List<string> paths = Directory.GetDirectories(locations.movieCacheLocation, "*" + imdbID + "-*").ToList();

            if (paths.Count > 0)
            {
                movieCachePath = paths[0];
            }

            if (!string.IsNullOrEmpty(movieCachePath) && Directory.Exists(movieCachePath))
            {
                string filename = Path.Combine(movieCachePath, "relatedmovies.xml");

                if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
                {
                    ret = true;
                }
            }

            return ret;
        }



        /// <summary>
        /// Builds a PosterDisplayObject from an .nfo by streaming through it element by element.
        /// Each known element name copies its text into one property and unknown elements are
        /// ignored, so element order matters only where noted. Each field has its own try, so a
        /// value that fails to parse leaves that property at its default while the rest are still
        /// read. When the file is malformed XML, the read stops, the title is re-cached from TMDB
        /// using the file name as id, and the object built so far is returned.
        /// </summary>
        public static PosterDisplayObject ImportPosterDisplayObject(string filename, bool searchForLocalTrailers = false, FixedSizedQueue<statusMessage> messagequeue = null)
        {
            string sMoviePath;

            sMoviePath = filename;

            XmlTextReader objXmlTextReader = new XmlTextReader(sMoviePath);

            PosterDisplayObject ret = new PosterDisplayObject();
            // Starts as None; only a header element in the file changes it.
            ret.userHeader = PosterDisplayHeader.None;

            try
            {
                // A Read inside a case is covered by the inner catch, but the Read in the loop
                // condition is not, so a malformed file usually ends the loop through the outer
                // catch.
                while (objXmlTextReader.Read())
                {
                    try
                    {
                        switch (objXmlTextReader.NodeType)
                        {
                            case XmlNodeType.Element:
                                switch (objXmlTextReader.Name)
                                {
                                    #region XMLstuff

                                    case "title":
                                        // The same pattern serves every case: Read moves from the
                                        // start tag onto its text node, whose Value is the field's
                                        // text.
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret.title = objXmlTextReader.Value.ToString();
                                            if (ret.title.Contains("Example Cinema"))
                                            {
                                                Console.WriteLine("EXC");
                                            }
                                        }
                                        catch
                                        {

                                        }
                                        break;

                                    case "year":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            // Integer fields use Convert.ToInt32, so "2010"
                                            // parses, while "2010.0" or an empty value throws, is
                                            // caught, and leaves the default.
                                            ret.year = Convert.ToInt32(objXmlTextReader.Value.ToString());
                                        }
                                        catch
                                        {

                                        }
                                        break;

                                    case "tagline":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            // Line breaks are removed from most text fields;
                                            // title, runtime, thumb and trailer are kept exactly
                                            // as stored.
                                            ret.tagline = objXmlTextReader.Value.ToString().Replace("\r\n", "");
                                        }
                                        catch
                                        {

                                        }
                                        break;

                                    case "outline":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret.plotOutline = objXmlTextReader.Value.ToString().Replace("\r\n", "");
                                        }
                                        catch
                                        {

                                        }
                                        break;

                                    case "plot":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret.plot = objXmlTextReader.Value.ToString().Replace("\r\n", ""); ;
                                        }
                                        catch
                                        {

                                        }
                                        break;

                                    case "runtime":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret.runtime = objXmlTextReader.Value.ToString();
                                        }
                                        catch
                                        {

                                        }
                                        break;

                                    case "thumb":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret.thumbnail = objXmlTextReader.Value.ToString();
                                        }
                                        catch
                                        {

                                        }
                                        break;

                                    case "mpaa":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret.mpaaRating = objXmlTextReader.Value.ToString().Replace("\r\n", ""); ;
                                        }
                                        catch
                                        {

                                        }
                                        break;

                                    case "studio":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret.studio = objXmlTextReader.Value.ToString().Replace("\r\n", ""); ;
                                        }
                                        catch
                                        {

                                        }
                                        break;

                                    case "resolution":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret.resolution = objXmlTextReader.Value.ToString().Replace("\r\n", ""); ;
                                        }
                                        catch
                                        {

                                        }
                                        break;

                                    case "audiocodec":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret.audioCodec = objXmlTextReader.Value.ToString().Replace("\r\n", ""); ;
                                        }
                                        catch
                                        {

                                        }
                                        break;
                                    case "audiochannels":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret.audioChanels = Convert.ToInt32(objXmlTextReader.Value.ToString().Replace("\r\n", ""));
                                        }
                                        catch
                                        {

                                        }
                                        break;
                                    case "aspect":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            // aspect is parsed in the current culture, matching
                                            // how writeNFO formats it on the same machine.
                                            ret.aspectRatio = Convert.ToDouble(objXmlTextReader.Value.ToString().Replace("\r\n", ""));
                                        }
                                        catch
                                        {

                                        }
                                        break;
                                    case "id":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret.imdbid = objXmlTextReader.Value.ToString().Replace("\r\n", ""); ;
                                        }
                                        catch
                                        {

                                        }
                                        break;

                                    case "trailer":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret.trailerURL = objXmlTextReader.Value.ToString();

                                            // The local trailer lookup uses ret.imdbid, which is
                                            // set only once the id element has been read. writeNFO
                                            // writes id before trailer, so files it made work; a
                                            // file with trailer first would search with a null id.
                                            if (searchForLocalTrailers)
                                            {
                                                string localTrailer = getLocalTailer(ret.imdbid);

                                                if (!(localTrailer == null))
                                                {
                                                    ret.trailerType = PosterDisplayTrailerType.Local;
                                                    ret.trailerURL = localTrailer;
                                                }
                                            }

                                        }
                                        catch
                                        {

                                        }

                                        break;

                                    case "genre":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret.genre = objXmlTextReader.Value.ToString().Replace("\r\n", ""); ;
                                        }
                                        catch
                                        {

                                        }

                                        break;

                                    case "backgroundImage":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret.background = objXmlTextReader.Value.ToString().Replace("\r\n", ""); ;
                                        }
                                        catch
                                        {

                                        }
                                        break;

                                    case "discImage":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret.discImage = objXmlTextReader.Value.ToString().Replace("\r\n", ""); ;
                                        }
                                        catch
                                        {

                                        }
                                        break;

                                    case "logo":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret.logo = objXmlTextReader.Value.ToString().Replace("\r\n", ""); ;
                                        }
                                        catch
                                        {

                                        }
                                        break;

                                    case "bannerImage":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret.banner = objXmlTextReader.Value.ToString().Replace("\r\n", ""); ;
                                        }
                                        catch
                                        {

                                        }
                                        break;

                                    case "userRating":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret.userRating = Convert.ToDouble(objXmlTextReader.Value.ToString().Replace("\r\n", ""));
                                        }
                                        catch
                                        {

                                        }
                                        break;

                                    //RottenTomates Rating info
                                    case "RTcriticRating":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret.RTcriticRating = objXmlTextReader.Value.ToString().Replace("\r\n", ""); ;
                                        }
                                        catch
                                        {

                                        }
                                        break;

                                    case "RTaudienceRating":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret.RTaudienceRating = objXmlTextReader.Value.ToString().Replace("\r\n", ""); ;
                                        }
                                        catch
                                        {

                                        }
                                        break;

                                    case "RTcriticScore":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret.RTcriticScore = objXmlTextReader.Value.ToString().Replace("\r\n", ""); ;
                                        }
                                        catch
                                        {

                                        }
                                        break;

                                    case "RTaudienceScore":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret.RTaudienceScore = objXmlTextReader.Value.ToString().Replace("\r\n", ""); ;
                                        }
                                        catch
                                        {

                                        }
                                        break;

                                    case "tmdbVoteAverage":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret.TmdbVoteAverage = Convert.ToDouble(objXmlTextReader.Value.ToString().Replace("\r\n", "")); ;
                                        }
                                        catch
                                        {

                                        }
                                        break;

                                    case "tmdbVoteCount":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret.TmdbVoteCount = Convert.ToInt32(objXmlTextReader.Value.ToString().Replace("\r\n", "")); ;
                                        }
                                        catch
                                        {

                                        }
                                        break;

                                    //TMDB stuff
                                    case "tmdbid":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret.tmdbid = Convert.ToInt32(objXmlTextReader.Value.ToString().Replace("\r\n", ""));
                                        }
                                        catch
                                        {

                                        }
                                        break;

                                    case "webpage":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret.TmdbHomepage = objXmlTextReader.Value.ToString().Replace("\r\n", ""); ;
                                        }
                                        catch
                                        {

                                        }
                                        break;

                                    case "locked":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            // Set to false before parsing so a failed parse leaves
                                            // a known value. Convert.ToBoolean accepts "True" or
                                            // "False" in any letter case, as updateNFO writes
                                            // them.
                                            ret.locked = false;
                                            ret.locked = Convert.ToBoolean(objXmlTextReader.Value.ToString().Replace("\r\n", ""));
                                        }
                                        catch
                                        {
                                            ret.locked = false;
                                        }
                                        break;

                                    case "isprotected":
                                        objXmlTextReader.Read();
                                        try
                                        {
                                            ret.isprotected = false;
                                            ret.isprotected = Convert.ToBoolean(objXmlTextReader.Value.ToString().Replace("\r\n", ""));
                                        }
                                        catch
                                        {
                                            // set default as unprotected
                                            ret.isprotected = false;
                                        }
                                        break;

                                    // ReadOuterXml reads the whole cast subtree and leaves the
                                    // reader on the node after it, so the outer loop continues
                                    // with the next sibling. The subtree is parsed as its own
                                    // document, whose root is the cast element.
                                    case "cast":
                                        try
                                        {
                                            ret.cast = new Dictionary<string, string>();

                                            XmlDocument doc = new XmlDocument();
                                            // Line breaks are stripped from the subtree text
                                            // before parsing, so indented cast entries lose that
                                            // whitespace but keep their values.
                                            string xmlDoc = objXmlTextReader.ReadOuterXml().Replace("\r\n", "");
                                            doc.LoadXml(xmlDoc);


                                            foreach (XmlElement cast in doc)
                                            {
                                                foreach (XmlElement member in cast.ChildNodes)
                                                {
                                                    string actor = "";
                                                    string character = "";

                                                    foreach (XmlElement prop in member.ChildNodes)
                                                    {
                                                        if (prop.Name.ToLower() == "actor")
                                                        {
                                                            actor = prop.InnerText;
                                                        }
                                                        if (prop.Name.ToLower() == "character")
                                                        {
                                                            character = prop.InnerText;
                                                        }
                                                    }

                                                    // Actor names are dictionary keys, so a second entry
                                                    // for the same actor throws. The catch then stops
                                                    // reading the cast and keeps the members added
                                                    // before it.
                                                    ret.cast.Add(actor, character);
                                                }
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        break;

                                    case "header":
                                        objXmlTextReader.Read();
                                        try
                                        {

                                            // The text values that updateNFO writes map back to
                                            // their enum members; an empty or unknown value gives
                                            // Undefined.
                                            switch (objXmlTextReader.Value.ToString())
                                            {
                                                case "Now Playing":
                                                    ret.userHeader = PosterDisplayHeader.NowPlaying;
                                                    break;
                                                case "Welcome":
                                                    ret.userHeader = PosterDisplayHeader.Welcome;
                                                    break;
                                                case "Coming Soon":
                                                    ret.userHeader = PosterDisplayHeader.ComingSoon;
                                                    break;
                                                case "Featuring":
                                                    ret.userHeader = PosterDisplayHeader.Featuring;
                                                    break;
                                                case "Undefined":
                                                    ret.userHeader = PosterDisplayHeader.Undefined;
                                                    break;
                                                case "None":
                                                    ret.userHeader = PosterDisplayHeader.None;
                                                    break;
                                                case "":
                                                    ret.userHeader = PosterDisplayHeader.Undefined;
                                                    break;
                                                default:
                                                    ret.userHeader = PosterDisplayHeader.Undefined;
                                                    break;
                                            }

                                        }
                                        catch
                                        {

                                        }
                                        break;
                                    #endregion

                                    default:
                                        break;

                                }
                                break;
                            default:
                                break;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch(Exception Exc)
            {
                // Only a malformed file triggers the re-cache. The reader is closed first, and
                // cacheMovieFromTMDB receives the file name without extension as the id, along
                // with the preferUHDposters and language settings.
                if (Exc is XmlException)
                {
                    objXmlTextReader.Close();
                    cacheMovieFromTMDB(messagequeue, Path.GetFileNameWithoutExtension(filename), MoviePoster.Properties.Settings.Default.preferUHDposters, MoviePoster.Properties.Settings.Default.language);
                    PosterController.LogWriter.WriteLine(filename + " was corrupt and has been re-cached: " + Exc.Message);
                }

                PosterController.LogWriter.WriteLine("Error loading from cache - import internal: " + Exc.Message);
            }

            objXmlTextReader.Close();
            objXmlTextReader.Dispose();

            return ret;
        }

        /// <summary>
        /// Decides whether a title's genres are allowed by the Genres setting. It returns true when
        /// the list is empty or when any entry is contained in the setting. When the setting holds
        /// "Unknown", titles without genres are allowed too. A null list throws at the first check.
        /// </summary>
        public static bool allowGenre(List<string> genrelist)
        {
            bool ret = false;

            if (genrelist.Count == 0)
            {
                ret = true;
            }
            foreach (string g in genrelist)
            {
                if ((MoviePoster.Properties.Settings.Default.Genres).Contains(g))
                {
                    ret = true;
                    break;
                }
            }

            if ((MoviePoster.Properties.Settings.Default.Genres).Contains("Unknown") || (MoviePoster.Properties.Settings.Default.Genres).Contains("Unknown"))
            {
                if (genrelist == null || genrelist.Count == 0)
                {
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// Maps an mpaa string to its rating setting by exact, case-sensitive match against the
        /// forms listed. Anything else, including null and variants such as "US:PG-13", uses
        /// Rating_Unknown.
        /// </summary>
        public static bool allowRating(string mpaa)
        {
            bool ret = false;

            switch (mpaa)
            {
                case "US:R":
                case "USA:R":
                case "RATED R":
                case "R":
                    ret = MoviePoster.Properties.Settings.Default.Rating_R;
                    break;
                case "PG-13":
                    ret = MoviePoster.Properties.Settings.Default.Rating_PG13;
                    break;
                case "US:G":
                case "USA:G":
                case "RATED G":
                case "G":
                    ret = MoviePoster.Properties.Settings.Default.Rating_G;
                    break;
                case "PG":
                case "RATED PG":
                    ret = MoviePoster.Properties.Settings.Default.Rating_PG;
                    break;
                case "NC-17":
                case "US:NC-17":
                case "USA:NC-17":
                case "RATED NC-17":
                    ret = MoviePoster.Properties.Settings.Default.Rating_NC17;
                    break;
                case "NR":
                    ret = MoviePoster.Properties.Settings.Default.Rating_NR;
                    break;
                default:
                    ret = MoviePoster.Properties.Settings.Default.Rating_Unknown;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Returns one page of cached titles, filtered by search against the folder name and
        /// ordered by sort. sort accepts "title_asc"/"title_dsc" (folder name from the first '-'),
        /// "date_asc"/"date_dsc" (folder creation time) or "user_*"/"tmdb_*" (a rating read from
        /// each .nfo); anything else sorts by title ascending. Only the files on the page are
        /// imported in full. Failed imports are logged and skipped, so a page can be shorter than
        /// postersPerPage.
        /// </summary>
        public static List<PosterDisplayObject> getPosterDisplayObjectsFromCache(bool searchForLocalTrailers, string search = "", int page = 0, int postersPerPage = 0, string sort = "")
        {
            List<PosterDisplayObject> ret = new List<PosterDisplayObject>();

            string[] files;

            switch (sort)
            {
                case "title_asc":
                    // The search text is lowercased, trimmed and matched as a substring of the
                    // lowercased folder name, so it can hit the id or the title; an empty search
                    // keeps everything. The title key starts at the first '-', so
                    // "tt0000001-Alpha" sorts by "-alpha" and the id does not affect the order.
                    files = Directory.GetFiles(locations.movieCacheLocation, "*.nfo", SearchOption.AllDirectories)
                        .Where(s => new FileInfo(s).Directory.Name.ToLower().Contains(search.ToLower().Trim()))
                        .OrderBy(s => new FileInfo(s).Directory.Name.ToLower().Substring(new FileInfo(s).Directory.Name.ToLower().IndexOf("-")))
                        .ToArray();

                    break;
                case "title_dsc":


                    files = Directory.GetFiles(locations.movieCacheLocation, "*.nfo", SearchOption.AllDirectories)
                        .Where(s => new FileInfo(s).Directory.Name.ToLower().Contains(search.ToLower().Trim()))
                        .OrderByDescending(s => new FileInfo(s).Directory.Name.ToLower().Substring(new FileInfo(s).Directory.Name.ToLower().IndexOf("-")))
                        .ToArray();


                    break;
                case "date_asc":

                    // yyyyMMddHHmmss strings sort lexically in time order, so the string compare
                    // gives chronological order down to the second. Ties keep the order GetFiles
                    // returned, since OrderBy is stable.
                    files = Directory.GetFiles(locations.movieCacheLocation, "*.nfo", SearchOption.AllDirectories)
                        .Where(s => new FileInfo(s).Directory.Name.ToLower().Contains(search.ToLower().Trim()))
                        .OrderBy(s => new FileInfo(s).Directory.CreationTime.ToString("yyyyMMddHHmmss"))
                        .ToArray();

                    break;
                case "date_dsc":
                    files = Directory.GetFiles(locations.movieCacheLocation, "*.nfo", SearchOption.AllDirectories)
                        .Where(s => new FileInfo(s).Directory.Name.ToLower().Contains(search.ToLower().Trim()))
                        .OrderByDescending(s => new FileInfo(s).Directory.CreationTime.ToString("yyyyMMddHHmmss"))
                        .ToArray();

                    break;
                // The rating sorts open and scan every matching .nfo once, through
                // getMovieUserRatingFromNFO or getMovieTmdbRatingFromNFO, before paging. Titles
                // without a rating sort as 0.
                case "user_dsc":
                    //custom sort, gotta grab the movies then rip through it.

                    files = Directory.GetFiles(locations.movieCacheLocation, "*.nfo", SearchOption.AllDirectories)
                        .Where(s => new FileInfo(s).Directory.Name.ToLower().Contains(search.ToLower().Trim()))
                        .OrderByDescending(s => getMovieUserRatingFromNFO(s))
                        .ToArray();


                    break;
                case "user_asc":
                    //custom sort, gotta grab the movies then rip through it.

                    files = Directory.GetFiles(locations.movieCacheLocation, "*.nfo", SearchOption.AllDirectories)
                        .Where(s => new FileInfo(s).Directory.Name.ToLower().Contains(search.ToLower().Trim()))
                        .OrderBy(s => getMovieUserRatingFromNFO(s))
                        .ToArray();

                    break;
                case "tmdb_asc":
                    //custom sort, gotta grab the movies then rip through it.

                    files = Directory.GetFiles(locations.movieCacheLocation, "*.nfo", SearchOption.AllDirectories)
                        .Where(s => new FileInfo(s).Directory.Name.ToLower().Contains(search.ToLower().Trim()))
                        .OrderBy(s => getMovieTmdbRatingFromNFO(s))
                        .ToArray();


                    break;
                case "tmdb_dsc":
                    //custom sort, gotta grab the movies then rip through it.

                    files = Directory.GetFiles(locations.movieCacheLocation, "*.nfo", SearchOption.AllDirectories)
                        .Where(s => new FileInfo(s).Directory.Name.ToLower().Contains(search.ToLower().Trim()))
                        .OrderByDescending(s => getMovieTmdbRatingFromNFO(s))
                        .ToArray();
                    break;
                default:
                    files = Directory.GetFiles(locations.movieCacheLocation, "*.nfo", SearchOption.AllDirectories)
                        .Where(s => new FileInfo(s).Directory.Name.ToLower().Contains(search.ToLower().Trim()))
                        .OrderBy(s => new FileInfo(s).Directory.Name.ToLower().Substring(new FileInfo(s).Directory.Name.ToLower().IndexOf("-")))
                        .ToArray();
                    break;
            }


            int startindex = 0;
            int listsize = files.Length;

            // Paging works as in getFormatList: page is zero-based and covers indices page×size to
            // (page+1)×size−1, stopping at the end of the array.
            if (postersPerPage > 0)
            {
                startindex = page * postersPerPage;
                listsize = ((page + 1) * postersPerPage);
            }


            for (int i = startindex; i < listsize; i++)
            {
                if (i < files.Length)
                {

                    try
                    {
                        // ImportPosterDisplayObject is called without a message queue, so a
                        // re-cache triggered by a malformed file posts no status.
                        PosterDisplayObject pdo = ImportPosterDisplayObject(files[i], false);
                        ret.Add(pdo);
                    }
                    catch (Exception Exc)
                    {
                        PosterController.LogWriter.WriteLine("Error importing data from cache: " + Exc.Message);
                    }
                }
            }


            return ret;
        }

        /// <summary>
        /// Lists every cached .nfo as a posterListObject without reading it. The id is the .nfo
        /// file name, and the name is taken from the folder path. getMoviesToPurge uses this as its
        /// list of cached ids.
        /// </summary>
        public static List<posterListObject> getPosterDisplayListFromCache()
        {

            List<posterListObject> ret = new List<posterListObject>();

            string[] files = Directory.GetFiles(locations.movieCacheLocation, "*.nfo", SearchOption.AllDirectories);

            foreach (string f in files)
            {

                string guid = Path.GetFileNameWithoutExtension(f);

                string fullname = Path.GetDirectoryName(f);

                try
                {
                    // IndexOf searches the whole directory path, not just the folder name, so the
                    // name is everything after the first '-' anywhere in the path; for
                    // "cache\tt0000001-Title" that is "Title". When there is no '-', IndexOf
                    // returns -1 and the whole path is kept.
                    fullname = fullname.Substring(fullname.IndexOf('-') + 1);
                }
                catch
                {
                }


                ret.Add(new posterListObject(guid, fullname, "local_cache", "", "", null));
            }


            return ret;
        }
        /// <summary>
        /// Gets a PosterDisplayObject at random from the disc cache
        /// </summary>
        /// <returns></returns>
        public static PosterDisplayObject getPosterDisplayObjectFromCache(List<string> allowedList)
        {
            // Returns a random cached title that passes passesFilterCheck and whose id is not in
            // allowedList. Despite its name, allowedList holds ids to leave out, and this method
            // adds each rejected file's id to it, so the caller's list grows. The recursion depth
            // is at most the number of cached titles.
            PosterDisplayObject ret = new PosterDisplayObject();
            
            try
            {
                Random rand = new Random();


                // Ids already in the list are left out, so each retry below has fewer files and the
                // retries end with the empty-cache placeholder when none passes.
                string[] files = Directory.GetFiles(locations.movieCacheLocation, "*.nfo", SearchOption.AllDirectories).Where(f => !allowedList.Contains(Path.GetFileNameWithoutExtension(f))).ToArray();
                // Next(0) returns 0, so with no files rando is 0, but it is only used in the
                // branch that has files.
                int rando = rand.Next(files.Length);
                List<string> ratings = new List<string>();

                if (files.Length > 0)
                {
                    ret = ImportPosterDisplayObject(files[rando], true);


                    List<string> movieGenreList = new List<string>();

                    movieGenreList.Add(ret.genre);

                    // The imported id is checked as well as the file name, which covers an .nfo
                    // whose id element differs from its file name.
                    if (!passesFilterCheck(ret) || allowedList.Contains(ret.imdbid))
                    {

                        PosterController.LogWriter.WriteLine("Retrieved PosterDisplayObject: '" + ret.title + "' from cache with non allowed rating: " + ret.mpaaRating + " or genre: " + ret.genre);

                        // The file name is added, not ret.imdbid, because the file filter above
                        // compares file names.
                        allowedList.Add(Path.GetFileNameWithoutExtension(files[rando]));
                        ret = getPosterDisplayObjectFromCache(allowedList);
                    }



                }
                else
                {
                    {
                        new FileNotFoundException("There are no movies in the Cache");
                        ret = new PosterDisplayObject();
                        // This placeholder is shown while the cache is empty: the theater logo as
                        // a frozen poster, the Welcome header and a waiting tagline. Freezing the
                        // bitmap makes it usable from other threads.
                        ret.poster = ImageGetter.GetBitmapFromImage(ImageGetter.getTheaterLogo());
                        ret.poster.Freeze();
                        ret.header = PosterDisplayHeader.Welcome;
                        ret.tagline = "Please wait while posters are prepared......";
                        ret.thumbnail = "Home.jpg";
                    }

                }

            }
            catch (Exception)
            {
                PosterController.LogWriter.WriteLine("Error loading random MoviePoster from cacheLocation");
            }
            return ret;
        }

        /// <summary>
        /// A title passes when both its genre and its mpaa rating are allowed, or when its id is
        /// all digits. All-digit ids are how cacheTVSshowFromTMDB keys TV shows, so shows bypass
        /// both filters. The genre list always holds two entries, the genre and the literal text
        /// "/r/n", so allowGenre never sees an empty list. A null imdbid throws when the genre and
        /// rating check fails.
        /// </summary>
        public static bool passesFilterCheck(PosterDisplayObject movie)
        {
            List<string> movieGenreList = new List<string>();

            bool ret = false;
            movieGenreList.Add(movie.genre);


            movieGenreList.Add(@"/r/n");

            if ((allowGenre(movieGenreList) && allowRating(movie.mpaaRating)) || (movie.imdbid.All(char.IsDigit)))
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Gets a PosterDisplayObject given an imdb ID from the disc cache
        /// </summary>
        /// <returns></returns>
        public static PosterDisplayObject getPosterDisplayObjectFromCache(string imdbID, bool searchForLocalTrailers, FixedSizedQueue<statusMessage>  messagequeue = null)
        {

            // Loads one cached title by id. The folder is the first whose name contains
            // "<imdbID>-" (note the leading '*'), and the file must be "<imdbID>.nfo" inside it.
            // Errors, a missing file included, are logged and give a new, empty
            // PosterDisplayObject instead of an exception, so callers must check the result's
            // fields.
            PosterDisplayObject ret = new PosterDisplayObject();

            string moviecachelocation = "";


            try
            {

                List<string> paths = Directory.GetDirectories(locations.movieCacheLocation, "*" + imdbID + "-*").ToList();

                if (paths.Count > 0)
                {
                    moviecachelocation = paths[0];
                }

                if (File.Exists(Path.Combine(moviecachelocation, imdbID + ".nfo")))
                {
                    string file = Path.Combine(moviecachelocation, imdbID + ".nfo");

                    ret = ImportPosterDisplayObject(file, searchForLocalTrailers, messagequeue);

                }
                else
                {
                    throw new FileNotFoundException("Movie not found in cache.");
                }

            }
            catch (Exception Exc)
            {
                PosterController.LogWriter.WriteLine("Error loading PosterDisplayObject from cache: " + Exc.Message);
            }

            return ret;
        }

        /// <summary>
        /// Returns Local when URI names an existing file or contains "smb:"; every other value,
        /// null included, gives Youtube. The middle and last branches produce the same result.
        /// </summary>
        public static PosterDisplayTrailerType getTrailerType(string URI)
        {
            PosterDisplayTrailerType ret = PosterDisplayTrailerType.Youtube;

            if (URI != null)
            {

                if (File.Exists(URI) || URI.Contains("smb:"))
                {
                    //open a local or network file
                    ret = PosterDisplayTrailerType.Local;
                }
                else if (URI.Length > 0)
                {
                    //try to open a Youtube ID
                    ret = PosterDisplayTrailerType.Youtube;
                }
                else
                {
                    ret = PosterDisplayTrailerType.Youtube;
                }

            }

            return ret;
        }

        /// <summary>
        /// Returns the certification of the movie's US release from TMDB, or "" when there is none
        /// or the request fails. If several US entries exist, the last one wins.
        /// </summary>
        public static string getMovieRating(TmdbMovie movie, string lang)
        {
            string ret = "";

            try
            {
                Tmdb tmdb = new Tmdb(APIKeys.tmdbkey, lang);

                TmdbMovieReleases releases = tmdb.GetMovieReleases(movie.id);

                if (releases != null)
                {

                    foreach (ReleaseCountry rc in releases.countries)
                    {
                        if (rc.iso_3166_1 == "US")
                        {
                            ret = rc.certification;
                        }
                    }

                }


            }
            catch
            {
                
            }

            return ret;
            
        }

        /// <summary>
        /// Moves an older flat cache layout into per-title folders. For each .nfo at the top level
        /// of the cache, the .nfo, its thumbnail and its trailers go into "&lt;imdbid&gt;-&lt;valid
        /// title&gt;\". Any failure skips the rest of that title, so a title can be left partly
        /// moved; files already moved are not moved back.
        /// </summary>
        public static void convertCache()
        {
            string[] files = Directory.GetFiles(locations.movieCacheLocation, "*.nfo", SearchOption.TopDirectoryOnly);

            foreach (string f in files)
            {
                try
                {
                    PosterDisplayObject pdo = ImportPosterDisplayObject(f, true);
                    string curNfo = f;
                    // The thumbnail path comes from the .nfo's thumb value, taken relative to the
                    // cache root.
                    string curThumb = System.IO.Path.Combine(locations.movieCacheLocation, pdo.thumbnail.TrimStart('/'));
                    List<string> trail = Directory.GetFiles(locations.movieCacheLocation, pdo.imdbid + "*-trailer.*").ToList();
                    string newPath = System.IO.Path.Combine(locations.movieCacheLocation, pdo.imdbid + "-" + MakeValidFileName(pdo.title) + "\\");

                    if (!Directory.Exists(newPath))
                    {
                        Directory.CreateDirectory(newPath.TrimEnd('\\'));
                    }


                    FileInfo fi = new FileInfo(curNfo);
                    File.Move(curNfo, newPath + fi.Name);

                    fi = new FileInfo(curThumb);
                    File.Move(curThumb, newPath + fi.Name);

                    foreach (string tra in trail)
                    {
                        fi = new FileInfo(tra);
                        File.Move(tra, newPath + fi.Name);
                    }


                }
                catch
                {

                }
            }

        }

        /// <summary>
        /// Caches a TV show by its TMDB TV id, which arrives in imdbid and may carry a "_n" copy
        /// suffix. The show's details build the display object, and its id is set back to the full
        /// value given. A poster is fetched and cacheMovie run only when TMDB lists a poster.
        /// Returns the object, or null on error or for an empty id.
        /// </summary>
        public static PosterDisplayObject cacheTVSshowFromTMDB(FixedSizedQueue<statusMessage> messageQueue, string imdbid, string lang, string posterpath = null)
        {
            Tmdb tmdb = new Tmdb(APIKeys.tmdbkey, lang);
            PosterDisplayObject ret = null;

            try
            {
                if (imdbid != null && imdbid.Length > 0)
                {



                    string imdbidTmp = imdbid;

                    if (imdbidTmp.Contains('_'))
                    {
                        imdbidTmp = imdbidTmp.Substring(0, imdbidTmp.IndexOf('_'));
                    }

                    // A non-numeric id throws here; the error is logged below and null is
                    // returned.
                    int id = Convert.ToInt32(imdbidTmp);

                    // Details are requested with a null language, even though the client was
                    // created with lang.
                    TmdbTv tmdbTV = tmdb.GetTVInfo(id, null);

                    ret = new PosterDisplayObject(tmdbTV);
                    ret.imdbid = imdbid;

                    if (posterpath != null)
                    {
                        ret.thumbnail = posterpath;
                    }

                    if (tmdbTV.poster_path != null)
                    {
                        // Fetched from ret.thumbnail, which is posterpath when one was given.
                        // cacheMovie then reuses this poster instead of fetching it again.
                        ret.poster = ImageGetter.getThumbnailFromTMDB(ret.thumbnail, lang);

                        string MovieCacheFolder = System.IO.Path.Combine(locations.movieCacheLocation, ret.imdbid + "-" + MakeValidFileName(ret.title));

                        cacheMovie(messageQueue, ret, MovieCacheFolder, lang);
                    }

                }
            }
            catch (Exception Exc)
            {
                PosterController.LogWriter.WriteLine("Error caching movie from tmdb " + Exc.Message);
            }

            return ret;
        }

        /// <summary>
        /// Fetches a movie from TMDB by IMDB id and caches it through cacheMovie. The poster is
        /// posterpath when given; otherwise, with preferHDPoster, the tallest poster over 1500
        /// pixels high; otherwise the thumbnail the display object was built with. Returns the
        /// display object even when nothing was cached, or null when the id is empty or the lookup
        /// fails.
        /// </summary>
        public static PosterDisplayObject cacheMovieFromTMDB(FixedSizedQueue<statusMessage> messageQueue, string imdbid, bool preferHDPoster, string lang, string posterpath = null)
        {
            Tmdb tmdb = new Tmdb(APIKeys.tmdbkey, lang);
            PosterDisplayObject ret = null;

            try
            {
                if (imdbid != null && imdbid.Length > 0)
                {
                    string imdbidTmp = imdbid;

                    if (imdbidTmp.Contains('_'))
                    {
                        imdbidTmp = imdbidTmp.Substring(0, imdbidTmp.IndexOf('_'));
                    }

                    TmdbMovie movie = tmdb.GetMovieByIMDB(imdbidTmp, "");
                    Poster poster = new Poster();
                    bool hdPosterFound = false;

                    PosterDisplayObject display = new PosterDisplayObject(movie, lang);
                    ret = display;
                    // The full id, suffix included, is kept, so a copy "_n" is cached under its
                    // own folder.
                    display.imdbid = imdbid;

                    if (posterpath != null)
                    {
                        display.thumbnail = posterpath;
                    }
                    else if (preferHDPoster)
                    {
                        TmdbMovieImages movieimages = tmdb.GetMovieImages(movie.id, "");

                        // Only posters strictly taller than 1500 px count. With heights 1500, 2100
                        // and 3000, the first is skipped, 2100 is taken, and 3000 then replaces
                        // it.
                        int currentheight = 1500;

                        foreach (Poster po in movieimages.posters)
                        {
                            if (po.height > currentheight)
                            {
                                currentheight = po.height;
                                poster = po;
                                Console.WriteLine("Found HD Poster: " + po.file_path + " : " + po.width + "x" + po.height);
                                hdPosterFound = true;
                            }
                        }
                    }

                    // The HD search runs only when no posterpath was given, so hdPosterFound is
                    // false whenever posterpath exists and posterpath is never overwritten here.
                    if (preferHDPoster)
                    {
                        if (hdPosterFound)
                        {
                            display.thumbnail = poster.file_path;
                        }
                    }



                    // A movie with no poster path is returned uncached. Poster and fanart bitmaps
                    // are fetched here so that cacheMovie reuses them.
                    if (!string.IsNullOrEmpty(display.thumbnail))
                    {
                        display.poster = ImageGetter.getThumbnailFromTMDB(display.thumbnail, lang);
                        display.fanartImage = ImageGetter.getThumbnailFromTMDB(display.background, lang);



                        string MovieCacheFolder = System.IO.Path.Combine(locations.movieCacheLocation, display.imdbid + "-" + MakeValidFileName(display.title));

                        cacheMovie(messageQueue, display, MovieCacheFolder, lang);
                    }
                }
            }
            catch (Exception Exc)
            {
                PosterController.LogWriter.WriteLine("Error caching movie from tmdb " + Exc.Message);
            }

            return ret;
        }

        /// <summary>
        /// Caches a game identified by a "gdb&lt;number&gt;" id (the prefix is case-insensitive)
        /// through the giantBomb lookup, then runs cacheMovie with language "en". Inside
        /// cacheMovie, an id beginning "gdb" selects cacheExtraGameArt. Returns the object, or null
        /// on error or for an id of 2 characters or fewer.
        /// </summary>
        public static PosterDisplayObject cacheGame(FixedSizedQueue<statusMessage> messageQueue, string gameid, string posterpath = null)
        {
            PosterDisplayObject ret = null;


            try
            {
                if (gameid != null && gameid.Length > 2)
                {
                    // "gdb" is removed wherever it occurs and the rest is parsed, so "GDB12345"
                    // becomes 12345. Any other non-numeric text throws and is logged.
                    int id = Convert.ToInt32(gameid.ToLower().Replace("gdb", ""));

                    gameData gd = giantBomb.getGamesDBByID(id);

                    ret = new PosterDisplayObject(gd, true);

                    if (posterpath != null)
                    {
                        ret.thumbnail = posterpath;
                    }

                    if (gd.coverURL != null)
                    {
                        string MovieCacheFolder = System.IO.Path.Combine(locations.movieCacheLocation, ret.imdbid + "-" + MakeValidFileName(ret.title));

                        cacheMovie(messageQueue, ret, MovieCacheFolder, "en");
                    }
                }
            }
            catch (Exception Exc)
            {
                PosterController.LogWriter.WriteLine("Error caching game from giantbomb " + Exc.Message);
            }

            return ret;
        }


        /// <summary>
        /// Collects what a showtime display needs for one cached title: the MPAA image with its web
        /// path, and the logo and background images with their web paths. If the cached .nfo lacks
        /// a logo or background name, the extra art is fetched again and the .nfo re-read. Throws
        /// FileNotFoundException when the title has no .nfo; getShowtimeInstances catches that.
        /// </summary>
        public static ShowTimeObject getShowTimeArtFromCache(string imdbid, string lang)
        {
            ShowTimeObject ret = new ShowTimeObject();


            ret.ShowtimeText = "";

            string moviecachelocation = "";

            // This pattern has no '-' after the id, so a copy "<id>_1-..." can also match; the
            // first folder returned is used.
            List<string> paths = Directory.GetDirectories(locations.movieCacheLocation, imdbid + "*").ToList();

            if (paths.Count > 0)
            {
                moviecachelocation = paths[0];
            }


            PosterController.LogWriter.WriteLine("retrieving .nfo: " + Path.Combine(moviecachelocation, imdbid + ".nfo"));
            PosterDisplayObject display = new PosterDisplayObject();

            if (File.Exists(Path.Combine(moviecachelocation, imdbid + ".nfo")))
            {



                string file = Path.Combine(moviecachelocation, imdbid + ".nfo");
                display = ImportPosterDisplayObject(file, false);

                // Either piece missing triggers a full re-fetch through cacheExtraArt, which
                // rewrites all four art names, and the .nfo is then imported again to pick up the
                // new names.
                if ((display.logo == null || display.logo.Length == 0) || (display.background == null || display.background.Length == 0))
                {
                    //if the caching didn't include these extras, do that again

                    PosterController.LogWriter.WriteLine("Missing some extraArt needed for showtimedisplay, re-caching extraArt for: " + display.imdbid);

                    cacheExtraArt(imdbid, moviecachelocation, lang);
                    display = ImportPosterDisplayObject(file, false);
                }

                // The image comes from the current theme's Logos\MPAA folder. The web path below
                // is chosen separately and has to name the same file for the web view to match.
                ret.mpaaImage = (BitmapImage)ImageGetter.getMpaaImage(display.mpaaRating, System.IO.Path.Combine(locations.defaultThemesPath, MoviePoster.Properties.Settings.Default.Theme, "Logos", "MPAA"));

                string webpath = "theme/Logos/MPAA/";


                // Covers the same rating forms as allowRating, plus "NOT YET RATED" and "NOT
                // RATED", which share the NR image. Any other value gives "transparent.png", a
                // path outside the MPAA folder.
                switch (display.mpaaRating)
                {
                    case "US:R":
                    case "USA:R":
                    case "RATED R":
                    case "R":
                        webpath = webpath + "mpaa_r.png";

                        break;
                    case "PG-13":
                        webpath = webpath + "mpaa_pg13.png";

                        break;
                    case "US:G":
                    case "USA:G":
                    case "RATED G":
                    case "G":
                        webpath = webpath + "mpaa_g.png";
                        break;
                    case "PG":
                    case "RATED PG":
                        webpath = webpath + "mpaa_pg.png";

                        break;
                    case "NC-17":
                    case "US:NC-17":
                    case "USA:NC-17":
                    case "RATED NC-17":
                        webpath = webpath + "mpaa_nc17.png";
                        break;
                    case "NR":
                    case "NOT YET RATED":
                    case "NOT RATED":
                        webpath = webpath + "mpaa_nr.png";
                        break;
                    default:
                        webpath = "transparent.png";
                        break;
                }

                ret.mpaaImageWebPath = webpath;

                // try to get logo
                string logofilename = "";

                try
                {
                    // Path.Combine with an empty logo name yields the folder itself, for which
                    // File.Exists is false, so a title without a logo gets no logo path.
                    logofilename = Path.Combine(moviecachelocation, display.logo == null ? "" : display.logo);
                }
                catch
                {

                }

                System.Drawing.Image im = null;

                if (File.Exists(logofilename))
                {

                    // Web paths mirror the cache tree under "movies/": with a cache root of
                    // "cache\movies", the file "cache\movies\tt0000001-Title\logo.png" gives
                    // "movies/tt0000001-Title/logo.png".
                    string logowebpath = "movies/" + logofilename.Replace(locations.movieCacheLocation, "").TrimStart('\\').Replace(@"\", "/");

                    ret.logoWebPath = logowebpath;

                    im = System.Drawing.Image.FromFile(logofilename);
                    ret.logo = (BitmapImage)ImageGetter.GetBitmapFromImage(im);
                }

                // try to get background
                logofilename = "";

                try
                {
                    logofilename = Path.Combine(moviecachelocation, display.background == null ? "" : display.background);
                }
                catch
                {

                }

                if (File.Exists(logofilename))
                {

                    string logowebpath = "movies/" + logofilename.Replace(locations.movieCacheLocation, "").TrimStart('\\').Replace(@"\", "/");

                    ret.backgroundImageWebPath = logowebpath;

                    im = System.Drawing.Image.FromFile(logofilename);
                    ret.backgroundImage = (BitmapImage)ImageGetter.GetBitmapFromImage(im);
                }

                if (im != null)
                {
                    im.Dispose();
                }
            }
            else
            {
                throw new FileNotFoundException("Movie not found in cache.");
            }



            return ret;
        }
   


        /// <summary>
        /// Saves a BitmapImage to the given location as jpg or png
        /// </summary>
        /// <param name="image"></param>
        /// <param name="Location"></param>
        private static void saveImage(BitmapImage image, string Location)
        {
            // Chooses the encoder by extension, ignoring case: .jpg or .jpeg gives JPEG, .png
            // gives PNG, and any other extension writes nothing. An existing file is overwritten.
            if (Location.ToLower().EndsWith(".jpg") || Location.ToLower().EndsWith(".jpeg"))
            {
                JpegBitmapEncoder enc = new JpegBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(image));



                using (var fs = new FileStream(Location, FileMode.Create))
                {
                    enc.Save(fs);
                }
            }
            else if (Location.ToLower().EndsWith(".png"))
            {
                PngBitmapEncoder enc = new PngBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(image));

                using (var fs = new FileStream(Location, FileMode.Create))
                {
                    enc.Save(fs);
                }
            }
        }

        /// <summary>
        /// Removes the showtime entry whose guid matches from Showtimes.xml and removes its id from
        /// the "Showtimes" custom list. Nothing happens when the file is missing. Load and save
        /// errors reach the caller.
        /// </summary>
        public static void removeShowtime(string showtimeguid)
        {
            string path = Path.Combine(locations.systemLocation, "Showtimes.xml");

            if (!FilePathHasInvalidChars(path))
            {
                if (File.Exists(path))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(path);
                    XmlNode rootNode = doc.SelectSingleNode("showtimes");

                    foreach (XmlNode child in rootNode.ChildNodes)
                    {
                        foreach (XmlNode grandchild in child.ChildNodes)
                        {
                            // The match is on the text of a guid child. Entries are the ones
                            // addShowtime writes, with guid, imdbid and showtimetext children.
                            if (grandchild.Name == "guid" && grandchild.InnerText == showtimeguid)
                            {
                                rootNode.RemoveChild(child);
                                // The entry's imdbid can still be read after removal, because the
                                // node object remains even though it is no longer in the tree.
                                string imdbid = child["imdbid"].InnerText;
                                MoviePoster.CustomLists.removeFromCustomList("Showtimes", imdbid);
                            }

                        }
                    }


                    doc.Save(path);

                }


            }


        }


        /// <summary>
        /// Writes one displayConfig into displayconfig.xml, matched by displayid. Elements present
        /// in every entry are overwritten directly, and a missing one throws. The later settings
        /// are created when absent and then set. The file is saved even if no entry matched. Load
        /// errors reach the caller; only the save is guarded.
        /// </summary>
        public static void updateDisplayConfig(displayConfig display)
        {
            string path = Path.Combine(locations.systemLocation, "displayconfig.xml");
            if (!FilePathHasInvalidChars(path))
            {
                if (File.Exists(path))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(path);
                    XmlNode rootNode = doc.SelectSingleNode("displays");

                    foreach (XmlNode child in rootNode.ChildNodes)
                    {

                        // Every entry's displayid must parse as an integer, or the loop throws
                        // before anything is saved.
                        if (Convert.ToInt32(child.SelectSingleNode("displayid").InnerText) == display.displayid)
                        {

                            // Positions and sizes are stored as integers. Convert.ToInt32 rounds
                            // halves to even, so 100.5 is stored as 100 and 101.5 as 102.
                            child.SelectSingleNode("xpos").InnerText = Convert.ToInt32(display.xpos).ToString();
                            child.SelectSingleNode("ypos").InnerText = Convert.ToInt32(display.ypos).ToString();
                            child.SelectSingleNode("height").InnerText = Convert.ToInt32(display.height).ToString();
                            child.SelectSingleNode("width").InnerText = Convert.ToInt32(display.width).ToString();
                            child.SelectSingleNode("layout").InnerText = ((int)display.layout).ToString();
                            child.SelectSingleNode("rotation").InnerText = display.rotation.ToString();
                            child.SelectSingleNode("startmaximized").InnerText = display.startmaximized.ToString();
                            child.SelectSingleNode("showtrailers").InnerText = display.showtrailers.ToString();
                            child.SelectSingleNode("audiodevice").InnerText = display.audiodevice.ToString();
                            child.SelectSingleNode("audiodevicename").InnerText = display.audiodevicename != null ? display.audiodevicename.ToString() : "";
                            child.SelectSingleNode("monitorid").InnerText = display.monitorid.ToString();
                            child.SelectSingleNode("onlyshowonmonitor").InnerText = display.onlyShowOnMonitor.ToString();

                            // Entries written before these fields existed lack them. Each is
                            // appended here so that the assignments below always find a node; the
                            // value set on creation is written again below.
                            if (child.SelectSingleNode("function") == null)
                            {
                                XmlNode function = doc.CreateNode(XmlNodeType.Element, "function", null);
                                function.InnerText = ((int)display.function).ToString();
                                child.AppendChild(function);
                            }

                            if (child.SelectSingleNode("showtrivia") == null)
                            {
                                XmlNode function = doc.CreateNode(XmlNodeType.Element, "showtrivia", null);
                                function.InnerText = display.showtrivia.ToString();
                                child.AppendChild(function);
                            }

                            if (child.SelectSingleNode("showshowtimes") == null)
                            {
                                XmlNode function = doc.CreateNode(XmlNodeType.Element, "showshowtimes", null);
                                function.InnerText = display.showshowtimes.ToString();
                                child.AppendChild(function);
                            }

                            if (child.SelectSingleNode("showmotionposters") == null)
                            {
                                XmlNode function = doc.CreateNode(XmlNodeType.Element, "showmotionposters", null);
                                function.InnerText = display.showmotionposters.ToString();
                                child.AppendChild(function);
                            }

                            if (child.SelectSingleNode("friendlyname") == null)
                            {
                                XmlNode function = doc.CreateNode(XmlNodeType.Element, "friendlyname", null);
                                function.InnerText = display.friendlyname != null ? display.friendlyname.ToString() : "";
                                child.AppendChild(function);
                            }

                            if (child.SelectSingleNode("displaygroupname") == null)
                            {
                                XmlNode function = doc.CreateNode(XmlNodeType.Element, "displaygroupname", null);
                                // displaygroupid is a string here. It is stored under the element
                                // name "displaygroupname", with "0" when null, and
                                // getDisplayConfig reads it from that element.
                                function.InnerText = display.displaygroupid != null ? display.displaygroupid.ToString() : "0";
                                child.AppendChild(function);
                            }


                            if (child.SelectSingleNode("casttarget") == null)
                            {
                                XmlNode function = doc.CreateNode(XmlNodeType.Element, "casttarget", null);
                                function.InnerText = display.castdevicename != null ? display.castdevicename.ToString() : "";
                                child.AppendChild(function);
                            }

                            if (child.SelectSingleNode("autostartcast") == null)
                            {
                                XmlNode function = doc.CreateNode(XmlNodeType.Element, "autostartcast", null);
                                function.InnerText = display.autostartcast.ToString();
                                child.AppendChild(function);
                            }


                            child.SelectSingleNode("function").InnerText = ((int)display.function).ToString();
                            child.SelectSingleNode("showtrivia").InnerText = display.showtrivia.ToString();
                            child.SelectSingleNode("showshowtimes").InnerText = display.showshowtimes.ToString();
                            child.SelectSingleNode("showmotionposters").InnerText = display.showmotionposters.ToString();
                            child.SelectSingleNode("friendlyname").InnerText = display.friendlyname != null ? display.friendlyname.ToString() : "";
                            child.SelectSingleNode("displaygroupname").InnerText = display.displaygroupid != null ? display.displaygroupid.ToString() : "0";
                            child.SelectSingleNode("casttarget").InnerText = display.castdevicename != null ? display.castdevicename.ToString() : "";
                            child.SelectSingleNode("autostartcast").InnerText = display.autostartcast.ToString();

                        }


                    }


                    try
                    {
                        // Only the save is guarded; if it fails, the failure is logged and the
                        // in-memory edits are lost.
                        doc.Save(path);
                    }
                    catch (Exception Exc)
                    {
                        PosterController.LogWriter.WriteLine("Error updating display config. " + Exc.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Updates only the friendlyname of the group with the matching displaygroupid in
        /// displaygroupconfig.xml. A null friendlyname throws on ToString, before the save.
        /// </summary>
        public static void updateDisplayGroupConfig(displayGroupConfig display)
        {
            string path = Path.Combine(locations.systemLocation, "displaygroupconfig.xml");
            if (!FilePathHasInvalidChars(path))
            {
                if (File.Exists(path))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(path);
                    XmlNode rootNode = doc.SelectSingleNode("displaygroups");

                    foreach (XmlNode child in rootNode.ChildNodes)
                    {

                        if (Convert.ToInt32(child.SelectSingleNode("displaygroupid").InnerText) == display.displaygroupid)
                        {

                                
                            child.SelectSingleNode("friendlyname").InnerText = display.friendlyname.ToString();

                        }


                    }


                    try
                    {
                        doc.Save(path);
                    }
                    catch (Exception Exc)
                    {
                        PosterController.LogWriter.WriteLine("Error updating displaygroup config. " + Exc.Message);
                    }
                }
            }
        }




        /// <summary>
        /// Updates only the position and size of one display, rounded to integers as in
        /// updateDisplayConfig; the other settings stay as they are. Nothing is guarded, so a
        /// malformed file or entry throws to the caller.
        /// </summary>
        public static void updateDisplaySizeAndPosition(int id, double xpos, double ypos, double width, double height)
        {
            string path = Path.Combine(locations.systemLocation, "displayconfig.xml");

            if (!FilePathHasInvalidChars(path))
            {
                if (File.Exists(path))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(path);
                    XmlNode rootNode = doc.SelectSingleNode("displays");

                    foreach (XmlNode child in rootNode.ChildNodes)
                    {

                        if (Convert.ToInt32(child.SelectSingleNode("displayid").InnerText) == id)
                        {

                            child.SelectSingleNode("xpos").InnerText = Convert.ToInt32(xpos).ToString();
                            child.SelectSingleNode("ypos").InnerText = Convert.ToInt32(ypos).ToString();
                            child.SelectSingleNode("height").InnerText = Convert.ToInt32(height).ToString();
                            child.SelectSingleNode("width").InnerText = Convert.ToInt32(width).ToString();



                        }


                    }


                    doc.Save(path);


                }
            }
        }

        /// <summary>
        /// Removes every display whose displayid is in the array from displayconfig.xml and saves
        /// once at the end. Errors on single entries are written to the console, and the remaining
        /// entries are still handled.
        /// </summary>
        public static void removeDisplay(int[] id)
        {
            string path = Path.Combine(locations.systemLocation, "displayconfig.xml");

            if (!FilePathHasInvalidChars(path))
            {
                if (File.Exists(path))
                {

                    XmlDocument doc = new XmlDocument();
                    doc.Load(path);

                    XmlNode rootNode = doc.SelectSingleNode("displays");

                    for (int i = 0; i < id.Length; i++)
                    {

                        try
                        {

                            foreach (XmlNode child in rootNode.ChildNodes)
                            {
                                try
                                {
                                    // An entry whose displayid does not parse is reported and
                                    // kept.
                                    int tId = Convert.ToInt32(child.SelectSingleNode("displayid").InnerText);
                                    if (id[i] == tId)
                                    {
                                        rootNode.RemoveChild(child);

                                    }
                                }
                                catch (Exception Exc)
                                {
                                    Console.WriteLine("error deleting display: " + Exc.Message);
                                }


                            }


                        }
                        catch (Exception Exc)
                        {
                            PosterController.LogWriter.WriteLine("error removing display for config file. " + Exc.Message);
                        }
                    }



                    doc.Save(path);

                }
            }
        }

        /// <summary>
        /// Removes the given display groups unless a display still uses them, and returns a JSON
        /// array with one result per group. A group in use gets success false with "contains active
        /// displays and cannot be removed"; a removed group gets success true with "has been
        /// removed". Ids that match no group produce no entry. The remaining groups are written
        /// back through saveDisplayGroupConfig, which drops the removed ones from the file.
        /// </summary>
        public static string removeDisplayGroup(int[] id)
        {

            List<removedisplayJSON> removeddisplays = new List<removedisplayJSON>();

            // Reading both configs here can reset either file to its default when it is missing or
            // unreadable, through getDisplayConfig and getDisplayGroupConfig.
            List<displayConfig> displays = getDisplayConfig();

            List<displayGroupConfig> displaygroups = getDisplayGroupConfig();

            List<displayGroupConfig> removelist = new List<displayGroupConfig>();

            for (int i = 0; i < id.Length; i++)
            {

                try
                {

                    foreach (displayGroupConfig child in displaygroups)
                    {
                        if (id[i] == child.displaygroupid)
                        {

                            try
                            {

                                bool usingdisplaygroup = false;
                                foreach (displayConfig d in displays)
                                {
                                    // A display's group id is stored as a string. One that does
                                    // not parse throws, and the catch below logs it, leaving that
                                    // group neither removed nor reported.
                                    if (Convert.ToInt32(d.displaygroupid) == id[i])
                                    {
                                        usingdisplaygroup = true;

                                    }
                                }

                                if (!usingdisplaygroup)
                                {
                                    removelist.Add(child);
                                }
                                else
                                {
                                    removedisplayJSON d = new removedisplayJSON();
                                    d.success = false;
                                    d.id = id[i];
                                    d.friendlyname = child.friendlyname;
                                    d.message = "contains active displays and cannot be removed";

                                    removeddisplays.Add(d);

                                }

                            }
                            catch (Exception Exc)
                            {
                                PosterController.LogWriter.WriteLine("Error removing displaygroup: " + Exc.Message);
                            }


                        }


                    }


                }
                catch (Exception Exc)
                {
                    PosterController.LogWriter.WriteLine("Error removing displaygroup: " + Exc.Message);
                }
            }

            // Removal happens after the scan, so the list iterated above is not changed while it
            // is being walked.
            foreach (displayGroupConfig group in removelist)
            {
                displaygroups.Remove(group);

                removedisplayJSON d = new removedisplayJSON();
                d.success = true;
                d.id = group.displaygroupid;
                d.friendlyname = group.friendlyname;
                d.message = "has been removed";
                removeddisplays.Add(d);

            }

            // Called even when nothing was removed, so the file is rewritten every time.
            saveDisplayGroupConfig(displaygroups);

            return Newtonsoft.Json.JsonConvert.SerializeObject(removeddisplays.ToArray());
        }


        /// <summary>
        /// Updates the ircode of each command whose name matches an entry in irCodes.xml; commands
        /// with no matching entry are not added. Each command scans every entry, and all matching
        /// entries get the code. Errors are logged and nothing is saved.
        /// </summary>
        public static void saveIrConfig(List<irCommand> commands)
        {
            try
            {
                string path = Path.Combine(locations.systemLocation, "irCodes.xml");

                if (!FilePathHasInvalidChars(path))
                {
                    if (File.Exists(path))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(path);
                        XmlNode rootNode = doc.SelectSingleNode("ircommands");

                        foreach (irCommand command in commands)
                        {
                            foreach (XmlNode child in rootNode.ChildNodes)
                            {
                                if (child.SelectSingleNode("name").InnerText == command.name)
                                {
                                    child.SelectSingleNode("ircode").InnerText = command.irCode;
                                }
                            }
                        }

                        doc.Save(path);
                    }
                }
            }
            catch (Exception Exc)
            {
                PosterController.LogWriter.WriteLine("Error saving ir command config: " + Exc.Message);
            }
        }

        /// <summary>
        /// Adds displays that are not yet in displayconfig.xml and updates existing ones through
        /// updateDisplayConfig. That method loads and saves the file on its own, so the document is
        /// read again before each new entry is added and saved.
        /// </summary>
        public static void saveDisplayConfig(List<displayConfig> displays)
        {
            // For each display, the file is scanned for a matching displayid. Matches go through
            // updateDisplayConfig; misses are appended as new display entries and saved
            // immediately. Any error is logged and ends the pass, so displays later in the list
            // are not written.
            try
            {
                string path = Path.Combine(locations.systemLocation, "displayconfig.xml");

                if (!FilePathHasInvalidChars(path))
                {
                    if (File.Exists(path))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(path);
                        XmlNode rootNode = doc.SelectSingleNode("displays");



                        foreach (displayConfig display in displays)
                        {
                            bool found = false;


                            foreach (XmlNode child in rootNode.ChildNodes)
                            {

                                // Every entry with this displayid triggers a full update that
                                // loads and saves the file on its own; this loop's document is not
                                // touched.
                                if (Convert.ToInt32(child.SelectSingleNode("displayid").InnerText) == display.displayid)
                                {
                                    updateDisplayConfig(display);
                                    found = true;
                                }
                            }

                            if (!found)
                            {
                                // updateDisplayConfig saved its own copy; the file is read again
                                // so that saving this document keeps those updates.
                                doc.Load(path);
                                rootNode = doc.SelectSingleNode("displays");

                                XmlNode newDisplay = doc.CreateNode(XmlNodeType.Element, "display", null);

                                XmlNode displayid = doc.CreateNode(XmlNodeType.Element, "displayid", null);
                                displayid.InnerText = display.displayid.ToString();
                                newDisplay.AppendChild(displayid);

                                XmlNode friendlyname = doc.CreateNode(XmlNodeType.Element, "friendlyname", null);
                                friendlyname.InnerText = display.friendlyname.ToString();
                                newDisplay.AppendChild(friendlyname);

                                XmlNode layout = doc.CreateNode(XmlNodeType.Element, "layout", null);
                                layout.InnerText = ((int)display.layout).ToString();
                                newDisplay.AppendChild(layout);

                                XmlNode xpos = doc.CreateNode(XmlNodeType.Element, "xpos", null);
                                xpos.InnerText = Convert.ToInt32(display.xpos).ToString();
                                newDisplay.AppendChild(xpos);

                                XmlNode ypos = doc.CreateNode(XmlNodeType.Element, "ypos", null);
                                ypos.InnerText = Convert.ToInt32(display.ypos).ToString();
                                newDisplay.AppendChild(ypos);

                                XmlNode height = doc.CreateNode(XmlNodeType.Element, "height", null);
                                height.InnerText = Convert.ToInt32(display.height).ToString();
                                newDisplay.AppendChild(height);

                                XmlNode width = doc.CreateNode(XmlNodeType.Element, "width", null);
                                width.InnerText = Convert.ToInt32(display.width).ToString();
                                newDisplay.AppendChild(width);

                                XmlNode rotation = doc.CreateNode(XmlNodeType.Element, "rotation", null);
                                rotation.InnerText = display.rotation.ToString();
                                newDisplay.AppendChild(rotation);

                                XmlNode showtrailers = doc.CreateNode(XmlNodeType.Element, "showtrailers", null);
                                showtrailers.InnerText = display.showtrailers.ToString();
                                newDisplay.AppendChild(showtrailers);

                                XmlNode startmaximized = doc.CreateNode(XmlNodeType.Element, "startmaximized", null);
                                startmaximized.InnerText = display.startmaximized.ToString();
                                newDisplay.AppendChild(startmaximized);

                                XmlNode audiodevice = doc.CreateNode(XmlNodeType.Element, "audiodevice", null);
                                audiodevice.InnerText = display.audiodevice.ToString();
                                newDisplay.AppendChild(audiodevice);

                                XmlNode audiodevicename = doc.CreateNode(XmlNodeType.Element, "audiodevicename", null);
                                audiodevicename.InnerText = display.audiodevicename;
                                newDisplay.AppendChild(audiodevicename);

                                // The group id string goes into the element named
                                // "displaygroupname", the name updateDisplayConfig and
                                // getDisplayConfig use for it.
                                XmlNode displaygroup = doc.CreateNode(XmlNodeType.Element, "displaygroupname", null);
                                displaygroup.InnerText = display.displaygroupid;
                                newDisplay.AppendChild(displaygroup);

                                XmlNode monitorid = doc.CreateNode(XmlNodeType.Element, "monitorid", null);
                                monitorid.InnerText = display.monitorid.ToString();
                                newDisplay.AppendChild(monitorid);

                                XmlNode onlyshowonmonitor = doc.CreateNode(XmlNodeType.Element, "onlyshowonmonitor", null);
                                onlyshowonmonitor.InnerText = display.onlyShowOnMonitor.ToString();
                                newDisplay.AppendChild(onlyshowonmonitor);

                                XmlNode function = doc.CreateNode(XmlNodeType.Element, "function", null);
                                function.InnerText = ((int)display.function).ToString();
                                newDisplay.AppendChild(function);

                                XmlNode showtrivia = doc.CreateNode(XmlNodeType.Element, "showtrivia", null);
                                showtrivia.InnerText = display.showtrivia.ToString();
                                newDisplay.AppendChild(showtrivia);

                                XmlNode showshowtimes = doc.CreateNode(XmlNodeType.Element, "showshowtimes", null);
                                showshowtimes.InnerText = display.showshowtimes.ToString();
                                newDisplay.AppendChild(showshowtimes);

                                XmlNode showmotionposters = doc.CreateNode(XmlNodeType.Element, "showmotionposters", null);
                                showmotionposters.InnerText = display.showmotionposters.ToString();
                                newDisplay.AppendChild(showmotionposters);

                                XmlNode autostartcast = doc.CreateNode(XmlNodeType.Element, "autostartcast", null);
                                autostartcast.InnerText = display.autostartcast.ToString();
                                newDisplay.AppendChild(autostartcast);


                                XmlNode casttarget = doc.CreateNode(XmlNodeType.Element, "casttarget", null);
                                casttarget.InnerText = display.castdevicename.ToString();
                                newDisplay.AppendChild(casttarget);

                                // Each new display is saved as soon as it is added, so the reload
                                // for a later new display keeps it.
                                rootNode.AppendChild(newDisplay);
                                doc.Save(path);
                            }
                        }



                    }
                }
            }
            catch (Exception Exc)
            {
                PosterController.LogWriter.WriteLine("Error saving display config: " + Exc.Message);
            }

        }

        /// <summary>
        /// Makes displaygroupconfig.xml match the given list. Groups not in the list are removed
        /// and the file saved; then each listed group is either updated through
        /// updateDisplayGroupConfig or appended and saved. Errors in the removal step are logged
        /// and the update step still runs; other errors are logged and end the method.
        /// </summary>
        public static void saveDisplayGroupConfig(List<displayGroupConfig> displayGroups)
        {
            try
            {
                string path = Path.Combine(locations.systemLocation, "displaygroupconfig.xml");

                if (!FilePathHasInvalidChars(path))
                {
                    if (File.Exists(path))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(path);
                        XmlNode rootNode = doc.SelectSingleNode("displaygroups");

                        //remove unused groups first
                        try
                        {
                            // Nodes to delete are collected first and removed after the scan, so
                            // the child list is not changed while it is being walked.
                            List<XmlNode> removalList = new List<XmlNode>();

                            foreach (XmlNode child in rootNode.ChildNodes)
                            {

                                bool found = false;
                                foreach (displayGroupConfig dc in displayGroups)
                                {
                                    if (Convert.ToInt32(child.SelectSingleNode("displaygroupid").InnerText) == dc.displaygroupid)
                                    {

                                        found = true;
                                    }
                                }

                                if (!found)
                                {
                                    removalList.Add(child);
                                }

                            }

                            foreach (XmlNode child in removalList)
                            {
                                rootNode.RemoveChild(child);
                            }

                            // Saved before the update loop because updateDisplayGroupConfig
                            // reloads the file from disk; without this save, its own save would
                            // bring the removed groups back.
                            doc.Save(path);
                        }
                        catch (Exception Exc)
                        {
                            PosterController.LogWriter.WriteLine("Error removing display group form config file: " + Exc.Message);
                        }


                        foreach (displayGroupConfig display in displayGroups)
                        {
                            bool found = false;


                            // rootNode still belongs to this method's document, which already
                            // reflects the removals. A match means updateDisplayGroupConfig
                            // rewrites the file with this group's friendly name.
                            foreach (XmlNode child in rootNode.ChildNodes)
                            {

                                if (Convert.ToInt32(child.SelectSingleNode("displaygroupid").InnerText) == display.displaygroupid)
                                {
                                    updateDisplayGroupConfig(display);
                                    found = true;
                                }
                            }

                            if (!found)
                            {
                                // updateDisplayGroupConfig saved its own copy; the file is read
                                // again so that saving this document keeps those updates.
                                doc.Load(path);
                                rootNode = doc.SelectSingleNode("displaygroups");

                                XmlNode newgroup = doc.CreateNode(XmlNodeType.Element, "group", null);

                                XmlNode displaygroupid = doc.CreateNode(XmlNodeType.Element, "displaygroupid", null);
                                displaygroupid.InnerText = display.displaygroupid.ToString();
                                newgroup.AppendChild(displaygroupid);

                                XmlNode friendlyname = doc.CreateNode(XmlNodeType.Element, "friendlyname", null);
                                friendlyname.InnerText = display.friendlyname;
                                newgroup.AppendChild(friendlyname);


                                rootNode.AppendChild(newgroup);
                                doc.Save(path);
                            }
                        }


                    }
                }
            }
            catch (Exception Exc)
            {
                PosterController.LogWriter.WriteLine("Error saving displaygroup config: " + Exc.Message);
            }

        }

        /// <summary>
        /// Appends a showtime entry with a new guid, the id and the showtime text to Showtimes.xml,
        /// then adds the id to the "Showtimes" custom list. Nothing happens when the file does not
        /// exist. Errors reach the caller.
        /// </summary>
        public static void addShowtime(string imdbid, string showtimeText)
        {
            string path = Path.Combine(locations.systemLocation, "Showtimes.xml");
            
            Guid showtimeGuid = Guid.NewGuid();

            if (!FilePathHasInvalidChars(path))
            {
                if (File.Exists(path))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(path);
                    XmlNode rootNode = doc.SelectSingleNode("showtimes");


                    XmlNode movie = doc.CreateNode(XmlNodeType.Element, "movie", null);

                    XmlNode guid = doc.CreateNode(XmlNodeType.Element, "guid", null);
                    // Format "N" gives 32 hex digits without hyphens; removeShowtime matches this
                    // exact text.
                    guid.InnerText = showtimeGuid.ToString("N");
                    movie.AppendChild(guid);

                    XmlNode imdbID = doc.CreateNode(XmlNodeType.Element, "imdbid", null);
                    imdbID.InnerText = imdbid;
                    movie.AppendChild(imdbID);

                    XmlNode showtimetext = doc.CreateNode(XmlNodeType.Element, "showtimetext", null);
                    showtimetext.InnerText = showtimeText;
                    movie.AppendChild(showtimetext);


                    rootNode.AppendChild(movie);
                    doc.Save(path);

                    List<string> idList = new List<string>();

                    idList.Add(imdbid);
                    // The id is added to the custom list even if it is already there for another
                    // showtime; whether duplicates are kept depends on addToCustomList.
                    MoviePoster.CustomLists.addToCustomList("Showtimes", idList);

                }


            }
        }



        /// <summary>
        /// Empties Showtimes.xml down to its root element and deletes the "Showtimes" custom list.
        /// A missing file leaves the list untouched.
        /// </summary>
        public static void clearShowtimes()
        {
            string path = Path.Combine(locations.systemLocation, "Showtimes.xml");

            Guid showtimeGuid = Guid.NewGuid();

            if (!FilePathHasInvalidChars(path))
            {
                if (File.Exists(path))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(path);
                    XmlNode rootNode = doc.SelectSingleNode("showtimes");
                    // RemoveAll also clears the root's attributes. The root element itself stays,
                    // so addShowtime can still append to it.
                    rootNode.RemoveAll();
                    doc.Save(path);

                    MoviePoster.CustomLists.deleteList("Showtimes");

                }


            }
        }


        /// <summary>
        /// Reads irCodes.xml into irCommand objects from its command entries, taking name, ircode
        /// and sort. A sort value that does not parse, or any other error, stops the read, and the
        /// commands read before it are returned. A missing file gives an empty list.
        /// </summary>
        public static List<irCommand> getIrConfig()
        {
            List<irCommand> ret = new List<irCommand>();

            string path = Path.Combine(locations.systemLocation, "irCodes.xml");

            if (File.Exists(path))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(path);
                    XmlNode rootNode = doc.SelectSingleNode("ircommands");

                    foreach (XmlNode child in rootNode)
                    {

                        if (child.Name == "command")
                        {
                            irCommand command = new irCommand();



                            foreach (XmlNode grandchild in child.ChildNodes)
                            {
                                switch (grandchild.Name.ToLower())
                                {
                                    case "name":
                                        command.name = grandchild.InnerText;
                                        break;
                                    case "ircode":
                                        command.irCode = grandchild.InnerText;
                                        break;
                                    case "sort":
                                        command.sort = Convert.ToInt32(grandchild.InnerText);
                                        break;
                                }

                            }


                            ret.Add(command);

                        }


                    }

                }
                catch
                {

                }

            }

            return ret;
        }




        /// <summary>
        /// Reads displayconfig.xml, optionally filtered to one displayid, where -1 means all. A
        /// file of 2 bytes or less counts as absent. When the file is absent or unreadable, it is
        /// replaced by the stored default, and the result is read again.
        /// </summary>
        public static List<displayConfig> getDisplayConfig(int id = -1)
        {
            List<displayConfig> ret = new List<displayConfig>();

            string path = Path.Combine(locations.systemLocation, "displayconfig.xml");

            if (!FilePathHasInvalidChars(path))
            {
                if (File.Exists(path) && new FileInfo(path).Length > 2)
                {
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(path);
                        XmlNode rootNode = doc.SelectSingleNode("displays");

                        foreach (XmlNode child in rootNode)
                        {

                            if (child.Name == "display")
                            {
                                displayConfig display = new displayConfig();
                                // Defaults to true because entries written before this setting
                                // existed have no showmotionposters element. Every other missing
                                // element keeps the displayConfig default.
                                display.showmotionposters = true;


                                foreach (XmlNode grandchild in child.ChildNodes)
                                {

                                    switch (grandchild.Name.ToLower())
                                    {
                                        case "displayid":
                                            display.displayid = Convert.ToInt32(grandchild.InnerText);
                                            break;

                                        case "layout":
                                            display.layout = (displayLayout)Convert.ToInt32(grandchild.InnerText);
                                            break;

                                        // Position and size fall back to 0 and 500 when they do
                                        // not parse. The other fields have no fallback: a bad
                                        // rotation, boolean or id throws into the outer catch,
                                        // which deletes the whole file and returns the defaults.
                                        case "xpos":
                                            try
                                            {
                                                display.xpos = Convert.ToInt32(grandchild.InnerText);
                                            }
                                            catch
                                            {
                                                display.xpos = 0;
                                            }
                                            break;
                                        case "ypos":
                                            try
                                            {
                                                display.ypos = Convert.ToInt32(grandchild.InnerText);
                                            }
                                            catch
                                            {
                                                display.ypos = 0;
                                            }
                                            break;
                                        case "height":
                                            try
                                            {
                                                display.height = Convert.ToInt32(grandchild.InnerText);
                                            }
                                            catch
                                            {
                                                display.height = 500;
                                            }
                                            break;
                                        case "width":
                                            try
                                            {
                                                display.width = Convert.ToInt32(grandchild.InnerText);
                                            }
                                            catch
                                            {
                                                display.width = 500;
                                            }
                                            break;
                                        case "rotation":
                                            display.rotation = Convert.ToInt32(grandchild.InnerText);
                                            break;

                                        case "showtrailers":
                                            display.showtrailers = Convert.ToBoolean(grandchild.InnerText);
                                            break;

                                        case "startmaximized":
                                            display.startmaximized = Convert.ToBoolean(grandchild.InnerText);
                                            break;

                                        case "audiodevice":
                                            display.audiodevice = Convert.ToInt32(grandchild.InnerText);
                                            break;
                                        case "audiodevicename":
                                            display.audiodevicename = grandchild.InnerText;
                                            break;
                                        case "friendlyname":
                                            display.friendlyname = grandchild.InnerText;
                                            break;
                                        // An empty group id becomes "0", the same value
                                        // updateDisplayConfig writes for a missing group.
                                        case "displaygroupname":
                                            display.displaygroupid = grandchild.InnerText;
                                            if (display.displaygroupid == null || display.displaygroupid.Length == 0)
                                            {
                                                display.displaygroupid = "0";
                                            }
                                            break;
                                        case "monitorid":
                                            display.monitorid = Convert.ToInt32(grandchild.InnerText);
                                            break;
                                        case "onlyshowonmonitor":
                                            display.onlyShowOnMonitor = Convert.ToBoolean(grandchild.InnerText);
                                            break;
                                        case "showtrivia":
                                            display.showtrivia = Convert.ToBoolean(grandchild.InnerText);
                                            break;
                                        case "showshowtimes":
                                            display.showshowtimes = Convert.ToBoolean(grandchild.InnerText);
                                            break;
                                        case "showmotionposters":
                                            display.showmotionposters = Convert.ToBoolean(grandchild.InnerText);
                                            break;
                                        case "function":
                                            display.function = (displayFunction)Convert.ToInt32(grandchild.InnerText);
                                            break;
                                        case "autostartcast":
                                            display.autostartcast = Convert.ToBoolean(grandchild.InnerText);
                                            break;
                                        case "casttarget":
                                            display.castdevicename = grandchild.InnerText;
                                            break;

                                    }


                                }

                                // The whole file is parsed even when only one id is requested; -1
                                // keeps every display.
                                if (id == -1 || id == display.displayid)
                                {
                                    ret.Add(display);
                                }

                            }
                        }
                    }
                    catch
                    {
                        // Deleting the unreadable file lets resetDisplayConfig write the default,
                        // since setDefaultFileContent only writes when the file is absent or tiny.
                        PosterController.LogWriter.WriteLine("ERROR getting display info, using generic.");
                        File.Delete(path);
                        ret = resetDisplayConfig();
                    }
                }
                else
                {
                    ret = resetDisplayConfig();
                }
            }
            else
            {
                ret = resetDisplayConfig();
            }

            return ret;
        }

        /// <summary>
        /// Uses the same read, reset and filter scheme as getDisplayConfig, for the group entries
        /// of displaygroupconfig.xml: displaygroupid and friendlyname per group, -1 for all groups,
        /// and an unreadable file is deleted and replaced by the default from settings.
        /// </summary>
        public static List<displayGroupConfig> getDisplayGroupConfig(int id = -1)
        {
            List<displayGroupConfig> ret = new List<displayGroupConfig>();

            string path = Path.Combine(locations.systemLocation, "displaygroupconfig.xml");

            if (!FilePathHasInvalidChars(path))
            {
                if (File.Exists(path) && new FileInfo(path).Length > 2)
                {
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(path);
                        XmlNode rootNode = doc.SelectSingleNode("displaygroups");

                        foreach (XmlNode child in rootNode)
                        {

                            if (child.Name == "group")
                            {
                                displayGroupConfig group = new displayGroupConfig();



                                foreach (XmlNode grandchild in child.ChildNodes)
                                {

                                    switch (grandchild.Name.ToLower())
                                    {
                                        case "displaygroupid":
                                            group.displaygroupid = Convert.ToInt32(grandchild.InnerText);
                                            break;
                                        case "friendlyname":
                                            group.friendlyname = grandchild.InnerText;
                                            break;

                                    }


                                }

                                if (id == -1 || group.displaygroupid == id)
                                {
                                    ret.Add(group);
                                }

                            }
                        }
                    }
                    catch
                    {
                        PosterController.LogWriter.WriteLine("ERROR getting displaygroup info, using generic.");
                        File.Delete(path);
                        ret = resetDisplayGroupConfig();
                    }
                }
                else
                {
                    ret = resetDisplayGroupConfig();
                }
            }
            else
            {
                ret = resetDisplayGroupConfig();
            }

            return ret;
        }


        private static List<displayConfig> resetDisplayConfig()
        {
            // Writes the stored default only where no usable file exists, then reads the file
            // back, so the result is parsed exactly like a normal load.
            setDefaultFileContent(Path.Combine(locations.systemLocation, "displayconfig.xml"),
                                    MoviePoster.Properties.Settings.Default.defaultDisplayConfig);

            return getDisplayConfig();
        }

        private static List<displayGroupConfig> resetDisplayGroupConfig()
        {
            setDefaultFileContent(Path.Combine(locations.systemLocation, "displaygroupconfig.xml"),
                                    MoviePoster.Properties.Settings.Default.defaultDisplayGroupConfig);

            return getDisplayGroupConfig();
        }

        /// <summary>
        /// Saves Content to path only when the file is absent or 2 bytes or smaller, so existing
        /// configs are never overwritten here. Save errors are logged, not thrown.
        /// </summary>
        public static void setDefaultFileContent(string path, XmlDocument Content)
        {
            try
            {
                if (!File.Exists(path) || new FileInfo(path).Length <= 2)
                {
                    Content.Save(path);
                }
            }
            catch (Exception Exc)
            {
                PosterController.LogWriter.WriteLine("Unable to create default file content: " + path + " : " + Exc.Message);
            }
        }

        /// <summary>
        /// Reads Showtimes.xml into showtimeinstance objects without loading any art. Entries whose
        /// imdbid is longer than 2 characters get a ShowTimeObject holding only the showtime text;
        /// others get none. Every movie entry is returned. A missing file gives an empty list, and
        /// load errors reach the caller.
        /// </summary>
        public static List<showtimeinstance> getShowtimeData()
        {

            List<showtimeinstance> ret = new List<showtimeinstance>();

            string path = Path.Combine(locations.systemLocation, "Showtimes.xml");

            if (!FilePathHasInvalidChars(path))
            {

                if (File.Exists(path))
                {

                    XmlDocument doc = new XmlDocument();
                    doc.Load(path);
                    XmlNode rootNode = doc.SelectSingleNode("showtimes");

                    foreach (XmlNode child in rootNode)
                    {

                        if (child.Name == "movie")
                        {

                            showtimeinstance show = new showtimeinstance();

                            string sTimeText = "";

                            foreach (XmlNode grandchild in child.ChildNodes)
                            {

                                switch (grandchild.Name.ToLower())
                                {
                                    case "guid":
                                        show.showtimeguid = grandchild.InnerText;
                                        break;
                                    case "imdbid":
                                        show.imdbid = grandchild.InnerText;
                                        break;
                                    case "showtimetext":
                                        sTimeText = grandchild.InnerText;
                                        break;

                                }

                            }



                            // Art is not loaded here, so ShowtimeText is the only field set.
                            // Entries with a short or missing id keep a null showtimeData.
                            if (show.imdbid != null && show.imdbid.Length > 2)
                            {
                                show.showtimeData = new ShowTimeObject();
                                show.showtimeData.ShowtimeText = sTimeText;
                            }


                            ret.Add(show);


                        }
                    }
                }

            }

            return ret;
        }

        /// <summary>
        /// Counts the movie entries in Showtimes.xml; a missing file gives 0.
        /// </summary>
        public static int getShowtimeCount()
        {

            int ret = 0;

            string path = Path.Combine(locations.systemLocation, "Showtimes.xml");

            if (!FilePathHasInvalidChars(path))
            {

                if (File.Exists(path))
                {

                    XmlDocument doc = new XmlDocument();
                    doc.Load(path);
                    XmlNode rootNode = doc.SelectSingleNode("showtimes");

                    foreach (XmlNode child in rootNode)
                    {

                        if (child.Name == "movie")
                        {
                            ret++;
                        }
                    }
                }

            }


            return ret;
        }


        /// <summary>
        /// Like getShowtimeData, but each entry's art is loaded from the cache with
        /// getShowTimeArtFromCache in language "en". An entry whose art fails to load, such as a
        /// title that is no longer cached, is logged and left out of the result.
        /// </summary>
        public static List<showtimeinstance> getShowtimeInstances()
        {

            List<showtimeinstance> ret = new List<showtimeinstance>();

            string path = Path.Combine(locations.systemLocation, "Showtimes.xml");

            if (!FilePathHasInvalidChars(path))
            {


                if (File.Exists(path))
                {

                    XmlDocument doc = new XmlDocument();
                    doc.Load(path);
                    XmlNode rootNode = doc.SelectSingleNode("showtimes");

                    foreach (XmlNode child in rootNode)
                    {

                        if (child.Name == "movie")
                        {

                            showtimeinstance show = new showtimeinstance();
                            string sTimeText = "";

                            foreach (XmlNode grandchild in child.ChildNodes)
                            {

                                switch (grandchild.Name.ToLower())
                                {
                                    case "guid":
                                        show.showtimeguid = grandchild.InnerText;
                                        break;
                                    case "imdbid":
                                        show.imdbid = grandchild.InnerText;
                                        break;
                                    case "showtimetext":
                                        sTimeText = grandchild.InnerText;
                                        break;

                                }

                            }

                            try
                            {
                                if (show.imdbid != null && show.imdbid.Length > 2)
                                {
                                    // Any exception here, including the FileNotFoundException for
                                    // an uncached title, skips the Add below.
                                    show.showtimeData = getShowTimeArtFromCache(show.imdbid, "en");
                                    show.showtimeData.ShowtimeText = sTimeText;
                                }

                                ret.Add(show);
                            }
                            catch (Exception Exc)
                            {
                                PosterController.LogWriter.WriteLine("Error getting showtime data for " + show.imdbid + ". " + Exc.Message);
                            }
                        }
                    }
                }

            }

            return ret;
        }

        /// <summary>
        /// Chooses the art source from the id. Ids containing "tt" get movie art; ids containing
        /// "gdb" get nothing here, because cacheMovie handles game art directly; any other
        /// non-empty id is taken as a TMDB TV id. The tests use Contains rather than StartsWith and
        /// run in that order.
        /// </summary>
        public static void cacheExtraArt(string imdbid, string MovieCacheFolder, string lang)
        {
            if (imdbid != null && imdbid.Length > 0 && imdbid.Contains("tt"))
            {
                cacheExtraMovieArt(imdbid, MovieCacheFolder, lang);
            }
            else if (imdbid != null && imdbid.Length > 0 && imdbid.Contains("gdb"))
            {
                //gameArt already cached
            }
            else if (imdbid != null && imdbid.Length > 0)
            {
                cacheExtraTVArt(imdbid, MovieCacheFolder, lang);
            }
            

        }
        
        /// <summary>
        /// Downloads the first background, banner, logo and disc image that the fanartTV client
        /// lists for the movie into the cache folder, and records their file names in the .nfo
        /// through updateNFO. Each failed download is retried once with "assets." removed from its
        /// URL. The HD logo list is used only when no usable logo was saved. Any error not caught
        /// per download, such as a failed lookup, is logged and leaves the .nfo unchanged.
        /// </summary>
        public static void cacheExtraMovieArt(string imdbid, string MovieCacheFolder, string lang)
        {
            try
            {

                if (imdbid != null && imdbid.Length > 0 && imdbid.Contains("tt"))
                {
                    if (!Directory.Exists(MovieCacheFolder))
                    {
                        Directory.CreateDirectory(MovieCacheFolder);
                    }


                    PosterController.LogWriter.WriteLine("Saving ExtraArt for " + imdbid + ".");
                    MoviePosterCommon.ExtraArtObject extraArt = new MoviePosterCommon.ExtraArtObject();
                    string path = "";


                    Client fanartClient = new Client(APIKeys.fanartTVkey);

                    //strip out _2 from id if its there.
                    string imdbidTmp = imdbid;

                    if (imdbidTmp.Contains('_'))
                    {
                        imdbidTmp = imdbidTmp.Substring(0, imdbidTmp.IndexOf('_'));
                    }




                    // The lookup uses the IMDB id without any "_n" suffix and asks for all art
                    // types, most popular first, in English. The full id is then set back on the
                    // result.
                    MovieData movieData = fanartClient.getMovieData(imdbidTmp, fanartTV.Type.all, Sort.mostPopular, "en", false);
                    movieData.imdb_id = imdbid;


                    // One WebClient serves every download, and DownloadFile overwrites any file of
                    // the same name.
                    WebClient client = new WebClient();
                    bool triedTMDB = false;


                    if (movieData.MovieBackground.Count > 0)
                    {
                        try
                        {
                            // File names come from the URL's last path segment, so each piece of
                            // art keeps its remote file name in the cache folder.
                            string imagepath = ((fanartBase)movieData.MovieBackground[0]).url;
                            Uri uri = new Uri(imagepath);
                            extraArt.backgroundImage = Path.GetFileName(uri.LocalPath);
                            path = Path.Combine(MovieCacheFolder, extraArt.backgroundImage);
                            client.DownloadFile(uri, path);
                            triedTMDB = false;
                        }
                        catch
                        {
                            triedTMDB = true;
                        }
                    }

                    // Retries the background with "assets." removed from the URL; this runs only
                    // when the first attempt failed.
                    if (movieData.MovieBackground.Count > 0)
                    {
                        if (triedTMDB)
                        {
                            try
                            {
                                string imagepath = ((fanartBase)movieData.MovieBackground[0]).url;

                                imagepath = imagepath.Replace("assets.", "");

                                Uri uri = new Uri(imagepath);
                                extraArt.backgroundImage = Path.GetFileName(uri.LocalPath);
                                path = Path.Combine(MovieCacheFolder, extraArt.backgroundImage);
                                client.DownloadFile(uri, path);

                                triedTMDB = false;
                            }
                            catch
                            {
                                triedTMDB = true;
                            }
                        }
                    }

                    if (movieData.MovieBackground.Count == 0)
                    {

                        if (triedTMDB)
                        {

                            Tmdb tmdb = new Tmdb(APIKeys.tmdbkey, lang);
                            TmdbMovie movie = tmdb.GetMovieByIMDB(imdbidTmp, lang);

                            if (movie.backdrop_path.Length > 0)
                            {
                                try
                                {
                                    TmdbConfiguration config = tmdb.GetConfiguration();
                                    string baseurl = config.images.base_url;

                                    string backdropSize = "original";

                                    string backSize = baseurl + backdropSize;

                                    string backgroundpath = backSize + movie.backdrop_path;

                                    Uri uri = new Uri(backgroundpath);
                                    extraArt.backgroundImage = Path.GetFileName(uri.LocalPath);
                                    path = Path.Combine(MovieCacheFolder, extraArt.backgroundImage);
                                    client.DownloadFile(uri, path);
                                }
                                catch (Exception)
                                {
                                    PosterController.LogWriter.WriteLine("Error getting backdrop from tmdb for " + imdbid);
                                }
                            }
                        }
                    }

                    if (movieData.MovieBanner.Count > 0)
                    {
                        try
                        {
                            string imagepath = ((fanartBase)movieData.MovieBanner[0]).url;
                            Uri uri = new Uri(imagepath);
                            extraArt.bannerImage = Path.GetFileName(uri.LocalPath);
                            path = Path.Combine(MovieCacheFolder, extraArt.bannerImage);
                            client.DownloadFile(uri, path);
                        }
                        catch
                        {


                            try
                            {
                                string imagepath = ((fanartBase)movieData.MovieBanner[0]).url;

                                imagepath = imagepath.Replace("assets.", "");

                                Uri uri = new Uri(imagepath);
                                extraArt.bannerImage = Path.GetFileName(uri.LocalPath);
                                path = Path.Combine(MovieCacheFolder, extraArt.bannerImage);
                                client.DownloadFile(uri, path);
                            }
                            catch
                            {
                            }
                        }
                    }



                    if (movieData.movieLogos.Count > 0)
                    {
                        try
                        {
                            string imagepath = ((fanartBase)movieData.movieLogos[0]).url;
                            Uri uri = new Uri(imagepath);
                            extraArt.logo = Path.GetFileName(uri.LocalPath);
                            path = Path.Combine(MovieCacheFolder, extraArt.logo);
                            client.DownloadFile(uri, path);
                        }
                        catch
                        {

                            try
                            {

                                string imagepath = ((fanartBase)movieData.movieLogos[0]).url;

                                imagepath = imagepath.Replace("assets.", "");

                                Uri uri = new Uri(imagepath);
                                extraArt.logo = Path.GetFileName(uri.LocalPath);
                                path = Path.Combine(MovieCacheFolder, extraArt.logo);
                                client.DownloadFile(uri, path);
                            }
                            catch
                            {
                            }
                        }

                    }

                    // A logo name shorter than 5 characters, or no name at all, counts as missing;
                    // the HD logo list is then tried with the same retry.
                    if (extraArt.logo == null || extraArt.logo.Length < 5)
                    {
                        if (movieData.HDMovieLogos.Count > 0)
                        {
                            try
                            {
                                string imagepath = ((fanartBase)movieData.HDMovieLogos[0]).url;
                                Uri uri = new Uri(imagepath);
                                extraArt.logo = Path.GetFileName(uri.LocalPath);
                                path = Path.Combine(MovieCacheFolder, extraArt.logo);
                                client.DownloadFile(uri, path);
                            }
                            catch
                            {

                                try
                                {

                                    string imagepath = ((fanartBase)movieData.HDMovieLogos[0]).url;

                                    imagepath = imagepath.Replace("assets.", "");

                                    Uri uri = new Uri(imagepath);
                                    extraArt.logo = Path.GetFileName(uri.LocalPath);
                                    path = Path.Combine(MovieCacheFolder, extraArt.logo);
                                    client.DownloadFile(uri, path);
                                }
                                catch
                                {
                                }
                            }

                        }
                    }




                    if (movieData.movieDiscs.Count > 0)
                    {
                        try
                        {
                            string imagepath = ((fanartBase)movieData.movieDiscs[0]).url;
                            Uri uri = new Uri(imagepath);
                            extraArt.discImage = Path.GetFileName(uri.LocalPath);
                            path = Path.Combine(MovieCacheFolder, extraArt.discImage);
                            client.DownloadFile(uri, path);
                        }
                        catch
                        {

                            try
                            {

                                string imagepath = ((fanartBase)movieData.movieDiscs[0]).url;

                                imagepath = imagepath.Replace("assets.", "");

                                Uri uri = new Uri(imagepath);
                                extraArt.discImage = Path.GetFileName(uri.LocalPath);
                                path = Path.Combine(MovieCacheFolder, extraArt.discImage);
                                client.DownloadFile(uri, path);
                            }
                            catch
                            {
                            }
                        }
                    }



                    string nfopath = Path.Combine(MovieCacheFolder, imdbid + ".nfo");

                    // All four names are written, with empty text for art that was not found, so
                    // names stored by an earlier run are overwritten.
                    updateNFO(extraArt, nfopath);

                    PosterController.LogWriter.WriteLine("ExtraArt for " + imdbid + " has been saved.");
                }
            }
            catch (Exception Exc)
            {
                PosterController.LogWriter.WriteLine("Error saving ExtraArt for " + imdbid + "to the cache. - " + Exc.Message);
            }

        }


        /// <summary>
        /// Downloads art for a TV show keyed by its TMDB TV id. It saves the first show background
        /// (or, when fanart has none, the first TMDB backdrop at "original" size), the first
        /// banner, and the first clear logo (or else the first HD logo), then writes their names
        /// with updateNFO. Downloads have no per-item retry: any failure ends the method with a log
        /// line and no .nfo update.
        /// </summary>
        public static void cacheExtraTVArt(string imdbid, string MovieCacheFolder, string lang)
        {
            try
            {

                if (imdbid != null && imdbid.Length > 0)
                {
                    if (!Directory.Exists(MovieCacheFolder))
                    {
                        Directory.CreateDirectory(MovieCacheFolder);
                    }


                    PosterController.LogWriter.WriteLine("Saving ExtraArt for " + imdbid + ".");
                    MoviePosterCommon.ExtraArtObject extraArt = new MoviePosterCommon.ExtraArtObject();
                    string path = "";

                    Client fanartClient = new Client(APIKeys.fanartTVkey);
                    //strip out _2 from id if its there.
                    string imdbidTmp = imdbid;

                    if (imdbidTmp.Contains('_'))
                    {
                        imdbidTmp = imdbidTmp.Substring(0, imdbidTmp.IndexOf('_'));
                    }


                    //fanartTV looks shows up by thetvdb id, so we get it from themoviedb first.

                    Tmdb tmdb = new Tmdb(APIKeys.tmdbkey, lang);

                    // Convert.ToInt32 on the stripped id throws for non-numeric ids, which ends
                    // the method in the catch.
                    TmdbTvExternal external = tmdb.GetTVExternal(Convert.ToInt32(imdbidTmp), lang);

                    string tvdbid = external.tvdb_id.ToString();


                    TVData movieData = fanartClient.getTVData(tvdbid, fanartTV.Type.all, Sort.mostPopular);
                    movieData.thetvdb_id = tvdbid;


                    WebClient client = new WebClient();

                    if (movieData.ShowBackground.Count > 0)
                    {
                        string imagepath = ((fanartBase)movieData.ShowBackground[0]).url;
                        Uri uri = new Uri(imagepath);
                        extraArt.backgroundImage = Path.GetFileName(uri.LocalPath);
                        path = Path.Combine(MovieCacheFolder, extraArt.backgroundImage);
                        client.DownloadFile(uri, path);
                    }
                    else
                    {
                        // TMDB backdrops are requested only when fanart lists no show background.
                        TmdbTvImages images = tmdb.GetTVImages(Convert.ToInt32(imdbidTmp), lang);

                        if (images.backdrops.Count > 0)
                        {
                            try
                            {
                                TmdbConfiguration config = tmdb.GetConfiguration();
                                string baseurl = config.images.base_url;

                                string backdropSize = "original";

                                string backSize = baseurl + backdropSize;

                                // The full URL is the base URL, then "original", then the
                                // backdrop's file_path; for example, base + "original" +
                                // "/xyz.jpg".
                                string backgroundpath = backSize + images.backdrops[0].file_path;

                                Uri uri = new Uri(backgroundpath);
                                extraArt.backgroundImage = Path.GetFileName(uri.LocalPath);
                                path = Path.Combine(MovieCacheFolder, extraArt.backgroundImage);
                                client.DownloadFile(uri, path);
                            }
                            catch (Exception)
                            {
                                PosterController.LogWriter.WriteLine("Error getting backdrop from tmdb for " + imdbid);
                            }
                        }
                    }

                    if (movieData.TVBanner.Count > 0)
                    {
                        string imagepath = ((fanartBase)movieData.TVBanner[0]).url;
                        Uri uri = new Uri(imagepath);
                        extraArt.bannerImage = Path.GetFileName(uri.LocalPath);
                        path = Path.Combine(MovieCacheFolder, extraArt.bannerImage);
                        client.DownloadFile(uri, path);
                    }


                    if (movieData.clearLogo.Count > 0)
                    {
                        string imagepath = ((fanartBase)movieData.clearLogo[0]).url;
                        Uri uri = new Uri(imagepath);
                        extraArt.logo = Path.GetFileName(uri.LocalPath);
                        path = Path.Combine(MovieCacheFolder, extraArt.logo);
                        client.DownloadFile(uri, path);
                    }

                    // Same rule as for movies: the HD logo is used when no logo name of at least 5
                    // characters was set.
                    if (extraArt.logo == null || extraArt.logo.Length < 5)
                    {
                        if (movieData.hdtvlogo.Count > 0)
                        {
                            string imagepath = ((fanartBase)movieData.hdtvlogo[0]).url;
                            Uri uri = new Uri(imagepath);
                            extraArt.logo = Path.GetFileName(uri.LocalPath);
                            path = Path.Combine(MovieCacheFolder, extraArt.logo);
                            client.DownloadFile(uri, path);
                        }
                    }



                    string nfopath = Path.Combine(MovieCacheFolder, imdbid + ".nfo");

                    updateNFO(extraArt, nfopath);

                    PosterController.LogWriter.WriteLine("ExtraArt for " + imdbid + " has been saved.");
                }
            }
            catch (Exception Exc)
            {
                PosterController.LogWriter.WriteLine("Error saving ExtraArt for " + imdbid + "to the cache. - " + Exc.Message);
            }

        }


        /// <summary>
        /// Records game art in the .nfo. The background is taken from the display object as it is,
        /// since cacheMovie has already saved it and set its local name. The logo URL is downloaded
        /// to a local file. discImage and bannerImage are not set, so updateNFO writes them empty.
        /// </summary>
        public static void cacheExtraGameArt(PosterDisplayObject display, string MovieCacheFolder)
        {
            try
            {

                if (!Directory.Exists(MovieCacheFolder))
                {
                    Directory.CreateDirectory(MovieCacheFolder);
                }


                PosterController.LogWriter.WriteLine("Saving ExtraArt for " + display.imdbid + ".");
                MoviePosterCommon.ExtraArtObject extraArt = new MoviePosterCommon.ExtraArtObject();
                string path = "";

                extraArt.backgroundImage = display.background;
                extraArt.logo = display.logo == null ? "" : display.logo;


                WebClient client = new WebClient();

                if (!string.IsNullOrEmpty(extraArt.logo))
                {
                    try
                    {
                        string imagepath = extraArt.logo;
                        Uri uri = new Uri(imagepath);
                        // The saved file is "logo_" plus the URL's last path segment, and that
                        // local name replaces the URL in the logo field.
                        extraArt.logo = "logo_" + Path.GetFileName(uri.LocalPath);
                        path = Path.Combine(MovieCacheFolder, extraArt.logo);
                        client.DownloadFile(uri, path);
                    }
                    catch
                    {
                    }
                }



                string nfopath = Path.Combine(MovieCacheFolder, display.imdbid + ".nfo");

                updateNFO(extraArt, nfopath);

                PosterController.LogWriter.WriteLine("ExtraArt for " + display.imdbid + " has been saved.");
            }
            catch (Exception Exc)
            {
                PosterController.LogWriter.WriteLine("Error saving ExtraArt for " + display.imdbid + "to the cache. - " + Exc.Message);
            }

        }
    }
}
