using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI
{
    /// <summary>
    /// mIRC colour palette. As a dialog (the colour options) a click sets SelectedColor and closes
    /// with OK. As the editbox picker it floats over the text box held in Tag without taking focus,
    /// and a click types the two-digit colour number after the colour code, then closes.
    /// </summary>
    internal sealed class ColorForm : CustomForm
    {
        private const int Columns = 16;
        private const int SwatchSize = 16;
        private const int Gap = 2;

        private IContainer components;
        private Panel panel1;

        private readonly bool isDialog;
        private readonly List<Color> colors;
        private readonly int count;
        private int selectedColor;
        private int hoverColor = -1;

        /// <param name="isDialog">Shown with ShowDialog; the click is kept in SelectedColor.</param>
        /// <param name="selectedColor">The colour number marked as current, or -1.</param>
        /// <param name="useRgbColors">With theme RGB colours only the 16 standard colours are
        /// offered; otherwise the extended palette up to 98 too.</param>
        internal ColorForm(bool isDialog, int selectedColor, bool useRgbColors)
        {
            this.isDialog = isDialog;
            this.selectedColor = selectedColor;
            colors = isDialog ? Messages.OrgMessageColors : Messages.MessageColors;
            count = Math.Min(useRgbColors ? 16 : 99, colors.Count);

            InitializeComponent();

            Icon = Icons.MainIcon;
            Name = "\u0003colors|";
            Text = Language.Colors;
            var rows = (count + Columns - 1) / Columns;
            panel1.Size = new Size(Columns * (SwatchSize + Gap) + Gap, Math.Max(1, rows) * (SwatchSize + Gap) + Gap);
            ClientSize = panel1.Size;

            if (!isDialog)
            {
                FormBorderStyle = FormBorderStyle.None;
                ShowInTaskbar = false;
            }

            SetDarkModeColors();
        }

        /// <summary>
        /// The colour number clicked, or -1 when none was.
        /// </summary>
        internal int SelectedColor => selectedColor;

        /// <summary>
        /// The picker must leave the focus in the text box, where a colour number may be typed.
        /// </summary>
        protected override bool ShowWithoutActivation => !isDialog;

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (Options.Options.MainForm.ColorForm == this)
                Options.Options.MainForm.ColorForm = null;
        }

        private int GetColorAt(Point p)
        {
            var column = (p.X - Gap) / (SwatchSize + Gap);
            var row = (p.Y - Gap) / (SwatchSize + Gap);
            if (p.X < Gap || p.Y < Gap || column >= Columns)
                return -1;
            var index = row * Columns + column;
            return index < count ? index : -1;
        }

        private void PanelPaint(object sender, PaintEventArgs e)
        {
            for (var i = 0; i < count; i++)
            {
                var rect = new Rectangle(Gap + (i % Columns) * (SwatchSize + Gap), Gap + (i / Columns) * (SwatchSize + Gap), SwatchSize, SwatchSize);
                using (var brush = new SolidBrush(colors[i]))
                {
                    e.Graphics.FillRectangle(brush, rect);
                }
                e.Graphics.DrawRectangle(i == selectedColor || i == hoverColor ? SystemPens.Highlight : SystemPens.ControlDark, rect);
            }
        }

        private void PanelMouseMove(object sender, MouseEventArgs e)
        {
            var index = GetColorAt(e.Location);
            if (index == hoverColor)
                return;
            hoverColor = index;
            panel1.Invalidate();
        }

        private void PanelMouseClick(object sender, MouseEventArgs e)
        {
            var index = GetColorAt(e.Location);
            if (index < 0)
                return;
            selectedColor = index;

            if (isDialog)
            {
                DialogResult = DialogResult.OK;
                Close();
                return;
            }

            var textBox = Tag as MetaCustomRichTextBox;
            if (textBox != null && !textBox.ReadOnly)
            {
                textBox.SelectedText = index.ColorPad();
                textBox.Focus();
            }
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
            panel1 = new Panel();
            SuspendLayout();
            // 
            // panel1
            // 
            panel1.Location = new Point(0, 0);
            panel1.Name = "panel1";
            panel1.Size = new Size(290, 38);
            panel1.TabIndex = 0;
            panel1.Cursor = Cursors.Hand;
            panel1.Paint += PanelPaint;
            panel1.MouseMove += PanelMouseMove;
            panel1.MouseClick += PanelMouseClick;
            // 
            // ColorForm
            // 
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(290, 38);
            Controls.Add(panel1);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            ResumeLayout(false);
        }
    }
}
