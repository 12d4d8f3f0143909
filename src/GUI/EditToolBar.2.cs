/*
 * A tool window for editing the main toolbar's layout. The constructor adds to this window's own
 * strip each of the main toolbar's 22 numbered buttons that the main toolbar does not currently
 * hold. Escape closes the window, and Alt+Up or Alt+Down changes its opacity. When the window
 * handle is destroyed, this strip is emptied first, and only then is the main toolbar's item order
 * saved as a '¦'-joined list of item names under "CONF_tbitems". Last, the main form's reference
 * to this window is cleared.
 */
using System;
using System.Text;
using System.Windows.Forms;
using AdiIRC.Properties;

namespace ZensaLix.GUI
{
    public sealed partial class EditToolBar : Form
    {
        /// <summary>
        /// The main form whose ToolBar supplies the buttons this window shows, and whose item order
        /// is saved when the window closes.
        /// </summary>
        private readonly MainForm mainForm;
        public EditToolBar(MainForm mainForm)
        {
            this.mainForm = mainForm;
            // KeyPreview lets the form's KeyDown handler see keys before the focused tool strip
            // does, so Escape and the Alt+arrow shortcuts work wherever focus is.
            KeyPreview = true;
            Icon = Resources.AdiIRC4;
            // Both handlers are attached before InitializeComponent runs, so they are in place for
            // the whole life of the form.
            HandleDestroyed += EditToolBarHandleDestroyed;
            KeyDown += EditToolBarKeyDown;
            InitializeComponent();
            Text = Language.EditToolBar;
            // Only buttons that are absent from the main toolbar are offered here, so no button
            // appears in both places at once; the same check repeats for each of Tsb1 through
            // Tsb22.
            if (!this.mainForm.ToolBar.Items.Contains(this.mainForm.ToolBar.Tsb1))
                toolStrip1.Items.Add(this.mainForm.ToolBar.Tsb1);
            if (!this.mainForm.ToolBar.Items.Contains(this.mainForm.ToolBar.Tsb2))
                toolStrip1.Items.Add(this.mainForm.ToolBar.Tsb2);
            if (!this.mainForm.ToolBar.Items.Contains(this.mainForm.ToolBar.Tsb3))
                toolStrip1.Items.Add(this.mainForm.ToolBar.Tsb3);
            if (!this.mainForm.ToolBar.Items.Contains(this.mainForm.ToolBar.Tsb4))
                toolStrip1.Items.Add(this.mainForm.ToolBar.Tsb4);
            if (!this.mainForm.ToolBar.Items.Contains(this.mainForm.ToolBar.Tsb5))
                toolStrip1.Items.Add(this.mainForm.ToolBar.Tsb5);
            if (!this.mainForm.ToolBar.Items.Contains(this.mainForm.ToolBar.Tsb6))
                toolStrip1.Items.Add(this.mainForm.ToolBar.Tsb6);
            if (!this.mainForm.ToolBar.Items.Contains(this.mainForm.ToolBar.Tsb7))
                toolStrip1.Items.Add(this.mainForm.ToolBar.Tsb7);
            if (!this.mainForm.ToolBar.Items.Contains(this.mainForm.ToolBar.Tsb8))
                toolStrip1.Items.Add(this.mainForm.ToolBar.Tsb8);
            if (!this.mainForm.ToolBar.Items.Contains(this.mainForm.ToolBar.Tsb9))
                toolStrip1.Items.Add(this.mainForm.ToolBar.Tsb9);
            if (!this.mainForm.ToolBar.Items.Contains(this.mainForm.ToolBar.Tsb10))
                toolStrip1.Items.Add(this.mainForm.ToolBar.Tsb10);
            if (!this.mainForm.ToolBar.Items.Contains(this.mainForm.ToolBar.Tsb11))
                toolStrip1.Items.Add(this.mainForm.ToolBar.Tsb11);
            if (!this.mainForm.ToolBar.Items.Contains(this.mainForm.ToolBar.Tsb12))
                toolStrip1.Items.Add(this.mainForm.ToolBar.Tsb12);
            if (!this.mainForm.ToolBar.Items.Contains(this.mainForm.ToolBar.Tsb13))
                toolStrip1.Items.Add(this.mainForm.ToolBar.Tsb13);
            if (!this.mainForm.ToolBar.Items.Contains(this.mainForm.ToolBar.Tsb14))
                toolStrip1.Items.Add(this.mainForm.ToolBar.Tsb14);
            if (!this.mainForm.ToolBar.Items.Contains(this.mainForm.ToolBar.Tsb15))
                toolStrip1.Items.Add(this.mainForm.ToolBar.Tsb15);
            if (!this.mainForm.ToolBar.Items.Contains(this.mainForm.ToolBar.Tsb16))
                toolStrip1.Items.Add(this.mainForm.ToolBar.Tsb16);
            if (!this.mainForm.ToolBar.Items.Contains(this.mainForm.ToolBar.Tsb17))
                toolStrip1.Items.Add(this.mainForm.ToolBar.Tsb17);
            if (!this.mainForm.ToolBar.Items.Contains(this.mainForm.ToolBar.Tsb18))
                toolStrip1.Items.Add(this.mainForm.ToolBar.Tsb18);
            if (!this.mainForm.ToolBar.Items.Contains(this.mainForm.ToolBar.Tsb19))
                toolStrip1.Items.Add(this.mainForm.ToolBar.Tsb19);
            if (!this.mainForm.ToolBar.Items.Contains(this.mainForm.ToolBar.Tsb20))
                toolStrip1.Items.Add(this.mainForm.ToolBar.Tsb20);
            if (!this.mainForm.ToolBar.Items.Contains(this.mainForm.ToolBar.Tsb21))
                toolStrip1.Items.Add(this.mainForm.ToolBar.Tsb21);
            if (!this.mainForm.ToolBar.Items.Contains(this.mainForm.ToolBar.Tsb22))
                toolStrip1.Items.Add(this.mainForm.ToolBar.Tsb22);
        }

