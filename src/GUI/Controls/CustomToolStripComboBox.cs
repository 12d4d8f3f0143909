/*
 * Hosts a CustomComboBox in a tool strip. It turns off auto-sizing and pins the minimum size to
 * the initial size, then forwards the item list and draw mode.
 */
using System.Windows.Forms;

namespace ZensaLix.GUI.Controls {
    internal class CustomToolStripComboBox : ToolStripControlHost {
        private readonly CustomComboBox customComboBox;

        internal CustomToolStripComboBox() : base(new CustomComboBox()) {
            // This cast cannot fail, since the base constructor was given a CustomComboBox.
            customComboBox = Control as CustomComboBox;
            Visible = true;
            Enabled = true;
            customComboBox.AutoSize = false;
            customComboBox.MinimumSize = customComboBox.Size;
        }

        internal new ComboBox.ObjectCollection Items => customComboBox.Items;

        internal DrawMode DrawMode {
            get => customComboBox.DrawMode;
            set => customComboBox.DrawMode = value;
        }
    }
}
