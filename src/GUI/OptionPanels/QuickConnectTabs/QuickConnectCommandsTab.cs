/*
 * Builds the page holding a multi-line text box for the commands quick connect runs, under a label
 * spanning both columns. Callers read and set it through QuickAutoCommands.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.QuickConnectTabs
{
    /// <summary>
    /// Page of the commands quick connect runs, one per line.
    /// </summary>
    internal class QuickConnectCommandsTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private TextBoxFix quickAutoCommands;
        private Label quickAutoCommandsLabel;

        internal QuickConnectCommandsTab()
        {
            AutoScroll = true;
            InitializeComponent();

            quickAutoCommandsLabel.Text = string.Format("{0}:", Language.Runthesecommandsonconnect);
        }

        internal TextBoxFix QuickAutoCommands => quickAutoCommands;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Word wrap is off and both scroll bars are shown, so a long command stays on one line and
        /// scrolls sideways instead of looking like two commands.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            quickAutoCommands = new TextBoxFix();
            quickAutoCommandsLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(quickAutoCommandsLabel, 0, 0);
            tableLayoutPanel1.SetColumnSpan(quickAutoCommandsLabel, 2);
            tableLayoutPanel1.Controls.Add(quickAutoCommands, 0, 1);
            tableLayoutPanel1.SetColumnSpan(quickAutoCommands, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.TabIndex = 0;

            quickAutoCommandsLabel.Anchor = AnchorStyles.Left;
            quickAutoCommandsLabel.AutoSize = true;
            quickAutoCommandsLabel.Name = "quickAutoCommandsLabel";
            quickAutoCommandsLabel.TabIndex = 0;

            quickAutoCommands.Multiline = true;
            quickAutoCommands.ScrollBars = ScrollBars.Both;
            quickAutoCommands.WordWrap = false;
            quickAutoCommands.Size = new Size(360, 100);
            quickAutoCommands.Name = "quickAutoCommands";
            quickAutoCommands.TabIndex = 1;

            Controls.Add(tableLayoutPanel1);
            Name = "QuickConnectCommandsTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
