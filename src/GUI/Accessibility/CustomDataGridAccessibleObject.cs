/*
 * Exposes a CustomDataGrid to accessibility clients as a table whose children are indexed in one
 * flat run: shown columns first, then rows. GetChildCount and GetChild must use the same
 * visibility test, Visible and Enabled, or the indexes would land past or short of the rows.
 */
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.Accessibility
{
    /// <summary>
    /// Accessible table for a CustomDataGrid: the shown column headers come first, then the rows in
    /// their current order.
    /// </summary>
    internal sealed class CustomDataGridAccessibleObject : Control.ControlAccessibleObject
    {
        private readonly CustomDataGrid customDataGrid;

        internal CustomDataGridAccessibleObject(CustomDataGrid customDataGrid) : base(customDataGrid)
        {
            this.customDataGrid = customDataGrid;
        }

        public override AccessibleRole Role
        {
            get { return AccessibleRole.Table; }
        }

        public override int GetChildCount()
        {
            return ShownColumnCount() + customDataGrid.Rows.Count;
        }

        public override AccessibleObject GetChild(int index)
        {
            // The index is counted down once for each shown column, and what is left indexes the
            // rows. With three columns, one of them hidden, index 2 skips the two shown columns
            // and returns row 0.
            if (index < 0) return null;
            foreach (var column in customDataGrid.Columns)
            {
                if (!column.Visible || !column.Enabled) continue;
                if (index == 0) return column.AccessibilityObject;
                index--;
            }
            return index < customDataGrid.Rows.Count ? customDataGrid.Rows[index].AccessibilityObject : null;
        }

        public override AccessibleObject GetSelected()
        {
            return customDataGrid.SelectedRow != null ? customDataGrid.SelectedRow.AccessibilityObject : null;
        }

        /// <summary>
        /// Focus is reported as the selected row, so a grid with no selected row reports no focus.
        /// </summary>
        public override AccessibleObject GetFocused()
        {
            return GetSelected();
        }

        private int ShownColumnCount()
        {
            int count = 0;
            foreach (var column in customDataGrid.Columns)
            {
                if (column.Visible && column.Enabled) count++;
            }
            return count;
        }
    }
}
