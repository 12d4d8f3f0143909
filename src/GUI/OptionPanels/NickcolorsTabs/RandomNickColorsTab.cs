/*
 * Builds an options page of three checkboxes and a method drop-down, laid out in a two-column
 * table. It hands the controls out through read-only properties, so other code can load and save
 * their values.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.NickcolorsTabs
{
    /// <summary>
    /// Page of the random nick colour options. NickcolorMethod index 0 is None, 1 Message and 2
    /// Nicklist.
    /// </summary>
    internal class RandomNickColorsTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox useRandomNickcolors;
        private CustomCheckBox rgbColors;
        private CustomCheckBox useHostname;
        private CustomComboBox nickcolorMethod;
        private Label nickcolorMethodLabel;

        internal RandomNickColorsTab()
        {
            AutoScroll = true;
            // InitializeComponent creates every control, so the text and item assignments below
            // must come after it or they would dereference null fields.
            InitializeComponent();

            useRandomNickcolors.Text = Language.UseRandomNickColors;
            rgbColors.Text = Language.UseExtendedColorList;
            useHostname.Text = Language.ColorBasedHostname;
            nickcolorMethodLabel.Text = string.Format("{0}:", Language.Method);
            // The order of the Add calls fixes each item's index, so reordering these calls
            // changes what a stored index selects.
            nickcolorMethod.Items.Add(Language.None);
            nickcolorMethod.Items.Add(Language.Message);
            nickcolorMethod.Items.Add(Language.Nicklist);
        }

        internal CustomCheckBox UseRandomNickcolors => useRandomNickcolors;
        internal CustomCheckBox RgbColors => rgbColors;
        internal CustomCheckBox UseHostname => useHostname;
        internal CustomComboBox NickcolorMethod => nickcolorMethod;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each checkbox spans both columns. The label sits in column 0 beside the combo in column
        /// 1, and its DropDownList style accepts only the items added in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            useRandomNickcolors = new CustomCheckBox();
            rgbColors = new CustomCheckBox();
            useHostname = new CustomCheckBox();
            nickcolorMethod = new CustomComboBox();
            nickcolorMethodLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(useRandomNickcolors, 0, 0);
            tableLayoutPanel1.SetColumnSpan(useRandomNickcolors, 2);
            tableLayoutPanel1.Controls.Add(rgbColors, 0, 1);
            tableLayoutPanel1.SetColumnSpan(rgbColors, 2);
            tableLayoutPanel1.Controls.Add(useHostname, 0, 2);
            tableLayoutPanel1.SetColumnSpan(useHostname, 2);
            tableLayoutPanel1.Controls.Add(nickcolorMethodLabel, 0, 3);
            tableLayoutPanel1.Controls.Add(nickcolorMethod, 1, 3);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 4;
            tableLayoutPanel1.TabIndex = 0;

            useRandomNickcolors.AutoSize = true;
            useRandomNickcolors.Name = "useRandomNickcolors";
            useRandomNickcolors.TabIndex = 0;
            useRandomNickcolors.UseVisualStyleBackColor = true;

            rgbColors.AutoSize = true;
            rgbColors.Name = "rgbColors";
            rgbColors.TabIndex = 1;
            rgbColors.UseVisualStyleBackColor = true;

            useHostname.AutoSize = true;
            useHostname.Name = "useHostname";
            useHostname.TabIndex = 2;
            useHostname.UseVisualStyleBackColor = true;

            nickcolorMethodLabel.Anchor = AnchorStyles.Left;
            nickcolorMethodLabel.AutoSize = true;
            nickcolorMethodLabel.Name = "nickcolorMethodLabel";
            nickcolorMethodLabel.TabIndex = 3;

            nickcolorMethod.DropDownStyle = ComboBoxStyle.DropDownList;
            nickcolorMethod.FormattingEnabled = true;
            nickcolorMethod.Size = new Size(220, 21);
            nickcolorMethod.Name = "nickcolorMethod";
            nickcolorMethod.TabIndex = 4;

            Controls.Add(tableLayoutPanel1);
            Name = "RandomNickColorsTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
