using System.Collections.Generic;

namespace ZensaLix.Plugins.InterfacesV2
{
    public class NicklistWrapper : ZensaLix.Plugins.ApiV2.Interfaces.INicklist
    {
        /// <summary>
        /// Only the window name is kept, so every read resolves the window afresh.
        /// </summary>
        private readonly string name;

        public NicklistWrapper(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// The nicklist for this window, or null if not available
        /// </summary>
        private GUI.Controls.NicklistBox Nicklist
        {
            get
            {
                // A closed or nicklist-less window yields null here, not a stale control.
                var window = IRC.Client.WindowControl.GetFormWindow(name);
                if (window == null || window.Nicklist == null)
                {
                    return null;
                }
                return window.Nicklist;
            }
        }

        /// <summary>
        /// List of nicks currently selected in this nicklist or empty list
        /// </summary>
        public List<string> SelectedNicks
        {
            get
            {
                if (Nicklist == null)
                {
                    return new List<string>();
                }
                return Nicklist.SelectedNicks;
            }
        }

        /// <summary>
        /// List of all nicks currently in this nicklist or empty list
        /// </summary>
        public List<string> Nicks
        {
            get
            {
                // A new list on each call, so callers never hold the control's item collection.
                var nicks = new List<string>();
                if (Nicklist == null)
                {
                    return nicks;
                }
                // Nicklist is resolved again on every access, so the count and each item each
                // repeat the window lookup.
                for (int i = 0; i < Nicklist.Items.Count; i++)
                {
                    nicks.Add(Nicklist.Items[i].Text);
                }
                return nicks;
            }
        }
    }
}
