/*
 * Serves the poster web server's JSON requests. It reads display-group, display and poster
 * settings from the nfo cache, and it writes updates posted as JSON back to that cache. Read
 * handlers take their arguments from a query shaped like ?name(arg1,arg2,...), which one regex
 * pattern parses. Update handlers read the request body, copy its fields onto the cached config or
 * poster object and save it through nfo_tools. Poster updates also pull media files into the
 * movie's cache folder through saveUpdatedMedia, which first clears matching files with
 * deleteMedia. Every handler ends the same way: it writes a UTF-8 JSON body with no-cache headers
 * and a closed connection, then returns SendResponse.
 */
using HttpServer;
using HttpServer.Headers;
using HttpServer.Modules;
using MoviePosterCommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PosterUtilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace MoviePoster
{
    internal partial class processModule : IModule
    {
        /// <summary>
        /// Returns one display group as a JSON object when a single numeric id was given and
        /// exactly one group matches. Otherwise it returns a JSON array of whatever nfo_tools gives
        /// back for the id, which is -1 when no id was sent.
        /// </summary>
        private ProcessingResult handledisplaygroupsJSON(RequestContext context)
        {

			// Stays -1 when there is no query, the query does not match the pattern, or more than
			// one argument is passed.
			int displaygroupid = -1;

			if (context.Request.Uri.OriginalString.Contains("?"))
			{
				// Group 1 is the name before the parentheses and group 2 the text inside them. For
				// example, '?f(3)' gives 'f' and '3'.
				Regex r = new Regex(@"\?(.+)\((.+)\)");
				Match m = r.Match(context.Request.Uri.OriginalString);
				if (m.Groups.Count == 3)
				{
					string function = m.Groups[1].Value;
					string args = m.Groups[2].Value;
					// get all of the method args into a list
					string[] functionargs = args.Split(',');
					//if there is 1 arg, it is the display id
					if (functionargs.Length == 1)
					{
						// Convert.ToInt32 throws FormatException on non-numeric text such as
						// 'abc', and nothing in this method catches it.
						displaygroupid = Convert.ToInt32(functionargs[0]);
					}
				}
			}

			List<displayGroupConfig> displaygroups = nfo_tools.getDisplayGroupConfig(displaygroupid);

			string json = "";
			// With id 5 and one matching group the reply is a bare object. Without an id the reply
			// is always an array, even when it holds a single group.
			if (displaygroupid != -1 && displaygroups.Count == 1)
			{
				displayGroupConfig singleGroup = displaygroups[0];
				json = JsonConvert.SerializeObject(singleGroup);
			}
			else
			{
				json = JsonConvert.SerializeObject(displaygroups.ToArray());
			}

            HttpServer.ProcessingResult result = ProcessingResult.Continue;
            context.Response.Status = System.Net.HttpStatusCode.OK;
            context.Response.Reason = "";
            // The connection is closed after each reply, so every JSON request uses its own
            // connection.
            context.Response.Connection.Type = HttpServer.Headers.ConnectionType.Close;

            byte[] buffer = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = new HttpServer.Headers.ContentTypeHeader("application/json");
            // Cache-Control no-cache together with an Expires value in the past keeps clients and
            // proxies from reusing an old reply.
            StringHeader cacheHeader = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cacheHeader);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(buffer, 0, buffer.Length);
            result = ProcessingResult.SendResponse;
            return result;
        }

		/// <summary>
		/// Reads a posted JSON object holding displaygroupid and friendlyname. It loads the first
		/// cached group for that id, sets both fields on it and saves it with
		/// updateDisplayGroupConfig. An id with no cached group saves nothing.
		/// </summary>
		private ProcessingResult handleUpdateDisplayGroupDetailsJSON(RequestContext context)
		{
			if (context.HttpContext.Stream.CanRead)
			{
				// The cast requires the server to have buffered the body as a MemoryStream; any
				// other stream type throws here, before the try block.
				MemoryStream oMemoryStream = (MemoryStream)context.HttpContext.Request.Body;
				StreamReader myreader = new StreamReader(oMemoryStream);
				try
				{
					string postdataJSON = myreader.ReadToEnd();
					myreader.Close();
					Console.WriteLine("recieved json: " + postdataJSON);
					JObject item_list_query_dict = JObject.Parse(postdataJSON);
					// Values are read as strings and then converted, so both "7" and 7 work. A
					// missing key gives null, which Convert.ToInt32 turns into 0.
					int displaygroupId = Convert.ToInt32((string)item_list_query_dict["displaygroupid"]);
					string friendlyName = (string)item_list_query_dict["friendlyname"];

					displayGroupConfig dgc = new displayGroupConfig();
					List<displayGroupConfig> configsFromNfo = nfo_tools.getDisplayGroupConfig(displaygroupId);
					if (configsFromNfo.Count > 0)
					{
						dgc = configsFromNfo[0];

						dgc.friendlyname = (string)item_list_query_dict["friendlyname"];
						dgc.displaygroupid = Convert.ToInt32((string)item_list_query_dict["displaygroupid"]);
						Console.WriteLine("displaygroup config created from Json Update data.");
						nfo_tools.updateDisplayGroupConfig(dgc);
					}

				}
				catch (Exception ex)
				{
					Console.WriteLine("Error parsing update displaygroup json: " + ex.Message);
				}
			}
			// The reply is "Success" in every case, including a parse error or an unknown id;
			// errors are written only to the console.
			string response = "Success";
			string json = JsonConvert.SerializeObject(response);

			HttpServer.ProcessingResult result = ProcessingResult.Continue;
			context.Response.Status = System.Net.HttpStatusCode.OK;
			context.Response.Reason = "";
			context.Response.Connection.Type = HttpServer.Headers.ConnectionType.Close;

			byte[] buffer = Encoding.UTF8.GetBytes(json);
			context.Response.ContentType = new HttpServer.Headers.ContentTypeHeader("application/json");
			StringHeader cacheHeader = new StringHeader("Cache-Control", "no-cache,public");
			context.Response.Add(cacheHeader);
			context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
			context.Response.Body.Write(buffer, 0, buffer.Length);
			result = ProcessingResult.SendResponse;
			return result;
		}

		/// <summary>
		/// Follows the same flow as the group update, but for one display. Each listed field is
		/// copied from the posted JSON onto the first cached displayConfig for displayid, which is
		/// then saved with updateDisplayConfig. Unlike the group update, any exception turns the
		/// reply into "Error: " followed by the message.
		/// </summary>
		private ProcessingResult handleUpdateDisplayDetailsJSON(RequestContext context)
		{
			string response = "Success";
			if (context.HttpContext.Stream.CanRead)
			{
				MemoryStream oMemoryStream = (MemoryStream)context.HttpContext.Request.Body;
				StreamReader myreader = new StreamReader(oMemoryStream);
				try
				{
					string postdataJSON = myreader.ReadToEnd();
					myreader.Close();
					Console.WriteLine("recieved json: " + postdataJSON);
					JObject item_list_query_dict = JObject.Parse(postdataJSON);
					int displayid = Convert.ToInt32((string)item_list_query_dict["displayid"]);
					string friendlyName = (string)item_list_query_dict["friendlyname"];

					displayConfig dc = default(displayConfig);
					List<displayConfig> configsFromNfo = nfo_tools.getDisplayConfig(displayid);
					if (configsFromNfo.Count > 0)
					{
						dc = configsFromNfo[0];

						dc.friendlyname = (string)item_list_query_dict["friendlyname"];
						dc.displaygroupid = (string)item_list_query_dict["displaygroupid"];
						// layout and displayfunction arrive as the enum's integer value, so "2"
						// becomes (displayLayout)2. The cast does not check that the number names
						// a defined member.
						dc.layout = (displayLayout)Convert.ToInt32((string)item_list_query_dict["layout"]);
						dc.function = (displayFunction)Convert.ToInt32((string)item_list_query_dict["displayfunction"]);
						dc.rotation = Convert.ToInt32((string)item_list_query_dict["rotation"]);
						// Convert.ToBoolean accepts "true" or "false" in any letter case and
						// treats a missing key as false. Other text, such as "1", throws, which
						// ends the request with an error reply and saves nothing.
						dc.showshowtimes = Convert.ToBoolean((string)item_list_query_dict["showshowtimes"]);
						dc.startmaximized = Convert.ToBoolean((string)item_list_query_dict["startmaximized"]);
						dc.showtrailers = Convert.ToBoolean((string)item_list_query_dict["showtrailers"]);
						dc.showtrivia = Convert.ToBoolean((string)item_list_query_dict["showtrivia"]);
						dc.showmotionposters = Convert.ToBoolean((string)item_list_query_dict["showmotionposters"]);

						Console.WriteLine("display config created from Json Update data.");
						nfo_tools.updateDisplayConfig(dc);
					}
					
				}
				catch (Exception ex)
				{
					Console.WriteLine("Error parsing update display json: " + ex.Message);
					response = "Error: " + ex.Message;
				}
			}
			string json = JsonConvert.SerializeObject(response);

			HttpServer.ProcessingResult result = ProcessingResult.Continue;
			context.Response.Status = System.Net.HttpStatusCode.OK;
			context.Response.Reason = "";
			context.Response.Connection.Type = HttpServer.Headers.ConnectionType.Close;

			byte[] buffer = Encoding.UTF8.GetBytes(json);
			context.Response.ContentType = new HttpServer.Headers.ContentTypeHeader("application/json");
			StringHeader cacheHeader = new StringHeader("Cache-Control", "no-cache,public");
			context.Response.Add(cacheHeader);
			context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
			context.Response.Body.Write(buffer, 0, buffer.Length);
			result = ProcessingResult.SendResponse;
			return result;
		}

		/// <summary>
		/// Creates or updates a poster's cache entry from posted JSON. It finds or creates the
		/// movie folder, starts from the cached poster object when an .nfo exists and overwrites
		/// its fields from the JSON. It then rewrites relatedmovies.xml, pulls each media reference
		/// into the folder and saves the thumbnails and the .nfo. Any uncaught exception turns the
		/// reply into "Error: " followed by the message.
		/// </summary>
		private ProcessingResult handleUpdatePosterDetailsJSON(RequestContext context)
		{
			string response = "Success";

			if (context.HttpContext.Stream.CanRead)
			{
				MemoryStream oMemoryStream = (MemoryStream)context.HttpContext.Request.Body;
				StreamReader myreader = new StreamReader(oMemoryStream);
				try
				{
					string postdataJSON = myreader.ReadToEnd();
					myreader.Close();
					Console.WriteLine("recieved json: " + postdataJSON);
					JObject item_list_query_dict = JObject.Parse(postdataJSON);
					string imdbId = (string)item_list_query_dict["imdbid"];
					string title = (string)item_list_query_dict["title"];

					// imdbId becomes part of a directory search pattern and of file names below,
					// so characters that are not valid in file names end the request with an error
					// reply.
					if (imdbId != null && imdbId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
					{
						throw new ArgumentException("Invalid imdbid: " + imdbId);
					}

					PosterDisplayObject pdo;
					string movieFolderPath = "";
					// An id of tt0000001 matches a folder named 'tt0000001-Some Title'. When
					// several folders match, the first one returned is used.
					List<string> dirlist = System.IO.Directory.GetDirectories(locations.movieCacheLocation, imdbId + "-*").ToList();

					if (dirlist.Count > 0)
					{
						movieFolderPath = dirlist[0];
					}
					else if (dirlist.Count == 0)
					{
						// A new folder is named from the id, a '-', and the title passed through
						// MakeValidFileName.
						movieFolderPath = Path.Combine(locations.movieCacheLocation, imdbId + "-" + nfo_tools.MakeValidFileName(title));
						Directory.CreateDirectory(movieFolderPath);
					}

					// Starting from the cached object keeps earlier values for fields that this
					// method sets only when they are present, such as userRating, year,
					// aspectRatio and TmdbVoteAverage.
					if (File.Exists(Path.Combine(movieFolderPath, imdbId + ".nfo")))
					{
						pdo = nfo_tools.getPosterDisplayObjectFromCache(imdbId, true, controller.statusMessages);
					}
					else
					{
						pdo = new PosterDisplayObject();
					}

					pdo.imdbid = (string)item_list_query_dict["imdbid"];
					pdo.title = (string)item_list_query_dict["title"];
					pdo.mpaaRating = (string)item_list_query_dict["mpaaRating"];
					// The badge is found from the rating, so a rating image is kept only when no
					// rating is sent (the display then looks for that file in the MPAA logos).
					pdo.mpaaRating = pdo.mpaaRating ?? (string)item_list_query_dict["mpaaimage"];
					// The in-memory poster image and poster path list are reset to empty, whatever
					// the cache held.
					pdo.poster = new BitmapImage();
					pdo.posterPathList = new List<string>();

					pdo.thumbnail = (string)item_list_query_dict["poster"];
					pdo.background = (string)item_list_query_dict["background"];
					pdo.banner = (string)item_list_query_dict["banner"];
					pdo.discImage = (string)item_list_query_dict["disc"];
					pdo.logo = (string)item_list_query_dict["logo"];
					pdo.trailerURL = (string)item_list_query_dict["trailer"];
					string userrating = (string)item_list_query_dict["userRating"];
					// Numeric fields change only when sent and non-empty; otherwise the cached or
					// default value stays. Text that cannot be converted throws and produces the
					// error reply.
					if (!string.IsNullOrEmpty(userrating))
					{
						pdo.userRating = Convert.ToDouble(userrating);
					}
					string year = (string)item_list_query_dict["year"];
					if (!string.IsNullOrEmpty(year))
					{
						pdo.year = Convert.ToInt32(year);
					}
					string aspectRatio = (string)item_list_query_dict["aspectRatio"];
					if (!string.IsNullOrEmpty(aspectRatio))
					{
						pdo.aspectRatio = Convert.ToDouble(aspectRatio);
					}
					pdo.tagline = (string)item_list_query_dict["tagline"];
					pdo.TmdbHomepage = (string)item_list_query_dict["webpage"];
					pdo.plotOutline = (string)item_list_query_dict["summary"];
					pdo.plot = (string)item_list_query_dict["plot"];

					string audioCodec = (string)item_list_query_dict["audioCodec"];
					pdo.audioCodec = audioCodec;
					pdo.resolution = (string)item_list_query_dict["resolution"];
					
					
					pdo.studio = (string)item_list_query_dict["studio"];
					pdo.motionPosterPath = (string)item_list_query_dict["motionposter"];
					string userheader = (string)item_list_query_dict["userheader"];
					// userheader must be present, because a null value makes ToLower throw and
					// ends the request with an error reply. Matching ignores letter case and
					// accepts spaced and unspaced forms, so 'Now Playing' and 'nowplaying' both
					// give NowPlayingheader. Unknown text falls back to Defaultheader.
					switch (userheader.ToLower())
					{
						case "welcome":
							pdo.userHeader = PosterDisplayHeader.Welcomeheader;
							break;
						case "coming soon":
							pdo.userHeader = PosterDisplayHeader.ComingSoonheader;
							break;
						case "comingsoon":
							pdo.userHeader = PosterDisplayHeader.ComingSoonheader;
							break;
						case "now playing":
							pdo.userHeader = PosterDisplayHeader.NowPlayingheader;
							break;
						case "nowplaying":
							pdo.userHeader = PosterDisplayHeader.NowPlayingheader;
							break;
						case "featuring":
							pdo.userHeader = PosterDisplayHeader.Featuringheader;
							break;
						case "user":
							pdo.userHeader = PosterDisplayHeader.Userheader;
							// Choosing the user header clears any stored custom header image name.
							pdo.userHeaderImage = "";
							break;
						case "none":
							pdo.userHeader = PosterDisplayHeader.Noheader;
							break;
						default:
							pdo.userHeader = PosterDisplayHeader.Defaultheader;
							break;
					}
					pdo.runtime = (string)item_list_query_dict["runtime"];
					pdo.genre = (string)item_list_query_dict["genre"];
					pdo.RTcriticRating = (string)item_list_query_dict["RTcriticRating"];
					pdo.RTaudienceRating = (string)item_list_query_dict["RTaudienceRating"];
					pdo.RTaudienceScore = (string)item_list_query_dict["RTaudienceScore"];
					pdo.RTcriticScore = (string)item_list_query_dict["RTcriticScore"];
					string TmdbVoteAverage = (string)item_list_query_dict["TmdbVoteAverage"];
					if (!string.IsNullOrEmpty(TmdbVoteAverage))
					{
						pdo.TmdbVoteAverage = Convert.ToDouble(TmdbVoteAverage);
					}

					// locked and isprotected fall back to false when they are missing or
					// unreadable, instead of failing the whole update.
					try
					{
						pdo.locked = Convert.ToBoolean((string)item_list_query_dict["locked"]);
					}
					catch
					{
						pdo.locked = false;
					}
					try
					{
						pdo.isprotected = Convert.ToBoolean((string)item_list_query_dict["isprotected"]);
					}
					catch
					{
						pdo.isprotected = false;
					}

					// cast is read as an object that maps each actor name to an image. When the
					// key is absent, iterating null throws inside the try below, and the cached
					// cast list is left as it was.
					JObject castTest = (JObject)item_list_query_dict["cast"];

					try
					{
						Dictionary<string, string> castList = new Dictionary<string, string>();
						foreach (var actorpair in castTest)
						{
							string name = actorpair.Key;
							JToken image = actorpair.Value;
							Console.WriteLine(name + " " + image.ToString());
							castList.Add(name, image.ToString());
						}
						pdo.cast = castList;
					}
					catch (Exception ex)
					{
						Console.WriteLine("Error parsing cast update data: " + ex.Message);
					}

					// related is an array of objects with title, id, webthumbnail,
					// preferreddisplayid and source. An entry that fails to convert is skipped on
					// its own, and the other entries are kept.
					JArray related = (JArray)item_list_query_dict["related"];
					try
					{
						List<posterListObject> relatedMovies = new List<posterListObject>();
						string relatedmoviesXmlpath = Path.Combine(movieFolderPath, "relatedmovies.xml");
						foreach (JToken rmovie in related)
						{
							try
							{
								string relatedTitle = (string)rmovie["title"];
								string relatedId = (string)rmovie["id"];
								string relatedWebthumbnail = (string)rmovie["webthumbnail"];
								string relatedPrefdisplayId = (string)rmovie["preferreddisplayid"];
								string relatedSource = (string)rmovie["source"];

								posterListObject rMovieObject = new posterListObject(relatedId, relatedTitle, relatedSource, relatedWebthumbnail, relatedPrefdisplayId);
								relatedMovies.Add(rMovieObject);
							}
							catch
							{ }

						}
						// When at least one related movie is read, the list is written to
						// relatedmovies.xml in the movie folder. An empty array deletes that file
						// so that old relations do not remain.
						if (relatedMovies.Count > 0)
						{
							customListXML writeList = new customListXML(relatedmoviesXmlpath, create: false);

							writeList.addRange(relatedMovies, true, false);
							writeList.save();
						}
						else
						{
							if (File.Exists(relatedmoviesXmlpath))
							{
								File.Delete(relatedmoviesXmlpath);
							}
						}


					}
					catch (Exception ex)
					{
						Console.WriteLine("Error parsing related poster update data: " + ex.Message);
					}

					Console.WriteLine("pdo created from Json Update data.");
					// Each media field may hold a web URL, a 'mediastore/' path or an existing
					// name, and only the file name of the result is kept. If a step throws, for
					// example on a null field, that field keeps the value read from the JSON.
					try
					{
						// Image fields pass an empty suffix, and deleteMedia receives a null
						// prefix, so no older image files are removed. A new download is stored
						// beside them as 'poster_<id>_<name>'.
						pdo.thumbnail = Path.GetFileName(saveUpdatedMedia(pdo.thumbnail, movieFolderPath, "poster_" + pdo.imdbid + "_", ""));
					}
					catch
					{ }

					try
					{
						pdo.background = Path.GetFileName(saveUpdatedMedia(pdo.background, movieFolderPath, "background_" + pdo.imdbid + "_", ""));
					}
					catch
					{ }

					try
					{
						pdo.banner = Path.GetFileName(saveUpdatedMedia(pdo.banner, movieFolderPath, "banner_" + pdo.imdbid + "_", ""));
					}
					catch
					{ }

					try
					{
						pdo.discImage = Path.GetFileName(saveUpdatedMedia(pdo.discImage, movieFolderPath, "disc_" + pdo.imdbid + "_", ""));
					}
					catch
					{ }

					try
					{
						pdo.logo = Path.GetFileName(saveUpdatedMedia(pdo.logo, movieFolderPath, "logo_" + pdo.imdbid + "_", ""));
					}
					catch
					{ }

					try
					{
						// The '-trailer' suffix makes older trailer files in the folder get
						// deleted first. For example, a URL ending in clip.mp4 becomes
						// tt0000001_clip-trailer.mp4.
						pdo.trailerURL = Path.GetFileName(saveUpdatedMedia(pdo.trailerURL, movieFolderPath, pdo.imdbid + "_", "-trailer"));
					}
					catch
					{ }
					// These run after the media fields have been reduced to names inside the movie
					// folder, so the saved thumbnails and .nfo refer to those names.
					nfo_tools.saveLocalThumb(pdo);
					nfo_tools.saveExtraArtThumb(pdo);
					nfo_tools.updateNFO(pdo);



				}
				catch (Exception ex)
				{
					Console.WriteLine("Error parsing update poster json: " + ex.Message);
					response = "Error: " + ex.Message;
				}
			}
			string json = JsonConvert.SerializeObject(response);

			HttpServer.ProcessingResult result = ProcessingResult.Continue;
			context.Response.Status = System.Net.HttpStatusCode.OK;
			context.Response.Reason = "";
			context.Response.Connection.Type = HttpServer.Headers.ConnectionType.Close;

			byte[] buffer = Encoding.UTF8.GetBytes(json);
			context.Response.ContentType = new HttpServer.Headers.ContentTypeHeader("application/json");
			StringHeader cacheHeader = new StringHeader("Cache-Control", "no-cache,public");
			context.Response.Add(cacheHeader);
			context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
			context.Response.Body.Write(buffer, 0, buffer.Length);
			result = ProcessingResult.SendResponse;
			return result;
		}


		/// <summary>
		/// Deletes each file directly inside destinationFolder whose name, without its extension,
		/// ends with suffix or starts with prefix. A null or blank prefix or suffix matches
		/// nothing, so passing both blank deletes nothing. For example, suffix '-trailer' removes
		/// 'tt1_old-trailer.mp4'. A file that cannot be deleted is logged, and the loop carries on
		/// with the rest.
		/// </summary>
		private void deleteMedia(string destinationFolder, string prefix, string suffix)
		{
			foreach (string file in Directory.GetFiles(destinationFolder))
			{
				try
				{
					string filename = Path.GetFileNameWithoutExtension(file);
					if ((!string.IsNullOrWhiteSpace(suffix) && filename.EndsWith(suffix)) || (!string.IsNullOrWhiteSpace(prefix) && filename.StartsWith(prefix)))
					{
						File.Delete(file);
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine("Error deleting file: " + ex.Message);
				}
			}
		}

		/// <summary>
		/// Returns the name to store for one media reference. An http or https URL is downloaded as
		/// prefix, URL file name, suffix and extension, and that file name is returned. A
		/// 'mediastore/' path is copied from the media store with the same naming, and the full
		/// destination path is returned. Anything else comes back unchanged, and callers keep only
		/// Path.GetFileName of the result.
		/// </summary>
		private string saveUpdatedMedia(string source, string destinationFolder, string prefix, string suffix)
		{
			String newFilename = "";
			if (source.ToLower().StartsWith("http://") || source.ToLower().StartsWith("https://"))
			{
				//download
				deleteMedia(destinationFolder, null, suffix); // delete existing
				WebClient wc = new WebClient();

				try
				{
					Uri uri = new Uri(source);

					string fileName = prefix + Path.GetFileNameWithoutExtension(uri.LocalPath) + suffix + Path.GetExtension(uri.LocalPath);
					string destinationPath = Path.Combine(destinationFolder, fileName);

					try
					{
						// The constructed file name is returned whether or not the download
						// succeeded.
						wc.DownloadFile(uri, destinationPath);
					}
					catch { }
					newFilename = fileName;
				}
				catch
				{
				}
			}
			else if (source.ToLower().StartsWith("mediastore/"))
			{

				deleteMedia(destinationFolder, null, suffix); // delete existing
				// Only the file-name part of the 'mediastore/' path is used and looked up in
				// locations.mediaStoreLocation. For example, 'mediastore/a.jpg' with prefix
				// 'poster_tt1_' is copied to 'poster_tt1_a.jpg' in the movie folder.
				FileInfo fileinfo = new FileInfo(source);
				string filename = fileinfo.Name;
				string storedMediaLocation = System.IO.Path.Combine(locations.mediaStoreLocation, filename);
				string fileName = prefix + Path.GetFileNameWithoutExtension(storedMediaLocation) + suffix + Path.GetExtension(storedMediaLocation);

				string destinationPath = Path.Combine(destinationFolder, fileName);
				try
				{
					File.Copy(storedMediaLocation, destinationPath, true);
				}
				catch { }
				newFilename = destinationPath;
			}
			else
			{
				newFilename = source;
			}
			return newFilename;
		}

		/// <summary>
		/// Returns one cached poster as PosterJSON. All the text inside the parentheses is taken as
		/// the id, so '?f(tt0000001)' gives 'tt0000001'. When forDisplay is set, the default
		/// resolution, audio and aspect flags from the settings are applied, and a missing logo is
		/// replaced by the poster.
		/// </summary>
		private ProcessingResult handlePosterDetailsJSON(RequestContext context, bool forDisplay)
		{
			string imdbid = "";

			if (context.Request.Uri.OriginalString.Contains("?"))
			{
				Regex r = new Regex(@"\?(.+)\((.+)\)");
				Match m = r.Match(context.Request.Uri.OriginalString);
				if (m.Groups.Count == 3)
				{
					string function = m.Groups[1].Value;
					string args = m.Groups[2].Value;
					imdbid = args;
				}
			}

			PosterDisplayObject posterResult;

				posterResult = nfo_tools.getPosterDisplayObjectFromCache(imdbid, true, null);

			string movieFolderPath = "";
			// The folder is looked up by the id held in the loaded object, not by the raw query
			// text.
			string[] dirlist = Directory.GetDirectories(locations.movieCacheLocation, posterResult.imdbid + "-*");
			if (dirlist.Length > 0)
			{
				movieFolderPath = dirlist[0];
			}
			// A motionPosterPath of three characters or fewer counts as unset. The first folder
			// file whose name contains '-motionposter' is used instead, and whether it is shown
			// follows the UseMotionPosters setting.
			if (posterResult.motionPosterPath == null || posterResult.motionPosterPath.Length <= 3)
			{
				List<string> motionPosters = Directory.GetFiles(movieFolderPath, "*-motionposter*").ToList();
				if (motionPosters.Count > 0)
				{
					posterResult.motionPosterPath = motionPosters[0];
					posterResult.ShowMotionPoster = MoviePoster.Properties.Settings.Default.UseMotionPosters;
				}
			}

			if (forDisplay)
			{
				posterResult.applyDefaultFlags(MoviePoster.Properties.Settings.Default.defaultResolutionFlag, MoviePoster.Properties.Settings.Default.defaultAudioFlag, MoviePoster.Properties.Settings.Default.defaultAspectFlag);
			}
			PosterJSON JPDO = new PosterJSON(posterResult, true);

			// A logo shorter than four characters counts as missing. For display, the JSON then
			// repeats the poster value in the logo field.
			if (forDisplay && posterResult.logo != null && posterResult.logo.Length < 4)
			{
				JPDO.logo = JPDO.poster;
			}
			string json = JsonConvert.SerializeObject(JPDO);

			HttpServer.ProcessingResult result = ProcessingResult.Continue;
			context.Response.Status = System.Net.HttpStatusCode.OK;
			context.Response.Reason = "";
			context.Response.Connection.Type = HttpServer.Headers.ConnectionType.Close;

			byte[] buffer = Encoding.UTF8.GetBytes(json);
			context.Response.ContentType = new HttpServer.Headers.ContentTypeHeader("application/json");
			StringHeader cacheHeader = new StringHeader("Cache-Control", "no-cache,public");
			context.Response.Add(cacheHeader);
			context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
			context.Response.Body.Write(buffer, 0, buffer.Length);
			result = ProcessingResult.SendResponse;
			return result;
		}

        /// <summary>
        /// Returns the number of cached posters in one section as a bare JSON number. The section
        /// is the first argument; a second or third argument is still converted with
        /// Convert.ToInt32.
        /// </summary>
        private ProcessingResult handlePosterCountJSON(RequestContext context)
        {
            string json = "";
            string searchSection = "";
            
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex r = new Regex(@"\?(.+)\((.+)\)");
                Match m = r.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string function = m.Groups[1].Value;
                    string args = m.Groups[2].Value;
                    // get all of the method args into a list
                    string[] functionargs = args.Split(',');

                    //clean up the first arg for any numbers and such
                    if (functionargs.Length == 1)
                    {
                        // Only %20 and %26 are decoded, so 'Now%20Playing' becomes 'Now Playing'.
                        // Other escapes stay as written.
                        searchSection = functionargs[0].Replace("%20", " ").Replace("%26", "&"); ;
                    }
                    if (functionargs.Length == 2)
                    {
                        searchSection = functionargs[0].Replace("%20", " ").Replace("%26", "&");
                        int limit = Convert.ToInt32(functionargs[1]);
                    }
                    else if (functionargs.Length == 3)
                    {
                        //if 3 use the 2nd as limit and
                        //convert 3rd into offset
                        searchSection = functionargs[0].Replace("%20", " ").Replace("%26", "&");
                        int limit = Convert.ToInt32(functionargs[1]);
                        int offset = Convert.ToInt32(functionargs[2]); 
                        
                    }
                }
            }

			int count = getPosterDisplayObjectCountFromCache(searchSection);

            //count to json format using newtonsoft
            json = JsonConvert.SerializeObject(count);

            HttpServer.ProcessingResult result = ProcessingResult.Continue;
            context.Response.Status = System.Net.HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = HttpServer.Headers.ConnectionType.Close;

            byte[] buffer = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = new HttpServer.Headers.ContentTypeHeader("application/json");
            StringHeader cacheHeader = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cacheHeader);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(buffer, 0, buffer.Length);
            result = ProcessingResult.SendResponse;
            return result;
        }

        /// <summary>
        /// Returns one page of cached posters as a JSON array of PosterJSON. The arguments are
        /// section, limit, offset and sort order, in that order, as in
        /// '?f(Action,20,40,title_asc)'. Missing trailing arguments keep the defaults: an empty
        /// section, limit 0, offset 0 and 'title_asc'. With five or more arguments, all of them are
        /// ignored and every default applies.
        /// </summary>
        private ProcessingResult handlePosterListJSON(RequestContext context)
		{
			string json = "";
			string searchSection = "";
			int offset = 0;
			int limit = 0;
			string sortOrder = "title_asc";
			if (context.Request.Uri.OriginalString.Contains("?"))
			{
				Regex r = new Regex(@"\?(.+)\((.+)\)");
				Match m = r.Match(context.Request.Uri.OriginalString);
				if (m.Groups.Count == 3)
				{
					string function = m.Groups[1].Value;
					string args = m.Groups[2].Value;
					// get all of the method args into a list
					string[] functionargs = args.Split(',');
					
					//clean up the first arg for any numbers and such
					if (functionargs.Length == 1)
					{
						searchSection = functionargs[0].Replace("%20", " ").Replace("%26", "&"); ;
					}
					if (functionargs.Length == 2)
					{
						searchSection = functionargs[0].Replace("%20", " ").Replace("%26", "&");
						limit = Convert.ToInt32(functionargs[1]);
					}
					else if (functionargs.Length == 3)
					{
						//if 3 use the 2nd as limit and
						//convert 3rd into offset
						searchSection = functionargs[0].Replace("%20", " ").Replace("%26", "&");
						limit = Convert.ToInt32(functionargs[1]);
						offset = Convert.ToInt32(functionargs[2]);
					}
					else if (functionargs.Length == 4)
					{
						//if 4 use the 2nd as limit and
						//convert 3rd into offset
						//and convert 4th into sort
						searchSection = functionargs[0].Replace("%20", " ").Replace("%26", "&");
						limit = Convert.ToInt32(functionargs[1]);
						offset = Convert.ToInt32(functionargs[2]);
						// The sort name is lower-cased before it is passed on, so 'TITLE_ASC'
						// takes the same form as the default.
						sortOrder = functionargs[3].ToLower();
					}
				}
			}

			List<PosterDisplayObject> groupList = nfo_tools.getPosterDisplayObjectsFromCache(false, searchSection, offset, limit, sortOrder);
			string resultCountString = groupList.Count.ToString();

			List<PosterJSON> JPDOlist = new List<PosterJSON>();

			// Each poster has its local thumbnail saved before conversion. A poster that throws in
			// either step is logged and left out, so the array can be shorter than groupList.
			foreach (PosterDisplayObject pdo in groupList)
			{
				try
				{
						nfo_tools.saveLocalThumb(pdo);

					PosterJSON p = new PosterJSON(pdo, true);

					JPDOlist.Add(p);

				}
				catch (Exception ex)
				{
					PosterController.LogWriter.WriteLine("Error adding movie '" + pdo.title + "' to poster list: " + ex.Message);
				}

			}

			json = JsonConvert.SerializeObject(JPDOlist.ToArray());

			HttpServer.ProcessingResult result = ProcessingResult.Continue;
			context.Response.Status = System.Net.HttpStatusCode.OK;
			context.Response.Reason = "";
			context.Response.Connection.Type = HttpServer.Headers.ConnectionType.Close;

			byte[] buffer = Encoding.UTF8.GetBytes(json);
			context.Response.ContentType = new HttpServer.Headers.ContentTypeHeader("application/json");
			StringHeader cacheHeader = new StringHeader("Cache-Control", "no-cache,public");
			context.Response.Add(cacheHeader);
			context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
			context.Response.Body.Write(buffer, 0, buffer.Length);
			result = ProcessingResult.SendResponse;
			return result;
		}
	}
}
