/*
 * Tests the giantBomb lookups against a LocalServer that answers fixed JSON bodies keyed by exact
 * path and query. Each test points the static giantBomb.baseAddress at the server, so a request
 * whose URL differs in any character gets a 404 instead of data. One test checks the search URL,
 * the mapping onto gameData and the platform filter; the other checks the single-game answer and
 * the error answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MoviePoster.Tests.Helpers;
using xbox360MediaInterface;
using Xunit;

namespace MoviePoster.Tests
{
    /// <summary>
    /// xUnit runs classes of one collection one after another, which matters here because each test
    /// rewrites the static baseAddress.
    /// </summary>
    [Collection("web")]
    public class GiantBombTests
    {
        /// <summary>
        /// The first result is complete and on the "Xbox 360" platform. The second has null deck,
        /// date and image and only a PC platform, so it exercises both null handling and filtering.
        /// </summary>
        const string Search = "{\"error\":\"OK\",\"status_code\":1,\"results\":["
            + "{\"id\":20803,\"name\":\"Halo 3\",\"deck\":\"The end of the trilogy.\",\"original_release_date\":\"2007-09-25 00:00:00\","
            + "\"image\":{\"small_url\":\"https://img/scale_small/halo3.jpg\",\"original_url\":\"https://img/original/halo3.jpg\",\"screen_large_url\":\"https://img/screen_kubrick/halo3.jpg\"},"
            + "\"platforms\":[{\"name\":\"Xbox 360\",\"abbreviation\":\"X360\"}],\"resource_type\":\"game\"},"
            + "{\"id\":30000,\"name\":\"Halo 3: ODST\",\"deck\":null,\"original_release_date\":null,\"image\":null,"
            + "\"platforms\":[{\"name\":\"PC\",\"abbreviation\":\"PC\"}],\"resource_type\":\"game\"}]}";

        /// <summary>
        /// Here results is one object, not an array, and the rating list holds two entries with the
        /// ESRB one second, so the code has to pick it out by its prefix.
        /// </summary>
        const string Game = "{\"error\":\"OK\",\"status_code\":1,\"results\":"
            + "{\"id\":20803,\"name\":\"Halo 3\",\"deck\":\"The end of the trilogy.\",\"original_release_date\":\"2007-09-25 00:00:00\","
            + "\"developers\":[{\"id\":1,\"name\":\"Bungie\"}],\"original_game_rating\":[{\"name\":\"PEGI: 16+\"},{\"name\":\"ESRB: M\"}],"
            + "\"videos\":[{\"site_detail_url\":\"https://www.giantbomb.com/videos/halo-3-trailer/\"}],"
            + "\"image\":{\"small_url\":\"https://img/scale_small/halo3.jpg\",\"super_url\":\"https://img/scale_large/halo3.jpg\"}}}";

        [Fact]
        public void SearchAsksForGamesByNameAndKeepsThoseOnThePlatform()
        {
            using (var server = new LocalServer())
            {
                // The key fixes the query order as api_key, format, resources, query, and requires
                // the space in the name to be sent escaped as %20.
                server.Answers["/api/search/?api_key=" + giantBomb.apiKey + "&format=json&resources=game&query=Halo%203"] = Search;
                // BaseUrl ends in "/", so this gives ".../api/", and the search path is appended
                // to it to form "/api/search/?...".
                giantBomb.baseAddress = server.BaseUrl + "api/";

                // A null platform keeps every result; the second call's lowercase "xbox 360" must
                // still match the platform named "Xbox 360", so the filter ignores case.
                List<gameData> all = giantBomb.getGamesDBByCriteria("Halo 3", null);
                List<gameData> onX360 = giantBomb.getGamesDBByCriteria("Halo 3", "xbox 360");

                // Each id is the numeric id with "gdb" put in front, for example 20803 gives
                // "gdb20803".
                Assert.Equal(new[] { "gdb20803", "gdb30000" }, all.Select(g => g.thegamedbid));
                Assert.Equal("Halo 3", all[0].title);
                Assert.Equal("The end of the trilogy.", all[0].description);
                Assert.Equal(new DateTime(2007, 9, 25), all[0].releaseDate);
                // In search answers the cover comes from original_url and the thumbnail from
                // small_url; screen_large_url is not read.
                Assert.Equal("https://img/original/halo3.jpg", all[0].coverURL);
                Assert.Equal("https://img/scale_small/halo3.jpg", all[0].thumbnailURL);
                // A null image gives a null cover, and a null release date leaves
                // default(DateTime) rather than failing.
                Assert.Null(all[1].coverURL);
                Assert.Equal(default(DateTime), all[1].releaseDate);
                Assert.Equal(new[] { "Halo 3" }, onX360.Select(g => g.title));
            }
        }

        [Fact]
        public void GameByIdReadsDeveloperRatingAndTrailerAndAnErrorAnswerGivesAnEmptyGame()
        {
            using (var server = new LocalServer())
            {
                // A game is fetched under "game/3030-" followed by its id.
                server.Answers["/api/game/3030-20803/?api_key=" + giantBomb.apiKey + "&format=json"] = Game;
                // An error answer with status_code 101 and an empty results array must give an
                // empty gameData rather than an exception.
                server.Answers["/api/game/3030-1/?api_key=" + giantBomb.apiKey + "&format=json"] = "{\"error\":\"Object Not Found\",\"status_code\":101,\"results\":[]}";
                giantBomb.baseAddress = server.BaseUrl + "api/";

                gameData game = giantBomb.getGamesDBByID(20803);
                gameData missing = giantBomb.getGamesDBByID(1);

                Assert.Equal("gdb20803", game.thegamedbid);
                Assert.Equal("Bungie", game.developer);
                // "ESRB: M" is cut down to "M", and the PEGI entry before it is passed over.
                Assert.Equal("M", game.esrb);
                Assert.Equal("https://www.giantbomb.com/videos/halo-3-trailer/", game.trailer);
                // A game answer takes its cover from super_url, whereas a search result uses
                // original_url.
                Assert.Equal("https://img/scale_large/halo3.jpg", game.coverURL);
                Assert.Null(missing.thegamedbid);
                Assert.Null(missing.title);
            }
        }
    }
}
