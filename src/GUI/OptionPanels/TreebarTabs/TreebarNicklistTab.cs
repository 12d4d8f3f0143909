/*
 * Builds the treebar nicklist options page: four check boxes, each in its own row spanning both
 * table columns, labelled from Language once InitializeComponent has created them. The boxes are
 * handed to the owner through read-only properties, and nothing here ties them together; for
 * example, Usersfollow stays enabled when Showusers is cleared.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.TreebarTabs
{
    /// <summary>
    /// Page of the nicklist shown inside the treebar.
    /// </summary>
    internal class TreebarNicklistTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox showusers;
        private CustomCheckBox usersfollow;
        private CustomCheckBox treebarStrip;
        private CustomCheckBox treebarpre;

        internal TreebarNicklistTab()
        {
            AutoScroll = true;
            InitializeComponent();

            showusers.Text = Language.ShowNicklist;
            usersfollow.Text = Language.NicklistFollowsSelectedChannel;
            treebarStrip.Text = Language.StripStatusPrefix;
            treebarpre.Text = Language.YourPrefixFollowsStatusColor;
        }

        /// <summary>
        /// These return the controls themselves, so the owner reads and sets Checked on them
        /// directly.
        /// </summary>
        internal CustomCheckBox Showusers => showusers;
        internal CustomCheckBox Usersfollow => usersfollow;
        internal CustomCheckBox TreebarStrip => treebarStrip;
        internal CustomCheckBox Treebarpre => treebarpre;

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
            showusers = new CustomCheckBox();
            usersfollow = new CustomCheckBox();
            treebarStrip = new CustomCheckBox();
            treebarpre = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(showusers, 0, 0);
            tableLayoutPanel1.SetColumnSpan(showusers, 2);
            tableLayoutPanel1.Controls.Add(usersfollow, 0, 1);
            tableLayoutPanel1.SetColumnSpan(usersfollow, 2);
            tableLayoutPanel1.Controls.Add(treebarStrip, 0, 2);
            tableLayoutPanel1.SetColumnSpan(treebarStrip, 2);
            tableLayoutPanel1.Controls.Add(treebarpre, 0, 3);
            tableLayoutPanel1.SetColumnSpan(treebarpre, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 4;
            tableLayoutPanel1.TabIndex = 0;

            showusers.AutoSize = true;
            showusers.Name = "showusers";
            showusers.TabIndex = 0;
            showusers.UseVisualStyleBackColor = true;

            usersfollow.AutoSize = true;
            usersfollow.Name = "usersfollow";
            usersfollow.TabIndex = 1;
            usersfollow.UseVisualStyleBackColor = true;

            treebarStrip.AutoSize = true;
            treebarStrip.Name = "treebarStrip";
            treebarStrip.TabIndex = 2;
            treebarStrip.UseVisualStyleBackColor = true;

            treebarpre.AutoSize = true;
            treebarpre.Name = "treebarpre";
            treebarpre.TabIndex = 3;
            treebarpre.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "TreebarNicklistTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
