/*
 * Base panel for option pages that highlights controls matching the options form's search text.
 * Unless it is a DefaultPanel, it hooks ControlAdded and ControlRemoved so labels, custom check
 * boxes and radio buttons added beneath it, including inside a nested tab control, get a paint
 * handler that outlines them on a match. Search marks the tabs holding a match, and subclasses
 * override Url, Save, LoadCurrent and Reset.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls.NewTabControl;
using ZensaLix.GUI.OptionPanels;
using ZensaLix.Options;

namespace ZensaLix.GUI.Controls
{
    internal class OptionsControl : UserControl
    {
        private NewTabControl.NewTabControl newTabControl;
        private IContainer components;

        internal OptionsControl()
        {
            InitializeComponent();
            // DefaultPanel instances return before the hooks, so their child controls get no
            // theming or search outline.
            if (this is DefaultPanel) return;
            ControlAdded += ControlAdd;
            ControlRemoved += ControlRemove;
        }

        private NewTabControl.NewTabControl TabControl { get { return newTabControl; } }

        /// <summary>
        /// Without a tab control the page reports tab 0 and ignores assignments.
        /// </summary>
        internal int CurrentTab { get { return TabControl == null ? 0 : TabControl.SelectedIndex; } set { if (TabControl != null) TabControl.SelectedIndex = value; } }

        internal virtual string Url { get { return string.Empty; } }

        internal virtual string Save() { return string.Empty; }

        internal virtual void LoadCurrent() { }

        internal virtual void Reset() { }

        internal void Search(string text)
        {
            if (TabControl == null) return;
            TabControl.HighligthTabs.Clear();
            // Highlights are cleared first, so a one-letter query or a page with fewer than two
            // tabs leaves none marked; the two-character minimum matches the paint handler's rule.
            if (text.Length < 2 || TabControl.Tabs.Count < 2) return;
            for (int i = 0; i < TabControl.Tabs.Count; i++)
            {
                // The tab's own controls are matched as well as their children. One match is
                // enough to mark a tab, and each tab is added only once.
                if (RecursiveScanControls(TabControl.Tabs[i], text))
                {
                    TabControl.HighligthTabs.Add(i);
                }
            }
        }

        /// <summary>
        /// Depth-first: returns true at the first descendant label, custom check box or radio
        /// button whose text contains the query case-insensitively; the control passed in is not
        /// itself tested.
        /// </summary>
        private bool RecursiveScanControls(Control control, string text)
        {
            for (int i = 0; i < control.Controls.Count; i++)
            {
                Control c = control.Controls[i];
                if ((c is Label || c is CustomCheckBox || c is RadioButton) && c.Text.IndexOf(text, StringComparison.OrdinalIgnoreCase) > -1) return true;
                if (RecursiveScanControls(c, text)) return true;
            }
            return false;
        }

        private void ControlAdd(object sender, ControlEventArgs e)
        {
            ThemeColors.SetControlColor(e.Control);
            if (e.Control is Label || e.Control is CustomCheckBox || e.Control is RadioButton) e.Control.Paint += ControlOnPaint;
            // Exact type match, so subclasses of the tab control are not adopted; hooking its own
            // added and removed events lets tab pages added later be themed and hooked too.
            if (e.Control.GetType() == typeof(NewTabControl.NewTabControl))
            {
                newTabControl = e.Control as NewTabControl.NewTabControl;
                e.Control.ControlAdded += ControlAdd;
                e.Control.ControlRemoved += ControlRemove;
            }
            // Controls already inside the added control raise no event of their own, so they are
            // walked here.
            foreach (Control child in e.Control.Controls) ControlAdd(child, new ControlEventArgs(child));
        }

        private static void ControlRemove(object sender, ControlEventArgs e)
        {
            if (e.Control is Label || e.Control is CustomCheckBox || e.Control is RadioButton) e.Control.Paint -= ControlOnPaint;
            foreach (Control child in e.Control.Controls) ControlRemove(child, new ControlEventArgs(child));
        }

        private static void ControlOnPaint(object sender, PaintEventArgs e)
        {
            // Reads the live search text on every paint, so a repaint is what shows or clears the
            // outline.
            string searchText = Options.Options.MainForm != null && Options.Options.MainForm.OptionsForm != null ? Options.Options.MainForm.OptionsForm.SearchText : string.Empty;
            if (searchText.Length < 2) return;
            var control = sender as Control;
            if (control == null) return;
            if (control.Text.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) > -1)
            {
                using (var p = new Pen(ThemeColors.AlertColor))
                {
                    // Subtracting one from width and height keeps the rectangle's right and bottom
                    // edges inside the client area.
                    e.Graphics.DrawRectangle(p, control.ClientRectangle.X, control.ClientRectangle.Y, control.ClientRectangle.Width - 1, control.ClientRectangle.Height - 1);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Visible = false;
        }
    }
}
