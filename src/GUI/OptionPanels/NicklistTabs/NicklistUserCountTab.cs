/*
 * Presents a checkbox for showing the user count and a single-line text box for its text, and
 * exposes both controls for loading and saving.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.NicklistTabs
{
    /// <summary>
    /// Page of the user count shown above the nicklist.
    /// </summary>
    internal class NicklistUserCountTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox showUserCount;
        private TextBoxFix userCountText;
        private Label userCountTextLabel;

        internal NicklistUserCountTab()
        {
            AutoScroll = true;
            // Creates the controls before their texts are set below.
            InitializeComponent();

            showUserCount.Text = Language.ShowUserCount;
            userCountTextLabel.Text = string.Format("{0}:", Language.UserCountText);
        }

        internal CustomCheckBox ShowUserCount => showUserCount;
        internal TextBoxFix UserCountText => userCountText;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The checkbox spans row 0; row 1 puts the label in column 0 beside the 260-pixel text
        /// box, and RowCount 2 covers both rows.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            showUserCount = new CustomCheckBox();
            userCountText = new TextBoxFix();
            userCountTextLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(showUserCount, 0, 0);
            tableLayoutPanel1.SetColumnSpan(showUserCount, 2);
            tableLayoutPanel1.Controls.Add(userCountTextLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(userCountText, 1, 1);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.TabIndex = 0;

            showUserCount.AutoSize = true;
            showUserCount.Name = "showUserCount";
            showUserCount.TabIndex = 0;
            showUserCount.UseVisualStyleBackColor = true;

            userCountTextLabel.Anchor = AnchorStyles.Left;
            userCountTextLabel.AutoSize = true;
            userCountTextLabel.Name = "userCountTextLabel";
            userCountTextLabel.TabIndex = 1;

            userCountText.Size = new Size(260, 20);
            userCountText.Name = "userCountText";
            userCountText.TabIndex = 2;

            Controls.Add(tableLayoutPanel1);
            Name = "NicklistUserCountTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
