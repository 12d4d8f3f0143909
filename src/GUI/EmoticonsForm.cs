/*
 * Fills an emoticon grid from Emoticons.Files when constructed, then waits for a grid click to
 * insert text into the text box held in Tag. The main form keeps the open picker in
 * MainForm.EmoticonsForm, and closing clears that reference.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.Options;

namespace ZensaLix.GUI
{
    /// <summary>
    /// Emoticon picker of the editbox. It floats over the text box held in Tag without taking
    /// focus, lists the emoticons of the theme, and a click types the emoticon's text at the caret
    /// and closes.
    /// </summary>
    internal sealed class EmoticonsForm : CustomForm
    {
        private IContainer components;
        private EmoticonsGrid emoticonsGrid;

        internal EmoticonsForm()
        {
            InitializeComponent();

            Name = "\u0003emoticons|";
            Text = Language.Emoticons;
            ShowInTaskbar = false;

            for (var i = 0; i < Emoticons.Files.Count; i++)
            {
                var emoticon = Emoticons.Files[i];
                Image image = null;
                try
                {
                    if (emoticon.Image != null)
                        image = new Bitmap(emoticon.Image);
                }
                catch
                {
                    // The emoticon is listed without its image.
                }
                emoticonsGrid.AddItem(emoticon.ImageKey, image, emoticon.Filename);
            }
            // Sorting runs once after every item has been added, and the layout is then computed
            // for the sorted order.
            emoticonsGrid.Sort();
            emoticonsGrid.RefreshLayout();

            SetDarkModeColors();
        }

        /// <summary>
        /// The picker must leave the focus in the text box.
        /// </summary>
        protected override bool ShowWithoutActivation => true;

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // The reference is cleared only while it still points at this form, so a newer picker
            // stored there is kept.
            if (Options.Options.MainForm.EmoticonsForm == this)
                Options.Options.MainForm.EmoticonsForm = null;
        }

        private void GridItemClick(object sender, EmoticonItemClickedEventArgs e)
        {
            var textBox = Tag as MetaCustomRichTextBox;
            // Nothing is typed if Tag is not a MetaCustomRichTextBox, the box is read-only or the
            // item is null, but the picker still closes.
            if (textBox != null && !textBox.ReadOnly && e.EmoticonItem != null)
            {
                // Assigning SelectedText replaces any selected text with the emoticon's text.
                textBox.SelectedText = e.EmoticonItem.Text;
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
            emoticonsGrid = new EmoticonsGrid();
            SuspendLayout();
            // 
            // emoticonsGrid
            // 
            emoticonsGrid.Dock = DockStyle.Fill;
            emoticonsGrid.Name = "emoticonsGrid";
            emoticonsGrid.TabIndex = 0;
            emoticonsGrid.ItemClick += GridItemClick;
            // 
            // EmoticonsForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(300, 200);
            Controls.Add(emoticonsGrid);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            MaximizeBox = false;
            MinimizeBox = false;
            ResumeLayout(false);
        }
    }
}
