/*
 * Holds the application's folder and file paths as static members. The set* methods derive these
 * paths under LocalApplicationData or the user's Documents folder, and most of them create the
 * folders. Other classes read values such as listLocation, blacklistLocation and
 * networkSourceListLocation directly, so the matching set* method must run first. Until then those
 * values are null, apart from the field initializers below.
 */
using System;
using System.Collections.Generic;
using System.Linq; 
using System.Reflection;
using System.IO;

namespace MoviePoster
{
    public static class locations
    {

          public static string movieCacheLocation {get; set;}
          public static string tvCacheLocation { get; set; }
          public static string triviaCacheLocation { get; set; }
          public static string gameCacheLocation { get; set; }
          public static string customCacheLocation { get; set; }
          public static string specialCacheLocation { get; set; }

          public static string themeLocation { get; set; }

          public static string pluginSettingRootLocation { get; set; }

          public static string weblocation { get; set; }
          public static string uploads { get; set; } 

          public static string webTempRoot { get; set; }
          public static string systemLocation { get; set; }
          public static string listLocation { get; set; }
          public static string blacklistLocation { get; set; }
          public static string downloadQueueLocation { get; set; }

          public static string userPosterBannerLocation { get; set; }

          public static string networkSourceListLocation { get; set; }

          public static string logLocation { get; set; }

          public static string mediaStoreLocation { get; set; }
        /// <summary>
        /// Starting value, taken from the executable's folder when the configured cache folder does
        /// not exist. setCacheLocations replaces it with a different rule and fallback.
        /// </summary>
        public static string cacheRootLocation =  Directory.Exists(MoviePoster.Properties.Settings.Default.cacheLocation) ? MoviePoster.Properties.Settings.Default.cacheLocation : Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Cache\\"; 

          /// <summary>
          /// These default paths all point inside the folder of the running executable.
          /// </summary>
          public static string defaultThemesPath = Path.Combine( Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),"Images", "Themes") ;

          public static string defaultInfoPortraitLayoutPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Templates","infodisplay_portrait.ticx");
          public static string defaultInfoLandscapeLayoutPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Templates", "infodisplay_landscape.ticx");
          public static string defaultTicketLayoutPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Templates", "ticket.ticx");

          /// <summary>
          /// weblocation ends up pointing at the Temp subfolder, and uploads at Uploads, both under
          /// webRoot.
          /// </summary>
          private static void setWebTempLocation(String webRoot) {
              weblocation = System.IO.Path.Combine(webRoot, "Temp");
              // Create directory if it does not exist.
              if (System.IO.Directory.Exists(weblocation) == false) {
                  System.IO.Directory.CreateDirectory(weblocation);
              }

              uploads = System.IO.Path.Combine(webRoot, "Uploads");
              // Create directory if it does not exist.
              if (System.IO.Directory.Exists(uploads) == false) {
                  System.IO.Directory.CreateDirectory(uploads);
              }
          }
          /// <summary>
          /// Uses the configured trivia folder if it exists and the trivia cache otherwise. The
          /// cache path is null until setCacheLocations runs, and GetDirectories throws if the
          /// chosen folder is missing. Only top-level folder names are returned; for example, a
          /// subfolder Trivia\Cars yields "Cars".
          /// </summary>
          public static List<String> getTriviaSubFolders() {
              string triviatoUse; 
              if (Directory.Exists(MoviePoster.Properties.Settings.Default.TriviaSourceFolder))
              {
                  triviatoUse = MoviePoster.Properties.Settings.Default.TriviaSourceFolder;
              }
              else {
                  triviatoUse = triviaCacheLocation;
              }
              List<String> items = new List<String>();
              foreach (string direcorty in System.IO.Directory.GetDirectories(triviatoUse, "*", SearchOption.TopDirectoryOnly).ToList()) {
                  items.Add(new System.IO.DirectoryInfo(direcorty).Name);
              }
              return items;
          }

