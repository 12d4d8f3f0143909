/*
 * A Panel that hosts one inner checked list control filling it, and forwards that control's data
 * binding, items, selection, check state, colours and events. Callers use the panel like a list
 * while the panel supplies the border. Properties and events declared with new hide the Panel
 * members of the same name, so code holding this type reaches the inner list instead.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;

namespace ZensaLix.GUI.Controls {
    internal class CustomCheckedListBox : Panel {
        private readonly CustomCheckedListBoxData customCheckedListBoxData;

        internal CustomCheckedListBox() : base() {
            // The panel itself has no border; any visible border comes from BorderStyle below.
            base.BorderStyle = BorderStyle.None;
            Margin = new Padding(0);
            customCheckedListBoxData = new CustomCheckedListBoxData();
            customCheckedListBoxData.Dock = DockStyle.Fill;
            // Turning off integral height lets the list fill the panel exactly instead of snapping
            // to whole item heights.
            customCheckedListBoxData.IntegralHeight = false;
            Controls.Add(customCheckedListBoxData);
        }

        internal int LastSelectedIndex {
            get {
                // Reads ListBox's non-public FocusedIndex through reflection. The result is the
                // item that last had focus, which can differ from SelectedIndex, and the call
                // relies on that non-public property existing at run time.
                return (int)typeof(ListBox).GetProperty("FocusedIndex", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(customCheckedListBoxData, null);
            }
        }

        internal ListBox CustomCheckedListBoxData {
            get { return customCheckedListBoxData; }
        }

        internal object DataSource {
            get { return customCheckedListBoxData.DataSource; }
            set { customCheckedListBoxData.DataSource = value; }
        }
        internal string DisplayMember {
            get { return customCheckedListBoxData.DisplayMember; }
            set { customCheckedListBoxData.DisplayMember = value; }
        }
        internal string ValueMember {
            get { return customCheckedListBoxData.ValueMember; }
            set { customCheckedListBoxData.ValueMember = value; }
        }
        internal bool DrawData {
            set { customCheckedListBoxData.DrawData = value; }
        }

        internal bool FormattingEnabled {
            get { return customCheckedListBoxData.FormattingEnabled; }
            set { customCheckedListBoxData.FormattingEnabled = value; }
        }

        internal bool CheckOnClick {
            get {
                return customCheckedListBoxData.CheckOnClick;
            }
            set {
                customCheckedListBoxData.CheckOnClick = value;
            }
        }

        /// <summary>
        /// Reads and sets the inner list's border. Choosing None gives the panel 1px of padding and
        /// a ControlLightLight background, so a thin line shows around the list. Any other style
        /// removes the padding and uses the Control colour.
        /// </summary>
        internal BorderStyle BorderStyle {
            get {
                return customCheckedListBoxData.BorderStyle;
            }
            set {
                if (value != customCheckedListBoxData.BorderStyle) {
                    customCheckedListBoxData.BorderStyle = value;
                    Padding = value == System.Windows.Forms.BorderStyle.None ? new Padding(1) : new Padding(0);
                    base.BackColor = value == System.Windows.Forms.BorderStyle.None ? Options.ThemeColors.ControlLightLight : Options.ThemeColors.Control;
                }
            }
        }

        /// <summary>
        /// Applies only to the inner list; the panel's own background is set only by the
        /// BorderStyle setter.
        /// </summary>
        internal new Color BackColor {
            get { return customCheckedListBoxData.BackColor; }
            set {
                customCheckedListBoxData.BackColor = value;
            }
        }

        internal new Color ForeColor {
            get { return customCheckedListBoxData.ForeColor; }
            set {
                customCheckedListBoxData.ForeColor = value;
            }
        }

        /// <summary>
        /// Sets both the panel and the list, so the panel stops taking input too. The getter
        /// reports the list's state.
        /// </summary>
        internal new bool Enabled {
            get { return customCheckedListBoxData.Enabled; }
            set {
                base.Enabled = value;
                customCheckedListBoxData.Enabled = value;
            }
        }

        internal bool Sorted {
            get { return customCheckedListBoxData.Sorted; }
            set { customCheckedListBoxData.Sorted = value; }
        }

        internal new ListBox.ObjectCollection Items { get { return customCheckedListBoxData.Items; } }
        internal new string Text { get { return customCheckedListBoxData.Text; } set { customCheckedListBoxData.Text = value; } }
        internal object SelectedItem { get { return customCheckedListBoxData.SelectedItem; } set { customCheckedListBoxData.SelectedItem = value; } }
        internal int SelectedIndex { get { return customCheckedListBoxData.SelectedIndex; } set { customCheckedListBoxData.SelectedIndex = value; } }
        internal SelectionMode SelectionMode { get { return customCheckedListBoxData.SelectionMode; } set { customCheckedListBoxData.SelectionMode = value; } }
        internal DrawMode DrawMode { get { return customCheckedListBoxData.DrawMode; } set { customCheckedListBoxData.DrawMode = value; } }
        internal ListBox.SelectedObjectCollection SelectedItems { get { return customCheckedListBoxData.SelectedItems; } }
        internal ListBox.SelectedIndexCollection SelectedIndices { get { return customCheckedListBoxData.SelectedIndices; } }
        internal CheckedListBox.CheckedItemCollection CheckedItems { get { return customCheckedListBoxData.CheckedItems; } }
        internal void SetItemCheckState(int index, CheckState state) { customCheckedListBoxData.SetItemCheckState(index, state); }
        internal void SetItemChecked(int index, bool state) { customCheckedListBoxData.SetItemChecked(index, state); }
        internal void ClearSelected() { customCheckedListBoxData.ClearSelected(); }

        /// <summary>
        /// Each forwarded event attaches the handler to the inner list, so the handler's sender is
        /// that list, not this panel.
        /// </summary>
        public event EventHandler GotFocus {
            add { customCheckedListBoxData.GotFocus += value; }
            remove { customCheckedListBoxData.GotFocus -= value; }
        }
        public event MouseEventHandler MouseDoubleClick {
            add { customCheckedListBoxData.MouseDoubleClick += value; }
            remove { customCheckedListBoxData.MouseDoubleClick -= value; }
        }
        public event EventHandler DoubleClick {
            add { customCheckedListBoxData.DoubleClick += value; }
            remove { customCheckedListBoxData.DoubleClick -= value; }
        }
        public event KeyEventHandler KeyDown {
            add { customCheckedListBoxData.KeyDown += value; }
            remove { customCheckedListBoxData.KeyDown -= value; }
        }
        public new event DrawItemEventHandler DrawItem {
            add { customCheckedListBoxData.DrawItem += value; }
            remove { customCheckedListBoxData.DrawItem -= value; }
        }
        public new event MeasureItemEventHandler MeasureItem {
            add { customCheckedListBoxData.MeasureItem += value; }
            remove { customCheckedListBoxData.MeasureItem -= value; }
        }
        internal Rectangle GetItemRectangle(int index) {
            return customCheckedListBoxData.GetItemRectangle(index);
        }
        public new event EventHandler SelectedIndexChanged {
            add { customCheckedListBoxData.SelectedIndexChanged += value; }
            remove { customCheckedListBoxData.SelectedIndexChanged -= value; }
        }
        public new event System.Windows.Forms.ItemCheckEventHandler ItemCheck {
            add { customCheckedListBoxData.ItemCheck += value; }
            remove { customCheckedListBoxData.ItemCheck -= value; }
        }
    }
}
