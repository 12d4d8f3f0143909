using System;
using System.Collections.Generic;
using ZensaLix.Utils;

namespace ZensaLix.IRC.Core.IRCv3
{
    /// <summary>
    /// IRCv3 Strict Transport Security policies, one per host name. A policy seen over a plain
    /// connection only names the secure port and lasts for the session; one confirmed over a
    /// secure connection with a duration is kept in the [Sts] section of the config until it
    /// expires, and a duration of 0 drops it.
    /// </summary>
    internal static class Sts
    {
        /// <summary>
        /// One policy. Expires is in Unix seconds, 0 while no duration is known.
        /// </summary>
        internal sealed class StsItem
        {
            internal string Host = string.Empty;
            internal string Ip = string.Empty;
            internal int Port;
            internal long Duration = -1;
            internal long Expires;
            internal bool Session = true;
        }

        internal static bool UseSts = true;

        internal static readonly Dictionary<string, StsItem> StsItems = new Dictionary<string, StsItem>(StringComparer.OrdinalIgnoreCase);

        private static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>
        /// With a live policy for the server's host, a connection goes to the policy's port over
        /// SSL. With setPort false nothing changes and the result only tells whether the policy
        /// is in use on the current port.
        /// </summary>
        internal static bool SetPort(Server server, bool setPort)
        {
            if (server == null || !server.UsingSts || string.IsNullOrEmpty(server.HostTarget))
                return false;

            StsItem item;
            lock (StsItems)
            {
                if (!StsItems.TryGetValue(server.HostTarget, out item))
                    return false;
                if (item.Expires > 0 && item.Expires < Now)
                {
                    StsItems.Remove(server.HostTarget);
                    return false;
                }
            }

            if (!setPort)
                return server.IsUsingSsl && server.Port == item.Port;

            server.Port = item.Port;
            server.IsUsingSsl = true;
            server.IsUsingTls = false;
            return true;
        }

        /// <summary>
        /// Records the secure port a plain connection was told about.
        /// </summary>
        internal static void AddSts(string host, string ip, int port, long duration)
        {
            lock (StsItems)
            {
                StsItem item;
                if (!StsItems.TryGetValue(host, out item))
                {
                    item = new StsItem { Host = host };
                    StsItems.Add(host, item);
                }
                item.Ip = ip ?? string.Empty;
                item.Port = port;
                if (duration > -1)
                    item.Duration = duration;
            }
        }

        internal static void RemoveSts(string host)
        {
            lock (StsItems)
            {
                StsItems.Remove(host);
            }
        }

        /// <summary>
        /// A secure connection confirmed the policy: it is kept for duration seconds from now.
        /// </summary>
        internal static void UpdateStsDuration(string host, long duration)
        {
            lock (StsItems)
            {
                StsItem item;
                if (!StsItems.TryGetValue(host, out item))
                    return;
                item.Duration = duration;
                item.Expires = Now + duration;
                item.Session = false;
            }
        }

        /// <summary>
        /// The expiry of a kept policy counts from the end of the last connection to the host.
        /// </summary>
        internal static void UpdateStsOnDisconnect(string host)
        {
            if (string.IsNullOrEmpty(host))
                return;
            lock (StsItems)
            {
                StsItem item;
                if (StsItems.TryGetValue(host, out item) && !item.Session && item.Duration > 0)
                    item.Expires = Now + item.Duration;
            }
        }

        /// <summary>
        /// One config line: host,ip,port,duration,expires.
        /// </summary>
        internal static string BuildSts(string key)
        {
            StsItem item;
            lock (StsItems)
            {
                if (!StsItems.TryGetValue(key, out item))
                    return string.Empty;
            }
            return string.Join(",", item.Host, item.Ip, item.Port, item.Duration, item.Expires);
        }

        /// <summary>
        /// Reads the [Sts] section of the config; expired and malformed lines are skipped.
        /// </summary>
        internal static void LoadSts()
        {
            lock (StsItems)
            {
                StsItems.Clear();
                var lines = Options.Options.FirstRunOptions;
                for (var i = 0; i < lines.Count; i++)
                {
                    if (!Strings.Compare(lines[i], "[Sts]", true))
                        continue;

                    for (var j = i + 1; j < lines.Count && !string.IsNullOrEmpty(lines[j]) && lines[j][0] != '['; j++)
                    {
                        var a = lines[j].IndexOf('=');
                        if (a < 1)
                            continue;
                        var values = lines[j].Substring(a + 1).Split(',');
                        int port;
                        long duration, expires;
                        if (values.Length < 5 || string.IsNullOrEmpty(values[0]) || !int.TryParse(values[2], out port) ||
                            !long.TryParse(values[3], out duration) || !long.TryParse(values[4], out expires) || expires < Now)
                            continue;
                        StsItems[values[0]] = new StsItem { Host = values[0], Ip = values[1], Port = port, Duration = duration, Expires = expires, Session = false };
                    }
                    break;
                }
            }
        }
    }
}
