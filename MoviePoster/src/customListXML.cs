/*
 * Keeps a list of poster entries in an XML file and caches them in memory. Each entry holds an id,
 * title, source, web thumbnail and preferred display id. getCustomList parses the file only when
 * its write time is newer than the last load, and the add, remove, contains and save methods call
 * it first. Edits stay in memory until save rebuilds the whole document from the cached entries
 * and overwrites the file. Unlike the text form, every entry field survives a save and reload.
 */
using MoviePosterCommon;
using PosterUtilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using static MoviePoster.PosterController;


namespace MoviePoster
{
    class customListXML
    {
        /// <summary>
        /// Write time of the file at the last parse. It starts at DateTime.MinValue, so the first
        /// getCustomList call on an existing file parses it.
        /// </summary>
        DateTime lastUpdated;
        string customListFile;
        /// <summary>
        /// Cached entries. getCustomList returns this same object, so the reassignments at the top
        /// of the other methods keep working on it.
        /// </summary>
        List<posterListObject> list;

        /// <summary>
        /// With create false, a missing file stays missing and getCustomList returns the empty
        /// list. A later save creates the file.
        /// </summary>
        public customListXML(string path, bool create=true)
        {
            if (!File.Exists(path))
            {
                if (create)
                {
                    // File.Create returns an open stream, and Close releases it so the reader and
                    // save can open the file later.
                    File.Create(path).Close();
                }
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
        /// Gets the Custom list from its XML file
        /// </summary>
        /// <returns>List<posterListObject></returns>
        public List<posterListObject> getCustomList()
        {

            if (File.Exists(customListFile))
            {
                DateTime lastWriteTime = File.GetLastWriteTime(customListFile);
                // The file is reparsed only when it changed since the last load. Otherwise the
                // cached list comes back as is, including unsaved edits.
                if (lastUpdated < lastWriteTime)
                {
                    list.Clear();

                    //load the XML for the custom list
                    XmlTextReader xmlReader = new XmlTextReader(customListFile);
                    // A null resolver stops the reader from fetching external DTDs or entities
                    // named in the file.
                    xmlReader.XmlResolver = null;
                    try
                    {
                        // Walks the nodes in order. Only an element named related is parsed into
                        // entries, and other elements, text and declarations are passed over.
                        while (xmlReader.Read())
                        {
                            try
                            {
                                switch (xmlReader.NodeType)
                                {
                                    case XmlNodeType.Element: // The node is an element.
                                        switch (xmlReader.Name)
                                        {
                                            case "related":
                                                // A parse error inside the related block is
                                                // swallowed, and posters added before the error stay
                                                // in the list.
                                                try
                                                {
                                                    XmlDocument nDOC = new XmlDocument();
                                                    // ReadOuterXml returns the whole related element
                                                    // with its children and moves the reader past it.
                                                    // Line breaks are stripped before the text is loaded
                                                    // as a separate document.
                                                    string nreadOuterXml = xmlReader.ReadOuterXml().Replace("\r\n", "");
                                                    nDOC.LoadXml(nreadOuterXml);
                                                    // Enumerating the document yields its root related
                                                    // element, and each child of that root is read as
                                                    // one poster entry.
                                                    foreach (XmlElement xE in nDOC)
                                                    {
                                                        foreach (XmlElement nD in xE.ChildNodes)
                                                        {
                                                            // Fields start empty and are filled from child
                                                            // elements matched by lower-cased name, so ID and Id
                                                            // count as id. Unknown child names are ignored.
                                                            posterListObject poster = new posterListObject("","","", "", "",null);
                                                            foreach (XmlElement tD in nD.ChildNodes)
                                                            {
                                                                if (tD.Name.ToLower() == "id")
                                                                {
                                                                    poster.posterid = tD.InnerText;
                                                                }
                                                                if (tD.Name.ToLower() == "title")
                                                                {
                                                                    poster.title = tD.InnerText;
                                                                }
                                                                if (tD.Name.ToLower() == "source")
                                                                {
                                                                    poster.source = tD.InnerText;
                                                                }
                                                                if (tD.Name.ToLower() == "preferreddisplayid")
                                                                {
                                                                    poster.preferreddisplayid = tD.InnerText;
                                                                }
                                                                if (tD.Name.ToLower() == "webthumbnail")
                                                                {
                                                                    poster.webThumbnail = tD.InnerText;
                                                                }

                                                            }

                                                            // No duplicate check happens here, so an id repeated
                                                            // in the file loads once per occurrence.
                                                            list.Add(poster);
                                                        }

                                                    }
                                                }
                                                catch { }
                                                break;
                                            default: break;
                                        }
                                        continue;
                                    default:
                                        continue;
                                }

                            }

                            catch { }
                        }
                    }
                    catch (Exception ex) {
                        // A reader failure, such as from a malformed or empty file, is logged, and
                        // the entries collected before it are kept.
                        PosterController.LogWriter.WriteLine("Error loading custom list XML: " + ex.Message);
                    }


                    // Closing releases the file handle, so save can overwrite the file afterwards.
                    xmlReader.Close();
                    xmlReader.Dispose();


                    // This is set even after a failed parse, so the same file version is not
                    // parsed again until its write time changes.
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
        public List<posterListObject> getPosterDisplayObjectsList(FixedSizedQueue<statusMessage> messageQueue)
        {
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
                        nfo_tools.cacheMovieFromTMDB(messageQueue, imdbid.posterid, Properties.Settings.Default.preferUHDposters, Properties.Settings.Default.language,null);
                    }
                    items.Add(imdbid);
                }
                catch
                {
                }
            }
            return items;
        }

        public bool remove(string imdbid, bool savechanges)
        {
            bool status = true;
            // This reload runs outside the try, so a parse failure that escapes it reaches the
            // caller instead of turning into false.
            list = getCustomList();
            try
            {
                // Iterating a copy lets the loop remove from the list. Every entry with the id is
                // removed, including duplicates loaded from the file.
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
                    // The entry carries only the id, so its title, source, thumbnail and display
                    // id are saved as empty elements.
                    list.Add(new posterListObject(imdbid, "", "", "", "",null));
                    if (savechanges)
                    {
                        save();
                    }
                }
            }
            catch { status = false; }
            return status;
        }
        public bool add(posterListObject poster, bool savechanges)
        {
            bool status = true;

            list = getCustomList();
            try
            {
                bool found = false;
                foreach (posterListObject imdb in list)
                {
                    if (imdb.posterid == poster.posterid)
                    {
                        found = true;
                    }
                }
                // Same duplicate rule as the id overload, but it keeps the caller's object with
                // all its fields. That object is shared, not copied.
                if (!found)
                {
                    list.Add(poster);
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
            // they are lost on the next save.
            if (replaceall)
            {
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
                    // Each item has its own try, so an item that throws is skipped without
                    // stopping the rest or changing the returned status.
                    try
                    {
                        found = false;
                        foreach (posterListObject imdb in list)
                        {
                            // Cached entries without an id never count as a match.
                            if (!string.IsNullOrEmpty(imdb.posterid) && imdb.posterid == imdbid.posterid)
                            {
                                found = true;
                            }
                        }
                        // Items with a null or empty id are never added, so a list from another
                        // source can be passed without filtering it first.
                        if (!found && !string.IsNullOrEmpty(imdbid.posterid))
                        {
                            list.Add(imdbid);
                        }
                    }
                    catch { }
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
                var nDOC = new XmlDocument();
                // The document has a related root with one poster element per entry. Each poster
                // holds id, title, source, webthumbnail and preferreddisplayid children, the names
                // getCustomList matches when it reads the file back.
                XmlNode root = nDOC.CreateNode(XmlNodeType.Element, "related", null);
                nDOC.AppendChild(root);
                foreach (posterListObject tmovie in list)
                {
                    XmlNode subChild = nDOC.CreateNode(XmlNodeType.Element, "poster", null);

                    XmlNode subChild4 = nDOC.CreateNode(XmlNodeType.Element, "id", null);
                    subChild4.InnerText = tmovie.posterid;
                    subChild.AppendChild(subChild4);
                    XmlNode TITLE = nDOC.CreateNode(XmlNodeType.Element, "title", null);
                    TITLE.InnerText = tmovie.title;
                    subChild.AppendChild(TITLE);
                    XmlNode SOURCE = nDOC.CreateNode(XmlNodeType.Element, "source", null);
                    SOURCE.InnerText = tmovie.source;
                    subChild.AppendChild(SOURCE);
                    XmlNode SOURCE7 = nDOC.CreateNode(XmlNodeType.Element, "webthumbnail", null);
                    SOURCE7.InnerText = tmovie.webThumbnail;
                    subChild.AppendChild(SOURCE7);
                    XmlNode PREFERREDD = nDOC.CreateNode(XmlNodeType.Element, "preferreddisplayid", null);
                    PREFERREDD.InnerText = tmovie.preferreddisplayid;
                    subChild.AppendChild(PREFERREDD);

                    root.AppendChild(subChild);
                }
                // Save writes the whole document over the file, creating it if it does not exist.
                nDOC.Save(customListFile);
                // Setting the write time again makes the next getCustomList see a newer time than
                // lastUpdated and reparse the file it just wrote.
                File.SetLastWriteTime(customListFile, DateTime.Now);
            }
            catch (Exception ex) {
                // Errors are logged with the file path and reported to the caller only as a false
                // return.
                status = false;
                PosterController.LogWriter.WriteLine("Error saving posterlistxml: " + customListFile + " : " + ex.Message);
            }


            return status;
        }
    }
}
