/*
 * Tracks what a desktop media player is playing, sends it transport commands, and fills a text
 * template with the track data. Options.MyMediaPlayer picks the player by a numeric id. Each
 * command method and GetWinampSong switch on that id, then either message a window found by
 * NativeMethods.FindWindow or call one of three wrapper objects. ChangePlayer creates or
 * re-initialises the wrappers, and GetWinampSong calls it before formatting for ids 1, 4, 6 and
 * 12. Players without a wrapper are read by scraping a window or process title in the static
 * *FromTitle methods, whose text lands in fullTitle for the %-token substitution.
 */
using System;
using System.Diagnostics;
using System.IO;

using System.Windows.Forms;
using System.Collections.Generic;
using System.Management;

namespace ZensaLix
{
    /// <summary>
    /// One instance holds both the latest track fields and the player wrappers. ChangePlayer and
    /// ResetPlayer replace or drop wrappers but never reset the track fields, so values from one
    /// track or player can carry into the next until something overwrites them.
    /// </summary>
    public class NowPlaying
    {
        /// <summary>
        /// Suffix the title scrapers look for in a window caption and strip from its end. It is
        /// nine characters long, which is how much the strip removes. It is separate from
        /// Options.WinampName, which FindWindow uses as a window class.
        /// </summary>
        private const string WinampName = " - Winamp";
        private string album = string.Empty;
        /// <summary>
        /// Rendered unchanged by most branches of GetWinampSong; only id 2 divides values above
        /// 1000 by 1000 before rendering.
        /// </summary>
        private int bitrate;
        private string artist = string.Empty;
        private string comment = string.Empty;
        /// <summary>
        /// Playback position. Ids 1, 2 and 12 divide it by 1000 before use, treating it as
        /// milliseconds against a length in seconds. Ids 4 and 6 use it undivided in the percent
        /// math. Ids 1 and 12 re-read it from the player window on each format call.
        /// </summary>
        private long duration;
        private long filesize;
        private string frequency = string.Empty;
        private string fullTitle = string.Empty;
        private string genre = string.Empty;
        /// <summary>
        /// Track length in seconds as ConvertPlaytime receives it. It is also the divisor of the
        /// percent calculation, so a value of 0 keeps the progress bar empty instead of dividing by
        /// zero.
        /// </summary>
        private long length;
        /// <summary>
        /// Rendered for %playcount by ids 2, 4 and 6; ids 1 and 12 write a fixed "0" instead.
        /// </summary>
        private int playCount;
        private int playlistPos;
        private int totalTracks;
        private int track;
        /// <summary>
        /// Id 2 copies fullTitle into this field on every format call. Id 1 reads its prefix to
        /// decide whether to ask the WinampInfo wrapper to refresh the title.
        /// </summary>
        private string lastSong = string.Empty;
        private string mode = string.Empty;
        private string mpegLayer = string.Empty;
        private string mpegVersion = string.Empty;
        /// <summary>
        /// Substituted for %player as stored; the "None" default shows until some other code sets
        /// the property.
        /// </summary>
        private string player = "None";
        /// <summary>
        /// The three wrappers are created lazily by ChangePlayer, one each for ids 1, 4 and 6, and
        /// are null otherwise. That is why every call through itunes is preceded by a null check.
        /// </summary>
        private WinampInfo winamp;
        private ItunesInfo itunes;
        private MediaMonkeyInfo mediamonkey;
        /// <summary>
        /// Pre-formatted length text that ids 4 and 6 put into %length in place of
        /// ConvertPlaytime(length).
        /// </summary>
        private string time = string.Empty;
        private string title = string.Empty;
        /// <summary>
        /// Kept as text and parsed with Tools.ToInt at format time. The volume bar treats it as 0
        /// to 255 and splits that range into fifths of 51.
        /// </summary>
        private string volume = string.Empty;
        private string year = string.Empty;

        public string FullTitle
        {
            get { return fullTitle; }
            set { fullTitle = value; }
        }

