namespace ZensaLix.GUI.Controls
{
    /// <summary>
    /// Visual style class set a NativeMainMenu draws the menus and toolbars with.
    /// </summary>
    internal enum ToolbarTheme
    {
        HelpBar,
        BrowserTabBar,
        MediaToolbar,
        CommunicationsToolbar
    }
}
