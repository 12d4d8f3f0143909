/*
 * A settings tab that keeps two file-type lists and shows one of them in a single editable list
 * box. The method combo decides which list is shown: entry 1 uses the accept list, entry 2 uses
 * the ignore list, and entry 0 disables the list and its buttons. Changing the method refills the
 * box through UpdateFiletypes. The Add, Remove and Reset buttons change both the box and the list
 * behind the current method. Callers fill and read the lists by reference through DccAcceptList
 * and DccIgnoreList, so after filling them they must call UpdateFiletypes for the box to show
 * them.
 */
namespace ZensaLix.GUI.OptionPanels.DccTabs
{
    using System;
    using System.Collections.Generic;
    using Controls;
    using Properties;

    internal partial class DccIgnore : Controls.NewTabControl.Tab
    {
        /// <summary>
        /// Backing store for method index 1. It is readonly and handed out by reference, so callers
        /// and this tab always work on the same list object.
        /// </summary>
        private readonly System.Collections.Generic.List<string> dccAccept = new System.Collections.Generic.List<string>();
        private readonly System.Collections.Generic.List<string> dccIgnore = new System.Collections.Generic.List<string>();

        internal DccIgnore()
        {
            AutoScroll = true;
            this.InitializeComponent();

            this.label2.Text = string.Format("{0}:", Language.Method);
            this.label3.Text = string.Format("{0}:", Language.FileType);
            this.button7.Text = Language.Add;
            this.button8.Text = Language.Remove;
            this.button9.Text = Language.Reset;
            this.turnBackIgnore.Text = Language.TurnIgnoreBackOnIn;
            this.turnBackIgnoreMins.Suffix = Language.mins;

            this.button7.Click += this.AddFiletype;
            this.button8.Click += this.RemoveFiletype;
            this.button9.Click += this.ResetFiletypes;
            this.dccIgnoreFileTypes.Sorted = true;

            this.dccIgnoreMethod.Items.Add(Language.Disable);
            this.dccIgnoreMethod.Items.Add(Language.AcceptOnly);
            this.dccIgnoreMethod.Items.Add(Language.IgnoreOnly);

            // Index 0 is the Disable entry, so the list and its three buttons are usable only in
            // the two filtering modes.
            this.dccIgnoreMethod.SelectedIndexChanged += (a, b) =>
            {
                this.dccIgnoreFileTypes.Enabled = this.dccIgnoreMethod.SelectedIndex != 0;
                this.button7.Enabled = this.dccIgnoreMethod.SelectedIndex != 0;
                this.button8.Enabled = this.dccIgnoreMethod.SelectedIndex != 0;
                this.button9.Enabled = this.dccIgnoreMethod.SelectedIndex != 0;
                this.UpdateFiletypes();
            };

            this.turnBackIgnore.CheckedChanged += (a, b) =>
            {
                this.turnBackIgnoreMins.Enabled = this.turnBackIgnore.Checked;
            };
            // The handler runs only when Checked changes, so the starting state of the minutes box
            // is set here to match an unchecked box.
            this.turnBackIgnoreMins.Enabled = false;
        }

        /// <summary>
        /// DCC Accept list
        /// </summary>
        internal List<string> DccAcceptList
        { get { return this.dccAccept; } }

        /// <summary>
        /// DCC Ignore list
        /// </summary>
        internal List<string> DccIgnoreList
        { get { return this.dccIgnore; } }

        internal CustomComboBox DccIgnoreMethod
        { get { return this.dccIgnoreMethod; } }

        internal CustomCheckBox TurnBackIgnore
        { get { return this.turnBackIgnore; } }

        internal CustomNumeric TurnBackIgnoreMins
        { get { return this.turnBackIgnoreMins; } }

        /// <summary>
        /// Rebuilds the box from scratch by copying the list that matches the method index, in list
        /// order. For index 0, or -1 when nothing is selected, the box is left empty. Because the
        /// box is Sorted, it shows entries alphabetically whatever their order in the list.
        /// </summary>
        internal void UpdateFiletypes()
        {
            this.dccIgnoreFileTypes.Items.Clear();
            switch (this.dccIgnoreMethod.SelectedIndex)
            {
                case 1:
                    for (var i = 0; i < this.dccAccept.Count; i++)
                    {
                        this.dccIgnoreFileTypes.Items.Add(this.dccAccept[i]);
                    }
                    break;
                case 2:
                    for (var i = 0; i < this.dccIgnore.Count; i++)
                    {
                        this.dccIgnoreFileTypes.Items.Add(this.dccIgnore[i]);
                    }
                    break;
            }
        }

        private void AddFiletype(object sender, EventArgs e)
        { 
            // Commas are stripped because the default lists are stored comma-separated. For
            // example, " .exe, " becomes ".exe".
            var newFileType = this.dccIgnoreFileTypes.Text.Replace(",", string.Empty).Trim();
            // The duplicate check is an exact string match against the box items, so ".EXE" and
            // ".exe" are both accepted.
            if (string.IsNullOrEmpty(newFileType) || this.dccIgnoreFileTypes.Items.Contains(newFileType)) return;
            this.dccIgnoreFileTypes.Items.Add(newFileType);
            this.dccIgnoreFileTypes.SelectedItem = newFileType;
            this.dccIgnoreFileTypes.Text = string.Empty;
            if (this.dccIgnoreMethod.SelectedIndex == 1)
            {
                if (!this.dccAccept.Contains(newFileType))
                    this.dccAccept.Add(newFileType);
            }
            else if (this.dccIgnoreMethod.SelectedIndex == 2)
            {
                if (!this.dccIgnore.Contains(newFileType))
                    this.dccIgnore.Add(newFileType);
            }
        }

        private void RemoveFiletype(object sender, EventArgs e)
        { 
            // Uses the same normalization as AddFiletype, so the typed text matches the stored
            // form.
            var typeToDelete = this.dccIgnoreFileTypes.Text.Replace(",", string.Empty).Trim();
            if (string.IsNullOrEmpty(typeToDelete)) return;
            if (!this.dccIgnoreFileTypes.Items.Contains(typeToDelete)) return;
            this.dccIgnoreFileTypes.Items.Remove(typeToDelete);
            if (this.dccIgnoreMethod.SelectedIndex == 1)
            {
                if (this.dccAccept.Contains(typeToDelete))
                    this.dccAccept.Remove(typeToDelete);
            }
            else if (this.dccIgnoreMethod.SelectedIndex == 2)
            {
                if (this.dccIgnore.Contains(typeToDelete))
                    this.dccIgnore.Remove(typeToDelete);
            }
        }

        private void ResetFiletypes(object sender, EventArgs e)
        {
            // Reset replaces only the list for the current method, and index 0 does nothing. The
            // other list keeps its entries.
            switch (this.dccIgnoreMethod.SelectedIndex)
            {
                case 1:
                    this.dccAccept.Clear();
                    // RemoveEmptyEntries drops the empty pieces left by doubled or trailing
                    // commas. Entries are not trimmed.
                    this.dccAccept.AddRange(Resources.DccAccept.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                    this.UpdateFiletypes();
                    break;
                case 2:
                    this.dccIgnore.Clear();
                    this.dccIgnore.AddRange(Resources.DccIgnore.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                    this.UpdateFiletypes();
                    break;
            }
        }
    }
}
