/*
 * Routes keyboard input in the client's windows to actions. Down takes a form as sender. It first
 * lets a bare Escape close whatever search box, picker popup or secondary form is open. Next it
 * looks the key up in the shortcut table and runs the matching action, and any key not in the
 * table goes to a few special cases and then to KeyBindings.Check. KeyDownTags takes a text input
 * as sender and turns formatting shortcuts into inserted control codes, or opens the color and
 * emoticon popups beside the caret. The popups are kept in MainForm.ColorForm and
 * MainForm.EmoticonsForm, which both handlers read and close, and Down leaves the formatting
 * shortcuts unconsumed so that KeyDownTags can see them.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Docking;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Utils;
using Shortcuts = ZensaLix.Options.Shortcuts;

namespace ZensaLix.EventHandlers
{
    /// <summary>
    /// Holds no fields. The only shared state it touches is on Options.Options.MainForm and on the
    /// windows it is handed.
    /// </summary>
    internal static class GlobalKeyDown
    {
        /// <summary>
        /// When a stage handles a key it sets both Handled and SuppressKeyPress, so later handlers
        /// that check these flags skip the key and no KeyPress character follows. The stages run in
        /// a fixed order: the Escape closers, then the shortcut table, then Ctrl+Tab, Ctrl+F6 and
        /// the key bindings. A key consumed by an earlier stage is never seen by a later one.
        /// </summary>
        internal static void Down(object sender, KeyEventArgs e)
        {
            Form form = sender as Form;
            if (form == null)
                return;
            // formWindow is null for every form that is not a FormWindow. Most shortcut cases
            // check it before use, so the same handler can serve dialogs, detached windows and the
            // main form.
            FormWindow formWindow = form as FormWindow;
            // Keys already handled elsewhere are left alone, and so is any key while AltGr is
            // down. Windows reports AltGr as Ctrl+Alt, so characters typed with it could otherwise
            // match Ctrl+Alt shortcuts.
            if (e.Handled || e.SuppressKeyPress || Tools.IsAltGrPressed)
                return;
            // A bare Escape closes one transient item per press, checked in this order: the log
            // viewer's search box, the color picker, the emoticon picker, then a chat window's
            // search box or nicklist search. On a form that is neither a FormWindow nor the main
            // form, Escape closes the form itself. If nothing here applies, the key falls through
            // to the shortcut lookup below.
            if (e.Modifiers == Keys.None && e.KeyCode == Keys.Escape)
            {
                ViewLogForm viewLogForm = form as ViewLogForm;
                if (viewLogForm != null && viewLogForm.SearchBox != null && viewLogForm.SearchBox.Visible)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    viewLogForm.ToggleSearch(false);
                    return;
                }
                // The pickers are checked whichever form received the key, so Escape in any window
                // dismisses an open picker before it does anything else there.
                if (Options.Options.MainForm.ColorForm != null)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    Options.Options.MainForm.ColorForm.Close();
                    return;
                }
                if (Options.Options.MainForm.EmoticonsForm != null)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    Options.Options.MainForm.EmoticonsForm.Close();
                    return;
                }
                if (form is FormWindow)
                {
                    // The window search box only needs to be visible, but the nicklist search
                    // counts only when it has focus. A nicklist search that is open but unfocused
                    // does not take the Escape.
                    if (formWindow.SearchBox != null && formWindow.SearchBox.Visible)
                    {
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                        formWindow.ToggleSearch(false);
                        return;
                    }
                    if (formWindow.Nicklist != null && formWindow.Nicklist.SearchBox != null && formWindow.Nicklist.SearchBox.Focused)
                    {
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                        formWindow.Nicklist.ToggleSearchbox(false);
                        return;
                    }
                }
                else if (!(form is MainForm))
                {
                    // The handler returns straight after Close, so nothing below touches the
                    // closed form.
                    form.Close();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    return;
                }
            }
            // FindShortcut maps the full KeyData, key plus modifiers, to a shortcut. None means
            // the key is not in the table, and it goes to the else branch at the end.
            Shortcuts.GlobalShortcutsEnum globalShortcutsEnum = Shortcuts.FindShortcut(e.KeyData);
            if (globalShortcutsEnum != Shortcuts.GlobalShortcutsEnum.None)
            {
                // Cases set consumed to false so the key still reaches the focused control, for
                // example Ctrl+W on the main form or F1 inside the options dialog.
                bool consumed = true;
                // Every case runs its action and leaves consumed true unless it sets it to false.
                // Cases that find nothing to act on still consume the key.
                switch (globalShortcutsEnum)
                {
                    case Shortcuts.GlobalShortcutsEnum.CtrlD:
                        if (formWindow != null)
                        {
                            // The second argument is true when the window currently has no MDI
                            // parent, and DetachWarning runs after the change. On a form that is
                            // not a chat window, Ctrl+D is left for the focused control.
                            WindowControl.AttachDetachWindow(formWindow.Name, formWindow.MdiParent == null);
                            Options.Options.MainForm.DetachWarning(formWindow);
                        }
                        else
                            consumed = false;
                        break;
                    case Shortcuts.GlobalShortcutsEnum.AltF4:
                        // A standalone form closes only itself. An MDI child calls the main form's
                        // exit handler instead, with the main form as sender. consumed stays true,
                        // so the key's default handling is suppressed.
                        if (!form.IsMdiChild)
                            form.Close();
                        else
                            Options.Options.MainForm.MainFormExit(Options.Options.MainForm, EventArgs.Empty);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.AltR:
                        Options.Options.MainForm.OpenScripts(sender, e);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.DebugScripts:
                        // The debug alias runs against the currently selected window, not against
                        // the form that received the key.
                        Scripting.ExecuteAlias("/!.debug -s", WindowControl.SelectedWindow, null, 0, false, false, false);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.AltJ:
                        // Favorites open for the chat window's server, or with null when the key
                        // came from any other form.
                        Options.Options.MainForm.OpenFavorites(formWindow != null ? formWindow.Server : null);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.CtrlShiftT:
                        // Reopens the entry at index 0 of the server's closed-window list. A name
                        // that IsChan recognises with the server's channel prefixes is joined, and
                        // any other name is opened as a query. The entry is then removed, so
                        // repeated presses work through the list in order. With an empty list the
                        // key is still consumed and nothing happens.
                        if (formWindow != null && formWindow.Server != null && formWindow.Server.ClosedWindows.Count > 0)
                        {
                            string text = formWindow.Server.ClosedWindows[0];
                            if (Tools.IsChan(formWindow.Server.ChannelPrefix, text))
                            {
                                Scripting.ExecuteAlias("/!join " + text, formWindow.Server.Name, null, 1, false, false, false);
                            }
                            else
                            {
                                Scripting.ExecuteAlias("/!query " + text, formWindow.Server.Name, null, 1, false, false, false);
                            }
                            formWindow.Server.ClosedWindows.RemoveAt(0);
                        }
                        break;
                    case Shortcuts.GlobalShortcutsEnum.AltD:
                        // The alias, menu and channel-list dialogs get the main form as sender,
                        // while the mute, server-list and search toggles further down get the form
                        // that received the key.
                        Options.Options.MainForm.OpenAliases(Options.Options.MainForm, EventArgs.Empty);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.AltP:
                        Options.Options.MainForm.OpenMenus(Options.Options.MainForm, EventArgs.Empty);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.AltL:
                        Options.Options.MainForm.OpenChannelList(Options.Options.MainForm, EventArgs.Empty);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.CtrlG:
                        Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.TreebarMonitor);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.AltN:
                        Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.NotifyMonitor);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.AltU:
                        Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.UrlMonitor);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.CtrlShiftR:
                        Options.Options.MainForm.Statusbar.ToggleMute(form, EventArgs.Empty);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.CtrlS:
                        Options.Options.MainForm.OpenServerList(form, EventArgs.Empty);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.AltK:
                        // Focus goes to the toolbar button only while it is visible. A hidden
                        // button leaves the key consumed with no effect.
                        if (Options.Options.MainForm.Toolbar.Tsb18.Visible)
                        {
                            Options.Options.MainForm.Toolbar.Tsb18.Focus();
                        }
                        break;
                    case Shortcuts.GlobalShortcutsEnum.CtrlT:
                        Options.Options.MainForm.OpenServerWin();
                        break;
                    case Shortcuts.GlobalShortcutsEnum.CtrlJ:
                        Options.Options.MainForm.OpenWinampSearch(form, EventArgs.Empty);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.CtrlH:
                        // Jumps to the first entry of the highlighted-window list. Nothing happens
                        // when the list is empty.
                        if (Options.Options.HighlightedWindows.Count > 0)
                        {
                            WindowControl.SetSelectedWindow(Options.Options.HighlightedWindows[0]);
                        }
                        break;
                    case Shortcuts.GlobalShortcutsEnum.AltO:
                        Options.Options.MainForm.OpenOptions(form, EventArgs.Empty);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.AltB:
                        // Passes the chat window's server or null, the currently selected window,
                        // and an empty string.
                        Options.Options.MainForm.OpenAddressBook((formWindow != null) ? formWindow.Server : null, WindowControl.SelectedWindow, string.Empty);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.CtrlF:
                        // Ctrl+F opens the search of whichever dock grid has focus, checked in
                        // this order: notice, DCC transfer, highlight, notify, private message,
                        // URL catcher. If none has focus and the dock's channel text view lacks
                        // focus too, a chat window opens its nicklist search when the nicklist is
                        // focused, and otherwise its own search box. When the channel text view
                        // has focus, or the form is not a chat window, nothing opens but the key
                        // is still consumed.
                        if (Options.Options.MainForm.DockManager.NoticeMessageDataGrid != null && Options.Options.MainForm.DockManager.NoticeMessageDataGrid.Focused)
                        {
                            Options.Options.MainForm.DockManager.NoticeMessageDataGrid.ToggleSearchBox();
                        }
                        else if (Options.Options.MainForm.DockManager.DccTransferDataGrid != null && Options.Options.MainForm.DockManager.DccTransferDataGrid.Focused)
                        {
                            Options.Options.MainForm.DockManager.DccTransferDataGrid.ToggleSearchBox();
                        }
                        else if (Options.Options.MainForm.DockManager.HighlightDataGrid != null && Options.Options.MainForm.DockManager.HighlightDataGrid.Focused)
                        {
                            Options.Options.MainForm.DockManager.HighlightDataGrid.ToggleSearchBox();
                        }
                        else if (Options.Options.MainForm.DockManager.NotifyDataGrid != null && Options.Options.MainForm.DockManager.NotifyDataGrid.Focused)
                        {
                            Options.Options.MainForm.DockManager.NotifyDataGrid.ToggleSearchBox();
                        }
                        else if (Options.Options.MainForm.DockManager.PrivateMessageDataGrid != null && Options.Options.MainForm.DockManager.PrivateMessageDataGrid.Focused)
                        {
                            Options.Options.MainForm.DockManager.PrivateMessageDataGrid.ToggleSearchBox();
                        }
                        else if (Options.Options.MainForm.DockManager.UrlCatcherDataGrid != null && Options.Options.MainForm.DockManager.UrlCatcherDataGrid.Focused)
                        {
                            Options.Options.MainForm.DockManager.UrlCatcherDataGrid.ToggleSearchBox();
                        }
                        else if (Options.Options.MainForm.DockManager.ChannelTextView == null || !Options.Options.MainForm.DockManager.ChannelTextView.Focused)
                        {
                            if (formWindow != null)
                            {
                                if (formWindow.Nicklist != null && formWindow.Nicklist.Focused)
                                    formWindow.Nicklist.ToggleSearchbox(true);
                                else
                                    formWindow.ToggleSearch(true);
                            }
                        }
                        break;
                    case Shortcuts.GlobalShortcutsEnum.CtrlShiftF:
                        // Opens the global search with an empty term and both flags false.
                        Options.Options.MainForm.OpenSearch(string.Empty, false, false);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.F1:
                        // Inside the options dialog F1 is not consumed, so the dialog receives it.
                        // On every other form the help alias runs with that form's name.
                        if (!(form is OptionsForm))
                            Scripting.ExecuteAlias("/!.help", form.Name, null, 0, false, false, false);
                        else
                            consumed = false;
                        break;
                    case Shortcuts.GlobalShortcutsEnum.F2:
                        Options.Options.MainForm.DockManager.ToggleAllDocks();
                        break;
                    case Shortcuts.GlobalShortcutsEnum.F11:
                        {
                            // formWindow2 is the same cast as formWindow. A detached chat window
                            // toggles its own full screen, while an MDI child and every other form
                            // toggle the main form's full screen.
                            FormWindow formWindow2 = form as FormWindow;
                            if (formWindow2 != null && !formWindow2.IsMdiChild)
                                formWindow2.ToggleFullScreen();
                            else
                                Options.Options.MainForm.ToggleFullScreen(Options.Options.MainForm, EventArgs.Empty);
                            break;
                        }
                    case Shortcuts.GlobalShortcutsEnum.CtrlShiftL:
                        if (formWindow != null && formWindow.TextView != null)
                        {
                            // The marker setting is flipped and the view repainted at once, so the
                            // change shows without waiting for new text.
                            formWindow.TextView.UseLineMarker = !formWindow.TextView.UseLineMarker;
                            formWindow.TextView.Invalidate();
                        }
                        break;
                    case Shortcuts.GlobalShortcutsEnum.CtrlL:
                        if (formWindow != null && formWindow.TextView != null)
                        {
                            // Scrolls the chat window's text view to its unread line. Without a
                            // text view the key is consumed with no effect.
                            formWindow.TextView.ScrollToUnreadLine();
                        }
                        break;
                    case Shortcuts.GlobalShortcutsEnum.CtrlW:
                    case Shortcuts.GlobalShortcutsEnum.AltZ:
                        // On the main form Ctrl+W and Alt+Z pass through unconsumed. On any other
                        // form, the form that received the key is closed.
                        if (form == Options.Options.MainForm)
                            consumed = false;
                        else
                            form.Close();
                        break;
                    case Shortcuts.GlobalShortcutsEnum.CtrlOemplus:
                    case Shortcuts.GlobalShortcutsEnum.CtrlAdd:
                        if (formWindow != null && formWindow.TextView != null)
                        {
                            // Each press raises Zoom by one, and the font is then rebuilt from the
                            // view's message font, size and style. Without a text view the key
                            // passes through. Example: from Zoom 0, two presses give 2, and Ctrl+0
                            // brings it back to 0.
                            formWindow.TextView.Zoom++;
                            formWindow.TextView.CreateFont(formWindow.TextView.MessageFont, formWindow.TextView.MessageFontSize, formWindow.TextView.MessageFontStyle);
                        }
                        else
                            consumed = false;
                        break;
                    case Shortcuts.GlobalShortcutsEnum.CtrlOemminus:
                    case Shortcuts.GlobalShortcutsEnum.CtrlSubstract:
                        if (formWindow != null && formWindow.TextView != null)
                        {
                            // Mirrors zoom-in with a step of minus one. No bound is checked in
                            // this handler.
                            formWindow.TextView.Zoom--;
                            formWindow.TextView.CreateFont(formWindow.TextView.MessageFont, formWindow.TextView.MessageFontSize, formWindow.TextView.MessageFontStyle);
                        }
                        else
                            consumed = false;
                        break;
                    case Shortcuts.GlobalShortcutsEnum.CtrlD0:
                    case Shortcuts.GlobalShortcutsEnum.CtrlNumpad0:
                        if (formWindow != null && formWindow.TextView != null)
                        {
                            // Ctrl+0 on the main row or the number pad sets Zoom straight back to
                            // 0 and rebuilds the font the same way.
                            formWindow.TextView.Zoom = 0;
                            formWindow.TextView.CreateFont(formWindow.TextView.MessageFont, formWindow.TextView.MessageFontSize, formWindow.TextView.MessageFontStyle);
                        }
                        else
                            consumed = false;
                        break;
                    case Shortcuts.GlobalShortcutsEnum.Escape:
                        // A chat window is minimized, and any other form lets the key pass
                        // through. A bare Escape reaches this case only when none of the closers
                        // above matched.
                        if (form is FormWindow)
                            formWindow.WindowState = FormWindowState.Minimized;
                        else
                            consumed = false;
                        break;
                    case Shortcuts.GlobalShortcutsEnum.CtrlAltUp:
                        // For an MDI child the main form's opacity changes, and any other form
                        // changes its own. Each press moves it by 0.05, and any exception from the
                        // change is ignored, so the key still counts as handled.
                        try
                        {
                            if (form.IsMdiChild)
                                Options.Options.MainForm.Opacity += 0.05;
                            else
                                form.Opacity += 0.05;
                        }
                        catch
                        {
                        }
                        break;
                    case Shortcuts.GlobalShortcutsEnum.CtrlAltDown:
                        try
                        {
                            if (form.IsMdiChild)
                                Options.Options.MainForm.Opacity -= 0.05;
                            else
                                form.Opacity -= 0.05;
                        }
                        catch
                        {
                        }
                        // The opacity notice goes to the selected window. The flag is cleared
                        // here, so later presses skip the message unless something sets it again.
                        // Ctrl+Alt+Up never shows it.
                        if (Options.Options.MainForm.OpacityWarning)
                        {
                            Options.Options.MainForm.OpacityWarning = false;
                            Scripting.ClientMessage(Language.YouHaveChangedOpacity, WindowControl.SelectedWindow, true, false);
                        }
                        break;
                    case Shortcuts.GlobalShortcutsEnum.AltD1:
                        // Alt+1 through Alt+9 pass their digit to SetSelectedWin.
                        WindowControl.SetSelectedWin(1);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.AltD2:
                        WindowControl.SetSelectedWin(2);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.AltD3:
                        WindowControl.SetSelectedWin(3);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.AltD4:
                        WindowControl.SetSelectedWin(4);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.AltD5:
                        WindowControl.SetSelectedWin(5);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.AltD6:
                        WindowControl.SetSelectedWin(6);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.AltD7:
                        WindowControl.SetSelectedWin(7);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.AltD8:
                        WindowControl.SetSelectedWin(8);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.AltD9:
                        WindowControl.SetSelectedWin(9);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.AltRight:
                        // The cycling cases differ only in ActivateNextChild's boolean arguments.
                        // The Right variants and Ctrl+Q, Ctrl+N and Ctrl+M pass true first, and
                        // the Left variants pass false. The Alt variants pass true as the second
                        // argument where the Ctrl+Alt ones pass false. Ctrl+Alt+M differs from
                        // Ctrl+M only in the last argument.
                        WindowControl.ActivateNextChild(true, true, false, false, false, false);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.AltLeft:
                        WindowControl.ActivateNextChild(false, true, false, false, false, false);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.CtrlAltRight:
                        WindowControl.ActivateNextChild(true, false, false, false, false, false);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.CtrlAltLeft:
                        WindowControl.ActivateNextChild(false, false, false, false, false, false);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.CtrlQ:
                        WindowControl.ActivateNextChild(true, true, false, true, false, false);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.CtrlN:
                        WindowControl.ActivateNextChild(true, true, true, false, false, false);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.CtrlM:
                        WindowControl.ActivateNextChild(true, true, false, false, true, false);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.CtrlAltM:
                        WindowControl.ActivateNextChild(true, true, false, false, true, true);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.ActivateNextCycle:
                        // The Next variants pass true first and the Prev variants false, and the
                        // Min variants pass true as the second argument.
                        WindowControl.ActivateNextCycleChild(true, false);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.ActivateNextCycleMin:
                        WindowControl.ActivateNextCycleChild(true, true);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.ActivatePrevCycle:
                        WindowControl.ActivateNextCycleChild(false, false);
                        break;
                    case Shortcuts.GlobalShortcutsEnum.ActivatePrevCycleMin:
                        WindowControl.ActivateNextCycleChild(false, true);
                        break;
                    // These shortcuts are not acted on here and stay unconsumed, so the focused
                    // control receives them. KeyDownTags handles the formatting ones among them:
                    // Ctrl+B, Ctrl+K, Ctrl+Shift+K, Ctrl+E, Ctrl+I, Ctrl+O, Ctrl+U, Ctrl+R and
                    // AddStrikeOut. Without this case they would reach the end with consumed still
                    // true and be swallowed.
                    case Shortcuts.GlobalShortcutsEnum.CtrlE:
                    case Shortcuts.GlobalShortcutsEnum.CtrlB:
                    case Shortcuts.GlobalShortcutsEnum.CtrlK:
                    case Shortcuts.GlobalShortcutsEnum.CtrlShiftK:
                    case Shortcuts.GlobalShortcutsEnum.CtrlI:
                    case Shortcuts.GlobalShortcutsEnum.CtrlU:
                    case Shortcuts.GlobalShortcutsEnum.CtrlO:
                    case Shortcuts.GlobalShortcutsEnum.CtrlR:
                    case Shortcuts.GlobalShortcutsEnum.AltUp:
                    case Shortcuts.GlobalShortcutsEnum.AltDown:
                    case Shortcuts.GlobalShortcutsEnum.CtrlUp:
                    case Shortcuts.GlobalShortcutsEnum.CtrlDown:
                    case Shortcuts.GlobalShortcutsEnum.PageUp:
                    case Shortcuts.GlobalShortcutsEnum.PageDown:
                    case Shortcuts.GlobalShortcutsEnum.CtrlEnter:
                    case Shortcuts.GlobalShortcutsEnum.AltEnter:
                    case Shortcuts.GlobalShortcutsEnum.AddStrikeOut:
                        consumed = false;
                        break;
                    case Shortcuts.GlobalShortcutsEnum.FocusEditbox:
                    {
                        // Focuses the selected window's edit box, or its nicklist when it has no
                        // edit box. Nothing happens when no chat window is selected.
                        FormWindow selectedWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                        if (selectedWindow != null && selectedWindow.Editbox != null)
                        {
                            selectedWindow.Editbox.Focus();
                        }
                        else if (selectedWindow != null && selectedWindow.Nicklist != null)
                        {
                            selectedWindow.Nicklist.Focus();
                        }
                        break;
                    }
                    case Shortcuts.GlobalShortcutsEnum.FocusTreebar:
                        // Every Focus…Monitor case works the same way. Only when the monitor's tab
                        // is visible and its parent is a CustomTabControl is that tab selected and
                        // then the control inside it focused. The key is consumed even when the
                        // tab is hidden.
                        if (Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.TreebarMonitor))
                        {
                            CustomTabControl customTabControl = Options.Options.MainForm.DockManager.TreebarMonitor.Parent as CustomTabControl;
                            if (customTabControl != null)
                            {
                                customTabControl.SelectedTab = Options.Options.MainForm.DockManager.TreebarMonitor;
                                Options.Options.MainForm.DockManager.Treebar.Focus();
                            }
                        }
                        break;
                    case Shortcuts.GlobalShortcutsEnum.FocusPrivateMonitor:
                        if (Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.PrivateMonitor))
                        {
                            CustomTabControl customTabControl2 = Options.Options.MainForm.DockManager.PrivateMonitor.Parent as CustomTabControl;
                            if (customTabControl2 != null)
                            {
                                customTabControl2.SelectedTab = Options.Options.MainForm.DockManager.PrivateMonitor;
                                Options.Options.MainForm.DockManager.PrivateMessageDataGrid.Focus();
                            }
                        }
                        break;
                    case Shortcuts.GlobalShortcutsEnum.FocusNoticeMonitor:
                        if (Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.NoticeMonitor))
                        {
                            CustomTabControl customTabControl3 = Options.Options.MainForm.DockManager.NoticeMonitor.Parent as CustomTabControl;
                            if (customTabControl3 != null)
                            {
                                customTabControl3.SelectedTab = Options.Options.MainForm.DockManager.NoticeMonitor;
                                Options.Options.MainForm.DockManager.NoticeMessageDataGrid.Focus();
                            }
                        }
                        break;
                    case Shortcuts.GlobalShortcutsEnum.FocusHighlightsMonitor:
                        if (Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.HighlightMonitor))
                        {
                            CustomTabControl customTabControl4 = Options.Options.MainForm.DockManager.HighlightMonitor.Parent as CustomTabControl;
                            if (customTabControl4 != null)
                            {
                                customTabControl4.SelectedTab = Options.Options.MainForm.DockManager.HighlightMonitor;
                                Options.Options.MainForm.DockManager.HighlightDataGrid.Focus();
                            }
                        }
                        break;
                    case Shortcuts.GlobalShortcutsEnum.FocusNotifyMonitor:
                        if (Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.NotifyMonitor))
                        {
                            CustomTabControl customTabControl5 = Options.Options.MainForm.DockManager.NotifyMonitor.Parent as CustomTabControl;
                            if (customTabControl5 != null)
                            {
                                customTabControl5.SelectedTab = Options.Options.MainForm.DockManager.NotifyMonitor;
                                Options.Options.MainForm.DockManager.NotifyDataGrid.Focus();
                            }
                        }
                        break;
                    case Shortcuts.GlobalShortcutsEnum.FocusUrlCatcherMonitor:
                        if (Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.UrlMonitor))
                        {
                            CustomTabControl customTabControl6 = Options.Options.MainForm.DockManager.UrlMonitor.Parent as CustomTabControl;
                            if (customTabControl6 != null)
                            {
                                customTabControl6.SelectedTab = Options.Options.MainForm.DockManager.UrlMonitor;
                                Options.Options.MainForm.DockManager.UrlCatcherDataGrid.Focus();
                            }
                        }
                        break;
                    case Shortcuts.GlobalShortcutsEnum.FocusDccTransfersMonitor:
                        if (Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.TransferMonitor))
                        {
                            CustomTabControl customTabControl7 = Options.Options.MainForm.DockManager.TransferMonitor.Parent as CustomTabControl;
                            if (customTabControl7 != null)
                            {
                                customTabControl7.SelectedTab = Options.Options.MainForm.DockManager.TransferMonitor;
                                Options.Options.MainForm.DockManager.DccTransferDataGrid.Focus();
                            }
                        }
                        break;
                    case Shortcuts.GlobalShortcutsEnum.FocusNicklistMonitor:
                        // The nicklist monitor focuses NicklistBox rather than a data grid.
                        if (Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.NicklistMonitor))
                        {
                            CustomTabControl customTabControl8 = Options.Options.MainForm.DockManager.NicklistMonitor.Parent as CustomTabControl;
                            if (customTabControl8 != null)
                            {
                                customTabControl8.SelectedTab = Options.Options.MainForm.DockManager.NicklistMonitor;
                                Options.Options.MainForm.DockManager.NicklistBox.Focus();
                            }
                        }
                        break;
                    case Shortcuts.GlobalShortcutsEnum.AltX:
                    {
                        // Toggles the selected chat window between normal and maximized. A
                        // minimized window is left as it is.
                        FormWindow selectedWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                        if (selectedWindow != null)
                        {
                            switch (selectedWindow.WindowState)
                            {
                                case FormWindowState.Normal:
                                    selectedWindow.WindowState = FormWindowState.Maximized;
                                    break;
                                case FormWindowState.Maximized:
                                    selectedWindow.WindowState = FormWindowState.Normal;
                                    break;
                            }
                        }
                        break;
                    }
                }
                // Both flags are set only for consumed keys. A shortcut that passed through keeps
                // them false, so the focused control and later handlers still see it.
                if (consumed)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            }
            else
            {
                // These keys are not in the shortcut table. Keys.LButton | Keys.Back has the same
                // value as Keys.Tab, so the first and third cases are Ctrl+Tab and Ctrl+Shift+Tab.
                switch (e.KeyData)
                {
                    case Keys.LButton | Keys.Back | Keys.Control:
                        if (formWindow != null)
                        {
                            // Sends message 548 to the MDI client with the window's handle,
                            // passing 1 for Ctrl+Tab and 0 for Ctrl+Shift+Tab, and returns without
                            // marking the key handled. On a form that is not a chat window these
                            // keys fall to the break and skip the key bindings.
                            NativeMethods.SendMessage(Options.Options.MainForm.MdiClient.Handle, 548, (int)formWindow.Handle, 1);
                            return;
                        }
                        break;
                    case Keys.F6 | Keys.Control:
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                        // Ctrl+F6 steps windows with the same arguments as Alt+Right and is always
                        // consumed.
                        WindowControl.ActivateNextChild(true, true, false, false, false, false);
                        return;
                    case Keys.LButton | Keys.Back | Keys.Shift | Keys.Control:
                        if (formWindow != null)
                        {
                            NativeMethods.SendMessage(Options.Options.MainForm.MdiClient.Handle, 548, (int)formWindow.Handle, 0);
                            return;
                        }
                        break;
                    default:
                        // Any other key not in the table goes to KeyBindings.Check in the global
                        // context, which receives the form and the event args.
                        KeyBindings.Check(form, e, Shortcuts.ShortcutContext.Global);
                        break;
                }
            }
        }

        /// <summary>
        /// The sender must be a writable TextBoxBase or an EditControl, and other senders are
        /// ignored. Each formatting shortcut wraps the sender in a MetaCustomRichTextBox, marks the
        /// key handled and runs one action. Any other shortcut returns untouched, and a key not in
        /// the table may close the open pickers.
        /// </summary>
        internal static void KeyDownTags(object sender, KeyEventArgs e)
        {
            if (e.Handled || e.SuppressKeyPress || Tools.IsAltGrPressed)
                return;
            // Exactly one of editControl and textBoxBase ends up non-null, and the wrapper is
            // given both references.
            EditControl editControl = null;
            TextBoxBase textBoxBase = sender as TextBoxBase;
            if (textBoxBase == null)
            {
                editControl = sender as EditControl;
                if (editControl == null)
                    return;
            }
            else if (textBoxBase.ReadOnly)
                return;
            switch (Shortcuts.FindShortcut(e.KeyData))
            {
                case Shortcuts.GlobalShortcutsEnum.CtrlB:
                {
                    MetaCustomRichTextBox metaCustomRichTextBox = new MetaCustomRichTextBox
                    {
                        EditControl = editControl,
                        TextBoxBase = textBoxBase
                    };
                    // The flags are set before the edit, so the control does not also handle the
                    // key as a typed character.
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                    InsertCharacter(metaCustomRichTextBox, '\u0002');
                    return;
                }
                case Shortcuts.GlobalShortcutsEnum.CtrlK:
                {
                    MetaCustomRichTextBox metaCustomRichTextBox2 = new MetaCustomRichTextBox
                    {
                        EditControl = editControl,
                        TextBoxBase = textBoxBase
                    };
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                    // Ctrl+K goes through OpenColorForm, which inserts its own code before showing
                    // the picker. Ctrl+Shift+K and Ctrl+E use the system color dialog and the
                    // emoticon picker instead.
                    OpenColorForm(metaCustomRichTextBox2);
                    return;
                }
                case Shortcuts.GlobalShortcutsEnum.CtrlShiftK:
                {
                    MetaCustomRichTextBox metaCustomRichTextBox3 = new MetaCustomRichTextBox
                    {
                        EditControl = editControl,
                        TextBoxBase = textBoxBase
                    };
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                    OpenRgbColorForm(metaCustomRichTextBox3);
                    return;
                }
                case Shortcuts.GlobalShortcutsEnum.CtrlE:
                {
                    MetaCustomRichTextBox metaCustomRichTextBox4 = new MetaCustomRichTextBox
                    {
                        EditControl = editControl,
                        TextBoxBase = textBoxBase
                    };
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                    OpenEmoticonsForm(metaCustomRichTextBox4);
                    return;
                }
                case Shortcuts.GlobalShortcutsEnum.CtrlI:
                {
                    MetaCustomRichTextBox metaCustomRichTextBox5 = new MetaCustomRichTextBox
                    {
                        EditControl = editControl,
                        TextBoxBase = textBoxBase
                    };
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                    InsertCharacter(metaCustomRichTextBox5, '\u001d');
                    return;
                }
                case Shortcuts.GlobalShortcutsEnum.CtrlO:
                {
                    MetaCustomRichTextBox metaCustomRichTextBox6 = new MetaCustomRichTextBox
                    {
                        EditControl = editControl,
                        TextBoxBase = textBoxBase
                    };
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                    InsertCharacter(metaCustomRichTextBox6, '\u000f');
                    return;
                }
                case Shortcuts.GlobalShortcutsEnum.CtrlU:
                {
                    MetaCustomRichTextBox metaCustomRichTextBox7 = new MetaCustomRichTextBox
                    {
                        EditControl = editControl,
                        TextBoxBase = textBoxBase
                    };
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                    InsertCharacter(metaCustomRichTextBox7, '\u001f');
                    return;
                }
                case Shortcuts.GlobalShortcutsEnum.CtrlR:
                {
                    MetaCustomRichTextBox metaCustomRichTextBox8 = new MetaCustomRichTextBox
                    {
                        EditControl = editControl,
                        TextBoxBase = textBoxBase
                    };
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                    InsertCharacter(metaCustomRichTextBox8, '\u0016');
                    return;
                }
                case Shortcuts.GlobalShortcutsEnum.AddStrikeOut:
                {
                    MetaCustomRichTextBox metaCustomRichTextBox9 = new MetaCustomRichTextBox
                    {
                        EditControl = editControl,
                        TextBoxBase = textBoxBase
                    };
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                    InsertCharacter(metaCustomRichTextBox9, '\u001e');
                    return;
                }
                // None falls through to the picker-closing checks. Any other shortcut returns
                // here, so the shortcuts that Down lets through never close a picker.
                case Shortcuts.GlobalShortcutsEnum.None:
                    break;
                default:
                    return;
            }
            // While the color picker is open, main-row digits, number-pad digits, the comma key
            // and the number-pad decimal key leave it open and reach the text box. Any other key
            // not in the table closes the picker and returns, so the emoticon check below is
            // skipped on that press. Example: typing 4 keeps it open, while typing a letter closes
            // it.
            if (Options.Options.MainForm.ColorForm != null && e.KeyCode != Keys.Oemcomma && ((e.KeyCode < Keys.D0 || e.KeyCode > Keys.D9) && (e.KeyCode < Keys.NumPad0 || e.KeyCode > Keys.NumPad9) && e.KeyCode != Keys.Decimal))
            {
                Options.Options.MainForm.ColorForm.Close();
                return;
            }
            // Reached when no color picker is open or the key is one of those kept above. Any open
            // emoticon picker is then closed.
            if (Options.Options.MainForm.EmoticonsForm != null)
                Options.Options.MainForm.EmoticonsForm.Close();
        }

        /// <summary>
        /// Works through the wrapper, so both kinds of input behave the same. The selection end is
        /// read before the text is replaced, and the caret position is computed from that value
        /// rather than read back from the control.
        /// </summary>
        private static void InsertCharacter(MetaCustomRichTextBox textBox, char c)
        {
            int selectionLength = textBox.SelectionLength;
            int selectionEnd = textBox.SelectionStart + selectionLength;
            if (selectionLength > 0)
            {
                // A selection is wrapped in the code on both sides, and the caret lands after the
                // closing code. Example: "abc" with "b" selected (start 1, length 1) gives
                // selectionEnd 2, and the caret ends at 4, just past the second code. With no
                // selection one code is inserted and the caret moves past it.
                textBox.SelectedText = c + textBox.SelectedText + c;
                textBox.Select(selectionEnd + 2, 0);
                return;
            }
            textBox.SelectedText = c.ToString();
            textBox.Select(selectionEnd + 1, 0);
        }

        private static void OpenColorForm(MetaCustomRichTextBox textBox)
        {
            if (textBox == null || textBox.ReadOnly)
                return;
            int selectionStart = textBox.SelectionStart;
            int selectionLength = textBox.SelectionLength;
            if (selectionLength > 0)
                textBox.SelectedText = '\u0003' + textBox.SelectedText + '\u0003';
            else
                textBox.SelectedText = '\u0003'.ToString();
            // selectionStart + 1 is just past the opening code. Example: "hi" fully selected
            // (start 0, length 2) becomes code, "hi", code, and the caret moves to 1.
            textBox.SelectionStart = selectionStart + 1;
            // When a picker is already open, only the code is inserted and the existing picker
            // stays where it is.
            if (Options.Options.MainForm.ColorForm != null)
                return;
            Form form = textBox.FindForm();
            bool isFormWindow = form is FormWindow;
            // With the caret at the very start, Point.Empty is used. Otherwise the character index
            // selectionStart + selectionLength - 1, taken with the values from before the
            // insertion, gives the anchor point inside the control. Example: caret at 5 with no
            // selection uses index 4.
            Point controlPosition = selectionStart <= 0 ? Point.Empty : textBox.GetPositionFromCharIndex(selectionStart + selectionLength - 1);
            Options.Options.MainForm.ColorForm = new ColorForm(false, -1, ColorOptions.UseRgbColors)
            {
                StartPosition = FormStartPosition.Manual,
                Tag = textBox
            };
            int halfWidth = Options.Options.MainForm.ColorForm.Width / 2;
            // An anchor no further right than the popup's width puts the popup at the control's
            // left edge. Otherwise the popup is centred on the anchor and then pulled back so its
            // right edge stays within the control's width. Example: popup 200 wide, control 600
            // wide, anchor X 500 gives 500 - 100 = 400, which equals 600 - 200, so X stays 400.
            // Anchor X 150 gives 0.
            if (controlPosition.X <= Options.Options.MainForm.ColorForm.Width)
                controlPosition.X = 0;
            else if (controlPosition.X >= Options.Options.MainForm.ColorForm.Width)
            {
                controlPosition.X -= halfWidth;
                if (controlPosition.X >= textBox.ControlSize.Width - Options.Options.MainForm.ColorForm.Width)
                    controlPosition.X = textBox.ControlSize.Width - Options.Options.MainForm.ColorForm.Width;
            }
            // Normally the popup sits above the control, with its bottom at the control's screen
            // top plus the anchor's Y, and 6 pixels higher inside a chat window. A topic box puts
            // it below instead, 6 pixels under the control's bottom edge plus the anchor's Y.
            int top = textBox.PointToScreen(Point.Empty).Y - Options.Options.MainForm.ColorForm.Height - (isFormWindow ? 6 : 0) + controlPosition.Y;
            if (textBox.IsTopicBox)
                top = textBox.PointToScreen(Point.Empty).Y + textBox.ControlSize.Height + 6 + controlPosition.Y;
            Options.Options.MainForm.ColorForm.SetDesktopLocation(textBox.PointToScreen(Point.Empty).X + controlPosition.X, top);
            // Show with the form from GetTopForm as owner is modeless, so key handling continues.
            // The picker can then be closed by Escape in Down or by a non-digit key in
            // KeyDownTags.
            Options.Options.MainForm.ColorForm.Show(MainForm.GetTopForm(form));
        }

        private static void OpenRgbColorForm(MetaCustomRichTextBox textBox)
        {
            if (textBox == null || textBox.ReadOnly)
                return;
            int selectionStart = textBox.SelectionStart;
            if (textBox.SelectionLength == 0)
                textBox.SelectedText = '\u0004'.ToString();
            else
                textBox.SelectedText = '\u0004' + textBox.SelectedText + '\u0003';
            textBox.SelectionStart = selectionStart + 1;
            Color color = OpenColorDialog(textBox.FindForm(), Color.Empty);
            if (color == Color.Empty)
                return;
            textBox.SelectedText = color.ToHtmlColor().Substring(1) + textBox.SelectedText;
        }

        /// <summary>
        /// Shows a fully opened color dialog, seeded with the given color and with the custom
        /// colors restored from Options.Options.CustomColors, and returns Color.Empty on anything
        /// but OK. On OK the dialog's custom colors are written back and saved to the config before
        /// the chosen color is returned. They are stored even if the caller ignores the result.
        /// </summary>
        internal static Color OpenColorDialog(Form form, Color current)
        {
            using (ColorDialog colorDialog = new ColorDialog())
            {
                // The stored string holds integers, each followed by '¦'. Only the first 16 pieces
                // are used, and an empty piece leaves 0 in its slot. Example: "255¦0¦" splits into
                // "255", "0" and a trailing empty string. Slots 0 and 1 come from ToInt of the
                // first two pieces, and the rest stay 0.
                int[] customColors = new int[16];
                string[] savedColors = Options.Options.CustomColors.Split('¦');
                for (int i = 0; i < savedColors.Length; i++)
                {
                    if (!string.IsNullOrEmpty(savedColors[i]) && i < customColors.Length)
                        customColors[i] = savedColors[i].ToInt();
                }
                colorDialog.CustomColors = customColors;
                colorDialog.Color = current;
                colorDialog.AnyColor = true;
                colorDialog.AllowFullOpen = true;
                colorDialog.FullOpen = true;
                if (colorDialog.ShowDialog(MainForm.GetTopForm(form)) != DialogResult.OK)
                {
                    return Color.Empty;
                }
                // Every custom color is written with a trailing '¦', matching the format read
                // above, so the trailing empty piece is skipped on the next load.
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < colorDialog.CustomColors.Length; i++)
                {
                    sb.Append(colorDialog.CustomColors[i]);
                    sb.Append('¦');
                }
                Options.Options.CustomColors = sb.ToString();
                Files.SaveConfig("Colors", "CustomColors", Options.Options.CustomColors);
                return colorDialog.Color;
            }
        }

        /// <summary>
        /// Opens the emoticon picker next to the input unless one is already open or the input is
        /// read-only. Unlike the color shortcut, no character is inserted first.
        /// </summary>
        internal static void OpenEmoticonsForm(MetaCustomRichTextBox textBox)
        {
            if (textBox == null || textBox.ReadOnly)
                return;
            int selectionStart = textBox.SelectionStart;
            int selectionLength = textBox.SelectionLength;
            if (Options.Options.MainForm.EmoticonsForm != null)
                return;
            Form form = textBox.FindForm();
            bool isFormWindow = form is FormWindow;
            // selectionStart and selectionLength serve only to find the anchor character, and the
            // text is not changed.
            Point controlPosition = selectionStart <= 0 ? Point.Empty : textBox.GetPositionFromCharIndex(selectionStart + selectionLength - 1);
            Options.Options.MainForm.EmoticonsForm = new EmoticonsForm
            {
                StartPosition = FormStartPosition.Manual,
                Tag = textBox
            };
            // Placement follows OpenColorForm without the topic-box case. The popup goes at the
            // left edge when the anchor lies within the popup's width, and otherwise is centred on
            // the anchor and kept inside the control. It always sits above the control, 6 pixels
            // higher in a chat window.
            int halfWidth = Options.Options.MainForm.EmoticonsForm.Width / 2;
            if (controlPosition.X <= Options.Options.MainForm.EmoticonsForm.Width)
                controlPosition.X = 0;
            else if (controlPosition.X >= Options.Options.MainForm.EmoticonsForm.Width)
            {
                controlPosition.X -= halfWidth;
                if (controlPosition.X >= textBox.ControlSize.Width - Options.Options.MainForm.EmoticonsForm.Width)
                    controlPosition.X = textBox.ControlSize.Width - Options.Options.MainForm.EmoticonsForm.Width;
            }
            Options.Options.MainForm.EmoticonsForm.SetDesktopLocation(textBox.PointToScreen(Point.Empty).X + controlPosition.X, textBox.PointToScreen(Point.Empty).Y - Options.Options.MainForm.EmoticonsForm.Height - (isFormWindow ? 6 : 0) + controlPosition.Y);
            // Stored in MainForm.EmoticonsForm and shown modeless. Escape in Down or a key not in
            // the table in KeyDownTags can then close it.
            Options.Options.MainForm.EmoticonsForm.Show(MainForm.GetTopForm(form));
        }
    }
}
