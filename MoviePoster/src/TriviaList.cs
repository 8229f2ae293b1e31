/*
 * Scans a trivia folder for jpg, png and jpeg files, groups them by file-name suffix into Trivia
 * sets and hands the sets out in random order without repeats. The root is the configured
 * TriviaSourceFolder when that folder exists, otherwise triviaCacheLocation; with
 * useTriviaSubfolders on, only top-level subfolders named in triviaSubFolders are searched. The
 * sorted file list is walked by index: a name ending in _Q or _A pulls in its _q, _a, _c and
 * numbered _c0, _c1 siblings, or an _a/_b pair. Consumed files are removed from the list as it is
 * walked, and each file still left becomes a one-image set. getRandom then takes sets out one at a
 * time and keeps Count in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using MoviePosterCommon;

namespace MoviePoster
{
    class TriviaList
    {
        /// <summary>
        /// Fallback root used when the configured source folder does not exist; each constructor
        /// copies it into a local of the same name.
        /// </summary>
        static string triviaLocation = locations.triviaCacheLocation;

        /// <summary>
        /// Created once per list and used only by getRandom.
        /// </summary>
        Random rand;
        private List<Trivia> theList;
        /// <summary>
        /// Number of sets still available; set at the end of construction and again after each
        /// getRandom.
        /// </summary>
        public int Count;
        public TriviaList()
        {
            theList = new List<Trivia>();
            string triviaLocation;
            // Directory.Exists returns false for an empty or unset path, so the cache location is
            // used then.
            if (Directory.Exists(Properties.Settings.Default.TriviaSourceFolder))
            {
                triviaLocation = Properties.Settings.Default.TriviaSourceFolder;
            }
            else
            {
                triviaLocation = TriviaList.triviaLocation;
            }
            rand = new Random();
            List<string> trivialList = new List<string>();

            if (!Properties.Settings.Default.useTriviaSubfolders)
            {
                trivialList = Directory.GetFiles(triviaLocation, "*.jpg", SearchOption.AllDirectories).ToList<string>();
		trivialList.AddRange(Directory.GetFiles(triviaLocation, "*.png", SearchOption.AllDirectories).ToList<string>());
		trivialList.AddRange(Directory.GetFiles(triviaLocation, "*.jpeg", SearchOption.AllDirectories).ToList<string>());
            }
            else
            {
                // Only direct children of the root are matched by folder name against
                // triviaSubFolders, but each matching folder is searched recursively.
                List<string> subDirectories = Directory.GetDirectories(triviaLocation, "*", SearchOption.TopDirectoryOnly).ToList<string>();
                trivialList = new List<string>();
                foreach (string sub in subDirectories)
                {
                    string subDir = new DirectoryInfo(sub).Name;
                    if (Properties.Settings.Default.triviaSubFolders.Contains(subDir))
                    {
                        trivialList.AddRange(Directory.GetFiles(sub, "*.jpg", SearchOption.AllDirectories).ToList<string>());
			trivialList.AddRange(Directory.GetFiles(sub, "*.png", SearchOption.AllDirectories).ToList<string>());
			trivialList.AddRange(Directory.GetFiles(sub, "*.jpeg", SearchOption.AllDirectories).ToList<string>());
                    }
                }
            }
            // Sorting puts a set's files next to each other, so, for example, x_a.jpg, x_c.jpg and
            // x_q.jpg arrive together; the walk below depends on that order.
            trivialList.Sort();
            #region oldformating
	    try
	    {
	        // Each successful Remove steps i back so that the i++ does not pass over entries that
	        // shifted down, and the i >= 0 guard stops i below -1. Trace with [x_a, x_c, x_q] at i
	        // = 0: removing x_c gives i = -1, then x_a and x_q are removed without further change,
	        // the list is empty and the loop ends.
	        for (int i = 0; i < trivialList.Count; i++)
	        {
	            string q = "";
	            string a = "";
	            List<string> cs = new List<string>();
	            string file = trivialList[i];
	            string filename = System.IO.Path.GetFileNameWithoutExtension(file);
	            FileInfo info = new FileInfo(file);
	            string extension = info.Extension; //getting the file extension including the period, example " .png"
	            // filename is rebuilt as the full path without its extension, replacing the
	            // name-only value, so that the sibling paths below keep the folder: C:\t\x_Q.jpg
	            // gives C:\t\x_Q.
	            filename = file.Substring(0, file.Length - extension.Length);
	            // ToUpper makes the suffix test case-insensitive.
	            if (filename.ToUpper().EndsWith("_Q") || filename.ToUpper().EndsWith("_A"))
	            {
	                // Sibling paths are built with lowercase suffixes, and ListedName swaps each
	                // one for the entry actually listed with different case, so the Remove calls
	                // below match exactly: C:\t\x_a.jpg becomes C:\t\x_A.jpg when that is the
	                // listed name.
	                string ax = ListedName(trivialList, filename.Substring(0, filename.Length - 2) + "_a" + extension);
	                string qx = ListedName(trivialList, filename.Substring(0, filename.Length - 2) + "_q" + extension);
	                string cx = ListedName(trivialList, filename.Substring(0, filename.Length - 2) + "_c" + extension);
	                string bx = ListedName(trivialList, filename.Substring(0, filename.Length - 2) + "_b" + extension);
	                // With a question file present, the set is the _q file, the _a path as answer
	                // (taken whether or not it exists, since Trivia checks when loading) and any
	                // clues.
	                if (File.Exists(qx))
	                {
	                    q = qx;
	                    a = ax;
	                    cs = new List<string>();
	                    // The plain _c clue, when present, always comes first in the clue list.
	                    if (File.Exists(cx))
	                    {
	                        cs.Add(cx);
	                        try
	                        {
	                            if (trivialList.Remove(cx))
	                            {
	                                if (i >= 0)
	                                    i--;
	                            }
	                        }
	                        catch
	                        {
	                        }
	                    }
	                    // j is fixed at the list size on entry, so clue numbers 0 up to j - 1 are
	                    // probed; with 5 listed files that is _c0 to _c4.
	                    for (int j = trivialList.Count, z = 0; z < j; z++)
	                    {
	                        string cz = ListedName(trivialList, filename.Substring(0, filename.Length - 2) + "_c" + z + extension);
	                        if (File.Exists(cz))
	                        {
	                            // The comparison ignores case so that the same clue is never added
	                            // twice in different casing.
	                            if (!cs.Contains(cz, StringComparer.OrdinalIgnoreCase))
	                                cs.Add(cz);
	                            try
	                            {
	                                
	                                if (trivialList.Remove(cz))
	                                {
	                                    if (i >= 0)
	                                        i--;
	                                    // z is stepped back so the same number is probed again;
	                                    // that second probe finds the file already in cs and no
	                                    // longer in the list, so nothing is removed and the loop
	                                    // moves on.
	                                    if (z >= 0)
	                                        z--;
	                                    
	                                }
	                            }
	                            catch
	                            {
	                            }
	                        }
	                    }
	                    Trivia t = new Trivia(q, a, cs);
	                    theList.Add(t); //add the trivial intel
	                }
	                else
	                {
	                    // With no _q file, a _b file makes the _a image the question and _b the
	                    // answer, with no clues; without either, no set is made and the current
	                    // file stays in the list as a leftover.
	                    if (File.Exists(bx))
	                    {
	                        q = ax;
	                        cs = new List<string>();
	                        a = bx;
	                        Trivia t = new Trivia(q, a, cs);
	                        theList.Add(t);
	                    }
	                }


	                try
	                {
	                    // a stays empty when neither pairing matched, and the length check skips
	                    // the removal then.
	                    if (a.Length > 2)
	                    {
	                        if (trivialList.Remove(a))
	                        {
	                            if (i >= 0)
	                                i--;
	                        }
	                    }
	                }
	                catch
	                {
	                }
	                try
	                {
	                    // Removing q takes the question file out of the walk so it is not picked
	                    // up again as a leftover.
	                    if (trivialList.Remove(q))
	                    {
	                        if (i >= 0)
	                            i--;
	                    }
	                }
	                catch
	                {
	                }
	            }
	        }
	        // Every file not consumed by a set becomes a one-image set with no answer and no
	        // clues.
	        foreach (string t in trivialList)
	        {
	            Trivia trivial = new Trivia(t, "", new List<string>());
	            theList.Add(trivial);
	        }
	    }
	    catch (Exception ex)
	    {
	        // An exception here ends the walk; sets already added are kept, but the leftover pass
	        // above does not run.
	        PosterController.LogWriter.WriteLine("There was an error getting Trivia: " + ex.Message);
	    }
            #endregion
            // Logs each set as a comma-separated list of question, clues and answer; a one-image
            // set logs an empty answer, so its line ends in ", ".
            int count = 0;
            string all;
            foreach (Trivia t in theList)
            {
                all = t.questionPath;
                foreach (string c in t.cluePath)
                    all = all + ", " + c;
                all = all + ", " + t.answerPath;
                count++;
                PosterController.LogWriter.WriteLine("Trivia Collection " + count + " : " + all);
            }

            Count = theList.Count;
        }

        /// <summary>
        /// Alternative scan whose bool argument only selects this overload. It keys on names ending
        /// in _A alone and derives sibling paths by Replace on the whole path instead of by
        /// trimming the suffix, and it writes no log of the sets.
        /// </summary>
        public TriviaList(bool old)
        {
            theList = new List<Trivia>();
            string triviaLocation;
            if (Directory.Exists(Properties.Settings.Default.TriviaSourceFolder))
            {
                triviaLocation = Properties.Settings.Default.TriviaSourceFolder;
            }
            else
            {
                triviaLocation = TriviaList.triviaLocation;
            }
            rand = new Random();
            List<string> trivialList = new List<string>();

            if (!Properties.Settings.Default.useTriviaSubfolders)
            {
                trivialList = Directory.GetFiles(triviaLocation, "*.jpg", SearchOption.AllDirectories).ToList<string>();
                trivialList.AddRange(Directory.GetFiles(triviaLocation, "*.png", SearchOption.AllDirectories).ToList<string>());
                trivialList.AddRange(Directory.GetFiles(triviaLocation, "*.jpeg", SearchOption.AllDirectories).ToList<string>());
            }
            else
            {
                List<string> subDirectories = Directory.GetDirectories(triviaLocation, "*", SearchOption.TopDirectoryOnly).ToList<string>();
                trivialList = new List<string>();
                foreach (string sub in subDirectories)
                {
                    string subDir = new DirectoryInfo(sub).Name;
                    if (Properties.Settings.Default.triviaSubFolders.Contains(subDir))
                    {
                        trivialList.AddRange(Directory.GetFiles(sub, "*.jpg", SearchOption.AllDirectories).ToList<string>());
                        trivialList.AddRange(Directory.GetFiles(sub, "*.png", SearchOption.AllDirectories).ToList<string>());
                        trivialList.AddRange(Directory.GetFiles(sub, "*.jpeg", SearchOption.AllDirectories).ToList<string>());
                    }
                }
            }
            trivialList.Sort();
	    try
	    {
	        for (int i = 0; i < trivialList.Count; i++)
	        {
	            string q = "";
	            string a = "";
	            List<string> cs = new List<string>();
	            string file = trivialList[i];
	            string filename = System.IO.Path.GetFileNameWithoutExtension(file).ToUpper();
	            if (filename.EndsWith("_A"))
	            {
	                // Both cases of the suffix are replaced, so x_a.jpg becomes x_q.jpg; ax holds
	                // the question candidate here.
	                string ax = file.Replace("_A", "_Q");
	                ax = ax.Replace("_a", "_q");
	                string cx = file.Replace("_A", "_C");
	                cx = cx.Replace("_a", "_c");
	                string bx = file.Replace("_A", "_B");
	                bx = bx.Replace("_a", "_b");
	                if (File.Exists(ax))
	                {
	                    q = ax;
	                    a = file;
	                    cs = new List<string>();
	                    if (File.Exists(cx))
	                    {
	                        cs.Add(cx);
	                        try
	                        {
	                            if (trivialList.Remove(cx))
	                            {
	                                if (i >= 0)
	                                    i--;
	                            }
	                        }
	                        catch
	                        {
	                        }
	                    }
	                    // Probes _C0, _C1 and so on, with the same step-back retry as the other
	                    // constructor; the Contains check here compares with case.
	                    for (int j = trivialList.Count, z = 0; z < j; z++)
	                    {
	                        string cz = file.Replace("_A", "_C" + z);
	                        cz = cz.Replace("_a", "_c" + z);
	                        if (File.Exists(cz))
	                        {
	                            if (!cs.Contains(cz))
	                                cs.Add(cz);
	                            try
	                            {
	                                
	                                if (trivialList.Remove(cz))
	                                {
	                                    if (i >= 0)
	                                        i--;
	                                    if (z >= 0)
	                                        z--;
	                                    
	                                }
	                            }
	                            catch
	                            {
	                            }
	                        }
	                    }
	                    Trivia t = new Trivia(q, a, cs);
	                    theList.Add(t); //add the trivial intel
	                }
	                else
	                {
	                    // No question file: a _b file makes the current _a file the question and
	                    // _b the answer.
	                    if (File.Exists(bx))
	                    {
	                        q = file;
	                        cs = new List<string>();
	                        a = bx;
	                        Trivia t = new Trivia(q, a, cs);
	                        theList.Add(t);
	                    }
	                }


	                try
	                {
	                    if (a.Length > 2)
	                    {
	                        if (trivialList.Remove(a))
	                        {
	                            if (i >= 0)
	                                i--;
	                        }
	                    }
	                }
	                catch
	                {
	                }
	                try
	                {
	                    if (trivialList.Remove(q))
	                    {
	                        if (i >= 0)
	                            i--;
	                    }
	                }
	                catch
	                {
	                }
	            }
	        }
	        // Any file not consumed by a set becomes a one-image set.
	        foreach (string t in trivialList)
	        {
	            Trivia trivial = new Trivia(t, "", new List<string>());
	            theList.Add(trivial);
	        }
	    }
	    catch (Exception ex)
	    {
	        PosterController.LogWriter.WriteLine("There was an error getting Trivia: " + ex.Message);
	    }

            Count = theList.Count;
        }

        /// <summary>
        /// Picks a set at random and removes it, so no set is returned twice; callers must check
        /// Count first, because with an empty list the index is 0 and theList[0] throws.
        /// </summary>
        public Trivia getRandom()
        {
            int index = rand.Next(0, theList.Count);
            Trivia t = theList[index];
            theList.RemoveAt(index);
            Count = theList.Count;
            return t;
        }

        /// <summary>
        /// Returns the entry of list that equals path ignoring case, or path when none does.
        /// </summary>
        private static string ListedName(List<string> list, string path)
        {
            // Exact match first; the case-insensitive scan runs only when it fails.
            if (list.Contains(path))
                return path;
            string listed = list.Find(s => string.Equals(s, path, StringComparison.OrdinalIgnoreCase));
            return listed ?? path;
        }

    }
}
