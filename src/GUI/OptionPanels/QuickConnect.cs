/*
 * Builds the quick-connect page of the options dialog as five tabs in one tab control, and moves
 * quick-connect settings between those tabs and the static ZensaLix.GUI.QuickConnect settings. The
 * constructor fills in defaults through Reset. LoadCurrent then overwrites every control from the
 * stored settings. Save reads the controls back into a single "[QuickConnect]" section of
 * key=value lines. minUsers, maxUsers and delayJoins have no control on any tab, so they pass from
 * Reset or LoadCurrent into Save unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI.OptionPanels.QuickConnectTabs;
using ZensaLix.Properties;

namespace ZensaLix.GUI.OptionPanels
{
    /// <summary>
    /// Shares its simple name with ZensaLix.GUI.QuickConnect, so every read of the stored settings
    /// below spells out the full namespace; an unqualified QuickConnect inside this class resolves
    /// to this panel.
    /// </summary>
    sealed internal class QuickConnect : Controls.OptionsControl
    {
        /// <summary>
        /// The tab fields already exist from their initializers; InitializeComponent must run
        /// before the Tabs.Add calls because it creates tabControl1, and the Add calls fix the
        /// tabs' order in the collection.
        /// </summary>
        internal QuickConnect()
        {
            Dock = DockStyle.Fill;
            InitializeComponent();
            quickConnectTab.Text = Language.QuickConnect;
            quickConnectUserInfoTab.Text = Language.UserInfo;
            quickConnectServerInfoTab.Text = Language.ServerInfo;
            quickConnectChannelsTab.Text = Language.Channels_;
            quickConnectCommandsTab.Text = Language.Commands;
            tabControl1.Tabs.Add(quickConnectTab);
            tabControl1.Tabs.Add(quickConnectUserInfoTab);
            tabControl1.Tabs.Add(quickConnectServerInfoTab);
            tabControl1.Tabs.Add(quickConnectChannelsTab);
            tabControl1.Tabs.Add(quickConnectCommandsTab);
            // Runs after InitializeComponent, so it replaces the "QuickConnect" name set there.
            Name = "panel11";
            // Called last, once every tab is attached, so a new panel shows defaults until
            // LoadCurrent is called.
            Reset();
        }

        internal override string Url => "Quick_Connect_Options";

        /// <summary>
        /// Restores built-in defaults in the controls without touching the static settings. For
        /// login name "sam", Nick becomes "sam" and Nick2 becomes "sam" followed by
        /// Resources.Underscore.
        /// </summary>
        internal override void Reset()
        {
            delayJoins = 0;
            minUsers = 5;
            maxUsers = 10000;
            quickConnectTab.UseQuickConnect.Checked = true;
            quickConnectTab.ChanlistStart.Checked = true;
            quickConnectTab.ChanlistList.Checked = true;
            quickConnectTab.AutoUpdate.Checked = false;
            quickConnectUserInfoTab.Nick.Text = Environment.UserName;
            quickConnectUserInfoTab.Nick2.Text = Environment.UserName + Resources.Underscore;
            quickConnectUserInfoTab.Usernick.Text = Language.Username;
            quickConnectUserInfoTab.Realname.Text = Language.Fullname;
            quickConnectServerInfoTab.Serverhost.Text = Resources.DefaultServer;
            quickConnectServerInfoTab.ServerPort.Text = Resources.DefaultPort;
            quickConnectServerInfoTab.Password.Text = string.Empty;
            quickConnectServerInfoTab.EnableSsl.Checked = false;
            // With both lists emptied, a Save right after Reset writes "Autojoin=" with no value.
            quickConnectCommandsTab.QuickAutoCommands.Clear();
            quickConnectChannelsTab.Channels.Items.Clear();
        }

        /// <summary>
        /// The commands box and channel list are cleared before filling, so repeated loads do not
        /// pile up entries.
        /// </summary>
        internal override void LoadCurrent()
        {
            delayJoins = ZensaLix.GUI.QuickConnect.DelayBetweenJoins;
            minUsers = ZensaLix.GUI.QuickConnect.MinUsers;
            maxUsers = ZensaLix.GUI.QuickConnect.MaxUsers;
            quickConnectTab.AutoUpdate.Checked = ZensaLix.GUI.QuickConnect.AutoUpdate;
            quickConnectTab.UseQuickConnect.Checked = ZensaLix.GUI.QuickConnect.ShowQuickConnect;
            quickConnectTab.ChanlistStart.Checked = ZensaLix.GUI.QuickConnect.ShowChannelListStart;
            quickConnectTab.ChanlistList.Checked = ZensaLix.GUI.QuickConnect.ShowChannelList;
            quickConnectUserInfoTab.Nick.Text = ZensaLix.GUI.QuickConnect.Nick;
            quickConnectUserInfoTab.Nick2.Text = ZensaLix.GUI.QuickConnect.AlternateNick;
            quickConnectUserInfoTab.Usernick.Text = ZensaLix.GUI.QuickConnect.UserNick;
            quickConnectUserInfoTab.Realname.Text = ZensaLix.GUI.QuickConnect.RealName;
            quickConnectServerInfoTab.Serverhost.Text = ZensaLix.GUI.QuickConnect.ServerHost;
            quickConnectServerInfoTab.ServerPort.Text = ZensaLix.GUI.QuickConnect.ServerPort;
            quickConnectServerInfoTab.Password.Text = ZensaLix.GUI.QuickConnect.Password;
            quickConnectServerInfoTab.EnableSsl.Checked = ZensaLix.GUI.QuickConnect.EnableSsl;
            quickConnectCommandsTab.QuickAutoCommands.Clear();
            // Each stored command ends with NewLine, so commands "a" and "b" become two lines of
            // text, which Save turns back into ¦-separated entries.
            for (var i = 0; i < ZensaLix.GUI.QuickConnect.QuickCommands.Count; i++)
                quickConnectCommandsTab.QuickAutoCommands.AppendText(ZensaLix.GUI.QuickConnect.QuickCommands[i] + Environment.NewLine);
            // AutoChannels holds one comma-separated string; each piece is trimmed and added only
            // if not already present, so " #a, #b,#a" yields the two items "#a" and "#b".
            var temp = ZensaLix.GUI.QuickConnect.AutoChannels.Split(',');
            quickConnectChannelsTab.Channels.Items.Clear();
            for (var i = 0; i < temp.Length; i++)
            {
                var chan = temp[i].Trim();
                if (!quickConnectChannelsTab.Channels.Items.Contains(chan))
                    quickConnectChannelsTab.Channels.Items.Add(chan);
            }
        }

        /// <summary>
        /// Returns the section as text. Each value follows its key as is, with no escaping, and
        /// booleans appear as "True" or "False". A blank line closes the section.
        /// </summary>
        internal override string Save()
        {
            // Items are trimmed again on the way out and joined with plain commas, the separator
            // LoadCurrent splits on.
            var chans = new List<string>();
            for (var i = 0; i < quickConnectChannelsTab.Channels.Items.Count; i++)
                chans.Add(quickConnectChannelsTab.Channels.Items[i].ToString().Trim());

            var sb = new StringBuilder();
            sb.Append("[QuickConnect]");
            sb.Append(Environment.NewLine);
            sb.Append("QuickConnect=");
            sb.Append(quickConnectTab.UseQuickConnect.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("Usernick=");
            sb.Append(quickConnectUserInfoTab.Usernick.Text);
            sb.Append(Environment.NewLine);
            sb.Append("Nick=");
            sb.Append(quickConnectUserInfoTab.Nick.Text);
            sb.Append(Environment.NewLine);
            sb.Append("Nick2=");
            sb.Append(quickConnectUserInfoTab.Nick2.Text);
            sb.Append(Environment.NewLine);
            sb.Append("Realname=");
            sb.Append(quickConnectUserInfoTab.Realname.Text);
            sb.Append(Environment.NewLine);
            sb.Append("Autojoin=");
            sb.Append(string.Join(",", chans.ToArray()));
            sb.Append(Environment.NewLine);
            sb.Append("Serverhost=");
            sb.Append(quickConnectServerInfoTab.Serverhost.Text);
            sb.Append(Environment.NewLine);
            sb.Append("Serverport=");
            sb.Append(quickConnectServerInfoTab.ServerPort.Text);
            sb.Append(Environment.NewLine);
            sb.Append("ChanlistStart=");
            sb.Append(quickConnectTab.ChanlistStart.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("Chanlist=");
            sb.Append(quickConnectTab.ChanlistList.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("ChanMinUsers=");
            sb.Append(minUsers);
            sb.Append(Environment.NewLine);
            sb.Append("ChanMaxUsers=");
            sb.Append(maxUsers);
            sb.Append(Environment.NewLine);
            sb.Append("ChanDelayJoins=");
            sb.Append(delayJoins);
            sb.Append(Environment.NewLine);
            sb.Append("QuickPassword=");
            sb.Append(quickConnectServerInfoTab.Password.Text);
            sb.Append(Environment.NewLine);
            sb.Append("QuickEnableSsl=");
            sb.Append(quickConnectServerInfoTab.EnableSsl.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("QuickAutoUpdate=");
            sb.Append(quickConnectTab.AutoUpdate.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("QuickCommands=");
            // Every line of the commands box is followed by ¦, the last one included, so lines "a"
            // and "b" give "QuickCommands=a¦b¦". The list must stay on one line because NewLine
            // ends the key.
            foreach (var l in quickConnectCommandsTab.QuickAutoCommands.Lines)
            {
                sb.Append(l);
                sb.Append('¦');
            }
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            return sb.ToString();
        }

        /// <summary>
        /// Reset sets these to 5, 10000 and 0, and LoadCurrent copies the stored values; nothing
        /// else in the class changes them before Save writes them.
        /// </summary>
        private int minUsers;
        private int maxUsers;
        private int delayJoins;
        private IContainer components;

        private ZensaLix.GUI.Controls.NewTabControl.NewTabControl tabControl1;
        private readonly QuickConnectTab quickConnectTab = new QuickConnectTab();
        private readonly QuickConnectUserInfoTab quickConnectUserInfoTab = new QuickConnectUserInfoTab();
        private readonly QuickConnectServerInfoTab quickConnectServerInfoTab = new QuickConnectServerInfoTab();
        private readonly QuickConnectChannelsTab quickConnectChannelsTab = new QuickConnectChannelsTab();
        private readonly QuickConnectCommandsTab quickConnectCommandsTab = new QuickConnectCommandsTab();

        /// <summary>
        /// Disposes the components container only on explicit disposal; base.Dispose runs in both
        /// cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates tabControl1 and docks it to fill the 413 by 178 panel, with the changes batched
        /// between SuspendLayout and ResumeLayout(false).
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new ZensaLix.GUI.Controls.NewTabControl.NewTabControl();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.Size = new System.Drawing.Size(413, 178);
            this.tabControl1.TabIndex = 0;
            // 
            // QuickConnect
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl1);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "QuickConnect";
            this.Size = new System.Drawing.Size(413, 178);
            this.ResumeLayout(false);
        }
    }
}
