/*
 * Lets the user edit the output templates of the system-info commands and choose a network adapter
 * for bandwidth output. Each trigger such as "/osinfo" maps to a template with $ placeholders; the
 * combo box lists the triggers and the text box edits the template of the selected one. On a
 * change of selection the edited text is first written back under the previous trigger, then the
 * new template is loaded. A background thread lists network adapters via WMI into confBw after the
 * Disable entry and then selects the saved Bandwidth value if it is listed.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Management;
using System.Collections.Generic;

namespace ZensaLix.GUI
{
    public class Sysinfo : UserControl
    {
        /// <summary>
        /// Name of the chosen adapter; Language.Disable, the first confBw entry, is the default.
        /// </summary>
        private string bandwidth = Language.Disable;
        private readonly Dictionary<string, string> sysInfo = new Dictionary<string, string>();
        /// <summary>
        /// Index of the trigger whose template is in sysOutput, or -1 before the first selection;
        /// used to write edits back on the next switch.
        /// </summary>
        private int sysinfoIndex = -1;

        public Sysinfo()
        {
            InitializeComponent();
            groupBox31.Text = Language.Sysinfo;
            label71.Text = Language.Output + ":";
            linkLabel6.Text = Language.ShowSystemVariables;
            label73.Text = Language.ChooseNetworkAdaptor + ":";
            label68.Text = Language.ChangeSettingsFor + ":";

            comboTriggers.SelectedIndexChanged += ComboTriggersSelectedIndexChanged;
            confBw.Items.Clear();
            confBw.Items.Add(Language.Disable);
            // The text box stays disabled until a trigger is chosen, so edits cannot be lost with
            // no trigger to store them under.
            sysOutput.Enabled = false;
            sysInfo.Clear();
            // Each value is a template whose $ words are placeholders; keys double as the trigger
            // names shown in the combo box.
            sysInfo.Add("/sysinfo", "\x02OS:\x02 $osversion, \x02CPU:\x02 $cpucount x $cpuname @ $cpumhz MHz $cpucache kb Cache, \x02MEM:\x02 $memtotalMB, $memfreep% free, \x02DISKS:\x02 total $disktotal, $diskfree free, \x02GFX:\x02 $gfx $gfxram MB, \x02SCREEN:\x02 $screen, $screenw x $screenh @ $screenb bit, \x02AUDIO:\x02 $audio, \x02UPTIME:\x02 $updays d, $uphours h, $upmins m");
            sysInfo.Add("/gfxinfo", "\x02GFX:\x02 $gfx, \x02SCREEN:\x02 $screen, $screenw x $screenh @ $screenb bit");
            sysInfo.Add("/osinfo", "\x02OS:\x02 $osversion");
            sysInfo.Add("/uptime", "\x02UPTIME:\x02 $updays days, $uphours hours, $upmins minutes");
            sysInfo.Add("/cpuinfo", "\x02CPU:\x02 $cpucount x $cpuname @ $cpumhz MHZ ($cpuident), $cpucache kb Cache");
            sysInfo.Add("/meminfo", "\x02MEM:\x02 $memtotalMB - $memfreep% ($memfreeMb) free");
            sysInfo.Add("/diskinfo", "\x02DISKS:\x02  $disk total $disktotal - $diskfree free");
            sysInfo.Add("/bw", "\x02BW:\x02 $bwname ($bwspeed Mbit) $bwdown ($bwdownb bytes) down, $bwup ($bwupb bytes) up");
            sysInfo.Add("/audioinfo", "\x02AUDIO:\x02 $audio");

            // The combo box is filled from the dictionary keys, so every selectable item has a
            // template.
            comboTriggers.Items.Clear();
            foreach (string s in sysInfo.Keys)
            {
                comboTriggers.Items.Add(s);
            }

            // Querying WMI can take a while, so adapters are listed on a background thread that
            // does not keep the process alive at exit. The handle is created first on this thread
            // so the worker can marshal its changes to it.
            IntPtr handle = Handle;
            new Thread(() =>
            {
                try
                {
                    // Each instance of this WMI performance class is read only for its Name.
                    ManagementClass adapterClass = new ManagementClass("Win32_PerfRawData_Tcpip_NetworkInterface");
                    ManagementObjectCollection moC = adapterClass.GetInstances();
                    foreach (ManagementObject mo in moC)
                    {
                        string name = mo.Properties["Name"].Value.ToString();
                        if (InvokeRequired)
                        {
                            // name is declared inside the loop, so each queued add keeps its own
                            // adapter name.
                            BeginInvoke((MethodInvoker)(() => confBw.Items.Add(name)));
                        }
                        else
                        {
                            confBw.Items.Add(name);
                        }
                    }
                    // Contains is queued after the adds, so a saved adapter is already listed.
                    if (InvokeRequired)
                    {
                        BeginInvoke((MethodInvoker)(() =>
                        {
                            if (confBw.Items.Contains(bandwidth)) confBw.SelectedItem = bandwidth;
                        }));
                    }
                    else if (confBw.Items.Contains(bandwidth))
                    {
                        confBw.SelectedItem = bandwidth;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is only passed to Tools.SDebug; confBw then keeps just the
                    // entries added before it.
                    Tools.SDebug("Win32_PerfRawData_Tcpip_NetworkInterface:" + ex.Message);
                }
            })
            {
                IsBackground = true,
                Name = "GetNetwork"
            }.Start();
        }

        public LinkLabel LinkLabel6
        {
            get
            {
                return linkLabel6;
            }
            set
            {
                linkLabel6 = value;
            }
        }

        public ListBox ConfBw
        {
            get
            {
                return confBw;
            }
            set
            {
                confBw = value;
            }
        }

        public ComboBox ComboTriggers
        {
            get
            {
                return comboTriggers;
            }
            set
            {
                comboTriggers = value;
            }
        }

        public TextBox SysOutput
        {
            get
            {
                return sysOutput;
            }
            set
            {
                sysOutput = value;
            }
        }

        /// <summary>
        /// Returns the live dictionary, including edits already written back by the selection
        /// handler.
        /// </summary>
        public Dictionary<string, string> SysInfo
        {
            get
            {
                return sysInfo;
            }
        }

        public string Bandwidth
        {
            get
            {
                return bandwidth;
            }
            set
            {
                bandwidth = value;
            }
        }

        public int SysinfoIndex
        {
            get
            {
                return sysinfoIndex;
            }
        }

        /// <summary>
        /// Commits the outgoing template before loading the new one, e.g. text edited under
        /// "/osinfo" is stored there before "/uptime" is shown.
        /// </summary>
        private void ComboTriggersSelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and the handler then does nothing.
            if (comboTriggers.SelectedIndex <= -1) return;
            sysOutput.Enabled = true;
            // store string before switching
            if (sysinfoIndex > -1 && SysInfo.ContainsKey(comboTriggers.Items[sysinfoIndex].ToString()))
            {
                SysInfo[comboTriggers.Items[sysinfoIndex].ToString()] = sysOutput.Text;
            }
            sysinfoIndex = comboTriggers.SelectedIndex;
            // The lookup cannot miss, since every combo item came from the dictionary's keys.
            sysOutput.Text = SysInfo[comboTriggers.Items[comboTriggers.SelectedIndex].ToString()];
        }

        #region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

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

        #region Windows Form Designer generated code
        private System.Windows.Forms.GroupBox groupBox31;
        private System.Windows.Forms.TextBox sysOutput;
        private System.Windows.Forms.Label label71;
        private System.Windows.Forms.ComboBox comboTriggers;
        private System.Windows.Forms.LinkLabel linkLabel6;
        private System.Windows.Forms.ListBox confBw;
        private System.Windows.Forms.Label label73;
        private System.Windows.Forms.Label label68;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox31 = new System.Windows.Forms.GroupBox();
            this.sysOutput = new System.Windows.Forms.TextBox();
            this.label71 = new System.Windows.Forms.Label();
            this.comboTriggers = new System.Windows.Forms.ComboBox();
            this.linkLabel6 = new System.Windows.Forms.LinkLabel();
            this.confBw = new System.Windows.Forms.ListBox();
            this.label73 = new System.Windows.Forms.Label();
            this.label68 = new System.Windows.Forms.Label();
            this.groupBox31.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox31
            // 
            this.groupBox31.Controls.Add(this.sysOutput);
            this.groupBox31.Controls.Add(this.label71);
            this.groupBox31.Controls.Add(this.comboTriggers);
            this.groupBox31.Controls.Add(this.linkLabel6);
            this.groupBox31.Controls.Add(this.confBw);
            this.groupBox31.Controls.Add(this.label73);
            this.groupBox31.Controls.Add(this.label68);
            this.groupBox31.Location = new System.Drawing.Point(3, 3);
            this.groupBox31.Name = "groupBox31";
            this.groupBox31.Size = new System.Drawing.Size(410, 286);
            this.groupBox31.TabIndex = 1;
            this.groupBox31.TabStop = false;
            // 
            // sysOutput
            // 
            this.sysOutput.Location = new System.Drawing.Point(6, 59);
            this.sysOutput.Multiline = true;
            this.sysOutput.Name = "sysOutput";
            this.sysOutput.Size = new System.Drawing.Size(389, 93);
            this.sysOutput.TabIndex = 25;
            // 
            // label71
            // 
            this.label71.AutoSize = true;
            this.label71.Location = new System.Drawing.Point(5, 40);
            this.label71.Name = "label71";
            this.label71.Size = new System.Drawing.Size(0, 13);
            this.label71.TabIndex = 24;
            // 
            // comboTriggers
            // 
            this.comboTriggers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboTriggers.FormattingEnabled = true;
            this.comboTriggers.Location = new System.Drawing.Point(108, 16);
            this.comboTriggers.Name = "comboTriggers";
            this.comboTriggers.Size = new System.Drawing.Size(121, 21);
            this.comboTriggers.TabIndex = 21;
            // 
            // linkLabel6
            // 
            this.linkLabel6.AutoSize = true;
            this.linkLabel6.Location = new System.Drawing.Point(281, 161);
            this.linkLabel6.Name = "linkLabel6";
            this.linkLabel6.Size = new System.Drawing.Size(0, 13);
            this.linkLabel6.TabIndex = 20;
            // 
            // confBw
            // 
            this.confBw.FormattingEnabled = true;
            this.confBw.Location = new System.Drawing.Point(6, 182);
            this.confBw.Name = "confBw";
            this.confBw.Size = new System.Drawing.Size(389, 95);
            this.confBw.TabIndex = 9;
            // 
            // label73
            // 
            this.label73.AutoSize = true;
            this.label73.Location = new System.Drawing.Point(6, 162);
            this.label73.Name = "label73";
            this.label73.Size = new System.Drawing.Size(0, 13);
            this.label73.TabIndex = 8;
            // 
            // label68
            // 
            this.label68.AutoSize = true;
            this.label68.Location = new System.Drawing.Point(4, 18);
            this.label68.Name = "label68";
            this.label68.Size = new System.Drawing.Size(0, 13);
            this.label68.TabIndex = 0;
            // 
            // Sysinfo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox31);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "Sysinfo";
            this.Size = new System.Drawing.Size(413, 508);
            this.groupBox31.ResumeLayout(false);
            this.groupBox31.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        #endregion
    }
}
