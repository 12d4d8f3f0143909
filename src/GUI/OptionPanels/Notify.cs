/*
 * Builds the notify options panel around one NotifyTab, whose NotifyItems list is the working copy
 * the panel edits. LoadCurrent copies each entry of Utils.Notify.NotifyList into a new NotifyItem,
 * so changing an item's fields in the panel does not change the live entries. Save writes the list
 * as a "[Notify]" section with one '¦'-separated line per item. The read-only properties expose
 * the list and three checkbox states to other code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI.OptionPanels.NotifyTabs;
using ZensaLix.Utils;
using ZensaLix.GUI.Controls.NewTabControl;

namespace ZensaLix.GUI.OptionPanels
{
    sealed class Notify : Controls.OptionsControl
    {
        private IContainer components;
        private Controls.NewTabControl.NewTabControl tabControl1;
        readonly NotifyTab notifyTab = new NotifyTab();

        internal Notify() {
            Dock = DockStyle.Fill;        
            InitializeComponent();

            notifyTab.Text = Language.Notify;
            tabControl1.Tabs.Add(notifyTab);
            Reset();
        }

        internal override string Url {
            get { return "Notify_Options"; }
        }

        /// <summary>
        /// Returns the tab's own list, not a copy, so callers that change it change what the panel
        /// shows and saves.
        /// </summary>
        internal List<Utils.Notify.NotifyItem> NotifyItems {
            get { return notifyTab.NotifyItems; }
        }

        internal bool UseNotify {
            get { return notifyTab.UseNotify.Checked; }
        }

        internal bool ShowAddress {
            get { return notifyTab.ShowAddress.Checked; }
        }

        internal bool ShowTime {
            get { return notifyTab.ShowTime.Checked; }
        }

        internal override void Reset() {
            notifyTab.NotifyItems.Clear();
            notifyTab.UseNotify.Checked = true;
            // UpdateItems is called after the list changes. It gets -1 when the list is empty and
            // 0 otherwise, as LoadCurrent shows.
            notifyTab.UpdateItems(-1);
            notifyTab.ShowAddress.Checked = true;
            notifyTab.ShowTime.Checked = true;
        }

        internal override void LoadCurrent()
        {
            // Save writes only the item list; these three settings are reachable through the
            // properties above.
            notifyTab.UseNotify.Checked = Utils.Notify.Enable;
            // Cleared before refilling, so loading twice does not duplicate items.
            notifyTab.NotifyItems.Clear();
            notifyTab.ShowAddress.Checked = Utils.Notify.ShowAddress;
            notifyTab.ShowTime.Checked = Utils.Notify.ShowTime;

            foreach (var n in Utils.Notify.NotifyList.Values)
            {
                var nn = new Utils.Notify.NotifyItem
                {
                    Nickname = n.Nickname,
                    Network = n.Network,
                    Note = n.Note,
                    OnlineSound = n.OnlineSound,
                    OfflineSound = n.OfflineSound,
                    OnlineSoundType = n.OnlineSoundType,
                    OfflineSoundType = n.OfflineSoundType,
                    UseGlobalSound = n.UseGlobalSound,
                    Whois = n.Whois
                };

                notifyTab.NotifyItems.Add(nn);
            }

            // Passes 0 when items were loaded and -1 when the list is empty.
            notifyTab.UpdateItems(notifyTab.NotifyItems.Count > 0 ? 0 : -1);
        }

        internal override string Save()
        {
            var sb = new StringBuilder();
            sb.Append("[Notify]");
            sb.Append(Environment.NewLine);
            // Each line holds nine fields in fixed order with eight '¦' separators: nickname,
            // network, note, online sound type, online sound path, offline sound type, offline
            // sound path, use-global-sound flag and whois flag. Keys run n0, n1 and so on in list
            // order.
            for (var i = 0; i < notifyTab.NotifyItems.Count; i++)
                sb.Append("n" + i + "=" + notifyTab.NotifyItems[i].Nickname + "¦" + notifyTab.NotifyItems[i].Network + "¦" + notifyTab.NotifyItems[i].Note + "¦" + notifyTab.NotifyItems[i].OnlineSoundType + "¦" + Files.ReplacePath(notifyTab.NotifyItems[i].OnlineSound) + "¦" + notifyTab.NotifyItems[i].OfflineSoundType + "¦" + Files.ReplacePath(notifyTab.NotifyItems[i].OfflineSound) + "¦" + notifyTab.NotifyItems[i].UseGlobalSound + "¦" + notifyTab.NotifyItems[i].Whois + Environment.NewLine);
            // Ends the section with a blank line.
            sb.Append(Environment.NewLine);
            return sb.ToString();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            tabControl1 = new Controls.NewTabControl.NewTabControl();
            SuspendLayout();
            // 
            // tabControl1
            // 
            tabControl1.Dock = DockStyle.Fill;
            tabControl1.Location = new System.Drawing.Point(0, 0);
            tabControl1.Name = "tabControl1";
            tabControl1.Size = new System.Drawing.Size(352, 202);
            tabControl1.TabIndex = 0;
            // 
            // Notify
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(tabControl1);
            Name = "Notify";
            Size = new System.Drawing.Size(352, 202);
            ResumeLayout(false);

        }
        #endregion
    }
}
