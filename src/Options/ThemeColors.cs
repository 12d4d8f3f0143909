/*
 * Keeps the application's light or dark palette and applies it to windows and controls. Two
 * settings feed ToggleDarkMode: whether the system offers dark mode, and the user's choice of
 * system, always or never. ToggleDarkMode flips the shared DarkModeEnabled flag, asks the desktop
 * window manager for dark title bars, recolors open windows, docked panels and some toolbar items,
 * and raises the DARKMODECHANGED script event. Every color getter reads that flag, so recoloring
 * must happen after the flag is set. SetControlColor applies the current palette to one control
 * chosen by its type and does not visit child controls.
 */
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Color = System.Drawing.Color;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using ZensaLix.IRC.Client;
using ZensaLix.GUI.Docking;
using ZensaLix.GUI.Controls.NewTabControl;

namespace ZensaLix.Options
{
    /// <summary>
    /// Theme colors and Dark Mode handling
    /// </summary>
    internal static class ThemeColors
    {
        #region Variables
        /// <summary>
        /// Shared flag that every color getter below checks. ToggleDarkMode changes it before
        /// repainting anything, so getters called during the repaint already return the new
        /// palette.
        /// </summary>
        internal static bool DarkModeEnabled;

        /// <summary>
        /// Backing field for DarkModeAvailable. The setter compares against it, so assigning the
        /// same value again does nothing.
        /// </summary>
        private static bool darkModeAvailable;
        /// <summary>
        /// Backing field for UseDarkMode. As the setter's branches read it, 0 follows the system, 1
        /// forces dark and 2 forces light.
        /// </summary>
        private static int useDarkMode;
        #endregion

        #region Platform invoke
        /// <summary>
        /// Window attribute id sent to DwmSetWindowAttribute on builds 17763 up to, but not
        /// including, 18985.
        /// </summary>
        private const int DWMWA_USE_IMMERSIVE_DARK_MODE_BEFORE_20H1 = 19;
        /// <summary>
        /// Window attribute id used from build 18985 on; UseImmersiveDarkMode picks between the two
        /// ids.
        /// </summary>
        private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;

        /// <summary>
        /// Returns an HRESULT; UseImmersiveDarkMode treats 0 as success.
        /// </summary>
        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);
        #endregion

