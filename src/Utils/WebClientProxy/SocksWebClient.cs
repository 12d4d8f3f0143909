/*
 * SocksWebClient is a WebClient that sends its requests through a configured proxy. Every request
 * it builds comes from SocksHttpWebRequest.Create and carries a WebProxy for the host and port.
 * For HTTP and SOCKS5, the hostname, port, type and credentials are also copied onto the request.
 * Any other proxy type falls back to the standard WebClient request.
 */
using ZensaLix.IRC.Core.Proxy;
using System;
using System.Net;

namespace ZensaLix.Utils.WebClientProxy
{
    class SocksWebClient : WebClient
    {
        /// <summary>
        /// These values are read again each time a request is built, so changes after construction
        /// apply to later requests.
        /// </summary>
        internal ProxyType ProxyType;
        internal string ProxyHostname;
        internal int ProxyPort;
        internal string ProxyUsername;
        internal string ProxyPassword;

        internal SocksWebClient(string proxyHostname, int proxyPort, ProxyType proxyType, string proxyUsername, string proxyPassword)
        {
            this.ProxyType = proxyType;
            this.ProxyHostname = proxyHostname;
            this.ProxyPort = proxyPort;
            this.ProxyUsername = proxyUsername;
            this.ProxyPassword = proxyPassword;
        }

        protected override System.Net.WebRequest GetWebRequest(Uri address)
        {
            switch (ProxyType)
            {
                case ProxyType.Http:
                    // The result is cast back to SocksHttpWebRequest so the proxy details,
                    // including the credentials, travel with the request.
                    var httpRequest = SocksHttpWebRequest.Create(address);
                    var httpWebProxy = new WebProxy(ProxyHostname, ProxyPort);
                    ((SocksHttpWebRequest)httpRequest).ProxyHostname = ProxyHostname;
                    ((SocksHttpWebRequest)httpRequest).ProxyPort = ProxyPort;
                    ((SocksHttpWebRequest)httpRequest).ProxyType = ProxyType;
                    ((SocksHttpWebRequest)httpRequest).ProxyUsername = ProxyUsername;
                    ((SocksHttpWebRequest)httpRequest).ProxyPassword = ProxyPassword;
                    httpRequest.Proxy = httpWebProxy;
                    return httpRequest;

                case ProxyType.Socks5:
                    var socksRequest = SocksHttpWebRequest.Create(address);
                    var socksProxy = new WebProxy(ProxyHostname, ProxyPort);
                    ((SocksHttpWebRequest)socksRequest).ProxyHostname = ProxyHostname;
                    ((SocksHttpWebRequest)socksRequest).ProxyPort = ProxyPort;
                    ((SocksHttpWebRequest)socksRequest).ProxyType = ProxyType;
                    ((SocksHttpWebRequest)socksRequest).ProxyUsername = ProxyUsername;
                    ((SocksHttpWebRequest)socksRequest).ProxyPassword = ProxyPassword;
                    socksRequest.Proxy = socksProxy;
                    return socksRequest;

                // SOCKS4 gets only the WebProxy with the host and port. No type, username or
                // password is copied onto the request.
                case ProxyType.Socks4:
                    var socks4re = SocksHttpWebRequest.Create(address);
                    var socks4proxy = new WebProxy(ProxyHostname, ProxyPort);
                    socks4re.Proxy = socks4proxy;
                    return socks4re;
            }
            // Proxy types not listed above get the base WebClient request with no proxy set here.
            return base.GetWebRequest(address);
        }
    }
}
