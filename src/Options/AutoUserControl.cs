/*
 * Keeps three shared static lists of auto-op, auto-voice and auto-protect entries, plus three
 * on/off flags. Each entry is an address mask that can be limited to certain channels and
 * networks. LoadUsers clears the lists and refills them from the [voice], [op] and [protect]
 * sections of control.ini, and SaveUsers writes them back in the same
 * "address,channels,\"networks\"" value form. The plain lookups compare a mask with the stored
 * addresses. The Match lookups test each stored address with Strings.IsMatch, then filter by
 * network and then by channel, and the first entry that passes is returned.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Utils;

namespace ZensaLix.Options
{
    internal static class AutoUserControl
    {
        /// <summary>
        /// These flags are persisted by SaveControlStatus; none of the lookups here read them.
        /// </summary>
        internal static bool UseAutoVoiceUsers;
        internal static bool UseAutoOpUsers;
        internal static bool UseAutoProtectUsers;

        /// <summary>
        /// List order is file order after LoadUsers, and every lookup returns the first hit, so an
        /// earlier entry takes precedence over a later one.
        /// </summary>
        internal static List<AutoUserControlItem> AutoOpUsers = new List<AutoUserControlItem>();
        internal static List<AutoUserControlItem> AutoVoiceUsers = new List<AutoUserControlItem>();
        internal static List<AutoUserControlItem> AutoProtectUsers = new List<AutoUserControlItem>();

        /// <summary>
        /// Exact lookup: returns the first auto-op entry whose Address compares equal to the mask
        /// via Strings.Compare, or null if there is none.
        /// </summary>
        internal static AutoUserControlItem GetAutoOpUser(string mask)
        {
            // A bare nick with no '!', '@' or '*' is widened, so "alice" becomes "alice!*@*" and
            // finds the entry stored under that form. A null mask throws here.
            if (mask.IndexOf("!", StringComparison.Ordinal) == -1 && mask.IndexOf("@", StringComparison.Ordinal) == -1 &&
                mask.IndexOf("*", StringComparison.Ordinal) == -1)
                mask += "!*@*";
            for (int i = 0; i < AutoOpUsers.Count; i++)
            {
                if (Strings.Compare(mask, AutoOpUsers[i].Address, true))
                    return AutoOpUsers[i];
            }
            return null;
        }

        /// <summary>
        /// Returns the first auto-op entry whose address matches the mask and whose network and
        /// channel lists admit the given network and channel. A null or empty argument, or an empty
        /// list on the entry, counts as matching anything.
        /// </summary>
        internal static AutoUserControlItem GetAutoOpUserMatch(string mask, string channel, string network)
        {
            if (mask.IndexOf("!", StringComparison.Ordinal) == -1 && mask.IndexOf("@", StringComparison.Ordinal) == -1 &&
                mask.IndexOf("*", StringComparison.Ordinal) == -1)
                mask += "!*@*";
            for (int i = 0; i < AutoOpUsers.Count; i++)
            {
                if (Strings.IsMatch(AutoOpUsers[i].Address, mask))
                {
                    // Example: an entry limited to ["Net1"] is skipped when network is "Net2", but
                    // accepted when network is null or empty.
                    var foundNetwork = string.IsNullOrEmpty(network) || AutoOpUsers[i].Networks.Count == 0;
                    if(!foundNetwork)
                        for (int j = 0; j < AutoOpUsers[i].Networks.Count; j++)
                        {
                            if (Strings.Compare(AutoOpUsers[i].Networks[j], network, true))
                            {
                                foundNetwork = true;
                                break;
                            }
                        }
                    // Skips to the next entry rather than returning null, so a later entry with
                    // the same address but other networks can still match.
                    if (!foundNetwork) continue;
                    var foundChan = string.IsNullOrEmpty(channel) || AutoOpUsers[i].Channels.Count == 0;
                    if(!foundChan)
                        for (int j = 0; j < AutoOpUsers[i].Channels.Count; j++)
                        {
                            if (Strings.Compare(AutoOpUsers[i].Channels[j], channel, true))
                            {
                                foundChan = true;
                                break;
                            }
                        }
                    // A failed channel check also falls through to the next entry.
                    if(foundChan)
                        return AutoOpUsers[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Same exact lookup as GetAutoOpUser, run over AutoVoiceUsers.
        /// </summary>
        internal static AutoUserControlItem GetAutoVoiceUser(string mask)
        {
            if (mask.IndexOf("!", StringComparison.Ordinal) == -1 && mask.IndexOf("@", StringComparison.Ordinal) == -1 &&
                mask.IndexOf("*", StringComparison.Ordinal) == -1)
                mask += "!*@*";
            for (int i = 0; i < AutoVoiceUsers.Count; i++)
            {
                if (Strings.Compare(mask, AutoVoiceUsers[i].Address, true))
                    return AutoVoiceUsers[i];
            }
            return null;
        }

        /// <summary>
        /// Same network-then-channel filtering as GetAutoOpUserMatch, run over AutoVoiceUsers.
        /// </summary>
        internal static AutoUserControlItem GetAutoVoiceUserMatch(string mask, string channel, string network)
        {
            if (mask.IndexOf("!", StringComparison.Ordinal) == -1 && mask.IndexOf("@", StringComparison.Ordinal) == -1 &&
                mask.IndexOf("*", StringComparison.Ordinal) == -1)
                mask += "!*@*";
            for (int i = 0; i < AutoVoiceUsers.Count; i++)
            {
                if (Strings.IsMatch(AutoVoiceUsers[i].Address, mask))
                {
                    var foundNetwork = string.IsNullOrEmpty(network) || AutoVoiceUsers[i].Networks.Count == 0;
                    if (!foundNetwork)
                        for (int j = 0; j < AutoVoiceUsers[i].Networks.Count; j++)
                        {
                            if (Strings.Compare(AutoVoiceUsers[i].Networks[j], network, true))
                            {
                                foundNetwork = true;
                                break;
                            }
                        }
                    if (!foundNetwork) continue;
                    var foundChan = string.IsNullOrEmpty(channel) || AutoVoiceUsers[i].Channels.Count == 0;
                    if (!foundChan)
                        for (int j = 0; j < AutoVoiceUsers[i].Channels.Count; j++)
                        {
                            if (Strings.Compare(AutoVoiceUsers[i].Channels[j], channel, true))
                            {
                                foundChan = true;
                                break;
                            }
                        }
                    if (foundChan)
                        return AutoVoiceUsers[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Same exact lookup as GetAutoOpUser, run over AutoProtectUsers.
        /// </summary>
        internal static AutoUserControlItem GetAutoProtectUser(string mask)
        {
            if (mask.IndexOf("!", StringComparison.Ordinal) == -1 && mask.IndexOf("@", StringComparison.Ordinal) == -1 &&
                            mask.IndexOf("*", StringComparison.Ordinal) == -1)
                mask += "!*@*";
            for (int i = 0; i < AutoProtectUsers.Count; i++)
            {
                if (Strings.Compare(mask, AutoProtectUsers[i].Address, true))
                    return AutoProtectUsers[i];
            }
            return null;
        }

        /// <summary>
        /// Same network-then-channel filtering as GetAutoOpUserMatch, run over AutoProtectUsers.
        /// </summary>
        internal static AutoUserControlItem GetAutoProtectUserMatch(string mask, string channel, string network)
        {
            if (mask.IndexOf("!", StringComparison.Ordinal) == -1 && mask.IndexOf("@", StringComparison.Ordinal) == -1 &&
                            mask.IndexOf("*", StringComparison.Ordinal) == -1)
                mask += "!*@*";
            for (int i = 0; i < AutoProtectUsers.Count; i++)
            {
                if (Strings.IsMatch(AutoProtectUsers[i].Address, mask))
                {
                    var foundNetwork = string.IsNullOrEmpty(network) || AutoProtectUsers[i].Networks.Count == 0;
                    if (!foundNetwork)
                        for (int j = 0; j < AutoProtectUsers[i].Networks.Count; j++)
                        {
                            if (Strings.Compare(AutoProtectUsers[i].Networks[j], network, true))
                            {
                                foundNetwork = true;
                                break;
                            }
                        }
                    if (!foundNetwork) continue;
                    var foundChan = string.IsNullOrEmpty(channel) || AutoProtectUsers[i].Channels.Count == 0;
                    if (!foundChan)
                        for (int j = 0; j < AutoProtectUsers[i].Channels.Count; j++)
                        {
                            if (Strings.Compare(AutoProtectUsers[i].Channels[j], channel, true))
                            {
                                foundChan = true;
                                break;
                            }
                        }
                    if (foundChan)
                        return AutoProtectUsers[i];
                }
            }
            return null;
        }

        internal static void SaveControlStatus()
        {
            // Stored as bool.ToString text, "True" or "False".
            Files.SaveConfig("Misc", "UseAutoOpUsers", UseAutoOpUsers.ToString());
            Files.SaveConfig("Misc", "UseAutoVoiceUsers", UseAutoVoiceUsers.ToString());
            Files.SaveConfig("Misc", "UseAutoProtectUsers", UseAutoProtectUsers.ToString());
        }

        /// <summary>
        /// Builds the ini text in section order voice, op, protect, keyed n0, n1, … by list index.
        /// Example: address "bob!*@*", channels "#a,#b" and network "Net1" give the value
        /// bob!*@*,#a,#b,"Net1". The networks are quoted because LoadList cuts the quoted part out
        /// before splitting the rest on commas.
        /// </summary>
        internal static void SaveUsers()
        {
            var controlText = new List<string>();
            for (int i = 0; i < AutoVoiceUsers.Count; i++)
                Ini.WriteIni(controlText, "voice", "n" + i, AutoVoiceUsers[i].Address + "," +
                    AutoVoiceUsers[i].ChannelsString + ",\"" + AutoVoiceUsers[i].NetworksString + "\"");
            for (int i = 0; i < AutoOpUsers.Count; i++)
                Ini.WriteIni(controlText, "op", "n" + i, AutoOpUsers[i].Address + "," +
                    AutoOpUsers[i].ChannelsString + ",\"" + AutoOpUsers[i].NetworksString + "\"");
            for (int i = 0; i < AutoProtectUsers.Count; i++)
                Ini.WriteIni(controlText, "protect", "n" + i, AutoProtectUsers[i].Address + "," +
                    AutoProtectUsers[i].ChannelsString + ",\"" + AutoProtectUsers[i].NetworksString + "\"");

            // Lines are joined with Environment.NewLine, and the nick list boxes are invalidated
            // afterwards so they redraw against the updated lists.
            Files.SaveFileWithBackup("control.ini", String.Join(Environment.NewLine, controlText.ToArray()));
            NicklistBox.InvalidateAll();
        }

        /// <summary>
        /// Clearing first makes a reload replace the lists rather than append to them.
        /// </summary>
        internal static void LoadUsers()
        {
            AutoOpUsers.Clear();
            AutoVoiceUsers.Clear();
            AutoProtectUsers.Clear();

            var controlText = Files.ReadFile(Files.Combine(Program.ConfDir, "control.ini"));
            LoadList(controlText, "[voice]", AutoVoiceUsers);
            LoadList(controlText, "[op]", AutoOpUsers);
            LoadList(controlText, "[protect]", AutoProtectUsers);
        }

        /// <summary>
        /// Scans every line for a header equal to section, then reads the lines after it until a
        /// blank line, a line starting with '[', or the end of the text.
        /// </summary>
        private static void LoadList(IList<string> list, string section, ICollection<AutoUserControlItem> autoList)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (Strings.Compare(list[i], section, true))
                {
                    int j = i + 1;
                    // A blank line ends the section just as the next header does.
                    for (; j < list.Count && (!string.IsNullOrEmpty(list[j]) && list[j][0] != '['); j++)
                    {
                        var eqPos = list[j].IndexOf("=", StringComparison.Ordinal);
                        // eqPos > 0 requires a non-empty key, and lines without '=' are skipped.
                        // The key itself is never used, so the n-numbering does not matter when
                        // loading.
                        if (eqPos > 0)
                        {
                            string[] parms = new string[2];
                            parms[0] = list[j].Substring(0, eqPos);
                            eqPos++;
                            parms[1] = list[j].Substring(eqPos, list[j].Length - eqPos);
                            string networks = string.Empty;
                            // The first and last quote mark delimit the networks, and that segment
                            // is removed from the value. Example: bob!*@*,#a,#b,"Net1,Net2" leaves
                            // bob!*@*,#a,#b, for the comma split, and the networks come from
                            // Strings.NoQt of "Net1,Net2". A lone quote mark stays in the value.
                            int qtPos = parms[1].IndexOf("\"", StringComparison.Ordinal);
                            if(qtPos > -1)
                            {
                                int lastQt = parms[1].LastIndexOf("\"", StringComparison.Ordinal);
                                if(lastQt > -1 && lastQt != qtPos)
                                {
                                    networks = Strings.NoQt(parms[1].Substring(qtPos, lastQt - qtPos + 1));
                                    parms[1] = parms[1].Remove(qtPos, lastQt - qtPos + 1);
                                }
                            }
                            string[] parms2 = parms[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            // A value that is empty or holds only commas yields no entry.
                            // Otherwise the first piece is the address and the rest are rejoined
                            // as channels.
                            if (parms2.Length == 0) continue;
                            autoList.Add(new AutoUserControlItem(parms2[0], String.Join(",", parms2, 1, parms2.Length - 1), networks));
                        }
                    }
                    // The outer loop carries on after the section, so a later header with the same
                    // name can add more entries to the same list.
                    i = j;
                }
            }
        }
    }

    /// <summary>
    /// Holds one entry: an address plus channel and network lists parsed from comma- or
    /// space-separated text.
    /// </summary>
    internal class AutoUserControlItem
    {
        private readonly string address;
        private readonly List<string> channels = new List<string>();
        private readonly List<string> networks = new List<string>();
        internal AutoUserControlItem(string address, string channels, string networks)
        {
            this.address = address;
            // Splitting on spaces and commas with RemoveEmptyEntries turns "#a, #b" into
            // ["#a","#b"]. An empty string gives an empty list, which the Match lookups treat as
            // any channel. A null argument throws.
            this.channels.AddRange(channels.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries));
            this.networks.AddRange(networks.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries));
        }
        internal string Address
        {
            get { return address; }
        }

        /// <summary>
        /// Rejoins with commas, so input given as "#a #b" is saved as "#a,#b".
        /// </summary>
        internal string ChannelsString
        {
            get { return String.Join(",", channels.ToArray()).Trim(); }
        }

        /// <summary>
        /// Returns the live list, so changes made through it alter the entry directly and are
        /// written out by the next SaveUsers.
        /// </summary>
        internal List<string> Channels
        {
            get { return channels; }
        }

        internal List<string> Networks
        {
            get { return networks; }
        }

        internal string NetworksString
        {
            get { return String.Join(",", networks.ToArray()).Trim(); }
        }
    }
}
