using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI.Toasts
{
    /// <summary>
    /// Shows tips as Windows toast notifications instead of the program's own popups. Toasts are
    /// used only where Windows' notification service is there and enabled for the program;
    /// otherwise UseToasts stays off and tips take their own path.
    /// </summary>
    internal static class ToastManager
    {
        /// <summary>
        /// The application id the toasts are sent under.
        /// </summary>
        private const string AppId = "ZensaLix";

        private static bool useToasts;

        /// <summary>
        /// Turning it on registers the click handler with COM, and only succeeds when Windows can
        /// show toasts for the program. Turning it off unregisters the handler.
        /// </summary>
        internal static bool UseToasts
        {
            get { return useToasts; }
            set
            {
                if (value == useToasts)
                    return;
                if (value)
                {
                    if (!ToastsAvailable())
                        return;
                    try
                    {
                        NotificationActivatorBase.RegisterComType(typeof(NotificationActivatorBase), OnActivated);
                    }
                    catch (Exception ex)
                    {
                        Tools.SDebug("Toasts: " + ex.Message);
                        return;
                    }
                }
                else
                {
                    NotificationActivatorBase.UnregisterComType();
                }
                useToasts = value;
            }
        }

        /// <summary>
        /// The program icon as a PNG in the cache folder, written the first time. Empty when it
        /// cannot be written.
        /// </summary>
        internal static string GetIconPath()
        {
            var path = Files.Combine(Files.Combine(Program.ConfDir, "Cache"), "toast.png");
            try
            {
                if (!File.Exists(path))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (var bitmap = Icons.MainIcon.ToBitmap())
                        bitmap.Save(path, ImageFormat.Png);
                }
                return path;
            }
            catch (Exception ex)
            {
                Tools.SDebug("Toasts icon: " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Shows a toast without waiting for Windows. Failures are only logged.
        /// </summary>
        internal static void ShowAsync(ToastRequest request)
        {
            if (!useToasts || request == null)
                return;
            Task.Run(() =>
            {
                try
                {
                    var xml = new XmlDocument();
                    xml.LoadXml(BuildXml(request));
                    ToastNotificationManager.CreateToastNotifier(AppId).Show(new ToastNotification(xml));
                }
                catch (Exception ex)
                {
                    Tools.SDebug("Toasts show: " + ex.Message);
                }
            });
        }

        private static bool ToastsAvailable()
        {
            try
            {
                return ToastNotificationManager.CreateToastNotifier(AppId).Setting == NotificationSetting.Enabled;
            }
            catch (Exception ex)
            {
                Tools.SDebug("Toasts: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A ToastGeneric toast: the title, one text line per body line, the logo and the sound.
        /// Clicking it hands Arguments back.
        /// </summary>
        private static string BuildXml(ToastRequest request)
        {
            var sb = new StringBuilder();
            sb.Append("<toast launch=\"").Append(SecurityElement.Escape(request.Arguments)).Append("\">");
            sb.Append("<visual><binding template=\"ToastGeneric\">");
            sb.Append("<text>").Append(SecurityElement.Escape(request.ToastTitle)).Append("</text>");
            foreach (var line in request.ToastBodyList)
                sb.Append("<text>").Append(SecurityElement.Escape(line)).Append("</text>");
            if (!string.IsNullOrEmpty(request.ToastLogoFilePath))
                sb.Append("<image placement=\"appLogoOverride\" src=\"").Append(SecurityElement.Escape(new Uri(request.ToastLogoFilePath).AbsoluteUri)).Append("\"/>");
            sb.Append("</binding></visual>");
            switch (request.ToastAudio)
            {
                case ToastAudio.Default:
                    sb.Append("<audio src=\"ms-winsoundevent:Notification.Default\"/>");
                    break;
            }
            sb.Append("</toast>");
            return sb.ToString();
        }

        /// <summary>
        /// A clicked toast brings the main window up and selects the window the tip came from,
        /// as a double click on a popup tip does.
        /// </summary>
        private static void OnActivated(string arguments, Dictionary<string, string> inputs)
        {
            var mainForm = Options.Options.MainForm;
            if (mainForm == null || MainForm.IsClosing)
                return;
            mainForm.BeginInvoke(new Action(() =>
            {
                var serverId = string.Empty;
                var windowName = string.Empty;
                foreach (var pair in (arguments ?? string.Empty).Split('&'))
                {
                    var index = pair.IndexOf('=');
                    if (index < 0)
                        continue;
                    if (pair.Substring(0, index) == "server")
                        serverId = pair.Substring(index + 1);
                    else if (pair.Substring(0, index) == "window")
                        windowName = pair.Substring(index + 1);
                }

                FormWindow window = null;
                foreach (FormWindow formWindow in WindowControl.Windows)
                {
                    if (formWindow.Server == null || formWindow.Server.ConnectionId != serverId)
                        continue;
                    if (string.IsNullOrEmpty(windowName) ? formWindow.WindowType == Enums.WindowType.Server : formWindow.WindowName == windowName)
                    {
                        window = formWindow;
                        break;
                    }
                }

                if (window != null && !window.IsMdiChild)
                {
                    window.Activate();
                    return;
                }
                mainForm.RealMainFormToggleDisplay(true, false);
                mainForm.Activate();
                if (window != null)
                {
                    WindowControl.SetSelectedWindow(window.Name);
                    WindowControl.ResetWindow(window);
                }
            }));
        }
    }
}
