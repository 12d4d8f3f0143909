/*
 * Exposes a NicklistBox as an accessible list whose value is read from the list's current
 * selection at each request.
 */
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.Accessibility
{
    /// <summary>
    /// Accessible list for a NicklistBox. Its value is the text of the first selected nick.
    /// </summary>
    internal sealed class NicklistAccessibleObject : Control.ControlAccessibleObject
    {
        private readonly NicklistBox nicklistBox;

        internal NicklistAccessibleObject(NicklistBox nicklistBox) : base(nicklistBox)
        {
            this.nicklistBox = nicklistBox;
        }

        public override AccessibleRole Role
        {
            get { return AccessibleRole.List; }
        }

        public override string Value
        {
            get
            {
                var selected = nicklistBox.SelectedIndices;
                // No selection, or a first selected index outside the items, gives an empty value
                // instead of an out-of-range error.
                if (selected.Count == 0 || selected[0] < 0 || selected[0] >= nicklistBox.Items.Count) return string.Empty;
                return nicklistBox.Items[selected[0]].Text;
            }
        }
    }
}
