/*
 * Builds the page of nick column options: whether the column is used, its width, whether it widens
 * for long nicks, the divider mode and width, and a separate left divider. InitializeComponent
 * creates and places the controls. The constructor then sets the texts and fills the divider list.
 * The properties expose the controls for reading and writing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.MessagesPanels
{
    /// <summary>
    /// Page of the nick column options. The divider index follows the view menu: On, Off,
    /// Autohide, Locked.
    /// </summary>
    internal class MessagesNickcolumnTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox useNickColumn;
        private CustomNumeric nickColumnWidth;
        private Label nickColumnWidthLabel;
        private CustomCheckBox nickColumnExpand;
        private CustomComboBox nickColumDivider;
        private Label nickColumDividerLabel;
        private CustomNumeric nickColumnDividerWidth;
        private Label nickColumnDividerWidthLabel;
        private CustomCheckBox sepNickColumnColors;

        internal MessagesNickcolumnTab()
        {
            AutoScroll = true;
            InitializeComponent();

            useNickColumn.Text = Language.UseNickColumn;
            nickColumnWidthLabel.Text = string.Format("{0}:", Language.NickColumnWidth);
            nickColumnWidth.Suffix = " " + Language.Pixels;
            nickColumnExpand.Text = Language.ExpandNickColumnLongNicks;
            nickColumDividerLabel.Text = string.Format("{0}:", Language.NickColumnDivider);
            // The add order fixes each mode's index, so inserting an item before Locked would move
            // Locked from index 3 to 4.
            nickColumDivider.Items.Add(Language.On);
            nickColumDivider.Items.Add(Language.Off);
            nickColumDivider.Items.Add(Language.Autohide);
            nickColumDivider.Items.Add(Language.Locked);
            nickColumnDividerWidthLabel.Text = string.Format("{0}:", Language.NickColumnDividerWidth);
            nickColumnDividerWidth.Suffix = " " + Language.Pixels;
            sepNickColumnColors.Text = Language.UseSeparateLeftDivider;
        }

        internal CustomCheckBox UseNickColumn => useNickColumn;
        internal CustomNumeric NickColumnWidth => nickColumnWidth;
        internal CustomCheckBox NickColumnExpand => nickColumnExpand;
        internal CustomComboBox NickColumDivider => nickColumDivider;
        internal CustomNumeric NickColumnDividerWidth => nickColumnDividerWidth;
        internal CustomCheckBox SepNickColumnColors => sepNickColumnColors;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Labels sit in column 0 with their inputs in column 1, while check boxes span both
        /// columns. RowCount 6 covers rows 0 to 5, so a new row needs it raised. The divider list
        /// is a DropDownList, so only listed modes can be picked. Both numeric fields range from 0
        /// to 2147483647.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            useNickColumn = new CustomCheckBox();
            nickColumnWidth = new CustomNumeric();
            nickColumnWidthLabel = new Label();
            nickColumnExpand = new CustomCheckBox();
            nickColumDivider = new CustomComboBox();
            nickColumDividerLabel = new Label();
            nickColumnDividerWidth = new CustomNumeric();
            nickColumnDividerWidthLabel = new Label();
            sepNickColumnColors = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(useNickColumn, 0, 0);
            tableLayoutPanel1.SetColumnSpan(useNickColumn, 2);
            tableLayoutPanel1.Controls.Add(nickColumnWidthLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(nickColumnWidth, 1, 1);
            tableLayoutPanel1.Controls.Add(nickColumnExpand, 0, 2);
            tableLayoutPanel1.SetColumnSpan(nickColumnExpand, 2);
            tableLayoutPanel1.Controls.Add(nickColumDividerLabel, 0, 3);
            tableLayoutPanel1.Controls.Add(nickColumDivider, 1, 3);
            tableLayoutPanel1.Controls.Add(nickColumnDividerWidthLabel, 0, 4);
            tableLayoutPanel1.Controls.Add(nickColumnDividerWidth, 1, 4);
            tableLayoutPanel1.Controls.Add(sepNickColumnColors, 0, 5);
            tableLayoutPanel1.SetColumnSpan(sepNickColumnColors, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 6;
            tableLayoutPanel1.TabIndex = 0;

            useNickColumn.AutoSize = true;
            useNickColumn.Name = "useNickColumn";
            useNickColumn.TabIndex = 0;
            useNickColumn.UseVisualStyleBackColor = true;

            nickColumnWidthLabel.Anchor = AnchorStyles.Left;
            nickColumnWidthLabel.AutoSize = true;
            nickColumnWidthLabel.Name = "nickColumnWidthLabel";
            nickColumnWidthLabel.TabIndex = 1;

            nickColumnWidth.Maximum = 2147483647;
            nickColumnWidth.Minimum = 0;
            nickColumnWidth.Size = new Size(90, 20);
            nickColumnWidth.Name = "nickColumnWidth";
            nickColumnWidth.TabIndex = 2;

            nickColumnExpand.AutoSize = true;
            nickColumnExpand.Name = "nickColumnExpand";
            nickColumnExpand.TabIndex = 3;
            nickColumnExpand.UseVisualStyleBackColor = true;

            nickColumDividerLabel.Anchor = AnchorStyles.Left;
            nickColumDividerLabel.AutoSize = true;
            nickColumDividerLabel.Name = "nickColumDividerLabel";
            nickColumDividerLabel.TabIndex = 4;

            nickColumDivider.DropDownStyle = ComboBoxStyle.DropDownList;
            nickColumDivider.FormattingEnabled = true;
            nickColumDivider.Size = new Size(220, 21);
            nickColumDivider.Name = "nickColumDivider";
            nickColumDivider.TabIndex = 5;

            nickColumnDividerWidthLabel.Anchor = AnchorStyles.Left;
            nickColumnDividerWidthLabel.AutoSize = true;
            nickColumnDividerWidthLabel.Name = "nickColumnDividerWidthLabel";
            nickColumnDividerWidthLabel.TabIndex = 6;

            nickColumnDividerWidth.Maximum = 2147483647;
            nickColumnDividerWidth.Minimum = 0;
            nickColumnDividerWidth.Size = new Size(90, 20);
            nickColumnDividerWidth.Name = "nickColumnDividerWidth";
            nickColumnDividerWidth.TabIndex = 7;

            sepNickColumnColors.AutoSize = true;
            sepNickColumnColors.Name = "sepNickColumnColors";
            sepNickColumnColors.TabIndex = 8;
            sepNickColumnColors.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "MessagesNickcolumnTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
