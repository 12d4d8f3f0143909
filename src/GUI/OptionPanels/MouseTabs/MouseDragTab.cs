/*
 * Lets the user edit two sets of drop rules, one for plain drops and one for shift drops, in a
 * single multiline box. A combo picks the set. Its change handler saves the box into the property
 * of the set shown so far, then loads the picked set. shownMode records which set the box holds.
 * Outside code fills NoShift and Shift and must select a combo entry before the box shows
 * anything. The set currently shown lives only in the box until the selection changes again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.MouseTabs
{
    /// <summary>
    /// Page of the commands run for files dropped on a window, with and without the shift key.
    /// The box shows the rules of the mode picked in the combo; the other mode keeps its rules in
    /// NoShift or Shift.
    /// </summary>
    internal class MouseDragTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomComboBox customComboBox;
        private Label customComboBoxLabel;
        private TextBoxFix textBoxFix;
        private Label textBoxFixLabel;
        /// <summary>
        /// Stays at -1 until the first selection, so the first change saves nothing: the box has
        /// not yet held either set.
        /// </summary>
        private int shownMode = -1;

        internal MouseDragTab()
        {
            AutoScroll = true;
            InitializeComponent();

            customComboBoxLabel.Text = string.Format("{0}:", Language.FileDroppedWith);
            // The order of the items fixes the indexes the handler relies on: 0 means NoShift and
            // 1 means Shift.
            customComboBox.Items.Add(Language.None);
            customComboBox.Items.Add(Language.ShiftKey);
            textBoxFixLabel.Text = string.Format("{0}:", Language.CommandToPerformDragged);

            customComboBox.SelectedIndexChanged += CustomComboBoxOnSelectedIndexChanged;
        }

        internal CustomComboBox CustomComboBox => customComboBox;
        internal TextBoxFix TextBoxFix => textBoxFix;

        /// <summary>
        /// Drop rules used without the shift key, one "FileType:Command" per line.
        /// </summary>
        internal string NoShift { get; set; }

        /// <summary>
        /// Drop rules used with the shift key, one "FileType:Command" per line.
        /// </summary>
        internal string Shift { get; set; }

        /// <summary>
        /// Keeps the edits of the mode shown so far, then shows the rules of the picked mode.
        /// </summary>
        private void CustomComboBoxOnSelectedIndexChanged(object sender, EventArgs e)
        {
            // The box is saved before it is overwritten; without this step, edits would be lost on
            // every switch.
            if (shownMode == 0)
            {
                NoShift = textBoxFix.Text;
            }
            else if (shownMode == 1)
            {
                Shift = textBoxFix.Text;
            }
            // Any index other than 1 loads NoShift, including -1 when the selection is cleared.
            // The next change then saves nothing, because shownMode is -1.
            shownMode = customComboBox.SelectedIndex;
            // The null fallback shows an empty box for a set that was never assigned.
            textBoxFix.Text = (shownMode == 1 ? Shift : NoShift) ?? string.Empty;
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
        /// Word wrap is turned off and both scroll bars are shown, so each rule keeps to one line
        /// however long it is.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            customComboBox = new CustomComboBox();
            customComboBoxLabel = new Label();
            textBoxFix = new TextBoxFix();
            textBoxFixLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(customComboBoxLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(customComboBox, 1, 0);
            tableLayoutPanel1.Controls.Add(textBoxFixLabel, 0, 1);
            tableLayoutPanel1.SetColumnSpan(textBoxFixLabel, 2);
            tableLayoutPanel1.Controls.Add(textBoxFix, 0, 2);
            tableLayoutPanel1.SetColumnSpan(textBoxFix, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.TabIndex = 0;

            customComboBoxLabel.Anchor = AnchorStyles.Left;
            customComboBoxLabel.AutoSize = true;
            customComboBoxLabel.Name = "customComboBoxLabel";
            customComboBoxLabel.TabIndex = 0;

            customComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            customComboBox.FormattingEnabled = true;
            customComboBox.Size = new Size(220, 21);
            customComboBox.Name = "customComboBox";
            customComboBox.TabIndex = 1;

            textBoxFixLabel.Anchor = AnchorStyles.Left;
            textBoxFixLabel.AutoSize = true;
            textBoxFixLabel.Name = "textBoxFixLabel";
            textBoxFixLabel.TabIndex = 2;

            textBoxFix.Multiline = true;
            textBoxFix.ScrollBars = ScrollBars.Both;
            textBoxFix.WordWrap = false;
            textBoxFix.Size = new Size(360, 100);
            textBoxFix.Name = "textBoxFix";
            textBoxFix.TabIndex = 3;

            Controls.Add(tableLayoutPanel1);
            Name = "MouseDragTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
