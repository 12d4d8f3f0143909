/*
 * A settings panel for highlight alerts. The constructor puts localized captions from Language on
 * every control, wires the three sound checkboxes and confUsehighlight to ToggleHighlight,
 * attaches the shared Tools handlers to the add, remove and browse buttons, and then loads default
 * values. The properties expose each input control so other code can read or swap them.
 * ToggleHighlight enables or disables every input to match confUsehighlight. It enables the sound
 * file box and its browse button only while at least one sound checkbox is ticked.
 */
using System;
using System.Windows.Forms;

namespace ZensaLix.GUI
{
	public partial class Highlights : UserControl
	{
		#region Constructor

		/// <summary>
		/// The order matters: captions come first, then event wiring, then defaults, so the
		/// defaults pass through the handlers.
		/// </summary>
		public Highlights()
		{
			InitializeComponent();
            groupBox1.Text = Language.Highlights + ":";
		    label87.Text = Language.Characters;
		    confOpenhighwin.Text = Language.OpenHighlightWindowAtStartup;
		    label86.Text = Language.WrapTextTo + ":";
		    button26.Text = Language.Remove;
		    label85.Text = Language.Display + ":";
		    button25.Text = Language.Add;
		    confHighballoon.Text = Language.ShowBalloonTipInSystray;
		    label137.Text = Language.IgnoreHighlightsFromChannelsUsers + ":";
		    label135.Text = Language.PlaySoundOn + ":";
		    button38.Text = Language.Remove;
		    button37.Text = Language.Add;
		    confHlsound3.Text = Language.PrivateMessage;
		    confHlsound2.Text = Language.ChannelActivity;
		    confFlash3.Text = Language.ChannelActivity;
		    // A chained assignment gives one lowercased localized word to three checkboxes, one in
		    // each of the whois, sound and flash rows.
		    confHighwhois.Text =confHlsound1.Text= confFlash1.Text = Language.Highlights.ToLower();
		    label134.Text = Language.FlashWindowOn + ":";
		    confPrivwhois.Text = Language.PrivateMessage;
		    label130.Text = Language.WhoisOn + ":";
		    confUsehighlight.Text = Language.UseHighlight;
		    confFlashwhole.Text = Language.HighlightEntireLine;
		    confAnimateicon.Text = Language.AnimateTrayicon;
		    confHighnotice.Text = Language.EnableNoticeAlert;
		    button24.Text = Language.Browse;
		    label129.Text = Language.SoundFile + ":";
		    label45.Text = Language.Times0UntilActivated;
		    label44.Text = Language.Flash + ":";
            label11.Text = Language.HighlightThis + ":";
            
            // These are attached before the defaults below. A CheckBox starts unchecked, so
            // setting confUsehighlight.Checked to true raises CheckedChanged and runs
            // ToggleHighlight once to set the initial enabled states.
            confHlsound3.CheckedChanged += ConfHlsoundCheckedChanged;
            confHlsound2.CheckedChanged += ConfHlsoundCheckedChanged;
            confUsehighlight.CheckedChanged += ConfHlsoundCheckedChanged;
            confHlsound1.CheckedChanged += ConfHlsoundCheckedChanged;

            // Each button's Tag holds the list it belongs to: confHighlight for button37 and
            // button38, and confIgnorehl for button25 and button26.
            button37.Click += Tools.CombobuttonAdd;
            button25.Click += Tools.CombobuttonAdd;

            button38.Click += Tools.CombobuttonRemove;
            button26.Click += Tools.CombobuttonRemove;

            // button24's Tag is confHlsoundfile, and that text box's own Tag holds a filter string
            // listing audio extensions.
            button24.Click += Tools.ChooseFile;
            
            confUsehighlight.Checked = true;
			confFlash1.Checked = true;
			confFlash3.Checked = false;
			confFlashwhole.Checked = true;
			// Neither spinner sets Minimum or Maximum, so both keep the NumericUpDown range of 0
			// to 100. Both default values must stay inside it, or assigning Value throws
			// ArgumentOutOfRangeException. The flash spinner steps by 5, so 10 moves to 15 or 5.
			confHighflashtime.Value = 10;
			confHighwhois.Checked = false;
			confPrivwhois.Checked = false;
			confHighballoon.Checked = true;
			confAnimateicon.Checked = false;
			confBalloonlength.Value = 30;
            // The default balloon text is a template with $-prefixed tokens.
            confBalloon.Text = "$channel - $user: $msg";
            confHighnotice.Checked = false;
			// These boxes are already unchecked, so these assignments raise no CheckedChanged. The
			// sound file box is therefore cleared and disabled explicitly to match the rule that
			// ToggleHighlight keeps.
			confHlsound1.Checked = false;
			confHlsound2.Checked = false;
			confHlsound3.Checked = false;
			confHlsoundfile.Text = string.Empty;
			confHlsoundfile.Enabled = false;
            confIgnorehl.Items.Clear();
		    confOpenhighwin.Checked = false;
		    confHighlight.Items.Clear();
		    // The highlight list starts with the single entry "$me".
		    confHighlight.Items.Add("$me");
		}

		#endregion

		#region Properties

        /// <summary>
        /// Each setter only replaces the field. The new control is not added to groupBox1 and gets
        /// no event handlers, yet ToggleHighlight and the constructor's later logic act on whatever
        /// object the field holds.
        /// </summary>
        public TextBox ConfBalloon
        {
            get { return confBalloon; }
            set { confBalloon = value; }
        }

