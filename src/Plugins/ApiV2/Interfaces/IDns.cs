namespace ZensaLix.Plugins.ApiV2.Interfaces
{
    /// <summary>
    /// One address found by a DNS lookup.
    /// </summary>
    public interface IDns
    {
        string Nick { get; }
        string Hostname { get; }
        string IpAddress { get; }
    }
}
