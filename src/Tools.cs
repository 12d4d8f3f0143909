/*
 * Holds the client's shared helpers: the IRC text-formatting control characters and their
 * conversion to RTF control words or their removal, window-name tests based on a leading marker
 * character, date and time template substitution, byte-size formatting, gathering system details
 * into a $variable template, per-channel log writing and background update checks. Many members
 * are static so UI code can call them without an instance. The instance members implement ITools,
 * mostly by forwarding to the static versions, and CheckUpdate reaches the UI through the MainForm
 * given to the constructor. Logline serialises its appends with the instance's lock, while
 * OpenLink and CheckUpdate do their work on background threads. SDebug is the common diagnostics
 * sink: it raises the static OnDebug event and writes to MainForm.DebugWriter when that writer is
 * set.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Net;
using System.Management;
using Microsoft.Win32;
using System.Security.Principal;
using AdiIRCAPI;

namespace ZensaLix
{
    /// <summary>
    /// Collection of special functions
    /// </summary>
    public class Tools : ITools, IDisposable
    {
        #region Constant Colors

        /// <summary>
        /// Action character
        /// </summary>
        public const char SActionChar = (char)1;

        /// <summary>
        /// Bold font weight
        /// </summary>
        public const char SBoldChar = (char)2;

        /// <summary>
        /// Color character
        /// </summary>
        public const char SColorChar = (char)3;

        /// <summary>
        /// Private message chars
        /// </summary>
        public const char SPrivChar = (char)2;

        /// <summary>
        /// Seperator character used for joining nickname and server
        /// </summary>
        public const char SSepChar = '¦';

        /// <summary>
        /// Server window character
        /// </summary>
        public const char SServerChar = (char)1;

        /// <summary>
        /// Tool window character
        /// </summary>
        public const char SToolChar = (char)3;

        /// <summary>
        /// Italic font weight
        /// </summary>
        public const char SItalicChar = (char)22;

        /// <summary>
        /// Underline font weight
        /// </summary>
        public const char SUnderLineChar = (char)31;

        /// <summary>
        /// Seperator character used for joining connection server strings
        /// </summary>
        public static string Seperator = "sep" + SSepChar;

        #endregion

        //Bytes Sizes
        private const double OneGb = 1073741824;
        /// <summary>
        /// Binary unit sizes (powers of 1024) stored as doubles, so that dividing a long byte count
        /// by them in BytesToReadable gives a fractional value for FormatedBytes to round;
        /// ParseSysinfo also divides adapter memory by OneKb twice to get megabytes.
        /// </summary>
        private const double OneKb = 1024;
        private const double OneMb = 1048576;
        private const double OnePb = 1125899906842624;
        private const double OneTb = 1099511627776;

        /// <summary>
        /// One generator shared by GetRand and GetRandInt and created once per process, so reads in
        /// quick succession keep drawing from one sequence instead of from fresh instances that
        /// could be seeded alike.
        /// </summary>
        private static readonly Random X = new Random();
        /// <summary>
        /// Read only by CheckUpdate, which uses it to find or create the update form and to post
        /// work onto the UI thread with BeginInvoke and Invoke.
        /// </summary>
        private readonly MainForm mainForm;
        /// <summary>
        /// Private lock that Logline holds around directory creation and file appends; the lock
        /// belongs to this instance, so only calls through the same Tools object are serialised
        /// against each other.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="Tools"/> class.
        /// </summary>
        /// <param name="mainForm">
        /// The form.
        /// </param>
        public Tools(MainForm mainForm)
        {
            // The form is only stored here and nothing else is set up, so the static helpers work
            // without any instance at all.
            this.mainForm = mainForm;
        }

        #region Special functions

        /// <summary>
        /// Check for alt gr key being pressed
        /// </summary>
        public static bool IsAltGrPressed
        {
            get
            {
                // GetAsyncKeyState returns a negative short when the key's high bit is set,
                // meaning the key is down at the moment of the call; Control.ModifierKeys must
                // also report Ctrl, so both conditions have to hold together for the result to be
                // true.
                return (NativeMethods.GetAsyncKeyState(0xA5) < 0 &&
                       (Control.ModifierKeys & Keys.Control) == Keys.Control);
            }
        }

        /// <summary>
        /// Return a nice string with random number, used in version strings as well!
        /// </summary>
        public static string GetRand
        {
            // Each read draws a new value from X and wraps it in square brackets, e.g.
            // "[1804289383]"; Random.Next() never returns a negative number, so no minus sign
            // appears inside the brackets.
            get { return "[" + X.Next().ToString() + "]"; }
        }

        /// <summary>
        /// Get a int between 1-15 for colored random quits
        /// </summary>
        public static int GetRandInt
        {
            // The upper bound of Random.Next is exclusive, so 16 gives values from 1 through 15
            // inclusive, and 0 is never returned.
            get { return X.Next(1, 16); }
        }

        /// <summary>
        /// Formatchar for bold
        /// </summary>
        public char BoldChar
        {
            // These instance properties return the static constants so that callers holding only
            // an ITools reference can insert the same formatting codes that the static Strip
            // methods and KeyDown use.
            get { return SBoldChar; }
        }

        /// <summary>
        /// Formatchar for coloring
        /// </summary>
        public char ColorChar
        {
            get { return SColorChar; }
        }

        /// <summary>
        /// Underline char
        /// </summary>
        public char UnderLineChar
        {
            get { return SUnderLineChar; }
        }

        /// <summary>
        /// Action char
        /// </summary>
        public char ActionChar
        {
            get { return SActionChar; }
        }

        /// <summary>
        /// Get the directory seperator char
        /// </summary>
        public string PS
        {
            // Returned as a string so it can be concatenated straight into paths; on Windows it is
            // a backslash.
            get { return Path.DirectorySeparatorChar.ToString(); }
        }

        /// <summary>
        /// Formats the fonts for the rtb windows and input window
        /// </summary>
        /// <param name="fontWeight">
        /// Int number 1-3
        /// </param>
        /// <returns>
        /// FontStyle normal/bold etc
        /// </returns>
        public static FontStyle FormatFont(int fontWeight)
        {
            // Maps 0 to Regular, 1 to Bold, 2 to Italic and 3 to Underline; any other value,
            // negatives included, also gives Regular, and only one style is ever returned, so
            // styles cannot be combined through this method.
            switch (fontWeight)
            {
                case 0:
                    return FontStyle.Regular;
                case 1:
                    return FontStyle.Bold;
                case 2:
                    return FontStyle.Italic;
                case 3:
                    return FontStyle.Underline;
                default:
                    return FontStyle.Regular;
            }
        }

        /// <summary>
        /// Returns true if we are running as a administrator
        /// </summary>
        /// <returns>
        /// Running as Admin
        /// </returns>
        public static bool IsAdmin()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            // When there is no identity, false is returned before a WindowsPrincipal is built, so
            // a missing identity counts as not an administrator.
            if (identity == null) return false;
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            // IsInRole checks the token of the running process, so with UAC active, a process
            // started without elevation by an administrator account reports false.
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Adds the UAC shield icon to a given button
        /// </summary>
        /// <param name="b">
        /// Button
        /// </param>
        public static void AddShieldToButton(ButtonBase b)
        {
            // A null button is ignored and no message is sent.
            if (b == null) return;
            // The shield is drawn by the native button control, which happens only with
            // FlatStyle.System; the other flat styles are painted by WinForms itself and would not
            // show it.
            b.FlatStyle = FlatStyle.System;
            // Reading b.Handle creates the window handle if it does not exist yet, so the message
            // reaches a real control. The non-zero lParam (uint.MaxValue) asks the button to show
            // the shield.
            NativeMethods.SendMessage(b.Handle,
                                      NativeMethods.BcmSetshield,
                                      0, uint.MaxValue);
        }

        /// <summary>
        /// Checks to make sure we have rw access to the Run Dir
        /// </summary>
        /// <param name="runDir">
        /// Path to the current running instance of AdiIRC
        /// </param>
        /// <returns>
        /// Returns true if we have perms, false otherwise
        /// </returns>
        public static bool CheckPermissions(string runDir)
        {
            bool ret;
            try
            {
                // Write access is tested by creating a throwaway file directly inside runDir, e.g.
                // runDir "C:\App" gives "C:\App\icanhazaccess.exe". A separator is always added,
                // so a runDir that already ends in one produces a doubled separator in the path.
                string fName = string.Format("{0}{1}icanhazaccess.exe",
                                             runDir,
                                             Path.DirectorySeparatorChar);
                // File.Create returns an open stream, and it must be closed before the probe file
                // can be deleted on the next lines.
                FileStream fs = File.Create(fName);
                fs.Close();
                if (File.Exists(fName))
                {
                    // The probe is removed straight away on success, so a passing check leaves
                    // nothing behind in runDir.
                    File.Delete(fName);
                }
                ret = true;
            }
            catch (UnauthorizedAccessException)
            {
                // Being refused access is the case that produces false; the refusal is logged
                // through SDebug before returning.
                SDebug("CheckPermissions: no access to RunDir");
                ret = false;
            }
            catch (Exception e)
            {
                SDebug(string.Format("CheckPermissions: {0}", e.Message));
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Gets the last set of chars from file command /tail
        /// </summary>
        /// <param name="file">
        /// File
        /// </param>
        /// <param name="lines">
        /// Lines
        /// </param>
        /// <returns>
        /// Lines to echo
        /// </returns>
        public static string Tail(string file, int lines)
        {
            string tail;
            // FileShare.ReadWrite lets the file be opened while another writer, such as a Logline
            // append, still has it open.
            FileStream s = new FileStream(file,
                                          FileMode.Open,
                                          FileAccess.Read,
                                          FileShare.ReadWrite);
            // i counts the '\n' bytes seen while scanning backwards, and idx is the distance from
            // the end of the file. Because idx starts at 1 and is incremented before the first
            // seek, the first byte examined is the second-to-last one, so a newline that ends the
            // file is not counted.
            int i = 0;
            long idx = 1;
            // Each byte is decoded on its own as UTF-8. Only the single-byte '\n' is compared, and
            // no byte belonging to a multi-byte UTF-8 character can equal it, because all such
            // bytes are 0x80 or above.
            byte[] c = new byte[1];
            // The scan stops once lines + 1 newlines have been counted, or once idx + 1 reaches
            // the file length, i.e. the scan is one byte from the start. For a file shorter than
            // two bytes, the first Seek would land before the start of the stream, which throws an
            // IOException.
            do
            {
                idx++;
                s.Seek(-idx, SeekOrigin.End);
                s.Read(c, 0, 1);
                string uChar = Encoding.UTF8.GetString(c);
                if (string.Compare(uChar, "\n") == 0)
                    i++;
            } while (i < lines + 1 && (idx + 1) < s.Length);
            // The buffer is one byte longer than idx. When the scan stopped before reaching the
            // start, the seek goes one byte further back so that the extra byte is covered;
            // otherwise it seeks back exactly idx.
            c = new byte[idx + 1];
            if (idx < s.Length)
                s.Seek(-idx - 1, SeekOrigin.End);
            else
                s.Seek(-idx, SeekOrigin.End);
            s.Read(c, 0, c.Length);
            // The whole span is decoded in one go, so multi-byte characters inside it come out
            // intact, apart from any character cut by the starting position.
            tail = Encoding.UTF8.GetString(c);
            s.Close();
            return tail;
        }

        #region To*** functions

        /// <summary>
        /// Converts a string into a int
        /// </summary>
        /// <param name="text">
        /// String number
        /// </param>
        /// <param name="default1">
        /// Default value
        /// </param>
        /// <returns>Int</returns>
        public static int ToInt(string text, int default1)
        {
            // Null or empty text returns 0, not default1.
            if (string.IsNullOrEmpty(text)) return 0;
            try
            {
                // Convert.ToInt32 parses using the current culture. On a FormatException (e.g.
                // "12a") or an OverflowException (e.g. "9999999999"), default1 is left as it was
                // and returned, so the parameter also serves as the result variable.
                default1 = Convert.ToInt32(text);
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
            return default1;
        }

        /// <summary>
        /// Converts a string into a double
        /// </summary>
        /// <param name="text">
        /// string number
        /// </param>
        /// <param name="default1">
        /// Default to return on fail
        /// </param>
        /// <returns>Double</returns>
        public static double ToDouble(string text, double default1)
        {
            // Null or empty text returns 0 here as well, not default1.
            if (string.IsNullOrEmpty(text)) return 0;
            try
            {
                default1 = Convert.ToDouble(text);
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
            return default1;
        }

        /// <summary>
        /// Converts a string into a long
        /// </summary>
        /// <param name="text">
        /// string number
        /// </param>
        /// <param name="default1">
        /// Default to return on fail
        /// </param>
        /// <returns>Long</returns>
        public static long ConvertToLong(string text, long default1)
        {
            // Null or empty text returns 0, as in the other converters.
            if (string.IsNullOrEmpty(text)) return 0;
            try
            {
                // Same pattern using Convert.ToInt64. CheckUpdate calls it on the first field of
                // the server reply with 0 as the default, so a malformed field becomes 0 and fails
                // that method's threshold test.
                default1 = Convert.ToInt64(text);
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
            return default1;
        }

        #endregion

        /// <summary>
        /// Loads a culture into the current thread
        /// </summary>
        /// <param name="cultureInfo">
        /// Culture to load
        /// </param>
        public static void LoadLang(System.Globalization.CultureInfo cultureInfo)
        {
            // Only the calling thread's UI culture changes; resource lookups made on other
            // threads, such as those started by OpenLink and CheckUpdate, are not affected by this
            // call.
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
        }

        /// <summary>
        /// Init the mIRCColor scheme to a blank slate
        /// </summary>
        /// <param name="colors">
        /// Old hashtable to overwrite, can be null
        /// </param>
        public static void InitColors(Hashtable colors)
        {
            if (colors == null) colors = new Hashtable();
            // Hashtable.Add throws on a duplicate key, so the table is cleared first; this lets a
            // table that was already filled be reset to these defaults without an exception.
            colors.Clear();
            // Keys 1 to 75 are added as boxed ints, so lookups have to use int keys; a long or
            // string key with the same digits finds nothing.
            colors.Add(1, Color.FromArgb(255, 255, 255));
            colors.Add(2, Color.FromArgb(0, 0, 0));
            colors.Add(3, Color.FromArgb(0, 0, 127));
            colors.Add(4, Color.FromArgb(0, 147, 0));
            colors.Add(5, Color.FromArgb(255, 0, 0));
            colors.Add(6, Color.FromArgb(127, 0, 0));
            colors.Add(7, Color.FromArgb(156, 0, 156));
            colors.Add(8, Color.FromArgb(252, 127, 0));
            colors.Add(9, Color.FromArgb(255, 255, 0));
            colors.Add(10, Color.FromArgb(0, 252, 0));
            colors.Add(11, Color.FromArgb(0, 147, 147));
            colors.Add(12, Color.FromArgb(0, 255, 255));
            colors.Add(13, Color.FromArgb(0, 0, 252));
            colors.Add(14, Color.FromArgb(255, 0, 255));
            colors.Add(15, Color.FromArgb(127, 127, 127));
            colors.Add(16, Color.FromArgb(210, 210, 210));
            colors.Add(17, Color.FromArgb(0, 128, 192));
            colors.Add(18, Color.FromArgb(0, 0, 127));
            colors.Add(19, Color.FromArgb(254, 197, 90));
            colors.Add(20, Color.FromArgb(56, 197, 90));
            colors.Add(21, Color.FromArgb(255, 0, 0));
            colors.Add(22, Color.FromArgb(255, 255, 255));
            colors.Add(23, Color.FromArgb(0, 0, 0));
            colors.Add(24, Color.FromArgb(255, 0, 0));
            colors.Add(25, Color.FromArgb(0, 147, 0));
            colors.Add(26, Color.FromArgb(0, 0, 127));
            colors.Add(27, Color.FromArgb(192, 192, 192));
            colors.Add(28, Color.FromArgb(0, 0, 0));
            colors.Add(29, Color.FromArgb(192, 192, 192));
            colors.Add(30, Color.FromArgb(0, 0, 0));
            colors.Add(31, Color.FromArgb(160, 160, 160));
            colors.Add(32, Color.FromArgb(0, 0, 0));
            colors.Add(33, Color.FromArgb(0, 0, 0));
            colors.Add(34, Color.FromArgb(0, 0, 0));
            colors.Add(35, Color.FromArgb(0, 0, 255));
            // Entries taken from SystemColors are system colours whose actual values follow the
            // current Windows display settings, whereas the other entries are fixed ARGB values.
            colors.Add(36, SystemColors.ControlDark);
            colors.Add(37, Color.FromArgb(137, 0, 0));
            colors.Add(38, Color.FromArgb(0, 146, 0));
            colors.Add(39, Color.FromArgb(0, 0, 0));
            colors.Add(40, Color.FromArgb(0, 0, 0));
            colors.Add(41, Color.FromArgb(0, 0, 0));
            colors.Add(42, Color.FromArgb(0, 0, 0));
            colors.Add(43, Color.FromArgb(0, 0, 127));
            colors.Add(44, Color.FromArgb(0, 0, 127));
            colors.Add(45, Color.FromArgb(0, 0, 127));
            colors.Add(46, Color.FromArgb(0, 0, 127));
            colors.Add(47, Color.FromArgb(0, 0, 127));
            colors.Add(48, Color.FromArgb(0, 0, 127));
            colors.Add(49, Color.FromArgb(0, 0, 127));
            colors.Add(50, Color.FromArgb(0, 0, 127));
            colors.Add(51, Color.FromArgb(192, 192, 192));
            colors.Add(52, Color.FromArgb(0, 0, 0));
            colors.Add(53, Color.FromArgb(0, 0, 255));
            colors.Add(54, SystemColors.AppWorkspace);
            colors.Add(55, Color.FromArgb(196, 85, 40));
            colors.Add(56, Color.White);
            colors.Add(57, Color.White);
            colors.Add(58, Color.White);
            colors.Add(59, Color.Black);
            colors.Add(60, Color.Black);
            colors.Add(61, Color.Black);
            colors.Add(62, Color.Black);
            colors.Add(63, Color.FromArgb(255, 0, 0));
            colors.Add(64, Color.FromArgb(79, 129, 247));
            colors.Add(65, Color.FromArgb(62, 255, 62));
            colors.Add(66, SystemColors.Highlight);
            colors.Add(67, SystemColors.HighlightText);
            colors.Add(68, Color.FromArgb(192, 192, 192));
            colors.Add(69, Color.FromArgb(0, 0, 0));
            colors.Add(70, Color.FromArgb(0, 0, 0));
            colors.Add(71, Color.FromArgb(0, 0, 0));
            colors.Add(72, Color.FromArgb(0, 0, 0));
            colors.Add(73, Color.FromArgb(0, 0, 0));
            colors.Add(74, Color.FromArgb(0, 0, 0));
            colors.Add(75, Color.FromArgb(0, 0, 0));
        }

        /// <summary>
        /// Strips server name from window string if it has one
        /// </summary>
        /// <param name="window">
        /// Window0(server)
        /// </param>
        /// <returns>
        /// just Window0
        /// </returns>
        public static string GetServer(string window)
        {
            // Null or empty input gives an empty string.
            if (string.IsNullOrEmpty(window)) return string.Empty;
            // Only a value with exactly one separator is split, e.g. "irc.net¦#chan" returns
            // "irc.net". A value with no separator, or with more than one, is returned unchanged.
            string[] servchan = window.Split(SSepChar);
            if (servchan.Length != 2) return window;
            return servchan[0];
        }

        /// <summary>
        /// Tells if a string is a channel window or not
        /// </summary>
        /// <param name="str">
        /// String to check
        /// </param>
        /// <returns>
        /// true if is a chan
        /// </returns>
        public static bool IsChan(string str)
        {
            if (string.IsNullOrEmpty(str)) return false;
            // A name counts as a channel when it is non-empty and does not start with character 1,
            // 2 or 3. These are the same values as SServerChar, SPrivChar and SToolChar, so names
            // of server, private and tool windows are all excluded.
            return !str.StartsWith(SActionChar.ToString()) && !str.StartsWith(SBoldChar.ToString()) &&
                   !str.StartsWith(SColorChar.ToString());
        }

        /// <summary>
        /// Tells if a string is a server window or not
        /// </summary>
        /// <param name="str">
        /// String to check
        /// </param>
        /// <returns>
        /// true if is a server window
        /// </returns>
        public static bool IsServ(string str)
        {
            // SActionChar has the same value as SServerChar (1), so this tests the server-window
            // marker.
            return !string.IsNullOrEmpty(str) && str.StartsWith(SActionChar.ToString());
        }

        /// <summary>
        /// Tells if a string is a private message window or not
        /// </summary>
        /// <param name="str">
        /// String to check
        /// </param>
        /// <returns>
        /// true if is a private message window
        /// </returns>
        public static bool IsPriv(string str)
        {
            // SPrivChar equals SBoldChar (2), so any name that starts with a bold code also counts
            // as private here.
            return !string.IsNullOrEmpty(str) && str.StartsWith(SPrivChar.ToString());
        }

        /// <summary>
        /// Tells if a string is a display only window
        /// </summary>
        /// <param name="str">
        /// String to check
        /// </param>
        /// <returns>
        /// true if is display only
        /// </returns>
        public static bool IsTool(string str)
        {
            // SToolChar equals SColorChar (3), so any name that starts with a colour code also
            // counts as a tool window.
            return !string.IsNullOrEmpty(str) && str.StartsWith(SToolChar.ToString());
        }

        /// <summary>
        /// Tells if a string is a channel (starts with custom channel prefix) or not
        /// </summary>
        /// <param name="chanPrefix">Server channel prefix</param>
        /// <param name="str">
        /// String to check
        /// </param>
        /// <returns>
        /// true if is a chan
        /// </returns>
        public static bool IsChan(string chanPrefix, string str)
        {
            // Each character of chanPrefix is accepted as a possible first character: the prefix
            // "#&" accepts "#chan" and "&local" but rejects "chan". A null or empty value on
            // either side gives false.
            if (string.IsNullOrEmpty(str) || string.IsNullOrEmpty(chanPrefix)) return false;
            bool chan = false;
            char[] chanChars = chanPrefix.ToCharArray();
            for (int i = 0; i < chanChars.Length; i++)
            {
                // The loop stops at the first prefix character that matches, so the order of
                // characters in chanPrefix does not change the result.
                if (str.StartsWith(chanChars[i].ToString()))
                {
                    chan = true;
                    break;
                }
            }
            return chan;
        }

        /// <summary>
        /// Strips mIRC codes (bold,underline,colors etc) from a string
        /// </summary>
        /// <param name="str">
        /// string to clean
        /// </param>
        /// <param name="strip">
        /// Strip colors 
        /// </param>
        /// <param name="startcolor">
        /// Default start color
        /// </param>
        /// <returns>
        /// cleaned string
        /// </returns>
        public static string StripMirc(string str, bool strip, string startcolor)
        {
            // With strip true, all colour, bold, underline and italic codes are removed. With
            // strip false they are rewritten as RTF control words, and startcolor is the colour
            // index written after a bare colour code that carries no digits.
            return StripAll(str, strip, startcolor);
        }

        /// <summary>
        /// Copys some text to the OS clipboard
        /// </summary>
        /// <param name="text">
        /// text to copy
        /// </param>
        public static void CopyClipboard(string text)
        {
            // Clipboard calls throw when the clipboard is held by another process or when they are
            // made off an STA thread; such failures are only logged through SDebug and never reach
            // the caller.
            try
            {
                // Null or empty text leaves the existing clipboard contents untouched.
                if (!string.IsNullOrEmpty(text))
                {
                    DataObject o = new DataObject();
                    // Passing true for autoConvert lets applications that read the clipboard get
                    // the text in compatible formats, such as Unicode text, as well as plain Text.
                    o.SetData(DataFormats.Text, true, text);
                    // Passing true for copy keeps the data on the clipboard after this process
                    // exits.
                    Clipboard.SetDataObject(o, true);
                }
            }
            catch (Exception e)
            {
                SDebug(string.Format("CopyClipboard :{0}", e.Message));
            }
        }

        /// <summary>
        /// Logs the current string (usually a command) to the debug file
        /// </summary>
        /// <param name="str">
        /// String to log
        /// </param>
        /// <returns>
        /// True if we logged, false otherwise
        /// </returns>
        public static bool SDebug(string str)
        {
            // Subscribers receive the message first, even when no debug file is open; the return
            // value reports only whether the line was written to the file.
            if (OnDebug != null)
            {
                // The sender is null because OnDebug is a static event with no instance behind it.
                OnDebug(null, new DebugEventArgs(str));
            }
            if (MainForm.DebugWriter != null)
            {
                // Each line is prefixed with DateTime.Now in the current culture's default format,
                // followed by " - " and the message.
                MainForm.DebugWriter.WriteLine(
                    string.Format("{0} - {1}", DateTime.Now, str));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fixes channles that have [-_.*;\\!:+$] so we can save logs
        /// </summary>
        /// <param name="channel">
        /// channel
        /// </param>
        /// <param name="way">
        /// true is fix, false is put back
        /// </param>
        /// <returns>
        /// the fixed string
        /// </returns>
        public static string FixLogChars(string channel, bool way)
        {
            // Null or empty input gives an empty string.
            if (string.IsNullOrEmpty(channel)) return string.Empty;
            // With way true, characters that are awkward in file names are swapped for
            // substitutes: ':' becomes '+', '\' becomes '.', '!' becomes '*' and '/' becomes ';'.
            // With way false the opposite mapping is applied, e.g. "#a+b" becomes "#a:b".
            if (!way)
            {
                return
                    channel.Replace("+", ":").Replace(".", "\\").Replace("*", "!").Replace(";", "/");
            }
            return channel.Replace(":", "+").Replace("\\", ".").Replace("!", "*").Replace("/", ";");
        }

        /// <summary>
        /// Fixes a format string with the coresponding date time objects
        /// </summary>
        /// <param name="timeline">
        /// Input syntax
        /// </param>
        /// <param name="time">
        /// Date/time
        /// </param>
        /// <returns>
        /// Output formatted syntax
        /// </returns>
        public static string FixTime(string timeline, DateTime time)
        {
            // Within each family, tokens are replaced longest first (%hh before %h, %dddd before
            // %ddd before %dd before %d). Replacing the short token first would eat the start of
            // the longer one: at 9 o'clock, "%hh" would become "9h".
            if (string.IsNullOrEmpty(timeline)) return string.Empty;
            int day = time.Day;
            int month = time.Month;
            int year = time.Year;
            int hour = time.Hour;
            string h = hour.ToString();
            int minute = time.Minute;
            string i = minute.ToString();
            string s = time.Second.ToString();
            // Padding adds a leading '0' only when the number has one digit. Example: at 09:05:07,
            // "%hh:%ii:%ss" gives "09:05:07", while "%h:%i" gives "9:5".
            timeline = timeline.Replace("%hh", h.Length == 1 ? string.Format("0{0}", h) : h);
            timeline = timeline.Replace("%h", h);
            timeline = timeline.Replace("%ii", i.Length == 1 ? string.Format("0{0}", i) : i);
            timeline = timeline.Replace("%i", i);
            timeline = timeline.Replace("%ss", s.Length == 1 ? string.Format("0{0}", s) : s);
            timeline = timeline.Replace("%s", s);
            // DayOfWeek.ToString returns the English enum name, e.g. "Monday", whatever the
            // current culture; %ddd takes its first three letters, "Mon".
            timeline = timeline.Replace("%dddd", time.DayOfWeek.ToString());
            timeline = timeline.Replace("%ddd", time.DayOfWeek.ToString().Substring(0, 3));
            timeline = timeline.Replace("%dd", day.ToString().Length == 1 ? string.Format("0{0}", day) : day.ToString());
            timeline = timeline.Replace("%d", day.ToString());
            // The month names come from FullMonth and Month, so they are the fixed strings of
            // those switches and not culture names.
            timeline = timeline.Replace("%mmmm", FullMonth(month));
            timeline = timeline.Replace("%mmm", Month(month));
            timeline = timeline.Replace("%mm", month.ToString().Length == 1 ? string.Format("0{0}", month) : month.ToString());
            timeline = timeline.Replace("%m", month.ToString());
            // %yy is the full year and %y is its last two digits, taken with Substring(2, 2),
            // which needs a year of at least four digits; for example, a year written 2031 would
            // give "2031" and "31".
            timeline = timeline.Replace("%yy", year.ToString());
            timeline = timeline.Replace("%y", year.ToString().Substring(2, 2));
            return timeline;
        }

        /// <summary>
        /// Converts a unix time stamp to a human readable date/time
        /// </summary>
        /// <param name="time">
        /// Unix timestamp
        /// </param>
        /// <returns>
        /// Short date and short time
        /// </returns>
        public static string UnixTimeToDateStr(double time)
        {
            // The epoch DateTime is created with Kind Unspecified and no time-zone conversion is
            // applied, so the result shows UTC clock time; 86400, for example, is midnight of the
            // day after the epoch. A value outside DateTime's range makes AddSeconds throw
            // ArgumentOutOfRangeException, which this method does not catch.
            DateTime dtChanCreate = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            dtChanCreate = dtChanCreate.AddSeconds(time);
            return string.Format("{0} {1}", dtChanCreate.ToShortDateString(), dtChanCreate.ToShortTimeString());
        }

        /// <summary>
        /// See if a string is a number or not
        /// </summary>
        /// <param name="text">
        /// string to parse
        /// </param>
        /// <returns>
        /// true if is numeric
        /// </returns>
        public static bool SIsNumeric(string text)
        {
            try
            {
                // double.Parse uses the current culture and, by default, accepts surrounding
                // whitespace, a sign, thousands separators and an exponent, so " 2e3 " and, under
                // an English culture, "1,000" both count as numeric. A null argument is caught as
                // ArgumentNullException and gives false.
                double.Parse(text);
                return true;
            }
            catch (ArgumentNullException)
            {
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
            return false;
        }

        /// <summary>
        /// Converts a int number into the 3 letter month (1=jan)
        /// </summary>
        /// <param name="m">
        /// int >0 && <13
        /// </param>
        /// <returns>
        /// 3rd lettter month
        /// </returns>
        public static string Month(int m)
        {
            // Any value outside 1 to 12, including 0 and 13, returns "Jan" instead of throwing.
            switch (m)
            {
                case 1:
                    return "Jan";
                case 2:
                    return "Feb";
                case 3:
                    return "Mar";
                case 4:
                    return "Apr";
                case 5:
                    return "May";
                case 6:
                    return "Jun";
                case 7:
                    return "Jul";
                case 8:
                    return "Aug";
                case 9:
                    return "Sep";
                case 10:
                    return "Oct";
                case 11:
                    return "Nov";
                case 12:
                    return "Dec";
                default:
                    return "Jan";
            }
        }

        /// <summary>
        /// Converts a int number into the full name of the month (1=jan)
        /// </summary>
        /// <param name="m">
        /// int 
        /// </param>
        /// <returns>
        /// full name of month
        /// </returns>
        public static string FullMonth(int m)
        {
            // As in Month, any value outside 1 to 12 returns the first month's name instead of
            // throwing.
            switch (m)
            {
                case 1:
                    return "January";
                case 2:
                    return "February";
                case 3:
                    return "Marts";
                case 4:
                    return "April";
                case 5:
                    return "May";
                case 6:
                    return "June";
                case 7:
                    return "July";
                case 8:
                    return "August";
                case 9:
                    return "September";
                case 10:
                    return "October";
                case 11:
                    return "November";
                case 12:
                    return "December";
                default:
                    return "January";
            }
        }

        /// <summary>
        /// Takes a bytes value and makes it human readable
        /// </summary>
        /// <param name="bytes">
        /// Value to change
        /// </param>
        /// <param name="network">
        /// True if this is bw, show Kb/s, false is Kb
        /// </param>
        /// <param name="trail">
        /// True for the s/s at the end
        /// </param>
        /// <returns>
        /// Formated string
        /// </returns>
        public static string BytesToReadable(long bytes, bool network, bool trail)
        {
            // Units are tested from the largest down, and the first one the value reaches is used.
            // Example: 1536 bytes fails the larger tests, is divided by OneKb to give 1.5, and
            // FormatedBytes renders that as "1.50", so the result is "1.50 Kb", or "1.50 Kb/s"
            // when network is true, and just "1.50" when trail is false.
            if (bytes >= (OnePb))
            {
                return string.Format("{0}{1}", FormatedBytes(bytes / OnePb), (trail ? (network ? " Pb/s" : " Pb") : string.Empty));
            }
            if (bytes >= (OneGb))
            {
                return string.Format("{0}{1}", FormatedBytes(bytes / OneGb), (trail ? (network ? " Gb/s" : " Gb") : string.Empty));
            }
            if (bytes >= (OneMb))
            {
                return string.Format("{0}{1}", FormatedBytes(bytes / OneMb), (trail ? (network ? " Mb/s" : " Mb") : string.Empty));
            }
            if (bytes >= (OneKb))
            {
                return string.Format("{0}{1}", FormatedBytes(bytes / OneKb), (trail ? (network ? " Kb/s" : " Kb") : string.Empty));
            }
            // Values below 1024, including 0 and negative values, are printed as a whole count
            // followed by " bytes", or " b/s" when network is true.
            return string.Format("{0}{1}", bytes, (trail ? (network ? " b/s" : " bytes") : string.Empty));
        }

        /// <summary>
        /// Makes a nice window
        /// </summary>
        /// <param name="height">
        /// height
        /// </param>
        /// <param name="width">
        /// width
        /// </param>
        /// <param name="title">
        /// title
        /// </param>
        /// <param name="text">
        /// text message
        /// </param>
        public static void SToolWindow(int height, int width, string title, string text)
        {
            // The window is modeless: Show returns at once and the form stays open until the user
            // closes it, at which point Close also disposes a form shown this way.
            Form f = new Form {Text = title, ShowInTaskbar = false};
            f.MinimizeBox = f.MaximizeBox = false;
            f.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            // Giving MaximumSize and MinimumSize the same value fixes the size even though the
            // border style is sizable; note that the parameter order is height first, then width.
            f.MaximumSize = new Size(width, height);
            f.MinimumSize = new Size(width, height);
            f.SizeGripStyle = SizeGripStyle.Hide;
            f.StartPosition = FormStartPosition.CenterScreen;
            // TopMost keeps the help window above the main form while the user goes on typing in
            // it.
            f.TopMost = true;
            Label l = new Label {AutoSize = true, Location = new Point(0, 0)};
            l.Dock = DockStyle.Fill;
            l.Text = text;
            // Language.OK supplies the caption, so the button follows the loaded UI culture;
            // because the button is docked to the bottom, its Location has no lasting effect.
            Button okButton = new Button {Location = new Point(164, 34), Size = new Size(40, 23), Text = Language.OK};
            okButton.Name = "OK";
            okButton.Dock = DockStyle.Bottom;
            okButton.UseVisualStyleBackColor = true;
            // The lambda captures f, so each window's button closes only its own form.
            okButton.Click += (sender, e) => f.Close();
            f.Controls.Add(okButton);
            f.Controls.Add(l);
            f.Show();
        }

        /// <summary>
        /// Shows A tool window with the media player tags
        /// </summary>
        /// <param name="sender">
        /// Ignored
        /// </param>
        /// <param name="e">
        /// Ignored
        /// </param>
        public static void ShowMediaTags(object sender, EventArgs e)
        {
            // Builds a fixed help text listing the media player template tags, one per line, and
            // opens it as a tool window 450 high and 300 wide. sender and e are unused and exist
            // only so the method matches the EventHandler signature.
            StringBuilder sb = new StringBuilder();
            sb.Append(Language.MediaPlayerTags);
            sb.Append(':');
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append("%fulltitle = [artist - title]");
            sb.Append(Environment.NewLine);
            sb.Append("%song = [artist - title]");
            sb.Append(Environment.NewLine);
            sb.Append("%artist = [artist]");
            sb.Append(Environment.NewLine);
            sb.Append("%title = [title]");
            sb.Append(Environment.NewLine);
            sb.Append("%album = [album]");
            sb.Append(Environment.NewLine);
            sb.Append("%year = [year]");
            sb.Append(Environment.NewLine);
            sb.Append("%comment = [comment]");
            sb.Append(Environment.NewLine);
            sb.Append("%track = [tracknumber]");
            sb.Append(Environment.NewLine);
            sb.Append("%genre = [the genre]");
            sb.Append(Environment.NewLine);
            sb.Append("%length = [length of the song XX:XX]");
            sb.Append(Environment.NewLine);
            sb.Append("%duration = [duration of the song XX:XX]");
            sb.Append(Environment.NewLine);
            sb.Append("%percentp = [percent of song played]");
            sb.Append(Environment.NewLine);
            sb.Append("%percentl = [percent left of song played]");
            sb.Append(Environment.NewLine);
            sb.Append("%progress = [text progress bar **---]");
            sb.Append(Environment.NewLine);
            sb.Append("%left = [whats left of the song XX:XX]");
            sb.Append(Environment.NewLine);
            sb.Append("%player = [current media player]");
            sb.Append(Environment.NewLine);
            sb.Append("%bitrate = [mpeg bitrate]");
            sb.Append(Environment.NewLine);
            sb.Append("%size = [file size]");
            sb.Append(Environment.NewLine);
            sb.Append("%version = [mpeg version]");
            sb.Append(Environment.NewLine);
            sb.Append("%layer = [mpeg layer]");
            sb.Append(Environment.NewLine);
            sb.Append("%mode = [mpeg channel mode]");
            sb.Append(Environment.NewLine);
            sb.Append("%frequency = [mpeg frequency]");
            sb.Append(Environment.NewLine);
            sb.Append("%position = [position in playlist]");
            sb.Append(Environment.NewLine);
            sb.Append("%volume = [int 0-255]");
            sb.Append(Environment.NewLine);
            sb.Append("%volumep = [volume in percent]");
            sb.Append(Environment.NewLine);
            sb.Append("%volumeb = [text volume bar **---]");
            sb.Append(Environment.NewLine);
            sb.Append("%totaltracks = [total tracks on playlist]");
            sb.Append(Environment.NewLine);
            SToolWindow(450, 300, Language.MediaPlayerTags, sb.ToString());
        }

        /// <summary>
        /// Gets the main window handle of this process
        /// </summary>
        /// <returns>
        /// The ptr().
        /// </returns>
        public static IntPtr GetWindowHandle()
        {
            // The friendly name is normally the executable's file name, such as "App.exe". It is
            // cut at the last '.' to get the process name "App"; a name with no '.' makes
            // LastIndexOf return -1, and Substring then throws.
            string name = AppDomain.CurrentDomain.FriendlyName;
            Process[] ps = Process.GetProcessesByName(name.Substring(0, name.LastIndexOf('.')));
            // When several processes share that name, the first entry in the array is used;
            // MainWindowHandle is IntPtr.Zero for a process that has no visible main window.
            if (ps.Length > 0)
            {
                return ps[0].MainWindowHandle;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Checks if we need to put a time in an echo before the string
        /// </summary>
        /// <param name="useTime">
        /// true we want a time
        /// </param>
        /// <param name="timeFormat">
        /// Time format [h:i:s]
        /// </param>
        /// <param name="date">
        /// Date
        /// </param>
        /// <returns>
        /// Time string if needed
        /// </returns>
        public static string FormatTime(bool useTime, string timeFormat, DateTime date)
        {
            // Returns an empty string when timestamps are turned off or no format is set.
            // Otherwise it returns the formatted time plus one trailing space, e.g. "[%hh:%ii]" at
            // 9:05 gives "[09:05] ", ready to go in front of a line.
            if (string.IsNullOrEmpty(timeFormat) || !useTime) return string.Empty;
            return string.Format("{0} ", FixTime(timeFormat, date));
        }

        /// <summary>
        /// Puts the color/bold char in text boxes when user presses ctrl+(b|k|u|i)
        /// </summary>
        /// <param name="sender">
        /// Textbox that called this func
        /// </param>
        /// <param name="e">
        /// Ignored
        /// </param>
        public static void KeyDown(object sender, KeyEventArgs e)
        {
            // The sender is cast directly, so attaching this handler to anything other than a
            // TextBox throws InvalidCastException on the first key press.
            TextBox t = (TextBox) sender;
            if (e.Control && e.KeyCode == Keys.B)
            {
                // The code is inserted at SelectionStart, so any selected text stays in place
                // after it. Assigning Text moves the caret, so Select(px + 1, 0) puts it back just
                // after the new code. Example: "ab" with the caret at 1 and Ctrl+B becomes "a" +
                // bold code + "b", with the caret at 2.
                int px = t.SelectionStart;
                t.Text = t.Text.Insert(px, SBoldChar.ToString());
                t.Select(px + 1, 0);
            }
            else if (e.Control && e.KeyCode == Keys.K)
            {
                int px = t.SelectionStart;
                // Ctrl+K inserts the colour code with no digits; the user types the colour number
                // after it, and StripColors later reads that number.
                t.Text = t.Text.Insert(px, SColorChar.ToString());
                t.Select(px + 1, 0);
            }
            else if (e.Control && e.KeyCode == Keys.I)
            {
                int px = t.SelectionStart;
                t.Text = t.Text.Insert(px, SItalicChar.ToString());
                t.Select(px + 1, 0);
            }
            else if (e.Control && e.KeyCode == Keys.U)
            {
                int px = t.SelectionStart;
                t.Text = t.Text.Insert(px, SUnderLineChar.ToString());
                t.Select(px + 1, 0);
            }
        }

        /// <summary>
        /// Adds a item on the fly to the combox
        /// </summary>
        /// <param name="sender">
        /// the button that called this func
        /// </param>
        /// <param name="e">
        /// Ignored
        /// </param>
        public static void CombobuttonAdd(object sender, EventArgs e)
        {
            // The button's Tag must hold the target ComboBox. The direct casts throw for any other
            // type, so the null tests catch only a null sender or an empty Tag.
            Button senderBtn = (Button) sender;
            if (senderBtn == null) return;
            ComboBox combo = (ComboBox) senderBtn.Tag;
            // Empty text is ignored, and duplicates are rejected by Items.Contains, which compares
            // with Equals, so "Foo" and "foo" can both be added.
            if (combo != null && !string.IsNullOrEmpty(combo.Text) && !combo.Items.Contains(combo.Text))
            {
                // New entries go to the top of the list; the edit text is then cleared and the box
                // focused so the next entry can be typed straight away.
                combo.Items.Insert(0,combo.Text);
                combo.Text = string.Empty;
                combo.Focus();
            }
        }

        /// <summary>
        /// Removes a item from the combo box
        /// </summary>
        /// <param name="sender">
        /// Button that called this func
        /// </param>
        /// <param name="e">
        /// Ignored
        /// </param>
        public static void CombobuttonRemove(object sender, EventArgs e)
        {
            Button senderBtn = (Button) sender;
            if (senderBtn == null) return;
            ComboBox combo = (ComboBox) senderBtn.Tag;
            // SelectedIndex is -1 when the text was typed rather than picked from the list, so
            // nothing is removed in that case.
            if (combo != null && combo.SelectedIndex > -1)
            {
                combo.Items.RemoveAt(combo.SelectedIndex);
                // The text is cleared after removal so the removed value does not stay in the edit
                // field.
                combo.Text = string.Empty;
            }
        }

        /// <summary>
        /// Opens a choose file dialog and puts the string in a text box
        /// </summary>
        /// <param name="sender">
        /// the button that called this func
        /// </param>
        /// <param name="e">
        /// Ignored
        /// </param>
        public static void ChooseFile(object sender, EventArgs e)
        {
            Button senderBtn = (Button) sender;
            if (senderBtn == null) return;
            // The TextBox's own Tag supplies the first filter pair of the dialog, so it must hold
            // "Description|pattern" text, such as "Logs (*.log)|*.log"; the second pair always
            // allows all files.
            TextBox tb = (TextBox) senderBtn.Tag;
            if (tb == null) return;
            OpenFileDialog fd = new OpenFileDialog {Title = Language.ChooseFile};
            // The current text preselects a file only when it names a file that exists.
            if (File.Exists(tb.Text))
            {
                fd.FileName = tb.Text;
            }
            fd.Filter = string.Format("{0}|{1} (*.*)|*.*", tb.Tag, Language.AllFiles);
            fd.FilterIndex = 1;
            // RestoreDirectory makes the dialog put the process's current directory back
            // afterwards, so relative paths used elsewhere are not affected by the user's
            // browsing.
            fd.RestoreDirectory = true;

            if (fd.ShowDialog() == DialogResult.OK)
            {
                // The text box changes only when the user confirms; Cancel leaves it as it was.
                tb.Text = fd.FileName;
            }
        }

        /// <summary>
        /// Shows a tool window with the time variables for %h %i %s etc
        /// </summary>
        /// <param name="sender">
        /// ignored
        /// </param>
        /// <param name="e">
        /// Ignored
        /// </param>
        public static void ShowTimeVariables(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Reproduces FixTime's tokens with live values for the current moment, using the same
            // rule of adding a leading '0' to one-digit numbers for the doubled tokens.
            string h = DateTime.Now.Hour.ToString();
            string i = DateTime.Now.Minute.ToString();
            string s = DateTime.Now.Second.ToString();
            int d = DateTime.Now.Day;
            int m = DateTime.Now.Month;
            int y = DateTime.Now.Year;
            StringBuilder sb = new StringBuilder();
            sb.Append(Language.DateTimeVariables);
            sb.Append(':');
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append("%h = Hour [");
            sb.Append(h);
            sb.Append(']');
            sb.Append(Environment.NewLine);
            sb.Append("%hh = Hour [");
            if (h.Length == 1) sb.Append('0');
            sb.Append(h);
            sb.Append("] 2 decimals");
            sb.Append(Environment.NewLine);
            sb.Append("%i = Minute [");
            sb.Append(i);
            sb.Append(']');
            sb.Append(Environment.NewLine);
            sb.Append("%ii = Minute [");
            if (i.Length == 1) sb.Append('0');
            sb.Append(i);
            sb.Append("] 2 decimals");
            sb.Append(Environment.NewLine);
            sb.Append("%s = Second [");
            sb.Append(s);
            sb.Append(']');
            sb.Append(Environment.NewLine);
            sb.Append("%ss = Second [");
            if (s.Length == 1) sb.Append('0');
            sb.Append(s);
            sb.Append("] 2 decimals");
            sb.Append(Environment.NewLine);
            sb.Append("%d = Date [");
            sb.Append(d);
            sb.Append(']');
            sb.Append(Environment.NewLine);
            sb.Append("%dd = Date [");
            if (d.ToString().Length == 1) sb.Append('0');
            sb.Append(d);
            sb.Append("] 2 decimals");
            sb.Append(Environment.NewLine);
            sb.Append("%ddd = Date [");
            sb.Append(DateTime.Now.DayOfWeek.ToString().Substring(0, 3));
            sb.Append(']');
            sb.Append(Environment.NewLine);
            sb.Append("%dddd = Date [");
            sb.Append(DateTime.Now.DayOfWeek);
            sb.Append(']');
            sb.Append(Environment.NewLine);
            sb.Append("%m = Month [");
            sb.Append(m);
            sb.Append(']');
            sb.Append(Environment.NewLine);
            sb.Append("%mm = Month [");
            if (m.ToString().Length == 1) sb.Append('0');
            sb.Append(m);
            sb.Append("] 2 decimals");
            sb.Append(Environment.NewLine);
            sb.Append("%mmm = Month [");
            sb.Append(Month(m));
            sb.Append(']');
            sb.Append(Environment.NewLine);
            sb.Append("%mmmm = Month [");
            sb.Append(FullMonth(m));
            sb.Append(']');
            sb.Append(Environment.NewLine);
            sb.Append("%y = Year [");
            // The two-digit year is taken with the same Substring(2, 2) that FixTime uses for %y.
            sb.Append(y.ToString().Substring(2, 2));
            sb.Append(']');
            sb.Append(Environment.NewLine);
            sb.Append("%yy = Year [");
            sb.Append(y);
            sb.Append(']');
            // The window is 300 high and 200 wide, because SToolWindow takes height before width.
            SToolWindow(300, 200, Language.DateTimeVariables, sb.ToString());
        }

        /// <summary>
        /// Opens a font dialog and puts the string in a text box
        /// </summary>
        /// <param name="sender">
        /// the button that called this func
        /// </param>
        /// <param name="e">
        /// Ignored
        /// </param>
        public static void ChooseFont(object sender, EventArgs e)
        {
            Button senderBtn = (Button) sender;
            if (senderBtn == null) return;
            TextBox tb = (TextBox) senderBtn.Tag;
            // The TextBox is expected to hold "Name Size", e.g. "Verdana 9". The last
            // space-separated part is parsed as the size, and float.Parse throws FormatException
            // when that part is not a number.
            string[] f = tb.Text.Split(' ');
            float size = float.Parse(f[f.Length - 1]);
            FontDialog fd = new FontDialog {ShowColor = false, ShowEffects = false, AllowScriptChange = true};
            try
            {
                fd.Font = new Font(tb.Text, size);
            }
            catch (ArgumentException)
            {
                // When the font cannot be built, the error is shown and the dialog still opens,
                // with its own default font.
                RtlAwareMessageBox.Show(
                    String.Format("There was a problem creating the font {0} {1}, please try another", tb.Text, size),
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            if (fd.ShowDialog() == DialogResult.OK)
            {
                // A bold or italic choice produces a warning, but the name and size are still
                // written back, since only those two parts are stored.
                if (fd.Font.Bold || fd.Font.Italic)
                {
                    RtlAwareMessageBox.Show("Bold and italic fonts are not supported for now", "Error",
                                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // The size is rounded to a whole number, e.g. 9.75 becomes 10; Math.Round uses
                // banker's rounding by default, so 8.5 becomes 8 and 9.5 becomes 10.
                double siz = Math.Round(fd.Font.Size);
                tb.Text = string.Format("{0} {1}", fd.Font.Name, siz);
            }
        }

        #endregion

        #region ITools Methods

        /// <summary>
        /// Strips mIRC bold color codes from a string
        /// </summary>
        /// <param name="text">
        /// String to clean
        /// </param>
        /// <returns>
        /// Cleaned string
        /// </returns>
        public string StripBold(string text)
        {
            // Calls the private overload with strip true, so the codes are removed rather than
            // turned into RTF.
            return StripBold(text, true);
        }

        /// <summary>
        /// Strips underline color codes from string
        /// </summary>
        /// <param name="text">
        /// String to clean
        /// </param>
        /// <returns>
        /// Cleaned string
        /// </returns>
        public string StripUnderline(string text)
        {
            return StripUnderline(text, true);
        }

        /// <summary>
        /// Strips italic color codes from string
        /// </summary>
        /// <param name="text">
        /// String to clean
        /// </param>
        /// <returns>
        /// cleaned string
        /// </returns>
        public string StripItalic(string text)
        {
            return StripItalic(text, true);
        }

        /// <summary>
        /// Strip mIRC colors and all color codes
        /// </summary>
        /// <param name="text">
        /// string to clean
        /// </param>
        /// <returns>
        /// cleaned string
        /// </returns>
        public string StripColors(string text)
        {
            // strip is true and startcolor is empty, so a bare colour code is removed without any
            // colour index being written in its place.
            return StripColors(text, true, string.Empty);
        }

        /// <summary>
        /// Opens a URL address/file etc from within AdiIRC
        /// </summary>
        /// <param name="word">
        /// The word.
        /// </param>
        public static void OpenLink(string word)
        {
            // Runs on a background thread so that a slow Process.Start, such as a browser launch,
            // does not block the caller; IsBackground lets the process exit without waiting for
            // it.
            Thread t = new Thread(() =>
                {
                    // The configured browser is used only when opening links with the default
                    // handler is turned off and the browser's executable exists. In every other
                    // case the word goes to the shell, which opens URLs, files and other targets
                    // through their registered association.
                    if (!Options.OpenLinksDefault && File.Exists(Options.LinksBrowser))
                    {
                        try
                        {
                            Process.Start(Options.LinksBrowser, word);
                        }
                        catch (Exception e)
                        {
                            SDebug(string.Format("OpenLink: {0}", e.Message));
                            // The error box is shown from this worker thread, and the failure is
                            // also logged through SDebug first.
                            RtlAwareMessageBox.Show(string.Format("Invalid URL: {0}", word), "Invalid URL",
                                                    MessageBoxButtons.OK, MessageBoxIcon.Error);

                        }
                    }
                    else
                    {
                        try
                        {
                            Process.Start(word);
                        }
                        catch (Exception e)
                        {
                            SDebug(string.Format("OpenLink: {0}", e.Message));
                            RtlAwareMessageBox.Show(string.Format("Invalid URL: {0}", word), "Invalid URL",
                                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }) {IsBackground = true, Name = "OpenLink"};
            t.Start();
        }

        /// <summary>
        /// Logs the current string (usually a command) to the debug file
        /// </summary>
        /// <param name="str">
        /// String to log
        /// </param>
        /// <returns>
        /// True if we logged, false otherwise
        /// </returns>
        public bool Debug(string str)
        {
            // Entry point for ITools callers; it behaves exactly like SDebug, including raising
            // OnDebug.
            return SDebug(str);
        }

        /// <summary>
        /// Fixes a format string with the coresponding date time objects
        /// </summary>
        /// <param name="syntax">
        /// Input syntax
        /// </param>
        /// <param name="time">
        /// Date/time object
        /// </param>
        /// <returns>
        /// Output formatted syntax
        /// </returns>
        public string ParseTime(string syntax, DateTime time)
        {
            // Same token rules as FixTime; null or empty syntax gives an empty string.
            return FixTime(syntax, time);
        }

        /// <summary>
        /// Converts a unix timestamp into a datetime object
        /// </summary>
        /// <param name="time">
        /// Unix time stamp
        /// </param>
        /// <returns>
        /// DateTime object
        /// </returns>
        public DateTime UnixTimeToDate(double time)
        {
            // Unlike UnixTimeToDateStr, a timestamp outside DateTime's range is caught, and the
            // epoch itself is returned instead.
            DateTime dtChanCreate = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            try
            {
                dtChanCreate = dtChanCreate.AddSeconds(time);
            }
            catch (ArgumentOutOfRangeException)
            {
            }
            return dtChanCreate;
        }

        /// <summary>
        /// Converts a DateTime object into a unix timestamp
        /// </summary>
        /// <param name="time">
        /// DateTime object
        /// </param>
        /// <returns>
        /// Unix timestamp
        /// </returns>
        public long DateToUnixTime(DateTime time)
        {
            // The difference is taken on clock values without converting time's Kind, so a local
            // time gives seconds since the epoch counted in local clock terms.
            TimeSpan unixstart = time - new DateTime(1970, 1, 1);
            // The cast truncates fractional seconds toward zero, and checked makes it throw
            // OverflowException when the span does not fit in an Int32 number of seconds.
            int unixTimeStampInSeconds = checked((int)unixstart.TotalSeconds);
            return unixTimeStampInSeconds;
        }

        /// <summary>
        /// Tool specific function to test if string is numeric
        /// </summary>
        /// <param name="text">
        /// string to check
        /// </param>
        /// <returns>
        /// true if numeric, false otherwise
        /// </returns>
        public bool IsNumeric(string text)
        {
            return SIsNumeric(text);
        }

        /// <summary>
        /// Opens a tool window with a given height/width and text message
        /// </summary>
        /// <param name="height">
        /// Height of window
        /// </param>
        /// <param name="width">
        /// Width of widow
        /// </param>
        /// <param name="title">
        /// Title of window
        /// </param>
        /// <param name="text">
        /// Main test
        /// </param>
        public void ToolWindow(int height, int width, string title, string text)
        {
            SToolWindow(height, width, title, text);
        }

        /// <summary>
        /// Splits a string based on a char 
        /// </summary>
        /// <param name="text">
        /// String to be split
        /// </param>
        /// <param name="splitBy">
        /// Char to split by
        /// </param>
        /// <returns>
        /// An array of values
        /// </returns>
        public string[] SplitString(string text, string splitBy)
        {
            // Splits on a whole substring rather than on its individual characters; null or empty
            // text or separator returns an empty array. Example: "a::b::c" split by "::" records
            // positions 1 and 4 and returns ["a", "b", "c"], and a separator at the very end
            // produces a trailing empty string.
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(splitBy)) return new string[0];
            int numSplits = 0;
            int startIndex = 0;
            // Sized text.Length + 1 because each match consumes at least one character, so there
            // can never be more matches than that.
            int[] splitPositions = new int[text.Length + 1];
            while (startIndex < text.Length)
            {
                // CurrentCulture comparison is culture-sensitive, so characters that the culture
                // treats as ignorable can change where a match is found.
                int splitPos = text.IndexOf(splitBy, startIndex, StringComparison.CurrentCulture);

                if (splitPos != -1)
                {
                    splitPositions[numSplits++] = splitPos;
                    // Searching resumes after the whole separator, so overlapping matches are not
                    // counted: "aaa" split by "aa" gives ["", "a"].
                    startIndex = splitPos + splitBy.Length;
                }
                else
                {
                    startIndex = text.Length;
                }
            }
            string[] ret = new string[numSplits + 1];
            // With no match, the result is a single element holding the original text.
            if (numSplits == 0)
            {
                ret[0] = text;
            }
            else
            {
                // After the decrement, numSplits indexes the last recorded position. The loop
                // fills each middle piece from the gap between consecutive positions, and the last
                // piece takes everything after the final separator.
                numSplits--;
                ret[0] = text.Substring(0, splitPositions[0]);
                for (int i = 0; i < numSplits; i++)
                {
                    ret[i + 1] = text.Substring(splitPositions[i] + splitBy.Length,
                                                splitPositions[i + 1] - splitPositions[i] - splitBy.Length);
                }
                ret[numSplits + 1] = text.Substring(splitPositions[numSplits] + splitBy.Length);
            }
            return ret;
        }

        #region Sysinfo functions

        /// <summary>
        /// Parse a /sysinfo command for $variables
        /// </summary>
        /// <param name="text">
        /// Text with $variables
        /// </param>
        /// <param name="args">
        /// Command args (used for disk info)
        /// </param>
        /// <returns>
        /// Parsed output
        /// </returns>
        public string ParseSysinfo(string text, string args)
        {
            // All values are gathered first and then substituted into text by plain string
            // replacement; $words this method does not know are left as they are, and null or
            // empty text gives an empty string.
            if (string.IsNullOrEmpty(text)) return string.Empty;

            //CPU info from registry area
            int cpucount = 0;
            string cpumhz = string.Empty, cpuident = string.Empty, cpuname = string.Empty, cpuvendor = string.Empty;
            RegistryKey rk = Registry.LocalMachine;
            // Each subkey under CentralProcessor counts as one processor for $cpucount, while the
            // name, speed, identifier and vendor are read from subkey "0" only.
            rk = rk.OpenSubKey(@"Hardware\Description\System\CentralProcessor", false);
            if (rk != null)
            {
                cpucount = rk.GetSubKeyNames().Length;
                rk = Registry.LocalMachine;
                rk = rk.OpenSubKey(@"Hardware\Description\System\CentralProcessor\0", false);
                if (rk != null)
                {
                    // Each value is read twice, once for the null test and once for use; a missing
                    // value leaves its field empty, and the value is trimmed to remove registry
                    // padding at the ends.
                    if (rk.GetValue("~MHz") != null) cpumhz = rk.GetValue("~MHz").ToString().Trim();
                    if (rk.GetValue("Identifier") != null) cpuident = rk.GetValue("Identifier").ToString().Trim();
                    if (rk.GetValue("ProcessorNameString") != null) cpuname = rk.GetValue("ProcessorNameString").ToString().Trim();
                    if (rk.GetValue("VendorIdentifier") != null) cpuvendor = rk.GetValue("VendorIdentifier").ToString().Trim();
                }
            }

            //Get mem info
            int memTotal = 0;
            int memLoad = 0;
            // Memory is queried only when MainForm.IsWin32 is false; otherwise memTotal and
            // memLoad stay 0, and the memory tokens show 0.
            if (!MainForm.IsWin32)
            {
                NativeMethods.MEMORYSTATUSEX memstatus = new NativeMethods.MEMORYSTATUSEX();
                if (NativeMethods.GlobalMemoryStatusEx(memstatus))
                {
                    // UllTotalPhys is in bytes, so dividing by 1024 twice gives megabytes, e.g.
                    // 8589934592 becomes 8192.
                    memTotal = Convert.ToInt32(memstatus.UllTotalPhys / 1024 / 1024);
                    // DWMemoryLoad is the percentage of memory in use, so 100 minus it is the free
                    // percentage, e.g. a load of 63 gives 37; memLoad therefore holds the free
                    // share, not the load.
                    memLoad = Convert.ToInt32(100 - memstatus.DWMemoryLoad);
                }
            }

            //Get hard disk info
            long diskSpace = 0, diskFreespace = 0;
            try
            {
                // With no args, the totals add up every logical disk returned by the WQL query.
                // Otherwise args is taken as a single drive letter such as "C", checked as "C:\"
                // and measured on its own.
                if (string.IsNullOrEmpty(args))
                {
                    //If args blank, check total free space on fixed drives/removable
                    ObjectQuery w = new ObjectQuery("SELECT * FROM Win32_LogicalDisk WHERE DriveType = 2 or DriveType = 3");
                    ManagementObjectSearcher s = new ManagementObjectSearcher(w);
                    ManagementObjectCollection objDisks = s.Get();
                    foreach (ManagementObject o in objDisks)
                    {
                        // Convert.ToInt64 turns a null property, such as a removable drive with no
                        // media, into 0, so such drives add nothing to either total.
                        diskFreespace += Convert.ToInt64(o["FreeSpace"]);
                        diskSpace += Convert.ToInt64(o["Size"]);
                    }
                }
                else
                {
                    if (Directory.Exists(string.Format("{0}:\\", args)))
                    {
                        long dt, df, df2;
                        // Of the three out values, the second is added as total size and the third
                        // as free space; a drive letter that does not exist skips the call and
                        // leaves both totals at 0.
                        NativeMethods.GetDiskFreeSpaceEx(string.Format("{0}:", args), out dt, out df, out df2);
                        diskSpace += df;
                        diskFreespace += df2;
                    }
                }
            }
            catch (Exception e)
            {
                // Any WMI or native failure is only logged; the totals keep whatever had been
                // added before the failure.
                SDebug(string.Format("/diskinfo: {0}", e.Message));
            }
            // Both totals are formatted before substitution, e.g. 500107862016 bytes divided by
            // OneGb is about 465.76, which FormatedBytes truncates to "465", giving "465 Gb".
            string diskTotalStr = BytesToReadable(diskSpace, false, true);
            string diskFreeStr = BytesToReadable(diskFreespace, false, true);

            //Get gfx card and screen info
            Screen screen = Screen.PrimaryScreen;
            // Only the primary screen's size and colour depth are reported.
            int screenWidth = screen.Bounds.Width, screenHeight = screen.Bounds.Height, screenBpp = screen.BitsPerPixel;
            string gfxcard = "Unknown", gfxram = "0", screenType = string.Empty;
            try
            {
                ObjectQuery w = new ObjectQuery("SELECT * FROM Win32_VideoController where ConfigManagerErrorCode = 0");
                ManagementObjectSearcher s = new ManagementObjectSearcher(w);
                ManagementObjectCollection objCard = s.Get();
                foreach (ManagementObject o in objCard)
                {
                    if (o != null)
                    {
                        // The first adapter returned by the query is used. AdapterRAM is in bytes
                        // and is divided by 1024 twice to give megabytes, e.g. 268435456 becomes
                        // 256; a null value gives 0.
                        double ram = o["AdapterRAM"] != null ? double.Parse(o["AdapterRAM"].ToString())/OneKb/OneKb : 0;
                        gfxcard = o["Name"] != null ? o["Name"].ToString() : gfxcard;
                        gfxram = ram.ToString();
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                SDebug(string.Format("/sysinfo - video: {0}", e.Message));
            }
            try
            {
                ObjectQuery w = new ObjectQuery("SELECT * FROM Win32_DesktopMonitor");
                ManagementObjectSearcher s = new ManagementObjectSearcher(w);
                ManagementObjectCollection objMonitor = s.Get();
                foreach (ManagementObject o in objMonitor)
                {
                    if (o != null)
                    {
                        // The first monitor's MonitorType is taken. A null property throws a
                        // NullReferenceException, which the catch logs, leaving screenType empty.
                        screenType = o["MonitorType"].ToString();
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                SDebug(string.Format("/sysinfo - screen: {0}", e.Message));
            }

            //Get audio info
            string audio = string.Empty;
            try
            {
                ObjectQuery w = new ObjectQuery("SELECT * FROM Win32_SoundDevice where StatusInfo = 3");
                ManagementObjectSearcher s = new ManagementObjectSearcher(w);
                ManagementObjectCollection objSoundCard = s.Get();
                foreach (ManagementObject o in objSoundCard)
                {
                    // Captions are appended in the order they arrive, each followed by ", "; the
                    // trailing separator is trimmed afterwards, and an empty result becomes
                    // "None".
                    audio = string.Format("{0}{1}, ", audio, o["Caption"]);
                }
            }
            catch (Exception e)
            {
                SDebug(string.Format("/sysinfo - sound: {0}", e.Message));
            }

            audio = audio.EndsWith(", ") ? audio.Substring(0, audio.Length - 2) : audio;
            if (audio.Length == 0) audio = "None";

            //Get system uptime
            TimeSpan systemUpTime;
            try
            {
                PerformanceCounter systemUpTimeCounter = new PerformanceCounter("System", "System Up Time");                
                // The first NextValue call on a PerformanceCounter primes the sample and returns
                // 0, so the second call supplies the real uptime in seconds.
                systemUpTimeCounter.NextValue();
                systemUpTime = TimeSpan.FromSeconds(systemUpTimeCounter.NextValue());
            }
            catch (Exception e)
            {
                SDebug(string.Format("/sysinfo - uptime: {0}", e.Message));
                // If the counter fails, the fallback is Environment.TickCount, the milliseconds
                // since boot held in a signed int, which wraps to a negative value after about
                // 24.9 days of uptime.
                systemUpTime = TimeSpan.FromMilliseconds(Environment.TickCount);
            }

            //All var output string
            text = text.Replace("$osversion", GetOsString());
            text = text.Replace("$cpucount", cpucount.ToString());
            // When ProcessorNameString is missing, the vendor string is used instead; runs of four
            // spaces and then two spaces are collapsed to one, so padded registry strings read
            // normally.
            text = text.Replace("$cpuname", string.IsNullOrEmpty(cpuname) ? cpuvendor.Replace("    ", " ").Replace("  ", " ") : cpuname.Replace("    ", " ").Replace("  ", " "));
            text = text.Replace("$cpumhz", cpumhz);
            text = text.Replace("$cpuident", cpuident);
            text = text.Replace("$cpucache", Options.CpuCache);
            text = text.Replace("$memtotal", memTotal.ToString());
            text = text.Replace("$memfreep", memLoad.ToString());
            // Free megabytes are estimated from the total and the free percentage using integer
            // arithmetic: a total of 8192 and 37% give (8192 / 100) * 37 = 81 * 37 = 2997.
            text = text.Replace("$memfree", ((memTotal / 100) * memLoad).ToString());
            text = text.Replace("$disktotal", diskTotalStr);
            text = text.Replace("$diskfree", diskFreeStr);
            // args "c" renders $disk as "C:", and null args remove the token. The empty args that
            // ShowSyinfoDialog passes is not null, so it renders ":".
            text = args != null ? text.Replace("$disk", args.ToUpper() + ":") : text.Replace("$disk", string.Empty);
            text = text.Replace("$gfxram", gfxram);
            // Groups of four spaces are removed from the adapter name before substitution.
            text = text.Replace("$gfx", gfxcard.Replace("    ",string.Empty));
            text = text.Replace("$screenw", screenWidth.ToString());
            text = text.Replace("$screenh", screenHeight.ToString());
            text = text.Replace("$screenb", screenBpp.ToString());
            text = text.Replace("$screen", screenType);
            text = text.Replace("$updays", systemUpTime.Days.ToString());
            text = text.Replace("$uphours", systemUpTime.Hours.ToString());
            text = text.Replace("$upmins", systemUpTime.Minutes.ToString());
            text = text.Replace("$bwdownb", Options.BandwidthDown.ToString());
            text = text.Replace("$bwdown", BytesToReadable(Options.BandwidthDown, true, true));
            text = text.Replace("$bwupb", Options.BandwidthUp.ToString());
            text = text.Replace("$bwup", BytesToReadable(Options.BandwidthUp, true, true));
            text = text.Replace("$bwname", Options.NetworkAdaptor);
            // The link speed is divided by 1000 twice, e.g. 100000000 gives 100.
            text = text.Replace("$bwspeed", (Options.BandwidthSpeed / 1000 / 1000).ToString());
            text = text.Replace("$audio", audio);
            return text;
        }

        /// <summary>
        /// Builds a readable OS name from GetVersionEx and GetNativeSystemInfo: the platform id,
        /// major version and minor version choose a base name; the suite mask, product type or
        /// GetProductInfo then add an edition; and the result ends with "(Version M.m Build B)"
        /// plus the service-pack text.
        /// </summary>
        private static string GetOsString()
        {
            NativeMethods.OSVERSIONINFOEX osVersionInfo = new NativeMethods.OSVERSIONINFOEX();
            // The size field tells GetVersionEx which structure layout is being passed; when the
            // call with the larger size returns 0, it is retried once with the smaller size.
            osVersionInfo.DwosVersionInfoSize = 156;
            int ret1 = NativeMethods.GetVersionEX(ref osVersionInfo);
            if (ret1 == 0)
            {
                osVersionInfo.DwosVersionInfoSize = 148;
                NativeMethods.GetVersionEX(ref osVersionInfo);
            }
            NativeMethods.SystemInfo sysInfo = new NativeMethods.SystemInfo();
            try
            {
                // A failure here is logged and sysInfo stays at its default zero values, which
                // only affects the architecture test in the version 5.2 workstation branch.
                NativeMethods.GetNativeSystemInfo(ref sysInfo);
            }
            catch (Exception e)
            {
                SDebug(string.Format("GetNativeSystemInfo: {0}", e.Message));
            }
            string opSys = "Unknown Windows";
            // Any combination not matched below keeps "Unknown Windows" but still gets the numeric
            // version suffix; version 6 with a minor number other than 0 or 1 can still have an
            // edition appended to that text.
            switch (osVersionInfo.DWPlatformId)
            {
                case 1:
                    switch (osVersionInfo.DWMajorVersion)
                    {
                        case 4:
                            switch (osVersionInfo.DWMinorVersion)
                            {
                                case 0:
                                    opSys = "Windows 95";
                                    break;

                                case 10:
                                    // The CSD text is compared with its spaces removed, so " A "
                                    // also counts as "A".
                                    opSys = osVersionInfo.SZCsdVersion.Length > 0 && osVersionInfo.SZCsdVersion.Replace(" ", string.Empty) == "A" ? "Windows 98 Second Edition" : "Windows 98";
                                    break;

                                case 90:
                                    opSys = "Windows Me";
                                    break;
                            }
                            break;
                    }
                    break;

                case NativeMethods.VersionPlatformidNt:
                    switch (osVersionInfo.DWMajorVersion)
                    {
                        case 4:
                            opSys = "Windows NT 4.0";
                            break;

                        case 5:
                            switch (osVersionInfo.DWMinorVersion)
                            {
                                case 0:
                                    opSys = "Windows 2000";
                                    // Suite bits are tested by masking and comparing, so other
                                    // bits set in WSuiteMask do not interfere; Datacenter is
                                    // checked before Enterprise, and anything else becomes plain "
                                    // Server".
                                    if ((osVersionInfo.WSuiteMask & NativeMethods.VerSuiteDatacenter) == NativeMethods.VerSuiteDatacenter)
                                        opSys += " Datacenter Server";
                                    else if ((osVersionInfo.WSuiteMask & NativeMethods.VerSuiteEnterprise) == NativeMethods.VerSuiteEnterprise)
                                        opSys += " Advanced Server";
                                    else
                                        opSys += " Server";
                                    break;

                                case 1:
                                    opSys = "Windows XP";
                                    if ((osVersionInfo.WSuiteMask & NativeMethods.VerSuitePersonal) == NativeMethods.VerSuitePersonal)
                                        opSys += " Home Edition";
                                    else
                                        opSys += " Professional";
                                    break;

                                case 2:
                                    opSys = "Windows Server 2003";
                                    // When this metric is non-zero the edition comes from the
                                    // suite mask; the Web branch requires WSuiteMask to equal
                                    // VerSuiteBlade exactly, not merely to contain it.
                                    if (NativeMethods.GetSystemMetrics(NativeMethods.SmServerr2))
                                    {
                                        if ((osVersionInfo.WSuiteMask & NativeMethods.VerSuiteDatacenter) == NativeMethods.VerSuiteDatacenter)
                                            opSys += " Datacenter Edition";
                                        else if ((osVersionInfo.WSuiteMask & NativeMethods.VerSuiteEnterprise) == NativeMethods.VerSuiteEnterprise)
                                            opSys += " Enterprise Edition";
                                        else if (osVersionInfo.WSuiteMask == NativeMethods.VerSuiteBlade)
                                            opSys += " Web Edition";
                                        else
                                            opSys += " Standard Edition";
                                    }
                                    else if (osVersionInfo.WProductType == NativeMethods.VerNtWorkstation && (sysInfo.WProcessorArchitecture == 9 || sysInfo.WProcessorArchitecture == 6))
                                    {
                                        // A workstation product type with either of the two
                                        // architecture values replaces the whole server name,
                                        // rather than appending an edition to it.
                                        opSys = "Windows XP Professional x64 Edition";
                                    }
                                    else
                                        opSys += " Standard Edition";

                                    break;
                            }
                            break;

                        case 6:

                            switch (osVersionInfo.DWMinorVersion)
                            {
                                case 0:
                                    opSys = "Windows Vista";
                                    break;

                                case 1:
                                    opSys = "Windows 7";
                                    break;
                            }

                            uint productInfo;
                            // GetProductInfo maps the version and service pack to a product type;
                            // five types have names here, any other value appends " Unknown
                            // Edition", and a false return appends nothing.
                            if (NativeMethods.GetProductInfo(osVersionInfo.DWMajorVersion, osVersionInfo.DWMinorVersion, osVersionInfo.WServicePackMajor, osVersionInfo.WServicePackMinor, out productInfo))
                            {
                                switch (productInfo)
                                {
                                    case NativeMethods.ProductEnterprise:
                                        opSys += " Enterprise Edition";
                                        break;

                                    case NativeMethods.ProductUltimate:
                                        opSys += " Ultimate Edition";
                                        break;

                                    case NativeMethods.ProductBusiness:
                                        opSys += " Business Edition";
                                        break;

                                    case NativeMethods.ProductHomePremium:
                                        opSys += " Home Premium Edition";
                                        break;

                                    case NativeMethods.ProductHomeBasic:
                                        opSys += " Home Basic Edition";
                                        break;

                                    default:
                                        opSys += " Unknown Edition";
                                        break;
                                }
                            }
                            break;
                    }
                    break;
            }

            // Shape of the result, e.g. "Windows 7 Ultimate Edition (Version 6.1 Build N) "
            // followed by the service-pack text, which may be empty.
            return string.Format("{0} (Version {1}.{2} Build {3}) {4}", opSys, osVersionInfo.DWMajorVersion,
                                 osVersionInfo.DWMinorVersion, osVersionInfo.DWBuildNumber,
                                 osVersionInfo.SZCsdVersion);
        }
        #endregion

        /// <summary>
        /// Logs a given line to the log directory
        /// </summary>
        /// <param name="str">
        /// The string to log
        /// </param>
        /// <param name="server1">
        /// The server window name
        /// </param>
        /// <param name="channel">
        /// The channel name
        /// </param>
        public void Logline(string str, string server1, string channel)
        {
            // Everything, directory creation included, runs under lockObject, so two threads
            // logging through this instance cannot race to create folders or interleave appends to
            // one file.
            lock (lockObject)
            {
                // The channel is made usable as a file name with FixLogChars in its forward
                // direction.
                channel = FixLogChars(channel, true);
                // Anything from the first '[' onward is dropped from the server name, e.g.
                // "net[2]" becomes "net".
                int cnt = server1.IndexOf("[");
                string server = (cnt > -1) ? server1.Substring(0, cnt) : server1;
                bool go = true;
                // The date folder name always uses FixTime's padded tokens, giving year-month-day
                // with two-digit month and day.
                string folder = FixTime("%yy-%mm-%dd", DateTime.Now);
                string fileName;
                string foldername;
                // With LogMakeFolder on, the path is LogFolder\server[\date]\channel.log. With it
                // off, the path is LogFolder[\date]\"server - channel".log, or just server.log
                // when the channel equals the server name ignoring case.
                if (Options.LogMakeFolder)
                {
                    foldername = Options.LogFolder + Path.DirectorySeparatorChar + server +
                        (Options.SortFoldersByDate ? Path.DirectorySeparatorChar + folder : string.Empty);
                    fileName = string.Format("{0}{1}{2}.log",
                                             foldername, Path.DirectorySeparatorChar, channel);
                }
                else
                {
                    foldername = Options.LogFolder + (Options.SortFoldersByDate ? "\\" + folder : string.Empty);
                    fileName = string.Format("{0}{1}{2}.log",
                                             foldername,
                                             Path.DirectorySeparatorChar,
                                             string.Compare(server, channel, true) == 0
                                                 ? server
                                                 : string.Format("{0} - {1}", server, channel));
                }
                // Missing folders are created, and a failure stops the write and is logged with
                // the intended file name.
                DirectoryInfo d = new DirectoryInfo(foldername);
                if (!d.Exists)
                {
                    try
                    {
                        d.Create();
                    }
                    catch (Exception e)
                    {
                        SDebug(string.Format("LogLine dir: {0} {1}", e.Message, fileName));
                        go = false;
                    }
                }
                // Null or empty lines are dropped only after the folder has been ensured, so such
                // a call can still create the directory.
                if (!go || string.IsNullOrEmpty(str)) return;
                if (Options.LogUseTimestamp)
                {
                    // The timestamp uses the configured format through FixTime and is followed by
                    // one space.
                    str = string.Format("{0} {1}",
                                        FixTime(Options.LogTimeFormat, DateTime.Now),
                                        str);
                }
                try
                {
                    // File.AppendText creates the file if it is missing. The file is opened and
                    // closed for every line, so no handle stays open between calls.
                    StreamWriter file = File.AppendText(fileName);
                    file.WriteLine(str);
                    file.Close();
                }
                catch (Exception e)
                {
                    SDebug(String.Format("LogLine write: {0} {1}", e.Message, fileName));
                }
            }
        }

        /// <summary>
        /// Checks for updates (auto update thread)
        /// </summary>
        public void CheckUpdate()
        {
            // The network check runs on a background thread; UI changes are posted with
            // BeginInvoke, except the media-player detection fallback, which uses a blocking
            // Invoke.
            Thread t = new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        // ok records whether a usable reply was found. It causes the stable check
                        // to be skipped after a beta hit and decides whether "no update" is
                        // reported at the end.
                        bool ok = false;

                        //ok, auto update check for beta
                        if (Options.AutoBetaUpdate)
                        {
                            // IntPtr.Size is 4 or 8, so appBit is 32 or 64 and is sent so the
                            // server can answer for the matching build.
                            int appBit = IntPtr.Size * 8;
                            string url = "https://updates.example/NEWBETA.php?b=" + appBit;
                            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                            HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                            StreamReader strReader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.ASCII);
                            string data = strReader.ReadToEnd();

                            //ok we got data successfully
                            if (!string.IsNullOrEmpty(data))
                            {
                                // The reply is pipe-separated and must have at least four fields.
                                // Field 0 is the numeric stamp, and fields 1, 3 and 2 are passed
                                // to the update form in that order; field 2 is also used as the
                                // download file name when HazAccess is true.
                                string[] info = data.Split('|');
                                if (info.Length > 3) //ok all host strings must be there
                                {
                                    long latest = ConvertToLong(info[0], 0);
                                    // Only a stamp above this fixed threshold counts as an update;
                                    // a non-numeric field parses to 0 and is rejected.
                                    if (latest > 1297770566L)
                                    {
                                        ok = true;
                                        //ok if the update form is null, just show a new update form
                                        if (mainForm.UpdateForm == null)
                                        {
                                            // A version the user chose to skip opens no new form,
                                            // but ok stays true, so both the stable check and the
                                            // "no update" message are suppressed.
                                            if (latest != Options.SkipThisVersion)
                                            {
                                                mainForm.BeginInvoke((MethodInvoker) (() =>
                                                    {
                                                        // The form is created on the UI thread inside
                                                        // BeginInvoke; compared with the stable path, only
                                                        // the fifth boolean argument differs, true here and
                                                        // false there.
                                                        mainForm.UpdateForm = new GUI.UpdateForm(mainForm, false, false, false, false, true, true, false, info[1], info[3], info[2], latest);
                                                        mainForm.UpdateForm.Show();
                                                    }));
                                            }
                                        }
                                        else //ok form exists, if its a update form cool
                                        {
                                            // An existing form is reused only when IsUpdate is
                                            // true. With write access, the download uses field 2
                                            // as its name and upp.exe in RunDir; without it, the
                                            // name Update.exe in TmpFolder is used.
                                            if (mainForm.UpdateForm.IsUpdate)
                                            {
                                                mainForm.UpdateForm.BeginInvoke((MethodInvoker) (() =>
                                                    mainForm.UpdateForm.ShowUpdate(true, info[1], info[3], info[2],
                                                        mainForm.HazAccess ? info[2] : "Update.exe",
                                                        mainForm.HazAccess
                                                            ? string.Format("{0}{1}upp.exe", MainForm.RunDir,
                                                                Path.DirectorySeparatorChar)
                                                            : string.Format("{0}{1}Update.exe", Options.TmpFolder,
                                                                Path.DirectorySeparatorChar))));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // The stable channel is checked only when auto update is on, beta checking
                        // is off and no beta result set ok.
                        if (Options.AutoUpdate && !Options.AutoBetaUpdate && !ok)
                        {
                            int appBit = IntPtr.Size*8;
                            string url = "https://updates.example/NEW.php?b=" + appBit;
                            HttpWebRequest httpWebRequest = (HttpWebRequest) WebRequest.Create(url);
                            HttpWebResponse httpWebResponse = (HttpWebResponse) httpWebRequest.GetResponse();
                            StreamReader strReader = new StreamReader(httpWebResponse.GetResponseStream(),Encoding.ASCII);
                            string data = strReader.ReadToEnd();

                            //ok we got data successfully
                            if (!string.IsNullOrEmpty(data))
                            {
                                string[] info = data.Split('|');
                                if (info.Length > 3) //ok all host strings must be there
                                {
                                    long latest = ConvertToLong(info[0], 0);
                                    if (latest > 1297770566L)
                                    {
                                        ok = true;
                                        //ok if the update form is null, just show a new update form
                                        if (mainForm.UpdateForm == null)
                                        {
                                            if (latest != Options.SkipThisVersion)
                                            {
                                                mainForm.BeginInvoke((MethodInvoker)(() =>
                                                    {
                                                        mainForm.UpdateForm = new GUI.UpdateForm(mainForm, false, false,
                                                            false, false, false, true, false, info[1], info[3],
                                                            info[2], latest);
                                                        mainForm.UpdateForm.Show();
                                                    }));
                                            }
                                        }
                                        else //ok form exists, if its a update form cool
                                        {
                                            if (mainForm.UpdateForm.IsUpdate)
                                            {
                                                mainForm.UpdateForm.BeginInvoke(
                                                    (MethodInvoker) (() =>
                                                        mainForm.UpdateForm.ShowUpdate(false, info[1], info[3], info[2],
                                                            mainForm.HazAccess ? info[2] : "Update.exe",
                                                            mainForm.HazAccess
                                                                ? string.Format("{0}{1}upp.exe", MainForm.RunDir,
                                                                    Path.DirectorySeparatorChar)
                                                                : string.Format("{0}{1}Update.exe",
                                                                    Options.TmpFolder,
                                                                    Path.DirectorySeparatorChar))));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // With no update found, an open update form is told so; if no form exists
                        // and no media player has been detected yet, detection runs synchronously
                        // on the UI thread.
                        if (!ok)
                        {
                            if (mainForm.UpdateForm != null)
                            {
                                if (mainForm.UpdateForm.IsUpdate)
                                    mainForm.UpdateForm.BeginInvoke((MethodInvoker) (() => mainForm.UpdateForm.ShowNoUpdate()));
                            }
                            else if (!Options.MediaPlayerDetected)
                                mainForm.Invoke((MethodInvoker) Options.MetaDetectMediaPlayer);
                        }
                    }
                    catch (Exception e)
                    {
                        // Network and parse failures are logged and reported to an open update
                        // form as "no update"; no detection fallback runs on this path.
                        SDebug(string.Format("CheckUpdate: {0}", e.Message));
                        if (mainForm.UpdateForm != null)
                        {
                            if (mainForm.UpdateForm.IsUpdate)
                                mainForm.UpdateForm.BeginInvoke((MethodInvoker)(() => mainForm.UpdateForm.ShowNoUpdate()));
                        }
                    }
                }))
                        { IsBackground = true, Name = "CheckUpdate" };
            t.Start();
        }

        /// <summary>
        /// Shows a tool window with the /sysinfo tags and their current values
        /// </summary>
        public void ShowSyinfoDialog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Language.SystemInfoTags);
            sb.Append(':');
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            // The '¦' after '$' keeps ParseSysinfo from matching the label, so each line keeps its
            // literal tag name on the left while the bracketed copy is filled in; the marker is
            // stripped afterwards. Example: "$¦cpucount = [$cpucount]" becomes "$cpucount = [4]".
            sb.Append("$¦osversion = [$osversion]");
            sb.Append(Environment.NewLine);
            sb.Append("$¦cpucount = [$cpucount]");
            sb.Append(Environment.NewLine);
            sb.Append("$¦cpuname = [$cpuname]");
            sb.Append(Environment.NewLine);
            sb.Append("$¦cpumhz = [$cpumhz]");
            sb.Append(Environment.NewLine);
            sb.Append("$¦cpucache = [$cpucache]");
            sb.Append(Environment.NewLine);
            sb.Append("$¦cpuident = [$cpuident]");
            sb.Append(Environment.NewLine);
            sb.Append("$¦memtotal = [$memtotal]");
            sb.Append(Environment.NewLine);
            sb.Append("$¦memfreep = [$memfreep]");
            sb.Append(Environment.NewLine);
            sb.Append("$¦memfree = [$memfree]");
            sb.Append(Environment.NewLine);
            sb.Append("$¦disk = [$disk]");
            sb.Append(Environment.NewLine);
            sb.Append("$¦disktotal = [$disktotal]");
            sb.Append(Environment.NewLine);
            sb.Append("$¦diskfree = [$diskfree]");
            sb.Append(Environment.NewLine);
            sb.Append("$¦gfx = [$gfx]");
            sb.Append(Environment.NewLine);
            sb.Append("$¦gfxram = [$gfxram]");
            sb.Append(Environment.NewLine);
            sb.Append("$¦screenw = [$screenw]");
            sb.Append(Environment.NewLine);
            sb.Append("$¦screenh = [$screenh]");
            sb.Append(Environment.NewLine);
            sb.Append("$¦screenb = [$screenb]");
            sb.Append(Environment.NewLine);
            sb.Append("$¦updays = [$updays]");
            sb.Append(Environment.NewLine);
            sb.Append("$¦uphours = [$uphours]");
            sb.Append(Environment.NewLine);
            sb.Append("$¦upmins = [$upmins]");
            sb.Append(Environment.NewLine);
            sb.Append("$¦bwdown = [$bwdown]");
            sb.Append(Environment.NewLine);
            sb.Append("$¦bwdownb = [$bwdownb]");
            sb.Append(Environment.NewLine);
            sb.Append("$¦bwup = [$bwup]");
            sb.Append(Environment.NewLine);
            sb.Append("$¦bwupb = [$bwupb]");
            sb.Append(Environment.NewLine);
            sb.Append("$¦bwname = [$bwname]");
            sb.Append(Environment.NewLine);
            sb.Append("$¦bwspeed = [$bwspeed]");
            sb.Append(Environment.NewLine);
            sb.Append("$¦audio = [$audio]");
            // The empty args makes the disk totals cover all queried drives, and $disk renders as
            // ":".
            string parsed = ParseSysinfo(sb.ToString(), string.Empty);
            parsed = parsed.Replace('¦'.ToString(), string.Empty);
            // The window is 470 high and 400 wide, because the height is passed first.
            ToolWindow(470, 400, Language.SystemInfoTags, parsed);
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Bold codes act as toggles. With strip false, pieces after an odd-numbered code get "\b "
        /// in front, pieces after an even-numbered code get "\b0 ", and a final "\b0 " closes bold
        /// that is still open. Example: "a", bold, "b", bold, "c" gives "a\b b\b0 c"; with strip
        /// true the pieces are simply joined as "abc".
        /// </summary>
        private static string StripBold(string str, bool strip)
        {
            bool ok = false;
            StringBuilder ret = new StringBuilder();
            string[] res = str.Split(SBoldChar);
            if (res.Length > 1)
            {
                ret.Append(res[0]);
                for (int i = 1; i < res.Length; i++)
                {
                    if (!strip)
                    {
                        if (!ok)
                        {
                            ret.Append("\\b ");
                            ret.Append(res[i]);
                            ok = true;
                        }
                        else
                        {
                            ret.Append("\\b0 ");
                            ret.Append(res[i]);
                            ok = false;
                        }
                    }
                    else
                    {
                        ret.Append(res[i]);
                    }
                }
                if (ok)
                    ret.Append("\\b0 ");
            }
            else
            {
                // Text without any bold code is returned unchanged, even when strip is false.
                ret.Append(str);
            }
            return ret.ToString();
        }

        private static string StripUnderline(string str, bool strip)
        {
            bool ok = false;
            StringBuilder ret = new StringBuilder();
            string[] res = str.Split(SUnderLineChar);
            if (res.Length > 1)
            {
                ret.Append(res[0]);
                for (int i = 1; i < res.Length; i++)
                {
                    if (!strip)
                    {
                        if (!ok)
                        {
                            ret.Append("\\ul ");
                            ret.Append(res[i]);
                            ok = true;
                        }
                        else
                        {
                            ret.Append("\\ul0 ");
                            ret.Append(res[i]);
                            ok = false;
                        }
                    }
                    else
                    {
                        ret.Append(res[i]);
                    }
                }
                if (ok)
                    ret.Append("\\ul0 ");
            }
            else
            {
                ret.Append(str);
            }
            return ret.ToString();
        }

        /// <summary>
        /// Same toggle scheme using "\i " and "\i0 ", splitting on SItalicChar; text with no italic
        /// code is returned as it was.
        /// </summary>
        private static string StripItalic(string str, bool strip)
        {
            bool ok = false;
            StringBuilder ret = new StringBuilder();
            string[] res = str.Split(SItalicChar);
            if (res.Length > 1)
            {
                ret.Append(res[0]);
                for (int i = 1; i < res.Length; i++)
                {
                    if (!strip)
                    {
                        if (!ok)
                        {
                            ret.Append("\\i ");
                            ret.Append(res[i]);
                            ok = true;
                        }
                        else
                        {
                            ret.Append("\\i0 ");
                            ret.Append(res[i]);
                            ok = false;
                        }
                    }
                    else
                    {
                        ret.Append(res[i]);
                    }
                }
                if (ok)
                    ret.Append("\\i0 ");
            }
            else
            {
                ret.Append(str);
            }
            return ret.ToString();
        }

        private static string StripColors(string str, bool strip, string startcolor)
        {
            // Splits on the colour code. Each following piece may begin with a foreground number,
            // a "foreground,background" pair, or a pair whose comma has already been written as
            // the RTF hex escape \'2C.
            string[] res = str.Split(SColorChar);
            string rep, f;
            StringBuilder sb = new StringBuilder();
            Match m;
            // ok tracks whether a highlight is open, so it can be closed before a new pair, on a
            // bare reset and at the end.
            bool ok = false;
            if (res.Length > 1)
            {
                sb.Append(res[0]);
                for (int i = 1; i < res.Length; i++)
                {
                    // The alternatives are tried in order, so the pair forms win over a lone
                    // number. Each number has one or two digits, so a code followed by "12345"
                    // uses "12" as the colour and leaves "345" as text.
                    m = new Regex(@"(^\d{1,2}\\'2C\d{1,2})|(^\d{1,2},\d{1,2})|(^\d{1,2})").Match(res[i]);
                    if (m.Success && m.Captures.Count > 0)
                    {
                        f = m.Captures[0].ToString();
                        // The escaped comma is turned back into ',' so that both spellings of a
                        // pair are handled by the same branch.
                        rep = f.Replace(@"\'2C", @",");
                        if (rep.IndexOf(",") > -1)
                        {
                            if (!strip)
                            {
                                string[] col = rep.Split(',');
                                // An open highlight is closed first, so highlights never nest.
                                if(ok)
                                    sb.Append("\\highlight0 ");
                                sb.Append("\\cf");
                                // Each number is shifted up by one, so the pair "4,1" becomes
                                // "\cf5 \highlight2 ".
                                sb.Append(ToInt(col[0], 0) + 1);
                                sb.Append(" \\highlight");
                                sb.Append(ToInt(col[1], 0) + 1);
                                sb.Append(' ');
                                // The digits that were matched are cut off, and only the text
                                // after them is appended.
                                sb.Append(res[i].Substring(f.Length, res[i].Length - f.Length));
                                ok = true;
                            }
                            else
                            {
                                sb.Append(res[i].Substring(f.Length, res[i].Length - f.Length));
                            }
                        }
                        else
                        {
                            if (!strip)
                            {
                                // A foreground-only code leaves any open highlight, and ok, as
                                // they were.
                                sb.Append("\\cf");
                                sb.Append(ToInt(f, 0) + 1);
                                sb.Append(' ');
                                sb.Append(res[i].Substring(f.Length, res[i].Length - f.Length));
                            }
                            else
                            {
                                sb.Append(res[i].Substring(f.Length, res[i].Length - f.Length));
                            }
                        }
                    }
                    else
                    {
                        // A bare colour code resets the colours. With strip false it always writes
                        // "\highlight0 ". When startcolor is set, "\cf" plus startcolor is written
                        // too, and that happens even when strip is true.
                        if (ok) ok = false;
                        if(!strip)
                            sb.Append("\\highlight0 ");
                        if (!string.IsNullOrEmpty(startcolor))
                        {
                            sb.Append("\\cf");
                            sb.Append(startcolor);
                            sb.Append(' ');
                            sb.Append(res[i]);
                        }
                        else
                        {
                            sb.Append(res[i]);
                        }
                    }
                }
                // A highlight still open when the text ends is closed here.
                if (ok) sb.Append("\\highlight0 ");
            }
            else
            {
                sb.Append(str);
            }
            return sb.ToString();
        }

        private static string StripAll(string str, bool strip, string startcolor)
        {
            string ret = str;
            // Colours are handled first. Each pass works on the previous pass's output, and the
            // RTF words inserted never contain the control characters that the later passes split
            // on.
            ret = StripColors(ret, strip, startcolor);
            ret = StripBold(ret, strip);
            ret = StripUnderline(ret, strip);
            ret = StripItalic(ret, strip);
            return ret;
        }

        private static string FormatedBytes(double value)
        {
            // Keeps about three significant figures: 150.7 gives "150" (the int cast truncates
            // rather than rounds), 15.07 gives "15.1", and 1.507 gives "1.51"; ToString uses the
            // current culture's decimal separator.
            if (value >= 100) return ((int)value).ToString();
            if (value >= 10) return (value).ToString("0.0");
            return (value).ToString("0.00");
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Finalizes an instance of the <see cref="Tools"/> class.
        /// </summary>
        ~Tools()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        public void Dispose()
        {
            // Dispose(bool) is empty, so the practical effect of this call is GC.SuppressFinalize,
            // which stops the finalizer from running later for this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The dispose.
        /// </summary>
        /// <param name="disposing">
        /// The disposing.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion

        /// <summary>
        /// Occurs when [on debug].
        /// </summary>
        public static event EventHandler<DebugEventArgs> OnDebug;
    }
}
