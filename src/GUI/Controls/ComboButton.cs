/*
 * Click handlers for add and remove buttons whose Tag holds the CustomEditListBox they edit: add
 * puts the box's trimmed text at the top of its items, and remove deletes the selected item.
 */
namespace ZensaLix.GUI.Controls
{
    using System;

    internal static class ComboButton
    {
        internal static void CombobuttonAdd(object sender, EventArgs e)
        {
            var button = (CustomButton)sender;
            if (button == null)
            {
                return;
            }

            var list = (CustomEditListBox)button.Tag;
            // Blank text and text already in the list are ignored, so the list gets no empty or
            // duplicate entries.
            if (list == null || string.IsNullOrEmpty(list.Text.Trim()) || list.Items.Contains(list.Text.Trim()))
            {
                return;
            }

            list.Items.Insert(0, list.Text.Trim());
            list.Text = string.Empty;
            list.Focus();
        }

        internal static void CombobuttonRemove(object sender, EventArgs e)
        {
            var button = (CustomButton)sender;
            if (button == null)
            {
                return;
            }

            var list = (CustomEditListBox)button.Tag;
            if (list == null || list.SelectedIndex <= -1)
            {
                return;
            }

            list.Items.RemoveAt(list.SelectedIndex);
            list.Text = string.Empty;
        }
    }
}
