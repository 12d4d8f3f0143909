/*
 * Keeps an ordered list of rules that choose an icon for a nick, plus a cache of the image entries
 * those rules point to, keyed by path without regard to case. Load fills both from the
 * [NicklistIcons] section of the first-run options. Inick parses a script command that toggles
 * display or adds, moves, updates or removes rules, and each change to the list is written back to
 * config.ini through SaveNickIcons. FindNickIcon walks the rules in list order and returns the
 * image of the first rule whose filters all pass, so a rule's position is its priority. The list
 * and the cache are shared static state that these methods read and change directly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.Options
{
    internal static class NicklistIcons
    {
        private static bool showNicklistIcons;

        /// <summary>
        /// Setting a new value redraws the nicklist of every window and makes each text view
        /// measure its lines again. Assigning the value it already holds does nothing.
        /// </summary>
        internal static bool ShowNicklistIcons
        {
            get { return showNicklistIcons; }
            set
            {
                bool old = showNicklistIcons;
                showNicklistIcons = value;
                if (old == showNicklistIcons) return;
                foreach (var win in WindowControl.Windows)
                {
                    if (win.Nicklist != null) win.Nicklist.Invalidate();
                    if (win.TextView != null) win.TextView.ReMeasureLines();
                }
            }
        }

        /// <summary>
        /// Rules in priority order. FindNickIcon stops at the first match, and the 1-based
        /// positions taken by the -r and -s switches of Inick refer to this order.
        /// </summary>
        internal static readonly List<NickItem> NickIconItems = new List<NickItem>();

        /// <summary>
        /// Image entries keyed by icon path, ignoring case. Several rules may share one entry,
        /// which is why RemoveIconFile counts how many rules use a file before dropping it.
        /// </summary>
        internal static readonly Dictionary<string, ImageItem> Files = new Dictionary<string, ImageItem>(StringComparer.OrdinalIgnoreCase);

        internal static void Inick(string[] param, Server server, string window, bool quiet, Script script, int line)
        {
            // The arguments are joined and split again with quotes honoured, so a quoted path
            // containing spaces stays one argument. param[0] is skipped, and an optional switch
            // word starting with '-' is expected at index 1.
            param = Strings.SplitQuotes(string.Join(" ", param), true).ToArray();

            bool reset = false;
            bool isCreate = false;
            bool addressBook = false;
            bool anyMode = false;
            bool isProtect = false;
            bool isNotify = false;
            bool isIgnore = false;
            bool isNoMode = false;
            bool isVop = false;
            bool isAop = false;
            bool isAway = false;
            int method = 0;
            // Idle time defaults to 0, so rules created here carry no idle condition unless -I is
            // given.
            int idletime = 0;
            // -1 means no position was given. -s takes a 1-based position, which is decremented
            // before use.
            int edititem = -1;
            int idx = 1;
            bool isChannelOnly = false;
            bool isNetworkOnly = false;

            // first, parse switches
            if ((idx < param.Length) && !string.IsNullOrEmpty(param[idx]) && (param[idx][0] == '-'))
            {
                // Each letter of the switch word sets one flag. I, m and s read the digits that
                // follow them, so '-I300' gives idletime 300. The loop then also visits those
                // digits, but they match no case and are passed over.
                for (int x = 0; x < param[idx].Length; x++)
                {
                    switch (param[idx][x])
                    {
                        case 'C': isChannelOnly = true; continue;
                        case 'N': isNetworkOnly = true; continue;
                        case 'w': isAway = true; continue;
                        case 'a': anyMode = true; continue;
                        case 'n': isNoMode = true; continue;
                        case 'b': addressBook = true; continue;
                        case 'i': isIgnore = true; continue;
                        case 'y': isNotify = true; continue;
                        case 'f': isCreate = true; continue;
                        case 'r': reset = true; continue;
                        case 'o': isAop = true; continue;
                        case 'v': isVop = true; continue;
                        case 'p': isProtect = true; continue;
                        case 'I':
                            int i = x + 1;
                            while (i < param[idx].Length && char.IsDigit(param[idx][i])) { i++; }
                            idletime = Num.ToInt(param[1].Substring(x + 1, i - (x + 1)));
                            continue;
                        case 'm':
                            int m = x + 1;
                            while (m < param[idx].Length && char.IsDigit(param[idx][m])) { m++; }
                            method = Num.ToInt(param[1].Substring(x + 1, m - (x + 1)));
                            continue;
                        case 's':
                            int j = x + 1;
                            while (j < param[idx].Length && char.IsDigit(param[idx][j])) { j++; }
                            // A missing or unreadable number after -s gives -1, which leaves no
                            // edit position.
                            edititem = Num.ToInt(param[1].Substring(x + 1, j - (x + 1)), -1);
                            continue;
                    }
                }
                // Consumes the switch word, so the next argument is the mask, or 'on' or 'off'.
                idx++;
            }

            //show on/off toggle
            if (idx < param.Length && Strings.Compare(param[idx], "on", true))
            {
                // Saved under Icons/ShowNicklistIcons, and all nicklists are redrawn again even
                // when the value did not change.
                ShowNicklistIcons = true;
                ZensaLix.Utils.Files.SaveConfig("Icons", "ShowNicklistIcons", ShowNicklistIcons.ToString());
                ZensaLix.GUI.Controls.NicklistBox.InvalidateAll();
                Scripting.ClientMessage(string.Format(Language.NickIconsAre0, ShowNicklistIcons ? Language.On.ToLower() : Language.Off.ToLower()), window, false, quiet);
                return;
            }
            if (idx < param.Length && Strings.Compare(param[idx], "off", true))
            {
                ShowNicklistIcons = false;
                ZensaLix.Utils.Files.SaveConfig("Icons", "ShowNicklistIcons", ShowNicklistIcons.ToString());
                ZensaLix.GUI.Controls.NicklistBox.InvalidateAll();
                Scripting.ClientMessage(string.Format(Language.NickIconsAre0, ShowNicklistIcons ? Language.On.ToLower() : Language.Off.ToLower()), window, false, quiet);
                return;
            }

            //show nickicons only
            if (idx >= param.Length)
            {
                // Nothing follows the switches, so only the current state is reported.
                Scripting.ClientMessage(string.Format(Language.NickIconsAre0, ShowNicklistIcons ? Language.On.ToLower() : Language.Off.ToLower()), window, false, quiet);
                return;
            }

            //remove nickicon..
            if (reset)
            {
                // A numeric argument is first taken as a 1-based position, so '-r 3' removes the
                // third rule. If that position is out of range, the same text is then tried as a
                // rule's original mask.
                if (Num.IsNumeric(param[idx]))
                {
                    var item = Num.ToInt(param[idx]) - 1;
                    if (item > -1)
                    {
                        if (NickIconItems.Count > 0 && item < NickIconItems.Count)
                        {
                            NickIconItems.RemoveAt(item);
                            SaveNickIcons();
                            ZensaLix.GUI.Controls.NicklistBox.InvalidateAll();
                            // The message shows the position the user gave, not the zero-based
                            // index.
                            Scripting.ClientMessage(string.Format(Language.RemovedItem0FromIconList, item + 1), window, false, quiet);
                            return;
                        }
                    }
                }
                // Only the first rule whose OrgNick matches is removed. When nothing matches, the
                // method returns without a message.
                for (int i = 0; i < NickIconItems.Count; i++)
                {
                    if (Strings.Compare(NickIconItems[i].OrgNick, param[idx], true))
                    {
                        NickIconItems.RemoveAt(i);
                        SaveNickIcons();
                        ZensaLix.GUI.Controls.NicklistBox.InvalidateAll();
                        Scripting.ClientMessage(string.Format(Language.Removed0FromIconList, param[idx]), window, false, quiet);
                        return;
                    }
                }
                return;
            }

            //Setup nickicon..
            if ((idx + 1) >= param.Length)
            {
                // A mask and an icon are both required after the switches.
                Scripting.ShowScriptError(script, "/inick: " + Language.InsufficientParameters, line);
                return;
            }
            // '*' is stored as an empty mask. That yields no nick patterns, so the rule matches
            // any nick in FindNickIcon. An empty mask also skips the search for an existing rule,
            // so each '*' rule is added as a new one.
            string mask = (Strings.Compare(param[idx], "*")) ? string.Empty : param[idx];
            idx++;
            string icon = Strings.NoQt(param[idx]);
            idx++;
            string channelmodes = string.Empty;
            string levels = string.Empty;
            string channels = string.Empty;
            string networks = string.Empty;
            // The optional arguments are positional: channels only when -C was given, then
            // networks only when -N was given, then channel modes, then levels.
            if (idx < param.Length & isChannelOnly)
            {
                channels = param[idx];
                idx++;
            }
            if (idx < param.Length & isNetworkOnly)
            {
                networks = param[idx];
                idx++;
            }
            if (idx < param.Length)
            {
                channelmodes = param[idx];
                idx++;
            }
            if (idx < param.Length)
            {
                levels = param[idx];
            }

            //parse incoming data into nicklist icon info
            int idx2 = -1;
            // Unless -f forces a new rule, an existing rule with the same original mask is looked
            // up so that it can be replaced in place.
            if (!isCreate && !string.IsNullOrEmpty(mask))
            {
                for (int i1 = 0; i1 < NickIconItems.Count; i1++)
                {
                    if (Strings.Compare(NickIconItems[i1].OrgNick, mask, true))
                    {
                        idx2 = i1;
                        break;
                    }
                }
            }
            var r = new NickItem();
            r.OrgNick = mask;
            // Each comma-separated entry without '@' becomes a full nick!user@host pattern, so
            // 'Bob' becomes 'Bob!*@*' and can be matched against a user's full mask.
            var nicks = mask.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            for (int i1 = 0; i1 < nicks.Length; i1++)
            {
                r.Nicks.Add(nicks[i1].IndexOf("@", StringComparison.Ordinal) == -1 ? nicks[i1] + "!*@*" : nicks[i1]);
            }
            r.AddressBook = addressBook;
            r.AnyMode = anyMode;
            r.ChannelModes = channelmodes;
            r.Icon = icon;
            r.IdleTime = idletime;
            r.Ignore = isIgnore;
            r.Levels = levels;
            r.Mask = mask;
            r.NoMode = isNoMode;
            r.Notify = isNotify;
            r.Aop = isAop;
            r.Vop = isVop;
            r.Protect = isProtect;
            r.Away = isAway;
            // A method of 0 (no -m given) means All. Any other number is cast to the enum as
            // given.
            r.NickItemMethod = (method == 0 ? NickItemMethod.All : (NickItemMethod)method);
            // Rules made by this command never set NoAddress. That flag only comes from saved
            // configuration.
            r.NoAddress = false;
            r.Channels.AddRange(channels.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            r.Networks.AddRange(networks.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

            //check if trying to edit an existing icon
            edititem--;
            // This moves an existing rule. The old copy is removed and idx2 is cleared, so the new
            // rule is inserted at the requested index below instead of replacing the old one in
            // place. For example, '-s1 Bob new.png' with Bob third in the list removes index 2 and
            // inserts at 0.
            if ((edititem > -1) && (edititem < NickIconItems.Count) && (NickIconItems.Count > 0) && (idx2 > -1))
            {
                NickIconItems.RemoveAt(idx2);
                idx2 = -1;
            }

            if (idx2 > -1 && !isCreate)
            {
                // Drops the old icon from the cache if no other rule still uses it. The old rule
                // is still in the list here and counts as one user.
                RemoveIconFile(NickIconItems[idx2].Icon);
                NickIconItems[idx2] = r;
                Scripting.ClientMessage(string.Format(Language.Updated0InIconList, mask), window, false, quiet);
            }
            else
            {
                // An index past the end of the list, counted after any removal above, falls back
                // to appending.
                if ((edititem > -1) && (edititem < NickIconItems.Count) && (NickIconItems.Count > 0))
                    NickIconItems.Insert(edititem, r);
                else
                    NickIconItems.Add(r);

                Scripting.ClientMessage(string.Format(Language.Added0ToIconList, mask), window, false, quiet);
            }

            // Registers the icon in the cache under its path as given, so GetImage can find it by
            // the rule's Icon value.
            if (!Files.ContainsKey(r.Icon))
            {
                var s = new ImageItem();
                s.ImageKey = r.Icon;
                s.Filename = r.Icon;
                s.FixedAspect = true;
                Files.Add(r.Icon, s);
            }
            // The whole list is rewritten after every add or update.
            SaveNickIcons();
            ZensaLix.GUI.Controls.NicklistBox.InvalidateAll();
        }

        /// <summary>
        /// Removes a file's cache entry when at most one rule refers to it. It is called while the
        /// rule being replaced is still listed, so two rules sharing x.png keep the entry, while a
        /// single rule using it lets it go.
        /// </summary>
        internal static void RemoveIconFile(string file)
        {
            var found = 0;
            for (var i = 0; i < NickIconItems.Count; i++)
            {
                if (Strings.Compare(NickIconItems[i].Icon, file, true)) found++;
            }
            if (found < 2 && Files.ContainsKey(file)) Files.Remove(file);
        }

        internal static Image GetImage(Image image, short lineHeight)
        {
            // Scales the image to a square lineHeight pixels on each side.
            return Drawing.ResizeImage(image, lineHeight, lineHeight);
        }

        /// <summary>
        /// Returns the cached entry for the key, or null when there is none. It writes lineHeight
        /// onto the shared entry, so the entry carries whatever height the last caller asked for.
        /// </summary>
        internal static ImageItem GetImage(string imageKey, short lineHeight)
        {
            ImageItem info = null;
            if (Files.ContainsKey(imageKey))
            {
                info = Files[imageKey];
                if (info != null)
                {
                    info.LineHeight = lineHeight;
                }
            }
            return info;
        }

        /// <summary>
        /// Rebuilds both collections from the first-run options. It finds the section header, then
        /// reads key=value lines until a blank line, another '[' header or the end of the options.
        /// Only the first matching section is read.
        /// </summary>
        internal static void Load()
        {
            NickIconItems.Clear();
            Files.Clear();
            for (var i = 0; i < Options.FirstRunOptions.Count; i++)
            {
                if (Strings.Compare(Options.FirstRunOptions[i], "[NicklistIcons]", true))
                {
                    var j = i + 1;
                    while (j < Options.FirstRunOptions.Count && !string.IsNullOrEmpty(Options.FirstRunOptions[j]))
                    {
                        if (Options.FirstRunOptions[j][0] == '[') break;
                        var index = Options.FirstRunOptions[j].IndexOf("=", StringComparison.Ordinal);
                        // Lines without '=' or with an empty key are skipped. The key itself is
                        // not used, so rules load in file order.
                        if (index > 0)
                        {
                            var op1 = Options.FirstRunOptions[j].Substring(0, index);
                            index ++;
                            var op2 = Options.FirstRunOptions[j].Substring(index, Options.FirstRunOptions[j].Length - index);

                            // The value is a '¦'-separated record in the field order
                            // BuildNickIconString writes. At least six fields are required; later
                            // fields are read only when present, so shorter records keep the
                            // defaults.
                            var dataitem = op2.Split(new[] { '¦' });
                            if (dataitem.Length > 5)
                            {
                                var item = new NickItem();
                                item.Mask = dataitem[0];
                                // The icon path is passed through FindPath on load, while saving
                                // passes it through ReplacePath.
                                item.Icon = ZensaLix.Utils.Files.FindPath(dataitem[1]);
                                item.ChannelModes = dataitem[2];
                                item.AnyMode = Strings.Compare(dataitem[3], "true", true);
                                item.NoMode = Strings.Compare(dataitem[4], "true", true);
                                // An unreadable idle time gives -1, which never blocks a rule in
                                // FindNickIcon.
                                item.IdleTime = Num.ToInt(dataitem[5], -1);
                                item.OrgNick = dataitem[0];
                                var nicks = dataitem[0].Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                for (var i1 = 0; i1 < nicks.Length; i1++)
                                {
                                    item.Nicks.Add(nicks[i1].IndexOf("@", StringComparison.Ordinal) == -1 ? nicks[i1] + "!*@*" : nicks[i1]);
                                }
                                if (dataitem.Length > 6)
                                    item.Levels = dataitem[6];
                                // Ignore, notify and address book are read only when all three
                                // fields are present.
                                if (dataitem.Length > 9)
                                {
                                    item.Ignore = Strings.IsBool(dataitem[7]);
                                    item.Notify = Strings.IsBool(dataitem[8]);
                                    item.AddressBook = Strings.IsBool(dataitem[9]);
                                }
                                if (dataitem.Length > 10)
                                {
                                    item.NickItemMethod = (NickItemMethod)Num.ToInt(dataitem[10]);
                                }
                                else
                                {
                                    // Records without a method field default to Nicklist only.
                                    item.NickItemMethod = NickItemMethod.Nicklist;
                                }
                                if (dataitem.Length > 13)
                                {
                                    item.Aop = Strings.IsBool(dataitem[11]);
                                    item.Vop = Strings.IsBool(dataitem[12]);
                                    item.Protect = Strings.IsBool(dataitem[13]);
                                }
                                //<rule> | <icon> | <chan modes> | <any mode> | <no mode> | <icon for X idle> | <levels>
                                //<ignore> | <notify> | <addbook> | <method> | <aop> | <vop> | <protected> | <network> | <channel>
                                if (dataitem.Length > 15)
                                {
                                    item.Networks.AddRange(dataitem[14].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                                    // Channel names are trimmed, given a leading '#' when it is
                                    // missing, and de-duplicated. For example, 'a, #a' yields only
                                    // '#a'.
                                    foreach (var chan in dataitem[15].Split(new[] {','}))
                                    {
                                        var channel = chan.Trim();
                                        if (!string.IsNullOrEmpty(channel))
                                        {
                                            channel = !channel.StartsWith("#", StringComparison.Ordinal) ? "#" + channel : channel;
                                            if (!item.Channels.Contains(channel))
                                            {
                                                item.Channels.Add(channel);
                                            }
                                        }
                                    }
                                }
                                if (dataitem.Length > 16)
                                {
                                    item.Away = Strings.IsBool(dataitem[16]);
                                }
                                if (dataitem.Length > 17)
                                {
                                    item.NoAddress = Strings.IsBool(dataitem[17]);
                                }
                                NickIconItems.Add(item);
                                if (!Files.ContainsKey(item.Icon))
                                {
                                    var s = new ImageItem();
                                    s.ImageKey = item.Icon;
                                    s.Filename = item.Icon;
                                    s.FixedAspect = true;
                                    Files.Add(item.Icon, s);
                                }
                            }
                        }
                        j++;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Searches this class's own rules and images, through the overload below with themeManager
        /// false.
        /// </summary>
        internal static ImageItem FindNickIcon(string nick, string mask, string channelprefix, string channel, NickItemMethod nickItemMethod, int idletime, Server server, int lineHeight)
        {
            return FindNickIcon(nick, mask, channelprefix, channel, nickItemMethod, idletime, server, lineHeight, false);
        }

        /// <summary>
        /// Returns the image of the first rule, in list order, that passes every filter, or null. A
        /// rule is skipped when it has no icon, lacks a bit of the requested method, or is limited
        /// to networks or channels that don't match. themeManager switches both the rule list and
        /// the image lookup to the theme manager's.
        /// </summary>
        internal static ImageItem FindNickIcon(string nick, string mask, string channelprefix, string channel, NickItemMethod nickItemMethod, int idletime, Server server, int lineHeight, bool themeManager)
        {
            var userlevel = new CsList();
            var check = false;
            var nickIconItems = themeManager ? Options.MainForm.ThemeManager.NicklistIconsList : NickIconItems;
            for (var index = 0; index < nickIconItems.Count; index++)
            {
                var item = nickIconItems[index];

                if (string.IsNullOrEmpty(item.Icon)) continue;
                
                // The method works as a bit set: the rule must contain every bit of the request,
                // so a rule holding only Nicklist is skipped when the request includes any other
                // bit.
                if (((item.NickItemMethod & nickItemMethod) != nickItemMethod)) continue;

                if (item.Networks.Count > 0 && (server == null || !item.ContainsNetwork(server.Network))) continue;

                if (item.Channels.Count > 0 && (channel == null || !item.ContainsChannel(channel))) continue;

                // NoAddress rules match only when the mask is empty or ends with '!@', meaning no
                // user or host is known. The rule's nick patterns are not checked in that case.
                if (item.NoAddress)
                {
                    if (!string.IsNullOrEmpty(mask) && !mask.EndsWith("!@", StringComparison.Ordinal)) continue;
                }
                else if (item.Nicks.Count > 0)
                {
                    var foundNick = false;
                    for (var index1 = 0; index1 < item.Nicks.Count; index1++)
                    {
                        // '$me' in a pattern stands for the current nick on this server, or the
                        // literal 'MyNick' when there is no server. A single matching pattern is
                        // enough.
                        if (Strings.IsMatch(item.Nicks[index1].Replace("$me", server != null ? server.Nick : "MyNick"), mask))
                            foundNick = true;
                    }
                    if (!foundNick) continue;
                }

                //if the user hasn't became idle, don't even bother with any of the checks
                if (item.IdleTime > 0 && (nickItemMethod != NickItemMethod.Nicklist || idletime < item.IdleTime))
                    continue;
                    
                //nicklist only, idletime isn't -1, and we are not idle yet
                if ((nickItemMethod == NickItemMethod.Nicklist) && (item.IdleTime != -1) && (idletime < item.IdleTime))
                    continue;

                //userlevels match up?
                if (!string.IsNullOrEmpty(item.Levels))
                {
                    // Access levels are fetched once per call and reused for later rules. They
                    // come from the server's user entry when the nick is known there, and
                    // otherwise from checking the mask.
                    if (!check)
                    {
                        check = true;
                        if (server != null && server.Users.ContainsKey(nick))
                        {
                            userlevel = server.Users[nick].AccessLevels;
                        }
                        else
                        {
                            userlevel = UserAccessLevels.CheckAccessLevel(mask);
                        }
                    }
                    // Levels are a comma list, and holding any one of them is enough: 'op,friend'
                    // matches a user who has only 'friend'.
                    var levels = item.Levels.Split(new[] { ',' });
                    for (var i = 0; i < levels.Length; i++)
                        if (userlevel.Contains(levels[i]))
                            return themeManager ? Options.MainForm.ThemeManager.GetImage(item.Icon, (short)lineHeight) : GetImage(item.Icon, (short)lineHeight);
                    // A rule with levels set is decided by levels alone. On a miss it is skipped,
                    // and its other flags, away setting and mode filter are never looked at.
                    continue;
                }

                //if they are on /Ignore list
                if (item.Ignore)
                {
                    // Like levels, each of ignore, notify, address book, aop, avoice and protect,
                    // checked in this order, decides the rule by itself once set: the image is
                    // returned on a hit, and the rule is skipped otherwise.
                    if (IrcClient.CheckIgnore3(mask, server != null ? server.Network : string.Empty, channel, string.Empty))
                        return themeManager ? Options.MainForm.ThemeManager.GetImage(item.Icon, (short)lineHeight) : GetImage(item.Icon, (short)lineHeight);
                    continue;
                }

                //if they are on /Notify list
                if (item.Notify)
                {
                    // Notify matches when the nick is listed and its entry has no network, there
                    // is no server, or the entry's network equals the server's network or host
                    // target.
                    if (Notify.NotifyList.ContainsKey(nick) && (string.IsNullOrEmpty(Notify.NotifyList[nick].Network)
                        || server == null || Strings.Compare(Notify.NotifyList[nick].Network, server.Network, true) 
                        || Strings.Compare(Notify.NotifyList[nick].Network, server.HostTarget, true)))
                        return themeManager ? Options.MainForm.ThemeManager.GetImage(item.Icon, (short)lineHeight) : GetImage(item.Icon, (short)lineHeight);
                    continue;
                }

                //if they are on /Addressbook list
                if (item.AddressBook)
                {
                    // The address book is matched by nick alone, not by mask.
                    foreach (var kvp in Abook.Users)
                    {
                        if (Strings.Compare(kvp.Nick, nick, true))
                            return themeManager ? Options.MainForm.ThemeManager.GetImage(item.Icon, (short)lineHeight) : GetImage(item.Icon, (short)lineHeight);
                    }
                    continue;
                }
                    
                //if they are on /Aop list
                if (item.Aop)
                {
                    if (AutoUserControl.GetAutoOpUserMatch(mask, channel, server == null ? string.Empty : server.Network) != null)
                        return themeManager ? Options.MainForm.ThemeManager.GetImage(item.Icon, (short)lineHeight) : GetImage(item.Icon, (short)lineHeight);
                    continue;
                }

                //if they are on /Avoice list
                if (item.Vop)
                {
                    if (AutoUserControl.GetAutoVoiceUserMatch(mask, channel, server == null ? string.Empty : server.Network) != null)
                        return themeManager ? Options.MainForm.ThemeManager.GetImage(item.Icon, (short)lineHeight) : GetImage(item.Icon, (short)lineHeight);
                    continue;
                }

                //if they are on /Aprotect list
                if (item.Protect)
                {
                    if (AutoUserControl.GetAutoProtectUserMatch(mask, channel, server == null ? string.Empty : server.Network) != null)
                        return themeManager ? Options.MainForm.ThemeManager.GetImage(item.Icon, (short)lineHeight) : GetImage(item.Icon, (short)lineHeight);
                    continue;
                }

                //if they are away
                if (item.Away)
                {
                    // Away only filters; it does not decide. An away rule that passes still has to
                    // pass the mode check below.
                    if (!(server != null && server.Users.ContainsKey(nick) && server.Users[nick].IsAway)) continue;
                }

                //if the user has a channelmode matching.. no need to check when they have nomode or anymode
                if (!(string.IsNullOrEmpty(item.ChannelModes) && !item.AnyMode && !item.NoMode))
                {
                    // The mode check applies only when the rule names channel modes or sets
                    // any-mode or no-mode. It then passes when the user has a prefix and AnyMode
                    // is set, when the prefix occurs in ChannelModes, or when the user has no
                    // prefix and NoMode is set. For example, ChannelModes '@%' with prefix '%'
                    // passes.
                    if (!((!string.IsNullOrEmpty(channelprefix) && item.AnyMode) || (item.ChannelModes != null
                        && !string.IsNullOrEmpty(channelprefix) && item.ChannelModes.IndexOf(channelprefix, StringComparison.InvariantCulture) > -1)
                        || (string.IsNullOrEmpty(channelprefix) && item.NoMode))) continue;
                }
                return themeManager ? Options.MainForm.ThemeManager.GetImage(item.Icon, (short)lineHeight) : GetImage(item.Icon, (short)lineHeight);
            }
            return null;
        }

        internal static string BuildNickIconString(NickItem nickItem)
        {
            // Writes a rule as eighteen '¦'-separated fields in the order Load reads them.
            // Booleans are written as True or False, and the method as its integer value.
            return nickItem.Mask + "¦" // #mask
                + ZensaLix.Utils.Files.ReplacePath(nickItem.Icon) + "¦" // #icon
                + nickItem.ChannelModes + "¦" // #channelmodes
                + nickItem.AnyMode + "¦" // #anymode
                + nickItem.NoMode + "¦" // #nomode
                + nickItem.IdleTime + "¦" // #idletime
                + nickItem.Levels + "¦" // #acl
                + nickItem.Ignore + "¦" // #ignore
                + nickItem.Notify + "¦" // #notify
                + nickItem.AddressBook + "¦" // #addressbook
                + (int)nickItem.NickItemMethod + "¦"
                + nickItem.Aop + "¦"
                + nickItem.Vop + "¦"
                + nickItem.Protect + "¦"
                + string.Join(",", nickItem.Networks.ToArray()) + "¦"
                + string.Join(",", nickItem.Channels.ToArray()) + "¦"
                + nickItem.Away + "¦" // if user is indicated as being away
                + nickItem.NoAddress;
        }

        /// <summary>
        /// Rewrites the NickListIcons section of config.ini. The section is removed, each rule is
        /// written as n0, n1 and so on in list order, and the file is saved with the Unicode flag
        /// it was read with.
        /// </summary>
        internal static void SaveNickIcons()
        {
            var isUnicode = false;
            var iniFile = ZensaLix.Utils.Files.ReadFileInternal(ZensaLix.Utils.Files.Combine(Program.ConfDir, "config.ini"), out isUnicode);
            Ini.RemIni(iniFile, "NickListIcons");
            var n = 0;
            foreach (var ni in NickIconItems)
            {
                Ini.WriteIni(iniFile, "NickListIcons", "n" + n, BuildNickIconString(ni));
                n++;
            }
            ZensaLix.Utils.Files.SaveConfig(string.Join(Environment.NewLine, iniFile.ToArray()), isUnicode);
        }
    }
}
