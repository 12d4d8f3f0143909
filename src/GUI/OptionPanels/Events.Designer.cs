using System.Windows.Forms;
using ZensaLix.GUI.Controls.NewTabControl;
using ZensaLix.GUI.OptionPanels.EventsTabs;
using ZensaLix.Utils;

namespace ZensaLix.GUI.OptionPanels
{
    /// <summary>
    /// The events options control.
    /// </summary>
    internal sealed class Events : ZensaLix.GUI.Controls.OptionsControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private NewTabControl tabControl1;

        readonly ChannelEventsTab channelEventsTab = new ChannelEventsTab();
        readonly PrivateEventsTab privateEventsTab = new PrivateEventsTab();
        readonly OtherEventsTab otherEventsTab = new OtherEventsTab();

        /// <summary>
        /// Initializes a new instance of the <see cref="Events"/> class.
        /// </summary>
        internal Events()
        {
            Dock = DockStyle.Fill;
            InitializeComponent();
            channelEventsTab.Text = Language.Channel;
            privateEventsTab.Text = Language.Private;
            otherEventsTab.Text = Language.Other;
            tabControl1.Tabs.Add(channelEventsTab);
            tabControl1.Tabs.Add(privateEventsTab);
            tabControl1.Tabs.Add(otherEventsTab);
            Name = "panel21";
            Reset();
        }

        internal override string Url => "Events_Options";

        /// <summary>
        /// Resets this instance.
        /// </summary>
        internal override void Reset()
        {
            //Channel events tab
            channelEventsTab.EventJoin.SelectedIndex = 0;
            channelEventsTab.EventMode.SelectedIndex = 0;
            channelEventsTab.EventPart.SelectedIndex = 0;
            channelEventsTab.EventTopic.SelectedIndex = 0;
            channelEventsTab.EventQuit.SelectedIndex = 0;
            channelEventsTab.EventsChannelCtcp.SelectedIndex = 0;
            channelEventsTab.EventsChannelNotice.SelectedIndex = 0;
            channelEventsTab.EventKick.SelectedIndex = 0;
            channelEventsTab.EventNick.SelectedIndex = 0;
            channelEventsTab.EventNames.SelectedIndex = 0;

            //Private events tab
            privateEventsTab.EventsPrivateNotice.SelectedIndex = 0;
            privateEventsTab.EventsPrivateCtcp.SelectedIndex = 0;

            //Other events tab
            otherEventsTab.EventAway.SelectedIndex = 0;
            otherEventsTab.EventInvites.SelectedIndex = 0;
            otherEventsTab.EventWhois.SelectedIndex = 0;
            otherEventsTab.EventErrors.SelectedIndex = 1;
            otherEventsTab.EventQuery.SelectedIndex = 1;
            otherEventsTab.EventWallops.SelectedIndex = 1;
            otherEventsTab.EventMotd.SelectedIndex = 0;
            otherEventsTab.EventServerNotices.SelectedIndex = 1;
            otherEventsTab.EventServerCtcp.SelectedIndex = 1;
            otherEventsTab.EventPingPong.SelectedIndex = 1;
            otherEventsTab.EventUsermodes.SelectedIndex = 1;
        }

