/*
 * The base that every v2 window interface extends: a window's name, title, handle, state and log
 * file, its server, editbox, nicklist and text view, and methods to evaluate, print and run
 * commands.
 */
using System;
using System.Windows.Forms;

namespace ZensaLix.Plugins.ApiV2.Interfaces
{
    /// <summary>
    /// A window as a plugin sees it.
    /// </summary>
    public interface IWindow
    {
        string Name { get; }
        string RealWindowName { get; }
        string Title { get; }
        IntPtr WindowHandle { get; }
        bool IsMdiChild { get; }
        /// <summary>
        /// Typed with the WinForms FormWindowState enum, so a plugin using this property needs
        /// System.Windows.Forms.
        /// </summary>
        FormWindowState WindowState { get; set; }
        bool Visible { get; set; }
        string LogFile { get; }
        int WindowId { get; }
        IServer Server { get; }
        IEditbox Editbox { get; }
        INicklist Nicklist { get; }
        ITextView TextView { get; }
        int UnreadMessages { get; }
        bool PictureWindow { get; }
        string Evaluate(string text, string parameters);
        bool OutputText(string message);
        bool ExecuteCommand(string command);
    }
}
