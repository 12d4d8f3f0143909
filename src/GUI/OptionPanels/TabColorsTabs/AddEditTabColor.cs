/*
 * Edits one TabColorItem in a fixed dialog. The constructor fills the fields from the rule at id
 * when id indexes tabColors.TabColorItems; otherwise it leaves them blank with both bar boxes
 * ticked. Save builds a new TabColorItem from the fields and puts it into the owner's list in
 * place of the old one, so the stored rule holds only what this form sets. Ticking the random
 * colour box disables both colour pickers, yet their selections are still saved. Enter and Escape
 * reach Save and Close through AcceptButton and CancelButton.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.GUI.OptionPanels.TabColorsTabs
{
    /// <summary>
    /// Dialog that adds a tab colour rule to the tab's list (id -1) or edits the rule at id. Saving
    /// writes the rule into the tab's own list and refreshes it with UpdateItems.
    /// </summary>
    internal sealed class AddEditTabColor : DarkModeForm
    {
        /// <summary>
        /// Owner whose TabColorItems list this dialog reads from and writes to.
        /// </summary>
        private readonly TabColorsTab tabColors;
        /// <summary>
        /// -1 adds a new rule; other values are treated as an index into the owner's list.
        /// </summary>
        private readonly int id;
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private TextBoxFix mask;
        private TextBoxFix networks;
        private ColoredComboBox nickColor;
        private ColoredComboBox backColor;
        private CustomCheckBox randomColor;
        private CustomCheckBox switchbar;
        private CustomCheckBox treebar;
        private FlowLayoutPanel buttons;
        private CustomButton button1;
        private CustomButton button2;

        internal AddEditTabColor(TabColorsTab tabColors, int id)
        {
            this.tabColors = tabColors;
            this.id = id;
            InitializeComponent();
            Icon = Icons.MainIcon;

            nickColor.InitColors(false);
            backColor.InitColors(false);

            Text = Language.TabColors;
            label1.Text = string.Format("{0}:", Language.NickorAddress);
            label2.Text = string.Format("{0}:", Language.NetworknameorServeraddress);
            label3.Text = string.Format("{0}:", Language.NickColor);
            label4.Text = string.Format("{0}:", Language.Background);
            randomColor.Text = Language.UseRandomColor;
            switchbar.Text = Language.Switchbar;
            treebar.Text = Language.Treebar;
            button1.Text = Language.Save;
            button2.Text = Language.Close;
            // Fires only on a change, so it runs when an edited rule with RandomColor set ticks
            // the box below, greying out the pickers at load.
            randomColor.CheckedChanged += (a, b) =>
            {
                nickColor.Enabled = !randomColor.Checked;
                backColor.Enabled = !randomColor.Checked;
            };

            if (id > -1 && id < tabColors.TabColorItems.Count)
            {
                TabColorItem item = tabColors.TabColorItems[id];
                mask.Text = item.Mask;
                // Networks are shown comma-joined, so net1 and net2 appear as "net1,net2", the
                // form that Save splits again.
                networks.Text = string.Join(",", item.Networks.ToArray());
                // The list entries are the stored colour plus one, as in the nick colour dialog.
                nickColor.SelectedItem = item.Color + 1;
                nickColor.Color = item.GetRgbColor();
                backColor.SelectedItem = item.BackColor + 1;
                backColor.Color = item.GetRgbBackColor();
                randomColor.Checked = item.RandomColor;
                // Each bar box reflects its own bit, so a rule holding both flags ticks both
                // boxes.
                switchbar.Checked = (item.BarMethod & BarMethod.Switchbar) == BarMethod.Switchbar;
                treebar.Checked = (item.BarMethod & BarMethod.Treebar) == BarMethod.Treebar;
            }
            else
            {
                switchbar.Checked = true;
                treebar.Checked = true;
            }

            SetDarkModeColors();
        }

        private void SaveClick(object sender, EventArgs e)
        {
            // Each stored colour is the list entry minus one, so entry "5" saves 4. The RGB text
            // is kept only while index 100 of its list is selected, minus the first character of
            // the HTML colour string; otherwise it is empty. With both bar boxes cleared,
            // BarMethod is 0.
            var item = new TabColorItem
            {
                Mask = mask.Text.Trim(),
                Color = Num.ToInt(nickColor.SelectedItem.ToString(), -1) - 1,
                RgbColor = nickColor.SelectedIndex == 100 ? Strings.ToHtmlColor(nickColor.Color).Substring(1) : string.Empty,
                BackColor = Num.ToInt(backColor.SelectedItem.ToString(), -1) - 1,
                RgbBackColor = backColor.SelectedIndex == 100 ? Strings.ToHtmlColor(backColor.Color).Substring(1) : string.Empty,
                RandomColor = randomColor.Checked,
                BarMethod = (switchbar.Checked ? BarMethod.Switchbar : 0) | (treebar.Checked ? BarMethod.Treebar : 0)
            };
            // Entries are split on commas with empty ones skipped, then trimmed and added once
            // each, so " a, b,,a" yields a and b.
            foreach (string network in networks.Text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!item.Networks.Contains(network.Trim()))
                {
                    item.Networks.Add(network.Trim());
                }
            }

            // A new rule is appended and selected at Count - 1; an edit replaces the rule at id.
            if (id == -1)
            {
                tabColors.TabColorItems.Add(item);
            }
            else
            {
                tabColors.TabColorItems[id] = item;
            }
            tabColors.UpdateItems(id == -1 ? tabColors.TabColorItems.Count - 1 : id);
            Close();
        }

        private void CloseClick(object sender, EventArgs e)
        {
            Close();
        }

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
            label1 = new Label();
            label2 = new Label();
            label3 = new Label();
            label4 = new Label();
            mask = new TextBoxFix();
            networks = new TextBoxFix();
            nickColor = new ColoredComboBox();
            backColor = new ColoredComboBox();
            randomColor = new CustomCheckBox();
            switchbar = new CustomCheckBox();
            treebar = new CustomCheckBox();
            buttons = new FlowLayoutPanel();
            button1 = new CustomButton();
            button2 = new CustomButton();
            tableLayoutPanel1.SuspendLayout();
            buttons.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(label1, 0, 0);
            tableLayoutPanel1.Controls.Add(mask, 1, 0);
            tableLayoutPanel1.Controls.Add(label2, 0, 1);
            tableLayoutPanel1.Controls.Add(networks, 1, 1);
            tableLayoutPanel1.Controls.Add(label3, 0, 2);
            tableLayoutPanel1.Controls.Add(nickColor, 1, 2);
            tableLayoutPanel1.Controls.Add(label4, 0, 3);
            tableLayoutPanel1.Controls.Add(backColor, 1, 3);
            tableLayoutPanel1.Controls.Add(randomColor, 1, 4);
            tableLayoutPanel1.Controls.Add(switchbar, 1, 5);
            tableLayoutPanel1.Controls.Add(treebar, 1, 6);
            tableLayoutPanel1.Controls.Add(buttons, 1, 7);
            tableLayoutPanel1.Location = new Point(9, 9);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 8;
            tableLayoutPanel1.TabIndex = 0;

            label1.Anchor = AnchorStyles.Left;
            label1.AutoSize = true;
            label1.Name = "label1";
            label2.Anchor = AnchorStyles.Left;
            label2.AutoSize = true;
            label2.Name = "label2";
            label3.Anchor = AnchorStyles.Left;
            label3.AutoSize = true;
            label3.Name = "label3";
            label4.Anchor = AnchorStyles.Left;
            label4.AutoSize = true;
            label4.Name = "label4";

            mask.Name = "mask";
            mask.Size = new Size(220, 20);
            mask.TabIndex = 0;
            networks.Name = "networks";
            networks.Size = new Size(220, 20);
            networks.TabIndex = 1;

            nickColor.DrawMode = DrawMode.OwnerDrawFixed;
            nickColor.DropDownStyle = ComboBoxStyle.DropDownList;
            nickColor.Name = "nickColor";
            nickColor.Size = new Size(58, 21);
            nickColor.TabIndex = 2;
            backColor.DrawMode = DrawMode.OwnerDrawFixed;
            backColor.DropDownStyle = ComboBoxStyle.DropDownList;
            backColor.Name = "backColor";
            backColor.Size = new Size(58, 21);
            backColor.TabIndex = 3;

            randomColor.AutoSize = true;
            randomColor.Name = "randomColor";
            randomColor.TabIndex = 4;
            randomColor.UseVisualStyleBackColor = true;
            switchbar.AutoSize = true;
            switchbar.Name = "switchbar";
            switchbar.TabIndex = 5;
            switchbar.UseVisualStyleBackColor = true;
            treebar.AutoSize = true;
            treebar.Name = "treebar";
            treebar.TabIndex = 6;
            treebar.UseVisualStyleBackColor = true;

            buttons.AutoSize = true;
            buttons.Controls.Add(button1);
            buttons.Controls.Add(button2);
            buttons.Name = "buttons";
            buttons.TabIndex = 7;
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 0;
            button1.UseVisualStyleBackColor = true;
            button1.Click += SaveClick;
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 1;
            button2.UseVisualStyleBackColor = true;
            button2.Click += CloseClick;

            AcceptButton = button1;
            CancelButton = button2;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(tableLayoutPanel1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AddEditTabColor";
            Padding = new Padding(9);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            buttons.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
