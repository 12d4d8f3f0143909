#region Using Directives
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI.OptionPanels.SysinfoTabs;
#endregion

namespace ZensaLix.GUI.OptionPanels
{
    sealed internal class Sysinfo : GUI.Controls.OptionsControl
    {
        private readonly SysinfoNetworkTab sysinfoNetworkTab = new SysinfoNetworkTab();
        private readonly SysinfoTab sysinfoTab = new SysinfoTab();

        #region Constructor Code
        // Constructor
        internal Sysinfo()
        {
            Dock = DockStyle.Fill;
            //Set the designer generated code up
            InitializeComponent();
            Name = "panel12";
            sysinfoTab.Text = Language.Sysinfo;
            sysinfoNetworkTab.Text = Language.NetworkAdapter;
            tabControl1.Tabs.Add(sysinfoTab);
            tabControl1.Tabs.Add(sysinfoNetworkTab);
            Reset();
        }
        #endregion

        #region Url Property
        // Need this so we know what url to load to get help
        internal override string Url { get => "Sysinfo_Options"; }
        #endregion

        #region Reset() Code
        // Sets control back to defaults
        internal override void Reset()
        {
            sysinfoTab.SysInfo.Clear();
            sysinfoTab.SysInfo.Add("/sysinfo", "\u0002OS:\u0002 $osbits bit $osversion $+ , \u0002CPU:\u0002 $cpucount x $cpuname @ $cpumhz MHz $cpucache KB Cache, \u0002MEM:\u0002 $memtotal MB, $memfreep $+ % ( $+ $memfree MB) free, \u0002DISKS:\u0002 total $disktotal - $diskfree free, \u0002GFX:\u0002 $gfx $gfxram MB, \u0002SCREEN:\u0002 $screen $+ , $screenw x $screenh @ $screenb bit, $screenhz Hz, \u0002AUDIO:\u0002 $audio $+ , \u0002UPTIME:\u0002 $updays d, $uphours h, $upmins m");
            sysinfoTab.SysInfo.Add("/gfxinfo", "\u0002GFX:\u0002 $gfx $gfxram MB, \u0002SCREEN:\u0002 $screen $+ , $screenw x $screenh @ $screenb bit, $screenhz Hz");
            sysinfoTab.SysInfo.Add("/osinfo", "\u0002OS:\u0002 $osbits bit $osversion");
            sysinfoTab.SysInfo.Add("/uptime", "\u0002UPTIME:\u0002 $updays days, $uphours hours, $upmins minutes");
            sysinfoTab.SysInfo.Add("/cpuinfo", "\u0002CPU:\u0002 $cpucount x $cpuname @ $cpumhz MHZ ( $+ $cpuident $+ ), $cpucache KB Cache");
            sysinfoTab.SysInfo.Add("/meminfo", "\u0002MEM:\u0002 $memtotal MB - $memfreep $+ % ( $+ $memfree MB) free");
            sysinfoTab.SysInfo.Add("/diskinfo", "\u0002DISKS:\u0002  $disk total $disktotal - $diskfree free");
            sysinfoTab.SysInfo.Add("/bw", "\u0002BW:\u0002 $bwname ( $+ $bwspeed Mbit) $bwdown ( $+ $bwdownb bytes) down, $bwup ( $+ $bwupb bytes) up");
            sysinfoTab.SysInfo.Add("/audioinfo", "\u0002AUDIO:\u0002 $audio");

            sysinfoTab.ComboTriggers.Items.Clear();
            foreach (string sysTrigger in sysinfoTab.SysInfo.Keys)
                sysinfoTab.ComboTriggers.Items.Add(sysTrigger);

            sysinfoTab.SysinfoIndex = -1;
            sysinfoTab.ComboTriggers.SelectedIndex = 0;
            sysinfoNetworkTab.Bw.SelectedIndex = 0;
        }
        #endregion

        #region LoadCurrent
        internal override void LoadCurrent()
        {
            foreach (string trigger in Options.Options.SysinfoTriggers.Keys)
            {
                if (sysinfoTab.SysInfo.ContainsKey(trigger))
                    sysinfoTab.SysInfo.Remove(trigger);
                sysinfoTab.SysInfo.Add(trigger, Options.Options.SysinfoTriggers[trigger]);
                if (!sysinfoTab.ComboTriggers.Items.Contains(trigger))
                    sysinfoTab.ComboTriggers.Items.Add(trigger);
            }

            if (sysinfoTab.SysinfoIndex > -1)
                sysinfoTab.SysOutput.Text = sysinfoTab.SysInfo[sysinfoTab.ComboTriggers.Items[sysinfoTab.ComboTriggers.SelectedIndex].ToString()];

            // Check to see if selected NIC exists.
            if (sysinfoNetworkTab.Bw.Items.Contains(Utils.Sysinfo.NetworkAdaptor))
                sysinfoNetworkTab.Bw.SelectedItem = Utils.Sysinfo.NetworkAdaptor;
            else
                sysinfoNetworkTab.Bw.SelectedIndex = 0;

        }
        #endregion

        #region Save() Code
        // Saves current configuration
        internal override string Save()
        {
            StringBuilder strSave = new StringBuilder();

            // Save current trigger first
            if (sysinfoTab.SysinfoIndex > -1 && sysinfoTab.SysInfo.ContainsKey(sysinfoTab.ComboTriggers.Items[sysinfoTab.SysinfoIndex].ToString()))
                sysinfoTab.SysInfo[sysinfoTab.ComboTriggers.Items[sysinfoTab.SysinfoIndex].ToString()] = sysinfoTab.SysOutput.Text;

            strSave.Append("[Sysinfo]");
            strSave.Append(Environment.NewLine);
            foreach (string trigger in sysinfoTab.SysInfo.Keys)
            {
                strSave.Append("Sysinfo=");
                strSave.Append(trigger);
                strSave.Append('¦');
                strSave.Append(sysinfoTab.SysInfo[trigger]);
                strSave.Append(Environment.NewLine);
            }
            strSave.Append("Bw=");
            strSave.Append(sysinfoNetworkTab.Bw.SelectedItem ?? "");
            strSave.Append(Environment.NewLine);
            strSave.Append(Environment.NewLine);

            return strSave.ToString();
        }
        #endregion

        #region Designer Generated Code
        // ReSharper disable InconsistentNaming

        //Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        //Required component container for designer.
        private IContainer components;

        //Required method for Designer.
        /// <summary>
        /// This method is required - Do not edit the containents
        /// of this method with the code editor.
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
            this.tabControl1.Size = new System.Drawing.Size(413, 209);
            this.tabControl1.TabIndex = 0;
            // 
            // Sysinfo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl1);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "Sysinfo";
            this.Size = new System.Drawing.Size(413, 209);
            this.ResumeLayout(false);

        }

        private ZensaLix.GUI.Controls.NewTabControl.NewTabControl tabControl1;
        #endregion

        // ReSharper restore InconsistentNaming
        #endregion
    }
}
