/*
 * Builds the General options page from five tab pages held in a custom tab control, and moves
 * settings between those tabs and the stored application options. The constructor adds the tabs
 * and then calls Reset, so the page starts out holding built-in defaults. LoadCurrent overwrites
 * those controls from Options.General, the main form and system checks. Save turns the control
 * states into a "[General]" block of key=value lines. Two settings, IRC URL registration and
 * starting with Windows, are not written into that text; Save applies them directly through
 * Sysinfo instead.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.OptionPanels.GeneralTabs;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI.OptionPanels {
	internal sealed class General : Controls.OptionsControl {
		/// <summary>
		/// Holds the result of Sysinfo.CheckReg from the latest LoadCurrent. It only feeds the
		/// RegIrcUrl checkbox; Save reads the checkbox, not this field.
		/// </summary>
		private bool isRegged;
		private System.ComponentModel.IContainer components;
		private Controls.NewTabControl.NewTabControl tabControl1;
		/// <summary>
		/// The tab pages are created by field initializers, so they already exist when the
		/// constructor adds them to tabControl1.
		/// </summary>
		private GeneralTab generalTab = new GeneralTab();
		private GeneralConfirmTab generalConfirmTab = new GeneralConfirmTab();
		private GeneralInviteTab generalInviteTab = new GeneralInviteTab();
		private GeneralLinksTab generalLinksTab = new GeneralLinksTab();
		private GeneralChannelTab generalChannelTab = new GeneralChannelTab();

		internal General() {
			Dock = DockStyle.Fill;
			// Must run before the tabs are added, because it is what creates tabControl1.
			InitializeComponent();
			generalTab.Text = Language.General;
			generalConfirmTab.Text = "Confirm";
			generalInviteTab.Text = Language.Invite;
			generalLinksTab.Text = Language.Links;
			generalChannelTab.Text = Language.Channels_;
			tabControl1.Tabs.Add(generalTab);
			tabControl1.Tabs.Add(generalConfirmTab);
			tabControl1.Tabs.Add(generalInviteTab);
			tabControl1.Tabs.Add(generalLinksTab);
			tabControl1.Tabs.Add(generalChannelTab);
			// Replaces the "General" name that InitializeComponent assigned.
			Name = "panel8";
			// Runs last, so the defaults go into controls that are already attached.
			Reset();
		}

		/// <summary>
		/// Reads the checkbox each time it is called, so it reflects unsaved edits rather than the
		/// stored option.
		/// </summary>
		internal bool LockBars => generalTab.LockBars.Checked;

		internal bool CheckLang => generalTab.CheckLang();

		internal override string Url => "General_Options";

		/// <summary>
		/// Resets the controls only; stored options change only if Save runs afterwards. AutoUpdate
		/// index 2 and OpenLinks index 0 are positions in their lists, so reordering the list items
		/// changes which choice becomes the default.
		/// </summary>
		internal override void Reset() {
			generalTab.ChannelEditOp.Checked = true;
			generalTab.LockBars.Checked = false;
			generalTab.HideChannelKey.Checked = false;
			generalTab.BorderSize.Value = 2;
			generalTab.GlobalShortKey.Text = string.Empty;
			generalTab.Lang.SelectedIndex = 0;
			generalTab.DisableCtcp.Checked = false;
			generalTab.AutoUpdate.SelectedIndex = 2;
			generalTab.Betaupdate.Checked = true;
			generalTab.AlwaysOnTop.Checked = false;
			generalTab.AllowOnlyOneCopy.Checked = true;
			generalTab.StartMinimized.Checked = false;
			generalTab.StartWithWindows.Checked = false;
			generalLinksTab.RegIrcUrl.Checked = false;
			generalLinksTab.CheckIrcUrl.Checked = false;
			generalLinksTab.OpenLinks.SelectedIndex = 0;
			generalConfirmTab.ConfirmClosingServers.Checked = false;
			generalConfirmTab.ConfirmClosingChannels.Checked = false;
			generalConfirmTab.ConfirmClosingQuery.Checked = false;
			generalConfirmTab.ConfirmDisconnect.Checked = true;
			generalConfirmTab.ConfirmClosingMainWindow.Checked = true;
			generalInviteTab.AutoInvite.Checked = false;
			generalInviteTab.IgnoreInvite.Items.Clear();
			generalChannelTab.KeepOpen.Checked = true;
			generalChannelTab.KeepOpenPart.Checked = false;
			generalChannelTab.RejoinOnKick.Checked = false;
			generalChannelTab.RejoinReconnect.Checked = true;
		}

		/// <summary>
		/// Most values come from Options.General. Lang comes from the main form's current culture,
		/// AlwaysOnTop from the main form through Strings.CheckTopMost, and StartWithWindows and
		/// RegIrcUrl from Sysinfo checks.
		/// </summary>
		internal override void LoadCurrent() {
			isRegged = Utils.Sysinfo.CheckReg();
			generalTab.ChannelEditOp.Checked = Options.General.DisbleChannelEditOp;
			generalTab.LockBars.Checked = Options.General.LockToolbars;
			generalTab.HideChannelKey.Checked = Options.General.HideChannelKey;
			generalTab.BorderSize.Value = Options.General.BorderSize;
			generalTab.GlobalShortKey.Text = Options.General.GlobalHotKey;
			// The item is matched by the culture's string form, so a culture of en-US selects an
			// item only if the list holds "en-US".
			generalTab.Lang.SelectedItem = Options.Options.MainForm.CurrentCulture.ToString();
			generalTab.DisableCtcp.Checked = Options.General.DisableCtcp;
			// The stored interval is used as a list position, so it must be a valid index into
			// AutoUpdate's items; a ComboBox throws for values below -1 or at or beyond its count.
			generalTab.AutoUpdate.SelectedIndex = Options.General.AutoUpdateInterval;
			generalTab.Betaupdate.Checked = Options.General.AutoBetaUpdate;
			generalTab.AlwaysOnTop.Checked = Strings.CheckTopMost(Options.Options.MainForm);
			generalTab.AllowOnlyOneCopy.Checked = Options.General.OnlyOneCopy;
			generalTab.StartMinimized.Checked = Options.General.StartMinimized;
			generalTab.StartWithWindows.Checked = Utils.Sysinfo.CheckStart();
			generalLinksTab.RegIrcUrl.Checked = isRegged;
			generalLinksTab.CheckIrcUrl.Checked = Options.General.CheckRegUrl;
			generalLinksTab.OpenLinks.SelectedIndex = Options.General.OpenIrcUrl;
			generalConfirmTab.ConfirmClosingServers.Checked = Options.General.AskOnCloseServer;
			generalConfirmTab.ConfirmClosingChannels.Checked = Options.General.AskOnCloseChannel;
			generalConfirmTab.ConfirmClosingQuery.Checked = Options.General.AskOnCloseQuery;
			generalConfirmTab.ConfirmDisconnect.Checked = Options.General.AskForDisconnect;
			generalConfirmTab.ConfirmClosingMainWindow.Checked = Options.General.AskForCloseApp;
			generalInviteTab.AutoInvite.Checked = Options.General.AutoJoinInvite;
			// Clearing first keeps repeated LoadCurrent calls from duplicating the invite
			// exclusions.
			generalInviteTab.IgnoreInvite.Items.Clear();
			for (int i = 0; i < Options.Options.InviteExcludeList.Count; i++) {
				generalInviteTab.IgnoreInvite.Items.Add(Options.Options.InviteExcludeList[i]);
			}
			generalChannelTab.KeepOpen.Checked = Options.General.KeepOpen;
			generalChannelTab.KeepOpenPart.Checked = Options.General.KeepOpenPart;
			generalChannelTab.RejoinOnKick.Checked = Options.General.RejoinKick;
			generalChannelTab.RejoinReconnect.Checked = Options.General.RejoinReconnect;
		}

		/// <summary>
		/// Returns the text for the caller to store. Booleans are appended through bool.ToString,
		/// giving True or False, and list choices are written as numeric indexes.
		/// </summary>
		internal override string Save() {

			// These two settings take effect as soon as Save runs, whatever the caller later does
			// with the returned text.
			Utils.Sysinfo.SaveReg(generalLinksTab.RegIrcUrl.Checked);
			Utils.Sysinfo.SetStart(generalTab.StartWithWindows.Checked);


			var sb = new System.Text.StringBuilder();
			sb.Append("[General]");
			sb.Append(Environment.NewLine);
			sb.Append("Lang=");
			// Falls back to "en-US" when no language is selected.
			sb.Append(generalTab.Lang.SelectedItem != null ? generalTab.Lang.SelectedItem.ToString() : "en-US");
			sb.Append(Environment.NewLine);
			sb.Append("UpdateInterval=");
			// Writes -1 when nothing is selected.
			sb.Append(generalTab.AutoUpdate.SelectedIndex);
			sb.Append(Environment.NewLine);
			sb.Append("BetaUpdate=");
			sb.Append(generalTab.Betaupdate.Checked);
			sb.Append(Environment.NewLine);
			sb.Append("AutoInvite=");
			sb.Append(generalInviteTab.AutoInvite.Checked);
			sb.Append(Environment.NewLine);
			sb.Append("AlwaysOnTop=");
			sb.Append(generalTab.AlwaysOnTop.Checked);
			sb.Append(Environment.NewLine);
			sb.Append("KeepOpen=");
			sb.Append(generalChannelTab.KeepOpen.Checked);
			sb.Append(Environment.NewLine);
			sb.Append("KeepOpenPart=");
			sb.Append(generalChannelTab.KeepOpenPart.Checked);
			sb.Append(Environment.NewLine);
			sb.Append("RejoinKick=");
			sb.Append(generalChannelTab.RejoinOnKick.Checked);
			sb.Append(Environment.NewLine);
			sb.Append("RejoinReconnect=");
			sb.Append(generalChannelTab.RejoinReconnect.Checked);
			sb.Append(Environment.NewLine);
			sb.Append("GlobShortkey=");
			sb.Append(generalTab.GlobalShortKey.Text);
			sb.Append(Environment.NewLine);
			sb.Append("OnlyOneCopy=");
			sb.Append(generalTab.AllowOnlyOneCopy.Checked);
			sb.Append(Environment.NewLine);
			sb.Append("CtcpDisable=");
			sb.Append(generalTab.DisableCtcp.Checked);
			sb.Append(Environment.NewLine);
			sb.Append("StartMinimized=");
			sb.Append(generalTab.StartMinimized.Checked);
			sb.Append(Environment.NewLine);
			sb.Append("ConfirmClose=");
			sb.Append(generalConfirmTab.ConfirmClosingMainWindow.Checked);
			sb.Append(Environment.NewLine);
			sb.Append("ConfirmDisconnect=");
			sb.Append(generalConfirmTab.ConfirmDisconnect.Checked);
			sb.Append(Environment.NewLine);
			sb.Append("ConfirmCloseServer=");
			sb.Append(generalConfirmTab.ConfirmClosingServers.Checked);
			sb.Append(Environment.NewLine);
			sb.Append("ConfirmCloseChannel=");
			sb.Append(generalConfirmTab.ConfirmClosingChannels.Checked);
			sb.Append(Environment.NewLine);
			sb.Append("ConfirmCloseQuery=");
			sb.Append(generalConfirmTab.ConfirmClosingQuery.Checked);
			sb.Append(Environment.NewLine);
			sb.Append("CheckIrcUrl=");
			sb.Append(generalLinksTab.CheckIrcUrl.Checked);
			sb.Append(Environment.NewLine);
			sb.Append("BorderSize=");
			sb.Append(generalTab.BorderSize.Value);
			sb.Append(Environment.NewLine);
			sb.Append("HideChannelKey=");
			sb.Append(generalTab.HideChannelKey.Checked);
			sb.Append(Environment.NewLine);
			sb.Append("OpenIrcUrl=");
			sb.Append(generalLinksTab.OpenLinks.SelectedIndex);
			sb.Append(Environment.NewLine);
			sb.Append("DisableChannelEditControls=");
			sb.Append(generalTab.ChannelEditOp.Checked);
			sb.Append(Environment.NewLine);
			// Each entry is trimmed, and blank entries are dropped. Every kept entry is followed
			// by ¦, so the entries "a" and " b " give "a¦b¦", and an empty list leaves nothing
			// after the '='.
			sb.Append("InviteExclude=");
			for (int i = 0; i < generalInviteTab.IgnoreInvite.Items.Count; i++) {
				if (!string.IsNullOrEmpty(generalInviteTab.IgnoreInvite.Items[i].ToString().Trim())) {
					sb.Append(generalInviteTab.IgnoreInvite.Items[i].ToString().Trim());
					sb.Append('¦');
				}
			}
			sb.Append(Environment.NewLine);
			// The second newline leaves a blank line after the section, so blocks from several
			// panels can be concatenated.
			sb.Append(Environment.NewLine);

			return sb.ToString();
		}

		/// <summary>
		/// Disposes the designer container when there is one; the base call then disposes the
		/// control itself.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates tabControl1 to fill the page. Layout is suspended while its properties are set,
		/// then resumed without forcing an immediate layout pass.
		/// </summary>
		private void InitializeComponent() {
			tabControl1 = new Controls.NewTabControl.NewTabControl();
			SuspendLayout();
			tabControl1.Dock = DockStyle.Fill;
			tabControl1.Location = new Point(0, 0);
			tabControl1.Name = "tabControl1";
			tabControl1.Size = new Size(413, 186);
			tabControl1.TabIndex = 0;
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(tabControl1);
			Name = "General";
			Size = new Size(413, 186);
			ResumeLayout(false);
		}
	}
}
