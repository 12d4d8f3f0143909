using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using ZensaLix.Options;
using ZensaLix.Utils;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.OptionPanels.TipsTabs;
using ZensaLix.GUI.Toasts;

namespace ZensaLix.GUI.OptionPanels {
    internal sealed class Tips : OptionsControl {
        private string includeTips = string.Empty;
        private string excludeTips = string.Empty;
        private IContainer components;
        private ZensaLix.GUI.Controls.NewTabControl.NewTabControl tabControl1;
        private readonly TipsTab tipsTab = new TipsTab();
        private readonly ChannelTipsTab channelTipsTab = new ChannelTipsTab();
        private readonly PrivateTipsTab privateTipsTab = new PrivateTipsTab();
        private readonly OtherTipsTab otherTipsTab = new OtherTipsTab();

        internal Tips() {
            Dock = DockStyle.Fill;
            InitializeComponent();

            tipsTab.Text    = Language.Tips;
            channelTipsTab.Text = Language.Channel;
            privateTipsTab.Text = Language.Private;
            otherTipsTab.Text   = Language.OtherTips;
            
            tabControl1.Tabs.Add(tipsTab);
            tabControl1.Tabs.Add(channelTipsTab);
            tabControl1.Tabs.Add(privateTipsTab);
            tabControl1.Tabs.Add(otherTipsTab);

            tipsTab.UseTips.CheckedChanged += (a, b) => {
                tipsTab.AnimateTips.Enabled     = tipsTab.UseTips.Checked;
                tipsTab.FocusedTips.Enabled     = tipsTab.UseTips.Checked;
                tipsTab.FullscreenTips.Enabled  = tipsTab.UseTips.Checked;
                tipsTab.QueueTips.Enabled       = tipsTab.UseTips.Checked;
                tipsTab.TipTimes.Enabled        = tipsTab.UseTips.Checked;
                tipsTab.TipsScreen.Enabled      = tipsTab.UseTips.Checked;
                tipsTab.UseWindowsToast.Enabled = tipsTab.UseTips.Checked && !Utils.Sysinfo.Wine; 

                channelTipsTab.ChannelCtcp.Enabled     = tipsTab.UseTips.Checked;
                channelTipsTab.ChannelJoin.Enabled     = tipsTab.UseTips.Checked;
                channelTipsTab.ChannelKick.Enabled     = tipsTab.UseTips.Checked;
                channelTipsTab.ChannelMessage.Enabled  = tipsTab.UseTips.Checked;
                channelTipsTab.ChannelMode.Enabled     = tipsTab.UseTips.Checked;
                channelTipsTab.ChannelNick.Enabled     = tipsTab.UseTips.Checked;
                channelTipsTab.ChannelNotice.Enabled   = tipsTab.UseTips.Checked;
                channelTipsTab.ChannelPart.Enabled     = tipsTab.UseTips.Checked;
                channelTipsTab.ChannelQuit.Enabled     = tipsTab.UseTips.Checked;
                channelTipsTab.ChannelTopic.Enabled    = tipsTab.UseTips.Checked;

                privateTipsTab.PrivateCtcp.Enabled   = tipsTab.UseTips.Checked;
                privateTipsTab.PrivateMessage.Enabled= tipsTab.UseTips.Checked;
                privateTipsTab.PrivateNick.Enabled   = tipsTab.UseTips.Checked;
                privateTipsTab.PrivateNotice.Enabled = tipsTab.UseTips.Checked;
                
                otherTipsTab.CopyText.Enabled    = tipsTab.UseTips.Checked;
                otherTipsTab.OtherAway.Enabled   = tipsTab.UseTips.Checked;
                otherTipsTab.OtherChat.Enabled   = tipsTab.UseTips.Checked;
                otherTipsTab.OtherConnect.Enabled= tipsTab.UseTips.Checked;
                otherTipsTab.OtherGet.Enabled    = tipsTab.UseTips.Checked;
                otherTipsTab.OtherInvite.Enabled = tipsTab.UseTips.Checked;
                otherTipsTab.OtherList.Enabled   = tipsTab.UseTips.Checked;
                otherTipsTab.OtherNotice.Enabled = tipsTab.UseTips.Checked;
                otherTipsTab.OtherNotify.Enabled = tipsTab.UseTips.Checked;
                otherTipsTab.OtherSend.Enabled   = tipsTab.UseTips.Checked;
            };

            Reset();
        }

