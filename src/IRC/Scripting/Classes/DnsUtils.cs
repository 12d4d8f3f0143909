/*
 * Runs the scripting /dns command: it resolves host names, IP addresses or nicks on background
 * threads and reports the result in the given window. Lookup parses the flags. It either cancels
 * the running lookups, lists them, defers a nick to a USERHOST reply, or starts a thread that
 * fills a DnsStruct. The thread then marshals the results onto the main form, where plugins are
 * notified, DNS script events fire and the output is printed. Each running request sits in the
 * static DnsThreads list from start until its UI callback removes it. GetDns later reads the
 * DnsStruct that a DNS event's Script carries, and SortAddresses orders resolved addresses by
 * family preference.
 */
#region

using System;
using Net = System.Net;
using NetSockets = System.Net.Sockets;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Utils;
using ZensaLix.Utils.RegexExt;

using ZensaLix.Plugins.ApiV2.Interfaces;
using ZensaLix.Plugins;
using ZensaLix.IRC.Core;

#endregion

namespace ZensaLix.IRC.Scripting.Classes
{
    internal static class DnsUtils
    {
        #region Dns

        /// <summary>
        /// Plain carrier for one resolved address, handed to plugins through GetAddresses.
        /// </summary>
        private sealed class DnsClass : IDns
        {
            public string Nick { get; set; }
            public string Hostname { get; set; }
            public string IpAddress { get; set; }
        }

