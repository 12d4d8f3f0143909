/*
 * A composite control that stacks a one-line text box above a list box. Picking a list entry
 * copies its text into the text box, unless the entry is blank or whitespace. The remaining
 * properties forward to one of the two children. The BackColor, ForeColor and Enabled setters
 * write to the outer control and to both children, so all three stay in step.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZensaLix.GUI.Controls {
    internal class CustomEditListBox : UserControl {
        private readonly TextBoxFix textBoxFix;
        private readonly CustomListBox customListBox;

        internal CustomEditListBox() {
            textBoxFix = new TextBoxFix {
                Dock = DockStyle.Top,
                BorderStyle = BorderStyle.FixedSingle
            };
            customListBox = new CustomListBox {
                Dock = DockStyle.Fill
            };
            // With docking, the control added last is docked first, so textBoxFix takes the top
            // strip and the list fills what remains; adding them in the other order would let the
            // Fill list claim the whole area and sit under the text box.
            this.Controls.Add(customListBox);
            this.Controls.Add(textBoxFix);

            customListBox.ListBox.SelectedIndexChanged += ListBoxOnSelectedIndexChanged;
        }

        private void ListBoxOnSelectedIndexChanged(object sender, EventArgs e) {
            // An index of -1 means nothing is selected. Blank or whitespace-only items are
            // skipped, so selecting an entry of "  " leaves the text box with its previous text.
            if (SelectedIndex > -1 && SelectedItem != null && !String.IsNullOrEmpty(SelectedItem.ToString().Trim())) {
                textBoxFix.Text = SelectedItem.ToString();
            }
        }

        internal AutoCompleteMode AutoCompleteMode {
            get => textBoxFix.AutoCompleteMode;
            set => textBoxFix.AutoCompleteMode = value;
        }

        internal AutoCompleteSource AutoCompleteSource {
            get => textBoxFix.AutoCompleteSource;
            set {
            }
        }

        internal bool FormattingEnabled {
            get => customListBox.ListBox.FormattingEnabled;
            set => customListBox.ListBox.FormattingEnabled = value;
        }

        /// <summary>
        /// Because this uses new rather than override, only callers holding a CustomEditListBox
        /// reference reach this setter; a call through a Control reference changes the outer
        /// control alone.
        /// </summary>
        internal new Color BackColor {
            get => base.BackColor;
            set {
                base.BackColor = value;
                textBoxFix.BackColor = value;
                customListBox.ListBox.BackColor = value;
            }
        }

        internal new Color ForeColor {
            get => base.ForeColor;
            set {
                base.ForeColor = value;
                textBoxFix.ForeColor = value;
                customListBox.ListBox.ForeColor = value;
            }
        }

        internal new bool Enabled {
            get => base.Enabled;
            set {
                base.Enabled = value;
                textBoxFix.Enabled = value;
                customListBox.ListBox.Enabled = value;
            }
        }

        internal bool Sorted {
            get => customListBox.ListBox.Sorted;
            set => customListBox.ListBox.Sorted = value;
        }

        /// <summary>
        /// This returns the list box's live collection, so items added here appear in the list at
        /// once.
        /// </summary>
        internal ListBox.ObjectCollection Items => customListBox.ListBox.Items;

        /// <summary>
        /// This reads and writes the text box, not the user control's own Text.
        /// </summary>
        internal new string Text {
            get => textBoxFix.Text;
            set => textBoxFix.Text = value;
        }

        internal object SelectedItem {
            get => customListBox.ListBox.SelectedItem;
            set => customListBox.ListBox.SelectedItem = value;
        }

        internal int SelectedIndex {
            get => customListBox.ListBox.SelectedIndex;
            set => customListBox.ListBox.SelectedIndex = value;
        }
    }
}
