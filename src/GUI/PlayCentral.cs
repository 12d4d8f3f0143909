/*
 * Shows a tool window listing the play-file queue held by a PlayFileServer and lets the user pause
 * or resume playback, change each entry's delay in 100 ms steps, reorder entries, add new ones and
 * stop selected ones. Each list row is matched to the queue entry with the same index in
 * PlayFilesList, so every handler here reads or moves both by that shared index. Callers keep the
 * view in step through RemoveItem, UpdateText, AddItem and Clear. The move buttons pause and
 * restart entry 0 when it changes. Closing the window also closes any open add dialog and clears
 * the main form's PlayCentral reference.
 */
using ZensaLix.EventHandlers;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using static ZensaLix.IRC.Scripting.Classes.PlayFiles;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Constants = ZensaLix.Constants;

namespace ZensaLix.GUI
{
    internal sealed class PlayCentral : SavedWindow
    {
        // Note: Do not remove fields used by the designer otherwise control(s) state will not persist!
        private readonly PlayFileServer playFileServer;
        /// <summary>
        /// The one open AddPlayFile dialog, or null when none is open; its Closing handler sets
        /// this back to null.
        /// </summary>
        private AddPlayFile addPlayFile;
        private IContainer components;
        private Label label4;
        private ListView listView1;
        private CustomButton button1;
        private CustomButton button2;
        private CustomButton button3;
        private CustomButton button4;
        private CustomButton button5;
        private CustomButton button6;
        private CustomButton button7;
        private CustomButton button8;

        #region Constructor

        internal PlayCentral(Form owner, PlayFileServer playFileServer)
        {
            this.playFileServer = playFileServer;
            Owner = owner;
            InitializeComponent();
            Text = $@"{Constants.AppName} - {Language.PlayCentral}";

            label4.Text = string.Format("{0}:", Language.PlayQueue);
            // The label follows the server's pause state at the moment the window opens, and
            // Button1_Click keeps it in step after that.
            button1.Text = this.playFileServer.Pause ? Language.Resume : Language.Pause;
            button2.Text = @"+";
            button3.Text = @"-";
            button4.Text = Language.Up;
            button5.Text = Language.Down;
            button6.Text = Language.Add;
            button7.Text = Language.Stop;
            button8.Text = Language.Close;

            Shown += (sender, args) => TopMost = Strings.CheckTopMost(owner);
            Icon = Icons.MainIcon;
            Name = "\u0003playcentral|";
            // The centring code below runs after this call, so the Location it sets is the later
            // assignment.
            LoadSettings(Owner, true);
            KeyPreview = true;
            KeyDown += GlobalKeyDown.Down;
            Closed += OnEventsFormClosed;

            // Window needs to be moved to be in the center
            var loc = owner.PointToScreen(Point.Empty);
            // Centres the form over the owner, e.g. an 800-pixel-wide owner and a 365-pixel form
            // give (800 - 365) / 2 = 217 pixels from the owner's left screen edge; a form wider
            // than its owner gets a negative offset.
            loc.X += ((owner.Width - Width) / 2);
            loc.Y += ((owner.Height - Height) / 2);
            Location = loc;

            // These buttons act on the selection, so they start disabled, and
            // ListView1OnItemSelectionChanged enables them.
            button2.Enabled = false;
            button3.Enabled = false;
            button4.Enabled = false;
            button5.Enabled = false;
            button7.Enabled = false;
            listView1.FullRowSelect = true;
            listView1.HideSelection = false;
            listView1.ItemSelectionChanged += ListView1OnItemSelectionChanged;
            listView1.MultiSelect = true;
            // The image order gives indexes 0 to 3, which are the values GetIcon returns.
            listView1.SmallImageList = new ImageList();
            listView1.SmallImageList.Images.Add(Icons.ServerConnected);
            listView1.SmallImageList.Images.Add(Icons.ChannelIcon);
            listView1.SmallImageList.Images.Add(Icons.PrivIcon);
            listView1.SmallImageList.Images.Add(Icons.CustomIcon);
            // With no sorting and no sorter, row order stays equal to queue order, which the
            // index-based handlers depend on.
            listView1.Sorting = SortOrder.None;
            listView1.ListViewItemSorter = null;
            listView1.LabelEdit = false;
            listView1.View = View.List;

            for (var i = 0; i < this.playFileServer.PlayFilesList.Count; i++)
            {
                listView1.Items.Add(GetItem(this.playFileServer.PlayFilesList[i]));
            }

            SetDarkModeColors();
        }

