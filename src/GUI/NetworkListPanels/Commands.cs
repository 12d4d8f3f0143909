/*
 * Tab page that holds an auto-run check box and a multi-line command box, exposed through
 * read-only properties so the owning code loads and saves them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.NetworkListPanels
{
    /// <summary>
    /// Page of the commands run when one network connects, one per line.
    /// </summary>
    internal class Commands : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox autorunCommands;
        private TextBoxFix autoCommands;

        internal Commands()
        {
            AutoScroll = true;
            InitializeComponent();

            autorunCommands.Text = Language.Runthesecommandsonconnect;
        }

        internal CustomCheckBox AutorunCommands => autorunCommands;
        internal TextBoxFix AutoCommands => autoCommands;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The command box does not wrap and scrolls both ways, so each typed line stays one line
        /// however long it is.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            autorunCommands = new CustomCheckBox();
            autoCommands = new TextBoxFix();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(autorunCommands, 0, 0);
            tableLayoutPanel1.SetColumnSpan(autorunCommands, 2);
            tableLayoutPanel1.Controls.Add(autoCommands, 0, 1);
            tableLayoutPanel1.SetColumnSpan(autoCommands, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.TabIndex = 0;

            autorunCommands.AutoSize = true;
            autorunCommands.Name = "autorunCommands";
            autorunCommands.TabIndex = 0;
            autorunCommands.UseVisualStyleBackColor = true;

            autoCommands.Multiline = true;
            autoCommands.ScrollBars = ScrollBars.Both;
            autoCommands.WordWrap = false;
            autoCommands.Size = new Size(400, 160);
            autoCommands.Name = "autoCommands";
            autoCommands.TabIndex = 1;

            Controls.Add(tableLayoutPanel1);
            Name = "Commands";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
