using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.GeneralTabs
{
    /// <summary>
    /// Page of the general options for irc:// links. OpenLinks index 0 asks, 1 uses the active
    /// server and 2 connects to a new one.
    /// </summary>
    internal class GeneralLinksTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox regIrcUrl;
        private CustomCheckBox checkIrcUrl;
        private CustomComboBox openLinks;
        private Label openLinksLabel;

        internal GeneralLinksTab()
        {
            AutoScroll = true;
            InitializeComponent();

            regIrcUrl.Text = Language.AssociateZensaLixWithIrcLinks;
            checkIrcUrl.Text = Language.Checkassociationonstartup;
            openLinksLabel.Text = string.Format("{0}:", Language.WhenOpeningIrcLLinks);
            // The order of these three Add calls fixes the OpenLinks indices 0, 1 and 2, so
            // reordering them changes what a stored index means.
            openLinks.Items.Add(Language.Ask);
            openLinks.Items.Add(Language.ActiveWindow);
            openLinks.Items.Add(Language.ConnectInNewWindow);
        }

        internal CustomCheckBox RegIrcUrl => regIrcUrl;
        internal CustomCheckBox CheckIrcUrl => checkIrcUrl;
        internal CustomComboBox OpenLinks => openLinks;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The combo box is a DropDownList, so only the three added items can be chosen.
        /// SelectedIndex stays -1 until a caller sets it.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            regIrcUrl = new CustomCheckBox();
            checkIrcUrl = new CustomCheckBox();
            openLinks = new CustomComboBox();
            openLinksLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(regIrcUrl, 0, 0);
            tableLayoutPanel1.SetColumnSpan(regIrcUrl, 2);
            tableLayoutPanel1.Controls.Add(checkIrcUrl, 0, 1);
            tableLayoutPanel1.SetColumnSpan(checkIrcUrl, 2);
            tableLayoutPanel1.Controls.Add(openLinksLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(openLinks, 1, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.TabIndex = 0;

            regIrcUrl.AutoSize = true;
            regIrcUrl.Name = "regIrcUrl";
            regIrcUrl.TabIndex = 0;
            regIrcUrl.UseVisualStyleBackColor = true;

            checkIrcUrl.AutoSize = true;
            checkIrcUrl.Name = "checkIrcUrl";
            checkIrcUrl.TabIndex = 1;
            checkIrcUrl.UseVisualStyleBackColor = true;

            openLinksLabel.Anchor = AnchorStyles.Left;
            openLinksLabel.AutoSize = true;
            openLinksLabel.Name = "openLinksLabel";
            openLinksLabel.TabIndex = 2;

            openLinks.DropDownStyle = ComboBoxStyle.DropDownList;
            openLinks.FormattingEnabled = true;
            openLinks.Size = new Size(220, 21);
            openLinks.Name = "openLinks";
            openLinks.TabIndex = 3;

            Controls.Add(tableLayoutPanel1);
            Name = "GeneralLinksTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