        #endregion

        #region Public Methods

        internal PlayFileServer PlayFileServer
        {
            get { return playFileServer; }
        }

        /// <summary>
        /// Drops the top row and does nothing on an empty list.
        /// </summary>
        internal void RemoveItem()
        {
            if (listView1.Items.Count > 0)
            {
                listView1.Items.RemoveAt(0);
            }
        }

        /// <summary>
        /// Only the top row is refreshed; other rows keep their text until a button handler or a
        /// rebuild rewrites it.
        /// </summary>
        internal void UpdateText(PlayFileItem item)
        {
            if (listView1.Items.Count > 0)
            {
                listView1.Items[0].Text = GetText(item);
            }
        }

        /// <summary>
        /// When first is true the row goes to the top; otherwise it is appended.
        /// </summary>
        internal void AddItem(PlayFileItem newItem, bool first)
        {
            if (first)
            {
                listView1.Items.Insert(0, GetItem(newItem));
            }
            else
            {
                listView1.Items.Add(GetItem(newItem));
            }
        }

        internal void Clear()
        {
            listView1.Items.Clear();
        }

        #endregion

        private void ListView1OnItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // The +, - and Stop buttons work on any number of selected rows, but Up and Down move
            // only SelectedItems[0], so they need exactly one.
            button2.Enabled = listView1.SelectedItems.Count > 0;
            button3.Enabled = listView1.SelectedItems.Count > 0;
            button4.Enabled = listView1.SelectedItems.Count == 1;
            button5.Enabled = listView1.SelectedItems.Count == 1;
            button7.Enabled = listView1.SelectedItems.Count > 0;
        }

        private void OnEventsFormClosed(object sender, EventArgs e)
        {
            if (addPlayFile != null) addPlayFile.Close();
            Options.Options.MainForm.PlayCentral = null;
        }

        private void Button8_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Flips the server-wide Pause flag and sets the button to offer the opposite action.
        /// </summary>
        private void Button1_Click(object sender, EventArgs e)
        {
            if (playFileServer.Pause)
            {
                playFileServer.Pause = false;
                button1.Text = Language.Pause;
            }
            else
            {
                playFileServer.Pause = true;
                button1.Text = Language.Resume;
            }
        }

        private void Button2_Click(object sender, EventArgs e)
        {
            // Selected rows are matched to entries by row index into a copy of the queue; a row
            // whose index falls outside the copy is skipped. A delay of 250 becomes 350.
            var temp = new PlayFileItem[playFileServer.PlayFilesList.Count];
            playFileServer.PlayFilesList.CopyTo(temp);
            for (var i = 0; i < listView1.SelectedItems.Count; i++)
            {
                var index = listView1.SelectedItems[i].Index;
                if (index > -1 && index < temp.Length)
                {
                    temp[index].SetInterval(temp[index].Delay + 100);
                    listView1.SelectedItems[i].Text = GetText(temp[index]);
                }
            }
        }

        private void Button3_Click(object sender, EventArgs e)
        {
            var temp = new PlayFileItem[playFileServer.PlayFilesList.Count];
            playFileServer.PlayFilesList.CopyTo(temp);
            for (var i = 0; i < listView1.SelectedItems.Count; i++)
            {
                var index = listView1.SelectedItems[i].Index;
                if (index > -1 && index < temp.Length)
                {
                    // Clamps at zero, e.g. a delay of 50 becomes -50 and then 0.
                    var delay = temp[index].Delay - 100;
                    if (delay < 0) delay = 0;
                    temp[index].SetInterval(delay);
                    listView1.SelectedItems[i].Text = GetText(temp[index]);
                }
            }
        }