        /// <summary>
        /// Loads the current options.
        /// </summary>
        internal override void LoadCurrent()
        {
            //Channel Events Tab
            channelEventsTab.EventJoin.SelectedIndex = Options.Options.EventList[Enums.EventName.Join];
            channelEventsTab.EventMode.SelectedIndex = Options.Options.EventList[Enums.EventName.Mode];
            channelEventsTab.EventPart.SelectedIndex = Options.Options.EventList[Enums.EventName.Part];
            channelEventsTab.EventTopic.SelectedIndex = Options.Options.EventList[Enums.EventName.Topic];
            channelEventsTab.EventQuit.SelectedIndex = Options.Options.EventList[Enums.EventName.Quit];
            channelEventsTab.EventsChannelCtcp.SelectedIndex = Options.Options.EventList[Enums.EventName.CCtcp];
            channelEventsTab.EventsChannelNotice.SelectedIndex = Options.Options.EventList[Enums.EventName.CNotice];
            channelEventsTab.EventKick.SelectedIndex = Options.Options.EventList[Enums.EventName.Kick];
            channelEventsTab.EventNick.SelectedIndex = Options.Options.EventList[Enums.EventName.Nick];
            channelEventsTab.EventNames.SelectedIndex = Options.Options.EventList[Enums.EventName.Names];

            //Private Events Tab
            privateEventsTab.EventsPrivateNotice.SelectedIndex = Options.Options.EventList[Enums.EventName.Notice];
            privateEventsTab.EventsPrivateCtcp.SelectedIndex = Options.Options.EventList[Enums.EventName.Ctcp];

            //Other Events Tab
            otherEventsTab.EventAway.SelectedIndex = Options.Options.EventList[Enums.EventName.Away];
            otherEventsTab.EventInvites.SelectedIndex = Options.Options.EventList[Enums.EventName.Invite];
            otherEventsTab.EventWhois.SelectedIndex = Options.Options.EventList[Enums.EventName.Whois];
            otherEventsTab.EventErrors.SelectedIndex = Options.Options.EventList[Enums.EventName.Error];
            otherEventsTab.EventQuery.SelectedIndex = Options.Options.EventList[Enums.EventName.Private];
            otherEventsTab.EventWallops.SelectedIndex = Options.Options.EventList[Enums.EventName.Wallops];

            //Server events
            otherEventsTab.EventMotd.SelectedIndex = Options.Options.EventList[Enums.EventName.Motd];
            otherEventsTab.EventServerNotices.SelectedIndex = Options.Options.EventList[Enums.EventName.SNotice];
            otherEventsTab.EventServerCtcp.SelectedIndex = Options.Options.EventList[Enums.EventName.SCtcp];
            otherEventsTab.EventPingPong.SelectedIndex = Options.Options.EventList[Enums.EventName.PingPong];

            //Modes
            otherEventsTab.EventUsermodes.SelectedIndex = Options.Options.EventList[Enums.EventName.UserModes];
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        internal override string Save()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("[Events]");
            sb.Append(System.Environment.NewLine);
            sb.Append("ShowEvents=");
            sb.Append(channelEventsTab.EventJoin.SelectedIndex);
            sb.Append('¦');
            sb.Append(channelEventsTab.EventMode.SelectedIndex);
            sb.Append('¦');
            sb.Append(channelEventsTab.EventPart.SelectedIndex);
            sb.Append('¦');
            sb.Append(channelEventsTab.EventTopic.SelectedIndex);
            sb.Append('¦');
            sb.Append(channelEventsTab.EventQuit.SelectedIndex);
            sb.Append('¦');
            sb.Append(privateEventsTab.EventsPrivateCtcp.SelectedIndex);
            sb.Append('¦');
            sb.Append(channelEventsTab.EventKick.SelectedIndex);
            sb.Append('¦');
            sb.Append(channelEventsTab.EventNick.SelectedIndex);
            sb.Append('¦');
            sb.Append(channelEventsTab.EventNames.SelectedIndex);
            sb.Append('¦');
            sb.Append(otherEventsTab.EventAway.SelectedIndex);
            sb.Append('¦');
            sb.Append(otherEventsTab.EventInvites.SelectedIndex);
            sb.Append('¦');
            sb.Append(otherEventsTab.EventWhois.SelectedIndex);
            sb.Append('¦');
            sb.Append(otherEventsTab.EventErrors.SelectedIndex);
            sb.Append('¦');
            sb.Append(otherEventsTab.EventQuery.SelectedIndex);
            sb.Append('¦');
            sb.Append(otherEventsTab.EventWallops.SelectedIndex);
            sb.Append('¦');
            sb.Append(privateEventsTab.EventsPrivateNotice.SelectedIndex);
            sb.Append('¦');
            sb.Append(otherEventsTab.EventMotd.SelectedIndex);
            sb.Append('¦');
            sb.Append(otherEventsTab.EventServerNotices.SelectedIndex);
            sb.Append('¦');
            sb.Append(otherEventsTab.EventPingPong.SelectedIndex);
            sb.Append('¦');
            sb.Append(otherEventsTab.EventServerCtcp.SelectedIndex);
            sb.Append('¦');
            sb.Append(channelEventsTab.EventsChannelNotice.SelectedIndex);
            sb.Append('¦');
            sb.Append(channelEventsTab.EventsChannelCtcp.SelectedIndex);
            sb.Append('¦');
            sb.Append(otherEventsTab.EventUsermodes.SelectedIndex);
            sb.Append(System.Environment.NewLine);
            sb.Append(System.Environment.NewLine);

            return (sb.ToString());
        }

        #region Component Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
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
            this.tabControl1.Size = new System.Drawing.Size(432, 229);
            this.tabControl1.TabIndex = 0;
            // 
            // Events
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl1);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "Events";
            this.Size = new System.Drawing.Size(432, 229);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
