/*
 * Shows five check boxes, one per confirmation prompt, each spanning both columns in its own table
 * row. Their texts are set after InitializeComponent creates them. Each box is exposed as a
 * property so the owner can read and set its Checked state.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.GeneralTabs
{
    /// <summary>
    /// Page of the general options that ask before windows are closed or a server is disconnected.
    /// </summary>
    internal class GeneralConfirmTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox confirmClosingServers;
        private CustomCheckBox confirmClosingChannels;
        private CustomCheckBox confirmClosingQuery;
        private CustomCheckBox confirmDisconnect;
        private CustomCheckBox confirmClosingMainWindow;

        internal GeneralConfirmTab()
        {
            AutoScroll = true;
            // Must come before the text assignments below, since the boxes are created there.
            InitializeComponent();

            confirmClosingServers.Text = Language.ConfirmClosingServerWindows;
            confirmClosingChannels.Text = Language.ConfirmClosingChannelWindows;
            confirmClosingQuery.Text = Language.ConfirmClosingPrivateWindows;
            confirmDisconnect.Text = Language.ConfirmDisconnectingWhenClickingConnectIcon;
            confirmClosingMainWindow.Text = Language.ConfirmClosingZensaLixWhileConnectedToServer;
        }

        /// <summary>
        /// These properties hand out the boxes themselves rather than their values, so any change a
        /// caller makes shows on the page.
        /// </summary>
        internal CustomCheckBox ConfirmClosingServers => confirmClosingServers;
        internal CustomCheckBox ConfirmClosingChannels => confirmClosingChannels;
        internal CustomCheckBox ConfirmClosingQuery => confirmClosingQuery;
        internal CustomCheckBox ConfirmDisconnect => confirmDisconnect;
        internal CustomCheckBox ConfirmClosingMainWindow => confirmClosingMainWindow;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Rows 0–4 match the TabIndex values 0–4, so keyboard focus moves down the list in order.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            confirmClosingServers = new CustomCheckBox();
            confirmClosingChannels = new CustomCheckBox();
            confirmClosingQuery = new CustomCheckBox();
            confirmDisconnect = new CustomCheckBox();
            confirmClosingMainWindow = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(confirmClosingServers, 0, 0);
            tableLayoutPanel1.SetColumnSpan(confirmClosingServers, 2);
            tableLayoutPanel1.Controls.Add(confirmClosingChannels, 0, 1);
            tableLayoutPanel1.SetColumnSpan(confirmClosingChannels, 2);
            tableLayoutPanel1.Controls.Add(confirmClosingQuery, 0, 2);
            tableLayoutPanel1.SetColumnSpan(confirmClosingQuery, 2);
            tableLayoutPanel1.Controls.Add(confirmDisconnect, 0, 3);
            tableLayoutPanel1.SetColumnSpan(confirmDisconnect, 2);
            tableLayoutPanel1.Controls.Add(confirmClosingMainWindow, 0, 4);
            tableLayoutPanel1.SetColumnSpan(confirmClosingMainWindow, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 5;
            tableLayoutPanel1.TabIndex = 0;

            confirmClosingServers.AutoSize = true;
            confirmClosingServers.Name = "confirmClosingServers";
            confirmClosingServers.TabIndex = 0;
            confirmClosingServers.UseVisualStyleBackColor = true;

            confirmClosingChannels.AutoSize = true;
            confirmClosingChannels.Name = "confirmClosingChannels";
            confirmClosingChannels.TabIndex = 1;
            confirmClosingChannels.UseVisualStyleBackColor = true;

            confirmClosingQuery.AutoSize = true;
            confirmClosingQuery.Name = "confirmClosingQuery";
            confirmClosingQuery.TabIndex = 2;
            confirmClosingQuery.UseVisualStyleBackColor = true;

            confirmDisconnect.AutoSize = true;
            confirmDisconnect.Name = "confirmDisconnect";
            confirmDisconnect.TabIndex = 3;
            confirmDisconnect.UseVisualStyleBackColor = true;

            confirmClosingMainWindow.AutoSize = true;
            confirmClosingMainWindow.Name = "confirmClosingMainWindow";
            confirmClosingMainWindow.TabIndex = 4;
            confirmClosingMainWindow.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "GeneralConfirmTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
