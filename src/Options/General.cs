/*
 * Holds general client settings; several setters update the interface at once. UpdatePadding
 * reserves a strip of BorderSize pixels on one side of the docked toolbar that ToolstripFacingMdi
 * picks out, and DrawToolstripBorder later paints that strip. GlobalHotKey and the register
 * methods keep one system-wide hotkey tied to MainForm.HashCode, releasing the old key before
 * registering a new one.
 */
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.Utils;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZensaLix.Options
{
    static class General
    {
        static int borderSize = 2;
        static bool alwaysOnTop = false;
        static bool lockToolbars = false;

        internal static bool DisbleChannelEditOp = true;
        internal static bool UseLargeIcons = false;
        internal static bool HideChannelKey = false;
        internal static bool KeepOpen = true;
        internal static bool KeepOpenPart = false;
        internal static bool RejoinKick = false;
        internal static bool RejoinReconnect = true;
        internal static bool CycleEmptyTabcomplete = true;
        internal static bool TabcompleteVariables = false;
        internal static bool TabIncludeJoins = false;
        internal static bool UseTabcomplete = true;
        internal static bool UseRecentNicks = false;
        internal static string TabCompleteSuffix = string.Empty;
        internal static string FirstWordSuffix = string.Empty;
        internal static string FirstWordPrefix = string.Empty;
        internal static string TabCompletePrefix = string.Empty;
        internal static bool DisableCtcp = false;
        internal static bool OnlyOneCopy = true;
        internal static bool StartMinimized = false;
        internal static bool AskOnCloseServer = false;
        internal static bool AskOnCloseChannel = false;
        internal static bool AskOnCloseQuery = false;
        internal static bool AskForCloseApp = true;
        internal static bool AskForDisconnect = true;
        internal static int AutoUpdateInterval = 2;
        internal static bool AutoBetaUpdate = true;
        internal static bool CheckRegUrl = false;
        internal static int OpenIrcUrl = 0;
        internal static bool AutoJoinInvite = false;
        static string globalHotKey = string.Empty;

        internal static int BorderSize
        {
            get { return borderSize; }
            set
            {
                // On a change, every window refreshes its boxes, and the menubar, toolbar and
                // switchbar padding is recomputed with the new width.
                if (value == borderSize) return;
                borderSize = value;

                foreach (FormWindow win in WindowControl.Windows)
                    win.RefreshBoxes();

                UpdatePadding(Options.MainForm.Menubar, Menubar.MenubarDockside);
                UpdatePadding(Options.MainForm.Toolbar, Toolbar.MetaToolbarDockStyle);
                UpdatePadding(Options.MainForm.Switchbar, Switchbar.MetaSwitchbarDockSide);
            }
        }
        internal static bool LockToolbars
        {
            get { return lockToolbars; }
            set
            {
                // ToggleToolbars is called only when the value actually changes.
                var prv = lockToolbars;
                lockToolbars = value;
                if (prv != lockToolbars)
                    Options.ToggleToolbars();
            }
        }
        internal static bool AlwaysOnTop
        {
            get { return alwaysOnTop; }
            set
            {
                // TopMost is written only when it differs from what CheckTopMost reports; the
                // field is updated in every case.
                if (Options.MainForm.CheckTopMost() != value)
                    Options.MainForm.TopMost = value;

                alwaysOnTop = value;
            }
        }
        internal static string GlobalHotKey
        {
            get { return globalHotKey; }
            set
            {
                // The previous hotkey is released before the new one is registered. Setting an
                // empty value only releases the old key, because RegisterGlobalHotkey returns
                // early for an empty key.
                if (value == globalHotKey) return;

                if (!string.IsNullOrEmpty(globalHotKey))
                    UnregisterHotkey();

                globalHotKey = value;
                RegisterGlobalHotkey();
            }
        }

        internal static void UpdatePadding(ToolStrip toolStrip, DockStyle dockStyle)
        {
            // Only the toolbar that ToolstripFacingMdi picks reserves the border strip. Vertical
            // docks and toolbars with a hidden grip also get one pixel on the leading side; for
            // example, a left-docked strip with border 2 gets padding (1, 0, 2, 0).
            var borderPad = ToolstripFacingMdi(toolStrip) ? borderSize : 0;
            var toolstripPad = (dockStyle == DockStyle.Left ||
                                dockStyle == DockStyle.Right ||
                                toolStrip.GripStyle == ToolStripGripStyle.Hidden) ? 1 : 0;

            // Toolbars that are not in a CustomToolStripPanel keep their padding unchanged.
            if (!(toolStrip.Parent is CustomToolStripPanel)) return;

            switch (dockStyle)
            {
                case DockStyle.Left:
                    toolStrip.Padding = new Padding(toolstripPad, 0, borderPad, 0);
                    break;
                case DockStyle.Right:
                    toolStrip.Padding = new Padding(borderPad + toolstripPad, 0, 0, 0);
                    break;
                case DockStyle.Top:
                    toolStrip.Padding = new Padding(toolstripPad, 0, 0, borderPad);
                    break;
                case DockStyle.Bottom:
                    toolStrip.Padding = new Padding(toolstripPad, borderPad, 0, 0);
                    break;
            }

            // The switchbar is laid out again after its padding changes.
            if (toolStrip == Options.MainForm.Switchbar)
                Options.MainForm.Switchbar.SetLayout();
        }
        /// <summary>
        /// Paints the MDI-facing edge in the tooling border colour. It covers the same strip that
        /// UpdatePadding reserved.
        /// </summary>
        internal static void DrawToolstripBorder(ToolStrip toolStrip, DockStyle dockStyle, Graphics g)
        {
            if (!ToolstripFacingMdi(toolStrip)) return;
            using (SolidBrush backgroundBrush = new SolidBrush(ColorOptions.GetColor(Utils.Enums.Color.ToolingBorders)))
                switch (dockStyle)
                {
                    case DockStyle.Left:
                        // Left and top docks paint from the far edge (width or height minus
                        // BorderSize), and right and bottom docks paint from the zero edge,
                        // matching the sides padded in UpdatePadding.
                        g.FillRectangle(backgroundBrush, toolStrip.Width - BorderSize, 0, toolStrip.Width, toolStrip.Height);
                        break;
                    case DockStyle.Right:
                        g.FillRectangle(backgroundBrush, 0, 0, BorderSize, toolStrip.Height);
                        break;
                    case DockStyle.Bottom:
                        g.FillRectangle(backgroundBrush, 0, 0, toolStrip.Width, BorderSize);
                        break;
                    case DockStyle.Top:
                        g.FillRectangle(backgroundBrush, 0, toolStrip.Height - BorderSize, toolStrip.Width, toolStrip.Height);
                        break;
                }
        }
        /// <summary>
        /// Returns true only for the toolbar that leads the first row, in search order, whose first
        /// control is visible. Top and left panels are searched from the last row backwards, and
        /// bottom and right panels from the first row forwards. Rows with no controls or a hidden
        /// first control are passed over. A strip outside a CustomToolStripPanel, or in a panel
        /// with no rows, gives false.
        /// </summary>
        internal static bool ToolstripFacingMdi(ToolStrip toolStrip)
        {
            var toolstripPanel = toolStrip.Parent as CustomToolStripPanel;
            if (toolstripPanel != null && toolstripPanel.Rows.Length > 0)
            {
                if (toolstripPanel.Dock == DockStyle.Top || toolstripPanel.Dock == DockStyle.Left)
                {
                    for (var i = toolstripPanel.Rows.Length - 1; i > -1; i--)
                    {
                        if (toolstripPanel.Rows[i].Controls.Length > 0)
                            if (toolstripPanel.Rows[i].Controls[0].Visible)
                            {
                                if (toolStrip != toolstripPanel.Rows[i].Controls[0])
                                    break;
                                return true;
                            }
                    }
                }
                if (toolstripPanel.Dock == DockStyle.Bottom || toolstripPanel.Dock == DockStyle.Right)
                {
                    for (var i = 0; i < toolstripPanel.Rows.Length; i++)
                    {
                        if (toolstripPanel.Rows[i].Controls.Length > 0)
                            if (toolstripPanel.Rows[i].Controls[0].Visible)
                            {
                                if (toolStrip != toolstripPanel.Rows[i].Controls[0])
                                    break;
                                return true;
                            }
                    }
                }
            }
            return false;
        }
        internal static void RegisterGlobalHotkey()
        {
            if (string.IsNullOrEmpty(globalHotKey)) return;
            // A failed registration is reported to the user in an error box, and the setting
            // itself is kept.
            if (!GlobalHotkeys.RegisterGlobalHotkey(globalHotKey, MainForm.HashCode))
                RtlAwareBox.Show(Language.FailedToRegisterGlobalHotkey, Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        internal static void UnregisterHotkey()
        {
            GlobalHotkeys.UnregisterHotkey(MainForm.HashCode);
        }
    }

}
