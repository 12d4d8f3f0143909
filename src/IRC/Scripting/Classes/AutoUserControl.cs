/*
 * Provides script identifiers and slash commands for three address lists: auto-op, auto-voice and
 * protect. All of them live in the static options class ZensaLix.Options.AutoUserControl, and
 * every method reads or changes that shared state. The three Ident methods share one lookup: a
 * numeric first parameter picks an entry by 1-based position, and 0 returns the entry count. A
 * non-numeric parameter is resolved through the list's match method, and the property then picks
 * channels, networks or address. The three Cmd methods parse an optional flag token and then do
 * one of four things: list entries, remove or clear them, report or toggle the on/off state, or
 * add or update an entry. When a numeric mask is given for a nickname whose host is not yet known,
 * the command is queued on the server and a USERHOST request is sent instead.
 */
using System;
using System.Collections.Generic;
using ZensaLix.IRC.Core;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.IRC.Scripting.Classes
{
    /// <summary>
    /// Inside this namespace the bare name AutoUserControl resolves to this class, so the options
    /// class holding the lists and switches must be reached by its full name
    /// ZensaLix.Options.AutoUserControl.
    /// </summary>
    internal static class AutoUserControl
    {
        #region ProtectIdent

        /// <summary>
        /// Resolves one protect-list entry from parameters[0] and returns a property of it as a
        /// string, or an empty string when no entry is found. The list must contain at least one
        /// element, because parameters[0] is indexed unconditionally.
        /// </summary>
        internal static string ProtectIdent(List<string> parameters, string property)
        {
            AutoUserControlItem protectItem = null;

            // A numeric parameter selects by position. With three entries, "0" returns "3", "2"
            // returns the second entry, and "4" fails the bounds check below, so an empty string
            // is returned.
            if (Num.IsNumeric(parameters[0]))
            {
                var num = Num.ToInt(parameters[0], -1);

                if (num == 0)
                {
                    return ZensaLix.Options.AutoUserControl.AutoProtectUsers.Count.ToString();
                }

                // Converts the 1-based script index to a 0-based list index. Values that fall
                // outside 0..Count-1 after the decrement, including the -1 fallback from ToInt
                // (which becomes -2), leave protectItem null.
                num--;
                if (num > -1 && num < ZensaLix.Options.AutoUserControl.AutoProtectUsers.Count && ZensaLix.Options.AutoUserControl.AutoProtectUsers.Count > 0)
                {
                    protectItem = ZensaLix.Options.AutoUserControl.AutoProtectUsers[num];
                }
            }
            else
            {
                // A non-numeric parameter is treated as an address and matched against the protect
                // list, with empty strings passed as the two other arguments.
                protectItem = ZensaLix.Options.AutoUserControl.GetAutoProtectUserMatch(parameters[0], string.Empty, string.Empty);
            }
            // When nothing matched, the result is an empty string whatever property was asked for.
            if (protectItem == null)
            {
                return string.Empty;
            }

            // The property is lower-cased first, so ".TYPE" and ".type" behave the same. ".type"
            // yields the entry's channel string, ".network" its network string, and an empty
            // property yields the address. Any other property falls through to an empty string.
            switch (property.ToLower())
            {
                case ".type":
                    return protectItem.ChannelsString;
                case ".network":
                    return protectItem.NetworksString;
                default:
                    if (string.IsNullOrEmpty(property))
                    {
                        return protectItem.Address;
                    }
                    break;
            }
            return string.Empty;
        }

        #endregion

        #region VopIdent

        /// <summary>
        /// Same lookup as ProtectIdent, applied to the auto-voice list. For example, "1" returns
        /// the first auto-voice entry, and "0" returns how many auto-voice entries exist.
        /// </summary>
        internal static string VopIdent(List<string> parameters, string property)
        {
            AutoUserControlItem autoVoiceItem = null;

            if (Num.IsNumeric(parameters[0]))
            {
                var num = Num.ToInt(parameters[0], -1);
                // A count request returns before any lookup, so "0" never resolves to an entry.
                if (num == 0)
                {
                    return ZensaLix.Options.AutoUserControl.AutoVoiceUsers.Count.ToString();
                }

                num--;

                if (num > -1 && num < ZensaLix.Options.AutoUserControl.AutoVoiceUsers.Count && ZensaLix.Options.AutoUserControl.AutoVoiceUsers.Count > 0)
                {
                    autoVoiceItem = ZensaLix.Options.AutoUserControl.AutoVoiceUsers[num];
                }
            }
            else
            {
                // Address lookup on the auto-voice list, with empty strings for the two other
                // arguments.
                autoVoiceItem = ZensaLix.Options.AutoUserControl.GetAutoVoiceUserMatch(parameters[0], string.Empty, string.Empty);
            }
            if (autoVoiceItem == null)
            {
                return string.Empty;
            }

            // Same property mapping as the protect identifier: channels, networks, address, or
            // empty for unknown properties.
            switch (property.ToLower())
            {
                case ".type":
                    return autoVoiceItem.ChannelsString;
                case ".network":
                    return autoVoiceItem.NetworksString;
                default:
                    if (String.IsNullOrEmpty(property))
                    {
                        return autoVoiceItem.Address;
                    }
                    break;
            }
            return string.Empty;
        }

        #endregion

        #region AopIdent

        /// <summary>
        /// Same lookup as ProtectIdent, applied to the auto-op list. Positions follow list order,
        /// so they shift when entries are removed, or when they are updated, which re-appends them.
        /// </summary>
        internal static string AopIdent(List<string> parameters, string property)
        {
            AutoUserControlItem autoOpItem = null;

            if (Num.IsNumeric(parameters[0]))
            {
                var num = Num.ToInt(parameters[0], -1);
                if (num == 0)
                {
                    return ZensaLix.Options.AutoUserControl.AutoOpUsers.Count.ToString();
                }

                num--;

                if (num > -1 && num < ZensaLix.Options.AutoUserControl.AutoOpUsers.Count && ZensaLix.Options.AutoUserControl.AutoOpUsers.Count > 0)
                {
                    autoOpItem = ZensaLix.Options.AutoUserControl.AutoOpUsers[num];
                }
            }
            else
            {
                // Address lookup on the auto-op list, with empty strings for the two other
                // arguments.
                autoOpItem = ZensaLix.Options.AutoUserControl.GetAutoOpUserMatch(parameters[0], string.Empty, string.Empty);
            }

            if (autoOpItem == null)
            {
                return string.Empty;
            }

            switch (property.ToLower())
            {
                case ".type":
                    return autoOpItem.ChannelsString;
                case ".network":
                    return autoOpItem.NetworksString;
                default:
                    if (String.IsNullOrEmpty(property))
                    {
                        return autoOpItem.Address;
                    }
                    break;
            }
            return string.Empty;
        }

        #endregion

        #region AopCmd

        /// <summary>
        /// Handles the auto-op command. The cursor c starts at 1, so param[0] is never read as an
        /// argument. The window receives all client messages, while script and line are used only
        /// for the insufficient-parameters error. The quiet flag is passed to the status and result
        /// messages.
        /// </summary>
        internal static void AopCmd(string[] param, Server server, string window, Script script, int line, bool quiet)
        {
            var remove = false;
            var listItems = false;
            var nowindow = false;
            var c = 1;

            // Only the first argument can carry flags, and only when it starts with '-'. Letters
            // may be combined, as in "-rw". The '-' itself and unknown letters match no case and
            // are ignored. The cursor then moves past the flag token.
            if (c < param.Length && !String.IsNullOrEmpty(param[c]) && param[c][0] == '-')
            {
                for (var i = 0; i < param[c].Length; i++)
                {
                    switch (param[c][i])
                    {
                        case 'r':
                            remove = true;
                            break;
                        case 'l':
                            listItems = true;
                            break;
                        case 'w':
                            nowindow = true;
                            break;
                    }
                }
                c++;
            }

            // Listing takes precedence over every other flag and argument. Each entry prints as
            // "address (channels)", with "all channels" when the channel string is empty, followed
            // by " - networks" when networks are set. These lines pass false instead of the quiet
            // flag.
            if (listItems)
            {
                for (var i = 0; i < ZensaLix.Options.AutoUserControl.AutoOpUsers.Count; i++)
                {
                    var itemChannels = ZensaLix.Options.AutoUserControl.AutoOpUsers[i].ChannelsString;
                    var itemNetworks = ZensaLix.Options.AutoUserControl.AutoOpUsers[i].NetworksString;
                    Scripting.ClientMessage(ZensaLix.Options.AutoUserControl.AutoOpUsers[i].Address + " (" + (String.IsNullOrEmpty(itemChannels) ? "all channels" : itemChannels) + ")" + (!String.IsNullOrEmpty(itemNetworks) ? " - " + itemNetworks : String.Empty), window, false, false);
                }
                return;
            }

            // With -r and no further argument, the whole auto-op list is cleared and saved.
            if (remove)
            {
                if (c >= param.Length)
                {
                    ZensaLix.Options.AutoUserControl.AutoOpUsers.Clear();
                    ZensaLix.Options.AutoUserControl.SaveUsers();
                    Scripting.ClientMessage(Language.AutoOpListCleared, window, false, quiet);
                    return;
                }
                var removeAddress = param[c];
                // A bare nickname is widened the same way as on add, so "bob" becomes "bob!*@*"
                // and matches the stored form.
                if (removeAddress.IndexOf("!", StringComparison.Ordinal) == -1)
                {
                    removeAddress += "!*@*";
                }

                // The list is changed and saved only when an entry is found for the normalised
                // address; otherwise a not-in-list message is shown.
                var ctlItem = ZensaLix.Options.AutoUserControl.GetAutoOpUser(removeAddress);
                if (ctlItem != null)
                {
                    ZensaLix.Options.AutoUserControl.AutoOpUsers.Remove(ctlItem);
                    ZensaLix.Options.AutoUserControl.SaveUsers();
                    Scripting.ClientMessage(string.Format(Language.Removed0FromAutoOpList, removeAddress), window, false, quiet);
                }
                else
                {
                    Scripting.ClientMessage(string.Format(Language.IsNotInAutoOpList, removeAddress), window, false, quiet);
                }
                return;
            }

            // With no argument left, -w produces a script error. Otherwise the current auto-op
            // switch state is reported.
            if (c >= param.Length)
            {
                if (nowindow)
                {
                    Scripting.ShowScriptError(script, "/aop: " + Language.InsufficientParameters, line);
                }
                else
                {
                    Scripting.ClientMessage(string.Format("Auto-Op is {0}", ZensaLix.Options.AutoUserControl.UseAutoOpUsers ? "on" : "off"), window, false, quiet);
                }
                return;
            }

            // The cursor advances past the first positional argument, so the optional channel,
            // mask and network tokens are read after it.
            var address = param[c];
            c++;

            // The words "on" and "off" in the address slot toggle the auto-op switch instead of
            // adding an entry. They persist through SaveControlStatus rather than SaveUsers.
            if (Strings.Compare(address, "on", true))
            {
                ZensaLix.Options.AutoUserControl.UseAutoOpUsers = true;
                ZensaLix.Options.AutoUserControl.SaveControlStatus();
                Scripting.ClientMessage(string.Format("Auto-Op is {0}", "on"), window, false, quiet);
                return;
            }

            if (Strings.Compare(address, "off", true))
            {
                ZensaLix.Options.AutoUserControl.UseAutoOpUsers = false;
                ZensaLix.Options.AutoUserControl.SaveControlStatus();
                Scripting.ClientMessage(string.Format("Auto-Op is {0}", "off"), window, false, quiet);
                return;
            }

            // Networks default to the current server's network only when connected and -w is
            // absent. With -w, the networks value stays empty and a networks argument is ignored.
            var channels = string.Empty;
            var mask = -1;
            var networks = server.IsConnected && !nowindow ? server.Network : string.Empty;

            // Optional arguments are read in a fixed order: channels (one token starting with
            // '#'), then an integer mask, then networks. For example, "nick #chat 2 ExampleNet"
            // gives channels "#chat", mask 2 and networks "ExampleNet".
            if (c < param.Length && param[c].StartsWith("#", StringComparison.Ordinal))
            {
                channels = param[c];
                c++;
            }

            if (c < param.Length && Num.IsIntNumeric(param[c]))
            {
                mask = Num.ToInt(param[c], -1);
                c++;
            }

            // Only one remaining token becomes the networks value; any tokens after it are not
            // read.
            if (c < param.Length && !nowindow)
            {
                networks = param[c];
            }

            // With a mask, the address is taken as a nickname and replaced by a mask that
            // ServerOptions.GetBanType builds from that user's nick, ident and host.
            if (mask > -1)
            {
                // If the nick is not in server.Users or has no host yet, nothing is added. The
                // command name and every parameter after index 0 are stored in a UserHostStruct on
                // server.Userhosts, UserhostSent is set, and a USERHOST request is sent for the
                // nick.
                if (!server.Users.ContainsKey(address) || String.IsNullOrEmpty(server.Users[address].Host))
                {
                    var userhost = new ZensaLix.IRC.Core.Server.UserHostStruct
                    {
                        Command = "aop",
                        Parameters = string.Join(" ", param, 1, param.Length - 1),
                        Quiet = quiet,
                        Nick = address
                    };
                    server.Userhosts.Add(userhost);
                    server.UserhostSent = true;
                    server.SendRaw("USERHOST " + address, false, true);
                    return;
                }
                address = ServerOptions.GetBanType(mask, server.Users[address].Nick, server.Users[address].Ident, server.Users[address].Host, server);
            }

            // Any address without '!' is completed with "!*@*", so a plain nickname becomes a full
            // address pattern before lookup and storage.
            if (address.IndexOf("!", StringComparison.Ordinal) == -1)
            {
                address += "!*@*";
            }

            // An existing entry for the same address is removed and a new one is appended. An
            // update therefore replaces its channels and networks and moves it to the end of the
            // list, which changes its 1-based index in AopIdent.
            var update = false;
            var existingItem = ZensaLix.Options.AutoUserControl.GetAutoOpUser(address);
            if (existingItem != null)
            {
                update = true;
                ZensaLix.Options.AutoUserControl.AutoOpUsers.Remove(existingItem);
            }

            ZensaLix.Options.AutoUserControl.AutoOpUsers.Add(new AutoUserControlItem(address, channels, networks));
            ZensaLix.Options.AutoUserControl.SaveUsers();
            Scripting.ClientMessage(update ? string.Format("Updated auto-op for {0}", address) : string.Format("Added {0} to auto-op list", address), window, false, quiet);
        }

        #endregion

        #region AvoiceCmd

        /// <summary>
        /// Handles the auto-voice command with the same flag parsing, argument order and USERHOST
        /// deferral as AopCmd. It works on the auto-voice list and the UseAutoVoiceUsers switch,
        /// and its messages are literal strings.
        /// </summary>
        internal static void AvoiceCmd(string[] param, Server server, string window, Script script, int line, bool quiet)
        {
            var remove = false;
            var listItems = false;
            var nowindow = false;
            var c = 1;

            // Flag token parsing: r removes or clears, l lists, and w suppresses the status report
            // and the default or explicit network.
            if (c < param.Length && !String.IsNullOrEmpty(param[c]) && param[c][0] == '-')
            {
                for (var i = 0; i < param[c].Length; i++)
                {
                    switch (param[c][i])
                    {
                        case 'r':
                            remove = true;
                            break;
                        case 'l':
                            listItems = true;
                            break;
                        case 'w':
                            nowindow = true;
                            break;
                    }
                }
                c++;
            }

            // Listing ignores -r and any address, prints one line per auto-voice entry, and
            // returns.
            if (listItems)
            {
                for (var i = 0; i < ZensaLix.Options.AutoUserControl.AutoVoiceUsers.Count; i++)
                {
                    var itemChannels = ZensaLix.Options.AutoUserControl.AutoVoiceUsers[i].ChannelsString;
                    var itemNetworks = ZensaLix.Options.AutoUserControl.AutoVoiceUsers[i].NetworksString;
                    Scripting.ClientMessage(ZensaLix.Options.AutoUserControl.AutoVoiceUsers[i].Address + " (" + (String.IsNullOrEmpty(itemChannels) ? "all channels" : itemChannels) + ")" + (!String.IsNullOrEmpty(itemNetworks) ? " - " + itemNetworks : String.Empty), window, false, false);
                }
                return;
            }

            // Removal without an address clears the auto-voice list. With an address, "!*@*" is
            // appended when it has no '!', before the lookup.
            if (remove)
            {
                if (c >= param.Length)
                {
                    ZensaLix.Options.AutoUserControl.AutoVoiceUsers.Clear();
                    ZensaLix.Options.AutoUserControl.SaveUsers();
                    Scripting.ClientMessage("Auto-Voice list cleared", window, false, quiet);
                    return;
                }
                var removeAddress = param[c];
                if (removeAddress.IndexOf("!", StringComparison.Ordinal) == -1)
                {
                    removeAddress += "!*@*";
                }

                // The removal is saved only when a matching entry was found.
                var ctlItem = ZensaLix.Options.AutoUserControl.GetAutoVoiceUser(removeAddress);
                if (ctlItem != null)
                {
                    ZensaLix.Options.AutoUserControl.AutoVoiceUsers.Remove(ctlItem);
                    ZensaLix.Options.AutoUserControl.SaveUsers();
                    Scripting.ClientMessage(string.Format("Removed {0} from auto-voice list", removeAddress), window, false, quiet);
                }
                else
                {
                    Scripting.ClientMessage(string.Format("{0} is not in auto-voice list", removeAddress), window, false, quiet);
                }
                return;
            }

            // With -w and nothing to add, a script error naming /avoice is shown instead of the
            // status line.
            if (c >= param.Length)
            {
                if (nowindow)
                {
                    Scripting.ShowScriptError(script, "/avoice: " + Language.InsufficientParameters, line);
                }
                else
                {
                    Scripting.ClientMessage(string.Format("Auto-Voice is {0}", ZensaLix.Options.AutoUserControl.UseAutoVoiceUsers ? "on" : "off"), window, false, quiet);
                }
                return;
            }

            var address = param[c];
            c++;

            // The words "on" and "off" set UseAutoVoiceUsers and save the control status. The list
            // itself is not touched.
            if (Strings.Compare(address, "on", true))
            {
                ZensaLix.Options.AutoUserControl.UseAutoVoiceUsers = true;
                ZensaLix.Options.AutoUserControl.SaveControlStatus();
                Scripting.ClientMessage(string.Format("Auto-Voice is {0}", "on"), window, false, quiet);
                return;
            }

            if (Strings.Compare(address, "off", true))
            {
                ZensaLix.Options.AutoUserControl.UseAutoVoiceUsers = false;
                ZensaLix.Options.AutoUserControl.SaveControlStatus();
                Scripting.ClientMessage(string.Format("Auto-Voice is {0}", "off"), window, false, quiet);
                return;
            }

            var channels = string.Empty;
            var mask = -1;
            // Networks default to the connected server's network unless -w was given, in which
            // case they remain empty.
            var networks = server.IsConnected && !nowindow ? server.Network : string.Empty;

            if (c < param.Length && param[c].StartsWith("#", StringComparison.Ordinal))
            {
                channels = param[c];
                c++;
            }

            if (c < param.Length && Num.IsIntNumeric(param[c]))
            {
                mask = Num.ToInt(param[c], -1);
                c++;
            }

            if (c < param.Length && !nowindow)
            {
                networks = param[c];
            }

            // With a numeric mask, an unknown nick or one with no host triggers a USERHOST request
            // tagged "avoice", and the method returns without adding. A known host is turned into
            // a mask by GetBanType.
            if (mask > -1)
            {
                if (!server.Users.ContainsKey(address) || String.IsNullOrEmpty(server.Users[address].Host))
                {
                    var userhost = new ZensaLix.IRC.Core.Server.UserHostStruct
                    {
                        Command = "avoice",
                        Parameters = string.Join(" ", param, 1, param.Length - 1),
                        Quiet = quiet,
                        Nick = address
                    };
                    server.Userhosts.Add(userhost);
                    server.UserhostSent = true;
                    server.SendRaw("USERHOST " + address, false, true);
                    return;
                }
                address = ServerOptions.GetBanType(mask, server.Users[address].Nick, server.Users[address].Ident, server.Users[address].Host, server);
            }

            if (address.IndexOf("!", StringComparison.Ordinal) == -1)
            {
                address += "!*@*";
            }

            // Re-adding an existing address replaces its entry at the end of the auto-voice list
            // and reports "Updated". A new address reports "Added".
            var update = false;
            var existingItem = ZensaLix.Options.AutoUserControl.GetAutoVoiceUser(address);
            if (existingItem != null)
            {
                update = true;
                ZensaLix.Options.AutoUserControl.AutoVoiceUsers.Remove(existingItem);
            }

            ZensaLix.Options.AutoUserControl.AutoVoiceUsers.Add(new AutoUserControlItem(address, channels, networks));
            ZensaLix.Options.AutoUserControl.SaveUsers();
            Scripting.ClientMessage(update ? string.Format("Updated auto-voice for {0}", address) : string.Format("Added {0} to auto-voice list", address), window, false, quiet);
        }

        #endregion

        #region ProtectCmd

        /// <summary>
        /// Handles the protect command with the same flag parsing, argument order and USERHOST
        /// deferral as AopCmd. It works on the protect list and the UseAutoProtectUsers switch.
        /// </summary>
        internal static void ProtectCmd(string[] param, Server server, string window, Script script, int line, bool quiet)
        {
            var remove = false;
            var listItems = false;
            var nowindow = false;
            var c = 1;

            // Flags come only from the first argument: r removes or clears, l lists, w changes the
            // missing-argument and network handling. Other characters are ignored.
            if (c < param.Length && !String.IsNullOrEmpty(param[c]) && param[c][0] == '-')
            {
                for (var i = 0; i < param[c].Length; i++)
                {
                    switch (param[c][i])
                    {
                        case 'r':
                            remove = true;
                            break;
                        case 'l':
                            listItems = true;
                            break;
                        case 'w':
                            nowindow = true;
                            break;
                    }
                }
                c++;
            }

            // Listing prints every protect entry, with "all channels" for an empty channel string
            // and networks after " - " when present, then returns.
            if (listItems)
            {
                for (var i = 0; i < ZensaLix.Options.AutoUserControl.AutoProtectUsers.Count; i++)
                {
                    var itemChannels = ZensaLix.Options.AutoUserControl.AutoProtectUsers[i].ChannelsString;
                    var itemNetworks = ZensaLix.Options.AutoUserControl.AutoProtectUsers[i].NetworksString;
                    Scripting.ClientMessage(ZensaLix.Options.AutoUserControl.AutoProtectUsers[i].Address + " (" + (String.IsNullOrEmpty(itemChannels) ? "all channels" : itemChannels) + ")" + (!String.IsNullOrEmpty(itemNetworks) ? " - " + itemNetworks : String.Empty), window, false, false);
                }
                return;
            }

            // Removal without an address clears the protect list. With an address, it is
            // normalised to contain '!' before the lookup.
            if (remove)
            {
                if (c >= param.Length)
                {
                    ZensaLix.Options.AutoUserControl.AutoProtectUsers.Clear();
                    ZensaLix.Options.AutoUserControl.SaveUsers();
                    Scripting.ClientMessage("Protect list cleared", window, false, quiet);
                    return;
                }
                var removeAddress = param[c];
                if (removeAddress.IndexOf("!", StringComparison.Ordinal) == -1)
                {
                    removeAddress += "!*@*";
                }

                var ctlItem = ZensaLix.Options.AutoUserControl.GetAutoProtectUser(removeAddress);
                if (ctlItem != null)
                {
                    ZensaLix.Options.AutoUserControl.AutoProtectUsers.Remove(ctlItem);
                    ZensaLix.Options.AutoUserControl.SaveUsers();
                    Scripting.ClientMessage(string.Format("Removed {0} from protect list", removeAddress), window, false, quiet);
                }
                else
                {
                    Scripting.ClientMessage(string.Format("{0} is not in protect list", removeAddress), window, false, quiet);
                }
                return;
            }

            // With no address, -w raises a script error naming /protect. Otherwise the protect
            // switch state is reported.
            if (c >= param.Length)
            {
                if (nowindow)
                {
                    Scripting.ShowScriptError(script, "/protect: " + Language.InsufficientParameters, line);
                }
                else
                {
                    Scripting.ClientMessage(string.Format("Protect is {0}", ZensaLix.Options.AutoUserControl.UseAutoProtectUsers ? "on" : "off"), window, false, quiet);
                }
                return;
            }

            var address = param[c];
            c++;

            // The words "on" and "off" set UseAutoProtectUsers and save only the control status.
            if (Strings.Compare(address, "on", true))
            {
                ZensaLix.Options.AutoUserControl.UseAutoProtectUsers = true;
                ZensaLix.Options.AutoUserControl.SaveControlStatus();
                Scripting.ClientMessage(string.Format("Protect is {0}", "on"), window, false, quiet);
                return;
            }

            if (Strings.Compare(address, "off", true))
            {
                ZensaLix.Options.AutoUserControl.UseAutoProtectUsers = false;
                ZensaLix.Options.AutoUserControl.SaveControlStatus();
                Scripting.ClientMessage(string.Format("Protect is {0}", "off"), window, false, quiet);
                return;
            }

            var channels = string.Empty;
            var mask = -1;
            // The default network comes from the server when connected and -w is absent. A
            // trailing token can replace it only without -w.
            var networks = server.IsConnected && !nowindow ? server.Network : string.Empty;

            if (c < param.Length && param[c].StartsWith("#", StringComparison.Ordinal))
            {
                channels = param[c];
                c++;
            }

            if (c < param.Length && Num.IsIntNumeric(param[c]))
            {
                mask = Num.ToInt(param[c], -1);
                c++;
            }

            if (c < param.Length && !nowindow)
            {
                networks = param[c];
            }

            // A mask argument needs the nick's host. If it is missing, the "protect" command is
            // queued with its parameters, a USERHOST is sent, and the method returns before any
            // list change.
            if (mask > -1)
            {
                if (!server.Users.ContainsKey(address) || String.IsNullOrEmpty(server.Users[address].Host))
                {
                    var userhost = new ZensaLix.IRC.Core.Server.UserHostStruct
                    {
                        Command = "protect",
                        Parameters = string.Join(" ", param, 1, param.Length - 1),
                        Quiet = quiet,
                        Nick = address
                    };
                    server.Userhosts.Add(userhost);
                    server.UserhostSent = true;
                    server.SendRaw("USERHOST " + address, false, true);
                    return;
                }
                address = ServerOptions.GetBanType(mask, server.Users[address].Nick, server.Users[address].Ident, server.Users[address].Host, server);
            }

            // The address gets "!*@*" appended when it has no '!', so stored entries always
            // contain '!'.
            if (address.IndexOf("!", StringComparison.Ordinal) == -1)
            {
                address += "!*@*";
            }

            // Any existing protect entry for this address is removed before the new one is
            // appended and saved, so duplicates are not kept and updated entries move to the end.
            var update = false;
            var existingItem = ZensaLix.Options.AutoUserControl.GetAutoProtectUser(address);
            if (existingItem != null)
            {
                update = true;
                ZensaLix.Options.AutoUserControl.AutoProtectUsers.Remove(existingItem);
            }

            ZensaLix.Options.AutoUserControl.AutoProtectUsers.Add(new AutoUserControlItem(address, channels, networks));
            ZensaLix.Options.AutoUserControl.SaveUsers();
            Scripting.ClientMessage(update ? string.Format("Updated protect for {0}", address) : string.Format("Added {0} to protect list", address), window, false, quiet);
        }

        #endregion
    }
}
