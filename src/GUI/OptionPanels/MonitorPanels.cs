/*
 * Provides the monitor-panel page of the options dialog, spread over six tabs: general switches,
 * message format, buffer sizes, event display, and include and exclude window lists. The
 * constructor builds the tab control, adds the tabs and then calls Reset, so the controls hold
 * defaults until LoadCurrent copies in the static DockManager settings. Save reads only the
 * controls, never DockManager, and turns them into a "[Monitor]" text section of key=value lines.
 * Within a line, several values are joined by '¦' and list items are followed by commas. Nothing
 * here writes back to DockManager.
 */
using System;
using System.ComponentModel;
using System.Text;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Controls.NewTabControl;
using ZensaLix.GUI.Docking;
using ZensaLix.GUI.OptionPanels.MonitorPanelsTabs;
using ZensaLix.Properties;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.GUI.OptionPanels
{
    /// <summary>
    /// The sealed options page whose Reset, LoadCurrent and Save overrides all go through the six
    /// tab instances below; every setting lives only in those tabs' controls.
    /// </summary>
    sealed class MonitorPanels : OptionsControl
    {
        private IContainer components;
        /// <summary>
        /// Field initializers run before the constructor body, so all six tabs already exist when
        /// the constructor sets their titles and adds them.
        /// </summary>
        private readonly MonitorPanelsTab monitorPanelsTab = new MonitorPanelsTab();
        private readonly MonitorPanelMessagesTab monitorPanelMessagesTab = new MonitorPanelMessagesTab();
        private readonly MonitorPanelsBufferTab monitorPanelsBufferTab = new MonitorPanelsBufferTab();
        private readonly MonitorPanelsEventsTab monitorPanelsEventsTab = new MonitorPanelsEventsTab();
        private readonly MonitorPanelsIncludeTab monitorPanelsIncludeTab = new MonitorPanelsIncludeTab();
        private readonly MonitorPanelsExcludeTab monitorPanelsExcludeTab = new MonitorPanelsExcludeTab();

        internal MonitorPanels()
        {
            Dock = System.Windows.Forms.DockStyle.Fill;
            // Must come before the Tabs.Add calls, because tabControl1 is created only inside
            // InitializeComponent and is null until then.
            InitializeComponent();

            // Tab titles come from the Language resources, except Include, which uses a literal
            // string.
            monitorPanelsTab.Text = Language.MonitorPanels;
            monitorPanelMessagesTab.Text = Language.Messages;
            monitorPanelsBufferTab.Text = Language.Buffer;
            monitorPanelsEventsTab.Text = Language.Events;
            monitorPanelsIncludeTab.Text = "Include";
            monitorPanelsExcludeTab.Text = Language.Exclude;

            // The order of these Add calls sets the order in which the tabs appear in the control.
            tabControl1.Tabs.Add(monitorPanelsTab);
            tabControl1.Tabs.Add(monitorPanelMessagesTab);
            tabControl1.Tabs.Add(monitorPanelsBufferTab);
            tabControl1.Tabs.Add(monitorPanelsEventsTab);
            tabControl1.Tabs.Add(monitorPanelsIncludeTab);
            tabControl1.Tabs.Add(monitorPanelsExcludeTab);

            // Overwrites the "MonitorPanels" name that InitializeComponent assigned, so the
            // control ends up named "panel29".
            Name = "panel29";
            // Loads defaults straight away, so a page that is never given LoadCurrent still shows
            // a complete, valid set of values.
            Reset();
        }

        internal override string Url { get { return "Monitor_Panels_Options"; } }

        /// <summary>
        /// Default state: all six monitor kinds are on, duplicates are ignored, nothing is saved,
        /// scrollbars are shown, every buffer is 100, both window lists are empty and every event
        /// choice is the first entry.
        /// </summary>
        internal override void Reset()
        {
            monitorPanelsTab.Channels.Checked = true;
            monitorPanelsTab.Servers.Checked = true;
            monitorPanelsTab.Privates.Checked = true;
            monitorPanelsTab.Notice.Checked = true;
            monitorPanelsTab.Highlights.Checked = true;
            monitorPanelsTab.Urls.Checked = true;
            monitorPanelsTab.IgnoreDuplicate.Checked = true;
            monitorPanelsTab.ExcludeActive.Checked = false;
            monitorPanelsTab.SavePriv.Checked = false;
            monitorPanelsTab.SaveNotice.Checked = false;
            monitorPanelsTab.SaveHighlights.Checked = false;
            monitorPanelsTab.SaveUrls.Checked = false;
            monitorPanelsTab.PreferVertical.Checked = false;
            monitorPanelsTab.ShowScrollbars.Checked = true;

            // With these defaults Save writes "MonitorBuffer=100¦100¦100¦100¦100¦100".
            monitorPanelsBufferTab.ChannelBuffer.Value = 100;
            monitorPanelsBufferTab.ServerBuffer.Value = 100;
            monitorPanelsBufferTab.PrivateBuffer.Value = 100;
            monitorPanelsBufferTab.NoticeBuffer.Value = 100;
            monitorPanelsBufferTab.HighlightBuffer.Value = 100;
            monitorPanelsBufferTab.UrlBuffer.Value = 100;

            // The default time format comes from the application resources rather than a literal
            // here.
            monitorPanelMessagesTab.TimeFormat.Text = Resources.DefaultTimeStamp;
            monitorPanelMessagesTab.ServerNickcolumn.Checked = false;
            monitorPanelMessagesTab.ServerTimestamp.Checked = true;
            monitorPanelMessagesTab.ServerNetwork.Checked = true;
            monitorPanelMessagesTab.ChannelNickcolumn.Checked = false;
            monitorPanelMessagesTab.ChannelTimestamp.Checked = true;
            monitorPanelMessagesTab.ChannelNetwork.Checked = true;
            monitorPanelMessagesTab.ServerDayChanged.Checked = false;
            monitorPanelMessagesTab.ChannelDayChanged.Checked = false;

            // Clearing both lists makes Save write bare "MonitorExclude=" and "MonitorInclude="
            // lines after a reset.
            monitorPanelsExcludeTab.ExcludeMonitor.Items.Clear();
            monitorPanelsIncludeTab.IncludeMonitor.Items.Clear();

            // Index 0 is also what GetIndex returns for an event missing from DockManager.Events,
            // so a reset and an unconfigured event show the same choice.
            monitorPanelsEventsTab.Messages.SelectedIndex = 0;
            monitorPanelsEventsTab.EventJoin.SelectedIndex = 0;
            monitorPanelsEventsTab.EventModes.SelectedIndex = 0;
            monitorPanelsEventsTab.EventPart.SelectedIndex = 0;
            monitorPanelsEventsTab.EventTopic.SelectedIndex = 0;
            monitorPanelsEventsTab.EventQuit.SelectedIndex = 0;
            monitorPanelsEventsTab.EventCtcp.SelectedIndex = 0;
            monitorPanelsEventsTab.EventKick.SelectedIndex = 0;
            monitorPanelsEventsTab.EventNick.SelectedIndex = 0;
        }

        /// <summary>
        /// Copies the live DockManager values into the controls, one property per control; the
        /// mapping mirrors Reset field for field.
        /// </summary>
        internal override void LoadCurrent()
        {
            monitorPanelsTab.Channels.Checked = DockManager.MonitorChannels;
            monitorPanelsTab.Servers.Checked = DockManager.MonitorServers;
            monitorPanelsTab.Privates.Checked = DockManager.MonitorPrivate;
            monitorPanelsTab.Notice.Checked = DockManager.MonitorNotice;
            monitorPanelsTab.Highlights.Checked = DockManager.MonitorHighlights;
            monitorPanelsTab.Urls.Checked = DockManager.MonitorUrls;
            monitorPanelsTab.IgnoreDuplicate.Checked = DockManager.IgnoreDuplicates;
            monitorPanelsTab.ExcludeActive.Checked = DockManager.ExcluteActive;
            monitorPanelsTab.SavePriv.Checked = DockManager.SavePrivMonitor;
            monitorPanelsTab.SaveNotice.Checked = DockManager.SaveNoticeMonitor;
            monitorPanelsTab.SaveHighlights.Checked = DockManager.SaveHighlightMonitor;
            monitorPanelsTab.SaveUrls.Checked = DockManager.SaveUrlMonitor;
            monitorPanelsTab.PreferVertical.Checked = DockManager.PreferVertical;
            monitorPanelsTab.ShowScrollbars.Checked = DockManager.ShowScrollbars;

            monitorPanelsBufferTab.ChannelBuffer.Value = DockManager.ChannelBuffer;
            monitorPanelsBufferTab.ServerBuffer.Value = DockManager.ServerBuffer;
            monitorPanelsBufferTab.PrivateBuffer.Value = DockManager.PrivateBuffer;
            monitorPanelsBufferTab.NoticeBuffer.Value = DockManager.NoticeBuffer;
            monitorPanelsBufferTab.HighlightBuffer.Value = DockManager.HighlightBuffer;
            monitorPanelsBufferTab.UrlBuffer.Value = DockManager.UrlBuffer;

            monitorPanelMessagesTab.TimeFormat.Text = DockManager.TimeFormat;
            monitorPanelMessagesTab.ServerNickcolumn.Checked = DockManager.ServerNickColumn;
            monitorPanelMessagesTab.ServerTimestamp.Checked = DockManager.ServerTimestamp;
            monitorPanelMessagesTab.ServerNetwork.Checked = DockManager.ServerNetwork;
            monitorPanelMessagesTab.ChannelNickcolumn.Checked = DockManager.ChannelNickColumn;
            monitorPanelMessagesTab.ChannelTimestamp.Checked = DockManager.ChannelTimestamp;
            monitorPanelMessagesTab.ChannelNetwork.Checked = DockManager.ChannelNetwork;
            monitorPanelMessagesTab.ServerDayChanged.Checked = DockManager.ServerDayChanged;
            monitorPanelMessagesTab.ChannelDayChanged.Checked = DockManager.ChannelDayChanged;

            // Clearing first keeps repeated LoadCurrent calls from stacking duplicate entries in
            // the list.
            monitorPanelsExcludeTab.ExcludeMonitor.Items.Clear();
            for (int i = 0; i < DockManager.ExcludeWindows.Count; i++)
                monitorPanelsExcludeTab.ExcludeMonitor.Items.Add(DockManager.ExcludeWindows[i]);

            monitorPanelsIncludeTab.IncludeMonitor.Items.Clear();
            for (int i = 0; i < DockManager.IncludeWindows.Count; i++)
                monitorPanelsIncludeTab.IncludeMonitor.Items.Add(DockManager.IncludeWindows[i]);

            // ShowMessages is assigned directly as an index, while each event goes through
            // GetIndex, which falls back to 0 for missing keys.
            monitorPanelsEventsTab.Messages.SelectedIndex = DockManager.ShowMessages;
            monitorPanelsEventsTab.EventJoin.SelectedIndex = GetIndex(EventName.Join);
            monitorPanelsEventsTab.EventModes.SelectedIndex = GetIndex(EventName.Mode);
            monitorPanelsEventsTab.EventPart.SelectedIndex = GetIndex(EventName.Part);
            monitorPanelsEventsTab.EventTopic.SelectedIndex = GetIndex(EventName.Topic);
            monitorPanelsEventsTab.EventQuit.SelectedIndex = GetIndex(EventName.Quit);
            monitorPanelsEventsTab.EventCtcp.SelectedIndex = GetIndex(EventName.Ctcp);
            monitorPanelsEventsTab.EventKick.SelectedIndex = GetIndex(EventName.Kick);
            monitorPanelsEventsTab.EventNick.SelectedIndex = GetIndex(EventName.Nick);
        }

        /// <summary>
        /// Maps an event to its stored combo index, or 0 when DockManager.Events has no entry for
        /// it. Example: if Events holds only Join→2, EventJoin shows index 2 and the other seven
        /// event boxes show index 0.
        /// </summary>
        private static int GetIndex(EventName eventName)
        {
            if (!DockManager.Events.ContainsKey(eventName))
            {
                return 0;
            }
            return DockManager.Events[eventName];
        }

        /// <summary>
        /// Builds the "[Monitor]" section from the current control state. Every entry is written as
        /// NewLine, key, "=", value, so no entry has a trailing separator. Booleans go through
        /// StringBuilder.Append(bool) and come out as "True" or "False".
        /// </summary>
        internal override string Save()
        {
            StringBuilder temp = new StringBuilder();
            temp.Append("[Monitor]");

            // The six flags appear in a fixed order: channels, servers, privates, notice,
            // highlights, urls. Any reader must split on '¦' in that same order, since positions
            // are the only thing that identify each value.
            temp.Append(Environment.NewLine);
            temp.Append("EnableMonitor=");
            temp.Append(monitorPanelsTab.Channels.Checked);
            temp.Append('¦');
            temp.Append(monitorPanelsTab.Servers.Checked);
            temp.Append('¦');
            temp.Append(monitorPanelsTab.Privates.Checked);
            temp.Append('¦');
            temp.Append(monitorPanelsTab.Notice.Checked);
            temp.Append('¦');
            temp.Append(monitorPanelsTab.Highlights.Checked);
            temp.Append('¦');
            temp.Append(monitorPanelsTab.Urls.Checked);

            temp.Append(Environment.NewLine);
            temp.Append("MonitorBuffer=");
            temp.Append(monitorPanelsBufferTab.ChannelBuffer.Value);
            temp.Append('¦');
            temp.Append(monitorPanelsBufferTab.ServerBuffer.Value);
            temp.Append('¦');
            temp.Append(monitorPanelsBufferTab.PrivateBuffer.Value);
            temp.Append('¦');
            temp.Append(monitorPanelsBufferTab.NoticeBuffer.Value);
            temp.Append('¦');
            temp.Append(monitorPanelsBufferTab.HighlightBuffer.Value);
            temp.Append('¦');
            temp.Append(monitorPanelsBufferTab.UrlBuffer.Value);

            temp.Append(Environment.NewLine);
            // Each item is trimmed; blank items are skipped, and every kept item is followed by a
            // comma. Example: items "#a", "  " and " #b " give "MonitorExclude=#a,#b," with a
            // trailing comma, and an empty list gives just "MonitorExclude=".
            temp.Append("MonitorExclude=");
            for (int i = 0; i < monitorPanelsExcludeTab.ExcludeMonitor.Items.Count; i++)
            {
                if (!string.IsNullOrEmpty(monitorPanelsExcludeTab.ExcludeMonitor.Items[i].ToString().Trim()))
                {
                    temp.Append(monitorPanelsExcludeTab.ExcludeMonitor.Items[i].ToString().Trim());
                    temp.Append(',');
                }
            }

            temp.Append(Environment.NewLine);
            // Uses the same trim, skip-blank and trailing-comma rule as the exclude list.
            temp.Append("MonitorInclude=");
            for (int i = 0; i < monitorPanelsIncludeTab.IncludeMonitor.Items.Count; i++)
            {
                if (!string.IsNullOrEmpty(monitorPanelsIncludeTab.IncludeMonitor.Items[i].ToString().Trim()))
                {
                    temp.Append(monitorPanelsIncludeTab.IncludeMonitor.Items[i].ToString().Trim());
                    temp.Append(',');
                }
            }

            temp.Append(Environment.NewLine);
            temp.Append("MonitorServerNickcolumn=");
            temp.Append(monitorPanelMessagesTab.ServerNickcolumn.Checked);

            temp.Append(Environment.NewLine);
            temp.Append("MonitorServerTimestamp=");
            temp.Append(monitorPanelMessagesTab.ServerTimestamp.Checked);

            temp.Append(Environment.NewLine);
            temp.Append("MonitorServerNetwork=");
            temp.Append(monitorPanelMessagesTab.ServerNetwork.Checked);

            temp.Append(Environment.NewLine);
            temp.Append("MonitorChannelNickcolumn=");
            temp.Append(monitorPanelMessagesTab.ChannelNickcolumn.Checked);

            temp.Append(Environment.NewLine);
            temp.Append("MonitorChannelTimestamp=");
            temp.Append(monitorPanelMessagesTab.ChannelTimestamp.Checked);

            temp.Append(Environment.NewLine);
            temp.Append("MonitorChannelNetwork=");
            temp.Append(monitorPanelMessagesTab.ChannelNetwork.Checked);

            temp.Append(Environment.NewLine);
            temp.Append("MonitorIgnoreDuplicates=");
            temp.Append(monitorPanelsTab.IgnoreDuplicate.Checked);

            temp.Append(Environment.NewLine);
            temp.Append("MonitorExcludeActive=");
            temp.Append(monitorPanelsTab.ExcludeActive.Checked);

            temp.Append(Environment.NewLine);
            temp.Append("MonitorShowMessages=");
            // Writes the raw index; with nothing selected, SelectedIndex is -1 and "-1" is
            // written.
            temp.Append(monitorPanelsEventsTab.Messages.SelectedIndex.ToString());

            temp.Append(Environment.NewLine);
            // Eight indexes follow in the order Join, Modes, Part, Topic, Quit, Ctcp, Kick, Nick,
            // the same order LoadCurrent uses. Example: with defaults the line is
            // "MonitorShowEvents=0¦0¦0¦0¦0¦0¦0¦0".
            temp.Append("MonitorShowEvents=");
            temp.Append(monitorPanelsEventsTab.EventJoin.SelectedIndex.ToString());
            temp.Append('¦');
            temp.Append(monitorPanelsEventsTab.EventModes.SelectedIndex.ToString());
            temp.Append('¦');
            temp.Append(monitorPanelsEventsTab.EventPart.SelectedIndex.ToString());
            temp.Append('¦');
            temp.Append(monitorPanelsEventsTab.EventTopic.SelectedIndex.ToString());
            temp.Append('¦');
            temp.Append(monitorPanelsEventsTab.EventQuit.SelectedIndex.ToString());
            temp.Append('¦');
            temp.Append(monitorPanelsEventsTab.EventCtcp.SelectedIndex.ToString());
            temp.Append('¦');
            temp.Append(monitorPanelsEventsTab.EventKick.SelectedIndex.ToString());
            temp.Append('¦');
            temp.Append(monitorPanelsEventsTab.EventNick.SelectedIndex.ToString());

            temp.Append(Environment.NewLine);
            // Four flags in the order private, notice, highlights, urls, matching the Save
            // checkboxes on the general tab.
            temp.Append("MonitorSave=");
            temp.Append(monitorPanelsTab.SavePriv.Checked);
            temp.Append('¦');
            temp.Append(monitorPanelsTab.SaveNotice.Checked);
            temp.Append('¦');
            temp.Append(monitorPanelsTab.SaveHighlights.Checked);
            temp.Append('¦');
            temp.Append(monitorPanelsTab.SaveUrls.Checked);

            temp.Append(Environment.NewLine);
            temp.Append("MonitorTimestamp=");
            // The time format text is appended exactly as typed, with no trimming or escaping.
            temp.Append(monitorPanelMessagesTab.TimeFormat.Text);

            temp.Append(Environment.NewLine);
            temp.Append("MonitorPreferVertical=");
            temp.Append(monitorPanelsTab.PreferVertical.Checked);

            temp.Append(Environment.NewLine);
            temp.Append("MonitorShowScrollbars=");
            temp.Append(monitorPanelsTab.ShowScrollbars.Checked);

            temp.Append(Environment.NewLine);
            temp.Append("MonitorServerDayChanged=");
            temp.Append(monitorPanelMessagesTab.ServerDayChanged.Checked);

            temp.Append(Environment.NewLine);
            temp.Append("MonitorChannelDayChanged=");
            temp.Append(monitorPanelMessagesTab.ChannelDayChanged.Checked);

            // The first NewLine ends the last entry; the second leaves a blank line after the
            // section.
            temp.Append(Environment.NewLine);

            temp.Append(Environment.NewLine);
            return temp.ToString();
        }

        /// <summary>
        /// The components container is disposed only on an explicit dispose (disposing true), while
        /// base.Dispose runs in both cases so the child controls are still released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates tabControl1 to fill the whole 413×204 panel. Layout is suspended while it is
        /// configured and added, so layout runs once at ResumeLayout instead of after each property
        /// change.
        /// </summary>
        private void InitializeComponent()
        {
            tabControl1 = new NewTabControl();
            SuspendLayout();
            // 
            // tabControl1
            // 
            tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            tabControl1.Location = new System.Drawing.Point(0, 0);
            tabControl1.Name = "tabControl1";
            tabControl1.Size = new System.Drawing.Size(413, 204);
            tabControl1.TabIndex = 0;
            // 
            // MonitorPanels
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(tabControl1);
            Margin = new System.Windows.Forms.Padding(0);
            Name = "MonitorPanels";
            Size = new System.Drawing.Size(413, 204);
            ResumeLayout(false);

        }

        /// <summary>
        /// Assigned only in InitializeComponent; the constructor relies on it being set before any
        /// tab is added.
        /// </summary>
        private NewTabControl tabControl1;
    }
}
