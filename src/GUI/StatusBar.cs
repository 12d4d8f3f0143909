/*
 * Builds a status bar settings panel with checkboxes, a refresh interval field and localized
 * captions. The constructor runs InitializeComponent, then sets captions and default values. The
 * public properties hand the controls themselves to outside code to read or set.
 */
using System.Windows.Forms;

namespace ZensaLix.GUI {
    public partial class StatusBar : UserControl {
        public StatusBar() {
            // This must run first, because it creates every control used below; setting Text
            // before it would hit a null field.
            InitializeComponent();
            groupBox32.Text = Language.Statusbar;
            confStatuslag.Text = Language.ShowLag;
            confStatusclick.Text = Language.EnableMouseclickTriggers;
            // Unit label for the interval field, which spans x 91 to 161; this label sits just to
            // its right at 163.
            label75.Text = "ms";
            label74.Text = Language.RefreshInterval + ":";
            confStatusbw.Text = Language.ShowBandwidthUsage;
            confStatuswinamp.Text = Language.ShowMediaPlayerSong;
            confStatusnick.Text = Language.ShowNick;
            confStatusinfo.Text = Language.ShowInfo;
            confStatusbar.Text = Language.EnableStatusbar;
            confHlsoundstatus.Text = Language.ShowHighlightSoundStatus;
            confStatusbar.Checked = true;
            confStatusinfo.Checked = true;
            confStatusnick.Checked = true;
            confStatuslag.Checked = false;
            confStatuswinamp.Checked = false;
            confStatusbw.Checked = false;
            // The designer range is 0 to 100000, so 1000 fits; a value outside that range makes
            // NumericUpDown throw.
            confStatusinterval.Value = 1000;
            confStatusclick.Checked = false;
            confHlsoundstatus.Checked = false;
        }

        /// <summary>
        /// Returns the live control, not a copy of its value. The setter only reassigns the field;
        /// the control already inside groupBox32 stays on screen, and the new one is not added.
        /// </summary>
        public NumericUpDown ConfStatusinterval {
            get { return confStatusinterval; }
            set { confStatusinterval = value; }
        }

        public CheckBox ConfStatusbar {
            get { return confStatusbar; }
            set { confStatusbar = value; }
        }

        public CheckBox ConfStatusinfo {
            get { return confStatusinfo; }
            set { confStatusinfo = value; }
        }

        public CheckBox ConfStatusnick {
            get { return confStatusnick; }
            set { confStatusnick = value; }
        }

        public CheckBox ConfStatuswinamp {
            get { return confStatuswinamp; }
            set { confStatuswinamp = value; }
        }

        public CheckBox ConfStatusbw {
            get { return confStatusbw; }
            set { confStatusbw = value; }
        }

        public CheckBox ConfStatusclick {
            get { return confStatusclick; }
            set { confStatusclick = value; }
        }

        public CheckBox ConfStatuslag {
            get { return confStatuslag; }
            set { confStatuslag = value; }
        }

        public CheckBox ConfHlsoundstatus {
            get { return confHlsoundstatus; }
            set { confHlsoundstatus = value; }
        }
    }
}
