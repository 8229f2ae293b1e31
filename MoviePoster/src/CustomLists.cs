/*
 * Manages named custom lists stored as .txt files in the list folder, plus a single blacklist
 * file. Each public method turns a list name into a file path through listPath, then opens a
 * customList on that path and adds, removes, saves or deletes through it. The list folder comes
 * from locations.listLocation, so setSystemLocations must have run before any of these methods is
 * called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MoviePoster;

namespace MoviePoster
{
    class CustomLists
    {
        /// <summary>
        /// Returns list names without their .txt extension, in the order Directory.GetFiles yields
        /// them; GetFiles throws if the list folder does not exist, and an empty folder gives an
        /// empty list.
        /// </summary>
        public static List<string> getCustomLists()
        {
            List<string> lists = new List<string>();
           string[] filenames = System.IO.Directory.GetFiles(locations.listLocation, "*.txt");
            PosterController.LogWriter.WriteLine("Looking for CustomLists in: " + locations.listLocation);
            string listnameonly;
            
            foreach (string filename in filenames)
            {
                listnameonly = Path.GetFileNameWithoutExtension(filename);
                lists.Add(listnameonly);
                PosterController.LogWriter.WriteLine("Found Custom List: " + listnameonly);
            }

            return lists;
        }

        /// <summary>
        /// Goes through listPath, so it throws the same ArgumentException for a name that resolves
        /// outside the list folder.
        /// </summary>
        public static string getListFile(string listName)
        {
            string filename = listPath(listName);
            
            return filename;
        }

        /// <summary>
        /// Rejects names that resolve outside the folder. For example, root C:\A\lists with name
        /// ..\x resolves to C:\A\x.txt, which does not start with C:\A\lists\, so it throws. The
        /// trailing separator on basePath keeps a sibling such as C:\A\lists2 from matching, and an
        /// empty root is measured against the current directory.
        /// </summary>
        private static string listPath(string listName)
        {
            string root = locations.listLocation;
            string filename = System.IO.Path.Combine(root, listName + ".txt");
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(root) ? "." : root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(filename).StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("List name must not leave the list folder.", "listName");
            }
            return filename;
        }

        /// <summary>
        /// Adds the id to the blacklist file rather than to a named list.
        /// </summary>
        public static void disableFromCache(string imdbid)
        {
            customList cl = new customList(locations.blacklistLocation);
            cl.add(imdbid,true);
        }
        public static void enableFromCache(string imdbid)
        {
            customList cl = new customList(locations.blacklistLocation);
            cl.remove(imdbid, true);
        }
        /// <summary>
        /// Unlike the single-item methods, this passes false to each add and calls save once after
        /// the loop.
        /// </summary>
        public static void addToCustomList(string listName, List<string> imdbids)
        {
            string listFile = listPath(listName);
            customList cl = new customList(listFile);
            foreach (string imdbid in imdbids)
            {
                cl.add(imdbid, false);
            }
            cl.save();
           
        }
        public static void removeFromCustomList(string listName, string imdbid) {
            string listFile = listPath(listName);
            
            customList cl = new customList(listFile);
            cl.remove(imdbid,true);
        }
        /// <summary>
        /// Saves without checking whether the file already exists.
        /// </summary>
        public static void createList(string listName)
        {
            string listFile = listPath(listName);
            customList cl = new customList(listFile);
            cl.save();
        }
        public static void deleteList(string listName) {
            string listFile = listPath(listName);
            customList.delete(listFile);
        }

        
    }
}
