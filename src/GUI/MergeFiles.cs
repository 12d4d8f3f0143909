using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI
{
    /// <summary>
    /// Merges log files into one of them: the files are joined in the listed order, which can be
    /// changed, and written to the chosen file; the other files can then be deleted. Closes with OK
    /// after a merge.
    /// </summary>
    internal sealed class MergeFiles : CustomForm
    {
        private IContainer components;
        private ListBox listBox1;
        private CustomButton moveUp;
        private CustomButton moveDown;
        private Label label1;
        private CustomComboBox comboBox1;
        private CustomCheckBox deleteMerged;
        private CustomButton button1;
        private CustomButton button2;

        internal MergeFiles(string[] files)
        {
            InitializeComponent();

            Icon = Icons.MainIcon;
            Name = "\u0003mergefiles|";
            Text = Language.MergeFiles;
            moveUp.Text = Language.MoveUp;
            moveDown.Text = Language.MoveDown;
            label1.Text = Language.MergeIntoTthisFile + ":";
            deleteMerged.Text = Language.DeleteMergedFiles;
            button1.Text = Language.Merge;
            button2.Text = Language.Cancel;

            for (var i = 0; i < files.Length; i++)
            {
                listBox1.Items.Add(files[i]);
                comboBox1.Items.Add(files[i]);
            }
            // The first listed file is the default target.
            if (comboBox1.Items.Count > 0)
                comboBox1.SelectedIndex = 0;
            // A merge needs at least two files.
            button1.Enabled = files.Length > 1;

            Shown += (sender, args) =>
            {
                if (Owner != null)
                    TopMost = Strings.CheckTopMost(Owner);
            };

            SetDarkModeColors();
        }

        private void MoveItem(int offset)
        {
            var index = listBox1.SelectedIndex;
            var target = index + offset;
            // Nothing selected, or a move past either end, does nothing. For example, moving the
            // top item up gives a target of -1.
            if (index < 0 || target < 0 || target >= listBox1.Items.Count)
                return;
            var item = listBox1.Items[index];
            listBox1.Items.RemoveAt(index);
            listBox1.Items.Insert(target, item);
            // The item is reselected so repeated clicks keep moving it.
            listBox1.SelectedIndex = target;
        }

        private void MergeClick(object sender, EventArgs e)
        {
            // The combo box only lists the given files, so the target is always one of the merged
            // files. The text is empty only when there are no files.
            var target = comboBox1.Text;
            if (string.IsNullOrEmpty(target))
                return;

            try
            {
                // Every file is read before the target is written, since it is one of them.
                var sb = new StringBuilder();
                for (var i = 0; i < listBox1.Items.Count; i++)
                {
                    var text = File.ReadAllText(listBox1.Items[i].ToString());
                    sb.Append(text);
                    // A missing final newline is added so the next file starts on its own line,
                    // e.g. "a" and "b" give "a", a newline, then "b". An empty file adds nothing.
                    if (text.Length > 0 && !text.EndsWith("\n", StringComparison.Ordinal))
                        sb.Append(Environment.NewLine);
                }
                Files.WriteFileNoBom(target, sb.ToString(), true);

                if (deleteMerged.Checked)
                {
                    for (var i = 0; i < listBox1.Items.Count; i++)
                    {
                        var file = listBox1.Items[i].ToString();
                        // The target is kept. Paths are compared ignoring case, as Windows paths
                        // are.
                        if (!string.Equals(file, target, StringComparison.OrdinalIgnoreCase))
                            File.Delete(file);
                    }
                }
            }
            catch (Exception ex)
            {
                // A read, write or delete error keeps the dialog open. Files deleted before the
                // error stay deleted.
                RtlAwareBox.Show(this, ex.Message, Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        private void CancelClick(object sender, EventArgs e)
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
            components = new Container();
            listBox1 = new ListBox();
            moveUp = new CustomButton();
            moveDown = new CustomButton();
            label1 = new Label();
            comboBox1 = new CustomComboBox();
            deleteMerged = new CustomCheckBox();
            button1 = new CustomButton();
            button2 = new CustomButton();
            SuspendLayout();
            // 
            // listBox1
            // 
            listBox1.HorizontalScrollbar = true;
            listBox1.Location = new Point(12, 12);
            listBox1.Name = "listBox1";
            listBox1.Size = new Size(380, 134);
            listBox1.TabIndex = 0;
            // 
            // moveUp
            // 
            moveUp.Location = new Point(398, 12);
            moveUp.Name = "moveUp";
            moveUp.Size = new Size(80, 23);
            moveUp.TabIndex = 1;
            moveUp.Click += (sender, args) => MoveItem(-1);
            // 
            // moveDown
            // 
            moveDown.Location = new Point(398, 41);
            moveDown.Name = "moveDown";
            moveDown.Size = new Size(80, 23);
            moveDown.TabIndex = 2;
            moveDown.Click += (sender, args) => MoveItem(1);
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(12, 156);
            label1.Name = "label1";
            label1.TabIndex = 3;
            // 
            // comboBox1
            // 
            comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox1.Location = new Point(12, 174);
            comboBox1.Name = "comboBox1";
            comboBox1.Size = new Size(466, 21);
            comboBox1.TabIndex = 4;
            // 
            // deleteMerged
            // 
            deleteMerged.AutoSize = true;
            deleteMerged.Location = new Point(12, 205);
            deleteMerged.Name = "deleteMerged";
            deleteMerged.TabIndex = 5;
            // 
            // button1
            // 
            button1.Location = new Point(322, 232);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 6;
            button1.Click += MergeClick;
            // 
            // button2
            // 
            button2.Location = new Point(403, 232);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 7;
            button2.Click += CancelClick;
            // 
            // MergeFiles
            // 
            AcceptButton = button1;
            CancelButton = button2;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(490, 267);
            Controls.Add(listBox1);
            Controls.Add(moveUp);
            Controls.Add(moveDown);
            Controls.Add(label1);
            Controls.Add(comboBox1);
            Controls.Add(deleteMerged);
            Controls.Add(button1);
            Controls.Add(button2);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
