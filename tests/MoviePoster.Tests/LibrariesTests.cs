/*
 * Tests three web clients against a local HTTP server. They cover the release-feed reader's id
 * collection and paging, the fanart.tv client's parsing and per-kind artwork filtering, and the
 * API-key and wanted-list calls of the download-manager client. Each test fills the server's
 * canned answers by path or with a handler, and points the client at the server by host or by
 * port. It then asserts both the parsed result and the requests the server received.
 */
using System.Linq;
using MoviePoster.Tests.Helpers;
using Xunit;

namespace MoviePoster.Tests
{
    /// <summary>
    /// xUnit does not run tests of the same collection in parallel, so the classes marked 'web' run
    /// one after another.
    /// </summary>
    [Collection("web")]
    public class RssReaderTests
    {
        /// <summary>
        /// The first item carries its title link as HTML-escaped text and the second as real
        /// markup. tt0000001 appears in both, so the reader has to read escaped text and drop
        /// repeated ids.
        /// </summary>
        const string Feed = "<rss><channel>"
            + "<item><link>http://www.redboxnewreleases.com/x</link><description>&lt;a href=\"http://www.imdb.com/title/tt0000001/\"&gt;</description></item>"
            + "<item><description><a href=\"http://www.imdb.com/title/tt0000002/\">IMDb</a> <a href=\"http://www.imdb.com/title/tt0000001/\">again</a></description></item>"
            + "</channel></rss>";

        [Fact]
        public void GetListReadsFeedAndReleasePagesInFirstSeenOrderWithoutRepeats()
        {
            using (var server = new LocalServer())
            {
                server.Answers["/rss.xml"] = Feed;
                // tt0000003 has no trailing slash, and tt0000002 repeats an id already seen in the
                // feed.
                server.Answers["/release/0"] = "<a href=\"http://www.imdb.com/title/tt0000003\">x</a><a href=\"http://www.imdb.com/title/tt0000002/\">y</a>";
                server.Answers["/release/1"] = "<a href=\"http://www.imdb.com/title/tt0000004/\">z</a>";
                Redirect.To("http://www.redboxnewreleases.com/", server);

                // getList(3) reads the feed and then two release pages, /release/0 and /release/1.
                // That yields four distinct ids in the order they were first seen.
                var ids = RssReader.redboxnewreleasesRssReader.getList(3);

                Assert.Equal(new[] { "tt0000001", "tt0000002", "tt0000003", "tt0000004" }, ids);
                Assert.Equal(new[] { "/rss.xml", "/release/0", "/release/1" }, server.Requests);
            }
        }

        [Fact]
        public void OnePageReadsTheFeedOnly()
        {
            using (var server = new LocalServer())
            {
                server.Answers["/rss.xml"] = Feed;
                Redirect.To("http://www.redboxnewreleases.com/", server);

                // With one page, only the feed is requested, and its two distinct ids are
                // returned.
                var ids = RssReader.redboxnewreleasesRssReader.getList(1);

                Assert.Equal(new[] { "tt0000001", "tt0000002" }, ids);
                Assert.Equal(new[] { "/rss.xml" }, server.Requests);
            }
        }
    }

    [Collection("web")]
    public class FanartTvTests
    {
        /// <summary>
        /// Builds one artwork entry in JSON with an id, an asset URL under /fanart/, a language and
        /// a likes count; extra appends further fields.
        /// </summary>
        static string Art(string id, string lang, string extra = "") =>
            "{\"id\":\"" + id + "\",\"url\":\"https://assets.fanart.tv/fanart/" + id + ".png\",\"lang\":\"" + lang + "\",\"likes\":\"3\"" + extra + "}";

        [Fact]
        public void GetMovieDataFillsTheArtListsInTheGivenLanguage()
        {
            using (var server = new LocalServer())
            {
                // The handler answers only the movie path and returns null for any other request.
                server.Handler = r => r.Url.AbsolutePath == "/v3/movies/tt0111161" ? "{\"name\":\"The Film\",\"tmdb_id\":\"278\",\"imdb_id\":\"tt0111161\","
                    + "\"hdmovielogo\":[" + Art("1", "de") + "," + Art("2", "en") + "],"
                    + "\"moviedisc\":[" + Art("3", "en", ",\"disc\":\"1\",\"disc_type\":\"bluray\"") + "],"
                    + "\"movieposter\":[" + Art("4", "en") + "," + Art("5", "en") + "],"
                    + "\"moviebackground\":[" + Art("6", "") + "]}" : null;
                Redirect.To("https://webservice.fanart.tv/", server);

                var data = new fanartTV.Client("KEY").getMovieData("tt0111161", fanartTV.Type.all, fanartTV.Sort.mostPopular);

                Assert.Equal("The Film", data.title);
                Assert.Equal("278", data.tmdb_id);
                // Of a German and an English logo, only the English one (id 2) is kept. Of two
                // English posters, only the first (id 4) is kept. The background with an empty
                // language is kept.
                Assert.Equal("2", data.HDMovieLogos.Single().id);
                Assert.Equal("1", data.movieDiscs.Single().disc);
                Assert.Equal("4", data.MoviePoster.Single().id);
                Assert.Equal("6", data.MovieBackground.Single().id);
                // The preview URL is the asset URL with /fanart/ replaced by /preview/.
                Assert.Equal("https://assets.fanart.tv/preview/4.png", data.MoviePoster[0].previewUrl);
                Assert.Contains("/v3/movies/tt0111161?api_key=KEY", server.Requests);
            }
        }

