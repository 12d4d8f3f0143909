/*
 * Hosts one tab as a floating top-level window and lets the user drag it back into the main
 * window's docking layout. The constructor puts the tab into its own single-panel DockContainer
 * with tabs and navigation hidden, registers the window with WindowControl, the plugin host, the
 * switchbar and the treebar, and applies auto-arrange. While the form floats, WndProc takes over
 * title-bar dragging. A caption press starts a captured move, each mouse move repositions the form
 * and probes for a drop target, and a release over a target drops the tab there and closes the
 * form. isMoving, lastPoint, lastPos and dockTo carry that drag state between messages.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Controls.NewTabControl;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Plugins;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.GUI.Docking
{
    internal sealed class DockForm : FormWindow
    {
        private const int WM_CLOSE = 0x10;
        private const int WM_NCMOUSEMOVE = 0xA0;
        private const int WM_LBUTTONUP = 0x202;
        private const int WM_MOUSELEAVE = 0x2A3;

        private readonly DockContainer dockContainer;
        private bool isMoving;
        private Point lastPoint;
        private Point lastPos;
        private Control dockTo;
        private IContainer components;

        internal DockForm(Tab tabPage)
        {
            InitializeComponent();
            // The window name is the tab text with spaces removed and lowercased, behind a fixed
            // prefix; "Chat Log" gives the prefix plus "chatlog". The same name is used for the
            // switchbar focus and, with a trailing "|", for LoadWindow.
            Name = "\u0003" + tabPage.Text.Replace(" ", string.Empty).ToLower();
            KeyPreview = true;
            Text = tabPage.Text;
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(700, 390);
            Icon = Icons.MonitorIcon;
            WindowType = WindowType.Panel;
            // The shared counter is bumped before it is read, so each DockForm takes a new id, and
            // the window is in WindowControl.Windows before the plugin host is told it opened.
            WindowControl.WindowId++;
            WindowId = WindowControl.WindowId;
            WindowControl.Windows.Add(this);
            WindowName = tabPage.Text;
            PluginControl.PluginHostv2.SendWindowOpen(WindowWrapperv2);
            Options.Options.MainForm.Switchbar.ChangeFocus(Name);
            Options.Options.MainForm.DockManager.Treebar.ChangeFocus(this);
            WindowControl.LoadWindow(Name + "|", this);

            dockContainer = new DockContainer(DockStyle.Fill, false);
            // The single panel's tab strip and navigation are hidden, so the tab's content fills
            // the whole form.
            dockContainer.NewTabControl(null, new[] { tabPage }, DockStyle.Fill, 0);
            dockContainer.Panels[0].CustomTabControl.HideTabs = true;
            dockContainer.Panels[0].ShowNav = false;

            Controls.Add(dockContainer);
            DockManager.SetPanelHeaderSize(TabPage);
            WindowOptions.DoAutoArrange(this);
            if (TabPage == Options.Options.MainForm.DockManager.NotifyMonitor)
                Notify.UpdateNotifyWindowCount();
        }

        /// <summary>
        /// The first tab of the first panel, or null when the container holds none, which is the
        /// case after WM_CLOSE has cleared the tabs.
        /// </summary>
        internal Tab TabPage
        {
            get 
            {
                if (dockContainer.Panels.Count > 0 && dockContainer.Panels[0].CustomTabControl.Tabs.Count > 0)
                    return dockContainer.Panels[0].CustomTabControl.Tabs[0];
                return null;
            }
        }

        protected override void WndProc(ref Message m)
        {
            // Close is handled before the MdiParent check, so it runs both when floating and when
            // hosted as an MDI child. If the tab has an entry in FormDocks, that entry is marked
            // disabled and records whether the form was an MDI child. The tab list is then
            // emptied.
            if (m.Msg == WM_CLOSE)
            {
                if (dockContainer.Panels.Count > 0 && dockContainer.Panels[0].CustomTabControl.Tabs.Count > 0)
                {
                    var tb = dockContainer.Panels[0].CustomTabControl.Tabs[0];
                    if (Options.Options.MainForm.DockManager.FormDocks.ContainsKey(tb))
                    {
                        var f = new DockManager.FormStruct { Docked = IsMdiChild, Enabled = false };
                        Options.Options.MainForm.DockManager.FormDocks[tb] = f;
                    }
                    dockContainer.Panels[0].CustomTabControl.Tabs.Clear();
                }
                base.WndProc(ref m);
                return;
            }
            // As an MDI child, every message other than close gets default handling and none of
            // the manual drag logic below applies.
            if (MdiParent != null)
            {
                base.WndProc(ref m);
                return;
            }
            switch (m.Msg)
            {
                case WindowsMessages.WM_NCLBUTTONDOWN:
                    // Only a press on the caption starts a manual move, and only when toolbars are
                    // not locked. In that case the message is not passed to base, so the system's
                    // own move loop does not start.
                    if (m.WParam != (IntPtr) NativeMethods.HTCAPTION || Options.General.LockToolbars)
                    {
                        base.WndProc(ref m);
                        break;
                    }
                    StartMoving(new Point(MousePosition.X, MousePosition.Y));
                    break;
                case WindowsMessages.WM_MOUSEMOVE:
                    if (!isMoving)
                    {
                        break;
                    }
                    // No button held means the release was missed, so the drag ends here without
                    // docking.
                    if (MouseButtons == MouseButtons.None)
                    {
                        EndMoving();
                        break;
                    }
                    // The new location is the start location plus the mouse travel since the
                    // press. With the form at (100,100), the press at (150,110) and the mouse now
                    // at (170,130), the form moves to (120,120).
                    Location = new Point(lastPos.X + MousePosition.X - lastPoint.X,
                        lastPos.Y + MousePosition.Y - lastPoint.Y);
                    var point = Options.Options.MainForm.MdiClient.PointToClient(MousePosition);
                    var drag = CreateDragEvents(MousePosition);
                    if(drag == null)
                        break;
                    dockTo = null;
                    // Over the MDI client area the main form is the target. Otherwise the bottom,
                    // top, left and right dock lists are searched in that order. The null check at
                    // the top of each loop also skips all later lists once a target is found.
                    if (Options.Options.MainForm.MdiClient.ClientRectangle.Contains(point))
                    {
                        Options.Options.MainForm.DockDragOver(drag);
                        dockTo = Options.Options.MainForm;
                    }
                    else
                    {
                        int i;
                        for (i = 0; i < Options.Options.MainForm.DockManager.BottomDocks.Count; i++)
                        {
                            if (dockTo != null) break;
                            dockTo = FindDock(Options.Options.MainForm.DockManager.BottomDocks[i], drag);
                        }
                        for (i = 0; i < Options.Options.MainForm.DockManager.TopDocks.Count; i++)
                        {
                            if (dockTo != null) break;
                            dockTo = FindDock(Options.Options.MainForm.DockManager.TopDocks[i], drag);
                        }
                        for (i = 0; i < Options.Options.MainForm.DockManager.LeftDocks.Count; i++)
                        {
                            if (dockTo != null) break;
                            dockTo = FindDock(Options.Options.MainForm.DockManager.LeftDocks[i], drag);
                        }
                        for (i = 0; i < Options.Options.MainForm.DockManager.RightDocks.Count; i++)
                        {
                            if (dockTo != null) break;
                            dockTo = FindDock(Options.Options.MainForm.DockManager.RightDocks[i], drag);
                        }
                    }
                    if (dockTo == null)
                    {
                        // With no target, the overlay is hidden and its Dock is reset to None.
                        DockManager.OverlayForm.Visible = false;
                        DockManager.OverlayForm.Dock = DockStyle.None;
                    }
                    else
                    {
                        BringToFront();
                    }
                    break;
                case WM_NCMOUSEMOVE:
                    // The cursor has reached the non-client area during a drag, so the drag ends.
                    // It docks only if the button is already up.
                    if (isMoving)
                    {
                        EndMoving();
                        if (MouseButtons == MouseButtons.None && dockTo != null)
                        {
                            DockTab();
                            break;
                        }
                    }
                    base.WndProc(ref m);
                    break;
                case WM_LBUTTONUP:
                    if (isMoving)
                    {
                        EndMoving();
                        if (dockTo != null)
                        {
                            DockTab();
                            break;
                        }
                    }
                    base.WndProc(ref m);
                    break;
                // Leaving the window ends the drag without docking.
                case WM_MOUSELEAVE:
                    if (isMoving)
                        EndMoving();
                    base.WndProc(ref m);
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        /// <summary>
        /// Within each panel, the tab control's area is tested before the panel's own area. The
        /// first hit gets DockDragOver and is returned. Returns null when the mouse is over no
        /// panel of this container.
        /// </summary>
        private static Control FindDock(DockContainer dock, DragEventArgs d)
        {
            for (var i = 0; i < dock.Panels.Count; i++)
            {
                var point = dock.Panels[i].CustomTabControl.PointToClient(MousePosition);
                if (dock.Panels[i].CustomTabControl.ClientRectangle.Contains(point))
                {
                    dock.Panels[i].CustomTabControl.DockDragOver(d);
                    return dock.Panels[i].CustomTabControl;
                }
                point = dock.Panels[i].PointToClient(MousePosition);
                if (!dock.Panels[i].ClientRectangle.Contains(point)) continue;
                dock.Panels[i].DockDragOver(d);
                return dock.Panels[i];
            }
            return null;
        }

        private void StartMoving(Point start)
        {
            isMoving = true;
            lastPoint = start;
            lastPos = new Point(Location.X, Location.Y);
            // Capturing the mouse keeps move and button-up messages coming while the cursor is
            // outside the form.
            Capture = true;
        }

        private void EndMoving()
        {
            Capture = false;
            isMoving = false;
        }

        private void DockTab()
        {
            if (dockTo == null) return;
            // The drag data is built at lastPos, the form's location when the drag started.
            var drag = CreateDragEvents(lastPos);
            if(drag == null) return;
            if (dockTo.Equals(Options.Options.MainForm))
            {
                // A drop on the main form is refused while the overlay is docked Fill or None, and
                // the form keeps floating.
                if(DockManager.OverlayForm.Dock == DockStyle.Fill || DockManager.OverlayForm.Dock == DockStyle.None)
                    return;
                Options.Options.MainForm.DockDragDrop(drag);
                Close();
            }
            else if (dockTo is DockPanel)
            {
                (dockTo as DockPanel).DockDragDrop(drag);
                Close();
            }
            else if (dockTo is CustomTabControl)
            {
                (dockTo as CustomTabControl).DockDragDrop(drag);
                Close();
            }
        }

        /// <summary>
        /// Wraps the hosted tab in a DataObject with Move and Link both allowed and requested, and
        /// a key state of zero. Returns null when no tab is left, and every caller then stops
        /// without dragging or dropping.
        /// </summary>
        private DragEventArgs CreateDragEvents(Point point)
        {
            if (dockContainer.Panels.Count > 0 && dockContainer.Panels[0].CustomTabControl.Tabs.Count > 0)
            {
                return new DragEventArgs(
                    new DataObject(dockContainer.Panels[0].CustomTabControl.Tabs[0]), 0,
                    point.X, point.Y, DragDropEffects.Move | DragDropEffects.Link,
                    DragDropEffects.Move | DragDropEffects.Link);
            }
            return null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the components container that Dispose releases.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            AutoScaleMode = AutoScaleMode.Font;
            Text = "DockForm";
        }
    }
}
