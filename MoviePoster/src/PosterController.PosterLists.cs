/*
 * Builds the lists of titles the poster display rotates through, and pushes one-off slides to the
 * views. The list builders query one source: Sonarr series, Radarr missing movies, CouchPotato
 * wanted movies, or one of four TMDB movie lists. They look each title up on TMDB and drop
 * blacklisted ones. When cache is true, they also write uncached titles to the movie cache and
 * queue their trailers. The getNewPostersListFrom* wrappers raise the getting/ready events around
 * one builder and share the tmdb client field with the CouchPotato and TMDB builders. The show*
 * methods stop the trailer autoplay thread and send a trivia slide or a user poster to the
 * display-group views, while addShowtime sends a showtime to the display-group views.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Log;

using MoviePosterCommon;
using WatTmdb.V3;
using ShowtimeBox;

using SonarrSharp;
using SonarrSharp.Models;

using RadarrSharp;
using RadarrSharp.Models;


namespace MoviePoster
{
    public partial class PosterController
	{

		/// <summary>
		/// Takes its titles from getCouchPotatoMoviesList, so apart from the log text it returns
		/// the same list as getNewPostersListFromCouchPotato.
		/// </summary>
		public List<posterListObject> getNewPostersListFromMediaPlayerPlugin(bool cache)
		{
            // Filled in source order; an item is skipped when Contains finds an equal one already
            // present, so how far duplicates are removed depends on how posterListObject defines
            // equality.
            List<MoviePosterCommon.posterListObject> newPostersList = new List<posterListObject>();
            try {

                // Listeners hear that a fetch is starting before the slow source query;
                // OnNewPostersReady is raised only if nothing in the try block throws.
                OnGettingNewPosters(new System.EventArgs());

                LogWriter.WriteLine("Getting New Poster List From Media Player Plugin");

                List<MoviePosterCommon.posterListObject> mediaplayer = getCouchPotatoMoviesList(cache);

                foreach (MoviePosterCommon.posterListObject posterlist_item in mediaplayer)
                {
                    if (!newPostersList.Contains(posterlist_item))
                    {
                        newPostersList.Add(posterlist_item);
                    }
                }

                OnNewPostersReady(new System.EventArgs());

                LogWriter.WriteLine("New Posters List from Media Player Plugin");

            }
            catch (System.Exception) { tmdb = null; }
			// If the events, the logging or the builder throw, the ready event is skipped, the
			// shared tmdb field is set to null and whatever was gathered (possibly nothing) is
			// returned; getCouchPotatoMoviesList and getTMDBMoviesList both read that field.
			return newPostersList;
		}

		/// <summary>
		/// The body has no await, so the whole Sonarr fetch runs synchronously on the caller's
		/// thread and the returned task is already complete.
		/// </summary>
		public async Task<List<posterListObject>> getNewPostersListFromSonarr(bool cache)
		{

			List<MoviePosterCommon.posterListObject> newPostersList = new List<posterListObject>();
			try{

				OnGettingNewPosters(new System.EventArgs());

				LogWriter.WriteLine("Getting New Poster List From Sonarr");

				// The builder catches its own errors and returns a partial list, so a Sonarr
				// failure normally still reaches OnNewPostersReady.
				List<MoviePosterCommon.posterListObject> sonarr = getSonarrTVList(cache);

				foreach (MoviePosterCommon.posterListObject posterlist_item in sonarr)
				{
					if (!newPostersList.Contains(posterlist_item))
					{
						newPostersList.Add(posterlist_item);
					}
				}

				OnNewPostersReady(new System.EventArgs());

				LogWriter.WriteLine("New Posters List from Sonarr Ready");

			}
            catch (System.Exception) { tmdb = null; }
            // Failure path as in the media player wrapper: ready event skipped, tmdb set to null,
            // partial list returned.
            return newPostersList;

		}

		/// <summary>
		/// Same shape as the Sonarr wrapper; with no await, the task is complete when the caller
		/// gets it.
		/// </summary>
		public async Task<List<posterListObject>> getNewPostersListFromRadarr(bool cache)
		{

			List<MoviePosterCommon.posterListObject> newPostersList = new List<posterListObject>();
			try{

				OnGettingNewPosters(new System.EventArgs());

				LogWriter.WriteLine("Getting New Poster List From Radarr");

				List<MoviePosterCommon.posterListObject> radarr = getRadarrMovieList(cache);

				foreach (MoviePosterCommon.posterListObject posterlist_item in radarr)
				{
					if (!newPostersList.Contains(posterlist_item))
					{
						newPostersList.Add(posterlist_item);
					}
				}

				OnNewPostersReady(new System.EventArgs());

				LogWriter.WriteLine("New Posters List from Radarr Ready");

			}
            catch (System.Exception) { tmdb = null; }
            // Failure path as in the wrappers above: tmdb is set to null and the partial list is
            // returned.
            return newPostersList;

		}


		/// <summary>
		/// Wraps getCouchPotatoMoviesList with the getting/ready events and the same de-duplication
		/// as the other wrappers.
		/// </summary>
		public List<posterListObject> getNewPostersListFromCouchPotato(bool cache)
		{

			List<MoviePosterCommon.posterListObject> newPostersList = new List<posterListObject>();
			try{

				OnGettingNewPosters(new System.EventArgs());

				LogWriter.WriteLine("Getting New Poster List From Couch Potato");

				List<MoviePosterCommon.posterListObject> couchpotato = getCouchPotatoMoviesList(cache);

				foreach (MoviePosterCommon.posterListObject posterlist_item in couchpotato)
				{
					if (!newPostersList.Contains(posterlist_item))
					{
						newPostersList.Add(posterlist_item);
					}
				}

				OnNewPostersReady(new System.EventArgs());

				LogWriter.WriteLine("New Posters List from Couch Potato Ready");

			}
            catch (System.Exception) { tmdb = null; }
            // Failure path as in the wrappers above: tmdb is set to null and the partial list is
            // returned.
            return newPostersList;

		}


		/// <summary>
		/// Returns true when at least one production country of the movie is in the configured
		/// list; used as a filter only by the TMDB list builders.
		/// </summary>
		public bool fromValidCountry(TmdbMovie movie)
		{
			bool fromValidCountry = false;

			// A movie with no production countries yields false; a null country list throws
			// NullReferenceException, which the TMDB loops catch for that one movie.
			foreach(ProductionCountry country in movie.production_countries)
			{
				// Each country's ISO 3166-1 code is checked against the tmdbProductionCountries
				// setting; after the first match later countries are not tested.
				if(fromValidCountry == false && Properties.Settings.Default.tmdbProductionCountries.Contains(country.iso_3166_1))
				{
					fromValidCountry = true;
				}
			}
			if(fromValidCountry == false)
			{
				Console.WriteLine("Movie Not in Countries List");
			}
			return fromValidCountry;
		}

		/// <summary>
		/// Maps each Sonarr series to a TMDB TV show by title search plus IMDb id check, and
		/// returns one entry per matched, non-blacklisted show.
		/// </summary>
		public List<posterListObject> getSonarrTVList(bool cache)
		{

			LogWriter.WriteLine("getting Sonarr tv list");

			List<MoviePosterCommon.posterListObject> sonarrTVList = new List<posterListObject>();

            try
            {

                // These ids only feed the count logged below.
                List<string> ImdbIds = new List<string>();

                var manualClient = new SonarrClient(Properties.Settings.Default.sonarrServer,Properties.Settings.Default.sonarrPort,Properties.Settings.Default.sonarrApiKey);

                // .Result blocks until the Sonarr request finishes; a failed request surfaces as
                // an exception caught at the end, giving an empty list.
                List<Series> seriesList = manualClient.Series.GetSeries().Result;

                foreach (Series series in seriesList)
                {
                    ImdbIds.Add(series.ImdbId);
                }

                LogWriter.WriteLine("Sonarr series count: " + ImdbIds.Count);

                foreach (Series series in seriesList)
                {
                    // A new TMDB client for each series, separate from the shared tmdb field, so
                    // this builder does not depend on that field being set.
                    var TmdbClient = new Tmdb(MoviePosterCommon.APIKeys.tmdbkey, "en");
                    // Only the first result page of a title search is examined; the IMDb id
                    // comparison below decides which hit is the series.
                    var results = TmdbClient.SearchTV(series.Title, 1, "en");

                    int tmdbid = 0;

                    // Each hit costs one external-ids request. If several hits carry the series'
                    // IMDb id, the last one wins: hits 100 and 200 with only 200 matching give
                    // tmdbid 200. String equality treats two nulls as equal, so a series without
                    // an IMDb id matches a hit that also lacks one.
                    foreach(TvResult tvresult in results.results)
                    {
                        TmdbTvExternal external = TmdbClient.GetTVExternal(System.Convert.ToInt32(tvresult.id));

                        int tvdbid = external.tvdb_id;
                        string imdbid = external.imdb_id;

                        if(imdbid == series.ImdbId)
                        {
                            // The half-second pause happens only on a match.
                            Thread.Sleep(500);
                            tmdbid = System.Convert.ToInt32(tvresult.id);
                        } 

                    }

                    TmdbTv tv = new TmdbTv();

                    // tmdbid stays 0 when no hit matched, and that series is left out of the list.
                    if (tmdbid > 0)
                    {

                        tv = TmdbClient.GetTVInfo(tmdbid);
                        // Here the blacklist is keyed by the TMDB TV id as text, not by an IMDb id
                        // as in the movie builders.
                        if (!blackListedMovies.contains(tv.id.ToString()))
                        {

                            PosterDisplayObject pdo = new PosterDisplayObject(tv);
                            // Short pause between shows to space out TMDB requests.
                            Thread.Sleep(300);
                            // posterid is the TMDB TV id and the source tag is "sonarr".
                            sonarrTVList.Add(new posterListObject(tv.id.ToString(), tv.name, "sonarr", "", ""));

                            if (cache && !PosterUtilities.nfo_tools.isCached(tv.id.ToString()))
                            {
                                // The cache folder is named from pdo.imdbid, a hyphen and the
                                // title passed through MakeValidFileName, under
                                // movieCacheLocation.
                                string destination = System.IO.Path.Combine(locations.movieCacheLocation, pdo.imdbid + "-" + PosterUtilities.nfo_tools.MakeValidFileName(pdo.title));

                                // Writes the show into the cache, then queues its trailer for
                                // download.
                                PosterUtilities.nfo_tools.cacheMovie(statusMessages, pdo, destination, Properties.Settings.Default.language);

                                addToTrailerDownloads(pdo);

                            }

                        }
                    }


                }


            }
			catch (System.Exception){  }

			// Any exception ends the loop silently, so the log and the result hold only the shows
			// handled before it.
			LogWriter.WriteLine("retrieved sonarr tv list: ");
			foreach (posterListObject singlemovie in sonarrTVList)
			{
				LogWriter.WriteLine(singlemovie.posterid + ": " + singlemovie.title + " - " + singlemovie.source);
			}

			return sonarrTVList;
		}


		/// <summary>
		/// Turns the Radarr missing list into entries keyed by IMDb id, looking each movie up on
		/// TMDB by that id.
		/// </summary>
		public List<posterListObject> getRadarrMovieList(bool cache)
		{

			LogWriter.WriteLine("getting Radarr movie list");

			List<MoviePosterCommon.posterListObject> radarrMovieList = new List<posterListObject>();

            try
            {

				List<string> ImdbIds = new List<string>();

				var manualClient = new RadarrClient(Properties.Settings.Default.radarrServer,Properties.Settings.Default.radarrPort,Properties.Settings.Default.radarrApiKey);

                // Called once with the arguments 1 and 30, so only the records of this single call
                // are processed.
                var manualMoviesEnumerationTask = manualClient.Wanted.GetMissing(1,30);

                // Reading .Result twice on the same task waits only once; the second read returns
                // the stored result.
                LogWriter.WriteLine("Radarr wanted count: " + manualMoviesEnumerationTask.Result.Records.Count);
                
                foreach (RadarrSharp.Models.Movie movie in manualMoviesEnumerationTask.Result.Records)
                {
                    var TmdbClient = new Tmdb(MoviePosterCommon.APIKeys.tmdbkey, "en");

                    TmdbMovie m = new TmdbMovie();

                    // The TMDB record's imdb_id, not Radarr's, is then used for the blacklist,
                    // posterid and cache key.
                    m = TmdbClient.GetMovieByIMDB(movie.ImdbId);

                    if (!blackListedMovies.contains(m.imdb_id))
                    {
						PosterDisplayObject pdo = new PosterDisplayObject(m);
						// Pause between movies to space out requests.
						Thread.Sleep(300);
						radarrMovieList.Add(new posterListObject(m.imdb_id, m.title, "radarr", "", ""));

						if (cache && !PosterUtilities.nfo_tools.isCached(m.imdb_id))
						{
							string destination = System.IO.Path.Combine(locations.movieCacheLocation, pdo.imdbid + "-" + PosterUtilities.nfo_tools.MakeValidFileName(pdo.title));

							PosterUtilities.nfo_tools.cacheMovie(statusMessages, pdo, destination, Properties.Settings.Default.language);

							addToTrailerDownloads(pdo);
						}
                        

                    }

                }

            }
			catch (System.Exception ex){ LogWriter.WriteLine("Error getting Radarr list: " + ex.Message) ; }

			// Unlike the Sonarr builder, an error is logged with its message before the partial
			// list is returned.
			LogWriter.WriteLine("retrieved radarr wanted list: ");
			foreach (posterListObject singlemovie in radarrMovieList)
			{
				LogWriter.WriteLine(singlemovie.posterid + ": " + singlemovie.title + " - " + singlemovie.source);
			}

			return radarrMovieList;
		}
		

		/// <summary>
		/// Fetches the CouchPotato wanted list and resolves each movie through the shared tmdb
		/// client by its TMDB id.
		/// </summary>
		public List<posterListObject> getCouchPotatoMoviesList(bool cache){

			LogWriter.WriteLine("getting couchpotato movie list");

			List<MoviePosterCommon.posterListObject> couchpotatoMails = new List<posterListObject>();

			try{

                string couchpotatoUrl = Properties.Settings.Default.CouchPotatoServer;
                int port = Properties.Settings.Default.CouchPotatoPort;

                string couchpotatoPassword = Properties.Settings.Default.CouchPotatoPassword;
                string couchpotatoUsername = Properties.Settings.Default.CouchPotatoUsername;

                // The API key is requested with the lowercased CalculateMD5Hash results of the
                // username and the password rather than the plain values.
                string key = CouchPotato.Client.getApiKey(couchpotatoUrl, port, PosterUtilities.nfo_tools.CalculateMD5Hash(couchpotatoUsername).ToLower(), PosterUtilities.nfo_tools.CalculateMD5Hash(couchpotatoPassword).ToLower());

                CouchPotato.Client client = new CouchPotato.Client(couchpotatoUrl, port, key);

                // Login or request failures are caught at the end and yield an empty list.
                List<CouchPotato.MovieData> movies = client.getWantedMovieList();

				LogWriter.WriteLine("CouchPotato wanted count: " + movies.Count);

                for(int i=0; i<movies.Count; i++)
                {
                    CouchPotato.MovieData mov = movies[i];
                    TmdbMovie tmdbMovie = new TmdbMovie();
                    // Uses the shared tmdb field, which the wrappers set to null after a failure;
                    // while it is null this throws and the outer catch returns the titles gathered
                    // so far.
                    tmdbMovie = tmdb.GetMovieInfo(System.Convert.ToInt32(mov.tmdb_id));

                    if (!blackListedMovies.contains(tmdbMovie.imdb_id))
                    {

                        PosterDisplayObject pdo = new PosterDisplayObject(tmdbMovie);

                        // No pause between TMDB lookups here, unlike the Sonarr and Radarr
                        // builders.
                        couchpotatoMails.Add(new posterListObject(tmdbMovie.imdb_id, tmdbMovie.title, "couchpotato", "",""));

                        if (cache && !PosterUtilities.nfo_tools.isCached(tmdbMovie.imdb_id))
                        {
                            string destination = System.IO.Path.Combine(locations.movieCacheLocation, pdo.imdbid + "-" + PosterUtilities.nfo_tools.MakeValidFileName(pdo.title));
                            PosterUtilities.nfo_tools.cacheMovie(statusMessages, pdo, destination, Properties.Settings.Default.language );
                            addToTrailerDownloads(pdo);
                        }

                    }
                }
            
            }
			catch (System.Exception){}


			// Logged and returned even after a silent failure, so a short list can mean an aborted
			// fetch.
			LogWriter.WriteLine("retrieved couchpotato movie list: ");

			foreach (posterListObject singlemovie in couchpotatoMails)
			{
				LogWriter.WriteLine(singlemovie.posterid + ": " + singlemovie.title + " - " + singlemovie.source);
			}

			return couchpotatoMails;
		}


		/// <summary>
		/// Pages through one TMDB list (Upcoming, NowPlaying, TopRated or Popular) with the shared
		/// tmdb client. It keeps movies that are not blacklisted and pass fromValidCountry, tagging
		/// each entry with its list name.
		/// </summary>
		public List<posterListObject> getTMDBMoviesList(string listName, bool cache){

			// Milliseconds slept before each page request and before each per-movie lookup.
			int wait = 500;

			LogWriter.WriteLine("getting tmbd movie list");

			List< MoviePosterCommon.posterListObject> tmdbMovieList = new List<posterListObject>();

			// A listName matching no case returns an empty list.
			switch (listName)
			{

				case "Upcoming":

					try{

						// Page 1 is requested only to read total_pages; the loop then requests
						// page 1 again.
						TmdbUpcoming mm = tmdb.GetUpcomingMovies(1);
                        TmdbUpcoming mu;

						// The page number must be below total_pages and within the page limit.
						// With total_pages 5 and limit 3, pages 1 to 3 are read; with total_pages
						// 3 and limit 10, only pages 1 and 2 are read; with total_pages 1, nothing
						// is read.
						for (int i = 1; i < mm.total_pages && i <= Properties.Settings.Default.upcomingPageLimit; i++)
                        {
							Thread.Sleep(wait);
							mu = tmdb.GetUpcomingMovies(i);
							// Two half-second waits per movie plus one per page: three pages of 20
							// results take at least 60 × 0.5 + 3 × 0.5 = 31.5 seconds.
							for (int j = 0; j < mu.results.Count; j++)
							{
                                // A failure for one result waits 2 seconds and moves to the next,
                                // so one bad title does not end the page.
                                try
                                {
                                    UpcomingResult m = mu.results[j];
                                    TmdbMovie movie = new TmdbMovie();
                                    Thread.Sleep(wait);
                                    movie = tmdb.GetMovieInfo(m.id);

                                    if (!blackListedMovies.contains(movie.imdb_id)
                                        && fromValidCountry(movie))
                                    {
                                        // posterid is the IMDb id; the source tag records which
                                        // TMDB list the title came from.
                                        tmdbMovieList.Add(new posterListObject(movie.imdb_id, movie.title, "tmdb_upcoming", "", ""));

                                        if (cache && !PosterUtilities.nfo_tools.isCached(movie.imdb_id))
                                        {

                                            // The display object is built only when the movie has
                                            // to be cached.
                                            PosterDisplayObject pdo = new PosterDisplayObject(movie);
                                            string destination = System.IO.Path.Combine(locations.movieCacheLocation, pdo.imdbid + "-" + PosterUtilities.nfo_tools.MakeValidFileName(pdo.title));
                                            PosterUtilities.nfo_tools.cacheMovie(statusMessages, pdo, destination, Properties.Settings.Default.language);
                                            addToTrailerDownloads(pdo);
                                        }
                                    }
                                    else { System.Console.WriteLine("tmdb movie will be skipped: " + movie.title); }
                                }
                                catch { Thread.Sleep(2000);}
							}
                        }
                        // Only one case runs per call, so this count is the whole list.
                        LogWriter.WriteLine("Upcoming movie count: " + tmdbMovieList.Count); 

                    }
					catch (System.Exception){}
					break;			

				case "NowPlaying":
					try
                    {

						// Same paging, filtering and caching as Upcoming, using the now-playing
						// endpoint and its own page limit.
						TmdbNowPlaying mm = tmdb.GetNowPlayingMovies(1);
                        TmdbNowPlaying mu;

						for (int i = 1; i < mm.total_pages && i <= Properties.Settings.Default.nowPlayingPageLimit; i++)
						{
							Thread.Sleep(wait);
							mu = tmdb.GetNowPlayingMovies(i);
							for (int j = 0; j < mu.results.Count; j++)
							{
                                try
                                {

                                    NowPlaying m = mu.results[j];
                                    TmdbMovie movie = new TmdbMovie();
                                    Thread.Sleep(wait);
                                    movie = tmdb.GetMovieInfo(m.id);

                                    if (!blackListedMovies.contains(movie.imdb_id)
                                        && fromValidCountry(movie))
                                    {
                                        // Tagged "tmdb_nowplaying".
                                        tmdbMovieList.Add(new posterListObject(movie.imdb_id, movie.title, "tmdb_nowplaying", "", ""));

                                        if (cache && !PosterUtilities.nfo_tools.isCached(movie.imdb_id))
                                        {

                                            PosterDisplayObject pdo = new PosterDisplayObject(movie);
                                            string destination = System.IO.Path.Combine(locations.movieCacheLocation, pdo.imdbid + "-" + PosterUtilities.nfo_tools.MakeValidFileName(pdo.title));
                                            PosterUtilities.nfo_tools.cacheMovie(statusMessages, pdo, destination, Properties.Settings.Default.language);
                                            addToTrailerDownloads(pdo);
                                        }
                                    }
                                    else { System.Console.WriteLine("tmdb movie will be skipped: " + movie.title); }

                                }
                                catch { Thread.Sleep(2000); }

                            }
                        }

                        // Errors outside the per-result try end paging and are logged; the titles
                        // gathered so far are still returned.
                        LogWriter.WriteLine("Now Playing movie count: " + tmdbMovieList.Count);

                    }
					catch (System.Exception ex) {LogWriter.WriteLine("Error getting NowPlaying movies " + ex.Message);}
					break;	

								
                case "TopRated":

					try{

						// Same paging pattern with the top-rated endpoint and topRatedPageLimit.
						TmdbTopRated mm = tmdb.GetTopRatedMovies(1);
                        TmdbTopRated mu;
						
						for (int i = 1; i < mm.total_pages && i <= Properties.Settings.Default.topRatedPageLimit; i++)
						{
							Thread.Sleep(wait);
							mu = tmdb.GetTopRatedMovies(i);
							for (int j = 0; j < mu.results.Count; j++)
							{
                                try
                                {

                                    TopRated m = mu.results[j]; 
                                    TmdbMovie movie = new TmdbMovie();
                                    Thread.Sleep(wait);
                                    movie = tmdb.GetMovieInfo(m.id);

                                    // if it isn't blacklisted and it is from a valid country
                                    if (!blackListedMovies.contains(movie.imdb_id) 
                                        
                                        && fromValidCountry(movie)
                                        )
                                    {
                                        // Tagged "tmdb_toprated".
                                        tmdbMovieList.Add(new posterListObject(movie.imdb_id, movie.title, "tmdb_toprated", "", ""));

                                        if (cache && !PosterUtilities.nfo_tools.isCached(movie.imdb_id))
                                        {

                                            PosterDisplayObject pdo = new PosterDisplayObject(movie);
                                            string destination = System.IO.Path.Combine(locations.movieCacheLocation, pdo.imdbid + "-" + PosterUtilities.nfo_tools.MakeValidFileName(pdo.title));
                                            PosterUtilities.nfo_tools.cacheMovie(statusMessages, pdo, destination, Properties.Settings.Default.language);
                                            addToTrailerDownloads(pdo);
                                        }
                                    }
                                    else { System.Console.WriteLine("tmdb movie will be skipped: " + movie.title);}
                                }
                                catch { Thread.Sleep(2000);}
							}
						}


                        LogWriter.WriteLine("Top Rated movie count: " + tmdbMovieList.Count);

                    }
					catch (System.Exception){}
					break;

				case "Popular":
					try
                    {

						// Same paging pattern with the popular endpoint and popularPageLimit.
						TmdbPopular mm = tmdb.GetPopularMovies(1);
                        TmdbPopular mu;
						for (int i = 1; i < mm.total_pages && i <= Properties.Settings.Default.popularPageLimit; i++)
						{
							Thread.Sleep(wait);
							mu = tmdb.GetPopularMovies(i);
							for (int j = 0; j < mu.results.Count; j++)
							{
                                try
                                {
                                    // Here the pause comes before reading the result, which gives
                                    // the same request spacing as the other cases.
                                    Thread.Sleep(wait);
                                    PopularMovie m = mu.results[j];
                                    TmdbMovie movie = new TmdbMovie();
                                    movie = tmdb.GetMovieInfo(m.id);

                                    if (!blackListedMovies.contains(movie.imdb_id) 
                                        && fromValidCountry(movie)
                                        )
                                    {
                                        // Tagged "tmdb_popular".
                                        tmdbMovieList.Add(new posterListObject(movie.imdb_id, movie.title, "tmdb_popular", "", ""));

                                        if (cache && !PosterUtilities.nfo_tools.isCached(movie.imdb_id))
                                        {

                                            PosterDisplayObject pdo = new PosterDisplayObject(movie);
                                            string destination = System.IO.Path.Combine(locations.movieCacheLocation, pdo.imdbid + "-" + PosterUtilities.nfo_tools.MakeValidFileName(pdo.title));
                                            PosterUtilities.nfo_tools.cacheMovie(statusMessages, pdo, destination, Properties.Settings.Default.language);
                                            addToTrailerDownloads(pdo);
                                        }
                                    }
                                    else { System.Console.WriteLine("tmdb movie will be skipped: " + movie.title) ;}

                                }
                                catch { Thread.Sleep(2000);}
							}
						}

                        LogWriter.WriteLine("Popular movie count: " + tmdbMovieList.Count);

                    }
					catch (System.Exception ex){ LogWriter.WriteLine("error getting popular movies: " + ex.Message) ; }
					// Errors outside the per-result try are logged before the partial list is
					// returned.
					break;

            }

			// Unlike the other builders, the individual titles are not logged.
			LogWriter.WriteLine("retrieved tmdb movie list: ");
			return tmdbMovieList;
		}

		/// <summary>
		/// Puts a random trivia slide on the primary views and a cached similar movie on the
		/// auxiliary views of the chosen group, or of every group when the name is empty.
		/// </summary>
		private void showTrivia(string displaygroupname)
		{

            try
            {
				// Stops trailer autoplay so it does not replace the slide; any failure, such as
				// there being no thread, is ignored.
				autoPlayTrailerThread.Abort();
			}
			catch { }

			// The trivia list is rebuilt when it is missing or empty.
			if (trivia == null || trivia.Count == 0)
			{
				trivia = new TriviaList();
			}

			try
			{
				// Any exception from here on stops the remaining views silently.
				Trivia t = trivia.getRandom();

				List<string> similarMovies = t.getRelatedMovies();

				PosterDisplayObject pdo = t.getTriviaObject();
				pdo.userHeader = PosterDisplayHeader.None;
				// Both headers are cleared so the trivia slide shows no header.
				pdo.header = PosterDisplayHeader.None;

				foreach (displayGroup dg in DisplayGroups)
				{
					
					if (dg.name == displaygroupname || displaygroupname == "")
					{

						foreach (IMoviePosterView view in dg.views)
						{
							

							// Views whose function is neither primary nor auxilary are left
							// unchanged.
							displayConfig config = view.getCurrentDisplayConfig();
							switch (config.function)
							{

								case displayFunction.primary:

									view.InvokeDisplayUpdate(pdo, "UpdateUI TriviaObject");
									break;

								case displayFunction.auxilary:
									// similarMovies is shared by every auxiliary view updated in
									// this call, so each pick shrinks the pool for the next view.
									if (similarMovies.Count > 0)
									{
										int rand = 0;
										rand = new System.Random().Next(similarMovies.Count);
										string holdsimilarmovie = similarMovies.ElementAt(rand);

										// A pick is removed only while candidates outnumber the
										// group's views. With 5 candidates and 3 views, the first
										// two picks are removed (leaving 4, then 3) and the third
										// pick stays, so views may repeat a movie once the pool is
										// small.
										if (similarMovies.Count > dg.views.Count)
											similarMovies.RemoveAt(rand);

										// Keeps drawing until a pick is cached or the pool runs
										// out.
										while (!PosterUtilities.nfo_tools.isCached(holdsimilarmovie) && similarMovies.Count > 0)
										{
											// Removing by value does nothing when RemoveAt above
											// already took this id.
											similarMovies.Remove(holdsimilarmovie);
											if (similarMovies.Count == 0)
												break;

											rand = new System.Random().Next(similarMovies.Count);
											holdsimilarmovie = similarMovies.ElementAt(rand);

											if (similarMovies.Count > dg.views.Count)
                                            {
												similarMovies.RemoveAt(rand);
                                            }
										}

										// Rechecked because the loop can end with an uncached pick
										// when the pool empties.
										if (PosterUtilities.nfo_tools.isCached(holdsimilarmovie))
										{
											PosterDisplayObject similarPosterDisplayObject = PosterUtilities.nfo_tools.getPosterDisplayObjectFromCache(holdsimilarmovie, true, null);
											preparePosterForDisplay(similarPosterDisplayObject);
											similarPosterDisplayObject.header = PosterDisplayHeader.SimilarHeader;
											// Called with zero and empty values before the similar
											// poster is shown.
											view.updateTimeDelegate(0, "", "", false);

											// A cached object without an IMDb id is not displayed,
											// and the view keeps what it showed.
											if (!String.IsNullOrWhiteSpace(similarPosterDisplayObject.imdbid))
											{
												view.InvokeDisplayUpdate(similarPosterDisplayObject, "UpdateUI cache imdbid");
												LogWriter.WriteLine("Showing similar poster '" + similarPosterDisplayObject.title + "' for trivia slide on displaygroup: " + dg.name);
											}
										}
										else
										{
											// No cached similar movie could be found, so the view
											// falls back to its home screen.
											showHomeScreen(view.getCurrentDisplayConfig().displayid);
										}
									}
									else
									{
										// The trivia item lists no related movies.
										showHomeScreen(view.getCurrentDisplayConfig().displayid);
									}
									break;
							}

						}
					}

				}

			}
			catch
			{

			}

		}

		/// <summary>
		/// Shows a specific user poster file on every view of every group, with metadata from a
		/// matching .nfo file when one can be read.
		/// </summary>
		private void showUserPoster(string location)
		{

            try {
				autoPlayTrailerThread.Abort();
			}
			catch {}
			try
			{

				// This empty object stays in use when no .nfo exists or its import fails.
				PosterDisplayObject pdo = new PosterDisplayObject();

				string chosen = location;

				pdo.tagline = "";

				// Recorded as viewed before loading, so it is pushed even if the image load below
				// fails.
				viewedUserPosters.Push(chosen);

				FileInfo chofi = new FileInfo(chosen);

				string folderxmlfile = System.IO.Path.Combine(chofi.DirectoryName, "folder.nfo");
				// For "C:\posters\a.jpg" this gives "C:\posters\a.nfo"; folder.nfo in the same
				// folder is used only when that file is absent.
				string albumxmlfile = chofi.FullName.Substring(0, chofi.FullName.Length - chofi.Extension.Length) + ".nfo";

				// First we check the poster's own .nfo file
				if (System.IO.File.Exists(albumxmlfile))
				{
					try
					{
						pdo = PosterUtilities.nfo_tools.ImportPosterDisplayObject(albumxmlfile);
					}
					catch { }
				}
				else if (System.IO.File.Exists(folderxmlfile))
				{
					try
					{
						pdo = PosterUtilities.nfo_tools.ImportPosterDisplayObject(folderxmlfile);
					}
					catch { }
				}


				// FromFile throws for a missing or unreadable image, and the outer catch then
				// skips the display update.
				System.Drawing.Image loadedImage = System.Drawing.Image.FromFile(chosen);

				// The same source image is resized twice, centred, once to poster size and once to
				// fanart size.
				pdo.poster = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(loadedImage, posterWidth, posterHeight, null, "center"));
				pdo.fanartImage = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(loadedImage, fanartWidth, fanartHeight, null, "center"));

                // Freezing makes the bitmaps read-only so the views can use them from their own UI
                // thread.
                pdo.fanartImage.Freeze();
                pdo.poster.Freeze();

                pdo.thumbnail = location;
				// With customCacheLocation "D:\cache\custom", the file "D:\cache\custom\x\a.jpg"
				// becomes "custom/x/a.jpg".
				pdo.thumbnail = pdo.thumbnail.Replace(locations.customCacheLocation, "custom").Replace("\\", "/");

                // A missing or default user header falls back to SimilarHeader; any other header
                // chosen in the .nfo is kept.
                switch (pdo.userHeader)
                {
                    case PosterDisplayHeader.None:
                    case PosterDisplayHeader.Default:
						pdo.header = PosterDisplayHeader.SimilarHeader;
	                break;

                    default:
						pdo.header = pdo.userHeader;
                    break;

                }

                // A local trailer is used only if the returned path exists; otherwise the poster
                // gets the Music trailer type.
                pdo.trailerURL = PosterUtilities.nfo_tools.getLocalCustomTailer(location);
				if (pdo.trailerURL != null && System.IO.File.Exists(pdo.trailerURL))
				{
					pdo.trailerType = PosterDisplayTrailerType.Local;
				}
				else
				{
					pdo.trailerType = PosterDisplayTrailerType.Music;
				}

                pdo.motionPosterPath = PosterUtilities.nfo_tools.getLocalCustomMotionPoster(location);
				pdo.ShowMotionPoster = Properties.Settings.Default.UseMotionPosters;

				// Views are updated only when a thumbnail path was set.
				if (!String.IsNullOrWhiteSpace(pdo.thumbnail))
				{
					foreach (displayGroup dg in DisplayGroups)
					{

					    foreach (IMoviePosterView v in dg.views)
					    {
						    v.InvokeDisplayUpdate(pdo, "UpdateUI User Poster");
					    }
					}
				}
			}
			catch{}

		}
		/// <summary>
		/// Shows the next user poster from a shuffled stack on every view, refilling the stack once
		/// all posters have been shown.
		/// </summary>
		private void showUserPoster()
		{
            try {
				autoPlayTrailerThread.Abort();
			}
            catch {}
			// Each round shows every poster once before a new shuffle.
			if (notViewedUserPosters == null || notViewedUserPosters.Count == 0)
			{
				string UserPoster_directory = Properties.Settings.Default.CustomFolderLocation;

				List<string> userposters = PosterUtilities.nfo_tools.getAllUserPosters();

				PosterUtilities.nfo_tools.Shuffle(userposters);
				// The shuffled list is pushed in order, so posters come off in reverse list order,
				// which is still random.
				notViewedUserPosters = new Stack<string>(userposters);
			}

			try{
			

				PosterDisplayObject pdo = new PosterDisplayObject();

				// Pop throws when no user posters exist even after the refill; the catch then
				// leaves the views unchanged.
				string chosen = notViewedUserPosters.Pop();

				viewedUserPosters.Push(chosen);
                FileInfo chofi = new FileInfo(chosen);

				string folderxmlfile = System.IO.Path.Combine(chofi.DirectoryName, "folder.nfo");
				// The per-poster .nfo takes precedence over folder.nfo, as in the overload above.
				string albumxmlfile = chofi.FullName.Substring(0, chofi.FullName.Length - chofi.Extension.Length) + ".nfo";

				// First we check the poster's own .nfo file
				if (System.IO.File.Exists(albumxmlfile))
				{
					try
					{
						pdo = PosterUtilities.nfo_tools.ImportPosterDisplayObject(albumxmlfile);

					}
					catch{ }
				}
				else if (System.IO.File.Exists(folderxmlfile))
				{
					try
					{
						pdo = PosterUtilities.nfo_tools.ImportPosterDisplayObject(folderxmlfile);
					}
					catch { }
				}

				// Here the thumbnail is set before the image is loaded, with the same path
				// rewriting as the overload above.
				pdo.thumbnail = chosen.Replace(locations.customCacheLocation, "custom").Replace("\\","/");

				// A missing or unreadable file throws here and the whole update is skipped.
				System.Drawing.Image loadedImage = System.Drawing.Image.FromFile(chosen);

				pdo.poster = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(loadedImage, posterWidth, posterHeight, null, "center"));
				pdo.fanartImage = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(loadedImage, fanartWidth, fanartHeight, null, "center"));

                pdo.poster.Freeze();
                pdo.fanartImage.Freeze();

                // Same header fallback as the overload above.
                switch (pdo.userHeader)
                {
                    case PosterDisplayHeader.None:
                    case PosterDisplayHeader.Default:
						pdo.header = PosterDisplayHeader.SimilarHeader;
	                break;

                    default:
						pdo.header = pdo.userHeader;
                    break;

                }

                // Local trailer when the file exists, otherwise Music, as in the overload above.
                pdo.trailerURL = PosterUtilities.nfo_tools.getLocalCustomTailer(chosen);

				if (pdo.trailerURL != null && System.IO.File.Exists(pdo.trailerURL))
				{
					pdo.trailerType = PosterDisplayTrailerType.Local;
				}
				else
				{
					pdo.trailerType = PosterDisplayTrailerType.Music;
				}

                pdo.motionPosterPath = PosterUtilities.nfo_tools.getLocalCustomMotionPoster(chosen);
				pdo.ShowMotionPoster = Properties.Settings.Default.UseMotionPosters;

				// Unlike the overload above, the views are updated without a thumbnail check.
				foreach(displayGroup dg in DisplayGroups){
					
                    foreach (IMoviePosterView v in dg.views)
                    {
                        v.InvokeDisplayUpdate(pdo, "UpdateUI User Poster");
                    }
                }
            }
			catch (Exception ex){ }

		}

		/// <summary>
		/// Sends cached showtime art for a movie, with the given showtime text, to every view in
		/// every display group.
		/// </summary>
		public void addShowtime(string imdbid, string showtimetext, string lang)
		{

			// If the cache lookup returns null, the next assignment throws; nothing here catches
			// it, so the exception reaches the caller.
			ShowTimeObject sto = PosterUtilities.nfo_tools.getShowTimeArtFromCache(imdbid,  lang);
			sto.ShowtimeText = showtimetext;

			foreach(displayGroup dg in DisplayGroups)
			{
				foreach(IMoviePosterView v in dg.views)
				{
					// The same object instance is passed to every view.
					v.addShowtime(sto);
				}
			}
		}

	}
}
