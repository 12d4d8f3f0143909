/*
 * Shows four check boxes for channel behaviour on kick, part and reconnect, each in its own
 * full-width row. The boxes are exposed as read-only properties so the owner can load and save
 * their Checked state.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.GeneralTabs
{
    /// <summary>
    /// Page of the general options for what happens to channel windows on kick, part and reconnect.
    /// </summary>
    internal class GeneralChannelTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox rejoinOnKick;
        private CustomCheckBox keepOpen;
        private CustomCheckBox keepOpenPart;
        private CustomCheckBox rejoinReconnect;

        internal GeneralChannelTab()
        {
            AutoScroll = true;
            InitializeComponent();

            // Texts are set here rather than before InitializeComponent, because the boxes only
            // exist once it has run.
            rejoinOnKick.Text = Language.RejoinChannelsOnKick;
            keepOpen.Text = Language.KeepChannelsOpenOnKick;
            keepOpenPart.Text = Language.KeepChannelsOpenOnPart;
            rejoinReconnect.Text = Language.RejoinChannelsOnReconnect;
        }

        /// <summary>
        /// Returns the control itself, so a caller reads and writes Checked on it directly.
        /// </summary>
        internal CustomCheckBox RejoinOnKick => rejoinOnKick;
        internal CustomCheckBox KeepOpen => keepOpen;
        internal CustomCheckBox KeepOpenPart => keepOpenPart;
        internal CustomCheckBox RejoinReconnect => rejoinReconnect;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            rejoinOnKick = new CustomCheckBox();
            keepOpen = new CustomCheckBox();
            keepOpenPart = new CustomCheckBox();
            rejoinReconnect = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(rejoinOnKick, 0, 0);
            tableLayoutPanel1.SetColumnSpan(rejoinOnKick, 2);
            tableLayoutPanel1.Controls.Add(keepOpen, 0, 1);
            tableLayoutPanel1.SetColumnSpan(keepOpen, 2);
            tableLayoutPanel1.Controls.Add(keepOpenPart, 0, 2);
            tableLayoutPanel1.SetColumnSpan(keepOpenPart, 2);
            tableLayoutPanel1.Controls.Add(rejoinReconnect, 0, 3);
            tableLayoutPanel1.SetColumnSpan(rejoinReconnect, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 4;
            tableLayoutPanel1.TabIndex = 0;

            rejoinOnKick.AutoSize = true;
            rejoinOnKick.Name = "rejoinOnKick";
            rejoinOnKick.TabIndex = 0;
            rejoinOnKick.UseVisualStyleBackColor = true;

            keepOpen.AutoSize = true;
            keepOpen.Name = "keepOpen";
            keepOpen.TabIndex = 1;
            keepOpen.UseVisualStyleBackColor = true;

            keepOpenPart.AutoSize = true;
            keepOpenPart.Name = "keepOpenPart";
            keepOpenPart.TabIndex = 2;
            keepOpenPart.UseVisualStyleBackColor = true;

            rejoinReconnect.AutoSize = true;
            rejoinReconnect.Name = "rejoinReconnect";
            rejoinReconnect.TabIndex = 3;
            rejoinReconnect.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "GeneralChannelTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
