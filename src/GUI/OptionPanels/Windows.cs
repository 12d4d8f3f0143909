/*
 * Builds the windows page of the options dialog from six tab pages and moves values between their
 * controls and the live WindowOptions, Toolbar, Menubar, Switchbar and TopicBox settings. Reset
 * loads defaults, LoadCurrent copies the live values in, and Save writes a [Windows] section of
 * Key=Value lines from the controls. Main window geometry has no control on any tab: LoadCurrent
 * captures it from the main form or from WindowOptions into string fields, and Save writes those
 * fields back verbatim. Title and tooltip texts are held per window type in properties of the
 * titles and tooltips tabs, and Save runs those tabs' selection handlers before reading those
 * properties.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.OptionPanels.WindowsTabs;
using ZensaLix.Options;
using ZensaLix.Properties;

namespace ZensaLix.GUI.OptionPanels
{
    internal sealed class Windows : OptionsControl
    {
        private IContainer components;
        private ZensaLix.GUI.Controls.NewTabControl.NewTabControl tabControl1;

        /// <summary>
        /// Each tab page is created by its field initializer, so the constructor can caption it and
        /// add it before Reset touches its controls.
        /// </summary>
        private readonly WindowsTab windowsTab = new WindowsTab();
        private readonly WindowsLayoutTab windowsLayoutTab = new WindowsLayoutTab();
        private readonly WindowsOrderTab windowsOrderTab = new WindowsOrderTab();
        private readonly WindowsTopicboxTab windowsTopicboxTab = new WindowsTopicboxTab();
        private readonly WindowsTitlesTab windowsTitlesTab = new WindowsTitlesTab();
        private readonly WindowsTooltipsTab windowsTooltipsTab = new WindowsTooltipsTab();

        /// <summary>
        /// Set from the main form only when SaveMainWwin is checked during LoadCurrent; Reset sets
        /// it back to false.
        /// </summary>
        private bool fullscreen;

        /// <summary>
        /// Geometry and window mode are kept as text and written verbatim by Save. Because the
        /// constructor calls Reset, the height, width and position initializers here are replaced
        /// by 768, 1366, -1 and -1 before first use. The mode keeps "normal" until LoadCurrent
        /// captures a form state.
        /// </summary>
        private string confWindowheight = "600";
        private string confWindowmode = "normal";
        private string confWindowwidth = "800";
        private string confWindowx = "-1";
        private string confWindowy = "-1";

        internal Windows()
        {
            Dock = DockStyle.Fill;
            InitializeComponent();

            windowsTab.Text = Language.Windows;
            windowsLayoutTab.Text = Language.Layout;
            windowsOrderTab.Text = Language.Order;
            windowsTopicboxTab.Text = Language.Topicbox;
            windowsTitlesTab.Text = Language.Titles;
            windowsTooltipsTab.Text = Language.Tooltips;

            // The pages are added in a fixed order, which is also the order they hold in the Tabs
            // collection.
            tabControl1.Tabs.Add(windowsTab);
            tabControl1.Tabs.Add(windowsLayoutTab);
            tabControl1.Tabs.Add(windowsOrderTab);
            tabControl1.Tabs.Add(windowsTopicboxTab);
            tabControl1.Tabs.Add(windowsTitlesTab);
            tabControl1.Tabs.Add(windowsTooltipsTab);

            // InitializeComponent already set Name to "Windows"; this later assignment replaces
            // it, so the final Name is "panel5".
            Name = "panel5";
            // Puts every control and geometry field into its default state, so Save gives a
            // complete section even if LoadCurrent never runs.
            Reset();
        }

        /// <summary>
        /// Returns whatever is currently typed in the main window title box, without going through
        /// Save.
        /// </summary>
        internal string MainWindowTitle => windowsTitlesTab.MainWindowTitle.Text;

        internal override string Url => "Windows_Options"; 

        /// <summary>
        /// Index defaults are saved exactly as set here; for example, BorderStyle index 4 saves as
        /// BorderStyle=4, and RemoveSavedWindowsInterval index 1 saves as
        /// ClearUnusedWindowsInterval=1.
        /// </summary>
        internal override void Reset()
        {
            windowsTitlesTab.MainWindowTitle.Text = string.Empty;
            windowsTab.TopicBoxPadding.Value = 0;
            windowsTab.EditBoxPadding.Value = 0;
            windowsTitlesTab.WindowTitle.SelectedIndex = 0;
            windowsTooltipsTab.WindowTooltip.SelectedIndex = 0;
            windowsTab.MainTransparency.SelectedIndex = 0;
            windowsTab.UndockedTransparency.SelectedIndex = 0;
            // The per-type titles are reset to the resource defaults, and the editor box below
            // shows the channel default, just as LoadCurrent shows the channel title there.
            windowsTitlesTab.ChannelTitle = Resources.DefaultChannelTitles;
            windowsTitlesTab.ServerTitle = Resources.DefaultServerTitles;
            windowsTitlesTab.PrivateTitle = Resources.DefaultPrivTitles;
            windowsTooltipsTab.ChannelTooltips = string.Empty;
            windowsTooltipsTab.ServerTooltips = string.Empty;
            windowsTooltipsTab.PrivateTooltips = string.Empty;
            windowsTooltipsTab.WindowTooltipText.Text = string.Empty;
            windowsTitlesTab.WindowTitleText.Text = Resources.DefaultChannelTitles;
            windowsTab.AutoTile.SelectedIndex = 0;
            windowsTab.ToggleSearchbox.Checked = true;
            windowsTab.Toolbar.Checked = true;
            windowsTab.DockbarVisible.Checked = true;
            windowsTab.OpenWinMsg.Checked = false;
            windowsTab.OpenWinQuery.Checked = true;
            // AutoFocusWindow is kept as the inverse of the focus option (see LoadCurrent and
            // Save), so false here corresponds to new windows taking focus.
            windowsTab.AutoFocusWindow.Checked = false;
            windowsTab.MinimizePrivateWindows.Checked = true;
            windowsTab.BorderStyle.SelectedIndex = 4;
            windowsTab.UndockedBorderStyle.SelectedIndex = 4;
            windowsTab.ShowTitlebar.Checked = true;
            windowsTab.MenuBarIcon.Checked = true;
            windowsTab.MenubarWindowsIcons.Checked = true;
            windowsTab.ShowMenubar.Checked = true;
            windowsTab.MiddleClickClose.Checked = true;
            windowsTab.HideWindowActivate.Checked = true;
            windowsTab.OpenNewWindowsOnDesktop.Checked = false;
            windowsLayoutTab.IrcMaximized.Checked = false;
            windowsLayoutTab.SaveMainWwin.Checked = true;
            windowsLayoutTab.SaveChannelWindows.Checked = true;
            windowsLayoutTab.MinimizeMdi.Checked = false;
            windowsLayoutTab.RemoveSavedWindows.Checked = true;
            windowsLayoutTab.RemoveSavedWindowsInterval.SelectedIndex = 1;
            // The order list is emptied, so a freshly reset panel saves WindowOrder with no
            // entries.
            windowsOrderTab.WindowOrder.Items.Clear();
            windowsOrderTab.ComboBox1.Text = string.Empty;
            windowsOrderTab.WindowOrder.Items.Clear();
            windowsOrderTab.SortConnected.Checked = false;
            windowsOrderTab.Sortwin.SelectedIndex = 0;
            windowsOrderTab.SortServerWindows.SelectedIndex = 1;
            windowsTopicboxTab.ShowTopic.SelectedIndex = 0;
            windowsTopicboxTab.AutoHideTopic.Checked = false;
            windowsTopicboxTab.AutoHideTopicInterval.Value = 800;

            // These values replace the geometry field initializers; together with fullscreen =
            // false they are what Save writes if LoadCurrent never captures the form.
            confWindowheight = "768";
            confWindowwidth = "1366";
            confWindowx = "-1";
            confWindowy = "-1";
            fullscreen = false;
        }

        /// <summary>
        /// Copies the live settings into the controls, then captures the main window geometry if
        /// that setting is enabled, and fills the window order list.
        /// </summary>
        internal override void LoadCurrent()
        {
            windowsTitlesTab.MainWindowTitle.Text = WindowOptions.TitlebarText;
            windowsTab.MainTransparency.SelectedIndex = WindowOptions.MainTransparency;
            windowsTab.UndockedTransparency.SelectedIndex = WindowOptions.UndockedTransparency;
            windowsTab.TopicBoxPadding.Value = WindowOptions.TopicboxPadding;
            windowsTab.EditBoxPadding.Value = WindowOptions.EditboxPadding;
            windowsTitlesTab.WindowTitleText.Text = WindowOptions.ChannelTitleText;
            windowsTooltipsTab.WindowTooltipText.Text = WindowOptions.ChannelTooltip;
            windowsTitlesTab.ChannelTitle = WindowOptions.ChannelTitleText;
            windowsTitlesTab.ServerTitle = WindowOptions.ServerTitleText;
            windowsTitlesTab.PrivateTitle = WindowOptions.PrivTitleText;
            windowsTooltipsTab.ChannelTooltips = WindowOptions.ChannelTooltip;
            windowsTooltipsTab.ServerTooltips = WindowOptions.ServerTooltips;
            windowsTooltipsTab.PrivateTooltips = WindowOptions.PrivTooltip;
            windowsTab.ToggleSearchbox.Checked = WindowOptions.ToggleSearchbox;
            windowsTab.AutoTile.SelectedIndex = WindowOptions.AutoTile;
            windowsTab.Toolbar.Checked = Toolbar.ShowToolbar;
            windowsTab.DockbarVisible.Checked = GUI.Controls.Switchbar.ShowSwitchbar;
            windowsTab.OpenWinMsg.Checked = WindowOptions.OpenWindowOnMsg;
            windowsTab.OpenWinQuery.Checked = WindowOptions.OpenWindowOnPriv;
            // The checkbox holds the inverse of FocusNewWindows, and Save inverts it again. So
            // FocusNewWindows true leaves the box unchecked and still saves AutoFocusWin=True.
            windowsTab.AutoFocusWindow.Checked = !WindowOptions.FocusNewWindows;
            windowsTab.MinimizePrivateWindows.Checked = !WindowOptions.FocusNewPrivateWindows;
            // The enum values are cast directly to combo indexes, so the combo items must be in
            // the same order as the enum values.
            windowsTab.BorderStyle.SelectedIndex = (int)WindowOptions.BorderStyle;
            windowsTab.UndockedBorderStyle.SelectedIndex = (int)WindowOptions.UndockedWindowStyle;
            windowsTab.ShowTitlebar.Checked = WindowOptions.ShowTitlebar;
            windowsTab.MenuBarIcon.Checked = WindowOptions.MenubarShowIcons;
            windowsTab.MenubarWindowsIcons.Checked = WindowOptions.MenubarShowWindowsIcons;
            windowsTab.ShowMenubar.Checked = Menubar.ShowMenubar;
            windowsTab.MiddleClickClose.Checked = WindowOptions.MiddleClickClose;
            windowsTab.HideWindowActivate.Checked = WindowOptions.HideWindowActivate;
            windowsTab.OpenNewWindowsOnDesktop.Checked = WindowOptions.OpenNewWindowsOnDesktop;
            windowsLayoutTab.IrcMaximized.Checked = WindowOptions.StartMaximized;
            windowsLayoutTab.SaveMainWwin.Checked = WindowOptions.RestoreMainWindow;
            windowsLayoutTab.SaveChannelWindows.Checked = WindowOptions.SaveChannels;
            windowsLayoutTab.MinimizeMdi.Checked = WindowOptions.MinimizeOnClose;
            windowsLayoutTab.RemoveSavedWindows.Checked = WindowOptions.RemoveUnusedWindows;
            windowsLayoutTab.RemoveSavedWindowsInterval.SelectedIndex = WindowOptions.RemoveUnusedWindowsInterval;

            // Geometry is captured only when restoring the main window is enabled; otherwise the
            // fields keep their values from Reset or from an earlier load.
            if (windowsLayoutTab.SaveMainWwin.Checked)
            {
                // A maximized form reports its maximized bounds, so the size and position stored
                // in WindowOptions are used instead. The mode string still records the maximized
                // state.
                if (Options.Options.MainForm.WindowState == FormWindowState.Maximized)
                {
                    confWindowheight = WindowOptions.WindowHeight.ToString();
                    confWindowwidth = WindowOptions.WindowWidth.ToString();
                    confWindowx = WindowOptions.WindowX.ToString();
                    confWindowy = WindowOptions.WindowY.ToString();
                    confWindowmode = Options.Options.MainForm.WindowState.ToString();
                }
                else
                {
                    // In any state other than maximized, the live bounds of the form are taken.
                    // The mode becomes the name of the FormWindowState value, such as Normal.
                    confWindowheight = Options.Options.MainForm.Height.ToString();
                    confWindowwidth = Options.Options.MainForm.Width.ToString();
                    confWindowx = Options.Options.MainForm.Location.X.ToString();
                    confWindowy = Options.Options.MainForm.Location.Y.ToString();
                    confWindowmode = Options.Options.MainForm.WindowState.ToString();
                }
                fullscreen = Options.Options.MainForm.FullScreen;
            }

            windowsOrderTab.SortConnected.Checked = WindowOptions.SortServerWindowsByConnection;
            windowsOrderTab.Sortwin.SelectedIndex = WindowOptions.WindowSortOrder;
            windowsOrderTab.SortServerWindows.SelectedIndex = WindowOptions.ServerWindowSortOrder;
            // Each pass splits the stored comma list again, drops empty entries and adds the i-th
            // entry; for example, "a,,b" adds a and then b. Entries are appended to whatever the
            // list already holds.
            for (var i = 0; i < WindowOptions.WindowOrderOptions.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).Length; i++)
            {
                windowsOrderTab.WindowOrder.Items.Add(WindowOptions.WindowOrderOptions.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries)[i]);
            }

            windowsTopicboxTab.AutoHideTopic.Checked = TopicBox.AutoHide;
            // The topic box autohide state and interval come from TopicBox, while the show mode
            // comes from WindowOptions as an enum cast to an index.
            windowsTopicboxTab.AutoHideTopicInterval.Value = TopicBox.AutoHideInterval;
            windowsTopicboxTab.ShowTopic.SelectedIndex = (int)WindowOptions.ShowTopic;
        }

        /// <summary>
        /// Builds the section as "[Windows]" followed by one Key=Value line per setting. Checkboxes
        /// are written as True or False, combos as their selected index, and the geometry fields as
        /// the stored text.
        /// </summary>
        internal override string Save()
        {
            // Runs both tabs' selection-changed handlers, with the current combos as senders,
            // before ChannelTitle, ServerTitle, PrivateTitle and the tooltip properties are read
            // further down, so any state those handlers update is current when it is written.
            windowsTitlesTab.WindowTitleOnSelectedIndexChanged(windowsTitlesTab.WindowTitle, EventArgs.Empty);
            windowsTooltipsTab.WindowTooltipOnSelectedIndexChanged(windowsTooltipsTab.WindowTooltip, EventArgs.Empty);

            var sb = new StringBuilder();
            sb.Append("[Windows]");
            sb.Append(Environment.NewLine);
            sb.Append("ClearUnusedWindows=");
            sb.Append(windowsLayoutTab.RemoveSavedWindows.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("ClearUnusedWindowsInterval=");
            sb.Append(windowsLayoutTab.RemoveSavedWindowsInterval.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("SortWin=");
            sb.Append(windowsOrderTab.Sortwin.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("SortServerWin=");
            sb.Append(windowsOrderTab.SortServerWindows.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("SortServerWinStatus=");
            sb.Append(windowsOrderTab.SortConnected.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("AutoFocusWin=");
            // Inverted again on output, which undoes the inversion made in LoadCurrent.
            sb.Append(!windowsTab.AutoFocusWindow.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("MinimizePrivateWindows=");
            sb.Append(windowsTab.MinimizePrivateWindows.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("ircMaximized=");
            sb.Append(windowsLayoutTab.IrcMaximized.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("OpenWinMsg=");
            sb.Append(windowsTab.OpenWinMsg.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("OpenWinPriv=");
            sb.Append(windowsTab.OpenWinQuery.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("ShowTopic=");
            sb.Append(windowsTopicboxTab.ShowTopic.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("DockbarVis=");
            sb.Append(windowsTab.DockbarVisible.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("ShowMenubar=");
            sb.Append(windowsTab.ShowMenubar.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("Toolbar=");
            sb.Append(windowsTab.Toolbar.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("SaveMainWin=");
            sb.Append(windowsLayoutTab.SaveMainWwin.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("SaveChannels=");
            sb.Append(windowsLayoutTab.SaveChannelWindows.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("MinimizeMdi=");
            sb.Append(windowsLayoutTab.MinimizeMdi.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("WindowHeight=");
            // The geometry fields are written exactly as captured by LoadCurrent or as set by
            // Reset, with no parsing or range check here.
            sb.Append(confWindowheight);
            sb.Append(Environment.NewLine);
            sb.Append("WindowWidth=");
            sb.Append(confWindowwidth);
            sb.Append(Environment.NewLine);
            sb.Append("WindowX=");
            sb.Append(confWindowx);
            sb.Append(Environment.NewLine);
            sb.Append("WindowY=");
            sb.Append(confWindowy);
            sb.Append(Environment.NewLine);
            sb.Append("WindowMode=");
            sb.Append(confWindowmode);
            sb.Append(Environment.NewLine);
            sb.Append("Fullscreen=");
            sb.Append(fullscreen);
            sb.Append(Environment.NewLine);
            sb.Append("ChannelTitles=");
            sb.Append(windowsTitlesTab.ChannelTitle);
            sb.Append(Environment.NewLine);
            sb.Append("ServerTitles=");
            sb.Append(windowsTitlesTab.ServerTitle);
            sb.Append(Environment.NewLine);
            sb.Append("PrivTitles=");
            sb.Append(windowsTitlesTab.PrivateTitle);
            sb.Append(Environment.NewLine);
            sb.Append("ChannelTooltip=");
            sb.Append(windowsTooltipsTab.ChannelTooltips);
            sb.Append(Environment.NewLine);
            sb.Append("ServerTooltip=");
            sb.Append(windowsTooltipsTab.ServerTooltips);
            sb.Append(Environment.NewLine);
            sb.Append("PrivTooltip=");
            sb.Append(windowsTooltipsTab.PrivateTooltips);
            sb.Append(Environment.NewLine);
            sb.Append("BorderStyle=");
            sb.Append(windowsTab.BorderStyle.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("UndockedWindowStyle=");
            sb.Append(windowsTab.UndockedBorderStyle.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("ShowTitlebar=");
            sb.Append(windowsTab.ShowTitlebar.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("MenubarIcons=");
            sb.Append(windowsTab.MenuBarIcon.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("MenubarWindowIcons=");
            sb.Append(windowsTab.MenubarWindowsIcons.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("AutoTile=");
            sb.Append(windowsTab.AutoTile.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("MiddleClickClose=");
            sb.Append(windowsTab.MiddleClickClose.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("HideWindowActivate=");
            sb.Append(windowsTab.HideWindowActivate.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("TopicBoxPadding=");
            sb.Append(windowsTab.TopicBoxPadding.Value);
            sb.Append(Environment.NewLine);
            sb.Append("EditBoxPadding=");
            sb.Append(windowsTab.EditBoxPadding.Value);
            sb.Append(Environment.NewLine);
            sb.Append("OpenNewWindowsOnDesktop=");
            sb.Append(windowsTab.OpenNewWindowsOnDesktop.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("ToggleSearchBox=");
            sb.Append(windowsTab.ToggleSearchbox.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("AutoHideTopicbox=");
            sb.Append(windowsTopicboxTab.AutoHideTopic.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("AutoHideTopicboxInterval=");
            sb.Append(windowsTopicboxTab.AutoHideTopicInterval.Value);
            sb.Append(Environment.NewLine);
            sb.Append("MainTransparency=");
            sb.Append(windowsTab.MainTransparency.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("UndockedTransparency=");
            sb.Append(windowsTab.UndockedTransparency.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("WindowOrder=");

            // Joins the items with commas and then trims trailing commas, so items a and b give
            // "a,b" and an empty list gives an empty value. TrimEnd removes every trailing comma,
            // including any comma at the end of the last item's own text.
            var windowOrder = new StringBuilder();
            for (var i = 0; i < windowsOrderTab.WindowOrder.Items.Count; i++)
            {
                windowOrder.Append(windowsOrderTab.WindowOrder.Items[i]);
                windowOrder.Append(',');
            }
            sb.Append(windowOrder.ToString().TrimEnd(','));
            sb.Append(Environment.NewLine);
            // A second newline leaves an empty line after the section's last key.
            sb.Append(Environment.NewLine);
            return sb.ToString();
        }

        /// <summary>
        /// Disposes the designer container only when called from Dispose() rather than from the
        /// finalizer, then lets the base class release the control and its children.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets up the tab control inside SuspendLayout and ResumeLayout so that layout runs only
        /// once, after the tab control has been added and the panel has been sized.
        /// </summary>
        private void InitializeComponent()
        {
            tabControl1 = new ZensaLix.GUI.Controls.NewTabControl.NewTabControl();
            SuspendLayout();

            tabControl1.Dock = DockStyle.Fill;
            tabControl1.Location = new Point(0, 0);
            tabControl1.Name = "tabControl1";
            tabControl1.Size = new Size(413, 179);
            tabControl1.TabIndex = 0;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tabControl1);
            Margin = new Padding(0);
            Name = "Windows";
            Size = new Size(413, 179);
            ResumeLayout(false);
        }
    }
}