        internal override string Url {
            get { return "Tips_Options"; }
        }

        internal override void Reset() {
            excludeTips = string.Empty;
            includeTips = string.Empty;
            tipsTab.UseTips.Checked                = true;
            tipsTab.UseWindowsToast.Checked        = false;
            tipsTab.FullscreenTips.Checked         = true;
            tipsTab.FocusedTips.Checked            = true;
            tipsTab.AnimateTips.Checked            = true;
            tipsTab.QueueTips.Value                = 30;
            tipsTab.TipTimes.Value                 = 10;
            tipsTab.TipsScreen.SelectedIndex       = 0;
            channelTipsTab.ChannelMessage.Checked  = false;
            channelTipsTab.ChannelNotice.Checked   = false;
            channelTipsTab.ChannelCtcp.Checked     = false;
            channelTipsTab.ChannelJoin.Checked     = false;
            channelTipsTab.ChannelPart.Checked     = false;
            channelTipsTab.ChannelKick.Checked     = false;
            channelTipsTab.ChannelMode.Checked     = false;
            channelTipsTab.ChannelTopic.Checked    = false;
            channelTipsTab.ChannelNick.Checked     = false;
            channelTipsTab.ChannelQuit.Checked     = false;
            privateTipsTab.PrivateMessage.Checked  = true;
            privateTipsTab.PrivateNotice.Checked   = false;
            privateTipsTab.PrivateCtcp.Checked     = false;
            privateTipsTab.PrivateNick.Checked     = false;
            otherTipsTab.OtherConnect.Checked      = true;
            otherTipsTab.OtherNotice.Checked       = false;
            otherTipsTab.OtherNotify.Checked       = true;
            otherTipsTab.OtherSend.Checked         = false;
            otherTipsTab.OtherGet.Checked          = false;
            otherTipsTab.OtherChat.Checked         = false;
            otherTipsTab.OtherInvite.Checked       = false;
            otherTipsTab.OtherAway.Checked         = false;
            otherTipsTab.OtherList.Checked         = false;
            otherTipsTab.CopyText.Checked          = false;
        }

