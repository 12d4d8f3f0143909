namespace ZensaLix.IRC.Core
{
    /// <summary>
    /// Why a connection failed or ended. Any value but None set on Server.Error raises
    /// OnServerError, and IrcCore decides from it whether to retry.
    /// </summary>
    internal enum ServerError
    {
        None,
        ConnectError,
        HostNotFound,
        PingTimeout,
        ReadError,
        WriteError,
        ClientCertificate,
        ServerCertificate,
        Starttls,
        Sasl
    }
}
