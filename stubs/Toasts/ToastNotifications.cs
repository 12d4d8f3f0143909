// Stand-in for Windows' toast notification service (the WinRT namespaces Windows.UI.Notifications
// and Windows.Data.Xml.Dom). That service exists only on Windows 10 and later, so here it reports
// toasts as unavailable: the notifier's Setting is DisabledByManifest, and ToastManager then
// leaves UseToasts off so tips use the program's own popups. Only the members the program calls.

namespace Windows.Data.Xml.Dom
{
    /// <summary>
    /// Stand-in for the WinRT XML document a toast is built from.
    /// </summary>
    public sealed class XmlDocument
    {
        public void LoadXml(string xml)
        {
        }
    }
}

namespace Windows.UI.Notifications
{
    using Windows.Data.Xml.Dom;

    /// <summary>
    /// Stand-in for whether toasts may be shown. Here they never may.
    /// </summary>
    public enum NotificationSetting
    {
        Enabled,
        DisabledByManifest
    }

    /// <summary>
    /// Stand-in for one toast.
    /// </summary>
    public sealed class ToastNotification
    {
        public ToastNotification(XmlDocument content)
        {
        }
    }

    /// <summary>
    /// Stand-in for the sender of toasts. It reports toasts disabled and shows nothing.
    /// </summary>
    public sealed class ToastNotifier
    {
        public NotificationSetting Setting
        {
            get { return NotificationSetting.DisabledByManifest; }
        }

        public void Show(ToastNotification notification)
        {
        }
    }

    /// <summary>
    /// Stand-in for the toast service's entry point.
    /// </summary>
    public static class ToastNotificationManager
    {
        public static ToastNotifier CreateToastNotifier(string applicationId)
        {
            return new ToastNotifier();
        }
    }
}
