/*
 * Builds the mouse options panel with tabs for double-click commands and drag-and-drop rules, and
 * moves settings between them, MouseOptions and INI-style text. The drag tab keeps two rule sets,
 * NoShift and Shift, as newline-separated "filetype:command" strings. It shows only one of them in
 * TextBoxFix, chosen by CustomComboBox index 0 or 1. Reset and LoadCurrent fill both strings plus
 * the box for the current selection. Save first copies the box back into the selected string, then
 * writes three sections and numbers the drop rules n0, n1 and so on.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI.OptionPanels.MouseTabs;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI.OptionPanels
{
    sealed class Mouse : Controls.OptionsControl
    {
        private IContainer components;
        private Controls.NewTabControl.NewTabControl tabControl1;

        readonly MouseWindowTab mouseWindowTab = new MouseWindowTab();
        readonly MouseNickTab mouseNickTab = new MouseNickTab();
        readonly MouseDragTab mouseDragTab = new MouseDragTab();

        /// <summary>
        /// Reset at the end seeds both drop rule strings, which Save later splits.
        /// </summary>
        internal Mouse() {
            Dock = DockStyle.Fill;        
            InitializeComponent();

            mouseWindowTab.Text = Language.Window;
            mouseNickTab.Text = Language.Nick;
            mouseDragTab.Text = Language.DragDrop;
            tabControl1.Tabs.Add(mouseWindowTab);
            tabControl1.Tabs.Add(mouseNickTab);
            tabControl1.Tabs.Add(mouseDragTab);

            Reset();
        }

        internal override string Url {
            get { return "Mouse_Options"; }
        }

        internal override void Reset() {
            mouseWindowTab.MouseClickServer.Text = @"/lusers";
            mouseWindowTab.MouseClickPrivate.Text = @"/whois $$1";
            mouseWindowTab.MouseClickChannel.Text = @"/channel";
            
            mouseNickTab.MouseClickNicklist.Text = @"/query $$1";
            mouseNickTab.MouseClickNotifylist.Text = @"/whois $$1";
            mouseNickTab.MouseClickMessage.Text = @"/query $$1";

            mouseDragTab.CustomComboBox.SelectedIndex = 0; // NoShift (so we have the defaults saved correctly (incase they change combo first))
            mouseDragTab.NoShift = "*.*:/dcc send $1 $2-";
            mouseDragTab.Shift = "*.*:/dcc send $1 $2-";
            // Index 0 was selected just above, so the box shows the NoShift rules.
            mouseDragTab.TextBoxFix.Text = mouseDragTab.NoShift;
        }

        internal override void LoadCurrent()
        {
            mouseWindowTab.MouseClickServer.Text = MouseOptions.MouseClickServer;
            mouseWindowTab.MouseClickPrivate.Text = MouseOptions.MouseClickPrivate;
            mouseWindowTab.MouseClickChannel.Text = MouseOptions.MouseClickChannel;
            mouseNickTab.MouseClickNicklist.Text = MouseOptions.MouseClickNicklist;
            mouseNickTab.MouseClickNotifylist.Text = MouseOptions.MouseClickNotifylist;
            mouseNickTab.MouseClickMessage.Text = MouseOptions.MouseClickMessage;

            // Each rule becomes "FileType:Command" followed by a newline, e.g. "*.*:/dcc send $1
            // $2-" on its own line.
            var noShift = new StringBuilder();
            for (var i = 0; i < MouseOptions.DropNoShift.Count; i++)
                noShift.Append(MouseOptions.DropNoShift[i].FileType + ":" + MouseOptions.DropNoShift[i].Command + Environment.NewLine);
            mouseDragTab.NoShift = noShift.ToString(); 
            // Only the selected string is pushed into the box. With any index other than 0 or 1,
            // the box keeps its previous text.
            if (mouseDragTab.CustomComboBox.SelectedIndex == 0)
                mouseDragTab.TextBoxFix.Text = mouseDragTab.NoShift;

            var shift = new StringBuilder();
            for (var i = 0; i < MouseOptions.DropShift.Count; i++)
                shift.Append(MouseOptions.DropShift[i].FileType + ":" + MouseOptions.DropShift[i].Command + Environment.NewLine);
            mouseDragTab.Shift = shift.ToString();
            if (mouseDragTab.CustomComboBox.SelectedIndex == 1)
                mouseDragTab.TextBoxFix.Text = mouseDragTab.Shift;
        }

        internal override string Save()
        {
            // Must run before the splitting below, or edits still sitting in the box would not be
            // saved. Any index other than 0, including -1, stores the box into Shift.
            if (mouseDragTab.CustomComboBox.SelectedIndex == 0)
                mouseDragTab.NoShift = mouseDragTab.TextBoxFix.Text;
            else
                mouseDragTab.Shift = mouseDragTab.TextBoxFix.Text;

            var mouseOptions = new StringBuilder();
            mouseOptions.Append("[DoubleClicks]");
            mouseOptions.Append(Environment.NewLine);
            mouseOptions.Append("DoubleClickServer="); mouseOptions.Append(mouseWindowTab.MouseClickServer.Text);
            mouseOptions.Append(Environment.NewLine);
            mouseOptions.Append("DoubleClickChannel="); mouseOptions.Append(mouseWindowTab.MouseClickChannel.Text);
            mouseOptions.Append(Environment.NewLine);
            mouseOptions.Append("DoubleClickPrivate="); mouseOptions.Append(mouseWindowTab.MouseClickPrivate.Text);
            mouseOptions.Append(Environment.NewLine);
            mouseOptions.Append("DoubleClickNicklist="); mouseOptions.Append(mouseNickTab.MouseClickNicklist.Text);
            mouseOptions.Append(Environment.NewLine);
            mouseOptions.Append("DoubleClickNotifylist="); mouseOptions.Append(mouseNickTab.MouseClickNotifylist.Text);
            mouseOptions.Append(Environment.NewLine);
            mouseOptions.Append("DoubleClickMessage="); mouseOptions.Append(mouseNickTab.MouseClickMessage.Text);
            mouseOptions.Append(Environment.NewLine);

            mouseOptions.Append(Environment.NewLine);
            mouseOptions.Append("[DragDropNoShift]");
            mouseOptions.Append(Environment.NewLine);
            // Splits on all three newline styles and drops empty entries, so blank lines produce
            // no key and numbering stays contiguous: "a\n\nb" gives n0=a and n1=b. Reset's
            // one-line default gives only n0.
            var lines = mouseDragTab.NoShift.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < lines.Length; i++)
            {
                mouseOptions.Append("n" + i + "=" + lines[i]);
                mouseOptions.Append(Environment.NewLine);
            }

            mouseOptions.Append(Environment.NewLine);
            mouseOptions.Append("[DragDropShift]");
            mouseOptions.Append(Environment.NewLine);
            lines = mouseDragTab.Shift.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < lines.Length; i++)
            {
                mouseOptions.Append("n" + i + "=" + lines[i]);
                mouseOptions.Append(Environment.NewLine);
            }

            // Ends the last section with a blank line.
            mouseOptions.Append(Environment.NewLine);

            return mouseOptions.ToString();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            tabControl1 = new Controls.NewTabControl.NewTabControl();
            SuspendLayout();
            // 
            // tabControl1
            // 
            tabControl1.Dock = DockStyle.Fill;
            tabControl1.Location = new System.Drawing.Point(0, 0);
            tabControl1.Name = "tabControl1";
            tabControl1.Size = new System.Drawing.Size(413, 205);
            tabControl1.TabIndex = 0;
            // 
            // Mouse
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(tabControl1);
            Margin = new Padding(0);
            Name = "Mouse";
            Size = new System.Drawing.Size(413, 205);
            ResumeLayout(false);

        }
        #endregion
    }
}
