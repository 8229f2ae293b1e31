/*
 * Keeps a list of poster ids in a plain text file, one id per line, and caches it in memory.
 * getCustomList rereads the file only when its write time is newer than the last load. Every add,
 * remove, contains and save call goes through it first, so edits start from the current file.
 * Changes stay in memory until save rewrites the whole file, and count reports the cached list
 * without rereading it.
 */
using MoviePosterCommon;
using PosterUtilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static MoviePoster.PosterController;

namespace MoviePoster
{
    class customList
    {
        /// <summary>
        /// Write time of the file at the last load. It starts at DateTime.MinValue, so the first
        /// getCustomList call on an existing file reads it.
        /// </summary>
        DateTime lastUpdated;
        string customListFile;
        /// <summary>
        /// Cached entries. getCustomList returns this same object, so the reassignments at the top
        /// of the other methods keep working on it.
        /// </summary>
        List<posterListObject> list;

        public customList(string path)
        {
            if (!File.Exists(path))
            {
                // File.Create returns an open stream, and Close releases it so later reads and
                // writes can open the file.
                File.Create(path).Close();
            }
            customListFile = path;
            list = new List<posterListObject>();
        }

        public static void delete(string customListFile)
        {
            if (File.Exists(customListFile))
            {
                try
                {
                    // Running the collector and pending finalizers lets unreferenced streams that
                    // still hold the file be finalized before the delete.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    File.Delete(customListFile);
                }
                catch (Exception e) {   // could be shared file error where excel is open
                    // The failure is only logged, so callers get no signal that the file is still
                    // there.
                    PosterController.LogWriter.WriteLine("Failed to delete List" + customListFile + " " + e.Message);
                }
            }
        }

        /// <summary>
        /// Gets the Custom list directly in text format (Just a list of IMDB ids)
        /// </summary>
        /// <returns>List<posterListObject></returns>
        public List<posterListObject> getCustomList()
        {

            if (File.Exists(customListFile))
            {
                DateTime lastWriteTime = File.GetLastWriteTime(customListFile);
                // The file is reread only when it changed since the last load. Otherwise the
                // cached list comes back as is, including unsaved edits.
                if (lastUpdated < lastWriteTime)
                {
                    list.Clear();

                    // Open the file to read from.
                    StreamReader sr = new StreamReader(customListFile);
                    // Each loaded entry's source is tagged with the file name, so Favorites.txt
                    // gives source list_Favorites.
                    string listname = Path.GetFileNameWithoutExtension(customListFile);

                    string line;
                    while ((line = sr.ReadLine()) != null) {
                        bool alreadyList = false;
                        // This scan against the entries loaded so far makes a repeated id line
                        // load only once.
                        foreach(posterListObject li in list)
                        {
                            if (li.posterid == line)
                            {
                                alreadyList = true;

                            }
                        }
                        if (!alreadyList)
                        {
                            // The id and the title both get the raw line. For example, the line
                            // tt0000001 becomes an entry whose posterid and title are both
                            // tt0000001.
                            list.Add(new posterListObject(line, line, "list_" + listname, "", "", null));
                        }
                    }
                    sr.Close();

                    // Storing the write time makes the next call skip rereading until the file
                    // changes again.
                    lastUpdated = File.GetLastWriteTime(customListFile);
                }
            }
            return list;
        }

        public int count()
        {
            // This does not refresh from the file, so it stays zero until another method has
            // loaded the list.
            return list.Count;
        }
        /// <summary>
        /// Like the Tops and Favorites List, this method gets the NFO info for a list
        /// </summary>
        /// <param name="messageQueue"></param>
        /// <returns></returns>
        public List<posterListObject> getPosterDisplayObjectsList(FixedSizedQueue<statusMessage> messageQueue) {
            list = getCustomList();

            List<posterListObject> items = new List<posterListObject>();
            foreach (posterListObject imdbid in list)
            {
                try
                {
                    // Entries already in the cache are returned directly, and the others are
                    // fetched from TMDB first. Any entry whose check or fetch throws is left out
                    // of the result.
                    if (!nfo_tools.isCached(imdbid.posterid))
                    {
                        nfo_tools.cacheMovieFromTMDB(messageQueue, imdbid.posterid, Properties.Settings.Default.preferUHDposters, Properties.Settings.Default.language, null);
                    }
                    items.Add(imdbid);
                }
                catch {
                }
            }
            return items;
        }

