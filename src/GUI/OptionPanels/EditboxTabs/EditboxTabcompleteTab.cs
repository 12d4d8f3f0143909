/*
 * Builds the tab completion settings page: four prefix and suffix text boxes, an order list and
 * four check boxes in a nine-row, two-column table. The controls are exposed through properties so
 * the owner can read and set them. Labels and list entries are filled after InitializeComponent
 * creates the controls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.EditboxTabs
{
    /// <summary>
    /// Page of the tab completion options. TabcompleteOrder index 0 is alphabetical and 1 puts
    /// the most recent nicks first.
    /// </summary>
    internal class EditboxTabcompleteTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox useTabcomplete;
        private TextBoxFix tabcompletePrefix;
        private Label tabcompletePrefixLabel;
        private TextBoxFix tabcompleteSuffix;
        private Label tabcompleteSuffixLabel;
        private TextBoxFix firstWordPrefix;
        private Label firstWordPrefixLabel;
        private TextBoxFix firstWordSuffix;
        private Label firstWordSuffixLabel;
        private CustomComboBox tabcompleteOrder;
        private Label tabcompleteOrderLabel;
        private CustomCheckBox tabIncludesJoins;
        private CustomCheckBox tabcompleteVariables;
        private CustomCheckBox cycleEmptyTabcomplete;

        internal EditboxTabcompleteTab()
        {
            AutoScroll = true;
            // Must run before the lines below, because every label, box and check box is created
            // inside it.
            InitializeComponent();

            // Check boxes take their whole text from Language with no colon, since they span both
            // columns instead of having a separate label.
            useTabcomplete.Text = Language.UseTabcomplete;
            tabcompletePrefixLabel.Text = string.Format("{0}:", Language.TabcompletePrefix);
            tabcompleteSuffixLabel.Text = string.Format("{0}:", Language.TabcompleteSuffix);
            firstWordPrefixLabel.Text = string.Format("{0}:", Language.TabcompleteFirstWordPrefix);
            firstWordSuffixLabel.Text = string.Format("{0}:", Language.TabCompleteFirstWordSuffix);
            tabcompleteOrderLabel.Text = string.Format("{0}:", Language.Tabcompleteorder);
            // The Add order fixes the index meaning in the class summary. With two entries the
            // valid indexes are 0 and 1, and none is selected here.
            tabcompleteOrder.Items.Add(Language.Alphabetically);
            tabcompleteOrder.Items.Add("Most recent");
            tabIncludesJoins.Text = Language.IncludeJoins;
            tabcompleteVariables.Text = Language.TabcompleteVariables;
            cycleEmptyTabcomplete.Text = Language.CycleNicksEmptyTabcomplete;
        }

        /// <summary>
        /// The controls themselves are exposed, so the owner reads and writes their Checked, Text
        /// and SelectedIndex values directly.
        /// </summary>
        internal CustomCheckBox UseTabcomplete => useTabcomplete;
        internal TextBoxFix TabcompletePrefix => tabcompletePrefix;
        internal TextBoxFix TabcompleteSuffix => tabcompleteSuffix;
        internal TextBoxFix FirstWordPrefix => firstWordPrefix;
        internal TextBoxFix FirstWordSuffix => firstWordSuffix;
        internal CustomComboBox TabcompleteOrder => tabcompleteOrder;
        internal CustomCheckBox TabIncludesJoins => tabIncludesJoins;
        internal CustomCheckBox TabcompleteVariables => tabcompleteVariables;
        internal CustomCheckBox CycleEmptyTabcomplete => cycleEmptyTabcomplete;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Row 0 holds the main check box, rows 1 to 4 the label and text box pairs, row 5 the
        /// order list, and rows 6 to 8 the other check boxes. TabIndex runs from 0 to 13 in that
        /// order, so the Tab key moves from top to bottom.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            useTabcomplete = new CustomCheckBox();
            tabcompletePrefix = new TextBoxFix();
            tabcompletePrefixLabel = new Label();
            tabcompleteSuffix = new TextBoxFix();
            tabcompleteSuffixLabel = new Label();
            firstWordPrefix = new TextBoxFix();
            firstWordPrefixLabel = new Label();
            firstWordSuffix = new TextBoxFix();
            firstWordSuffixLabel = new Label();
            tabcompleteOrder = new CustomComboBox();
            tabcompleteOrderLabel = new Label();
            tabIncludesJoins = new CustomCheckBox();
            tabcompleteVariables = new CustomCheckBox();
            cycleEmptyTabcomplete = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(useTabcomplete, 0, 0);
            tableLayoutPanel1.SetColumnSpan(useTabcomplete, 2);
            tableLayoutPanel1.Controls.Add(tabcompletePrefixLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(tabcompletePrefix, 1, 1);
            tableLayoutPanel1.Controls.Add(tabcompleteSuffixLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(tabcompleteSuffix, 1, 2);
            tableLayoutPanel1.Controls.Add(firstWordPrefixLabel, 0, 3);
            tableLayoutPanel1.Controls.Add(firstWordPrefix, 1, 3);
            tableLayoutPanel1.Controls.Add(firstWordSuffixLabel, 0, 4);
            tableLayoutPanel1.Controls.Add(firstWordSuffix, 1, 4);
            tableLayoutPanel1.Controls.Add(tabcompleteOrderLabel, 0, 5);
            tableLayoutPanel1.Controls.Add(tabcompleteOrder, 1, 5);
            tableLayoutPanel1.Controls.Add(tabIncludesJoins, 0, 6);
            tableLayoutPanel1.SetColumnSpan(tabIncludesJoins, 2);
            tableLayoutPanel1.Controls.Add(tabcompleteVariables, 0, 7);
            tableLayoutPanel1.SetColumnSpan(tabcompleteVariables, 2);
            tableLayoutPanel1.Controls.Add(cycleEmptyTabcomplete, 0, 8);
            tableLayoutPanel1.SetColumnSpan(cycleEmptyTabcomplete, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 9;
            tableLayoutPanel1.TabIndex = 0;

            useTabcomplete.AutoSize = true;
            useTabcomplete.Name = "useTabcomplete";
            useTabcomplete.TabIndex = 0;
            useTabcomplete.UseVisualStyleBackColor = true;

            tabcompletePrefixLabel.Anchor = AnchorStyles.Left;
            tabcompletePrefixLabel.AutoSize = true;
            tabcompletePrefixLabel.Name = "tabcompletePrefixLabel";
            tabcompletePrefixLabel.TabIndex = 1;

            tabcompletePrefix.Size = new Size(260, 20);
            tabcompletePrefix.Name = "tabcompletePrefix";
            tabcompletePrefix.TabIndex = 2;

            tabcompleteSuffixLabel.Anchor = AnchorStyles.Left;
            tabcompleteSuffixLabel.AutoSize = true;
            tabcompleteSuffixLabel.Name = "tabcompleteSuffixLabel";
            tabcompleteSuffixLabel.TabIndex = 3;

            tabcompleteSuffix.Size = new Size(260, 20);
            tabcompleteSuffix.Name = "tabcompleteSuffix";
            tabcompleteSuffix.TabIndex = 4;

            firstWordPrefixLabel.Anchor = AnchorStyles.Left;
            firstWordPrefixLabel.AutoSize = true;
            firstWordPrefixLabel.Name = "firstWordPrefixLabel";
            firstWordPrefixLabel.TabIndex = 5;

            firstWordPrefix.Size = new Size(260, 20);
            firstWordPrefix.Name = "firstWordPrefix";
            firstWordPrefix.TabIndex = 6;

            firstWordSuffixLabel.Anchor = AnchorStyles.Left;
            firstWordSuffixLabel.AutoSize = true;
            firstWordSuffixLabel.Name = "firstWordSuffixLabel";
            firstWordSuffixLabel.TabIndex = 7;

            firstWordSuffix.Size = new Size(260, 20);
            firstWordSuffix.Name = "firstWordSuffix";
            firstWordSuffix.TabIndex = 8;

            tabcompleteOrderLabel.Anchor = AnchorStyles.Left;
            tabcompleteOrderLabel.AutoSize = true;
            tabcompleteOrderLabel.Name = "tabcompleteOrderLabel";
            tabcompleteOrderLabel.TabIndex = 9;

            tabcompleteOrder.DropDownStyle = ComboBoxStyle.DropDownList;
            tabcompleteOrder.FormattingEnabled = true;
            tabcompleteOrder.Size = new Size(220, 21);
            tabcompleteOrder.Name = "tabcompleteOrder";
            tabcompleteOrder.TabIndex = 10;

            tabIncludesJoins.AutoSize = true;
            tabIncludesJoins.Name = "tabIncludesJoins";
            tabIncludesJoins.TabIndex = 11;
            tabIncludesJoins.UseVisualStyleBackColor = true;

            tabcompleteVariables.AutoSize = true;
            tabcompleteVariables.Name = "tabcompleteVariables";
            tabcompleteVariables.TabIndex = 12;
            tabcompleteVariables.UseVisualStyleBackColor = true;

            cycleEmptyTabcomplete.AutoSize = true;
            cycleEmptyTabcomplete.Name = "cycleEmptyTabcomplete";
            cycleEmptyTabcomplete.TabIndex = 13;
            cycleEmptyTabcomplete.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "EditboxTabcompleteTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
