/*
 * Fetches artwork metadata for a show or movie from the fanart.tv web service and turns the JSON
 * reply into TVData or MovieData. Each public method builds a URL from the id and the stored key,
 * reads the reply synchronously with WebClient, and parses it with Newtonsoft JObject. It then
 * walks one JSON array per artwork kind, copying each element through getFanartbase and keeping
 * the elements whose language passes a filter. Most exceptions are caught and swallowed, and the
 * method returns whatever it had filled by then. An empty or partial result can therefore come
 * from a network, parse or data failure without any error reaching the caller.
 */
using fanartTV;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net;

namespace fanartTV
{
    public class Client
    {
        /// <summary>
        /// Set once by the constructor and shared by every call. The v3 URLs put it in the query
        /// string, while getMovieData_old puts it in the path.
        /// </summary>
        string apiKey;
       public Client(string apiKey)
        {
            this.apiKey = apiKey;
        }
        /// <summary>
        /// Keeps at most one image each for backgrounds, HD logos, clear logos and banners. Any
        /// exception outside the showbackground section is caught silently at the end, leaving
        /// later kinds unfilled and giving no message.
        /// </summary>
        public TVData getTVData(string imdbid, string type, string sort)
        {
            TVData theTV = new TVData();
            try
            {
                  // The id is concatenated into the path as given, with no encoding.
                  string url="http://webservice.fanart.tv/v3/tv/" + imdbid + "?api_key=" + this.apiKey;
                  
                  WebClient requestObj = new WebClient();
                System.IO.Stream stream = requestObj.OpenRead(url);
                System.IO.StreamReader sr = new System.IO.StreamReader(stream);
                // ReadToEnd takes the whole body, so a reply spread over several lines still
                // parses.
                string json = sr.ReadToEnd();

                JObject o = JObject.Parse(json);
                stream.Close();
                // The show fields sit on the root object itself, so the root is used directly as
                // the data token.
                JToken tvData = o;
                // Reading a missing key yields a null token, and casting it gives null, which
                // replaces the "" set by the constructor.
                theTV.name = (string)tvData["name"];
                theTV.thetvdb_id = (string)tvData["thetvdb_id"];
                

                // This section has its own handler, so a failure here is logged and parsing still
                // goes on to the logo and banner kinds.
                try
                {
                    JArray backGrounds = (JArray)tvData["showbackground"];
                    if (backGrounds != null && backGrounds.Count > 0)
                    {
                        bool haveEng = false;
                        // The loop ends at the first accepted element. For example, with langs de,
                        // 00, en it keeps only index 1.
                        for (var i = 0; !haveEng && i < backGrounds.Count; i++)
                        {
                            ShowBackground sb = new ShowBackground();
                            getFanartbase(backGrounds[i], sb);
                            // Both "en" and "00" are accepted here, while the other TV kinds take
                            // only "en". A null lang throws on ToLower; the handler below catches
                            // it, which ends this section.
                            if (sb.lang.ToLower()=="en" || sb.lang.ToLower()=="00")
                            {
                                theTV.ShowBackground.Add(sb);
                                haveEng = true;
                            }
                        }
                    }
                }
                catch (Exception ex){
                    System.Console.WriteLine("Error in showbackground: "+ex.Message);
                }

                // Casting a missing key gives a null JArray, which the null check covers. A value
                // that is not an array throws InvalidCastException, and the outer catch then
                // abandons all remaining kinds.
                JArray hdTvLogos = (JArray)tvData["hdtvlogo"];
                if (hdTvLogos != null && hdTvLogos.Count > 0)
                {
                    bool haveEng = false;
                    for (var i = 0; !haveEng && i < hdTvLogos.Count; i++)
                    {
                        HDTVLogo hdl = new HDTVLogo();
                        getFanartbase(hdTvLogos[i], hdl);
                        // A null lang throws here. Because this section has no handler of its own,
                        // the outer catch skips this kind and every later one.
                        if (hdl.lang.ToLower() == "en")
                        {
                            theTV.hdtvlogo.Add(hdl);
                            haveEng = true;
                        }
                    }
                }
                
                JArray clearLogos = (JArray)tvData["clearlogo"];
                if (clearLogos != null && clearLogos.Count > 0)
                {
                    bool haveEng = false;
                    for (var i = 0; !haveEng && i < clearLogos.Count; i++)
                    {
                        ClearLogo cl = new ClearLogo();
                        getFanartbase(clearLogos[i], cl);
                        if (cl.lang.ToLower() == "en")
                        {
                            theTV.clearLogo.Add(cl);
                            haveEng = true;
                        }
                    }
                }
                
                JArray tvbanners = (JArray)tvData["tvbanner"];
                if (tvbanners != null && tvbanners.Count > 0)
                {
                    bool haveEng = false;
                    for (var i = 0; !haveEng && i < tvbanners.Count; i++)
                    {
                        TVBanner tvb = new TVBanner();
                        getFanartbase(tvbanners[i], tvb);
                        if (tvb.lang.ToLower() == "en")
                        {
                            theTV.TVBanner.Add(tvb);
                            haveEng = true;
                        }
                    }

                }
            }
            catch { }
            return theTV;
        }
        /// <summary>
        /// Uses the older endpoint, which takes the key, id, type and sort as path segments. For
        /// each of eight kinds it keeps the first image whose lang is "en". MoviePoster is never
        /// filled here.
        /// </summary>
        public MovieData getMovieData_old(string imdbid, string type, string sort)
        {
            MovieData ret=new MovieData();
            try
            {
                string url="http://api.fanart.tv/webservice/movie/"+apiKey+"/"+imdbid+"/json/"+type+"/"+sort+"/2/";
                
                
                WebClient requestObj = new WebClient();
                System.IO.Stream stream = requestObj.OpenRead(url);
                System.IO.StreamReader sr = new System.IO.StreamReader(stream);
                // Only the first line of the body is parsed, so the reply must arrive on one line.
                // If it does not, the parse fails and the outer catch returns an empty MovieData.
                JObject o = JObject.Parse(sr.ReadLine());
                stream.Close();
                var props = o.Properties();
                // The name of the reply's first property becomes the title. o.First.First is the
                // value of that same first property, and it is read as the movie object.
                var titles = props.Select(p => p.Name).ToList();
                if (titles != null && titles.Count > 0)
                {
                    ret.title = titles[0];
                }
                JToken MovieData = o.First.First;
                ret.imdb_id = (string)MovieData["imdb_id"];
                ret.tmdb_id = (string)MovieData["tmdb_id"];
                JArray disks = (JArray)MovieData["moviedisc"];
                if (disks != null && disks.Count > 0)
                {
                    bool haveEng=false;
                    for (var i = 0; !haveEng && i<disks.Count; i++)
                    {
                        // The disc elements are checked for "en" before a record is built, and
                        // their fields are copied inline so that disc and disc_type are included.
                        // A null lang throws here, and the outer catch ends the method.
                        if (((string)disks[i]["lang"]).ToLower()=="en")
                        {
                            MovieDisc md=new MovieDisc();
                            md.disc=(string)disks[i]["disc"];
                            md.id=(string)disks[i]["id"];
                            md.lang=(string)disks[i]["lang"];
                            md.likes=(string)disks[i]["likes"];
                            md.url=(string)disks[i]["url"];
                            // This preview URL trims trailing slashes and then appends
                            // "/preview/". For example, "a/b.png/" becomes "a/b.png/preview/".
                            // getFanartbase instead replaces "/fanart/" within the URL.
                            md.previewUrl = ((string)disks[i]["url"]).TrimEnd(new char[] { '/' }) + "/preview/";
                            md.disc_type = (string)disks[i]["disc_type"];
                            ret.movieDiscs.Add(md);
                            haveEng = true;
                        }
                    }
                }
                // movieart is wrapped on its own, so a failure here is logged and the later kinds
                // are still read.
                try
                {
                    JArray movieArt = (JArray)MovieData["movieart"];
                    if (movieArt != null && movieArt.Count > 0)
                    {
                        bool haveEng = false;
                        for (var i = 0; !haveEng && i < movieArt.Count; i++)
                        {
                            MovieArt a = new MovieArt();
                            getFanartbase(movieArt[i], a);
                            if (a.lang.ToLower() == "en")
                            {
                                ret.MovieArt.Add(a);
                                haveEng = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("Error in movieart: " + ex.Message);
                }
                JArray movielogo = (JArray)MovieData["movielogo"];
                if (movielogo != null && movielogo.Count > 0)
                {
                    bool haveEng = false;
                    for (var i = 0; !haveEng && i < movielogo.Count; i++)
                    {
                        MovieLogo md = new MovieLogo();
                        getFanartbase(movielogo[i],md);
                        if (md.lang.ToLower() == "en")
                        {
                            ret.movieLogos.Add(md);
                            haveEng = true;
                        }
                    }
                }
                JArray hdmovielogo = (JArray)MovieData["hdmovielogo"];
                if (hdmovielogo != null && hdmovielogo.Count > 0)
                {
                    bool haveEng = false;
                    for (var i = 0; !haveEng && i < hdmovielogo.Count; i++)
                    {
                        HDMovieLogo hdl = new HDMovieLogo();
                        getFanartbase(hdmovielogo[i], hdl);
                        if (hdl.lang.ToLower() == "en")
                        {
                            ret.HDMovieLogos.Add(hdl);
                            haveEng = true;
                        }
                    }
                }
                JArray hdmovieclearart = (JArray)MovieData["hdmovieclearart"];
                if (hdmovieclearart != null && hdmovieclearart.Count > 0)
                {
                    bool haveEng = false;
                    for (var i = 0; !haveEng && i < hdmovieclearart.Count; i++)
                    {
                        HDMovieClearArt hdmca = new HDMovieClearArt();
                        getFanartbase(hdmovieclearart[i], hdmca);
                        if (hdmca.lang.ToLower() == "en")
                        {
                            ret.HDMovieClearArt.Add(hdmca);
                            haveEng = true;
                        }
                    }
                }
                JArray moviebackground = (JArray)MovieData["moviebackground"];
                if (moviebackground != null && moviebackground.Count > 0)
                {
                    bool haveEng = false;
                    for (var i = 0; !haveEng && i < moviebackground.Count; i++)
                    {
                        MovieBackground mb = new MovieBackground();
                        getFanartbase(moviebackground[i], mb);
                        if (mb.lang.ToLower() == "en")
                        {
                            ret.MovieBackground.Add(mb);
                            haveEng = true;
                        }
                    }
                }
                JArray moviethumb = (JArray)MovieData["moviethumb"];
                if (moviethumb != null && moviethumb.Count > 0)
                {
                    bool haveEng = false;
                    for (var i = 0; !haveEng && i < moviethumb.Count; i++)
                    {
                        MovieThumb mt = new MovieThumb();
                        getFanartbase(moviethumb[i], mt);
                        if (mt.lang.ToLower() == "en")
                        {
                            ret.MovieThumb.Add(mt);
                            haveEng = true;
                        }
                    }
                }
                JArray moviebanner = (JArray)MovieData["moviebanner"];
                if (moviebanner != null && moviebanner.Count > 0)
                {
                    bool haveEng = false;
                    for (var i = 0; !haveEng && i < moviebanner.Count; i++)
                    {
                        MovieBanner mb = new MovieBanner();
                        getFanartbase(moviebanner[i], mb);
                        if (mb.lang.ToLower() == "en")
                        {
                            ret.MovieBanner.Add(mb);
                            haveEng = true;
                        }
                    }

                }
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        /// Reads the v3 movie reply. language chooses which lang to keep, and an empty language
        /// keeps every image. getall makes most sections go on past their first match and add every
        /// matching image. A failure that escapes the per-item handlers is logged to the console,
        /// and the partly filled result is returned.
        /// </summary>
        public MovieData getMovieData(string imdbid, string type, string sort, string language="en", bool getall=false)
        {
            MovieData ret = new MovieData();
            try
            {
                // The key goes in the query string and the title id in the path, as in the TV
                // method.
                string url = "https://webservice.fanart.tv/v3/movies/" + imdbid + "?api_key=" + apiKey;


                WebClient requestObj = new WebClient();
                System.IO.Stream stream = requestObj.OpenRead(url);
                System.IO.StreamReader sr = new System.IO.StreamReader(stream);
                // The requested language is lowered once here. If language is null, ToLower throws
                // and the outer catch returns an empty MovieData.
                string lang=language.ToLower();
                string json = sr.ReadToEnd();
                JObject o = JObject.Parse(json);
                stream.Close();
                var props = o.Properties();
                var titles = props.Select(p => p.Name).ToList();
                // The title is first set to the root's first property name, then overwritten by
                // "name" below. If "name" is missing, title ends up null.
                if (titles != null && titles.Count > 0)
                {
                    ret.title = titles[0];
                }
                JToken MovieData = o;
                // Casting a missing key gives null rather than throwing. This catch handles a
                // value that cannot convert to a string, keeping whatever fields were already set.
                try
                {
                    ret.title = (string)MovieData["name"];
                    ret.imdb_id = (string)MovieData["imdb_id"];
                    ret.tmdb_id = (string)MovieData["tmdb_id"];
                }
                catch
                {

                }
                JArray disks = (JArray)MovieData["moviedisc"];
                if (disks != null && disks.Count > 0)
                {
                    bool haveEng = false;
                    // Without getall the loop stops after the first match. With getall it goes
                    // through every element. For example, with langs de, en, en and language "en",
                    // it adds index 1 alone, or indexes 1 and 2 when getall is true.
                    for (var i = 0; (!haveEng || getall) && i < disks.Count; i++)
                    {
                        var lang1 = ((string)disks[i]["lang"]).ToLower();
                        // An element with an empty lang always matches, and so does every element
                        // when the requested language is empty. This section has no per-item
                        // handler, so a null lang throws at the line above and the outer catch
                        // ends the method.
                        if (string.IsNullOrEmpty(lang1) || string.IsNullOrEmpty(lang)||lang1==lang)
                        {
                            MovieDisc md = new MovieDisc();
                            md.disc = (string)disks[i]["disc"];
                            md.id = (string)disks[i]["id"];
                            md.lang = (string)disks[i]["lang"];
                            md.likes = (string)disks[i]["likes"];
                            md.url = (string)disks[i]["url"];
                            // Trailing slashes are trimmed and a "/fanart/" segment becomes
                            // "/preview/", the same derivation getFanartbase uses for the other
                            // kinds.
                            md.previewUrl = ((string)disks[i]["url"]).TrimEnd(new char[] { '/' }).Replace("/fanart/","/preview/");
                            md.disc_type = (string)disks[i]["disc_type"];
                            ret.movieDiscs.Add(md);
                            haveEng = true;
                        }
                    }
                }
                // movieart has both a section handler and a per-item handler. A bad element is
                // skipped and the loop continues with the next one.
                try
                {
                    JArray movieArt = (JArray)MovieData["movieart"];
                    if (movieArt != null && movieArt.Count > 0)
                    {
                        bool haveEng = false;
                        for (var i = 0; (!haveEng || getall) && i < movieArt.Count; i++)
                        {
                            try
                            {
                                MovieArt a = new MovieArt();
                                getFanartbase(movieArt[i], a);
                                // Here the element's lang is not lowered, so an upper-case code
                                // matches only when the requested language is empty. A null lang
                                // counts as empty and always matches.
                                var lang1 = a.lang;
                                if (string.IsNullOrEmpty(lang1) || string.IsNullOrEmpty(lang) || lang1 == lang)
                                {
                                    ret.MovieArt.Add(a);
                                    haveEng = true;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("Error in movieart: " + ex.Message);
                }
                JArray movielogo = (JArray)MovieData["movielogo"];
                if (movielogo != null && movielogo.Count > 0)
                {
                    bool haveEng = false;
                    // getall is not part of this loop condition, so at most one logo is kept even
                    // when getall is true.
                    for (var i = 0; !haveEng && i < movielogo.Count; i++)
                    {
                        try
                        {
                            MovieLogo md = new MovieLogo();
                            getFanartbase(movielogo[i], md);
                            // A null lang throws on ToLower. The per-item catch skips that element
                            // and the loop moves on.
                            var lang1 = md.lang.ToLower();
                             if (string.IsNullOrEmpty(lang1) || string.IsNullOrEmpty(lang) || lang1 == lang)
                             {
                                ret.movieLogos.Add(md);
                                haveEng = true;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                JArray hdmovielogo = (JArray)MovieData["hdmovielogo"];
                if (hdmovielogo != null && hdmovielogo.Count > 0)
                {
                    bool haveEng = false;
                    for (var i = 0; (!haveEng||getall) && i < hdmovielogo.Count; i++)
                    {
                        try
                        {
                            HDMovieLogo hdl = new HDMovieLogo();
                            getFanartbase(hdmovielogo[i], hdl);
                            var lang1 = hdl.lang.ToLower();
                            if (string.IsNullOrEmpty(lang1) || string.IsNullOrEmpty(lang) || lang1 == lang)
                             {
                                ret.HDMovieLogos.Add(hdl);
                                haveEng = true;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                JArray hdmovieclearart = (JArray)MovieData["hdmovieclearart"];
                if (hdmovieclearart != null && hdmovieclearart.Count > 0)
                {
                    bool haveEng = false;
                    for (var i = 0; (!haveEng || getall) && i < hdmovieclearart.Count; i++)
                    {
                        try
                        {
                            HDMovieClearArt hdmca = new HDMovieClearArt();
                            getFanartbase(hdmovieclearart[i], hdmca);
                            var lang1 = hdmca.lang.ToLower();
                            if (string.IsNullOrEmpty(lang1) || string.IsNullOrEmpty(lang) || lang1 == lang)
                             {
                                ret.HDMovieClearArt.Add(hdmca);
                                haveEng = true;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                JArray moviebackground = (JArray)MovieData["moviebackground"];
                if (moviebackground != null && moviebackground.Count > 0)
                {
                    bool haveEng = false;
                    for (var i = 0; (!haveEng || getall) && i < moviebackground.Count; i++)
                    {
                        try
                        {
                            MovieBackground mb = new MovieBackground();
                            getFanartbase(moviebackground[i], mb);
                            var lang1 = mb.lang.ToLower();
                            if (string.IsNullOrEmpty(lang1) || string.IsNullOrEmpty(lang) || lang1 == lang)
                             {
                                ret.MovieBackground.Add(mb);
                                haveEng = true;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                JArray moviethumb = (JArray)MovieData["moviethumb"];
                if (moviethumb != null && moviethumb.Count > 0)
                {
                    bool haveEng = false;
                    for (var i = 0; (!haveEng || getall) && i < moviethumb.Count; i++)
                    {
                        try
                        {
                            MovieThumb mt = new MovieThumb();
                            getFanartbase(moviethumb[i], mt);
                            var lang1 = mt.lang.ToLower();
                            if (string.IsNullOrEmpty(lang1) || string.IsNullOrEmpty(lang) || lang1 == lang)
                             {
                                ret.MovieThumb.Add(mt);
                                haveEng = true;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                JArray moviebanner = (JArray)MovieData["moviebanner"];
                if (moviebanner != null && moviebanner.Count > 0)
                {
                    bool haveEng = false;
                    for (var i = 0; (!haveEng || getall) && i < moviebanner.Count; i++)
                    {
                        try
                        {
                            MovieBanner mb = new MovieBanner();
                            getFanartbase(moviebanner[i], mb);
                            var lang1 = mb.lang.ToLower();
                            if (string.IsNullOrEmpty(lang1) || string.IsNullOrEmpty(lang) || lang1 == lang)
                             {
                                ret.MovieBanner.Add(mb);
                                haveEng = true;
                            }
                        }
                        catch
                        {
                        }
                    }

                }
                // Posters are read only by this method.
                JArray movieposter = (JArray)MovieData["movieposter"];
                if (movieposter != null && movieposter.Count > 0)
                {
                    bool haveEng = false;
                    for (var i = 0; (!haveEng || getall) && i < movieposter.Count; i++)
                    {
                        try
                        {
                            MoviePoster mp = new MoviePoster();
                            getFanartbase(movieposter[i], mp);
                            var lang1 = mp.lang.ToLower();
                             if (string.IsNullOrEmpty(lang1) || string.IsNullOrEmpty(lang) || lang1 == lang)
                             {
                                ret.MoviePoster.Add(mp);
                                haveEng = true;
                            }
                        }
                        catch
                        {
                        }
                    }

                }
            }
            catch(Exception ex)
            {
                System.Console.WriteLine("Error getting movie data. " + ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Copies id, lang, likes and url from one JSON element into f, in that order, then derives
        /// previewUrl. Any exception is swallowed, leaving the fields that were not yet reached
        /// unset. Callers then read f.lang, so a record with null lang can still be returned from
        /// here.
        /// </summary>
        private void getFanartbase(JToken jFanBase, fanartBase f)
        {
            try
            {
                 f.id = (string)jFanBase["id"];
                 f.lang = (string)jFanBase["lang"];
                 f.likes = (string)jFanBase["likes"];
                 f.url = (string)jFanBase["url"];
                 // If url is missing, the cast gives null and TrimEnd throws, so previewUrl stays
                 // null while the other four fields are kept. For example, a URL containing
                 // "/fanart/" and ending in "/" loses the slash and gets "/preview/" in place of
                 // "/fanart/".
                 f.previewUrl = ((string)jFanBase["url"]).TrimEnd(new char[] { '/' }).Replace("/fanart/", "/preview/");
            }
            catch
            {
            }
        }
    }
}