        /// <summary>
        ///     Resolves DNS address.
        /// </summary>
        internal static void Lookup(string[] param, string window, Core.Server server, bool quiet, Script script, int line)
        {
            // param[0] is skipped, so flags and the address start at index 1.
            int n = 1;
            bool ipv4 = false;
            bool ipv6 = false;
            bool numeric = false;
            bool cancel = false;
            bool printall = false;
            // Only a single flag token is read, and each character in it is a separate switch. For
            // example "-4a" sets ipv4 and printall, and characters not listed below are ignored.
            if (n < param.Length && !string.IsNullOrEmpty(param[n]) && param[n][0] == '-')
            {
                for (int i = 0; i < param[n].Length; i++)
                {
                    switch (param[n][i])
                    {
                        case '4': ipv4 = true; break;
                        case '6': ipv6 = true; break;
                        case 'h': numeric = true; break;
                        case 'c': cancel = true; break;
                        case 'a': printall = true; break;
                    }
                }
                n++;
            }

            // always default ipv4
            if (!ipv4 && !ipv6)
                ipv4 = true;

            // Cancel takes priority over any address given. Every tracked thread is aborted, and
            // failures during the abort are swallowed so the rest still get aborted.
            if (cancel)
            {
                for (int i = 0; i < DnsThreads.Count; i++)
                {
                    try
                    {
                        DnsThreads[i].Thread.Abort();
                    }
                    catch
                    {
                        //ignore it
                    }
                }

                DnsThreads.Clear();
                return;
            }

            // With no address argument, the command lists the pending lookups, showing the IP for
            // reverse lookups and the host name otherwise.
            if (n >= param.Length)
            {
                if (DnsThreads.Count == 0)
                {
                    Scripting.ShowScriptError(script, "/dns: " + Language.NoAddressesBeingResolved, line);
                    return;
                }

                Scripting.ClientMessage("/dns: " + $"{Language.Resolving}:", window);
                for (int i = 0; i < DnsThreads.Count; i++)
                    Scripting.ClientMessage(!string.IsNullOrEmpty(DnsThreads[i].IpAddress)
                        ? DnsThreads[i].IpAddress
                        : DnsThreads[i].Hostname, window);
                return;
            }

            string hostname = param[n];

            DnsStruct dnsStruct = new DnsStruct { Ipv4 = ipv4, Ipv6 = ipv6, Printall = printall };

            //Check for nick@ format
            int pos = hostname.IndexOf('@');
            bool resolvingNickAddress = false;
            if (pos > -1)
            {
                pos = pos + 1;
                hostname = param[n].Substring(pos, param[n].Length - pos);
            }
            else if (hostname.IndexOf('.') == -1 && hostname.IndexOf(':') == -1 && !numeric || pos > -1)
            {
                resolvingNickAddress = true;
                dnsStruct.Nick = param[n];
                if (server == null || !server.IsConnected)
                {
                    Scripting.ShowScriptError(script, "/dns: " + Language.NotConnectedToAServer, line);
                    return;
                }

                //Use host if sent by CHGHOST cmd 
                if (server.Users.ContainsKey(hostname) && !String.IsNullOrEmpty(server.Users[hostname].Host))
                {
                    hostname = server.Users[hostname].Host;
                }
                else
                {
                    //else use userhost
                    Server.UserHostStruct u = new Server.UserHostStruct
                    {
                        Nick = hostname,
                        Command = "dns",
                        Parameters = string.Join(" ", param, 1, param.Length - 1),
                        Quiet = quiet
                    };
                    server.Userhosts.Add(u);
                    server.UserhostSent = true;
                    server.SendRaw("USERHOST " + hostname, false, true);
                    return;
                }
            }

            bool isip = Strings.IsIp(hostname);
            // The last ClientMessage argument is quiet, and it is also forced on when a nick was
            // turned into a host, so that case prints no "resolving" line.
            Scripting.ClientMessage("/dns: " + string.Format(Language.Resolving0, Options.Options.BoldiFyText(hostname)), window, false, (quiet || resolvingNickAddress));
            PluginControl.PluginHostv2.SendDnsStart(ipv4, ipv6, hostname);

            // Exactly one of IpAddress and Hostname is filled, depending on whether the input
            // looks like an IP. The listing branch above relies on this.
            if (isip)
            {
                dnsStruct.IpAddress = hostname;
            }
            else
            {
                dnsStruct.Hostname = hostname;
            }

            // The worker tries three lookups in turn: a forward lookup, then a reverse lookup if
            // that throws, then a reverse lookup again if no address of an enabled family was
            // found yet. In each scan later matches overwrite earlier ones, so ipAddress ends as
            // the last enabled-family address in the list.
            dnsStruct.Thread = new Thread(() =>
            {
                string address;
                Net.IPAddress ipAddress = Net.IPAddress.None;
                bool error = false;
                try
                {
                    //Try to look up IP
                    dnsStruct.IpHostEntry = Net.Dns.GetHostEntry(hostname);
                    for (int i = 0; i < dnsStruct.IpHostEntry.AddressList.Length; i++)
                    {
                        //if OnlyIpv4 skip all Ipv6 IP's
                        if (dnsStruct.IpHostEntry.AddressList[i].AddressFamily == NetSockets.AddressFamily.InterNetwork &&
                            dnsStruct.Ipv4)
                            ipAddress = dnsStruct.IpHostEntry.AddressList[i];
                        if (dnsStruct.IpHostEntry.AddressList[i].AddressFamily == NetSockets.AddressFamily.InterNetworkV6 &&
                            dnsStruct.Ipv6)
                            ipAddress = dnsStruct.IpHostEntry.AddressList[i];
                    }
                }
                catch (Exception e)
                {
                    Tools.SDebug("/dns: 1 " + e.Message);
                    try
                    {
                        // Try to get DNS name of host using IP
                        dnsStruct.IpHostEntry = Net.Dns.GetHostByAddress(hostname);
                        for (int i = 0; i < dnsStruct.IpHostEntry.AddressList.Length; i++)
                        {
                            if (dnsStruct.IpHostEntry.AddressList[i].AddressFamily == NetSockets.AddressFamily.InterNetwork &&
                                dnsStruct.Ipv4)
                                ipAddress = dnsStruct.IpHostEntry.AddressList[i];
                            if (dnsStruct.IpHostEntry.AddressList[i].AddressFamily == NetSockets.AddressFamily.InterNetworkV6 &&
                                dnsStruct.Ipv6)
                                ipAddress = dnsStruct.IpHostEntry.AddressList[i];
                        }
                    }
                    catch (Exception e2)
                    {
                        Tools.SDebug("/dns: 2 " + e2.Message);
                        error = true;
                    }
                }

                // This also covers a forward lookup that succeeded but returned only disabled
                // families, for example an IPv6-only result when only IPv4 is enabled.
                try
                {
                    if (ipAddress.Equals(Net.IPAddress.None))
                    {
                        dnsStruct.IpHostEntry = Net.Dns.GetHostByAddress(hostname);
                        for (int i = 0; i < dnsStruct.IpHostEntry.AddressList.Length; i++)
                        {
                            if (dnsStruct.IpHostEntry.AddressList[i].AddressFamily == NetSockets.AddressFamily.InterNetwork &&
                                dnsStruct.Ipv4)
                                ipAddress = dnsStruct.IpHostEntry.AddressList[i];
                            if (dnsStruct.IpHostEntry.AddressList[i].AddressFamily == NetSockets.AddressFamily.InterNetworkV6 &&
                                dnsStruct.Ipv6)
                                ipAddress = dnsStruct.IpHostEntry.AddressList[i];
                        }
                    }
                }
                catch (Exception e)
                {
                    Tools.SDebug("/dns: 3 " + e.Message);
                    error = true;
                }

                // Failing to find a usable address marks the request as an error even when no
                // exception was thrown.
                if (ipAddress == null || ipAddress.Equals(Net.IPAddress.None))
                {
                    error = true;
                }

                string allIpAddresses = ipAddress.ToString();
                if (dnsStruct.IpHostEntry != null && dnsStruct.IpHostEntry.AddressList != null)
                {
                    allIpAddresses = string.Empty;
                    for (int i = 0; i < dnsStruct.IpHostEntry.AddressList.Length; i++)
                    {
                        if ((dnsStruct.IpHostEntry.AddressList[i].AddressFamily == NetSockets.AddressFamily.InterNetwork && dnsStruct.Ipv4)
                            ||
                            (dnsStruct.IpHostEntry.AddressList[i].AddressFamily == NetSockets.AddressFamily.InterNetworkV6 && dnsStruct.Ipv6))
                        {
                            allIpAddresses = allIpAddresses + dnsStruct.IpHostEntry.AddressList[i].ToString() + ",";
                        }

                    }
                    allIpAddresses = allIpAddresses.TrimEnd(',');
                }

                // Invoke on the main form thread
                Options.Options.MainForm.Invoke(new MethodInvoker(() =>
                {
                    FormWindow f = WindowControl.GetFormWindow(window);

                    bool halted = false;
                    PluginControl.PluginHostv2.SendDnsEnd(dnsStruct.Ipv4, dnsStruct.Ipv6, dnsStruct.Hostname, GetAddresses(dnsStruct), error);

                    if (Scripting.Events)
                    {
                        // Access levels are checked against the current nick as "nick!*@*", taken
                        // from the window's server or from QuickConnect when the window has none.
                        string cMask = ((f != null && f.Server != null ? f.Server.Nick : QuickConnect.Nick) + "!*@*");
                        string lastTriggered = string.Empty;
                        for (int i = 0; i < Scripting.OnEvents.Count; i++)
                        {
                            var o = Scripting.OnEvents[i];
                            string accessLevel;
                            // lastTriggered stops consecutive event entries from the same script
                            // file from firing twice for one lookup. Entries must have "DNS" as
                            // the second trigger parameter and an enabled group.
                            if (Strings.Compare(lastTriggered, o.FullPath, true)) continue;
                            if (o.TriggerParams == null || !Strings.Compare(o.TriggerParams[1], "DNS", true)) continue;
                            if (!Grouping.CheckGroup(o)) continue;
                            if (!UserAccessLevels.CheckAccessLevel(o.TriggerParams[0], cMask, out accessLevel)) continue;

                            lastTriggered = o.FullPath;

                            var evars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                            // $iaddress is the chosen address, or empty when nothing usable was
                            // found. $naddress is the entry's host name, falling back to the
                            // input.
                            evars.Add("$iaddress", dnsStruct.IpHostEntry != null && dnsStruct.IpHostEntry.AddressList.Length != 0 && !ipAddress.Equals(Net.IPAddress.None) ? ipAddress.ToString() : string.Empty);
                            evars.Add("$naddress", dnsStruct.IpHostEntry != null ? dnsStruct.IpHostEntry.HostName : hostname);
                            // $raddress is the reverse answer: the resolved host name for IP
                            // input, and the chosen address for name input.
                            if (isip)
                            {
                                evars.Add("$raddress", dnsStruct.IpHostEntry != null ? dnsStruct.IpHostEntry.HostName : string.Empty);
                            }
                            else
                            {
                                evars.Add("$raddress", dnsStruct.IpHostEntry != null && dnsStruct.IpHostEntry.AddressList.Length != 0 && !ipAddress.Equals(Net.IPAddress.None) ? ipAddress.ToString() : string.Empty);
                            }
                            evars.Add("$ulevel", accessLevel);
                            evars.Add("$clevel", o.TriggerParams[0].TrimStart('+'));
                            // $halted tells later handlers whether an earlier one already vetoed.
                            evars.Add("$halted", halted ? "$true" : "$false");

                            // The Script is given this DnsStruct, so GetDns can read the results
                            // from inside the handler.
                            bool veto = Scripting.OnBeforeEvent(new Script(o) { Dns = dnsStruct }, "DNS", null, null, f != null ? f.Server : null, window, new string[0], new string[0], new string[0], new string[0], new string[0], new string[0], evars,
                                new List<Core.ModeParser.ModesStruct>(), halted);

                            // Once any handler vetoes, halted stays true for the remaining
                            // handlers.
                            if (!halted & veto) halted = true;
                        }
                    }

                    // A veto only mutes the success output. The failure message below is still
                    // issued, with quiet passed along.
                    if (halted)
                    {
                        quiet = true;
                    }


                    try
                    {
                        // The request is removed here before anything is printed, so a listing no
                        // longer shows it once its results are out.
                        if (DnsThreads.Contains(dnsStruct))
                            DnsThreads.Remove(dnsStruct);
                    }
                    catch
                    {
                        //ignored
                    }

                    if (error)
                    {
                        Scripting.ClientMessage("/dns: " + string.Format(Language.UnableToResolveAddress, Options.Options.BoldiFyText(hostname)), window, false, quiet);
                    }
                    else if (!quiet)
                    {
                        Net.IPAddress ip;
                        // Hostname is null for inputs that Strings.IsIp accepted, so this branch
                        // is taken only when a name-style input also parses as an IP. Both
                        // branches print the same message.
                        if (Net.IPAddress.TryParse(dnsStruct.Hostname, out ip))
                        {
                            //Show Ip
                            address = "/dns: " + string.Format(Language.ResolvedTo12, Options.Options.BoldiFyText(hostname), Options.Options.BoldiFyText((dnsStruct.IpHostEntry != null ? dnsStruct.IpHostEntry.HostName.Trim() : dnsStruct.Hostname)), allIpAddresses);
                            Scripting.ClientMessage(address, window);
                        }
                        else
                        {
                            if (dnsStruct.Printall)
                            {
                                Scripting.ClientMessage("/dns: " + string.Format(Language.ResolvedTo, Options.Options.BoldiFyText(hostname)) + ":",
                                                    window);

                                if (dnsStruct.IpHostEntry != null)
                                {
                                    int count = 0;

                                    for (int i = 0; i < dnsStruct.IpHostEntry.AddressList.Length; i++)
                                    {
                                        //if OnlyIpv6 only add Ipv6 addresses
                                        if (dnsStruct.IpHostEntry.AddressList[i].AddressFamily == NetSockets.AddressFamily.InterNetwork &&
                                            dnsStruct.Ipv4)
                                        {
                                            count++;
                                            Scripting.ClientMessage("#" + count + ": " + dnsStruct.IpHostEntry.AddressList[i],
                                                window);
                                        }
                                        if (dnsStruct.IpHostEntry.AddressList[i].AddressFamily == NetSockets.AddressFamily.InterNetworkV6 &&
                                            dnsStruct.Ipv6)
                                        {
                                            count++;
                                            Scripting.ClientMessage(
                                                "#" + count + ": " + dnsStruct.IpHostEntry.AddressList[i], window);
                                        }
                                    }
                                }
                            }

                            else
                            {
                                //Show Hostname
                                address = "/dns: " + string.Format(Language.ResolvedTo12, Options.Options.BoldiFyText(hostname), Options.Options.BoldiFyText((dnsStruct.IpHostEntry != null ? dnsStruct.IpHostEntry.HostName.Trim() : dnsStruct.Hostname)), allIpAddresses);
                                Scripting.ClientMessage(address, window);
                            }
                        }
                    }

                }));

            });

            // The request is registered before the thread starts so the UI callback can always
            // find and remove it. As a background thread it does not keep the process alive.
            DnsThreads.Add(dnsStruct);
            dnsStruct.Thread.IsBackground = true;
            dnsStruct.Thread.Name = "Dns Resolve";
            dnsStruct.Thread.Start();
        }

