/*
 * Runs the remote-control web server and passes its requests on as events. The constructor builds
 * the server on a given port from a `processModule`, a file module that maps URL prefixes to local
 * folders, a multipart body decoder and a listener. It then re-raises the module's events from
 * this class so subscribers only need this object. The constructor does not start anything:
 * `startWebserver` starts the server on the caller's thread, and `stopWebserver` stops the server
 * and aborts the helper threads.
 */
using System;
using System.Threading;
using HttpServer;

namespace MoviePoster
{
    class HttpParser
    {
        #region EVENTS
        public event EventHandler input;
        /// <summary>
        /// Each On method copies the event to a local first, so an unsubscribe between the null
        /// check and the call cannot leave a null delegate to invoke.
        /// </summary>
        protected virtual void OnInput(EventArgs e)
        {
            EventHandler handler = input;
            if (handler != null)
                handler(this, e);
        }

        public event EventHandler showWebPage;
        protected virtual void OnShowWebPage(EventArgs e)
        {
            EventHandler handler = showWebPage;
            if (handler != null)
                handler(this, e);
        }

        public event EventHandler showPoster;
        protected virtual void OnShowPoster(EventArgs e)
        {
            EventHandler handler = showPoster;
            if (handler != null)
                handler(this, e);
        }

        public event EventHandler showGame;
        protected virtual void OnShowGame(EventArgs e)
        {
            EventHandler handler = showGame;
            if (handler != null)
                handler(this, e);
        }

        public event EventHandler showUserPoster;
        protected virtual void OnShowUserPoster(EventArgs e)
        {
            EventHandler handler = showUserPoster;
            if (handler != null)
                handler(this, e);
        }

        public event EventHandler selectCustomList;
        protected virtual void OnSelectCustomList(EventArgs e)
        {
            EventHandler handler = selectCustomList;
            if (handler != null)
                handler(this, e);
        }

        public event EventHandler cachePoster;
        protected virtual void OnCachePoster(EventArgs e)
        {
            EventHandler handler = cachePoster;
            if (handler != null)
                handler(this, e);
        }

        public event EventHandler copyPoster;
        protected virtual void OnCopyPoster(EventArgs e)
        {
            EventHandler handler = copyPoster;
            if (handler != null)
                handler(this, e);
        }

        public event EventHandler disablePoster;
        protected virtual void OnDisablePoster(EventArgs e)
        {
            EventHandler handler = disablePoster;
            if (handler != null)
                handler(this, e);
        }

        public event EventHandler deletePoster;
        protected virtual void OnDeletePoster(EventArgs e)
        {
            EventHandler handler = deletePoster;
            if (handler != null)
                handler(this, e);
        }

        public event EventHandler increaseVolume;
        protected virtual void OnIncreaseVolume(EventArgs e)
        {
            EventHandler handler = increaseVolume;
            if (handler != null)
                handler(this, e);
        }

        public event EventHandler decreaseVolume;
        protected virtual void OnDecreaseVolume(EventArgs e)
        {
            EventHandler handler = decreaseVolume;
            if (handler != null)
                handler(this, e);
        }

        public event EventHandler setMute;
        protected virtual void OnSetMute(EventArgs e)
        {
            EventHandler handler = setMute;
            if (handler != null)
                handler(this, e);
        }

        #endregion
        /// <summary>
        /// Created with the object rather than inside the constructor's try, so `run` and
        /// `stopWebserver` always have a server even if setup failed.
        /// </summary>
        Server server = new Server();
        public HttpParser(PosterController c, int port)
        {
            try
            {
                HttpServer.Modules.FileModule fileModule = new HttpServer.Modules.FileModule();
                HttpServer.Modules.FileModule defaultfileModule = new HttpServer.Modules.FileModule();
                processModule pmodule = new processModule(c);
                
                // Only these nine module events are wired, each to a handler that re-raises the
                // matching event of this class.
                pmodule.deletePoster += new EventHandler(processmodule_deletePoster);
                pmodule.input += new EventHandler(processmodule_input);
                pmodule.showPoster += new EventHandler(processmodule_showPoster);
                pmodule.showWebpage += new EventHandler(processmodule_showWebpage);
                pmodule.showUserPoster += new EventHandler(processmodule_showUserPoster);
                pmodule.selectCustomList += new EventHandler(processmodule_selectCustomList);
                pmodule.cachePoster += new EventHandler(processmodule_cachePoster);
                pmodule.showGame += new EventHandler(processmodule_showGame);
                pmodule.copyPoster += new EventHandler(processmodule_copyPoster);

                // "/" is registered twice, here with the temp root and again below with the
                // Webserver folder, and registration order is kept as written.
                fileModule.Resources.Add(new HttpServer.Resources.FileResources("/", locations.webTempRoot));
                fileModule.Resources.Add(new HttpServer.Resources.FileResources("/temp", locations.webTempRoot));
                // Falls back to the "Default" theme folder when the configured theme folder does
                // not exist. For example, a Theme setting naming a deleted folder serves "/theme"
                // from Default.
                string selectedTheme = System.IO.Path.Combine(locations.themeLocation,Properties.Settings.Default.Theme);
                if (!System.IO.Directory.Exists(selectedTheme))
                {
                    selectedTheme=System.IO.Path.Combine (locations.defaultThemesPath , "Default");
                }
                fileModule.Resources.Add(new HttpServer.Resources.FileResources("/theme", selectedTheme));
                fileModule.Resources.Add(new HttpServer.Resources.FileResources("/mediastore", locations.mediaStoreLocation));
                fileModule.Resources.Add(new HttpServer.Resources.FileResources("/movies", System.IO.Path.Combine( locations.cacheRootLocation,"Movies")));
                fileModule.Resources.Add(new HttpServer.Resources.FileResources("/trivia", locations.triviaCacheLocation));
                fileModule.Resources.Add(new HttpServer.Resources.FileResources("/custom", locations.customCacheLocation));
                fileModule.Resources.Add(new HttpServer.Resources.FileResources("/special", locations.specialCacheLocation));
                fileModule.Resources.Add(new HttpServer.Resources.FileResources("/game", locations.gameCacheLocation));
                // These two paths are built from the current directory at construction time, so
                // they depend on the working directory when the parser is created.
                fileModule.Resources.Add(new HttpServer.Resources.FileResources("/plugins", System.Environment.CurrentDirectory + "\\Plugins\\"));
                fileModule.Resources.Add(new HttpServer.Resources.FileResources("/", System.Environment.CurrentDirectory + "\\Webserver\\"));
                server.MaxContentSize = 10000000000000000;
                    server.Add(pmodule);
                    server.Add(fileModule);
                    server.Add(new HttpServer.BodyDecoders.MultiPartDecoder());
                    // `IPAddress.Any` binds the listener on every IPv4 interface at the given
                    // port.
                    server.Add(HttpServer.HttpListener.Create(System.Net.IPAddress.Any, port));

            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the object is still built and the thread
                // below is still created.
                PosterController.LogWriter.WriteLine("Unable to start remote control webserver - " + ex.Message);
            }
            // The thread is created but not started here. Being a background thread, it does not
            // keep the process alive.
            webthread = new Thread(this.voidrun);
            webthread.IsBackground = true;
        }

