/*
 * Builds the DCC options panel from five tabs and moves settings between those tabs and the
 * Options store. The constructor runs Reset to fill in defaults, and LoadCurrent copies the
 * current Options values into the controls. Save writes the controls out as a [DCC] section
 * followed by a [DCCFolders] section, both as key=value lines. Some options stored as separate
 * flags are shown as a single combo box index, so LoadCurrent and Save translate between the two
 * forms. Two fields hold state that no control shows: the resume byte count and the last ignore
 * method that was chosen.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.OptionPanels.DccTabs;

namespace ZensaLix.GUI.OptionPanels {
    internal sealed partial class Dcc : OptionsControl {
        private readonly DccGet dccGet = new DccGet();
        private readonly DccSend dccSend = new DccSend();
        private readonly DccGetFolders dccFolders = new DccGetFolders();
        private readonly DccIgnore dccIgnore = new DccIgnore();
        private readonly DccAutoAccept dccAutoAccept = new DccAutoAccept();

        /// <summary>
        /// Holds the last ignore method that was chosen; it starts from Options and is changed only
        /// at the end of Save. When the ignore combo is on index 0, Save writes this value instead,
        /// so turning ignore off does not lose the method.
        /// </summary>
        private int currentMethod = Options.Dcc.DccIgnoreMethod;
        /// <summary>
        /// No control here reads or sets this value; Reset and LoadCurrent assign it and Save
        /// writes it back as DccResumeLastBytes.
        /// </summary>
        private int resumeBytes = 8192;

        internal Dcc() {
            Dock = DockStyle.Fill;
            InitializeComponent();

            dccGet.Text = @"Get";
            dccSend.Text = @"Send";
            dccFolders.Text = @"Folders";
            dccIgnore.Text = Language.Ignore;
            dccAutoAccept.Text = Language.AutoAccept;

            tabControl1.Tabs.Add(dccGet);
            tabControl1.Tabs.Add(dccSend);
            tabControl1.Tabs.Add(dccFolders);
            tabControl1.Tabs.Add(dccIgnore);
            tabControl1.Tabs.Add(dccAutoAccept);

            Name = "panel14";

            Reset();
        }

        internal override string Url => "Dcc_Options";

        internal override void Reset() {
            // 0x2000 is 8192, the same value as the field initializer.
            resumeBytes = 0x2000;

            // Get
            
            dccGet.DccPath.Text = Utils.Files.FindPath(Properties.Resources.DefaultDownloads);
            dccGet.PreventSleep.Checked = false;
            dccGet.TaskbarProgress.Checked = true;
            dccGet.UseFastGet.Checked = true;
            dccGet.GetBuffer.SelectedIndex = 3;

            // Send

            dccSend.DccPassive.Checked = false;
            dccSend.AutoGetIp.Checked = false;
            dccSend.DccIpv6.Checked = false;
            // The external IP box shows the local address and starts disabled, which matches
            // AutoGetIp being unchecked; in LoadCurrent both follow the same condition.
            dccSend.DccExIp.Text = Utils.Sysinfo.LocalIp;
            dccSend.DccExIp.Enabled = false;
            dccSend.DccPortStart.Value = 1024;
            dccSend.DccPortEnd.Value = 5000;
            dccSend.UseFastSend.Checked = true;
            dccSend.SendBuffer.SelectedIndex = 3;

            // Ignore

            dccIgnore.DccAcceptList.Clear();
            dccIgnore.DccIgnoreList.Clear();
            // Comma-separated resource text becomes list entries, and RemoveEmptyEntries drops
            // blanks, so "a,,b," yields just a and b.
            dccIgnore.DccAcceptList.AddRange(Properties.Resources.DccAccept.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            dccIgnore.DccIgnoreList.AddRange(Properties.Resources.DccIgnore.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            // Index 1 stands for ignore method 0; index 0 means ignore is off (see LoadCurrent for
            // the full mapping).
            dccIgnore.DccIgnoreMethod.SelectedIndex = 1;
            // Runs after the lists and method are set, so UpdateFiletypes sees the new values.
            dccIgnore.UpdateFiletypes();
            dccIgnore.TurnBackIgnore.Checked = false;
            dccIgnore.TurnBackIgnoreMins.Value = 3;

            // Folders

            dccFolders.ListView.Items.Clear();
            dccFolders.SetButtons();

            // AutoAccept

            dccAutoAccept.CustomComboBox.SelectedIndex = 0;
            dccAutoAccept.CustomComboBox2.SelectedIndex = 0;
            dccAutoAccept.DccHosts.Enabled = false;
            dccAutoAccept.DccExists.SelectedIndex = 0;
            dccAutoAccept.DccHosts.Clear();
        }

        internal override void LoadCurrent() {
            // resumeBytes is reloaded from Options here, but currentMethod is not; it keeps its
            // value from construction or from the last Save.
            resumeBytes = Options.Dcc.DccResumeBytes;

            // Get

            dccGet.DccPath.Text = Options.Dcc.DccPath;
            dccGet.PreventSleep.Checked = Options.Dcc.PreventSleep;
            dccGet.TaskbarProgress.Checked = Options.Dcc.ShowTaskbarProgress;
            dccGet.UseFastGet.Checked = Options.Dcc.UseFastGet;
            dccGet.GetBuffer.SelectedIndex = Options.Dcc.GetBuffer;

            // Send

            dccSend.DccPassive.Checked = Options.Dcc.UsePassiveDcc;
            // The check box shows the inverse of UseIpFromServer, and the IP box is enabled under
            // the same condition, so the box is editable exactly when AutoGetIp is checked. Save
            // negates the check box again when it writes AutoGetIp.
            dccSend.AutoGetIp.Checked = !Options.Dcc.UseIpFromServer;
            dccSend.DccIpv6.Checked = Options.Dcc.PrioritizeIpv6;
            // LoadCurrent shows BindIp here, whereas Reset shows LocalIp.
            dccSend.DccExIp.Text = Utils.Sysinfo.BindIp;
            dccSend.DccExIp.Enabled = !Options.Dcc.UseIpFromServer;
            dccSend.DccPortStart.Value = Options.Dcc.DccStartPort;
            dccSend.DccPortEnd.Value = Options.Dcc.DccEndPort;
            dccSend.UseFastSend.Checked = Options.Dcc.UseFastSend;
            dccSend.SendBuffer.SelectedIndex = Options.Dcc.SendBuffer;
            
            // Ignore

            dccIgnore.TurnBackIgnore.Checked = Options.Dcc.TurnBackIgnore;
            dccIgnore.TurnBackIgnoreMins.Value = Options.Dcc.TurnBackIgnoreMins;
            dccIgnore.DccAcceptList.Clear();
            dccIgnore.DccIgnoreList.Clear();
            dccIgnore.DccAcceptList.AddRange(Options.Dcc.DccAccept.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries));
            dccIgnore.DccIgnoreList.AddRange(Options.Dcc.DccIgnore.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            // Combo index 0 means ignore is off. When ignore is on, stored method 0 maps to index
            // 1 and method 1 to index 2; any other stored method leaves the index as it was.
            if (!Options.Dcc.EnableDccIgnore) {
                dccIgnore.DccIgnoreMethod.SelectedIndex = 0;
            } else if (Options.Dcc.DccIgnoreMethod == 0) {
                dccIgnore.DccIgnoreMethod.SelectedIndex = 1;
            } else if (Options.Dcc.DccIgnoreMethod == 1) {
                dccIgnore.DccIgnoreMethod.SelectedIndex = 2;
            }
            dccIgnore.UpdateFiletypes();

            // Folders

            dccFolders.ListView.Items.Clear();
            // Each stored folder item is copied into a new DccFolderItem kept in the row's Tag, so
            // the rows carry their own objects rather than the ones in Options. Save reads these
            // Tags back.
            for (var i = 0; i < Options.DccFolders.FolderItems.Count; i++) {
                Options.DccFolders.DccFolderItem dccFolderItemOptions = new Options.DccFolders.DccFolderItem {
                    Text = Options.DccFolders.FolderItems[i].Text,
                    Folder = Options.DccFolders.FolderItems[i].Folder,
                    OpenWith = Options.DccFolders.FolderItems[i].OpenWith,
                    Run = Options.DccFolders.FolderItems[i].Run,
                    AutoSort = Options.DccFolders.FolderItems[i].AutoSort,
                    Regex = Options.DccFolders.FolderItems[i].Regex
                };
                ListViewItem item = new ListViewItem {
                    ToolTipText = Options.DccFolders.FolderItems[i].Folder,
                    Text = Options.DccFolders.FolderItems[i].Text,
                    Tag = dccFolderItemOptions
                };
                // The second column and the tooltip both show the folder path.
                item.SubItems.Add(Options.DccFolders.FolderItems[i].Folder);
                dccFolders.ListView.Items.Add(item);
            }
            dccFolders.SetButtons();

            // AutoAccept

            if (Options.Dcc.IgnoreDccSend) {
                dccAutoAccept.CustomComboBox.SelectedIndex = 1;
            } else if (Options.Dcc.AutoStartDccAll) {
                dccAutoAccept.CustomComboBox.SelectedIndex = 2;
            } else if (Options.Dcc.AutoStartDcc) {
                dccAutoAccept.CustomComboBox.SelectedIndex = 3;
            } else {
                dccAutoAccept.CustomComboBox.SelectedIndex = 0;
            }

            // Chat works the same way with two flags: ignore gives 1, auto-start gives 2, and
            // neither gives 0.
            if (Options.Dcc.IgnoreDccChat) {
                dccAutoAccept.CustomComboBox2.SelectedIndex = 1;
            } else if (Options.Dcc.AutoStartDccChat) {
                dccAutoAccept.CustomComboBox2.SelectedIndex = 2;
            } else {
                dccAutoAccept.CustomComboBox2.SelectedIndex = 0;
            }

            dccAutoAccept.DccExists.SelectedIndex = Options.Dcc.DccFileExists;
            dccAutoAccept.DccHosts.Clear();
            // Each host goes on its own line, and Save reads the text back line by line.
            for (var i = 0; i < Options.Dcc.DccHosts.Count; i++) {
                dccAutoAccept.DccHosts.AppendText(Options.Dcc.DccHosts[i] + Environment.NewLine);
            }
        }

        /// <summary>
        /// Returns the [DCC] section followed by the [DCCFolders] section, each ending with a blank
        /// line. It also updates currentMethod to the method chosen in the ignore combo.
        /// </summary>
        internal override string Save() {
            System.Text.StringBuilder myData = new System.Text.StringBuilder();
            myData.Append("[DCC]");
            myData.Append(Environment.NewLine);

            myData.Append("DccExIp=");
            myData.Append(dccSend.DccExIp.Text);
            myData.Append(Environment.NewLine);

            myData.Append("DccShowTaskbar=");
            myData.Append(dccGet.TaskbarProgress.Checked);
            myData.Append(Environment.NewLine);

            myData.Append("AutoGetIp=");
            // Negating undoes the inversion LoadCurrent applied when it set the check box from
            // UseIpFromServer.
            myData.Append(!dccSend.AutoGetIp.Checked);
            myData.Append(Environment.NewLine);

            myData.Append("DccIpv6=");
            myData.Append(dccSend.DccIpv6.Checked);
            myData.Append(Environment.NewLine);

            myData.Append("DccPath=");
            myData.Append(Utils.Files.ReplacePath(dccGet.DccPath.Text));
            myData.Append(Environment.NewLine);

            myData.Append("DccResumeLastBytes=");
            myData.Append(resumeBytes);
            myData.Append(Environment.NewLine);

            myData.Append("UsePassiveDcc=");
            myData.Append(dccSend.DccPassive.Checked);
            myData.Append(Environment.NewLine);

            myData.Append("DccPStart=");
            myData.Append(dccSend.DccPortStart.Value);
            myData.Append(Environment.NewLine);

            myData.Append("DccPEnd=");
            myData.Append(dccSend.DccPortEnd.Value);
            myData.Append(Environment.NewLine);

            myData.Append("DccPreventSleep=");
            myData.Append(dccGet.PreventSleep.Checked);
            myData.Append(Environment.NewLine);

            myData.Append("DccResumeIgnore=");
            myData.Append(dccIgnore.TurnBackIgnore.Checked);
            myData.Append(Environment.NewLine);

            myData.Append("DccResumeIgnoreMins=");
            myData.Append(dccIgnore.TurnBackIgnoreMins.Value);
            myData.Append(Environment.NewLine);

            // Lines that are empty or only whitespace are skipped, and numbering uses its own
            // counter, so the lines a, blank, b become DccHosts_0=a and DccHosts_1=b. Each line is
            // written untrimmed.
            var dccHosts = 0;
            foreach (string s in dccAutoAccept.DccHosts.Lines) {
                if (s != null && !string.IsNullOrEmpty(s.Trim())) {
                    myData.Append("DccHosts_");
                    myData.Append(dccHosts);
                    myData.Append('=');
                    myData.Append(s);
                    myData.Append(Environment.NewLine);
                    dccHosts++;
                }
            }

            // Each flag is true only for its own index, so at most one of DccAuto (3), DccAutoAll
            // (2) and DccIgnoreSend (1) is True, and index 0 writes all three as False.
            myData.Append("DccAuto=");
            myData.Append(dccAutoAccept.CustomComboBox.SelectedIndex == 3);
            myData.Append(Environment.NewLine);

            myData.Append("DccAutoAll=");
            myData.Append(dccAutoAccept.CustomComboBox.SelectedIndex == 2);
            myData.Append(Environment.NewLine);

            myData.Append("DccFileExists=");
            myData.Append(dccAutoAccept.DccExists.SelectedIndex);
            myData.Append(Environment.NewLine);

            myData.Append("UseFastGet=");
            myData.Append(dccGet.UseFastGet.Checked);
            myData.Append(Environment.NewLine);

            myData.Append("UseFastSend=");
            myData.Append(dccSend.UseFastSend.Checked);
            myData.Append(Environment.NewLine);

            myData.Append("UseDccIgnore=");
            // For example, combo index 2 writes UseDccIgnore=True and DccIgnoreMethod=1, while
            // index 0 writes UseDccIgnore=False and the remembered currentMethod.
            myData.Append(dccIgnore.DccIgnoreMethod.SelectedIndex > 0);
            myData.Append(Environment.NewLine);

            myData.Append("DccIgnoreMethod=");
            myData.Append(dccIgnore.DccIgnoreMethod.SelectedIndex == 0 ? currentMethod : dccIgnore.DccIgnoreMethod.SelectedIndex - 1);
            myData.Append(Environment.NewLine);

            myData.Append("DccAccept=");
            // Both lists are joined with commas, the same form LoadCurrent splits.
            myData.Append(string.Join(",", dccIgnore.DccAcceptList.ToArray()));
            myData.Append(Environment.NewLine);

            myData.Append("DccIgnore=");
            myData.Append(string.Join(",", dccIgnore.DccIgnoreList.ToArray()));
            myData.Append(Environment.NewLine);

            myData.Append("DccIgnoreSend=");
            myData.Append(dccAutoAccept.CustomComboBox.SelectedIndex == 1);
            myData.Append(Environment.NewLine);

            myData.Append("DccAutoChat=");
            // Index 2 sets DccAutoChat, index 1 sets DccIgnoreChat, and index 0 sets neither.
            myData.Append(dccAutoAccept.CustomComboBox2.SelectedIndex == 2);
            myData.Append(Environment.NewLine);

            myData.Append("DccIgnoreChat=");
            myData.Append(dccAutoAccept.CustomComboBox2.SelectedIndex == 1);
            myData.Append(Environment.NewLine);

            myData.Append("DccSendBuffer=");
            myData.Append(dccSend.SendBuffer.SelectedIndex);
            myData.Append(Environment.NewLine);

            myData.Append("DccGetBuffer=");
            myData.Append(dccGet.GetBuffer.SelectedIndex);
            myData.Append(Environment.NewLine);
            myData.Append(Environment.NewLine);

            myData.Append("[DCCFolders]");
            myData.Append(Environment.NewLine);
            // Rows whose Tag is not a DccFolderItem are skipped, but the key uses the row index,
            // so numbers can have gaps; for example, if only rows 0 and 2 are valid, the keys are
            // n0 and n2.
            for (var i = 0; i < dccFolders.ListView.Items.Count; i++) {
                Options.DccFolders.DccFolderItem dccFolderItemOptions = dccFolders.ListView.Items[i].Tag as Options.DccFolders.DccFolderItem;
                if (dccFolderItemOptions != null) {
                    myData.Append("n" + i + "=");
                    // The six fields are joined with the ¦ character in a fixed order: text,
                    // folder, open-with, run, auto-sort and regex.
                    myData.Append(dccFolderItemOptions.Text + "¦" +
                        Utils.Files.ReplacePath(dccFolderItemOptions.Folder) + "¦" +
                        dccFolderItemOptions.OpenWith + "¦" +
                        dccFolderItemOptions.Run + "¦" +
                        dccFolderItemOptions.AutoSort + "¦" +
                        dccFolderItemOptions.Regex);
                    myData.Append(Environment.NewLine);
                }
            }
            myData.Append(Environment.NewLine);

            // This update comes after the text is built, so a DccIgnoreMethod written for index 0
            // used the previously remembered method. Index 0 also leaves currentMethod unchanged
            // here.
            currentMethod = dccIgnore.DccIgnoreMethod.SelectedIndex == 0 ? currentMethod : dccIgnore.DccIgnoreMethod.SelectedIndex - 1;
            return myData.ToString();
        }
    }
}
