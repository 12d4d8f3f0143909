/*
 * Describes a window to a plugin, with its editbox, text buffer and the server, channel, user or
 * custom window it belongs to.
 */
using System;
using System.Windows.Forms;

namespace ZensaLix.Plugins.Api
{
    /// <summary>
    /// A window as a plugin sees it.
    /// </summary>
    public interface IWindow
    {
        string Name { get; }
        string NiceName { get; }
        string Text { get; }
        IntPtr WindowHandle { get; }
        bool IsMdiChild { get; }
        /// <summary>
        /// WindowState and Visible are the only members of this interface a plugin can set.
        /// </summary>
        FormWindowState WindowState { get; set; }
        bool Visible { get; set; }
        string LogFile { get; }
        WindowType WindowType { get; }
        int WindowTypeNum { get; }
        int WindowId { get; }
        IEditbox Editbox { get; }
        ITextView TextView { get; }
        int UnreadMessages { get; }
        IServer Server { get; }
        IChannel Channel { get; }
        IUser User { get; }
        ICustomWindow CustomWindow { get; }
    }
}
