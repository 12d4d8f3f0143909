/*
 * Builds the main quick connect page: four check boxes, one per row, each spanning both table
 * columns. The constructor sets their captions after InitializeComponent creates them, and callers
 * read or set Checked through the exposed properties.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.QuickConnectTabs
{
    /// <summary>
    /// Main page of the quick connect options.
    /// </summary>
    internal class QuickConnectTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox useQuickConnect;
        private CustomCheckBox autoUpdate;
        private CustomCheckBox chanlistStart;
        private CustomCheckBox chanlistList;

        internal QuickConnectTab()
        {
            AutoScroll = true;
            InitializeComponent();

            useQuickConnect.Text = Language.EnableQuickConnect;
            autoUpdate.Text = Language.UpdateQuickConnectSettings;
            chanlistStart.Text = Language.ShowChannelListOnEmptyConnect;
            chanlistList.Text = Language.ShowChannelListOnList;
        }

        /// <summary>
        /// The properties return the check boxes themselves, so state a caller writes shows on the
        /// page at once, and the user's changes are seen when the caller reads it back.
        /// </summary>
        internal CustomCheckBox UseQuickConnect => useQuickConnect;
        internal CustomCheckBox AutoUpdate => autoUpdate;
        internal CustomCheckBox ChanlistStart => chanlistStart;
        internal CustomCheckBox ChanlistList => chanlistList;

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
            useQuickConnect = new CustomCheckBox();
            autoUpdate = new CustomCheckBox();
            chanlistStart = new CustomCheckBox();
            chanlistList = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(useQuickConnect, 0, 0);
            tableLayoutPanel1.SetColumnSpan(useQuickConnect, 2);
            tableLayoutPanel1.Controls.Add(autoUpdate, 0, 1);
            tableLayoutPanel1.SetColumnSpan(autoUpdate, 2);
            tableLayoutPanel1.Controls.Add(chanlistStart, 0, 2);
            tableLayoutPanel1.SetColumnSpan(chanlistStart, 2);
            tableLayoutPanel1.Controls.Add(chanlistList, 0, 3);
            tableLayoutPanel1.SetColumnSpan(chanlistList, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 4;
            tableLayoutPanel1.TabIndex = 0;

            useQuickConnect.AutoSize = true;
            useQuickConnect.Name = "useQuickConnect";
            useQuickConnect.TabIndex = 0;
            useQuickConnect.UseVisualStyleBackColor = true;

            autoUpdate.AutoSize = true;
            autoUpdate.Name = "autoUpdate";
            autoUpdate.TabIndex = 1;
            autoUpdate.UseVisualStyleBackColor = true;

            chanlistStart.AutoSize = true;
            chanlistStart.Name = "chanlistStart";
            chanlistStart.TabIndex = 2;
            chanlistStart.UseVisualStyleBackColor = true;

            chanlistList.AutoSize = true;
            chanlistList.Name = "chanlistList";
            chanlistList.TabIndex = 3;
            chanlistList.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "QuickConnectTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
