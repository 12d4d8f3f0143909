/*
 * Tools gathers helpers used across the client. The instance members expose the IRC formatting
 * control characters, strip those characters from text, and pass calls on to the Date, Num,
 * Strings and Options helpers. The static members cover Windows checks (elevation, AltGr, the UAC
 * shield), debug logging and the two help windows. SDebug feeds three sinks in a fixed order:
 * OnDebug subscribers, the in-memory rawlog buffer, then debug.txt if it exists. The sysinfo
 * window builds script text and evaluates it through Options.Options.MainForm.Tools, so the main
 * form must already be set when it is opened.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.IO.Compression;
using System.Windows.Forms;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.EventHandlers;
using ZensaLix.GUI;

namespace ZensaLix.Utils
{
    internal sealed class Tools
    {
        /// <summary>
        /// The value is the letters "sep" followed by the '¦' character. Code reads it only through
        /// the Seperator property.
        /// </summary>
        private static readonly string seperator = $"sep{'¦'}";

        /// <summary>
        /// Used to fire OnDebug events from the Tools class.
        /// </summary>
        internal static event EventHandler<DebugEventArgs> OnDebug;

        /// <summary>
        /// Make the text bold
        /// </summary>
        public string Boldify(string text)
        {
            // Bolding is done entirely by Options.Options.BoldiFyText. This wrapper adds no logic
            // of its own.
            return Options.Options.BoldiFyText(text);
        }

        /// <summary>
        /// Used by the userlist to seperate the users status and nick
        /// </summary>
        public char NickColumnChar
        {
            get { return '\uE210'; }
        }

        /// <summary>
        /// Used to decide if the format chars should be converted into a style link or not
        /// </summary>
        public char LinkChar
        {
            get { return '\uF000'; }
        }

        /// <summary>
        /// GetMessage StrikeOut char
        /// </summary>
        public char StrikeOutChar
        {
            // StripStrikeOut uses this same character as a literal, so changing the value here
            // also requires changing it there.
            get { return '\u001E'; }
        }

        /// <summary>
        /// GetMessage Bold char
        /// </summary>
        public char BoldChar
        {
            get { return '\u0002'; }
        }

        /// <summary>
        /// GetMessage Color char
        /// </summary>
        public char ColorChar
        {
            get { return '\u0003'; }
        }

        /// <summary>
        /// GetMessage Underline char
        /// </summary>
        public char UnderLineChar
        {
            get { return '\u001F'; }
        }

        /// <summary>
        /// GetMessage Action char
        /// </summary>
        public char ActionChar
        {
            get { return '\u0001'; }
        }

        /// <summary>
        /// Returns the os path seperator char
        /// </summary>
        public string PS
        {
            // This returns a one-character string rather than a char, so callers can concatenate
            // path pieces directly.
            get { return Path.DirectorySeparatorChar.ToString(); }
        }

        internal static string Seperator => seperator;

        /// <summary>
        /// Checks if the users is pressing the altGR buttons
        /// </summary>
        internal static bool IsAltGrPressed
        {
            get
            {
                // VK_RMENU
                var state = NativeMethods.GetAsyncKeyState((int)Keys.RMenu);
                // The high bit (32768) of GetAsyncKeyState means the right Alt key is down right
                // now. AltGr only counts when Windows also reports Control among the modifiers,
                // because it delivers AltGr as right Alt together with Ctrl. Right Alt pressed
                // alone returns false.
                if (((state & 32768) != 0) && ((Control.ModifierKeys & Keys.Control) == Keys.Control))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Returns a random number as a string
        /// </summary>
        internal static string RandomString
        {
            get
            {
                // The generator is shared through TextNumbers.Randgen. Next() never returns a
                // negative number, so the string never has a minus sign.
                return TextNumbers.Randgen.Next().ToString();
            }
        }

        /// <summary>
        /// Removes all formatting bold chars from the text
        /// </summary>
        public string StripBold(string text)
        {
            // This removes every bold character anywhere in the text, not only matched pairs. A
            // null text throws, because Replace is called on it.
            return text.Replace(BoldChar.ToString(CultureInfo.InvariantCulture), string.Empty);
        }

        /// <summary>
        /// Remove all formatting Underline chars from the text
        /// </summary>
        public string StripUnderline(string text)
        {
            return text.Replace(UnderLineChar.ToString(CultureInfo.InvariantCulture), string.Empty);
        }

        public string StripItalic(string text)
        {
            // Italic and reverse have no character properties of their own, so their characters
            // are written inline here and in StripReverse.
            return text.Replace('\u001D'.ToString(), string.Empty);
        }

        public string StripReverse(string text)
        {
            return text.Replace('\u0016'.ToString(), string.Empty);
        }

        /// <summary>
        /// Removes all formatting strikeout chars from the text
        /// </summary>
        public string StripStrikeOut(string text)
        {
            return text.Replace('\u001E'.ToString(), string.Empty);
        }

        /// <summary>
        /// Removes all formatting colours from the text
        /// </summary>
        public string StripColors(string text)
        {
            return Strings.StripColors(text);
        }

        /// <summary>
        /// Adds a line to the debug file, and the /debug window if it is open.
        /// </summary>
        public bool Debug(string text)
        {
            // The instance form returns SDebug's result. That is true when no debug file exists or
            // the write succeeded, and false if the file could not be written.
            return SDebug(text);
        }

        /// <summary>
        /// Returns date/time with the specifed format.
        /// </summary>
        public string ParseTime(string syntax, DateTime time)
        {
            return Date.FixTime(syntax, time);
        }

        public DateTime UnixTimeToDate(double time)
        {
            return Date.UnixTimeToDate(time);
        }

        public long DateToUnixTime(DateTime time)
        {
            // The cast drops any fractional part of the value Date returns, so the result is whole
            // seconds.
            return (long)Date.DateToUnixTime(time);
        }

        public bool IsNumeric(string text)
        {
            return Num.IsNumeric(text);
        }

        public void ToolWindow(int height, int width, string title, string text)
        {
            new ToolWindow(title, text, Options.Options.MainForm).Show();
        }

        /// <summary>
        /// Splits a string on a specified seperator
        /// </summary>
        public string[] SplitString(string text, string splitBy)
        {
            return Strings.SplitString(text, splitBy);
        }

        /// <summary>
        /// Returns a new string with ParseIdentifiers parsed with any sysinfo data
        /// </summary>
        public string ParseSysinfo(string text, string args)
        {
            // A fresh script with an empty core gives identifier evaluation a context with nothing
            // from any loaded script.
            var s = new Script(new CoreScript(string.Empty));
            // This works in two stages. ParseIdentifiers first rewrites the text, and
            // ExecuteIdentifiersWrapper then evaluates the result in the same throwaway script.
            return Scripting.ExecuteIdentifiersWrapper(s, 1, MetaIdentifiers.ParseIdentifiers(text, false, false, s, 1, true));
        }

        /// <summary>
        /// Checks if AdiIRC is running as an Administrator
        /// </summary>
        internal static bool IsAdmin()
        {
            var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            // If there is no current identity, the process is reported as not elevated rather than
            // throwing.
            if (identity == null)
                return false;

            var principal = new System.Security.Principal.WindowsPrincipal(identity);
            return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Adds the Uac Shield button graphic to the button
        /// </summary>
        internal static void AddShieldToButton(ButtonBase button)
        {
            if (button == null)
                return;

            // Windows draws the shield glyph only on buttons with system flat style, so this must
            // be set before the message is sent.
            button.FlatStyle = FlatStyle.System;
            // A nonzero last argument to BCM_SETSHIELD turns the shield on. A null button is
            // ignored by the earlier return.
            NativeMethods.SendMessage(button.Handle, NativeMethods.BCM_SETSHIELD, 0, 0xFFFFFFFF);
        }

        /// <summary>
        /// Change language of the app
        /// </summary>
        internal static void ChangeCulture(CultureInfo cultureInfo)
        {
            // Only the calling thread's UI culture changes, which affects resource lookups. Number
            // and date formatting through CurrentCulture stay as they were, and other threads are
            // unaffected.
            System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo;
        }

        /// <summary>
        /// Checks if the str is a channel value
        /// </summary>
        internal static bool IsChan(string chanPrefix, string str)
        {
            // An empty prefix list falls back to '#' and '&'.
            if (string.IsNullOrEmpty(chanPrefix))
                chanPrefix = "#&";

            // Null or empty text is never a channel.
            if (string.IsNullOrEmpty(str))
                return false;

            var result = false;
            var chars = chanPrefix.ToCharArray();
            // Only the first character is tested against each prefix. For example, IsChan("",
            // "#chat") is true, IsChan("#", "&chat") is false, and IsChan("#", "chat#") is false.
            foreach (var c in chars.Where(c => str.StartsWith(c.ToString(), StringComparison.Ordinal)))
            {
                result = true;
                break;
            }
            return result;
        }

        /// <summary>
        /// Logs the string to debug file
        /// </summary>
        internal static bool SDebug(string str)
        {
            // Subscribers are notified first. They therefore receive every line, even when no
            // debug file exists or writing it later fails.
            OnDebug?.Invoke(null, new DebugEventArgs(str));

            // Debug text is stored as an outgoing rawlog entry stamped with local time.
            var rawLog = new IrcCore.RawlogLine
            {
                IsOut = true,
                Line = str,
                Timestamp = DateTime.Now,
            };
            IrcCore.RawlogBuffer.Add(rawLog);

            // The cap is the larger of 100 and RawlogMaxBuffer, and the oldest entries are dropped
            // first. With RawlogMaxBuffer at 50 the buffer still keeps 100 lines, while at 500 it
            // keeps 500.
            while (IrcCore.RawlogBuffer.Count > Math.Max(100, IrcCore.RawlogMaxBuffer))
            {
                IrcCore.RawlogBuffer.RemoveAt(0);
            }

            var debugFile = Files.Combine(Program.ConfDir, "debug.txt");
            // Nothing is written unless debug.txt already exists in the configuration directory. A
            // missing file counts as success.
            if (!File.Exists(debugFile)) return true;

            try
            {
                // When the file reaches 1024000000 bytes, TrimFile is asked to cut it to half its
                // current size before appending. For example, a 1,100,000,000-byte file is passed
                // with 550,000,000.
                var fileSize = new FileInfo(debugFile).Length;

                // 1 GB max filesize, if reached trim the file.
                if (fileSize >= 1024000000)
                    Files.TrimFile(debugFile, fileSize / 2);

                // Each line is prefixed with the local time in the current culture's default
                // format. The writer is disposed after the single line.
                using (var sw = File.AppendText(debugFile))
                    sw.WriteLine("{0} - {1}", DateTime.Now, str);

                return true;
            }
            catch (Exception e)
            {
                // A write failure is reported only to subscribers, never to the file, and the
                // method then returns false.
                OnDebug?.Invoke(null, new DebugEventArgs("Could not open debug file: " + e.Message));
            }

            return false;
        }

        /// <summary>
        /// Shows the available media tags
        /// </summary>
        internal static void ShowMediaTags(Form form)
        {
            // The media tag list is fixed text. Only the heading comes from the Language
            // resources.
            var playerString = new StringBuilder();
            playerString.Append(Language.MediaPlayerTags);
            playerString.Append(':');
            playerString.Append(Environment.NewLine);
            playerString.Append(Environment.NewLine);
            playerString.Append("$fulltitle = [artist - title]");
            playerString.Append(Environment.NewLine);
            playerString.Append("$song = [artist - title]");
            playerString.Append(Environment.NewLine);
            playerString.Append("$player = [current media player]");
            playerString.Append(Environment.NewLine);
            playerString.Append(Environment.NewLine);
            playerString.Append("Variables below only works for iTunes, Winamp and MediaMonkey:");
            playerString.Append(Environment.NewLine);
            playerString.Append(Environment.NewLine);
            playerString.Append("$artist = [artist]");
            playerString.Append(Environment.NewLine);
            playerString.Append("$title = [title]");
            playerString.Append(Environment.NewLine);
            playerString.Append("$album = [album]");
            playerString.Append(Environment.NewLine);
            playerString.Append("$year = [year]");
            playerString.Append(Environment.NewLine);
            playerString.Append("$comment = [comment]");
            playerString.Append(Environment.NewLine);
            playerString.Append("$track = [tracknumber]");
            playerString.Append(Environment.NewLine);
            playerString.Append("$genre = [the genre]");
            playerString.Append(Environment.NewLine);
            playerString.Append("$length = [length of the song XX:XX]");
            playerString.Append(Environment.NewLine);
            playerString.Append("$duration = [duration of the song in milliseconds]");
            playerString.Append(Environment.NewLine);
            playerString.Append("$percentp = [percent of song played]");
            playerString.Append(Environment.NewLine);
            playerString.Append("$percentl = [percent left of song played]");
            playerString.Append(Environment.NewLine);
            playerString.Append("$progress = [text progress bar **---]");
            playerString.Append(Environment.NewLine);
            playerString.Append("$left = [whats left of the song XX:XX]");
            playerString.Append(Environment.NewLine);
            playerString.Append("$bitrate = [mpeg bitrate]");
            playerString.Append(Environment.NewLine);
            playerString.Append("$size = [file size]");
            playerString.Append(Environment.NewLine);
            playerString.Append("$mversion = [mpeg version]1");
            playerString.Append(Environment.NewLine);
            playerString.Append("$layer = [mpeg layer]");
            playerString.Append(Environment.NewLine);
            playerString.Append("$mode = [mpeg channel mode]");
            playerString.Append(Environment.NewLine);
            playerString.Append("$frequency = [mpeg frequency]");
            playerString.Append(Environment.NewLine);
            playerString.Append("$position = [position in playlist]");
            playerString.Append(Environment.NewLine);
            playerString.Append("$volume = [volume in percent]");
            playerString.Append(Environment.NewLine);
            playerString.Append("$volumeb = [text volume bar **---]");
            playerString.Append(Environment.NewLine);
            playerString.Append("$volumep = [volume in percent]");
            playerString.Append(Environment.NewLine);
            playerString.Append("$totaltracks = [total tracks on playlist]");
            playerString.Append(Environment.NewLine);
            playerString.Append("$playcount = [total times the track have been played]");
            playerString.Append(Environment.NewLine);
            playerString.Append("$rating = [track rating **---]");
            playerString.Append(Environment.NewLine);
            playerString.Append("$songfile = [Full file path to the song played]");
            playerString.Append(Environment.NewLine);

            // The help window is given the caller's form, not the main form.
            new ToolWindow(Language.MediaPlayerTags, playerString.ToString(), form).Show();
        }

        /// <summary>
        /// Shows the available sysinfo tags
        /// </summary>
        internal static void ShowSyinfoDialog(Form form)
        {
            // Unlike the media list, this text is script source. Each line places a "$!name" form
            // beside the "$name" identifier, joined with "$+" and "$crlf", and the whole text is
            // evaluated by ParseSysinfo before it is shown.
            var sysInfoString = new StringBuilder();

            sysInfoString.Append(Language.SystemInfoTags);
            sysInfoString.Append(':');
            sysInfoString.Append(" $+ $crlf $+ $crlf $+ ");
            sysInfoString.Append(@"$!osversion = [[ $+ $osversion $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!os = [[ $+ $os $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!osinstalldate = [[ $+ $osinstalldate $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!bits = [[ $+ $bits $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!osname = [[ $+ $osname $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!osedition = [[ $+ $osedition $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!osmajor = [[ $+ $osmajor $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!osminor = [[ $+ $osminor $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!osbuild = [[ $+ $osbuild $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!osservicepack = [[ $+ $osservicepack $+ ]] $+ $crlf $+ ");
            sysInfoString.Append("$+ $crlf $+ ");
            sysInfoString.Append(@"$!cpucount = [[ $+ $cpucount $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!cpuname = [[ $+ $cpuname $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!cpuvendor = [[ $+ $cpuvendor $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!cpumhz = [[ $+ $cpumhz $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!cpucache = [[ $+ $cpucache $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!cpuident = [[ $+ $cpuident $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!cpuload = [[ $+ $cpuload $+ ]] $+ $crlf $+ ");
            sysInfoString.Append("$+ $crlf $+ ");
            sysInfoString.Append(@"$!memtotal = [[ $+ $memtotal $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!memfreep = [[ $+ $memfreep $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!memfree = [[ $+ $memfree $+ ]] $+ $crlf $+ ");
            sysInfoString.Append("$+ $crlf $+ ");
            sysInfoString.Append(@"$!disktotal = [[ $+ $disktotal $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!diskfree = [[ $+ $diskfree $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!disk(0) = [[ $+ $disk(0) $+ ]] $+ $crlf $+ ");
            sysInfoString.Append("$+ $crlf $+ ");
            sysInfoString.Append(@"$!gfx = [[ $+ $gfx $+ ]] $+ $crlf $+ ");
            // Every multi-device tag gets a fixed (0) entry, then one entry per device numbered
            // from 1. For example, two graphics cards produce gfx(0), gfx(1) and gfx(2).
            sysInfoString.Append(@"  $!gfx(0) = [[ $+ $gfx(0) $+ ]] $+ $crlf $+ ");
            for (var i = 0; i < Sysinfo.GfxCards.Count; i++)
            {
                sysInfoString.Append(@"  $!gfx(" + (i + 1) + ") = [[ $+ $gfx(" + (i + 1) + ") $+ ]] $+ $crlf $+ ");
            }
            sysInfoString.Append(@"$!gfxram = [[ $+ $gfxram $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"  $!gfxram(0) = [[ $+ $gfxram(0) $+ ]] $+ $crlf $+ ");
            for (var i = 0; i < Sysinfo.GfxMem.Count; i++)
            {
                sysInfoString.Append(@"  $!gfxram(" + (i + 1) + ") = [[ $+ $gfxram(" + (i + 1) + ") $+ ]] $+ $crlf $+ ");
            }
            sysInfoString.Append("$+ $crlf $+ ");
            sysInfoString.Append(@"$!screenhz = [[ $+ $screenhz $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"  $!screenhz(0) = [[ $+ $screenhz(0) $+ ]] $+ $crlf $+ ");
            for (var i = 0; i < Sysinfo.RefreshRate.Count; i++)
            {
                sysInfoString.Append(@"  $!screenhz(" + (i + 1) + ") = [[ $+ $screenhz(" + (i + 1) + ") $+ ]] $+ $crlf $+ ");
            }
            sysInfoString.Append(@"$!screenw = [[ $+ $screenw $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"  $!screenw(0) = [[ $+ $screenw(0) $+ ]] $+ $crlf $+ ");
            // The four screen tags take their count from Screen.AllScreens, while graphics,
            // refresh rate and audio use the Sysinfo collections. With two monitors, screenw(0)
            // through screenw(2) are listed.
            for (var i = 0; i < Screen.AllScreens.Length; i++)
            {
                sysInfoString.Append(@"  $!screenw(" + (i + 1) + ") = [[ $+ $screenw(" + (i + 1) + ") $+ ]] $+ $crlf $+ ");
            }
            sysInfoString.Append(@"$!screenh = [[ $+ $screenh $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"  $!screenh(0) = [[ $+ $screenh(0) $+ ]] $+ $crlf $+ ");
            for (var i = 0; i < Screen.AllScreens.Length; i++)
            {
                sysInfoString.Append(@"  $!screenh(" + (i + 1) + ") = [[ $+ $screenh(" + (i + 1) + ") $+ ]] $+ $crlf $+ ");
            }
            sysInfoString.Append(@"$!screenb = [[ $+ $screenb $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"  $!screenb(0) = [[ $+ $screenb(0) $+ ]] $+ $crlf $+ ");
            for (var i = 0; i < Screen.AllScreens.Length; i++)
            {
                sysInfoString.Append(@"  $!screenb(" + (i + 1) + ") = [[ $+ $screenb(" + (i + 1) + ") $+ ]] $+ $crlf $+ ");
            }
            sysInfoString.Append(@"$!screen = [[ $+ $screen $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"  $!screen(0) = [[ $+ $screen(0) $+ ]] $+ $crlf $+ ");
            for (var i = 0; i < Screen.AllScreens.Length; i++)
            {
                sysInfoString.Append(@"  $!screen(" + (i + 1) + ") = [[ $+ $screen(" + (i + 1) + ") $+ ]] $+ $crlf $+ ");
            }
            sysInfoString.Append("$+ $crlf $+ ");
            sysInfoString.Append(@"$!audio = [[ $+ $audio $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"  $!audio(0) = [[ $+ $audio(0) $+ ]] $+ $crlf $+ ");
            for (var i = 0; i < Sysinfo.AudioCards.Count; i++)
            {
                sysInfoString.Append(@"  $!audio(" + (i + 1) + ") = [[ $+ $audio(" + (i + 1) + ") $+ ]] $+ $crlf $+ ");
            }
            sysInfoString.Append("$+ $crlf $+ ");
            sysInfoString.Append(@"$!motherboard = [[ $+ $motherboard $+ ]] $+ $crlf $+ ");
            sysInfoString.Append("$+ $crlf $+ ");
            sysInfoString.Append(@"$!battery = [[ $+ $battery $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!batteryp = [[ $+ $batteryp $+ ]] $+ $crlf $+ ");
            sysInfoString.Append("$+ $crlf $+ ");
            sysInfoString.Append(@"$!updays = [[ $+ $updays $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!uphours = [[ $+ $uphours $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!upmins = [[ $+ $upmins $+ ]] $+ $crlf $+ ");
            sysInfoString.Append("$+ $crlf $+ ");
            sysInfoString.Append(@"$!bwdown = [[ $+ $bwdown $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!bwdownb = [[ $+ $bwdownb $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!bwup = [[ $+ $bwup $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!bwupb = [[ $+ $bwupb $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!bwname = [[ $+ $bwname $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!bwspeed = [[ $+ $bwspeed $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!bwsent = [[ $+ $bwsent $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!bwsentb = [[ $+ $bwsentb $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!bwrec = [[ $+ $bwrec $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@"$!bwrecb = [[ $+ $bwrecb $+ ]] $+ $crlf $+ ");
            sysInfoString.Append(@" $+ $crlf $+ ");
            // This last line contains no "$+ $!disk $+" value pair. It only describes the
            // drive-letter parameter.
            sysInfoString.Append(@"$!disk = In /sysinfo [N:] and /diskinfo [N:] will return the drive letter [N:] used as parameter $+ $crlf $+ ");

            // The text is evaluated through the main form's Tools instance, because ParseSysinfo
            // is not static.
            new ToolWindow(Language.SystemInfoTags, Options.Options.MainForm.Tools.ParseSysinfo(sysInfoString.ToString(), string.Empty), form).Show();
        }
    }

}
