/*
 * Builds game posters from giantBomb lookups and pushes them to every view in the controller's
 * display groups. updateGameDisplay records the preview URL and status, fills a missing trailer or
 * tagline from the nfo cache, applies default flags from settings, then hands the object to each
 * view. The two static builders download the cover art, resize it to posterWidth by posterHeight
 * and freeze it. If a step inside their try fails, they log it and return whatever was filled in
 * so far.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using PosterUtilities;
using MoviePosterCommon;
using MoviePoster.Properties;
using xbox360MediaInterface;

namespace MoviePoster
{
    public partial class PosterController
    {
        public void updateGameDisplay(PosterDisplayObject display)
        {
            try
            {
                LogWriter.WriteLine("Showing Game Poster for: " + display.title);
                
                // These are taken before the cache merge, so previewUrl keeps the incoming
                // trailerURL even if the display's trailer is replaced below.
                this.previewUrl = display.trailerURL;
                this.posterStatus = display.header;

                // imdbid is the cache key; for games built below it holds the game ID as text.
                if (nfo_tools.isCached(display.imdbid))
                {
                    PosterDisplayObject CachedDisplay = nfo_tools.getPosterDisplayObjectFromCache(display.imdbid, true);
                    // File.Exists is false for any path that isn't an existing local file,
                    // including stream URLs, so such trailers are swapped for the cached one.
                    if (!File.Exists(display.trailerURL))
                        display.trailerURL = CachedDisplay.trailerURL;
                    // Only an empty tagline is replaced; a non-empty one is kept over the cached
                    // value.
                    if (display.tagline.Length <= 0)
                        display.tagline = CachedDisplay.tagline;

                }
                bool TurnDisplayOnForNowPlaying = Settings.Default.TurnDisplayOnForNowPlaying;

                display.applyDefaultFlags(Settings.Default.defaultResolutionFlag, Settings.Default.defaultAudioFlag, Settings.Default.defaultAspectFlag);

                    
                foreach (displayGroup dgrp in this.DisplayGroups)
                {
                    foreach (var View in dgrp.views)
                    {
                            // Every view in every group receives the same object.
                            View.InvokeDisplayUpdate(display, "UpdateUI Game");
                    }
                }
            }
            catch (Exception e)
            {
                // An exception stops the loop, so views after the failing one get no update.
                LogWriter.WriteLine("Error updateing game display - " + e.Message);
            }
        }

        public static PosterDisplayObject getPosterDisplayObjectByGameID(int gameID)
        {
            PosterDisplayObject posterInfo = new PosterDisplayObject();

            // The lookup is outside the try, so its exceptions reach the caller.
            gameData game = xbox360MediaInterface.giantBomb.getGamesDBByID(gameID);
            try
            {
                
                posterInfo = new PosterDisplayObject(game, false);

                // A '+' in the cover URL is rewritten as %20 before downloading.
                byte[] imageBytes = new System.Net.WebClient().DownloadData(game.coverURL.Replace("+", "%20"));

                System.Drawing.Bitmap tempImage = new System.Drawing.Bitmap(32, 32);

                tempImage = new System.Drawing.Bitmap(new System.IO.MemoryStream(imageBytes));

                posterInfo.poster = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(tempImage, posterWidth, posterHeight));

                posterInfo.poster.Freeze();
            }
            catch
            {
                LogWriter.WriteLine("Error getting game art for " + game.title);
            }

            return posterInfo;

           
        }

        public static PosterDisplayObject getPosterDisplayObjectByGame(string gameName, string platform, DateTime? releasedate)
        {
            PosterDisplayObject posterInfo = new PosterDisplayObject();

            gameData game = new gameData();

            List<gameData> games = xbox360MediaInterface.giantBomb.getGamesDBByCriteria(gameName, platform);

            // With several results, the last one whose title matches gameName ignoring case wins.
            // For "HALO" with results "Halo" and "halo", "halo" is chosen. If none match, game
            // stays a new gameData.
            if (games.Count > 1)
            {
                foreach (gameData g in games)
                {
                    if (g.title.ToLower() == gameName.ToLower())
                        game = g;

                }
            }
            else if (games.Count == 1)
            {
                // A single result is used even if its title differs from gameName.
                game = games.ElementAt(0);

            }

                    try
                    {
                        posterInfo.title = game.title;
                        posterInfo.studio = game.developer;
                        // The title doubles as the tagline.
                        posterInfo.tagline = game.title;
                        posterInfo.type = PosterDisplayMediaType.Game;
                        posterInfo.header = PosterDisplayHeader.NowPosting;
                        posterInfo.trailerURL = game.trailer;
                        posterInfo.trailerType = PosterDisplayTrailerType.Stream;
                        posterInfo.ShowMotionPoster = false;
                        posterInfo.resolution = game.resolution;
                        posterInfo.mpaaRating = game.esrb;
                        posterInfo.aspectRatio = 1.85;
                        posterInfo.filename = game.title;

                        posterInfo.released = game.releaseDate;

                        // The game ID goes into imdbid so updateGameDisplay can use it as the
                        // cache key.
                        posterInfo.imdbid = game.thegamedbid.ToString();

                        byte[] imageBytes = new System.Net.WebClient().DownloadData(game.coverURL.Replace("+", "%20"));

                        System.Drawing.Bitmap tempImage = new System.Drawing.Bitmap(32, 32);

                        tempImage = new System.Drawing.Bitmap(new System.IO.MemoryStream(imageBytes));

                        posterInfo.poster = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(tempImage, posterWidth, posterHeight));

                        posterInfo.poster.Freeze();
                    }
                    catch
                    {
                        // posterInfo is still returned, with the fields set before the failure.
                        LogWriter.WriteLine("Error getting game art for " + gameName);
                    }

                return posterInfo;

            


        }
    }
    
}