        [Fact]
        public void GetTvDataKeepsTheFirstEnglishEntryOfEachKind()
        {
            using (var server = new LocalServer())
            {
                // This answer's key includes the query string, so it is served only if the client
                // asks for exactly that path and api_key.
                server.Answers["/v3/tv/80379?api_key=KEY"] = "{\"name\":\"The Show\",\"thetvdb_id\":\"80379\","
                    + "\"showbackground\":[" + Art("1", "00") + "],"
                    + "\"hdtvlogo\":[" + Art("2", "fr") + "," + Art("3", "en") + "],"
                    + "\"clearlogo\":[" + Art("4", "en") + "],"
                    + "\"tvbanner\":[" + Art("5", "en") + "," + Art("6", "en") + "]}";
                Redirect.To("http://webservice.fanart.tv/", server);

                var tv = new fanartTV.Client("KEY").getTVData("80379", fanartTV.Type.all, fanartTV.Sort.mostPopular);

                Assert.Equal("The Show", tv.name);
                Assert.Equal("80379", tv.thetvdb_id);
                // The background tagged '00' is kept, the French logo gives way to the English
                // one, and of two English banners only the first stays.
                Assert.Equal("1", tv.ShowBackground.Single().id);
                Assert.Equal("3", tv.hdtvlogo.Single().id);
                Assert.Equal("4", tv.clearLogo.Single().id);
                Assert.Equal("5", tv.TVBanner.Single().id);
            }
        }

        [Fact]
        public void AnErrorAnswerGivesEmptyData()
        {
            using (var server = new LocalServer())
            {
                // Nothing is registered for the movie path, yet the client still returns data with
                // an empty title and empty art lists instead of throwing.
                Redirect.To("https://webservice.fanart.tv/", server);

                var data = new fanartTV.Client("KEY").getMovieData("tt0000000", fanartTV.Type.all, fanartTV.Sort.mostPopular);

                Assert.Equal("", data.title);
                Assert.Empty(data.MoviePoster);
                Assert.Empty(data.HDMovieLogos);
            }
        }
    }

    public class CouchPotatoTests
    {
        [Fact]
        public void GetsTheApiKeyThenTheWantedMoviesAndFailsOnAnEntryWithoutInfo()
        {
            using (var server = new LocalServer())
            {
                // The key request sends the password hash as p and the user hash as u. The api_key
                // from the answer then becomes part of the list path.
                server.Answers["/getkey/?p=PASSHASH&u=USERHASH"] = "{\"success\":true,\"api_key\":\"abc123\"}";
                server.Answers["/api/abc123/media.list/"] = "{\"movies\":["
                    + "{\"title\":\"First\",\"type\":\"movie\",\"info\":{\"imdb\":\"tt0000001\",\"tmdb_id\":11}},"
                    + "{\"title\":\"Second\",\"type\":\"movie\",\"info\":{\"imdb\":\"tt0000002\",\"tmdb_id\":22}}],\"success\":true}";

                string key = CouchPotato.Client.getApiKey("127.0.0.1", server.Port, "USERHASH", "PASSHASH");
                var movies = new CouchPotato.Client("127.0.0.1", server.Port, key).getWantedMovieList();

                Assert.Equal("abc123", key);
                // tmdb_id arrives as the number 22 and is read back as the string "22".
                Assert.Equal(new[] { "tt0000001", "tt0000002" }, movies.Select(m => m.imdb_id));
                Assert.Equal("22", movies[1].tmdb_id);
                Assert.Equal("Second", movies[1].title);

                // Replacing the answer with an entry that has no info makes getWantedMovieList
                // throw rather than skip that entry.
                server.Answers["/api/abc123/media.list/"] = "{\"movies\":[{\"title\":\"First\",\"info\":{\"imdb\":\"tt0000001\",\"tmdb_id\":11}},{\"title\":\"No info\"}]}";
                Assert.ThrowsAny<System.Exception>(() => new CouchPotato.Client("127.0.0.1", server.Port, key).getWantedMovieList());
            }
        }
    }
}
