/*
 * Sets up the general settings panel. After the designer builds the controls, the constructor
 * fills every caption from Language and wires the tray checkbox and the browse button. It then
 * lists a language entry for each run-directory subfolder named after a culture, and finally sets
 * the starting checkbox and text values.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Globalization;

namespace ZensaLix.GUI
{
    public partial class General : UserControl
    {
        public General()
        {
            // Every control field stays null until this creates it, so it must run before any
            // caption or handler line below.
            InitializeComponent();

            groupBox16.Text = Language.General;
            label151.Text = Language.GlobalShortcutToHideShowMainWindow + ":";
            confRegircurl.Text = Language.AssociateAdiIRCWithIrcLinks;
            label142.Text = Language.TabcompleteSuffix + ":";
            confConfirmclosemdi.Text = Language.ConfirmClosingServerAndChannelWindows;
            confBrowseButton.Text = Language.Browse;
            confConfirmdisconnect.Text = Language.ConfirmDisconnectingWhenClickingConnectIcon;
            confRejoinkick.Text = Language.RejoinChannelsOnKick;
            confConfirmclose.Text = Language.ConfirmClosingWhileConnectedToServer;
            label43.Text = Language.Browser + ":";
            confAlwaysontop.Text = Language.AdiIRCIsAlwaysOnTopOfOtherWindows;
            confKeepopen.Text = Language.KeepChannelsOpenOnKick;
            confLinkscustom.Text = Language.Custom;
            confAutoinvite.Text = Language.JoinChannelsWhenInvited;
            confLinksdefault.Text = Language.DefaultBrowser;
            confBetaupdate.Text = Language.NewBetaVersions;
            label42.Text = Language.OpenLinksIn + ":";
            label136.Text = Language.PeriodicallyCheckFor + ":";
            confAutoupdate.Text = Language.NewVersions;
            confHidetaskbar.Text = Language.HideWindowInTaskbar;
            confTrayclose.Text = Language.SendToTrayWhenPressingXCloseButton;
            confMinimizetray.Text = Language.SendToTrayOnMinimize;
            confUsetray.Text = Language.AlwaysShowInTray;
            label19.Text = Language.ChooseLanguage + ":";
            confCtcpdisable.Text = Language.DisableCTCPReply;
            label9.Text = Language.FirstWordSuffix;
            confOnlyonecopy.Text = Language.AllowOnlyOneCopy;

            confUsetray.CheckedChanged += new EventHandler(ConfUsetrayCheckedChanged);
            // The designer put confLinksbrowser in this button's Tag and an exe filter in that
            // text box's Tag, so the shared handler can reach both through sender.
            confBrowseButton.Click += new EventHandler(Tools.ChooseFile);

            string[] dirList = Directory.GetDirectories(ZensaLix.MainForm.RunDir);
            for (int dirNum = 0; dirNum < dirList.Length; dirNum++)
            {
                // Only a backslash counts as a separator; a result of -1 or 0 skips the folder.
                int lastSlash = dirList[dirNum].LastIndexOf("\\");
                if (lastSlash >= 1)
                {
                    try
                    {
                        // Takes the text after the last backslash, e.g. "C:\app\fr-FR" has
                        // lastSlash 6 and length 12, giving Substring(7, 5) = "fr-FR".
                        string dirName = dirList[dirNum].Substring(lastSlash + 1, dirList[dirNum].Length - lastSlash - 1);
                        if (dirName.IndexOf("-") > -1)
                        {
                            // A hyphenated name that is not a known culture makes this throw, and
                            // the catch logs it and skips that folder.
                            CultureInfo ci = CultureInfo.GetCultureInfo(dirName);
                            this.confLang.Items.Add(ci.Name);
                        }
                    }
                    catch (Exception e)
                    {
                        Tools.SDebug("Lang: " + e.Message);
                    }
                }
            }
            // Added after the scan so it is always listed; index 0 then selects the first folder
            // found, or en-US when none match.
            confLang.Items.Add("en-US");
            confLang.SelectedIndex = 0;

            confConfirmclose.Checked = true;
            confConfirmdisconnect.Checked = true;
            confConfirmclosemdi.Checked = false;
            confTrayclose.Checked = false;
            confGlobshortkey.Text = String.Empty;
            confCtcpdisable.Checked = false;
            confOnlyonecopy.Checked = false;
            confUsetray.Checked = false;
            confMinimizetray.Checked = false;
            confHidetaskbar.Checked = false;
            confAutoupdate.Checked = true;
            confBetaupdate.Checked = false;
            confAutoinvite.Checked = false;
            confAlwaysontop.Checked = false;
            confKeepopen.Checked = false;
            confRejoinkick.Checked = false;
            // Both radio buttons share groupBox16, so checking the default one leaves the custom
            // one unchecked.
            confLinksdefault.Checked = true;
            confLinkscustom.Checked = false;
            confLinksbrowser.Text = String.Empty;
        }

        public void ConfUsetrayCheckedChanged(object sender, EventArgs e)
        {
            // Unchecking the tray option only disables the taskbar box; its Checked value is kept.
            confHidetaskbar.Enabled = confUsetray.Checked;
        }
    }
}
