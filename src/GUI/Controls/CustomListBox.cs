/*
 * Wraps a ListBox in a Panel and defines a drop-down menu item. CustomListBox forwards most list
 * properties, events and methods to the inner ListBox, so callers use it like a list box while the
 * panel supplies a one-pixel frame when the list has no border. CustomMenuItem keeps its drop-down
 * open when a separator is clicked and tracks whether the drop-down is open. When the drop-down
 * would start on a different screen than its owner, CustomMenuItem opens it the other way.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI.Controls
{
    internal class CustomListBox : Panel
    {
        private readonly ListBox listBox;

        internal CustomListBox()
        {
            // The panel itself never draws a border; the visible edge comes either from the inner
            // list box's own border or from the padding band set in the BorderStyle setter.
            base.BorderStyle = BorderStyle.None;
            Margin = new Padding(0);
            // IntegralHeight off lets the list fill the panel exactly instead of snapping its
            // height to whole rows.
            listBox = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
            Controls.Add(listBox);
        }

        internal int LastSelectedIndex
        {
            get
            {
                // Reads the ListBox's non-public FocusedIndex through reflection, which is the
                // item holding the focus rectangle; in multi-select modes this can differ from
                // SelectedIndex.
                return (int)typeof(ListBox).GetProperty("FocusedIndex", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(listBox, null);
            }
        }
        internal ListBox ListBox { get { return listBox; } }
        /// <summary>
        /// Members declared with new only hide the Panel versions, so code holding this object as a
        /// Panel or Control reaches the panel's own property, not the inner list's.
        /// </summary>
        internal new bool FormattingEnabled { get { return listBox.FormattingEnabled; } set { listBox.FormattingEnabled = value; } }
        internal new BorderStyle BorderStyle
        {
            get { return listBox.BorderStyle; }
            set
            {
                // A ListBox starts with a Fixed3D border, so padding and panel color keep their
                // defaults until a different style is assigned here.
                if (value != listBox.BorderStyle)
                {
                    listBox.BorderStyle = value;
                    // With no list border, one pixel of padding exposes the panel's
                    // ControlLightLight background as a flat frame; for example, a 100-pixel-wide
                    // panel leaves the list 98 pixels wide.
                    Padding = value == BorderStyle.None ? new Padding(1) : new Padding(0);
                    base.BackColor = value == BorderStyle.None ? ThemeColors.ControlLightLight : ThemeColors.Control;
                }
            }
        }
        /// <summary>
        /// Sets only the list's color; the panel's own background is set through base.BackColor by
        /// the BorderStyle setter.
        /// </summary>
        internal new Color BackColor { get { return listBox.BackColor; } set { listBox.BackColor = value; } }
        internal new Color ForeColor { get { return listBox.ForeColor; } set { listBox.ForeColor = value; } }
        /// <summary>
        /// Sets both the panel and the list, so neither stays enabled while the other is disabled;
        /// the getter reports the list's state.
        /// </summary>
        internal new bool Enabled { get { return listBox.Enabled; } set { base.Enabled = value; listBox.Enabled = value; } }
        internal new bool Sorted { get { return listBox.Sorted; } set { listBox.Sorted = value; } }
        internal new ListBox.ObjectCollection Items { get { return listBox.Items; } }
        internal new string Text { get { return listBox.Text; } set { listBox.Text = value; } }
        internal new object SelectedItem { get { return listBox.SelectedItem; } set { listBox.SelectedItem = value; } }
        internal new int SelectedIndex { get { return listBox.SelectedIndex; } set { listBox.SelectedIndex = value; } }
        internal new SelectionMode SelectionMode { get { return listBox.SelectionMode; } set { listBox.SelectionMode = value; } }
        internal new DrawMode DrawMode { get { return listBox.DrawMode; } set { listBox.DrawMode = value; } }
        internal ListBox.SelectedObjectCollection SelectedItems { get { return listBox.SelectedItems; } }
        internal ListBox.SelectedIndexCollection SelectedIndices { get { return listBox.SelectedIndices; } }

        internal void ClearSelected()
        {
            listBox.ClearSelected();
        }
        /// <summary>
        /// Handlers attach directly to the inner ListBox, so the sender they receive is that
        /// ListBox, not this panel.
        /// </summary>
        public new event EventHandler GotFocus
        {
            add { listBox.GotFocus += value; }
            remove { listBox.GotFocus -= value; }
        }
        public new event MouseEventHandler MouseDoubleClick
        {
            add { listBox.MouseDoubleClick += value; }
            remove { listBox.MouseDoubleClick -= value; }
        }
        public new event EventHandler DoubleClick
        {
            add { listBox.DoubleClick += value; }
            remove { listBox.DoubleClick -= value; }
        }
        public new event KeyEventHandler KeyDown
        {
            add { listBox.KeyDown += value; }
            remove { listBox.KeyDown -= value; }
        }
        public new event DrawItemEventHandler DrawItem
        {
            add { listBox.DrawItem += value; }
            remove { listBox.DrawItem -= value; }
        }
        public new event MeasureItemEventHandler MeasureItem
        {
            add { listBox.MeasureItem += value; }
            remove { listBox.MeasureItem -= value; }
        }
        /// <summary>
        /// Returns the rectangle in the inner list's coordinates, which are offset from the panel's
        /// by any padding.
        /// </summary>
        internal Rectangle GetItemRectangle(int index)
        {
            return listBox.GetItemRectangle(index);
        }
        public new event EventHandler SelectedIndexChanged
        {
            add { listBox.SelectedIndexChanged += value; }
            remove { listBox.SelectedIndexChanged -= value; }
        }
    }

    internal class CustomMenuItem : ToolStripMenuItem
    {
        /// <summary>
        /// Records whether the most recent click in the drop-down hit a separator; DropDownClosing
        /// reads it.
        /// </summary>
        private bool ignoreclick;
        private bool isOpen;
        private string popup = string.Empty;
        /// <summary>
        /// Holds the direction in effect before the first flip, so every later flip is computed
        /// from the same starting value.
        /// </summary>
        private ToolStripDropDownDirection? originalToolStripDropDownDirection;

        internal CustomMenuItem()
        {
            DropDown.ItemClicked += DropDownOnItemClicked;
            DropDown.Closing += DropDownClosing;
            // Only this constructor hooks Opening, so for items built with the other two
            // constructors IsOpen is not set true by this class.
            DropDown.Opening += delegate
            {
                isOpen = true;
            };
        }

        internal CustomMenuItem(string name, string text, string popup)
        {
            Text = text;
            this.popup = popup;
            Name = name;
            DropDown.ItemClicked += DropDownOnItemClicked;
            DropDown.Closing += DropDownClosing;
            DropDownOpening += IRC.Scripting.Menus.GetCustomMenubar;
            Overflow = ToolStripItemOverflow.AsNeeded;
        }
        internal CustomMenuItem(string text, EventHandler onClick)
        {
            Text = text;
            Click += onClick;
            DropDown.ItemClicked += DropDownOnItemClicked;
            DropDown.Closing += DropDownClosing;
        }

        internal bool IsOpen { get { return isOpen; } }
        internal string Popup { get { return popup; } set { popup = value; } }

        protected override void OnDropDownShow(EventArgs e)
        {
            base.OnDropDownShow(e);
            try
            {
                // Compares the screen that contains the owner with the screen that contains the
                // drop-down's location; for example, an owner on the first monitor and a drop-down
                // starting on the second swaps the direction from Right to Left.
                if (!Screen.FromControl(Owner).Equals(Screen.FromPoint(DropDownLocation)))
                {
                    // Use the original value or else a double change will occur.
                    if (!originalToolStripDropDownDirection.HasValue)
                        originalToolStripDropDownDirection = DropDownDirection;
                    DropDownDirection = originalToolStripDropDownDirection.Value == ToolStripDropDownDirection.Left ? ToolStripDropDownDirection.Right : ToolStripDropDownDirection.Left;
                }
            }
            catch
            {
                // Just in case this control is destroyed in the background
            }
        }

        private void DropDownOnItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Any click on a non-separator item resets the flag, so only a separator click keeps
            // the menu open.
            ignoreclick = e.ClickedItem is ToolStripSeparator;
        }

        private void DropDownClosing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            // Closing is cancelled only for an item click on a separator; other close reasons such
            // as losing focus still close the menu and clear isOpen.
            if (ignoreclick && e.CloseReason == ToolStripDropDownCloseReason.ItemClicked)
            {
                e.Cancel = true;
                return;
            }
            isOpen = false;
        }
    }
}
