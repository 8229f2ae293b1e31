/*
 * Keeps network source lists as .txt files under locations.networkSourceListLocation, using the
 * same path check as the custom lists. Every public method wraps its work in a catch-all. A
 * rejected name, a missing folder or a file error therefore returns silently with no change, and
 * callers get no signal of failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MoviePoster;

namespace MoviePoster
{
    public class NetworkSourceLists
    {
        /// <summary>
        /// Throws ArgumentException when the name resolves outside the network source list folder.
        /// The public methods below catch that exception, so such a name does nothing.
        /// </summary>
        private static string listPath(string listName)
        {
            string root = locations.networkSourceListLocation;
            string filename = System.IO.Path.Combine(root, listName + ".txt");
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(root) ? "." : root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(filename).StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("List name must not leave the list folder.", "listName");
            }
            return filename;
        }

        /// <summary>
        /// This overload takes plain id strings; the next takes posterListObject items. Both pass
        /// the same two true flags to addRange.
        /// </summary>
        public static void addRangeToList(string listName, List<string> imdbid)
        {
           try {
               string listFile = listPath(listName);
               customList cl = new customList(listFile);
              cl.addRange(imdbid,true,true);
           }
            catch { }
        }
        public static void addRangeToList(string listName, List<MoviePosterCommon.posterListObject> imdbid)
        {
            try {
                 string listFile = listPath(listName);
                 customList cl = new customList(listFile);
                cl.addRange(imdbid,true, true);
            }
            catch { }
        }
        public static void addToList(string listName, string imdbid)
        {
            try {
                string listFile = listPath(listName);
                customList cl = new customList(listFile);
                cl.add(imdbid, true);
            }
            catch { }
        }

        public static void removeFromList(string listName, string imdbid)
        {
            try {
                string listFile = listPath(listName);
                customList cl = new customList(listFile);
                cl.remove(imdbid, true);


            }
            catch { }
        }
        /// <summary>
        /// Creates the list only when no file exists yet, so an existing list keeps its contents.
        /// </summary>
        public static void createList(string listName)
        {
            try {
                string listFile = listPath(listName);
                if (!File.Exists(listFile))
                {
                    customList cl = new customList(listFile);
                    cl.save();
                }
            }
            catch { }
        }
        /// <summary>
        /// Deletes only when the file exists, so a missing list is a no-op.
        /// </summary>
        public static void deleteList(string listName) {
          try {
              string listFile = listPath(listName);
              if (File.Exists(listFile))
              {
                  customList.delete(listFile);
              }
          }
            catch { }
        }

    }
}
