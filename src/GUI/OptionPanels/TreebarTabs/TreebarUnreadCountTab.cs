/*
 * Builds an options page with three check boxes, each on its own row of a two-column table and
 * spanning both columns. The constructor must call InitializeComponent before it sets the captions
 * from Language, because the check box fields are still null until that call creates them.
 * Read-only properties hand the boxes out so other code can read or set them. The page holds no
 * other state.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.TreebarTabs
{
    /// <summary>
    /// Page of the unread message count shown in the treebar.
    /// </summary>
    internal class TreebarUnreadCountTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox treebarShowUnread;
        private CustomCheckBox showMessages;
        private CustomCheckBox showUnreadScroll;

        internal TreebarUnreadCountTab()
        {
            AutoScroll = true;
            InitializeComponent();

            treebarShowUnread.Text = Language.ShowUnreadCount;
            showMessages.Text = Language.OnlyShowUnreadMessagesCount;
            showUnreadScroll.Text = Language.ShowUnreadMessagesScroll;
        }

        internal CustomCheckBox TreebarShowUnread => treebarShowUnread;
        internal CustomCheckBox ShowMessages => showMessages;
        internal CustomCheckBox ShowUnreadScroll => showUnreadScroll;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each box spans both columns, so the second column stays empty; RowCount 3 matches the
        /// rows 0 to 2 filled here.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            treebarShowUnread = new CustomCheckBox();
            showMessages = new CustomCheckBox();
            showUnreadScroll = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(treebarShowUnread, 0, 0);
            tableLayoutPanel1.SetColumnSpan(treebarShowUnread, 2);
            tableLayoutPanel1.Controls.Add(showMessages, 0, 1);
            tableLayoutPanel1.SetColumnSpan(showMessages, 2);
            tableLayoutPanel1.Controls.Add(showUnreadScroll, 0, 2);
            tableLayoutPanel1.SetColumnSpan(showUnreadScroll, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.TabIndex = 0;

            treebarShowUnread.AutoSize = true;
            treebarShowUnread.Name = "treebarShowUnread";
            treebarShowUnread.TabIndex = 0;
            treebarShowUnread.UseVisualStyleBackColor = true;

            showMessages.AutoSize = true;
            showMessages.Name = "showMessages";
            showMessages.TabIndex = 1;
            showMessages.UseVisualStyleBackColor = true;

            showUnreadScroll.AutoSize = true;
            showUnreadScroll.Name = "showUnreadScroll";
            showUnreadScroll.TabIndex = 2;
            showUnreadScroll.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "TreebarUnreadCountTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
