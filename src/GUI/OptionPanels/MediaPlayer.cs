/*
 * Builds the media player options panel from two tab pages and moves its settings between those
 * controls and the static NowPlaying values. Reset fills the controls with built-in defaults and
 * runs once from the constructor. LoadCurrent copies the live NowPlaying values into the controls.
 * Save turns the current control state into a [MediaPlayer] section of key=value lines. Beyond the
 * two tab instances the methods share no state.
 */
#region Usings

using ZensaLix.GUI.OptionPanels.MediaPlayerTabs;
using ZensaLix.MediaPlayers;
using System;
using System.Text;
using ZensaLix.GUI.Controls;

#endregion

namespace ZensaLix.GUI.OptionPanels
{
    #region MediaPlayer

    sealed partial class MediaPlayer : OptionsControl
    {
        #region Members

        /// <summary>
        /// Both tab pages are created with the panel and kept for its lifetime; every method below
        /// reaches its controls through these two fields.
        /// </summary>
        private readonly MediaPlayerTab mediaPlayerTab = new MediaPlayerTab();
        private readonly WinampTab winampTab = new WinampTab();

        #endregion

        #region Constructor

        internal MediaPlayer()
        {
            Dock = System.Windows.Forms.DockStyle.Fill;
            InitializeComponent();

            mediaPlayerTab.Text = Language.MediaPlayer;
            winampTab.Text = "Winamp";

            tabControl1.Tabs.Add(mediaPlayerTab);
            tabControl1.Tabs.Add(winampTab);

            // Replaces the "MediaPlayer" name that InitializeComponent assigned, so this
            // assignment has to stay after that call.
            Name = "panel4";

            // Set defaults
            Reset();
        }

        #endregion

        internal override string Url => "Media_Player_Options";

        #region Reset() - Sets as default

        /// <summary>
        /// Restores the built-in defaults to every control on both tabs; the constructor calls it,
        /// so a new panel starts from these values.
        /// </summary>
        internal override void Reset()
        {
            mediaPlayerTab.WinampMsg1.Text = Language.IsBouncingToSong;
            mediaPlayerTab.WinampMsg2.Text = Language.IsBouncingForUserToSong;

            mediaPlayerTab.WinampOutType1.Checked = true;
            mediaPlayerTab.WinampOutType2.Checked = true;

            // Media Player
            mediaPlayerTab.SelectedMediaPlayer.SelectedIndex = 0;
            mediaPlayerTab.RandomNp.Checked = false;

            // Default paths are built under the Program Files folder of the running process, e.g.
            // C:\Program Files\Winamp\Winamp.exe on a typical install.
            winampTab.WinampPath.Text = $"{Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)}\\Winamp\\Winamp.exe";

            winampTab.WinampPlMax.Value = 20;
            winampTab.WinampM3uPath.Text = $"{Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)}\\Winamp\\Winamp.m3u";
        }

        #endregion

        #region LoadCurrent() - Loads the current setting

        /// <summary>
        /// Copies each NowPlaying value into its control; only the media player selection is
        /// guarded against an exception.
        /// </summary>
        internal override void LoadCurrent()
        {
            mediaPlayerTab.WinampMsg1.Text = NowPlaying.WinampMessage1;
            mediaPlayerTab.WinampMsg2.Text = NowPlaying.WinampMessage2;

            mediaPlayerTab.WinampOutType1.Checked = NowPlaying.WinampStyle1;
            mediaPlayerTab.WinampOutType2.Checked = NowPlaying.WinampStyle2;

            // Media Player
            try
            {
                // SelectedIndex throws when the stored number is outside the combo box's item
                // range; the empty catch keeps the previous selection and lets the remaining
                // fields still load.
                mediaPlayerTab.SelectedMediaPlayer.SelectedIndex = NowPlaying.MyMediaPlayer;
            }
            catch
            {
                // ignored
            }
            mediaPlayerTab.RandomNp.Checked = NowPlaying.UseRandomNowPlaying;
            winampTab.WinampPath.Text = NowPlaying.WinampPath;
            winampTab.WinampM3uPath.Text = NowPlaying.WinampM3U;
            winampTab.WinampPlMax.Value = NowPlaying.WinampPlaylistMax;
        }

        #endregion

        #region Save() - Saves the users configuration

        /// <summary>
        /// Output is the section header, one key=value line per setting and a final blank line;
        /// bool values print as True or False and the player choice as its index, which is -1 when
        /// nothing is selected.
        /// </summary>
        internal override string Save()
        {
            // This stores the config to be written to disk
            StringBuilder sb = new StringBuilder();

            // Media Player
            sb.Append("[MediaPlayer]");
            sb.Append(Environment.NewLine);
            sb.Append("WinampMsg1=");
            sb.Append(mediaPlayerTab.WinampMsg1.Text);
            sb.Append(Environment.NewLine);
            sb.Append("WinampMsg2=");
            sb.Append(mediaPlayerTab.WinampMsg2.Text);
            sb.Append(Environment.NewLine);
            sb.Append("WinampOutType1=");
            sb.Append(mediaPlayerTab.WinampOutType1.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("WinampOutType2=");
            sb.Append(mediaPlayerTab.WinampOutType2.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("WinampPath=");
            sb.Append(winampTab.WinampPath.Text);
            sb.Append(Environment.NewLine);
            sb.Append("WinampM3u=");
            sb.Append(winampTab.WinampM3uPath.Text);
            sb.Append(Environment.NewLine);
            sb.Append("WinampPlMax=");
            // Writes the spin box's displayed text rather than its Value, e.g. "20" after Reset.
            sb.Append(winampTab.WinampPlMax.Text);
            sb.Append(Environment.NewLine);
            sb.Append("RandomNp=");
            sb.Append(mediaPlayerTab.RandomNp.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("MediaPlayer=");
            sb.Append(mediaPlayerTab.SelectedMediaPlayer.SelectedIndex);
            sb.Append(Environment.NewLine);

            sb.Append(Environment.NewLine);
            return sb.ToString();
        }
        #endregion
    }

    #endregion
}
