/*
 * A menu entry that runs script code when clicked, in one of two ways. When it is bound to a
 * script object, a click fires that script as an event with the script's stored context; when it
 * is bound to a command string, a click runs it as an alias against the selected window. Both
 * public constructors chain to a private one that parses the label, so shortcut text and
 * line-break stripping apply to every item. The IsTopMenu checks report whether the item has
 * anything to run.
 */
using System;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.IRC.Scripting;
using System.Collections.Generic;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting.Classes;

namespace ZensaLix.IRC.Scripting
{
    internal sealed class ScriptMenuItem : CustomMenuItem
    {
        private readonly Script script;
        private readonly string exec;
        private bool isTopMenu3 = false;

        internal ScriptMenuItem(string text, Script script)
            : this(text)
        {
            this.Name = text;
            this.script = script;
            Click += OnClick;
        }

        public override string Text
        {
            set
            {
                // Carriage returns and line feeds are removed, so a label such as "Op\r\n"
                // displays as "Op"; the getter is inherited unchanged.
                base.Text = value.Replace('\r'.ToString(), string.Empty).Replace('\n'.ToString(), string.Empty);
            }
        }

        internal ScriptMenuItem(string text, string exec)
            : this(text)
        {
            this.exec = exec;
            Click += OnClickExec;
        }

        internal bool IsTopMenu3
        {
            get { return isTopMenu3; }
            set { isTopMenu3 = value; }
        }

        internal bool IsTopMenu2
        {
            get
            {
                // True only when neither a script nor a non-empty command was supplied.
                if (script == null && string.IsNullOrEmpty(exec)) return true;
                return false;
            }
        }

        internal bool IsTopMenu
        {
            get
            {
                // Unlike IsTopMenu2, an item whose script has no tokens also counts as a top menu
                // here.
                if (script == null || script.Tokens.Count == 0) return true;
                return false;
            }
        }

        private ScriptMenuItem(string text)
        {
            // Text after the first tab becomes the shortcut label: "Join\tCtrl+J" gives text
            // "Join" and shortcut "Ctrl+J", and any further tab-separated parts are ignored.
            string[] t = text.Split('\t');
            this.Text = t[0];
            if (t.Length > 1)
            {
                ShowShortcutKeys = true;
                ShortcutKeyDisplayString = t[1];
            }
        }

        private void OnClickExec(object sender, EventArgs e)
        {
            if(string.IsNullOrEmpty(exec)) return;
            Scripting.ExecuteAlias(exec, WindowControl.SelectedWindow, null, 0, false, false, false);
        }

        private void OnClick(object sender, EventArgs e)
        {
            // Focus returns to the edit box only when a FormWindow or the main form is active,
            // which leaves other forms untouched.
            if (Form.ActiveForm != null)
            {
                if (Form.ActiveForm is FormWindow || Form.ActiveForm == Options.Options.MainForm)
                {
                    WindowControl.FocusEditbox();
                }
            }

            // Items whose script fails the group check do nothing beyond the refocus above.
            if(script == null || !Grouping.CheckGroup(script.CoreScript)) return;

            // The script's stored user, channel, server, window and message values are passed
            // through, while the remaining collections are created fresh and empty for each click.
            Scripting.OnEvent(script, string.Empty, 0, string.Empty, 
                script.User, script.Channel, script.Server, script.Window, script.Message, 
                new string[0], script.Messagex, new string[0], new string[0], script.ParmMessagex, 
                script.Variables, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), 
                new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                new List<string>(), new List<Scripting.Calias>(), new List<ModeParser.ModesStruct>(), null, 
                null, false, true, string.Empty, false, string.Empty);
        }
    }
}
