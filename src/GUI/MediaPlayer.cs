/*
 * Builds a settings panel for the now-playing feature. The constructor lays out the designer
 * controls, fills their captions from Language, attaches shared Tools handlers, loads the list of
 * players and sets default values. The public properties then hand the controls to outside code,
 * which reads or changes the settings through them. In the designer, each Browse button's Tag
 * holds its text box, and that box's Tag holds a file filter.
 */
using System;
using System.Windows.Forms;

namespace ZensaLix.GUI
{
    public partial class MediaPlayer : UserControl
    {
        public MediaPlayer()
        {
            // This must run first, because every control used below is null until it is created
            // here.
            InitializeComponent();

            groupBox9.Text = Language.NowPlaying;
            linkLabel7.Text = Language.ShowRandomEditor;
            confRandomnp.Text = Language.UseRandomNowPlayingMessages;
            linkLabel5.Text = Language.ShowMediaPlayerTags;
            label93.Text = Language.ChooseMediaPlayer + @":";
            // Both check boxes share one caption through a chained assignment.
            confWinampouttype2.Text = confWinampouttype1.Text = Language.Action;
            label17.Text = Language.NowPlayingMessage2 + @":";
            label12.Text = Language.NowPlayingMessage + @":";

            groupBox30.Text = @"Winamp";
            label66.Text = Language.MaxPlaylistSearchOutput + @":";
            button18.Text = button17.Text = Language.Browse;
            label65.Text = Language.PathToPlaylist + @":";
            // Sets the same filter the designer already stored in this box's Tag.
            confWinamp.Tag = @"*.exe|*.exe";
            label61.Text = Language.PathToWinamp + @":";


            confWinampmsg2.KeyDown += Tools.KeyDown;
            confWinampmsg1.KeyDown += Tools.KeyDown;


            linkLabel5.LinkClicked += Tools.ShowMediaTags;
            button17.Click += Tools.ChooseFile;
            button18.Click += Tools.ChooseFile;

            // The list holds entries only, so a selected index is all the combo box reports;
            // inserting or reordering entries changes which player an index stands for.
            confMediaplayer.Items.AddRange(new object[]
            {
                Language.Disable, "Winamp", "Windows Media Player", "QCDPlayer", "iTunes", "MusikCube",
                "MediaMonkey", "XMPlay", "foobar2000", "Spotify", "VLC Media Player","Media Player Classic"
            });

            // Control character 2 brackets each placeholder, and %song and %user stay in the text
            // as literal tokens.
            confWinampmsg1.Text = "is bouncing to '" + (char)2 + "%song" + (char)2 + "'";
            confWinampmsg2.Text = "is bouncing for '" + (char)2 + "%user" + (char)2 + "' to '" + (char)2 + "%song" + (char)2 + "'";
            confWinampouttype1.Checked = true;
            confWinampouttype2.Checked = true;
            // The path is built from the Program Files folder, for example "C:\Program Files" plus
            // "\Winamp\Winamp.exe".
            confWinamp.Text = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Winamp\Winamp.exe";
            confWinampm3u.Text = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Winamp\Winamp.m3u";
            // The designer keeps the NumericUpDown default range of 0 to 100, so 20 fits; a value
            // outside the range would throw ArgumentOutOfRangeException.
            confWinampplmax.Value = 20;
            // Index 0 is the Language.Disable entry, and it is valid only because AddRange has
            // already run.
            confMediaplayer.SelectedIndex = 0;
            confRandomnp.Checked = false;
        }

        /// <summary>
        /// A setter here replaces only the field. The control already on the panel, and any
        /// handlers attached to it, stay where they are.
        /// </summary>
        public LinkLabel LinkLabel7
        {
            get { return linkLabel7; }
            set { linkLabel7 = value; }
        }

        public ComboBox ConfMediaplayer
        {
            get { return confMediaplayer; }
            set { confMediaplayer = value; }
        }

        public CheckBox ConfWinampouttype2
        {
            get { return confWinampouttype2; }
            set { confWinampouttype2 = value; }
        }

        public CheckBox ConfWinampouttype1
        {
            get { return confWinampouttype1; }
            set { confWinampouttype1 = value; }
        }

        public CheckBox ConfRandomnp
        {
            get { return confRandomnp; }
            set { confRandomnp = value; }
        }

        public TextBox ConfWinampmsg1
        {
            get { return confWinampmsg1; }
            set { confWinampmsg1 = value; }
        }

        public TextBox ConfWinampmsg2
        {
            get { return confWinampmsg2; }
            set { confWinampmsg2 = value; }
        }

        public TextBox ConfWinamp
        {
            get { return confWinamp; }
            set { confWinamp = value; }
        }

        public TextBox ConfWinampm3U
        {
            get { return confWinampm3u; }
            set { confWinampm3u = value; }
        }

        public NumericUpDown ConfWinampplmax
        {
            get { return confWinampplmax; }
            set { confWinampplmax = value; }
        }
    }
}
