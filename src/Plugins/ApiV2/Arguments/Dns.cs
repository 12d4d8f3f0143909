/*
 * Holds the arguments for the start and end of a DNS resolve. The end object adds a result
 * collection and an error flag to the start object's two IP-family flags and address.
 */
using System.Collections.Generic;
using ZensaLix.Plugins.ApiV2.Interfaces;

namespace ZensaLix.Plugins.ApiV2.Arguments.Dns
{
    /// <summary>
    /// Arguments of the DnsResolveEnd event.
    /// </summary>
    public class DnsResolveEndArgs
    {
        /// <summary>
        /// Neither class has EatData and every property is get-only, so handlers can only read.
        /// addresses is stored as the collection passed in, not copied.
        /// </summary>
        public DnsResolveEndArgs(bool ipv4, bool ipv6, string address, ICollection<IDns> addresses, bool error)
        {
            this.Ipv4 = ipv4;
            this.Ipv6 = ipv6;
            this.Address = address;
            this.Addresses = addresses;
            this.Error = error;
        }

        public bool Ipv4 { get; }

        public bool Ipv6 { get; }

        public string Address { get; }

        public ICollection<IDns> Addresses { get; }

        public bool Error { get; }
    }

    /// <summary>
    /// Arguments of the DnsResolveStarted event.
    /// </summary>
    public class DnsResolveStartedArgs
    {
        public DnsResolveStartedArgs(bool ipv4, bool ipv6, string address)
        {
            this.Ipv4 = ipv4;
            this.Ipv6 = ipv6;
            this.Address = address;
        }

        public bool Ipv4 { get; }

        public bool Ipv6 { get; }

        public string Address { get; }
    }
}
