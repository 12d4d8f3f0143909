/*
 * Exposes a FormWindow to plugins as IWindow. Simple values forward to the form. Editbox,
 * TextView, Server, Channel, User and CustomWindow return plugin wrappers, or null when the window
 * lacks that part or its type does not match.
 */
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.Plugins.Api;
using System;
using System.Windows.Forms;

namespace ZensaLix.Plugins.Interfaces
{
    public class WindowWrapper : IWindow
    {

        private readonly FormWindow formWindow;

        internal WindowWrapper(FormWindow formWindow)
        {
            this.formWindow = formWindow;
        }

        public string Name => formWindow.Name;

        public string NiceName => formWindow.NiceName;

        public string Text => formWindow.Text;

        public IntPtr WindowHandle => formWindow.WindowHandle;

        public bool IsMdiChild => formWindow.IsMdiChild;

        public FormWindowState WindowState { get { return formWindow.WindowState; } set { formWindow.WindowState = value; } }

        public bool Visible { get { return formWindow.Visible; } set { formWindow.Visible = value; } }

        public string LogFile => formWindow.LogFile;

        public WindowType WindowType => (WindowType)formWindow.WindowType;

        public int WindowTypeNum => formWindow.WindowTypeNum;

        public int WindowId => formWindow.WindowId;

        /// <summary>
        /// Editbox and TextView make a new wrapper on each read, or return null when the form has
        /// no such control.
        /// </summary>
        public IEditbox Editbox => formWindow.Editbox == null ? null : new EditboxWrapper(formWindow.Editbox);

        public ITextView TextView => formWindow.TextView == null ? null : new TextViewWrapper(formWindow.TextView);

        public int UnreadMessages => formWindow.UnreadMessages;

        public IServer Server => formWindow.Server == null ? null : formWindow.Server.ServerWrapper;

        /// <summary>
        /// Only channel windows resolve a channel, found through the scripting lookup for this
        /// form; other window types return null.
        /// </summary>
        public IChannel Channel => formWindow.WindowType == Utils.Enums.WindowType.Channel ? IRC.Scripting.Scripting.FindChannel(formWindow).ChannelWrapper : null;

        public IUser User
        {
            get
            {
                // Only private and chat windows have a user, and that user is named after the
                // window's WindowName.
                if (formWindow.WindowType != Utils.Enums.WindowType.Private && formWindow.WindowType != Utils.Enums.WindowType.Chat)
                {
                    return null;
                }
                if (formWindow.Server == null) {
                    // With no server to search, a standalone user is built from the window name
                    // with null for the other arguments, so plugins still get a user object.
                    return new ChannelUser(new IRC.Core.User(formWindow.WindowName, null), null).UserWrapper;
                }
                return formWindow.Server.FindUser(formWindow.WindowName).UserWrapper;
            }
        }

        public ICustomWindow CustomWindow => formWindow.WindowType != Utils.Enums.WindowType.Custom ? null : new CustomWindowWrapper(formWindow);

    }
}
