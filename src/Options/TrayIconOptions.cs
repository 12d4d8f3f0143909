using ZensaLix.GUI;

namespace ZensaLix.Options
{
    /// <summary>
    /// Options - TrayIcon Options
    /// </summary>
    internal static class TrayIconOptions
    {
        #region Options
        internal static bool UseTrayIcon = false;
        internal static bool UseSingleClickTray = false;

        internal static bool MinimizeToTray = false;
        internal static bool SendToTrayOnExit = false;

        internal static bool BlockMinimizeToTray = false;
        #endregion

        #region Methods
        /// <summary>
        /// Returns True if it should animate when a channel gets a new message.
        /// </summary>
        internal static bool AnimateChannel(FormWindow formWindow)
        {
            // The exclude list wins over both the global channel flag and the include list.
            if (formWindow.WindowType == Utils.Enums.WindowType.Channel)
                if (Options.AnimateIconChannel || Options.AnimateTrayIncludeList.Contains(formWindow.WindowName))
                    if (!Options.AnimateTrayExcludeList.Contains(formWindow.WindowName))
                        return true;

            return false;
        }

        /// <summary>
        /// Returns True if it should animate when a private gets a new message.
        /// </summary>
        internal static bool AnimatePrivate(FormWindow formWindow)
        {
            // Private and chat windows share the private setting; the exclude list again takes
            // priority.
            if (formWindow.WindowType == Utils.Enums.WindowType.Private || formWindow.WindowType == Utils.Enums.WindowType.Chat)
                if (Options.AnimateIconPrivate || Options.AnimateTrayIncludeList.Contains(formWindow.WindowName))
                    if (!Options.AnimateTrayExcludeList.Contains(formWindow.WindowName))
                        return true;

            return false;
        }
        #endregion
    }
}
