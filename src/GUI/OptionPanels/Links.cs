/*
 * Builds an options panel for link handling from one tab, with Reset writing defaults, LoadCurrent
 * reading from Options.Links and Save writing a [Links] section. The constructor calls Reset, so
 * the controls hold defaults before any LoadCurrent. The CaptureLinks setting has no control on
 * the tab; it is held in a field so that whatever value is loaded is written back by Save.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Controls.NewTabControl;
using ZensaLix.GUI.OptionPanels.LinksTabs;
using ZensaLix.Utils;

namespace ZensaLix.GUI.OptionPanels
{
    internal sealed class Links : OptionsControl
    {
        private IContainer components;
        private NewTabControl tabControl1;
        private readonly LinksTab linksTab = new LinksTab();
        /// <summary>
        /// Has no control of its own: Reset sets it to true, LoadCurrent copies
        /// Options.Links.CaptureLinks into it and Save writes it out unchanged.
        /// </summary>
        private bool captureLinks = true;

        internal Links()
        {
            Dock = DockStyle.Fill;
            InitializeComponent();
            linksTab.Text = Language.Links;
            tabControl1.Tabs.Add(linksTab);
            Name = "panel26";
            // Gives every control a defined value right away, before any LoadCurrent call.
            Reset();
        }

        internal override string Url
        {
            get { return "Links_Options"; }
        }

        internal override void Reset()
        {
            linksTab.ConfStyleLinks.Checked = true;
            linksTab.ColorLinks.Checked = true;
            linksTab.ColorChannelLinks.Checked = false;
            linksTab.StyleChannelLinks.Checked = false;
            linksTab.ConfLinksbrowser.Text = String.Empty;
            linksTab.CommandLine.Text = String.Empty;
            linksTab.ConfSingleClick.Checked = false;
            linksTab.ConfLinkWarning.Checked = true;
            // Index 0 stands for OpenLinksDefault being true and index 1 for false, matching the
            // mapping in LoadCurrent and Save.
            linksTab.ConfLinksdefault.SelectedIndex = 0;
            captureLinks = true;
        }

        internal override void LoadCurrent()
        {
            linksTab.ConfStyleLinks.Checked = Options.Links.UseLinksFont;
            linksTab.ColorLinks.Checked = Options.Links.UseLinksColor;
            linksTab.StyleChannelLinks.Checked = Options.Links.UseChannelLinksFont;
            linksTab.ColorChannelLinks.Checked = Options.Links.UseChannelLinksColor;
            linksTab.ConfLinksbrowser.Text = Options.Links.LinksBrowser;
            linksTab.CommandLine.Text = Options.Links.CommandLine;
            linksTab.ConfSingleClick.Checked = Options.Links.SingleClickLinks;
            linksTab.ConfLinkWarning.Checked = Options.Links.LinkWarning;
            captureLinks = Options.Links.CaptureLinks;
            // Maps the boolean to the combo box: true selects 0 and false selects 1.
            if (Options.Links.OpenLinksDefault) linksTab.ConfLinksdefault.SelectedIndex = 0;
            else linksTab.ConfLinksdefault.SelectedIndex = 1;
        }

        internal override string Save()
        {
            var str = new System.Text.StringBuilder();
            str.Append("[Links]");
            str.Append(Environment.NewLine);

            str.Append("LinksDefault=");
            // Turns the combo box back into a boolean: index 0 writes True and any other index
            // writes False.
            str.Append(linksTab.ConfLinksdefault.SelectedIndex == 0);
            str.Append(Environment.NewLine);

            str.Append("LinksBrowser=");
            // The browser path goes through Files.ReplacePath, while the command line below is
            // written exactly as typed.
            str.Append(Files.ReplacePath(linksTab.ConfLinksbrowser.Text));
            str.Append(Environment.NewLine);

            str.Append("LinksCommandLine=");
            str.Append(linksTab.CommandLine.Text);
            str.Append(Environment.NewLine);

            str.Append("UseLinksFont=");
            str.Append(linksTab.ConfStyleLinks.Checked);
            str.Append(Environment.NewLine);

            str.Append("UseLinksColor=");
            str.Append(linksTab.ColorLinks.Checked);
            str.Append(Environment.NewLine);

            str.Append("UseChannelLinksFont=");
            str.Append(linksTab.StyleChannelLinks.Checked);
            str.Append(Environment.NewLine);

            str.Append("UseChannelLinksColor=");
            str.Append(linksTab.ColorChannelLinks.Checked);
            str.Append(Environment.NewLine);
            
            str.Append("SingleClick=");
            str.Append(linksTab.ConfSingleClick.Checked);
            str.Append(Environment.NewLine);

            str.Append("LinkWarning=");
            str.Append(linksTab.ConfLinkWarning.Checked);
            str.Append(Environment.NewLine);

            str.Append("CaptureLinks=");
            str.Append(captureLinks);
            str.Append(Environment.NewLine);

            str.Append(Environment.NewLine);
            return str.ToString();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            tabControl1 = new NewTabControl();
            SuspendLayout();

            tabControl1.Dock = DockStyle.Fill;
            tabControl1.Location = new Point(0, 0);
            tabControl1.Name = "tabControl1";
            tabControl1.Size = new Size(326, 192);
            tabControl1.TabIndex = 0;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tabControl1);
            Margin = new Padding(0);
            Name = "Links";
            Size = new Size(326, 192);
            ResumeLayout(false);
        }
    }
}
