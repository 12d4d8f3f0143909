/*
 * Options page for the switchbar, hosting a single SwitchbarTab inside a tab control. Reset puts
 * defaults into the tab and into two fields that have no control on the page. LoadCurrent copies
 * the live static settings of GUI.Controls.Switchbar into the same places. Save turns the controls
 * and the two fields into key=value lines under a [Switchbar] header. The constructor calls Reset,
 * so a new page shows defaults until LoadCurrent runs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.OptionPanels.SwitchbarTabs;

namespace ZensaLix.GUI.OptionPanels
{
    /// <summary>
    /// Options page for the switchbar buttons. Save writes the [Switchbar] section.
    /// </summary>
    internal sealed class Switchbar : OptionsControl
    {
        private IContainer components;
        private Controls.NewTabControl.NewTabControl tabControl1;
        /// <summary>
        /// Created with the field, before the constructor body runs, so it already exists when the
        /// constructor adds it to the tab control.
        /// </summary>
        private readonly SwitchbarTab switchbarTab = new SwitchbarTab();
        /// <summary>
        /// Mouse scrolling and the server buttons have no control on this page. They travel from
        /// LoadCurrent to Save, so saving the section keeps them.
        /// </summary>
        private bool useMouseScroll;
        /// <summary>
        /// Starts true, the same default that Reset gives it.
        /// </summary>
        private bool showServers = true;

        internal Switchbar()
        {
            Dock = DockStyle.Fill;
            InitializeComponent();
            switchbarTab.Text = Language.Switchbar;
            tabControl1.Tabs.Add(switchbarTab);
            // This overrides the "Switchbar" name that InitializeComponent set, because it runs
            // later.
            Name = "panel27";
            Reset();
        }

        internal override string Url
        {
            get { return "Switchbar_Options"; }
        }

        internal override void Reset()
        {
            useMouseScroll = false;
            showServers = true;
            // Defaults are a width of 125, a minimum width of 0 and 0 lines, with nick off and
            // network, icons and tooltips on.
            switchbarTab.SwitchbarSize.Value = 125;
            switchbarTab.SwitchbarMinSize.Value = 0;
            switchbarTab.Lines.Value = 0;
            switchbarTab.ShowNick.Checked = false;
            switchbarTab.ShowNetwork.Checked = true;
            switchbarTab.ShowIcons.Checked = true;
            switchbarTab.ShowTooltips.Checked = true;
        }

        internal override void LoadCurrent()
        {
            // The full name GUI.Controls.Switchbar is needed because a plain Switchbar here means
            // this options page class.
            useMouseScroll = GUI.Controls.Switchbar.UseMouseScroll;
            showServers = GUI.Controls.Switchbar.ShowServers;
            switchbarTab.SwitchbarSize.Value = GUI.Controls.Switchbar.SwitchbarSize;
            switchbarTab.SwitchbarMinSize.Value = GUI.Controls.Switchbar.SwitchbarMinSize;
            switchbarTab.Lines.Value = GUI.Controls.Switchbar.Lines;
            switchbarTab.ShowNick.Checked = GUI.Controls.Switchbar.Nick;
            switchbarTab.ShowNetwork.Checked = GUI.Controls.Switchbar.Network;
            switchbarTab.ShowIcons.Checked = GUI.Controls.Switchbar.SwitchbarShowIcons;
            switchbarTab.ShowTooltips.Checked = GUI.Controls.Switchbar.SwitchbarShowTooltips;
        }

        internal override string Save()
        {
            // Output looks like "[Switchbar]", then "SwitchbarWidth=125" and so on, one key per
            // line. Booleans come out as "True" or "False". Some key names differ from the
            // controls they come from: SwitchbarWidth from SwitchbarSize and SwitchbarImage from
            // ShowIcons.
            var sb = new StringBuilder();
            sb.Append("[Switchbar]");
            sb.Append(Environment.NewLine);
            sb.Append("SwitchbarWidth=");
            sb.Append(switchbarTab.SwitchbarSize.Value);
            sb.Append(Environment.NewLine);
            sb.Append("SwitchbarMinWidth=");
            sb.Append(switchbarTab.SwitchbarMinSize.Value);
            sb.Append(Environment.NewLine);
            sb.Append("SwitchbarLines=");
            sb.Append(switchbarTab.Lines.Value);
            sb.Append(Environment.NewLine);
            sb.Append("SwitchbarNick=");
            sb.Append(switchbarTab.ShowNick.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("SwitchbarNetwork=");
            sb.Append(switchbarTab.ShowNetwork.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("SwitchbarImage=");
            sb.Append(switchbarTab.ShowIcons.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("SwitchbarShowTooltips=");
            sb.Append(switchbarTab.ShowTooltips.Checked);
            sb.Append(Environment.NewLine);
            // These two values are written from the fields, not from controls, so whatever
            // LoadCurrent or Reset put there is kept.
            sb.Append("SwitchbarMouseScroll=");
            sb.Append(useMouseScroll);
            sb.Append(Environment.NewLine);
            sb.Append("SwitchbarShowServers=");
            sb.Append(showServers);
            sb.Append(Environment.NewLine);
            // The extra line break ends the section with an empty line, so text appended after it
            // starts on a fresh line after a blank one.
            sb.Append(Environment.NewLine);
            return sb.ToString();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The tab control fills the page; its size only applies until docking resizes it.
        /// </summary>
        private void InitializeComponent()
        {
            tabControl1 = new Controls.NewTabControl.NewTabControl();
            SuspendLayout();

            tabControl1.Dock = DockStyle.Fill;
            tabControl1.Location = new Point(0, 0);
            tabControl1.Name = "tabControl1";
            tabControl1.Size = new Size(413, 206);
            tabControl1.TabIndex = 0;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tabControl1);
            Margin = new Padding(0);
            Name = "Switchbar";
            Size = new Size(413, 206);
            ResumeLayout(false);
        }
    }
}