        private void EditToolBarKeyDown(object sender, KeyEventArgs e)
        {
            // Close
            if (e.KeyCode == Keys.Escape)
            {
                // Return at once so that an Escape can never fall through to the opacity checks
                // below.
                Close();
                return;
            }
            // Adjust transparency
            if (e.Alt && e.KeyCode == Keys.Up)
            {
                // SuppressKeyPress stops the key from reaching the focused control, where Alt+Up
                // or Alt+Down could otherwise act as a navigation key.
                e.SuppressKeyPress = true;
                // WinForms clamps Opacity to the range 0 to 1, so repeated presses stop at fully
                // opaque; from 1.0, a single Alt+Down gives 0.95.
                Opacity += 0.05;
                return;
            }
            if (e.Alt && e.KeyCode == Keys.Down)
            {
                e.SuppressKeyPress = true;
                Opacity -= 0.05;
            }
        }

        /// <summary>
        /// Runs when the native window goes away, which covers both Escape and the title-bar close
        /// button.
        /// </summary>
        private void EditToolBarHandleDestroyed(object sender, EventArgs e)
        {
            // Remove all the items from this toolstrip (so we can dispose safely).
            toolStrip1.Items.Clear();

            // Save the current layout
            var items = new StringBuilder();
            // Walks the main toolbar's items in their current order, so the saved string records
            // the layout as the user left it.
            for (int i = 0; i < mainForm.ToolBar.Items.Count; i++)
            {
                items.Append(mainForm.ToolBar.Items[i].Name);
                // The separator goes only between names, never after the last one: items A, B and
                // C give "A¦B¦C", one item gives just its name, and an empty toolbar gives an
                // empty string.
                if (i < mainForm.ToolBar.Items.Count - 1)
                    items.Append('¦');
            }
            Options.ToggleOption("CONF_tbitems", items.ToString(), string.Empty, string.Empty);

            // Remove Form
            mainForm.EditToolBar = null;
        }
    }
}
