/*
 * Lets the user pick a trigger from a drop-down list and edit its output text in one shared
 * multiline box, with each trigger's text kept in the sysInfo dictionary that the owner fills. On
 * every selection change, the box text is first written back under the trigger it was showing,
 * found through SysinfoIndex, and then the picked trigger's text is loaded. Edits to the trigger
 * still shown live only in the box until the next change, so code reading SysInfo has to copy
 * SysOutput.Text back for that trigger itself.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using System.Collections.Generic;

namespace ZensaLix.GUI.OptionPanels.SysinfoTabs
{
    /// <summary>
    /// Page of the sysinfo triggers: pick a trigger and edit the text it outputs.
    /// </summary>
    internal class SysinfoTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomComboBox comboTriggers;
        private Label comboTriggersLabel;
        private TextBoxFix sysOutput;
        private Label sysOutputLabel;
        private readonly Dictionary<string, string> sysInfo = new Dictionary<string, string>();

        internal SysinfoTab()
        {
            AutoScroll = true;
            InitializeComponent();

            comboTriggersLabel.Text = string.Format("{0}:", Language.ChangeSettingsFor);
            sysOutputLabel.Text = string.Format("{0}:", Language.ShowSystemVariables);

            comboTriggers.SelectedIndexChanged += ComboTriggersOnSelectedIndexChanged;
        }

        internal CustomComboBox ComboTriggers => comboTriggers;
        internal TextBoxFix SysOutput => sysOutput;

        /// <summary>
        /// Output text of every trigger, keyed by the trigger.
        /// </summary>
        internal Dictionary<string, string> SysInfo => sysInfo;

        /// <summary>
        /// Index of the trigger whose text the box shows, or -1 when it shows none.
        /// </summary>
        internal int SysinfoIndex { get; set; } = -1;

        /// <summary>
        /// Keeps the text of the trigger shown so far, then shows the text of the picked one.
        /// </summary>
        private void ComboTriggersOnSelectedIndexChanged(object sender, EventArgs e)
        {
            // Writes back only when the old index still points into Items and its trigger already
            // has a key. A trigger missing from the dictionary never gains one, so edits made
            // while it was shown are lost on switching.
            if (SysinfoIndex > -1 && SysinfoIndex < comboTriggers.Items.Count && sysInfo.ContainsKey(comboTriggers.Items[SysinfoIndex].ToString()))
            {
                sysInfo[comboTriggers.Items[SysinfoIndex].ToString()] = sysOutput.Text;
            }
            SysinfoIndex = comboTriggers.SelectedIndex;
            // With nothing selected the index is -1, so the key becomes empty and the box is
            // cleared, as for any trigger without an entry.
            string trigger = SysinfoIndex > -1 ? comboTriggers.Items[SysinfoIndex].ToString() : string.Empty;
            sysOutput.Text = sysInfo.ContainsKey(trigger) ? sysInfo[trigger] : string.Empty;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            comboTriggers = new CustomComboBox();
            comboTriggersLabel = new Label();
            sysOutput = new TextBoxFix();
            sysOutputLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(comboTriggersLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(comboTriggers, 1, 0);
            tableLayoutPanel1.Controls.Add(sysOutputLabel, 0, 1);
            tableLayoutPanel1.SetColumnSpan(sysOutputLabel, 2);
            tableLayoutPanel1.Controls.Add(sysOutput, 0, 2);
            tableLayoutPanel1.SetColumnSpan(sysOutput, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.TabIndex = 0;

            comboTriggersLabel.Anchor = AnchorStyles.Left;
            comboTriggersLabel.AutoSize = true;
            comboTriggersLabel.Name = "comboTriggersLabel";
            comboTriggersLabel.TabIndex = 0;

            comboTriggers.DropDownStyle = ComboBoxStyle.DropDownList;
            comboTriggers.FormattingEnabled = true;
            comboTriggers.Size = new Size(220, 21);
            comboTriggers.Name = "comboTriggers";
            comboTriggers.TabIndex = 1;

            sysOutputLabel.Anchor = AnchorStyles.Left;
            sysOutputLabel.AutoSize = true;
            sysOutputLabel.Name = "sysOutputLabel";
            sysOutputLabel.TabIndex = 2;

            sysOutput.Multiline = true;
            sysOutput.ScrollBars = ScrollBars.Both;
            sysOutput.WordWrap = false;
            sysOutput.Size = new Size(360, 80);
            sysOutput.Name = "sysOutput";
            sysOutput.TabIndex = 3;

            Controls.Add(tableLayoutPanel1);
            Name = "SysinfoTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
