/*
 * Builds the editbox options panel as three tabs in one tab control, and moves settings between
 * those tabs, the live option stores and an INI-style text section. The constructor creates the
 * tab control, adds the tabs, then calls Reset so every control holds a default before LoadCurrent
 * copies the live values in. Save reads the controls rather than the stores, except for two flags
 * captured when the panel is built. It returns an "[Editbox]" section of key=value lines ending in
 * a blank line. The tab-complete order list maps to a boolean, with index 1 standing for recent
 * nicks.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI.OptionPanels.EditboxTabs;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI.OptionPanels
{
    /// <summary>
    /// Overrides Url, Reset, LoadCurrent and Save from OptionsControl; each panel in these files
    /// uses them the same way: Reset puts defaults in the controls, LoadCurrent copies the live
    /// settings in, and Save turns the controls into text.
    /// </summary>
    sealed class EditBox : Controls.OptionsControl
    {        
        private IContainer components;
        /// <summary>
        /// Created in InitializeComponent, so it is null until that call returns.
        /// </summary>
        private Controls.NewTabControl.NewTabControl tabControl1;

        // Save our values here (not wired though)
        readonly bool zoomEditbox = WindowOptions.ZoomEditbox;
        /// <summary>
        /// Read once, when the panel is constructed. Save writes this captured value under
        /// EditboxDoEvents, since no control on the tabs edits it.
        /// </summary>
        readonly bool editboxDoEvents = GUI.Controls.Editbox.EditboxDoEvents;

        /// <summary>
        /// Field initializers run before the constructor body, so all three tabs exist when the
        /// constructor sets their captions.
        /// </summary>
        readonly EditboxTab editBoxTab = new EditboxTab();
        readonly EditboxHistoryTab editBoxHistoryTab = new EditboxHistoryTab();
        readonly EditboxTabcompleteTab editBoxTabcompleteTab = new EditboxTabcompleteTab();

        internal EditBox() {
            Dock = DockStyle.Fill;        
            // Must come before the Tabs.Add calls below, because it is what creates tabControl1.
            InitializeComponent();

            editBoxTab.Text = Language.Editbox;
            editBoxHistoryTab.Text = Language.History;
            editBoxTabcompleteTab.Text = @"Tab Complete";
            // Tabs appear in the order they are added: editbox, history, tab complete.
            tabControl1.Tabs.Add(editBoxTab);
            tabControl1.Tabs.Add(editBoxHistoryTab);
            tabControl1.Tabs.Add(editBoxTabcompleteTab);

            // Gives every control a value even if LoadCurrent is never called.
            Reset();
        }

        internal override string Url {
            get { return "Editbox_Options"; }
        }

        /// <summary>
        /// Changes only the controls and leaves the stores alone, so the defaults take effect only
        /// when Save's text is written out.
        /// </summary>
        internal override void Reset() {
            editBoxTab.DisableEval.Checked = false;
            editBoxTab.AutoCompleteTags.Checked = false;
            // ComboBox.SelectedIndex throws ArgumentOutOfRangeException for an index outside the
            // item range, so this list needs at least six items.
            editBoxTab.ColoredComboBox.SelectedIndex = 5;
            editBoxTab.EditboxLines.SelectedIndex = 0;
            editBoxTab.ConfirmPasteLines.Value = 5;
            editBoxTab.ConfirmPaste.Checked = true;
            editBoxTab.MinimumLines.SelectedIndex = 0;
            editBoxTab.CycleHistory.Checked = false;

            editBoxTab.ShowPasteSubmitMenu.Checked = false;

            editBoxHistoryTab.EditboxHistory.Value = 100;
            editBoxHistoryTab.GlobalHistory.Checked = false;
            editBoxHistoryTab.SaveRestoreHistory.Checked = false;

            editBoxTabcompleteTab.CycleEmptyTabcomplete.Checked = true;
            editBoxTabcompleteTab.UseTabcomplete.Checked = true;
            editBoxTabcompleteTab.TabcompleteVariables.Checked = false;
            editBoxTabcompleteTab.FirstWordPrefix.Text = String.Empty;
            editBoxTabcompleteTab.TabcompletePrefix.Text = String.Empty;
            editBoxTabcompleteTab.FirstWordSuffix.Text = String.Empty;
            editBoxTabcompleteTab.TabcompleteSuffix.Text = String.Empty;
            editBoxTabcompleteTab.TabIncludesJoins.Checked = false;
            // Index 0 means the plain order; LoadCurrent and Save treat only index 1 as recent
            // nicks.
            editBoxTabcompleteTab.TabcompleteOrder.SelectedIndex = 0;
        }

        /// <summary>
        /// The integer stores are used directly as SelectedIndex values, so each stored value must
        /// lie within its combo box's item range or the assignment throws.
        /// </summary>
        internal override void LoadCurrent()
        {
            editBoxTab.ColoredComboBox.SelectedIndex = WindowOptions.SpellcheckColor;
            editBoxTab.DisableEval.Checked = IRC.Client.Messages.DisableEval;
            editBoxTab.AutoCompleteTags.Checked = WindowOptions.AutoCompleteTags;
            editBoxTab.EditboxLines.SelectedIndex = WindowOptions.EditboxLines;
            editBoxTab.ConfirmPasteLines.Value = GUI.Controls.Editbox.PasteLInes;
            editBoxTab.ConfirmPaste.Checked = GUI.Controls.Editbox.ConfirmPasteLines;
            editBoxTab.MinimumLines.SelectedIndex = GUI.Controls.Editbox.MinimumLines;
            editBoxTab.CycleHistory.Checked = History.CycleHistory;
            editBoxTab.ShowPasteSubmitMenu.Checked = GUI.Controls.Editbox.ShowPasteSubmitMenu;

            editBoxHistoryTab.GlobalHistory.Checked = History.UseGlobalHistory;
            editBoxHistoryTab.EditboxHistory.Value = History.MaxHistory;
            editBoxHistoryTab.SaveRestoreHistory.Checked = History.SaveRestoreHistory;

            editBoxTabcompleteTab.CycleEmptyTabcomplete.Checked = Options.General.CycleEmptyTabcomplete;
            editBoxTabcompleteTab.UseTabcomplete.Checked = Options.General.UseTabcomplete;
            editBoxTabcompleteTab.TabcompleteVariables.Checked = Options.General.TabcompleteVariables;
            editBoxTabcompleteTab.FirstWordPrefix.Text = Options.General.FirstWordPrefix;
            editBoxTabcompleteTab.TabcompletePrefix.Text = Options.General.TabCompletePrefix;
            editBoxTabcompleteTab.FirstWordSuffix.Text = Options.General.FirstWordSuffix;
            editBoxTabcompleteTab.TabcompleteSuffix.Text = Options.General.TabCompleteSuffix;
            editBoxTabcompleteTab.TabIncludesJoins.Checked = Options.General.TabIncludeJoins;
            // Maps the boolean to an index: true gives 1 and false gives 0. Save reverses this on
            // the TabcompleteOrder line.
            editBoxTabcompleteTab.TabcompleteOrder.SelectedIndex = Options.General.UseRecentNicks ? 1 : 0;
        }

        /// <summary>
        /// StringBuilder.Append(bool) writes "True" or "False", so a line reads like
        /// "DisableEval=False". Some keys differ from the control names, such as EditboxLines2,
        /// EditboxSaveHistory, SpellCheckColor and EditboxMinimumLines.
        /// </summary>
        internal override string Save()
        {
            var sb = new StringBuilder();
            sb.Append("[Editbox]");
            sb.Append(Environment.NewLine);
            sb.Append("DisableEval="); sb.Append(editBoxTab.DisableEval.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("GlobalHistory="); sb.Append(editBoxHistoryTab.GlobalHistory.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CycleHistory="); sb.Append(editBoxTab.CycleHistory.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("EditboxHistory="); sb.Append(editBoxHistoryTab.EditboxHistory.Value);
            sb.Append(Environment.NewLine);
            sb.Append("EditboxSaveHistory="); sb.Append(editBoxHistoryTab.SaveRestoreHistory.Checked);
            sb.Append(Environment.NewLine);
            // The EditboxLines index is stored under the key EditboxLines2.
            sb.Append("EditboxLines2="); sb.Append(editBoxTab.EditboxLines.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("TabcompletePrefix="); sb.Append(editBoxTabcompleteTab.TabcompletePrefix.Text);
            sb.Append(Environment.NewLine);
            sb.Append("FirstWordPrefix="); sb.Append(editBoxTabcompleteTab.FirstWordPrefix.Text);
            sb.Append(Environment.NewLine);
            sb.Append("TabcompleteSuffix="); sb.Append(editBoxTabcompleteTab.TabcompleteSuffix.Text);
            sb.Append(Environment.NewLine);
            sb.Append("FirstWordSuffix="); sb.Append(editBoxTabcompleteTab.FirstWordSuffix.Text);
            sb.Append(Environment.NewLine);
            // Writes True only for index 1. Any other index, including -1 for no selection, writes
            // False.
            sb.Append("TabcompleteOrder="); sb.Append(editBoxTabcompleteTab.TabcompleteOrder.SelectedIndex == 1);
            sb.Append(Environment.NewLine);
            sb.Append("TabIncludeJoins="); sb.Append(editBoxTabcompleteTab.TabIncludesJoins.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("UseTabcomplete="); sb.Append(editBoxTabcompleteTab.UseTabcomplete.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("TabcompleteVariables="); sb.Append(editBoxTabcompleteTab.TabcompleteVariables.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CycleEmptyTabcomplete="); sb.Append(editBoxTabcompleteTab.CycleEmptyTabcomplete.Checked);
            sb.Append(Environment.NewLine);
            // Writes the value captured in the field at construction, not a control's state.
            sb.Append("ZoomEditbox="); sb.Append(zoomEditbox);
            sb.Append(Environment.NewLine);
            sb.Append("EditboxDoEvents="); sb.Append(editboxDoEvents);
            sb.Append(Environment.NewLine);
            sb.Append("EditboxAutoCompleteTags="); sb.Append(editBoxTab.AutoCompleteTags.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("SpellCheckColor="); sb.Append(editBoxTab.ColoredComboBox.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("ConfirmPaste="); sb.Append(editBoxTab.ConfirmPaste.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("ConfirmPasteLines="); sb.Append(editBoxTab.ConfirmPasteLines.Value);
            sb.Append(Environment.NewLine);
            sb.Append("EditboxMinimumLines="); sb.Append(editBoxTab.MinimumLines.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("EditboxShowPasteSubmit="); sb.Append(editBoxTab.ShowPasteSubmitMenu.Checked);
            sb.Append(Environment.NewLine);
            // The second newline ends the section with a blank line, as each panel's Save does.
            sb.Append(Environment.NewLine);
            return sb.ToString();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The components container is disposed only during an explicit dispose, not from a
            // finalizer, and only when it has been assigned.
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            // Control.Dispose also disposes the child controls, including tabControl1.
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
            tabControl1.Size = new System.Drawing.Size(413, 219);
            tabControl1.TabIndex = 0;
            // 
            // EditBox
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(tabControl1);
            Margin = new Padding(0);
            Name = "EditBox";
            Size = new System.Drawing.Size(413, 219);
            ResumeLayout(false);

        }
        #endregion
    }
}