        public string Artist
        {
            get { return artist; }
            set { artist = value; }
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public string Album
        {
            get { return album; }
            set { album = value; }
        }

        public string Year
        {
            get { return year; }
            set { year = value; }
        }

        public string Comment
        {
            get { return comment; }
            set { comment = value; }
        }

        public int Track
        {
            get { return track; }
            set { track = value; }
        }

        public long Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        public long Length
        {
            get { return length; }
            set { length = value; }
        }

        public int Bitrate
        {
            get { return bitrate; }
            set { bitrate = value; }
        }

        public long Filesize
        {
            get { return filesize; }
            set { filesize = value; }
        }

        public string MpegVersion
        {
            get { return mpegVersion; }
            set { mpegVersion = value; }
        }

        public string MpegLayer
        {
            get { return mpegLayer; }
            set { mpegLayer = value; }
        }

        public string Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        public string Frequency
        {
            get { return frequency; }
            set { frequency = value; }
        }

        public int PlaylistPos
        {
            get { return playlistPos; }
            set { playlistPos = value; }
        }

        public string Genre
        {
            get { return genre; }
            set { genre = value; }
        }

        public string Player
        {
            get { return player; }
            set { player = value; }
        }

        /// <summary>
        /// Read-only from outside; only ChangePlayer and ResetPlayer replace the wrapper behind it.
        /// </summary>
        public WinampInfo Winamp
        {
            get { return winamp; }
        }

        public int TotalTracks
        {
            get { return totalTracks; }
            set { totalTracks = value; }
        }

        public int PlayCount
        {
            get { return playCount; }
            set { playCount = value; }
        }

        public string Volume
        {
            get { return volume; }
            set { volume = value; }
        }

        public string Time
        {
            get { return time; }
            set { time = value; }
        }

        public string LastSong
        {
            get { return lastSong; }
            set { lastSong = value; }
        }

        /// <summary>
        /// Fills the track fields from one separator-delimited record. It does not touch playlist,
        /// file or volume fields, which keep whatever they held.
        /// </summary>
        public void ParseNowPlaying(string data)
        {
            // Null or empty input clears only the three name fields. Album, genre, year and the
            // numeric fields keep their previous values.
            if (string.IsNullOrEmpty(data))
            {
                artist = string.Empty;
                title = string.Empty;
                fullTitle = string.Empty;
                return;
            }

            // Fields are split on '¦'. Field 0 is never read; fields 1 to 11 map in order to
            // artist, title, album, genre, comment, year, track, length, bitrate, duration and
            // play count.
            var i = data.Split('¦');

            // A record with fewer than 12 fields changes nothing, not even the name fields. Extra
            // fields beyond 12 are ignored.
            if (i.Length < 12)
                return;

            artist = i[1];
            title = i[2];
            album = i[3];
            genre = i[4];
            comment = i[5];
            year = i[6];
            // Numeric fields go through Tools.ToInt with 0 as the second argument. Length and
            // duration are widened from int to long on assignment.
            track = Tools.ToInt(i[7], 0);
            length = Tools.ToInt(i[8], 0);
            bitrate = Tools.ToInt(i[9], 0);
            duration = Tools.ToInt(i[10], 0);
            playCount = Tools.ToInt(i[11], 0);
            // Example: "x¦A¦B¦C¦Rock¦¦2001¦3¦240¦192¦60¦5" sets artist A, title B, album C, an
            // empty comment, track 3, length 240, duration 60 and fullTitle "A - B".
            fullTitle = artist + " - " + title;
        }

        /// <summary>
        /// Every transport method below uses the same three-way dispatch and the same guards; only
        /// the command id or wrapper method changes.
        /// </summary>
        public void Play()
        {
            // Id 2 targets a window found by both class and caption, and id 4 goes through the
            // ItunesInfo wrapper. Every other id, including 0, 1, 3 and 5 to 12, falls to the
            // default branch, which sends to the window whose class is Options.WinampName.
            switch (Options.MyMediaPlayer)
            {
                case 2: //wmp 
                    // A zero handle means the window is absent, and the command is skipped without
                    // any error. The return value of SendMessage is ignored in every branch.
                    var wnd = NativeMethods.FindWindow("WMPlayerApp", "Windows Media Player");
                    if (wnd != IntPtr.Zero)
                        NativeMethods.SendMessage(wnd, 0x0111, 18808, 0);
                    break;
                case 4: //itunes
                    // Three guards must all pass: the interop DLL sits in MainForm.RunDir,
                    // IsRunning(4) finds the player window, and ChangePlayer has already created
                    // the wrapper. If any fails, the call does nothing.
                    if (File.Exists(MainForm.RunDir + @"\Interop.iTunesLib.dll"))
                        if (IsRunning(4))
                            if (itunes != null)
                                itunes.Play();
                    break;
                default: //winamp
                    // The numeric command ids are fixed per method and per branch and are passed
                    // unchanged as the third SendMessage argument.
                    var hwnd = NativeMethods.FindWindow(Options.WinampName, null);
                    if (hwnd != IntPtr.Zero)
                        NativeMethods.SendMessage(hwnd, 0x111, 40045, 0);
                    break;
            }
        }

        /// <summary>
        /// Same dispatch and guards as Play; the id 4 branch calls the wrapper's Stop.
        /// </summary>
        public void Stop()
        {
            switch (Options.MyMediaPlayer)
            {
                case 2: //wmp 
                    var wnd = NativeMethods.FindWindow("WMPlayerApp", "Windows Media Player");
                    if (wnd != IntPtr.Zero)
                        NativeMethods.SendMessage(wnd, 0x0111, 18809, 0);
                    break;
                case 4: //itunes
                    if (File.Exists(MainForm.RunDir + @"\Interop.iTunesLib.dll"))
                        if (IsRunning(4))
                            if (itunes != null)
                                itunes.Stop();
                    break;
                default: //winamp
                    var hwnd = NativeMethods.FindWindow(Options.WinampName, null);
                    if (hwnd != IntPtr.Zero)
                        NativeMethods.SendMessage(hwnd, 0x111, 40047, 0);
                    break;
            }
        }

        /// <summary>
        /// Same dispatch and guards as Play; the id 4 branch calls the wrapper's Next.
        /// </summary>
        public void Next()
        {
            switch (Options.MyMediaPlayer)
            {
                case 2: //wmp 
                    var wnd = NativeMethods.FindWindow("WMPlayerApp", "Windows Media Player");
                    if (wnd != IntPtr.Zero)
                        NativeMethods.SendMessage(wnd, 0x0111, 18811, 0);
                    break;
                case 4: //itunes
                    if (File.Exists(MainForm.RunDir + @"\Interop.iTunesLib.dll"))
                        if (IsRunning(4))
                            if (itunes != null)
                                itunes.Next();
                    break;
                default: //winamp
                    var hwnd = NativeMethods.FindWindow(Options.WinampName, null);
                    if (hwnd != IntPtr.Zero)
                        NativeMethods.SendMessage(hwnd, 0x111, 40048, 0);
                    break;
            }
        }

        /// <summary>
        /// Same dispatch and guards as Play; the id 4 branch calls the wrapper's Previous.
        /// </summary>
        public void Prev()
        {
            switch (Options.MyMediaPlayer)
            {
                case 2: //wmp 
                    var wnd = NativeMethods.FindWindow("WMPlayerApp", "Windows Media Player");
                    if (wnd != IntPtr.Zero)
                        NativeMethods.SendMessage(wnd, 0x0111, 18810, 0);
                    break;
                case 4: //itunes
                    if (File.Exists(MainForm.RunDir + @"\Interop.iTunesLib.dll"))
                        if (IsRunning(4))
                            if (itunes != null)
                                itunes.Previous();
                    break;
                default: //winamp
                    var hwnd = NativeMethods.FindWindow(Options.WinampName, null);
                    if (hwnd != IntPtr.Zero)
                        NativeMethods.SendMessage(hwnd, 0x111, 40044, 0);
                    break;
            }
        }

        public void Pause()
        {
            switch (Options.MyMediaPlayer)
            {
                case 2: //wmp 
                    var wnd = NativeMethods.FindWindow("WMPlayerApp", "Windows Media Player");
                    if (wnd != IntPtr.Zero)
                        NativeMethods.SendMessage(wnd, 0x0111, 18808, 0);
                    break;
                case 4: //itunes
                    if (File.Exists(MainForm.RunDir + @"\Interop.iTunesLib.dll"))
                        if (IsRunning(4))
                            if (itunes != null)
                                itunes.Pause();
                    break;
                default: //winamp
                    var hwnd = NativeMethods.FindWindow(Options.WinampName, null);
                    if (hwnd != IntPtr.Zero)
                        NativeMethods.SendMessage(hwnd, 0x111, 40046, 0);
                    break;
            }
        }

        /// <summary>
        /// VolUp and VolDown step the player's own volume. They never touch the volume field here,
        /// which changes only when other code sets the Volume property.
        /// </summary>
        public void VolUp()
        {
            switch (Options.MyMediaPlayer)
            {
                case 2: //wmp 
                    var wnd = NativeMethods.FindWindow("WMPlayerApp", "Windows Media Player");
                    if (wnd != IntPtr.Zero)
                        NativeMethods.SendMessage(wnd, 0x0111, 18815, 0);
                    break;
                case 4: //itunes
                    if (File.Exists(MainForm.RunDir + @"\Interop.iTunesLib.dll"))
                        if (IsRunning(4))
                            if (itunes != null)
                                itunes.VolUp();
                    break;
                default: //winamp
                    var hwnd = NativeMethods.FindWindow(Options.WinampName, null);
                    if (hwnd != IntPtr.Zero)
                        NativeMethods.SendMessage(hwnd, 0x111, 40058, 0);
                    break;
            }
        }

        public void VolDown()
        {
            switch (Options.MyMediaPlayer)
            {
                case 2: //wmp 
                    var wnd = NativeMethods.FindWindow("WMPlayerApp", "Windows Media Player");
                    if (wnd != IntPtr.Zero)
                        NativeMethods.SendMessage(wnd, 0x0111, 18816, 0);
                    break;
                case 4: //itunes
                    if (File.Exists(MainForm.RunDir + @"\Interop.iTunesLib.dll"))
                        if (IsRunning(4))
                            if (itunes != null)
                                itunes.VolDown();
                    break;
                default: //winamp
                    var hwnd = NativeMethods.FindWindow(Options.WinampName, null);
                    if (hwnd != IntPtr.Zero)
                        NativeMethods.SendMessage(hwnd, 0x111, 40059, 0);
                    break;
            }
        }

        /// <summary>
        /// Only id 4 has its own branch here. Id 2 has no case, so it falls to the default branch
        /// and sends to the Options.WinampName window like every other id.
        /// </summary>
        public void Forward()
        {
            switch (Options.MyMediaPlayer)
            {
                case 4: //itunes
                    if (File.Exists(MainForm.RunDir + @"\Interop.iTunesLib.dll"))
                        if (IsRunning(4))
                            if (itunes != null)
                                itunes.Forward();
                    break;
                default: //winamp
                    var hwnd = NativeMethods.FindWindow(Options.WinampName, null);
                    if (hwnd != IntPtr.Zero)
                        NativeMethods.SendMessage(hwnd, 0x111, 40060, 0);
                    break;
            }
        }

        /// <summary>
        /// Same layout as Forward: id 4 calls the wrapper's Rewind, and every other id, id 2
        /// included, goes to the default window branch.
        /// </summary>
        public void Backward()
        {
            switch (Options.MyMediaPlayer)
            {
                case 4: //itunes
                    if (File.Exists(MainForm.RunDir + @"\Interop.iTunesLib.dll"))
                        if (IsRunning(4))
                            if (itunes != null)
                                itunes.Rewind();
                    break;
                default: //winamp
                    var hwnd = NativeMethods.FindWindow(Options.WinampName, null);
                    if (hwnd != IntPtr.Zero)
                        NativeMethods.SendMessage(hwnd, 0x111, 40061, 0);
                    break;
            }
        }

        /// <summary>
        /// Moves playback to a playlist position, with different numbering per branch as the two
        /// steps below show.
        /// </summary>
        public void JumpTo(int position)
        {
            switch (Options.MyMediaPlayer)
            {
                case 4: //itunes
                    if (File.Exists(MainForm.RunDir + @"\Interop.iTunesLib.dll"))
                        if (IsRunning(4))
                            if (itunes != null)
                            {
                                // The wrapper receives one more than the caller's position, so
                                // position 0 arrives as 1. The increment changes only the local
                                // copy.
                                position++;
                                itunes.JumpTo(position);
                            }
                    break;
                default: //winamp
                    var hwnd = NativeMethods.FindWindow(Options.WinampName, null);
                    if (hwnd != IntPtr.Zero)
                    {
                        // The two messages must go in this order. The first carries the position,
                        // and the second is the same command id Play sends, so the jump is
                        // followed by that Play command. Reversing them would send Play before the
                        // position is set.
                        NativeMethods.SendMessage(hwnd, 1024, position, 121);
                        NativeMethods.SendMessage(hwnd, 0x111, 40045, 0);
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns true when the id 4 guards pass and the wrapper call is made, not when a hit was
        /// found. For every other player id it does nothing and returns false.
        /// </summary>
        public bool PlayFirstHit(string what)
        {
            var done = false;
            if (Options.MyMediaPlayer == 4)
                if (File.Exists(MainForm.RunDir + @"\Interop.iTunesLib.dll"))
                    if (IsRunning(4))
                        if (itunes != null)
                        {
                            done = true;
                            itunes.PlayFirstHit(what);
                        }
            return done;
        }

        /// <summary>
        /// Starts from an empty dictionary, so callers never get null from this method itself. Only
        /// when id 4 passes all guards is it replaced by the wrapper's result, with
        /// Options.WinampPlaylistMax as the second argument.
        /// </summary>
        public Dictionary<int, string> Search(string what)
        {
            var hits = new Dictionary<int, string>();
            if (Options.MyMediaPlayer == 4)
                if (File.Exists(MainForm.RunDir + @"\Interop.iTunesLib.dll"))
                    if (IsRunning(4))
                        if (itunes != null)
                        {
                            hits = itunes.Search(what, Options.WinampPlaylistMax);
                        }
            return hits;
        }

        /// <summary>
        /// Takes the id as a parameter instead of reading Options.MyMediaPlayer, so callers can
        /// probe any player. Ids with no case, including 0 and anything above 12, return false.
        /// </summary>
        public bool IsRunning(int currentPlayer)
        {
            switch (currentPlayer)
            {
                // Ids 1 and 3 look up the same window class and also require the window to answer
                // this message with exactly 1. A window that exists but answers anything else
                // counts as not running.
                case 1: //winamp1
                    var ipc1 = NativeMethods.FindWindow("Winamp v1.x", null);
                    return !ipc1.Equals(IntPtr.Zero) && ((int)NativeMethods.SendMessage(ipc1, 1024, 0, 104)) == 1;
                case 2: //wmp
                    // Most ids need only a non-zero handle for their window class, with no message
                    // exchanged.
                    var ipc2 = NativeMethods.FindWindow("WMPlayerApp", null);
                    return !ipc2.Equals(IntPtr.Zero);
                case 3: //winamp5
                    var ipc3 = NativeMethods.FindWindow("Winamp v1.x", null);
                    return !ipc3.Equals(IntPtr.Zero) && ((int)NativeMethods.SendMessage(ipc3, 1024, 0, 104)) == 1;
                case 4: //itunes
                    var ipc4 = NativeMethods.FindWindow("iTunes", null);
                    return !ipc4.Equals(IntPtr.Zero);
                case 5: //musikcube
                    var ipc5 = NativeMethods.FindWindow("musikCubeWindow1.0", null);
                    return !ipc5.Equals(IntPtr.Zero);
                case 6: //mediamonkey
                    // Id 6 has a side effect: when its window class is missing and a
                    // MediaMonkeyInfo wrapper exists, PlayerOnShutdown is called on it before
                    // false is returned.
                    var ipc6a = NativeMethods.FindWindow("Winamp PE", null);
                    if (!ipc6a.Equals(IntPtr.Zero))
                        return true;
                    if (mediamonkey != null)
                        mediamonkey.PlayerOnShutdown();
                    if (mediamonkey != null)
                        mediamonkey.PlayerOnShutdown();
                    return false;
                case 7: //xmplay
                    var ipc7 = NativeMethods.FindWindow("xmplay-main", null);
                    return !ipc7.Equals(IntPtr.Zero);
                case 8: //foobar2000
                    // Ids 8 and 10 have no window class to look for. Instead they scan every
                    // process's main window title for a marker substring, case-sensitively, and
                    // stop at the first match. This runs the full process enumeration on each
                    // call.
                    var foobarrunning = false;
                    var processlist = Process.GetProcesses();
                    for (var i = 0; i < processlist.Length; i++)
                        if (processlist[i].MainWindowTitle.IndexOf("foobar2000 v") > -1)
                        {
                            foobarrunning = true;
                            break;
                        }
                    return foobarrunning;
                case 9: //spotify
                    var ipc9 = NativeMethods.FindWindow("SpotifyMainWindow", null);
                    return !ipc9.Equals(IntPtr.Zero);
                case 10: //vlc
                    var vlcrunning = false;
                    var processlistv = Process.GetProcesses();
                    for (var i = 0; i < processlistv.Length; i++)
                        if (processlistv[i].MainWindowTitle.IndexOf("VLC") > -1)
                        {
                            vlcrunning = true;
                            break;
                        }
                    return vlcrunning;
                case 11: //mpc
                    var ipc11 = NativeMethods.FindWindow("MediaPlayerClassicW", null);
                    return !ipc11.Equals(IntPtr.Zero);
                case 12: //aimp
                    var ipc12 = NativeMethods.FindWindow("TAIMP2Main", null);
                    return !ipc12.Equals(IntPtr.Zero);
            }
            return false;
        }

        /// <summary>
        /// Creates or refreshes the wrapper for one player id, gated on its DLLs being present. Any
        /// other id tears all wrappers down.
        /// </summary>
        public void ChangePlayer(int newPlayer)
        {
            // Only ids 1, 4 and 6 create or refresh a wrapper. Every other id, 12 included, falls
            // to the default branch and drops all three.
            switch (newPlayer)
            {
                case 1:
                    // Switching to id 1 closes an open ItunesInfo wrapper first, but keeps the
                    // reference in the field.
                    if (itunes != null)
                        itunes.Close();
                    // The Winamp wrapper is touched only when two files exist: the interop DLL in
                    // MainForm.RunDir and the plugin DLL under Options.WinampRealPath. If either
                    // is missing, winamp keeps whatever it held before.
                    if (File.Exists(MainForm.RunDir + @"\Interop.ActiveWinamp.dll") && File.Exists(Options.WinampRealPath + @"\Plugins\gen_activewa.dll"))
                        if (winamp == null)
                        {
                            // The first call creates the wrapper; later calls reuse it and run
                            // InitPlayer instead. Exceptions from InitPlayer are logged through
                            // Tools.SDebug and swallowed, while a constructor exception is not
                            // caught here.
                            winamp = new WinampInfo(this);
                        }
                        else
                        {
                            try
                            {
                                winamp.InitPlayer();
                            }
                            catch (Exception e)
                            {
                                Tools.SDebug("ChangePlayer 2:" + e.Message);
                            }
                        }
                    break;
                case 4:
                    // Unlike id 1, id 4 also requires the player window to be present. If it is
                    // absent, the itunes field is left as it was.
                    if (File.Exists(MainForm.RunDir + @"\Interop.iTunesLib.dll"))
                        if (IsRunning(4))
                            if (itunes == null)
                                itunes = new ItunesInfo(this);
                            else
                            {
                                try
                                {
                                    itunes.InitPlayer();
                                }
                                catch (Exception e)
                                {
                                    Tools.SDebug("ChangePlayer isrunning:" + e.Message);
                                }
                            }
                    break;
                case 6:
                    // The same create-or-reinitialise rule applies to id 6, gated on its own
                    // interop DLL and on IsRunning(6). That check may itself notify an existing
                    // wrapper when the window is gone.
                    if (File.Exists(MainForm.RunDir + @"\Interop.SongsDB.dll"))
                        if (IsRunning(6))
                            if (mediamonkey == null)
                            {
                                mediamonkey = new MediaMonkeyInfo(this);
                            }
                            else
                            {
                                try
                                {
                                    mediamonkey.InitPlayer();
                                }
                                catch (Exception e)
                                {
                                    Tools.SDebug("ChangePlayer isrunning:" + e.Message);
                                }
                            }
                    break;
                default:
                    // Closes the ItunesInfo wrapper before dropping the reference. The other two
                    // wrappers are only set to null, with no close call.
                    if (itunes != null)
                        itunes.Close();
                    mediamonkey = null;
                    itunes = null;
                    winamp = null;
                    break;
            }
        }

        /// <summary>
        /// Formats a second count as two-digit minutes and seconds with integer division and
        /// remainder: 125 gives "02:05". Minutes are not folded into hours, so 3725 gives "62:05".
        /// Negative input such as -5 gives "00:-05", because both parts keep the sign.
        /// </summary>
        public static string ConvertPlaytime(long seconds)
        {
            var minutes = seconds / 60;
            return minutes.ToString("00") + @":" + (seconds % 60).ToString("00");
        }

        /// <summary>
        /// Renders format for the player chosen by Options.MyMediaPlayer and reports through
        /// isrunning whether that player was found. When it is not running, doreturn picks the
        /// result: false gives an empty string, true gives format unchanged, tokens included. A
        /// null or empty format leaves result empty through every Replace.
        /// </summary>
        public string GetWinampSong(string format, out bool isrunning, bool doreturn)
        {
            string result = string.Empty;

            switch (Options.MyMediaPlayer)
            {
                case 1: //winamp1
                    if (IsRunning(Options.MyMediaPlayer))
                    {
                        if (File.Exists(MainForm.RunDir + @"\Interop.ActiveWinamp.dll"))
                        {
                            try
                            {
                                // ChangePlayer runs on every call of this branch, so the first
                                // poll creates the WinampInfo wrapper and each later poll calls
                                // its InitPlayer again.
                                ChangePlayer(Options.MyMediaPlayer);
                                var handle = NativeMethods.FindWindow(Options.WinampName, null);
                                if (!handle.Equals(IntPtr.Zero))
                                    duration = (long)NativeMethods.SendMessage(handle, 1024, 0, 105);
                                // When lastSong begins with one of these two stream prefixes, the
                                // wrapper is asked to refresh the title before the fields are
                                // rendered.
                                if ((lastSong.StartsWith("http://") || lastSong.StartsWith("mms//")))
                                    Winamp.RefreshTitle();

                                var percent = 0;
                                var percentp = 0;
                                int vol = Tools.ToInt(volume, 0);
                                // Scales the 0 to 255 volume to a percentage with integer
                                // division: 180 gives 18000 / 255 = 70, and 255 gives 100.
                                int vol_raw = vol * 100 / 255;
                                var progressb = "-----";
                                var volumeb = "-----";

                                // Both values must be positive, which also rules out dividing by a
                                // zero length. Otherwise the bar stays "-----" and both
                                // percentages stay 0.
                                if (duration > 0 && length > 0)
                                {
                                    // Duration is milliseconds here and length seconds. Duration
                                    // 90000 with length 180 gives 90 * 100 / 180 = 50, so percent
                                    // is 50, percentp is 50 and the bar is "***--". The thresholds
                                    // are strict comparisons, so exactly 80 still shows "****-".
                                    percent = System.Convert.ToInt32((((duration / 1000) * 100) / length));
                                    percentp = 100 - percent;

                                    if (percent > 80)
                                        progressb = "*****";
                                    else if (percent > 60)
                                        progressb = "****-";
                                    else if (percent > 40)
                                        progressb = "***--";
                                    else if (percent > 20)
                                        progressb = "**---";
                                    else
                                        progressb = "*----";
                                }

                                // The volume bar uses fifths of 255, with boundaries at 51, 102,
                                // 153 and 204. Volume 180 gives "****-", 255 gives "*****", 51
                                // gives "*----", and 0 or unparsable text keeps "-----".
                                if (vol > 0)
                                {
                                    if (vol > 204)
                                        volumeb = "*****";
                                    else if (vol > 153)
                                        volumeb = "****-";
                                    else if (vol > 102)
                                        volumeb = "***--";
                                    else if (vol > 51)
                                        volumeb = "**---";
                                    else
                                        volumeb = "*----";
                                }

                                // Single-digit track numbers get a leading zero: 7 renders as "07"
                                // and 0 as "00", while 12 stays "12".
                                var sTrack = track.ToString();
                                if (sTrack.Length == 1)
                                    sTrack = "0" + sTrack;

                                // Only this first replacement reads format; every later step
                                // chains on result. With a null or empty format, all of them work
                                // on an empty string.
                                if (!string.IsNullOrEmpty(format))
                                    result = format.Replace("%fulltitle", fullTitle);
                                result = result.Replace("%song", fullTitle);
                                // When no artist is stored, %artist falls back to the full title.
                                result = result.Replace("%artist", !string.IsNullOrEmpty(artist) ? artist : fullTitle);
                                result = result.Replace("%title", title);
                                result = result.Replace("%album", album);
                                result = result.Replace("%year", year);
                                result = result.Replace("%comment", comment);
                                result = result.Replace("%track", sTrack);
                                result = result.Replace("%genre", genre);
                                // Example with duration 90000 and length 180: %duration is
                                // "01:30", %length is "03:00" and %left is 180 - 90 = 90 seconds,
                                // "01:30".
                                result = result.Replace("%duration", ConvertPlaytime(duration / 1000));
                                result = result.Replace("%percentp", percentp.ToString());
                                result = result.Replace("%percentl", percent.ToString());
                                result = result.Replace("%length", ConvertPlaytime(length));
                                result = result.Replace("%progress", progressb);
                                result = result.Replace("%left", ConvertPlaytime(length - (duration / 1000)));
                                result = result.Replace("%player", player);
                                result = result.Replace("%bitrate", bitrate.ToString(""));
                                // The file size is passed to Tools.BytesToReadable with false and
                                // true as its flag arguments, and its text is inserted as
                                // returned.
                                result = result.Replace("%size", Tools.BytesToReadable(filesize, false, true));
                                result = result.Replace("%version", mpegVersion);
                                result = result.Replace("%layer", mpegLayer);
                                result = result.Replace("%mode", mode);
                                result = result.Replace("%frequency", frequency);
                                result = result.Replace("%position", playlistPos.ToString(""));
                                result = result.Replace("%totaltracks", totalTracks.ToString(""));
                                // %volumeb and %volumep must be replaced before %volume, because
                                // %volume is a prefix of both. In the other order, the volume text
                                // would be inserted and a stray "b" or "p" left after it.
                                result = result.Replace("%volumeb", volumeb);
                                result = result.Replace("%volumep", vol_raw.ToString(""));
                                result = result.Replace("%volume", volume);
                                // This branch writes a fixed "0" for %playcount instead of the
                                // stored count.
                                result = result.Replace("%playcount", "0");
                                result = result.Trim();
                                isrunning = true;
                                return result;
                            }
                            catch (Exception e)
                            {
                                // Any exception in the rich path is logged and yields an empty
                                // string. isrunning still reports true, because the player window
                                // was found.
                                Tools.SDebug("GetSong 1:" + e.Message);
                                isrunning = true;
                                return string.Empty;
                            }
                        }
                        else
                        {
                            // Without the interop DLL, only the window title is available.
                            // %fulltitle, %song, %artist and %title get values, every other token
                            // is removed, and %playcount becomes "0".
                            isrunning = true;
                            fullTitle = WinampFromTitle();
                            if (!string.IsNullOrEmpty(format))
                                result = format.Replace("%fulltitle", fullTitle);
                            result = result.Replace("%song", fullTitle);
                            result = result.Replace("%artist", !string.IsNullOrEmpty(artist) ? artist : fullTitle);
                            result = result.Replace("%title", title);
                            result = result.Replace("%album", string.Empty);
                            result = result.Replace("%year", string.Empty);
                            result = result.Replace("%comment", string.Empty);
                            result = result.Replace("%track", string.Empty);
                            result = result.Replace("%genre", string.Empty);
                            result = result.Replace("%duration", string.Empty);
                            result = result.Replace("%percentp", string.Empty);
                            result = result.Replace("%percentl", string.Empty);
                            result = result.Replace("%length", string.Empty);
                            result = result.Replace("%progress", string.Empty);
                            result = result.Replace("%left", string.Empty);
                            result = result.Replace("%player", string.Empty);
                            result = result.Replace("%bitrate", string.Empty);
                            result = result.Replace("%size", string.Empty);
                            result = result.Replace("%version", string.Empty);
                            result = result.Replace("%layer", string.Empty);
                            result = result.Replace("%mode", string.Empty);
                            result = result.Replace("%frequency", string.Empty);
                            result = result.Replace("%position", string.Empty);
                            result = result.Replace("%totaltracks", string.Empty);
                            result = result.Replace("%volumeb", string.Empty);
                            result = result.Replace("%volumep", string.Empty);
                            result = result.Replace("%volume", string.Empty);
                            result = result.Replace("%playcount", "0");
                            result = result.Trim();
                            return result;
                        }
                    }
                    // Not running: with doreturn false the caller gets an empty string, with
                    // doreturn true it gets the template itself with its tokens untouched.
                    isrunning = false;
                    return !doreturn ? string.Empty : format;
                case 2: //wmp
                    if (IsRunning(Options.MyMediaPlayer))
                    {
                        // This branch reads no window. It formats the fields already stored, for
                        // example by ParseNowPlaying, after recording the current full title as
                        // lastSong.
                        lastSong = fullTitle;
                        // An empty title counts as not running and returns an empty string
                        // whatever doreturn says.
                        if (string.IsNullOrEmpty(fullTitle))
                        {
                            isrunning = false;
                            return string.Empty;
                        }

                        var percent = 0;
                        var percentp = 0;
                        int vol = Tools.ToInt(volume, 0);
                        // Same 0 to 255 scaling and the same bar thresholds as id 1, with duration
                        // again divided by 1000 before comparing with length.
                        int vol_raw = vol * 100 / 255;
                        var progressb = "-----";
                        var volumeb = "-----";

                        if (duration > 0 && length > 0)
                        {
                            percent = System.Convert.ToInt32((((duration / 1000) * 100) / length));
                            percentp = 100 - percent;

                            if (percent > 80)
                                progressb = "*****";
                            else if (percent > 60)
                                progressb = "****-";
                            else if (percent > 40)
                                progressb = "***--";
                            else if (percent > 20)
                                progressb = "**---";
                            else
                                progressb = "*----";
                        }

                        if (vol > 0)
                        {
                            if (vol > 204)
                                volumeb = "*****";
                            else if (vol > 153)
                                volumeb = "****-";
                            else if (vol > 102)
                                volumeb = "***--";
                            else if (vol > 51)
                                volumeb = "**---";
                            else
                                volumeb = "*----";
                        }

                        var sTrack = track.ToString();
                        if (sTrack.Length == 1)
                            sTrack = "0" + sTrack;

                        if (!string.IsNullOrEmpty(format))
                            result = format.Replace("%fulltitle", fullTitle);
                        result = result.Replace("%song", fullTitle);
                        result = result.Replace("%artist", !string.IsNullOrEmpty(artist) ? artist : fullTitle);
                        result = result.Replace("%title", title);
                        result = result.Replace("%album", album);
                        result = result.Replace("%year", year);
                        result = result.Replace("%comment", comment);
                        result = result.Replace("%track", sTrack);
                        result = result.Replace("%genre", genre);
                        result = result.Replace("%duration", ConvertPlaytime(duration / 1000));
                        result = result.Replace("%percentp", percentp.ToString());
                        result = result.Replace("%percentl", percent.ToString(""));
                        result = result.Replace("%length", ConvertPlaytime(length));
                        result = result.Replace("%progress", progressb);
                        result = result.Replace("%left", ConvertPlaytime(length - (duration / 1000)));
                        result = result.Replace("%player", player);
                        // Values above 1000 are divided down with integer division: 192000 renders
                        // as 192 and 128500 as 128, while 192 stays 192.
                        result = result.Replace("%bitrate", (bitrate > 1000 ? bitrate / 1000 : bitrate).ToString(""));
                        result = result.Replace("%size", Tools.BytesToReadable(filesize, false, true));
                        result = result.Replace("%version", mpegVersion);
                        result = result.Replace("%layer", mpegLayer);
                        result = result.Replace("%mode", mode);
                        result = result.Replace("%frequency", frequency);
                        result = result.Replace("%position", playlistPos.ToString(""));
                        result = result.Replace("%totaltracks", totalTracks.ToString(""));
                        result = result.Replace("%volumeb", volumeb);
                        result = result.Replace("%volumep", vol_raw.ToString(""));
                        result = result.Replace("%volume", volume);
                        // Unlike ids 1 and 12, this branch renders the stored play count.
                        result = result.Replace("%playcount", playCount.ToString(""));
                        result = result.Trim();
                        isrunning = true;
                        return result;
                    }
                    isrunning = false;
                    return !doreturn ? string.Empty : format;
                case 3: //winamp5
                    if (IsRunning(Options.MyMediaPlayer))
                    {
                        // Id 3 fills only %fulltitle and %song from the scraped title and returns
                        // without trimming. Every other token stays in the output as written.
                        isrunning = true;
                        fullTitle = WinampFromTitle();
                        if (!string.IsNullOrEmpty(format))
                            result = format.Replace("%fulltitle", fullTitle);
                        result = result.Replace("%song", fullTitle);
                        return result;
                    }
                    isrunning = false;
                    return !doreturn ? string.Empty : format;
                case 4: //itunes
                    if (IsRunning(Options.MyMediaPlayer))
                    {
                        // Without the interop DLL, this branch reports not running even though the
                        // player window exists.
                        if (File.Exists(MainForm.RunDir + @"\Interop.iTunesLib.dll"))
                        {
                            ChangePlayer(Options.MyMediaPlayer);
                            var percent = 0;
                            var percentp = 0;
                            int vol = Tools.ToInt(volume, 0);
                            // The volume percentage here is twice the stored value: 50 gives 100.
                            // The bar still uses the 0 to 255 fifths below.
                            int voli_raw = 2 * vol;
                            var progressb = "-----";
                            var volumeb = "-----";

                            if (duration > 0 && length > 0)
                            {
                                // Ids 4 and 6 divide duration directly, without the /1000 used by
                                // ids 1, 2 and 12. Duration 90 with length 180 gives 90 * 100 /
                                // 180 = 50 percent.
                                percent = System.Convert.ToInt32((((duration) * 100) / length));
                                percentp = 100 - percent;

                                if (percent > 80)
                                    progressb = "*****";
                                else if (percent > 60)
                                    progressb = "****-";
                                else if (percent > 40)
                                    progressb = "***--";
                                else if (percent > 20)
                                    progressb = "**---";
                                else
                                    progressb = "*----";
                            }

                            if (vol > 0)
                            {
                                if (vol > 204)
                                    volumeb = "*****";
                                else if (vol > 153)
                                    volumeb = "****-";
                                else if (vol > 102)
                                    volumeb = "***--";
                                else if (vol > 51)
                                    volumeb = "**---";
                                else
                                    volumeb = "*----";
                            }

                            var sTrack = track.ToString();
                            if (sTrack.Length == 1)
                                sTrack = "0" + sTrack;

                            if (!string.IsNullOrEmpty(format))
                                result = format.Replace("%fulltitle", fullTitle);
                            result = result.Replace("%song", fullTitle);
                            result = result.Replace("%artist", !string.IsNullOrEmpty(artist) ? artist : fullTitle);
                            result = result.Replace("%title", title);
                            result = result.Replace("%album", album);
                            result = result.Replace("%year", year);
                            result = result.Replace("%comment", comment);
                            result = result.Replace("%track", sTrack);
                            result = result.Replace("%genre", genre);
                            result = result.Replace("%duration", ConvertPlaytime(duration));
                            result = result.Replace("%percentp", percentp.ToString());
                            result = result.Replace("%percentl", percent.ToString());
                            // Takes the pre-formatted time text rather than converting length with
                            // ConvertPlaytime.
                            result = result.Replace("%length", time);
                            result = result.Replace("%progress", progressb);
                            result = result.Replace("%left", ConvertPlaytime(length - (duration / 1000)));
                            result = result.Replace("%player", player);
                            result = result.Replace("%bitrate", bitrate.ToString(""));
                            result = result.Replace("%size", Tools.BytesToReadable(filesize, false, true));
                            result = result.Replace("%version", mpegVersion);
                            result = result.Replace("%layer", mpegLayer);
                            result = result.Replace("%mode", mode);
                            result = result.Replace("%frequency", frequency);
                            result = result.Replace("%position", playlistPos.ToString(""));
                            result = result.Replace("%totaltracks", totalTracks.ToString(""));
                            result = result.Replace("%volumeb", volumeb);
                            result = result.Replace("%volumep", voli_raw.ToString(""));
                            result = result.Replace("%volume", volume);
                            result = result.Replace("%playcount", playCount.ToString(""));
                            result = result.Trim();
                            isrunning = true;
                            return result;
                        }
                        isrunning = false;
                        return !doreturn ? string.Empty : format;
                    }
                    isrunning = false;
                    return !doreturn ? string.Empty : format;
                case 5: //musikcube
                    if (IsRunning(Options.MyMediaPlayer))
                    {
                        // Ids 5, 7, 8, 9, 10 and 11 follow one pattern: scrape a caption into
                        // fullTitle, fill %fulltitle and %song only, and treat an empty scrape as
                        // not running.
                        fullTitle = MusikCubeFromTitle();
                        if (!string.IsNullOrEmpty(fullTitle))
                        {
                            if (!string.IsNullOrEmpty(format))
                                result = format.Replace("%fulltitle", fullTitle);
                            result = result.Replace("%song", fullTitle);
                            isrunning = true;
                            return result;
                        }
                        isrunning = false;
                        return !doreturn ? string.Empty : format;
                    }
                    isrunning = false;
                    return !doreturn ? string.Empty : format;
                case 6: //mediamonkey
                    if (IsRunning(Options.MyMediaPlayer))
                    {
                        if (File.Exists(MainForm.RunDir + @"\Interop.SongsDB.dll"))
                        {
                            // Same as id 4 but gated on its own interop DLL; the volume, percent
                            // and token handling match id 4.
                            ChangePlayer(Options.MyMediaPlayer);
                            var percent = 0;
                            var percentp = 0;
                            int vol = Tools.ToInt(volume, 0);
                            int voli_raw = 2 * vol;
                            var progressb = "-----";
                            var volumeb = "-----";

                            if (duration > 0 && length > 0)
                            {
                                percent = System.Convert.ToInt32((((duration) * 100) / length));
                                percentp = 100 - percent;

                                if (percent > 80)
                                    progressb = "*****";
                                else if (percent > 60)
                                    progressb = "****-";
                                else if (percent > 40)
                                    progressb = "***--";
                                else if (percent > 20)
                                    progressb = "**---";
                                else
                                    progressb = "*----";
                            }

                            if (vol > 0)
                            {
                                if (vol > 204)
                                    volumeb = "*****";
                                else if (vol > 153)
                                    volumeb = "****-";
                                else if (vol > 102)
                                    volumeb = "***--";
                                else if (vol > 51)
                                    volumeb = "**---";
                                else
                                    volumeb = "*----";
                            }

                            var sTrack = track.ToString();
                            if (sTrack.Length == 1)
                                sTrack = "0" + sTrack;

                            if (!string.IsNullOrEmpty(format))
                                result = format.Replace("%fulltitle", fullTitle);
                            result = result.Replace("%song", fullTitle);
                            result = result.Replace("%artist", !string.IsNullOrEmpty(artist) ? artist : fullTitle);
                            result = result.Replace("%title", title);
                            result = result.Replace("%album", album);
                            result = result.Replace("%year", year);
                            result = result.Replace("%comment", comment);
                            result = result.Replace("%track", sTrack);
                            result = result.Replace("%genre", genre);
                            result = result.Replace("%duration", ConvertPlaytime(duration));
                            result = result.Replace("%percentp", percentp.ToString());
                            result = result.Replace("%percentl", percent.ToString());
                            result = result.Replace("%length", time);
                            result = result.Replace("%progress", progressb);
                            result = result.Replace("%left", ConvertPlaytime(length - (duration / 1000)));
                            result = result.Replace("%player", player);
                            result = result.Replace("%bitrate", bitrate.ToString(""));
                            result = result.Replace("%size", Tools.BytesToReadable(filesize, false, true));
                            result = result.Replace("%version", mpegVersion);
                            result = result.Replace("%layer", mpegLayer);
                            result = result.Replace("%mode", mode);
                            result = result.Replace("%frequency", frequency);
                            result = result.Replace("%position", playlistPos.ToString(""));
                            result = result.Replace("%totaltracks", totalTracks.ToString(""));
                            result = result.Replace("%volumeb", volumeb);
                            result = result.Replace("%volumep", voli_raw.ToString(""));
                            result = result.Replace("%volume", volume);
                            result = result.Replace("%playcount", playCount.ToString(""));
                            result = result.Trim();
                            isrunning = true;
                            return result;
                        }
                        isrunning = false;
                        return !doreturn ? string.Empty : format;
                    }
                    isrunning = false;
                    return !doreturn ? string.Empty : format;
                case 7: //xmplay
                    if (IsRunning(Options.MyMediaPlayer))
                    {
                        fullTitle = XmPlayFromTitle();
                        if (!string.IsNullOrEmpty(fullTitle))
                        {
                            if (!string.IsNullOrEmpty(format))
                                result = format.Replace("%fulltitle", fullTitle);
                            result = result.Replace("%song", fullTitle);
                            isrunning = true;
                            return result;
                        }
                        isrunning = false;
                        return !doreturn ? string.Empty : format;
                    }
                    isrunning = false;
                    return !doreturn ? string.Empty : format;
                case 8: //foobar2000
                    if (IsRunning(Options.MyMediaPlayer))
                    {
                        fullTitle = FooBarFromTitle();
                        if (!string.IsNullOrEmpty(fullTitle))
                        {
                            if (!string.IsNullOrEmpty(format))
                                result = format.Replace("%fulltitle", fullTitle);
                            result = result.Replace("%song", fullTitle);
                            isrunning = true;
                            return result;
                        }
                        isrunning = false;
                        return !doreturn ? string.Empty : format;
                    }
                    isrunning = false;
                    return !doreturn ? string.Empty : format;
                case 9: //spotify
                    if (IsRunning(Options.MyMediaPlayer))
                    {
                        fullTitle = SpotifyFromTitle();
                        if (!string.IsNullOrEmpty(fullTitle))
                        {
                            if (!string.IsNullOrEmpty(format))
                                result = format.Replace("%fulltitle", fullTitle);
                            result = result.Replace("%song", fullTitle);
                            isrunning = true;
                            return result;
                        }
                        isrunning = false;
                        return !doreturn ? string.Empty : format;
                    }
                    isrunning = false;
                    return !doreturn ? string.Empty : format;
                case 10: //vlc
                    if (IsRunning(Options.MyMediaPlayer))
                    {
                        fullTitle = VlcFromTitle();
                        if (!string.IsNullOrEmpty(fullTitle))
                        {
                            if (!string.IsNullOrEmpty(format))
                                result = format.Replace("%fulltitle", fullTitle);
                            result = result.Replace("%song", fullTitle);
                            isrunning = true;
                            return result;
                        }
                        isrunning = false;
                        return !doreturn ? string.Empty : format;
                    }
                    isrunning = false;
                    return !doreturn ? string.Empty : format;
                case 11: //mpc
                    if (IsRunning(Options.MyMediaPlayer))
                    {
                        fullTitle = MpcFromTitle();
                        if (!string.IsNullOrEmpty(fullTitle))
                        {
                            if (!string.IsNullOrEmpty(format))
                                result = format.Replace("%fulltitle", fullTitle);
                            result = result.Replace("%song", fullTitle);
                            isrunning = true;
                            return result;
                        }
                        isrunning = false;
                        return !doreturn ? string.Empty : format;
                    }
                    isrunning = false;
                    return !doreturn ? string.Empty : format;
                case 12: //aimp
                    if (IsRunning(Options.MyMediaPlayer))
                    {
                        // Id 12 takes the rich path only when the client wrapper DLL is in
                        // MainForm.RunDir. ChangePlayer(12) falls into ChangePlayer's default
                        // branch, so here it clears the wrappers rather than creating one.
                        if (File.Exists(MainForm.RunDir + @"\AMIPClientWrapper.dll"))
                        {
                            try
                            {
                                ChangePlayer(Options.MyMediaPlayer);
                                // Duration comes from the window whose class is
                                // Options.WinampName, the same lookup and message id 1 uses.
                                var handle = NativeMethods.FindWindow(Options.WinampName, null);
                                if (!handle.Equals(IntPtr.Zero))
                                    duration = (long)NativeMethods.SendMessage(handle, 1024, 0, 105);

                                var percent = 0;
                                var percentp = 0;
                                int vol = Tools.ToInt(volume, 0);
                                int vol_raw = vol * 100 / 255;
                                var progressb = "-----";
                                var volumeb = "-----";

                                if (duration > 0 && length > 0)
                                {
                                    percent = System.Convert.ToInt32((((duration / 1000) * 100) / length));
                                    percentp = 100 - percent;

                                    if (percent > 80)
                                        progressb = "*****";
                                    else if (percent > 60)
                                        progressb = "****-";
                                    else if (percent > 40)
                                        progressb = "***--";
                                    else if (percent > 20)
                                        progressb = "**---";
                                    else
                                        progressb = "*----";
                                }

                                if (vol > 0)
                                {
                                    if (vol > 204)
                                        volumeb = "*****";
                                    else if (vol > 153)
                                        volumeb = "****-";
                                    else if (vol > 102)
                                        volumeb = "***--";
                                    else if (vol > 51)
                                        volumeb = "**---";
                                    else
                                        volumeb = "*----";
                                }

                                var sTrack = track.ToString();
                                if (sTrack.Length == 1)
                                    sTrack = "0" + sTrack;

                                if (!string.IsNullOrEmpty(format))
                                    result = format.Replace("%fulltitle", fullTitle);
                                result = result.Replace("%song", fullTitle);
                                result = result.Replace("%artist", !string.IsNullOrEmpty(artist) ? artist : fullTitle);
                                result = result.Replace("%title", title);
                                result = result.Replace("%album", album);
                                result = result.Replace("%year", year);
                                result = result.Replace("%comment", comment);
                                result = result.Replace("%track", sTrack);
                                result = result.Replace("%genre", genre);
                                result = result.Replace("%duration", ConvertPlaytime(duration / 1000));
                                result = result.Replace("%percentp", percentp.ToString());
                                result = result.Replace("%percentl", percent.ToString());
                                result = result.Replace("%length", ConvertPlaytime(length));
                                result = result.Replace("%progress", progressb);
                                result = result.Replace("%left", ConvertPlaytime(length - (duration / 1000)));
                                result = result.Replace("%player", player);
                                result = result.Replace("%bitrate", bitrate.ToString(""));
                                result = result.Replace("%size", Tools.BytesToReadable(filesize, false, true));
                                result = result.Replace("%version", mpegVersion);
                                result = result.Replace("%layer", mpegLayer);
                                result = result.Replace("%mode", mode);
                                result = result.Replace("%frequency", frequency);
                                result = result.Replace("%position", playlistPos.ToString(""));
                                result = result.Replace("%totaltracks", totalTracks.ToString(""));
                                result = result.Replace("%volumeb", volumeb);
                                result = result.Replace("%volumep", vol_raw.ToString(""));
                                result = result.Replace("%volume", volume);
                                result = result.Replace("%playcount", "0");
                                result = result.Trim();
                                isrunning = true;
                                return result;
                            }
                            catch (Exception e)
                            {
                                Tools.SDebug("GetSong 9-1:" + e.Message);
                                isrunning = true;
                                return string.Empty;
                            }
                        }
                        // Without the wrapper DLL, the fallback scrapes the caption through
                        // WinampFromTitle, which picks the Options.WinampName window for id 12.
                        // Every token other than the name tokens is blanked.
                        isrunning = true;
                        fullTitle = WinampFromTitle();
                        if (!string.IsNullOrEmpty(format))
                            result = format.Replace("%fulltitle", fullTitle);
                        result = result.Replace("%song", fullTitle);
                        result = result.Replace("%artist", !string.IsNullOrEmpty(artist) ? artist : fullTitle);
                        result = result.Replace("%title", title);
                        result = result.Replace("%album", string.Empty);
                        result = result.Replace("%year", string.Empty);
                        result = result.Replace("%comment", string.Empty);
                        result = result.Replace("%track", string.Empty);
                        result = result.Replace("%genre", string.Empty);
                        result = result.Replace("%duration", string.Empty);
                        result = result.Replace("%percentp", string.Empty);
                        result = result.Replace("%percentl", string.Empty);
                        result = result.Replace("%length", string.Empty);
                        result = result.Replace("%progress", string.Empty);
                        result = result.Replace("%left", string.Empty);
                        result = result.Replace("%player", string.Empty);
                        result = result.Replace("%bitrate", string.Empty);
                        result = result.Replace("%size", string.Empty);
                        result = result.Replace("%version", string.Empty);
                        result = result.Replace("%layer", string.Empty);
                        result = result.Replace("%mode", string.Empty);
                        result = result.Replace("%frequency", string.Empty);
                        result = result.Replace("%position", string.Empty);
                        result = result.Replace("%totaltracks", string.Empty);
                        result = result.Replace("%volumeb", string.Empty);
                        result = result.Replace("%volumep", string.Empty);
                        result = result.Replace("%volume", string.Empty);
                        result = result.Replace("%playcount", "0");
                        result = result.Trim();
                        return result;
                    }
                    isrunning = false;
                    return !doreturn ? string.Empty : format;
            }
            isrunning = false;
            // Ids with no case here, such as 0, report not running. With doreturn false, the
            // result is the Language.NoMediaplayerSet text rather than an empty string.
            return !doreturn ? Language.NoMediaplayerSet : format;
        }

        /// <summary>
        /// Reads its caption by window class and parses it with the same bracket and suffix rules
        /// as WinampFromTitle, followed by two extra clean-up steps.
        /// </summary>
        public static string MusikCubeFromTitle()
        {
            string cubeSong;
            var cubeWnd = NativeMethods.FindWindow("musikCubeWindow1.0", null);
            if (cubeWnd.Equals(IntPtr.Zero)) return string.Empty;
            // A 100-character buffer of nulls receives the caption. GetWindowText's return value
            // is taken as the number of characters copied, and only that prefix is kept, so longer
            // captions are cut to fit the buffer.
            var title = new string('\0', 100);
            var gotit = NativeMethods.GetWindowText(cubeWnd, title, title.Length);
            var currentSongS = title.Substring(0, gotit);
            var dashIdx = currentSongS.IndexOf(WinampName);
            int bracketIdx = currentSongS.IndexOf("[");
            int lastIdx = currentSongS.IndexOf("]");
            // If the WinampName suffix appears before a '[' that has at least one character before
            // the first ']', the text between those brackets is the result.
            if ((dashIdx >= 0) && (bracketIdx >= 0) && (dashIdx < bracketIdx) && (lastIdx >= 0) &&
                ((bracketIdx + 1) < lastIdx))
            {
                cubeSong = (currentSongS.Substring(bracketIdx + 1, lastIdx - bracketIdx - 1));
            }
            else
            {
                // Otherwise a trailing WinampName suffix is removed if something precedes it. A
                // leading run ending at the first '.' is also dropped when Tools.SIsNumeric
                // accepts it.
                if (currentSongS.EndsWith(WinampName) && (currentSongS.Length > WinampName.Length))
                    currentSongS = currentSongS.Substring(0, currentSongS.Length - WinampName.Length);
                var dotIdx = currentSongS.IndexOf(".");
                if ((dotIdx > 0) && (Tools.SIsNumeric(currentSongS.Substring(0, dotIdx))))
                    currentSongS = currentSongS.Remove(0, dotIdx + 1);
                cubeSong = currentSongS;
            }
            // Removes the player's own name wherever it occurs in the parsed text, then trims.
            cubeSong = cubeSong.Replace("musikCube", string.Empty).Trim();
            if (!string.IsNullOrEmpty(cubeSong))
            {
                // A non-empty result then loses its first and last characters and is trimmed
                // again.
                cubeSong = cubeSong.Substring(1, cubeSong.Length - 2);
                cubeSong = cubeSong.Trim();
            }
            return cubeSong;
        }

        /// <summary>
        /// Only ids 0, 1, 2, 3, 9 and 12 select a window. Every other value leaves wnd at zero and
        /// returns an empty string.
        /// </summary>
        public static string WinampFromTitle()
        {
            string currentSong;
            // Stays zero unless the switch below picks a window, and a zero handle makes the
            // method return an empty string.
            var wnd = IntPtr.Zero;
            switch (Options.MyMediaPlayer)
            {
                case 0:
                case 1:
                case 3:
                case 12:
                    wnd = NativeMethods.FindWindow(Options.WinampName, null);
                    break;
                case 2:
                    // Id 2 looks up a different window class; the other selected ids share
                    // Options.WinampName.
                    wnd = NativeMethods.FindWindow("PlayerCanvas", null);
                    break;
                case 9:
                    wnd = NativeMethods.FindWindow(Options.WinampName, null);
                    break;
            }

            if (wnd.Equals(IntPtr.Zero)) return string.Empty;
            var title = new string('\0', 100);
            var gotit = NativeMethods.GetWindowText(wnd, title, title.Length);
            var currentSongS = title.Substring(0, gotit);
            var dashIdx = currentSongS.IndexOf(WinampName);
            var bracketIdx = currentSongS.IndexOf("[");
            var lastIdx = currentSongS.IndexOf("]");
            // Bracket case: a caption holding the WinampName suffix followed by "[A - B]" yields
            // "A - B". The suffix must come before the '[' and the brackets must enclose at least
            // one character.
            if ((dashIdx >= 0) && (bracketIdx >= 0) && (dashIdx < bracketIdx) && (lastIdx >= 0) &&
                ((bracketIdx + 1) < lastIdx))
            {
                currentSong = (currentSongS.Substring(bracketIdx + 1, lastIdx - bracketIdx - 1));
            }
            else
            {
                // Example: "12. A - B" followed by the suffix loses the suffix, then loses "12."
                // because Tools.SIsNumeric is asked about "12", and the final trim gives "A - B".
                // A caption that is only the suffix is kept whole, since the length check fails.
                if (currentSongS.EndsWith(WinampName) && (currentSongS.Length > WinampName.Length))
                    currentSongS = currentSongS.Substring(0, currentSongS.Length - WinampName.Length);
                // dotIdx must be above 0, so a caption that begins with '.' keeps that dot, and a
                // caption with no '.' is left as is.
                var dotIdx = currentSongS.IndexOf(".");
                if ((dotIdx > 0) && (Tools.SIsNumeric(currentSongS.Substring(0, dotIdx))))
                    currentSongS = currentSongS.Remove(0, dotIdx + 1);
                currentSong = currentSongS;
            }
            currentSong = currentSong.Trim();
            return currentSong;
        }

        public static string XmPlayFromTitle()
        {
            var currentSong = string.Empty;
            // The whole caption, trimmed, is the result; no prefix or suffix is removed. A missing
            // window or an empty caption gives an empty string.
            var wnd = NativeMethods.FindWindow("XMPLAY-MAIN", null);
            if (!wnd.Equals(IntPtr.Zero))
            {
                var title = new string('\0', 100);
                var gotit = NativeMethods.GetWindowText(wnd, title, title.Length);
                var currentSongS = title.Substring(0, gotit);
                if (!string.IsNullOrEmpty(currentSongS))
                    currentSong = currentSongS;
            }
            currentSong = currentSong.Trim();
            return currentSong;
        }

        public static string FooBarFromTitle()
        {
            var currentSong = string.Empty;
            // Takes the first process, in the order GetProcesses returns them, whose main window
            // title contains the searched marker.
            Process[] processlist = Process.GetProcesses();
            for (var i = 0; i < processlist.Length; i++)
                if (processlist[i].MainWindowTitle.IndexOf("foobar2000 v") > -1)
                {
                    currentSong = processlist[i].MainWindowTitle;
                    break;
                }
            if (!string.IsNullOrEmpty(currentSong))
            {
                // Everything from the last '[' onward is cut, so "A - B [tag]" gives "A - B". A
                // title with no '[' that still contains the player name is treated as no track and
                // becomes empty.
                var idx = currentSong.LastIndexOf("[");
                if (idx > -1)
                    currentSong = currentSong.Substring(0, idx);
                else if (currentSong.IndexOf("foobar2000") > -1)
                    currentSong = string.Empty;
            }
            currentSong = currentSong.Trim();
            return currentSong;
        }

        public static string SpotifyFromTitle()
        {
            var currentSong = string.Empty;
            // Matches the first process whose main window title contains the searched name
            // anywhere, case-sensitively.
            Process[] processlist = Process.GetProcesses();
            for (var i = 0; i < processlist.Length; i++)
                if (processlist[i].MainWindowTitle.IndexOf("Spotify") > -1)
                {
                    currentSong = processlist[i].MainWindowTitle;
                    break;
                }
            if (!string.IsNullOrEmpty(currentSong))
            {
                // When the prefix is present, 10 characters are dropped, the length of the prefix
                // searched for. A title that was only the prefix becomes empty after the trim.
                var idx = currentSong.IndexOf("Spotify - ");
                if (idx > -1)
                {
                    idx = 10;
                    currentSong = currentSong.Substring(idx, currentSong.Length - idx);
                }
            }
            currentSong = currentSong.Trim();
            // A title equal to the bare searched name is turned into an empty string, so the
            // caller sees no track and reports not running.
            if (currentSong == "Spotify")
                currentSong = string.Empty;
            return currentSong;
        }

        public static string VlcFromTitle()
        {
            var currentSong = string.Empty;
            // Matches the first process whose main window title contains the searched letters
            // anywhere, case-sensitively, with the same scan IsRunning uses for id 10.
            Process[] processlist = Process.GetProcesses();
            for (var i = 0; i < processlist.Length; i++)
                if (processlist[i].MainWindowTitle.IndexOf("VLC") > -1)
                {
                    currentSong = processlist[i].MainWindowTitle;
                    break;
                }
            if (!string.IsNullOrEmpty(currentSong))
            {
                // Cuts at the first occurrence of the suffix, so a title "Song" followed by the
                // suffix gives "Song". A remaining title that still starts with the searched
                // letters is discarded.
                var idx = currentSong.IndexOf(" - VLC");
                if (idx > -1)
                    currentSong = currentSong.Substring(0, idx);
            }
            currentSong = currentSong.Trim();
            if (currentSong.StartsWith("VLC"))
                currentSong = string.Empty;
            return currentSong;
        }

        public static string MpcFromTitle()
        {
            var currentSong = string.Empty;
            // Reads the caption by window class like XmPlayFromTitle, then cuts it at the first
            // occurrence of the player's suffix text.
            var wnd = NativeMethods.FindWindow("MediaPlayerClassicW", null);
            if (!wnd.Equals(IntPtr.Zero))
            {
                var title = new string('\0', 100);
                var gotit = NativeMethods.GetWindowText(wnd, title, title.Length);
                var currentSongS = title.Substring(0, gotit);
                if (!string.IsNullOrEmpty(currentSongS))
                    currentSong = currentSongS;
            }
            if (!string.IsNullOrEmpty(currentSong))
            {
                var idx = currentSong.IndexOf(" - Media Player Classic");
                if (idx > -1)
                    currentSong = currentSong.Substring(0, idx);
            }
            currentSong = currentSong.Trim();
            if (currentSong == @"Media Player Clasic")
                currentSong = string.Empty;
            return currentSong;
        }

        /// <summary>
        /// Drops all three wrapper references without calling Close on any of them, unlike
        /// ChangePlayer's default branch, which closes the ItunesInfo wrapper first. Track fields
        /// are left unchanged.
        /// </summary>
        public void ResetPlayer()
        {
            itunes = null;
            mediamonkey = null;
            winamp = null;
        }
    }
}
