/*
 * Describes one grid row to accessibility clients. Its name, screen bounds and state are worked
 * out fresh on each read from the row and its grid, so nothing goes stale when rows change.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.Accessibility
{
    /// <summary>
    /// Accessible row of a CustomDataGrid. Its name is the text of its cells, its bounds those of
    /// the row on screen.
    /// </summary>
    internal sealed class CustomDataRowAccessibleObject : AccessibleObject
    {
        private readonly CustomDataGrid.CustomRow customRow;

        internal CustomDataRowAccessibleObject(CustomDataGrid.CustomRow customRow)
        {
            this.customRow = customRow;
        }

        public override string Name
        {
            // Cell texts are joined with single spaces in cell order, so cells "#chat" and "12"
            // read as "#chat 12", and an empty cell leaves a doubled space.
            get { return string.Join(" ", customRow.Cells.Select(cell => cell.Text)); }
        }

        public override AccessibleRole Role
        {
            get { return AccessibleRole.Row; }
        }

        public override AccessibleObject Parent
        {
            get { return customRow.CustomDataGrid != null ? customRow.CustomDataGrid.AccessibilityObject : null; }
        }

        public override Rectangle Bounds
        {
            get
            {
                var customDataGrid = customRow.CustomDataGrid;
                // Row bounds come in the grid's client coordinates and are converted to screen
                // coordinates. A row outside any grid gets an empty rectangle.
                return customDataGrid != null ? customDataGrid.RectangleToScreen(customDataGrid.GetRowBounds(customRow.Index)) : Rectangle.Empty;
            }
        }

        public override AccessibleStates State
        {
            get
            {
                var state = AccessibleStates.Selectable | AccessibleStates.Focusable;
                var customDataGrid = customRow.CustomDataGrid;
                // A row counts as both selected and focused when it is the current row or is in
                // the multi-selection.
                if (customDataGrid != null && (customDataGrid.SelectedRow == customRow || customDataGrid.SelectedRows.Contains(customRow)))
                {
                    state |= AccessibleStates.Selected | AccessibleStates.Focused;
                }
                return state;
            }
        }
    }
}
