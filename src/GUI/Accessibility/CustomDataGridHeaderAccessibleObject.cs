/*
 * Describes one column header to accessibility clients, reading its name from the column text each
 * time and its parent from the accessible object of the column's grid.
 */
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.Accessibility
{
    /// <summary>
    /// Accessible column header of a CustomDataGrid, named by the column text.
    /// </summary>
    internal sealed class CustomDataGridHeaderAccessibleObject : AccessibleObject
    {
        private readonly CustomDataGrid.CustomColumn customColumn;

        internal CustomDataGridHeaderAccessibleObject(CustomDataGrid.CustomColumn customColumn)
        {
            this.customColumn = customColumn;
        }

        public override string Name
        {
            get { return customColumn.Text; }
        }

        public override AccessibleRole Role
        {
            get { return AccessibleRole.ColumnHeader; }
        }

        public override AccessibleObject Parent
        {
            // A column that is in no grid has no parent, so null is returned.
            get { return customColumn.CustomDataGrid != null ? customColumn.CustomDataGrid.AccessibilityObject : null; }
        }
    }
}