        /// <summary>
        /// Each forwarding handler passes the module's `EventArgs` through unchanged, so
        /// subscribers get the original data with this parser as sender.
        /// </summary>
        private void processmodule_showWebpage(object sender, EventArgs e)
        {
            OnShowWebPage(e);
        }


        private void processmodule_copyPoster(object sender, EventArgs e)
        {
            OnCopyPoster(e);
        }

        private void processmodule_showGame(object sender, EventArgs e)
        {
            OnShowGame(e);
        }

        private void processmodule_showUserPoster(object sender, EventArgs e)
        {
            OnShowUserPoster(e);
        }

        private void processmodule_cachePoster(object sender, EventArgs e)
        {
            OnCachePoster(e);
        }

        private void processmodule_selectCustomList(object sender, EventArgs e)
        {
            OnSelectCustomList(e);
        }

        private void processmodule_showPoster(object sender, EventArgs e)
        {
            OnShowPoster(e);
        }



        private void processmodule_input(object sender, EventArgs e)
        {
            OnInput(e);
        }






        private void processmodule_deletePoster(object sender, EventArgs e)
        {
            OnDeletePoster(e);
        }

        private Thread webthread;
        /// <summary>
        /// Wraps `run` to match the `ThreadStart` signature, discarding its bool result.
        /// </summary>
        private void voidrun()
        {
            run();
        }
        /// <summary>
        /// Returns the result of `Start`, or false when starting throws. In that case it logs the
        /// error and tries to stop the server, ignoring any further errors.
        /// </summary>
        private bool run()
        {
            bool ret = false;
                try
                {
                    
                    ret= server.Start(5);
                    PosterController.LogWriter.WriteLine("Remote control webserver is running on port " + Properties.Settings.Default.remotePort.ToString() + ".");
                }
                catch (Exception ex)
                {
                    ret = false;
                    PosterController.LogWriter.WriteLine("Unable to start remote control webserver - " + ex.Message);
                    try
                    {
                        server.Stop(false);
                    }
                    catch { }
                }
            return ret;
        }
        private Thread webserverWatcher; 
        /// <summary>
        /// Polls every 10 seconds and, whenever the server reports it is not started, starts a new
        /// background thread running `run`. The loop never ends by itself.
        /// </summary>
        private void watchWeb()
        {
            while (true)
            {

                if (!server._isStarted)
                {
                    webthread = new Thread(this.voidrun);
                    webthread.IsBackground = true;
                    webthread.Start();
                    
                }
                Thread.Sleep(10000);
            }
        }

        /// <summary>
        /// Starts the server synchronously on the caller's thread and returns whether `Start`
        /// succeeded.
        /// </summary>
        public bool startWebserver()
        {
            return run();
        }
        public void startWebserver_old()
        {
            // This watcher thread is not marked as background, so it keeps the process alive until
            // it is aborted.
            webserverWatcher = new Thread(this.watchWeb);
            webserverWatcher.Start();
        }
        /// <summary>
        /// Stop errors are ignored. Both aborts share one try, so an exception from aborting
        /// `webthread` skips the watcher abort, and a watcher that was never created throws there
        /// and is silently caught.
        /// </summary>
        public void stopWebserver()
        {
            try
            {
                server.Stop(true);
            }
            catch { }
            try { 
            webthread.Abort();
            webserverWatcher.Abort();
            }
            catch {}
        }

    }
}
