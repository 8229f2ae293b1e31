/*
 * Checks the program's list, cache, folder, config and filter rules against real files in a fresh
 * temp folder for each test. Field initializers save XDG_DATA_HOME and every public static
 * property of locations. The constructor then points the variable at temp, runs the location
 * setters and makes the list and movie cache folders the tests expect. Dispose puts the saved
 * values back. Internal types are looked up by name in the assembly of locations, and Call invokes
 * their methods by reflection, rethrowing the real exception. The web collection stops xUnit
 * running these tests in parallel with others in that collection, which matters because they all
 * change shared static state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml;
using MoviePosterCommon;
using PosterUtilities;
using Xunit;

namespace MoviePoster.Tests
{
    /// <summary>
    /// The program's list, folder, cache and config rules that run under Mono. Each test works in
    /// a fresh temp folder: LocalApplicationData is pointed there (XDG_DATA_HOME) before the
    /// program's own setters make the system folders, and the old locations are put back after.
    /// </summary>
    [Collection("web")]
    public class ProgramRulesTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so the GUID, formatted without hyphens,
        /// gives every test its own folder.
        /// </summary>
        readonly string temp = Path.Combine(Path.GetTempPath(), "rules" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// May be null when the variable was unset; passing null back to SetEnvironmentVariable in
        /// Dispose removes it again.
        /// </summary>
        readonly string oldXdg = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the values from before
        /// any setter below. GetProperties with no flags returns only public properties, which are
        /// read as statics through a null target.
        /// </summary>
        readonly Dictionary<PropertyInfo, object> oldLocations = typeof(locations).GetProperties().ToDictionary(p => p, p => p.GetValue(null));

        public ProgramRulesTests()
        {
            // The folder must exist before the setters run, because they build their folders
            // beneath it.
            Directory.CreateDirectory(temp);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", temp);
            // Called only after the variable is set, so the paths it computes land under temp
            // rather than the user's profile.
            locations.setSystemLocations();
            locations.setNetworkSourceListLocations();
            // The controller's start-up makes the lists folder (createMyDocsSystem).
            Directory.CreateDirectory(locations.listLocation);
            // The movie cache is set directly into temp, so isCached and copyPoster see only
            // folders the tests make.
            locations.movieCacheLocation = Path.Combine(temp, "Movies");
            Directory.CreateDirectory(locations.movieCacheLocation);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldXdg);
            // Restores every saved property, including movieCacheLocation and triviaCacheLocation,
            // which some tests overwrite.
            foreach (var p in oldLocations) p.Key.SetValue(null, p.Value);
            Directory.Delete(temp, true);
        }

        // customList, CustomLists and YouTubeFormats are internal to the program.
        static Type Internal(string name) => typeof(locations).Assembly.GetType("MoviePoster." + name, true);

        /// <summary>
        /// The method is found by the runtime types of the arguments, so a bool literal binds to a
        /// bool parameter and an int to an int. Every argument must be non-null, or a.GetType()
        /// throws. Static methods are called with a null target.
        /// </summary>
        static object Call(Type type, object target, string method, params object[] args)
        {
            try
            {
                return type.GetMethod(method, args.Select(a => a.GetType()).ToArray()).Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the inner exception with its original stack trace, so Assert.Throws
                // sees ArgumentException rather than TargetInvocationException.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                // Never reached, because Throw does not return, but the language needs the catch
                // block to end in a throw or return.
                throw;
            }
        }

        /// <summary>
        /// Uses the customList constructor that takes a file path; the first test expects that
        /// constructor to create the file.
        /// </summary>
        static object NewList(string file) => Activator.CreateInstance(Internal("customList"), file);
        static object ListCall(object list, string method, params object[] args) => Call(list.GetType(), list, method, args);
        /// <summary>
        /// CustomLists methods are called as statics.
        /// </summary>
        static void Lists(string method, params object[] args) => Call(Internal("CustomLists"), null, method, args);
        static string[] Lines(string file) => File.ReadAllLines(file);

        [Fact]
        public void CustomListAddsEachIdOnceRemovesAndReadsBackWhatWasSaved()
        {
            string file = Path.Combine(temp, "favs.txt");
            object list = NewList(file);
            Assert.True(File.Exists(file));

            // tt1 is added twice, and the saved file must hold it once.
            ListCall(list, "add", "tt1", true);
            ListCall(list, "add", "tt2", false);
            ListCall(list, "add", "tt1", true);
            ListCall(list, "save");
            // After a save, the file holds the ids in insertion order with the repeat dropped:
            // tt1, then tt2.
            Assert.Equal(new[] { "tt1", "tt2" }, Lines(file));

            // A second instance over the same file checks that saved ids are read back on load.
            object again = NewList(file);
            Assert.True((bool)ListCall(again, "contains", "tt2"));
            // Each entry's source is expected to be list_ followed by the file name without its
            // extension, here favs.
            Assert.Equal("list_favs", ((List<posterListObject>)ListCall(again, "getCustomList"))[0].source);
            ListCall(again, "remove", "tt1", true);
            // The file is checked straight after remove, with no save call, so the removal must
            // already be on disk.
            Assert.Equal(new[] { "tt2" }, Lines(file));
            // A fresh instance confirms that tt1 stays gone after a reload.
            Assert.False((bool)ListCall(NewList(file), "contains", "tt1"));
        }

        [Fact]
        public void AListFileChangedOnDiskReplacesUnsavedChangesAndItsRepeatedLinesCountOnce()
        {
            string file = Path.Combine(temp, "favs.txt");
            object list = NewList(file);
            ListCall(list, "add", "tt1", false);

            // Rewrites the file behind the list's back, repeating tt5.
            File.WriteAllLines(file, new[] { "tt5", "tt6", "tt5" });
            // Moving the write time a minute ahead makes the file clearly newer than the list's
            // last load, even where timestamps are coarse.
            File.SetLastWriteTime(file, DateTime.Now.AddMinutes(1));

            // The unsaved tt1 is gone, so the version on disk wins over changes held in memory.
            Assert.False((bool)ListCall(list, "contains", "tt1"));
            // The file reads tt5, tt6, tt5, but the list yields tt5, tt6: repeats collapse and
            // first-seen order is kept.
            Assert.Equal(new[] { "tt5", "tt6" }, ((List<posterListObject>)ListCall(list, "getCustomList")).Select(p => p.posterid));
        }

        [Fact]
        public void CustomListsAreMadeInTheListFolderAndTheBlacklistIsOneFileBesideIt()
        {
            string favs = Path.Combine(locations.listLocation, "Favs.txt");
            // Expects an empty file named after the list, with .txt, under listLocation.
            Lists("createList", "Favs");
            Assert.Empty(Lines(favs));

            Lists("disableFromCache", "tt9");
            Lists("disableFromCache", "tt8");
            // Blacklisting tt9 and tt8 and then enabling tt9 should leave only tt8.
            Lists("enableFromCache", "tt9");
            // The blacklist sits in systemLocation, not in the lists folder.
            Assert.Equal(Path.Combine(locations.systemLocation, "blacklist.txt"), locations.blacklistLocation);
            Assert.Equal(new[] { "tt8" }, Lines(locations.blacklistLocation));
        }

        [Fact]
        public void AListNameThatLeavesTheListFolderIsRefusedLoudlyForCustomListsAndSilentlyForNetworkLists()
        {
            // A name containing .. would escape listLocation, and createList is expected to throw
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => Lists("createList", Path.Combine("..", "outside")));
            // No Assert.Throws wraps this, so the same name must fail here without an exception.
            NetworkSourceLists.addToList(Path.Combine("..", "outside"), "tt1");

            // From the Network Source Lists folder, ../outside resolves to
            // systemLocation/outside.txt, so that is the path checked.
            Assert.False(File.Exists(Path.Combine(locations.systemLocation, "outside.txt")));
            Assert.Empty(Directory.GetFiles(locations.networkSourceListLocation));
        }

        [Fact]
        public void ANetworkListRangeReplacesTheListAndCreatingAnExistingListKeepsIt()
        {
            string file = Path.Combine(locations.networkSourceListLocation, "Plex.txt");
            NetworkSourceLists.createList("Plex");
            NetworkSourceLists.addRangeToList("Plex", new List<string> { "tt1", "tt2" });
            // Replaces tt1, tt2 with tt3, tt4, with the repeated tt3 kept once.
            NetworkSourceLists.addRangeToList("Plex", new List<string> { "tt3", "tt4", "tt3" });
            NetworkSourceLists.createList("Plex");
            NetworkSourceLists.addToList("Plex", "tt5");
            NetworkSourceLists.removeFromList("Plex", "tt4");

            // Trace: createList on an existing list keeps tt3, tt4; adding tt5 gives tt3, tt4,
            // tt5; removing tt4 leaves tt3, tt5.
            Assert.Equal(new[] { "tt3", "tt5" }, Lines(file));
        }

        [Fact]
        public void SystemFoldersAreMadeUnderLocalApplicationDataAndTriviaSubfoldersAreListedByName()
        {
            // LocalApplicationData resolves to temp here, so the system folder is expected at
            // temp/MoviePoster/System.
            string system = Path.Combine(temp, "MoviePoster", "System");
            // The constructor calls only two of the setters; each of these three is expected to
            // create its own folders.
            locations.setWebTempLocations();
            locations.setPluginSettingLocations();
            locations.setUserPosterBannerLocations();

            Assert.Equal(system, locations.systemLocation);
            Assert.Equal(Path.Combine(system, "lists"), locations.listLocation);
            Assert.Equal(Path.Combine(system, "downloadQueue.xml"), locations.downloadQueueLocation);
            // The second argument of Assert.True is the failure message, so a failure names the
            // missing folder.
            foreach (string folder in new[] { "Network Source Lists", "Plugin Settings", "User Images", Path.Combine("Webserver", "Temp"), Path.Combine("Webserver", "Uploads") })
                Assert.True(Directory.Exists(Path.Combine(system, folder)), folder);
            // weblocation is Webserver/Temp, not Uploads.
            Assert.Equal(Path.Combine(system, "Webserver", "Temp"), locations.weblocation);

            // With no trivia folder set, the trivia cache's own subfolders are listed.
            locations.triviaCacheLocation = Path.Combine(temp, "Trivia");
            // Kids/Deeper is made so that only the direct child Kids is expected; nested folders
            // are not listed.
            Directory.CreateDirectory(Path.Combine(locations.triviaCacheLocation, "Kids", "Deeper"));
            Assert.Equal(new[] { "Kids" }, locations.getTriviaSubFolders());
        }

        [Fact]
        public void ATitleIsCachedOnlyWhenItsFolderHoldsItsNfo()
        {
            // Cache folders are named by id, a hyphen, then the title.
            string folder = Path.Combine(locations.movieCacheLocation, "tt0111161-The Shawshank Redemption");
            Directory.CreateDirectory(folder);
            // The folder alone is not enough; the id's .nfo file must be inside it.
            Assert.False(nfo_tools.isCached("tt0111161"));

            File.WriteAllText(Path.Combine(folder, "tt0111161.nfo"), "<movie />");
            Assert.True(nfo_tools.isCached("tt0111161"));
            // An id with no matching folder is not cached.
            Assert.False(nfo_tools.isCached("tt0068646"));

            // A cache folder that does not exist must give false rather than an exception.
            locations.movieCacheLocation = Path.Combine(temp, "missing");
            Assert.False(nfo_tools.isCached("tt0111161"));
        }

        [Fact]
        public void ShowtimesAreAddedCountedAndRemovedTogetherWithTheShowtimesList()
        {
            string showtimes = Path.Combine(locations.systemLocation, "Showtimes.xml");
            string list = Path.Combine(locations.listLocation, "Showtimes.txt");
            // Showtimes.xml is seeded with a showtimes root before the first addShowtime call.
            File.WriteAllText(showtimes, "<showtimes />");

            nfo_tools.addShowtime("tt1", "7:30 PM");
            nfo_tools.addShowtime("tt2", "9:00 PM");
            Assert.Equal(2, nfo_tools.getShowtimeCount());
            // Each added showtime also appends its id to Showtimes.txt in the lists folder.
            Assert.Equal(new[] { "tt1", "tt2" }, Lines(list));

            var doc = new XmlDocument();
            doc.Load(showtimes);
            Assert.Equal("9:00 PM", doc.SelectSingleNode("showtimes/movie[imdbid='tt2']/showtimetext").InnerText);
            // removeShowtime takes the entry's guid, not its id, so the guid is read from the
            // file. Removing it must also drop tt1 from Showtimes.txt.
            nfo_tools.removeShowtime(doc.SelectSingleNode("showtimes/movie[imdbid='tt1']/guid").InnerText);

            Assert.Equal(1, nfo_tools.getShowtimeCount());
            Assert.Equal(new[] { "tt2" }, Lines(list));
        }

        [Fact]
        public void IrCommandsAreReadWithTheirCodesAndSortOrder()
        {
            // Includes an unrelated other element and a command whose name tag is upper-case NAME.
            // Only command elements count, Stop is still named, and its missing ircode and sort
            // come back as null and 0.
            File.WriteAllText(Path.Combine(locations.systemLocation, "irCodes.xml"),
                "<ircommands><command><name>Play</name><ircode>A1B2</ircode><sort>2</sort></command><other /><command><NAME>Stop</NAME></command></ircommands>");

            List<irCommand> commands = nfo_tools.getIrConfig();

            Assert.Equal(new[] { "Play", "Stop" }, commands.Select(c => c.name));
            Assert.Equal(new[] { "A1B2", null }, commands.Select(c => c.irCode));
            Assert.Equal(new[] { 2, 0 }, commands.Select(c => c.sort));
        }

        [Fact]
        public void ADisplaysNewSizeAndPositionAreStoredRoundedOnlyForThatDisplay()
        {
            string path = Path.Combine(locations.systemLocation, "displayconfig.xml");
            string display = "<display><displayid>{0}</displayid><xpos>0</xpos><ypos>0</ypos><height>500</height><width>500</width></display>";
            File.WriteAllText(path, "<displays>" + string.Format(display, 1) + string.Format(display, 2) + "</displays>");

            // The arguments are display id, x, y, width and height. 10.5 becomes 10, 11.5 becomes
            // 12, 1920.4 becomes 1920 and 1080.6 becomes 1081, which matches rounding half to
            // even.
            nfo_tools.updateDisplaySizeAndPosition(2, 10.5, 11.5, 1920.4, 1080.6);

            var doc = new XmlDocument();
            doc.Load(path);
            // Builds one XPath per field and joins the values in the fixed order xpos, ypos,
            // width, height.
            Func<int, string> values = id => string.Join(",", new[] { "xpos", "ypos", "width", "height" }.Select(n => doc.SelectSingleNode("displays/display[displayid=" + id + "]/" + n).InnerText));
            Assert.Equal("10,12,1920,1081", values(2));
            // Display 1 keeps its seeded values.
            Assert.Equal("0,0,500,500", values(1));
        }

        [Fact]
        public void RatingsAndGenresPassTheFiltersTheSettingsAllow()
        {
            // Settings.Default is shared by the whole process; Reload in finally drops these
            // unsaved changes so later tests see the stored settings.
            var settings = MoviePoster.Properties.Settings.Default;
            try
            {
                settings.Rating_R = false;
                settings.Rating_PG13 = true;
                settings.Rating_Unknown = false;
                settings.Genres = new System.Collections.Specialized.StringCollection { "Drama" };

                // Both Rating_R and Rating_Unknown are off, so this holds whether USA:R is read as
                // R or as an unknown rating.
                Assert.False(nfo_tools.allowRating("USA:R"));
                Assert.True(nfo_tools.allowRating("PG-13"));
                // pg-13 is refused while PG-13 passes, so rating text is matched case-sensitively.
                Assert.False(nfo_tools.allowRating("pg-13"));
                Assert.True(nfo_tools.allowGenre(new List<string> { "Comedy", "Drama" }));
                Assert.False(nfo_tools.allowGenre(new List<string> { "Comedy" }));
                // A title with no genres passes the genre filter.
                Assert.True(nfo_tools.allowGenre(new List<string>()));
            }
            finally
            {
                settings.Reload();
            }
        }

        [Fact]
        public void ATrailerIsLocalForAFileOrNetworkPathAndYoutubeOtherwise()
        {
            string file = Path.Combine(temp, "trailer.mp4");
            // An empty file is enough; only the file's existence is tested.
            File.WriteAllText(file, "");

            Assert.Equal(PosterDisplayTrailerType.Local, nfo_tools.getTrailerType(file));
            // This path does not exist locally, yet its network form alone makes it Local.
            Assert.Equal(PosterDisplayTrailerType.Local, nfo_tools.getTrailerType("smb://nas/trailers/a.mp4"));
            Assert.Equal(PosterDisplayTrailerType.Youtube, nfo_tools.getTrailerType("dQw4w9WgXcQ"));
            // Null is treated as Youtube rather than causing an exception.
            Assert.Equal(PosterDisplayTrailerType.Youtube, nfo_tools.getTrailerType(null));
        }

        [Fact]
        public void ACopiedPosterGetsTheNextFreeIdInFolderFilesAndNfoAndOnlyTheLatestStatusIsKept()
        {
            string original = Path.Combine(locations.movieCacheLocation, "tt1-Alien");
            Directory.CreateDirectory(Path.Combine(original, "extra"));
            // tt1_1-Alien already exists, so the copy has to move on to the suffix _2.
            Directory.CreateDirectory(Path.Combine(locations.movieCacheLocation, "tt1_1-Alien"));
            File.WriteAllText(Path.Combine(original, "tt1.nfo"), "<movie><id>tt1</id><title>Alien</title></movie>");
            File.WriteAllText(Path.Combine(original, "tt1-poster.jpg"), "x");
            // The queue has room for one message, so the cached message pushes the pre-queued
            // older one out.
            var messages = new FixedSizedQueue<statusMessage>(1);
            messages.Enqueue(new statusMessage("older"));

            nfo_tools.copyPoster(messages, "tt1");

            string copy = Path.Combine(locations.movieCacheLocation, "tt1_2-Alien");
            Assert.True(Directory.Exists(Path.Combine(copy, "extra")));
            // Files inside the copy are renamed with the new id, and subfolders such as extra are
            // copied too.
            Assert.True(File.Exists(Path.Combine(copy, "tt1_2-poster.jpg")));
            var nfo = new XmlDocument();
            nfo.Load(Path.Combine(copy, "tt1_2.nfo"));
            // The id inside the copied nfo is rewritten to match.
            Assert.Equal("tt1_2", nfo.SelectSingleNode("movie/id").InnerText);
            // The status message is JSON carrying the new id and the title from the nfo.
            Assert.Equal(new[] { "{\"action\": \"cached\", \"imdbid\": \"tt1_2\", \"title\": \"Alien\"}" }, messages.queue.Select(m => m.message));
        }

        [Fact]
        public void AUserImageThumbIsMadeOnceAtAHundredPixelsHighOrAtFullSize()
        {
            locations.setWebTempLocations();
            string source = Path.Combine(temp, "upload.png");
            // The 40x20 source has a 2:1 aspect ratio.
            using (var image = new Bitmap(40, 20)) image.Save(source, ImageFormat.Png);

            // With false, the thumb is scaled to 100 px high with the aspect kept, so 40x20
            // becomes 200x100; with true, it stays 40x20.
            nfo_tools.saveUserThumb(source, "small", false);
            nfo_tools.saveUserThumb(source, "full", true);
            // A thumb written beforehand as text must not be overwritten by the later call.
            File.WriteAllText(Path.Combine(locations.weblocation, "kept.jpg"), "x");
            nfo_tools.saveUserThumb(source, "kept", false);

            using (var small = Image.FromFile(Path.Combine(locations.weblocation, "small.jpg"))) Assert.Equal(new Size(200, 100), small.Size);
            using (var full = Image.FromFile(Path.Combine(locations.weblocation, "full.jpg"))) Assert.Equal(new Size(40, 20), full.Size);
            Assert.Equal("x", File.ReadAllText(Path.Combine(locations.weblocation, "kept.jpg")));
        }

        [Fact]
        public void RatingLogosAreNamedSortedSearchedAndPagedAfterTheDefaultEntry()
        {
            string logos = Path.Combine(temp, "Mpaa");
            Directory.CreateDirectory(logos);
            // The names mix case and include a space and an ampersand.
            foreach (string name in new[] { "mpaa_r.png", "MPAA_PG13.PNG", "Rock & Roll.png" })
                File.WriteAllText(Path.Combine(logos, name), "");

            List<mediaFlagJSON> all = nfo_tools.getFormatList(logos, "mpaa");
            // The default entry comes first. Names lose the mpaa_ prefix in any case and the
            // extension, PG13 becomes PG-13, and the rest sort by name.
            Assert.Equal(new[] { "None / Use Default", "PG-13", "R", "Rock & Roll" }, all.Select(f => f.Name));
            // The ampersand is escaped as %26 while the space is left as is, under theme/Logos/
            // plus the type name.
            Assert.Equal("theme/Logos/mpaa/Rock %26 Roll.png", all[3].ImagePath);

            // With the trailing arguments both 1, the default stays first and only R, the second
            // of the sorted logos, follows.
            Assert.Equal(new[] { "None / Use Default", "R" }, nfo_tools.getFormatList(logos, "mpaa", "", 1, 1).Select(f => f.Name));
            // The search rock matches Rock & Roll regardless of case, and the default entry is
            // still kept first.
            Assert.Equal(new[] { "None / Use Default", "Rock & Roll" }, nfo_tools.getFormatList(logos, "mpaa", "rock").Select(f => f.Name));
        }

        [Fact]
        public void ExtraArtCachedTwiceLeavesOneElementOfEachWithTheLatestName()
        {
            string nfo = Path.Combine(temp, "tt1.nfo");
            File.WriteAllText(nfo, "<movie><id>tt1</id></movie>");

            nfo_tools.updateNFO(new ExtraArtObject { logo = "old.png" }, nfo);
            // The second update must replace the logo element, not add another.
            nfo_tools.updateNFO(new ExtraArtObject { logo = "new.png" }, nfo);

            var doc = new XmlDocument();
            doc.Load(nfo);
            Assert.Equal(new[] { "new.png" }, doc.SelectNodes("movie/logo").Cast<XmlNode>().Select(n => n.InnerText));
        }

        [Fact]
        public void TrailerFormatsFallBackFrom1080pTo720pTo360p()
        {
            // Code is boxed as an int, so Call looks up the int overload.
            Func<int, YouTubeFmt> format = code => (YouTubeFmt)Call(Internal("YouTubeFormats"), null, "getFormatFromCode", code);

            // The fallback chain runs 37, 22, 18, then 0, where 0 means there is no lower format.
            Assert.Equal(22, format(37).NextLowestFmt);
            Assert.Equal(18, format(22).NextLowestFmt);
            Assert.Equal(0, format(18).NextLowestFmt);
            Assert.Equal("360p MP4", format(35).Name);
            // Code 5 yields a format whose Code is 0 rather than an exception.
            Assert.Equal(0, format(5).Code);
        }
    }
}
