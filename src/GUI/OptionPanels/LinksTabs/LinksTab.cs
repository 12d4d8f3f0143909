/*
 * Builds the link options tab: a choice of browser, browser and command line boxes, and six check
 * boxes, each handed out through a read-only property so the values are loaded and saved outside
 * this class. Apart from setting the label and item texts in the constructor it holds no logic, so
 * no control here enables or disables another.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.LinksTabs
{
    /// <summary>
    /// Page of the link options: the browser links open in, clicking, warnings and link styles.
    /// ConfLinksdefault index 0 is the default browser and 1 the browser named below.
    /// </summary>
    internal class LinksTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomComboBox confLinksdefault;
        private Label confLinksdefaultLabel;
        private TextBoxFix confLinksbrowser;
        private Label confLinksbrowserLabel;
        private TextBoxFix commandLine;
        private Label commandLineLabel;
        private CustomCheckBox confSingleClick;
        private CustomCheckBox confLinkWarning;
        private CustomCheckBox colorLinks;
        private CustomCheckBox confStyleLinks;
        private CustomCheckBox colorChannelLinks;
        private CustomCheckBox styleChannelLinks;

        internal LinksTab()
        {
            AutoScroll = true;
            // Must run first, because it creates the combo box and the labels that the lines below
            // fill in.
            InitializeComponent();

            confLinksdefaultLabel.Text = string.Format("{0}:", Language.OpenLinksIn);
            // Adding the two items in the other order would swap which index stands for which
            // choice.
            confLinksdefault.Items.Add(Language.DefaultBrowser);
            confLinksdefault.Items.Add(Language.Custom);
            confLinksbrowserLabel.Text = string.Format("{0}:", Language.Browser);
            commandLineLabel.Text = string.Format("{0}:", Language.CommandLine);
            confSingleClick.Text = Language.OpenLinksWithSingleClick;
            confLinkWarning.Text = Language.Showwarninglink;
            colorLinks.Text = Language.UseCustomLinkColor;
            confStyleLinks.Text = Language.UseCustomLinkFontStyle;
            colorChannelLinks.Text = Language.UseCustomChannelLinkColor;
            styleChannelLinks.Text = Language.UseCustomChannelLinkFontStyle;
        }

        internal CustomComboBox ConfLinksdefault => confLinksdefault;
        internal TextBoxFix ConfLinksbrowser => confLinksbrowser;
        internal TextBoxFix CommandLine => commandLine;
        internal CustomCheckBox ConfSingleClick => confSingleClick;
        internal CustomCheckBox ConfLinkWarning => confLinkWarning;
        internal CustomCheckBox ColorLinks => colorLinks;
        internal CustomCheckBox ConfStyleLinks => confStyleLinks;
        internal CustomCheckBox ColorChannelLinks => colorChannelLinks;
        internal CustomCheckBox StyleChannelLinks => styleChannelLinks;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The combo box is a DropDownList, so only its two items can be picked and no browser name
        /// can be typed into it. Rows 0 to 2 pair a label with its control, and rows 3 to 8 each
        /// hold one check box spanning both columns.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            confLinksdefault = new CustomComboBox();
            confLinksdefaultLabel = new Label();
            confLinksbrowser = new TextBoxFix();
            confLinksbrowserLabel = new Label();
            commandLine = new TextBoxFix();
            commandLineLabel = new Label();
            confSingleClick = new CustomCheckBox();
            confLinkWarning = new CustomCheckBox();
            colorLinks = new CustomCheckBox();
            confStyleLinks = new CustomCheckBox();
            colorChannelLinks = new CustomCheckBox();
            styleChannelLinks = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(confLinksdefaultLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(confLinksdefault, 1, 0);
            tableLayoutPanel1.Controls.Add(confLinksbrowserLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(confLinksbrowser, 1, 1);
            tableLayoutPanel1.Controls.Add(commandLineLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(commandLine, 1, 2);
            tableLayoutPanel1.Controls.Add(confSingleClick, 0, 3);
            tableLayoutPanel1.SetColumnSpan(confSingleClick, 2);
            tableLayoutPanel1.Controls.Add(confLinkWarning, 0, 4);
            tableLayoutPanel1.SetColumnSpan(confLinkWarning, 2);
            tableLayoutPanel1.Controls.Add(colorLinks, 0, 5);
            tableLayoutPanel1.SetColumnSpan(colorLinks, 2);
            tableLayoutPanel1.Controls.Add(confStyleLinks, 0, 6);
            tableLayoutPanel1.SetColumnSpan(confStyleLinks, 2);
            tableLayoutPanel1.Controls.Add(colorChannelLinks, 0, 7);
            tableLayoutPanel1.SetColumnSpan(colorChannelLinks, 2);
            tableLayoutPanel1.Controls.Add(styleChannelLinks, 0, 8);
            tableLayoutPanel1.SetColumnSpan(styleChannelLinks, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 9;
            tableLayoutPanel1.TabIndex = 0;

            confLinksdefaultLabel.Anchor = AnchorStyles.Left;
            confLinksdefaultLabel.AutoSize = true;
            confLinksdefaultLabel.Name = "confLinksdefaultLabel";
            confLinksdefaultLabel.TabIndex = 0;

            confLinksdefault.DropDownStyle = ComboBoxStyle.DropDownList;
            confLinksdefault.FormattingEnabled = true;
            confLinksdefault.Size = new Size(220, 21);
            confLinksdefault.Name = "confLinksdefault";
            confLinksdefault.TabIndex = 1;

            confLinksbrowserLabel.Anchor = AnchorStyles.Left;
            confLinksbrowserLabel.AutoSize = true;
            confLinksbrowserLabel.Name = "confLinksbrowserLabel";
            confLinksbrowserLabel.TabIndex = 2;

            confLinksbrowser.Size = new Size(260, 20);
            confLinksbrowser.Name = "confLinksbrowser";
            confLinksbrowser.TabIndex = 3;

            commandLineLabel.Anchor = AnchorStyles.Left;
            commandLineLabel.AutoSize = true;
            commandLineLabel.Name = "commandLineLabel";
            commandLineLabel.TabIndex = 4;

            commandLine.Size = new Size(260, 20);
            commandLine.Name = "commandLine";
            commandLine.TabIndex = 5;

            confSingleClick.AutoSize = true;
            confSingleClick.Name = "confSingleClick";
            confSingleClick.TabIndex = 6;
            confSingleClick.UseVisualStyleBackColor = true;

            confLinkWarning.AutoSize = true;
            confLinkWarning.Name = "confLinkWarning";
            confLinkWarning.TabIndex = 7;
            confLinkWarning.UseVisualStyleBackColor = true;

            colorLinks.AutoSize = true;
            colorLinks.Name = "colorLinks";
            colorLinks.TabIndex = 8;
            colorLinks.UseVisualStyleBackColor = true;

            confStyleLinks.AutoSize = true;
            confStyleLinks.Name = "confStyleLinks";
            confStyleLinks.TabIndex = 9;
            confStyleLinks.UseVisualStyleBackColor = true;

            colorChannelLinks.AutoSize = true;
            colorChannelLinks.Name = "colorChannelLinks";
            colorChannelLinks.TabIndex = 10;
            colorChannelLinks.UseVisualStyleBackColor = true;

            styleChannelLinks.AutoSize = true;
            styleChannelLinks.Name = "styleChannelLinks";
            styleChannelLinks.TabIndex = 11;
            styleChannelLinks.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "LinksTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
