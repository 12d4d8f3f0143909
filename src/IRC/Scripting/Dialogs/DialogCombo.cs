/*
 * A combo box that autocompletes from its own items, lets callers switch native scroll-bar styles,
 * and keeps the dropdown's horizontal extent at the widest item's width. The blockDid flag is true
 * while Text is assigned in code or the selected item changes, and false otherwise; other code
 * reads it through BlockDid. Only Add, Insert and Clear refresh the extent, so direct Items edits
 * leave it stale.
 */
using System;
using System.Windows.Forms;

namespace ZensaLix.IRC.Scripting.Dialogs
{
    /// <summary>
    /// An override to the Combobox to allow us to block onselected for doubleclick and to autocomplete
    /// </summary>
    internal sealed class DialogCombo : ComboBox
    {
        private const int WS_HSCROLL = 0x100000;
        private const int WS_VSCROLL = 0x200000;

        /// <summary>
        /// Read by CreateParams whenever the native handle is built.
        /// </summary>
        private bool vscroll;
        private bool hscroll;
        private bool blockDid;
        internal DialogCombo()
        {
            AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            AutoCompleteSource = AutoCompleteSource.ListItems;
        }
        public override string Text
        {
            get { return base.Text; }
            set
            {
                // Any handlers run during the base assignment see BlockDid as true.
                blockDid = true;
                base.Text = value;
                blockDid = false;
            }
        }

        internal bool Vscroll
        {
            set
            {
                vscroll = value;
                // Window styles come from CreateParams only at handle creation, so the handle must
                // be rebuilt for the change to show.
                RecreateHandle();
            }
        }
        internal bool Hscroll
        {
            set
            {
                hscroll = value;
                RecreateHandle();
            }
        }
        internal bool BlockDid
        {
            get { return blockDid; }
            set { blockDid = value; }
        }
        protected override void OnSelectedItemChanged(EventArgs e)
        {
            blockDid = true;
            base.OnSelectedItemChanged(e);
            blockDid = false;
        }

        /// <summary>
        /// Add the scrollbar styles
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                // Both bits are cleared first so that a false flag removes a style the base might
                // have set.
                cp.Style &= ~WS_HSCROLL;
                cp.Style &= ~WS_VSCROLL;
                if (hscroll)
                    cp.Style |= WS_HSCROLL;
                if (vscroll)
                    cp.Style |= WS_VSCROLL;
                return cp;
            }
        }
        internal void Add(string item)
        {
            Items.Add(item);
            if (hscroll)
                SetHorizontalExtent();
        }
        internal void Insert(int id, string item)
        {
            Items.Insert(id, item);
            if (hscroll)
                SetHorizontalExtent();
        }
        internal void Clear()
        {
            Items.Clear();
            if (hscroll)
                SetHorizontalExtent();
        }

        /// <summary>
        /// The extent is the widest item's pixel width, so items of 40 and 120 px give 120, and an
        /// empty list gives 0.
        /// </summary>
        private void SetHorizontalExtent()
        {
            if (!hscroll)
                return;
            int hzExtent = 0;
            foreach (var item in Items)
            {
                var s = TextRenderer.MeasureText(item.ToString(), Font);
                if (s.Width > hzExtent)
                    hzExtent = s.Width;
            }
            SetHorizontalExtent(hzExtent);
        }

        private void SetHorizontalExtent(int width)
        {
            // Reading Handle creates the native window if it does not exist yet.
            NativeMethods.SendMessage(Handle, NativeMethods.CB_SETHORIZONTALEXTENT, new IntPtr(width), IntPtr.Zero);
        }



    }
}
