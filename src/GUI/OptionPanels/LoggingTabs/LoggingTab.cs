/*
 * Builds the main logging options page: ten checkboxes stacked one per row, then a row choosing
 * the editor logs open in and a row with a text box for that editor. InitializeComponent creates
 * and places every control, and the constructor fills in the localized texts and the two editor
 * choices afterwards, because the fields are null before that. The page exposes the controls, not
 * their values, through read-only properties.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.LoggingTabs
{
    /// <summary>
    /// Main page of the logging options: what is logged, and the editor logs open in.
    /// UseCustomEditor index 0 is the default editor and 1 the editor named below.
    /// </summary>
    internal class LoggingTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox logChannels;
        private CustomCheckBox logPrivChat;
        private CustomCheckBox logServers;
        private CustomCheckBox lockFiles;
        private CustomCheckBox logStripMirc;
        private CustomCheckBox logUseLineColors;
        private CustomCheckBox logSessions;
        private CustomCheckBox logHiddenEvents;
        private CustomCheckBox logNickcolumn;
        private CustomCheckBox logLinkCharacter;
        /// <summary>
        /// The DropDownList style set in InitializeComponent limits this box to its listed entries,
        /// so it cannot hold typed text.
        /// </summary>
        private CustomComboBox useCustomEditor;
        private Label useCustomEditorLabel;
        private TextBoxFix customEditor;
        private Label customEditorLabel;

        /// <summary>
        /// The owning page passes itself in, as it does for the tabs that need it; this tab keeps
        /// nothing of it.
        /// </summary>
        internal LoggingTab(Logging logging)
        {
            AutoScroll = true;
            InitializeComponent();

            logChannels.Text = Language.LogChannels;
            logPrivChat.Text = Language.LogPrivatechat;
            logServers.Text = Language.LogServers;
            lockFiles.Text = Language.LockFiles;
            logStripMirc.Text = Language.StripMIRCTagsColorsBoldItalicUnderline;
            logUseLineColors.Text = Language.UseLineColors;
            logSessions.Text = Language.LogSessionStartClose;
            logHiddenEvents.Text = Language.LogHiddenEvents;
            logNickcolumn.Text = Language.LogNickcolumnCharacter;
            logLinkCharacter.Text = Language.LogLinkCharacter;
            useCustomEditorLabel.Text = string.Format("{0}:", Language.EditLogsIn);
            // The combo is empty until these two adds run, so a caller setting SelectedIndex to 0
            // or 1 must do so after construction, or the index is out of range.
            useCustomEditor.Items.Add(Language.DefaultEditor);
            useCustomEditor.Items.Add(Language.Custom);
            customEditorLabel.Text = string.Format("{0}:", Language.Editor);
        }

        internal CustomCheckBox LogChannels => logChannels;
        internal CustomCheckBox LogPrivChat => logPrivChat;
        internal CustomCheckBox LogServers => logServers;
        internal CustomCheckBox LockFiles => lockFiles;
        internal CustomCheckBox LogStripMirc => logStripMirc;
        internal CustomCheckBox LogUseLineColors => logUseLineColors;
        internal CustomCheckBox LogSessions => logSessions;
        internal CustomCheckBox LogHiddenEvents => logHiddenEvents;
        internal CustomCheckBox LogNickcolumn => logNickcolumn;
        internal CustomCheckBox LogLinkCharacter => logLinkCharacter;
        internal CustomComboBox UseCustomEditor => useCustomEditor;
        internal TextBoxFix CustomEditor => customEditor;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Rows 0 to 9 hold the checkboxes, each spanning both columns, and rows 10 and 11 put a
        /// label in column 0 and its control in column 1. TabIndex values run from 0 to 13 in row
        /// order, so tabbing follows the page from top to bottom.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            logChannels = new CustomCheckBox();
            logPrivChat = new CustomCheckBox();
            logServers = new CustomCheckBox();
            lockFiles = new CustomCheckBox();
            logStripMirc = new CustomCheckBox();
            logUseLineColors = new CustomCheckBox();
            logSessions = new CustomCheckBox();
            logHiddenEvents = new CustomCheckBox();
            logNickcolumn = new CustomCheckBox();
            logLinkCharacter = new CustomCheckBox();
            useCustomEditor = new CustomComboBox();
            useCustomEditorLabel = new Label();
            customEditor = new TextBoxFix();
            customEditorLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(logChannels, 0, 0);
            tableLayoutPanel1.SetColumnSpan(logChannels, 2);
            tableLayoutPanel1.Controls.Add(logPrivChat, 0, 1);
            tableLayoutPanel1.SetColumnSpan(logPrivChat, 2);
            tableLayoutPanel1.Controls.Add(logServers, 0, 2);
            tableLayoutPanel1.SetColumnSpan(logServers, 2);
            tableLayoutPanel1.Controls.Add(lockFiles, 0, 3);
            tableLayoutPanel1.SetColumnSpan(lockFiles, 2);
            tableLayoutPanel1.Controls.Add(logStripMirc, 0, 4);
            tableLayoutPanel1.SetColumnSpan(logStripMirc, 2);
            tableLayoutPanel1.Controls.Add(logUseLineColors, 0, 5);
            tableLayoutPanel1.SetColumnSpan(logUseLineColors, 2);
            tableLayoutPanel1.Controls.Add(logSessions, 0, 6);
            tableLayoutPanel1.SetColumnSpan(logSessions, 2);
            tableLayoutPanel1.Controls.Add(logHiddenEvents, 0, 7);
            tableLayoutPanel1.SetColumnSpan(logHiddenEvents, 2);
            tableLayoutPanel1.Controls.Add(logNickcolumn, 0, 8);
            tableLayoutPanel1.SetColumnSpan(logNickcolumn, 2);
            tableLayoutPanel1.Controls.Add(logLinkCharacter, 0, 9);
            tableLayoutPanel1.SetColumnSpan(logLinkCharacter, 2);
            tableLayoutPanel1.Controls.Add(useCustomEditorLabel, 0, 10);
            tableLayoutPanel1.Controls.Add(useCustomEditor, 1, 10);
            tableLayoutPanel1.Controls.Add(customEditorLabel, 0, 11);
            tableLayoutPanel1.Controls.Add(customEditor, 1, 11);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 12;
            tableLayoutPanel1.TabIndex = 0;

            logChannels.AutoSize = true;
            logChannels.Name = "logChannels";
            logChannels.TabIndex = 0;
            logChannels.UseVisualStyleBackColor = true;

            logPrivChat.AutoSize = true;
            logPrivChat.Name = "logPrivChat";
            logPrivChat.TabIndex = 1;
            logPrivChat.UseVisualStyleBackColor = true;

            logServers.AutoSize = true;
            logServers.Name = "logServers";
            logServers.TabIndex = 2;
            logServers.UseVisualStyleBackColor = true;

            lockFiles.AutoSize = true;
            lockFiles.Name = "lockFiles";
            lockFiles.TabIndex = 3;
            lockFiles.UseVisualStyleBackColor = true;

            logStripMirc.AutoSize = true;
            logStripMirc.Name = "logStripMirc";
            logStripMirc.TabIndex = 4;
            logStripMirc.UseVisualStyleBackColor = true;

            logUseLineColors.AutoSize = true;
            logUseLineColors.Name = "logUseLineColors";
            logUseLineColors.TabIndex = 5;
            logUseLineColors.UseVisualStyleBackColor = true;

            logSessions.AutoSize = true;
            logSessions.Name = "logSessions";
            logSessions.TabIndex = 6;
            logSessions.UseVisualStyleBackColor = true;

            logHiddenEvents.AutoSize = true;
            logHiddenEvents.Name = "logHiddenEvents";
            logHiddenEvents.TabIndex = 7;
            logHiddenEvents.UseVisualStyleBackColor = true;

            logNickcolumn.AutoSize = true;
            logNickcolumn.Name = "logNickcolumn";
            logNickcolumn.TabIndex = 8;
            logNickcolumn.UseVisualStyleBackColor = true;

            logLinkCharacter.AutoSize = true;
            logLinkCharacter.Name = "logLinkCharacter";
            logLinkCharacter.TabIndex = 9;
            logLinkCharacter.UseVisualStyleBackColor = true;

            useCustomEditorLabel.Anchor = AnchorStyles.Left;
            useCustomEditorLabel.AutoSize = true;
            useCustomEditorLabel.Name = "useCustomEditorLabel";
            useCustomEditorLabel.TabIndex = 10;

            useCustomEditor.DropDownStyle = ComboBoxStyle.DropDownList;
            useCustomEditor.FormattingEnabled = true;
            useCustomEditor.Size = new Size(220, 21);
            useCustomEditor.Name = "useCustomEditor";
            useCustomEditor.TabIndex = 11;

            customEditorLabel.Anchor = AnchorStyles.Left;
            customEditorLabel.AutoSize = true;
            customEditorLabel.Name = "customEditorLabel";
            customEditorLabel.TabIndex = 12;

            customEditor.Size = new Size(260, 20);
            customEditor.Name = "customEditor";
            customEditor.TabIndex = 13;

            Controls.Add(tableLayoutPanel1);
            Name = "LoggingTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
