/*
 * Holds the process-wide display settings for chat text views and turns one incoming IRC line into
 * a rendered, logged and docked entry. Most settings are plain static fields read elsewhere. The
 * property setters push a changed value straight into every open window's TextView and into the
 * two docking text views. Insert is the central path: it resolves the target FormWindow, compares
 * with the previous line to decide timestamp and nick visibility, builds colored and styled nick
 * text and fills a prefix template, then logs, forwards to the docking panels, adds the line to
 * the view and updates highlight, unread and flashing state. Colors travel as short indexes into
 * MessageColors, whose layout ExtractMessageColors defines as 100 fixed slots followed by the RGB
 * colors registered through CacheColor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.GUI.Docking;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Color = System.Drawing.Color;

namespace ZensaLix.IRC.Client
{
    internal static class Messages
    {
        #region Variables
        internal static bool ShowTooltips;
        internal static bool HoverMatch;
        internal static bool ShowLineMarkerIcon;
        internal static bool StripControlCodes;
        internal static bool StripTopicControlCodes;
        internal static bool DrawLines;
        internal static bool ReverseWithColors;

        internal static string TooltipText = "$1";
        internal static int MouseWheelScrollLines;
        internal static int MarkerSize = 2;
        internal static int Spacing;

        internal static bool MsgEmptyLine;
        internal static int MaxBuffer = 500;
        internal static bool ClassicTerminalBoldHighlight = false;
        internal static bool ShowScrollIcon = true;
        internal static short MsgWrapWidth;
        internal static bool UseSmallLineMarker;

        internal static bool UseTimestamp = true;
        internal static string TimeFormat = Properties.Resources.DefaultMsgTimeStamp;
        internal static bool IgnoreTimestamp;
        internal static bool IgnoreNick;
        internal static bool IgnoreLastTimestamp;

        internal static bool AutoScrollWhenTyping;
        internal static bool DisableEval;

        /// <summary>
        /// Prefix templates filled in Insert: PrefixUser and PrefixEmote get $nickicon, $status,
        /// $nnick, $user, $imagechar, $nickcolor, $rgbnickcolor, $linecolor, $rgblinecolor, $pnick,
        /// $nick and $target replaced, while PrefixCtcp and PrefixSys only get $imagechar; the
        /// \x0002 pairs in the defaults put the nick between two IRC bold codes.
        /// </summary>
        internal static string PrefixCtcp = ">";
        internal static string PrefixEmote = "\x0002* $pnick\x0002";
        internal static string PrefixSys = "*";
        internal static string PrefixUser = "\x0002<$pnick>\x0002";

        internal static bool SplitMessages = true;
        /// <summary>
        /// Per-channel overrides read by UseRecentSpoke: a name in ExcludeRecentChannels always
        /// disables recent-spoke tracking, a name in IncludeRecentChannels enables it even while
        /// RecentSpokeEvents is off.
        /// </summary>
        internal static CsList IncludeRecentChannels = new CsList();
        internal static CsList ExcludeRecentChannels = new CsList();

        internal static int NickColumnDivider;
        internal static int NickColumnDividerWidth = 2;
        internal static bool SeparateNickColumnColors;
        internal static bool NickColumExpand;
        internal static bool ShortJoinsParts;

        internal static bool UseDrawText = true;
        internal static bool AutoCopyClipboard = true;

        /// <summary>
        /// Maps each RGB color registered by CacheColor to its index in MessageColors, so a color
        /// is appended only once; ExtractMessageColors also appends these keys after its fixed
        /// palette.
        /// </summary>
        internal static readonly Dictionary<Color, short> CachedColors = new Dictionary<Color, short>();

        internal static bool BoldiFy = true;
        internal static bool UseLineMarker = true;
        internal static bool DayChanged = true;
        internal static bool ShowJoined = true;

        internal static string MessageFont = "Verdana";
        internal static int MessageFontSize = 9;
        internal static FontStyle MessageFontStyle = FontStyle.Regular;
        internal static bool ShowAddresses = true;
        #endregion

        /// <summary>
        /// Global switch for recent-speaker tracking. Setting the same value does nothing;
        /// switching it off empties RecentUsers in every channel of every server, while switching
        /// it on clears nothing and leaves per-channel choice to UseRecentSpoke.
        /// </summary>
        internal static bool RecentSpokeEvents
        {
            get { return recentSpokeEvents; }
            set
            {
                if (value != recentSpokeEvents)
                {
                    recentSpokeEvents = value;
                    if (!recentSpokeEvents)
                    {
                        // Clear Recent for all users
                        foreach (Server serv in Options.Options.MainForm.IrcCore.Servers.Values)
                        {
                            foreach (Channel chan in serv.Channels.Values)
                            {
                                chan.RecentUsers.Clear();
                            }
                        }   
                    }
                }
            }
        }
        private static bool recentSpokeEvents;
        internal static int RecentSpokeEventsMin = 600;

        /// <summary>
        /// The new value is stored before the equality check, so the field is current even on a
        /// repeated set. On change every Server, Channel, Private and Chat view recreates its font
        /// from its own current font settings, so it rebuilds with the new value while keeping its
        /// font; the two docking views are rebuilt from the DockManager fonts instead.
        /// </summary>
        internal static int PixelSpacing
        {
            get { return pixelSpacing; }
            set
            {
                int old = pixelSpacing;
                pixelSpacing = value;
                if (old == value) return;

                // Change settings for all open windows
                foreach (var formWindow in WindowControl.Windows)
                {
                    if ((formWindow.WindowType == WindowType.Server || formWindow.WindowType == WindowType.Channel || formWindow.WindowType == WindowType.Private || formWindow.WindowType == WindowType.Chat) && formWindow.TextView != null)
                    {
                        formWindow.TextView.CreateFont(formWindow.TextView.MessageFont, formWindow.TextView.MessageFontSize, formWindow.TextView.MessageFontStyle);
                    }
                }

                // Docking
                Options.Options.MainForm.DockManager.ChannelTextView.CreateFont(DockManager.ChannelFont, DockManager.ChannelFontSize, DockManager.ChannelFontStyle);
                Options.Options.MainForm.DockManager.ServerTextView.CreateFont(DockManager.ServerFont, DockManager.ServerFontSize, DockManager.ServerFontStyle);
            }
        }
        private static int pixelSpacing = 1;

        /// <summary>
        /// Same pattern as PixelSpacing, but only the window text views are rebuilt; the docking
        /// views are not touched by this setter.
        /// </summary>
        internal static int LeftBorder
        {
            get { return leftBorder; }
            set
            {
                int old = leftBorder;
                leftBorder = value;
                if (old == value) return;

                // Change settings for all open windows
                foreach (var formWindow in WindowControl.Windows)
                {
                    if ((formWindow.WindowType == WindowType.Server || formWindow.WindowType == WindowType.Channel || formWindow.WindowType == WindowType.Private || formWindow.WindowType == WindowType.Chat) && formWindow.TextView != null)
                    {
                        formWindow.TextView.CreateFont(formWindow.TextView.MessageFont, formWindow.TextView.MessageFontSize, formWindow.TextView.MessageFontStyle);
                    }
                }
            }
        }
        private static int leftBorder = 2;

        /// <summary>
        /// Same pattern as LeftBorder: only eligible window text views are rebuilt, keeping each
        /// view's own font.
        /// </summary>
        internal static int BottomBorder
        {
            get { return bottomBorder; }
            set
            {
                int old = bottomBorder;
                bottomBorder = value;
                if (old == value) return;

                // Change settings for all open windows
                foreach (var formWindow in WindowControl.Windows)
                {
                    if ((formWindow.WindowType == WindowType.Server || formWindow.WindowType == WindowType.Channel || formWindow.WindowType == WindowType.Private || formWindow.WindowType == WindowType.Chat) && formWindow.TextView != null)
                    {
                        formWindow.TextView.CreateFont(formWindow.TextView.MessageFont, formWindow.TextView.MessageFontSize, formWindow.TextView.MessageFontStyle);
                    }
                }
            }
        }
        private static int bottomBorder = 2;

        /// <summary>
        /// Negative input is clamped to 0 before the comparison, so setting -5 stores 0 and is
        /// ignored when the width is already 0. A change reaches eligible window views and both
        /// docking views.
        /// </summary>
        internal static int NickColumnWidth
        {
            get { return nickColumnWidth; }
            set
            {
                if (value < 0) value = 0;
                if (value == nickColumnWidth) return;

                nickColumnWidth = value;

                // Change settings for all open windows
                foreach (var formWindow in WindowControl.Windows)
                {
                    if ((formWindow.WindowType == WindowType.Server || formWindow.WindowType == WindowType.Channel || formWindow.WindowType == WindowType.Private || formWindow.WindowType == WindowType.Chat) && formWindow.TextView != null)
                    {
                        formWindow.TextView.NickColumnWidth = nickColumnWidth;
                    }
                }
                Options.Options.MainForm.DockManager.ChannelTextView.NickColumnWidth = value;
                Options.Options.MainForm.DockManager.ServerTextView.NickColumnWidth = value;
            }
        }
        private static int nickColumnWidth = 200;

        /// <summary>
        /// Unlike the font-related setters this one does not filter by window type: every window
        /// with a TextView, including tool and custom windows, re-lays its messages through
        /// ResizeMessages.
        /// </summary>
        internal static int CustomNickColumnSize
        {
            get { return customNickColumnSize; }
            set
            {
                if (customNickColumnSize != value)
                {
                    customNickColumnSize = value;
                    // Change settings for all open windows
                    foreach (var formWindow in WindowControl.Windows)
                    {
                        if (formWindow.TextView != null)
                        {
                            formWindow.TextView.ResizeMessages();
                        }
                    }
                }
            }
        }
        private static int customNickColumnSize;

        /// <summary>
        /// Three-way mode held as an int: 0 passes true to ToggleScrollbar, every other value
        /// passes false, and only 2 turns AutoHide on. A change reaches every window view, the
        /// docking panels through SetScrollbar and the log viewer's view when that form and view
        /// exist.
        /// </summary>
        internal static int ShowScrollbar
        {
            get
            {
                return showScrollbar;
            }
            set
            {
                int old = showScrollbar;
                showScrollbar = value;
                if (old == showScrollbar) return;

                foreach (var formWindow in WindowControl.Windows)
                {
                    if (formWindow.TextView != null)
                    {
                        formWindow.TextView.ToggleScrollbar(showScrollbar == 0);
                        formWindow.TextView.ScrollBar.AutoHide = (showScrollbar == 2);
                    }
                }

                // Change settings for all open docking windows
                Options.Options.MainForm.DockManager.SetScrollbar(showScrollbar);

                if (Options.Options.MainForm.LogForm != null && Options.Options.MainForm.LogForm.ViewLogForm != null &&
                    Options.Options.MainForm.LogForm.ViewLogForm.TextView != null)
                {
                    // Change settings for all log windows
                    Options.Options.MainForm.LogForm.ViewLogForm.TextView.ToggleScrollbar(showScrollbar == 0);
                    Options.Options.MainForm.LogForm.ViewLogForm.TextView.ScrollBar.AutoHide = (showScrollbar == 2);
                }
            }
        }
        private static int showScrollbar;

        /// <summary>
        /// Pushed only into Server, Channel, Private and Chat views; other window types keep their
        /// own setting.
        /// </summary>
        internal static bool UseNickColumn
        {
            get
            {
                return useNickColumn;
            }
            set
            {
                bool old = useNickColumn;
                useNickColumn = value;
                if (old == value) return;

                // Change settings for all open windows
                foreach (var formWindow in WindowControl.Windows)
                {
                    if ((formWindow.WindowType == WindowType.Server || formWindow.WindowType == WindowType.Channel || formWindow.WindowType == WindowType.Private || formWindow.WindowType == WindowType.Chat) && formWindow.TextView != null)
                    {
                        formWindow.TextView.UseNickColumn = useNickColumn;
                    }
                }
            }
        }
        private static bool useNickColumn;

        /// <summary>
        /// The check runs before assignment here, so a repeated value changes nothing; a new
        /// interval goes to every window view's paint timer and to both docking views.
        /// </summary>
        internal static int RefreshTime
        {
            get
            {
                return refreshTime;
            }
            set
            {
                if (refreshTime == value) return;

                refreshTime = value;
                foreach (var formWindow in WindowControl.Windows)
                {
                    if (formWindow.TextView != null) formWindow.TextView.SetPaintTimerInterval(refreshTime);
                }
                Options.Options.MainForm.DockManager.ChannelTextView.SetPaintTimerInterval(refreshTime);
                Options.Options.MainForm.DockManager.ServerTextView.SetPaintTimerInterval(refreshTime);
            }
        }
        private static int refreshTime;

        // Stores the generated colors
        internal static List<Color> MessageColors
        {
            get { return messageColors; }
            set { messageColors = value; }
        }
        // Original colors
        internal static List<Color> OrgMessageColors
        {
            get { return orgMessageColors; }
            set { orgMessageColors = value; }
        }
        private static List<Color> messageColors = new List<Color>();
        private static List<Color> orgMessageColors = new List<Color>();

        /// <summary>
        /// Uppercase lookup table for ToHexString, so an encoded byte comes out as E9 rather than
        /// e9.
        /// </summary>
        private static readonly char[] HexDigits = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

        /// <summary>
        /// Check if recent speak should be used for the channel
        /// </summary>
        internal static bool UseRecentSpoke(string channel)
        {
            // Exclusion is tested first and wins, so a channel listed in both lists returns false.
            // Otherwise the global RecentSpokeEvents flag or membership in IncludeRecentChannels
            // turns tracking on.
            return !ExcludeRecentChannels.Contains(channel) && (RecentSpokeEvents || IncludeRecentChannels.Contains(channel));
        }

        /// <summary>
        /// Encode rtf text to unicode hex format
        /// </summary>
        internal static string Encode(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            text = text.Replace("\\{", "{");
            text = text.Replace("\\}", "}");
            StringBuilder sb = new StringBuilder();
            foreach (char c in text.ToCharArray())
            {
                // Kept unchanged: the control characters 0x00 to 0x03 and 0x1F, space, and every
                // character from '0' to 'z', which covers digits, letters and the punctuation
                // lying between them in ASCII order.
                if (c == 0x0000 || c == 0x0001 || c == 0x0002 || c == 0x0003 || c == 0x001f ||
                    (c >= '0' && c <= 'z') || c == ' ')
                {
                    sb.Append(c);
                }
                else if (c == '€')
                {
                    sb.Append("\\'80");
                }
                else if (c < 0x100)
                {
                    byte[] bytes = Encoding.GetEncoding(1252).GetBytes(new[] { c });
                    sb.Append(@"\'");

                    sb.Append(ToHexString(bytes));
                }
                else
                {
                    sb.Append(@"\u");
                    sb.Append((int)c);
                    sb.Append("?");
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Two uppercase hex digits per byte, high nibble first: 0xE9 gives b &gt;&gt; 4 = 14 → 'E'
        /// and b &amp; 0xF = 9 → '9'. An empty list yields an empty string.
        /// </summary>
        private static string ToHexString(IList<byte> bytes)
        {
            var hexChars = new char[bytes.Count*2];
            for (int i = 0; i < bytes.Count; i++)
            {
                int b = bytes[i];
                hexChars[i*2] = HexDigits[b >> 4];
                hexChars[i*2 + 1] = HexDigits[b & 0xF];
            }
            return new string(hexChars);
        }

        /// <summary>
        /// Builds the indexed message palette from a Hashtable keyed by int. The first 16 entries
        /// always come from keys 1–16; with useRgbColors twenty more come from the listed keys,
        /// otherwise twenty fixed colors take their place, and 64 fixed colors always follow. The
        /// base list is therefore always 100 long and cached colors start at index 100. A null
        /// table returns an empty list; a missing key makes the Color cast throw.
        /// </summary>
        internal static List<Color> ExtractMessageColors(Hashtable colors, Color invert, bool useRgbColors)
        {
            var messageList = new List<Color>();
            if (colors == null)
                return messageList;

            // A non-empty invert color builds the palette for that background: each table color
            // equal to it is replaced through InvertColor, and all others are copied as opaque
            // colors.
            if (invert != Color.Empty)
            {
                messageList.Add(InvertColor((Color)colors[1], invert));
                messageList.Add(InvertColor((Color)colors[2], invert));
                messageList.Add(InvertColor((Color)colors[3], invert));
                messageList.Add(InvertColor((Color)colors[4], invert));
                messageList.Add(InvertColor((Color)colors[5], invert));
                messageList.Add(InvertColor((Color)colors[6], invert));
                messageList.Add(InvertColor((Color)colors[7], invert));
                messageList.Add(InvertColor((Color)colors[8], invert));
                messageList.Add(InvertColor((Color)colors[9], invert));
                messageList.Add(InvertColor((Color)colors[10], invert));
                messageList.Add(InvertColor((Color)colors[11], invert));
                messageList.Add(InvertColor((Color)colors[12], invert));
                messageList.Add(InvertColor((Color)colors[13], invert));
                messageList.Add(InvertColor((Color)colors[14], invert));
                messageList.Add(InvertColor((Color)colors[15], invert));
                messageList.Add(InvertColor((Color)colors[16], invert));

                if (useRgbColors)
                {
                    messageList.Add(InvertColor((Color)colors[17], invert));
                    messageList.Add(InvertColor((Color)colors[18], invert));
                    messageList.Add(InvertColor((Color)colors[19], invert));
                    messageList.Add(InvertColor((Color)colors[20], invert));
                    messageList.Add(InvertColor((Color)colors[21], invert));
                    messageList.Add(InvertColor((Color)colors[31], invert));
                    messageList.Add(InvertColor((Color)colors[35], invert));
                    messageList.Add(InvertColor((Color)colors[37], invert));
                    messageList.Add(InvertColor((Color)colors[38], invert));
                    messageList.Add(InvertColor((Color)colors[43], invert));
                    messageList.Add(InvertColor((Color)colors[44], invert));
                    messageList.Add(InvertColor((Color)colors[45], invert));
                    messageList.Add(InvertColor((Color)colors[46], invert));
                    messageList.Add(InvertColor((Color)colors[47], invert));
                    messageList.Add(InvertColor((Color)colors[48], invert));
                    messageList.Add(InvertColor((Color)colors[49], invert));
                    messageList.Add(InvertColor((Color)colors[50], invert));
                    messageList.Add(InvertColor((Color)colors[77], invert));
                    // In the inverted list this slot holds the invert color itself, where the
                    // plain list below takes key 22.
                    messageList.Add(invert); // Background for entirelines
                    messageList.Add(InvertColor((Color)colors[124], invert));
                }
            }
            else
            {
                messageList.Add((Color)colors[1]);
                messageList.Add((Color)colors[2]);
                messageList.Add((Color)colors[3]);
                messageList.Add((Color)colors[4]);
                messageList.Add((Color)colors[5]);
                messageList.Add((Color)colors[6]);
                messageList.Add((Color)colors[7]);
                messageList.Add((Color)colors[8]);
                messageList.Add((Color)colors[9]);
                messageList.Add((Color)colors[10]);
                messageList.Add((Color)colors[11]);
                messageList.Add((Color)colors[12]);
                messageList.Add((Color)colors[13]);
                messageList.Add((Color)colors[14]);
                messageList.Add((Color)colors[15]);
                messageList.Add((Color)colors[16]);

                if (useRgbColors)
                {
                    messageList.Add((Color)colors[17]);
                    messageList.Add((Color)colors[18]);
                    messageList.Add((Color)colors[19]);
                    messageList.Add((Color)colors[20]);
                    messageList.Add((Color)colors[21]);
                    messageList.Add((Color)colors[31]);
                    messageList.Add((Color)colors[35]);
                    messageList.Add((Color)colors[37]);
                    messageList.Add((Color)colors[38]);
                    messageList.Add((Color)colors[43]);
                    messageList.Add((Color)colors[44]);
                    messageList.Add((Color)colors[45]);
                    messageList.Add((Color)colors[46]);
                    messageList.Add((Color)colors[47]);
                    messageList.Add((Color)colors[48]);
                    messageList.Add((Color)colors[49]);
                    messageList.Add((Color)colors[50]);
                    messageList.Add((Color)colors[77]);
                    messageList.Add((Color)colors[22]); // Background for entirelines
                    messageList.Add((Color)colors[124]);
                }
            }
            // Without RGB colors these twenty fixed entries fill the slots the table would
            // otherwise supply, so the block below sits at the same indexes in both modes.
            if (!useRgbColors)
            {
                messageList.Add(ColorTranslator.FromHtml("#470000"));
                messageList.Add(ColorTranslator.FromHtml("#472100"));
                messageList.Add(ColorTranslator.FromHtml("#474700"));
                messageList.Add(ColorTranslator.FromHtml("#324700"));
                messageList.Add(ColorTranslator.FromHtml("#004700"));
                messageList.Add(ColorTranslator.FromHtml("#00472c"));
                messageList.Add(ColorTranslator.FromHtml("#004747"));
                messageList.Add(ColorTranslator.FromHtml("#002747"));
                messageList.Add(ColorTranslator.FromHtml("#000047"));
                messageList.Add(ColorTranslator.FromHtml("#2e0047"));
                messageList.Add(ColorTranslator.FromHtml("#470047"));
                messageList.Add(ColorTranslator.FromHtml("#47002a"));
                messageList.Add(ColorTranslator.FromHtml("#740000"));
                messageList.Add(ColorTranslator.FromHtml("#743a00"));
                messageList.Add(ColorTranslator.FromHtml("#747400"));
                messageList.Add(ColorTranslator.FromHtml("#517400"));
                messageList.Add(ColorTranslator.FromHtml("#007400"));
                messageList.Add(ColorTranslator.FromHtml("#007449"));
                messageList.Add(ColorTranslator.FromHtml("#007474"));
                messageList.Add(ColorTranslator.FromHtml("#004074"));
            }
            // The 64 fixed colors occupy indexes 36–99 in every mode and are never inverted, even
            // when invert is set.
            messageList.Add(ColorTranslator.FromHtml("#000074"));
            messageList.Add(ColorTranslator.FromHtml("#4b0074"));
            messageList.Add(ColorTranslator.FromHtml("#740074"));
            messageList.Add(ColorTranslator.FromHtml("#740045"));
            messageList.Add(ColorTranslator.FromHtml("#b50000"));
            messageList.Add(ColorTranslator.FromHtml("#b56300"));
            messageList.Add(ColorTranslator.FromHtml("#b5b500"));
            messageList.Add(ColorTranslator.FromHtml("#7db500"));
            messageList.Add(ColorTranslator.FromHtml("#00b500"));
            messageList.Add(ColorTranslator.FromHtml("#00b571"));
            messageList.Add(ColorTranslator.FromHtml("#00b5b5"));
            messageList.Add(ColorTranslator.FromHtml("#0063b5"));
            messageList.Add(ColorTranslator.FromHtml("#0000b5"));
            messageList.Add(ColorTranslator.FromHtml("#7500b5"));
            messageList.Add(ColorTranslator.FromHtml("#b500b5"));
            messageList.Add(ColorTranslator.FromHtml("#b5006b"));
            messageList.Add(ColorTranslator.FromHtml("#ff0000"));
            messageList.Add(ColorTranslator.FromHtml("#ff8c00"));
            messageList.Add(ColorTranslator.FromHtml("#ffff00"));
            messageList.Add(ColorTranslator.FromHtml("#b2ff00"));
            messageList.Add(ColorTranslator.FromHtml("#00ff00"));
            messageList.Add(ColorTranslator.FromHtml("#00ffa0"));
            messageList.Add(ColorTranslator.FromHtml("#00ffff"));
            messageList.Add(ColorTranslator.FromHtml("#008cff"));
            messageList.Add(ColorTranslator.FromHtml("#0000ff"));
            messageList.Add(ColorTranslator.FromHtml("#a500ff"));
            messageList.Add(ColorTranslator.FromHtml("#ff00ff"));
            messageList.Add(ColorTranslator.FromHtml("#ff0098"));
            messageList.Add(ColorTranslator.FromHtml("#ff5959"));
            messageList.Add(ColorTranslator.FromHtml("#ffb459"));
            messageList.Add(ColorTranslator.FromHtml("#ffff71"));
            messageList.Add(ColorTranslator.FromHtml("#cfff60"));
            messageList.Add(ColorTranslator.FromHtml("#6fff6f"));
            messageList.Add(ColorTranslator.FromHtml("#65ffc9"));
            messageList.Add(ColorTranslator.FromHtml("#6dffff"));
            messageList.Add(ColorTranslator.FromHtml("#59b4ff"));
            messageList.Add(ColorTranslator.FromHtml("#5959ff"));
            messageList.Add(ColorTranslator.FromHtml("#c459ff"));
            messageList.Add(ColorTranslator.FromHtml("#ff66ff"));
            messageList.Add(ColorTranslator.FromHtml("#ff59bc"));
            messageList.Add(ColorTranslator.FromHtml("#ff9c9c"));
            messageList.Add(ColorTranslator.FromHtml("#ffd39c"));
            messageList.Add(ColorTranslator.FromHtml("#ffff9c"));
            messageList.Add(ColorTranslator.FromHtml("#e2ff9c"));
            messageList.Add(ColorTranslator.FromHtml("#9cff9c"));
            messageList.Add(ColorTranslator.FromHtml("#9cffdb"));
            messageList.Add(ColorTranslator.FromHtml("#9cffff"));
            messageList.Add(ColorTranslator.FromHtml("#9cd3ff"));
            messageList.Add(ColorTranslator.FromHtml("#9c9cff"));
            messageList.Add(ColorTranslator.FromHtml("#dc9cff"));
            messageList.Add(ColorTranslator.FromHtml("#ff9cff"));
            messageList.Add(ColorTranslator.FromHtml("#ff94d3"));
            messageList.Add(ColorTranslator.FromHtml("#000000"));
            messageList.Add(ColorTranslator.FromHtml("#131313"));
            messageList.Add(ColorTranslator.FromHtml("#282828"));
            messageList.Add(ColorTranslator.FromHtml("#363636"));
            messageList.Add(ColorTranslator.FromHtml("#4d4d4d"));
            messageList.Add(ColorTranslator.FromHtml("#656565"));
            messageList.Add(ColorTranslator.FromHtml("#818181"));
            messageList.Add(ColorTranslator.FromHtml("#9f9f9f"));
            messageList.Add(ColorTranslator.FromHtml("#bcbcbc"));
            messageList.Add(ColorTranslator.FromHtml("#e2e2e2"));
            messageList.Add(ColorTranslator.FromHtml("#ffffff"));
            messageList.Add(ColorTranslator.FromHtml("#ffffff"));

            // Add cached colors
            foreach (Color color in CachedColors.Keys)
            {
                // Cached RGB colors follow at index 100 and up, matching the indexes CacheColor
                // hands out when MessageColors holds this list.
                messageList.Add(color);
            }
            return messageList;
        }

        /// <summary>
        /// Appends one RTF color-table entry; pure red (255, 0, 0) is written as
        /// \red255\green0\blue0;. A non-empty backColor first passes the color through InvertColor,
        /// so a color equal to the background is changed before it is written.
        /// </summary>
        private static void AddColor(Color c, Color backColor, ref StringBuilder stringBuilder)
        {
            // If inverting
            if (backColor != Color.Empty)
            {
                c = InvertColor(c, backColor);
            }

            stringBuilder.Append(@"\red");
            stringBuilder.Append(c.R);
            stringBuilder.Append(@"\green");
            stringBuilder.Append(c.G);
            stringBuilder.Append(@"\blue");
            stringBuilder.Append(@"" + c.B + ";");
        }

        /// <summary>
        /// Builds the body of an RTF color table, whose entry order fixes the color numbers RTF
        /// text refers to. The order is the background and timestamp colors (inverted against
        /// backcolor), the Normal and Background event colors as stored, the full message palette
        /// with inversion, then the same palette without it. With no cached colors that is 4 + 100
        /// + 100 = 204 entries.
        /// </summary>
        internal static string FixRtfColors(Color backcolor)
        {
            var colorTable = new StringBuilder();
            AddColor((Color)ColorOptions.Colors[52], backcolor, ref colorTable); // Background
            AddColor((Color)ColorOptions.Colors[53], backcolor, ref colorTable); // Timestamp

            // Normal
            AddColor(ColorOptions.GetRealEventColor(Utils.Enums.EventNameColors.Normal), Color.Empty, ref colorTable);
            // Background
            AddColor(ColorOptions.GetRealEventColor(Utils.Enums.EventNameColors.Background), Color.Empty, ref colorTable);

            // Invert text color message colors
            List<Color> messageList = ExtractMessageColors(ColorOptions.Colors, backcolor, ColorOptions.UseRgbColors);
            for (int i = 0; i < messageList.Count; i++)
                AddColor(messageList[i], Color.Empty, ref colorTable);


            // Add normal colors
            messageList = ExtractMessageColors(ColorOptions.Colors, Color.Empty, ColorOptions.UseRgbColors);
            for (int i = 0; i < messageList.Count; i++)
                AddColor(messageList[i], Color.Empty, ref colorTable);

            return colorTable.ToString();
        }

        /// <summary>
        /// Registers an RGB color given as hex digits without '#' and returns its palette index. A
        /// known color returns its stored index. A new one is appended to both MessageColors and
        /// OrgMessageColors and gets messageColors.Count - 1, e.g. 100 when the list held only the
        /// 100-entry base palette. Null, empty or unparsable input returns -1, because the catch
        /// swallows parse errors.
        /// </summary>
        internal static short CacheColor(string hexColor)
        {
            try
            {
                if (!string.IsNullOrEmpty(hexColor))
                {
                    var c = ColorTranslator.FromHtml("#" + hexColor);
                    // Already added
                    if (CachedColors.ContainsKey(c))
                        return CachedColors[c];

                    MessageColors.Add(c);
                    OrgMessageColors.Add(c);
                    // Set line color
                    var cached = (short) (messageColors.Count - 1);
                    CachedColors.Add(c, cached);
                    return cached;
                }
            } catch {}
            return -1;
        }

        /// <summary>
        /// Same registration for a Color value; Color.Empty returns -1. The lookup uses
        /// System.Drawing Color equality, which also compares named-color state, so only an equal
        /// Color value finds an existing entry.
        /// </summary>
        internal static short CacheColor(Color orgColor)
        {
            try
            {
                if (orgColor != Color.Empty)
                {
                    // Already added
                    if (CachedColors.ContainsKey(orgColor))
                        return CachedColors[orgColor];

                    MessageColors.Add(orgColor);
                    OrgMessageColors.Add(orgColor);
                    // Set line color
                    var cached = (short) (messageColors.Count - 1);
                    CachedColors.Add(orgColor, cached);
                    return cached;
                }
            } catch {}
            return -1;
        }

        /// <summary>
        /// Decides whether this line's timestamp is shown. It returns false only when a window
        /// exists, the timestamp is non-empty, IgnoreLastTimestamp is on and Strings.Compare
        /// matches it with the window's LastSpokeTime. Insert calls it before CheckLastTime, so the
        /// comparison sees the previous line's time.
        /// </summary>
        internal static bool TimeStatus(FormWindow formWindow, string time)
        {
            if (formWindow == null) return true;
            return string.IsNullOrEmpty(time) || !IgnoreLastTimestamp || !Strings.Compare(time, formWindow.LastSpokeTime, true);
        }

        /// <summary>
        /// Records the timestamp for the next TimeStatus check. Hidden lines and a null window
        /// leave the stored time alone, and an equal time returns early because nothing would
        /// change. An empty time clears the stored value, so the following line always shows its
        /// stamp.
        /// </summary>
        internal static void CheckLastTime(FormWindow formWindow, string time, bool hide)
        {
            if (formWindow == null || hide) return;

            // Track last time spoke for ignore option
            if (!string.IsNullOrEmpty(time))
            {
                if (Strings.Compare(time, formWindow.LastSpokeTime, true)) return;
                formWindow.LastSpokeTime = time;
            }
            else
            {
                formWindow.LastSpokeTime = string.Empty;
            }
        }

        /// <summary>
        /// True when the nick counts as a new speaker; false only for a non-empty nick that matches
        /// the window's LastSpoke while IgnoreNick is on. Insert reads it before CheckLastNick, so
        /// for two lines from bob the second returns false.
        /// </summary>
        internal static bool NickStatus(FormWindow formWindow, string nick)
        {
            if (formWindow == null) return true;
            return string.IsNullOrEmpty(nick) || !IgnoreNick || !Strings.Compare(nick, formWindow.LastSpoke, true);
        }

        /// <summary>
        /// Unlike CheckLastTime it has no hide parameter, so hidden lines still change LastSpoke.
        /// An empty nick, as system lines pass, clears it, so the next user line shows its nick
        /// again.
        /// </summary>
        internal static void CheckLastNick(FormWindow formWindow, string nick)
        {
            if (formWindow == null) return;

            // Track last nick spoke for ignore option
            if (!string.IsNullOrEmpty(nick))
            {
                if (Strings.Compare(nick, formWindow.LastSpoke, true)) return;
                formWindow.LastSpoke = nick;
            }
            else
            {
                formWindow.LastSpoke = string.Empty;
            }
        }

        /// <summary>
        /// Order matters: a repeated speaker under IgnoreTimestamp gets no timestamp whatever the
        /// window setting. Otherwise a window UseTimestamp of 0 defers to the global UseTimestamp,
        /// 1 forces stamps on and any other value turns them off; a null window uses the global
        /// flag.
        /// </summary>
        internal static bool TimestampStatus(FormWindow formWindow, string nick = null)
        {
            if (formWindow == null) return UseTimestamp;
            // IgnoreTimestamp
            if (!string.IsNullOrEmpty(nick) && IgnoreTimestamp && Strings.Compare(nick, formWindow.LastSpoke, true)) return false;
            // Window use timestamp test
            if (formWindow.UseTimestamp == 0) return UseTimestamp;
            return (formWindow.UseTimestamp == 1);
        }

        /// <summary>
        /// Display a message in the specified window
        /// </summary>
        /// <param name="userNick">User Nick</param>
        /// <param name="messagePrefix">Message prefix</param>
        /// <param name="text">Message text</param>
        /// <param name="window">Window to display the message</param>
        /// <param name="messageType">Message Type</param>
        /// <param name="lineColor">Color of message</param>
        /// <param name="timeStamp">Timestamp of message</param>
        internal static void Insert(string userNick, string messageTimestamp, string messagePrefix,
                                    string text, string window, MessageType messageType, int lineColor = -1, DateTime timeStamp = default(DateTime))
        {
            // Convenience overload for visible lines: it forwards EventName.Normal and hide false,
            // so hidden inserts and other event names need the full overload.
            Insert(userNick, messageTimestamp, messagePrefix, text, window, messageType, lineColor, timeStamp, EventName.Normal, false);
        }

        /// <summary>
        /// Display a message in the specified window
        /// WARNING Only this method can be used for hiding messages
        /// </summary>
        /// <param name="userNick">User Nick</param>
        /// <param name="messagePrefix">Message prefix</param>
        /// <param name="text">Message text</param>
        /// <param name="window">Window to display the message</param>
        /// <param name="messageType">Message Type</param>
        /// <param name="lineColor">Color of message</param>
        /// <param name="date">Timestamp of message</param>
        internal static void Insert(string userNick, string messageTimestamp, string messagePrefix,
                                    string text, string window, MessageType messageType, int lineColor, DateTime date, EventName eventName, bool hide)
        {
            // DateTime.ToLocalTime treats an Unspecified kind, including the default value, as
            // UTC, so callers pass UTC times such as the DateTime.UtcNow used further down.
            date = date.ToLocalTime();
            // A null window name targets the selected window. Lines for unknown windows, windows
            // without a TextView and Tool windows are dropped before any tracking state changes.
            window = window ?? WindowControl.SelectedWindow;
            FormWindow formWindow = WindowControl.GetFormWindow(window);
            if (formWindow == null || formWindow.TextView == null || formWindow.WindowType == WindowType.Tool) {
                return;
            }

            // snotice is true when a prefix is supplied that differs from the nick; user and emote
            // lines then use it as their template instead of PrefixUser or PrefixEmote.
            bool snotice = !string.IsNullOrEmpty(messagePrefix) && !Strings.Compare(userNick, messagePrefix, true);
            // Remove timestamps option?
            string timestamp = !string.IsNullOrEmpty(messageTimestamp) ? messageTimestamp + " " : Date.FormatTime(TimestampStatus(formWindow, userNick), TimeFormat, date);

            // A caller-supplied timestamp wins and gets a trailing space; otherwise
            // Date.FormatTime formats date and is told by TimestampStatus whether stamps apply.
            // Both status checks run before the Check calls update LastSpoke and LastSpokeTime, so
            // they compare against the previous line.
            var seenLast = NickStatus(formWindow, userNick);
            CheckLastNick(formWindow, userNick);
            // pt is false when this stamp repeats the previous one under IgnoreLastTimestamp. The
            // stamp is then blanked below, but the tracked time still updates unless the line is
            // hidden.
            var pt = TimeStatus(formWindow, timestamp);
            CheckLastTime(formWindow, timestamp, hide);
            var tt = string.Empty;
            var cachedNick = !string.IsNullOrEmpty(userNick)
                              ? userNick
                              : string.Empty;

            var nickStatus = string.Empty;
            var cachedText = text;
            // lineColor2 is a palette index. It starts as the Normal event color and may be
            // replaced by an entire-line nick color, the message-type color or a highlight color
            // in later steps.
            var lineColor2 = ColorOptions.GetEventColor(EventNameColors.Normal);
            // lineBackColor holds an RGB line color as hex digits and is turned into a palette
            // index through CacheColor when the line is added or docked; backgroundColor is a
            // palette index, -1 for none.
            var lineBackColor = string.Empty;
            var backgroundColor = -1;
            var highlight = false;
            var specialLine = false; // Used for nicklist special line format that covers background too
            // Check if empty timestamp line
            if (!pt)
            {
                timestamp = string.Empty;
            }

            // Set Default message colors
            WindowColorEnum formWindowColor = formWindow.WindowColor;

            var isSelected = Strings.Compare(formWindow.Name, WindowControl.SelectedWindow, true);
            var isOwnerWindow = formWindow.WindowType == WindowType.Server;
            var isPrivateWindow = formWindow.WindowType == WindowType.Private || formWindow.WindowType == WindowType.Chat;

            // Server windows never highlight. Private and Chat windows skip the window-name ignore
            // test and are matched only by the sender's nick.
            var ignoreHighlight = isOwnerWindow || (!isPrivateWindow &&
                                                    Highlights.CheckHighlightIgnore(formWindow.WindowName)) ||
                                  Highlights.CheckHighlightIgnore(cachedNick); // Server window, channel and nick ignore
            // isYou compares the sender with the server's current nick; it turns off random
            // colors, control-code stripping and highlighting for your own lines and selects the
            // Your color for them.
            var isYou = formWindow.Server != null && Strings.Compare(cachedNick,
                            formWindow.Server.Nick, true);
            var origNick = userNick;
            var cachedNickColor = string.Empty; // Cached nick color
            var cachedNickColor2 = string.Empty; // Cached rgb nick color
            var cachedNickIcon = string.Empty; // Cached nick icon, used when $nickicon is used
            var fontStyle = FontStyle.Regular;

            // NoLog is a flag bit, so it is tested with a mask. It keeps the line out of the log,
            // the docked URL list and the docking panels, but not out of the view.
            var noLog = ((messageType & MessageType.NoLog) == MessageType.NoLog);
            User user = null;
            Channel channel = WindowControl.GetChannel(window);
            if (!string.IsNullOrEmpty(cachedNick))
            {
                // Nick decoration only applies in Channel, Chat and Private windows; lines in
                // other windows keep the plain nick.
                if (formWindow.WindowType == WindowType.Channel || formWindow.WindowType == WindowType.Chat ||
                    formWindow.WindowType == WindowType.Private)
                {
                    // The channel status prefix goes into nickStatus and is prepended to origNick,
                    // so for an op bob origNick becomes @bob while userNick stays bob; $pnick
                    // shows the former and $nick the latter.
                    if (channel != null && channel.Users.ContainsKey(cachedNick))
                    {
                        nickStatus = channel.Users[cachedNick].ChannelPrefix;
                        origNick = nickStatus + origNick;
                    }

                    var colorIt = false;
                    // Known users come from the server's user table; an unknown nick gets a new
                    // User for this line, so icon and color lookups still have a Nick and a Mask.
                    if (formWindow.Server != null && formWindow.Server.Users.ContainsKey(cachedNick))
                    {
                        user = formWindow.Server.Users[cachedNick];
                    }
                    else
                    {
                        user = new User(cachedNick, formWindow.Server);
                    }
                    // Get user nick icon
                    if (NicklistIcons.ShowNicklistIcons)
                    {
                        // When an icon image is found, $nickicon expands to the nick between two
                        // NickIconChar markers; otherwise it expands to nothing.
                        var imageItem = NicklistIcons.FindNickIcon(user.Nick, user.Mask, nickStatus,
                                                                  channel != null ? channel.Name : string.Empty,
                                                                  NickItemMethod.Message, -1, formWindow.Server, (int) formWindow.TextView.ImageHeight);
                        if (imageItem != null && imageItem.Image != null)
                        {
                            cachedNickIcon = Constants.NickIconChar + user.Nick + Constants.NickIconChar;
                        }
                    }

                    var doRandomColor = false;
                    // Get user nick colors
                    if (NicklistColors.UseNickColors)
                    {
                        // A matching nick item either asks for a random color, gives an RGB color
                        // or gives a palette color, checked in that order. With ColorEntireLine
                        // the color goes to the whole line and specialLine is set; otherwise it is
                        // wrapped around the nick only.
                        var nickItem = NicklistColors.FindNickColor(user.Nick, user.Mask, nickStatus,
                                                                    channel != null ? channel.Name : string.Empty,
                                                                    NickItemMethod.Message, -1, formWindow.Server);
                        if (nickItem != null)
                        {
                            if (nickItem.RandomColor)
                            {
                                doRandomColor = true;
                            }
                            else if (!string.IsNullOrEmpty(nickItem.RgbColor))
                            {
                                colorIt = true;
                                cachedNickColor2 = nickItem.RgbColor;
                                if (NicklistColors.ColorEntireLine)
                                {
                                    specialLine = true;
                                    lineBackColor = nickItem.RgbColor;
                                    if (!string.IsNullOrEmpty(nickItem.RgbBackColor))
                                    {
                                        // The item's RGB background is registered in the palette
                                        // and used by its index; otherwise the item's palette
                                        // background is used when it is set.
                                        backgroundColor = CacheColor(nickItem.RgbBackColor);
                                    }
                                    else if (nickItem.BackColor > -1)
                                    {
                                        backgroundColor = nickItem.BackColor;
                                    }
                                }
                                else
                                {
                                    // BackColor is passed plus one, so an unset -1 arrives as 0
                                    // and fails the > 0 test in FormatColors.
                                    userNick = FormatColors(userNick, nickItem.Color, nickItem.RgbColor, nickItem.BackColor + 1, nickItem.RgbBackColor);
                                    origNick = FormatColors(origNick, nickItem.Color, nickItem.RgbColor, nickItem.BackColor + 1, nickItem.RgbBackColor);
                                }
                                if (NicklistColors.ColorEntireLine)
                                {
                                    if (!string.IsNullOrEmpty(nickItem.RgbBackColor))
                                    {
                                        backgroundColor = CacheColor(nickItem.RgbBackColor);
                                    }
                                    else if (nickItem.BackColor > -1)
                                    {
                                        backgroundColor = nickItem.BackColor;
                                    }
                                }
                            }
                            else if (nickItem.Color > -1)
                            {
                                colorIt = true;
                                cachedNickColor = Strings.ColorPad(nickItem.Color);
                                if (NicklistColors.ColorEntireLine)
                                {
                                    specialLine = true;
                                    lineColor2 = nickItem.Color;
                                    if (!string.IsNullOrEmpty(nickItem.RgbBackColor))
                                    {
                                        backgroundColor = CacheColor(nickItem.RgbBackColor);
                                    }
                                    else if (nickItem.BackColor > -1)
                                    {
                                        backgroundColor = nickItem.BackColor;
                                    }
                                }
                                else
                                {
                                    userNick = FormatColors(userNick, nickItem.Color, nickItem.RgbColor, nickItem.BackColor + 1, nickItem.RgbBackColor);
                                    origNick = FormatColors(origNick, nickItem.Color, nickItem.RgbColor, nickItem.BackColor + 1, nickItem.RgbBackColor);
                                }
                            }
                            // A non-regular font style from the item is kept and applied later,
                            // either as control codes around the nick or, for entire-line
                            // coloring, through Strings.StripControlCodes with the style flags.
                            if (nickItem.FontStyle != FontStyle.Regular)
                            {
                                fontStyle = nickItem.FontStyle;
                            }
                        }
                        // Called whenever nick colors are enabled, whether or not an item matched.
                        NicklistColors.ResetNickColor(user.Mask, nickStatus, formWindow);
                    }
                    // Random Nick Colors
                    if (!isYou && (!colorIt || doRandomColor) && NicklistColors.UseRandomNickColors &&
                        (NicklistColors.NickItemsMethod & NickItemMethod.Message) == NickItemMethod.Message)
                    {
                        // Random colors apply to other people's lines only when no fixed color was
                        // set or the item asked for random, and the random feature covers
                        // messages. The line must also be a plain user message or emote; MsgUser
                        // combined with MsgNoHighlight does not pass this equality test.
                        if (messageType == MessageType.MsgUser || messageType == MessageType.MsgEmote)
                        {
                            // Color entire lines
                            if (NicklistColors.ColorEntireLine)
                            {
                                specialLine = true;
                                // Rgb names?
                                if (NicklistColors.UseRgbRandomNickColors)
                                {
                                    // The RGB random color is reversed when it and the view
                                    // background are both at or above 130 brightness, or both at
                                    // or below it; a nick brightness of 200 on a background of 240
                                    // is reversed, 60 on 240 is not.
                                    var c = user.NickColor2;
                                    var check = Drawing.PerceivedBrightness(c);
                                    var check2 = Drawing.PerceivedBrightness(formWindow.TextView.BackColor);
                                    // Check and fix bad colors against background
                                    if (check >= 130 && check2 >= 130 || check <= 130 && check2 <= 130)
                                    {
                                        c = Drawing.ReverseColor(c);
                                    }
                                    // ToHtmlColor's leading '#' is dropped, so the value fits the
                                    // hex form that follows \x0004 and is stored in lineBackColor.
                                    cachedNickColor2 = Strings.ToHtmlColor(c).Substring(1);
                                    lineBackColor = Strings.ToHtmlColor(c).Substring(1);
                                }
                                else
                                {
                                    cachedNickColor = Strings.ColorPad(user.NickColor);
                                    lineColor2 = user.NickColor;
                                }
                            }
                            else
                            {
                                if (NicklistColors.UseRgbRandomNickColors)
                                {
                                    var c = user.NickColor2;
                                    var check = Drawing.PerceivedBrightness(c);
                                    var check2 = Drawing.PerceivedBrightness(formWindow.TextView.BackColor);
                                    // Check and fix bad colors against background
                                    if (check >= 130 && check2 >= 130 || check <= 130 && check2 <= 130)
                                    {
                                        c = Drawing.ReverseColor(c);
                                    }
                                    cachedNickColor2 = Strings.ToHtmlColor(c).Substring(1);
                                    // The nick is placed between \x0004 with the hex color and a
                                    // closing \x0003, so the color ends before the rest of the
                                    // prefix.
                                    userNick = '\x0004' + cachedNickColor2 + userNick + '\x0003';
                                    origNick = '\x0004' + cachedNickColor2 + origNick + '\x0003';
                                }
                                else
                                {
                                    // Stop from affecting whole nick
                                    cachedNickColor = Strings.ColorPad(user.NickColor);
                                    // Same for palette colors: \x0003 with the ColorPad index
                                    // opens the color and a bare \x0003 closes it.
                                    userNick = '\x0003' + Strings.ColorPad(user.NickColor) + userNick + '\x0003';
                                    origNick = '\x0003' + Strings.ColorPad(user.NickColor) + origNick + '\x0003';
                                }
                            }
                        }
                    }
                    // Turns the item's style into control codes placed on both sides of the nick:
                    // italic \x1D, bold \x02, underline \x1F, strikeout \x1E. For Bold|Italic bob
                    // becomes \x1D\x02bob\x1D\x02. fontStyle is then reset to Regular, so no
                    // whole-line style handling happens later.
                    if (fontStyle != FontStyle.Regular && !NicklistColors.ColorEntireLine)
                    {
                        var setFormat = string.Empty;
                        if ((fontStyle & FontStyle.Italic) == FontStyle.Italic)
                            setFormat += '\x001D';
                        if ((fontStyle & FontStyle.Bold) == FontStyle.Bold)
                            setFormat += '\x0002';
                        if ((fontStyle & FontStyle.Underline) == FontStyle.Underline)
                            setFormat += '\x001F';
                        if ((fontStyle & FontStyle.Strikeout) == FontStyle.Strikeout)
                            setFormat += '\x001E';
                        userNick = setFormat + userNick + setFormat;
                        origNick = setFormat + origNick + setFormat;
                        fontStyle = FontStyle.Regular;
                    }
                }
            }
            // Strip Control codes
            if (!isYou && StripControlCodes)
                text = Strings.StripAll(text);

            // Create link underline and parse lines to save
            var urlList = new List<Urls.UrlItem>();
            // Log playback lines skip URL parsing entirely. For other types urlList collects every
            // URL found and ParseUrl returns the styled text. Each URL is sent to the docking URL
            // list unless the line is hidden or NoLog, and the same list later feeds inline
            // images.
            switch (messageType)
            {
                case MessageType.MsgLog:
                case MessageType.MsgLog | MessageType.MsgNoHighlight:
                    break;
                default:
                    if (Links.CaptureLinks)
                    {
                        text = Urls.ParseUrl(text, Links.StyleLinks, Links.UseLinksColor, urlList);
                        if (!hide && !noLog)
                        {
                            // Add the links to the DockManager
                            for (int i = 0; i < urlList.Count; i++)
                            {
                                // Dock entry fields in order: formatted time, network or "Server",
                                // window name (the sender in private windows), the sender or the
                                // server host when there is no sender, and the URL without codes.
                                string[] urlInfo = {
                                                    Strings.StripAll(Date.FormatTime(true, DockManager.TimeFormat, date)).Trim(' '),
                                                    formWindow.Server == null ? "Server" : formWindow.Server.Network,
                                                    isPrivateWindow ? cachedNick : formWindow.WindowName,
                                                    string.IsNullOrEmpty(cachedNick) ? (formWindow.Server != null ? formWindow.Server.HostFromServ : string.Empty) : cachedNick,
                                                    Strings.StripAll(urlList[i].Url)
                                                };
                                Options.Options.MainForm.DockManager.AddUrl(urlInfo, formWindow.Server == null ? string.Empty : formWindow.Server.Network, Date.DateToUnixTime(date));
                            }
                        }
                        if (Links.StyleChannelLinks)
                        {
                            text = Urls.ParseChannelLink(text, Links.UseChannelLinksColor);
                        }
                    }
                break;
            }

            // For trigger people use cachedText
            var cachedText2 = Strings.StripAll(text);
            // cachedText2 holds the processed text with all codes stripped. Highlight matching,
            // the log under LogStripMirc and the highlight log use it, while text keeps its
            // formatting for display.
            switch (messageType) {
                // Cases match exact flag combinations only; any other combination, such as MsgUser
                // with NoLog, matches no case and keeps an empty prefix and the Normal color.
                case MessageType.MsgServer:
                case MessageType.MsgServer | MessageType.MsgNoHighlight: {
                    formWindowColor = WindowColorEnum.System;
                    // System lines take the caller's lineColor when one is given, and a caller
                    // prefix over PrefixSys.
                    lineColor2 = lineColor > -1 ? lineColor : ColorOptions.GetEventColor(EventNameColors.System);
                    tt = !string.IsNullOrEmpty(messagePrefix) ? messagePrefix : PrefixSys.Replace("$imagechar", Constants.EmoticonChar + "");
                    break;
                }
                case MessageType.MsgUser:
                case MessageType.MsgUser | MessageType.MsgNoHighlight: {
                    formWindowColor = WindowColorEnum.Message;
                    // Your own messages get the Your color unless an entire-line nick color has
                    // already set the line color.
                    if (isYou && !specialLine) {
                        lineColor2 = ColorOptions.GetEventColor(EventNameColors.Your);
                    }

                    // Highlights are checked only outside the server window, for other people's
                    // lines and when neither window nor sender is on the ignore list. IsHighlight
                    // may rewrite text and the line colors and style through its ref arguments. A
                    // failure is logged through Tools.SDebug and leaves highlight false.
                    if (!isOwnerWindow && Highlights.UseHighlight && !isYou && !ignoreHighlight) {
                        // The sound flag is true only when sound is not muted, highlight sounds
                        // are on, FocusedSound is off or the app is inactive, and also the app is
                        // inactive, PlayActiveSound is on or this window is not the selected one.
                        try {
                            //*** Highlight message
                            highlight = Highlights.IsHighlight(cachedNick, ref text, cachedText2,
                                                      formWindow,
                                                      (!SoundOptions.MuteSound &&
                                                      Highlights.UseHighlightSounds &&
                                                      (!Highlights.FocusedSound ||
                                                       !Options.Options.MainForm.IsActive) &&
                                                      (!Options.Options.MainForm.IsActive ||
                                                       Highlights.PlayActiveSound ||
                                                       !Strings.Compare(WindowControl.SelectedWindow, formWindow.Name,
                                                                     true))),
                                                      Highlights.Flash, formWindow.Server,
                                                      Scripting.Scripting.FindChannel(formWindow),
                                                      formWindow.Server != null &&
                                                      formWindow.Server.Users.ContainsKey(cachedNick)
                                                          ? formWindow.Server.Users[cachedNick]
                                                          : null, ref lineColor2,
                                                      ref lineBackColor, ref backgroundColor, ref fontStyle);
                        }
                        catch (Exception ex) {
                            Tools.SDebug("Highlight: " + ex.Message);
                        }
                        if (highlight) {
                            formWindowColor = WindowColorEnum.Highlight;
                        }
                    }

                    // Modify the nick text
                    if (snotice) {
                        // Placeholders that start with $nick ($nickicon, $nickcolor) are replaced
                        // before the bare $nick, which would otherwise consume their first part.
                        // With the default PrefixUser \x02<$pnick>\x02 an op bob gives
                        // \x02<@bob>\x02, plus any icon, color or style codes added above.
                        tt =
                            messagePrefix.Replace("$nickicon", cachedNickIcon)
                                         .Replace("$status", nickStatus)            // Channel status / nickprefix
                                         .Replace("$nnick", Strings.StripColors(userNick))
                                         .Replace("$user", userNick)                // Full user data
                                         .Replace("$imagechar", Constants.EmoticonChar + "") // inline image char
                                         .Replace("$nickcolor", cachedNickColor)
                                         .Replace("$rgbnickcolor", cachedNickColor2)
                                         .Replace("$linecolor", Strings.ColorPad(lineColor2))
                                         .Replace("$rgblinecolor", lineBackColor)
                                         .Replace("$pnick", cachedNickIcon + origNick)
                                         .Replace("$nick", userNick) // Undetermined reply format, just nick
                                         .Replace("$target", formWindow.WindowName);
                    }
                    else {
                        tt =
                            PrefixUser.Replace("$nickicon", cachedNickIcon)
                                      .Replace("$status", nickStatus)               // Channel status / nickprefix
                                      .Replace("$nnick", Strings.StripColors(userNick))
                                      .Replace("$user", userNick)                   // Full user data
                                      .Replace("$imagechar", Constants.EmoticonChar + "")    // inline image char
                                      .Replace("$nickcolor", cachedNickColor)
                                      .Replace("$rgbnickcolor", cachedNickColor2)
                                      .Replace("$linecolor", Strings.ColorPad(lineColor2))
                                      .Replace("$rgblinecolor", lineBackColor)
                                      .Replace("$pnick", cachedNickIcon + origNick)
                                      .Replace("$nick", userNick)                   // Undetermined reply format, just nick
                                      .Replace("$target", formWindow.WindowName);
                    }
                    // Nicks of other channel members inside the message text are colored by the
                    // same rules through ColorNicks.
                    if (NicklistColors.ShowNickColors) {
                        text = ColorNicks(text, formWindow, nickStatus, channel, messageType);
                    }
                    break;

                }
                case MessageType.MsgEmote:
                case MessageType.MsgEmote | MessageType.MsgNoHighlight: {
                    formWindowColor = WindowColorEnum.Message;
                    // Emotes always take the Action color, replacing any entire-line nick palette
                    // color set earlier, and drop the nick's RGB line color when ColorEntireLine
                    // is on.
                    lineColor2 = ColorOptions.GetEventColor(EventNameColors.Action);
                    if (NicklistColors.ColorEntireLine) {
                        lineBackColor = string.Empty;
                    }

                    if (!isOwnerWindow && Highlights.UseHighlight && !isYou && !ignoreHighlight) {
                        try {
                            // Highlight message
                            highlight = Highlights.IsHighlight(cachedNick, ref text, cachedText2,
                                                      formWindow,
                                                      (!SoundOptions.MuteSound &&
                                                      Highlights.UseHighlightSounds &&
                                                      (!Highlights.FocusedSound ||
                                                       !Options.Options.MainForm.IsActive) &&
                                                      (!Options.Options.MainForm.IsActive ||
                                                       Highlights.PlayActiveSound ||
                                                       !Strings.Compare(WindowControl.SelectedWindow, formWindow.Name,
                                                                     true))),
                                                      Highlights.Flash, formWindow.Server,
                                                      Scripting.Scripting.FindChannel(formWindow),
                                                      formWindow.Server != null &&
                                                      formWindow.Server.Users.ContainsKey(cachedNick)
                                                          ? formWindow.Server.Users[cachedNick]
                                                          : null, ref lineColor2,
                                                      ref lineBackColor, ref backgroundColor, ref fontStyle);
                        }
                        catch (Exception ex) {
                            Tools.SDebug("Highlight2: " + ex.Message);
                        }
                        if (highlight) {
                            formWindowColor = WindowColorEnum.Highlight;
                        }
                    }

                    // Modify the nick text
                    if (snotice) {
                        tt =
                            messagePrefix.Replace("$nickicon", cachedNickIcon)
                                         .Replace("$status", nickStatus)            // Channel status / nickprefix
                                         .Replace("$nnick", Strings.StripColors(userNick))
                                         .Replace("$user", userNick)                // Full user data
                                         .Replace("$imagechar", Constants.EmoticonChar + "") // inline image char
                                         .Replace("$nickcolor", cachedNickColor)
                                         .Replace("$rgbnickcolor", cachedNickColor2)
                                         .Replace("$linecolor", Strings.ColorPad(lineColor2))
                                         .Replace("$rgblinecolor", lineBackColor)
                                         .Replace("$pnick", cachedNickIcon + origNick)
                                         .Replace("$nick", userNick)                // Undetermined reply format, just nick
                                         .Replace("$target", formWindow.WindowName);
                    }
                    else {
                        // With the default PrefixEmote \x02* $pnick\x02 the line starts with a
                        // bold '* bob' before the action text.
                        tt =
                            PrefixEmote.Replace("$nickicon", cachedNickIcon)
                                       .Replace("$status", nickStatus)              // Channel status / nickprefix
                                       .Replace("$nnick", Strings.StripColors(userNick))
                                       .Replace("$user", userNick)                  // Full user data
                                       .Replace("$imagechar", Constants.EmoticonChar + "")   // inline image char
                                       .Replace("$nickcolor", cachedNickColor)
                                       .Replace("$rgbnickcolor", cachedNickColor2)
                                       .Replace("$linecolor", Strings.ColorPad(lineColor2))
                                       .Replace("$rgblinecolor", lineBackColor)
                                       .Replace("$pnick", cachedNickIcon + origNick)
                                       .Replace("$nick", userNick)                  // Undetermined reply format, just nick
                                       .Replace("$target", formWindow.WindowName);
                    }
                    if (NicklistColors.ShowNickColors) {
                        text = ColorNicks(text, formWindow, nickStatus, channel, messageType);
                    }
                    break;
                }
                case MessageType.MsgCtcp:
                case MessageType.MsgCtcp | MessageType.MsgNoHighlight: {
                    // CTCP, wallops, notice and log lines color the window as Server in the server
                    // window and as System elsewhere.
                    formWindowColor = isOwnerWindow ? WindowColorEnum.Server : WindowColorEnum.System;
                    lineColor2 = ColorOptions.GetEventColor(EventNameColors.Ctcp);
                    tt = PrefixCtcp.Replace("$imagechar", Constants.EmoticonChar + "");
                    break;
                }
                case MessageType.MsgWallops:
                case MessageType.MsgWallops | MessageType.MsgNoHighlight: {
                    formWindowColor = isOwnerWindow ? WindowColorEnum.Server : WindowColorEnum.System;
                    lineColor2 = ColorOptions.GetEventColor(EventNameColors.Notice);
                    // The wallops prefix is the sender between exclamation marks, e.g. !bob!, or
                    // nothing when there is no sender.
                    tt = (!string.IsNullOrEmpty(userNick)
                            ? string.Format("!{0}!", userNick)
                            : string.Empty);
                    break;
                }
                case MessageType.MsgNotice:
                case MessageType.MsgNotice | MessageType.MsgNoHighlight:
                // Notice with NoLog is matched as well; the highlight alert further down inserts
                // exactly this combination, so it gets the notice color and its prefix as passed.
                case MessageType.MsgNotice | MessageType.NoLog: {
                    formWindowColor = isOwnerWindow ? WindowColorEnum.Server : WindowColorEnum.System;
                    lineColor2 = ColorOptions.GetEventColor(EventNameColors.Notice);
                    tt = messagePrefix;
                    break;
                }
                case MessageType.MsgClient:
                case MessageType.MsgClient | MessageType.MsgNoHighlight: {
                    formWindowColor = WindowColorEnum.System;
                    lineColor2 = lineColor > -1 ? lineColor : ColorOptions.GetEventColor(EventNameColors.Client);
                    tt = PrefixSys.Replace("$imagechar", Constants.EmoticonChar + "");
                    break;
                }
                case MessageType.MsgLog:
                case MessageType.MsgLog | MessageType.MsgNoHighlight: {
                    formWindowColor = isOwnerWindow ? WindowColorEnum.Server : WindowColorEnum.System;
                    // Log playback lines get no prefix at all; the caller's color applies,
                    // otherwise the Client color.
                    lineColor2 = lineColor > -1 ? lineColor : ColorOptions.GetEventColor(EventNameColors.Client);
                    break;
                }
            }

            // Change stored line color?
            if (fontStyle != FontStyle.Regular) {
                // A style left over from a highlight or an entire-line nick color is passed to
                // Strings.StripControlCodes for the text with false as the last argument, while
                // the prefixes further down pass true.
                text = Strings.StripControlCodes(text,
                                                 (fontStyle & FontStyle.Bold) == FontStyle.Bold,
                                                 (fontStyle & FontStyle.Italic) == FontStyle.Italic,
                                                 (fontStyle & FontStyle.Underline) == FontStyle.Underline,
                                                 (fontStyle & FontStyle.Strikeout) == FontStyle.Strikeout, false);
            }

            // Logging?
            switch (messageType) {
                // Log playback lines are never written to the log again. Everything else is logged
                // when a server exists, the line is not NoLog and Logging.LogLine allows this
                // event and hide state.
                case MessageType.MsgLog:
                case MessageType.MsgLog | MessageType.MsgNoHighlight:
                    // No logging until this message is displayed by reloading logs
                    break;
                default:
                    if (formWindow.Server != null && !noLog && Logging.LogLine(eventName, hide)) {
                        // The log line is built outward from the prefix: codes are stripped, the
                        // result is wrapped in nick-column markers, the time is prepended and then
                        // the line color. With every option on the result is the color code, time,
                        // space, marker, <bob>, marker, then a space and the text.
                        var logText = tt;
                        if (Logging.LogStripMirc)
                        {
                            logText = Strings.StripAll(tt);
                        }
                        // Add prefix and pad with nick column seperator?
                        if (Logging.LogNickcolumn)
                        {
                            logText = Constants.NickColumnChar + logText + Constants.NickColumnChar;
                        }
                        if (Logging.LogUseTimestamp)
                        {
                            // LogServerTime uses the message's own date, already converted to
                            // local time; otherwise the time of writing is used.
                            logText = string.Format("{0} {1}", Date.FixTime(Logging.LogTimeFormat, Logging.LogServerTime ? date : DateTime.Now), logText);
                        }
                        if (Logging.LogUseLineColors)
                        {
                            if (!string.IsNullOrEmpty(lineBackColor))
                            {
                                // An RGB line color is written as \x4 and its hex digits and takes
                                // precedence over the palette color.
                                logText = '\x4'.ToString() + lineBackColor + logText;
                            }
                            else
                            {
                                logText = '\x3'.ToString() + Strings.ColorPad(lineColor2) + logText;
                            }
                        }
                        if (fontStyle != FontStyle.Regular)
                        {
                            logText = Strings.StripControlCodes(logText,
                                                             (fontStyle & FontStyle.Bold) == FontStyle.Bold,
                                                             (fontStyle & FontStyle.Italic) == FontStyle.Italic,
                                                             (fontStyle & FontStyle.Underline) == FontStyle.Underline,
                                                            (fontStyle & FontStyle.Strikeout) == FontStyle.Strikeout, true);
                        }
                        // Under LogStripMirc the stripped text goes with the stripped prefix;
                        // otherwise the formatted text is logged.
                        Logging.Logline(logText + " " + (Logging.LogStripMirc ? cachedText2 : text), formWindow);
                    }
                    break;
            }

            // Create line marker string
            var cleanPrefix = tt;
            // markerPrefix places the prefix between two NickColumnChar markers plus a space. Its
            // starting value is an empty pair, so the nick column still exists for a user line
            // whose repeated nick is hidden.
            var markerPrefix = Constants.NickColumnChar + "" + Constants.NickColumnChar;
            if (!string.IsNullOrEmpty(tt)) {
                // For user messages the prefix is left out only when IgnoreNick is on and
                // NickStatus found the same speaker as on the last line; other types always keep
                // their prefix.
                if ((messageType & MessageType.MsgUser) == MessageType.MsgUser) {
                    // Settings for nicks that shouldn't be seen as last nick seen
                    if (!IgnoreNick | seenLast) {
                        markerPrefix = Constants.NickColumnChar + tt + Constants.NickColumnChar + " ";
                    }
                }
                else {
                    markerPrefix = Constants.NickColumnChar + tt + Constants.NickColumnChar + " ";
                }
                // Add a space after the prefix
                tt = tt + " ";
            }

            // Message types shown as messages in the docking panels
            var isMessage = messageType == MessageType.MsgUser || messageType == MessageType.MsgEmote || messageType == MessageType.MsgClient ||
                            messageType == MessageType.MsgCtcp || (messageType & MessageType.MsgNotice) == MessageType.MsgNotice || messageType == MessageType.MsgWallops;

            // Channel message?
            if (!hide && isMessage && DockManager.ShowMessages == 0 || !isMessage && Options.Options.MainForm.DockManager.ShowEvent(eventName, hide)) {
                // The condition groups as (!hide && isMessage && ShowMessages == 0) || (!isMessage
                // && ShowEvent(eventName, hide)): message types reach the docking panels when
                // ShowMessages is 0, other lines when ShowEvent agrees. Notices count as messages
                // in any flag combination, the other types only as plain values, so
                // MsgUser|MsgNoHighlight is treated as an event.
                switch (messageType) {
                    case MessageType.MsgLog:
                    // Log playback and no-highlight client lines never reach the docking panels,
                    // and NoLog lines are skipped inside.
                    case MessageType.MsgClient | MessageType.MsgNoHighlight:
                        break;
                    default:
                        if (!noLog) {
                            if (formWindow.WindowType == WindowType.Channel) {
                                // The channel dock text is the optional timestamp, a separator
                                // character, the network and channel name passed through
                                // BoldiFyText, ': ', the prefix and another separator; the message
                                // text is passed separately.
                                var dockNetName = formWindow.Server != null
                                                      ? formWindow.Server.Network
                                                      : "Server";
                                // Channel always has a network name
                                var dockText = (DockManager.ChannelTimestamp
                                                    ? Date.FormatTime(DockManager.ChannelTimestamp, TimeFormat, DateTime.Now)
                                                    : string.Empty) + '\xE210' +
                                               Options.Options.BoldiFyText((DockManager.ChannelNetwork
                                                                               ? dockNetName + " - "
                                                                               : string.Empty) + formWindow.WindowName) +
                                               ": " + cleanPrefix + '\xE210' + " ";
                                if (fontStyle != FontStyle.Regular) {
                                    dockText = Strings.StripControlCodes(dockText,
                                                                         (fontStyle & FontStyle.Bold) ==
                                                                         FontStyle.Bold,
                                                                         (fontStyle & FontStyle.Italic) ==
                                                                         FontStyle.Italic,
                                                                         (fontStyle & FontStyle.Underline) ==
                                                                         FontStyle.Underline,
                                                                         (fontStyle & FontStyle.Strikeout) ==
                                                                         FontStyle.Strikeout, true);
                                }
                                // Colors are passed as palette indexes: lineColor2 cast to short,
                                // and the RGB line color registered through CacheColor, or -1 when
                                // there is none.
                                Options.Options.MainForm.DockManager.AddChannelMessage(dockText, text,
                                                                                       formWindow.WindowName,
                                                                                       formWindow.Server.Network,
                                                                                       cachedNick,
                                                                                       formWindow.Name,
                                                                                       (short) lineColor2,
                                                                                       string.IsNullOrEmpty(lineBackColor)
                                                                                           ? (short) -1
                                                                                           : CacheColor(lineBackColor));
                            }
                            else if (formWindow.WindowType == WindowType.Server && formWindow.Server != null) {
                                // Server lines are labelled with the network name, or with the
                                // host while the network is empty.
                                var netName = !string.IsNullOrEmpty(formWindow.Server.Network)
                                                  ? formWindow.Server.Network
                                                  : formWindow.Server.Host;

                                var dockText = (DockManager.ServerTimestamp
                                                    ? Date.FormatTime(DockManager.ServerTimestamp, TimeFormat,
                                                                      DateTime.Now)
                                                    : string.Empty) + '\xE210' +
                                               (DockManager.ServerNetwork ? netName + ": " : string.Empty) + cleanPrefix +
                                               '\xE210' + " ";

                                Options.Options.MainForm.DockManager.AddServerMessage(dockText, text, netName,
                                                                                      (short) lineColor2,
                                                                                      string.IsNullOrEmpty(
                                                                                          lineBackColor)
                                                                                          ? (short) -1
                                                                                          : CacheColor(
                                                                                              lineBackColor));
                            }
                            }
                        break;
                }
            }

            // Insert into the textbox
            if (!formWindow.Disposing && !hide) {
                // uins is true when a resolved sender is ignored for inline images; lines without
                // a resolved user never set it. It decides below whether urlList reaches AddLine.
                var uins = ((user != null) && IrcClient.CheckIgnore(user.Mask, IgnoreFlags.InlineImages,
                                                         formWindow.Server, formWindow.WindowType == WindowType.Channel
                                                                                ? formWindow.WindowName
                                                                                : string.Empty, cachedText));

                // Check emoticons
                if (Emoticons.EmoticonsInWindow(formWindow)) 
                {
                // Emoticons are replaced only in user, emote and notice lines, in windows that
                // allow them, and only when the resolved sender is not ignored for emoticons;
                // lines without a resolved user are always replaced.
                if ((messageType == MessageType.MsgEmote || messageType == MessageType.MsgUser ||
                     (messageType & MessageType.MsgNotice) == MessageType.MsgNotice))
                {
                        if (user == null || !IrcClient.CheckIgnore(user.Mask, IgnoreFlags.Emoticons, formWindow.Server, formWindow.WindowType == WindowType.Channel
                                                                                            ? formWindow.WindowName
                                                                                            : string.Empty, cachedText))
                        {
                        text = Emoticons.Replace(text);
                    }
                }
                }

                // Log playback lines get the marker prefix but no timestamp; other lines get
                // timestamp, marker prefix and text. A remaining style is passed to
                // StripControlCodes for the prepended part only, with true as its last argument.
                switch (messageType) {
                    case MessageType.MsgLog:
                    case MessageType.MsgLog | MessageType.MsgNoHighlight:
                        // No timestamp
                        if (fontStyle != FontStyle.Regular) {
                            text = (Strings.StripControlCodes(markerPrefix,
                                                              (fontStyle & FontStyle.Bold) == FontStyle.Bold,
                                                              (fontStyle & FontStyle.Italic) == FontStyle.Italic,
                                                              (fontStyle & FontStyle.Underline) == FontStyle.Underline,
                                                              (fontStyle & FontStyle.Strikeout) == FontStyle.Strikeout,
                                                              true) + text);
                        }
                        else {
                            text = markerPrefix + text;
                        }
                        break;

                    default:
                        if (fontStyle != FontStyle.Regular) {
                            text = Strings.StripControlCodes(timestamp + markerPrefix,
                                                             (fontStyle & FontStyle.Bold) == FontStyle.Bold,
                                                             (fontStyle & FontStyle.Italic) == FontStyle.Italic,
                                                             (fontStyle & FontStyle.Underline) == FontStyle.Underline,
                                                             (fontStyle & FontStyle.Strikeout) == FontStyle.Strikeout,
                                                             true)
                                   + text;
                        }
                        else {
                            text = timestamp + markerPrefix + text;
                        }
                        break;
                }

                // AddLine gets the composed text, the palette line color, the cached RGB line
                // color or -1, the background index, and the URL list only when inline images are
                // allowed in the window and the sender is not ignored for them.
                formWindow.TextView.AddLine(text, -1, true,
                                            (short)lineColor2,
                                            string.IsNullOrEmpty(lineBackColor)
                                                ? (short)-1
                                                : CacheColor(lineBackColor),
                                            (short)backgroundColor,
                                            uins || !InlineImages.InlineImagesInWindow(formWindow) ?
                                            null : urlList, false);

            }

            // Check if we should update highlight / private log windows
            if (hide || (messageType & MessageType.MsgNoHighlight) == MessageType.MsgNoHighlight || formWindow.ZncPlayback || Strings.Compare("***", cachedNick, false))
            {
                // Hidden lines, no-highlight lines, lines in a window in playback state and lines
                // from the *** pseudo-nick stop here: they get no highlight log, away reply,
                // unread count or flashing.
                return;
            }
            // The highlight log entry uses the same field layout as the docked URL entry, with the
            // stripped message in the last field.
            if (highlight)
            {
                // Add to Highlight log window
                string[] highlightInfo = { Strings.StripAll(Date.FormatTime(true, DockManager.TimeFormat, date)).Trim(' '), formWindow.Server.Network, 
                    isPrivateWindow ? cachedNick : formWindow.WindowName, cachedNick, Strings.StripAll(cachedText2) };
                Options.Options.MainForm.DockManager.AddHighlight(highlightInfo, formWindow.Server.Network, Date.DateToUnixTime(date));
            }

            // In a channel, a highlight while the server is marked away lets Away.CheckSendMessage
            // decide on a reply to the sender.
            if (highlight && !isPrivateWindow && Away.Away.UseAway && formWindow.Server.Away)
            {
                Away.Away.CheckSendMessage(formWindow.Server, cachedNick, false);
            }

            // Set Window Color
            if ((formWindow.IsMdiChild && !Options.Options.MainForm.IsActive) || !formWindow.IsActive)
            {
                // The unread count rises for lines arriving while the window is not in view,
                // except system-colored lines when the tree bar shows only message counts. The
                // window color only rises along the enum order, so a highlight color is not
                // lowered by a later plain message.
                if (!GUI.Controls.Treebar.ShowOnlyMessagesCount || formWindowColor != WindowColorEnum.System)
                {
                    formWindow.UnreadMessages++;
                }

                if (formWindow.WindowColor < formWindowColor)
                {
                    formWindow.WindowColor = formWindowColor;
                }
            }

            // Animate taskbar icon
            if (TrayIconOptions.AnimateChannel(formWindow) && !highlight && !ignoreHighlight)
            {
                // The tray icon animates for user and emote lines when the channel allows it and
                // the line is neither a highlight nor ignored, provided the window is out of view:
                // an MDI child while the app is inactive, or a non-MDI window that is not
                // selected.
                if (messageType == MessageType.MsgUser || messageType == MessageType.MsgEmote)
                {
                    if (formWindow.IsMdiChild && !Options.Options.MainForm.IsActive || !formWindow.IsMdiChild && !isSelected)
                    {
                        Options.Options.MainForm.AnimateIcon = true;
                    }
                }
            }

            // Flash Window
            if (highlight || (isPrivateWindow && !ignoreHighlight && (messageType == MessageType.MsgUser || messageType == MessageType.MsgEmote)))
            {
                // This block runs for highlights and for user or emote lines in private windows
                // not on the ignore list; flashing starts only when the app or the window is
                // inactive.
                if (!formWindow.IsFlashing && (!Options.Options.MainForm.IsActive || !formWindow.IsActive))
                {
                    formWindow.IsFlashing = true;
                }

                if (formWindow.IsMdiChild && !Options.Options.MainForm.IsActive || !formWindow.IsMdiChild && !isSelected)
                {
                    // Channel highlights animate the icon when Options.AnimateIcon is on; private
                    // lines do so through AnimatePrivate, and only when they are not highlights.
                    if ((!isPrivateWindow && highlight && Options.Options.AnimateIcon
                         || isPrivateWindow && !highlight && TrayIconOptions.AnimatePrivate(formWindow)))
                    {
                        Options.Options.MainForm.AnimateIcon = true;
                    }
                }

                if (!isSelected)
                {
                    if (Highlights.HighShowActive && highlight && formWindow.Server != null)
                    {
                        // Posts an alert into the selected window when that is not this one. The
                        // recursive Insert uses MsgNotice|NoLog, which never sets highlight and is
                        // neither user nor emote, so it cannot recurse again. \x000f after the
                        // text is the IRC plain-format code and closes its formatting before the
                        // network and window suffix.
                        Insert(string.Empty, messageTimestamp, "-" + Language.HighlightAlert + "-",
                                                 string.Format("{0}: {1} ({2}/{3})", cachedNick, cachedText +
                                                     "\x000f", string.IsNullOrEmpty(formWindow.Server.Network)
                                                                   ? formWindow.Server.Host : formWindow.Server.Network, isPrivateWindow ? cachedNick : formWindow.WindowName),
                                                 WindowControl.SelectedWindow, (MessageType.MsgNotice | MessageType.NoLog), -1, DateTime.UtcNow);
                    }

                    // The window name is added to HighlightedWindows once, however many highlights
                    // arrive.
                    if (!Options.Options.HighlightedWindows.Contains(window))
                    {
                        Options.Options.HighlightedWindows.Add(window);
                    }
                }


                // WHOIS on highlight in channels: the first highlight from a nick records the time
                // and sends the query; later ones send it only when the recorded time is more than
                // 10 minutes old. WhoisSent is set on the server before each send.
                if (!isOwnerWindow && !isPrivateWindow && Options.Options.WhoisOnHighlight)
                {
                    if (Options.Options.LastWhois.ContainsKey(cachedNick))
                    {
                        if (Options.Options.LastWhois[cachedNick].AddMinutes(10) < DateTime.UtcNow)
                        {
                            formWindow.Server.WhoisSent = true;
                            formWindow.Server.SendRaw("WHOIS " + cachedNick + " " + cachedNick, false, true);
                        }
                    }
                    else
                    {
                        Options.Options.LastWhois.Add(cachedNick, DateTime.UtcNow);
                        formWindow.Server.WhoisSent = true;
                        formWindow.Server.SendRaw("WHOIS " + cachedNick + " " + cachedNick, false, true);
                    }
                }
            }

            // Flash the window for user messages and actions
            if ((messageType & MessageType.MsgUser) == MessageType.MsgUser || (messageType & MessageType.MsgEmote) == MessageType.MsgEmote)
            {
                // Reached only by lines that passed the early return above; the flag tests match
                // any combination that contains the user or emote bit.
                Highlights.FlashWindow(formWindow);
            }
        }

        #region Helper Method
        /// <summary>
        /// Set the global font
        /// </summary>
        internal static void SetFont(string font)
        {
            // Parses the font spec, compares its name, size and style with the current global font
            // and stores them. UpdateFonts(true) runs only on a real change and then overrides
            // per-view custom fonts as well.
            FontItem parsedFont = Fonts.ParseFont(font);
            bool changed = !Strings.Compare(parsedFont.Name, MessageFont, false) ||
                parsedFont.Size != MessageFontSize || parsedFont.FontStyle != MessageFontStyle;

            MessageFont = parsedFont.Name;
            MessageFontSize = parsedFont.Size;
            MessageFontStyle = parsedFont.FontStyle;

            if (changed) UpdateFonts(true);
        }

        /// <summary>
        /// Inverts a color when it matches the back color
        /// </summary>
        internal static Color InvertColor(Color color, Color backcolor)
        {
            // Only a color whose RGB equals the background's is changed: white becomes black, any
            // other color becomes its bitwise complement, e.g. (10, 20, 30) becomes (245, 235,
            // 225). Alpha is ignored in the match, and the result is always opaque, unmatched
            // colors included.
            if (color.R == backcolor.R && color.B == backcolor.B && color.G == backcolor.G)
            {
                try
                {
                    if (color.R == 255 && color.B == 255 && color.G == 255)
                        return Color.FromArgb(0, 0, 0);

                    return Color.FromArgb((byte)~color.R, (byte)~color.G, (byte)~color.B);
                }
                catch (Exception)
                {
                }
            }

            // No color match?
            return Color.FromArgb(color.R, color.G, color.B);
        }

        /// <summary>
        /// Custom windows first refresh text view, nick list and edit box unless each uses a custom
        /// font; a font the edit box rejects is ignored. Every non-Tool window's text view is then
        /// rebuilt: with reset false a custom-font view keeps its own font, otherwise the global
        /// font applies. The log viewer and raw log views always take the global font.
        /// </summary>
        internal static void UpdateFonts(bool reset)
        {
            // Change settings for all open windows
            foreach (FormWindow formWindow in WindowControl.Windows)
            {
                if (formWindow.WindowType == WindowType.Custom)
                {
                    if (formWindow.TextView != null && !formWindow.TextView.UseCustomFont)
                        formWindow.TextView.CreateFont(MessageFont, MessageFontSize, MessageFontStyle);
                    if (formWindow.Nicklist != null && !formWindow.Nicklist.UseCustomFont)
                        formWindow.Nicklist.CreateFont(MessageFont, MessageFontSize, MessageFontStyle);
                    if (formWindow.Editbox != null && !formWindow.Editbox.UseCustomFont)
                    {
                        try
                        {
                            formWindow.Editbox.Font = new Font(MessageFont, MessageFontSize, MessageFontStyle);
                        }
                        catch { }
                    }
                }

                // Custom windows pass through this block too, so their text view is rebuilt a
                // second time, and with reset true it gets the global font even when UseCustomFont
                // is set.
                if (formWindow.WindowType != WindowType.Tool)
                {
                    if (formWindow.TextView != null)
                    {
                        if (!reset && formWindow.TextView.UseCustomFont) { formWindow.TextView.CreateFont(formWindow.TextView.MessageFont, formWindow.TextView.MessageFontSize, formWindow.TextView.MessageFontStyle); }
                        else { formWindow.TextView.CreateFont(MessageFont, MessageFontSize, MessageFontStyle); }
                    }
                }
            }

            // Viewlog
            if (Options.Options.MainForm.LogForm != null &&
                Options.Options.MainForm.LogForm.ViewLogForm != null &&
                Options.Options.MainForm.LogForm.ViewLogForm.TextView != null)
            {
                Options.Options.MainForm.LogForm.ViewLogForm.TextView.CreateFont(MessageFont, MessageFontSize, MessageFontStyle);
            }

            // Raw Log
            if (Options.Options.MainForm.RawLog != null)
            {
                // Only TextView controls in the raw log panel are rebuilt; other controls fail the
                // as-cast and are skipped.
                for (int i = 0; i < Options.Options.MainForm.RawLog.Panel.Controls.Count; i++)
                {
                    GUI.Controls.TextView textView = Options.Options.MainForm.RawLog.Panel.Controls[i] as GUI.Controls.TextView;
                    if (textView != null) textView.CreateFont(MessageFont, MessageFontSize, MessageFontStyle);
                }
            }
        }

        #region FixColor
        /// <summary>
        /// Looks for a color with the same red and green whose blue value is absent from l. The
        /// downward scan from B - 1 to 1 is overwritten whenever the upward scan from B to 254
        /// finds one, so the upward result wins; for (10, 20, 30) not in l the result is (10, 20,
        /// 30) itself. A null list or no free value returns the default empty Color.
        /// </summary>
        private static Color FixColor(ICollection<Color> l, Color color)
        {
            var fixColor = new Color();
            if (l == null) return fixColor;

            // Get a really close color
            for (int i = color.B - 1; i > 0; i--)
                if (!l.Contains(Color.FromArgb(color.R, color.G, i)))
                {
                    fixColor = Color.FromArgb(color.R, color.G, i);
                    break;
                }

            // Get any color as close as possible
            for (int i = color.B; i < 255; i++)
                if (!l.Contains(Color.FromArgb(color.R, color.G, i)))
                {
                    fixColor = Color.FromArgb(color.R, color.G, i);
                    break;
                }

            return fixColor;
        }
        #endregion

        /// <summary>
        /// Wraps text in color codes and always closes with \x0003. An RGB foreground wins over a
        /// palette one: with an RGB background both go into one \x0004 code, while a palette
        /// background (&gt; 0) is carried first by a \x0003 code with foreground 0. A palette
        /// foreground with an RGB background writes \x0004000000 and the background, then the
        /// \x0003 color. No color returns the text unchanged.
        /// </summary>
        internal static string FormatColors(string text, int color, string rgbColor, int backColor, string rgbBackColor)
        {
            var formattedText = string.Empty;
            if (!string.IsNullOrEmpty(rgbColor))
            {
                if (!string.IsNullOrEmpty(rgbBackColor))
                {
                    formattedText += '\x0004' + rgbColor;
                    formattedText += ',' + rgbBackColor;
                }
                else if (backColor > 0)
                {
                    formattedText += '\x0003' + "0," + Strings.ColorPad(backColor);
                    formattedText += '\x0004' + rgbColor;
                }
                else
                {
                    formattedText += '\x0004'.ToString() + rgbColor;
                }
                formattedText += text + '\x0003';
            }
            else if (color > -1)
            {
                if (!string.IsNullOrEmpty(rgbBackColor))
                {
                    formattedText += '\x0004' + "000000," + rgbBackColor;
                    formattedText += '\x0003' + Strings.ColorPad(color);
                }
                else if (backColor > 0)
                {
                    formattedText += '\x0003' + Strings.ColorPad(color);
                    formattedText += ',' + Strings.ColorPad(backColor);
                }
                else
                {
                    // FormatColors("bob", 4, null, 0, null) takes this branch and gives \x0003,
                    // ColorPad(4), bob, \x0003.
                    formattedText += '\x0003' + Strings.ColorPad(color);
                }
                formattedText += text + '\x0003';
            }
            else
            {
                formattedText += text;
            }
            return formattedText;
        }

        /// <summary>
        /// Colors every word that Strings.FormatChannelNick resolves to a channel user, splitting
        /// on single spaces and joining back with them, so spacing is preserved. Words that are not
        /// nicks go to Highlights.GetFormat, which tracks the color and styles in effect; that
        /// color is reopened after each colored nick so the surrounding text keeps it.
        /// </summary>
        private static string ColorNicks(string text, FormWindow formWindow, string statusChar, Channel chan, MessageType messageType)
        {
            string[] splitByWhitespace = text.Split(' ');
            int previousNickColor = -1;
            int previousBackColor = -1;
            bool previousBold = false;
            bool previousItalics = false;
            bool previousUnderline = false;
            bool previousStrike = false;
            for (int spIndex = 0; spIndex < splitByWhitespace.Length; spIndex++)
            {
                string nextWord = splitByWhitespace[spIndex];
                string checkword = nextWord;
                ChannelUser user = Strings.FormatChannelNick(checkword, formWindow);
                if (user != null)
                {
                    // The nick is located inside the word so that punctuation stays outside the
                    // codes: for bob: p is 0 and checkword becomes bob.
                    int p = checkword.IndexOf(user.Nick, StringComparison.OrdinalIgnoreCase);
                    if (p > -1)
                    {
                        checkword = nextWord.Substring(p, user.Nick.Length);
                        // extra reopens the preceding color after the closing code: a palette
                        // index as ColorPad digits with an optional background, or for indexes
                        // above 99, the cached RGB colors, a \x4 hex code read from MessageColors.
                        string extra = previousNickColor > -1 ? Strings.ColorPad(previousNickColor) : string.Empty;
                        if (previousNickColor > 99) {
                        extra = '\x4' + Strings.ToHtmlColor(MessageColors[previousNickColor]).Substring(1);
                        if (previousBackColor > 99) {
                            extra += "," + Strings.ToHtmlColor(MessageColors[previousBackColor]).Substring(1);
                        }
                        }
                        else {
                            extra += previousBackColor > -1 ? "," + Strings.ColorPad(previousBackColor) : string.Empty;
                        }
                        // A fixed nick item color wins: an item with RGB goes through
                        // ColorNickRgb, one with a palette color through ColorNick, and one with
                        // neither leaves the word unchanged. Random colors are used only when no
                        // non-random item matched, and only in user and emote lines.
                        if (NicklistColors.UseNickColors)
                        {
                            NickItem nickItem = NicklistColors.FindNickColor(user.Nick, user.Mask,
                                                                     user.ChannelPrefix,
                                                                     chan != null ? chan.Name : string.Empty,
                                                                     NickItemMethod.Message, -1, formWindow.Server);
                            if (nickItem != null && !nickItem.RandomColor)
                            {
                                if (!string.IsNullOrEmpty(nickItem.RgbColor))
                                {
                                    splitByWhitespace[spIndex] = ColorNickRgb(nextWord, checkword, nickItem.RgbColor, extra);
                                    continue;
                                }
                                if (nickItem.Color > -1)
                                {
                                    splitByWhitespace[spIndex] = ColorNick(nextWord, checkword, nickItem.Color, extra);
                                }
                                continue;
                            }
                        }
                        // Random Nick Colors
                        if (NicklistColors.UseRandomNickColors &&
                            (NicklistColors.NickItemsMethod & NickItemMethod.Message) == NickItemMethod.Message)
                        {
                            if (messageType == MessageType.MsgUser || messageType == MessageType.MsgEmote)
                            {
                                if (NicklistColors.UseRgbRandomNickColors)
                                {
                                    var c = user.NickColor2;
                                    var check = Drawing.PerceivedBrightness(c);
                                    var check2 = Drawing.PerceivedBrightness(formWindow.TextView.BackColor);
                                    // Check and fix bad colors against background
                                    if (check >= 130 && check2 >= 130 || check <= 130 && check2 <= 130)
                                    {
                                        c = Drawing.ReverseColor(c);
                                    }
                                    splitByWhitespace[spIndex] = ColorNickRgb(nextWord, checkword, Strings.ToHtmlColor(c).Substring(1), extra);
                                }
                                else
                                {
                                    splitByWhitespace[spIndex] = ColorNick(nextWord, checkword, user.NickColor, extra);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // GetFormat scans the whole word and updates the running color and style
                    // state, so a color code in the text changes what extra reopens after the next
                    // nick.
                    Highlights.GetFormat(nextWord, nextWord.Length, ref previousNickColor, ref previousBackColor, ref previousBold, ref previousItalics, ref previousUnderline, ref previousStrike);
                }
            }
            return String.Join(" ", splitByWhitespace);
        }

        /// <summary>
        /// Replaces each case-insensitive occurrence of nick in checkword with \x3, the ColorPad
        /// color, the nick, a closing \x3 and extra; bob: with color 4 and no prior color gives
        /// \x3, ColorPad(4), bob, \x3 and then the colon.
        /// </summary>
        private static string ColorNick(string checkword, string nick, int nickColor, string extra)
        {
            return Strings.Replace(checkword, nick,
              '\x3'.ToString() + Strings.ColorPad(nickColor) +
              nick + '\x3'.ToString() + extra, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// RGB variant of ColorNick: it opens with \x4 and the hex color and closes with \x3
        /// followed by extra.
        /// </summary>
        private static string ColorNickRgb(string checkword, string nick, string c, string extra)
        {
            return Strings.Replace(checkword, nick, '\x4' + c +
              nick + '\x3'.ToString() + extra, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }
}
