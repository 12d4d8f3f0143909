namespace ZensaLix.Plugins.Api
{
    /// <summary>
    /// The message prefixes and timestamp settings.
    /// </summary>
    public interface IMessagesOptions
    {
        string PrefixUser { get; set; }
        string PrefixCtcp { get; set; }
        string PrefixEmote { get; set; }
        string PrefixSys { get; set; }
        string TimeFormat { get; set; }
        bool UseTimestamp { get; set; }
    }
}
