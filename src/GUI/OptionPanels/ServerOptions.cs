/*
 * Builds the server page of the options dialog from eight tabs in one tab control. It moves
 * settings between those tabs and several static stores: ZensaLix.Options.ServerOptions, IrcCore,
 * Identd, Dde, Upnp and Sts. The constructor applies defaults through Reset, and LoadCurrent
 * overwrites the controls from the stores. Save reads the controls back into the [Server],
 * [Identd], [Dde] and [Upnp] sections, each closed by a blank line. Some values bypass the
 * controls: fields hold the include and exclude channel lists and the second UTF-8 fallback flag,
 * and the UPnP address comes from Upnp.UpnpLocalIp when Save runs.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI.OptionPanels.ServerTabs;
using ZensaLix.Options;
using ZensaLix.Properties;
using ZensaLix.Utils;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Identd;
using ZensaLix.IRC.Scripting.Classes;

namespace ZensaLix.GUI.OptionPanels
{
    /// <summary>
    /// Shares its simple name with ZensaLix.Options.ServerOptions, which is why reads of the stored
    /// settings below use the full namespace; an unqualified ServerOptions here means this panel.
    /// </summary>
    sealed internal class ServerOptions : Controls.OptionsControl
    {
        /// <summary>
        /// InitializeComponent must run before the Tabs.Add calls because it creates tabControl1.
        /// Three tab titles are fixed strings and the rest come from Language.
        /// </summary>
        internal ServerOptions()
        {
            Dock = DockStyle.Fill;
            InitializeComponent();
            serverTab.Text = Language.Server;
            serverIdentdTab.Text = Language.Identd;
            serverDdeTab.Text = "Dde";
            serverUpnpTab.Text = "Upnp";
            serverCertificateTab.Text = Language.Certificates;
            serverIrcv3Tab.Text = "IRCv3";
            serverReconnectTab.Text = Language.Reconnect;
            serverTrackAwayTab.Text = Language.TrackAway;
            tabControl1.Tabs.Add(serverTab);
            tabControl1.Tabs.Add(serverIdentdTab);
            tabControl1.Tabs.Add(serverDdeTab);
            tabControl1.Tabs.Add(serverUpnpTab);
            tabControl1.Tabs.Add(serverCertificateTab);
            tabControl1.Tabs.Add(serverIrcv3Tab);
            tabControl1.Tabs.Add(serverReconnectTab);
            tabControl1.Tabs.Add(serverTrackAwayTab);
            // Runs after InitializeComponent, so it replaces the "ServerOptions" name set there.
            Name = "panel10";
            // Called last, once every tab is attached, so a new panel shows defaults until
            // LoadCurrent runs.
            Reset();
        }

        /// <summary>
        /// Reads the checkbox on every access, so it reflects an unsaved change on the IRCv3 tab
        /// rather than the stored Sts.UseSts value.
        /// </summary>
        internal bool UseSts => serverIrcv3Tab.UseSts.Checked;

        internal override string Url => "Server_Options";

        /// <summary>
        /// Puts built-in defaults into the controls and the two channel lists, leaving every static
        /// store untouched.
        /// </summary>
        internal override void Reset()
        {
            // The channel lists have no control on this page; once cleared, a Save writes empty
            // AutoUpdateChannelsInclude and AutoUpdateChannelsExclude values.
            includeChannels.Clear();
            excludeChannels.Clear();
            serverTab.ConfirmConnect.SelectedIndex = 0;
            serverTab.AlwaysAutoJoin.Checked = false;
            serverTab.SaveServers.Checked = false;
            serverReconnectTab.AutoResume.Checked = true;
            serverTab.DefaultPort.Text = Resources.DefaultPort;
            serverTab.NewServerlist.Checked = true;
            serverTab.RegainNick.Checked = false;
            serverTab.SendDelay.Value = 200;
            serverReconnectTab.AutoReconnect.Checked = true;
            serverReconnectTab.AutoRetry.Checked = true;
            serverReconnectTab.RetryAfter.Value = 5;
            serverReconnectTab.AutoRetryTimes.Value = 99;
            serverTab.QuitMsg.Text = Resources.DefaultQuitMessage;
            serverTab.PartMsg.Text = Resources.DefaultPartMessage;
            serverTab.DefaultBan.Text = Resources.DefaultBanMask;
            serverTab.RandomQuit.Checked = false;
            serverTrackAwayTab.TrackAway.Checked = false;
            serverTrackAwayTab.TrackAwayMax.Value = 100;
            serverTab.ServerListGroupLabels.Checked = false;
            serverTab.UseUtf8Fallback.Checked = false;
            // InitialIndex is the text Save writes as DefaultEnc, so it is set apart from the
            // combo box. If assigning SelectedValue throws, the catch drops the error and
            // InitialIndex still carries the default.
            serverTab.InitialIndex = "65001";
            try { serverTab.DefaultEncoding.SelectedValue = "65001"; } catch { }
            serverTab.CloseServerlistConnect.Checked = false;
            serverTab.CloseWindowsDisconnect.Checked = false;
            serverTab.RegainNickSecs.Value = 10;
            serverIdentdTab.Useident.Checked = true;
            serverIdentdTab.IdentNick.Text = "AdiIRC";
            serverIdentdTab.IdentSys.Text = Resources.UNIX;
            serverIdentdTab.IdentPort.Value = Num.ToInt(Resources.DefaultIndentPort, 113);
            serverIdentdTab.IdentWhileConnecting.Checked = true;
            serverIdentdTab.ShowIdentdRequests.Checked = true;
            serverIdentdTab.IdentUseUsername.Checked = true;
            serverDdeTab.DdeServer.Checked = true;
            serverDdeTab.DdeName.Text = "AdiIRC";
            serverDdeTab.DdeCheckName.Checked = false;
            serverDdeTab.DdeDelay.Value = 300;
            serverUpnpTab.UseUpnpIp.Checked = true;
            serverUpnpTab.UseUpnpDcc.Checked = true;
            serverUpnpTab.UseUpnpIdentd.Checked = true;
            // Because the constructor runs Reset, this empty path is what stays after LoadCurrent
            // when the stored certificate fails Files.IsFile.
            serverCertificateTab.Certificate.Text = string.Empty;
            serverCertificateTab.ValidateCert.SelectedIndex = 1;
            serverIrcv3Tab.DisconnectSaslError.Checked = false;
            serverIrcv3Tab.UseEchoMessage.Checked = false;
            serverIrcv3Tab.UseSts.Checked = true;
            serverIrcv3Tab.ShowEchoMessage.SelectedIndex = 0;
            serverIrcv3Tab.UseServerTime.Checked = true;
        }

        /// <summary>
        /// Snapshots taken once, when the panel is built. utf8fallback2 has no control, and Save
        /// writes it exactly as read here, so a later change to IrcCore.UseUtf8Fallback2 does not
        /// reach this panel's output.
        /// </summary>
        private readonly bool utf8fallback2 = IrcCore.UseUtf8Fallback2;
        private readonly bool useServerTime = IrcCore.UseServerTime;
        /// <summary>
        /// The panel's own list objects: LoadCurrent fills them from the stored lists and Save
        /// joins them with commas, so adding to or clearing them leaves the stored lists alone.
        /// </summary>
        private readonly CsList includeChannels = new CsList();
        private readonly CsList excludeChannels = new CsList();

        /// <summary>
        /// Overwrites each control from the static stores.
        /// </summary>
        internal override void LoadCurrent()
        {
            // Both lists are cleared before copying, so loading twice does not duplicate entries.
            includeChannels.Clear();
            excludeChannels.Clear();
            for (var i = 0; i < ZensaLix.Options.ServerOptions.IncludeChannels.Count; i++)
                includeChannels.Add(ZensaLix.Options.ServerOptions.IncludeChannels[i]);
            for (var i = 0; i < ZensaLix.Options.ServerOptions.ExcludeChannels.Count; i++)
                excludeChannels.Add(ZensaLix.Options.ServerOptions.ExcludeChannels[i]);
            serverTab.ConfirmConnect.SelectedIndex = ZensaLix.Options.ServerOptions.ConfirmConnect;
            serverTab.AlwaysAutoJoin.Checked = ZensaLix.Options.ServerOptions.AlwaysAutoJoin;
            serverTab.SaveServers.Checked = ZensaLix.Options.ServerOptions.SaveServers;
            serverReconnectTab.AutoResume.Checked = ZensaLix.Options.ServerOptions.AutoResume;
            serverTab.DefaultPort.Text = ZensaLix.Options.ServerOptions.DefaultPort;
            serverTab.NewServerlist.Checked = ZensaLix.Options.ServerOptions.UseNewServerlist;
            serverTab.RegainNick.Checked = IrcCore.RegainNick;
            serverTab.SendDelay.Value = IrcCore.SendDelay;
            serverReconnectTab.AutoReconnect.Checked = IrcCore.AutoReconnect;
            serverReconnectTab.AutoRetry.Checked = IrcCore.AutoRetry;
            serverReconnectTab.RetryAfter.Value = IrcCore.AutoRetryTime;
            serverReconnectTab.AutoRetryTimes.Value = IrcCore.AutoRetrys;
            serverTab.QuitMsg.Text = ZensaLix.Options.ServerOptions.DefaultQuitMsg;
            serverTab.PartMsg.Text = ZensaLix.Options.ServerOptions.DefaultPartMsg;
            serverTab.DefaultBan.Text = ZensaLix.Options.ServerOptions.DefaultBanType;
            serverTab.RandomQuit.Checked = ZensaLix.Options.ServerOptions.UseRandomQuitMessage;
            serverTrackAwayTab.TrackAway.Checked = IrcCore.TrackAway;
            serverTrackAwayTab.TrackAwayMax.Value = IrcCore.TrackAwayMax;
            serverTab.ServerListGroupLabels.Checked = ZensaLix.Options.ServerOptions.UseServerGroupLabels;
            serverTab.UseUtf8Fallback.Checked = IrcCore.UseUtf8Fallback;
            // Stores -1 when the option's code page equals Encoding.Default's, otherwise the
            // option's own page as text. For example, pages 1200 and 1252 give "1200", and equal
            // pages give "-1".
            serverTab.InitialIndex = (ZensaLix.Options.ServerOptions.DefaultEncoding.CodePage == Encoding.Default.CodePage ? -1 : ZensaLix.Options.ServerOptions.DefaultEncoding.CodePage).ToString();
            // Same choice as above, applied to the combo box. A rejected value is swallowed, and
            // InitialIndex still feeds Save.
            try { serverTab.DefaultEncoding.SelectedValue = ZensaLix.Options.ServerOptions.DefaultEncoding.CodePage == Encoding.Default.CodePage ? -1 : ZensaLix.Options.ServerOptions.DefaultEncoding.CodePage; } catch { }
            serverTab.CloseServerlistConnect.Checked = ZensaLix.Options.ServerOptions.CloseServerlistConnect;
            serverTab.CloseWindowsDisconnect.Checked = ZensaLix.Options.ServerOptions.CloseWindowsDisconnect;
            serverTab.RegainNickSecs.Value = ZensaLix.Options.ServerOptions.RegainNickSecs;
            // Called only after the track-away and reconnect values above are loaded, so whatever
            // these methods read already holds the loaded state.
            serverTrackAwayTab.ToggleTrackAway();
            serverReconnectTab.ToggleRetry();
            serverIdentdTab.Useident.Checked = Identd.UseIdent;
            serverIdentdTab.IdentNick.Text = Identd.IdentNick;
            serverIdentdTab.IdentSys.Text = Identd.IdentSys;
            serverIdentdTab.IdentPort.Value = Identd.IdentPort;
            serverIdentdTab.IdentWhileConnecting.Checked = Identd.OnlyWhileConnecting;
            serverIdentdTab.ShowIdentdRequests.Checked = Identd.ShowIdentdRequests;
            serverIdentdTab.IdentUseUsername.Checked = Identd.IdentUseUsername;
            serverDdeTab.DdeServer.Checked = Dde.DdeServer;
            serverDdeTab.DdeName.Text = Dde.DdeName;
            serverDdeTab.DdeCheckName.Checked = Dde.DdeCheckName;
            serverDdeTab.DdeDelay.Value = Dde.DdeDelay;
            serverUpnpTab.UseUpnpIp.Checked = Upnp.UsePnpIp;
            serverUpnpTab.UseUpnpDcc.Checked = Upnp.UseUpnpDcc;
            serverUpnpTab.UseUpnpIdentd.Checked = Upnp.UseUpnpIdentd;
            // If the control rejects the stored index, the exception is swallowed and the earlier
            // selection stays, which is index 1 from Reset when nothing else has set it.
            try
            {
                serverCertificateTab.ValidateCert.SelectedIndex = ZensaLix.Options.ServerOptions.ValidateCertificates;
            }
            catch
            {
            }
            // The path is copied only when Files.IsFile accepts it; otherwise the box keeps its
            // previous text.
            if (Files.IsFile(ZensaLix.Options.ServerOptions.Certificate))
                serverCertificateTab.Certificate.Text = ZensaLix.Options.ServerOptions.Certificate;
            serverIrcv3Tab.UseSts.Checked = ZensaLix.IRC.Core.IRCv3.Sts.UseSts;
            serverIrcv3Tab.UseEchoMessage.Checked = ZensaLix.Options.ServerOptions.UseEchoMessage;
            serverIrcv3Tab.DisconnectSaslError.Checked = ZensaLix.Options.ServerOptions.DisconnectSasl;
            serverIrcv3Tab.ShowEchoMessage.SelectedIndex = ZensaLix.Options.ServerOptions.ShowEchoMessage;
            serverIrcv3Tab.UseServerTime.Checked = IrcCore.UseServerTime;
        }

        /// <summary>
        /// Builds four sections in a fixed key order. Values are written as they stand, with no
        /// escaping, and booleans appear as "True" or "False".
        /// </summary>
        internal override string Save()
        {
            var sb = new StringBuilder();
            sb.Append("[Server]");
            sb.Append(Environment.NewLine);
            sb.Append("NewServerlist=");
            sb.Append(serverTab.NewServerlist.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("RetryAfter=");
            sb.Append(serverReconnectTab.RetryAfter.Value);
            sb.Append(Environment.NewLine);
            sb.Append("AutoRetry=");
            sb.Append(serverReconnectTab.AutoRetry.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("AutoRetryTimes=");
            sb.Append(serverReconnectTab.AutoRetryTimes.Value);
            sb.Append(Environment.NewLine);
            sb.Append("AutoReconnect=");
            sb.Append(serverReconnectTab.AutoReconnect.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("AutoResume=");
            sb.Append(serverReconnectTab.AutoResume.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("QuitMsg=");
            sb.Append(serverTab.QuitMsg.Text);
            sb.Append(Environment.NewLine);
            sb.Append("RandomQuit=");
            sb.Append(serverTab.RandomQuit.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("PartMsg=");
            sb.Append(serverTab.PartMsg.Text);
            sb.Append(Environment.NewLine);
            sb.Append("DefaultBan=");
            sb.Append(serverTab.DefaultBan.Text);
            sb.Append(Environment.NewLine);
            sb.Append("UseUtf8Fallback=");
            sb.Append(serverTab.UseUtf8Fallback.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("UseUtf8Fallback2=");
            // Comes from the construction-time snapshot, not from any control.
            sb.Append(utf8fallback2);
            sb.Append(Environment.NewLine);
            sb.Append("ConfirmConnect=");
            sb.Append(serverTab.ConfirmConnect.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("TrackAway=");
            sb.Append(serverTrackAwayTab.TrackAway.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("TrackAwayMax=");
            sb.Append(serverTrackAwayTab.TrackAwayMax.Value);
            sb.Append(Environment.NewLine);
            sb.Append("SendDelay=");
            sb.Append(serverTab.SendDelay.Value);
            sb.Append(Environment.NewLine);
            sb.Append("UseServerGroupLabels=");
            sb.Append(serverTab.ServerListGroupLabels.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("DefaultEnc=");
            // Written from InitialIndex, the text set by Reset or LoadCurrent, and not read back
            // from the combo box.
            sb.Append(serverTab.InitialIndex);
            sb.Append(Environment.NewLine);
            sb.Append("RegainNick=");
            sb.Append(serverTab.RegainNick.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("Certificate=");
            // The path goes through Files.ReplacePath only in the output; the text box keeps what
            // the user sees.
            sb.Append(Files.ReplacePath(serverCertificateTab.Certificate.Text));
            sb.Append(Environment.NewLine);
            sb.Append("ValidateCert=");
            sb.Append(serverCertificateTab.ValidateCert.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("DefaultPort=");
            sb.Append(serverTab.DefaultPort.Text);
            sb.Append(Environment.NewLine);
            sb.Append("SaveServers=");
            sb.Append(serverTab.SaveServers.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("AutoUpdateChannelsInclude=");
            // Plain comma joins: items "#a" and "#b" give "#a,#b", and an empty list gives an
            // empty value.
            sb.Append(string.Join(",", includeChannels.ToArray()));
            sb.Append(Environment.NewLine);
            sb.Append("AutoUpdateChannelsExclude=");
            sb.Append(string.Join(",", excludeChannels.ToArray()));
            sb.Append(Environment.NewLine);
            sb.Append("UseEchoMessage=");
            sb.Append(serverIrcv3Tab.UseEchoMessage.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("ShowEchoMessage=");
            sb.Append(serverIrcv3Tab.ShowEchoMessage.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("DisconnectSaslError=");
            sb.Append(serverIrcv3Tab.DisconnectSaslError.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("UseServerTime=");
            sb.Append(serverIrcv3Tab.UseServerTime.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("AlwaysAutoJoinChannels=");
            sb.Append(serverTab.AlwaysAutoJoin.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CloseServerlistConnect=");
            sb.Append(serverTab.CloseServerlistConnect.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CloseWindowsDisconnect=");
            sb.Append(serverTab.CloseWindowsDisconnect.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("RegainNickSecs=");
            sb.Append(serverTab.RegainNickSecs.Value);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);

            // Identd values come only from the Identd tab.
            sb.Append("[Identd]");
            sb.Append(Environment.NewLine);
            sb.Append("UseIdent=");
            sb.Append(serverIdentdTab.Useident.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("IdentdWhileConnecting=");
            sb.Append(serverIdentdTab.IdentWhileConnecting.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("ShowIdentdRequests=");
            sb.Append(serverIdentdTab.ShowIdentdRequests.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("UseUsernameIdentNick=");
            sb.Append(serverIdentdTab.IdentUseUsername.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("IdentNick=");
            sb.Append(serverIdentdTab.IdentNick.Text);
            sb.Append(Environment.NewLine);
            sb.Append("IdentSys=");
            sb.Append(serverIdentdTab.IdentSys.Text);
            sb.Append(Environment.NewLine);
            sb.Append("IdentPort=");
            sb.Append(serverIdentdTab.IdentPort.Value);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);

            // DDE section; these four keys come only from the Dde tab.
            sb.Append("[Dde]");
            sb.Append(Environment.NewLine);
            sb.Append("DdeName=");
            sb.Append(serverDdeTab.DdeName.Text);
            sb.Append(Environment.NewLine);
            sb.Append("DdeServer=");
            sb.Append(serverDdeTab.DdeServer.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("DdeCheckName=");
            sb.Append(serverDdeTab.DdeCheckName.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("DdeDelay=");
            sb.Append(serverDdeTab.DdeDelay.Value);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);

            // UPnP section; the first three keys come from the Upnp tab's checkboxes.
            sb.Append("[Upnp]");
            sb.Append(Environment.NewLine);
            sb.Append("UseUpnpIp=");
            sb.Append(serverUpnpTab.UseUpnpIp.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("UseUpnpDcc=");
            sb.Append(serverUpnpTab.UseUpnpDcc.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("UseUpnpIdentd=");
            sb.Append(serverUpnpTab.UseUpnpIdentd.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("UpnpIp=");
            // No control supplies this; it is whatever Upnp.UpnpLocalIp holds at the moment Save
            // runs.
            sb.Append(ZensaLix.Utils.Upnp.UpnpLocalIp);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);

            return sb.ToString();
        }

        private IContainer components;
        private ZensaLix.GUI.Controls.NewTabControl.NewTabControl tabControl1;
        private readonly ServerTab serverTab = new ServerTab();
        private readonly ServerIdentdTab serverIdentdTab = new ServerIdentdTab();
        private readonly ServerDdeTab serverDdeTab = new ServerDdeTab();
        private readonly ServerUpnpTab serverUpnpTab = new ServerUpnpTab();
        private readonly ServerCertificateTab serverCertificateTab = new ServerCertificateTab();
        private readonly ServerIrcv3Tab serverIrcv3Tab = new ServerIrcv3Tab();
        private readonly ServerReconnectTab serverReconnectTab = new ServerReconnectTab();
        private readonly ServerTrackAwayTab serverTrackAwayTab = new ServerTrackAwayTab();

        /// <summary>
        /// Disposes the components container only on explicit disposal; base.Dispose always runs.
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
            // ServerOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl1);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "ServerOptions";
            this.Size = new System.Drawing.Size(413, 178);
            this.ResumeLayout(false);
        }
    }
}
