using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.GUI
{
    /// <summary>
    /// Where the events of one channel are shown, overriding the global event options. Each event
    /// is Default (the global choice), Channel, Status window or Hide, kept in the channel's saved
    /// window settings as 0 to 3; WindowOptions.ShowEvent reads them.
    /// </summary>
    internal sealed class EventsForm : CustomForm
    {
        /// <summary>
        /// The events a window can override, in the order the saved settings store them.
        /// </summary>
        private static readonly EventName[] WindowEvents =
        {
            EventName.Join, EventName.Mode, EventName.Part, EventName.Topic,
            EventName.Quit, EventName.Ctcp, EventName.Kick, EventName.Nick
        };

        private IContainer components;
        private Label[] labels;
        private CustomComboBox[] comboBoxes;
        private CustomButton button1;
        private CustomButton button2;
        private FormWindow formWindow;

        internal EventsForm(Form owner)
        {
            InitializeComponent();

            Icon = Icons.MainIcon;
            Name = "\u0003events|";
            Owner = owner;
            ShowInTaskbar = false;
            KeyPreview = true;
            KeyDown += EventHandlers.GlobalKeyDown.Down;

            // These names must stay in WindowEvents order, since label i and combo box i both
            // stand for WindowEvents[i].
            var names = new[] { Language.Joins, Language.Modes, Language.Parts, Language.Topics, Language.Quits, Language.Ctcps, Language.Kicks, Language.Nicks };
            for (var i = 0; i < labels.Length; i++)
            {
                labels[i].Text = names[i] + ":";
                // The item index is the stored value, so the order must stay Default, Channel,
                // Status window, Hide (0 to 3).
                comboBoxes[i].Items.Add(Language.Default);
                comboBoxes[i].Items.Add(Language.Channel);
                comboBoxes[i].Items.Add(Language.StatusWindow);
                comboBoxes[i].Items.Add(Language.Hide);
            }
            button1.Text = Language.Save;
            button2.Text = Language.Close;

            if (owner != null)
            {
                StartPosition = FormStartPosition.Manual;
                var location = owner.PointToScreen(Point.Empty);
                // Centres on the owner, e.g. an owner 600 wide and a form 280 wide gives an X
                // offset of 160.
                location.X += (owner.Width - Width) / 2;
                location.Y += (owner.Height - Height) / 2;
                Location = location;
                Shown += (sender, args) => { TopMost = Strings.CheckTopMost(owner); };
            }

            SetDarkModeColors();
        }

        /// <summary>
        /// Shows the settings of a channel window.
        /// </summary>
        internal void LoadCurrent(FormWindow window)
        {
            formWindow = window;
            Text = Language.Events + " - " + window.WindowName;
            WindowSettings settings = null;
            var key = GetKey();
            if (key != null && WindowOptions.SavedWindows.ContainsKey(key))
                settings = WindowOptions.SavedWindows[key];

            for (var i = 0; i < WindowEvents.Length; i++)
            {
                // No saved settings or no entry for the event means 0, Default. An out-of-range
                // value also falls back to Default.
                var value = settings != null && settings.EventList.ContainsKey(WindowEvents[i]) ? settings.EventList[WindowEvents[i]] : 0;
                comboBoxes[i].SelectedIndex = value >= 0 && value < comboBoxes[i].Items.Count ? value : 0;
            }
        }

        /// <summary>
        /// The key is "Network|WindowName". It is null without a window or server, and then Save
        /// stores nothing and just closes.
        /// </summary>
        private string GetKey()
        {
            if (formWindow == null || formWindow.Server == null)
                return null;
            return formWindow.Server.Network + "|" + formWindow.WindowName;
        }

        private void SaveClick(object sender, EventArgs e)
        {
            var key = GetKey();
            if (key != null)
            {
                if (!WindowOptions.SavedWindows.ContainsKey(key))
                    WindowOptions.SavedWindows.Add(key.ToLower(), new WindowSettings());

                // The list is rebuilt whole, so every event is stored, Default ones included.
                var eventList = new Dictionary<EventName, int>();
                for (var i = 0; i < WindowEvents.Length; i++)
                {
                    // With nothing selected the index is -1, which is stored as 0, Default.
                    eventList.Add(WindowEvents[i], Math.Max(0, comboBoxes[i].SelectedIndex));
                }
                WindowOptions.SavedWindows[key].EventList = eventList;
            }
            Close();
        }

        private void CloseClick(object sender, EventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Clears the main form's reference, so a new dialog can be opened.
            Options.Options.MainForm.EventsForm = null;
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
            components = new Container();
            labels = new Label[WindowEvents.Length];
            comboBoxes = new CustomComboBox[WindowEvents.Length];
            button1 = new CustomButton();
            button2 = new CustomButton();
            SuspendLayout();
            // 
            // one label and combo box per event
            // 
            for (var i = 0; i < WindowEvents.Length; i++)
            {
                labels[i] = new Label
                {
                    AutoSize = true,
                    Location = new Point(12, 15 + i * 27),
                    Name = "label" + (i + 1),
                    TabIndex = i * 2
                };
                comboBoxes[i] = new CustomComboBox
                {
                    DropDownStyle = ComboBoxStyle.DropDownList,
                    Location = new Point(110, 12 + i * 27),
                    Name = "comboBox" + (i + 1),
                    Size = new Size(150, 21),
                    TabIndex = i * 2 + 1
                };
                Controls.Add(labels[i]);
                Controls.Add(comboBoxes[i]);
            }
            // 
            // button1
            // 
            button1.Location = new Point(104, 232);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 16;
            button1.Click += SaveClick;
            // 
            // button2
            // 
            button2.Location = new Point(185, 232);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 17;
            button2.Click += CloseClick;
            // 
            // EventsForm
            // 
            AcceptButton = button1;
            CancelButton = button2;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(272, 267);
            Controls.Add(button1);
            Controls.Add(button2);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
