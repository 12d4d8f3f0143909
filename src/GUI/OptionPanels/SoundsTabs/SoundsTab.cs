/*
 * Builds the main sound page: four check boxes stacked one per row, each spanning both columns,
 * with captions from Language. The owning page reads and writes their state through the four
 * properties.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.SoundsTabs
{
    /// <summary>
    /// Main page of the sound options.
    /// </summary>
    internal class SoundsTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox useSounds;
        private CustomCheckBox focusedSound;
        private CustomCheckBox playActiveWindows;
        private CustomCheckBox muteSounds;

        /// <summary>
        /// The owning page passes itself in, as it does for the tabs that need it; this tab keeps
        /// nothing of it.
        /// </summary>
        internal SoundsTab(Sounds sounds)
        {
            AutoScroll = true;
            // The check boxes only exist after this call, so their captions have to be set
            // afterwards.
            InitializeComponent();

            useSounds.Text = Language.Enablesounds;
            focusedSound.Text = Language.OnlyPlaySoundsIfZensaLixIsNotFocused;
            playActiveWindows.Text = Language.PlayMessageSoundsActiveWindow;
            muteSounds.Text = Language.TemporaryMuteSounds;
        }

        internal CustomCheckBox UseSounds => useSounds;
        internal CustomCheckBox FocusedSound => focusedSound;
        internal CustomCheckBox PlayActiveWindows => playActiveWindows;
        internal CustomCheckBox MuteSounds => muteSounds;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the four check boxes in rows 0 to 3; tab order follows the rows.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            useSounds = new CustomCheckBox();
            focusedSound = new CustomCheckBox();
            playActiveWindows = new CustomCheckBox();
            muteSounds = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(useSounds, 0, 0);
            tableLayoutPanel1.SetColumnSpan(useSounds, 2);
            tableLayoutPanel1.Controls.Add(focusedSound, 0, 1);
            tableLayoutPanel1.SetColumnSpan(focusedSound, 2);
            tableLayoutPanel1.Controls.Add(playActiveWindows, 0, 2);
            tableLayoutPanel1.SetColumnSpan(playActiveWindows, 2);
            tableLayoutPanel1.Controls.Add(muteSounds, 0, 3);
            tableLayoutPanel1.SetColumnSpan(muteSounds, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 4;
            tableLayoutPanel1.TabIndex = 0;

            useSounds.AutoSize = true;
            useSounds.Name = "useSounds";
            useSounds.TabIndex = 0;
            useSounds.UseVisualStyleBackColor = true;

            focusedSound.AutoSize = true;
            focusedSound.Name = "focusedSound";
            focusedSound.TabIndex = 1;
            focusedSound.UseVisualStyleBackColor = true;

            playActiveWindows.AutoSize = true;
            playActiveWindows.Name = "playActiveWindows";
            playActiveWindows.TabIndex = 2;
            playActiveWindows.UseVisualStyleBackColor = true;

            muteSounds.AutoSize = true;
            muteSounds.Name = "muteSounds";
            muteSounds.TabIndex = 3;
            muteSounds.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "SoundsTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
