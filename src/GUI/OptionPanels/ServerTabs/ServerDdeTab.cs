/*
 * Builds a scrolling page of four DDE controls and their labels in a two-column table. The
 * controls themselves are handed out through read-only properties, and the page keeps no values of
 * its own, so the caller reads and writes the controls directly.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.ServerTabs
{
    /// <summary>
    /// Page of the DDE server options.
    /// </summary>
    internal class ServerDdeTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox ddeServer;
        private TextBoxFix ddeName;
        private Label ddeNameLabel;
        private CustomCheckBox ddeCheckName;
        private CustomNumeric ddeDelay;
        private Label ddeDelayLabel;

        internal ServerDdeTab()
        {
            AutoScroll = true;
            // Must run before the text assignments below, because until it runs those fields are
            // still null.
            InitializeComponent();

            ddeServer.Text = Language.EnableDdeServer;
            ddeNameLabel.Text = string.Format("{0}:", Language.ServiceName);
            ddeCheckName.Text = Language.CheckIfServiceName;
            ddeDelayLabel.Text = string.Format("{0}:", Language.DdeDelay);
        }

        internal CustomCheckBox DdeServer => ddeServer;
        internal TextBoxFix DdeName => ddeName;
        internal CustomCheckBox DdeCheckName => ddeCheckName;
        internal CustomNumeric DdeDelay => ddeDelay;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended while the four rows are filled and resumed once at the end. The
        /// delay numeric accepts 0 to int.MaxValue.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            ddeServer = new CustomCheckBox();
            ddeName = new TextBoxFix();
            ddeNameLabel = new Label();
            ddeCheckName = new CustomCheckBox();
            ddeDelay = new CustomNumeric();
            ddeDelayLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(ddeServer, 0, 0);
            tableLayoutPanel1.SetColumnSpan(ddeServer, 2);
            tableLayoutPanel1.Controls.Add(ddeNameLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(ddeName, 1, 1);
            tableLayoutPanel1.Controls.Add(ddeCheckName, 0, 2);
            tableLayoutPanel1.SetColumnSpan(ddeCheckName, 2);
            tableLayoutPanel1.Controls.Add(ddeDelayLabel, 0, 3);
            tableLayoutPanel1.Controls.Add(ddeDelay, 1, 3);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 4;
            tableLayoutPanel1.TabIndex = 0;

            ddeServer.AutoSize = true;
            ddeServer.Name = "ddeServer";
            ddeServer.TabIndex = 0;
            ddeServer.UseVisualStyleBackColor = true;

            ddeNameLabel.Anchor = AnchorStyles.Left;
            ddeNameLabel.AutoSize = true;
            ddeNameLabel.Name = "ddeNameLabel";
            ddeNameLabel.TabIndex = 1;

            ddeName.Size = new Size(260, 20);
            ddeName.Name = "ddeName";
            ddeName.TabIndex = 2;

            ddeCheckName.AutoSize = true;
            ddeCheckName.Name = "ddeCheckName";
            ddeCheckName.TabIndex = 3;
            ddeCheckName.UseVisualStyleBackColor = true;

            ddeDelayLabel.Anchor = AnchorStyles.Left;
            ddeDelayLabel.AutoSize = true;
            ddeDelayLabel.Name = "ddeDelayLabel";
            ddeDelayLabel.TabIndex = 4;

            ddeDelay.Maximum = 2147483647;
            ddeDelay.Minimum = 0;
            ddeDelay.Size = new Size(90, 20);
            ddeDelay.Name = "ddeDelay";
            ddeDelay.TabIndex = 5;

            Controls.Add(tableLayoutPanel1);
            Name = "ServerDdeTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
