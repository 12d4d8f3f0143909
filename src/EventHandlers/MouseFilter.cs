/*
 * Application-wide message filter that sees Windows messages before any control does; returning
 * true swallows a message. It records the LParam of the last key-up and key-down as decimal text.
 * It lets Alt+drag move a borderless main form, and shows or hides the menubar in full screen by
 * cursor position. It sends wheel input to the control under the cursor or scrolls drop-down
 * menus, maps the extra mouse buttons to window switching, and toggles the menubar with a lone
 * Alt.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using ZensaLix.IRC;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Utils;
using ZensaLix.GUI.Controls;
using System.Reflection;

namespace ZensaLix.EventHandlers
{
	internal sealed class MouseFilter : IMessageFilter
	{
		private static Point lastLocation = Point.Empty;
		private static DockStyle dockStyle = DockStyle.None;
		private const int GripSize = 20;

		#region Internal
		/// <summary>
		/// Both are overwritten by PreFilterMessage for each key message before the switch runs.
		/// </summary>
		internal static string LastLparamUp = string.Empty;
		internal static string LastLparamDown = string.Empty;
		#endregion

		public bool PreFilterMessage(ref Message m)
		{
			if (m.Msg == 257 || m.Msg == 261) // WM_KEYUP, WM_SYSKEYUP
			{
				// The key LParam is stored as an unsigned decimal. A value with bit 31 set, such
				// as int -1073741823, becomes 3221225473. The value is read as 64 bits and
				// truncated, so the same result holds in a 64-bit process.
				try { LastLparamUp = ((uint)m.LParam.ToInt64()).ToString(); }
				catch { /* ignore errors in casts*/ }
			}

			if (m.Msg == NativeMethods.WM_KEYDOWN || m.Msg == NativeMethods.WM_SYSKEYDOWN)
			{
				try { LastLparamDown = ((uint)(int)m.LParam).ToString(); }
				catch { /* ignore errors in casts*/ }
			}

			switch (m.Msg)
			{
				case 513: // WM_LBUTTONDOWN
					// Alt+left click on a borderless, non-fullscreen main form is resent as a
					// non-client click on the caption (HTCAPTION), so the window system drags the
					// form; returning true swallows the original click.
					if (!Options.Options.MainForm.FullScreen && WindowOptions.BorderHidden && (Control.ModifierKeys == Keys.Alt))
					{
						NativeMethods.SendMessage(Options.Options.MainForm.Handle, WindowsMessages.WM_NCLBUTTONDOWN, NativeMethods.HTCAPTION, 0);
						return true;
					}
					return false;
				case WindowsMessages.WM_MOUSEMOVE:
					// In full screen, while MetaShowMenubar is off, the screen cursor position is
					// checked against the edge of the panel that holds the menubar. Touching that
					// edge shows the bar, and moving farther than its height or width hides it
					// unless it has focus; AutoHide always follows Visible.
					if (Options.Options.MainForm.FullScreen && !Menubar.MetaShowMenubar)
					{
						Point tPos = Control.MousePosition;
						// handle top placement of menubar
						if (Options.Options.MainForm.ToolStripPanelTop.Controls.Contains(Options.Options.MainForm.Menubar))
						{
							if ((tPos.Y < 1) && (!Options.Options.MainForm.Menubar.Visible))
							{
								Options.Options.MainForm.Menubar.Visible = true;
								Options.Options.MainForm.Menubar.AutoHide = Options.Options.MainForm.Menubar.Visible;
							}
							else if ((tPos.Y > Options.Options.MainForm.Menubar.Height) && (Options.Options.MainForm.Menubar.Visible) && !(Options.Options.MainForm.Menubar.ContainsFocus || Options.Options.MainForm.Menubar.Focused))
							{
								Options.Options.MainForm.Menubar.Visible = false;
								Options.Options.MainForm.Menubar.AutoHide = Options.Options.MainForm.Menubar.Visible;
							}
						}

						// handle left placement of menubar
						else if (Options.Options.MainForm.ToolStripPanelLeft.Controls.Contains(Options.Options.MainForm.Menubar))
						{
							if ((tPos.X < 1) && (!Options.Options.MainForm.Menubar.Visible))
							{
								Options.Options.MainForm.Menubar.Visible = true;
								Options.Options.MainForm.Menubar.AutoHide = Options.Options.MainForm.Menubar.Visible;
							}
							else if ((tPos.X > Options.Options.MainForm.Menubar.Width) && (Options.Options.MainForm.Menubar.Visible) && !(Options.Options.MainForm.Menubar.ContainsFocus || Options.Options.MainForm.Menubar.Focused))
							{
								Options.Options.MainForm.Menubar.Visible = false;
								Options.Options.MainForm.Menubar.AutoHide = Options.Options.MainForm.Menubar.Visible;
							}
						}

						// handle right placement of menubar
						else if (Options.Options.MainForm.ToolStripPanelRight.Controls.Contains(Options.Options.MainForm.Menubar))
						{
							// Right edge example: with a form 1920 wide, the bar appears at X >=
							// 1919 and, if it is 60 wide, hides again once X < 1860.
							if ((tPos.X >= (Options.Options.MainForm.Width - 1)) && (!Options.Options.MainForm.Menubar.Visible))
							{
								Options.Options.MainForm.Menubar.Visible = true;
								Options.Options.MainForm.Menubar.AutoHide = Options.Options.MainForm.Menubar.Visible;
							}
							else if ((tPos.X < (Options.Options.MainForm.Width - Options.Options.MainForm.Menubar.Width)) && (Options.Options.MainForm.Menubar.Visible) && !(Options.Options.MainForm.Menubar.ContainsFocus || Options.Options.MainForm.Menubar.Focused))
							{
								Options.Options.MainForm.Menubar.Visible = false;
								Options.Options.MainForm.Menubar.AutoHide = Options.Options.MainForm.Menubar.Visible;
							}
						}

						// handle bottom placement of menubar
						else if (Options.Options.MainForm.ToolStripPanelBottom.Controls.Contains(Options.Options.MainForm.Menubar))
						{
							if ((tPos.Y >= (Options.Options.MainForm.Height - 1)) && (!Options.Options.MainForm.Menubar.Visible))
							{
								Options.Options.MainForm.Menubar.Visible = true;
								Options.Options.MainForm.Menubar.AutoHide = Options.Options.MainForm.Menubar.Visible;
							}
							else if ((tPos.Y < (Options.Options.MainForm.Height - Options.Options.MainForm.Menubar.Height)) && (Options.Options.MainForm.Menubar.Visible) && !(Options.Options.MainForm.Menubar.ContainsFocus || Options.Options.MainForm.Menubar.Focused))
							{
								Options.Options.MainForm.Menubar.Visible = false;
								Options.Options.MainForm.Menubar.AutoHide = Options.Options.MainForm.Menubar.Visible;
							}
						}
					}
					break;
				case WindowsMessages.WM_MOUSEWHEEL:
					// The wheel LParam holds the cursor's screen position, X in the low 16 bits
					// and Y in the high bits, so the target is the window under the cursor rather
					// than the focused one.
					IntPtr pWnd = NativeMethods.WindowFromPoint(new Point(m.LParam.ToInt32() & 0xFFFF, m.LParam.ToInt32() >> 16));
					Control wndToCtrl = Control.FromHandle(pWnd);
					if (wndToCtrl is ToolStripDropDown)
					{ // scroll drop down menus with the wheel
						// The wheel distance is the signed high word of WParam: one notch forward
						// gives 120, one notch back gives -120.
						int delta = (Int16)((uint)(long)m.WParam >> 16);
						// handle the delta
						handleDelta(wndToCtrl as ToolStripDropDown, delta);
					}
					else if (pWnd != IntPtr.Zero && pWnd != m.HWnd && wndToCtrl != null)
					{
						// A wheel over a line-number strip is redirected to its rich text box, so
						// the text itself scrolls.
						LineNumbers lblNums = wndToCtrl as LineNumbers;
						if (lblNums != null)
						{
							CustomRichTextBox ctrb = lblNums.CustomRichTextBox;
							if (ctrb != null)
								pWnd = ctrb.Handle;
						}
						// forward the wheel to the control under the mouse
						try { NativeMethods.SendMessage(pWnd, m.Msg, m.WParam, m.LParam); }
						catch { }
						// The wheel is resent and the original swallowed only when the window
						// under the cursor is a managed control other than the message's own
						// target; in all other cases it passes on normally.
						return true;
					}
					break;
				case 524: //WM_XBUTTONUP
					int highWord = (m.WParam.ToInt32() >> 16) & 0xFFFF; // hi-order word is the x-button that was pressed
					if (highWord == 2) // xbutton-2
					{
						// The held modifiers plus the X button form a MouseKeyTypes value, which
						// is compared with the global mouse shortcuts in a fixed order; the first
						// equal one acts and swallows the release, and with no match the message
						// passes.
						Shortcuts.MouseKeyTypes mk = Shortcuts.TextMouseToKeys((Control.ModifierKeys & Keys.Control) == Keys.Control, (Control.ModifierKeys & Keys.Alt) == Keys.Alt,
							(Control.ModifierKeys & Keys.Shift) == Keys.Shift, false, false, true, false);
						if (Shortcuts.MouseShortcuts[Shortcuts.MouseShortcutsEnum.GlobalNext] == mk)
						{
							WindowControl.ActivateNextChild(true, true, false, false, false, false);
							return true;
						}
						if (Shortcuts.MouseShortcuts[Shortcuts.MouseShortcutsEnum.GlobalNextMin] == mk)
						{
							WindowControl.ActivateNextChild(true, false, false, false, false, false);
							return true;
						}
						if (Shortcuts.MouseShortcuts[Shortcuts.MouseShortcutsEnum.GlobalNextCycle] == mk)
						{
							WindowControl.ActivateNextCycleChild(true, false);
							return true;
						}
						if (Shortcuts.MouseShortcuts[Shortcuts.MouseShortcutsEnum.GlobalNextCycleMin] == mk)
						{
							WindowControl.ActivateNextCycleChild(true, true);
							return true;
						}
					}
					else if (highWord == 1) // xbutton-1
					{
						Shortcuts.MouseKeyTypes mk = Shortcuts.TextMouseToKeys((Control.ModifierKeys & Keys.Control) == Keys.Control, (Control.ModifierKeys & Keys.Alt) == Keys.Alt,
							(Control.ModifierKeys & Keys.Shift) == Keys.Shift, false, false, false, true);
						if (Shortcuts.MouseShortcuts[Shortcuts.MouseShortcutsEnum.GlobalPrev] == mk)
						{
							WindowControl.ActivateNextChild(false, true, false, false, false, false);
							return true;
						}
						if (Shortcuts.MouseShortcuts[Shortcuts.MouseShortcutsEnum.GlobalPrevMin] == mk)
						{
							WindowControl.ActivateNextChild(false, false, false, false, false, false);
							return true;
						}
						if (Shortcuts.MouseShortcuts[Shortcuts.MouseShortcutsEnum.GlobalPrevCycle] == mk)
						{
							WindowControl.ActivateNextCycleChild(false, false);
							return true;
						}
						if (Shortcuts.MouseShortcuts[Shortcuts.MouseShortcutsEnum.GlobalPrevCycleMin] == mk)
						{
							WindowControl.ActivateNextCycleChild(false, true);
							return true;
						}
					}
					break;
				case 523:
					// Each X-button press is swallowed, and actions come only from the release
					// handled above.
					return true; // WM_XBUTTONDOWN
				case NativeMethods.WM_SYSKEYDOWN:
					// GetKeyState returns a negative value while a key is down, so each "> -1"
					// test requires that key to be up. A lone Alt press only turns AutoHide off,
					// and the matching release below flips the menubar.
					if ((m.WParam.ToInt32() & 0xFFFF) == 0x12) //VK_MENU // ALT only
						if (NativeMethods.GetKeyState(131072) > -1 && NativeMethods.GetKeyState(0xA2) > -1 && //VK_LCONTROL
							NativeMethods.GetKeyState(0xA3) > -1 && NativeMethods.GetKeyState(65536) > -1 && //VK_RCONTROL
							NativeMethods.GetKeyState(0xA0) > -1 && NativeMethods.GetKeyState(0xA1) > -1) //VK_LSHIFT, VK_RSHIFT
							if (!Menubar.MetaShowMenubar || Options.Options.MainForm.FullScreen)
								Options.Options.MainForm.Menubar.AutoHide = false;
					return false;
				case 261: // WM_SYSKEYUP
					if ((m.WParam.ToInt32() & 0xFFFF) == 0x12) //VK_MENU // ALT only
						if (NativeMethods.GetKeyState(131072) > -1 && NativeMethods.GetKeyState(0xA2) > -1 && //VK_LCONTROL
							NativeMethods.GetKeyState(0xA3) > -1 && NativeMethods.GetKeyState(65536) > -1 && //VK_RCONTROL
							NativeMethods.GetKeyState(0xA0) > -1 && NativeMethods.GetKeyState(0xA1) > -1) //VK_LSHIFT, VK_RSHIFT
							if (!Menubar.MetaShowMenubar || Options.Options.MainForm.FullScreen)
							{
								// Each lone Alt release toggles visibility, with AutoHide
								// following it; returning false still lets the key reach the
								// window.
								Options.Options.MainForm.Menubar.Visible = !Options.Options.MainForm.Menubar.Visible;
								Options.Options.MainForm.Menubar.AutoHide = Options.Options.MainForm.Menubar.Visible;
							}
					return false;
			}
			return false;
		}

		/// <summary>
		/// Binds ToolStrip's non-public ScrollInternal once, so each wheel message calls a delegate
		/// instead of using reflection. Null where the runtime's ToolStrip has no such method (Mono).
		/// </summary>
		private static readonly Action<ToolStrip, int> ScrollInternal = typeof(ToolStrip).GetMethod("ScrollInternal", BindingFlags.NonPublic | BindingFlags.Instance) is MethodInfo scroll ? (Action<ToolStrip, int>)Delegate.CreateDelegate(typeof(Action<ToolStrip, int>), scroll) : null;

		private void handleDelta(ToolStripDropDown ts, int delta)
		{
			// Nothing is scrolled in an empty menu, or when the first item starts below the top
			// and the last ends above the bottom, so every item already fits.
			if (ts.Items.Count == 0) return;
			ToolStripItem fist = ts.Items[0];
			ToolStripItem last = ts.Items[ts.Items.Count - 1];

			if (last.Bounds.Bottom < ts.Height && fist.Bounds.Top > 0) return;

			// convert to reasonable speed
			delta /= -4;

			// ensure it's still within reason
			if (delta < 0) // top scroll
			{
				// Dividing by -4 flips the sign and slows the step, so 120 becomes -30 (items move
				// down). Steps up are capped so the first item stops 9 pixels below the top: with
				// first Top at -20, -20 + 30 = 10 > 9, so delta becomes -29.
				if (fist.Bounds.Top - delta > 9)
					delta = fist.Bounds.Top - 9;
			}
			else if (delta > 0) // bottom scroll
			{
				// Steps down are capped at the last item's bottom minus the menu height plus 9: a
				// Bottom of 310 in a 300-high menu allows at most 19.
				if (delta > last.Bounds.Bottom - ts.Height + 9)
					delta = last.Bounds.Bottom - ts.Height + 9;
			}
			// A step capped to zero makes no call, and exceptions from the bound ScrollInternal
			// are ignored.
			if (delta != 0) try { ScrollInternal(ts, delta); } catch { }
		}

		private static void ResetCursor()
		{
			if ((Options.Options.MainForm.Cursor == Cursors.SizeWE) || (Options.Options.MainForm.Cursor == Cursors.SizeNESW) || (Options.Options.MainForm.Cursor == Cursors.SizeNS) || (Options.Options.MainForm.Cursor == Cursors.SizeNWSE))
				Options.Options.MainForm.Cursor = Cursors.Default;
		}
	}
}
