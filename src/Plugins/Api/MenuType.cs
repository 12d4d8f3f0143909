namespace ZensaLix.Plugins.Api
{
    /// <summary>
    /// The kind of a menu being opened. Keeps the numbers of Utils.Enums.OnMenuType.
    /// </summary>
    public enum MenuType
    {
        None = 0,
        Channel = 1,
        Private = 2,
        Server = 3,
        Nicklist = 4,
        Menubar = 5,
        Custom = 6,
        Link = 7,
        ChannelLink = 8
    }
}
