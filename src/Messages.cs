/*
 * Formats chat lines into rich-text message boxes and, around that, handles logging, highlight
 * detection, window activity colors, sounds and alerts for each message. Insert is the main path:
 * it resolves the target window and server, writes a log line, escapes the text for RTF, adds nick
 * color and link markers, picks a colored prefix by message type, wraps everything in a small RTF
 * document, inserts or queues it, then raises alerts and records links. Encode and ToHexString
 * turn the escaped text into RTF character escapes. FixNickColor re-rolls nick colors that are too
 * close to one window color. FixRtf and FixColor build an RTF color-table string in which repeated
 * colors are nudged apart, and most settings are read from the static Options class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ZensaLix.GUI;

namespace ZensaLix
{
    public class Messages
    {
        /// <summary>
        /// Owner of every window, server, sidebar and alert call made by Insert; set once in the
        /// constructor and never replaced.
        /// </summary>
        private readonly MainForm mainForm;

        /// <summary>
        /// Uppercase digits indexed by nibble value, used by ToHexString so that byte 0xE9 becomes
        /// "E9".
        /// </summary>
        readonly char[] hexDigits = {
                                        '0', '1', '2', '3', '4', '5', '6', '7',
                                        '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'
                                    };

        public Messages(MainForm mainForm)
        {
            this.mainForm = mainForm;
        }

        /// <summary>
        /// Looks for a color with the same red and green but a different blue value that is not yet
        /// in l, and returns it. A null list, or no free value, gives the default Color, whose
        /// channels read as zero. Because the upward loop always runs after the downward one, a
        /// free value found upward replaces one found downward. Example: for (10,20,30) with
        /// (10,20,30) and (10,20,29) in l, the downward loop picks 28 but the upward loop then
        /// picks 31, which is returned.
        /// </summary>
        public static Color FixColor(IList l, Color color)
        {
            var newColor = new Color();

            if (l == null)
            {
                return newColor;
            }

            // Tries blue-1 down to 1; blue 0 is never tried, since the loop stops at i > 0.
            for (var i = (color.B - 1); i > 0; i--)
            {
                if (l.Contains(Color.FromArgb(color.R, color.G, i)))
                    continue;
                newColor = Color.FromArgb(color.R, color.G, i);
                break;
            }

            // Tries blue up to 254, starting at the original value itself, which is skipped only
            // when it is already in the list, as it is when called from FixRtf.
            for (var i = color.B; i < 255; i++)
            {
                if (l.Contains(Color.FromArgb(color.R, color.G, i)))
                    continue;
                newColor = Color.FromArgb(color.R, color.G, i);
                break;
            }
            return newColor;
        }

        /// <summary>
        /// Builds the body of an RTF color table from the Hashtable entries whose int keys are
        /// listed below, writing each as \redR\greenG\blueB; so the order of entries, not their
        /// keys, fixes their RTF index. A null table gives an empty string.
        /// </summary>
        public static string FixRtf(Hashtable colors)
        {
            if (colors == null)
            {
                return string.Empty;
            }
            var sb = new StringBuilder();

            // Colors already written, so that each later duplicate is replaced by a nudged color
            // differing from every earlier entry.
            var colorList = new List<Color>();

            // Keys are read as consecutive ints from 0 to Count-1, so a listed key above Count-1
            // is never reached even if present.
            for (var i = 0; i < colors.Count; i++)
            {
                // Keys 1-21, 31, 35, 37, 38 and 43-50 are used, 33 entries when Count exceeds 50.
                // When this string follows a leading ";" for slot 0, key 1 becomes \cf1, key 21
                // \cf21, key 31 \cf22, key 37 \cf24 and key 50 \cf33.
                if (i > 0 && i < 22 || i == 31 || i == 35 || i == 37 || i == 38 || (i > 42 && i < 51))
                {
                    Color color;
                    // A color equal to one already emitted goes through FixColor; if FixColor
                    // finds nothing free, Color.Empty is written as zeros and recorded as well.
                    if (colorList.Contains((Color)colors[i]))
                    {
                        color = FixColor(colorList, ((Color)colors[i]));
                    }
                    else
                    {
                        color = ((Color)colors[i]);
                    }
                    sb.Append("\\red");
                    sb.Append(color.R);
                    sb.Append("\\green");
                    sb.Append(color.G);
                    sb.Append("\\blue");
                    sb.Append(color.B);
                    sb.Append(';');
                    // The written color, not the original, is recorded, so a nudged value also
                    // blocks later duplicates of itself.
                    colorList.Add(color);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Renders one message into the window named by where (the selected window when null,
        /// otherwise lowercased) and performs every side effect tied to it. messageType picks the
        /// prefix and colors, privWin marks a private conversation, lineColor overrides the color
        /// index for types 0 and 7 when non-negative, and date feeds the timestamp. text must be
        /// non-null; it is RTF-escaped in place while vtext keeps the unescaped copy used for logs,
        /// alerts and link collection.
        /// </summary>
        public void Insert(string userNick, string text, string where, int messageType, bool privWin, int lineColor, DateTime date)
        {
            where = (where == null ? mainForm.WindowControl.SelectedWindow : where.ToLower());

            // chanWin starts true and stays true only for windows that are neither channel nor
            // private. color, activityColor, flashWhole and flashSeperate are set by the type
            // switch and the highlight test, and are then read by the alert block.
            var chanWin = true;
            var flashWhole = false;
            var flashSeperate = false;
            var color = -1;
            var activityColor = -1;
            // Timestamp text shared by the line prefix and the highlight history row.
            var date2 = Tools.FormatTime(Options.UseTimestamp, Options.TimeFormat, date);

            var myNick = string.Empty;
            string useLine = null;
            var channel = String.Empty;
            var server = String.Empty;
            var userChanPrefix = string.Empty;
            // nick keeps the raw sender name for comparisons, ignore checks, logs and WHOIS, while
            // userNick is later escaped and wrapped in color codes.
            var nick = !string.IsNullOrEmpty(userNick) ? userNick : String.Empty;
            var mynick3 = string.Empty;
            var vtext = text;
            // RTF color index for the message body, passed to StripMirc with the body; each type
            // branch replaces it.
            var colorCode = 17;
            Server s = null;

            var childWindow = mainForm.WindowControl.GetFormWindow(where);
            // Nothing is shown, logged or alerted when the window is unknown, is a tool window, or
            // the text is only whitespace.
            if (childWindow == null || Tools.IsTool(childWindow.Name) || String.IsNullOrEmpty(text.Trim()))
            {
                return;
            }

            // Channel and private windows are named "name¦serverkey". A name without the separator
            // leaves channel and server empty, so no server is found.
            if (Tools.IsChan(where) || Tools.IsPriv(where))
            {
                var tsplit = where.Split('¦');
                if (tsplit.Length > 1)
                {
                    channel = tsplit[0];
                    server = tsplit[1];
                }
                chanWin = false;
            }
            else
            {
                // Any other window uses its own name as the server key.
                server = where;
            }

            if (mainForm.ServerControl.Servers.ContainsKey(server))
            {
                s = mainForm.ServerControl.Servers[server];
            }

            if (s != null)
            {
                myNick = s.Nick;
                // mynick3 keeps the unescaped own nick for case-insensitive comparisons, because
                // myNick is RTF-escaped below.
                mynick3 = myNick;
            }

            // The log target is chosen by window kind, type 6 lines are never logged, and all
            // three branches need a known server s. Channel lines go under the channel name, with
            // "nick: " or " * " in front.
            if (Options.LogChannels && !chanWin && Tools.IsChan(channel) && messageType != 6)
            {
                if (s != null)
                {
                    //strip mirc chars out of log lines
                    if (Options.LogStripMirc)
                    {
                        vtext = Tools.StripMirc(vtext, Options.LogStripMirc, string.Empty);
                    }
                    string pad;
                    if (userNick != null && !string.IsNullOrEmpty(userNick))
                    {
                        pad = $"{userNick}: ";
                    }
                    else
                    {
                        pad = " * ";
                    }
                    mainForm.Tools.Logline(string.Format("{0}{1}", pad, vtext), s.Network, channel);
                }
            }
            else if (Options.LogPrivate && !chanWin && Tools.IsPriv(channel) && messageType != 6)
            {
                // Private lines are logged under the window's name without its first character.
                if (s != null)
                {
                    if (Options.LogStripMirc)
                    {
                        vtext = Tools.StripMirc(vtext, Options.LogStripMirc, string.Empty);
                    }
                    string pad;
                    if (userNick != null && !string.IsNullOrEmpty(userNick))
                    {
                        pad = $"{userNick}: ";
                    }
                    else
                    {
                        pad = " * ";
                    }
                    mainForm.Tools.Logline(string.Format("{0}{1}", pad, vtext), s.Network, channel.Substring(1));
                }
            }
            else if (chanWin && Options.LogServers)
            {
                // Server-window lines are written with " * " under the network name, or kept in
                // the server's LogBuffer while its network is still empty.
                if (s != null)
                {
                    //strip mirc chars out of log lines
                    if (Options.LogStripMirc)
                    {
                        vtext = Tools.StripMirc(vtext, Options.LogStripMirc, string.Empty);
                    }

                    if (string.IsNullOrEmpty(s.Network))
                    {
                        s.LogBuffer.Add(vtext);
                    }
                    else
                    {
                        mainForm.Tools.Logline(string.Format(" * {0}", vtext), s.Network, s.Network);
                    }
                    
                }
            }

            // A true value for found suppresses the highlight search: always for the server
            // window, and for a channel or private sender on the highlight-ignore list. In private
            // windows it also blocks the later flashing, sounds and alerts.
            bool found;
            if (chanWin)
            {
                found = true;
            }
            else if (!privWin && MainForm.CheckHighlightIgnore(channel))
            {
                found = true; //don't process this text for highlights if it's in an ignore
            }
            else if (privWin && MainForm.CheckHighlightIgnore(nick))
            {
                found = true; //don't process this text for highlights if it's in an ignore
            }
            else
            {
                found = false;
            }

            //escape backslashes and curly braces
            text = text.Replace("\\", "\\\\");
            // Backslashes are doubled before braces are escaped; in the reverse order the
            // backslash added before each brace would itself be doubled.
            text = text.Replace("}", "\\}");
            text = text.Replace("{", "\\{");

            // This control character is removed from the body, and from both nicks below, before
            // any other processing.
            text = text.Replace("\x0F", string.Empty);

            // The sender nick gets the same escaping so that it can be placed inside RTF prefixes.
            if (!string.IsNullOrEmpty(userNick))
            {
                userNick = userNick.Replace("\\", "\\\\");
                userNick = userNick.Replace("}", "\\}");
                userNick = userNick.Replace("{", "\\{");
                userNick = userNick.Replace("\x0F", string.Empty);
            }

            // The own nick is escaped the same way because it replaces $me inside the highlight
            // pattern, which runs on the escaped text.
            if (!string.IsNullOrEmpty(myNick))
            {
                myNick = myNick.Replace("\\", "\\\\");
                myNick = myNick.Replace("}", "\\}");
                myNick = myNick.Replace("{", "\\{");
                myNick = myNick.Replace("\x0F", string.Empty);
            }

            //set users prefix for channels
            if (!string.IsNullOrEmpty(nick) && !privWin && !chanWin)
            {
                // Only channel windows with a sender reach this point; the user is looked up by
                // lowercased nick in the channel's user table.
                var childChannel = mainForm.GetChannel(where);
                if (childChannel != null && childChannel.Users.ContainsKey(nick.ToLower()))
                {
                    var user = childChannel.Users[nick.ToLower()];
                    if (user != null)
                    {
                        // ChannelPrefix is what replaces $status in the chat and emote prefixes.
                        userChanPrefix = user.ChannelPrefix;

                        // Nick coloring applies only to chat lines from other users.
                        if (Options.UseNickColors && messageType == (int)MessageType.Chat && string.Compare(nick, mynick3, true) != 0)
                        {
                            // FixNickColor returns true each time it had to pick a new random
                            // color, so the loop stops at the first acceptable color or after ten
                            // picks; the tenth pick is used without a further check.
                            for (var i = 0; FixNickColor(user) && i < 10; i++)
                            {
                                //attempt to randomize a non found colour ten times before continuing
                            }

                            // The nick is switched to the user's color index and then back to
                            // index 17.
                            userNick = string.Format("\\cf{0} {1}\\cf17 ", user.NickColor, userNick);
                        }
                    }
                }
            }

            //find and parse links
            const string rtfAddresses = "(spotify\\:[:A-Za-z0-9]*|(www\\.|(http|https|ftp|news|file|irc|callto)+\\:\\/\\/)[_.A-Za-zæøåÆØÅ0-9-]+\\.[A-Za-zæøåÆØÅ0-9\\()/_:;@=.+?,##%&$~-]*[^.|\\{|\\}|\\\\|\\'|\\# |!|\\(|?|,| |>|<|;|\\)])";
            // Runs the link pattern on the escaped text and surrounds each match with \x03, "22"
            // and \x1F before it and \x1F, \x03 after it. Encode keeps these characters as they
            // are, so StripMirc receives them along with the line.
            text = Regex.Replace(text, rtfAddresses, String.Format("{0}22{1}$1{2}{3}", '\x03', '\x1F', '\x1F', '\x03'), RegexOptions.IgnoreCase);

            // Each branch sets color (the ActivityColor for the window label), activityColor (an
            // Options.Colors index for the sidebar: 63, 64 or 65), colorCode, and useLine, the RTF
            // prefix holding \cf codes, the timestamp and the configured prefix text. Case labels
            // must differ, so the named types are values other than 0, 6 and 7. Any other type
            // leaves useLine null, which StringBuilder.Append writes as nothing, and leaves color
            // at -1, which skips the activity coloring.
            switch (messageType)
            {
                // Types 0 and 7 share the system prefix. A lineColor of 5 gives \cf5 and colorCode
                // 5, while -1 falls back to 18.
                case 0:
                case 7:
                    color = (int)ActivityColor.Plain;
                    activityColor = 64;
                    colorCode = lineColor > -1 ? lineColor : 18;
                    useLine =
                        String.Format(@"\cf{0} {1}{2} \cf{3} ", colorCode, date2,
                                      Tools.StripMirc(Options.PrefixSys, false, colorCode.ToString()), colorCode);
                    break;
                case (int)MessageType.Chat:
                    color = (int)ActivityColor.Nick;
                    activityColor = 63;

                    // Highlights are searched only outside the server window, only for messages
                    // from others, and only when the sender is not ignored.
                    if (!chanWin && Options.UseHighlight && string.Compare(nick, mynick3, true) != 0 && found == false)
                    {
                        var sb = new StringBuilder();

                        // Builds (^|\W)(word1|word2)(\W|$) from the non-empty highlight entries,
                        // each regex-escaped after $me is replaced. With the entries "away" and
                        // "$me" and own nick zed, this gives (^|\W)(away|zed)(\W|$).
                        sb.Append("(^|\\W)(");
                        for (var i = 0; i < Options.Highlight.Count; i++)
                        {
                            if (Options.Highlight[i] != null && !string.IsNullOrEmpty(Options.Highlight[i]))
                            {
                                // A '|' goes only between words, so empty entries add no empty
                                // alternative.
                                if (sb.Length > "(^|\\W)(".Length)
                                {
                                    sb.Append('|');
                                }
                                sb.Append(Regex.Escape(Options.Highlight[i].Replace("$me", myNick)));
                            }
                        }
                        sb.Append(")(\\W|$)");
                        var match = Regex.Match(text, sb.ToString(), RegexOptions.IgnoreCase);
                        if (match.Success)
                        {
                            // A match sets flashSeperate and the highlight activity colors, and
                            // changes the line's final prefix when FlashWhole is on.
                            flashSeperate = true;
                            color = (int)ActivityColor.Highlght;
                            activityColor = 65;
                            if (!Options.FlashWhole)
                            {
                                // Groups 1 and 3 hold the boundary characters and are put back,
                                // while each matched word is wrapped in \x03 18 \x02 ... \x02
                                // \x03.
                                text = Regex.Replace(text, sb.ToString(), String.Format("$1{0}18{1}$2{2}{3}$3", '\x03', '\x02', '\x02', '\x03'), RegexOptions.IgnoreCase);
                            }
                            else
                            {
                                //reset chars and flash line anyway
                                text = Regex.Replace(text, sb.ToString(), String.Format("$1{0}$2{1}$3", '\x02', '\x02'), RegexOptions.IgnoreCase);
                            }
                        }
                    }

                    // Own messages always use index 22 for the whole prefix, with no highlight or
                    // flash.
                    if (String.Compare(nick, mynick3, true) == 0)
                    {
                        colorCode = 22;
                        useLine =
                            String.Format(@"\cf22 {0}{1} \cf22 ", date2,
                                          Tools.StripMirc(
                                              Options.PrefixUser.Replace("$status", userChanPrefix).Replace("$user",
                                                                                                             userNick),
                                              false, "22"));
                    }
                    else
                    {
                        if (!chanWin)
                        {
                            // Any chat line from someone else in a channel or private window sets
                            // flashWhole, which the PlaySound2 and HighFlash3 alerts read.
                            flashWhole = true;
                        }

                        // With FlashWhole on and a highlight found, the prefix uses index 19. The
                        // $user text is followed by \cf19, so a nick color set above does not
                        // carry into the message.
                        if (Options.FlashWhole && flashSeperate)
                        {
                            colorCode = 19;
                            useLine =
                                String.Format(@"\cf19 {0}{1} \cf19 ", date2,
                                              Tools.StripMirc(
                                                  Options.PrefixUser.Replace("$status", userChanPrefix).Replace("$user",
                                                                                                                 String.
                                                                                                                     Format(
                                                                                                                         @"{0}\cf19 ",
                                                                                                                         userNick)),
                                                  false, "19"));
                        }
                        else
                        {
                            // Ordinary chat from other users uses index 17.
                            colorCode = 17;
                            useLine =
                                String.Format(@"\cf17 {0}{1} \cf17 ", date2,
                                              Tools.StripMirc(
                                                  Options.PrefixUser.Replace("$status", userChanPrefix).Replace("$user",
                                                                                                                 userNick),
                                                  false, "17"));
                        }
                    }

                    break;
                case (int)MessageType.Emote:
                    // An emote does flashWhole only when it is not in an ignore, and the highlight
                    // test below is also skipped for ignored senders.
                    if (!chanWin && string.Compare(nick, mynick3, true) != 0 && found == false)
                    {
                        flashWhole = true;
                    }

                    color = (int)ActivityColor.Nick;
                    activityColor = 63;

                    if (!chanWin && Options.UseHighlight && string.Compare(nick, mynick3, true) != 0 && found == false)
                    {
                        var sb = new StringBuilder();
                        sb.Append("(^|\\W)(");
                        for (var i = 0; i < Options.Highlight.Count; i++)
                        {
                            if (Options.Highlight[i] != null && !string.IsNullOrEmpty(Options.Highlight[i]))
                            {
                                if (sb.Length > "(^|\\W)(".Length)
                                {
                                    sb.Append('|');
                                }
                                sb.Append(Regex.Escape(Options.Highlight[i].Replace("$me", myNick)));
                            }
                        }
                        sb.Append(")(\\W|$)");
                        var match = Regex.Match(text, sb.ToString(), RegexOptions.IgnoreCase);

                        if (match.Success)
                        {
                            flashSeperate = true;
                            color = (int)ActivityColor.Highlght;
                            activityColor = 65;

                            if (!Options.FlashWhole)
                            {
                                text = Regex.Replace(text, sb.ToString(),
                                                     String.Format("$1{0}18{1}$2{2}{3}$3", '\x03', '\x02', '\x02', '\x03'), RegexOptions.IgnoreCase);
                            }
                            else
                            {
                                //reset chars and flash line anyway
                                text = Regex.Replace(text, sb.ToString(),
                                         String.Format("$1{0}$2{1}$3", '\x02', '\x02'), RegexOptions.IgnoreCase);
                            }
                        }
                    }

                    // Highlighted emotes with FlashWhole on use index 19; all other emotes use 20,
                    // including the user's own.
                    if (Options.FlashWhole && flashSeperate)
                    {
                        colorCode = 19;
                        useLine =
                            String.Format(@"\cf19 {0}{1} \cf19 ", date2,
                                          Tools.StripMirc(
                                              Options.PrefixEmote.Replace("$user", userNick).Replace("$status",
                                                                                                      userChanPrefix),
                                              false, "19"));
                    }
                    else
                    {
                        colorCode = 20;
                        useLine =
                            String.Format(@"\cf20 {0}{1} \cf20 ", date2,
                                          Tools.StripMirc(
                                              Options.PrefixEmote.Replace("$user", userNick).Replace("$status",
                                                                                                      userChanPrefix),
                                              false, "20"));
                    }

                    break;
                case (int)MessageType.Ctcp:
                    // A CTCP counts as plain nick activity in the server window and as a highlight
                    // anywhere else.
                    if (chanWin)
                    {
                        color = (int)ActivityColor.Nick;
                        activityColor = 63;
                    }
                    else
                    {
                        color = (int)ActivityColor.Highlght;
                        activityColor = 65;
                    }

                    colorCode = 21;
                    useLine =
                        String.Format(@"\cf21 {0}{1} \cf21 ", date2,
                                      Tools.StripMirc(Options.PrefixCtcp, false, "21"));

                    break;
                case (int)MessageType.Notice:
                    // Notices in the server window are plain activity, elsewhere highlight
                    // activity.
                    if (chanWin)
                    {
                        color = (int)ActivityColor.Plain;
                        activityColor = 64;
                    }
                    else
                    {
                        color = (int)ActivityColor.Highlght;
                        activityColor = 65;
                    }
                    colorCode = 24;
                    // The notice prefix is the timestamp, the escaped sender nick and "<", without
                    // any configured prefix text.
                    useLine =
                        String.Format(@"\cf24 {0}{1}<\cf24 ", date2, userNick);

                    break;
                case (int)MessageType.Notify:
                    color = (int)ActivityColor.Plain;
                    activityColor = 64;
                    // Notify lines use the system prefix in index 25.
                    colorCode = 25;
                    useLine = string.Format(@"\cf25 {0}{1} \cf25 ", date2,
                                            Tools.StripMirc(Options.PrefixSys, false, "25"));
                    break;
                // Type 6 writes only a color switch to index 25, with no timestamp or prefix, and
                // is skipped by both logging and alerts.
                case 6:
                    color = (int)ActivityColor.Plain;
                    activityColor = 64;
                    colorCode = 25;
                    useLine = @"\cf25 ";
                    break;
                default:
                    break;
            }

            // Each message becomes its own small RTF document inserted at the end of the box, so
            // it carries the font table, the color table and the size every time.
            if (mainForm.WindowControl.CheckWindow(@where) && !childWindow.Disposing)
            {
                var aTb = new StringBuilder();

                aTb.Append("{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1033{\\fonttbl{\\f0\\fcharset1 ");
                aTb.Append(Options.MessageFont);
                aTb.Append(";}}{\\colortbl ;");
                aTb.Append(Options.RtfColors);
                aTb.Append(@"}\viewkind4\uc1\pard\cf1\f0\fs");
                // \fs counts half-points, so a MessageFontSize of 10 is written as \fs20.
                aTb.Append(Options.MessageFontSize * 2);
                // The first insert into an empty box also emits \cf1 through \cf32 and then 100
                // empty paragraphs ahead of the message.
                if (childWindow.MessageBox.TextLength == 0)
                {
                    for (var i = 1; i < 33; i++)
                    {
                        aTb.Append(@"\cf");
                        aTb.Append(i);
                        aTb.Append(@"  ");
                    }
                    for (var i = 0; i < 100; i++)
                    {
                        aTb.Append(@" \par");
                    }
                }
                aTb.Append(useLine);
                // The body passes through Encode first and then through StripMirc, together with
                // Options.StripMirc and this line's colorCode.
                aTb.Append(Tools.StripMirc(Encode(text), Options.StripMirc, colorCode.ToString()));
                aTb.Append(@" \par}");

                //get older mono friendly scroll data
                var pos = NativeMethods.GetScrollPos(childWindow.MessageBox.Handle, 1);
                int min;
                int max;
                NativeMethods.GetScrollRange(childWindow.MessageBox.Handle, 1, out min, out max);
                // newPos estimates the position just past the visible area. Position 900, box
                // height 300 and font height 15 give 1215, and with max at or below 1215 the view
                // counts as being at the bottom.
                var newPos = pos + childWindow.MessageBox.Height + childWindow.MessageBox.Font.Height;

                // While the user has a selection with the search box open, or the box has focus,
                // the document is added to MessageQueue instead, because inserting moves the
                // selection to the end.
                if ((childWindow.SearchBox.Visible && childWindow.MessageBox.SelectedText.Length > 0) ||
                    childWindow.MessageBox.Focused)
                {
                    childWindow.MessageQueue.Add(aTb.ToString());
                }
                else
                {
                    // At the top or near the bottom, DoScroll is set before inserting; otherwise
                    // the same insert is done without it.
                    if (pos == 0 || newPos >= max)
                    {
                        childWindow.MessageBox.DoScroll = true;
                        childWindow.MessageBox.Select(childWindow.MessageBox.TextLength, 0);
                        childWindow.MessageBox.SelectedRtf = aTb.ToString();
                    }
                    else
                    {
                        childWindow.MessageBox.Select(childWindow.MessageBox.TextLength, 0);
                        childWindow.MessageBox.SelectedRtf = aTb.ToString();
                    }
                }
            }

            // Any private message counts as highlight activity, whatever the type branch set.
            if (privWin)
            {
                color = (int)ActivityColor.Highlght; //new private message!
            }

            // Alert handling is skipped for types 6 and 7, for lines arriving during playback on
            // this window, and for the sender "***".
            if (messageType != 6 && messageType != 7 &&
                !childWindow.ZncPlayback && string.Compare("***", nick) != 0)
            {
                // The highlight history gets a row for a highlight, or for a private message when
                // its window is not selected or when the main form is inactive and the window has
                // a parent form.
                if (flashSeperate || (privWin && (childWindow.Name != mainForm.WindowControl.SelectedWindow || (childWindow.ParentForm != null && !mainForm.IsActive))))
                {
                    // When the window's server key is not found, the network column is left empty.
                    string[] items = { date2, s?.Network, privWin ? nick : channel + "/" + nick, Tools.StripMirc(vtext, true, string.Empty) };
                    // The history keeps the newest 100 rows: the 101st add removes the oldest at
                    // index 0.
                    Options.HighlightHistory.Add(items);
                    if (Options.HighlightHistory.Count > 100)
                    {
                        Options.HighlightHistory.RemoveAt(0);
                    }

                    if (mainForm.HighlightForm != null)
                    {
                        // The grid row is added through BeginInvoke on the highlight form, so it
                        // runs on that form's UI thread after this call returns.
                        mainForm.HighlightForm.BeginInvoke((MethodInvoker)delegate
                        {
                            mainForm.HighlightForm.DataGridView.Rows.Add(items);
                            mainForm.HighlightForm.ScrollToBottom();
                        });
                    }
                }

                // A channel highlight while away is passed to the away handler along with the
                // server and the sender.
                if (flashSeperate && !privWin && s != null && mainForm.Away.UseAway && mainForm.Away.IsAway)
                {
                    mainForm.Away.CheckSendMessage(s, nick, false);
                }

                // Every flash, color change, sound and alert below is skipped when either the
                // channel or the sender is on the highlight-ignore list.
                if (!MainForm.CheckHighlightIgnore(channel) && !MainForm.CheckHighlightIgnore(nick))
                {
                    if (!childWindow.IsFlashing)
                    {
                        // A window that is not selected starts flashing on a channel highlight, or
                        // on a private message from a sender who is not ignored.
                        if ((mainForm.WindowControl.SelectedWindow != childWindow.Name && flashSeperate && !chanWin) || (mainForm.WindowControl.SelectedWindow != childWindow.Name && privWin && !found))
                        {
                            childWindow.IsFlashing = true;
                        }
                    }

                    // Animation uses the same cases, except that a channel highlight also animates
                    // the selected window while the main form is inactive.
                    if (!childWindow.IsAnimated && (((mainForm.WindowControl.SelectedWindow != childWindow.Name || !mainForm.IsActive) && (flashSeperate && !chanWin)) ||
                        (mainForm.WindowControl.SelectedWindow != childWindow.Name && privWin && !found)))
                    {
                        childWindow.IsAnimated = true;
                    }

                    //only inc activity if the window isn't the currently visible window, and highlights also only if server window
                    if (!childWindow.IsFlashing && where != mainForm.WindowControl.SelectedWindow && color > -1)
                    {
                        // A highlight always recolors the window. Any other message recolors it
                        // only when the window's current fore color equals one of the three listed
                        // Options.Colors entries. The sidebar is set directly and the window label
                        // through BeginInvoke.
                        if (color == (int)ActivityColor.Highlght ||
                            mainForm.WindowControl.GetWindowForeColor(@where) == (Color)Options.Colors[(int)WindowColor.ActiveForeignOnCurrent] ||
                            mainForm.WindowControl.GetWindowForeColor(@where) == (Color)Options.Colors[(int)WindowColor.ActiveOnRemote] ||
                            mainForm.WindowControl.GetWindowForeColor(@where) == (Color)Options.Colors[(int)WindowColor.NonActiveForeignOnCurrent])
                        {
                            mainForm.Sidebar.SetColor((Color)Options.Colors[activityColor], where);
                            mainForm.BeginInvoke((MethodInvoker)delegate
                            {
                                mainForm.WindowControl.SetWindowForeColor((Color)Options.Colors[color], where, false);
                            });
                        }
                    }

                    // Sound 1 is for highlights outside private windows and sound 3 for private
                    // messages, both only when the window is not selected or when the main form is
                    // inactive and the window has a parent form. Sound 2 plays for any flashWhole
                    // line outside private windows.
                    if ((flashSeperate && !privWin && Options.PlaySound1 && (childWindow.Name != mainForm.WindowControl.SelectedWindow || (childWindow.ParentForm != null && !mainForm.IsActive))) ||
                        (privWin && !found && Options.PlaySound3 && (childWindow.Name != mainForm.WindowControl.SelectedWindow || (childWindow.ParentForm != null && !mainForm.IsActive))) ||
                        (flashWhole && !privWin && Options.PlaySound2))
                    {
                        MainForm.PlayHighlightSound();
                    }

                    if (flashSeperate || (privWin && !found))
                    {
                        if (childWindow.Name != mainForm.WindowControl.SelectedWindow)
                        {
                            //Display Alert
                            if (Options.HighShowActive && s != null)
                            {
                                // The alert is a Notice inserted into the selected window. That
                                // inner call has no highlight and has privWin false, so it never
                                // reaches this block again.
                                Insert(Language.NickAlert, string.Format("{0}: {1} ({2}-{3})", nick, text, s.Host, privWin ? nick : channel),
                                    mainForm.WindowControl.SelectedWindow, (int)MessageType.Notice, false, -1, DateTime.Now);
                            }

                            // Highlights holds each window name at most once.
                            if (!Options.Highlights.Contains(where))
                            {
                                Options.Highlights.Add(where);
                            }
                        }

                        // The balloon and the taskbar flash need either an inactive main form for
                        // a window with a parent form, or, without a parent form, a window that is
                        // not selected.
                        if ((childWindow.ParentForm != null && !mainForm.IsActive) || (childWindow.ParentForm == null && childWindow.Name != mainForm.WindowControl.SelectedWindow))
                        {
                            if (Options.HighShowBalloon)
                            {
                                var ballontext = Tools.StripMirc(vtext, true, String.Empty);
                                if (ballontext.Length > Options.BallonTextLength)
                                {
                                    // Text longer than BallonTextLength is cut and "..." is added:
                                    // a limit of 50 on an 80-character message gives 50 characters
                                    // plus "...".
                                    ballontext = ballontext.Substring(0, Options.BallonTextLength) + "...";
                                }
                                mainForm.ShowBalloonTray(string.Format(Language.HighlightedYou, nick),
                                                            Options.BalloonText.Replace("$channel", !privWin ? channel : String.Empty).
                                                                Replace("$user", nick).Replace("$msg", ballontext), where);
                            }
                            if (Options.HighFlash1)
                            {
                                mainForm.BeginInvoke((MethodInvoker)delegate
                                {
                                    MainForm.FlashWindow(mainForm.Handle);
                                });
                            }
                        }

                        // WHOIS on highlight applies only to channel highlights, and is sent to
                        // the server key taken from the window name.
                        if (!chanWin && !privWin && Options.WhoisOnHighlight)
                        {
                            // A nick already recorded is queried only when its recorded time is
                            // more than ten minutes old; a new nick is recorded with the current
                            // time and queried at once.
                            if (Options.LastWhois.ContainsKey(nick.ToLower()))
                            {
                                var selectTime = Options.LastWhois[nick.ToLower()];
                                if (selectTime.AddMinutes(10) < DateTime.Now)
                                {
                                    mainForm.ServerControl.SendRaw(string.Format("WHOIS {0}", nick), server);
                                }
                            }
                            else
                            {
                                Options.LastWhois.Add(nick.ToLower(), DateTime.Now);
                                mainForm.ServerControl.SendRaw(string.Format("WHOIS {0}", nick), server);
                            }
                        }
                    }
                    else if (flashWhole && Options.HighFlash3)
                    {
                        // A line without a highlight that set flashWhole flashes the main window
                        // when HighFlash3 is on.
                        mainForm.BeginInvoke((MethodInvoker)delegate
                        {
                            MainForm.FlashWindow(mainForm.Handle);
                        });
                    }
                }
            }

            // Same pattern as the link markup above, but run on vtext, so the collected links hold
            // no RTF escapes.
            const string urlRegex =
                "(spotify\\:[:A-Za-z0-9]*|(www\\.|(http|https|ftp|news|file|irc|callto)+\\:\\/\\/)[_.A-Za-zæøåÆØÅ0-9-]+\\.[A-Za-zæøåÆØÅ0-9\\()/_:;@=.+?,##%&$~-]*[^.|\\{|\\}|\\\\|\\'|\\# |!|\\(|?|,| |>|<|;|\\)])";

            var regex = new Regex(urlRegex, RegexOptions.IgnoreCase);
            // nums[0] is group 0, the whole match.
            var nums = regex.GetGroupNumbers();
            for (var match = regex.Match(vtext); match.Success; match = match.NextMatch())
            {
                var group = match.Groups[nums[0]];
                var url = group.ToString();

                if (string.IsNullOrEmpty(url))
                {
                    continue;
                }

                if (!Regex.IsMatch(url, "(^*\\:\\/\\/*)", RegexOptions.IgnoreCase))
                {
                    url = String.Format("http://{0}", url);
                }

                // Urls keeps links newest first and without duplicates. Once it reaches 20, the
                // entry at index 19 is dropped, so 19 stored links plus a new one leaves 19.
                if (!childWindow.Urls.Contains(url))
                {
                    childWindow.Urls.Insert(0, url);
                }
                if (childWindow.Urls.Count >= 20)
                {
                    childWindow.Urls.RemoveAt(19);
                }
            }
        }

        /// <summary>
        /// Turns escaped body text into RTF character escapes. It first undoes the brace escaping,
        /// so each brace then becomes a hex escape (\'7B or \'7D) while doubled backslashes pass
        /// through unchanged. Null or empty input gives an empty string.
        /// </summary>
        public string Encode(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }

            s = s.Replace("\\{", "{");
            s = s.Replace("\\}", "}");
            var sb = new StringBuilder();
            var chars = s.ToCharArray();

            for (var i = 0; i < chars.Length; i++)
            {
                var ch = chars[i];
                // Kept as they are: the characters 0-3 and 31 used as markers above, the space,
                // and codes 48-122, which cover digits, letters, the backslash and some
                // punctuation. Everything else is escaped, so "." becomes \'2E.
                if (ch == '\0' || ch == '\x01' || ch == '\x02' || ch == '\x03' || ch == 31 || (ch >= 48 && ch <= 122) || ch == ' ')
                {
                    sb.Append(ch);
                }
                else if (ch == 8364)
                {
                    // The euro sign maps to \'80, its place in the code page 1252 named in the
                    // header.
                    sb.Append(@"\'80");
                }
                else if (ch < 256)
                {
                    // Other characters below 256 are encoded with the system default code page and
                    // written as \' followed by the hex of the resulting bytes.
                    var bytes = Encoding.Default.GetBytes(new[] { ch });
                    sb.Append(@"\'");
                    sb.Append(ToHexString(bytes));
                }
                else
                {
                    sb.Append(@"\u");
                    sb.Append((int)ch);
                    sb.Append("?");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns true and gives the user a new color from Tools.GetRandInt when the user's color
        /// has the same red and green as the TooFar color and a blue value less than 25 away.
        /// Otherwise it returns false and changes nothing.
        /// </summary>
        private static bool FixNickColor(User user)
        {
            var nickColor = (Color)Options.Colors[user.NickColor];
            var mainColor = (Color)Options.Colors[(int)WindowColor.TooFar];
            var isIn = false;

            if (nickColor.R == mainColor.R && nickColor.G == mainColor.G)
            {
                if (nickColor.B == mainColor.B)
                {
                    isIn = true;
                }
                else
                {
                    // Together the two loops test whether the blue values differ by 0-24. Nick
                    // blue 90 against 100 matches at j=10, while 130 against 100 would need j=30
                    // and does not match.
                    for (var j = 0; j < 25; j++)
                    {
                        if ((nickColor.B + j) == mainColor.B)
                        {
                            isIn = true;
                            break;
                        }
                    }
                    if (!isIn)
                    {
                        for (var j = 0; j < 25; j++)
                        {
                            if ((nickColor.B - j) == mainColor.B)
                            {
                                isIn = true;
                                break;
                            }
                        }
                    }
                }
            }

            if (!isIn)
            {
                return false;
            }

            // The new index is not checked here; Insert's loop calls this method again to test it.
            user.NickColor = Tools.GetRandInt;
            return true;
        }

        /// <summary>
        /// Writes two hex digits per byte, high nibble first and with no separators; the bytes
        /// {0xE9} give "E9".
        /// </summary>
        string ToHexString(byte[] bytes)
        {
            var chars = new char[bytes.Length * 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                int b = bytes[i];
                chars[i * 2] = hexDigits[b >> 4];
                chars[i * 2 + 1] = hexDigits[b & 0xF];
            }
            return new string(chars);
        }
    }
}
