/*
 * Keeps an ordered list of nick-colouring rules and decides which rule, if any, colours a given
 * user. The /cnick handler edits the list, and every change is written back to config.ini.
 * BuildNickColorString and LoadNickColors convert each rule to and from one '¦'-separated line in
 * the [Nicks] section, so their field orders must stay in step. FindNickColor walks the list in
 * order and returns the first rule whose filters all pass. ResetNickColor asks a channel's nick
 * list to repaint when a rule may apply, and CloneNickItems gives callers a copy of the list they
 * can change on their own.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Color = System.Drawing.Color;
using Abook = ZensaLix.IRC.Scripting.Classes.Abook;

namespace ZensaLix.Options
{
    internal static class NicklistColors
    {
        /// <summary>
        /// The shared rule list. Its order matters: FindNickColor returns the first match, and
        /// SaveNickColors writes the rules out as n0, n1, … in this order.
        /// </summary>
        internal static List<NickItem> NickColorItems = new List<NickItem>();
        internal static NickItemMethod NickItemsMethod = NickItemMethod.Message;

        /// <summary>
        /// Master switch that /cnick on and /cnick off change. It is saved under
        /// NickColors/UseNickColors only when its value actually changes.
        /// </summary>
        internal static bool UseNickColors;
        internal static bool UseRandomNickColors;
        internal static int RandomColorBrightness;
        internal static bool UseRgbRandomNickColors = true;
        internal static bool ColorEntireLine;
        internal static bool ShowNickColors;
        /// <summary>
        /// Highest palette index a plain colour may take. The value 99 is also the Color stored for
        /// rules that carry an RGB colour (see Cnick and LoadNickColors).
        /// </summary>
        internal const int RgbColorNum = 99;
        internal const int HighRgbColorNum = 100;

        /// <summary>
        /// Handles /cnick. An optional flag word comes first, then one of three forms:
        /// on/off/nothing to report or toggle, a name or 1-based index to remove with -r, or "nick
        /// color [modes] [levels]" to add or update a rule. Every edit saves and repaints all nick
        /// lists.
        /// </summary>
        internal static void Cnick(string[] param, Server server, string window, bool quiet, Script script, int line)
        {
            bool removeMode = false;
            bool forceAdd = false;
            bool anyMode = false;
            bool noMode = false;
            bool addressBook = false;
            bool hex = false;
            bool ignore = false;
            bool notify = false;
            bool aop = false;
            bool vop = false;
            bool protect = false;
            bool away = false;
            string rgbColor = string.Empty;
            int idleTime = 0;
            int itemType = 0;
            int pos = -1;
            // Index 1 is the first argument read. The flag word, if present, must start with '-',
            // and its letters are handled one by one.
            int i = 1;
            if (i < param.Length && !string.IsNullOrEmpty(param[i]) && param[i][0] == '-')
            {
                for (int j = 0; j < param[i].Length; j++)
                {
                    switch (param[i][j])
                    {
                        case 'w':
                            away = true;
                            break;
                        case 'a':
                            anyMode = true;
                            break;
                        case 'n':
                            noMode = true;
                            break;
                        case 'b':
                            addressBook = true;
                            break;
                        case 'g':
                            hex = true;
                            break;
                        case 'i':
                            ignore = true;
                            break;
                        case 'y':
                            notify = true;
                            break;
                        case 'f':
                            forceAdd = true;
                            break;
                        // Numeric flags (I, m, s) read the run of digits right after the letter.
                        // For example, "-fs3" sets forceAdd and pos 3. The digit characters are
                        // then visited by the outer loop and fall through the switch with no
                        // effect.
                        case 'I':
                            int sj = j + 1;
                            for (; sj < param[i].Length; sj++)
                            {
                                if (!char.IsDigit(param[i][sj])) break;
                            }
                            // Idle threshold for the rule. A missing or non-numeric suffix gives
                            // 0, which FindNickColor treats as no idle condition.
                            idleTime = Num.ToInt(param[1].Substring(j + 1, sj - (j + 1)), 0);
                            break;
                        case 'o':
                            aop = true;
                            break;
                        case 'v':
                            vop = true;
                            break;
                        case 'p':
                            protect = true;
                            break;
                        // These letters are accepted but change nothing in this method.
                        case 'c':
                        case 'd':
                        case 'e':
                        case 'h':
                        case 'j':
                        case 'k':
                        case 'l':
                        case 'q':
                        case 't':
                        case 'u':
                        case 'x':
                            break;
                        case 'm':
                            int m1 = j + 1;
                            for (; m1 < param[i].Length; m1++)
                            {
                                if (!char.IsDigit(param[i][m1])) break;
                            }
                            // Becomes the NickItemMethod bit value. A result of 0 later selects
                            // MessageNickList.
                            itemType = Num.ToInt(param[1].Substring(j + 1, m1 - (j + 1)), 0);
                            break;
                        case 'r':
                            removeMode = true;
                            break;
                        case 's':
                            int ip = j + 1;
                            for (; ip < param[i].Length; ip++)
                            {
                                if (!char.IsDigit(param[i][ip])) break;
                            }
                            // Zero-based list position to move the new or updated rule to. It
                            // stays -1 when no number follows, which means leave the rule where it
                            // lands.
                            pos = Num.ToInt(param[1].Substring(j + 1, ip - (j + 1)), -1);
                            break;
                    }
                }
                i++;
            }

            // "on" and "off" are tested only after the flags are consumed. The state message is
            // printed even when nothing changes.
            if (i < param.Length && Strings.Compare(param[i], "on", true))
            {
                if (!UseNickColors)
                {
                    UseNickColors = true;
                    Files.SaveConfig("NickColors", "UseNickColors", UseNickColors.ToString());
                    NicklistBox.InvalidateAll();
                }
                Scripting.ClientMessage(string.Format(Language.NickColorsAre0,
                                                   (UseNickColors ? Language.On.ToLower() : Language.Off.ToLower())),
                                     window, false, quiet);
                return;
            }
            if (i < param.Length && Strings.Compare(param[i], "off", true))
            {
                if (UseNickColors)
                {
                    UseNickColors = false;
                    Files.SaveConfig("NickColors", "UseNickColors", UseNickColors.ToString());
                    NicklistBox.InvalidateAll();
                }
                Scripting.ClientMessage(string.Format(Language.NickColorsAre0,
                                                   (UseNickColors ? Language.On.ToLower() : Language.Off.ToLower())),
                                     window, false, quiet);
                return;
            }

            // With no argument after the flags, only the current state is shown.
            if (i >= param.Length)
            {
                Scripting.ClientMessage(string.Format(Language.NickColorsAre0,
                                                   (UseNickColors ? Language.On.ToLower() : Language.Off.ToLower())),
                                     window, false, quiet);
                return;
            }

            if (removeMode)
            {
                // A numeric argument is first tried as a 1-based index, so "2" removes
                // NickColorItems[1]. If the number is out of range, the code falls through and
                // compares it as a nick name instead.
                if (Num.IsNumeric(param[i]))
                {
                    int items = Num.ToInt(param[i], 0) - 1;
                    if (items > -1 && NickColorItems.Count > 0 && items < NickColorItems.Count)
                    {
                        NickColorItems.RemoveAt(items);
                        SaveNickColors();
                        NicklistBox.InvalidateAll();
                        Scripting.ClientMessage(string.Format(Language.RemovedItem0FromColorList, (items + 1)),
                                             window, false, quiet);
                        return;
                    }
                }
                // Removes only the first rule whose OrgNick equals the argument, ignoring case.
                // When nothing matches, it returns without a message.
                for (int j = 0; j < NickColorItems.Count; j++)
                {
                    if (Strings.Compare(NickColorItems[j].OrgNick, param[i], true))
                    {
                        NickColorItems.RemoveAt(j);
                        SaveNickColors();
                        NicklistBox.InvalidateAll();
                        Scripting.ClientMessage(string.Format(Language.Removed0FromColorList, param[i]),
                                             window, false, quiet);
                        return;
                    }
                }
                return;
            }

            // Adding needs both a nick and a colour after the flags. Otherwise a script error is
            // raised against the calling line.
            if (i + 1 >= param.Length)
            {
                Scripting.ShowScriptError(script, "/cnick: " + Language.InsufficientParameters, line);
                return;
            }
            // A nick of "*" is stored as empty, so the rule has no nick patterns and matches any
            // address in FindNickColor.
            string nickname = Strings.Compare(param[i], "*", false) ? string.Empty : param[i];
            i++;
            string col = param[i];
            // A colour of "*" marks a random-colour rule. It forces color to -1 and discards any
            // hex colour further down.
            bool highRandom = Strings.Compare(col, "*", false);
            // A non-numeric colour is parsed with 1 passed as the fallback value.
            int color = Num.ToInt(col, 1);
            if (hex)
            {
                rgbColor = Other.Rgb(new List<string>() { "/cnick", param[i] }, ".hex");
            }
            if (!hex)
            {
                // Palette colours are clamped: 150 becomes 99 and -5 becomes 1. Hex colours skip
                // this step.
                if (color > RgbColorNum)
                {
                    color = RgbColorNum;
                }
                else if (color < 0)
                {
                    color = 1;
                }
            }

            if (highRandom)
            {
                color = -1;
                hex = false;
                rgbColor = string.Empty;
            }
            i++;
            string chans = string.Empty;
            string levels = string.Empty;
            // The optional third and fourth arguments fill ChannelModes (mode prefix characters)
            // and Levels (comma-separated access levels).
            if (i < param.Length)
            {
                chans = param[i];
                i++;
            }
            if (i < param.Length)
            {
                levels = param[i];
            }
            int l = -1;

            // Unless -f was given, an existing rule with the same OrgNick (ignoring case) is found
            // so it can be replaced in place. With -f, a new rule is always appended, even for a
            // duplicate nick.
            if ((!forceAdd) && !string.IsNullOrEmpty(nickname))
            {
                for (int j = 0; j < NickColorItems.Count; j++)
                {
                    if (Strings.Compare(NickColorItems[j].OrgNick, nickname, true))
                    {
                        l = j;
                        break;
                    }
                }
            }

            var nickItem = new NickItem();

            nickItem.OrgNick = nickname;
            // Each comma-separated nick becomes a hostmask pattern. An entry without '@' gets
            // "!*@*" appended, so "bob,al!x@host" yields "bob!*@*" and "al!x@host".
            string[] nickNames = nickname.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            for (int j = 0; j < nickNames.Length; j++)
            {
                nickItem.Nicks.Add(nickNames[j].IndexOf("@", StringComparison.Ordinal) == -1
                    ? nickNames[j] + "!*@*"
                    : nickNames[j]);
            }
            nickItem.RgbColor = rgbColor;
            nickItem.AddressBook = addressBook;
            nickItem.AnyMode = anyMode;
            nickItem.ChannelModes = chans;
            // Hex rules store the marker colour 99. The RGB value itself lives in RgbColor.
            nickItem.Color = hex ? 99 : color;
            nickItem.RandomColor = Strings.Compare(col, "*", false);
            nickItem.IdleTime = idleTime;
            nickItem.Ignore = ignore;
            nickItem.Levels = levels;
            nickItem.Mask = nickname;
            // Flag -m0 or no -m gives MessageNickList. Any other number is cast straight to the
            // enum.
            nickItem.NickItemMethod = itemType == 0 ? NickItemMethod.MessageNickList : (NickItemMethod)itemType;
            nickItem.NoMode = noMode;
            nickItem.Notify = notify;
            nickItem.Aop = aop;
            nickItem.Vop = vop;
            nickItem.Protect = protect;
            nickItem.Away = away;
            // Rules made by /cnick never have a background colour and always match on the address.
            // Only loaded rules can set those two fields.
            nickItem.BackColor = -1;
            nickItem.NoAddress = false;
            if (hex)
            {
                // For hex rules, RgbColor is set to the HTML form of Other.FromRgb applied to the
                // parsed colour number, with its first character dropped.
                nickItem.RgbColor = Strings.ToHtmlColor(
                    Other.FromRgb(color.ToString())).Substring(1);
            }

            if (l > -1 && (!forceAdd))
            {
                NickColorItems[l] = nickItem;
                Scripting.ClientMessage(string.Format(Language.Updated0InColorList, nickname), window,
                                     false, quiet);
            }
            else
            {
                NickColorItems.Add(nickItem);
                Scripting.ClientMessage(string.Format(Language.Added0ToColorList, nickname), window,
                                     false, quiet);
            }
            // Moves the rule to pos. The bounds check uses the count before removal. Insert also
            // accepts pos equal to the shortened count, so with four rules, pos 3 takes the
            // appended fourth rule out and puts it back at index 3.
            if (pos > -1 && pos < NickColorItems.Count && NickColorItems.Count > 0)
            {
                // The rule to move is at its replaced index l when an existing rule was updated,
                // and otherwise at the end of the list, where it was just appended.
                NickColorItems.RemoveAt(l > -1 && (!forceAdd) ? l : NickColorItems.Count - 1);
                NickColorItems.Insert(pos, nickItem);
            }
            SaveNickColors();
            NicklistBox.InvalidateAll();
        }

        /// <summary>
        /// Create a ini format string from a nickItem
        /// </summary>
        internal static string BuildNickColorString(NickItem nickItem)
        {
            // Field order is positional and must match the indexes LoadNickColors reads (0 Mask, 1
            // Color, … 22 NoAddress). Field 11 comes from GetStrRgbColor, which the loader expects
            // as three comma-separated components. Networks and Channels are joined with commas.
            var sb = new StringBuilder();
            sb.Append(nickItem.Mask);
            sb.Append("¦");
            sb.Append(nickItem.Color);
            sb.Append("¦");
            sb.Append(nickItem.ChannelModes);
            sb.Append("¦");
            sb.Append(nickItem.AnyMode);
            sb.Append("¦");
            sb.Append(nickItem.NoMode);
            sb.Append("¦");
            sb.Append((int)nickItem.NickItemMethod);
            sb.Append("¦");
            sb.Append(nickItem.IdleTime);
            sb.Append("¦");
            sb.Append(nickItem.Levels);
            sb.Append("¦");
            sb.Append(nickItem.Ignore);
            sb.Append("¦");
            sb.Append(nickItem.Notify);
            sb.Append("¦");
            sb.Append(nickItem.AddressBook);
            sb.Append("¦");
            sb.Append(nickItem.GetStrRgbColor());
            sb.Append("¦");
            sb.Append(nickItem.Aop);
            sb.Append("¦");
            sb.Append(nickItem.Vop);
            sb.Append("¦");
            sb.Append(nickItem.Protect);
            sb.Append("¦");
            sb.Append(string.Join(",", nickItem.Networks.ToArray()));
            sb.Append("¦");
            sb.Append(string.Join(",", nickItem.Channels.ToArray()));
            sb.Append("¦");
            sb.Append(nickItem.Away);
            sb.Append("¦");
            sb.Append(nickItem.RandomColor);
            sb.Append("¦");
            sb.Append((int)nickItem.FontStyle);
            sb.Append("¦");
            sb.Append(nickItem.BackColor);
            sb.Append("¦");
            sb.Append(nickItem.RgbBackColor);
            sb.Append("¦");
            sb.Append(nickItem.NoAddress);
            return sb.ToString();
        }

        /// <summary>
        /// Copies each rule into a new NickItem and copies the Networks, Channels and Nicks entries
        /// into the new item's own lists. Adding to or removing from the copies' lists leaves the
        /// source rules untouched.
        /// </summary>
        internal static List<NickItem> CloneNickItems(List<NickItem> items)
        {
            var newList = new List<NickItem>();
            for (int i = 0; i < items.Count; i++)
            {
                NickItem item = items[i];
                var newItem = new NickItem();
                newItem.Mask = item.Mask;
                newItem.Color = item.Color;
                newItem.ChannelModes = item.ChannelModes;
                newItem.AnyMode = item.AnyMode;
                newItem.NoMode = item.NoMode;
                newItem.NickItemMethod = item.NickItemMethod;
                newItem.IdleTime = item.IdleTime;
                newItem.Levels = item.Levels;
                newItem.Icon = item.Icon;
                newItem.OrgNick = item.OrgNick;
                newItem.Ignore = item.Ignore;
                newItem.Notify = item.Notify;
                newItem.Aop = item.Aop;
                newItem.Vop = item.Vop;
                newItem.Protect = item.Protect;
                newItem.Away = item.Away;
                newItem.AddressBook = item.AddressBook;
                newItem.RgbColor = item.RgbColor;
                newItem.RandomColor = item.RandomColor;
                newItem.FontStyle = item.FontStyle;
                newItem.RgbBackColor = item.RgbBackColor;
                newItem.BackColor = item.BackColor;
                newItem.NoAddress = item.NoAddress;
                for (int j = 0; j < items[i].Networks.Count; j++)
                {
                    newItem.Networks.Add(items[i].Networks[j]);
                }
                for (int j = 0; j < items[i].Channels.Count; j++)
                {
                    newItem.Channels.Add(items[i].Channels[j]);
                }
                for (int j = 0; j < items[i].Nicks.Count; j++)
                {
                    newItem.Nicks.Add(items[i].Nicks[j]);
                }
                newList.Add(newItem);
            }
            return newList;
        }

        /// <summary>
        /// Reads only the first [Nicks] header (matched ignoring case). It stops at the first blank
        /// line or the next line starting with '['. Each entry's key before '=' is ignored, and
        /// rules are returned in file order.
        /// </summary>
        internal static List<NickItem> LoadNickColors(IList<string> lines)
        {
            var newList = new List<NickItem>();
            for (int i = 0; i < lines.Count; i++)
            {
                if (Strings.Compare(lines[i], "[Nicks]", true))
                {
                    for (int j = i + 1; j < lines.Count; j++)
                    {
                        if (string.IsNullOrEmpty(lines[j]))
                            break;
                        if (lines[j][0] == '[')
                            break;
                        int q = lines[j].IndexOf("=", StringComparison.Ordinal);
                        // Lines with no '=', or with '=' as the first character, are skipped.
                        if (q <= 0) continue;
                        string[] value = { lines[j].Substring(0, q), null };
                        q++;
                        value[1] = lines[j].Substring(q, lines[j].Length - q);
                        string[] nsettings = value[1].Split('¦');
                        // A rule needs at least seven fields (0–6). Shorter values are silently
                        // dropped.
                        if (nsettings.Length <= 6) continue;
                        var nickItem = new NickItem();

                        nickItem.Mask = nsettings[0];
                        nickItem.Color = Num.ToInt(nsettings[1], -1);
                        nickItem.ChannelModes = nsettings[2];
                        nickItem.AnyMode = Strings.IsBool(nsettings[3]);
                        nickItem.NoMode = Strings.IsBool(nsettings[4]);
                        nickItem.NickItemMethod = (NickItemMethod)Num.ToInt(nsettings[5], 3);
                        nickItem.IdleTime = Num.ToInt(nsettings[6], -1);
                        // OrgNick keeps the raw stored mask, so /cnick can later find the rule by
                        // name. The nick patterns are rebuilt with the same "!*@*" completion
                        // Cnick uses.
                        nickItem.OrgNick = nsettings[0];
                        string[] nickNames = nsettings[0].Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        for (int k = 0; k < nickNames.Length; k++)
                        {
                            nickItem.Nicks.Add(nickNames[k].IndexOf("@", StringComparison.Ordinal) == -1
                                ? nickNames[k] + "!*@*"
                                : nickNames[k]);
                        }
                        // Each later group of fields is read behind a length check. Fields that
                        // are not read keep the NickItem defaults, except BackColor, which is set
                        // to -1 explicitly below.
                        if (nsettings.Length > 7)
                        {
                            nickItem.Levels = nsettings[7];
                        }
                        if (nsettings.Length > 10)
                        {
                            nickItem.Ignore = Strings.IsBool(nsettings[8]);
                            nickItem.Notify = Strings.IsBool(nsettings[9]);
                            nickItem.AddressBook = Strings.IsBool(nsettings[10]);
                        }
                        if (nsettings.Length > 11)
                        {
                            // A stored colour such as "255,128,0" becomes RgbColor "FF8000" after
                            // the leading character of the HTML form is dropped. Color.FromArgb
                            // throws for a component outside 0–255, and the catch then leaves
                            // RgbColor unset.
                            string[] rgbString = nsettings[11].Split(new[] { ',' });
                            if (rgbString.Length == 3)
                            {
                                try
                                {
                                    nickItem.RgbColor =
                                        Strings.ToHtmlColor(Color.FromArgb(Num.ToInt(rgbString[0], 0),
                                                                           Num.ToInt(rgbString[1], 0),
                                                                           Num.ToInt(rgbString[2], 0))).Substring(1);
                                }
                                catch { }
                            }
                        }
                        // A rule whose stored palette colour is 16 but that carries an RGB value
                        // is switched to the marker colour 99, the same one Cnick gives hex rules.
                        if (nickItem.Color == 16 && !string.IsNullOrEmpty(nickItem.RgbColor))
                        {
                            nickItem.Color = 99;
                        }
                        if (nsettings.Length > 12)
                        {
                            nickItem.Aop = Strings.IsBool(nsettings[12]);
                            nickItem.Vop = Strings.IsBool(nsettings[13]);
                            nickItem.Protect = Strings.IsBool(nsettings[14]);
                        }
                        if (nsettings.Length > 15)
                        {
                            // Empty network entries are dropped. Channels are trimmed, given a '#'
                            // when they lack one, and de-duplicated, so "foo, #foo,bar" gives
                            // "#foo" and "#bar".
                            nickItem.Networks.AddRange(nsettings[15].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                            string[] chans = nsettings[16].Split(',');
                            foreach (string chan in chans)
                            {
                                string cchan = chan.Trim();
                                if (!string.IsNullOrEmpty(cchan))
                                {
                                    cchan = !cchan.StartsWith("#", StringComparison.Ordinal) ? "#" + cchan : cchan;
                                    if (!nickItem.Channels.Contains(cchan))
                                    {
                                        nickItem.Channels.Add(cchan);
                                    }
                                }
                            }
                        }
                        if (nsettings.Length > 17)
                        {
                            nickItem.Away = Strings.IsBool(nsettings[17]);
                        }
                        if (nsettings.Length > 18)
                        {
                            nickItem.RandomColor = Strings.IsBool(nsettings[18]);
                        }
                        if (nsettings.Length > 19)
                        {
                            // The integer is cast directly to System.Drawing.FontStyle, so
                            // combined style bits survive the round trip.
                            nickItem.FontStyle = (FontStyle)Num.ToInt(nsettings[19], 0);
                        }
                        if (nsettings.Length > 20)
                        {
                            nickItem.BackColor = Num.ToInt(nsettings[20], -1);
                        }
                        else
                        {
                            nickItem.BackColor = -1;
                        }
                        if (nsettings.Length > 21)
                        {
                            nickItem.RgbBackColor = nsettings[21];
                        }
                        if (nsettings.Length > 22)
                        {
                            nickItem.NoAddress = Strings.IsBool(nsettings[22]);
                        }
                        newList.Add(nickItem);
                    }
                    break;
                }
            }
            return newList;
        }

        /// <summary>
        /// Searches the shared rule list. The overload below does the work and takes the list as a
        /// parameter.
        /// </summary>
        internal static NickItem FindNickColor(string nick, string mask, string channelprefix, string channel,
                                               NickItemMethod nickItemMethod, int idletime, Server server)
        {
            return FindNickColor(nick, mask, channelprefix, channel, nickItemMethod, idletime, server, NickColorItems);
        }

        /// <summary>
        /// Returns the first rule in list order whose filters all pass, or null. The filters run in
        /// this order: colour present, method bits, network, channel, address, idle time, and then
        /// exactly one criterion branch.
        /// </summary>
        internal static NickItem FindNickColor(string nick, string mask, string channelprefix, string channel,
                                               NickItemMethod nickItemMethod, int idletime, Server server, List<NickItem> nickColorItems)
        {
            // The user's access levels are fetched lazily at most once per call and reused for
            // every later rule with Levels.
            var acl = new CsList();
            bool aclFound = false;

            for (int j = 0; j < nickColorItems.Count; j++)
            {
                NickItem nickItem = nickColorItems[j];
                // Rules with no palette colour and no random colour are skipped.
                if (nickItem.Color == -1 && !nickItem.RandomColor)
                {
                    continue;
                }
                // Every bit set in the requested method must also be set in the rule's method. A
                // rule lacking any of them is skipped.
                if ((nickItem.NickItemMethod & nickItemMethod) != nickItemMethod)
                {
                    continue;
                }

                // An empty Networks or Channels list means any network or any channel. A non-empty
                // one fails when there is no server or no channel to compare.
                if (nickItem.Networks.Count > 0)
                {
                    if (!(server != null && nickItem.ContainsNetwork(server.Network)))
                    {
                        continue;
                    }
                }

                if (nickItem.Channels.Count > 0)
                {
                    if (!(channel != null && nickItem.ContainsChannel(channel)))
                    {
                        continue;
                    }
                }

                // NoAddress rules ignore their nick patterns. They pass only when the mask is
                // null, empty, or ends in "!@" (no user or host part).
                if (nickItem.NoAddress)
                {
                    if (!string.IsNullOrEmpty(mask) && !mask.EndsWith("!@", StringComparison.Ordinal))
                    {
                        continue;
                    }
                }
                else
                {
                    if (nickItem.Nicks.Count > 0)
                    {
                        bool isMatch = false;
                        for (int i = 0; i < nickItem.Nicks.Count; i++)
                        {
                            // "$me" in a pattern is replaced with the current nick, or with
                            // "MyNick" when there is no server. Any one matching pattern is
                            // enough. A rule with no patterns matches any mask.
                            if (Strings.IsMatch(nickItem.Nicks[i].Replace("$me",
                                                     server != null ? server.Nick : "MyNick"), mask))
                            {
                                isMatch = true;
                            }
                        }
                        if (!isMatch)
                        {
                            continue;
                        }
                    }
                }

                // These two checks limit idle-time rules to nick-list lookups. IdleTime -1 or 0
                // passes for any method. For example, IdleTime 300 fails any non-nick-list lookup,
                // fails a nick-list lookup at idletime 120, and passes one at 400.
                if (nickItem.IdleTime <= 0 || (nickItemMethod == NickItemMethod.Nicklist && idletime >= nickItem.IdleTime))
                {
                    if ((nickItemMethod != NickItemMethod.Nicklist || nickItem.IdleTime == -1 || idletime >= nickItem.IdleTime))
                    {
                        // Only the first criterion that is set on the rule is tested: Levels, then
                        // Ignore, AddressBook, Notify, Aop, Vop, Protect, and finally the away and
                        // channel-mode test. If that criterion fails, the search moves on to the
                        // next rule.
                        if (!string.IsNullOrEmpty(nickItem.Levels))
                        {
                            if (!aclFound)
                            {
                                aclFound = true;
                                // The user's known access levels are used when the server tracks
                                // this nick. Otherwise the levels are looked up from the address
                                // mask.
                                if (server != null && server.Users.ContainsKey(nick))
                                {
                                    acl = server.Users[nick].AccessLevels;
                                }
                                else
                                {
                                    acl = UserAccessLevels.CheckAccessLevel(mask);
                                }
                            }

                            // Levels is comma-separated. The rule matches when the user has any
                            // one of the listed levels.
                            string[] levels = nickItem.Levels.Split(',');
                            for (int i = 0; i < levels.Length; i++)
                            {
                                if (acl.Contains(levels[i]))
                                {
                                    return nickItem;
                                }
                            }
                        }
                        else if (nickItem.Ignore)
                        {
                            if (IrcClient.CheckIgnore3(mask, server != null ? server.Network : string.Empty, channel, string.Empty))
                            {
                                return nickItem;
                            }
                        }
                        else if (nickItem.AddressBook)
                        {
                            foreach (Abook.AbookUser abookUser in Abook.Users)
                            {
                                if (Strings.Compare(abookUser.Nick, nick, true))
                                {
                                    return nickItem;
                                }
                            }
                        }
                        else if (nickItem.Notify)
                        {
                            if (Notify.NotifyList.ContainsKey(nick))
                            {
                                // A notify entry counts when it names no network, when there is no
                                // server, or when its network equals the server's Network or
                                // HostTarget, ignoring case.
                                if (string.IsNullOrEmpty(Notify.NotifyList[nick].Network) || server == null ||
                                    Strings.Compare(Notify.NotifyList[nick].Network, server.Network, true) ||
                                    Strings.Compare(Notify.NotifyList[nick].Network, server.HostTarget, true))
                                {
                                    return nickItem;
                                }
                            }
                        }
                        else if (nickItem.Aop)
                        {
                            if (AutoUserControl.GetAutoOpUserMatch(mask, channel, server != null
                                                                                       ? server.Network
                                                                                       : string.Empty) != null)
                            {
                                return nickItem;
                            }
                        }
                        else if (nickItem.Vop)
                        {
                            if (AutoUserControl.GetAutoVoiceUserMatch(mask, channel,
                                                                      server != null
                                                                          ? server.Network
                                                                          : string.Empty) != null)
                            {
                                return nickItem;
                            }
                        }
                        else if (nickItem.Protect)
                        {
                            if (AutoUserControl.GetAutoProtectUserMatch(mask, channel,
                                                                        server != null
                                                                            ? server.Network
                                                                            : string.Empty) != null)
                            {
                                return nickItem;
                            }
                        }
                        else if (!nickItem.Away || (server != null && server.Users.ContainsKey(nick) && server.Users[nick].IsAway))
                        {
                            // The channel-mode test passes in four cases. The rule may have no
                            // mode condition at all. AnyMode needs any prefix. ChannelModes must
                            // contain the prefix, so "@%" matches "%". NoMode needs no prefix.
                            if (
                                (string.IsNullOrEmpty(nickItem.ChannelModes) && !nickItem.AnyMode && !nickItem.NoMode) ||
                                (!string.IsNullOrEmpty(channelprefix) && nickItem.AnyMode) ||
                                (!string.IsNullOrEmpty(nickItem.ChannelModes) &&
                                 !string.IsNullOrEmpty(channelprefix) &&
                                 (nickItem.ChannelModes.IndexOf(channelprefix, StringComparison.Ordinal) > -1)) ||
                                ((string.IsNullOrEmpty(channelprefix)) && nickItem.NoMode))
                            {
                                return nickItem;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// On some events we need to reset the nick color
        /// </summary>
        internal static void ResetNickColor(string nick, string channelprefix, FormWindow formWindow)
        {
            // Only channel windows with a nick list are affected. Other windows return at once.
            if (formWindow == null || formWindow.WindowType != WindowType.Channel || formWindow.Nicklist == null) return;

            // Applies a reduced form of FindNickColor's filters: colour present, Nicklist bit,
            // nick pattern against the bare nick with no "$me" substitution, and the same
            // channel-mode rule. It repaints the nick list when a matching rule has an idle
            // condition other than -1. It may invalidate once per matching rule.
            for (int j = 0; j < NickColorItems.Count; j++)
            {
                if (NickColorItems[j].Color == -1 && !NickColorItems[j].RandomColor)
                {
                    continue;
                }
                if ((NickColorItems[j].NickItemMethod & NickItemMethod.Nicklist) != NickItemMethod.Nicklist)
                {
                    continue;
                }

                if (NickColorItems[j].Nicks.Count > 0)
                {
                    bool isMatch = false;
                    for (int i = 0; i < NickColorItems[j].Nicks.Count; i++)
                    {
                        if (Strings.IsMatch(NickColorItems[j].Nicks[i], nick))
                        {
                            isMatch = true;
                        }
                    }
                    if (!isMatch)
                    {
                        continue;
                    }
                }

                if ((string.IsNullOrEmpty(NickColorItems[j].ChannelModes) && !NickColorItems[j].AnyMode &&
                     !NickColorItems[j].NoMode) ||
                    (!string.IsNullOrEmpty(channelprefix) && NickColorItems[j].AnyMode) ||
                    (!string.IsNullOrEmpty(NickColorItems[j].ChannelModes) && !string.IsNullOrEmpty(channelprefix) &&
                     (NickColorItems[j].ChannelModes.IndexOf(channelprefix, StringComparison.Ordinal) > -1)) ||
                    ((string.IsNullOrEmpty(channelprefix)) && NickColorItems[j].NoMode))
                {
                    if (NickColorItems[j].IdleTime != -1)
                    {
                        formWindow.Nicklist.Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Saves the nick colours to config.ini
        /// </summary>
        internal static void SaveNickColors()
        {
            // Reads config.ini, removes the whole Nicks section, and rewrites it as n0, n1, … in
            // list order. The usingProgramDir value reported by the read is passed on to
            // SaveConfig.
            bool usingProgramDir;
            List<string> cfgFile = Files.ReadFileInternal(Files.Combine(Program.ConfDir, "config.ini"), out usingProgramDir);

            Ini.RemIni(cfgFile, "Nicks");

            int i = 0;
            foreach (NickItem nickItem in NickColorItems)
            {
                // Keys only number the entries. LoadNickColors ignores them and parses only the
                // value side.
                Ini.WriteIni(cfgFile, "Nicks", "n" + i, BuildNickColorString(nickItem));
                i++;
            }

            Files.SaveConfig(string.Join(Environment.NewLine, cfgFile.ToArray()), usingProgramDir);
        }
    }
}
