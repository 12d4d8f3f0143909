/*
 * A settings tab for sending, which puts localized text on its controls and exposes each control
 * through a property so callers can load and save values. The external-address combo is filled
 * with the names of the machine's network interfaces. The buffer combo is filled with sizes
 * doubling from 512 to 65536 bytes. Ticking the auto-IP box enables the address combo.
 */
namespace ZensaLix.GUI.OptionPanels.DccTabs
{
    using System;
    using System.Linq;
    using Controls;
    using Properties;
    using Utils;

    internal partial class DccSend : Controls.NewTabControl.Tab
    {
        internal DccSend()
        {
             AutoScroll = true;
            this.InitializeComponent();

            this.autoGetIp.Text = Language.BindtoAdapterorIPaddress;
            this.label79.Text = string.Format("{0}:", Language.PortrangeStart);
            this.label80.Text = string.Format("{0}:", Language.PortrangeEnd);
            this.dccIpv6.Text = Language.PrioritizeIPv6;
            this.useFastSend.Text = Language.UseFastSend;
            this.label6.Text = string.Format("{0}:", Language.Buffer);
            this.dccPassive.Text = Language.UsePassiveSend;

            // No starting enabled state is set for the combo, so it stays enabled until the
            // checkbox first changes.
            this.autoGetIp.CheckedChanged += this.AutoGetIpCheckedChanged;

            this.dccExIp.Items.Clear();
            var items = Utils.Sysinfo.GetNetworkInterfaces().Select(i => i.Name).ToArray();
            foreach (var item in items)
            {
                this.dccExIp.Items.Add(item);
            }

            // Doubling from 512 gives eight entries, "512 bytes" up to "65536 bytes". The next
            // value, 131072, ends the loop.
            for (var i = 512; i < 65537; i *= 2)
            {
                this.sendBuffer.Items.Add(i + " bytes");
            }
        }

        internal CustomComboBox SendBuffer
        { get { return this.sendBuffer; } }

        internal CustomCheckBox UseFastSend
        { get { return this.useFastSend; } }

        internal CustomCheckBox DccPassive
        { get { return this.dccPassive; } }

        internal CustomCheckBox AutoGetIp
        { get { return this.autoGetIp; } }

        internal CustomCheckBox DccIpv6
        { get { return this.dccIpv6; } }

        internal CustomComboBox DccExIp
        { get { return this.dccExIp; } }

        internal CustomNumeric DccPortStart
        { get { return this.dccPortStart; } }

        internal CustomNumeric DccPortEnd
        { get { return this.dccPortEnd; } }

        private void AutoGetIpCheckedChanged(object sender, EventArgs e)
        {
            this.dccExIp.Enabled = this.autoGetIp.Checked;
        }
    }
}
