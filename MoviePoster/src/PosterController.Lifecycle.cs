/*
 * Runs the controller's lifecycle: start() builds the poster stacks, restores the trailer download
 * queue, creates and starts the timers, and launches background threads for registration, update
 * checks, downloads and poster-list refresh. stop() tears these down. Pause, theater-info, update,
 * registration and clock messages are each sent to every view in every display group. runTimer
 * calls showNowPlayingTask every three seconds. clocktimer handles the scheduled reboot and the
 * clock text, webserverwatchdog restarts the embedded web server when a local ping fails, and
 * usbrefresh reconnects the USB device. License state comes from the registry first, then from the
 * license file, and is reported back to the server only when it is fully good.
 */
using MediaPlayerInterface;
using Microsoft.Win32;
using MoviePosterCommon;
using PosterUtilities;
using Registration;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using WatTmdb.V3;
using Timer = System.Timers.Timer;

namespace MoviePoster
{
    public partial class PosterController
    {
        /// <summary>
        /// Fetches the online poster lists with immediate caching requested (true), from TMDB
        /// and/or CouchPotato as the settings enable. Every view shows a downloading state for the
        /// whole run. If either fetch throws, the closing loop is skipped and the views stay in
        /// that state.
        /// </summary>
        private void cacheOnlinePosters()
        {
            // Switches every view into the downloading state before any network work starts.
            foreach (var tempdisplayGroup in DisplayGroups)
            {
                foreach (IMoviePosterView tempmpv in tempdisplayGroup.views)
                {
                    tempmpv.updateDownloadStatus(true);
                }
            }

            if (Properties.Settings.Default.getPostersFromTMDB)
            {
                getNewPostersListFromTMDB(true);
            }

            if (Properties.Settings.Default.getPostersFromCouchPotato)
            {
                getNewPostersListFromCouchPotato(true);
            }

            // Clears the downloading state on every view once both sources have finished.
            foreach (var tempdisplayGroup in DisplayGroups)
            {
                foreach (IMoviePosterView tempmpv in tempdisplayGroup.views)
                {
                    tempmpv.updateDownloadStatus(false);
                }
            }
        }

        /// <summary>
        /// Caches only the posters in downloadList that are not cached yet, and queues a trailer
        /// download for each one it caches. Views show the downloading state for the whole run,
        /// just as in the overload without arguments.
        /// </summary>
        private void cacheOnlinePosters(List<PosterDisplayObject> downloadList)
        {
            foreach (var tempdisplayGroup in DisplayGroups)
            {
                foreach (IMoviePosterView tempmpv in tempdisplayGroup.views)
                {
                    tempmpv.updateDownloadStatus(true);
                }
            }
            String tfilename;
            foreach (var tempdisp in downloadList)
            {
                // An entry is skipped when its imdbid is null, is already in the cache, or has
                // five characters or fewer. For example, "tt1234567" (nine characters) passes if
                // it is uncached, but "tt12" never does. The null test comes first, so Length is
                // never read on null.
                if (tempdisp.imdbid != null && (!nfo_tools.isCached(tempdisp.imdbid) && tempdisp.imdbid.Length > 5))
                {
                    // The cache file name is the imdbid, a hyphen, then the title passed through
                    // MakeValidFileName, all under movieCacheLocation. For example, imdbid
                    // "tt1234567" yields "tt1234567-" followed by the cleaned title.
                    tfilename = Path.Combine(locations.movieCacheLocation, tempdisp.imdbid + "-" + nfo_tools.MakeValidFileName(tempdisp.title));
                    nfo_tools.cacheMovie(statusMessages, tempdisp, tfilename, Properties.Settings.Default.language);
                    // Trailer downloads are queued only for movies cached in this call, so a
                    // poster already in the cache never adds a second trailer entry.
                    addToTrailerDownloads(tempdisp);
                }
            }
            foreach (var tempdisplayGroup in DisplayGroups)
            {
                foreach (IMoviePosterView tempmpv in tempdisplayGroup.views)
                {
                    tempmpv.updateDownloadStatus(false);
                }
            }
        }

