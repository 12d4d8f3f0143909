/*
 * Lays out the nicklist settings as a two-column table. Each combo or number editor takes one row
 * with its label on the left, and each checkbox spans a full row. The constructor fills in texts
 * and combo items once the controls exist, and read-only properties expose every editor so other
 * code can read and set the values.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.NicklistTabs
{
    /// <summary>
    /// Main page of the nicklist options. Position index 0 is Right, 1 Left and 2 Off; Sort index
    /// 0 sorts by status and 1 by name; ShowScrollbar index 0 shows, 1 hides and 2 autohides.
    /// </summary>
    internal class NicklistTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomComboBox position;
        private Label positionLabel;
        private CustomNumeric nicklistSize;
        private Label nicklistSizeLabel;
        private CustomComboBox sort;
        private Label sortLabel;
        private CustomComboBox showScrollbar;
        private Label showScrollbarLabel;
        private CustomNumeric spacing;
        private Label spacingLabel;
        private CustomCheckBox buttons;
        private CustomCheckBox autohide;
        private CustomNumeric autoHideInterval;
        private Label autoHideIntervalLabel;
        private CustomCheckBox colorPrefix;
        private CustomCheckBox yourPrefix;
        private CustomCheckBox stripPrefix;
        private CustomCheckBox multiSelect;
        private CustomCheckBox lockNicklist;
        private CustomCheckBox nicklistPrioHeight;

        internal NicklistTab()
        {
            AutoScroll = true;
            // Runs first because the labels, combos and numerics below are null until it creates
            // them.
            InitializeComponent();

            // The format adds a colon after the Language text, so a text of Position appears as
            // Position:.
            positionLabel.Text = string.Format("{0}:", Language.Position);
            // Items are added in the order the summary's indices assume, and the same holds for
            // sort and showScrollbar below.
            position.Items.Add(Language.Right);
            position.Items.Add(Language.Left);
            position.Items.Add(Language.Off);
            nicklistSizeLabel.Text = string.Format("{0}:", Language.Size);
            // nicklistSize and spacing both get a space followed by the Pixels text as their
            // suffix.
            nicklistSize.Suffix = " " + Language.Pixels;
            sortLabel.Text = string.Format("{0}:", Language.SortBy);
            sort.Items.Add(Language.Status);
            sort.Items.Add(Language.Name);
            showScrollbarLabel.Text = string.Format("{0}:", Language.ShowScrollbar);
            showScrollbar.Items.Add(Language.Show);
            showScrollbar.Items.Add(Language.Hide);
            showScrollbar.Items.Add(Language.Autohide);
            spacingLabel.Text = string.Format("{0}:", Language.LineSpacing);
            spacing.Suffix = " " + Language.Pixels;
            buttons.Text = Language.ShowNicklistButtons;
            autohide.Text = Language.Autohide;
            autoHideIntervalLabel.Text = string.Format("{0}:", Language.DelayAutohideFor);
            colorPrefix.Text = Language.UseCustomPrefixColors;
            yourPrefix.Text = Language.YourPrefixFollowsStatusColor;
            stripPrefix.Text = Language.StripStatusPrefix;
            multiSelect.Text = Language.AllowSelectingMultipleNicks;
            lockNicklist.Text = Language.LockNicklist;
            nicklistPrioHeight.Text = Language.PrioritizeNicklist;
        }

        internal CustomComboBox Position => position;
        internal CustomNumeric NicklistSize => nicklistSize;
        internal CustomComboBox Sort => sort;
        internal CustomComboBox ShowScrollbar => showScrollbar;
        internal CustomNumeric Spacing => spacing;
        internal CustomCheckBox Buttons => buttons;
        internal CustomCheckBox Autohide => autohide;
        internal CustomNumeric AutoHideInterval => autoHideInterval;
        internal CustomCheckBox ColorPrefix => colorPrefix;
        internal CustomCheckBox YourPrefix => yourPrefix;
        internal CustomCheckBox StripPrefix => stripPrefix;
        internal CustomCheckBox MultiSelect => multiSelect;
        internal CustomCheckBox LockNicklist => lockNicklist;
        internal CustomCheckBox NicklistPrioHeight => nicklistPrioHeight;

        /// <summary>
        /// Disposes the component container only during an explicit dispose, then always defers to
        /// the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Rows 0 to 13 match RowCount 14, and TabIndex runs from 0 to 19 in row order, so tabbing
        /// follows the visual order. nicklistSize and autoHideInterval accept 0 up to int.MaxValue,
        /// while spacing accepts -100 to 100.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            position = new CustomComboBox();
            positionLabel = new Label();
            nicklistSize = new CustomNumeric();
            nicklistSizeLabel = new Label();
            sort = new CustomComboBox();
            sortLabel = new Label();
            showScrollbar = new CustomComboBox();
            showScrollbarLabel = new Label();
            spacing = new CustomNumeric();
            spacingLabel = new Label();
            buttons = new CustomCheckBox();
            autohide = new CustomCheckBox();
            autoHideInterval = new CustomNumeric();
            autoHideIntervalLabel = new Label();
            colorPrefix = new CustomCheckBox();
            yourPrefix = new CustomCheckBox();
            stripPrefix = new CustomCheckBox();
            multiSelect = new CustomCheckBox();
            lockNicklist = new CustomCheckBox();
            nicklistPrioHeight = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(positionLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(position, 1, 0);
            tableLayoutPanel1.Controls.Add(nicklistSizeLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(nicklistSize, 1, 1);
            tableLayoutPanel1.Controls.Add(sortLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(sort, 1, 2);
            tableLayoutPanel1.Controls.Add(showScrollbarLabel, 0, 3);
            tableLayoutPanel1.Controls.Add(showScrollbar, 1, 3);
            tableLayoutPanel1.Controls.Add(spacingLabel, 0, 4);
            tableLayoutPanel1.Controls.Add(spacing, 1, 4);
            tableLayoutPanel1.Controls.Add(buttons, 0, 5);
            tableLayoutPanel1.SetColumnSpan(buttons, 2);
            tableLayoutPanel1.Controls.Add(autohide, 0, 6);
            tableLayoutPanel1.SetColumnSpan(autohide, 2);
            tableLayoutPanel1.Controls.Add(autoHideIntervalLabel, 0, 7);
            tableLayoutPanel1.Controls.Add(autoHideInterval, 1, 7);
            tableLayoutPanel1.Controls.Add(colorPrefix, 0, 8);
            tableLayoutPanel1.SetColumnSpan(colorPrefix, 2);
            tableLayoutPanel1.Controls.Add(yourPrefix, 0, 9);
            tableLayoutPanel1.SetColumnSpan(yourPrefix, 2);
            tableLayoutPanel1.Controls.Add(stripPrefix, 0, 10);
            tableLayoutPanel1.SetColumnSpan(stripPrefix, 2);
            tableLayoutPanel1.Controls.Add(multiSelect, 0, 11);
            tableLayoutPanel1.SetColumnSpan(multiSelect, 2);
            tableLayoutPanel1.Controls.Add(lockNicklist, 0, 12);
            tableLayoutPanel1.SetColumnSpan(lockNicklist, 2);
            tableLayoutPanel1.Controls.Add(nicklistPrioHeight, 0, 13);
            tableLayoutPanel1.SetColumnSpan(nicklistPrioHeight, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 14;
            tableLayoutPanel1.TabIndex = 0;

            positionLabel.Anchor = AnchorStyles.Left;
            positionLabel.AutoSize = true;
            positionLabel.Name = "positionLabel";
            positionLabel.TabIndex = 0;

            position.DropDownStyle = ComboBoxStyle.DropDownList;
            position.FormattingEnabled = true;
            position.Size = new Size(220, 21);
            position.Name = "position";
            position.TabIndex = 1;

            nicklistSizeLabel.Anchor = AnchorStyles.Left;
            nicklistSizeLabel.AutoSize = true;
            nicklistSizeLabel.Name = "nicklistSizeLabel";
            nicklistSizeLabel.TabIndex = 2;

            nicklistSize.Maximum = 2147483647;
            nicklistSize.Minimum = 0;
            nicklistSize.Size = new Size(90, 20);
            nicklistSize.Name = "nicklistSize";
            nicklistSize.TabIndex = 3;

            sortLabel.Anchor = AnchorStyles.Left;
            sortLabel.AutoSize = true;
            sortLabel.Name = "sortLabel";
            sortLabel.TabIndex = 4;

            sort.DropDownStyle = ComboBoxStyle.DropDownList;
            sort.FormattingEnabled = true;
            sort.Size = new Size(220, 21);
            sort.Name = "sort";
            sort.TabIndex = 5;

            showScrollbarLabel.Anchor = AnchorStyles.Left;
            showScrollbarLabel.AutoSize = true;
            showScrollbarLabel.Name = "showScrollbarLabel";
            showScrollbarLabel.TabIndex = 6;

            showScrollbar.DropDownStyle = ComboBoxStyle.DropDownList;
            showScrollbar.FormattingEnabled = true;
            showScrollbar.Size = new Size(220, 21);
            showScrollbar.Name = "showScrollbar";
            showScrollbar.TabIndex = 7;

            spacingLabel.Anchor = AnchorStyles.Left;
            spacingLabel.AutoSize = true;
            spacingLabel.Name = "spacingLabel";
            spacingLabel.TabIndex = 8;

            spacing.Maximum = 100;
            spacing.Minimum = -100;
            spacing.Size = new Size(90, 20);
            spacing.Name = "spacing";
            spacing.TabIndex = 9;

            buttons.AutoSize = true;
            buttons.Name = "buttons";
            buttons.TabIndex = 10;
            buttons.UseVisualStyleBackColor = true;

            autohide.AutoSize = true;
            autohide.Name = "autohide";
            autohide.TabIndex = 11;
            autohide.UseVisualStyleBackColor = true;

            autoHideIntervalLabel.Anchor = AnchorStyles.Left;
            autoHideIntervalLabel.AutoSize = true;
            autoHideIntervalLabel.Name = "autoHideIntervalLabel";
            autoHideIntervalLabel.TabIndex = 12;

            autoHideInterval.Maximum = 2147483647;
            autoHideInterval.Minimum = 0;
            autoHideInterval.Size = new Size(90, 20);
            autoHideInterval.Name = "autoHideInterval";
            autoHideInterval.TabIndex = 13;

            colorPrefix.AutoSize = true;
            colorPrefix.Name = "colorPrefix";
            colorPrefix.TabIndex = 14;
            colorPrefix.UseVisualStyleBackColor = true;

            yourPrefix.AutoSize = true;
            yourPrefix.Name = "yourPrefix";
            yourPrefix.TabIndex = 15;
            yourPrefix.UseVisualStyleBackColor = true;

            stripPrefix.AutoSize = true;
            stripPrefix.Name = "stripPrefix";
            stripPrefix.TabIndex = 16;
            stripPrefix.UseVisualStyleBackColor = true;

            multiSelect.AutoSize = true;
            multiSelect.Name = "multiSelect";
            multiSelect.TabIndex = 17;
            multiSelect.UseVisualStyleBackColor = true;

            lockNicklist.AutoSize = true;
            lockNicklist.Name = "lockNicklist";
            lockNicklist.TabIndex = 18;
            lockNicklist.UseVisualStyleBackColor = true;

            nicklistPrioHeight.AutoSize = true;
            nicklistPrioHeight.Name = "nicklistPrioHeight";
            nicklistPrioHeight.TabIndex = 19;
            nicklistPrioHeight.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "NicklistTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
