/*
 * Edits an ordered list of tab-color rules (TabColorItem) shown in an owner-drawn list box. Row i
 * of the list box always stands for tabColorItems[i]: UpdateItems rebuilds the text from the list,
 * and the draw handler looks up colors in tabColorItems at the same index. Every change to the
 * list therefore has to be followed by UpdateItems. Add and edit open an AddEditTabColor window
 * that receives this tab and a row index, with -1 for a new rule. Delete and the move buttons
 * change tabColorItems directly and then refresh. The useTabColors checkbox and the item count
 * decide which buttons are enabled.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.Options;
using ZensaLix.IRC.Client;

namespace ZensaLix.GUI.OptionPanels.TabColorsTabs {
    internal class TabColorsTab : Controls.NewTabControl.Tab {

        #region Fields (12) 

        /// <summary>
        /// The setter swaps the reference without touching the list box, so the caller must run
        /// UpdateItems afterwards or drawing will index the wrong list.
        /// </summary>
        private List<TabColorItem> tabColorItems = new List<TabColorItem>();
        /// <summary>
        /// At most one add/edit window is kept; opening another one closes the previous window
        /// first.
        /// </summary>
        private AddEditTabColor addEditTabColor;
        /// <summary>
        /// Indexed palette used when a rule has no RGB color; a rule's Color or BackColor value of
        /// 0 or more is an index into this list.
        /// </summary>
        private readonly List<Color> colors;
        private IContainer components;
        private Controls.CustomButton down;
        private Controls.CustomButton up;
        private Controls.CustomButton delete;
        private Controls.CustomButton edit;
        private Controls.CustomButton add;
        private Controls.CustomListBox listBox1;
        private TableLayoutPanel tableLayoutPanel2;
        private Controls.CustomCheckBox useTabColors;

        #endregion Fields 

        #region Constructors (1) 

        internal TabColorsTab() {
            AutoScroll = true;
            InitializeComponent();
            // Built once here, so a later change to ColorOptions does not reach this tab until a
            // new one is constructed.
            colors = IRC.Client.Messages.ExtractMessageColors(ColorOptions.Colors, Color.Empty, ColorOptions.UseRgbColors);
            add.Text = Language.Add;
            edit.Text = Language.Edit;
            delete.Text = Language.Delete;
            up.Text = Language.Up;
            down.Text = Language.Down;
            useTabColors.Text = Language.EnableTabColors;
            add.Click += AddColor;
            edit.Click += EditColor;
            delete.Click += DeleteColor;
            up.Click += MoveUp;
            down.Click += MoveDown;
            // MultiExtended allows Ctrl+A and multi-row delete; OwnerDrawVariable is what makes
            // the MeasureItem and DrawItem handlers run.
            listBox1.SelectionMode = SelectionMode.MultiExtended;
            listBox1.DrawMode = DrawMode.OwnerDrawVariable;
            listBox1.DrawItem += ListBox1OnDrawItem;
            listBox1.DoubleClick += ListBox1OnDoubleClick;
            listBox1.KeyDown += ListBox1OnKeyDown;
            listBox1.MeasureItem += ListBox1OnMeasureItem;
            // Every button starts disabled. Only the CheckedChanged handler below enables add;
            // UpdateItems never changes it.
            add.Enabled = false;
            edit.Enabled = false;
            delete.Enabled = false;
            up.Enabled = false;
            down.Enabled = false;
            // Edit and delete need at least one rule, while reordering needs two. With the box
            // checked and a single rule, edit and delete are enabled but up and down are not.
            useTabColors.CheckedChanged += (a, b) => {
                add.Enabled = useTabColors.Checked;
                edit.Enabled = useTabColors.Checked && listBox1.Items.Count > 0;
                delete.Enabled = useTabColors.Checked && listBox1.Items.Count > 0;
                up.Enabled = useTabColors.Checked && listBox1.Items.Count > 1;
                down.Enabled = useTabColors.Checked && listBox1.Items.Count > 1;
            };
        }

        #endregion Constructors 

        #region Properties (2) 

        internal List<TabColorItem> TabColorItems {
            get { return tabColorItems; }
            set { tabColorItems = value; }
        }

        internal Controls.CustomCheckBox UseTabColors { get { return useTabColors; } }

        #endregion Properties 

        #region Methods (12) 

        /// <summary>
        /// The label is the mask, or "Any nick" when the mask is empty, with the localized auto
        /// word in parentheses for random-color rules. For example, an empty mask that is not
        /// random gives "Any nick" once the trailing space is trimmed. An index of -1 leaves
        /// nothing selected.
        /// </summary>
        internal void UpdateItems(int index) {
            listBox1.Items.Clear();
            for (var i = 0; i < tabColorItems.Count; i++) {
                var str = !string.IsNullOrEmpty(tabColorItems[i].Mask) ? tabColorItems[i].Mask + " " : "Any nick ";
                if (tabColorItems[i].RandomColor) {
                    str += "(" + Language.Auto + ") ";
                }
                listBox1.Items.Add(str.Trim());
            }
            if (index > -1) {
                // Setting SelectedIndex replaces any multi-selection with this single row.
                listBox1.SelectedIndex = index;
            }
            edit.Enabled = useTabColors.Checked && listBox1.Items.Count > 0;
            delete.Enabled = useTabColors.Checked && listBox1.Items.Count > 0;
            up.Enabled = useTabColors.Checked && listBox1.Items.Count > 1;
            down.Enabled = useTabColors.Checked && listBox1.Items.Count > 1;
        }

        private void ListBox1OnMeasureItem(object sender, MeasureItemEventArgs e) {
            // Every row has the same height, the height of the list box font.
            e.ItemHeight = listBox1.Font.Height;
        }

        /// <summary>
        /// Color precedence for each side: a selected row uses the theme highlight colors, then a
        /// non-empty RGB string wins, then a random rule or a negative index falls back to the list
        /// defaults, and otherwise the palette entry at that index is used.
        /// </summary>
        private void ListBox1OnDrawItem(object sender, DrawItemEventArgs e) {
            e.DrawBackground();
            var focused = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
            var index = e.Index;
            // e.Index can be -1, for example when the list is empty; only the focus rectangle is
            // drawn then.
            if (index >= 0 && index < listBox1.Items.Count) {
                var itemText = listBox1.Items[index].ToString();
                Color backColor;
                if (focused) {
                    backColor = ThemeColors.Highlight;
                } else if (!string.IsNullOrEmpty(tabColorItems[index].RgbBackColor)) {
                    backColor = tabColorItems[index].GetRgbBackColor();
                } else if (tabColorItems[index].RandomColor || tabColorItems[index].BackColor <= -1) {
                    backColor = listBox1.BackColor;
                } else {
                    backColor = colors[tabColorItems[index].BackColor];
                }
                using (var backBrush = new SolidBrush(backColor)) {
                    e.Graphics.FillRectangle(backBrush, e.Bounds);
                }
                Color foreColor;
                if (focused) {
                    foreColor = ThemeColors.HighlightText;
                } else if (!string.IsNullOrEmpty(tabColorItems[index].RgbColor)) {
                    foreColor = tabColorItems[index].GetRgbColor();
                } else if (tabColorItems[index].RandomColor || tabColorItems[index].Color <= -1) {
                    foreColor = ThemeColors.WindowText;
                } else {
                    foreColor = colors[tabColorItems[index].Color];
                }
                using (var foreBrush = new SolidBrush(foreColor)) {
                    // The text is drawn at the row's own rectangle in the regular style of the
                    // list box font.
                    e.Graphics.DrawString(itemText, new Font(e.Font.Name, e.Font.Size, FontStyle.Regular), foreBrush, listBox1.GetItemRectangle(index).Location);
                }
            }
            e.DrawFocusRectangle();
        }

        private void AddColor(object sender, System.EventArgs e) {
            if (addEditTabColor != null) {
                addEditTabColor.Close();
            }
            // -1 asks the dialog for a new rule. This window is owned by the tab, while the edit
            // window is owned by MainForm.GetTopForm.
            addEditTabColor = new AddEditTabColor(this, -1);
            addEditTabColor.Show(this);
        }

        private void EditColor(object sender, System.EventArgs e) {
            if (listBox1.Items.Count == 0) {
                return;
            }
            if (addEditTabColor != null) {
                addEditTabColor.Close();
            }
            // Passes the first selected row, which is -1 when nothing is selected.
            addEditTabColor = new AddEditTabColor(this, listBox1.Items.Count == 0 ? -1 : listBox1.SelectedIndex);
            addEditTabColor.Show(MainForm.GetTopForm(FindForm()));
        }

        private void DeleteColor(object sender, System.EventArgs e) {
            if (listBox1.SelectedIndices.Count == 0) {
                return;
            }
            var lastIndex = listBox1.LastSelectedIndex;
            // SelectedIndices is in ascending order, so removing from the end keeps the earlier
            // indices valid while rows disappear.
            for (var i = listBox1.SelectedIndices.Count - 1; i >= 0; i--) {
                tabColorItems.RemoveAt(listBox1.SelectedIndices[i]);
            }
            // Moves lastIndex down until it is a valid index. With five rules and rows 3 and 4
            // selected (4 last), three remain, lastIndex goes 4→3→2, and row 2 is selected. If no
            // rules remain, it ends at -1.
            for (; lastIndex >= tabColorItems.Count; lastIndex--) {
            }
            if (lastIndex > -1 && tabColorItems.Count > 0 && lastIndex < tabColorItems.Count) {
                UpdateItems(lastIndex);
            } else {
                // Falls back to the first row, or to no selection when the list is empty.
                UpdateItems(tabColorItems.Count == 0 ? -1 : 0);
            }
        }

        /// <summary>
        /// Swaps the selected rule with the one above it and reselects it at its new position. With
        /// several rows selected, only the first one moves.
        /// </summary>
        private void MoveUp(object sender, System.EventArgs e) {
            if (listBox1.Items.Count == 0) {
                return;
            }
            if (listBox1.SelectedIndex - 1 < 0) {
                return;
            }
            // SelectedIndex is still valid during the swap because the list box is not rebuilt
            // until UpdateItems runs.
            var colorItem = tabColorItems[listBox1.SelectedIndex];
            tabColorItems[listBox1.SelectedIndex] = tabColorItems[listBox1.SelectedIndex - 1];
            tabColorItems[listBox1.SelectedIndex - 1] = colorItem;
            UpdateItems(listBox1.SelectedIndex - 1);
        }

        private void MoveDown(object sender, System.EventArgs e) {
            if (listBox1.Items.Count == 0) {
                return;
            }
            // The bottom row cannot move down.
            if (listBox1.SelectedIndex + 1 >= listBox1.Items.Count) {
                return;
            }
            var colorItem = tabColorItems[listBox1.SelectedIndex];
            tabColorItems[listBox1.SelectedIndex] = tabColorItems[listBox1.SelectedIndex + 1];
            tabColorItems[listBox1.SelectedIndex + 1] = colorItem;
            UpdateItems(listBox1.SelectedIndex + 1);
        }

        private void ListBox1OnDoubleClick(object sender, System.EventArgs e) {
            if (listBox1.SelectedIndex <= -1) {
                return;
            }
            EditColor(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Ctrl+A selects every row and Delete removes the selection. Handled and SuppressKeyPress
        /// keep the list box from also processing these keys. After Ctrl+A, the Delete check
        /// returns early because the key code is A.
        /// </summary>
        private void ListBox1OnKeyDown(object sender, KeyEventArgs e) {
            if (e.Modifiers == Keys.Control && e.KeyCode == Keys.A) {
                e.Handled = true;
                e.SuppressKeyPress = true;
                foreach (var item in listBox1.Items) {
                    listBox1.SelectedItems.Add(item);
                }
            }
            if (e.KeyCode != Keys.Delete) {
                return;
            }
            e.Handled = true;
            e.SuppressKeyPress = true;
            DeleteColor(listBox1, System.EventArgs.Empty);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Row 4 of the layout has a fixed height of 20 pixels, which leaves a gap between the
        /// delete button and the up/down buttons.
        /// </summary>
        private void InitializeComponent() {
            down = new Controls.CustomButton();
            up = new Controls.CustomButton();
            delete = new Controls.CustomButton();
            edit = new Controls.CustomButton();
            add = new Controls.CustomButton();
            listBox1 = new Controls.CustomListBox();
            useTabColors = new Controls.CustomCheckBox();
            tableLayoutPanel2 = new TableLayoutPanel();
            tableLayoutPanel2.SuspendLayout();
            SuspendLayout();
            // 
            // down
            // 
            down.AutoSize = true;
            down.Enabled = false;
            down.Location = new Point(249, 159);
            down.Name = "down";
            down.Size = new Size(75, 23);
            down.TabIndex = 8;
            down.UseVisualStyleBackColor = true;
            // 
            // up
            // 
            up.AutoSize = true;
            up.Enabled = false;
            up.Location = new Point(249, 130);
            up.Name = "up";
            up.Size = new Size(75, 23);
            up.TabIndex = 7;
            up.UseVisualStyleBackColor = true;
            // 
            // delete
            // 
            delete.AutoSize = true;
            delete.Enabled = false;
            delete.Location = new Point(249, 81);
            delete.Name = "delete";
            delete.Size = new Size(75, 23);
            delete.TabIndex = 6;
            delete.UseVisualStyleBackColor = true;
            // 
            // edit
            // 
            edit.AutoSize = true;
            edit.Enabled = false;
            edit.Location = new Point(249, 52);
            edit.Name = "edit";
            edit.Size = new Size(75, 23);
            edit.TabIndex = 5;
            edit.UseVisualStyleBackColor = true;
            // 
            // add
            // 
            add.AutoSize = true;
            add.Location = new Point(249, 23);
            add.Name = "add";
            add.Size = new Size(75, 23);
            add.TabIndex = 4;
            add.UseVisualStyleBackColor = true;
            // 
            // listBox1
            // 
            tableLayoutPanel2.SetColumnSpan(listBox1, 3);
            listBox1.Dock = DockStyle.Fill;
            listBox1.Location = new Point(6, 26);
            listBox1.Margin = new Padding(6);
            listBox1.Name = "listBox1";
            tableLayoutPanel2.SetRowSpan(listBox1, 6);
            listBox1.Size = new Size(234, 156);
            listBox1.TabIndex = 3;
            listBox1.FormattingEnabled = true;
            // 
            // tableLayoutPanel2
            // 
            tableLayoutPanel2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tableLayoutPanel2.AutoSize = true;
            tableLayoutPanel2.ColumnCount = 4;
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel2.Controls.Add(useTabColors, 0, 0);
            tableLayoutPanel2.Controls.Add(listBox1, 0, 1);
            tableLayoutPanel2.Controls.Add(down, 2, 6);
            tableLayoutPanel2.Controls.Add(up, 2, 5);
            tableLayoutPanel2.Controls.Add(delete, 2, 3);
            tableLayoutPanel2.Controls.Add(add, 2, 1);
            tableLayoutPanel2.Controls.Add(edit, 2, 2);
            tableLayoutPanel2.Location = new Point(0, 0);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            tableLayoutPanel2.RowCount = 7;
            tableLayoutPanel2.RowStyles.Add(new RowStyle());
            tableLayoutPanel2.RowStyles.Add(new RowStyle());
            tableLayoutPanel2.RowStyles.Add(new RowStyle());
            tableLayoutPanel2.RowStyles.Add(new RowStyle());
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            tableLayoutPanel2.RowStyles.Add(new RowStyle());
            tableLayoutPanel2.RowStyles.Add(new RowStyle());
            tableLayoutPanel2.Size = new Size(327, 188);
            tableLayoutPanel2.TabIndex = 0;
            // 
            // useTabColors
            // 
            useTabColors.Anchor = AnchorStyles.Left;
            useTabColors.AutoSize = true;
            useTabColors.Location = new Point(3, 3);
            useTabColors.Name = "useTabColors";
            useTabColors.Size = new Size(15, 14);
            useTabColors.TabIndex = 0;
            useTabColors.UseVisualStyleBackColor = true;
            // 
            // TabColorsTab
            // 
            Controls.Add(tableLayoutPanel2);
            Name = "TabColorsTab";
            Size = new Size(331, 193);
            tableLayoutPanel2.ResumeLayout(false);
            tableLayoutPanel2.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion Methods 
    }
}
