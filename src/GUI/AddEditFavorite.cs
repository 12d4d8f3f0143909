/*
 * Fills a favourite-channel form either from an existing item or from the given channel and
 * folder, and on save writes the trimmed fields back into that item. A new item is created and
 * appended to the shared list only when Save succeeds, so cancelling adds nothing. The folder box
 * offers each distinct non-empty folder already in the list. The dialog centres itself on the
 * owner or, when none is given, on the main form.
 */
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
    /// Adds a favourite channel to a list, or edits one in place. On OK a new item is added to the
    /// list; FavoriteItem then holds the item added or edited. The caller saves the list.
    /// </summary>
    internal sealed class AddEditFavorite : CustomForm
    {
        private IContainer components;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private TextBoxFix channel;
        private TextBoxFix description;
        private TextBoxFix password;
        private TextBoxFix networks;
        private CustomComboBox folder;
        private CustomCheckBox autojoin;
        private CustomCheckBox minimize;
        private CustomButton button1;
        private CustomButton button2;

        /// <summary>
        /// This is the caller's own list, so any new item that SaveClick appends shows up there
        /// directly.
        /// </summary>
        private readonly List<FavoriteItem> favoriteItems;
        /// <summary>
        /// When adding, this stays null until SaveClick creates the item, which is why it is not
        /// readonly.
        /// </summary>
        private FavoriteItem favoriteItem;

        /// <param name="owner">The form the dialog is centred on.</param>
        /// <param name="favoriteItem">The item to edit, or null to add one.</param>
        /// <param name="favoriteItems">The list a new item goes into; its folders are offered.</param>
        /// <param name="folder">The folder a new item starts in.</param>
        /// <param name="channel">The channel a new item starts with.</param>
        internal AddEditFavorite(Form owner, FavoriteItem favoriteItem, List<FavoriteItem> favoriteItems, string folder, string channel)
        {
            this.favoriteItem = favoriteItem;
            this.favoriteItems = favoriteItems;

            InitializeComponent();

            Icon = Icons.MainIcon;
            Name = "\u0003addeditfavorite|";
            Text = Language.Favorites;
            label1.Text = Language.Channel + ":";
            label2.Text = Language.Description + ":";
            label3.Text = Language.Password + ":";
            label4.Text = Language.Networks + ":";
            label5.Text = Language.Folder + ":";
            autojoin.Text = Language.Autojoin;
            minimize.Text = Language.Minimize;
            button1.Text = Language.Save;
            button2.Text = Language.Cancel;

            // Folders are offered in the order they are first met, each only once; items without a
            // folder add nothing.
            for (var i = 0; i < favoriteItems.Count; i++)
            {
                if (!string.IsNullOrEmpty(favoriteItems[i].Folder) && !this.folder.Items.Contains(favoriteItems[i].Folder))
                    this.folder.Items.Add(favoriteItems[i].Folder);
            }

            if (favoriteItem != null)
            {
                this.channel.Text = favoriteItem.Channel;
                description.Text = favoriteItem.Description;
                password.Text = favoriteItem.Password;
                // Networks are shown comma-separated with no spaces, the same form that SaveClick
                // splits back apart.
                networks.Text = string.Join(",", favoriteItem.Networks.ToArray());
                this.folder.Text = favoriteItem.Folder;
                autojoin.Checked = favoriteItem.Autojoin;
                minimize.Checked = favoriteItem.Minimize;
            }
            else
            {
                this.channel.Text = channel;
                this.folder.Text = folder;
            }

            // The dialog is centred by hand: the owner's client origin on screen plus half the
            // size difference. For an owner 600 wide and a dialog 350 wide, X moves right by 125.
            owner = owner ?? Options.Options.MainForm;
            StartPosition = FormStartPosition.Manual;
            var location = owner.PointToScreen(Point.Empty);
            location.X += (owner.Width - Width) / 2;
            location.Y += (owner.Height - Height) / 2;
            Location = location;
            // Focus is set on Shown because the channel box cannot take focus before the form is
            // visible.
            Shown += (sender, args) =>
            {
                TopMost = Strings.CheckTopMost(owner);
                this.channel.Focus();
            };

            SetDarkModeColors();
        }

        /// <summary>
        /// The item added or edited; null until OK.
        /// </summary>
        internal FavoriteItem FavoriteItem => DialogResult == DialogResult.OK ? favoriteItem : null;

        private void SaveClick(object sender, EventArgs e)
        {
            // A blank or all-space channel keeps the dialog open with focus on the box, and
            // nothing is changed.
            var name = channel.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                channel.Focus();
                return;
            }

            // When editing, the existing item is changed in place, so the list already holds it
            // and nothing is appended.
            if (favoriteItem == null)
            {
                favoriteItem = new FavoriteItem();
                favoriteItems.Add(favoriteItem);
            }
            favoriteItem.Channel = name;
            favoriteItem.Description = description.Text.Trim();
            favoriteItem.Password = password.Text.Trim();
            favoriteItem.Folder = folder.Text.Trim();
            favoriteItem.Autojoin = autojoin.Checked;
            favoriteItem.Minimize = minimize.Checked;
            // The network list is rebuilt, not merged: each comma-separated entry is trimmed,
            // blanks are dropped and exact repeats are skipped, so "netA, ,netA,netB" becomes netA
            // and netB. The check is case-sensitive, so netA and NETA are both kept.
            favoriteItem.Networks.Clear();
            foreach (var network in networks.Text.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries))
            {
                var trimmed = network.Trim();
                if (trimmed.Length > 0 && !favoriteItem.Networks.Contains(trimmed))
                    favoriteItem.Networks.Add(trimmed);
            }

            // FavoriteItem returns the item only because DialogResult is set to OK before Close.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void CancelClick(object sender, EventArgs e)
        {
            // Closing without the OK result leaves FavoriteItem null.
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
            label2 = new Label();
            label3 = new Label();
            label4 = new Label();
            label5 = new Label();
            channel = new TextBoxFix();
            description = new TextBoxFix();
            password = new TextBoxFix();
            networks = new TextBoxFix();
            folder = new CustomComboBox();
            autojoin = new CustomCheckBox();
            minimize = new CustomCheckBox();
            button1 = new CustomButton();
            button2 = new CustomButton();
            SuspendLayout();
            // 
            // labels and boxes, one row each
            // 
            var labels = new[] { label1, label2, label3, label4, label5 };
            var boxes = new Control[] { channel, description, password, networks, folder };
            for (var i = 0; i < labels.Length; i++)
            {
                labels[i].AutoSize = true;
                labels[i].Location = new Point(12, 15 + i * 27);
                labels[i].Name = "label" + (i + 1);
                labels[i].TabIndex = i * 2;
                boxes[i].Location = new Point(100, 12 + i * 27);
                boxes[i].Size = new Size(222, 20);
                boxes[i].TabIndex = i * 2 + 1;
            }
            channel.Name = "channel";
            description.Name = "description";
            password.Name = "password";
            networks.Name = "networks";
            folder.Name = "folder";
            // 
            // autojoin
            // 
            autojoin.AutoSize = true;
            autojoin.Location = new Point(100, 148);
            autojoin.Name = "autojoin";
            autojoin.TabIndex = 10;
            // 
            // minimize
            // 
            minimize.AutoSize = true;
            minimize.Location = new Point(210, 148);
            minimize.Name = "minimize";
            minimize.TabIndex = 11;
            // 
            // button1
            // 
            button1.Location = new Point(166, 178);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 12;
            button1.Click += SaveClick;
            // 
            // button2
            // 
            button2.Location = new Point(247, 178);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 13;
            button2.Click += CancelClick;
            // 
            // AddEditFavorite
            // 
            AcceptButton = button1;
            CancelButton = button2;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(334, 213);
            Controls.AddRange(labels);
            Controls.AddRange(boxes);
            Controls.Add(autojoin);
            Controls.Add(minimize);
            Controls.Add(button1);
            Controls.Add(button2);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
