/*
 * Holds the text-event settings read from the [TextEvents] section of the first-run options and
 * expands %:: tokens in event text. Load clears and refills Events with one TextEventItem per line
 * and sets UseTextEvents. FormatVariables collects the values for one message, filled from a
 * ChannelUser and a User or set field by field. GetFormattedText then swaps each token in a text
 * for its value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Utils;

namespace ZensaLix.Options
{
    [SuppressMessage("ReSharper", "ConvertToConstant.Global"), SuppressMessage("ReSharper", "FieldCanBeMadeReadOnly.Global"), SuppressMessage("ReSharper", "InconsistentNaming")]
    internal static class TextEvents
    {
        internal static bool UseTextEvents;
        /// <summary>
        /// Keys are compared ignoring case, so a key that differs only in case from one already
        /// added makes Add in Load throw.
        /// </summary>
        internal static Dictionary<string, TextEventItem> Events = new Dictionary<string, TextEventItem>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Stops at the first blank line or section header after [TextEvents]; only the first such
        /// section is read.
        /// </summary>
        internal static void Load()
        {
            Events.Clear();
            for (var ini = 0; ini < Options.FirstRunOptions.Count; ini++)
            {
                if (!Strings.Compare(Options.FirstRunOptions[ini], "[TextEvents]", true)) continue;
                for (var i = (ini + 1); i < Options.FirstRunOptions.Count; i++)
                {
                    if (string.IsNullOrEmpty(Options.FirstRunOptions[i])) break;
                    if (Options.FirstRunOptions[i][0] == '[') break;
                    var text = Options.FirstRunOptions[i];
                    if (text.StartsWith("UseTextEvents=", StringComparison.OrdinalIgnoreCase))
                    {
                        UseTextEvents = Strings.IsBool(text.Replace("UseTextEvents=", string.Empty));
                        continue;
                    }
                    // The part before '=' only has to be non-empty; the event key comes from the
                    // first '¦' field of the value.
                    var index = Strings.FindFirstChar(text, '=');
                    if (index <= 0) continue;
                    var items = text.Substring(index + 1, text.Length - index - 1).Split('¦');
                    // Needs at least five fields. Fields two to four are joined back with '¦' as
                    // the text, the fifth is the evaluate flag, and any further fields are
                    // ignored. For example, JOIN¦a¦b¦c¦true gives key JOIN and text a¦b¦c.
                    if (items.Length > 4) Events.Add(items[0], new TextEventItem(Strings.IsBool(items[4]), items[1] + "¦" + items[2] + "¦" + items[3]));
                }
                break;
            }
        }

        /// <summary>
        /// Per-message values for the %:: tokens. Every field defaults to empty, so a token with no
        /// value set is removed from the text.
        /// </summary>
        internal class FormatVariables
        {
            //values
            internal string Text = string.Empty, Modes = string.Empty;
            internal string Me = string.Empty;
            internal string Nick = string.Empty;
            internal string CMode = string.Empty;
            internal string Pnick = string.Empty;
            internal string NickIcon = string.Empty;
            internal string CNick = string.Empty, CRgbnick = string.Empty;
            internal string LineColor = string.Empty, RgbLineColor = string.Empty;
            internal string Ctcp = string.Empty, Chan = string.Empty, Knick = string.Empty, NewNick = string.Empty, Target = string.Empty;
            internal string Parenttext = string.Empty;
            internal string Address = string.Empty;

            internal string Tvalue = string.Empty;
            internal string Numeric = string.Empty;
            internal string IsOper = string.Empty;
            internal string Operline = string.Empty;
            internal string Idletime = string.Empty, Idle = string.Empty;
            internal string SignonTime = string.Empty;
            internal string Wserver = string.Empty, ServerInfo = string.Empty;
            internal string IsRegd = string.Empty;
            /// <summary>
            /// Taken when the object is built, not when the text is formatted.
            /// </summary>
            internal string Timestamp = Date.FormatTime(Messages.UseTimestamp, Messages.TimeFormat, DateTime.Now);

            /// <summary>
            /// Either argument may be null; the fields it would fill stay empty.
            /// </summary>
            internal FormatVariables(ChannelUser channelUser, User user)
            {
                if (channelUser != null)
                {
                    CMode = channelUser.ChannelPrefix;
                    Pnick = channelUser.ChannelPrefixNick;
                    CNick = channelUser.NickColor.ToString();
                    CRgbnick = channelUser.RgbNickColor;
                }
                if (user != null)
                {
                    Nick = user.Nick;
                    Address = user.Ident + "@" + user.Host;
                }
            }

            /// <summary>
            /// Builds one regex alternation of all token names, longest first, because alternation
            /// takes the first alternative that fits at a position. %::nickicon must come before
            /// %::nick, or the text would become the nick followed by icon. The pattern is
            /// case-sensitive, so only lower-case tokens are replaced. Token names hold no regex
            /// metacharacters, so they are used unescaped.
            /// </summary>
            internal string GetFormattedText(string text)
            {
                var list = GetVariables();
                var sb = new StringBuilder();
                foreach (var item in list.Keys.OrderByDescending(k => k.Length))
                {
                    sb.Append(item);
                    sb.Append('|');
                }
                // Drops the trailing '|'.
                if (sb.Length > 0) sb = sb.Remove(sb.Length - 1, 1);
                var b = new Regex(sb.ToString());
                // Each match is looked up in the dictionary and replaced by that entry's Val; text
                // with no tokens comes back unchanged.
                return b.Replace(text, match => list[match.Value].Val);
            }

            /// <summary>
            /// Builds a fresh dictionary on every call, so it reflects the current field values.
            /// </summary>
            internal Dictionary<string, UserVariable> GetVariables()
            {
                return new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase)
                {
                    { "%::text", new UserVariable("%::text", Text)},
                    { "%::modes", new UserVariable("%::modes", Modes)},
                    { "%::me", new UserVariable("%::me", Me)},
                    { "%::nick", new UserVariable("%::nick", Nick)},
                    { "%::cmode", new UserVariable("%::cmode", CMode)},
                    { "%::pnick", new UserVariable("%::pnick", Pnick)},
                    { "%::nickicon", new UserVariable("%::nickicon", NickIcon)},
                    { "%::cnick", new UserVariable("%::cnick", CNick)},
                    { "%::crgbnick", new UserVariable("%::crgbnick", CRgbnick)},
                    { "%::linecolor", new UserVariable("%::linecolor", LineColor)},
                    { "%::rgblinecolor", new UserVariable("%::rgblinecolor", RgbLineColor)},
                    { "%::ctcp", new UserVariable("%::ctcp", Ctcp)},
                    { "%::chan", new UserVariable("%::chan", Chan)},
                    { "%::knick", new UserVariable("%::knick", Knick)},
                    { "%::newnick", new UserVariable("%::newnick", NewNick)},
                    { "%::target", new UserVariable("%::target", Target)},
                    { "%::parentext", new UserVariable("%::parentext", Parenttext)},
                    { "%::address", new UserVariable("%::address", Address)},
                    { "%::value", new UserVariable("%::value", Tvalue)},
                    { "%::numeric", new UserVariable("%::numeric", Numeric)},
                    { "%::isoper", new UserVariable("%::isoper", IsOper)},
                    { "%::operline", new UserVariable("%::operline", Operline)},
                    { "%::idletime", new UserVariable("%::idletime", Idletime)},
                    { "%::idle", new UserVariable("%::idle", Idle)},
                    { "%::signontime", new UserVariable("%::signontime", SignonTime)},
                    { "%::wserver", new UserVariable("%::wserver", Wserver)},
                    { "%::serverinfo", new UserVariable("%::serverinfo", ServerInfo)},
                    { "%::isregd", new UserVariable("%::isregd", IsRegd)},
                    { "%::timestamp", new UserVariable("%::timestamp", Timestamp)},

                    { "%::pre", new UserVariable("%::pre", string.Empty)},
                    { "%::c0", new UserVariable("%::c0", string.Empty)},
                    { "%::c1", new UserVariable("%::c1", string.Empty)},
                    { "%::c2", new UserVariable("%::c2", string.Empty)},
                    { "%::c3", new UserVariable("%::c3", string.Empty)},
                    { "%::c4", new UserVariable("%::c4", string.Empty)}
                };
            }
        }

        /// <summary>
        /// One loaded event: Text holds the three joined fields, and Evaluate holds the fifth field
        /// read with Strings.IsBool.
        /// </summary>
        internal class TextEventItem
        {
            internal string Text;
            internal bool Evaluate;
            internal TextEventItem(bool evaluate, string text)
            {
                Evaluate = evaluate; Text = text;
            }
        }
    }
}