        private void Button4_Click(object sender, EventArgs e)
        {
            // Pause the current line to prevent it from hitting null when it's moved to the top
            // Line will restarted when it's placed at the top

            if (listView1.SelectedItems.Count < 1) return;
            var item = listView1.SelectedItems[0];
            var index = item.Index;
            // Row 0 cannot move up, and this also returns on an index of -1.
            if (index < 1) return; // Can't move up if it's already first..
            // Moving the second row to the top replaces entry 0, e.g. [A,B,C] with B selected: A
            // is paused, B is taken out and put back at 0 giving [B,A,C], then B is started.
            if (index == 1) // Second item being moved to the top
            {
                if (playFileServer.PlayFilesList.Count > 1)
                {
                    playFileServer.PlayFilesList[0].Pause(true); // Pause the file before modifying
                    var temp = playFileServer.PlayFilesList[index];
                    playFileServer.PlayFilesList.Remove(temp);
                    playFileServer.PlayFilesList.Insert(0, temp);
                    playFileServer.PlayFilesList[0].Start(); // Resume the file after modifying
                }
            }
            else if (index < playFileServer.PlayFilesList.Count)
            {
                var temp = playFileServer.PlayFilesList[index];
                playFileServer.PlayFilesList.Remove(temp);
                playFileServer.PlayFilesList.Insert(index - 1, temp);
            }

            // The same ListViewItem is taken out and put back one place higher.
            listView1.Items.Remove(item);
            listView1.Items.Insert(index - 1, item);
        }

        private void Button5_Click(object sender, EventArgs e)
        {
            // See note in Button4_Click
            if (listView1.SelectedItems.Count < 1) return;
            var item = listView1.SelectedItems[0];
            var index = item.Index;
            // The last row cannot move down.
            if (index == listView1.Items.Count - 1) return; // Can't move down if it's already last..
            // Moving the top row down, e.g. [A,B,C]: A is paused, moved to index 1 giving [B,A,C],
            // and the new entry 0, B, is started.
            if (index == 0) // First element being moved down
            {
                if (playFileServer.PlayFilesList.Count > 1) // If there is more than 1 item then move it..
                {
                    playFileServer.PlayFilesList[0].Pause(true); // Pause the file before modifying
                    var temp = playFileServer.PlayFilesList[index];
                    playFileServer.PlayFilesList.Remove(temp);
                    playFileServer.PlayFilesList.Insert(1, temp);
                    playFileServer.PlayFilesList[0].Start(); // Resume the file after modifying
                }
            }
            else if (index < playFileServer.PlayFilesList.Count)
            {
                var temp = playFileServer.PlayFilesList[index];
                playFileServer.PlayFilesList.Remove(temp);
                playFileServer.PlayFilesList.Insert(index + 1, temp);
            }

            listView1.Items.Remove(item);
            listView1.Items.Insert(index + 1, item);
        }

        private void Button6_Click(object sender, EventArgs e)
        {
            // Only one add dialog exists at a time; a second click brings the open one to the
            // front.
            if (addPlayFile != null)
            {
                addPlayFile.Activate();
                return;
            }
            addPlayFile = new AddPlayFile(this, playFileServer.Server);
            // Clearing the field on Closing lets the next click create a new dialog.
            addPlayFile.Closing += (a, b) => addPlayFile = null;
            addPlayFile.Show(this);
        }

        private void Button7_Click(object sender, EventArgs e)
        {
            // Entries are stopped first, while row indexes still match queue indexes, and only
            // then are the rows removed.
            var temp = new PlayFileItem[playFileServer.PlayFilesList.Count];
            playFileServer.PlayFilesList.CopyTo(temp);
            for (var i = 0; i < listView1.SelectedItems.Count; i++)
            {
                if (listView1.SelectedItems[i].Index > -1 && listView1.SelectedItems[i].Index < temp.Length) temp[listView1.SelectedItems[i].Index].Stop(false);
            }

            foreach (ListViewItem item in listView1.SelectedItems)
            {
                listView1.Items.Remove(item);
            }
        }

        /// <summary>
        /// Maps a window to an image index: no window gives 0, Channel 1, Private or Chat 2, Custom
        /// 3, and any other type 0.
        /// </summary>
        private static int GetIcon(FormWindow formWindow)
        {
            if (formWindow == null) return 0;
            switch (formWindow.WindowType)
            {
                case WindowType.Channel:
                    return 1;
                case WindowType.Private:
                case WindowType.Chat:
                    return 2;
                case WindowType.Custom:
                    return 3;
            }
            return 0;
        }

