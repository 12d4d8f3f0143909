namespace ZensaLix.Plugins.Api
{
    /// <summary>
    /// The kind of a window. Keeps the numbers of Utils.Enums.WindowType.
    /// </summary>
    public enum WindowType
    {
        Channel = 0,
        Private = 1,
        Custom = 2,
        Chat = 3,
        Server = 4,
        Status = 5,
        Tool = 6,
        Console = 7,
        Notify = 8,
        Panel = 9,
        Window = 10,
        Debug = 11,
        Unknown = 12
    }
}
