/*
 * Builds the Logging options page from seven tab pages in a custom tab control. Reset fills their
 * controls with built-in and resource defaults, LoadCurrent fills them from the shared
 * Utils.Logging settings, and Save serialises them into "[Logging]" and "[LogFiles]" INI-style
 * sections. The main logging tab is the only one built in the constructor, and it receives this
 * panel as an argument; the other tabs are built by field initializers. Per-event logging choices
 * are kept as indexes keyed by EventName. Save writes them as one ¦-separated list whose order
 * matches the combo boxes that LoadCurrent fills.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ZensaLix.Options;
using ZensaLix.Properties;
using ZensaLix.Utils;
using ZensaLix.GUI.OptionPanels.LoggingTabs;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.GUI.OptionPanels {
	internal sealed class Logging : Controls.OptionsControl {
		/// <summary>
		/// Readonly, but assigned in the constructor rather than in a field initializer, because it
		/// is built with a reference to this panel.
		/// </summary>
		private readonly LoggingTab loggingTab;
		private System.ComponentModel.IContainer components;
		private Controls.NewTabControl.NewTabControl tabControl1;
		private readonly LoggingFilenameTab loggingFilenameTab = new LoggingFilenameTab();
		private readonly LoggingRestoreTab loggingRestoreTab = new LoggingRestoreTab();
		private readonly LoggingTrimTab loggingTrimTab = new LoggingTrimTab();
		private readonly LoggingIncludeTab loggingIncludeTab = new LoggingIncludeTab();
		private readonly LoggingExcludeTab loggingExcludeTab = new LoggingExcludeTab();
		private readonly LoggingEventsTab loggingEventsTab = new LoggingEventsTab();

		internal Logging() {
			Dock = DockStyle.Fill;
			InitializeComponent();
			// Must be created before Reset runs at the end of the constructor, since Reset sets
			// its controls.
			loggingTab = new LoggingTab(this);
			loggingTab.Text = Language.Logging;
			loggingFilenameTab.Text = "File names";
			loggingRestoreTab.Text = Language.Restore;
			loggingTrimTab.Text = "Trim";
			loggingIncludeTab.Text = "Include";
			loggingExcludeTab.Text = "Exclude";
			loggingEventsTab.Text = Language.Events;
			tabControl1.Tabs.Add(loggingTab);
			tabControl1.Tabs.Add(loggingFilenameTab);
			tabControl1.Tabs.Add(loggingRestoreTab);
			tabControl1.Tabs.Add(loggingTrimTab);
			tabControl1.Tabs.Add(loggingIncludeTab);
			tabControl1.Tabs.Add(loggingExcludeTab);
			tabControl1.Tabs.Add(loggingEventsTab);
			Name = "panel7";
			// Puts the defaults into the controls as soon as the tabs are attached.
			Reset();
		}

		internal override string Url => "Logging_Options";

		/// <summary>
		/// Sets the controls back to defaults without touching Utils.Logging. File names and the
		/// timestamp come from Resources, and the default log folder is resolved through
		/// Files.FindPath.
		/// </summary>
		internal override void Reset() {
			loggingTab.LockFiles.Checked = false;
			loggingTab.LogPrivChat.Checked = false;
			loggingTab.LogChannels.Checked = false;
			loggingTab.LogServers.Checked = false;
			loggingTab.LogStripMirc.Checked = false;
			loggingTab.LogSessions.Checked = false;
			loggingTab.LogUseLineColors.Checked = true;
			loggingTab.LogNickcolumn.Checked = false;
			loggingTab.LogLinkCharacter.Checked = true;
			loggingTab.LogHiddenEvents.Checked = false;
			loggingTab.UseCustomEditor.SelectedIndex = 0;
			loggingTab.CustomEditor.Text = string.Empty;
			loggingFilenameTab.LogFileName.Text = Resources.DefaultFileName;
			loggingFilenameTab.LogFileNameRotated.Text = Resources.DefaultFileNameRotated;
			loggingFilenameTab.LogServerTime.Checked = false;
			loggingFilenameTab.LogFolder.Text = Files.FindPath(Resources.DefaultLogFolder);
			loggingFilenameTab.LogMakeFolder.Checked = false;
			loggingFilenameTab.LogUseTimestamp.Checked = true;
			loggingFilenameTab.LogTimestamp.Text = Resources.DefaultTimeStamp;
			loggingFilenameTab.SplitByDate.Checked = false;
			loggingFilenameTab.SplitBy.SelectedIndex = 0;
			loggingRestoreTab.LogPrivLast.Checked = false;
			// Both restore counts start at 10.
			loggingRestoreTab.RestorePrivCount.Value = 10;
			loggingRestoreTab.LogChanLast.Checked = false;
			loggingRestoreTab.RestoreChanCount.Value = 10;
			loggingTrimTab.LogsRotate.Checked = false;
			loggingTrimTab.LogsRotateMax.Value = 100;
			loggingTrimTab.UseTrimLogFiles.Checked = false;
			loggingTrimTab.TrimLogFiles.Value = 100;
			loggingTrimTab.RemoveOldFiles.Checked = false;
			// Save writes this value as LogRemoveOldFilesDays, so the default of 31 is a day
			// count.
			loggingTrimTab.RemoveOldFilesNum.Value = 31;
			loggingExcludeTab.LoggingExclude.Items.Clear();
			loggingIncludeTab.LoggingInclude.Items.Clear();
			// Index 0 is the first choice in each event's list.
			loggingEventsTab.Messages.SelectedIndex = 0;
			loggingEventsTab.EventJoin.SelectedIndex = 0;
			loggingEventsTab.EventModes.SelectedIndex = 0;
			loggingEventsTab.EventPart.SelectedIndex = 0;
			loggingEventsTab.EventTopic.SelectedIndex = 0;
			loggingEventsTab.EventQuit.SelectedIndex = 0;
			loggingEventsTab.EventCtcp.SelectedIndex = 0;
			loggingEventsTab.EventKick.SelectedIndex = 0;
			loggingEventsTab.EventNick.SelectedIndex = 0;
		}

		/// <summary>
		/// Copies every setting from the static Utils.Logging members. The index-valued settings
		/// (UseCustomEditor, SplitBy, Messages and the events) must be valid positions in their
		/// combo boxes.
		/// </summary>
		internal override void LoadCurrent() {
			loggingTab.LockFiles.Checked = Utils.Logging.LockFiles;
			loggingTab.LogPrivChat.Checked = Utils.Logging.LogPrivate;
			loggingTab.LogChannels.Checked = Utils.Logging.LogChannels;
			loggingTab.LogServers.Checked = Utils.Logging.LogServers;
			loggingTab.LogStripMirc.Checked = Utils.Logging.LogStripMirc;
			loggingTab.LogHiddenEvents.Checked = Utils.Logging.LogHiddenEvents;
			loggingTab.LogSessions.Checked = Utils.Logging.UseSessions;
			loggingTab.LogUseLineColors.Checked = Utils.Logging.LogUseLineColors;
			loggingTab.LogNickcolumn.Checked = Utils.Logging.LogNickcolumn;
			loggingTab.LogLinkCharacter.Checked = Utils.Logging.LogLinkCharacter;
			loggingTab.UseCustomEditor.SelectedIndex = Utils.Logging.UseCustomLogEditor;
			loggingTab.CustomEditor.Text = Utils.Logging.CustomLogEditor;
			loggingFilenameTab.LogFileName.Text = Utils.Logging.LogFileName;
			loggingFilenameTab.LogFileNameRotated.Text = Utils.Logging.LogFileNameRotated;
			loggingFilenameTab.LogServerTime.Checked = Utils.Logging.LogServerTime;
			loggingFilenameTab.LogFolder.Text = Utils.Logging.LogFolder;
			loggingFilenameTab.LogMakeFolder.Checked = Utils.Logging.LogMakeFolder;
			loggingFilenameTab.LogUseTimestamp.Checked = Utils.Logging.LogUseTimestamp;
			loggingFilenameTab.LogTimestamp.Text = Utils.Logging.LogTimeFormat;
			loggingFilenameTab.SplitByDate.Checked = Utils.Logging.SortLogFoldersByDate;
			loggingFilenameTab.SplitBy.SelectedIndex = Utils.Logging.SortLogFoldersBy;
			loggingRestoreTab.LogPrivLast.Checked = Utils.Logging.RestoreLogPriv;
			loggingRestoreTab.RestorePrivCount.Value = Utils.Logging.RestoreLogNum;
			loggingRestoreTab.LogChanLast.Checked = Utils.Logging.RestoreChanLog;
			loggingRestoreTab.RestoreChanCount.Value = Utils.Logging.RestoreChanLogNum;
			loggingTrimTab.LogsRotate.Checked = Utils.Logging.SplitLogfiles;
			loggingTrimTab.LogsRotateMax.Value = Utils.Logging.SplitLogfilesAt;
			loggingTrimTab.UseTrimLogFiles.Checked = Utils.Logging.TrimLogFiles;
			loggingTrimTab.TrimLogFiles.Value = Utils.Logging.TrimLogFIlesNum;
			loggingTrimTab.RemoveOldFiles.Checked = Utils.Logging.RemoveOldFiles;
			loggingTrimTab.RemoveOldFilesNum.Value = Utils.Logging.RemoveOldFilesNum;
			// Both lists are cleared before refilling, so repeated LoadCurrent calls do not
			// duplicate entries.
			loggingExcludeTab.LoggingExclude.Items.Clear();
			for (int i = 0; i < Utils.Logging.LoggingExcludeList.Count; i++) {
				loggingExcludeTab.LoggingExclude.Items.Add(Utils.Logging.LoggingExcludeList[i]);
			}
			loggingIncludeTab.LoggingInclude.Items.Clear();
			for (int i = 0; i < Utils.Logging.LoggingIncludeList.Count; i++) {
				loggingIncludeTab.LoggingInclude.Items.Add(Utils.Logging.LoggingIncludeList[i]);
			}
			loggingEventsTab.Messages.SelectedIndex = Utils.Logging.LogMessages;
			// GetIndex returns 0 for events that have no stored choice.
			loggingEventsTab.EventJoin.SelectedIndex = GetIndex(EventName.Join);
			loggingEventsTab.EventModes.SelectedIndex = GetIndex(EventName.Mode);
			loggingEventsTab.EventPart.SelectedIndex = GetIndex(EventName.Part);
			loggingEventsTab.EventTopic.SelectedIndex = GetIndex(EventName.Topic);
			loggingEventsTab.EventQuit.SelectedIndex = GetIndex(EventName.Quit);
			loggingEventsTab.EventCtcp.SelectedIndex = GetIndex(EventName.Ctcp);
			loggingEventsTab.EventKick.SelectedIndex = GetIndex(EventName.Kick);
			loggingEventsTab.EventNick.SelectedIndex = GetIndex(EventName.Nick);
		}

		/// <summary>
		/// Only builds text; unlike General.Save, it applies nothing to the system directly. The
		/// folder path and the editor path pass through Files.ReplacePath before they are written.
		/// </summary>
		internal override string Save() {
			var adiini = new StringBuilder();
			adiini.Append("[Logging]");
			adiini.Append(Environment.NewLine);
			adiini.Append("Logfolder=");
			// Replace makes a single pass, so each run of spaces is only partly collapsed: three
			// spaces become two, and four become two.
			adiini.Append(Files.ReplacePath(loggingFilenameTab.LogFolder.Text.Replace("  ", " ")));
			adiini.Append(Environment.NewLine);
			adiini.Append("LogPrivChat=");
			adiini.Append(loggingTab.LogPrivChat.Checked);
			adiini.Append(Environment.NewLine);
			adiini.Append("LogPrivLast=");
			adiini.Append(loggingRestoreTab.LogPrivLast.Checked);
			adiini.Append(Environment.NewLine);
			adiini.Append("LogPrivNum=");
			// Numeric control values are written exactly as they read.
			adiini.Append(loggingRestoreTab.RestorePrivCount.Value);
			adiini.Append(Environment.NewLine);
			adiini.Append("LogChanLast=");
			adiini.Append(loggingRestoreTab.LogChanLast.Checked);
			adiini.Append(Environment.NewLine);
			adiini.Append("LogChanNum=");
			adiini.Append(loggingRestoreTab.RestoreChanCount.Value);
			adiini.Append(Environment.NewLine);
			adiini.Append("TrimLogFiles=");
			adiini.Append(loggingTrimTab.UseTrimLogFiles.Checked);
			adiini.Append(Environment.NewLine);
			adiini.Append("TrimLogFilesNum=");
			adiini.Append(loggingTrimTab.TrimLogFiles.Value);
			adiini.Append(Environment.NewLine);
			adiini.Append("LogChannels=");
			adiini.Append(loggingTab.LogChannels.Checked);
			adiini.Append(Environment.NewLine);
			adiini.Append("LogServers=");
			adiini.Append(loggingTab.LogServers.Checked);
			adiini.Append(Environment.NewLine);
			adiini.Append("LogHiddenEvents=");
			adiini.Append(loggingTab.LogHiddenEvents.Checked);
			adiini.Append(Environment.NewLine);
			adiini.Append("LogMakeFolder=");
			adiini.Append(loggingFilenameTab.LogMakeFolder.Checked);
			adiini.Append(Environment.NewLine);
			adiini.Append("LogSessions=");
			adiini.Append(loggingTab.LogSessions.Checked);
			adiini.Append(Environment.NewLine);
			adiini.Append("LogUseTimestamp=");
			adiini.Append(loggingFilenameTab.LogUseTimestamp.Checked);
			adiini.Append(Environment.NewLine);
			adiini.Append("LogUseServerTime=");
			adiini.Append(loggingFilenameTab.LogServerTime.Checked);
			adiini.Append(Environment.NewLine);
			adiini.Append("LogTimestamp=");
			adiini.Append(loggingFilenameTab.LogTimestamp.Text);
			adiini.Append(Environment.NewLine);
			adiini.Append("LogStripMirc=");
			adiini.Append(loggingTab.LogStripMirc.Checked);
			adiini.Append(Environment.NewLine);
			adiini.Append("SplitLogsByDate=");
			adiini.Append(loggingFilenameTab.SplitByDate.Checked);
			adiini.Append(Environment.NewLine);
			adiini.Append("SplitLogsBy=");
			adiini.Append(loggingFilenameTab.SplitBy.SelectedIndex);
			adiini.Append(Environment.NewLine);
			adiini.Append("LogUseLinecolors=");
			adiini.Append(loggingTab.LogUseLineColors.Checked);
			adiini.Append(Environment.NewLine);
			adiini.Append("LogNickcolumn=");
			adiini.Append(loggingTab.LogNickcolumn.Checked);
			adiini.Append(Environment.NewLine);
			adiini.Append("LogLinkCharacter=");
			adiini.Append(loggingTab.LogLinkCharacter.Checked);
			adiini.Append(Environment.NewLine);
			adiini.Append("LogFilename=");
			// Both file-name patterns get the same single-pass collapsing of double spaces, but
			// unlike the folder they are not passed through Files.ReplacePath.
			adiini.Append(loggingFilenameTab.LogFileName.Text.Replace("  ", " "));
			adiini.Append(Environment.NewLine);
			adiini.Append("LogFilenameRotated=");
			adiini.Append(loggingFilenameTab.LogFileNameRotated.Text.Replace("  ", " "));
			adiini.Append(Environment.NewLine);
			adiini.Append("LogRotate=");
			adiini.Append(loggingTrimTab.LogsRotate.Checked);
			adiini.Append(Environment.NewLine);
			adiini.Append("LogRotateMax=");
			adiini.Append(loggingTrimTab.LogsRotateMax.Value);
			adiini.Append(Environment.NewLine);
			adiini.Append("LogRemoveOldFiles=");
			adiini.Append(loggingTrimTab.RemoveOldFiles.Checked);
			adiini.Append(Environment.NewLine);
			adiini.Append("LogRemoveOldFilesDays=");
			adiini.Append(loggingTrimTab.RemoveOldFilesNum.Value);
			adiini.Append(Environment.NewLine);
			adiini.Append("LogLockFiles=");
			adiini.Append(loggingTab.LockFiles.Checked);
			adiini.Append(Environment.NewLine);
			adiini.Append("UseCustomLogEditor=");
			adiini.Append(loggingTab.UseCustomEditor.SelectedIndex);
			adiini.Append(Environment.NewLine);
			adiini.Append("CustomLogEditor=");
			adiini.Append(Files.ReplacePath(loggingTab.CustomEditor.Text));
			adiini.Append(Environment.NewLine);
			adiini.Append("LogInclude=");
			// Unlike General's invite list, entries are neither trimmed nor filtered here. Each
			// item is written through its ToString and followed by ¦, so "a" and "b" give "a¦b¦".
			for (int i = 0; i < loggingIncludeTab.LoggingInclude.Items.Count; i++) {
				adiini.Append(loggingIncludeTab.LoggingInclude.Items[i]);
				adiini.Append('¦');
			}
			adiini.Append(Environment.NewLine);
			adiini.Append("LogExclude=");
			for (int i = 0; i < loggingExcludeTab.LoggingExclude.Items.Count; i++) {
				adiini.Append(loggingExcludeTab.LoggingExclude.Items[i]);
				adiini.Append('¦');
			}
			adiini.Append(Environment.NewLine);
			adiini.Append("LogMessages=");
			adiini.Append(loggingEventsTab.Messages.SelectedIndex.ToString());
			adiini.Append(Environment.NewLine);
			// The order is Join, Mode, Part, Topic, Quit, Ctcp, Kick, Nick, with ¦ only between
			// values. All defaults therefore give "0¦0¦0¦0¦0¦0¦0¦0", with seven separators and no
			// trailing one.
			adiini.Append("LogEvents=");
			adiini.Append(loggingEventsTab.EventJoin.SelectedIndex.ToString());
			adiini.Append('¦');
			adiini.Append(loggingEventsTab.EventModes.SelectedIndex.ToString());
			adiini.Append('¦');
			adiini.Append(loggingEventsTab.EventPart.SelectedIndex.ToString());
			adiini.Append('¦');
			adiini.Append(loggingEventsTab.EventTopic.SelectedIndex.ToString());
			adiini.Append('¦');
			adiini.Append(loggingEventsTab.EventQuit.SelectedIndex.ToString());
			adiini.Append('¦');
			adiini.Append(loggingEventsTab.EventCtcp.SelectedIndex.ToString());
			adiini.Append('¦');
			adiini.Append(loggingEventsTab.EventKick.SelectedIndex.ToString());
			adiini.Append('¦');
			adiini.Append(loggingEventsTab.EventNick.SelectedIndex.ToString());
			adiini.Append(Environment.NewLine);
			// A blank line closes the [Logging] section before [LogFiles] begins.
			adiini.Append(Environment.NewLine);

			adiini.Append("[LogFiles]");
			adiini.Append(Environment.NewLine);
			// Each entry in Utils.Logging.LogFiles becomes a line numbered from n0 in the order
			// its Keys enumerate. For example, the first key k with path p is written as "n0=k¦"
			// followed by p passed through Files.ReplacePath.
			int c = 0;
			foreach (string s in Utils.Logging.LogFiles.Keys) {
				adiini.Append("n" + c + "=" + s + "¦" + Files.ReplacePath(Utils.Logging.LogFiles[s]));
				adiini.Append(Environment.NewLine);
				c++;
			}
			adiini.Append(Environment.NewLine);

			return adiini.ToString();
		}

		/// <summary>
		/// Forwards to the file-name tab, which holds the preview logic.
		/// </summary>
		internal void GeneratePreview() {
			loggingFilenameTab.GeneratePreview();
		}

		/// <summary>
		/// Returns the stored index for the event, or 0 when Utils.Logging.Events has no entry for
		/// it, so that combo box shows its first choice.
		/// </summary>
		private static int GetIndex(EventName eventName) {
			if (!Utils.Logging.Events.ContainsKey(eventName)) {
				return 0;
			}
			else {
				return Utils.Logging.Events[eventName];
			}
		}

		/// <summary>
		/// Disposes the designer container when there is one, then lets the base class finish
		/// disposal.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Same layout as the General page, except that the height is 190 and the outer margin is
		/// zero.
		/// </summary>
		private void InitializeComponent() {
			tabControl1 = new Controls.NewTabControl.NewTabControl();
			SuspendLayout();
			tabControl1.Dock = DockStyle.Fill;
			tabControl1.Location = new Point(0, 0);
			tabControl1.Name = "tabControl1";
			tabControl1.Size = new Size(413, 190);
			tabControl1.TabIndex = 0;
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(tabControl1);
			Margin = new Padding(0);
			Name = "Logging";
			Size = new Size(413, 190);
			ResumeLayout(false);
		}
	}
}
