/*
 * Manages router port forwarding through the Windows UPnP NAT COM object. The Mappings property
 * creates that object on first use and caches its static port mapping collection. Add, Remove and
 * Clear all go through it and log failures with Tools.SDebug instead of throwing. Add forwards an
 * external port to the same port on a local address and tags it with a fixed description. Clear
 * later uses that description to find and remove only those entries. Toggling UseUpnpIdentd opens
 * or closes the identd port.
 */
using System;
using NATUPNPLib;
using ZensaLix.IRC.Identd;

namespace ZensaLix.Utils
{
    internal static class Upnp
    {
        /// <summary>
        /// Both are created on first use of Mappings and then reused; on non-Windows platforms they
        /// stay null.
        /// </summary>
        private static UPnPNAT upnPNat;
        private static IStaticPortMappingCollection mappings;

        /// <summary>
        /// Unlike UseUpnpIdentd, setting this flag or UseUpnpDcc triggers no change to the
        /// mappings.
        /// </summary>
        private static bool useUpnpIp = true;
        internal static bool UsePnpIp
        {
            get { return useUpnpIp; }
            set { useUpnpIp = value; }
        }

        private static bool useUpnpDcc = true;
        internal static bool UseUpnpDcc
        {
            get { return useUpnpDcc; }
            set { useUpnpDcc = value; }
        }

        private static bool useUpnpIdentd = true;
        internal static bool UseUpnpIdentd
        {
            get { return useUpnpIdentd; }
            set
            {
                // Assigning the current value does nothing, so repeated sets never add or remove
                // the identd mapping twice.
                if (useUpnpIdentd == value) return;
                useUpnpIdentd = value;
                if (useUpnpIdentd)
                {
                    Add(Identd.IdentPort, "TCP", string.Empty);
                }
                else
                {
                    Remove(Identd.IdentPort, "TCP");
                }
            }
        }

        /// <summary>
        /// When not empty, Add and Remove use this as the internal address instead of
        /// Sysinfo.GetLocalIp().
        /// </summary>
        internal static string UpnpLocalIp = string.Empty;

        private static IStaticPortMappingCollection Mappings
        {
            get
            {
                // The COM object exists only on Windows; under Mono creating it aborts the runtime.
                if (upnPNat == null && Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    Type t = Type.GetTypeFromCLSID(new Guid("AE1E00AA-3FD5-403C-8A27-2BBDC30CD0E1"));
                    upnPNat = (UPnPNAT) Activator.CreateInstance(t);
                }
                // If the collection comes back null, mappings stays null and the next access asks
                // again; on non-Windows platforms every access returns null.
                if (upnPNat != null && mappings == null) mappings = upnPNat.StaticPortMappingCollection;
                return mappings;
            }
        }

        internal static void Add(int externalPort, string protocol, string internalClient)
        {
            if (string.IsNullOrEmpty(internalClient))
            {
                // An empty internalClient falls back to UpnpLocalIp, then to the detected local
                // address.
                internalClient = !string.IsNullOrEmpty(UpnpLocalIp) ? UpnpLocalIp : Sysinfo.GetLocalIp();
            }
            try
            {
                if (Mappings == null)
                {
                    Tools.SDebug("Add Upnp: upnp not available or disabled");
                    return;
                }

                // Maps externalPort to the same internal port, enabled, with the description that
                // Clear matches on.
                Mappings.Add(externalPort, protocol, externalPort, internalClient, true, "AdiIRC");
                Tools.SDebug("Upnp: opened port " + internalClient + ":" + externalPort);
            }
            catch (Exception e)
            {
                Tools.SDebug("Add Upnp:" + e.Message + " (" + internalClient + ":" + externalPort + ")");
            }
        }

        internal static void Remove(int externalPort, string protocol)
        {
            // Removal is keyed only on external port and protocol; the address is resolved just
            // for the log message.
            string internalClient = !string.IsNullOrEmpty(UpnpLocalIp) ? UpnpLocalIp : Sysinfo.GetLocalIp();
            try
            {
                if (Mappings == null) return;
                Mappings.Remove(externalPort, protocol);
                Tools.SDebug("Upnp: removed port " + internalClient + ":" + externalPort);
            }
            catch (Exception e)
            {
                Tools.SDebug("Remove Upnp: " + e.Message + "(" + internalClient + ":" + externalPort + ")");
            }
        }

        internal static void Clear()
        {
            try
            {
                if (Mappings == null) return;

                int count = 0;
                int success = 0;
                var temp = new System.Collections.Generic.List<IStaticPortMapping>();
                
                // Matching entries are collected first and removed only after the foreach ends, so
                // the COM collection is not changed while it is being enumerated.
                foreach (IStaticPortMapping s in Mappings)
                {
                    if (!Strings.Compare(s.Description, "AdiIRC", true)) continue;
                    temp.Add(s);
                    count++;
                }
                for (int j = 0; j < temp.Count; j++)
                {
                    // Each removal has its own try, so one failure does not stop the rest. The log
                    // reports successes against matches, for example 2/3 when one of three
                    // removals fails.
                    try
                    {
                        Mappings.Remove(temp[j].ExternalPort, temp[j].Protocol);
                        success++;
                    }
                    catch (Exception e)
                    {
                        Tools.SDebug("Clear Upnp1: " + e.Message);
                    }
                }

                Tools.SDebug("Upnp: cleared all open ports (" + success + "/" + count + ")");
            }
            catch (Exception e)
            {
                Tools.SDebug("Clear Upnp2: " + e.Message);
            }
        }
    }
}