        /// <summary>
        /// Chooses pause or unpause from the paused setting, not from the timer's state, so the
        /// setting must stay in step with runTimer.
        /// </summary>
        public void TogglePause()
        {
            if (Properties.Settings.Default.paused)
            {
                unpause();
            }
            else
            {
                pause();
            }
        }
        /// <summary>
        /// Writes and saves the setting in one step, so the new value is kept for later sessions.
        /// </summary>
        public void AutoPlayTrailers(bool value)
        {
            Properties.Settings.Default.AutoPlayTrailers = value;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Flips the saved AutoPlayTrailers flag and saves it straight away, so the change outlasts
        /// a restart.
        /// </summary>
        public void ToggleAutoplayTrailers()
        {
            if (Properties.Settings.Default.AutoPlayTrailers)
            {
                Properties.Settings.Default.AutoPlayTrailers = false;
            }
            else
            {
                Properties.Settings.Default.AutoPlayTrailers = true;
            }
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Stops the poster rotation by halting runTimer and recording paused in the settings
        /// object. The setting is changed but not saved here. Any exception, for example runTimer
        /// not yet created before start(), is swallowed, and the remaining steps are skipped.
        /// </summary>
        public void pause()
        {
            try
            {
                runTimer.Stop();
                Properties.Settings.Default.paused = true;
                foreach (var tempdisplayGroup in DisplayGroups)
                {
                    foreach (IMoviePosterView tempmpv in tempdisplayGroup.views)
                    {
                        tempmpv.unPausePosters();
                    }
                }
                LogWriter.WriteLine("Pause On");
            }
            catch
            { }
        }
        /// <summary>
        /// Resumes rotation by clearing the paused setting and restarting runTimer, then calls
        /// pausePosters on every view. Exceptions are swallowed, and on one the rest of the steps
        /// do not run.
        /// </summary>
        public void unpause()
        {
            try
            {
                Properties.Settings.Default.paused = false;
                runTimer.Start();
                foreach (var tempdisplayGroup in DisplayGroups)
                {
                    foreach (IMoviePosterView tempmpv in tempdisplayGroup.views)
                    {
                        tempmpv.pausePosters();
                    }
                }
                LogWriter.WriteLine("Pause Off");
            }
            catch
            { }
        }

        /// <summary>
        /// Works like pause() but records the state in the tempPause field instead of the paused
        /// setting. The user's paused preference stays as it was.
        /// </summary>
        public void tPause()
        {
            try
            {
                runTimer.Stop();
                tempPause = true;
                foreach (var tempdisplayGroup in DisplayGroups)
                {
                    foreach (IMoviePosterView tempmpv in tempdisplayGroup.views)
                    {
                        tempmpv.unPausePosters();
                    }

                }
                LogWriter.WriteLine("temp Pause On");
            }
            catch
            { }
        }
        /// <summary>
        /// Undoes tPause(): clears tempPause, restarts runTimer and calls pausePosters on each
        /// view, leaving the paused setting unchanged.
        /// </summary>
        public void tUnpause()
        {
            try
            {
                tempPause = false;
                runTimer.Start();
                foreach (var tempdisplayGroup in DisplayGroups)
                {
                    foreach (IMoviePosterView tempmpv in tempdisplayGroup.views)
                    {
                        tempmpv.pausePosters();
                    }
                }
                LogWriter.WriteLine("temp Pause Off");
            }
            catch
            { }
        }
        /// <summary>
        /// Puts views back to the theater-info screen and resets runTimer to its three-second
        /// cadence. With displayid null every view is switched; otherwise only views whose current
        /// display config has that displayid. OnShowTheaterInfo is raised after the loop in every
        /// case.
        /// </summary>
        private void showHomeScreen(int? displayid = null)
        {
            // On the first call from start(), runTimer is still null, so only later calls reset
            // the interval here.
            if (runTimer != null)
            {
                runTimer.Interval = 3000;
            }
            posterStatus = PosterDisplayHeader.TheaterInfo;
            try
            {
                foreach (var tempdisplayGroup in DisplayGroups)
                {
                    for (int i = 0; i < tempdisplayGroup.views.Count; i++)
                    {
                        // Each view has its own try, so one failing view does not stop the views
                        // after it.
                        try
                        {
                            var mpv = tempdisplayGroup.views[i];
                            if (displayid == null || displayid == mpv.getCurrentDisplayConfig().displayid)
                            {
                                mpv.showTheaterInfo();
                                // Zero and empty strings clear the playback time shown on the
                                // view.
                                mpv.updateTimeDelegate(0, "", "", false);
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }

            OnShowTheaterInfo(new EventArgs());
        }

        /// <summary>
        /// Handles the player's stop event: ends the playback-time thread, shows the home screen
        /// and restarts the rotation timer. Abort is wrapped alone, so a null or finished
        /// updateTimeThread does not stop the home screen from showing.
        /// </summary>
        private void xbmcNetworking_xbmcPlaybackStopped(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    updateTimeThread.Abort();
                }
                catch { }
                showHomeScreen();

                runTimer.Start();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Unable to update display from theater info - Player.OnStop" + ex.Message);
            }
        }


        /// <summary>
        /// Reads the ProductVersion of the running assembly's file and asks ProductLicenseManager
        /// whether a newer release exists. Any failure is written to the console, not the log, and
        /// the method returns false.
        /// </summary>
        public bool isUpdateAvailable()
        {
            bool updateAvailable = false;
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
                string version = fileVersionInfo.ProductVersion;

                updateAvailable = ProductLicenseManager.isUpdateAvailable(version);
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR CHECKING FOR UPDATES: " + ex.Message);
            }

            return updateAvailable;
        }
        /// <summary>
        /// Gets update details from ProductLicenseManager and falls back to ProductUpdateManager if
        /// that call throws. The new UpdateInfo is returned only if both are skipped, which cannot
        /// happen, since the catch always assigns.
        /// </summary>
        public UpdateInfo getUpdateInfo()
        {
            UpdateInfo updateinfo = new UpdateInfo();
            try
            {
                updateinfo = ProductLicenseManager.getUpdateDetails();
            }
            catch
            {
                updateinfo = ProductUpdateManager.getUpdateDetails();
            }
            return updateinfo;
        }

        /// <summary>
        /// Runs on its own thread from start(). When an update is available it fetches the details
        /// once and shows the same UpdateInfo on every view. Errors from view updates are swallowed
        /// silently, while errors from the check itself are logged.
        /// </summary>
        private void checkForUpdates()
        {
            try
            {
                if (isUpdateAvailable())
                {
                    var updateinfo = getUpdateInfo();

                    try
                    {
                        foreach (var tempdisplayGroup in DisplayGroups)
                        {
                            foreach (IMoviePosterView tempmpv in tempdisplayGroup.views)
                            {
                                tempmpv.showUpdateMessage(updateinfo);
                            }
                        }
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Error checking for updates: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on the STA thread started by start(). It loads the license through isRegistered,
        /// shows a status string on each view, and then either opens registration or reports a
        /// check-in to the license server. Any uncaught failure is logged, not rethrown.
        /// </summary>
        private void registrationCheckIn()
        {
            try
            {

                license = isRegistered();


                foreach (var tempdisplayGroup in DisplayGroups)
                {
                    foreach (IMoviePosterView tempmpv in tempdisplayGroup.views)
                    {
                        // Trial shows " Trial Version" with a leading space. A good license shows
                        // an empty status. Expired shows its own message, and the other three
                        // failure statuses all show "Not Registered".
                        switch (license.Status)
                        {
                            case LicenseStatus.LicenseIsGoodTrial:
                                tempmpv.updateRegistrationStatus(" Trial Version");
                                break;
                            case LicenseStatus.LicenseIsGood:
                                tempmpv.updateRegistrationStatus("");
                                break;
                            case LicenseStatus.LicenseIsExpired:
                                tempmpv.updateRegistrationStatus("Registration Has Expired");
                                break;
                            case LicenseStatus.LicenseIsInvalid:
                                tempmpv.updateRegistrationStatus("Not Registered");
                                break;
                            case LicenseStatus.TrialPeriodExpired:
                                tempmpv.updateRegistrationStatus("Not Registered");
                                break;
                            case LicenseStatus.NotFound:
                                tempmpv.updateRegistrationStatus("Not Registered");
                                break;
                        }
                    }
                }

                // Every status other than LicenseIsGood, trial included, leads to the registration
                // screen. Only a fully good license goes on to check in.
                if (license == null || license.Status != LicenseStatus.LicenseIsGood || license.Status == LicenseStatus.LicenseIsGoodTrial)
                {
                    showRegistration();
                }
                else
                {
                    // The status text is cleared again on all views before check-in, inside its
                    // own try so a view error cannot prevent the check-in.
                    try
                    {
                        foreach (var tempdisplayGroup in DisplayGroups)
                        {
                            foreach (IMoviePosterView tempmpv in tempdisplayGroup.views)
                            {
                                tempmpv.updateRegistrationStatus("");


                            }
                        }
                    }
                    catch
                    {

                    }

                    // Check-in failures are swallowed, so an unreachable server never blocks
                    // start-up or changes the shown status.
                    try
                    {
                        // Get the product version of the executable
                        Assembly assembly = Assembly.GetExecutingAssembly();
                        FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
                        string version = fileVersionInfo.ProductVersion;

                        // Gets the Public Key String House in an embedded resource file
                        // This way the Public Key cannot easily be tampered with.
                        var publicXMLKey = Registration.Helpers.GetResourceString("MoviePoster.RSAKeys.PublicKey.xml");

                        // Instantiate the ProductLicenseManager class
                        var licenseManger = new ProductLicenseManager(publicXMLKey);

                        // Attempt to contact the server.
                        licenseManger.CheckIn(
                                        license.LicenseInfo.RegistrationCode, //Registration Code 
                                        license.LicenseInfo.machineHash, //Machine Hash to identify registered user by computer
                                        license.LicenseInfo.RegisteredToFirstName, //First Name of User
                                        license.LicenseInfo.RegisteredToLastName, //Last Name of User
                                        license.LicenseInfo.RegisteredToEmail, //E-Mail of User
                                        DateTime.Now, //Current Date and Time
                                        version //Program Version
                                        );
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Error checking registration: " + ex.Message);
            }
        }

        /// <summary>
        /// Loads the license only from the file, with no registry step. It then updates the views
        /// and either opens registration or checks in, the same way registrationCheckIn does.
        /// Unlike that method, the trial message shows the trial days left, and the check-in is not
        /// wrapped in its own try.
        /// </summary>
        private void oldregistrationCheckIn()
        {
            try
            {
                // The first load uses the bare name "MoviePoster.lic", which resolves against the
                // current directory. The existence check below looks in the assembly's folder
                // instead.
                string publicXMLKey = Registration.Helpers.GetResourceString("MoviePoster.RSAKeys.PublicKey.xml");
                ProductLicenseManager licenseManger = new ProductLicenseManager(publicXMLKey);
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                ProductLicense license = licenseManger.LoadLicenseFromFile("MoviePoster.lic");

                // Retries only when the file exists in the assembly folder. Each pass re-reads the
                // public key, rebuilds the manager and reloads, for up to 20 attempts. Each
                // attempt waits 100 ms before the reload and 500 ms after, about 12 seconds at
                // most.
                if (File.Exists(Path.Combine(path, "MoviePoster.lic")))
                {
                    int retrycount = 0;
                    int maxretries = 20;
                    bool licenseloaded = false;
                    while ((retrycount < maxretries) && (!licenseloaded))
                    {
                        retrycount++;
                        try
                        {

                            // Only NotFound causes a retry. Any other status, including invalid or
                            // expired, ends the loop as loaded.
                            if (license.Status == LicenseStatus.NotFound)
                            {
                                licenseloaded = false;
                                LogWriter.WriteLine("Licence file is found, but not loaded. Retrying count:  " + retrycount);
                                LogWriter.WriteLine("reloading publicXMLkey");
                                publicXMLKey = Registration.Helpers.GetResourceString("MoviePoster.RSAKeys.PublicKey.xml");
                                LogWriter.WriteLine("publicXMLkey: " + publicXMLKey);
                                LogWriter.WriteLine("reloading plm");
                                licenseManger = new ProductLicenseManager(publicXMLKey);
                                LogWriter.WriteLine("reloading license");
                                Thread.Sleep(100);
                                license = licenseManger.LoadLicenseFromFile("MoviePoster.lic");
                                if (license != null)
                                {
                                    try
                                    {
                                        LogWriter.WriteLine("license has been loaded.");
                                        LogWriter.WriteLine("Registration :  " + license.LicenseInfo.RegistrationCode + ' ' + license.Status);
                                    }
                                    catch { }
                                }
                                else
                                {
                                    LogWriter.WriteLine("license load failed, license is null.");
                                }
                            }
                            else
                            {
                                licenseloaded = true;
                            }
                        }
                        catch (Exception e)
                        {
                            // If reading Status throws, for example because license is null, the
                            // manager's LoadLicense("MoviePoster") result replaces it and the loop
                            // carries on.
                            license = licenseManger.LoadLicense("MoviePoster");
                            LogWriter.WriteLine("Error loading registration : " + e.Message);
                        }
                        Thread.Sleep(500);
                    }
                }
                // This line and the switch read license without a null check. A null license ends
                // in the outer catch, which only logs.
                LogWriter.WriteLine("Registration :  " + license.LicenseInfo.RegistrationCode + ' ' + license.Status + ' ' + license.StatusReason);
                foreach (var tempdisplayGroup in DisplayGroups)
                {
                    foreach (IMoviePosterView tempmpv in tempdisplayGroup.views)
                    {
                        switch (license.Status)
                        {
                            case LicenseStatus.LicenseIsGoodTrial:
                                // For example, TrialDaysLeft of 7 shows "7 Trial Days Remaining."
                                tempmpv.updateRegistrationStatus(license.TrialDaysLeft + " Trial Days Remaining.");
                                break;
                            case LicenseStatus.LicenseIsGood:
                                tempmpv.updateRegistrationStatus("");
                                break;
                            case LicenseStatus.LicenseIsExpired:
                                tempmpv.updateRegistrationStatus("Registration Has Expired");
                                break;
                            case LicenseStatus.LicenseIsInvalid:
                                tempmpv.updateRegistrationStatus("Not Registered");
                                break;
                            case LicenseStatus.TrialPeriodExpired:
                                tempmpv.updateRegistrationStatus("Not Registered");
                                break;
                        }
                    }
                }



                // As in registrationCheckIn, anything but a fully good license opens registration.
                // The manager reference is cleared first, and the check-in below is skipped.
                if (license.Status != LicenseStatus.LicenseIsGood || license.Status == LicenseStatus.LicenseIsGoodTrial)
                {
                    licenseManger = null;
                    showRegistration();
                }
                else
                {
                    try
                    {
                        foreach (var tempdisplayGroup in DisplayGroups)
                        {
                            foreach (IMoviePosterView tempmpv in tempdisplayGroup.views)
                            {
                                tempmpv.updateRegistrationStatus("");


                            }
                        }
                    }
                    catch
                    {

                    }
                    // Get the product version of the executable
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
                    string version = fileVersionInfo.ProductVersion;

                    // Attempt to contact the server.
                    licenseManger.CheckIn(
                                    license.LicenseInfo.RegistrationCode, //Registration Code 
                                    license.LicenseInfo.machineHash, //Machine Hash to identify registered user by computer
                                    license.LicenseInfo.RegisteredToFirstName, //First Name of User
                                    license.LicenseInfo.RegisteredToLastName, //Last Name of User
                                    license.LicenseInfo.RegisteredToEmail, //E-Mail of User
                                    DateTime.Now, //Current Date and Time
                                    version //Program Version
                                    );
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Error checking registration: " + ex.Message);
            }
        }

        /// <summary>
        /// Creates an empty file only when none exists. The stream from File.Create is closed at
        /// once so the handle is released and later readers can open the file. Failures are logged,
        /// not thrown.
        /// </summary>
        private void createFile(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    File.Create(path).Close();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Unable to create file: " + path + " : " + ex.Message);
            }
        }
        /// <summary>
        /// Creates the folder and any missing parents. An existing folder is left as it is, and
        /// failures are logged only.
        /// </summary>
        private void createFolder(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Unable to create folder: " + path + " : " + ex.Message);
            }
        }
        /// <summary>
        /// Builds the system folder tree under rootLocation: an empty blacklist file, the config,
        /// showtimes, download-queue and IR-code files filled from default settings, and a lists
        /// folder with an empty Showtimes.txt. The folder is created first so the files below have
        /// a parent.
        /// </summary>
        private void createMyDocsSystem(string rootLocation)
        {

            string sysloc = rootLocation;

            // Path.Combine with a single argument returns that argument, so this creates
            // rootLocation itself.
            createFolder(Path.Combine(sysloc));
            createFile(Path.Combine(sysloc, "blacklist.txt"));
            nfo_tools.setDefaultFileContent(Path.Combine(sysloc, "displaygroupconfig.xml"), Properties.Settings.Default.defaultDisplayGroupConfig);
            nfo_tools.setDefaultFileContent(Path.Combine(sysloc, "displayconfig.xml"), Properties.Settings.Default.defaultDisplayConfig);
            nfo_tools.setDefaultFileContent(Path.Combine(sysloc, "Showtimes.xml"), Properties.Settings.Default.defaultShowtimes);
            nfo_tools.setDefaultFileContent(Path.Combine(sysloc, "downloadQueue.xml"), Properties.Settings.Default.defaultDownloadQueue);
            nfo_tools.setDefaultFileContent(Path.Combine(sysloc, "irCodes.xml"), Properties.Settings.Default.defaultIrCodes);
            createFolder(Path.Combine(sysloc, "lists"));
            createFile(Path.Combine(sysloc, "lists", "Showtimes.txt"));
        }
        /// <summary>
        /// The theme root is only created here. Nothing is placed inside it.
        /// </summary>
        private void createMyDocsThemes(string rootLocation)
        {
            createFolder(rootLocation);
        }
        /// <summary>
        /// Creates the cache root and then its fixed category subfolders, so every category path
        /// exists before any caching code writes to it.
        /// </summary>
        private void createMyDocsCache(string rootLocation)
        {
            string mycacheloc = rootLocation;

            createFolder(mycacheloc);
            createFolder(Path.Combine(mycacheloc, "Custom"));
            createFolder(Path.Combine(mycacheloc, "Games"));
            createFolder(Path.Combine(mycacheloc, "Movies"));
            createFolder(Path.Combine(mycacheloc, "TV"));
            createFolder(Path.Combine(mycacheloc, "Trivia"));
            createFolder(Path.Combine(mycacheloc, "Special"));
        }

        /// <summary>
        /// Finds the license in the registry first under
        /// Software\&lt;company&gt;\&lt;product&gt;\Registration in HKEY_CURRENT_USER, then in
        /// MoviePoster.lic under systemLocation. A license found in the file is copied into the
        /// registry so the next call is faster. When no file exists the result is a NotFound
        /// license. When the file never gives an acceptable status, the last loaded license is
        /// returned as it is.
        /// </summary>
        private ProductLicense isRegistered()
        {
            ProductLicenseManager licenseManger;
            string companyName = "Great Dane Cinema";
            string productName = "MoviePoster";
            ProductLicense license = null;

            var key = Registration.Helpers.GetResourceString("MoviePoster.RSAKeys.PublicKey.xml");

            // Instantiate the LicenseManager class
            licenseManger = new ProductLicenseManager(key);

            string path = locations.systemLocation;

            //Let's see if the product is registered in the Registry
            RegistryKey mainKey = Registry.CurrentUser.OpenSubKey("Software", true);
            string regKeyPath = companyName + "\\" + productName + "\\" + "Registration";
            RegistryKey regKey = mainKey.OpenSubKey(regKeyPath);
            bool licenseLoaded = false;
            if (regKey != null)
            {
                // Load license from Registry
                try
                {
                    license = licenseManger.LoadLicenseFromRegistry(companyName, productName);
                    // Any registry result other than NotFound is accepted, including invalid or
                    // expired licenses, and the file is not read at all.
                    if (license.Status != LicenseStatus.NotFound)
                    {
                        licenseLoaded = true;
                    }
                }
                catch (Exception e)
                {
                    LogWriter.WriteLine("Error loading license status from Registry: " + e.Message);
                }
            }

            if (!licenseLoaded)
            {
                if (File.Exists(Path.Combine(path, "MoviePoster.lic")))
                {

                    // Up to 10 attempts, 500 ms apart, so a file that never gives a usable status
                    // delays the caller by about five seconds.
                    int retrycount = 0;
                    int maxretries = 10;
                    // Let's load the license from a file on the product install directory
                    while ((retrycount < maxretries) && !licenseLoaded)
                    {
                        retrycount++;
                        license = licenseManger.LoadLicenseFromFile(Path.Combine(path, "MoviePoster.lic"));
                        // Good, trial, expired and trial-expired all count as a real license and
                        // are saved to the registry. Invalid or NotFound results lead to another
                        // retry.
                        if (license.Status == LicenseStatus.LicenseIsGood || license.Status == LicenseStatus.LicenseIsGoodTrial || license.Status == LicenseStatus.LicenseIsExpired || license.Status == LicenseStatus.TrialPeriodExpired)
                        {
                            licenseLoaded = true;
                            //Save it to the Registry for next time
                            licenseManger.SaveLicenseToRegistry(companyName, productName, license);
                        }
                        else
                        {
                            licenseLoaded = false;
                        }
                        Thread.Sleep(500);
                    }
                }
                else
                {
                    license = new ProductLicense(LicenseStatus.NotFound, "Not Found");
                }
            }

            return license;
        }

        /// <summary>
        /// Starts the controller once. Later calls skip everything because isrunning is true, but
        /// still write the "running" log line. isrunning is set only at the end, so a second call
        /// made while this one is still running is not blocked.
        /// </summary>
        public void start()
        { 
            if (!isrunning)
            {
                processIR = true;

                // UpgradeRequired makes the new settings file pick up values saved by the previous
                // install. It is cleared and saved so this runs only once per install.
                if (Properties.Settings.Default.UpgradeRequired)
                {
                    Properties.Settings.Default.Upgrade();
                    Properties.Settings.Default.UpgradeRequired = false;
                    Properties.Settings.Default.Save();
                }

                // Registration runs on its own single-threaded-apartment thread so start() does
                // not wait for the license retries or the server check-in.
                Thread trd = new Thread(registrationCheckIn);
                trd.SetApartmentState(ApartmentState.STA);
                trd.Start();

                if (Properties.Settings.Default.CheckForUpdates)
                {
                    Thread n1 = new Thread(checkForUpdates);
                    n1.Start();
                }

                // Only top-level .nfo files are counted. Any such file triggers a convertCache
                // pass over the movie cache before lists are built.
                var existingnfofiles = Directory.GetFiles(locations.movieCacheLocation, "*.nfo", System.IO.SearchOption.TopDirectoryOnly);
                if (existingnfofiles.Length > 0)
                {
                    nfo_tools.convertCache();
                }

                if (Properties.Settings.Default.ShowTriviaSlides)
                {
                    trivia = new TriviaList();
                }

                downloadQueue = new Queue<PosterDisplayObject>();

                // Restores the saved trailer download queue. Each entry's fanart and poster images
                // are cleared before it is queued. An entry that throws is skipped, so the rest of
                // the queue still loads.
                foreach (var tx in TrailerDownloader.getSavedDownloadQueue(locations.downloadQueueLocation))
                {
                    try
                    {
                        tx.fanartImage = null;
                        tx.poster = null;
                        downloadQueue.Enqueue(tx);
                    }
                    catch { }
                }

                tmdb = new Tmdb(APIKeys.tmdbkey, Properties.Settings.Default.language);

                blackListedMovies = new customList(locations.blacklistLocation);

                cachedMovies = new Stack<posterListObject>();
                // ViewedPosters and viewedUserPosters start with a capacity of 20. This is only an
                // initial size, not a limit, since Stack grows as needed.
                ViewedPosters = new Stack<posterListObject>(20);
                viewedUserPosters = new Stack<String>(20);
                NotViewedPosters = new Stack<posterListObject>();
                if (Properties.Settings.Default.useCustomList)
                {
                    var path = Path.Combine(locations.listLocation, Properties.Settings.Default.customListName + ".txt");
                    custom = new customList(path);
                }

                // Called before runTimer exists, so showHomeScreen skips its interval reset here.
                // The interval is set a few lines below instead.
                this.showHomeScreen();

                currentPlayerProgress = new playerProgress(0, new DateTime(), new DateTime(), "", "");

                // runTimer fires every 3 s and drives showNowPlayingTask. playerTimeTimer fires
                // every 2 s. Both repeat through AutoReset and start only after the download
                // thread is running.
                runTimer = new Timer();
                playerTimeTimer = new Timer();

                playerTimeTimer.AutoReset = true;
                playerTimeTimer.Interval = 2000;

                runTimer.AutoReset = true;
                runTimer.Interval = 3000;
                runTimer.Elapsed += new ElapsedEventHandler(runTimer_Elapsed);
                playerTimeTimer.Elapsed += playerTimeTimer_Elapsed;




                // usbrefresh, clocktimer and webserverwatchdog are used as existing instances, not
                // created here, so they must be non-null before start() runs.
                usbrefresh.AutoReset = true;
                usbrefresh.Interval = 5000;
                usbrefresh.Elapsed += new ElapsedEventHandler(usbrefresh_Elapsed);

                clocktimer.AutoReset = true;
                clocktimer.Interval = 5000;
                clocktimer.Elapsed += new ElapsedEventHandler(clocktimer_Elapsed);
                clocktimer.Start();

                // The first watchdog tick comes 10 s after start. The handler then stretches the
                // interval to 30 s.
                webserverwatchdog.AutoReset = true;
                webserverwatchdog.Interval = 10000;
                webserverwatchdog.Elapsed += new ElapsedEventHandler(webserverwatchdog_Elapsed);
                webserverwatchdog.Start();


                // The download queue is handled on its own thread. stop() aborts it.
                ThreadStart dth = new ThreadStart(processDownloadQueue);
                downloadThread = new Thread(dth);
                downloadThread.Start();

                runTimer.Start();
                playerTimeTimer.Start();

                usbrefresh.Start();

                // Starts the first background build of the poster lists. Until it fills
                // cachedMovies, those stacks stay empty.
                startRefreshDisplayObjectThread();

                isrunning = true;

                if (Properties.Settings.Default.ShowSettingsOnStartup)
                {
                    showSettings();
                }
            }
            LogWriter.WriteLine("controller is running.");
        }

        /// <summary>
        /// Sends one status text to every view in every group. Each view is wrapped on its own so
        /// one failure does not skip the others.
        /// </summary>
        private void showStatusMessageOnAll(string message)
        {
            try
            {
                foreach (var tempdisplayGroup in DisplayGroups)
                {
                    for (int i = 0; i < tempdisplayGroup.views.Count; i++)
                    {
                        try
                        {
                            var mpv = tempdisplayGroup.views[i];
                            mpv.showStatusMessage(message);
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }


        /// <summary>
        /// Runs every 5 s. When auto-reboot is on it reboots if the current second falls within ±5
        /// s of autoRebootTime, on a listed weekday (Weekly) or a listed day of the month
        /// (Monthly). After that it refreshes the clock text, or clears it when the clock is
        /// hidden.
        /// </summary>
        private void clocktimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (Properties.Settings.Default.autoReboot)
            {


                DateTime now = DateTime.Now;

                // The weekday test looks for the English DayOfWeek name, for example "Monday", as
                // a substring of autoRebootDays.
                if ((Properties.Settings.Default.autoRebootType == "Weekly") && Properties.Settings.Default.autoRebootDays.Contains(now.DayOfWeek.ToString()))
                {
                    // Fractional seconds are truncated, so the window is whole seconds. With
                    // autoRebootTime 03:00:00 (10800 s) and now 02:59:57 (10797 s): 10797+5=10802
                    // ≥ 10800 and 10797−5=10792 ≤ 10800, so the reboot fires.
                    if (Properties.Settings.Default.autoRebootTime <= TimeSpan.FromSeconds((int)now.TimeOfDay.TotalSeconds + 5))
                    {
                        if (Properties.Settings.Default.autoRebootTime >= TimeSpan.FromSeconds((int)now.TimeOfDay.TotalSeconds - 5))
                        {
                            LogWriter.WriteLine("System Will Reboot per Auto-Reboot schedule");
                            Thread.Sleep(1000);
                            reboot();
                        }
                    }
                }
                if (Properties.Settings.Default.autoRebootType == "Monthly")
                {

                    // The monthly test looks for the day number as text, for example "5", inside
                    // autoRebootDate.
                    if (Properties.Settings.Default.autoRebootDate.Contains(now.Day.ToString()))
                    {
                        if (Properties.Settings.Default.autoRebootTime <= TimeSpan.FromSeconds((int)now.TimeOfDay.TotalSeconds + 5))
                        {
                            if (Properties.Settings.Default.autoRebootTime >= TimeSpan.FromSeconds((int)now.TimeOfDay.TotalSeconds - 5))
                            {
                                LogWriter.WriteLine("System Will Reboot per Auto-Reboot schedule");
                                Thread.Sleep(1000);
                                reboot();
                            }
                        }
                    }
                }
            }


            // Every tick either writes the short time or an empty string, so turning showClock off
            // clears the text by the next tick.
            if (Properties.Settings.Default.showClock)
            {
                showStatusMessageOnAll(DateTime.Now.ToShortTimeString());
            }
            else
            {
                showStatusMessageOnAll("");
            }
        }

        /// <summary>
        /// Checks that the embedded web server is alive and restarts it if the ping fails. Any
        /// existing server thread is aborted first, then a new thread runs startWebServer. The
        /// interval is set to 30 s on each tick, so only the first check comes after 10 s.
        /// </summary>
        private void webserverwatchdog_Elapsed(object sender, ElapsedEventArgs e)
        {

            webserverwatchdog.Interval = 30000;
            webserverstarted = verifyWebServer();
            if (!webserverstarted)
            {
                if (webserverThread != null)
                {
                    try
                    {
                        webserverThread.Abort();
                    }
                    catch { }
                }
                webserv = new ThreadStart(startWebServer);
                webserverThread = new Thread(webserv);
                webserverThread.Start();
            }
        }
        /// <summary>
        /// Fetches ping.html from the local machine on remotePort. The server counts as up only if
        /// the response is longer than 10 characters. An exception, such as a refused connection,
        /// is logged and counts as down. The WebClient is not disposed.
        /// </summary>
        private Boolean verifyWebServer()
        {
            Boolean value = false;
            WebClient wc = new WebClient();
            try
            {
                string res = wc.DownloadString("http://127.0.0.1:" + Properties.Settings.Default.remotePort + "/ping.html");
                if (res.Length > 10)
                {
                    value = true;
                }
                else
                {
                    value = false;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Unable to connect to webserver, restarting webserver. " + ex.Message);
                value = false;
            }
            return value;
        }
        /// <summary>
        /// Builds a new HttpParser on remotePort, starts it and confirms it with a local ping. The
        /// request handlers are attached only when the ping succeeds, so a server that starts but
        /// cannot be reached gets no handlers and is restarted on the next watchdog tick. Every
        /// exception is swallowed.
        /// </summary>
        private void startWebServer()
        {
            try
            {
                http = null;
                Thread.Sleep(100);
                http = new HttpParser(this, Properties.Settings.Default.remotePort);
                Thread.Sleep(100);
                // The result of startWebserver is overwritten at once by the ping result, so only
                // the ping decides whether the server counts as started.
                webserverstarted = http.startWebserver();

                webserverstarted = verifyWebServer();

                if (webserverstarted)
                {
                    http.input += new EventHandler(http_input);
                    http.showWebPage += new EventHandler(http_showWebPage);
                    http.showPoster += new EventHandler(http_showPoster);
                    http.showUserPoster += new EventHandler(http_showUserPoster);
                    http.showGame += new EventHandler(http_showGame);
                    http.selectCustomList += new EventHandler(http_selectCustomList);
                    http.cachePoster += new EventHandler(http_cachePoster);
                    http.copyPoster += new EventHandler(http_copyPoster);
                }

            }
            catch { }
        }
        /// <summary>
        /// Every 5 s, while the USB device is not connected, tries Device.Connect. On a new
        /// connection it sends two fixed commands, 249 then 248, both with argument 0. Once
        /// connected nothing happens until usbConnected is cleared somewhere else.
        /// </summary>
        private void usbrefresh_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!usbConnected)
            {
                usbConnected = Device.Connect();
                if (usbConnected)
                {
                    sendUSBCommand(249, 0);
                    sendUSBCommand(248, 0);
                }
            }
        }


        /// <summary>
        /// For each id, disables the movie in the cache and then adds it to the blacklist, passing
        /// false as the second argument of add.
        /// </summary>
        public void addToBlackList(string[] imdbids)
        {
            foreach (string imdbid in imdbids)
            {
                CustomLists.disableFromCache(imdbid);
                blackListedMovies.add(imdbid, false);
            }
        }
        /// <summary>
        /// Reverses addToBlackList for one id: re-enables it in the cache and removes it from the
        /// blacklist, passing the same false flag.
        /// </summary>
        public void removeFromBlackList(string imdbid)
        {
            CustomLists.enableFromCache(imdbid);
            blackListedMovies.remove(imdbid, false);
        }

        /// <summary>
        /// Shows the web page named in the request on every view and clears the time display. If e
        /// is not an InputEventArgs, the cast throws inside the per-view try, and the failure is
        /// swallowed.
        /// </summary>
        private void http_showWebPage(object sender, EventArgs e)
        {
            try
            {
                foreach (var tempdisplayGroup in DisplayGroups)
                {
                    for (int i = 0; i < tempdisplayGroup.views.Count; i++)
                    {
                        try
                        {
                            var mpv = tempdisplayGroup.views[i];
                            mpv.showWebPage(((InputEventArgs)e).input);
                            mpv.updateTimeDelegate(0, "", "", false);
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Passes the raw request input string straight to nfo_tools.copyPoster along with
        /// statusMessages.
        /// </summary>
        private void http_copyPoster(object sender, EventArgs e)
        {
            string the = ((InputEventArgs)e).input;
            nfo_tools.copyPoster(statusMessages, the);
        }

        /// <summary>
        /// Takes the game id by removing every "gdb" from the input and parsing the rest. For
        /// example, "gdb123" becomes 123. Input that is not numeric throws FormatException, which
        /// is not caught here.
        /// </summary>
        private void http_showGame(object sender, EventArgs e)
        {
            int ID = System.Convert.ToInt32(((InputEventArgs)e).input.Replace("gdb", ""));
            updateGameDisplay(getPosterDisplayObjectByGameID(ID));
        }


        /// <summary>
        /// Decodes only two escapes: "%5C" becomes a backslash and "%20" becomes a space. For
        /// example, "Posters%5CMy%20Show" becomes "Posters\My Show". Other percent codes are left
        /// as they are.
        /// </summary>
        private void http_showUserPoster(object sender, EventArgs e)
        {
            string posterLabel = ((InputEventArgs)e).input;
            posterLabel = posterLabel.Replace("%5C", "\\");
            posterLabel = posterLabel.Replace("%20", " ");
            showUserPoster(posterLabel);
        }

        /// <summary>
        /// Shuts down in a fixed order: plugin listeners, both timers, the list and download
        /// threads, then the web server. It clears isrunning and hides and disposes ni. Everything
        /// runs in one try, so the first exception, for example a null http, skips every later
        /// step, including clearing isrunning.
        /// </summary>
        public void stop()
        {
            try
            {
                foreach (var plugin in activePlugins)
                {
                    plugin.stopListening();
                }
                runTimer.Stop();
                playerTimeTimer.Stop();
                createMovieListThread.Abort();
                downloadThread.Abort();
                http.stopWebserver();
                isrunning = false;
                ni.Visible = false;
                ni.Dispose();
            }
            catch { }
        }
        /// <summary>
        /// Aborts any earlier cache-loading thread and starts a new one, so only the newest load
        /// fills cachedMovies. Abort on a null thread is swallowed.
        /// </summary>
        public void startRefreshDisplayObjectFromCacheThread()
        {
            try
            {
                createMovieCacheThread.Abort();
            }
            catch { }
            createMovieCacheThread = new Thread(refreshDisplayObjectListFromCache);
            createMovieCacheThread.Start();
        }
        /// <summary>
        /// Rebuilds cachedMovies from the on-disk cache in random order. cachedListDownloading is
        /// true while this runs. If loading throws, the flag stays true and movieindex has already
        /// been reset to 0.
        /// </summary>
        private void refreshDisplayObjectListFromCache()
        {
            movieindex = 0;
            try
            {
                cachedListDownloading = true;

                List<posterListObject> slist = nfo_tools.getPosterDisplayListFromCache();

                nfo_tools.Shuffle(slist);

                // Stack pops in reverse list order, which does not matter here because the list
                // was just shuffled.
                cachedMovies = new Stack<posterListObject>(slist);

                cachedListDownloading = false;
                LogWriter.WriteLine("Cached Posters List Ready");
            }
            catch { }
        }
        /// <summary>
        /// Aborts a running list thread up to 10 times, with a 100 ms pause after each attempt,
        /// about one second at most. It then starts a new refreshDisplayObjectList thread. A thread
        /// in any state other than Running, such as sleeping, is not aborted.
        /// </summary>
        public void startRefreshDisplayObjectThread()
        {
            try
            {
                int i = 0;
                while ((createMovieListThread != null) && ((createMovieListThread.ThreadState == System.Threading.ThreadState.Running) && (i < 10)))
                {
                    i++;
                    createMovieListThread.Abort();
                    System.Threading.Thread.Sleep(100);
                }
                createMovieListThread = null;
                createMovieListThread = new Thread(refreshDisplayObjectList);
                createMovieListThread.Start();
            }
            catch { }
        }
        /// <summary>
        /// Rebuilds all poster sources: it empties cachedMovies, starts the cache reload, fetches
        /// the online list chosen by posterListType, then adds user and time-travel posters when
        /// enabled. Being async void, its exceptions are not seen by the thread that started it.
        /// </summary>
        private async void refreshDisplayObjectList()
        {
            LogWriter.WriteLine("Getting Updated Cached Poster List");
            // Picks the group for the next page. The first run, when nextgrp is null, uses
            // DisplayGroups[0], and every later run uses DisplayGroups[1]. That index needs at
            // least two groups, otherwise it throws.
            if (Properties.Settings.Default.moviePostersOnNextPage)
            {
                if (nextgrp != null)
                {
                    nextgrp = DisplayGroups[1];
                }
                else
                {
                    nextgrp = DisplayGroups[0];
                }
            }

            cachedMovies = new Stack<posterListObject>();
            // The awaited task only starts the cache thread. It does not wait for the cache to
            // finish loading, so the online fetch below can overlap it.
            await Task.Run(() => { startRefreshDisplayObjectFromCacheThread(); });

            LogWriter.WriteLine("Getting Updated Online Poster List");

            await Task.Run(() => {
                // Types 0, 3 and any unknown value use getPosterListTask. Type 1 uses TMDB,
                // caching at once when immediatelyCacheOnlinePosters is set. Type 2 uses the
                // library, and type 4 uses CouchPotato without caching.
                switch (Properties.Settings.Default.posterListType)
                {
                    case 0:
                        getPosterListTask();
                        break;
                    case 1:
                        getNewPostersListFromTMDB(Properties.Settings.Default.immediatelyCacheOnlinePosters);
                        break;
                    case 2:
                        getNewPostersListFromLibrary();
                        break;
                    case 3:
                        getPosterListTask();
                        break;
                    case 4:
                        getNewPostersListFromCouchPotato(false);
                        break;
                    default:
                        getPosterListTask();
                        break;
                }
            });

            // Clears any status text the fetch left on the views.
            showStatusMessageOnAll("");

            if (Properties.Settings.Default.pullUserPosters)
            {
                addUserPosterToDisplay();
            }

            if (Properties.Settings.Default.pullTimeTravelPosters)
            {
                addTimeTravelPosterToDisplay();
            }

            // movieindex is reset again after all sources are added, so playback restarts from the
            // top of the rebuilt lists.
            movieindex = 0;
            LogWriter.WriteLine("Cached Posters List Ready");
        }

        /// <summary>
        /// Stops and starts only playerTimeTimer. runTimer is left running by both helpers.
        /// </summary>
        private void disableruntimer()
        {
            playerTimeTimer.Stop();
        }

        private void enableruntimer()
        {
            playerTimeTimer.Start();
        }

        /// <summary>
        /// Fires every runTimer interval, 3 s as set in start() and showHomeScreen. It starts
        /// showNowPlayingTask without awaiting it, so a tick can begin before the previous task has
        /// finished.
        /// </summary>
        private async void runTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            showNowPlayingTask();
        }

    }
}
