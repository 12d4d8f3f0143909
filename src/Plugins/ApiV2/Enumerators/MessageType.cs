namespace ZensaLix.Plugins.ApiV2.Enumerators
{
    /// <summary>
    /// The IRC command a sent message went out with.
    /// </summary>
    public enum MessageType
    {
        PRIVMSG,
        NOTICE
    }
}