        #region Properties
        /// <summary>
        /// SystemDarkModeAvailable
        /// </summary>
        internal static bool DarkModeAvailable
        {
            get { return darkModeAvailable; }

            // Acts only when the value actually changes and UseDarkMode is 0 (follow system). With
            // 1 or 2 the explicit choice wins, and a change in system availability leaves dark
            // mode alone. Example: UseDarkMode is 0, dark mode is off and the value becomes true,
            // so ToggleDarkMode(true) runs.
            set
            {
                if (value != darkModeAvailable)
                {
                    darkModeAvailable = value;

                    // Dark Mode Available toggle on
                    if (value)
                    {
                        if (!DarkModeEnabled && UseDarkMode == 0)
                        {
                            ToggleDarkMode(true);
                        }
                    }
                    // Dark Mode Available toggle off
                    else
                    {
                        if (DarkModeEnabled && UseDarkMode == 0)
                        {
                            ToggleDarkMode(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// UseDarkModeColors
        /// </summary>
        internal static int UseDarkMode
        {
            get { return useDarkMode; }

            // Decides from the new value and DarkModeAvailable whether dark mode should be on.
            // Changing 0 to 2 while dark skips the first block, because dark mode is already on,
            // and the second block turns it off. Changing 0 to 1 while already dark matches
            // neither block, so nothing happens.
            set
            {
                if (value != useDarkMode)
                {
                    useDarkMode = value;

                    if (!DarkModeEnabled)
                    {
                        // Use Dark Mode Colors selection set to System && Dark Mode Available == True OR Use Dark Mode Colors == Always
                        if ((UseDarkMode == 1) || ((UseDarkMode == 0) && DarkModeAvailable))
                        {
                            ToggleDarkMode(true);
                            // Returning after switching on skips the off-check, which could not
                            // match anyway once dark mode is enabled.
                            return;
                        }
                    }

                    if (DarkModeEnabled)
                    {
                        // Use Dark Mode Colors selection set to System && Dark Mode Available == False OR Use Dark Mode Colors == Never
                        if ((UseDarkMode == 2) || ((UseDarkMode == 0) && (!DarkModeAvailable)))
                        {
                            ToggleDarkMode(false);
                        }
                    }
                }
            }
        }
        #endregion

        #region Colors
        /// <summary>
        /// Separator
        /// </summary>
        internal static Color Separator
        {
            get
            {
                // The separator is gray in both modes.
                return Color.Gray;
            }
        }

        /// <summary>
        /// Alert Color
        /// </summary>
        internal static Color AlertColor
        {
            get
            {
                // Dark mode swaps plain red for the fixed opaque RGB value 207,102,121.
                if (!DarkModeEnabled)
                    return Color.Red;
                else
                    return Color.FromArgb(255, 207, 102, 121);
            }
        }

        /// <summary>
        /// Gray Text
        /// </summary>
        internal static Color GrayText
        {
            get
            {
                // Does not follow the dark-mode flag; it always returns the system value.
                return SystemColors.GrayText;
            }
        }

        /// <summary>
        /// SystemColors.ControlLightLight
        /// </summary>
        internal static Color ControlLightLight
        {
            get
            {
                // The dark value 106,106,106 is also reused for ControlDark, and below for button
                // borders, grid lines and active links.
                if (!DarkModeEnabled)
                    return SystemColors.ControlLightLight;
                else
                    return Color.FromArgb(255, 106, 106, 106);
            }
        }

        /// <summary>
        /// SystemColors.ControlText
        /// </summary>
        internal static Color ControlText
        {
            get
            {
                // Control text and window text are both light gray in dark mode.
                if (!DarkModeEnabled)
                    return SystemColors.ControlText;
                else
                    return Color.LightGray;
            }
        }

        /// <summary>
        /// SystemColors.ControlColor
        /// </summary>
        internal static Color Control
        {
            get
            {
                // The dark control background (32,32,32) is darker than the dark window background
                // (59,59,59), so input areas differ slightly from the panels around them.
                if (!DarkModeEnabled)
                    return SystemColors.Control;
                else
                    return Color.FromArgb(255, 32, 32, 32);
            }
        }

        /// <summary>
        /// SystemColors.Window
        /// </summary>
        internal static Color Window
        {
            get
            {
                if (!DarkModeEnabled)
                    return SystemColors.Window;
                else
                    return Color.FromArgb(255, 59, 59, 59);
            }
        }

        /// <summary>
        /// SystemColors.WindowTextColor
        /// </summary>
        internal static Color WindowText
        {
            get
            {
                if (!DarkModeEnabled)
                    return SystemColors.WindowText;
                else
                    return Color.LightGray;
            }
        }

        /// <summary>
        /// SystemColors.Highlight
        /// </summary>
        internal static Color Highlight
        {
            get
            {
                // The dark selection is plain gray, paired with light gray HighlightText.
                if (!DarkModeEnabled)
                    return SystemColors.Highlight;
                else
                    return Color.Gray;
            }
        }

        /// <summary>
        /// SystemColors.HighlightText
        /// </summary>
        internal static Color HighlightText
        {
            get
            {
                if (!DarkModeEnabled)
                    return SystemColors.HighlightText;
                else
                    return Color.LightGray;
            }
        }

        /// <summary>
        /// SystemColors.ControlDark
        /// </summary>
        internal static Color ControlDark
        {
            get
            {
                // In dark mode ControlDark equals ControlLightLight (106,106,106), so borders
                // drawn with it are lighter than the dark backgrounds.
                if (!DarkModeEnabled)
                    return SystemColors.ControlDark;
                else
                    return ThemeColors.ControlLightLight;
            }
        }

        #endregion

        #region Theme Control Types

        /// <summary>
        /// Set Dark Mode Control Colors
        /// </summary>
        /// <param name="control"></param>
        internal static void SetControlColor(Control control)
        {
            // Applies the current palette to a single control, picking one branch by its runtime
            // type. A null control is ignored.
            if (control == null)
                return;

            // An attached context menu is themed separately from, and in addition to, whichever
            // type branch matches below.
            if (control.ContextMenuStrip != null)
            {
                control.ContextMenuStrip.BackColor = ThemeColors.Control;
                control.ContextMenuStrip.ForeColor = ThemeColors.ControlText;

                // In light mode the explicit colors are cleared again, so the menu falls back to
                // its default or inherited colors instead of keeping fixed system colors. The same
                // set-then-reset pattern repeats throughout this method.
                if (!ThemeColors.DarkModeEnabled)
                {
                    control.ContextMenuStrip.ResetBackColor();
                    control.ContextMenuStrip.ResetForeColor();
                }
            }

            // The else-if chain stops at the first matching type, so order matters. The Panel and
            // TextBoxFix cases inside a CustomEditListBox, which are left untouched, must stay
            // above the general branches that also match Panel and TextBoxFix.
            if (control is CustomMenuStrip || control is CustomContextMenu)
            {
                control.BackColor = ThemeColors.Control;
                control.ForeColor = ThemeColors.ControlText;

                if (!ThemeColors.DarkModeEnabled)
                {
                    control.ResetBackColor();
                    control.ResetForeColor();
                }
            }
            else if (control is CustomEditListBox)
            {
                (control as CustomEditListBox).BackColor = ThemeColors.Window;
                (control as CustomEditListBox).ForeColor = ThemeColors.WindowText;
            }
            else if (control is CustomListBox)
            {
                CustomListBox cListBox = control as CustomListBox;

                cListBox.BackColor = ThemeColors.Window;
                cListBox.ForeColor = ThemeColors.WindowText;

                // The reset targets the inner ListBox, not the wrapper whose colors were just set.
                if (!ThemeColors.DarkModeEnabled)
                {
                    cListBox.ListBox.ResetBackColor();
                    cListBox.ListBox.ResetForeColor();
                }

                // Dark mode removes the list border; light mode restores Fixed3D.
                cListBox.BorderStyle = ThemeColors.DarkModeEnabled ? BorderStyle.None : BorderStyle.Fixed3D;
            }
            else if (control is CustomCheckedListBox)
            {
                CustomCheckedListBox cListBox = control as CustomCheckedListBox;

                cListBox.BackColor = ThemeColors.Window;
                cListBox.ForeColor = ThemeColors.WindowText;

                if (!ThemeColors.DarkModeEnabled)
                {
                    cListBox.CustomCheckedListBoxData.ResetBackColor();
                    cListBox.CustomCheckedListBoxData.ResetForeColor();
                }

                cListBox.BorderStyle = ThemeColors.DarkModeEnabled ? BorderStyle.None : BorderStyle.Fixed3D;
            }
            else if (control is Panel && control.Parent is CustomEditListBox)
            {
                // DarkMode not yet available for this SubClassed Control
            }
            else if (control is TextBoxFix && control.Parent is CustomEditListBox)
            {
                // DarkMode not yet available for this SubClassed Control
            }
            else if (control is ToolStrip)
            {
                control.BackColor = ThemeColors.Control;
                control.ForeColor = ThemeColors.ControlText;

                if (!ThemeColors.DarkModeEnabled)
                {
                    control.ResetBackColor();
                    control.ResetForeColor();
                }
            }
            else if (control is CustomDataGrid)
            {
                // Border and column header colors are set in both modes, whatever the grid's own
                // color setting.
                var dataGrid = (control as CustomDataGrid);

                dataGrid.BorderColor = ThemeColors.ControlDark;
                dataGrid.ColumnBackColor = ThemeColors.Control;
                dataGrid.ColumnForeColor = ThemeColors.ControlText;

                // When the grid uses its own colors, its body and selection colors are left as
                // they are.
                if (!dataGrid.UseColors)
                {
                    dataGrid.SelectedBackColor = ThemeColors.Highlight;
                    dataGrid.SelectedForeColor = ThemeColors.HighlightText;
                    dataGrid.BackColor = ThemeColors.Window;
                    dataGrid.ForeColor = ThemeColors.WindowText;
                }
            }
            else if (control is TopPanel)
            {
                // DarkMode not yet available for this SubClassed Control
            }
            else if (control is LinkLabel)
            {
                // In light mode the link color is HotTrack under high contrast and blue otherwise.
                // Dark mode uses the light gray text color for links and the 106 gray for active
                // links.
                LinkLabel linkLabel = (control as LinkLabel);

                (control as LinkLabel).LinkColor = ThemeColors.DarkModeEnabled ? ThemeColors.ControlText :
                    SystemInformation.HighContrast ? SystemColors.HotTrack : Color.Blue;

                linkLabel.ActiveLinkColor = ThemeColors.DarkModeEnabled ? ThemeColors.ControlLightLight : Color.Red;
            }
            else if (control is CustomRichTextBox || control is RichTextBox || control is TextBoxFix ||
                control is CustomComboBox || control is ColoredComboBox || control is CustomNumeric ||
                control is ColorGrid || control is CustomButton || control is NewTabControl ||
                control is CheckedListBox || control is CustomDatePicker || control is CustomTreeview)
            {
                // Each sub-branch here sets colors, and then the checks that follow run for every
                // type in this branch, whichever sub-branch matched.
                if (control is NewTabControl)
                {
                    var tabControl = (control as NewTabControl);

                    // In dark mode the tab strip uses Window colors, with Highlight for active,
                    // hot and pressed tabs. In light mode it uses Control colors, with the active
                    // tab in Window colors.
                    tabControl.BackColor = ThemeColors.DarkModeEnabled ? ThemeColors.Window : ThemeColors.Control;
                    tabControl.ForeColor = ThemeColors.DarkModeEnabled ? ThemeColors.WindowText : ThemeColors.ControlText;
                    tabControl.BorderStyle = ThemeColors.DarkModeEnabled ? BorderStyle.FixedSingle : BorderStyle.Fixed3D;
                    tabControl.Renderer.BorderColor = ThemeColors.Window;
                    tabControl.Renderer.InactiveTabBackColor = ThemeColors.DarkModeEnabled ? ThemeColors.Window : ThemeColors.Control;
                    tabControl.Renderer.InactiveTabForeColor = ThemeColors.DarkModeEnabled ? ThemeColors.WindowText : ThemeColors.ControlText;
                    tabControl.Renderer.ActiveTabBackColor = ThemeColors.DarkModeEnabled ? ThemeColors.Highlight : ThemeColors.Window;
                    tabControl.Renderer.ActiveTabForeColor = ThemeColors.DarkModeEnabled ? ThemeColors.HighlightText : ThemeColors.WindowText;
                    tabControl.Renderer.HotTabBackColor = ThemeColors.DarkModeEnabled ? ThemeColors.Highlight : ThemeColors.Control;
                    tabControl.Renderer.HotTabForeColor = ThemeColors.DarkModeEnabled ? ThemeColors.HighlightText : ThemeColors.ControlText;
                    tabControl.Renderer.HotAndActiveTabBackColor = ThemeColors.DarkModeEnabled ? ThemeColors.Highlight : ThemeColors.Control;
                    tabControl.Renderer.PressedTabBackColor = ThemeColors.DarkModeEnabled ? ThemeColors.Highlight : ThemeColors.Control;
                    tabControl.Renderer.UseTabColors = false;

                    // Every tab page gets Control colors in both modes.
                    for (int i = 0; i < tabControl.Tabs.Count; i++)
                    {
                        tabControl.Tabs[i].BackColor = ThemeColors.Control;
                        tabControl.Tabs[i].ForeColor = ThemeColors.ControlText;
                    }
                }
                else if (control is CustomButton)
                {
                    CustomButton cButton = control as CustomButton;

                    cButton.BackColor = ThemeColors.DarkModeEnabled ? ThemeColors.Window : ThemeColors.Control;
                    cButton.ForeColor = ThemeColors.DarkModeEnabled ? ThemeColors.WindowText : ThemeColors.ControlText;
                    // Flat style is needed for FlatAppearance.BorderColor to take effect. Light
                    // mode restores System style and clears the border color to Empty.
                    cButton.FlatStyle = ThemeColors.DarkModeEnabled ? FlatStyle.Flat : FlatStyle.System;
                    cButton.FlatAppearance.BorderColor = ThemeColors.DarkModeEnabled ? ThemeColors.ControlLightLight : Color.Empty;

                    if (!ThemeColors.DarkModeEnabled)
                    {
                        cButton.ResetBackColor();
                        cButton.ResetForeColor();
                    }

                    // Recolors from the bitmap kept in Tag, not from the current Image, so each
                    // toggle starts from the same source. Dark mode turns opaque black pixels into
                    // WindowText; light mode puts the Tag bitmap back as is. A button without an
                    // image, or without a Bitmap in Tag, keeps its image.
                    if (cButton.Image != null && cButton.Tag != null && cButton.Tag is Bitmap)
                        cButton.Image = ThemeColors.DarkModeEnabled ? ZensaLix.Utils.Drawing.ReplaceColor(cButton.Tag as Bitmap, Color.FromArgb(255, 0, 0, 0), ThemeColors.WindowText) : cButton.Tag as Bitmap;
                }
                else if (control is ColorGrid)
                {
                    control.BackColor = ThemeColors.Window;
                    control.ForeColor = ThemeColors.WindowText;
                }
                else if (control is CustomRichTextBox)
                {
                    CustomRichTextBox crtb = control as CustomRichTextBox;

                    // Only rich text boxes with UseRtf5 false are themed, and any on an EditForm
                    // are skipped regardless.
                    if (crtb.UseRtf5 == false)
                    {
                        Form parentForm = crtb.FindForm();

                        if (parentForm == null || parentForm.GetType() != typeof(EditForm))
                        {
                            // With UseControlBackColor the box matches the surrounding panel's
                            // Control colors instead of Window colors, and those colors stay
                            // explicit even in light mode.
                            if (!crtb.UseControlBackColor)
                            {
                                control.BackColor = ThemeColors.Window;
                                control.ForeColor = ThemeColors.WindowText;

                                if (!ThemeColors.DarkModeEnabled)
                                {
                                    control.ResetBackColor(); 
                                    control.ResetForeColor();
                                }
                            }
                            else
                            {
                                control.BackColor = ThemeColors.Control;
                                control.ForeColor = ThemeColors.ControlText;
                            }
                        }
                    }
                }
                else
                {
                    control.BackColor = ThemeColors.Window;
                    control.ForeColor = ThemeColors.WindowText;

                    if (!ThemeColors.DarkModeEnabled)
                    {
                        control.ResetBackColor();
                        control.ResetForeColor();
                    }
                }

                // Runs after the color step above, for every control type in this branch.
                if (control is CustomDatePicker)
                {
                    (control as CustomDatePicker).UserPaint = DarkModeEnabled;
                }

                // ColoredComboBox is left out of the DrawMode switch. A combo already set to
                // OwnerDrawVariable keeps that mode; other combos become owner-drawn only in dark
                // mode.
                if (!(control is ColoredComboBox))
                {
                    if (control is CustomComboBox)
                    {
                        CustomComboBox cBox = control as CustomComboBox;

                        if (cBox.DrawMode != DrawMode.OwnerDrawVariable)
                        {
                            cBox.DrawMode = DarkModeEnabled ? DrawMode.OwnerDrawFixed : DrawMode.Normal;
                        }
                    }
                }

                if (control is TextBoxFix)
                {
                    TextBoxFix tBox = control as TextBoxFix;

                    // A box using the control background is borderless in both modes; otherwise
                    // dark mode uses a single-line border.
                    if (tBox.UseControlBackColor)
                    {
                        tBox.BackColor = ThemeColors.Control;
                        tBox.BorderStyle = BorderStyle.None;
                    }
                    else
                    {
                        tBox.BorderStyle = ThemeColors.DarkModeEnabled ? BorderStyle.FixedSingle : BorderStyle.Fixed3D;
                    }

                    // When FilterText is set but IsFiltering is false, the foreground is
                    // overwritten with the alert color. This has to come after the normal colors,
                    // or they would replace it.
                    if (tBox.FilterText && (!tBox.IsFiltering))
                    {
                        tBox.ForeColor = ThemeColors.AlertColor;
                    }
                }

                // Reached only when the control also matches one of this branch's types, since
                // those types select the branch.
                if (control is CustomCheckedListBoxData)
                {
                    (control as CustomCheckedListBoxData).BorderStyle = ThemeColors.DarkModeEnabled ? BorderStyle.None : BorderStyle.Fixed3D;
                }
                else if (control is CheckedListBox)
                {
                    (control as CheckedListBox).BorderStyle = ThemeColors.DarkModeEnabled ? BorderStyle.None : BorderStyle.Fixed3D;
                }

                if (control is CustomNumeric)
                {
                    (control as CustomNumeric).BorderStyle = ThemeColors.DarkModeEnabled ? BorderStyle.FixedSingle : BorderStyle.Fixed3D;
                }

                // Tree lines take the text color, so they stay visible against the background in
                // either mode.
                if (control is CustomTreeview)
                {
                    (control as CustomTreeview).LineColor = ThemeColors.WindowText;
                }
            }
            else if (control is Label || control is CustomCheckBox || control is RadioButton ||
                control is TableLayoutPanel || control is Panel || control is CustomGroupBox)
            {
                // Labels, check boxes, radio buttons, panels and group boxes take Control colors.
                // Resetting them in light mode lets them inherit from their parent again.
                control.BackColor = ThemeColors.Control;
                control.ForeColor = ThemeColors.ControlText;

                if (!ThemeColors.DarkModeEnabled)
                {
                    control.ResetBackColor();
                    control.ResetForeColor();
                }
            }
            else if (control is CustomTreeview2)
            {
                var customTreeview = control as CustomTreeview2;

                // Tree views on a RawLog form are skipped entirely. On an EditForm only the
                // selection colors change, and the background stays as that form set it.
                if (control.FindForm() == null || control.FindForm().GetType() != typeof(RawLog))
                {
                    customTreeview.SelectedBackgroundColor = ThemeColors.Highlight;
                    customTreeview.SelectedTextColor = ThemeColors.HighlightText;

                    Form parentForm = customTreeview.FindForm();
                    bool isFormWindow = parentForm is RawLog || parentForm is EditForm;

                    if (parentForm == null || isFormWindow == false)
                    {
                        customTreeview.BackColor = ThemeColors.Window;
                        customTreeview.ForeColor = ThemeColors.WindowText;
                    }
                }
            }
            else if (control is ZensaLix.GUI.Controls.NewTabControl.Tab)
            {
                control.BackColor = ThemeColors.Control;
                control.ForeColor = ThemeColors.ControlText;
            }
            else if (control is DataGridView)
            {
                var gridView = control as DataGridView;

                gridView.ColumnHeadersDefaultCellStyle.BackColor = ThemeColors.Control;
                gridView.ColumnHeadersDefaultCellStyle.ForeColor = ThemeColors.ControlText;

                // Header visual styles are turned off in dark mode, which lets the header cell
                // colors set above show. Grid lines use the 106 gray.
                gridView.ColumnHeadersBorderStyle = ThemeColors.DarkModeEnabled ? DataGridViewHeaderBorderStyle.Single : DataGridViewHeaderBorderStyle.Raised;
                gridView.GridColor = ThemeColors.DarkModeEnabled ? ThemeColors.ControlLightLight : ThemeColors.Window;
                gridView.EnableHeadersVisualStyles = !ThemeColors.DarkModeEnabled;

                // Only rows that already exist are recolored; rows added after this call are not
                // touched by it.
                for (int i = 0; i < gridView.RowCount; i++)
                {
                    var gridRow = gridView.Rows[i];

                    gridRow.DefaultCellStyle.BackColor = ThemeColors.Window;
                    gridRow.DefaultCellStyle.ForeColor = ThemeColors.WindowText;
                    gridRow.DefaultCellStyle.SelectionBackColor = ThemeColors.Highlight;
                    gridRow.DefaultCellStyle.SelectionForeColor = ThemeColors.HighlightText;
                }

                gridView.BackColor = ThemeColors.Window;
                gridView.ForeColor = ThemeColors.WindowText;
                gridView.BackgroundColor = ThemeColors.Window;
            }
            else if (control is ListView)
            {
                // Owner drawing of the ListView is switched on only in dark mode, after the usual
                // set-then-reset of colors.
                control.BackColor = ThemeColors.Window;
                control.ForeColor = ThemeColors.WindowText;

                if (!ThemeColors.DarkModeEnabled)
                {
                    control.ResetBackColor();
                    control.ResetForeColor();
                }

                (control as ListView).OwnerDraw = ThemeColors.DarkModeEnabled;
            }
            else if (control is EmoticonsGrid)
            {
                // Inside an EmoticonsForm the grid matches the form with Control colors; anywhere
                // else it uses Window colors.
                if ((control.Parent != null) && (control.Parent is EmoticonsForm))
                {
                    control.BackColor = ThemeColors.Control;
                    control.ForeColor = ThemeColors.ControlText;
                }
                else
                {
                    control.BackColor = ThemeColors.Window;
                    control.ForeColor = ThemeColors.WindowText;
                }
            }

        }

        #endregion

        #region Methods
        /// <summary>
        /// Toggles Dark Mode
        /// </summary>
        /// <param name="enable"></param>
        internal static void ToggleDarkMode(bool enable)
        {
            // Stop if Dark Mode is already in the requested state
            if (DarkModeEnabled == enable)
                return;

            // The flag must be set first, because every getter and UseImmersiveDarkMode below read
            // it. UseImmersiveDarkMode sends 0 unless both its argument and this flag are true.
            DarkModeEnabled = enable;

            // Main Form
            UseImmersiveDarkMode(Options.MainForm.Handle, enable);

            // Open Forms
            foreach (Form openForm in Application.OpenForms)
            {
                // Not MDI Child
                if (!openForm.IsMdiChild)
                {
                    // Only forms that are not MDI children get the title bar attribute.
                    UseImmersiveDarkMode(openForm.Handle, enable);
                }

                // Script dialog forms are not recolored, though they may already have received the
                // title bar attribute above.
                if (!(openForm is IRC.Scripting.Dialogs.DialogForm))
                {
                    // FormWindow
                    if (openForm is FormWindow)
                    {
                        FormWindow formWindow = openForm as FormWindow;

                        // A FormWindow is recolored only once its SearchBox exists.
                        if (formWindow.SearchBox != null)
                        {
                            formWindow.SetDarkModeColors();
                            formWindow.Invalidate();
                        }
                    }
                    // SavedWindow
                    else if (openForm is SavedWindow)
                    {
                        SavedWindow formWindow = openForm as SavedWindow;

                        formWindow.SetDarkModeColors();
                        formWindow.Invalidate();
                    }
                }
            }

            // Docked Panel
            ToggleDockPanelTop(Options.MainForm.DockManager.ServerMonitor);
            ToggleDockPanelTop(Options.MainForm.DockManager.ChannelMonitor);
            ToggleDockPanelTop(Options.MainForm.DockManager.TransferMonitor);
            ToggleDockPanelTop(Options.MainForm.DockManager.NotifyMonitor);
            ToggleDockPanelTop(Options.MainForm.DockManager.NicklistMonitor);
            ToggleDockPanelTop(Options.MainForm.DockManager.HighlightMonitor);
            ToggleDockPanelTop(Options.MainForm.DockManager.PrivateMonitor);
            ToggleDockPanelTop(Options.MainForm.DockManager.UrlMonitor);
            ToggleDockPanelTop(Options.MainForm.DockManager.TreebarMonitor);
            ToggleDockPanelTop(Options.MainForm.DockManager.NoticeMonitor);

            // Tsb24 and the status bar progress bar paint themselves only in dark mode; each is
            // checked for null first.
            if (Options.MainForm.Toolbar.Tsb24 != null)
                Options.MainForm.Toolbar.Tsb24.UserPaint = DarkModeEnabled;

            // Statusbar
            if (Options.MainForm.Statusbar.ToolStripProgressBar != null)
                Options.MainForm.Statusbar.ToolStripProgressBar.UserPaint = DarkModeEnabled;

            // Toolbar
            if (Options.MainForm.Toolbar.Tsb18 != null)
            {
                Options.MainForm.Toolbar.Tsb18.BackColor = ThemeColors.Window;
                Options.MainForm.Toolbar.Tsb18.ForeColor = ThemeColors.WindowText;

                if (!ThemeColors.DarkModeEnabled)
                {
                    Options.MainForm.Toolbar.Tsb18.ResetBackColor();
                    Options.MainForm.Toolbar.Tsb18.ResetForeColor();
                }

                // Tsb18 gets Window colors and becomes owner-drawn in dark mode, the same handling
                // SetControlColor gives combo boxes.
                Options.MainForm.Toolbar.Tsb18.DrawMode = ThemeColors.DarkModeEnabled ? DrawMode.OwnerDrawFixed : DrawMode.Normal;
            }

            // OnDarkModeChanged Event
            if (Scripting.Events)
            {
                // Scripts are checked against a user mask built from the nick on the selected
                // window's server. If there is no such window or server, the quick-connect nick is
                // used instead; for nick bob the mask is bob!*@*.
                FormWindow formWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                string uMask = (((formWindow != null) && (formWindow.Server != null)) ? formWindow.Server.Nick : QuickConnect.Nick) + "!*@*";

                for (int i = 0; i < Scripting.OnEvents.Count; i++)
                {
                    CoreScript cs = Scripting.OnEvents[i];

                    // A script runs only if its second trigger parameter equals DARKMODECHANGED
                    // (ignoring case), its group check passes, and its first trigger parameter,
                    // the level, accepts the mask. The matched level comes back in prefix.
                    if ((cs.TriggerParams != null) && Strings.Compare(cs.TriggerParams[1], "DARKMODECHANGED", true) && IRC.Scripting.Classes.Grouping.CheckGroup(cs) && IRC.Scripting.Classes.UserAccessLevels.CheckAccessLevel(cs.TriggerParams[0], uMask, out string prefix))
                    {
                        Dictionary<string, string> systemVars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                        systemVars.Add("$ulevel", prefix);
                        // Leading plus signs are stripped from the trigger level, so "+10" becomes
                        // "10".
                        systemVars.Add("$clevel", cs.TriggerParams[0].TrimStart('+'));

                        IRC.Scripting.Script script = new IRC.Scripting.Script(cs);

                        long eventId;

                        // Ids come from the shared Scripting.EventId counter, which is advanced
                        // before use. Once the counter reaches long.MaxValue - 1, the event gets
                        // id 0 and the counter is left as it is.
                        if (Scripting.EventId != long.MaxValue - 1)
                            eventId = ++Scripting.EventId;
                        else
                            eventId = 0;

                        // Each matching script gets its own Script instance and fresh, empty
                        // collections; only the two level variables carry values.
                        Scripting.OnEvent(script, "DARKMODECHANGED", eventId, string.Empty,
                            null, null, null, WindowControl.SelectedWindow, new string[] { }, new string[] { },
                            new string[] { }, new string[] { }, new string[] { }, new string[] { }, systemVars,
                            new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                            new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                            new List<string>(), new List<Scripting.Calias>(), new List<ModeParser.ModesStruct>(),
                            null, null, false, true, string.Empty, false, string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Toggles Dark Mode On a Docked Tab Page
        /// </summary>
        /// <param name="tabPage"></param>
        private static void ToggleDockPanelTop(Tab tabPage)
        {
            // An unset monitor tab is ignored.
            if (tabPage == null)
                return;

            // Finds the header panel that hosts the docked tab, recolors it, refreshes its icons
            // for the new palette and repaints it.
            DockPanelTop dockPanelTop = DockManager.FindDockPanelTop(tabPage);

            if (dockPanelTop != null)
            {
                dockPanelTop.BackColor = ThemeColors.Control;
                dockPanelTop.ForeColor = ThemeColors.ControlText;

                if (!ThemeColors.DarkModeEnabled)
                {
                    dockPanelTop.ResetBackColor();
                    dockPanelTop.ResetForeColor();
                }

                dockPanelTop.SetIcons();
                dockPanelTop.Invalidate();
            }
        }

        /// <summary>
        /// System Immersive Dark Mode
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="enabled"></param>
        internal static bool UseImmersiveDarkMode(IntPtr handle, bool enabled)
        {
            // Only builds 17763 and later get the attribute; on older builds nothing is sent and
            // false is returned.
            if (IsWindows10OrGreater(17763))
            {
                var attribute = DWMWA_USE_IMMERSIVE_DARK_MODE_BEFORE_20H1;

                if (IsWindows10OrGreater(18985))
                {
                    attribute = DWMWA_USE_IMMERSIVE_DARK_MODE;
                }

                // The value is 1 only when both the argument and DarkModeEnabled are true, so a
                // call asking for dark while the flag is off still sends 0.
                int useImmersiveDarkMode = enabled && ThemeColors.DarkModeEnabled ? 1 : 0;

                // Returns true only when the HRESULT is 0.
                return DwmSetWindowAttribute(handle, attribute, ref useImmersiveDarkMode, sizeof(int)) == 0;
            }

            return false;
        }

        private static bool IsWindows10OrGreater(int build = -1)
        {
            // Checks the major version and the build separately; with the default -1, any build of
            // version 10 or later passes.
            return Environment.OSVersion.Version.Major >= 10 && Environment.OSVersion.Version.Build >= build;
        }
        #endregion
    }
}
