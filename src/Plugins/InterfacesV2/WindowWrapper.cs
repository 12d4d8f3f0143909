/*
 * Gives plugins a handle to a client window. It stores only the server, window and full names, and
 * looks up the real FormWindow by full name on every access. When no window matches, properties
 * return empty strings, zero, null or false, and setters do nothing, so a wrapper that outlives
 * its window stays usable. Rename updates the stored names so lookups keep working after a rename.
 * The script and command methods move themselves onto the main form's UI thread before touching
 * the window.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.Options;
using ZensaLix.Plugins.ApiV2.Interfaces;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting;
using ZensaLix.Utils;

namespace ZensaLix.Plugins.InterfacesV2
{
    public class WindowWrapper : IWindow
    {
        private string serverName;
        private string windowName;
        private string fullName;

        public WindowWrapper(string serverName, string windowName, string fullName)
        {
            this.serverName = serverName;
            this.windowName = windowName;
            this.fullName = fullName;
        }

        internal void Rename(string serverName, string windowName, string fullName)
        {
            this.serverName = serverName;
            this.windowName = windowName;
            this.fullName = fullName;
        }

        internal string ServerName => serverName;
        internal string WindowName => windowName;
        internal string FullName => fullName;

        /// <summary>
        /// Resolved again on each use, so the window can change or vanish between two property
        /// calls.
        /// </summary>
        internal FormWindow FormWindow => WindowControl.GetFormWindow(fullName);

        public string Name => FormWindow == null ? string.Empty : FormWindow.WindowName;
        public string RealWindowName => FormWindow == null ? string.Empty : FormWindow.Name;
        public string Title => FormWindow == null ? string.Empty : FormWindow.Text;
        public IntPtr WindowHandle => FormWindow == null ? IntPtr.Zero : FormWindow.Handle;
        public bool IsMdiChild => FormWindow != null && FormWindow.IsMdiChild;

        public FormWindowState WindowState
        {
            get => FormWindow == null ? FormWindowState.Normal : FormWindow.WindowState;
            set
            {
                if (FormWindow != null)
                    FormWindow.WindowState = value;
            }
        }

        public bool Visible
        {
            get => FormWindow != null && FormWindow.Visible;
            set
            {
                if (FormWindow != null)
                    FormWindow.Visible = value;
            }
        }

        public string LogFile => FormWindow == null ? string.Empty : FormWindow.LogFile;
        public int WindowId => FormWindow == null ? 0 : FormWindow.WindowId;
        public IServer Server => FormWindow == null || FormWindow.Server == null ? null : FormWindow.Server.ServerWrapperv2;

        /// <summary>
        /// A new wrapper is created on every access, keyed by the form's Name rather than the
        /// stored full name.
        /// </summary>
        public IEditbox Editbox => FormWindow == null || FormWindow.Editbox == null ? null : new EditboxWrapper(FormWindow.Name);
        public INicklist Nicklist => FormWindow == null || FormWindow.Nicklist == null ? null : new NicklistWrapper(FormWindow.Name);
        public ITextView TextView => FormWindow == null || FormWindow.TextView == null ? null : new TextViewWrapper(FormWindow.Name);

        public int UnreadMessages => FormWindow == null ? 0 : FormWindow.UnreadMessages;

        public bool PictureWindow => FormWindow != null && FormWindow.PictureWindow;

        #region Functions

        /// <summary>
        /// Runs text as a script expression by prefixing "return " and passing it through
        /// Scripting.OnEvent, which returns the result. parameters must not be null, since it is
        /// split without a check. It is passed split two ways, so "a  b" gives [a, b] with empty
        /// entries removed and [a, "", b] with a plain Split(' ').
        /// </summary>
        public string Evaluate(string text, string parameters)
        {
            // Off the UI thread, the method calls itself again through Invoke and returns the
            // boxed result.
            if (Options.Options.MainForm.InvokeRequired)
                return (string) Options.Options.MainForm.Invoke(new Action2(() => this.Evaluate(text, parameters)));

            if (FormWindow == null)
                return string.Empty;

            var script = new CoreScript(string.Empty);
            Parser.Parse(script, "return " + text, 0, false);
            // Each evaluation takes a new event id by incrementing Scripting.EventId first.
            return Scripting.OnEvent(new Script(script), string.Empty, ++Scripting.EventId, string.Empty, null, null, 
                FormWindow.Server, FormWindow.Name, parameters.Split(new [] {" "}, StringSplitOptions.RemoveEmptyEntries), new string[0],
                parameters.Split(' '), new string[0], new string[0], parameters.Split(' '), new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase),
                new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                new List<string>(), new List<Scripting.Calias>(), new List<IRC.Core.ModeParser.ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);
        }

        public bool OutputText(string message)
        {
            if (Options.Options.MainForm.InvokeRequired)
                return (bool)Options.Options.MainForm.Invoke(new Action(() => OutputText(message)));

            // Returns false only when the window no longer exists; otherwise the message goes to
            // Scripting.ClientMessage for that window.
            if (FormWindow == null)
                return false;

            Scripting.ClientMessage(message, FormWindow.Name, false, false);
            return true;
        }

        public bool ExecuteCommand(string command)
        {
            if (Options.Options.MainForm.InvokeRequired)
                return (bool) Options.Options.MainForm.Invoke(new Action(() => ExecuteCommand(command)));

            if (FormWindow == null)
                return false;

            // Leading spaces are removed, so "  //echo" is still treated as a script line.
            command = command.TrimStart(' ');
            // A line starting with // is parsed and run as script unless Messages.DisableEval is
            // set. Everything else, including // lines while evaluation is disabled, goes to
            // ExecuteAlias.
            if (command.StartsWith("//", StringComparison.Ordinal) && !Messages.DisableEval)
            {
                var customScript = new CoreScript(string.Empty);
                Parser.Parse(customScript, command, 0, true);
                var customlocalvars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // In chat windows, $nick is preset to the window name for the script.
                if (FormWindow.WindowType == Enums.WindowType.Chat)
                    customlocalvars.Add("$nick", FormWindow.WindowName);
                Scripting.OnEvent(new Script(customScript) {FromEditbox = true, CmdBox = false}, string.Empty, 0, string.Empty, WindowControl.GetUser(FormWindow), WindowControl.GetChannel(FormWindow.Name), FormWindow.Server, FormWindow.Name, new string[0], new string[0], new string[0], new string[0], new string[0], new string[0], customlocalvars, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Calias>(), new List<IRC.Core.ModeParser.ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);
            }
            else
            {
                Scripting.ExecuteAlias(command, FormWindow.Name, null, 0, false, false, false);
            }

            // True means only that the window was found; the command's outcome is not reported.
            return true;
        }
        #endregion

        /// <summary>
        /// These nested delegates shadow System.Action inside this class and return values, so
        /// Invoke hands back the result that the callers cast.
        /// </summary>
        private delegate bool Action();
        private delegate string Action2();
    }
}