        private static ListViewItem GetItem(PlayFileItem item)
        {
            // The icon comes from the window found by the entry's window name and server, so an
            // entry whose window is not found shows icon 0.
            return new ListViewItem(GetText(item))
            {
                ImageIndex = GetIcon(WindowControl.FindWindow(item.Window, item.Server))
            };
        }

        private static string GetText(PlayFileItem item)
        {
            // Builds e.g. "#a 3/10, 200ms, " followed by the file path with any leading dots and
            // slashes trimmed off, where 3 is Pos, 10 the line count and 200 the delay.
            return item.Window + " " + item.Pos + @"/" + item.Lines.Count + @", " + item.Delay + @"ms, " + Files.ReplacePath(item.Filename).TrimStart('.', '\\', '/');
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the designer container's components before the base form is disposed.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The list is anchored on all four sides so it grows with the window, while the buttons
        /// are anchored top-right and keep their place against the right edge.
        /// </summary>
        private void InitializeComponent()
        {
            label4 = new Label();
            listView1 = new ListView();
            button1 = new CustomButton();
            button2 = new CustomButton();
            button3 = new CustomButton();
            button4 = new CustomButton();
            button5 = new CustomButton();
            button6 = new CustomButton();
            button7 = new CustomButton();
            button8 = new CustomButton();
            SuspendLayout();
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(12, 6);
            label4.Name = "label4";
            label4.Size = new Size(63, 13);
            label4.TabIndex = 0;
            // 
            // listView1
            // 
            listView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listView1.HideSelection = false;
            listView1.Location = new Point(15, 22);
            listView1.Name = "listView1";
            listView1.Size = new Size(253, 231);
            listView1.TabIndex = 1;
            listView1.UseCompatibleStateImageBehavior = false;
            // 
            // button1
            // 
            button1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            button1.Location = new Point(278, 22);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 2;
            button1.UseVisualStyleBackColor = true;
            button1.Click += Button1_Click;
            // 
            // button2
            // 
            button2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            button2.Location = new Point(282, 61);
            button2.Name = "button2";
            button2.Size = new Size(28, 23);
            button2.TabIndex = 3;
            button2.UseVisualStyleBackColor = true;
            button2.Click += Button2_Click;
            // 
            // button3
            // 
            button3.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            button3.Location = new Point(321, 61);
            button3.Name = "button3";
            button3.Size = new Size(28, 23);
            button3.TabIndex = 4;
            button3.UseVisualStyleBackColor = true;
            button3.Click += Button3_Click;
            // 
            // button4
            // 
            button4.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            button4.Location = new Point(278, 95);
            button4.Name = "button4";
            button4.Size = new Size(75, 23);
            button4.TabIndex = 5;
            button4.UseVisualStyleBackColor = true;
            button4.Click += Button4_Click;
            // 
            // button5
            // 
            button5.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            button5.Location = new Point(278, 124);
            button5.Name = "button5";
            button5.Size = new Size(75, 23);
            button5.TabIndex = 6;
            button5.UseVisualStyleBackColor = true;
            button5.Click += Button5_Click;
            // 
            // button6
            // 
            button6.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            button6.Location = new Point(278, 163);
            button6.Name = "button6";
            button6.Size = new Size(75, 23);
            button6.TabIndex = 7;
            button6.UseVisualStyleBackColor = true;
            button6.Click += Button6_Click;
            // 
            // button7
            // 
            button7.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            button7.Location = new Point(278, 192);
            button7.Name = "button7";
            button7.Size = new Size(75, 23);
            button7.TabIndex = 8;
            button7.UseVisualStyleBackColor = true;
            button7.Click += Button7_Click;
            // 
            // button8
            // 
            button8.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            button8.Location = new Point(278, 230);
            button8.Name = "button8";
            button8.Size = new Size(75, 23);
            button8.TabIndex = 9;
            button8.UseVisualStyleBackColor = true;
            button8.Click += Button8_Click;
            // 
            // PlayCentral
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(365, 265);
            Controls.Add(button8);
            Controls.Add(button7);
            Controls.Add(button6);
            Controls.Add(button5);
            Controls.Add(button4);
            Controls.Add(button3);
            Controls.Add(button2);
            Controls.Add(button1);
            Controls.Add(listView1);
            Controls.Add(label4);
            ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "PlayCentral";
            StartPosition = FormStartPosition.Manual;
            Text = "PlayCentral";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
