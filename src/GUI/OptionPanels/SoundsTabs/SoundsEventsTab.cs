/*
 * Edits the sound settings of each event, which are kept in soundEvents: comboBox1 picks the
 * event, comboBox2 its play mode and textBox1 its file. The controls only ever hold one event's
 * values, and shownEvent records which one. Each pick in comboBox1 first writes the controls back
 * into the entry of the event shown so far, then loads the picked event's entry. Edits to the
 * event still on screen reach the dictionary only through SaveCurrentItem, so the owner should
 * call it before reading SoundEvents. The owner must also fill the dictionary, because events
 * without an entry are skipped.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using System.Collections.Generic;
using ZensaLix.IRC.Client;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.GUI.OptionPanels.SoundsTabs
{
    /// <summary>
    /// Page of the sound played on each event. ComboBox1 index i is SoundEvent value i; ComboBox2
    /// index 0 plays nothing, 1 beeps and 2 plays the file.
    /// </summary>
    internal class SoundsEventsTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomComboBox comboBox1;
        private Label comboBox1Label;
        private CustomComboBox comboBox2;
        private TextBoxFix textBox1;
        private Label textBox1Label;
        /// <summary>
        /// Saving and showing both skip events that have no key here, and nothing in this class
        /// adds keys.
        /// </summary>
        private readonly Dictionary<SoundEvent, SoundItem> soundEvents = new Dictionary<SoundEvent, SoundItem>();
        /// <summary>
        /// Holds the comboBox1 index whose values the controls hold; -1 means none, which is the
        /// state until the first pick.
        /// </summary>
        private int shownEvent = -1;

        /// <summary>
        /// The owning page passes itself in, as it does for the tabs that need it; this tab keeps
        /// nothing of it.
        /// </summary>
        internal SoundsEventsTab(Sounds sounds)
        {
            AutoScroll = true;
            InitializeComponent();

            comboBox1Label.Text = string.Format("{0}:", Language.OnEvent);
            // The handler casts the combo index to SoundEvent. Enum.GetNames lists names sorted by
            // value, so index i is value i when the values run 0, 1, 2 and so on.
            foreach (string name in Enum.GetNames(typeof(SoundEvent)))
            {
                comboBox1.Items.Add(name);
            }
            comboBox2.Items.Add(Language.None);
            comboBox2.Items.Add(Language.Beep);
            comboBox2.Items.Add(Language.File);
            textBox1Label.Text = string.Format("{0}:", Language.File);

            // No item is selected here, so the controls stay empty and shownEvent stays -1 until
            // the user picks an event.
            comboBox1.SelectedIndexChanged += ComboBox1OnSelectedIndexChanged;
        }

        internal CustomComboBox ComboBox1 => comboBox1;
        internal CustomComboBox ComboBox2 => comboBox2;
        internal TextBoxFix TextBox1 => textBox1;

        /// <summary>
        /// Play mode and file of every event, keyed by the event.
        /// </summary>
        internal Dictionary<SoundEvent, SoundItem> SoundEvents => soundEvents;

        /// <summary>
        /// Writes the play mode and file in the controls back to the event they show.
        /// </summary>
        internal void SaveCurrentItem()
        {
            // Nothing is written with no event shown (-1) or when the shown event has no entry.
            if (shownEvent < 0 || !soundEvents.ContainsKey((SoundEvent)shownEvent))
            {
                return;
            }
            // Math.Max turns an unpicked mode (-1) into 0, so the stored mode is always 0, 1 or 2.
            soundEvents[(SoundEvent)shownEvent].Play = Math.Max(comboBox2.SelectedIndex, 0);
            soundEvents[(SoundEvent)shownEvent].File = textBox1.Text;
        }

        /// <summary>
        /// Keeps the settings of the event shown so far, then shows those of the picked event.
        /// </summary>
        private void ComboBox1OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // This has to run before shownEvent changes; otherwise the old event's edits would be
            // written into the newly picked event.
            SaveCurrentItem();
            shownEvent = comboBox1.SelectedIndex;
            if (shownEvent < 0 || !soundEvents.ContainsKey((SoundEvent)shownEvent))
            {
                return;
            }
            // A stored Play outside 0 to 2 makes this assignment throw, because the combo has only
            // three items. Setting comboBox2 does not save anything, since only comboBox1 has a
            // handler.
            comboBox2.SelectedIndex = soundEvents[(SoundEvent)shownEvent].Play;
            textBox1.Text = soundEvents[(SoundEvent)shownEvent].File;
        }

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
            comboBox1 = new CustomComboBox();
            comboBox1Label = new Label();
            comboBox2 = new CustomComboBox();
            textBox1 = new TextBoxFix();
            textBox1Label = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(comboBox1Label, 0, 0);
            tableLayoutPanel1.Controls.Add(comboBox1, 1, 0);
            tableLayoutPanel1.Controls.Add(comboBox2, 0, 1);
            tableLayoutPanel1.SetColumnSpan(comboBox2, 2);
            tableLayoutPanel1.Controls.Add(textBox1Label, 0, 2);
            tableLayoutPanel1.Controls.Add(textBox1, 1, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.TabIndex = 0;

            comboBox1Label.Anchor = AnchorStyles.Left;
            comboBox1Label.AutoSize = true;
            comboBox1Label.Name = "comboBox1Label";
            comboBox1Label.TabIndex = 0;

            comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox1.FormattingEnabled = true;
            comboBox1.Size = new Size(220, 21);
            comboBox1.Name = "comboBox1";
            comboBox1.TabIndex = 1;

            comboBox2.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox2.FormattingEnabled = true;
            comboBox2.Size = new Size(220, 21);
            comboBox2.Name = "comboBox2";
            comboBox2.TabIndex = 2;

            textBox1Label.Anchor = AnchorStyles.Left;
            textBox1Label.AutoSize = true;
            textBox1Label.Name = "textBox1Label";
            textBox1Label.TabIndex = 3;

            textBox1.Size = new Size(260, 20);
            textBox1.Name = "textBox1";
            textBox1.TabIndex = 4;

            Controls.Add(tableLayoutPanel1);
            Name = "SoundsEventsTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
