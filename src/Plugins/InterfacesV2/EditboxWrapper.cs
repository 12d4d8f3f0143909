/*
 * Gives plugins access to the edit box of one window, found by name. The box is looked up again on
 * every access. When the window or its editbox is gone, getters return empty text or 0, and
 * setters and Select do nothing.
 */
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.Plugins.ApiV2.Interfaces;

namespace ZensaLix.Plugins.InterfacesV2
{
    public class EditboxWrapper : IEditbox
    {
        private readonly string name;

        /// <summary>
        /// Internal, so only this assembly creates these wrappers. The name is the key passed to
        /// WindowControl.GetFormWindow.
        /// </summary>
        internal EditboxWrapper(string name)
        {
            this.name = name;
        }

        private Editbox Editbox
        {
            get
            {
                // Resolves the window each time instead of holding the control, so a closed window
                // simply reads as null.
                FormWindow formWindow = WindowControl.GetFormWindow(name);
                if (formWindow == null)
                    return null;
                else if (formWindow.Editbox == null)
                    return null;
                return formWindow.Editbox;
            }
        }

        public string Text
        {
            get => Editbox == null ? string.Empty : Editbox.Text;
            set
            {
                if (Editbox != null)
                    Editbox.Text = value;
            }
        }

        public int SelectionStart
        {
            get => Editbox == null ? 0 : Editbox.SelectionStart;
            set
            {
                if (Editbox != null)
                    Editbox.SelectionStart = value;
            }
        }

        public int SelectionLength
        {
            get => Editbox == null ? 0 : Editbox.SelectionLength;
            set
            {
                if (Editbox != null)
                    Editbox.SelectionLength = value;
            }
        }

        public string SelectedText
        {
            get => Editbox == null ? string.Empty : Editbox.SelectedText;
            set
            {
                if (Editbox != null)
                    Editbox.SelectedText = value;
            }
        }
        
        public void Select(int start, int length)
        {
            if (Editbox != null)
                Editbox.Select(start, length);
        }
    }
}
