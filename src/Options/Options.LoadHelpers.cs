/*
 * Holds the shared static option state and turns config text into runtime objects. Every loader
 * reads FirstRunOptions, so that list must already hold the config lines. Each loader finds its
 * "[Section]" header, walks the name=value lines below it until a blank line, a new header or the
 * end, and refills a collection it clears first. FormatNicklistButtons separately parses nicklist
 * script lines into named buttons whose bodies go through Parser.Parse. The timer handler stamps
 * and saves the update-check times before it starts the check, and the helpers map config text and
 * tab numbers onto dock styles, event states and a default highlight.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting;
using ZensaLix.Properties;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Color = System.Drawing.Color;
using static ZensaLix.GUI.Controls.NicklistBox;

namespace ZensaLix.Options
{
    internal static partial class Options
    {
        #region Variables
        /// <summary>
        /// A fixed en-US culture rather than the current one, so anything formatted through it does
        /// not vary with the user's regional settings.
        /// </summary>
        internal static readonly CultureInfo ScriptCulture = new CultureInfo("en-US");
        internal static readonly ToolStripSystemRenderer GlobalRenderer = new NativeMainMenu(ToolbarTheme.HelpBar);
        /// <summary>
        /// Cleared and refilled by LoadHighlight, which also appends the default item when no
        /// highlight configuration exists.
        /// </summary>
        internal static readonly List<HighlightItem> HighlightItems = new List<HighlightItem>();
        internal static readonly CsList FlashingIncludeList = new CsList();
        internal static readonly CsList FlashingExcludeList = new CsList();
        internal static readonly CsList AnimateTrayIncludeList = new CsList();
        internal static readonly CsList AnimateTrayExcludeList = new CsList();
        /// <summary>
        /// Keys compare ordinally and ignore case, so a lookup by channel name matches whatever its
        /// letter case; WindowState, LastWhois and SysinfoTriggers behave the same way.
        /// </summary>
        internal static readonly Dictionary<string, string> ChannelPasswords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal static readonly List<string> Commands = new List<string>();
        internal static readonly Dictionary<string, FormWindowState> WindowState = new Dictionary<string, FormWindowState>(StringComparer.OrdinalIgnoreCase);
        internal static readonly CsList HighlightedWindows = new CsList();
        internal static readonly CsList HighlightExcludeList = new CsList();
        internal static readonly CsList InviteExcludeList = new CsList();
        /// <summary>
        /// Written by TabCheckToEvent, whose indexer assignments add keys as needed.
        /// </summary>
        internal static readonly Dictionary<EventName, int> EventList = new Dictionary<EventName, int>();
        /// <summary>
        /// Cleared and rebuilt by LoadIgnore on every call.
        /// </summary>
        internal static readonly List<IgnoreItem> IgnoreList = new List<IgnoreItem>();
        internal static readonly Dictionary<string, DateTime> LastWhois = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
        internal static readonly List<string> ServerHistory = new List<string>();
        internal static readonly Dictionary<string, string> SysinfoTriggers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal static readonly CsList QuickServers = new CsList();
        /// <summary>
        /// Read once at type initialisation from the Temp environment variable; null if that
        /// variable is not set.
        /// </summary>
        internal static readonly string TmpFolder = Environment.GetEnvironmentVariable("Temp");
        internal static readonly string PrefixChars = "+%@!&~.*";
        /// <summary>
        /// Each list is cleared and refilled from its own config section by the matching loader
        /// below.
        /// </summary>
        internal static readonly CsList LastScripts = new CsList(), LastAliases = new CsList(), LastPluginScripts = new CsList();
        /// <summary>
        /// Starts as an empty array rather than null, so code that iterates it before it is filled
        /// sees no entries.
        /// </summary>
        internal static System.Text.EncodingInfo[] EncodingInfo = new System.Text.EncodingInfo[0];
        internal static string LastInvite = string.Empty;
        internal static string Theme = string.Empty;
        internal static string ThemeScheme = string.Empty;
        /// <summary>
        /// Captured in UTC when the class is first initialised.
        /// </summary>
        internal static DateTime OnlineTime = DateTime.UtcNow;
        internal static bool InitScriptsWarning = true;
        internal static bool SaveScriptsWarning = true;
        internal static bool MonitorScripts = true;
        internal static bool LineNumbers = true;
        internal static bool FindSelection = true;
        internal static bool CycleSearchResults = true;
        internal static string ExternalEditor = "notepad.exe";
        internal static bool ShowScriptList = true;
        internal static bool UseIgnore = true;
        internal static string CustomColors = string.Empty;
        internal static string LastScript = string.Empty;
        internal static string LastAlias = string.Empty;
        internal static int LastScriptSplit = 100;
        internal static int LastThemeSplit = 152;
        internal static int LastServerSplit = 222;
        internal static int LastNetworkSplit = 116;
        internal static int LastOptionsSplit = 116;
        internal static int LastRawlogSplit = 116;
        internal static string LastNetwork = string.Empty;
        internal static string LastOptions = string.Empty;
        internal static bool FirstLoad = true;
        internal static string SearchEngine = "google";
        internal static bool ToolbarSearchHistory = true;
        /// <summary>
        /// Each list view keeps a comma-separated string of column values paired with a sort spec
        /// made of a column name and a direction.
        /// </summary>
        internal static string ChannelListColumns = "70,50,70,-1", ChannelListSort = "users Desc";
        internal static string LogListColumns = "-1,-1,70,-1", LogListSort = "date Desc";
        internal static string SearchListColumns = "-1,70,-1", SearchListSort = "text Desc";
        internal static string ChannelEditListColumns = "200,70,200", ChannelEditListSort = "setat Desc";
        internal static bool SmoothScroll = true;
        internal static bool ShowEditFormTop = true;
        /// <summary>
        /// Raw config lines. The section loaders scan it for "[Section]" headers and read the
        /// name=value lines beneath them, so it must be filled before any of them runs.
        /// </summary>
        internal static List<string> FirstRunOptions = new List<string>();
        internal static bool UseSpellCheck = true;
        internal static string SpellCheckLang = string.Empty;
        internal static bool UseXButtons = true;
        private static readonly object LockObject = new object();
        /// <summary>
        /// Both default to the moment of type initialisation; CheckForUpdateTimerOnTick overwrites
        /// them on every tick.
        /// </summary>
        internal static DateTime LastUpdateCheck = DateTime.UtcNow;
        internal static DateTime NextUpdateCheck = DateTime.UtcNow;
        /// <summary>
        /// A '¦'-separated list of highlight words that LoadHighlight converts into HighlightItems
        /// once and then clears.
        /// </summary>
        private static string tempHighlights = string.Empty;
        /// <summary>
        /// Sound file given to every item built from tempHighlights; when it is non-empty and sound
        /// is on, those items get a Beep of 2 instead of 1.
        /// </summary>
        private static string tempHighlightSound = string.Empty;
        #endregion

        #region Nicklist Setup
        /// <summary>
        /// Turns nicklist script lines into named buttons. A header line is either "Name:command"
        /// for a one-line button or "Name {" with a body that may run across lines. A brace counts
        /// as a block delimiter only when it stands alone between spaces or line ends, so braces
        /// glued to text are not counted. Every body goes to Parser.Parse, and only bodies it
        /// accepts become buttons.
        /// </summary>
        private static List<NicklistBox.NicklistButton> FormatNicklistButtons(IList<string> list)
        {
            var rtnList = new List<NicklistBox.NicklistButton>();
            // Counts of standalone braces in the current body; the body is complete once they are
            // equal.
            var openBraces = 0;
            var closeBraces = 0;
            // True while a multi-line body is still open, so later lines are read as body text
            // instead of as headers.
            var buttonInProgress = false;
            // Accumulates the body text. Lines are joined with "\n", and skipped comment lines
            // still add a "\n" once the body has started, so the body's line count follows the
            // source.
            var sb = new StringBuilder();
            var buttonName = new StringBuilder();
            var inBlockComment = false;
            var commentDepth = 0;
            for (var i = 0; i < list.Count; i++)
            {
                var t = list[i].TrimEnd();
                if (Strings.SafeSubstring(t, 0, 2) == "/*")
                {
                    ++commentDepth;
                    inBlockComment = true;
                }
                if (Strings.SafeSubstring(t, t.Length - 2, 2) == "*/")
                {
                    --commentDepth;
                    if (commentDepth < 0) commentDepth = 0;
                    // Leaving the outermost comment also skips the closing line itself.
                    if (inBlockComment && commentDepth == 0)
                    {
                        inBlockComment = false;
                        if (sb.Length > 0) sb.Append("\n");
                        continue;
                    }
                }
                if (inBlockComment)
                {
                    if (sb.Length > 0) sb.Append("\n");
                    continue;
                }

                // Lines whose first non-space character is ';' are comments and are skipped the
                // same way.
                if (t.TrimStart(' ').StartsWith(";", StringComparison.Ordinal))
                {
                    if (sb.Length > 0) sb.Append("\n");
                    continue;
                }

                // Header mode finds where the button name ends. The first ':' wins, or else the
                // first standalone '{' (start or space before it, end or space after it), in which
                // case nSplit steps back onto the preceding space. For example, in "Whois { /whois
                // $1 }" the brace sits at 6, so nSplit is 5 and the name is "Whois".
                if (buttonInProgress == false)
                {
                    //check for single line
                    var nSplit = 0;
                    for (var j = 0; j < t.Length; j++)
                    {
                        if (t[j] == '{')
                        {
                            if (j == 0 || t[j - 1] == ' ')
                            {
                                if (j + 1 >= t.Length || t[j + 1] == ' ')
                                {
                                    nSplit = j;
                                    if (j > 0) nSplit--;
                                    break;
                                }
                            }
                        }
                        if (t[j] == ':')
                        {
                            nSplit = j;
                            break;
                        }
                    }
                    // A zero nSplit means no separator was found or it sits at the very start; the
                    // else branch below then discards the name, so such lines produce no button.
                    buttonName.Append((nSplit == 0 ? t : t.Substring(0, nSplit)).Trim());

                    if (nSplit > 0)
                    {
                        // The scan starts right after nSplit: at the '{' for a brace header, or
                        // just after ':' for a colon header. Characters are appended until the
                        // brace that balances the counts ends the scan; that brace and anything
                        // after it on the line are dropped.
                        for (var j = nSplit + 1; j < t.Length; j++)
                        {
                            var c = t[j];
                            switch (c)
                            {
                                case '{':
                                    // The first character after the split may open a block without
                                    // a leading space, so in "Op:{ ..." the brace is counted;
                                    // elsewhere a brace glued to text on either side is not
                                    // counted.
                                    if (j != nSplit + 1 && j != 0 &&
                                        t[j - 1] != ' ')
                                    {
                                        sb.Append(c);
                                        break;
                                    }

                                    if (j + 1 < t.Length && t[j + 1] != ' ')
                                    {
                                        sb.Append(c);
                                        break;
                                    }

                                    openBraces++;
                                    break;

                                case '}':
                                    if (j != 0 && t[j - 1] != ' ')
                                    {
                                        sb.Append(c);
                                        break;
                                    }

                                    if (j + 1 < t.Length && t[j + 1] != ' ')
                                    {
                                        sb.Append(c);
                                        break;
                                    }
                                
                                    closeBraces++;
                                    break;
                            }
                            // For "Whois { /whois $1 }" the opening brace sets openBraces to 1 and
                            // the final brace sets closeBraces to 1, so the counts reset and the
                            // body is "{ /whois $1 " without that final brace.
                            if (openBraces > 0 && openBraces == closeBraces)
                            {
                                openBraces = 0;
                                closeBraces = 0;
                                break;
                            }
                            sb.Append(c);
                        }
                        // Unequal counts mean the block continues on later lines; the name and the
                        // partial body stay in their buffers for the body-mode branch below.
                        if (openBraces != closeBraces)
                        {
                            buttonInProgress = true;
                        }
                        else
                        {
                            // Equal counts here cover both a balanced one-line block and a colon
                            // header with no braces; "Op:/mode # +o $1" gives the body "/mode # +o
                            // $1".
                            var core = new CoreScript(Scripting.NicklistFile);
                            // i + 1 is the 1-based number of the current line. A body the parser
                            // rejects yields no button, but the buffers are still reset so the
                            // next header starts clean.
                            if (Parser.Parse(core, sb.ToString(), i + 1, false))
                            {
                                var newButton = new NicklistBox.NicklistButton
                                {
                                    Name = buttonName.ToString(),
                                    CoreScript = core
                                };
                                rtnList.Add(newButton);
                            }
                            buttonName.Length = 0;
                            sb.Length = 0;
                            openBraces = 0;
                            closeBraces = 0;
                        }
                    }
                    else
                    {
                        // No header on this line: clear all state so stray text never leaks into
                        // the next button's name or body.
                        buttonName.Length = 0;
                        sb.Length = 0;
                        openBraces = 0;
                        closeBraces = 0;
                    }
                }
                else
                {
                    // Body mode applies the same standalone-brace rule as header mode and stops at
                    // the brace that balances the counts, without appending it.
                    for (var k = 0; k < t.Length; k++)
                    {
                        var t1 = t[k];
                        switch (t1)
                        {
                            case '{':
                                if (k != 0 && t[k - 1] != ' ')
                                {
                                    sb.Append(t1);
                                    break;
                                }

                                if (k + 1 < t.Length && t[k + 1] != ' ')
                                {
                                    sb.Append(t1);
                                    break;
                                }
                            
                                openBraces++;
                                break;

                            case '}':
                                if (k != 0 && t[k - 1] != ' ')
                                {
                                    sb.Append(t1);
                                    break;
                                }

                                if (k + 1 < t.Length && t[k + 1] != ' ')
                                {
                                    sb.Append(t1);
                                    break;
                                }
                            
                                closeBraces++;
                                break;
                        }

                        // Balanced counts end the block on this line; the button is then built
                        // below from the name kept since the header line.
                        if (openBraces == closeBraces)
                        {
                            openBraces = 0;
                            closeBraces = 0;
                            buttonInProgress = false;
                            break;
                        }
                        sb.Append(t1);
                    }
                    if (openBraces == closeBraces)
                    {
                        // Here i + 1 is the number of the line holding the closing brace, not the
                        // number of the header line.
                        var core = new CoreScript(Scripting.NicklistFile);
                        if (Parser.Parse(core, sb.ToString(), i + 1, false))
                        {
                            var newButton = new NicklistBox.NicklistButton
                            {
                                Name = buttonName.ToString(),
                                CoreScript = core
                            };
                            rtnList.Add(newButton);
                        }
                        buttonName.Length = 0;
                        sb.Length = 0;
                        openBraces = 0;
                        closeBraces = 0;
                        buttonInProgress = false;
                    }
                }

                // Separates this line's body text from the next; an emptied buffer gets nothing,
                // so a finished button leaves no stray newline.
                if (sb.Length > 0) sb.Append("\n");
            }
            return rtnList;
        }
        #endregion

        #region Load From Config File
        /// <summary>
        /// Rebuilds IgnoreList from the first "[Ignore]" section. Each entry is key=value, and the
        /// key is not used. The value holds '¦'-separated fields in a fixed order, and missing
        /// trailing fields leave the IgnoreItem defaults in place.
        /// </summary>
        private static void LoadIgnore()
        {
            IgnoreList.Clear();
            for (var i = 0; i < FirstRunOptions.Count; i++)
            {
                if (Strings.Compare(FirstRunOptions[i], "[Ignore]", true))
                {
                    var j = i + 1;
                    // The section ends at the end of the list, at a blank line or at the next line
                    // starting with '['; the other loaders use the same rule.
                    while (j < FirstRunOptions.Count && !string.IsNullOrEmpty(FirstRunOptions[j]))
                    {
                        if (FirstRunOptions[j][0] == '[') break;
                        var nSplit = FirstRunOptions[j].IndexOf("=", StringComparison.Ordinal);
                        // A line with no '=' or with '=' at position 0 is skipped, but the scan
                        // still moves on.
                        if (nSplit > 0)
                        {
                            var name = FirstRunOptions[j].Substring(0, nSplit);
                            nSplit++;
                            var value = FirstRunOptions[j].Substring(nSplit, FirstRunOptions[j].Length - nSplit);
                            //process value;
                            var ignoreEvents = value.Split('¦');
                            var item = new IgnoreItem();
                            if (ignoreEvents.Length >= 1)
                            {
                                // Field 0 holds the flags; when it yields IgnoreFlags.None, the
                                // item instead ignores every event type listed below.
                                var ignoreFlag = (IgnoreFlags)Num.ToInt(ignoreEvents[0], 0);
                                if (ignoreFlag == IgnoreFlags.None)
                                {
                                    ignoreFlag = IgnoreFlags.Channel | IgnoreFlags.Ctcp |
                                                    IgnoreFlags.Private | IgnoreFlags.Notice |
                                                    IgnoreFlags.Invite | IgnoreFlags.Dcc |
                                                    IgnoreFlags.Codes | IgnoreFlags.Tips | IgnoreFlags.Highlight |
                                                    IgnoreFlags.InlineImages | IgnoreFlags.Emoticons;
                                }
                                item.IgnoreFlags = ignoreFlag;
                            }
                            if (ignoreEvents.Length > 1)
                            {
                                item.Mask = ignoreEvents[1];
                            }
                            if (ignoreEvents.Length > 2)
                            {
                                item.Network = ignoreEvents[2];
                            }
                            if (ignoreEvents.Length > 3)
                            {
                                item.AutoRemove = Strings.IsBool(ignoreEvents[3]);
                            }
                            if (ignoreEvents.Length > 4)
                            {
                                item.UnsetAfter = Num.ToInt(ignoreEvents[4], 0);
                            }
                            if (ignoreEvents.Length > 5)
                            {
                                // Field 5 is a Unix timestamp, converted to a date.
                                item.UnsetAt = Date.UnixTimeToDate(Num.ToLong(ignoreEvents[5]));
                            }
                            if (ignoreEvents.Length > 6)
                            {
                                // Field 6 is a comma list of channels. Blanks are dropped, names
                                // with neither '#' nor '*' get a '#' prefix, and repeats are
                                // skipped, so " foo, #bar, *x*, foo" gives "#foo", "#bar" and
                                // "*x*".
                                var channels = ignoreEvents[6].Split(',');
                                foreach (var channel in channels)
                                {
                                    var s = channel.Trim();
                                    if (string.IsNullOrEmpty(s)) continue;
                                    s = !s.StartsWith("#", StringComparison.Ordinal) && s.IndexOf("*", StringComparison.Ordinal) < 0 ? "#" + s : s;
                                    if (!item.Channels.Contains(s))
                                    {
                                        item.Channels.Add(s);
                                    }
                                }
                            }
                            // Fields 8 to 10 are read only when field 7 exists.
                            if (ignoreEvents.Length > 7)
                            {
                                item.CaseSensetive = Strings.IsBool(ignoreEvents[7]);
                                if (ignoreEvents.Length > 8) item.Regex = Strings.IsBool(ignoreEvents[8]);
                                if (ignoreEvents.Length > 9) item.MatchText = ignoreEvents[9];
                                if (ignoreEvents.Length > 10) item.Note = ignoreEvents[10];
                            }
                            IgnoreList.Add(item);
                        }
                        j++;
                    }
                    // Only the first [Ignore] section is read.
                    return;
                }
            }
        }
        /// <summary>
        /// Rebuilds HighlightItems in two stages. Pending words in tempHighlights are converted
        /// first, then entries from the stored [HighlightItems] section are appended, so converted
        /// items come before stored ones.
        /// </summary>
        private static void LoadHighlight()
        {
            HighlightItems.Clear();
            var loaded = false;
            // The temp list is emptied after conversion, so a later call does not add the same
            // words again.
            if (!string.IsNullOrEmpty(tempHighlights))
            {
                var newHighlights = tempHighlights.Split('¦');
                for (var i = 0; i < newHighlights.Length; i++)
                {
                    // Blank or whitespace-only entries, such as one left by a trailing '¦', are
                    // skipped.
                    if (string.IsNullOrEmpty(newHighlights[i].Trim())) continue;
                    // Beep is 0 when sound is off, 2 when sound is on and a file is set, and 1
                    // when sound is on without a file.
                    var item = new HighlightItem
                    {
                        Beep = tempHighlightPlaySound ? (!string.IsNullOrEmpty(tempHighlightSound) ? 2 : 1) : 0,
                        CaseSensetive = false,
                        Color = 19,
                        Flash = true,
                        FlashTimes = tempHighFlashTime,
                        HighlightMethod = HighlightMethod.Message,
                        Regex = false,
                        SoundFile = tempHighlightSound,
                        Text = newHighlights[i],
                        Tip = tempShowBalloonHighlight,
                        TipTimes = 3,
                        TipMessage = Language.HighlightedYouOn,
                        Command = string.Empty,
                        RgbColor = string.Empty,
                        Network = string.Empty,
                        Channel = string.Empty,
                        BackColor = 0,
                        RgbBackColor = string.Empty,
                        FontStyle = FontStyle.Regular
                    };
                    HighlightItems.Add(item);
                }
                tempHighlights = string.Empty;
                loaded = true;
            }
            // defFound records that a section header exists even when the section holds no valid
            // entries; that alone suppresses the default item.
            var defFound = false;
            for (var i = 0; i < FirstRunOptions.Count; i++)
            {
                if (Strings.Compare(FirstRunOptions[i], "[HighlightItems]", true))
                {
                    defFound = true;
                    var j = i + 1;
                    while (j < FirstRunOptions.Count && !string.IsNullOrEmpty(FirstRunOptions[j]))
                    {
                        if (FirstRunOptions[j][0] == '[') break;
                        var nSplit = FirstRunOptions[j].IndexOf("=", StringComparison.Ordinal);
                        if (nSplit > 0)
                        {
                            var name = FirstRunOptions[j].Substring(0, nSplit);
                            nSplit++;
                            var value = FirstRunOptions[j].Substring(nSplit, FirstRunOptions[j].Length - nSplit);
                            //process value;
                            var ignoreEvents = value.Split('¦');
                            // An entry needs at least 12 fields (indexes 0 to 11), and shorter
                            // ones are dropped without notice; fields from index 12 on are
                            // optional.
                            if (ignoreEvents.Length > 11)
                            {
                                var item = new HighlightItem
                                {
                                    Text = ignoreEvents[0],
                                    HighlightMethod = (HighlightMethod)Num.ToInt(ignoreEvents[1]),
                                    Color = Num.ToInt(ignoreEvents[2]),
                                    CaseSensetive = Strings.IsBool(ignoreEvents[3]),
                                    Regex = Strings.IsBool(ignoreEvents[4]),
                                    Beep = Num.ToInt(ignoreEvents[5]),
                                    SoundFile = Files.FindPath(ignoreEvents[6]),
                                    Flash = Strings.IsBool(ignoreEvents[7]),
                                    FlashTimes = Num.ToInt(ignoreEvents[8]),
                                    Tip = Strings.IsBool(ignoreEvents[9]),
                                    TipTimes = Num.ToInt(ignoreEvents[10]),
                                    TipMessage = ignoreEvents[11]
                                };
                                if (ignoreEvents.Length > 12) item.Command = ignoreEvents[12];
                                if (ignoreEvents.Length > 13)
                                {
                                    // Field 13 is "r,g,b". Color.FromArgb throws for components
                                    // outside 0 to 255; the exception is caught, so RgbColor keeps
                                    // its previous value. The first character of ToHtmlColor's
                                    // result is cut off before the value is stored.
                                    var rgbColor = ignoreEvents[13].Split(',');
                                    if (rgbColor.Length == 3)
                                    {
                                        try
                                        {
                                            item.RgbColor = Color.FromArgb(Num.ToInt(rgbColor[0]), Num.ToInt(rgbColor[1]), Num.ToInt(rgbColor[2]))
                                                .ToHtmlColor().Substring(1);
                                        }
                                        catch
                                        {
                                            // ignored
                                        }
                                    }
                                    // A Color of 17 together with a parsed RGB value is rewritten
                                    // to 100; field 2 "17" with field 13 "255,0,0" ends with Color
                                    // 100 and a stored RGB string.
                                    if (item.Color == 17 && !string.IsNullOrEmpty(item.RgbColor))
                                    {
                                        item.Color = 100;
                                    }
                                }
                                if (ignoreEvents.Length > 14) item.Network = ignoreEvents[14];
                                if (ignoreEvents.Length > 15) item.Channel = ignoreEvents[15];
                                // Field 16 is a comma list of nicks with empty entries removed;
                                // they are added to the item's existing Nicks list.
                                if (ignoreEvents.Length > 16) item.Nicks.AddRange(ignoreEvents[16].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                                // FontStyle is stored as its integer flag value, so 1 gives Bold
                                // and 3 gives Bold | Italic.
                                if (ignoreEvents.Length > 17) item.FontStyle = (FontStyle)Num.ToInt(ignoreEvents[17]);
                                if (ignoreEvents.Length > 18) item.BackColor = Num.ToInt(ignoreEvents[18]);
                                if (ignoreEvents.Length > 19) item.RgbBackColor = ignoreEvents[19];
                                HighlightItems.Add(item);
                            }
                        }
                        j++;
                    }
                    // Only the first section is read; break is used rather than return so the
                    // default check below still runs.
                    break;
                }
            }
            // The "$me" default is added only when there were no pending temp highlights and no
            // [HighlightItems] header.
            if (!loaded && !defFound) AddDefaultHighlight();
        }
        /// <summary>
        /// Refills LastScripts from the first [LastScripts] section, keeping each value in file
        /// order; keys are ignored and duplicates are kept.
        /// </summary>
        private static void LoadLastScripts()
        {
            LastScripts.Clear();
            for (var i = 0; i < FirstRunOptions.Count; i++)
            {
                if (Strings.Compare(FirstRunOptions[i], "[LastScripts]", true))
                {
                    var j = i + 1;
                    while (j < FirstRunOptions.Count && !string.IsNullOrEmpty(FirstRunOptions[j]))
                    {
                        if (FirstRunOptions[j][0] == '[') break;
                        var nSplit = FirstRunOptions[j].IndexOf("=", StringComparison.Ordinal);
                        if (nSplit > 0)
                        {
                            var name = FirstRunOptions[j].Substring(0, nSplit);
                            nSplit++;
                            var value = FirstRunOptions[j].Substring(nSplit, FirstRunOptions[j].Length - nSplit);
                            LastScripts.Add(value);
                        }
                        j++;
                    }
                    return;
                }
            }
        }
        /// <summary>
        /// Same section reader as LoadLastScripts, filling LastAliases from [LastAliases].
        /// </summary>
        private static void LoadLastAliases()
        {
            LastAliases.Clear();
            for (var i = 0; i < FirstRunOptions.Count; i++)
            {
                if (Strings.Compare(FirstRunOptions[i], "[LastAliases]", true))
                {
                    var j = i + 1;
                    while (j < FirstRunOptions.Count && !string.IsNullOrEmpty(FirstRunOptions[j]))
                    {
                        if (FirstRunOptions[j][0] == '[') break;
                        var nSplit = FirstRunOptions[j].IndexOf("=", StringComparison.Ordinal);
                        if (nSplit > 0)
                        {
                            var name = FirstRunOptions[j].Substring(0, nSplit);
                            nSplit++;
                            var value = FirstRunOptions[j].Substring(nSplit, FirstRunOptions[j].Length - nSplit);
                            LastAliases.Add(value);
                        }
                        j++;
                    }
                    return;
                }
            }
        }
        /// <summary>
        /// Same section reader as LoadLastScripts, filling LastPluginScripts from
        /// [LastPluginScripts].
        /// </summary>
        private static void LoadLastPluginScripts()
        {
            LastPluginScripts.Clear();
            for (var i = 0; i < FirstRunOptions.Count; i++)
            {
                if (Strings.Compare(FirstRunOptions[i], "[LastPluginScripts]", true))
                {
                    var j = i + 1;
                    while (j < FirstRunOptions.Count && !string.IsNullOrEmpty(FirstRunOptions[j]))
                    {
                        if (FirstRunOptions[j][0] == '[') break;
                        var nSplit = FirstRunOptions[j].IndexOf("=", StringComparison.Ordinal);
                        if (nSplit > 0)
                        {
                            var name = FirstRunOptions[j].Substring(0, nSplit);
                            nSplit++;
                            var value = FirstRunOptions[j].Substring(nSplit, FirstRunOptions[j].Length - nSplit);
                            LastPluginScripts.Add(value);
                        }
                        j++;
                    }
                    return;
                }
            }
        }
        /// <summary>
        /// Clears the three LogForm histories and refills them from the first [LastLogs] section.
        /// The LastLogFiles and LastLogText keys each hold a '¦'-separated list, and every other
        /// key adds one path to LogHistory.
        /// </summary>
        private static void LoadLastLogs()
        {
            LogForm.LogHistory.Clear();
            LogForm.LogFileHistory.Clear();
            LogForm.LogTextHistory.Clear();
            for (var i = 0; i < FirstRunOptions.Count; i++)
            {
                if (Strings.Compare(FirstRunOptions[i], "[LastLogs]", true))
                {
                    var j = i + 1;
                    while (j < FirstRunOptions.Count && !string.IsNullOrEmpty(FirstRunOptions[j]))
                    {
                        if (FirstRunOptions[j][0] == '[') break;
                        var nSplit = FirstRunOptions[j].IndexOf("=", StringComparison.Ordinal);
                        if (nSplit > 0)
                        {
                            var args = new string[2];
                            args[0] = FirstRunOptions[j].Substring(0, nSplit);
                            nSplit++;
                            args[1] = FirstRunOptions[j].Substring(nSplit, FirstRunOptions[j].Length - nSplit);
                            if (Strings.Compare(args[0], "LastLogFiles", true))
                            {
                                // StringSplitOptions.None keeps empty entries, so "a¦¦b" adds
                                // three items, one of them empty.
                                LogForm.LogFileHistory.AddRange(args[1].Split(new[] { '¦'.ToString() }, StringSplitOptions.None));
                            }
                            else if (Strings.Compare(args[0], "LastLogText", true))
                            {
                                LogForm.LogTextHistory.AddRange(args[1].Split(new[] { '¦'.ToString() }, StringSplitOptions.None));
                            }
                            else
                            {
                                // Each path goes through Files.FindPath before it is stored; the
                                // key itself is not used here.
                                LogForm.LogHistory.Add(Files.FindPath(args[1]));
                            }


                        }
                        j++;
                    }
                    return;
                }
            }
        }
        #endregion

        #region Timers
        /// <summary>
        /// Runs on each update-timer tick. It stamps both check times and saves LastUpdateCheck as
        /// Unix time under Misc before starting the check, so the stamp is stored even if the check
        /// fails.
        /// </summary>
        internal static void CheckForUpdateTimerOnTick()
        {
            LastUpdateCheck = DateTime.UtcNow;
            // With AutoUpdateInterval 2 the next check is 7 days from now; an unmapped setting
            // gives 0 days, so NextUpdateCheck equals the current time.
            NextUpdateCheck = DateTime.UtcNow.AddDays(GetInterval());
            Files.SaveConfig("Misc", "LastUpdateCheck", ((long) DateTime.UtcNow.DateToUnixTime()).ToString());
            Tools.SDebug("Checking for update, next update at " + NextUpdateCheck.ToLocalTime());
            MainForm.CheckForUpdate(MainForm, EventArgs.Empty);
        }

        /// <summary>
        /// Maps the AutoUpdateInterval setting to a number of days: 1 to 1, 2 to 7, 3 to 30 and
        /// anything else to 0.
        /// </summary>
        private static int GetInterval()
        {
            switch (General.AutoUpdateInterval)
            {
                case 1:
                    return 1;
                case 2:
                    return 7;
                case 3:
                    return 30;
            }
            return 0;
        }
        #endregion

        #region HelperFunctions

        /// <summary>
        /// Maps tab numbers 1 to 9 to one EventName each and stores 0 when flag is true or 1 when
        /// it is false; other numbers change nothing. The indexer adds a missing key, so EventList
        /// needs no pre-filling.
        /// </summary>
        private static void TabCheckToEvent(int tab, bool flag)
        {
            switch (tab)
            {
                case 1:
                    EventList[EventName.Invite] = flag ? 0 : 1;
                    break;
                case 2:
                    EventList[EventName.Whois] = flag ? 0 : 1;
                    break;
                case 3:
                    EventList[EventName.Private] = flag ? 0 : 1;
                    break;
                case 4:
                    EventList[EventName.Notice] = flag ? 0 : 1;
                    break;
                case 5:
                    EventList[EventName.Ctcp] = flag ? 0 : 1;
                    break;
                case 6:
                    EventList[EventName.Away] = flag ? 0 : 1;
                    break;
                case 7:
                    EventList[EventName.Names] = flag ? 0 : 1;
                    break;
                case 8:
                    EventList[EventName.Error] = flag ? 0 : 1;
                    break;
                case 9:
                    EventList[EventName.Wallops] = flag ? 0 : 1;
                    break;
            }
        }

        /// <summary>
        /// Builds the one highlight item used when no highlight configuration exists. It matches
        /// the text "$me" with the same settings as converted temp highlights, except that Beep is
        /// fixed at 1, FlashTimes at 0, the sound file is empty and the tip is always on.
        /// </summary>
        private static void AddDefaultHighlight()
        {
            var item = new HighlightItem
            {
                Beep = 1,
                CaseSensetive = false,
                Color = 19,
                Flash = true,
                FlashTimes = 0,
                HighlightMethod = HighlightMethod.Message,
                Regex = false,
                SoundFile = string.Empty,
                Text = "$me",
                Tip = true,
                TipTimes = 3,
                TipMessage = Language.HighlightedYouOn,
                Command = string.Empty,
                RgbColor = string.Empty,
                Network = string.Empty,
                Channel = string.Empty,
                BackColor = 0,
                RgbBackColor = string.Empty,
                FontStyle = FontStyle.Regular
            };
            HighlightItems.Add(item);
        }
        /// <summary>
        /// Lowers the text before matching, so "LEFT" and "Left" both give DockStyle.Left; any
        /// other value, including an empty string, returns defaultDockStyle. ToLower uses the
        /// current culture, and a null text throws a NullReferenceException.
        /// </summary>
        private static DockStyle GetDockStyle(string text, DockStyle defaultDockStyle)
        {
            switch (text.ToLower())
            {
                case "left":
                    return DockStyle.Left;
                case "right":
                    return DockStyle.Right;
                case "bottom":
                    return DockStyle.Bottom;
                case "top":
                    return DockStyle.Top;
            }
            return defaultDockStyle;
        }
        #endregion
    }
}