          /// <summary>
          /// Creates LocalApplicationData\MoviePoster\System\Webserver and then its Temp and
          /// Uploads subfolders.
          /// </summary>
          public static void setWebTempLocations() {
              webTempRoot = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "MoviePoster", "System", "Webserver");

              System.IO.Directory.CreateDirectory(webTempRoot);
              locations.setWebTempLocation(webTempRoot);
          }

          /// <summary>
          /// Creates the System folder but none of the paths that setSystem derives from it.
          /// </summary>
          public static void setSystemLocations()
          {
              System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "MoviePoster", "System"));
              locations.setSystem(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "MoviePoster", "System"));
          }
          public static void setPluginSettingLocations() {
              string pluginLocation = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "MoviePoster", "System", "Plugin Settings");
              pluginSettingRootLocation = pluginLocation;
              System.IO.Directory.CreateDirectory(pluginSettingRootLocation);
          }
          /// <summary>
          /// Themes live under the Documents folder, unlike the System folders, which live under
          /// LocalApplicationData.
          /// </summary>
          public static void setThemeLocation()
          {
              System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "MoviePoster","Themes"));
              locations.setTheme(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "MoviePoster", "Themes"));
          }

          public static void setUserPosterBannerLocations()
          {
              string userBannerLocation = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "MoviePoster", "System", "User Images");
              userPosterBannerLocation = userBannerLocation;
              System.IO.Directory.CreateDirectory(userPosterBannerLocation);
          }
          public static void setNetworkSourceListLocations() {
              string sourceListLocation = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "MoviePoster", "System", "Network Source Lists");
              networkSourceListLocation = sourceListLocation;
              System.IO.Directory.CreateDirectory(networkSourceListLocation);

          }

          private static void setTheme(String themeRoot)
          {
             
              themeLocation = themeRoot;
          }

          /// <summary>
          /// Only assigns paths: the lists folder and the blacklist and queue files are not created
          /// here.
          /// </summary>
          private static void setSystem(String systemRoot)
          {
              systemLocation = systemRoot;

              listLocation = System.IO.Path.Combine(systemRoot, "lists");
              blacklistLocation = System.IO.Path.Combine(systemRoot, @"blacklist.txt");
              downloadQueueLocation = System.IO.Path.Combine(systemRoot, @"downloadQueue.xml");
              
          }

          /// <summary>
          /// The configured cache folder is used only if it is not the literal "Cache" and it
          /// exists. So a setting of "Cache", or a missing folder, falls back to
          /// Documents\MoviePoster\Cache. Unlike Logs and MediaStore, that fallback cache root is
          /// not created here.
          /// </summary>
          public static void setCacheLocations()
          {
              System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "MoviePoster"));
              System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "MoviePoster", "Logs"));
              System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "MoviePoster", "MediaStore"));
              mediaStoreLocation = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "MoviePoster", "MediaStore");

              logLocation = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "MoviePoster", "Logs");
              cacheRootLocation = MoviePoster.Properties.Settings.Default.cacheLocation != "Cache" && Directory.Exists(MoviePoster.Properties.Settings.Default.cacheLocation) ? MoviePoster.Properties.Settings.Default.cacheLocation :  System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "MoviePoster", "Cache");

              locations.setCache(cacheRootLocation);



          }

          /// <summary>
          /// Only assigns the per-type subfolder paths under cacheRoot; none of them are created.
          /// </summary>
          private static void setCache(String cacheRoot) {


              movieCacheLocation = System.IO.Path.Combine(cacheRoot, "Movies");
              tvCacheLocation = System.IO.Path.Combine(cacheRoot, "TV");
              triviaCacheLocation = System.IO.Path.Combine(cacheRoot, "Trivia");
              gameCacheLocation = System.IO.Path.Combine(cacheRoot, "Games");
              customCacheLocation = System.IO.Path.Combine(cacheRoot, "Custom");
              specialCacheLocation = System.IO.Path.Combine(cacheRoot, "Special");
          }

    }
   
   }
