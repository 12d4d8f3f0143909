namespace ZensaLix.GUI.OptionPanels.MonitorPanelsTabs
{
    /// <summary>
    /// Page of the monitor panel options per event: the same choices as the logging page's. Index
    /// 0 shows what the window shows, 1 always shows and 2 hides.
    /// </summary>
    internal class MonitorPanelsEventsTab : LoggingTabs.LoggingEventsTab
    {
        internal MonitorPanelsEventsTab()
        {
            Name = "MonitorPanelsEventsTab";
        }
    }
}
