//------------------------------------------------------------------------------
// The application settings, in the form Visual Studio's settings designer
// generates (one setting per two lines here). Every setting is user scoped; its
// default is the attribute's value. Save, Reload and Upgrade come from
// ApplicationSettingsBase.
//------------------------------------------------------------------------------

using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Xml;

namespace MoviePoster.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGenerated]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    public sealed partial class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default { get { return defaultInstance; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool AutoPlayTrailers { get { return ((bool)(this["AutoPlayTrailers"])); } set { this["AutoPlayTrailers"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool CheckForUpdates { get { return ((bool)(this["CheckForUpdates"])); } set { this["CheckForUpdates"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool CycleBanner { get { return ((bool)(this["CycleBanner"])); } set { this["CycleBanner"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool DownloadTrailersToCache { get { return ((bool)(this["DownloadTrailersToCache"])); } set { this["DownloadTrailersToCache"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool MuteOn { get { return ((bool)(this["MuteOn"])); } set { this["MuteOn"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("True")]
        public bool Rating_G { get { return ((bool)(this["Rating_G"])); } set { this["Rating_G"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("True")]
        public bool Rating_PG { get { return ((bool)(this["Rating_PG"])); } set { this["Rating_PG"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("True")]
        public bool Rating_PG13 { get { return ((bool)(this["Rating_PG13"])); } set { this["Rating_PG13"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("True")]
        public bool Rating_NC17 { get { return ((bool)(this["Rating_NC17"])); } set { this["Rating_NC17"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("True")]
        public bool Rating_R { get { return ((bool)(this["Rating_R"])); } set { this["Rating_R"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("True")]
        public bool Rating_NR { get { return ((bool)(this["Rating_NR"])); } set { this["Rating_NR"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("True")]
        public bool Rating_Unknown { get { return ((bool)(this["Rating_Unknown"])); } set { this["Rating_Unknown"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool ShowConnectionStatus { get { return ((bool)(this["ShowConnectionStatus"])); } set { this["ShowConnectionStatus"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool ShowRegistrationOnStartup { get { return ((bool)(this["ShowRegistrationOnStartup"])); } set { this["ShowRegistrationOnStartup"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool ShowSettingsOnStartup { get { return ((bool)(this["ShowSettingsOnStartup"])); } set { this["ShowSettingsOnStartup"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool ShowTrailerIcon { get { return ((bool)(this["ShowTrailerIcon"])); } set { this["ShowTrailerIcon"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool ShowTriviaSlides { get { return ((bool)(this["ShowTriviaSlides"])); } set { this["ShowTriviaSlides"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool TurnDisplayOnForNowPlaying { get { return ((bool)(this["TurnDisplayOnForNowPlaying"])); } set { this["TurnDisplayOnForNowPlaying"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("True")]
        public bool UpgradeRequired { get { return ((bool)(this["UpgradeRequired"])); } set { this["UpgradeRequired"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool UseCustomFolder { get { return ((bool)(this["UseCustomFolder"])); } set { this["UseCustomFolder"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool UseEventGhostControl { get { return ((bool)(this["UseEventGhostControl"])); } set { this["UseEventGhostControl"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool UseMotionPosters { get { return ((bool)(this["UseMotionPosters"])); } set { this["UseMotionPosters"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool UseSerialControl { get { return ((bool)(this["UseSerialControl"])); } set { this["UseSerialControl"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool allowMousemoveHide { get { return ((bool)(this["allowMousemoveHide"])); } set { this["allowMousemoveHide"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool autoPurge { get { return ((bool)(this["autoPurge"])); } set { this["autoPurge"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool autoReboot { get { return ((bool)(this["autoReboot"])); } set { this["autoReboot"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool cachePluginThumb { get { return ((bool)(this["cachePluginThumb"])); } set { this["cachePluginThumb"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool dimForNowPlaying { get { return ((bool)(this["dimForNowPlaying"])); } set { this["dimForNowPlaying"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool enableLog { get { return ((bool)(this["enableLog"])); } set { this["enableLog"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool logToConsole { get { return ((bool)(this["logToConsole"])); } set { this["logToConsole"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("True")]
        public bool getPostersFromCache { get { return ((bool)(this["getPostersFromCache"])); } set { this["getPostersFromCache"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool getPostersFromCouchPotato { get { return ((bool)(this["getPostersFromCouchPotato"])); } set { this["getPostersFromCouchPotato"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool getPostersFromRadarr { get { return ((bool)(this["getPostersFromRadarr"])); } set { this["getPostersFromRadarr"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool getPostersFromSonarr { get { return ((bool)(this["getPostersFromSonarr"])); } set { this["getPostersFromSonarr"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("True")]
        public bool getPostersFromTMDB { get { return ((bool)(this["getPostersFromTMDB"])); } set { this["getPostersFromTMDB"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool getRelatedPosters { get { return ((bool)(this["getRelatedPosters"])); } set { this["getRelatedPosters"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool getposterlistfrompluginlibrary { get { return ((bool)(this["getposterlistfrompluginlibrary"])); } set { this["getposterlistfrompluginlibrary"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool getposterlistfromredbox { get { return ((bool)(this["getposterlistfromredbox"])); } set { this["getposterlistfromredbox"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool immediatelyCacheOnlinePosters { get { return ((bool)(this["immediatelyCacheOnlinePosters"])); } set { this["immediatelyCacheOnlinePosters"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool moviePostersOnNextPage { get { return ((bool)(this["moviePostersOnNextPage"])); } set { this["moviePostersOnNextPage"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool paused { get { return ((bool)(this["paused"])); } set { this["paused"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool preferUHDposters { get { return ((bool)(this["preferUHDposters"])); } set { this["preferUHDposters"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool pullTimeTravelPosters { get { return ((bool)(this["pullTimeTravelPosters"])); } set { this["pullTimeTravelPosters"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool pullUserPosters { get { return ((bool)(this["pullUserPosters"])); } set { this["pullUserPosters"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool renderat4k { get { return ((bool)(this["renderat4k"])); } set { this["renderat4k"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool saveToCache { get { return ((bool)(this["saveToCache"])); } set { this["saveToCache"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool showClock { get { return ((bool)(this["showClock"])); } set { this["showClock"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool tmdbNowPlaying { get { return ((bool)(this["tmdbNowPlaying"])); } set { this["tmdbNowPlaying"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool tmdbPopular { get { return ((bool)(this["tmdbPopular"])); } set { this["tmdbPopular"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool tmdbTopRated { get { return ((bool)(this["tmdbTopRated"])); } set { this["tmdbTopRated"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("True")]
        public bool tmdbUpcoming { get { return ((bool)(this["tmdbUpcoming"])); } set { this["tmdbUpcoming"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool useCustomList { get { return ((bool)(this["useCustomList"])); } set { this["useCustomList"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool useShowtimes { get { return ((bool)(this["useShowtimes"])); } set { this["useShowtimes"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool useTriviaSubfolders { get { return ((bool)(this["useTriviaSubfolders"])); } set { this["useTriviaSubfolders"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("0")]
        public int AutoPlayDelay { get { return ((int)(this["AutoPlayDelay"])); } set { this["AutoPlayDelay"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("0")]
        public int CouchPotatoPort { get { return ((int)(this["CouchPotatoPort"])); } set { this["CouchPotatoPort"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("10")]
        public int CustomFrequency { get { return ((int)(this["CustomFrequency"])); } set { this["CustomFrequency"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("0")]
        public int EventGhostPort { get { return ((int)(this["EventGhostPort"])); } set { this["EventGhostPort"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("2")]
        public int MaxConcurrentTrailerDownloads { get { return ((int)(this["MaxConcurrentTrailerDownloads"])); } set { this["MaxConcurrentTrailerDownloads"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("9600")]
        public int SerialBaud { get { return ((int)(this["SerialBaud"])); } set { this["SerialBaud"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("8")]
        public int SerialBits { get { return ((int)(this["SerialBits"])); } set { this["SerialBits"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("22")]
        public int TrailerDownloadFmt { get { return ((int)(this["TrailerDownloadFmt"])); } set { this["TrailerDownloadFmt"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("5")]
        public int TrailerFrequency { get { return ((int)(this["TrailerFrequency"])); } set { this["TrailerFrequency"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("10")]
        public int TriviaFrequency { get { return ((int)(this["TriviaFrequency"])); } set { this["TriviaFrequency"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("30")]
        public int daysToKeepPosters { get { return ((int)(this["daysToKeepPosters"])); } set { this["daysToKeepPosters"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("2")]
        public int fadeTimeSecs { get { return ((int)(this["fadeTimeSecs"])); } set { this["fadeTimeSecs"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("50")]
        public int minimumPosters { get { return ((int)(this["minimumPosters"])); } set { this["minimumPosters"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("5")]
        public int numReatedPostersToGet { get { return ((int)(this["numReatedPostersToGet"])); } set { this["numReatedPostersToGet"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("2")]
        public int nowPlayingPageLimit { get { return ((int)(this["nowPlayingPageLimit"])); } set { this["nowPlayingPageLimit"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("2")]
        public int popularPageLimit { get { return ((int)(this["popularPageLimit"])); } set { this["popularPageLimit"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("2")]
        public int topRatedPageLimit { get { return ((int)(this["topRatedPageLimit"])); } set { this["topRatedPageLimit"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("2")]
        public int upcomingPageLimit { get { return ((int)(this["upcomingPageLimit"])); } set { this["upcomingPageLimit"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("0")]
        public int posterListType { get { return ((int)(this["posterListType"])); } set { this["posterListType"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("0")]
        public int radarrPort { get { return ((int)(this["radarrPort"])); } set { this["radarrPort"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("0")]
        public int sonarrPort { get { return ((int)(this["sonarrPort"])); } set { this["sonarrPort"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("1")]
        public int redboxnewreleasespages { get { return ((int)(this["redboxnewreleasespages"])); } set { this["redboxnewreleasespages"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("8081")]
        public int remotePort { get { return ((int)(this["remotePort"])); } set { this["remotePort"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("10")]
        public int showtimeFrequency { get { return ((int)(this["showtimeFrequency"])); } set { this["showtimeFrequency"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("30")]
        public int upcomingPosterInterval { get { return ((int)(this["upcomingPosterInterval"])); } set { this["upcomingPosterInterval"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("22")]
        public int youtubefmt { get { return ((int)(this["youtubefmt"])); } set { this["youtubefmt"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("0")]
        public int mouseHideX { get { return ((int)(this["mouseHideX"])); } set { this["mouseHideX"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("0")]
        public int mouseHideY { get { return ((int)(this["mouseHideY"])); } set { this["mouseHideY"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("0")]
        public int mPlayerAudioDevice { get { return ((int)(this["mPlayerAudioDevice"])); } set { this["mPlayerAudioDevice"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("5")]
        public double autoPurgeProtectRating { get { return ((double)(this["autoPurgeProtectRating"])); } set { this["autoPurgeProtectRating"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("2.35")]
        public double defaultAspectFlag { get { return ((double)(this["defaultAspectFlag"])); } set { this["defaultAspectFlag"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("0.5")]
        public decimal fadePercent { get { return ((decimal)(this["fadePercent"])); } set { this["fadePercent"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("00:00:00")]
        public TimeSpan autoRebootTime { get { return ((TimeSpan)(this["autoRebootTime"])); } set { this["autoRebootTime"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
        public string CouchPotatoServer { get { return ((string)(this["CouchPotatoServer"])); } set { this["CouchPotatoServer"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
        public string CouchPotatoUsername { get { return ((string)(this["CouchPotatoUsername"])); } set { this["CouchPotatoUsername"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
        public string CouchPotatoPassword { get { return ((string)(this["CouchPotatoPassword"])); } set { this["CouchPotatoPassword"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
        public string CustomFolderLocation { get { return ((string)(this["CustomFolderLocation"])); } set { this["CustomFolderLocation"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
        public string DisplayOnString { get { return ((string)(this["DisplayOnString"])); } set { this["DisplayOnString"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
        public string DisplayOffString { get { return ((string)(this["DisplayOffString"])); } set { this["DisplayOffString"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
        public string EventGhostIP { get { return ((string)(this["EventGhostIP"])); } set { this["EventGhostIP"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
        public string EventGhostPassword { get { return ((string)(this["EventGhostPassword"])); } set { this["EventGhostPassword"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("COM1")]
        public string SerialPort { get { return ((string)(this["SerialPort"])); } set { this["SerialPort"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("None")]
        public string SerialParity { get { return ((string)(this["SerialParity"])); } set { this["SerialParity"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("One")]
        public string SerialStop { get { return ((string)(this["SerialStop"])); } set { this["SerialStop"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("None")]
        public string SerialHandshake { get { return ((string)(this["SerialHandshake"])); } set { this["SerialHandshake"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("#FFFFFF")]
        public string TextColorHex { get { return ((string)(this["TextColorHex"])); } set { this["TextColorHex"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
        public string TheaterInfoTagline { get { return ((string)(this["TheaterInfoTagline"])); } set { this["TheaterInfoTagline"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("Default")]
        public string Theme { get { return ((string)(this["Theme"])); } set { this["Theme"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
        public string TriviaSourceFolder { get { return ((string)(this["TriviaSourceFolder"])); } set { this["TriviaSourceFolder"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("Weekly")]
        public string autoRebootType { get { return ((string)(this["autoRebootType"])); } set { this["autoRebootType"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("Cache")]
        public string cacheLocation { get { return ((string)(this["cacheLocation"])); } set { this["cacheLocation"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
        public string cookieFilePath { get { return ((string)(this["cookieFilePath"])); } set { this["cookieFilePath"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
        public string customListName { get { return ((string)(this["customListName"])); } set { this["customListName"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("dtshd_ma")]
        public string defaultAudioFlag { get { return ((string)(this["defaultAudioFlag"])); } set { this["defaultAudioFlag"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("1080")]
        public string defaultResolutionFlag { get { return ((string)(this["defaultResolutionFlag"])); } set { this["defaultResolutionFlag"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("#FFFFFF")]
        public string defaultTextColorHex { get { return ((string)(this["defaultTextColorHex"])); } set { this["defaultTextColorHex"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("Segoe UI")]
        public string defaultTextFont { get { return ((string)(this["defaultTextFont"])); } set { this["defaultTextFont"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("en")]
        public string language { get { return ((string)(this["language"])); } set { this["language"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
        public string radarrServer { get { return ((string)(this["radarrServer"])); } set { this["radarrServer"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
        public string radarrApiKey { get { return ((string)(this["radarrApiKey"])); } set { this["radarrApiKey"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
        public string sonarrServer { get { return ((string)(this["sonarrServer"])); } set { this["sonarrServer"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
        public string sonarrApiKey { get { return ((string)(this["sonarrApiKey"])); } set { this["sonarrApiKey"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("Segoe UI")]
        public string textFont { get { return ((string)(this["textFont"])); } set { this["textFont"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("#FFFFFF")]
        public string timeClockColor { get { return ((string)(this["timeClockColor"])); } set { this["timeClockColor"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("Segoe UI")]
        public string timeClockFont { get { return ((string)(this["timeClockFont"])); } set { this["timeClockFont"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("#FFFFFF")]
        public string timeTextColor { get { return ((string)(this["timeTextColor"])); } set { this["timeTextColor"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("Segoe UI")]
        public string timeTextFont { get { return ((string)(this["timeTextFont"])); } set { this["timeTextFont"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
        public string userBannerFile { get { return ((string)(this["userBannerFile"])); } set { this["userBannerFile"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("")]
        public string userPosterFile { get { return ((string)(this["userPosterFile"])); } set { this["userPosterFile"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><string>Action</string><string>Adventure</string><string>Animation</string><string>Comedy</string><string>Crime</string><string>Documentary</string><string>Drama</string><string>Family</string><string>Fantasy</string><string>History</string><string>Horror</string><string>Music</string><string>Mystery</string><string>Romance</string><string>Science Fiction</string><string>TV Movie</string><string>Thriller</string><string>War</string><string>Western</string><string></string><string>Unknown</string></ArrayOfString>")]
        public StringCollection GenreList { get { return ((StringCollection)(this["GenreList"])); } set { this["GenreList"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><string>Action</string><string>Adventure</string><string>Animation</string><string>Comedy</string><string>Crime</string><string>Documentary</string><string>Drama</string><string>Family</string><string>Fantasy</string><string>History</string><string>Horror</string><string>Music</string><string>Mystery</string><string>Romance</string><string>Science Fiction</string><string>TV Movie</string><string>Thriller</string><string>War</string><string>Western</string><string></string><string>Unknown</string></ArrayOfString>")]
        public StringCollection Genres { get { return ((StringCollection)(this["Genres"])); } set { this["Genres"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><string>Fade</string></ArrayOfString>")]
        public StringCollection Transistions { get { return ((StringCollection)(this["Transistions"])); } set { this["Transistions"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public StringCollection triviaSubFolders { get { return ((StringCollection)(this["triviaSubFolders"])); } set { this["triviaSubFolders"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><string>US</string></ArrayOfString>")]
        public StringCollection tmdbProductionCountries { get { return ((StringCollection)(this["tmdbProductionCountries"])); } set { this["tmdbProductionCountries"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public StringCollection autoRebootDays { get { return ((StringCollection)(this["autoRebootDays"])); } set { this["autoRebootDays"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public StringCollection autoRebootDate { get { return ((StringCollection)(this["autoRebootDate"])); } set { this["autoRebootDate"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("<displays />"), SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public XmlDocument defaultDisplayConfig { get { return ((XmlDocument)(this["defaultDisplayConfig"])); } set { this["defaultDisplayConfig"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("<displaygroups />"), SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public XmlDocument defaultDisplayGroupConfig { get { return ((XmlDocument)(this["defaultDisplayGroupConfig"])); } set { this["defaultDisplayGroupConfig"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("<showtimes />"), SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public XmlDocument defaultShowtimes { get { return ((XmlDocument)(this["defaultShowtimes"])); } set { this["defaultShowtimes"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("<Trailers />"), SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public XmlDocument defaultDownloadQueue { get { return ((XmlDocument)(this["defaultDownloadQueue"])); } set { this["defaultDownloadQueue"] = value; } }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("<ircommands />"), SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public XmlDocument defaultIrCodes { get { return ((XmlDocument)(this["defaultIrCodes"])); } set { this["defaultIrCodes"] = value; } }

    }
}
