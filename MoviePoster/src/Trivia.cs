/*
 * Loads one trivia set from disk: an optional question image, any number of clue images and an
 * optional answer image. It turns that set into display objects scaled to the poster and fanart
 * sizes held by PosterController. getTriviaObject packs the whole set into one object in question,
 * clue, answer order, while getQuestion, getAnswer and getClueList return a separate object per
 * image. Each image goes through ImageGetter.FixedSize with center alignment and then
 * GetBitmapFromImage, and the resulting BitmapImage objects are frozen. getRelatedMovies reads a
 * list file kept in the question image's folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using System.Drawing;
using MoviePosterCommon;

namespace MoviePoster
{
    class Trivia
    {
        /// <summary>
        /// Hold the most recently loaded bitmaps; every method reloads from the paths on each call,
        /// so these act as scratch slots, not a cache.
        /// </summary>
        Image question;
        Image answer;
        Image clue;

        /// <summary>
        /// Full file paths; TriviaList passes an empty answerPath and an empty cluePath for a set
        /// made of a single leftover image.
        /// </summary>
        public string questionPath;
        public string answerPath;
        public List<string> cluePath;

        public Trivia(string q, string a, List<string> c)
        {
            // question starts as a 1x1 placeholder so it is non-null before any image is read;
            // answer and clue stay null until a method loads them.
            question = new Bitmap(1, 1);
            questionPath = q;
            answerPath = a;
            cluePath = c;
        }

        #region cutom related scenes
        /// <summary>
        /// Collects the posterid of each entry that customList parses from relatedmovies.txt in the
        /// question image's folder; the list is empty when the question path is empty, the question
        /// file is missing or the text file does not exist.
        /// </summary>
        public List<string> getRelatedMovies()
        {
            List<string> movies = new List<string>();
            if (!String.IsNullOrEmpty(this.questionPath))
            {
                if (File.Exists(this.questionPath))
                {
                    string folderloc = Path.GetDirectoryName(this.questionPath);
                    folderloc = Path.Combine(folderloc, "relatedmovies.txt");
                    if (!String.IsNullOrEmpty(folderloc))
                    {
                        if (File.Exists(folderloc))
                        {
                            customList cl = new customList(folderloc);

                            List<posterListObject> poll = cl.getCustomList();
                            foreach (posterListObject po in poll)
                            {
                                movies.Add(po.posterid);
                            }
                        }
                    }
                }
            }

            return movies;
        }

        /// <summary>
        /// Same folder lookup as getRelatedMovies, but for relatedmovies.xml, which is read through
        /// customListXML.
        /// </summary>
        public List<posterListObject> getRelatedMoviesXML()
        {
            List<posterListObject> movies = new List<posterListObject>();
            if (!String.IsNullOrEmpty(this.questionPath))
            {
                if (File.Exists(this.questionPath))
                {
                    string folderloc = Path.GetDirectoryName(this.questionPath);
                    folderloc = Path.Combine(folderloc, "relatedmovies.xml");
                    if (!String.IsNullOrEmpty(folderloc))
                    {
                        if (File.Exists(folderloc))
                        {
                            customListXML cl = new customListXML(folderloc, true);
                            cl.getCustomList();
                        }
                    }
                }
            }
           return movies;
        }
        #endregion

        #region new poster display object

        /// <summary>
        /// Builds one Specials object whose four lists are index-aligned: entry n of posterList,
        /// fanartList, posterPathList and fanartPathList all describe the same image, in question,
        /// clue, answer order.
        /// </summary>
        public PosterDisplayObject getTriviaObject()
        {
            PosterDisplayObject pdo = new PosterDisplayObject();
            // The lists are created up front, so callers get empty lists rather than null when no
            // image loads or an exception is caught.
            pdo.posterList = new List<BitmapImage>();
            pdo.fanartList = new List<BitmapImage>();
            pdo.fanartPathList = new List<string>();
            pdo.posterPathList = new List<string>();
            pdo.header = PosterDisplayHeader.Specials;
            pdo.type = PosterDisplayMediaType.Special;
            try
            {
                string datedir;
                if (!String.IsNullOrEmpty(questionPath))
                    if (File.Exists(questionPath))
                    {
                        this.question = new Bitmap(questionPath);
                        // Substring assumes the path starts with triviaCacheLocation plus one
                        // separator; for example, with a location of C:\cache\trivia, the file
                        // C:\cache\trivia\set1\x_q.jpg becomes set1\x_q.jpg, then
                        // trivia/set1/x_q.jpg. A shorter path throws and lands in the outer catch.
                        datedir = this.questionPath.Substring(locations.triviaCacheLocation.Length + 1);
                        pdo.posterPathList.Add("trivia/" + datedir.Replace("\\", "/"));
                        pdo.fanartPathList.Add("trivia/" + datedir.Replace("\\", "/"));
                        // Each image is scaled twice, once to poster size and once to fanart size,
                        // so both image lists grow in step with the path lists.
                        pdo.posterList.Add(ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(question, PosterController.posterWidth, PosterController.posterHeight, null, "center")));
                        pdo.fanartList.Add(ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(question, PosterController.fanartWidth, PosterController.fanartHeight, null, "center")));

                    }
                // Clues are appended in cluePath order between the question and the answer; empty
                // or missing paths are skipped.
                foreach (string clue in cluePath)
                {
                    if (!String.IsNullOrEmpty(clue))
                        if (File.Exists(clue))
                        {
                            this.clue = new Bitmap(clue);
                            datedir = clue.Substring(locations.triviaCacheLocation.Length + 1);
                            pdo.posterPathList.Add("trivia/" + datedir.Replace("\\", "/"));
                            pdo.fanartPathList.Add("trivia/" + datedir.Replace("\\", "/"));
                            pdo.posterList.Add(ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(this.clue, PosterController.posterWidth, PosterController.posterHeight, null, "center")));
                            pdo.fanartList.Add(ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(this.clue, PosterController.fanartWidth, PosterController.fanartHeight, null, "center")));

                        }
                }

                if (!String.IsNullOrEmpty(answerPath))
                    if (File.Exists(answerPath))
                    {
                        this.answer = new Bitmap(answerPath);
                        datedir = (answerPath).Substring(locations.triviaCacheLocation.Length + 1);
                        pdo.posterPathList.Add("trivia/" + datedir.Replace("\\", "/"));
                        pdo.fanartPathList.Add("trivia/" + datedir.Replace("\\", "/"));
                        pdo.posterList.Add(ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(this.answer, PosterController.posterWidth, PosterController.posterHeight, null, "center")));
                        pdo.fanartList.Add(ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(this.answer, PosterController.fanartWidth, PosterController.fanartHeight, null, "center")));

                    }
                    // Runs whether or not an answer was found; freezing makes each BitmapImage
                    // read-only so WPF lets other threads use it, and a failed freeze is ignored
                    // so the object is still returned.
                    try
                    {
                        foreach (BitmapImage bi in pdo.fanartList)
                                bi.Freeze();

                        foreach (BitmapImage bi in pdo.posterList)
                            bi.Freeze();
                    }
                    catch
                    {
                    }
   

            }
            catch (Exception ex)
            {
                // Any load or path error is logged, and the partly filled object is returned
                // instead of an exception.
                PosterController.LogWriter.WriteLine("Error getting trivia object:" + ex.Message);
            }
            return pdo;
        }
        /// <summary>
        /// Loads questionPath without checking that it exists, so a missing or unreadable file
        /// makes the Bitmap constructor throw to the caller; on success it returns the question at
        /// both sizes, frozen.
        /// </summary>
        public PosterDisplayObject getQuestion()
        {
            PosterDisplayObject pdo = new PosterDisplayObject();
            this.question = new Bitmap(questionPath);
            pdo.header = PosterDisplayHeader.Specials;
            pdo.poster = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(this.question, PosterController.posterWidth, PosterController.posterHeight, null, "center"));
            pdo.fanartImage = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(this.question, PosterController.fanartWidth, PosterController.fanartHeight, null, "center"));
            pdo.fanartImage.Freeze();
            pdo.poster.Freeze();
            return pdo;
        }

        /// <summary>
        /// Returns null when answerPath does not exist on disk, so callers must check for null;
        /// otherwise it returns the answer image at both sizes, frozen, under the Specials header.
        /// </summary>
        public PosterDisplayObject getAnswer()
        {
            PosterDisplayObject pdo=null;
            if (File.Exists(answerPath))
            {
                pdo = new PosterDisplayObject();
                if (File.Exists(answerPath))
                {
                    this.answer = new Bitmap(answerPath);
                    pdo.poster = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(this.answer, PosterController.posterWidth, PosterController.posterHeight, null, "center"));
                    pdo.fanartImage = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(this.answer, PosterController.fanartWidth, PosterController.fanartHeight, null, "center"));
                }
                else
                {
                    question = new Bitmap(questionPath);
                    pdo.poster = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(this.question, PosterController.posterWidth, PosterController.posterHeight, null, "center"));
                    pdo.fanartImage = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(this.question, PosterController.fanartWidth, PosterController.fanartHeight, null, "center"));
                }
                pdo.fanartImage.Freeze();
                pdo.poster.Freeze();
                pdo.header = PosterDisplayHeader.Specials;
            }
            return pdo;
        }

        /// <summary>
        /// Builds one frozen object per clue file that exists, keeping cluePath order; missing
        /// clues are skipped, so the result can be shorter than cluePath or empty.
        /// </summary>
        public List<PosterDisplayObject> getClueList()
        {
            List<PosterDisplayObject> pdolist = new List<PosterDisplayObject>();
            PosterDisplayObject pdo;
            foreach (string clue in cluePath)
            {
                pdo = null;
                if (File.Exists(clue))
                {
                    pdo = new PosterDisplayObject();
                    if (File.Exists(clue))
                    {
                        this.answer = new Bitmap(clue);
                        pdo.poster = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(this.answer, PosterController.posterWidth, PosterController.posterHeight, null, "center"));
                        pdo.fanartImage = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(this.answer, PosterController.fanartWidth, PosterController.fanartHeight, null, "center"));
                    }
                    else
                    {
                        question = new Bitmap(questionPath);
                        pdo.poster = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(this.question, PosterController.posterWidth, PosterController.posterHeight, null, "center"));
                        pdo.fanartImage = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(this.question, PosterController.fanartWidth, PosterController.fanartHeight, null, "center"));
                    }
                    pdo.fanartImage.Freeze();
                    pdo.poster.Freeze();
                    pdo.header = PosterDisplayHeader.Specials;
                    pdolist.Add(pdo);
                }
            }
            return pdolist;
        }
        #endregion



    }


}