        public bool remove(string imdbid, bool savechanges)
        {
            bool status = true;
            // This reload runs outside the try, so a read error here reaches the caller instead of
            // turning into false.
            list = getCustomList();
            try
            {
                // Iterating a copy lets the loop remove from the list. Every entry with the id is
                // removed, not just the first.
                foreach (posterListObject imdb in list.ToList())
                {
                    if (imdb.posterid == imdbid)
                    {
                        list.Remove(imdb);
                    }
                }
                if (savechanges)
                {
                    save();
                }
            }
            catch { status = false; }
            // Returns true even when no entry matched, and false only if removal or saving throws.
            return status;
        }
        public bool add(string imdbid, bool savechanges)
        {
            bool status = true;
            
            list = getCustomList();
            try
            {
                bool found = false;
                foreach (posterListObject imdb in list)
                {
                    if (imdb.posterid == imdbid)
                    {
                        found = true;
                    }
                }
                // Only a new id is added and saved. A duplicate leaves the file alone but still
                // returns true.
                if (!found)
                {
                    // The entry carries only the id. Title and source come from the file on the
                    // next reload after a save.
                    list.Add(new posterListObject(imdbid, "", "", "", "", null));
                    if (savechanges)
                    {
                        save();
                    }
                }
            }
            catch { status = false; }
            return status;
        }
        public bool addRange(List<string> imdbidlist, bool replaceall, bool savechanges)
        {
            bool status = true;
            
            list = getCustomList();
            // With replaceall, the cached entries are dropped before the new ids are added, and
            // they are lost on save.
            if (replaceall) {
                list.Clear();
            }
            try
            {
                bool found;
                foreach (string imdbid in imdbidlist)
                {
                    found = false;
                    // Each id is checked against the entries added earlier in the same call, so an
                    // input of a, a adds one entry.
                    foreach (posterListObject imdb in list)
                    {
                        if (imdb.posterid == imdbid)
                        {
                            found = true;
                        }
                    }
                    if (!found)
                    {
                        list.Add(new posterListObject(imdbid, "", "", "", "", null));
                    }
                }
                if (savechanges)
                {
                    save();
                }
            }
            catch { status = false; }
            return status;
        }

        public bool addRange(List<posterListObject> imdbidlist, bool replaceall, bool savechanges)
        {
            bool status = true;

            list = getCustomList();
            if (replaceall)
            {
                list.Clear();
            }
            try
            {
                bool found;
                foreach (posterListObject imdbid in imdbidlist)
                {
                    found = false;
                    foreach (posterListObject imdb in list)
                    {
                        if (imdb.posterid == imdbid.posterid)
                        {
                            found = true;
                        }
                    }
                    if (!found)
                    {
                        // Adds the caller's object itself, so later changes to it show up in this
                        // list.
                        list.Add(imdbid);
                    }
                }
                if (savechanges)
                {
                    save();
                }
            }
            catch { status = false; }
            return status;
        }
        
        public bool contains(string imdbid)
        {
            // Refreshes from the file, then scans every entry without stopping at the first match.
            list = getCustomList();

            bool found = false;
            foreach (posterListObject imdb in list)
            {
                if (imdb.posterid == imdbid)
                {
                    found = true;
                }
            }

            return found;
        }
        public bool contains(posterListObject imdbid)
        {
            list = getCustomList();

            bool found = false;
            foreach (posterListObject imdb in list)
            {
                if (imdb.posterid == imdbid.posterid)
                {
                    found = true;
                }
            }

            return found;
        }

        public bool save()
        {
            // Save the list over the orginal file
            bool status = true;
            // Reload first. If the file changed on disk since the last load, its content replaces
            // the in-memory entries before writing.
            list = getCustomList();
            try
            {
                StreamWriter outfile = new StreamWriter(customListFile);
                foreach (posterListObject imdbid in list)
                {
                    // Only posterid is written. Title and source are rebuilt from the id and the
                    // file name when the file is read again.
                    outfile.WriteLine(imdbid.posterid);
                }
                outfile.Close();
                // Setting the write time again makes the next getCustomList see a newer time than
                // lastUpdated and reread the file it just wrote.
                File.SetLastWriteTime(customListFile, DateTime.Now);
            }
            catch { status = false; }


            return status;
        }
    }
}