        internal override void LoadCurrent() {
            excludeTips                   = string.Join('¦'.ToString(), TipsOptions.TipsExcludeList.ToArray());
            includeTips                   = string.Join('¦'.ToString(), TipsOptions.TipsIncludeList.ToArray());
            tipsTab.UseTips.Checked       = TipsOptions.UseTips;
            tipsTab.UseWindowsToast.Checked= ToastManager.UseToasts;
            tipsTab.FullscreenTips.Checked= TipsOptions.FullscreenTips;
            tipsTab.FocusedTips.Checked   = TipsOptions.FocusedTips;
            tipsTab.AnimateTips.Checked   = TipsOptions.AnimateTips;
            tipsTab.QueueTips.Value       = TipsOptions.QueueTips;
            tipsTab.TipTimes.Value        = TipsOptions.TipTimes;
            tipsTab.TipsScreen.SelectedIndex = TipsOptions.TipScreen;
            channelTipsTab.ChannelMessage.Checked = TipsOptions.TipsList[Utils.Enums.TipsItem.ChannelMessage] == 1;
            channelTipsTab.ChannelNotice.Checked  = TipsOptions.TipsList[Utils.Enums.TipsItem.ChannelNotice]  == 1;
            channelTipsTab.ChannelCtcp.Checked    = TipsOptions.TipsList[Utils.Enums.TipsItem.ChannelCtcp]    == 1;
            channelTipsTab.ChannelJoin.Checked    = TipsOptions.TipsList[Utils.Enums.TipsItem.ChannelJoin]    == 1;
            channelTipsTab.ChannelPart.Checked    = TipsOptions.TipsList[Utils.Enums.TipsItem.ChannelPart]    == 1;
            channelTipsTab.ChannelKick.Checked    = TipsOptions.TipsList[Utils.Enums.TipsItem.ChannelKick]    == 1;
            channelTipsTab.ChannelMode.Checked    = TipsOptions.TipsList[Utils.Enums.TipsItem.ChannelMode]    == 1;
            channelTipsTab.ChannelTopic.Checked   = TipsOptions.TipsList[Utils.Enums.TipsItem.ChannelTopic]   == 1;
            channelTipsTab.ChannelNick.Checked    = TipsOptions.TipsList[Utils.Enums.TipsItem.ChannelNick]    == 1;
            channelTipsTab.ChannelQuit.Checked    = TipsOptions.TipsList[Utils.Enums.TipsItem.ChannelQuit]    == 1;
            privateTipsTab.PrivateMessage.Checked = TipsOptions.TipsList[Utils.Enums.TipsItem.PrivateMessage] == 1;
            privateTipsTab.PrivateNotice.Checked  = TipsOptions.TipsList[Utils.Enums.TipsItem.PrivateNotice]  == 1;
            privateTipsTab.PrivateCtcp.Checked    = TipsOptions.TipsList[Utils.Enums.TipsItem.PrivateCtcp]    == 1;
            privateTipsTab.PrivateNick.Checked    = TipsOptions.TipsList[Utils.Enums.TipsItem.PrivateNick]    == 1;
            otherTipsTab.OtherConnect.Checked     = TipsOptions.TipsList[Utils.Enums.TipsItem.OtherConnect]   == 1;
            otherTipsTab.OtherNotice.Checked      = TipsOptions.TipsList[Utils.Enums.TipsItem.OtherNotice]    == 1;
            otherTipsTab.OtherNotify.Checked      = TipsOptions.TipsList[Utils.Enums.TipsItem.OtherNotify]    == 1;
            otherTipsTab.OtherSend.Checked        = TipsOptions.TipsList[Utils.Enums.TipsItem.OtherSend]      == 1;
            otherTipsTab.OtherGet.Checked         = TipsOptions.TipsList[Utils.Enums.TipsItem.OtherGet]       == 1;
            otherTipsTab.OtherChat.Checked        = TipsOptions.TipsList[Utils.Enums.TipsItem.OtherChat]      == 1;
            otherTipsTab.OtherInvite.Checked      = TipsOptions.TipsList[Utils.Enums.TipsItem.OtherInvite]    == 1;
            otherTipsTab.OtherAway.Checked        = TipsOptions.TipsList[Utils.Enums.TipsItem.OtherAway]      == 1;
            otherTipsTab.OtherList.Checked        = TipsOptions.TipsList[Utils.Enums.TipsItem.OtherList]      == 1;
            otherTipsTab.CopyText.Checked         = TipsOptions.TipsList[Utils.Enums.TipsItem.CopyText]       == 1;
        }