        public TextBox ConfHlsoundfile
        {
            get { return confHlsoundfile; }
            set { confHlsoundfile = value; }
        }

        public NumericUpDown ConfHighflashtime
        {
            get { return confHighflashtime; }
            set { confHighflashtime = value; }
        }

        public NumericUpDown ConfBalloonlength
        {
            get { return confBalloonlength; }
            set { confBalloonlength = value; }
        }

	    public CheckBox ConfHlsound1
        {
            get { return confHlsound1; }
            set { confHlsound1 = value; }
        }

        public CheckBox ConfHighnotice
        {
            get { return confHighnotice; }
            set { confHighnotice = value; }
        }

        public CheckBox ConfAnimateicon
        {
            get { return confAnimateicon; }
            set { confAnimateicon = value; }
        }

        public CheckBox ConfFlashwhole
        {
            get { return confFlashwhole; }
            set { confFlashwhole = value; }
        }

        public CheckBox ConfUsehighlight
        {
            get { return confUsehighlight; }
            set { confUsehighlight = value; }
        }

        public CheckBox ConfPrivwhois
        {
            get { return confPrivwhois; }
            set { confPrivwhois = value; }
        }

        public CheckBox ConfFlash1
        {
            get { return confFlash1; }
            set { confFlash1 = value; }
        }

        public CheckBox ConfHighwhois
        {
            get { return confHighwhois; }
            set { confHighwhois = value; }
        }

        public CheckBox ConfFlash3
        {
            get { return confFlash3; }
            set { confFlash3 = value; }
        }



        public CheckBox ConfHlsound2
        {
            get { return confHlsound2; }
            set { confHlsound2 = value; }
        }

        public CheckBox ConfHlsound3
        {
            get { return confHlsound3; }
            set { confHlsound3 = value; }
        }

        public CheckBox ConfHighballoon
        {
            get { return confHighballoon; }
            set { confHighballoon = value; }
        }

        public CheckBox ConfOpenhighwin
        {
            get { return confOpenhighwin; }
            set { confOpenhighwin = value; }
        }

	    public ComboBox ConfIgnorehl
        {
            get { return confIgnorehl; }
            set { confIgnorehl = value; }
        }

        public ComboBox ConfHighlight
        {
            get { return confHighlight; }
            set { confHighlight = value; }
        }

		#endregion

		#region Methods

	    /// <summary>
	    /// This is public, so code that changes the checkboxes through the properties can call it
	    /// to bring the enabled states back in line.
	    /// </summary>
	    public void ToggleHighlight()
	    {
	        // With highlighting off, every input is disabled, including the sound file box and
	        // browse button, whatever the sound checkboxes say.
	        if (!confUsehighlight.Checked)
	        {
	            confFlash1.Enabled = false;
	            confFlash3.Enabled = false;
	            confFlashwhole.Enabled = false;
	            confHighflashtime.Enabled = false;
	            confHighlight.Enabled = false;
	            confHighwhois.Enabled = false;
	            confPrivwhois.Enabled = false;
	            confHighballoon.Enabled = false;
	            confAnimateicon.Enabled = false;
	            confBalloonlength.Enabled = false;
	            confBalloon.Enabled = false;
	            confHighnotice.Enabled = false;
	            confHlsound1.Enabled = false;
	            confHlsound2.Enabled = false;
	            confHlsound3.Enabled = false;
	            confHlsoundfile.Enabled = false;
	            confIgnorehl.Enabled = false;
	            button26.Enabled = false;
	            button25.Enabled = false;
	            button24.Enabled = false;
	            confOpenhighwin.Enabled = false;
	            confHighlight.Enabled = false;
	            button38.Enabled = false;
                button37.Enabled = false;
	        }
	        else
	        {
	            confFlash1.Enabled = true;
	            confFlash3.Enabled = true;
	            confFlashwhole.Enabled = true;
	            confHighflashtime.Enabled = true;
	            confHighlight.Enabled = true;
	            confHighwhois.Enabled = true;
	            confPrivwhois.Enabled = true;
	            confHighballoon.Enabled = true;
	            confAnimateicon.Enabled = true;
	            confBalloonlength.Enabled = true;
	            confBalloon.Enabled = true;
	            confHighnotice.Enabled = true;
	            confHlsound1.Enabled = true;
	            confHlsound2.Enabled = true;
	            confHlsound3.Enabled = true;
	            confIgnorehl.Enabled = true;
	            button26.Enabled = true;
	            button25.Enabled = true;
	            // For example, if only confHlsound2 is ticked, the file box and button24 are
	            // enabled. If all three are clear, both stay disabled even with highlighting on.
	            confHlsoundfile.Enabled = confHlsound1.Checked || confHlsound2.Checked || confHlsound3.Checked;
	            button24.Enabled = confHlsound1.Checked || confHlsound2.Checked || confHlsound3.Checked;
	            confOpenhighwin.Enabled = true;
	            confHighlight.Enabled = true;
	            button38.Enabled = true;
                button37.Enabled = true;
	        }
	    }

		#endregion


		#region Event Handlers

        /// <summary>
        /// One handler serves four checkboxes and ignores the sender, because any of their changes
        /// can alter the enabled states.
        /// </summary>
        private void ConfHlsoundCheckedChanged(object sender, EventArgs e)
        {
            ToggleHighlight();
        }

		#endregion
	}
}
