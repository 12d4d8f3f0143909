/*
 * Shows a hidden find bar docked under a chat window's rich-text message box and searches that
 * box. Typing a term removes the yellow highlight of the previous term and paints one match of the
 * new term. Enter and the two buttons then step between matches with RichTextBox.Find, which also
 * selects each hit. The entry points share searchIndex, textFound and reverseSearch, setting or
 * resetting them before they call SearchRtb. ToggleSearch shows or hides the bar and uses a timer
 * stored on the form window to rescroll the message box and flush queued messages once the change
 * has taken effect.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AdiIRC.Properties;

namespace ZensaLix
{
    public sealed class SearchBox : Panel
    {
        #region Variables
        private IContainer components;
        private readonly PictureBox pictureBox;
        private readonly Label label1;
        private readonly InputBox textBox1;
        private readonly Button sbutton1;
        private readonly Button sbutton2;
        private readonly CheckBox checkbox1;
        /// <summary>
        /// When true, SearchRtb passes RichTextBoxFinds.Reverse. Enter and Find Next set it; a text
        /// change and Find Previous clear it.
        /// </summary>
        private bool reverseSearch;
        /// <summary>
        /// Set once a match has been located, after which SearchRtb steps relative to searchIndex.
        /// Only Search and a text change reset it; a failed Find leaves it true.
        /// </summary>
        private bool textFound;
        #endregion

        #region Overriged Methods
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                if (this.components != null)
                    this.components.Dispose();
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            this.components = new Container();
        }
        #endregion

        private readonly GUI.FormWindow formWindow;
        /// <summary>
        /// Position of the current match, or -1 after a failed Find. SearchRtb turns -1 into 0
        /// before its next step.
        /// </summary>
        private int searchIndex = -1;
        /// <summary>
        /// The term whose highlight ClearSearch removes.
        /// </summary>
        private string lastSearch = String.Empty;

        /// <summary>
        /// Lays out the close icon, label, input box, two buttons and match-case box left to right
        /// at fixed pixel positions. The bar starts hidden, and ToggleSearch is what shows it.
        /// </summary>
        public SearchBox(GUI.FormWindow formWindow)
        {
            this.formWindow = formWindow;
            pictureBox = new PictureBox();
            pictureBox.Image = Resources.close;
            label1 = new Label();
            pictureBox.Location = new Point(3, 6);
            pictureBox.Click += ToggleSearch;
            pictureBox.Cursor = Cursors.Hand;
            pictureBox.Size = new Size(16, 16);
            label1.AutoSize = true;
            label1.Location = new Point(23, 8);
            label1.Name = "label1";
            label1.Size = new Size(30, 13);
            label1.Text = Language.Find;
            textBox1 = new InputBox();
            textBox1.Location = new Point(53, 5);
            textBox1.Name = "searchbox";
            textBox1.Size = new Size(120, 20);
            textBox1.TextChanged += SearchTextChanged;
            // Key presses reported by NoDing go to SearchEnter, which acts only on Enter and
            // Escape.
            textBox1.NoDing += SearchEnter;
            sbutton1 = new Button();
            sbutton1.AutoSize = true;
            sbutton1.Location = new Point(177, 3);
            sbutton1.Name = "sbutton1";
            sbutton1.Size = new Size(75, 23);
            sbutton1.Text = Language.FindNext;
            sbutton1.UseVisualStyleBackColor = true;
            sbutton1.Click += SearchForward;
            sbutton2 = new Button();
            sbutton2.AutoSize = true;
            sbutton2.Location = new Point(255, 3);
            sbutton2.Name = "sbutton2";
            sbutton2.Size = new Size(80, 23);
            sbutton2.TabIndex = 4;
            sbutton2.Text = Language.FindPrevious;
            sbutton2.Click += SearchBackward;
            sbutton2.UseVisualStyleBackColor = true;
            checkbox1 = new CheckBox();
            checkbox1.AutoSize = true;
            checkbox1.Location = new Point(341, 7);
            checkbox1.Name = "checkBox1";
            checkbox1.Size = new Size(86, 17);
            checkbox1.Text = Language.ExactMatch;
            checkbox1.UseVisualStyleBackColor = true;
            Controls.Add(checkbox1);
            Controls.Add(sbutton2);
            Controls.Add(sbutton1);
            Controls.Add(textBox1);
            Controls.Add(label1);
            Controls.Add(pictureBox);
            Dock = DockStyle.Bottom;
            Location = new Point(0, 239);
            Name = "search";
            Size = new Size(489, 29);
            Visible = false;
            BackColor = SystemColors.Control;
            InitializeComponent();
        }

        /// <summary>
        /// Reads and writes the search input, so setting Text goes through the same box whose
        /// TextChanged handler resets the search.
        /// </summary>
        public override string Text
        {
            get { return textBox1.Text; }
            set { textBox1.Text = value; }
        }

        /// <summary>
        /// If assigning the text raises TextChanged, SearchTextChanged runs before SearchRtb. It
        /// clears reverseSearch and may set searchIndex and textFound from the new highlight, so
        /// SearchRtb then steps forward from that match.
        /// </summary>
        public void Search(string text)
        {
            this.reverseSearch = true;
            this.textFound = false;
            this.searchIndex = 0;
            this.textBox1.Text = text;
            this.SearchRtb();
        }

        /// <summary>
        /// Only sets the direction; nothing is searched until Enter or a button runs SearchRtb.
        /// </summary>
        public void Search2()
        {
            this.reverseSearch = true;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            this.textBox1.Focus();
            base.OnGotFocus(e);
        }

        /// <summary>
        /// ClearSearch must run before lastSearch is overwritten, because it uses the old term to
        /// find the highlight it removes.
        /// </summary>
        void SearchTextChanged(object sender, EventArgs e)
        {
            this.reverseSearch = false;
            this.textFound = false;
            this.searchIndex = 0;
            this.ClearSearch(false);
            this.lastSearch = this.textBox1.Text;
        }

        /// <summary>
        /// Finds one match of lastSearch with a Reverse Find from the text length and restores its
        /// background. With isMoving false and a non-empty term, it then paints a match of the
        /// current term yellow and makes it the current match.
        /// </summary>
        private void ClearSearch(bool isMoving)
        {
            int result;
            if (this.lastSearch.Length > 0)
            {
                result = this.formWindow.MessageBox.Find(this.lastSearch, this.formWindow.MessageBox.Text.Length, RichTextBoxFinds.Reverse);
                if (result != -1)
                {
                    formWindow.MessageBox.SelectionStart = result;
                    formWindow.MessageBox.SelectionLength = lastSearch.Length;
                    formWindow.MessageBox.SelectionBackColor = formWindow.MessageBox.BackColor;
                    // Drops the selection used to repaint, so the restored text is not left
                    // selected.
                    formWindow.MessageBox.DeselectAll();
                }
            }
            // Navigation passes true, so only the old highlight is removed and searchIndex is left
            // as it is.
            if (this.textBox1.Text.Length <= 0 || isMoving)
                return;
            result = this.formWindow.MessageBox.Find(this.textBox1.Text, this.formWindow.MessageBox.Text.Length, RichTextBoxFinds.Reverse);
            if (result == -1)
                return;
            this.formWindow.MessageBox.SelectionStart = result;
            this.formWindow.MessageBox.SelectionLength = this.textBox1.Text.Length;
            this.formWindow.MessageBox.SelectionBackColor = Color.Yellow;
            this.searchIndex = result;
            this.textFound = true;
            this.formWindow.MessageBox.Focus();
            this.textBox1.Focus();
        }

        void SearchForward(object sender, EventArgs e)
        {
            // Find Next runs the Reverse branch of SearchRtb.
            this.ClearSearch(true);
            this.reverseSearch = true;
            this.SearchRtb();
        }

        void SearchBackward(object sender, EventArgs e)
        {
            this.ClearSearch(true);
            // Find Previous runs the forward branch.
            this.reverseSearch = false;
            this.SearchRtb();
        }

        void SearchEnter(object sender, NoDingEventArgs k)
        {
            switch (k.Keys)
            {
                // Search
                case Keys.Enter:
                    // Same as Find Next; SearchRtb clears the old highlight itself.
                    reverseSearch = true;
                    SearchRtb();
                    break;
                case Keys.Escape:
                    this.ToggleSearch(this, EventArgs.Empty);
                    break;
            }
        }

        /// <summary>
        /// Before a first hit, the search starts at searchIndex + 1. After a hit, a forward step
        /// continues from searchIndex + 1, and a reverse step searches 0 to searchIndex - 1, so the
        /// current match is excluded.
        /// </summary>
        private void SearchRtb()
        {
            this.ClearSearch(true);

            // This makes a step wrap after a miss. In reverse, --0 gives -1 as the end, which Find
            // treats as the end of the text, so the search restarts from the last match. Forward,
            // ++0 starts again at 1.
            if (this.searchIndex == -1)
                this.searchIndex = 0;

            if (this.formWindow.MessageBox.Text.Length > 0 && (!String.IsNullOrEmpty(this.textBox1.Text)))
            {
                if (!this.textFound)
                {
                    if (!this.reverseSearch)
                    {
                        // From the initial 0 the search starts at 1. MatchCase is added when the
                        // exact-match box is checked.
                        this.searchIndex = this.formWindow.MessageBox.Find(this.textBox1.Text, ++this.searchIndex, this.checkbox1.Checked ? RichTextBoxFinds.MatchCase : 0);
                        if (this.searchIndex != -1)
                            this.textFound = true;
                    }
                    else
                    {
                        // Scans backward over the text after searchIndex, giving the match nearest
                        // the end.
                        this.searchIndex = formWindow.MessageBox.Find(this.textBox1.Text, ++this.searchIndex, this.checkbox1.Checked ? RichTextBoxFinds.Reverse | RichTextBoxFinds.MatchCase : RichTextBoxFinds.Reverse);
                        if (this.searchIndex != -1)
                            this.textFound = true;
                    }
                }
                else
                {
                    if (!this.reverseSearch)
                        this.searchIndex = this.formWindow.MessageBox.Find(this.textBox1.Text, ++this.searchIndex, this.checkbox1.Checked ? RichTextBoxFinds.MatchCase : 0);
                    else
                        searchIndex = formWindow.MessageBox.Find(textBox1.Text, 0, --this.searchIndex, this.checkbox1.Checked ? RichTextBoxFinds.Reverse | RichTextBoxFinds.MatchCase : RichTextBoxFinds.Reverse);
                }
            }
            // Focusing the message box shows the selection that Find made; after a miss, focus
            // stays where it was.
            if (this.searchIndex > -1)
                this.formWindow.MessageBox.Focus();
        }

        private void ToggleSearch(object sender, EventArgs e)
        {
            // The target visibility, captured by the tick handler.
            var vis = (this.Visible) ? false : true;

            // A pending timer is reused, and handlers added by earlier calls stay attached, each
            // testing its own vis.
            if (formWindow.ToggleTimer == null)
            {
                formWindow.ToggleTimer = new Timer();
            }

            formWindow.ToggleTimer.Interval = 100;
            formWindow.ToggleTimer.Tick += delegate
                                           {
                                               // Returns while exactly one of vis and Visible is
                                               // true, so the body runs only after Visible matches
                                               // the target.
                                               if (vis || this.Visible)
                                                   if (!vis || !this.Visible)
                                                       return;
                                               // Once one handler has cleared the shared timer, any
                                               // other attached handlers stop here.
                                               if (formWindow.ToggleTimer == null)
                                                   return;
                                               formWindow.ToggleTimer.Stop();
                                               formWindow.ToggleTimer.Enabled = false;
                                               formWindow.ToggleTimer = null;
                                               formWindow.ScrollUp();
                                               formWindow.ScrollBottom();
                                               if (!vis)
                                               {
                                                   formWindow.InputBox.Focus();
                                                   // Appends each queued RTF string at the end of the
                                                   // text, walking from the last index down, then
                                                   // empties the queue.
                                                   for (var i = formWindow.MessageQueue.Count - 1; i >= 0; i--)
                                                   {
                                                       formWindow.MessageBox.Select(formWindow.MessageBox.TextLength, 0);
                                                       formWindow.MessageBox.SelectedRtf = formWindow.MessageQueue[i];
                                                       formWindow.MessageBox.DoScroll = true;
                                                   }
                                                   formWindow.MessageQueue.Clear();
                                               }
                                               else
                                                   this.textBox1.Focus();
                                           };
            var pos = NativeMethods.GetScrollPos(formWindow.MessageBox.Handle, 1);
            int min, max;
            NativeMethods.GetScrollRange(formWindow.MessageBox.Handle, 1, out min, out max);
            // Example: pos 500, box height 300 and font height 13 give a bottom of 813, which
            // starts the timer when max is 800. Otherwise the timer is created here but not
            // started.
            var bottom = pos + formWindow.MessageBox.Height + formWindow.MessageBox.Font.Height;
            
            if (pos == 0 || bottom >= max)
            {
                formWindow.ToggleTimer.Enabled = true;
                formWindow.ToggleTimer.Start();
            }

            // DoScroll is cleared on both sides of the visibility change; in this class only the
            // queue flush sets it back to true.
            formWindow.MessageBox.DoScroll = false;
            this.Visible = (this.Visible) ? false : true;
            formWindow.MessageBox.DoScroll = false;
        }
    }
}
