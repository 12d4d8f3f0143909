/*
 * Builds a /play command from the form, runs it as an alias on the given server, then closes.
 * Presets live in the shared PlayFilePresets dictionary, keyed by name: choosing one loads its
 * fields, saving adds or replaces an entry and writes the whole set out, and deleting removes an
 * entry and writes the set out again. The method list's indexes carry meaning throughout (0
 * message, 1 notice, 2 command, 3 echo), and presets store that index, so the list order must not
 * change. The dialog centres on the Play Central window only when one is passed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.EventHandlers;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.IRC.Scripting.Classes.PlayFiles;

namespace ZensaLix.GUI
{
    /// <summary>
    /// Adds a file to the play queue of a server through /play: the file, the target window, how
    /// lines are sent (message, notice, a command given in Text, or echo), the delay, priority and
    /// whether /play reports it. The settings can be kept as named presets (the [Play] section).
    /// </summary>
    internal sealed class AddPlayFile : CustomForm
    {
        private IContainer components;
        private Label label1;
        private CustomComboBox presets;
        private CustomButton savePreset;
        private CustomButton deletePreset;
        private Label label2;
        private TextBoxFix file;
        private CustomButton browse;
        private Label label3;
        private TextBoxFix window;
        private Label label4;
        private CustomComboBox method;
        private TextBoxFix text;
        private Label label5;
        private CustomNumeric delay;
        private CustomCheckBox priority;
        private CustomCheckBox hide;
        private CustomButton button1;
        private CustomButton button2;

        /// <summary>
        /// The server the command runs on. When it is null, Play still checks the fields and then
        /// does nothing.
        /// </summary>
        private readonly Server server;

        internal AddPlayFile(PlayCentral playCentral, Server server)
        {
            this.server = server;

            InitializeComponent();

            Icon = Icons.MainIcon;
            Name = "\u0003addplayfile|";
            Text = Language.PlayCentral + " - " + Language.Add;
            label1.Text = Language.Name + ":";
            savePreset.Text = Language.Save;
            deletePreset.Text = Language.Delete;
            label2.Text = Language.File + ":";
            browse.Text = Language.Browse;
            label3.Text = Language.Target + ":";
            label4.Text = Language.Method + ":";
            method.Items.Add(Language.Message);
            method.Items.Add(Language.Notice);
            method.Items.Add(Language.Command);
            method.Items.Add("Echo");
            // Setting index 0 here also runs the method handler, which keeps the command text box
            // disabled.
            method.SelectedIndex = 0;
            label5.Text = Language.Delay + ":";
            priority.Text = Language.Priority;
            hide.Text = Language.Hide;
            button1.Text = Language.Play;
            button2.Text = Language.Close;

            foreach (var preset in PlayFilePresets.Values)
            {
                presets.Items.Add(preset.Name);
            }

            // The target box is filled in only when the selected window belongs to this server and
            // is not its server window; otherwise it stays empty.
            var window = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            if (window != null && window.Server == server && window.WindowType != Enums.WindowType.Server)
                this.window.Text = window.WindowName;

            if (playCentral != null)
            {
                StartPosition = FormStartPosition.Manual;
                var location = playCentral.PointToScreen(Point.Empty);
                location.X += (playCentral.Width - Width) / 2;
                location.Y += (playCentral.Height - Height) / 2;
                Location = location;
                Shown += (sender, args) => { TopMost = Strings.CheckTopMost(playCentral); };
            }

            SetDarkModeColors();
        }

        private void PresetsSelectedIndexChanged(object sender, EventArgs e)
        {
            // Text that names no stored preset loads nothing.
            if (!PlayFilePresets.ContainsKey(presets.Text))
                return;
            var preset = PlayFilePresets[presets.Text];
            file.Text = preset.File;
            // Stored values are brought into the controls' ranges before they are assigned: a
            // method index outside the list falls back to 0, which avoids an out-of-range error.
            // The delay is held between the control's minimum and maximum, so a stored 900000
            // loads as 600000.
            method.SelectedIndex = preset.Method >= 0 && preset.Method < method.Items.Count ? preset.Method : 0;
            text.Text = preset.Text;
            window.Text = preset.Window;
            delay.Value = Math.Max(delay.Minimum, Math.Min(delay.Maximum, preset.Delay));
            priority.Checked = preset.Priority;
            hide.Checked = preset.Hide;
        }

        private void SavePresetClick(object sender, EventArgs e)
        {
            // The broken-bar character is removed and surrounding spaces are trimmed; a name left
            // empty is refused, with focus returned to the box.
            var name = presets.Text.Trim().Replace("¦", string.Empty);
            if (string.IsNullOrEmpty(name))
            {
                presets.Focus();
                return;
            }
            // Saving under an existing name replaces that preset as a whole.
            PlayFilePresets[name] = new PlayFilePreset
            {
                Name = name,
                File = file.Text.Trim(),
                Method = method.SelectedIndex,
                Text = text.Text.Trim(),
                Window = window.Text.Trim(),
                Delay = (int)delay.Value,
                Priority = priority.Checked,
                Hide = hide.Checked
            };
            if (!presets.Items.Contains(name))
                presets.Items.Add(name);
            // Every save or delete writes the presets out at once; there is no separate step to
            // commit them.
            PlayFiles.Save();
        }

        private void DeletePresetClick(object sender, EventArgs e)
        {
            var name = presets.Text.Trim();
            if (!PlayFilePresets.ContainsKey(name))
                return;
            PlayFilePresets.Remove(name);
            presets.Items.Remove(name);
            // The combo text is cleared, so a second Delete finds no name and does nothing.
            presets.Text = string.Empty;
            PlayFiles.Save();
        }

        private void BrowseClick(object sender, EventArgs e)
        {
            // An empty filter gives the dialog only the all-files choice.
            var path = Choose.SelectFile(this, file.Text, string.Empty);
            if (!string.IsNullOrEmpty(path))
                file.Text = path;
        }

        private void MethodSelectedIndexChanged(object sender, EventArgs e)
        {
            // Only the command method uses the text, which is the command each line is given to.
            text.Enabled = method.SelectedIndex == 2;
        }

        private void PlayClick(object sender, EventArgs e)
        {
            // The checks run in field order and stop at the first gap, putting focus there: the
            // file, then the target unless echoing, then the command text when the command method
            // is chosen.
            if (string.IsNullOrEmpty(file.Text.Trim()))
            {
                file.Focus();
                return;
            }
            var echo = method.SelectedIndex == 3;
            if (!echo && string.IsNullOrEmpty(window.Text.Trim()))
            {
                window.Focus();
                return;
            }
            if (method.SelectedIndex == 2 && string.IsNullOrEmpty(text.Text.Trim()))
            {
                text.Focus();
                return;
            }
            if (server == null)
                return;

            // /play [-flags] [command] [target] file [delay]
            var flags = string.Empty;
            // Flags follow the method index: 1 adds n, 2 adds a, 3 adds e and 0 adds none.
            // Priority then adds p.
            if (method.SelectedIndex == 1)
                flags += "n";
            else if (method.SelectedIndex == 2)
                flags += "a";
            else if (echo)
                flags += "e";
            if (priority.Checked)
                flags += "p";
            // The pieces are joined in the order /play expects, with /.play used instead when Hide
            // is checked. For notice with priority, target #chat and delay 1000, the result is
            // "/play -np #chat", then the file as Strings.Qt gives it, then 1000.
            var command = (hide.Checked ? "/.play" : "/play") +
                          (flags.Length > 0 ? " -" + flags : string.Empty) +
                          (method.SelectedIndex == 2 ? " " + text.Text.Trim() : string.Empty) +
                          (!string.IsNullOrEmpty(window.Text.Trim()) ? " " + window.Text.Trim() : string.Empty) +
                          " " + Strings.Qt(file.Text.Trim()) +
                          " " + (int)delay.Value;
            // The command runs as if typed on the server named by server.Name, and the dialog
            // closes right after, whatever the command does.
            Scripting.ExecuteAlias(command, server.Name);
            Close();
        }

        private void CloseClick(object sender, EventArgs e)
        {
            Close();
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
            label1 = new Label();
            presets = new CustomComboBox();
            savePreset = new CustomButton();
            deletePreset = new CustomButton();
            label2 = new Label();
            file = new TextBoxFix();
            browse = new CustomButton();
            label3 = new Label();
            window = new TextBoxFix();
            label4 = new Label();
            method = new CustomComboBox();
            text = new TextBoxFix();
            label5 = new Label();
            delay = new CustomNumeric();
            priority = new CustomCheckBox();
            hide = new CustomCheckBox();
            button1 = new CustomButton();
            button2 = new CustomButton();
            ((ISupportInitialize)delay).BeginInit();
            SuspendLayout();
            // 
            // labels
            // 
            var labels = new[] { label1, label2, label3, label4, label5 };
            for (var i = 0; i < labels.Length; i++)
            {
                labels[i].AutoSize = true;
                labels[i].Location = new Point(12, 15 + i * 29);
                labels[i].Name = "label" + (i + 1);
            }
            // 
            // presets
            // 
            presets.Location = new Point(90, 12);
            presets.Name = "presets";
            presets.Size = new Size(170, 21);
            presets.TabIndex = 0;
            presets.SelectedIndexChanged += PresetsSelectedIndexChanged;
            // 
            // savePreset
            // 
            savePreset.Location = new Point(266, 11);
            savePreset.Name = "savePreset";
            savePreset.Size = new Size(60, 23);
            savePreset.TabIndex = 1;
            savePreset.Click += SavePresetClick;
            // 
            // deletePreset
            // 
            deletePreset.Location = new Point(330, 11);
            deletePreset.Name = "deletePreset";
            deletePreset.Size = new Size(60, 23);
            deletePreset.TabIndex = 2;
            deletePreset.Click += DeletePresetClick;
            // 
            // file
            // 
            file.Location = new Point(90, 41);
            file.Name = "file";
            file.Size = new Size(234, 20);
            file.TabIndex = 3;
            // 
            // browse
            // 
            browse.Location = new Point(330, 40);
            browse.Name = "browse";
            browse.Size = new Size(60, 23);
            browse.TabIndex = 4;
            browse.Click += BrowseClick;
            // 
            // window
            // 
            window.Location = new Point(90, 70);
            window.Name = "window";
            window.Size = new Size(170, 20);
            window.TabIndex = 5;
            // 
            // method
            // 
            method.DropDownStyle = ComboBoxStyle.DropDownList;
            method.Location = new Point(90, 99);
            method.Name = "method";
            method.Size = new Size(100, 21);
            method.TabIndex = 6;
            method.SelectedIndexChanged += MethodSelectedIndexChanged;
            // 
            // text
            // 
            text.Enabled = false;
            text.Location = new Point(196, 99);
            text.Name = "text";
            text.Size = new Size(194, 20);
            text.TabIndex = 7;
            // 
            // delay
            // 
            delay.Increment = 100;
            delay.Location = new Point(90, 128);
            delay.Maximum = 600000;
            delay.Name = "delay";
            delay.Size = new Size(80, 20);
            delay.TabIndex = 8;
            delay.Value = 1000;
            // 
            // priority
            // 
            priority.AutoSize = true;
            priority.Location = new Point(196, 129);
            priority.Name = "priority";
            priority.TabIndex = 9;
            // 
            // hide
            // 
            hide.AutoSize = true;
            hide.Location = new Point(300, 129);
            hide.Name = "hide";
            hide.TabIndex = 10;
            // 
            // button1
            // 
            button1.Location = new Point(234, 162);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 11;
            button1.Click += PlayClick;
            // 
            // button2
            // 
            button2.Location = new Point(315, 162);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 12;
            button2.Click += CloseClick;
            // 
            // AddPlayFile
            // 
            AcceptButton = button1;
            CancelButton = button2;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(402, 197);
            Controls.AddRange(labels);
            Controls.AddRange(new Control[] { presets, savePreset, deletePreset, file, browse, window, method, text, delay, priority, hide, button1, button2 });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ((ISupportInitialize)delay).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