        /// <summary>
        /// Returns one entry per enabled-family address, each carrying the request's nick and host
        /// name. The list is empty when there is no host entry, for example when every lookup
        /// failed.
        /// </summary>
        private static ICollection<IDns> GetAddresses(DnsStruct dnsStruct)
        {
            var d = new List<IDns>();

            if (dnsStruct.IpHostEntry == null || dnsStruct.IpHostEntry.AddressList == null) return d;
            for (int i = 0; i < dnsStruct.IpHostEntry.AddressList.Length; i++)
            {
                //if OnlyIpv6 only add Ipv6 addresses
                if ((dnsStruct.IpHostEntry.AddressList[i].AddressFamily == NetSockets.AddressFamily.InterNetwork &&
                    dnsStruct.Ipv4)
                    ||
                    (dnsStruct.IpHostEntry.AddressList[i].AddressFamily == NetSockets.AddressFamily.InterNetworkV6 &&
                    dnsStruct.Ipv6))
                {
                    d.Add(new DnsClass { Nick = dnsStruct.Nick, Hostname = dnsStruct.Hostname, IpAddress = dnsStruct.IpHostEntry.AddressList[i].ToString() });
                }
            }
            return d;
        }

        /// <summary>
        /// parameters[0] is the 1-based index N of an enabled-family address, and property selects
        /// the field. N = 0 with no property returns the count instead, for example "2" for [v4 A,
        /// v6 B, v4 C] with only IPv4 enabled.
        /// </summary>
        internal static string GetDns(List<string> parameters, string property, Script script)
        {
            if (string.IsNullOrEmpty(parameters[0])) return string.Empty;
            int entry = Num.ToInt(parameters[0], 0);
            int count = 0;
            if (entry == 0 && string.IsNullOrEmpty(property))
            {
                // "0" is returned when the calling script has no DNS result attached or the lookup
                // produced no entry.
                if (script == null || script.Dns == null || script.Dns.IpHostEntry == null) return "0";
                for (int i = 0; i < script.Dns.IpHostEntry.AddressList.Length; i++)
                {
                    if (script.Dns.IpHostEntry.AddressList[i].AddressFamily == NetSockets.AddressFamily.InterNetwork &&
                                        script.Dns.Ipv4)
                    {
                        count++;
                    }
                    if (script.Dns.IpHostEntry.AddressList[i].AddressFamily == NetSockets.AddressFamily.InterNetworkV6 &&
                                        script.Dns.Ipv6)
                    {
                        count++;
                    }
                }
                return count.ToString();
            }

            if (script == null || script.Dns == null) return string.Empty;

            // Without a host entry, only N = 0 can answer, and only from the fields stored on the
            // request itself.
            if (script.Dns.IpHostEntry == null)
            {
                if (entry == 0)
                {
                    switch (property.ToLower())
                    {
                        case ".nick":
                            return script.Dns.Nick;
                        case ".addr":
                            return script.Dns.Hostname;
                        case ".ip":
                            return script.Dns.IpAddress;
                        default:
                            if (string.IsNullOrEmpty(property)) return script.Dns.Hostname;
                            break;
                    }
                }
                return string.Empty;
            }

            // N = 0 with a property means the first address.
            if (entry == 0)
            {
                entry = 1;
            }

            // Counts only enabled-family addresses until the Nth is reached. With [v4 A, v6 B, v4
            // C] and only IPv4 enabled, N = 2 lands on C. ".addr" gives the resolved host name,
            // while an empty property gives the requested name.
            for (int i = 0; i < script.Dns.IpHostEntry.AddressList.Length; i++)
            {
                if (script.Dns.IpHostEntry.AddressList[i].AddressFamily == NetSockets.AddressFamily.InterNetwork &&
                                        script.Dns.Ipv4)
                {
                    count++;
                }
                if (script.Dns.IpHostEntry.AddressList[i].AddressFamily == NetSockets.AddressFamily.InterNetworkV6 &&
                                        script.Dns.Ipv6)
                {
                    count++;
                }
                if (count == entry)
                {
                    switch (property.ToLower())
                    {
                        case ".nick":
                            return script.Dns.Nick;
                        case ".addr":
                            return script.Dns.IpHostEntry.HostName;
                        case ".ip":
                            return script.Dns.IpHostEntry.AddressList[i].ToString();
                        default:
                            if (string.IsNullOrEmpty(property)) return script.Dns.Hostname;
                            break;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Sort the provided IpHostEntry to favor IPv4 or IPv6 addresses separately, depending on the value of
        /// prioritizeIpv6
        /// </summary>
        /// <param name="ip">Ip address entry returned from a GetAddress type method</param>
        /// <param name="prioritizeIpv6">Flag to prioritize Ipv6 addresses</param>
        /// <param name="ipv6">Enable IPv6</param>
        /// <param name="ipv4">Enable IPv4</param>
        /// <returns></returns>
        internal static List<Net.IPAddress> SortAddresses(Net.IPHostEntry ip, bool prioritizeIpv6, bool ipv6, bool ipv4)
        {
            // Two passes keep the original order within each family: first the preferred family,
            // then the other, with disabled families dropped. For example [v6 X, v4 Y, v6 Z] with
            // prioritizeIpv6 false and both families enabled gives [Y, X, Z].
            var ips = new List<Net.IPAddress>();
            // order our preferred IPv4 / IPv6 first
            for (int i = 0; i < ip.AddressList.Length; i++)
            {
                if (ip.AddressList[i].AddressFamily == NetSockets.AddressFamily.InterNetworkV6 && !ipv6) continue;
                if (ip.AddressList[i].AddressFamily == NetSockets.AddressFamily.InterNetwork && !ipv4) continue;

                if ((prioritizeIpv6 && ip.AddressList[i].AddressFamily == NetSockets.AddressFamily.InterNetworkV6) ||
                    (!prioritizeIpv6 && ip.AddressList[i].AddressFamily == NetSockets.AddressFamily.InterNetwork))
                    ips.Add(ip.AddressList[i]);
            }
            // then add the other IPv4 / IPv6 at the end
            for (int i = 0; i < ip.AddressList.Length; i++)
            {
                if (ip.AddressList[i].AddressFamily == NetSockets.AddressFamily.InterNetworkV6 && !ipv6) continue;
                if (ip.AddressList[i].AddressFamily == NetSockets.AddressFamily.InterNetwork && !ipv4) continue;

                if ((!prioritizeIpv6 && ip.AddressList[i].AddressFamily == NetSockets.AddressFamily.InterNetworkV6) ||
                    (prioritizeIpv6 && ip.AddressList[i].AddressFamily == NetSockets.AddressFamily.InterNetwork))
                    ips.Add(ip.AddressList[i]);
            }
            return ips;
        }

        /// <summary>
        /// One lookup request. The worker writes IpHostEntry, and the UI callback, plugins and
        /// GetDns read it afterwards through Script.Dns.
        /// </summary>
        internal sealed class DnsStruct
        {
            internal string Nick;
            internal string Hostname;
            internal string IpAddress;
            internal bool Ipv4;
            internal bool Ipv6;
            internal bool Printall;
            internal Net.IPHostEntry IpHostEntry;
            internal Thread Thread;
        }

        /// <summary>
        /// Pending lookups. Entries are added and cleared on the calling thread and removed inside
        /// the main-form callback.
        /// </summary>
        private static readonly List<DnsStruct> DnsThreads = new List<DnsStruct>();

        #endregion
    }
}
