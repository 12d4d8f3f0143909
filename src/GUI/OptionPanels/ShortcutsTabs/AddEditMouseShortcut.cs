/*
 * Edits the mouse keys of one shortcuts-grid row. InitializeComponent builds one check box for
 * each value returned by Enum.GetValues except the first, and keeps keyTypes parallel to keyBoxes
 * by index. The constructor then ticks the boxes from the row's ShortcutVal. Saving ORs the ticked
 * flags back into ShortcutVal, writes the matching text into the Shortcut column and closes with
 * DialogResult.OK; Close leaves the row as it was.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.Options;
using MouseKeyTypes = ZensaLix.Options.Shortcuts.MouseKeyTypes;
using OptionsShortcuts = ZensaLix.Options.Shortcuts;

namespace ZensaLix.GUI.OptionPanels.ShortcutsTabs
{
    /// <summary>
    /// Dialog that edits the mouse keys of one row of the mouse shortcuts grid: one box per
    /// MouseKeyTypes flag. Saving writes the keys and their text into the row.
    /// </summary>
    internal sealed class AddEditMouseShortcut : DarkModeForm
    {
        private readonly DataRowView row;
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private Label label1;
        private FlowLayoutPanel buttons;
        private CustomButton button1;
        private CustomButton button2;
        /// <summary>
        /// Index i of keyBoxes edits the flag at index i of keyTypes; both arrays have one entry
        /// fewer than the enum.
        /// </summary>
        private CustomCheckBox[] keyBoxes;
        private MouseKeyTypes[] keyTypes;

        internal AddEditMouseShortcut(DataRowView row)
        {
            this.row = row;
            // InitializeComponent must run before the row is read, because it creates keyTypes and
            // keyBoxes.
            InitializeComponent();
            Icon = Icons.MainIcon;

            Text = Language.Edit + " " + Language.Shortcut;
            button1.Text = Language.Save;
            button2.Text = Language.Close;
            if (row != null)
            {
                label1.Text = row[Language.Name].ToString();
                var keys = (MouseKeyTypes)row["ShortcutVal"];
                for (int i = 0; i < keyTypes.Length; i++)
                {
                    // A box is ticked only when every bit of its flag is present in keys; for
                    // example, keys holding flags A and B ticks exactly the A and B boxes.
                    keyBoxes[i].Checked = (keys & keyTypes[i]) == keyTypes[i];
                }
            }

            SetDarkModeColors();
        }

        private void SaveClick(object sender, EventArgs e)
        {
            if (row != null)
            {
                MouseKeyTypes keys = MouseKeyTypes.None;
                for (int i = 0; i < keyTypes.Length; i++)
                {
                    if (keyBoxes[i].Checked)
                    {
                        keys |= keyTypes[i];
                    }
                }
                row["ShortcutVal"] = keys;
                // With no box ticked, the text is the localized None rather than MouseKeysToText's
                // output.
                row[Language.Shortcut] = keys == MouseKeyTypes.None ? Language.None : OptionsShortcuts.MouseKeysToText(keys);
            }
            DialogResult = DialogResult.OK;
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

        /// <summary>
        /// The row name on top, then one box per flag but None, then the buttons.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            label1 = new Label();
            buttons = new FlowLayoutPanel();
            button1 = new CustomButton();
            button2 = new CustomButton();
            tableLayoutPanel1.SuspendLayout();
            buttons.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(label1, 0, 0);
            tableLayoutPanel1.Location = new Point(9, 9);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.TabIndex = 0;

            label1.AutoSize = true;
            label1.Name = "label1";

            Array values = Enum.GetValues(typeof(MouseKeyTypes));
            keyTypes = new MouseKeyTypes[values.Length - 1];
            keyBoxes = new CustomCheckBox[values.Length - 1];
            for (int i = 0; i < keyTypes.Length; i++)
            {
                keyTypes[i] = (MouseKeyTypes)values.GetValue(i + 1);
                keyBoxes[i] = new CustomCheckBox { AutoSize = true, Name = "key" + i, TabIndex = i, Text = keyTypes[i].ToString(), UseVisualStyleBackColor = true };
                tableLayoutPanel1.Controls.Add(keyBoxes[i], 0, i + 1);
            }
            tableLayoutPanel1.Controls.Add(buttons, 0, keyTypes.Length + 1);
            tableLayoutPanel1.RowCount = keyTypes.Length + 2;

            buttons.AutoSize = true;
            buttons.Controls.Add(button1);
            buttons.Controls.Add(button2);
            buttons.Name = "buttons";
            buttons.TabIndex = keyTypes.Length;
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
            Name = "AddEditMouseShortcut";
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
