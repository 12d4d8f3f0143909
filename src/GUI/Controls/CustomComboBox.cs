/*
 * Combobox base that adds theme-colored item drawing, a read-only mode, a context menu rebuilt on
 * each opening, and length-limited pasting for topic text. When a Server is set before the handle
 * is created, OnHandleCreated subclasses the inner edit window so paste messages reach DoPaste,
 * which trims clipboard text to the server's topic length. In dark mode WndProc supplies a cached
 * GDI brush for the background, which Dispose frees. After painting owner-drawn styles it also
 * redraws the borders. Subclasses that set IsCustomDrawn take over item painting, and CustomMenu
 * must be called to install the context menu.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ZensaLix.IRC.Core;
using ZensaLix.Options;

namespace ZensaLix.GUI.Controls
{
    /// <summary>
    /// Custom Combobox that respects dark mode and has a readonly mode.
    /// </summary>
    internal class CustomComboBox : ComboBox
    {
        /// <summary>
        /// Must be set before the handle is created for paste limiting to be hooked; DoPaste reads
        /// its Encoding and TopicLength.
        /// </summary>
        private Server server;
        private bool readOnly;
        private ComboboxTextbox comboboxTextbox;
        /// <summary>
        /// When true, the DrawItem handler here does nothing, so a subclass's own drawing is the
        /// only painting.
        /// </summary>
        private bool isCustomDrawn;
        /// <summary>
        /// Native brush returned for the background message in dark mode; recreated only when
        /// BackColor changes and deleted in Dispose.
        /// </summary>
        private IntPtr backBrush;
        private int backBrushColor;

        [DllImport("gdi32.dll")]
        internal static extern IntPtr CreateSolidBrush(int color);

        [DllImport("gdi32.dll")]
        internal static extern int SetBkColor(IntPtr hdc, int color);

        internal CustomComboBox()
        {
            if (DesignMode || LicenseManager.UsageMode == LicenseUsageMode.Designtime)
            {
                return;
            }

            // Subscribed as an event rather than overriding OnDrawItem, so subclass overrides
            // still run and this handler steps aside through isCustomDrawn.
            DrawItem += OnDrawItem;
        }

        public bool IsCustomDrawn
        {
            get => isCustomDrawn;
            set => isCustomDrawn = value;
        }

        private void OnDrawItem(object sender, DrawItemEventArgs e)
        {
            if (DesignMode || LicenseManager.UsageMode == LicenseUsageMode.Designtime || isCustomDrawn)
            {
                return;
            }

            // Hot-tracked items get the same highlight as selected ones.
            var selected = (e.State & DrawItemState.Selected) == DrawItemState.Selected ||
                (e.State & DrawItemState.HotLight) == DrawItemState.HotLight;
            // disabled is true for disabled items, which get ControlLightLight text.
            var disabled = (e.State & DrawItemState.Disabled) == DrawItemState.Disabled;
            using (var brush = new SolidBrush(selected ? ThemeColors.Highlight : ThemeColors.Window))
            {
                e.Graphics.FillRectangle(brush, e.Bounds);
            }

            // The background is filled even for a negative index, but there is no text to draw.
            if (e.Index < 0)
            {
                return;
            }

            var bounds = e.Bounds;
            bounds.X += 2;
            bounds.Y += 2;
            bounds.Width -= 2;
            bounds.Height -= 2;
            if (Items.Count > 0 && e.Index < Items.Count)
            {
                using (var brush = new SolidBrush(disabled ? ThemeColors.ControlLightLight :
                    selected ? ThemeColors.HighlightText : ThemeColors.WindowText))
                {
                    e.Graphics.DrawString(GetItemText(Items[e.Index]), Font, brush, bounds);
                }
            }

            bounds = e.Bounds;
            bounds.X += 1;
            bounds.Y += 1;
            bounds.Width -= 2;
            bounds.Height -= 2;
            if ((e.State & DrawItemState.Focus) == DrawItemState.Focus)
            {
                ControlPaint.DrawFocusRectangle(e.Graphics, bounds);
            }
        }

        internal Server Server
        {
            set => server = value;
        }

        internal bool ReadOnly
        {
            get => readOnly;
            set
            {
                if (readOnly == value)
                {
                    return;
                }

                if (value)
                {
                    BackColor = ThemeColors.Control;
                }
                else
                {
                    BackColor = ThemeColors.ControlLightLight;
                }
                readOnly = value;
                // The flag is stored before enumerating because the callback reads readOnly to
                // choose the value sent to each child window.
                NativeMethods.EnumChildWindowsCallBack enumChildProc = EnumChildWindowsCallBackFunction;
                NativeMethods.EnumChildWindows(Handle, enumChildProc, IntPtr.Zero);
            }
        }

        internal void DoPaste()
        {
            // Returns when the text already fills the topic length. This guarantees limit is at
            // least 1 below, so the trimming loop ends at the latest with an empty string of 0
            // bytes.
            if (server.Encoding.GetByteCount(Text) >= server.TopicLength)
            {
                return;
            }

            var text = Utils.ClipBoard.GetAll();
            var byteCount = server.Encoding.GetByteCount(text);
            if (byteCount == 0)
            {
                return;
            }

            // Bytes are counted over the whole current text, including any selection the paste
            // will replace. Example: TopicLength 10, current text 7 bytes and clipboard "abcde" in
            // a one-byte encoding give limit 3, so "abc" is pasted.
            var currentLength = server.Encoding.GetByteCount(Text);
            var limit = server.TopicLength - currentLength;
            if (byteCount > limit)
            {
                // Drops one character at a time from the end and recounts, since the bytes per
                // character depend on the encoding.
                while (byteCount > limit)
                {
                    text = text.Substring(0, text.Length - 1);
                    byteCount = server.Encoding.GetByteCount(text);
                    limit = server.TopicLength - currentLength;
                }
            }

            SelectedText = text;
        }

        internal void CustomMenu()
        {
            ContextMenuStrip = new CustomContextMenu();
            ContextMenuStrip.Opening += ContextMenuStripOnOpening;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            // Without a server there is no length to limit pastes against, so the edit window is
            // not hooked.
            if (server == null)
            {
                return;
            }

            // A recreated handle means a new edit window; the old subclass is released before the
            // new one is hooked.
            comboboxTextbox?.DestroyHandle();

            // Only editable styles have an EDIT child; with DropDownList nothing is found and no
            // hook is made.
            var hwnd = NativeMethods.FindWindowEx(Handle, IntPtr.Zero, "EDIT", null);
            if (hwnd != IntPtr.Zero)
            {
                comboboxTextbox = new ComboboxTextbox(this);
                comboboxTextbox.AssignHandle(hwnd);
            }
        }

        protected override void WndProc(ref Message m)
        {
            // WM_MOUSEWHEEL - when not focused inside the options window, pass the wheel on to the options panel
            if (m.Msg == WindowsMessages.WM_MOUSEWHEEL && !Focused && Options.Options.MainForm.OptionsForm != null && FindForm() == Options.Options.MainForm.OptionsForm)
            {
                NativeMethods.SendMessage(Options.Options.MainForm.OptionsForm.Panel2.Handle, m.Msg, m.WParam, m.LParam);
                return;
            }

            // Message 0x138 carries a device context in WParam. In dark mode its background color
            // is set to BackColor and the cached brush is returned as the result, and the base
            // handler is not called.
            if (m.Msg == 0x138 && ThemeColors.DarkModeEnabled)
            {
                SetBkColor(m.WParam, ColorTranslator.ToWin32(BackColor));
                var color = ColorTranslator.ToWin32(BackColor);
                // Example: BackColor changing from black to dark gray deletes the black brush and
                // creates a gray one; an unchanged color reuses the existing brush.
                if (backBrush == IntPtr.Zero || backBrushColor != color)
                {
                    if (backBrush != IntPtr.Zero)
                    {
                        NativeMethods.DeleteObject(backBrush);
                    }

                    backBrush = CreateSolidBrush(color);
                    backBrushColor = color;
                }

                m.Result = backBrush;
                return;
            }

            base.WndProc(ref m);

            // After the base handles message 0xF in owner-drawn modes, the borders are painted
            // over directly on the window.
            if (m.Msg == 0xF && DrawMode != DrawMode.Normal)
            {
                // colored border for owner drawn
                using (var g = Graphics.FromHwnd(Handle))
                {
                    if (DropDownStyle == ComboBoxStyle.Simple)
                    {
                        g.Clear(BackColor);
                    }

                    // A 4-pixel BackColor pen covers the native border. For DropDown an 8-pixel
                    // pen, and for DropDownList a 4-pixel pen, also covers the area left of a
                    // scroll-bar width at the right. A 1-pixel ControlLightLight outline is then
                    // drawn on top.
                    using (var pen = new Pen(BackColor, 4f))
                    {
                        g.DrawRectangle(pen, 0, 0, Width, Height);
                    }

                    if (DropDownStyle == ComboBoxStyle.DropDownList || DropDownStyle == ComboBoxStyle.DropDown)
                    {
                        using (var pen = new Pen(BackColor, DropDownStyle == ComboBoxStyle.DropDown ? 8 : 4))
                        {
                            g.DrawRectangle(pen, 0, 0, ClientRectangle.Width - 
                                SystemInformation.VerticalScrollBarWidth, ClientRectangle.Height);
                        }
                    }

                    using (var pen = new Pen(ThemeColors.ControlLightLight))
                    {
                        g.DrawRectangle(pen, 0, 0, Width, Height);
                    }
                }
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Ctrl+A selects all the text, and the key press is suppressed so the control does not
            // process it further.
            if (e.Modifiers == Keys.Control && e.KeyCode == Keys.A)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                SelectAll();
            }

            base.OnKeyDown(e);
        }

        protected override void Dispose(bool disposing)
        {
            // Freed whether disposing is true or false, because a GDI handle is not released by
            // the garbage collector.
            if (backBrush != IntPtr.Zero)
            {
                NativeMethods.DeleteObject(backBrush);
                backBrush = IntPtr.Zero;
            }

            base.Dispose(disposing);
        }

        private bool EnumChildWindowsCallBackFunction(IntPtr hwnd, IntPtr lparam)
        {
            // Returning false stops the enumeration; returning true moves on to the next child.
            if (hwnd == IntPtr.Zero)
            {
                return false;
            }

            // Message 0xCF is sent with 1 when read-only and 0 when editable.
            var b = readOnly ? new IntPtr(1) : IntPtr.Zero;
            NativeMethods.SendMessage(hwnd, 0xCF, b, IntPtr.Zero);
            Invalidate();
            return true;
        }

        private void ContextMenuStripOnOpening(object sender, CancelEventArgs e)
        {
            // Rebuilt on each opening so the enabled states reflect the current selection,
            // clipboard and read-only flag.
            ContextMenuStrip.Items.Clear();

            var items = new System.Collections.Generic.List<ToolStripItem>();
            var handle = NativeMethods.GetWindow(Handle, 5); // GW_CHILD

            var tsiUndo = new CustomMenuItem
            {
                Text = Language.Undo,
                ShortcutKeyDisplayString = Properties.Resources.Ctrl_Z,
                Enabled = !readOnly && NativeMethods.SendMessage(handle, 0xC6, 0, 0) != 0 // EM_CANUNDO
            };
            tsiUndo.Click += (a, b) => NativeMethods.SendMessage(handle, 0x304, 0, 0); // WM_UNDO
            items.Add(tsiUndo);

            var tsiCut = new CustomMenuItem
            {
                Text = Language.Cut,
                ShortcutKeyDisplayString = Properties.Resources.Ctrl_Y,
                Enabled = !readOnly && SelectionLength > 0
            };
            tsiCut.Click += (a, b) =>
            {
                Utils.ClipBoard.Copy(SelectedText, false);
                SelectedText = string.Empty;
            };
            items.Add(tsiCut);

            var tsiCopy = new CustomMenuItem
            {
                Text = Language.Copy,
                ShortcutKeyDisplayString = Properties.Resources.Ctrl_C,
                Enabled = SelectionLength > 0
            };
            tsiCopy.Click += (a, b) => Utils.ClipBoard.Copy(SelectedText, false);
            items.Add(tsiCopy);

            var tsiPaste = new CustomMenuItem
            {
                Text = Language.Paste,
                ShortcutKeyDisplayString = Properties.Resources.Ctrl_V
            };
            try
            {
                // Clipboard access can throw; the item then keeps its default enabled state.
                tsiPaste.Enabled = !readOnly && Clipboard.ContainsText();
            }
            catch { }
            tsiPaste.Click += (a, b) => { SelectedText = Utils.ClipBoard.Get(new System.Collections.Generic.List<string> { "1" }); };
            items.Add(tsiPaste);

            var tsiDelete = new CustomMenuItem
            {
                Text = Language.Delete,
                ShortcutKeyDisplayString = Properties.Resources.Del,
                Enabled = !readOnly && SelectionLength > 0
            };
            tsiDelete.Click += (a, b) => SelectedText = string.Empty;
            items.Add(tsiDelete);

            items.Add(new ToolStripSeparator());

            var tsiSelectAll = new CustomMenuItem
            {
                Text = Language.SelectAll,
                ShortcutKeyDisplayString = Properties.Resources.Ctrl_A
            };
            tsiSelectAll.Click += (a, b) => SelectAll();
            items.Add(tsiSelectAll);

            ContextMenuStrip.Items.AddRange(items.ToArray());

            e.Cancel = false;
        }

        internal void SetDefaultDropDown(System.Collections.Generic.IList<string> items, string defaultText)
        {
            // When the caller's list is empty, the default is added to that list as well. Existing
            // Items are kept and the new ones appended. The text becomes the first item, or empty
            // when there is none.
            if (items.Count == 0 && !string.IsNullOrEmpty(defaultText))
            {
                items.Add(defaultText);
            }

            for (var i = 0; i < items.Count; i++)
            {
                Items.Add(items[i]);
            }

            Text = Items.Count > 0 ? Items[0].ToString() : string.Empty;
        }

        internal void UpdateHistory(System.Collections.Generic.IList<string> items, string text)
        {
            // Moves text to the front of both the caller's list and Items, keeping at most 10
            // entries in each. Example: [a, b, c] with text b becomes [b, a, c]; a new text pushes
            // out the 10th entry.
            if (items.Contains(text))
            {
                items.Remove(text);
            }

            items.Insert(0, text);
            while (items.Count > 10)
            {
                items.RemoveAt(items.Count - 1);
            }

            if (Items.Contains(text))
            {
                Items.Remove(text);
            }

            Items.Insert(0, text);
            while (Items.Count > 10)
            {
                Items.RemoveAt(Items.Count - 1);
            }

            Text = text;
        }

        internal class ComboboxTextbox : NativeWindow
        {
            /// <summary>
            /// Owner combobox whose DoPaste handles pastes into the edit window.
            /// </summary>
            private readonly CustomComboBox customComboBox;

            internal ComboboxTextbox(CustomComboBox customComboBox)
            {
                this.customComboBox = customComboBox;
            }

            protected override void WndProc(ref Message m)
            {
                // The native paste is swallowed, so only the text trimmed by DoPaste is inserted.
                if (m.Msg == 0x302 && customComboBox != null)  // WM_PASTE
                {
                    customComboBox.DoPaste();
                    return;
                }

                base.WndProc(ref m);
            }
        }
    }
}
