using System;

namespace ZensaLix.IRC.Core.Proxy
{
    /// <summary>
    /// The kind of proxy a connection goes through.
    /// </summary>
    internal enum ProxyType
    {
        None,
        Http,
        Socks4,
        Socks5
    }

    /// <summary>
    /// Reports the end of a proxy handshake step: null on success, else the error.
    /// </summary>
    internal delegate void HandShakeComplete(Exception error);
}
