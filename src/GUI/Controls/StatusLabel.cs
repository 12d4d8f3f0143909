/*
 * A status bar label that, when double-clicked and given an Alias, runs that alias as script code
 * against the currently selected window, and shows its tooltip text through its own ToolTip while
 * hovered. The double-click builds a script from Filename, parses the alias with its leading
 * slashes removed, and finds the selected window's server and channel. It passes them to the
 * scripting event handler only when the group check accepts the script, and every other argument
 * is an empty collection or a default.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZensaLix.GUI.Controls
{
    internal sealed class StatusLabel : ToolStripStatusLabel
    {
        /// <summary>
        /// Private ToolTip shown on hover and hidden on leave, placed relative to the parent strip.
        /// </summary>
        private readonly ToolTip toolTip = new ToolTip();

        internal string Alias { get; set; } = string.Empty;

        internal string Popup { get; set; } = string.Empty;

        internal string Filename { get; set; } = string.Empty;

        internal string IconFile { get; set; } = string.Empty;

        protected override void OnDoubleClick(EventArgs e)
        {
            // A label with no alias does nothing extra on double-click.
            if (!string.IsNullOrEmpty(Alias))
            {
                var coreScript = new IRC.Scripting.CoreScript(Filename);
                IRC.Scripting.Parser.Parse(coreScript, Alias.TrimStart('/'), 1, false);
                var wind = IRC.Client.WindowControl.GetFormWindow(IRC.Client.WindowControl.SelectedWindow);
                // The null-conditional covers a missing window, in which case server is null.
                var server = wind?.Server;
                var channel = IRC.Scripting.Scripting.FindChannel(wind);
                if (IRC.Scripting.Classes.Grouping.CheckGroup(coreScript))
                    IRC.Scripting.Scripting.OnEvent(new IRC.Scripting.Script(coreScript), string.Empty, 0, string.Empty, null,
                        channel, server, IRC.Client.WindowControl.SelectedWindow, new string[0], new string[0],
                        new string[0], new string[0], new string[0], new string[0],
                        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase),
                        new Dictionary<string, IRC.Scripting.UserVariable>(StringComparer.OrdinalIgnoreCase),
                        new Dictionary<string, IRC.Scripting.UserVariable>(StringComparer.OrdinalIgnoreCase),
                        new List<string>(), new List<IRC.Scripting.Scripting.Calias>(),
                        new List<IRC.Core.ModeParser.ModesStruct>(), null, null, false, true, string.Empty, false,
                        string.Empty);
            }
            base.OnDoubleClick(e);
        }

        protected override void OnMouseHover(EventArgs e)
        {
            if (Parent != null)
            {
                // The tooltip is placed 20 pixels above the cursor, converted into the parent's
                // client coordinates.
                var point = new System.Drawing.Point(Control.MousePosition.X, Control.MousePosition.Y - 20);
                toolTip.Show(ToolTipText, Parent, Parent.PointToClient(point));
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            toolTip.Hide(Parent);
            base.OnMouseLeave(e);
        }
    }
}
