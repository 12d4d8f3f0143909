/*
 * Builds the main media player page: a drop-down choosing the player, two now playing message
 * boxes each followed by an Action checkbox, and a checkbox for random messages. The constructor
 * fills the player list after InitializeComponent, and the position of each entry in that list
 * carries meaning to the code that reads the selection. Read-only properties expose the controls
 * for callers to read and set.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.MediaPlayerTabs
{
    /// <summary>
    /// Main page of the media player options: the player, and the now playing messages.
    /// </summary>
    internal class MediaPlayerTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomComboBox selectedMediaPlayer;
        private Label selectedMediaPlayerLabel;
        private TextBoxFix winampMsg1;
        private Label winampMsg1Label;
        private CustomCheckBox winampOutType1;
        private TextBoxFix winampMsg2;
        private Label winampMsg2Label;
        private CustomCheckBox winampOutType2;
        private CustomCheckBox randomNp;

        internal MediaPlayerTab()
        {
            AutoScroll = true;
            InitializeComponent();

            selectedMediaPlayerLabel.Text = string.Format("{0}:", Language.ChooseMediaPlayer);
            // The index is the player id NowPlaying uses; id 18 has no player and stays blank.
            selectedMediaPlayer.Items.Add(Language.Disable);
            // Removing the blank entry would shift Mixxx from index 19 to 18 and Audacious from 20
            // to 19, so their indexes would no longer match the ids; new players belong at the end
            // of the list.
            selectedMediaPlayer.Items.AddRange(new object[] { "Winamp", "Tidal", "QCDPlayer", "iTunes", "MusikCube", "MediaMonkey", "XMPlay",
                "foobar2000", "Spotify", "VLC Media Player", "Media Player Classic", "MusicBee", "PotPlayer", "SMPlayer", "AIMP", "bomi", "mpv",
                string.Empty, "Mixxx", "Audacious" });
            winampMsg1Label.Text = string.Format("{0}:", Language.NowPlayingMessage);
            // Both out-type checkboxes get the same Action text, so only their row ties each one
            // to message 1 or message 2.
            winampOutType1.Text = Language.Action;
            winampMsg2Label.Text = string.Format("{0}:", Language.NowPlayingMessage2);
            winampOutType2.Text = Language.Action;
            randomNp.Text = Language.UseRandomNowPlayingMessages;
        }

        internal CustomComboBox SelectedMediaPlayer => selectedMediaPlayer;
        internal TextBoxFix WinampMsg1 => winampMsg1;
        internal CustomCheckBox WinampOutType1 => winampOutType1;
        internal TextBoxFix WinampMsg2 => winampMsg2;
        internal CustomCheckBox WinampOutType2 => winampOutType2;
        internal CustomCheckBox RandomNp => randomNp;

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
            selectedMediaPlayer = new CustomComboBox();
            selectedMediaPlayerLabel = new Label();
            winampMsg1 = new TextBoxFix();
            winampMsg1Label = new Label();
            winampOutType1 = new CustomCheckBox();
            winampMsg2 = new TextBoxFix();
            winampMsg2Label = new Label();
            winampOutType2 = new CustomCheckBox();
            randomNp = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(selectedMediaPlayerLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(selectedMediaPlayer, 1, 0);
            tableLayoutPanel1.Controls.Add(winampMsg1Label, 0, 1);
            tableLayoutPanel1.Controls.Add(winampMsg1, 1, 1);
            tableLayoutPanel1.Controls.Add(winampOutType1, 0, 2);
            tableLayoutPanel1.SetColumnSpan(winampOutType1, 2);
            tableLayoutPanel1.Controls.Add(winampMsg2Label, 0, 3);
            tableLayoutPanel1.Controls.Add(winampMsg2, 1, 3);
            tableLayoutPanel1.Controls.Add(winampOutType2, 0, 4);
            tableLayoutPanel1.SetColumnSpan(winampOutType2, 2);
            tableLayoutPanel1.Controls.Add(randomNp, 0, 5);
            tableLayoutPanel1.SetColumnSpan(randomNp, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 6;
            tableLayoutPanel1.TabIndex = 0;

            selectedMediaPlayerLabel.Anchor = AnchorStyles.Left;
            selectedMediaPlayerLabel.AutoSize = true;
            selectedMediaPlayerLabel.Name = "selectedMediaPlayerLabel";
            selectedMediaPlayerLabel.TabIndex = 0;

            selectedMediaPlayer.DropDownStyle = ComboBoxStyle.DropDownList;
            selectedMediaPlayer.FormattingEnabled = true;
            selectedMediaPlayer.Size = new Size(220, 21);
            selectedMediaPlayer.Name = "selectedMediaPlayer";
            selectedMediaPlayer.TabIndex = 1;

            winampMsg1Label.Anchor = AnchorStyles.Left;
            winampMsg1Label.AutoSize = true;
            winampMsg1Label.Name = "winampMsg1Label";
            winampMsg1Label.TabIndex = 2;

            winampMsg1.Size = new Size(260, 20);
            winampMsg1.Name = "winampMsg1";
            winampMsg1.TabIndex = 3;

            winampOutType1.AutoSize = true;
            winampOutType1.Name = "winampOutType1";
            winampOutType1.TabIndex = 4;
            winampOutType1.UseVisualStyleBackColor = true;

            winampMsg2Label.Anchor = AnchorStyles.Left;
            winampMsg2Label.AutoSize = true;
            winampMsg2Label.Name = "winampMsg2Label";
            winampMsg2Label.TabIndex = 5;

            winampMsg2.Size = new Size(260, 20);
            winampMsg2.Name = "winampMsg2";
            winampMsg2.TabIndex = 6;

            winampOutType2.AutoSize = true;
            winampOutType2.Name = "winampOutType2";
            winampOutType2.TabIndex = 7;
            winampOutType2.UseVisualStyleBackColor = true;

            randomNp.AutoSize = true;
            randomNp.Name = "randomNp";
            randomNp.TabIndex = 8;
            randomNp.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "MediaPlayerTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
