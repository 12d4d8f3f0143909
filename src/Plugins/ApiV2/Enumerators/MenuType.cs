namespace ZensaLix.Plugins.ApiV2.Enumerators
{
    /// <summary>
    /// The kind of a menu being opened. The first nine keep the numbers of
    /// Utils.Enums.OnMenuType.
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
        ChannelLink = 8,
        System = 9,
        Editbox = 10
    }
}
