/*
 * Shows a grid of saved highlights, one row per entry in Options.HighlightHistory, in a window
 * that can be docked in the main form or float on its own. The constructor registers the window
 * with the channel bar, sidebar and WindowControl, restores saved size, position and dock state,
 * and decides whether to show it at once; the Shown handler then fills the grid. Grid row indices
 * and HighlightHistory indices are kept aligned, so every removal or clear acts on both. A
 * right-click records the cell under the pointer for the Copy and Remove menu items, and clicking
 * a cell opens the matching chat window and searches it for the message text.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace ZensaLix.GUI
{
    public sealed partial class HighlightForm : FormWindow
    {
        /// <summary>
        /// Holds the Copy and Remove items; DataGridViewMouseUp shows it after recording selRow and
        /// selCol, which both items act on.
        /// </summary>
        private readonly ContextMenu contextMenu = new ContextMenu();
        public HighlightForm(MainForm mainForm)
        {
            MainForm = mainForm;
            // This Name is also the key under which the window is added to ChannelBar, Sidebar and
            // WindowControl.Windows; the saved-window entry uses the same text followed by '|'.
            Name = '\x03' + "highlight";
            InitializeComponent();

            Text = "HighlightForm";
            KeyPreview = true;
            // KeyPreview is set just above so these keys reach the form even while the grid has
            // focus.
            KeyDown += HighlightFormKeyDown;
            Shown += HighlightFormShown;
            Activated += MainForm.WindowControl.ChangeFocus;
            Resize += HighlightFormResize;
            // Disposed runs the private Close(object, EventArgs) handler, not Form.Close, so the
            // save and unregister steps happen however the form goes away.
            Disposed += Close;

            Text = "ZensaLix - " + Language.Highlights;
            // Manual placement lets the Location restored from saved settings take effect.
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(663, 187);
            MouseWheel += HighlightFormMouseWheel;

            // language setup.
            button2.Text = Language.Clear;
            button1.Text = Language.Close;
            channelUser.HeaderText = Language.ChannelUser;
            network.HeaderText = Language.Network;
            time.HeaderText = Language.Time;
            message.HeaderText = Language.Message;

            dataGridView.CellContentClick += DataGridView1CellContentClick;
            dataGridView.GotFocus += DataGridView1GotFocus;
            dataGridView.MouseUp += DataGridViewMouseUp;
            button1.Click += CloseHighlights;
            button2.Click += ClearHighlights;

            // context menu for highlight box.
            menuItem2.Text = Language.Copy;
            menuItem2.Click += CopyItem;
            contextMenu.MenuItems.Add(menuItem2);
            menuItem1.Text = Language.Remove;
            menuItem1.Click += DeleteItem;
            contextMenu.MenuItems.Add(menuItem1);

            // This local hides the form's WindowState property, so the code below writes
            // this.WindowState to reach the property; the local only carries the requested state
            // until it is applied.
            FormWindowState WindowState = FormWindowState.Normal;

            MainForm.ChannelBar.Add(Name, Name, Language.Highlights);
            MainForm.Sidebar.Add(Name, Name, Language.Highlights);
            MainForm.ChannelBar.ChangeFocus(Name);
            MainForm.Sidebar.ChangeFocus(Name);

            if (Options.SaveChannels && Options.SavedWindows.ContainsKey('\x03' + "highlight|"))
            {
                // The saved entry is state|height|width|x|y with an optional sixth field, e.g.
                // "normal|400|500|10|20|true" gives h=400, w=500, x=10, y=20 and a floating
                // window.
                string[] wPos = (Options.SavedWindows['\x03' + "highlight|"]).Split('|');
                int x = Tools.ToInt(wPos[3], -1);
                int y = Tools.ToInt(wPos[4], -1);
                int w = Tools.ToInt(wPos[2], -1);
                int h = Tools.ToInt(wPos[1], -1);
                // A state string that matches no case leaves the requested state at Normal.
                switch (wPos[0])
                {
                    case "normal":
                        WindowState = FormWindowState.Normal;
                        break;
                    case "minimized":
                        WindowState = FormWindowState.Minimized;
                        break;
                    case "maximized":
                        WindowState = FormWindowState.Maximized;
                        break;
                }
                Size = new Size(w, h);
                RealHeight = h;
                RealWidth = w;
                Location = new Point(x, y);
                RealLocation = new Point(x, y);

                // Only a sixth field equal to "true", compared without case, makes the window
                // float with its own taskbar button; otherwise it is docked in MainForm.
                if (wPos.Length > 5 && string.Compare(wPos[5], "true", true) == 0)
                {
                    // window is not docked.
                    MdiParent = null;
                    ShowInTaskbar = true;
                }
                else
                {
                    MdiParent = MainForm;
                }
            }
            else
            {
                // With no saved entry, only the Real size and location are set: 500 wide, 400
                // high, at the origin.
                RealHeight = 400;
                RealWidth = 500;
                RealLocation = new Point(0, 0);
            }

            // Checked first so a window already registered under this name is not added a second
            // time.
            if (!MainForm.WindowControl.Windows.ContainsKey(Name))
            {
                MainForm.WindowControl.Windows.Add(Name, this);
            }

            // A floating window is shown straight away, and its state is applied only after Show.
            if (MdiParent == null)
            {
                IsActivated = true;
                Show();
                this.WindowState = WindowState;
            }
            else
            {
                // A docked window saved as minimized is neither shown nor selected here.
                if (WindowState == FormWindowState.Minimized)
                {
                    IsActivated = false;
                }
                else
                {
                    this.WindowState = WindowState;
                    // While the main form is minimized the docked window is shown directly;
                    // otherwise WindowControl is asked to select it.
                    if (MainForm.WindowState == FormWindowState.Minimized)
                    {
                        IsActivated = true;
                        Show();
                    }
                    else
                    {
                        IsActivated = false;
                        MainForm.WindowControl.SelectedWindow = Name;
                    }
                }
            }
        }

        public DataGridView DataGridView
        {
            get
            {
                return dataGridView;
            }
        }

        /// <summary>
        /// -1 means no cell is recorded; DataGridViewMouseUp sets both from a right-click hit test.
        /// </summary>
        private int selCol = -1;
        private int selRow = -1;

        public void ScrollToBottom()
        {
            // Returns while the form itself has focus, leaving the view where it is.
            if (Focused) return;
            if (dataGridView.Rows.Count <= 0) return;
            // Selects the last row and makes it the first displayed row, i.e. scrolls to the end.
            dataGridView.Rows[dataGridView.Rows.Count - 1].Selected = true;
            dataGridView.FirstDisplayedScrollingRowIndex = dataGridView.Rows.IndexOf(dataGridView.Rows[dataGridView.Rows.Count-1]);
        }

        private void HighlightFormMouseWheel(object sender, MouseEventArgs e)
        {
            if (dataGridView.RowCount <= 0) return;
            // Moves exactly one row per wheel event whatever the Delta size, kept within 0 to
            // RowCount-1.
            if (e.Delta > 0)
            {
                if (dataGridView.FirstDisplayedScrollingRowIndex > 0)
                {
                    dataGridView.FirstDisplayedScrollingRowIndex--;
                }
            }
            else if (e.Delta < 0)
            {
                if (dataGridView.FirstDisplayedScrollingRowIndex < (dataGridView.RowCount-1))
                {
                    dataGridView.FirstDisplayedScrollingRowIndex++;
                }
            }
        }

        private void DataGridViewMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;
            DataGridView.HitTestInfo hit = dataGridView.HitTest(e.X, e.Y);
            // A click outside the rows yields -1, which makes Copy and Remove do nothing.
            selRow = hit.RowIndex;
            selCol = hit.ColumnIndex;
            contextMenu.Show(dataGridView, new Point(e.X, e.Y));
        }

        private void DeleteItem(object sender, EventArgs e)
        {
            // Removes the grid row first, then the history entry at the same index, so the two
            // lists stay aligned.
            if (selRow <= -1 || selRow >= dataGridView.Rows.Count) return;
            dataGridView.Rows.RemoveAt(selRow);
            if (selRow < Options.HighlightHistory.Count)
            {
                Options.HighlightHistory.RemoveAt(selRow);
            }
        }

        private void CopyItem(object sender, EventArgs e)
        {
            // Both indices must fall inside the grid, so a right-click on a header or empty area
            // copies nothing.
            if (selRow > -1 && selRow < dataGridView.Rows.Count && selCol > -1 && selCol < dataGridView.ColumnCount)
            {
                Tools.CopyClipboard(dataGridView.Rows[selRow].Cells[selCol].Value.ToString());
            }
        }

        private void DataGridView1GotFocus(object sender, EventArgs e)
        {
            Activate();
        }

        private void Close(object sender, EventArgs e)
        {
            // While the whole application is closing the option is left as it is, so the window's
            // open setting survives the exit.
            if (!MainForm.Isclosing)
            {
                Options.ToggleOption("CONF_openhighwin", "false", String.Empty, String.Empty);
            }
            MainForm.SaveWindow(this);
            MainForm.ToolStripMenuItem47.Checked = false;
            if (MainForm.WindowControl.Windows.ContainsKey(Name)) MainForm.WindowControl.Windows.Remove(Name);
            MainForm.WindowControl.RemoveDock(Name);
            // Clearing this reference after unregistering lets MainForm treat the highlight window
            // as closed.
            MainForm.HighlightForm = null;
        }

        private void HighlightFormShown(object sender, EventArgs e)
        {
            MainForm.ToolStripMenuItem47.Checked = true;
            // Each history entry is cast to string[] and its items fill the cells in column order:
            // time, network, channel/user, message.
            for (int i = 0; i < Options.HighlightHistory.Count; i++)
            {
                dataGridView.Rows.Add((string[])Options.HighlightHistory[i]);
            }
            ScrollToBottom();
        }

        private void HighlightFormResize(object sender, EventArgs e)
        {
            // hide window when its minimised.
            if (IsMdiChild && (WindowState == FormWindowState.Minimized))
            {
                Visible = false;
            }
        }

        private void HighlightFormKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
            else if (e.KeyCode == Keys.Delete)
            {
                // The grid disallows multi-select, so this loop removes at most the one selected
                // row, from both the grid and history.
                if (dataGridView.SelectedRows.Count > 0)
                {
                    for (int i = 0; i < dataGridView.SelectedRows.Count; i++)
                    {
                        int row = dataGridView.SelectedRows[i].Index;
                        if (row > -1 && row < dataGridView.Rows.Count)
                        {
                            dataGridView.Rows.RemoveAt(row);
                            if (row < Options.HighlightHistory.Count)
                            {
                                Options.HighlightHistory.RemoveAt(row);
                            }
                        }
                    }
                }
            }
            else if (e.Alt && e.KeyCode == Keys.Up)
            {
                e.SuppressKeyPress = true;
                // Alt+Up and Alt+Down change opacity in 0.05 steps and suppress the key so the
                // grid's selection does not move.
                Opacity += 0.05;
            }
            else if (e.Alt && e.KeyCode == Keys.Down)
            {
                e.SuppressKeyPress = true;
                Opacity -= 0.05;
            }
            else if (e.Control && e.KeyCode == Keys.D)
            {
                e.SuppressKeyPress = true;
                // Ctrl+D hands the window to WindowControl to switch between docked and floating.
                MainForm.WindowControl.AttachDetachWindow(Name);
            }
        }

        private void ClearHighlights(object sender, EventArgs e)
        {
            // Both lists are cleared together to keep their indices aligned.
            Options.HighlightHistory.Clear();
            dataGridView.Rows.Clear();
        }

        private void CloseHighlights(object sender, EventArgs e)
        {
            Close();
        }

        private void DataGridView1CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Uses the first selected row rather than the clicked cell's row; full-row select
            // makes these the same after a click.
            if (dataGridView.SelectedRows.Count <= 0) return;
            string network = dataGridView.SelectedRows[0].Cells[1].Value.ToString();
            string[] windowType = dataGridView.SelectedRows[0].Cells[2].Value.ToString().Split('/');
            string text = dataGridView.SelectedRows[0].Cells[3].Value.ToString();

            // With no '/' the prefix is '\x02' plus the lowercased name, e.g. "Abc" gives
            // "\x02abc"; with one, only the lowercased first part is used, e.g. "Abc/def" gives
            // "abc".
            string chanPrefix = '\x02' + windowType[0].ToLower();
            if (windowType.Length > 1)
            {
                chanPrefix = windowType[0].ToLower();
            }

            // Only the first server whose Network matches, ignoring case, is tried; the loop
            // breaks whether or not its window exists.
            foreach (Server server in MainForm.ServerControl.Servers.Values)
            {
                if (server == null) continue;
                if (string.Compare(server.Network, network, true) != 0) continue;
                // An absent key is treated the same as a registered null entry.
                string windowKey = chanPrefix + '¦' + server.Window.ToLower();
                FormWindow window = MainForm.WindowControl.Windows.ContainsKey(windowKey) ? MainForm.WindowControl.Windows[windowKey] : null;
                if (window == null) break;

                // A floating window is restored if minimized and activated otherwise.
                if (window.MdiParent == null)
                {
                    if (window.WindowState == FormWindowState.Minimized)
                    {
                        window.WindowState = FormWindowState.Normal;
                    }
                    else
                    {
                        window.Activate();
                    }
                }
                else
                {
                    // toggle display if this window is minimised
                    if (WindowState == FormWindowState.Minimized)
                    {
                        MainForm.MainFormToggleDisplay(this, EventArgs.Empty);
                    }
                    MainForm.WindowControl.SelectedWindow = chanPrefix + '¦' + server.Window.ToLower();
                }
                // After the window is brought up, its search box looks for the highlighted message
                // text.
                window.SearchBox.Search(text);
                break;
            }
        }
    }
}
