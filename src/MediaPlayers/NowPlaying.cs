/*
 * Tracks the song shown by the user's selected media player and sends that player its playback
 * commands. The selected player id is a static value shared by every instance; each switch in the
 * class reads it to pick a window class, a process name or a helper object. RefreshSong fills the
 * track fields in one of two ways: ids 1, 4 and 6 hand off to a helper object, and the other ids
 * read a window or process title through a *FromTitle method that strips the player's own name.
 * The transport methods route each command to a window message, to a helper call, or to a relaunch
 * of the running executable with a command switch. ChangePlayer has to run after a switch so the
 * helpers exist, because every helper branch skips its call while its object is null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;
using ZensaLix.GUI;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.MediaPlayers
{
    /// <summary>
    /// One instance holds the fields of the current track and the helper objects. The player
    /// selection and the scratch values used during window enumeration are static, so they are
    /// shared across instances.
    /// </summary>
    internal sealed class NowPlaying
    {
        /// <summary>
        /// Player ids as MyMediaPlayer holds them; Player gives the name of each id.
        /// </summary>
        internal enum MediaPlayerType
        {
            /// <summary>
            /// Zero means no player is selected. The MyMediaPlayer setter clears the status bar
            /// label when this value is chosen, and ChangePlayer's default branch drops all three
            /// helper objects for it.
            /// </summary>
            None = 0,
            /// <summary>
            /// Only id 1 has a named member. Ids 2 to 20 appear as bare integer literals in the
            /// switches below, so a new player needs a case in each switch that should handle it.
            /// </summary>
            Winamp = 1
        }

        // Supported Media Players
        #region Winamp Paths and Info
        // For Winamp Support
        internal static string WinampM3U = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Winamp\\Winamp.m3u";
        /// <summary>
        /// Static field initializers run once, when the type is first used, so these two strings
        /// keep the Language text from that moment.
        /// </summary>
        internal static string WinampMessage1 = Language.IsBouncingToSong;
        internal static string WinampMessage2 = Language.IsBouncingForUserToSong;
        /// <summary>
        /// Built from the Program Files folder when the type is initialized. GetWinampFile and
        /// GetWinampFolder test this path first and fall back to WinampRealPath.
        /// </summary>
        internal static string WinampPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Winamp\\Winamp.exe";
        /// <summary>
        /// Passed as the second argument to the helper Search calls for ids 1, 4 and 6 alike, not
        /// only to the id-1 helper.
        /// </summary>
        internal static int WinampPlaylistMax = 20;
        /// <summary>
        /// Ends with a separator, unlike the folder that GetWinampFolder derives from WinampPath,
        /// so the two candidates differ in their trailing backslash.
        /// </summary>
        internal static string WinampRealPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Winamp\\";
        internal static bool WinampStyle1 = true;
        internal static bool WinampStyle2 = true;
        internal static bool UseRandomNowPlaying;
        /// <summary>
        /// The track fields below are written through the properties, by ParseNowPlaying and by
        /// RefreshSong. ResetVariables returns all of them except lastHandle and lastSong to empty
        /// or zero.
        /// </summary>
        private string album = string.Empty;
        private string artist = string.Empty;
        private int bitrate;
        private string comment = string.Empty;
        private long duration;
        private long filesize;
        private string frequency = string.Empty;
        private string fullTitle = string.Empty;
        private string genre = string.Empty;
        private long length;
        private IntPtr lastHandle = IntPtr.Zero;
        /// <summary>
        /// RefreshSong checks the prefix of this value to decide whether the id-1 helper must
        /// re-read the title on every refresh.
        /// </summary>
        private string lastSong = string.Empty;
        private string mode = string.Empty;
        private string mpegLayer = string.Empty;
        private string mpegVersion = string.Empty;
        private int playCount;
        private int playlistPos;
        private string time = string.Empty;
        private string title = string.Empty;

        private int totalTracks;
        private int track;
        private int volume;

        private int rating;

        private string year = string.Empty;
        /// <summary>
        /// Scratch slots shared by SpotifyFromTitle, EnumTheWindows and GetSpotifyHandle. The
        /// enumeration callback can only return a bool, so it leaves the text and handle of the
        /// window it matched here for the caller to read.
        /// </summary>
        private static string lastSpotifySong = string.Empty;
        /// <summary>
        /// Because this field is static and is only overwritten when a lookup succeeds,
        /// GetSpotifyHandle may read a handle stored by an earlier call or by EnumTheWindows.
        /// </summary>
        private static IntPtr lastSpotifyHandle = IntPtr.Zero;
        /// <summary>
        /// Helper objects for ids 4, 6 and 1. ChangePlayer creates them on first use and
        /// re-initializes them later. ResetPlayer or ChangePlayer's default branch sets them back
        /// to null, and every use below first checks that they are not null.
        /// </summary>
        private ItunesInfo itunes;
        private MediaMonkeyInfo mediamonkey;
        /// <summary>
        /// Suffix that WinampFromTitle and MusikCubeFromTitle trim from window titles. Its position
        /// before a '[' also selects their bracket-extraction branch.
        /// </summary>
        private const string WinampName = " - Winamp";
        /// <summary>
        /// Backing field for MyMediaPlayer. It starts at 0, which is MediaPlayerType.None, until
        /// something assigns a player.
        /// </summary>
        private static int myMediaPlayer;
        private WinampInfo winamp;
        #endregion

        #region Winamp Functions
        /// <summary>
        /// Tries the directory of WinampPath first, then WinampRealPath, and returns the first one
        /// that exists. Any exception from path parsing or the file system counts as not found.
        /// With the default values both candidates name the same folder, the first without a
        /// trailing separator and the second with one.
        /// </summary>
        internal static string GetWinampFolder()
        {
            try
            {
                string winDir = Path.GetDirectoryName(WinampPath);
                if (!string.IsNullOrEmpty(winDir) && Directory.Exists(winDir))
                    return winDir;
            }
            catch { }
            try
            {
                if (!string.IsNullOrEmpty(WinampRealPath) && Directory.Exists(WinampRealPath))
                    return WinampRealPath;
            }
            catch { }
            // An empty result means no folder was found. DetectMediaPlayer tests for it before
            // building the plugin path.
            return string.Empty;
        }

        /// <summary>
        /// Uses the same two-step lookup as GetWinampFolder but for the executable file, and
        /// returns an empty string when neither candidate exists.
        /// </summary>
        internal static string GetWinampFile()
        {
            try
            {
                if (File.Exists(WinampPath))
                    return WinampPath;
            }
            catch { }
            try
            {
                string winFile = WinampRealPath + Path.DirectorySeparatorChar + "Winamp.exe";
                if (File.Exists(winFile))
                    return winFile;
            }
            catch { }
            return string.Empty;
        }
        #endregion

        /// <summary>
        /// Static selection read by every switch in the class. Assigning it redirects the commands
        /// at once, even before ChangePlayer has built the helper for the new id.
        /// </summary>
        internal static int MyMediaPlayer
        {
            get => myMediaPlayer;
            set
            {
                // The comparison runs before the assignment, so it sees the old id. Assigning the
                // same id again stores it and returns before any of the UI work below.
                bool changed = (value != myMediaPlayer);
                myMediaPlayer = value;

                if (!changed)
                    return;

                // Detection runs before ToggleNowPlayingThread. Because detection ends in
                // ChangePlayer, the main form's helper objects already match the new id when the
                // thread is toggled.
                Options.Options.MainForm.Toolbar.SetMediaPlayerIcons();

                // Don't attempt to refresh the Player when loading, it'll error
                if (!Options.Options.FirstLoad)
                    MetaDetectMediaPlayer();

                Options.Options.MainForm.ToggleNowPlayingThread();

                // Reset the now playing label as media player is no longer required
                if (myMediaPlayer == (int)MediaPlayerType.None)
                {
                    Options.Options.MainForm.Statusbar.MediaPlayerLabel.Text = string.Empty;
                    Options.Options.MainForm.Statusbar.MediaPlayerLabel.ToolTipText = string.Empty;
                }
            }
        }

        /// <summary>
        /// Maps the current id to a display name. An id without a case, such as 0, 18 or a value
        /// above 20, gives an empty string.
        /// </summary>
        internal static string Player
        {
            get
            {
                switch (MyMediaPlayer)
                {
                    case (int)MediaPlayerType.Winamp:
                        return "Winamp";
                    case 2:
                        return "Tidal";
                    case 3:
                        return "QCDPlayer";
                    case 4:
                        return "iTunes";
                    case 5:
                        return "MusikCube";
                    case 6:
                        return "MediaMonkey";
                    case 7:
                        return "XMPlay";
                    case 8:
                        return "foobar2000";
                    case 9:
                        return "Spotify";
                    case 10:
                        return "VLC Media Player";
                    case 11:
                        return "Media Player Classic";
                    case 12:
                        return "MusicBee";
                    case 13:
                        return "PotPlayer";
                    case 14:
                        return "SMPlayer";
                    case 15:
                        return "AIMP";
                    case 16:
                        return "bomi";
                    case 17:
                        return "mpv";
                    case 19:
                        return "Mixxx";
                    case 20:
                        return "Audacious";
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// LastHandle and the track properties below are plain pass-throughs to their fields, with
        /// no checks on the values they receive.
        /// </summary>
        internal IntPtr LastHandle
        {
            get => lastHandle;
            set => lastHandle = value;
        }

        /// <summary>
        /// RefreshSong writes the cleaned window title here for the title-read ids. ParseNowPlaying
        /// builds it from the artist and title joined by a spaced hyphen.
        /// </summary>
        internal string FullTitle
        {
            get => fullTitle;
            set => fullTitle = value;
        }

        internal string Artist
        {
            get => artist;
            set => artist = value;
        }

        internal string Title
        {
            get => title;
            set => title = value;
        }

        internal string Album
        {
            get => album;
            set => album = value;
        }

        internal string Year
        {
            get => year;
            set => year = value;
        }

        internal int Rating
        {
            get => rating;
            set => rating = value;
        }

        internal string Comment
        {
            get => comment;
            set => comment = value;
        }

        internal int Track
        {
            get => track;
            set => track = value;
        }

        /// <summary>
        /// For id 1, RefreshSong stores a SendMessage reply here. ParseNowPlaying fills it from the
        /// eleventh field of its record.
        /// </summary>
        internal long Duration
        {
            get => duration;
            set => duration = value;
        }

        internal long Length
        {
            get => length;
            set => length = value;
        }

        internal int Bitrate
        {
            get => bitrate;
            set => bitrate = value;
        }

        internal long Filesize
        {
            get => filesize;
            set => filesize = value;
        }

        internal string MpegVersion
        {
            get => mpegVersion;
            set => mpegVersion = value;
        }

        internal string MpegLayer
        {
            get => mpegLayer;
            set => mpegLayer = value;
        }

        internal string Mode
        {
            get => mode;
            set => mode = value;
        }

        internal string Frequency
        {
            get => frequency;
            set => frequency = value;
        }

        internal int PlaylistPos
        {
            get => playlistPos;
            set => playlistPos = value;
        }

        internal string Genre
        {
            get => genre;
            set => genre = value;
        }

        internal int TotalTracks
        {
            get => totalTracks;
            set => totalTracks = value;
        }

        internal int PlayCount
        {
            get => playCount;
            set => playCount = value;
        }

        internal int Volume
        {
            get => volume;
            set => volume = value;
        }

        internal string Time
        {
            get => time;
            set => time = value;
        }

        internal string LastSong
        {
            get => lastSong;
            set => lastSong = value;
        }

        /// <summary>
        /// True when Gethandle finds anything for the current id. Any id that has no case in
        /// Gethandle, including 0, always gives false. For id 6, testing this property can also run
        /// the helper's shutdown callback, as Gethandle shows.
        /// </summary>
        internal bool IsRunning => Gethandle() != IntPtr.Zero;

        /// <summary>
        /// Returns the same object as the winamp field. ChangePlayer reads IsInit through this
        /// property.
        /// </summary>
        private WinampInfo Winamp => winamp;

        /// <summary>
        /// Checks for the interop files that the current id needs, then rebuilds the helper objects
        /// on the main form's NowPlaying instance. The MyMediaPlayer setter calls this only after
        /// the first load.
        /// </summary>
        internal static void MetaDetectMediaPlayer()
        {
            DetectMediaPlayer();
            try // as we could be closing application
            {
                // ChangePlayer's bool result is discarded here. A failed initialization shows only
                // as a debug message, and any exception goes to the handler below.
                Options.Options.MainForm.NowPlaying.ChangePlayer(MyMediaPlayer);
            }
            catch (Exception ex)
            {
                Tools.SDebug(String.Format("ChangePlayer: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Refreshes the now-playing data for the current id. Ids 1 and 4 return straight after
        /// their helper's UpdatePos, and id 6 calls UpdatePos without returning. The other ids
        /// store the cleaned text of a window or process title in FullTitle. An id without a case,
        /// such as 0 or 18, changes nothing.
        /// </summary>
        internal void RefreshSong()
        {
            IntPtr songhWnd;
            switch (MyMediaPlayer)
            {
                case (int)MediaPlayerType.Winamp:     // Winamp
                    // The interop file check gates only the direct window query below. The
                    // UpdatePos hand-off further down runs whenever the helper exists.
                    if (File.Exists(MainForm.RunDir + "\\Interop.ActiveWinamp.dll"))
                    {
                        try
                        {
                            // The reply to this WM_USER message replaces duration. When no window
                            // is found, duration keeps its earlier value.
                            songhWnd = NativeMethods.FindWindow("Winamp v1.x", null);
                            if (!songhWnd.Equals(IntPtr.Zero))
                                duration = NativeMethods.SendMessage(songhWnd, NativeMethods.WM_USER, 0, 105);

                            // When the last song starts with one of the two stream prefixes, the
                            // helper re-reads the title on every refresh.
                            if (lastSong.StartsWith("http://", StringComparison.Ordinal) || lastSong.StartsWith("mms//", StringComparison.Ordinal))
                                Winamp.RefreshTitle();
                        }
                        catch (Exception ex)
                        {
                            Tools.SDebug("GetSong 2:" + ex.Message);
                        }
                    }

                    // With a helper present the method returns here. With no helper it breaks out
                    // and leaves fullTitle as it was.
                    if (winamp != null)
                    {
                        winamp.UpdatePos();
                        return;
                    }
                    break;
                case 2:     // Tidal
                    // Id 2 goes through the FullTitle property, while the cases below assign the
                    // fullTitle field directly. Both write the same field.
                    FullTitle = TidalFromTitle();
                    break;
                case 3:     // QCDPlayer
                    // Id 3 shares WinampFromTitle, which looks up the same window class for ids 0,
                    // 3, 9 and 15.
                    FullTitle = WinampFromTitle();
                    break;
                case 4:     // iTunes
                    if (itunes != null)
                    {
                        itunes.UpdatePos();
                        return;
                    }
                    break;
                case 5:     // MusikCube
                    fullTitle = MusikCubeFromTitle();
                    break;
                case 6:     // MediaMonkey
                    // Unlike ids 1 and 4 this branch does not return, but nothing follows the
                    // switch, so the effect is the same.
                    if (mediamonkey != null)
                        mediamonkey.UpdatePos();
                    break;
                case 7:     // XMPlay
                    fullTitle = XmPlayFromTitle();
                    break;
                case 8:     // foobar2000
                    fullTitle = FooBarFromTitle();
                    break;
                case 9:     // Spotify
                    fullTitle = SpotifyFromTitle();
                    break;
                case 10:    // vlc
                    fullTitle = VlcFromTitle();
                    break;
                case 11:    // mpc
                    fullTitle = MpcFromTitle();
                    break;
                case 12:    // MusicBee
                    fullTitle = MusicBeeFromTitle();
                    break;
                case 13:    // PotPlayer
                    fullTitle = PotPlayerFroMTitle();
                    break;
                case 14:    // SMPlayer
                    fullTitle = SmPlayerFromTitle();
                    break;
                case 15:    // AIMP
                    // Id 15 also uses WinampFromTitle, which additionally turns a stopped caption
                    // into an empty string for this id.
                    fullTitle = WinampFromTitle();
                    break;
                case 16:    // bomi
                    fullTitle = BomiFromTitle();
                    break;
                case 17:    // MPV
                    fullTitle = MpvFromTitle();
                    break;
                case 19:    // Mixxx
                    fullTitle = MixxxFromTitle();
                    break;
                case 20:    // Audacious
                    fullTitle = AudaciousFromTitle();
                    break;
            }
        }

        /// <summary>
        /// Splits the record on the broken-bar character and copies fields 1 to 11 into the track
        /// data. Field 0 is ignored. The numeric fields go through Num.ToInt with 0 as its fallback
        /// argument. Example: the record ?¦A¦T¦Al¦G¦C¦Y¦3¦240¦320¦240¦5 sets artist A, title T,
        /// album Al and a FullTitle of A - T.
        /// </summary>
        internal void ParseNowPlaying(string data)
        {
            // ?¦ARTIST¦TITLE¦ALBUM¦GENRE¦COMMENT¦YEAR¦TRACKNO¦LENGTH¦BITRATE¦DURATION¦PLAYCOUNT
            if (string.IsNullOrEmpty(data))
            {
                // no data, must've been a file sent
                artist = string.Empty;
                // Only artist, title and fullTitle are cleared here. Album, year and the counters
                // keep their values from the previous record.
                title = string.Empty;
                fullTitle = string.Empty;
                return;
            }
            var sData = data.Split('¦');
            // A record with fewer than twelve fields leaves every field unchanged, so a short
            // record is never partly applied. Fields beyond the twelfth are ignored.
            if (sData.Length < 12)
                return;
            artist = sData[1];
            title = sData[2];
            album = sData[3];
            genre = sData[4];
            comment = sData[5];
            year = sData[6];
            track = Num.ToInt(sData[7], 0);
            length = Num.ToInt(sData[8], 0);
            bitrate = Num.ToInt(sData[9], 0);
            duration = Num.ToInt(sData[10], 0);
            playCount = Num.ToInt(sData[11], 0);
            fullTitle = string.Format("{0} - {1}", artist, title);
        }

        /// <summary>
        /// Sends the play command to the current player by one of three routes: a message to a
        /// found window, a call on the helper object, or a relaunch of the running executable with
        /// a switch. The default branch covers id 1 and every id without its own case. It only acts
        /// when a window of the "Winamp v1.x" class exists.
        /// </summary>
        internal void Play()
        {
            IntPtr temphWnd;
            switch (MyMediaPlayer)
            {
                case 2: //Tidal
                    // Id 2 looks up a window by both class and caption, and sends nothing when
                    // that window is not found.
                    temphWnd = NativeMethods.FindWindow("WMPlayerApp", "Windows Media Player");
                    if (temphWnd != IntPtr.Zero)
                        NativeMethods.SendMessage(temphWnd, 0x0111, 18808, 0);
                    break;
                case 4: //iTunes
                    // A helper branch needs three things: the interop assembly in the run folder,
                    // a handle found for the current id, and a built helper. If any of them is
                    // missing, the command is dropped without an error.
                    if (File.Exists(MainForm.RunDir + "\\Interop.iTunesLib.dll") && IsRunning && itunes != null)
                        itunes.Play();
                    break;
                case 6: //MediaMonkey
                    if (File.Exists(MainForm.RunDir + "\\Interop.SongsDB.dll") && IsRunning && mediamonkey != null)
                        mediamonkey.Play();
                    break;
                case 8: //foobar2000
                    // PerformFoobarAction starts the player's executable again with this switch as
                    // its argument.
                    PerformFoobarAction("/play"); // It accepts /play, /pause, /play, /prev, /next, /playpause, /stop, /command:"..."
                    break;
                case 9: // Spotify
                    // GetSpotifyHandle falls back through several lookups, and any non-zero result
                    // is used as the message target.
                    temphWnd = GetSpotifyHandle();
                    if (!temphWnd.Equals(IntPtr.Zero))
                        NativeMethods.SendMessage(temphWnd, 0x0319, 0, 0xE0000);
                    break;
                default:
                    temphWnd = NativeMethods.FindWindow("Winamp v1.x", null);
                    if (temphWnd != IntPtr.Zero)
                        NativeMethods.SendMessage(temphWnd, 0x0111, 40045, 0);
                    break;
            }
        }

        /// <summary>
        /// Uses the same three routes as Play, with a different command value in each route.
        /// </summary>
        internal void Stop()
        {
            IntPtr temphWnd;
            switch (MyMediaPlayer)
            {
                case 2: //Tidal
                    temphWnd = NativeMethods.FindWindow("WMPlayerApp", "Windows Media Player");
                    if (temphWnd != IntPtr.Zero)
                        NativeMethods.SendMessage(temphWnd, 0x0111, 18809, 0);
                    break;
                case 4: //iTunes
                    if (File.Exists(MainForm.RunDir + "\\Interop.iTunesLib.dll") && IsRunning && itunes != null)
                        itunes.Stop();
                    break;
                case 6: //MediaMonkey
                    if (File.Exists(MainForm.RunDir + "\\Interop.SongsDB.dll") && IsRunning && mediamonkey != null)
                        mediamonkey.Stop();
                    break;
                case 8: //foobar2000
                    PerformFoobarAction("/stop"); // It accepts /play, /pause, /play, /prev, /next, /playpause, /stop, /command:"..."
                    break;
                case 9: // Spotify
                    temphWnd = GetSpotifyHandle();
                    if (!temphWnd.Equals(IntPtr.Zero))
                        NativeMethods.SendMessage(temphWnd, 0x0319, 0, 0xD0000);
                    break;
                default:
                    temphWnd = NativeMethods.FindWindow("Winamp v1.x", null);
                    if (temphWnd != IntPtr.Zero)
                        NativeMethods.SendMessage(temphWnd, 0x0111, 40047, 0);
                    break;
            }
        }

        /// <summary>
        /// Uses the same routing as Play. Only the command values and the helper method differ.
        /// </summary>
        internal void Next()
        {
            IntPtr temphWnd;
            switch (MyMediaPlayer)
            {
                case 2: //Tidal
                    temphWnd = NativeMethods.FindWindow("WMPlayerApp", "Windows Media Player");
                    if (temphWnd != IntPtr.Zero)
                        NativeMethods.SendMessage(temphWnd, 0x0111, 18811, 0);
                    break;
                case 4: //iTunes
                    if (File.Exists(MainForm.RunDir + "\\Interop.iTunesLib.dll") && IsRunning && itunes != null)
                        itunes.Next();
                    break;
                case 6: //MediaMonkey
                    if (File.Exists(MainForm.RunDir + "\\Interop.SongsDB.dll") && IsRunning && mediamonkey != null)
                        mediamonkey.Next();
                    break;
                case 8: //foobar2000
                    PerformFoobarAction("/next"); // It accepts /play, /pause, /play, /prev, /next, /playpause, /stop, /command:"..."
                    break;
                case 9: // Spotify
                    temphWnd = GetSpotifyHandle();
                    if (!temphWnd.Equals(IntPtr.Zero))
                        NativeMethods.SendMessage(temphWnd, 0x0319, 0, 0xB0000);
                    break;
                default:
                    temphWnd = NativeMethods.FindWindow("Winamp v1.x", null);
                    if (temphWnd != IntPtr.Zero)
                        NativeMethods.SendMessage(temphWnd, 0x0111, 40048, 0);
                    break;
            }
        }

        /// <summary>
        /// Uses the same routing as Play. The helper branches call Previous on the helper.
        /// </summary>
        internal void Prev()
        {
            IntPtr temphWnd;
            switch (MyMediaPlayer)
            {
                case 2: //Tidal
                    temphWnd = NativeMethods.FindWindow("WMPlayerApp", "Windows Media Player");
                    if (temphWnd != IntPtr.Zero)
                        NativeMethods.SendMessage(temphWnd, 0x0111, 18810, 0);
                    break;
                case 4: //iTunes
                    if (File.Exists(MainForm.RunDir + "\\Interop.iTunesLib.dll") && IsRunning && itunes != null)
                        itunes.Previous();
                    break;
                case 6: //MediaMonkey
                    if (File.Exists(MainForm.RunDir + "\\Interop.SongsDB.dll") && IsRunning && mediamonkey != null)
                        mediamonkey.Previous();
                    break;
                case 8: //foobar2000
                    PerformFoobarAction("/prev"); // It accepts /play, /pause, /play, /prev, /next, /playpause, /stop, /command:"..."
                    break;
                case 9: //Spotify
                    temphWnd = GetSpotifyHandle();
                    if (!temphWnd.Equals(IntPtr.Zero))
                        NativeMethods.SendMessage(temphWnd, 0x0319, 0, 0xC0000);
                    break;
                default:
                    temphWnd = NativeMethods.FindWindow("Winamp v1.x", null);
                    if (temphWnd != IntPtr.Zero)
                        NativeMethods.SendMessage(temphWnd, 0x0111, 40044, 0);
                    break;
            }
        }

        /// <summary>
        /// Uses the same routing as Play. Each route sends the value written in its own branch.
        /// </summary>
        internal void Pause()
        {
            IntPtr temphWnd;
            switch (MyMediaPlayer)
            {
                case 2: //Tidal
                    temphWnd = NativeMethods.FindWindow("WMPlayerApp", "Windows Media Player");
                    if (temphWnd != IntPtr.Zero)
                        NativeMethods.SendMessage(temphWnd, 0x0111, 18808, 0);
                    break;
                case 4: //iTunes
                    if (File.Exists(MainForm.RunDir + "\\Interop.iTunesLib.dll") && IsRunning && itunes != null)
                        itunes.Pause();
                    break;
                case 6: //MediaMonkey
                    if (File.Exists(MainForm.RunDir + "\\Interop.SongsDB.dll") && IsRunning && mediamonkey != null)
                        mediamonkey.Pause();
                    break;
                case 8: //foobar2000
                    PerformFoobarAction("/pause"); // It accepts /play, /pause, /play, /prev, /next, /playpause, /stop, /command:"..."
                    break;
                case 9: // Spotify
                    temphWnd = GetSpotifyHandle();
                    if (!temphWnd.Equals(IntPtr.Zero))
                        NativeMethods.SendMessage(temphWnd, 0x0319, 0, 0xE0000);
                    break;
                default:
                    temphWnd = NativeMethods.FindWindow("Winamp v1.x", null);
                    if (temphWnd != IntPtr.Zero)
                        NativeMethods.SendMessage(temphWnd, 0x0111, 40046, 0);
                    break;
            }
        }

        /// <summary>
        /// Uses the same routing as Play. The route for id 8 sends a named command through the
        /// /command: switch.
        /// </summary>
        internal void VolUp()
        {
            IntPtr temphWnd;
            switch (MyMediaPlayer)
            {
                case 2: //Tidal
                    temphWnd = NativeMethods.FindWindow("WMPlayerApp", "Windows Media Player");
                    if (temphWnd != IntPtr.Zero)
                        NativeMethods.SendMessage(temphWnd, 0x0111, 18815, 0);
                    break;
                case 4: //iTunes
                    if (File.Exists(MainForm.RunDir + "\\Interop.iTunesLib.dll") && IsRunning && itunes != null)
                        itunes.VolUp();
                    break;
                case 6: //MediaMonkey
                    if (File.Exists(MainForm.RunDir + "\\Interop.SongsDB.dll") && IsRunning && mediamonkey != null)
                        mediamonkey.VolUp();
                    break;
                case 8: //foobar2000
                    PerformFoobarAction("/command:\"Volume up\""); // It accepts /play, /pause, /play, /prev, /next, /playpause, /stop, /command:"..."
                    break;
                case 9: // Spotify
                    temphWnd = GetSpotifyHandle();
                    if (!temphWnd.Equals(IntPtr.Zero))
                        NativeMethods.SendMessage(temphWnd, 0x0319, 0, 0xA0000);
                    break;
                default:
                    temphWnd = NativeMethods.FindWindow("Winamp v1.x", null);
                    if (temphWnd != IntPtr.Zero)
                        NativeMethods.SendMessage(temphWnd, 0x0111, 40058, 0);
                    break;
            }
        }

        /// <summary>
        /// Mirrors VolUp, sending the opposite command in each route.
        /// </summary>
        internal void VolDown()
        {
            IntPtr temphWnd;
            switch (MyMediaPlayer)
            {
                case 2: //Tidal
                    temphWnd = NativeMethods.FindWindow("WMPlayerApp", "Windows Media Player");
                    if (temphWnd != IntPtr.Zero)
                        NativeMethods.SendMessage(temphWnd, 0x0111, 18816, 0);
                    break;
                case 4: //iTunes
                    if (File.Exists(MainForm.RunDir + "\\Interop.iTunesLib.dll") && IsRunning && itunes != null)
                        itunes.VolDown();
                    break;
                case 6: //MediaMonkey
                    if (File.Exists(MainForm.RunDir + "\\Interop.SongsDB.dll") && IsRunning && mediamonkey != null)
                        mediamonkey.VolDown();
                    break;
                case 8: //foobar2000
                    PerformFoobarAction("/command:\"Volume down\""); // It accepts /play, /pause, /play, /prev, /next, /playpause, /stop, /command:"..."
                    break;
                case 9: // Spotify
                    temphWnd = GetSpotifyHandle();
                    if (!temphWnd.Equals(IntPtr.Zero))
                        NativeMethods.SendMessage(temphWnd, 0x0319, 0, 0x90000);
                    break;
                default:
                    temphWnd = NativeMethods.FindWindow("Winamp v1.x", null);
                    if (temphWnd != IntPtr.Zero)
                        NativeMethods.SendMessage(temphWnd, 0x0111, 40059, 0);
                    break;
            }
        }

        /// <summary>
        /// Seeking has no case for ids 2 and 9. Those ids fall into the default branch and only act
        /// when a window of the "Winamp v1.x" class is present.
        /// </summary>
        internal void Forward()
        {
            switch (MyMediaPlayer)
            {
                case 4: //iTunes
                    if (File.Exists(MainForm.RunDir + "\\Interop.iTunesLib.dll") && IsRunning && itunes != null)
                        itunes.Forward();
                    break;
                case 6: //MediaMonkey
                    if (File.Exists(MainForm.RunDir + "\\Interop.SongsDB.dll") && IsRunning && mediamonkey != null)
                        mediamonkey.Forward();
                    break;
                case 8: //foobar2000
                    PerformFoobarAction("/command:\"Ahead by 5 seconds\""); // It accepts /play, /pause, /play, /prev, /next, /playpause, /stop, /command:"..."
                    break;
                default:
                    IntPtr temphWnd = NativeMethods.FindWindow("Winamp v1.x", null);
                    if (temphWnd != IntPtr.Zero)
                        NativeMethods.SendMessage(temphWnd, 0x0111, 40060, 0);
                    break;
            }
        }

        /// <summary>
        /// Mirrors Forward: there is no case for ids 2 and 9, and id 8 sends a named seek command.
        /// </summary>
        internal void Backward()
        {
            switch (MyMediaPlayer)
            {
                case 4: //iTunes
                    if (File.Exists(MainForm.RunDir + "\\Interop.iTunesLib.dll") && IsRunning && itunes != null)
                        itunes.Rewind();
                    break;
                case 6: //MediaMonkey
                    if (File.Exists(MainForm.RunDir + "\\Interop.SongsDB.dll") && IsRunning && mediamonkey != null)
                        mediamonkey.Rewind();
                    break;
                case 8: //foobar2000
                    PerformFoobarAction("/command:\"Seek back by 5 seconds\""); // It accepts /play, /pause, /play, /prev, /next, /playpause, /stop, /command:"..."
                    break;
                default:
                    IntPtr temphWnd = NativeMethods.FindWindow("Winamp v1.x", null);
                    if (temphWnd != IntPtr.Zero)
                        NativeMethods.SendMessage(temphWnd, 0x0111, 40061, 0);
                    break;
            }
        }

        /// <summary>
        /// Moves to a playlist entry, and the three routes adjust the index differently. The id-4
        /// helper receives position plus one, the id-6 helper receives position unchanged, and the
        /// window route sends position minus one. For a position of 5 that means 6, 5 and 4.
        /// </summary>
        internal void JumpTo(int position)
        {
            switch (MyMediaPlayer)
            {
                case 4: //iTunes
                    if (File.Exists(MainForm.RunDir + "\\Interop.iTunesLib.dll") && IsRunning && itunes != null)
                    {
                        // The increment changes only the local parameter, so the caller's value is
                        // not affected.
                        position++;
                        itunes.JumpTo(position);
                    }
                    break;
                case 6: //MediaMonkey
                    if (File.Exists(MainForm.RunDir + "\\Interop.SongsDB.dll") && IsRunning && mediamonkey != null)
                        mediamonkey.JumpTo(position);
                    break;
                default:
                    IntPtr temphWnd = NativeMethods.FindWindow("Winamp v1.x", null);
                    if (temphWnd != IntPtr.Zero)
                    {
                        // The entry is selected first, and then the command from Play's default
                        // branch is sent, so playback starts on the newly selected entry.
                        NativeMethods.SendMessage(temphWnd, NativeMethods.WM_USER, position - 1, 121);
                        NativeMethods.SendMessage(temphWnd, 0x0111, 40045, 0); // play
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns true only when one of the helpers for ids 1, 4 or 6 received the request. Every
        /// other id, and any failed check, gives false. Id 1 also needs the plugin file in the
        /// Plugins subfolder of the player's folder.
        /// </summary>
        internal bool PlayFirstHit(string what)
        {
            bool controlled = false;
            switch (MyMediaPlayer)
            {
                case (int)MediaPlayerType.Winamp: //Winamp
                    if (File.Exists(MainForm.RunDir + "\\Interop.ActiveWinamp.dll") && File.Exists(GetWinampFolder() + "\\Plugins\\gen_activewa.dll") && IsRunning && winamp != null)
                    {
                        controlled = true;
                        winamp.PlayFirstHit(what);
                    }
                    break;
                case 4: //iTunes
                    if (File.Exists(MainForm.RunDir + "\\Interop.iTunesLib.dll") && IsRunning && itunes != null)
                    {
                        controlled = true;
                        itunes.PlayFirstHit(what);
                    }
                    break;
                case 6: //MediaMonkey
                    if (File.Exists(MainForm.RunDir + "\\Interop.SongsDB.dll") && IsRunning && mediamonkey != null)
                    {
                        controlled = true;
                        mediamonkey.PlayFirstHit(what);
                    }
                    break;
            }
            return controlled;
        }

        /// <summary>
        /// Starts from a new empty dictionary. The dictionary stays empty for unsupported ids and
        /// failed checks; otherwise the helper's result replaces it. The checks match those in
        /// PlayFirstHit.
        /// </summary>
        internal Dictionary<int, string> Search(string what)
        {
            Dictionary<int, string> dict = new Dictionary<int, string>();
            switch (MyMediaPlayer)
            {
                case (int)MediaPlayerType.Winamp:     //Winamp
                    if (File.Exists(MainForm.RunDir + "\\Interop.ActiveWinamp.dll") && File.Exists(GetWinampFolder() + "\\Plugins\\gen_activewa.dll") && IsRunning && winamp != null)
                        dict = winamp.Search(what, WinampPlaylistMax);
                    break;
                case 4:     //iTunes
                    if (File.Exists(MainForm.RunDir + "\\Interop.iTunesLib.dll") && IsRunning && itunes != null)
                        dict = itunes.Search(what, WinampPlaylistMax);
                    break;
                case 6:     //MediaMonkey
                    if (File.Exists(MainForm.RunDir + "\\Interop.SongsDB.dll") && IsRunning && mediamonkey != null)
                        dict = mediamonkey.Search(what, WinampPlaylistMax);
                    break;
            }
            return dict;
        }


        /// <summary>
        /// Notifies the id-1 and id-4 helpers, if present, but keeps the references. The id-6
        /// helper is not called here.
        /// </summary>
        internal void CleanUp()
        {
            if (winamp != null)
                winamp.ApplicationExited();
            if (itunes != null)
                itunes.Close();
        }
        #region Changed Player
        /// <summary>
        /// Prepares the helper object for newPlayer. It returns false only when re-initializing an
        /// existing id-1 helper throws. Ids 1, 4 and 6 create their helper on first use and
        /// re-initialize it later. Ids 3, 5, 7 to 16, 19 and 20 need no helper. Any other id drops
        /// all three helpers.
        /// </summary>
        internal bool ChangePlayer(int newPlayer)
        {
            // When reached from the MyMediaPlayer setter, the id is already stored, so newPlayer
            // equals MyMediaPlayer and this reset block is skipped on that path.
            if (newPlayer != MyMediaPlayer)
            {
                // The itunes helper is closed, but the reference is kept, so a later switch back
                // to id 4 re-initializes the same object.
                if (itunes != null)
                    itunes.Close();
                ResetVariables();
            }
            switch (newPlayer)
            {
                case (int)MediaPlayerType.Winamp: //Winamp
                    // Unlike ids 4 and 6, this branch does not test IsRunning, so the helper can
                    // be built while the player is closed.
                    if (File.Exists(MainForm.RunDir + "\\Interop.ActiveWinamp.dll") && File.Exists(GetWinampFolder() + "\\Plugins\\gen_activewa.dll"))
                    {
                        if (winamp == null)
                        {
                            Tools.SDebug("Start now playing init");
                            // A throw from this constructor is not caught here. On the
                            // MetaDetectMediaPlayer path it reaches that method's handler.
                            winamp = new WinampInfo();
                        }
                        else
                        {
                            // An existing helper is re-initialized only while IsInit is false.
                            // Otherwise it is reused as it is.
                            if (!Winamp.IsInit)
                            {
                                Tools.SDebug("Now playing not IsInit");
                                try
                                {
                                    winamp.InitPlayer();
                                }
                                catch (Exception ex)
                                {
                                    Tools.SDebug("ChangePlayer 2:" + ex.Message);
                                    // On failure the helper is told the application exited but
                                    // stays assigned, so the next call finds it and retries
                                    // InitPlayer if IsInit is still false.
                                    winamp.ApplicationExited();
                                    return false;
                                }
                            }
                            else
                            {
                                Tools.SDebug("Now playing IsInit");
                            }
                        }
                    }
                    break;
                case 4: //iTunes
                    // IsRunning looks up the window for MyMediaPlayer, not for newPlayer. It only
                    // concerns the target player when the two ids are equal, as they are on the
                    // MetaDetectMediaPlayer path.
                    if (File.Exists(MainForm.RunDir + "\\Interop.iTunesLib.dll") && IsRunning)
                    {
                        if (itunes == null)
                            itunes = new ItunesInfo();
                        else
                        {
                            try
                            {
                                // A failed re-initialization is only logged, and the method still
                                // returns true.
                                itunes.InitPlayer();
                            } catch (Exception ex)
                            {
                                Tools.SDebug("ChangePlayer isrunning:" + ex.Message);
                            }

                        }
                    }
                    break;
                case 6: //MediaMonkey
                    if (File.Exists(MainForm.RunDir + "\\Interop.SongsDB.dll") && IsRunning)
                    {
                        if (mediamonkey == null)
                            mediamonkey = new MediaMonkeyInfo();
                        else
                        {
                            try
                            {
                                mediamonkey.InitPlayer();
                            }
                            catch (Exception ex)
                            {
                                Tools.SDebug("ChangePlayer isrunning:" + ex.Message);
                            }
                        }
                    }
                    break;
                // These ids read window titles and need no helper. Any helpers already built for
                // other ids are kept.
                case 3:
                case 5:
                case 7:
                case 8:
                case 9:
                case 10:
                case 11:
                case 12:
                case 13:
                case 14:
                case 15:
                case 16:
                case 19:
                case 20:
                    break;
                default:
                    // Reached by ids 0, 2, 17, 18 and any unknown value. All three helpers are
                    // dropped without calling Close or ApplicationExited.
                    mediamonkey = null;
                    itunes = null;
                    winamp = null;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Drops all three helper references without shutting them down. The next ChangePlayer call
        /// then builds new objects.
        /// </summary>
        internal void ResetPlayer()
        {
            itunes = null;
            mediamonkey = null;
            winamp = null;
        }
        #endregion

        /// <summary>
        /// Clears the per-track fields only. lastSong, lastHandle, the helpers and the static
        /// selection are left unchanged.
        /// </summary>
        internal void ResetVariables()
        {
            time = string.Empty;
            fullTitle = string.Empty;
            artist = string.Empty;
            title = string.Empty;
            album = string.Empty;
            year = string.Empty;
            comment = string.Empty;
            track = 0;
            genre = string.Empty;
            duration = 0;
            length = 0;
            bitrate = 0;
            filesize = 0;
            mpegVersion = string.Empty;
            mpegLayer = string.Empty;
            mode = string.Empty;
            frequency = string.Empty;
            playlistPos = 0;
            totalTracks = 0;
            volume = 0;
            playCount = 0;
            rating = 0;
        }

        /// <summary>
        /// Finds a handle for the current id and returns IntPtr.Zero when nothing is found. Some
        /// ids return a top-level window from FindWindow, while others return Process.Handle, which
        /// is a process handle rather than a window. Callers can therefore rely only on the zero
        /// test, as IsRunning does.
        /// </summary>
        internal IntPtr Gethandle()
        {
            switch (MyMediaPlayer)
            {
                case (int)MediaPlayerType.Winamp: //Winamp
                    return NativeMethods.FindWindow("Winamp v1.x", null);
                case 2: //Tidal
                    Process[] processes = Process.GetProcessesByName("Tidal");
                    // The loop returns at its first element, so the result is the first process
                    // with that name, or zero when there is none.
                    for (int i = 0; i < processes.Length; i++)
                        return processes[i].Handle;
                    return IntPtr.Zero;
                case 3: //QCDPlayer
                    return NativeMethods.FindWindow("Winamp v1.x", null);
                case 4: //iTunes
                    return NativeMethods.FindWindow("iTunes", null);
                case 5: //MusikCube
                    return NativeMethods.FindWindow("musikCubeWindow1.0", null);
                case 6: //MediaMonkey
                    // When the window is missing, this branch runs the helper's shutdown callback
                    // before returning zero. Merely reading IsRunning for id 6 has that side
                    // effect.
                    IntPtr temphWnd = NativeMethods.FindWindow("TFMainWindow", null);
                    if (!temphWnd.Equals(IntPtr.Zero))
                        return temphWnd;
                    if (mediamonkey != null)
                        mediamonkey.PlayerOnShutdown();
                    if (mediamonkey != null)
                        mediamonkey.PlayerOnShutdown();
                    return IntPtr.Zero;
                case 7: // XMPlay
                    return NativeMethods.FindWindow("xmplay-main", null);
                case 8: // foobar2000
                    return GetFoobarHandle();
                case 9: // Spotify
                    return GetSpotifyHandle();
                case 10: // VLC Player
                    // Takes the first process whose main window title contains the three letters,
                    // compared case-sensitively.
                    Process[] vlcProcesses = Process.GetProcesses();
                    for (int i = 0; i < vlcProcesses.Length; i++)
                    {
                        if (vlcProcesses[i].MainWindowTitle.IndexOf("VLC", StringComparison.Ordinal) > -1)
                            return vlcProcesses[i].Handle;
                    }
                    return IntPtr.Zero;
                case 11: // Media Player Classic
                    // Two window classes are tried in order, and the second is used only when the
                    // first is not found.
                    IntPtr mpcHandle = NativeMethods.FindWindow("MediaPlayerClassicW", null);
                    if (mpcHandle.Equals(IntPtr.Zero))
                        mpcHandle = NativeMethods.FindWindow("MPC-BE", null);
                    return mpcHandle;
                case 12: // MusicBee
                    // Scans every process and returns the first whose main window title ends with
                    // the suffix. A process that throws while being read is skipped.
                    foreach (Process p in Process.GetProcesses())
                    {
                        try
                        {
                            if (!p.MainWindowTitle.EndsWith("- MusicBee"))
                                continue;
                            return p.Handle;
                        }
                        catch (Exception)
                        {
                            /* ignored */
                        }
                    }
                    return IntPtr.Zero;
                case 13: // PotPlayer
                    IntPtr potPlayerHandle = NativeMethods.FindWindow("PotPlayer", null);
                    if (potPlayerHandle.Equals(IntPtr.Zero))
                        potPlayerHandle = NativeMethods.FindWindow("PotPlayer64", null);
                    return potPlayerHandle;
                case 14: // SMPlayer
                    foreach (Process p in Process.GetProcesses())
                    {
                        try
                        {
                            if (!p.MainWindowTitle.EndsWith("- SMPlayer"))
                                continue;
                            return p.Handle;
                        }
                        catch (Exception)
                        {
                            /* ignored */
                        }
                    }
                    return IntPtr.Zero;
                case 15: 
                    return NativeMethods.FindWindow("TAIMPMainForm", null);
                case 16: // bomi
                    foreach (Process p in Process.GetProcesses())
                    {
                        try
                        {
                            if (!p.MainWindowTitle.EndsWith("- bomi"))
                                continue;
                            return p.Handle;
                        }
                        catch (Exception)
                        {
                            /* ignored */
                        }
                    }
                    return IntPtr.Zero;
                case 17: //mpv
                    return NativeMethods.FindWindow("mpv", null);           
                // Id 18 is handled here only. Player and RefreshSong have no case for it.
                case 18: // Deezer
                    Process[] deezerProcesses = Process.GetProcessesByName("Deezer");
                    for (int i = 0; i < deezerProcesses.Length; i++)
                        return deezerProcesses[i].Handle;
                    return IntPtr.Zero;
                case 19: // MIXXX DJ
                    Process[] mixxxProcesses = Process.GetProcessesByName("Mixxx");
                    for (int i = 0; i < mixxxProcesses.Length; i++)
                        return mixxxProcesses[i].Handle;
                    return IntPtr.Zero;
                case 20: // Audacious
                    Process[] audaciousProcesses = Process.GetProcessesByName("Audacious");
                    for (int i = 0; i < audaciousProcesses.Length; i++)
                        return audaciousProcesses[i].Handle;
                    return IntPtr.Zero;
                default:
                    return IntPtr.Zero;
            }
        }

        /// <summary>
        /// For ids 1, 4 and 6, checks that the required interop files are present. If one is
        /// missing and no UpdateForm is already open, it opens one UpdateForm naming that player.
        /// Because of the null check, this method never replaces an UpdateForm that is already
        /// open.
        /// </summary>
        private static void DetectMediaPlayer()
        {
            switch (MyMediaPlayer)
            {
                case (int)MediaPlayerType.Winamp: // Winamp requires 'Interop.ActiveWinamp.dll' and 'Gen_activewa.dll' placed in 'Winamp/Plugins'
                    // Id 1 prompts only when the player's folder is found. Without that folder
                    // nothing is shown.
                    if (!string.IsNullOrEmpty(GetWinampFolder()))
                    {
                        var pluginPath = Files.Combine(GetWinampFolder(), "Plugins", "gen_activewa.dll");
                        // Both the interop assembly and the plugin must exist. Having only one of
                        // them still leads to the prompt.
                        if (File.Exists(Files.Combine(MainForm.RunDir, "Interop.ActiveWinamp.dll")) && File.Exists(pluginPath))
                            break;
                        if (Options.Options.MainForm.UpdateForm != null) 
                            break;
                        Options.Options.MainForm.UpdateForm = new UpdateForm(UpdateForm.UpdateType.Winamp, false, false, "Winamp", string.Empty, string.Empty, new List<string>(), 0L);
                        Options.Options.MainForm.UpdateForm.Show();
                    }
                    break;
                case 4: // iTunes requires 'Interop.iTunesLib' to be placed into the main folder
                    // Skips the prompt when the assembly exists or when another form is already
                    // open.
                    if (File.Exists(Files.Combine(MainForm.RunDir, "Interop.iTunesLib.dll")) || Options.Options.MainForm.UpdateForm != null)
                        break;
                    Options.Options.MainForm.UpdateForm = new UpdateForm(UpdateForm.UpdateType.Itunes, false, false, "iTunes", string.Empty, string.Empty, new List<string>(), 0L);
                    Options.Options.MainForm.UpdateForm.Show();                    
                    break;
                case 6: // mediamonkey requires 'Interop.SongsDB' to be placed into the main folder
                    if (!File.Exists(Files.Combine(MainForm.RunDir, "Interop.SongsDB.dll")) && Options.Options.MainForm.UpdateForm == null)
                    {
                        Options.Options.MainForm.UpdateForm = new UpdateForm(UpdateForm.UpdateType.MediaMoneky, false, false, "MediaMonkey", string.Empty, string.Empty, new List<string>(), 0L);
                        Options.Options.MainForm.UpdateForm.Show();
                    }
                    break;
            }
        }

        #region Now Playing Functions
        /// <summary>
        /// Extracts the song from the player's window title. The text between brackets wins when
        /// WinampName appears before a '['. Otherwise the method trims WinampName and a leading
        /// number, removes the player's name, and cuts the outer characters. Example: 12. (A - B)
        /// plus the player's name loses "12.", then the name; it trims to (A - B) and ends as A -
        /// B.
        /// </summary>
        private static string MusikCubeFromTitle()
        {
            string takeout;
            IntPtr temphWnd2 = NativeMethods.FindWindow("musikCubeWindow1.0", null);
            if (temphWnd2.Equals(IntPtr.Zero))
                return string.Empty;
            // A 256-character buffer is passed, and the count that GetWindowText returns is used
            // to cut away the unused tail.
            string s = new string('\0', 256);
            int i = NativeMethods.GetWindowText(temphWnd2, s, s.Length);
            string winampTitle = s.Substring(0, i);
            int indWinamp = winampTitle.IndexOf(WinampName, StringComparison.Ordinal);
            int indBracket = winampTitle.IndexOf("[", StringComparison.Ordinal);
            int indBracketEnd = winampTitle.IndexOf("]", StringComparison.Ordinal);
            // The bracket branch needs WinampName before the first '[', and at least one character
            // between that '[' and the first ']'. For example, x plus WinampName plus [A - B]
            // yields A - B.
            if (indWinamp >= 0 && indBracket >= 0 && indWinamp < indBracket && indBracketEnd >= 0 && indBracket + 1 < indBracketEnd)
                takeout = winampTitle.Substring(indBracket + 1, indBracketEnd - indBracket - 1);
            else
            {
                // The suffix is trimmed only when the title is longer than it, so a title equal to
                // WinampName stays whole.
                if (winampTitle.EndsWith(WinampName, StringComparison.Ordinal) && (winampTitle.Length > (WinampName).Length))
                    winampTitle = winampTitle.Substring(0, winampTitle.Length - (WinampName).Length);
                // A leading run up to the first dot is removed only when Num.IsNumeric accepts it.
                // "7. Song" loses its playlist number, while "Mr. X" keeps its text.
                int indDot = winampTitle.IndexOf(".", StringComparison.Ordinal);
                if (indDot > 0 && (Num.IsNumeric(winampTitle.Substring(0, indDot))))
                    winampTitle = winampTitle.Remove(0, indDot + 1);
                takeout = winampTitle;
            }
            takeout = takeout.Replace("musikCube", string.Empty).Trim();
            if (!string.IsNullOrEmpty(takeout))
            {
                // The first and last characters are removed unconditionally, on the assumption
                // that they are the enclosing marks around the song.
                takeout = takeout.Substring(1, takeout.Length - 2); //remove first and last
                takeout = takeout.Trim();
            }
            return takeout;
        }

        /// <summary>
        /// Uses the same extraction as MusikCubeFromTitle, without the final step that cuts the
        /// outer characters. Example: 7. A - B plus WinampName becomes 7. A - B, then loses "7."
        /// and trims to A - B.
        /// </summary>
        private static string WinampFromTitle()
        {
            string takeout;
            IntPtr temphWnd2 = IntPtr.Zero;
            // The window class is chosen by player id: ids 0, 3, 9 and 15 look for the Winamp
            // class and id 2 looks for PlayerCanvas. Any other id leaves the handle zero, and the
            // method returns an empty string.
            switch (MyMediaPlayer)
            {
                case 0:
                case 3:
                case 9:
                case 15:
                    temphWnd2 = NativeMethods.FindWindow("Winamp v1.x", null);
                    break;
                case 2:
                    temphWnd2 = NativeMethods.FindWindow("PlayerCanvas", null);
                    break;
            }
            if (temphWnd2.Equals(IntPtr.Zero))
                return string.Empty;
            string s = new string('\0', 256);
            int i = NativeMethods.GetWindowText(temphWnd2, s, s.Length);
            string winampTitle = s.Substring(0, i);
            int indWinamp = winampTitle.IndexOf(WinampName, StringComparison.Ordinal);
            int indBracket = winampTitle.IndexOf("[", StringComparison.Ordinal);
            int indBracketEnd = winampTitle.IndexOf("]", StringComparison.Ordinal);
            if (indWinamp >= 0 && indBracket >= 0 && indWinamp < indBracket && indBracketEnd >= 0 && indBracket + 1 < indBracketEnd)
                takeout = winampTitle.Substring(indBracket + 1, indBracketEnd - indBracket - 1);
            else
            {
                if (winampTitle.EndsWith(WinampName, StringComparison.Ordinal) && (winampTitle.Length > (WinampName).Length))
                    winampTitle = winampTitle.Substring(0, winampTitle.Length - (WinampName).Length);
                int indDot = winampTitle.IndexOf(".", StringComparison.Ordinal);
                if (indDot > 0 && (Num.IsNumeric(winampTitle.Substring(0, indDot))))
                    winampTitle = winampTitle.Remove(0, indDot + 1);
                takeout = winampTitle;
            }
            takeout = takeout.Trim();
            // For id 15 a caption that Compare matches with "stopped" becomes an empty string, so
            // no song is reported while that player is stopped.
            if (MyMediaPlayer == 15) // AIMP
            {
                if (takeout.Compare("stopped", true))
                    takeout = string.Empty;
            }
            return takeout;
        }

        /// <summary>
        /// Returns the trimmed window title with no stripping of the player's name, and an empty
        /// string when the window is not found.
        /// </summary>
        private static string XmPlayFromTitle()
        {
            string takeout = string.Empty;
            IntPtr temphWnd = NativeMethods.FindWindow("XMPLAY-MAIN", null);
            if (!temphWnd.Equals(IntPtr.Zero))
            {
                string s = new string('\0', 256);
                int i = NativeMethods.GetWindowText(temphWnd, s, s.Length);
                string untindTitle = s.Substring(0, i);
                if (!string.IsNullOrEmpty(untindTitle))
                    takeout = untindTitle;
            }
            takeout = takeout.Trim();
            return takeout;
        }

        /// <summary>
        /// Removes the player's name tags in four passes, from most to least specific. The
        /// bracketed forms go first so that the final plain-word pass cannot leave empty brackets
        /// behind. Example: A - B [foobar2000] loses the bracket in the first pass and trims to A -
        /// B.
        /// </summary>
        private static string FooBarFromTitle()
        {
            string takeout = string.Empty;
            IntPtr temphWnd = GetFoobarHandle();
            if (!temphWnd.Equals(IntPtr.Zero))
            {
                string s = new string('\0', 256);
                int i = NativeMethods.GetWindowText(temphWnd, s, s.Length);
                string untindTitle = s.Substring(0, i);
                if (!string.IsNullOrEmpty(untindTitle))
                {
                    takeout = untindTitle;
                    takeout = Regex.Replace(takeout, @"\[foobar2000.*?\]", string.Empty);
                    // Matches the name followed by " v", a run of non-space characters, and an
                    // optional beta suffix made of digits and dots.
                    takeout = Regex.Replace(takeout, @"(foobar2000 v[^ ]+( beta [0-9.]+)?)", string.Empty);
                    takeout = takeout.Replace("[foobar2000]", string.Empty);
                    takeout = takeout.Replace("foobar2000", string.Empty);
                }
            }
            takeout = takeout.Trim();
            return takeout;
        }

        /// <summary>
        /// Gets the caption in up to three steps. It tries the main window class first, then the
        /// main window title of a process with the player's name, and finally a full window
        /// enumeration. It then drops edition words and the leading name prefix, and returns an
        /// empty string when only the bare player name is left.
        /// </summary>
        private static string SpotifyFromTitle()
        {
            string takeout = string.Empty;
            IntPtr temphWnd = NativeMethods.FindWindow("SpotifyMainWindow", null);
            string spotifyName = string.Empty;
            // If the spotify window handle finds the spotify main window 
            // and the song currently playing has not finished we can get the song name directly from the window
            // However if the song has finished playing / has not yet started, Spotify doesn't set the song name in the window
            if (!temphWnd.Equals(IntPtr.Zero))
            {
                string s = new string('\0', 256);
                int i = NativeMethods.GetWindowText(temphWnd, s, s.Length);
                spotifyName = s.Substring(0, i);
            }
            else
            {
                // get the spotify proc and check if it has a window title ( the above window handle may not exist )
                bool procFound = false;
                Process[] processes = Process.GetProcessesByName("Spotify");
                for (int i = 0; i < processes.Length; i++)
                {
                    if (!string.IsNullOrEmpty(processes[i].MainWindowTitle))
                    {
                        procFound = true;
                        spotifyName = processes[i].MainWindowTitle;
                        break;
                    }
                }

                // enum all windows looking for the proper window, Either the song / station name will be recvd as its the only window that is named
                if (!procFound)
                {
                    // Cleared before the enumeration so that a song from an earlier call is not
                    // reported when no window matches this time.
                    lastSpotifySong = string.Empty;
                    NativeMethods.EnumWindows(EnumTheWindows, IntPtr.Zero);
                    spotifyName = lastSpotifySong;
                }

            }
            spotifyName = spotifyName.Replace("Spotify Premium", string.Empty).Replace("Spotify Free", string.Empty);
            if (!string.IsNullOrEmpty(spotifyName))
            {
                takeout = spotifyName;
                int index = takeout.IndexOf("Spotify - ", StringComparison.Ordinal);
                if (index > -1)
                {
                    // The cut always starts at character 10, the length of the searched prefix. A
                    // title that begins with the prefix followed by A - B becomes A - B.
                    index = 10;
                    takeout = takeout.Substring(index, takeout.Length - index);
                }
            }
            takeout = takeout.Trim();
            // A caption that Compare matches with the bare player name gives an empty string, so
            // an idle player reports no song.
            return !takeout.Compare("Spotify", true) ? takeout : string.Empty;
        }

        /// <summary>
        /// Picks the first process whose title contains the three letters but does not match the
        /// idle caption. It cuts at " - VLC" when present, and otherwise at the last hyphen.
        /// Example: A - B - VLC media player becomes A - B.
        /// </summary>
        private static string VlcFromTitle()
        {
            string takeout = string.Empty;
            Process[] processes = Process.GetProcesses();
            for (int i = 0; i < processes.Length; i++)
            {
                string name = processes[i].MainWindowTitle;
                if (name.IndexOf("VLC", StringComparison.Ordinal) > -1 && !name.Compare("VLC media player", true))
                {
                    takeout = processes[i].MainWindowTitle;
                    break;
                }
            }
            if (!string.IsNullOrEmpty(takeout))
            {
                // remove the nonsense from the title that vlc returns
                int index = takeout.IndexOf(" - VLC", StringComparison.Ordinal);
                if (index > -1)
                    takeout = takeout.Substring(0, index);
                else
                {
                    index = takeout.LastIndexOf("-", StringComparison.Ordinal);
                    if (index > -1)
                        takeout = takeout.Substring(0, index);
                }
            }
            takeout = takeout.Trim();
            // A result that still starts with the player's name is treated as the idle state and
            // cleared.
            if (takeout.StartsWith("VLC", StringComparison.Ordinal))
                takeout = string.Empty;
            return takeout;
        }

        /// <summary>
        /// Tries the MediaPlayerClassicW window first, and reads the MPC-BE window only when the
        /// first is absent. Each branch cuts at its own suffix and clears a title that Compare
        /// matches with the bare player name. Example: Clip.mkv - MPC-BE becomes Clip.mkv.
        /// </summary>
        private static string MpcFromTitle()
        {
            string takeout = string.Empty;
            IntPtr hWnd = NativeMethods.FindWindow("MediaPlayerClassicW", null);
            if (hWnd.Equals(IntPtr.Zero))
            {
                hWnd = NativeMethods.FindWindow("MPC-BE", null);
                if (!hWnd.Equals(IntPtr.Zero))
                {
                    string s = new string('\0', 256);
                    int i = NativeMethods.GetWindowText(hWnd, s, s.Length);
                    string mpcName = s.Substring(0, i);
                    if (!string.IsNullOrEmpty(mpcName))
                    {
                        takeout = mpcName;
                    }
                    if (!string.IsNullOrEmpty(takeout))
                    {
                        // remove the nonsense from the title that mpc returns
                        int index = takeout.IndexOf(" - MPC-BE", StringComparison.Ordinal);
                        if (index > -1)
                            takeout = takeout.Substring(0, index);
                    }
                    takeout = takeout.Trim();
                    if (takeout.Compare("MPC-BE", false))
                        takeout = string.Empty;
                }
            }
            else if (!hWnd.Equals(IntPtr.Zero))
            {
                string s = new string('\0', 256);
                int i = NativeMethods.GetWindowText(hWnd, s, s.Length);
                string mpcName = s.Substring(0, i);
                if (!string.IsNullOrEmpty(mpcName))
                {
                    takeout = mpcName;
                }
                if (!string.IsNullOrEmpty(takeout))
                {
                    // remove the nonsense from the title that mpc returns
                    int index = takeout.IndexOf(" - Media Player Classic", StringComparison.Ordinal);
                    if (index > -1)
                        takeout = takeout.Substring(0, index);
                }
                takeout = takeout.Trim();
                if (takeout.Compare("Media Player Classic", false))
                    takeout = string.Empty;
            }
            return takeout;
        }

        /// <summary>
        /// Tries two window classes, then removes the file extension, the suffix and the bare name
        /// in that order. Example: Song.mp3 - PotPlayer becomes Song. The suffix with its hyphen is
        /// removed before the bare name, so no stray hyphen is left.
        /// </summary>
        private static string PotPlayerFroMTitle()
        {
            string takeout = string.Empty;
            IntPtr hWnd = NativeMethods.FindWindow("PotPlayer", null);
            if (hWnd.Equals(IntPtr.Zero))
                hWnd = NativeMethods.FindWindow("PotPlayer64", null);
            if (!hWnd.Equals(IntPtr.Zero))
            {
                string s = new string('\0', 256);
                int i = NativeMethods.GetWindowText(hWnd, s, s.Length);
                string potPlayerName = s.Substring(0, i);
                potPlayerName = potPlayerName.Replace(".mp3", string.Empty);
                potPlayerName = potPlayerName.Replace(" - PotPlayer", string.Empty);
                potPlayerName = potPlayerName.Replace("PotPlayer", string.Empty);

                if (!string.IsNullOrEmpty(potPlayerName))
                {
                    takeout = potPlayerName;
                }
            }
            takeout = takeout.Trim();
            return takeout;
        }

        /// <summary>
        /// Takes the first process whose title ends with the suffix, ignoring case. Replace then
        /// removes every occurrence of the spaced suffix, not only the one at the end.
        /// </summary>
        private static string MusicBeeFromTitle()
        {
            string songTitle = string.Empty;
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    if (!p.MainWindowTitle.EndsWith("- MusicBee", StringComparison.OrdinalIgnoreCase))
                        continue;
                    songTitle = p.MainWindowTitle.Replace(" - MusicBee", string.Empty);
                    break;
                }
                catch (Exception)
                {
                    /* ignored */
                }
            }
            return songTitle.Trim();
        }

        /// <summary>
        /// Same scan as MusicBeeFromTitle, using this player's suffix.
        /// </summary>
        private static string SmPlayerFromTitle()
        {
            string songTitle = string.Empty;
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    if (!p.MainWindowTitle.EndsWith("- SMPlayer", StringComparison.OrdinalIgnoreCase))
                        continue;
                    songTitle = p.MainWindowTitle.Replace(" - SMPlayer", string.Empty);
                    break;
                }
                catch (Exception)
                {
                    /* ignored */
                }
            }
            songTitle = songTitle.Trim();
            return songTitle;
        }

        /// <summary>
        /// Same scan as MusicBeeFromTitle, except that the result is returned without trimming.
        /// </summary>
        private static string BomiFromTitle()
        {
            string songTitle = string.Empty;
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    if (!p.MainWindowTitle.EndsWith("- bomi", StringComparison.OrdinalIgnoreCase))
                        continue;
                    songTitle = p.MainWindowTitle.Replace(" - bomi", string.Empty);
                    break;
                }
                catch (Exception)
                {
                    /* ignored */
                }
            }            
            return songTitle;
        }

        /// <summary>
        /// Removes the idle caption before the plain suffix. In the other order, an idle window
        /// would leave the words "No file" behind as a song title.
        /// </summary>
        private static string MpvFromTitle()
        {
            string songTitle = string.Empty;
            IntPtr hwnd = NativeMethods.FindWindow("mpv", null);

            if (!hwnd.Equals(IntPtr.Zero))
            {
                string s = new string('\x00', 256);
                int length = NativeMethods.GetWindowText(hwnd, s, s.Length);
                string tempTitle = s.Substring(0, length);
                tempTitle = tempTitle.Replace("No file - mpv", string.Empty).Replace(" - mpv", string.Empty);
                if (!string.IsNullOrEmpty(tempTitle))
                {
                    songTitle = tempTitle;
                }
            }

            return songTitle.Trim();
        }

        /// <summary>
        /// Takes the first process whose name matches and which has a title, then keeps the text
        /// before the last spaced bar. Example: A - B | Mixxx gives A - B. A title without that
        /// separator gives an empty string.
        /// </summary>
        private static string MixxxFromTitle()
        {
            string songTitle = string.Empty;
            string tempTitle = String.Empty;
            Process[] processes = Process.GetProcesses();
            for (int i = 0; i < processes.Length; i++)
            {
                if (processes[i].ProcessName.Compare("Mixxx", true) && !string.IsNullOrEmpty(processes[i].MainWindowTitle))
                {
                    tempTitle = processes[i].MainWindowTitle;
                    break;
                }
            }

            int pos = tempTitle.LastIndexOf(" | ", StringComparison.Ordinal);
            if (pos > -1)
                songTitle = tempTitle.Substring(0, pos).Trim();

            return songTitle;
        }

        /// <summary>
        /// Takes the first matching process with a title, then removes the suffix with its
        /// separator before the bare name. Example: A . Audacious becomes A.
        /// </summary>
        private static string AudaciousFromTitle()
        {
            String tempTitle = string.Empty;
            Process[] processes = Process.GetProcesses();
            for (int i = 0; i < processes.Length; i++)
            {
                if (processes[i].ProcessName.Compare("Audacious", true) && !string.IsNullOrEmpty(processes[i].MainWindowTitle))
                {
                    tempTitle = processes[i].MainWindowTitle;
                    break;
                }
            }

            return tempTitle.Replace(" . Audacious", string.Empty).Replace("Audacious", string.Empty).Trim();
        }

        /// <summary>
        /// Takes the first process whose name matches and which has a title. A caption that matches
        /// only the bare player name gives an empty string.
        /// </summary>
        private static string TidalFromTitle()
        {
            string takeout = string.Empty;
            Process[] processes = Process.GetProcesses();
            for (int i = 0; i < processes.Length; i++)
            {
                if (processes[i].ProcessName.Compare("Tidal", true) && !string.IsNullOrEmpty(processes[i].MainWindowTitle))
                {
                    takeout = processes[i].MainWindowTitle;
                    break;
                }
            }
            takeout = takeout.Trim();
            return !takeout.Compare("Tidal", true) ? takeout : string.Empty;
        }
        #endregion

        #region foobar2000

        /// <summary>
        /// Delivers a command by starting the running player's own executable again with the switch
        /// as its argument. The window handle is used only to find the owning process and its file
        /// path.
        /// </summary>
        private static void PerformFoobarAction(String action) // It accepts /play, /pause, /play, /prev, /next, /playpause, /stop, /command:"..."
        {
            IntPtr fb2h = GetFoobarHandle();

            if (fb2h == IntPtr.Zero)
                return;

            uint pid;
            NativeMethods.GetWindowThreadProcessId(fb2h, out pid);

            // A zero process id means the owning process could not be resolved, so nothing is
            // started.
            if (pid == 0) // process not found
                return;

            Process p = Process.GetProcessById((int)pid);

            try
            {
                // Reading MainModule can throw for a process this program cannot inspect, and that
                // case is treated as not found.
                if (p == null || p.MainModule == null)
                    return;
            }
            catch
            {
                return;
            }
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo(p.MainModule.FileName, action);
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                // The second assignment replaces the first, so the process starts with the
                // Minimized style.
                psi.WindowStyle = ProcessWindowStyle.Minimized;
                // Start failures are swallowed, so the command is dropped without any sign to the
                // caller.
                Process.Start(psi);
            }
            catch { }
        }

        /// <summary>
        /// Three window classes are tried in order, and the first non-zero handle wins.
        /// GetFoobarHandle feeds Gethandle, FooBarFromTitle and PerformFoobarAction.
        /// </summary>
        private static IntPtr GetFoobarHandle()
        {
            IntPtr fb2h = NativeMethods.FindWindow("{DA7CD0DE-1602-45e6-89A1-C2CA151E008E}", null);
            if (fb2h.Equals(IntPtr.Zero))
                fb2h = NativeMethods.FindWindow("{97E27FAA-C0B3-4b8e-A693-ED7881E99FC1}", null);
            if (fb2h.Equals(IntPtr.Zero))
                fb2h = NativeMethods.FindWindow("{E7076D1C-A7BF-4f39-B771-BCBE88F2A2A8}", null);
            return fb2h;
        }

        #endregion
        #region Spotify

        /// <summary>
        /// Returns the main window when its class is found. Otherwise it takes the first process
        /// with the player's name and a titled main window, and stores that window in
        /// lastSpotifyHandle. It then checks the module path behind lastSpotifyHandle. If the path
        /// matches, that handle is returned. If not, it returns the first process's Handle, which
        /// is a process handle rather than a window. With no such process at all the result is
        /// zero.
        /// </summary>
        private static IntPtr GetSpotifyHandle()
        {
            IntPtr temphWnd = NativeMethods.FindWindow("SpotifyMainWindow", null);
            if (temphWnd.Equals(IntPtr.Zero))
            {
                Process[] processes = Process.GetProcessesByName("Spotify");
                for (int i = 0; i < processes.Length; i++)
                {
                    if (string.IsNullOrEmpty(processes[i].MainWindowTitle))
                        continue;
                    temphWnd = processes[i].MainWindowHandle;
                    lastSpotifyHandle = temphWnd;
                    break;
                }
                // This check reads the static lastSpotifyHandle, which may come from this call, an
                // earlier call or EnumTheWindows.
                if (!GetWindowName(lastSpotifyHandle).EndsWith("\\Spotify.exe", StringComparison.OrdinalIgnoreCase))
                {
                    for (int i = 0; i < processes.Length; i++)
                    {
                        temphWnd = processes[i].Handle;
                        break;
                    }
                }
                else
                    temphWnd = lastSpotifyHandle;

            }
            return temphWnd;
        }

        /// <summary>
        /// Callback for EnumWindows. Returning true moves on to the next window, and returning
        /// false ends the enumeration. It stops at the first titled window whose owning executable
        /// path ends with the player's file name, skipping the IME helper windows that such a
        /// process also owns.
        /// </summary>
        private static bool EnumTheWindows(IntPtr hWnd, IntPtr lParam)
        {
            int size = NativeMethods.GetWindowTextLength(hWnd);
            // The original length is tested before the increment, and the extra character makes
            // room for the terminator. A five-character title gives a six-character buffer, while
            // a zero-length title is skipped.
            if (size++ > 0)
            {
                if (GetWindowName(hWnd).EndsWith("\\Spotify.exe", StringComparison.OrdinalIgnoreCase))
                {
                    string sb = new string('\0', size);
                    NativeMethods.GetWindowText(hWnd, sb, size);
                    // Input-method helper windows belong to the same process and have titles, so
                    // they are skipped to keep enumerating toward the window that shows the song.
                    if (
                        string.Compare("MSCTFIME UI", sb, StringComparison.OrdinalIgnoreCase) == 0 ||
                        string.Compare("Default IME", sb, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return true;
                    }
                    // Stores the text and the handle for SpotifyFromTitle and GetSpotifyHandle
                    // before stopping the enumeration.
                    lastSpotifySong = sb;
                    lastSpotifyHandle = hWnd;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Despite its name, returns the file path of the main module of the process that owns
        /// hWnd, not the window title. It opens the process, asks for the module file name with
        /// IntPtr.Zero as the module, closes the handle and returns the path. If nothing is written
        /// into the builder, an empty string comes back and fails the callers' EndsWith checks.
        /// </summary>
        private static string GetWindowName(IntPtr hWnd)
        {
            uint procId;
            NativeMethods.GetWindowThreadProcessId(hWnd, out procId);
            IntPtr hProcess = NativeMethods.OpenProcess(0x0400 | 0x0010, false, procId);
            StringBuilder sb = new StringBuilder(1000);
            NativeMethods.GetModuleFileNameEx(hProcess, IntPtr.Zero, sb, sb.Capacity);
            NativeMethods.CloseHandle(hProcess);
            return sb.ToString();
        }
        #endregion
    }
}