        internal override string Save() {
            StringBuilder save = new StringBuilder();
            save.Append("[Tips]");
            save.Append(Environment.NewLine);
            save.Append("UseTips=");
            save.Append(tipsTab.UseTips.Checked);
            save.Append(Environment.NewLine);
            save.Append("UseWindowsToast=");
            save.Append(tipsTab.UseWindowsToast.Checked);
            save.Append(Environment.NewLine);
            save.Append("FullScreenTips=");
            save.Append(tipsTab.FullscreenTips.Checked);
            save.Append(Environment.NewLine);
            save.Append("FocusedTips=");
            save.Append(tipsTab.FocusedTips.Checked);
            save.Append(Environment.NewLine);
            save.Append("AnimateTips=");
            save.Append(tipsTab.AnimateTips.Checked);
            save.Append(Environment.NewLine);
            save.Append("QueueTips=");
            save.Append(tipsTab.QueueTips.Value.ToString());
            save.Append(Environment.NewLine);
            save.Append("TipTimes=");
            save.Append(tipsTab.TipTimes.Value.ToString());
            save.Append(Environment.NewLine);
            save.Append("TipScreen=");
            save.Append(tipsTab.TipsScreen.SelectedIndex);
            save.Append(Environment.NewLine);
            save.Append("Tips=");
            save.Append(channelTipsTab.ChannelMessage.Checked ? 1 : 0);
            save.Append('¦');
            save.Append(channelTipsTab.ChannelNotice.Checked  ? 1 : 0);
            save.Append('¦');
            save.Append(channelTipsTab.ChannelCtcp.Checked    ? 1 : 0);
            save.Append('¦');
            save.Append(channelTipsTab.ChannelJoin.Checked    ? 1 : 0);
            save.Append('¦');
            save.Append(channelTipsTab.ChannelPart.Checked    ? 1 : 0);
            save.Append('¦');
            save.Append(channelTipsTab.ChannelKick.Checked    ? 1 : 0);
            save.Append('¦');
            save.Append(channelTipsTab.ChannelMode.Checked    ? 1 : 0);
            save.Append('¦');
            save.Append(channelTipsTab.ChannelTopic.Checked   ? 1 : 0);
            save.Append('¦');
            save.Append(channelTipsTab.ChannelNick.Checked    ? 1 : 0);
            save.Append('¦');
            save.Append(channelTipsTab.ChannelQuit.Checked    ? 1 : 0);
            save.Append('¦');
            save.Append(privateTipsTab.PrivateMessage.Checked ? 1 : 0);
            save.Append('¦');
            save.Append(privateTipsTab.PrivateNotice.Checked  ? 1 : 0);
            save.Append('¦');
            save.Append(privateTipsTab.PrivateCtcp.Checked    ? 1 : 0);
            save.Append('¦');
            save.Append(privateTipsTab.PrivateNick.Checked    ? 1 : 0);
            save.Append('¦');
            save.Append(otherTipsTab.OtherConnect.Checked     ? 1 : 0);
            save.Append('¦');
            save.Append(otherTipsTab.OtherNotice.Checked      ? 1 : 0);
            save.Append('¦');
            save.Append(otherTipsTab.OtherNotify.Checked      ? 1 : 0);
            save.Append('¦');
            save.Append(otherTipsTab.OtherSend.Checked        ? 1 : 0);
            save.Append('¦');
            save.Append(otherTipsTab.OtherGet.Checked         ? 1 : 0);
            save.Append('¦');
            save.Append(otherTipsTab.OtherChat.Checked        ? 1 : 0);
            save.Append('¦');
            save.Append(otherTipsTab.OtherInvite.Checked      ? 1 : 0);
            save.Append('¦');
            save.Append(otherTipsTab.OtherAway.Checked        ? 1 : 0);
            save.Append('¦');
            save.Append(otherTipsTab.OtherList.Checked        ? 1 : 0);
            save.Append('¦');
            save.Append(otherTipsTab.CopyText.Checked         ? 1 : 0);
            save.Append(Environment.NewLine);
            save.Append("ExcludeTips=");
            save.Append(excludeTips);
            save.Append(Environment.NewLine);
            save.Append("IncludeTips=");
            save.Append(includeTips);
            save.Append(Environment.NewLine);
            save.Append(Environment.NewLine);
            return save.ToString();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            tabControl1 = new ZensaLix.GUI.Controls.NewTabControl.NewTabControl();
            SuspendLayout();
            
            // 
            // tabControl1
            // 
            tabControl1.Dock = DockStyle.Fill;
            tabControl1.Location = new System.Drawing.Point(0, 0);
            tabControl1.Name = "tabControl1";
            tabControl1.Size = new System.Drawing.Size(413, 188);
            tabControl1.TabIndex = 0;
            // 
            // Tips
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tabControl1);
            Name = "Tips";
            Size = new System.Drawing.Size(413, 188);
            ResumeLayout(false);
        }
    }
}
