/*
 * Shows a floating strip with the main toolbar's buttons that the main toolbar does not currently
 * hold, so buttons can be rearranged by drag and drop. The constructor collects the absent buttons
 * from the main toolbar's Tsb1 to Tsb28, places the window over the main form and can give the
 * buttons a shared background image. OnDragOver records the item under the pointer in MoveAfter,
 * and OnDragDrop uses FindIndex to insert the dropped item before it. When the handle is destroyed
 * outside main-form shutdown, the strip is emptied, the main toolbar is saved and the main form's
 * EditToolbar reference is cleared.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.Options;
using ZensaLix.Utils;
using SWF = System.Windows.Forms;
using Tools = ZensaLix.Utils.Tools;

// ReSharper disable once CheckNamespace
namespace ZensaLix.GUI
{
    /// <summary>
    /// Create the Edit toolbar Form
    /// </summary>
    internal sealed class EditToolbar : DarkModeForm
    {
        /// <summary>
        /// Order matters: InitializeComponent must create toolStrip1 and set the client size before
        /// the location math and the button additions use them.
        /// </summary>
        internal EditToolbar()
        {
            // ReSharper disable once VirtualMemberCallInConstructor
            InitializeComponent();

            // ReSharper disable once VirtualMemberCallInConstructor
            Shown += (sender, args) => TopMost = Strings.CheckTopMost(Options.Options.MainForm);
            // Key presses reach the form before the focused strip, so GlobalKeyDown.Down sees
            // them.
            KeyPreview = true;
            // ReSharper disable once VirtualMemberCallInConstructor
            KeyDown += EventHandlers.GlobalKeyDown.Down;
            // ReSharper disable once VirtualMemberCallInConstructor
            HandleDestroyed += EditToolbarHandleDestroyed;
            // A manual start position makes DesktopLocation take effect. The window is centred
            // over the main form using integer division and placed 90 pixels below its top. For
            // example, main X 100, main width 1000 and this width 600 give X = 100 + (500 - 300) =
            // 300.
            StartPosition = FormStartPosition.Manual;
            // ReSharper disable once VirtualMemberCallInConstructor
            DesktopLocation = new Point(Options.Options.MainForm.DesktopLocation.X + (Options.Options.MainForm.Width / 2 - Width / 2), Options.Options.MainForm.DesktopLocation.Y + 90);
            Text = Language.EditToolbar;
            // Each of the 28 buttons is added only when the main toolbar's Items lacks it, so this
            // strip offers just the buttons the main toolbar is not showing, in Tsb1 to Tsb28
            // order.
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb1)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb1);
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb2)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb2);
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb3)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb3);
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb4)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb4);
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb5)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb5);
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb6)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb6);
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb7)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb7);
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb8)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb8);
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb9)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb9);
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb10)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb10);
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb11)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb11);
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb12)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb12);
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb13)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb13);
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb14)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb14);
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb15)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb15);
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb16)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb16);
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb17)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb17);
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb18)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb18);
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb19)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb19);
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb20)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb20);
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb21)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb21);
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb22)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb22);
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb23)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb23);
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb24)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb24);
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb25)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb25);
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb26)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb26);
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb27)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb27);
            if (!Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb28)) toolStrip1.Items.Add(Options.Options.MainForm.Toolbar.Tsb28);
            // The background is optional; without the file the buttons keep their default look.
            // The image is loaded once and the same instance is assigned to every matching item.
            if (File.Exists(Backgrounds.ToolbarButtonFile))
            {
                var img = Files.ImageFromFile(Backgrounds.ToolbarButtonFile);
                
                for (int i = 0; i < toolStrip1.Items.Count; i++)
                {
                    // Skip non-button images
                    if (!toolStrip1.Items[i].Name.StartsWith("tsb", StringComparison.OrdinalIgnoreCase)) continue;
                    
                    // The layout stays set even when the image assignment below throws.
                    toolStrip1.Items[i].BackgroundImageLayout = Backgrounds.ToolbarButtonLayout;

                    /* Catch exceptions with gifs in background receiving this error:
                     * ArgumentException: Parameter is not valid.
                     */
                    try
                    {
                        toolStrip1.Items[i].BackgroundImage = img;
                    }
                    catch (Exception ex)
                    {
                        // The failure is only logged, so the loop goes on with the remaining
                        // buttons and the constructor completes.
                        Tools.SDebug("EditToolbar: " + ex.Message);
                    }
                }
            }
            // Runs last, once the strip holds its final set of buttons.
            SetDarkModeColors();
        }

        /// <summary>
        /// get the toolbar
        /// </summary>
        // ReSharper disable once MemberCanBePrivate.Global
        internal ToolStrip Toolbar => toolStrip1;

        /// <summary>
        /// This is used to store the icon that the icon is about to be dropped onto
        /// </summary>
        private ToolStripItem MoveAfter
        {
            // Null when the pointer was last over no item; FindIndex turns that into position 0.
            get;
            set;
        }

        protected override void OnShown(EventArgs e)
        {
            // base.OnShown raises Shown, so the TopMost handler added in the constructor runs
            // before the icons are refreshed.
            base.OnShown(e);
            // Trigger the load of the image, now that the toolbar button is visible, it should load anyway from the graphic loop but will not until the button is viewable to prevent lockups.
            Options.Options.MainForm.Toolbar.SetMediaPlayerIcons();
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            // get the control that we are about to drop onto, and store it for use on the drop event
            var mouse = PointToClient(new Point(e.X, e.Y));
            // toolStrip1 sits at the form's origin, so form client coordinates equal strip
            // coordinates. GetItemAt gives null over empty space, and null is stored as is.
            MoveAfter = toolStrip1.GetItemAt(mouse);
            // Move is offered for any payload; OnDragDrop ignores data that is not a
            // ToolStripItem.
            e.Effect = DragDropEffects.Move;
            base.OnDragOver(e);
        }

        protected override void OnDragDrop(DragEventArgs e)
        {

            var toolStripItem = e.Data.GetData(typeof (ToolStripItem)) as ToolStripItem;
            if (toolStripItem == null) return;

            // Removing first makes FindIndex see post-removal positions. With A, B, C, D and A
            // dropped on C, the strip becomes B, C, D, and C is at 1. Inserting A at 1 gives B, A,
            // C, D, so the item lands before its target.
            if (toolStrip1.Items.Contains(toolStripItem))
            {
                toolStrip1.Items.Remove(toolStripItem);
            }
            // Dropping onto empty space, or onto the dragged item itself (already removed), finds
            // no match, so the item goes to the front.
            toolStrip1.Items.Insert(FindIndex(MoveAfter), toolStripItem);
        }

        /// <summary>
        /// Linear scan by Equals that returns the first matching position, or 0 when nothing
        /// matches, including a null argument.
        /// </summary>
        private int FindIndex(IDisposable toolStripItem)
        {
            for (int i = 0; i < toolStrip1.Items.Count; i++)
            {
                if (toolStrip1.Items[i].Equals(toolStripItem))
                {
                    return i;
                }
            }
            return 0;
        }

        private void EditToolbarHandleDestroyed(object sender, EventArgs e)
        {
            // During main-form shutdown nothing is cleared or saved, and the main form's reference
            // is left as is.
            if (MainForm.IsClosing)
            {
                return;
            }

            // Emptying the strip detaches the buttons, which are the main toolbar's own Tsb
            // instances, from this closing window before the main toolbar saves.
            toolStrip1.Items.Clear();
            Options.Options.MainForm.Toolbar.SaveToolbar();
            Options.Options.MainForm.EditToolbar = null;
            Options.Options.MainForm.Toolbar.SetMediaPlayerIcons(); // Reset the toggle icons
        }

        protected override void Dispose(bool disposing)
        {
            // The designer container is disposed only on an explicit Dispose call, not during
            // finalization, and only when it exists.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            toolStrip1 = new ToolStrip();
            SuspendLayout();
            // 
            // toolStrip1
            // 
            toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip1.Location = new Point(0, 0);
            toolStrip1.Name = "toolStrip1";
            toolStrip1.RenderMode = ToolStripRenderMode.System;
            toolStrip1.Size = new Size(595, 25);
            toolStrip1.TabIndex = 0;
            toolStrip1.Text = "toolStrip1";
            // 
            // EditToolbar
            // 
            AllowDrop = true;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(595, 25);
            Controls.Add(toolStrip1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "EditToolbar";
            ShowIcon = false;
            ShowInTaskbar = false;
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Created in InitializeComponent at the form's origin, with the same 595 by 25 size as the
        /// client area. Its items are filled by the constructor and reordered by drops.
        /// </summary>
        private ToolStrip toolStrip1;

        #endregion
    }
}
