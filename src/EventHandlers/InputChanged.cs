/*
 * Handles key-down in a window's input editbox and turns some keys into window actions before the
 * box sees them. Checks run in a fixed order, and the first match sets Handled and
 * SuppressKeyPress and returns: Ctrl+A, then the global scroll and history shortcuts, then Up/Down
 * history stepping. Only keys that none of these take reach KeyBindings and the typing autoscroll.
 */
using System.Windows.Forms;

using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.EventHandlers
{
	internal static class InputChanged
	{
		internal static void Changed(object sender, KeyEventArgs e)
		{
			if (Tools.IsAltGrPressed) return;
			Editbox ebox = (Editbox)sender;
			if (ebox == null) return;
			FormWindow formWindow = (FormWindow)ebox.FindForm();
			if (formWindow == null || formWindow is ThemeManager || formWindow.Name == null) return;

			// handle Ctrl+A
			if (e.Modifiers == Keys.Control && e.KeyCode == Keys.A)
			{
				e.Handled = e.SuppressKeyPress = true;
				ebox.Select(0, ebox.Text.Length);
				return;
			}

			Shortcuts.GlobalShortcutsEnum handledSC = Shortcuts.FindShortcut(e.KeyData);

			switch (handledSC)
			{
				case Shortcuts.GlobalShortcutsEnum.PageDown:
					e.Handled = e.SuppressKeyPress = true;
					if (formWindow.TextView != null)
						formWindow.TextView.ScrollPageDown();
					return;
				case Shortcuts.GlobalShortcutsEnum.PageUp:
					e.Handled = e.SuppressKeyPress = true;
					if (formWindow.TextView != null)
						formWindow.TextView.ScrollPageUp();
					return;
				case Shortcuts.GlobalShortcutsEnum.AltUp:
					e.Handled = e.SuppressKeyPress = true;
					formWindow.HistoryUp();
					return;
				case Shortcuts.GlobalShortcutsEnum.AltDown:
					e.Handled = e.SuppressKeyPress = true;
					formWindow.HistoryDown();
					return;
			}

			// handle up arrow var line amount of 1
			if ((e.Modifiers == Keys.None && e.KeyData == Keys.Up && ebox.GetLineFromCharIndex(ebox.TextLength) + 1 < 2) ||
				// handle up arrow when user not in last remembered text position and cycle history
				(History.CycleHistory && e.Modifiers == Keys.None && e.KeyData == Keys.Up && ebox.GetLineFromCharIndex(ebox.SelectionStart) <= 0))
			{
				// Reached when the box holds a single line (the line index of the last character
				// plus one is below 2), or, with CycleHistory on, when the caret sits on the first
				// line; Up then steps back through history instead of moving the caret.
				e.Handled = e.SuppressKeyPress = true;
				formWindow.HistoryUp();
				return;
			}
			// handle down arrow var line amount of 1
			if ((e.Modifiers == Keys.None && e.KeyData == Keys.Down && ebox.GetLineFromCharIndex(ebox.TextLength) + 1 < 2) ||
				// handle down arrow when user not in last remembered text position and cycle history
				(History.CycleHistory && e.Modifiers == Keys.None && e.KeyData == Keys.Down && ebox.GetLineFromCharIndex(ebox.SelectionStart) >= ebox.WrappedLines.Count - 1))
			{
				// Same rule for Down: either a single-line box, or with CycleHistory on, the caret
				// on the last wrapped line (index WrappedLines.Count - 1).
				e.Handled = e.SuppressKeyPress = true;
				formWindow.HistoryDown();
				return;
			}
			KeyBindings.Check(formWindow, e, Shortcuts.ShortcutContext.Editbox);

			// autoscroll on typing above the top
			if (e.Modifiers == Keys.None && e.KeyCode != Keys.Tab && Messages.AutoScrollWhenTyping)
			{
				// Typing with no modifier, Tab excluded, while the text view is scrolled up jumps
				// it back to the bottom.
				TextView txtbox = formWindow.TextView;
				if (txtbox != null && !txtbox.IsBottom)
					formWindow.ScrollBottom(true);
			}
		}
	}
}
