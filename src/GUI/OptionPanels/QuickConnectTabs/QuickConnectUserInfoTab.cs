/*
 * Builds the quick connect identity page with four labelled text boxes for nick, alternative nick,
 * username and full name, in rows 0 to 3 of a two-column table. Captions are set after
 * InitializeComponent, and callers read and write the boxes through the exposed properties.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.QuickConnectTabs
{
    /// <summary>
    /// Page of the nick and names quick connect uses.
    /// </summary>
    internal class QuickConnectUserInfoTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private TextBoxFix nick;
        private Label nickLabel;
        private TextBoxFix nick2;
        private Label nick2Label;
        private TextBoxFix usernick;
        private Label usernickLabel;
        private TextBoxFix realname;
        private Label realnameLabel;

        internal QuickConnectUserInfoTab()
        {
            AutoScroll = true;
            InitializeComponent();

            nickLabel.Text = string.Format("{0}:", Language.Nick);
            nick2Label.Text = string.Format("{0}:", Language.Alternative);
            usernickLabel.Text = string.Format("{0}:", Language.Username);
            realnameLabel.Text = string.Format("{0}:", Language.Fullname);
        }

        internal TextBoxFix Nick => nick;
        internal TextBoxFix Nick2 => nick2;
        internal TextBoxFix Usernick => usernick;
        internal TextBoxFix Realname => realname;

        /// <summary>
        /// The components container is only disposed when disposing is true. The base call runs in
        /// both cases, so the table and its boxes are released with the page.
        /// </summary>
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
            nick = new TextBoxFix();
            nickLabel = new Label();
            nick2 = new TextBoxFix();
            nick2Label = new Label();
            usernick = new TextBoxFix();
            usernickLabel = new Label();
            realname = new TextBoxFix();
            realnameLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(nickLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(nick, 1, 0);
            tableLayoutPanel1.Controls.Add(nick2Label, 0, 1);
            tableLayoutPanel1.Controls.Add(nick2, 1, 1);
            tableLayoutPanel1.Controls.Add(usernickLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(usernick, 1, 2);
            tableLayoutPanel1.Controls.Add(realnameLabel, 0, 3);
            tableLayoutPanel1.Controls.Add(realname, 1, 3);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 4;
            tableLayoutPanel1.TabIndex = 0;

            nickLabel.Anchor = AnchorStyles.Left;
            nickLabel.AutoSize = true;
            nickLabel.Name = "nickLabel";
            nickLabel.TabIndex = 0;

            nick.Size = new Size(260, 20);
            nick.Name = "nick";
            nick.TabIndex = 1;

            nick2Label.Anchor = AnchorStyles.Left;
            nick2Label.AutoSize = true;
            nick2Label.Name = "nick2Label";
            nick2Label.TabIndex = 2;

            nick2.Size = new Size(260, 20);
            nick2.Name = "nick2";
            nick2.TabIndex = 3;

            usernickLabel.Anchor = AnchorStyles.Left;
            usernickLabel.AutoSize = true;
            usernickLabel.Name = "usernickLabel";
            usernickLabel.TabIndex = 4;

            usernick.Size = new Size(260, 20);
            usernick.Name = "usernick";
            usernick.TabIndex = 5;

            realnameLabel.Anchor = AnchorStyles.Left;
            realnameLabel.AutoSize = true;
            realnameLabel.Name = "realnameLabel";
            realnameLabel.TabIndex = 6;

            realname.Size = new Size(260, 20);
            realname.Name = "realname";
            realname.TabIndex = 7;

            Controls.Add(tableLayoutPanel1);
            Name = "QuickConnectUserInfoTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
