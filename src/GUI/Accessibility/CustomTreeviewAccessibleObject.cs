using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.Accessibility
{
    /// <summary>
    /// Accessible outline for a CustomTreeview2. Its value is the text of the selected node.
    /// </summary>
    internal sealed class CustomTreeviewAccessibleObject : Control.ControlAccessibleObject
    {
        private readonly CustomTreeview2 customTreeview;

        internal CustomTreeviewAccessibleObject(CustomTreeview2 customTreeview) : base(customTreeview)
        {
            this.customTreeview = customTreeview;
        }

        public override AccessibleRole Role
        {
            get { return AccessibleRole.Outline; }
        }

        public override string Value
        {
            get { return customTreeview.SelectedNode != null ? customTreeview.SelectedNode.Text : string.Empty; }
        }
    }
}
