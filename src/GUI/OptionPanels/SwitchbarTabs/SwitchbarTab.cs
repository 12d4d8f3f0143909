/*
 * Builds the switchbar options page as a two-column table with three numeric boxes, a note and
 * four check boxes. Each input control is handed to the owner through a read-only property, so
 * loading and saving values happens elsewhere. The constructor runs InitializeComponent first,
 * because every control is created there, and only then sets the localized label texts and the
 * pixel suffixes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.SwitchbarTabs
{
    /// <summary>
    /// Page of the switchbar button size, lines and contents.
    /// </summary>
    internal class SwitchbarTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomNumeric switchbarSize;
        private Label switchbarSizeLabel;
        private Label sizeNote;
        private CustomNumeric switchbarMinSize;
        private Label switchbarMinSizeLabel;
        private CustomNumeric lines;
        private Label linesLabel;
        private CustomCheckBox showNick;
        private CustomCheckBox showNetwork;
        private CustomCheckBox showIcons;
        private CustomCheckBox showTooltips;

        internal SwitchbarTab()
        {
            AutoScroll = true;
            // Must stay before the text assignments below, which would otherwise touch fields that
            // are still null.
            InitializeComponent();

            switchbarSizeLabel.Text = string.Format("{0}:", Language.Size);
            switchbarSize.Suffix = " " + Language.Pixels;
            switchbarMinSizeLabel.Text = string.Format("{0}:", Language.MinimumSize);
            switchbarMinSize.Suffix = " " + Language.Pixels;
            linesLabel.Text = string.Format("{0}:", Language.Lines);
            showNick.Text = Language.ShowNickName;
            showNetwork.Text = Language.ShowNetworkName;
            showIcons.Text = Language.ShowIcons;
            showTooltips.Text = Language.ShowTooltips;

            // The note has a row of its own, spanning both columns, between the size box and the
            // minimum size box.
            sizeNote.Text = Language._0WillFillTheSwitchbar;
        }

        internal CustomNumeric SwitchbarSize => switchbarSize;
        internal CustomNumeric SwitchbarMinSize => switchbarMinSize;
        internal CustomNumeric Lines => lines;
        internal CustomCheckBox ShowNick => showNick;
        internal CustomCheckBox ShowNetwork => showNetwork;
        internal CustomCheckBox ShowIcons => showIcons;
        internal CustomCheckBox ShowTooltips => showTooltips;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both size boxes accept 0 to int.MaxValue and the lines box accepts 0 to 100; tab order
        /// follows the rows from top to bottom.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            switchbarSize = new CustomNumeric();
            switchbarSizeLabel = new Label();
            sizeNote = new Label();
            switchbarMinSize = new CustomNumeric();
            switchbarMinSizeLabel = new Label();
            lines = new CustomNumeric();
            linesLabel = new Label();
            showNick = new CustomCheckBox();
            showNetwork = new CustomCheckBox();
            showIcons = new CustomCheckBox();
            showTooltips = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(switchbarSizeLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(switchbarSize, 1, 0);
            tableLayoutPanel1.Controls.Add(sizeNote, 0, 1);
            tableLayoutPanel1.SetColumnSpan(sizeNote, 2);
            tableLayoutPanel1.Controls.Add(switchbarMinSizeLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(switchbarMinSize, 1, 2);
            tableLayoutPanel1.Controls.Add(linesLabel, 0, 3);
            tableLayoutPanel1.Controls.Add(lines, 1, 3);
            tableLayoutPanel1.Controls.Add(showNick, 0, 4);
            tableLayoutPanel1.SetColumnSpan(showNick, 2);
            tableLayoutPanel1.Controls.Add(showNetwork, 0, 5);
            tableLayoutPanel1.SetColumnSpan(showNetwork, 2);
            tableLayoutPanel1.Controls.Add(showIcons, 0, 6);
            tableLayoutPanel1.SetColumnSpan(showIcons, 2);
            tableLayoutPanel1.Controls.Add(showTooltips, 0, 7);
            tableLayoutPanel1.SetColumnSpan(showTooltips, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 8;
            tableLayoutPanel1.TabIndex = 0;

            switchbarSizeLabel.Anchor = AnchorStyles.Left;
            switchbarSizeLabel.AutoSize = true;
            switchbarSizeLabel.Name = "switchbarSizeLabel";
            switchbarSizeLabel.TabIndex = 0;

            switchbarSize.Maximum = 2147483647;
            switchbarSize.Minimum = 0;
            switchbarSize.Size = new Size(90, 20);
            switchbarSize.Name = "switchbarSize";
            switchbarSize.TabIndex = 1;

            sizeNote.AutoSize = true;
            sizeNote.Name = "sizeNote";
            sizeNote.TabIndex = 2;

            switchbarMinSizeLabel.Anchor = AnchorStyles.Left;
            switchbarMinSizeLabel.AutoSize = true;
            switchbarMinSizeLabel.Name = "switchbarMinSizeLabel";
            switchbarMinSizeLabel.TabIndex = 3;

            switchbarMinSize.Maximum = 2147483647;
            switchbarMinSize.Minimum = 0;
            switchbarMinSize.Size = new Size(90, 20);
            switchbarMinSize.Name = "switchbarMinSize";
            switchbarMinSize.TabIndex = 4;

            linesLabel.Anchor = AnchorStyles.Left;
            linesLabel.AutoSize = true;
            linesLabel.Name = "linesLabel";
            linesLabel.TabIndex = 5;

            lines.Maximum = 100;
            lines.Minimum = 0;
            lines.Size = new Size(90, 20);
            lines.Name = "lines";
            lines.TabIndex = 6;

            showNick.AutoSize = true;
            showNick.Name = "showNick";
            showNick.TabIndex = 7;
            showNick.UseVisualStyleBackColor = true;

            showNetwork.AutoSize = true;
            showNetwork.Name = "showNetwork";
            showNetwork.TabIndex = 8;
            showNetwork.UseVisualStyleBackColor = true;

            showIcons.AutoSize = true;
            showIcons.Name = "showIcons";
            showIcons.TabIndex = 9;
            showIcons.UseVisualStyleBackColor = true;

            showTooltips.AutoSize = true;
            showTooltips.Name = "showTooltips";
            showTooltips.TabIndex = 10;
            showTooltips.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "SwitchbarTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
