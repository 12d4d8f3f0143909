namespace ZensaLix.Plugins.ApiV2.Enumerators
{
    /// <summary>
    /// Where a menu is opened. Keeps the numbers of Utils.Enums.OnMenuContext.
    /// </summary>
    public enum MenuContext
    {
        Window = 0,
        Treebar = 1,
        Toolbar = 2,
        Hotlink = 3
    }
}
