/*
 * Holds the application's keyboard and mouse shortcut tables as shared static state, along with
 * helpers to reset, load, look up and display them. LoadShortcuts is the entry point. It rebuilds
 * ValidKeys, GlobalShortcuts and MouseShortcuts from built-in defaults and empties
 * CustomShortcuts. It then overlays values parsed from three bracketed sections of
 * Options.FirstRunOptions. The lookup methods read those tables afterwards, and the text helpers
 * convert between bindings, UI check states and display strings. The options text stores the enums
 * as integers, so their member order is part of the saved format.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZensaLix.Options {
    /// <summary>
    /// Every table is a static field, so all callers share them. The reset methods Clear and refill
    /// the existing collections rather than assigning new ones, so a reference taken to any of
    /// these collections keeps seeing the current contents after a reload.
    /// </summary>
    internal static class Shortcuts {
        /// <summary>
        /// A user-defined binding built from one [Shortcuts] line: the command text, the full key
        /// value including modifier bits, and the context it applies in.
        /// </summary>
        internal class CustomShortcut {
            /// <summary>
            /// The text after '=' up to the first '¦' of the options line, stored as-is.
            /// </summary>
            internal string Command;
            /// <summary>
            /// Compared as a whole value by FindCustomShortcut, so modifier bits must match exactly
            /// as well as the key code.
            /// </summary>
            internal Keys Keys;
            /// <summary>
            /// Left at the enum default, Global, when the loaded line has only two '¦' parts.
            /// </summary>
            internal ShortcutContext ShortcutContext;
        }

        /// <summary>
        /// Built-in action ids. LoadShortcuts casts the stored integer straight to this enum, so
        /// each member's position is its saved id: None is 0, AltF4 is 1, AltR is 2, and CtrlShiftR
        /// is 9. Inserting or reordering members would remap bindings already saved, while
        /// appending keeps them valid. Member names describe the default key, but the bound key can
        /// be anything.
        /// </summary>
        internal enum GlobalShortcutsEnum {
            /// <summary>
            /// Returned by FindShortcut and GetNumericShortcut when nothing matches. InitShortcuts
            /// gives it no entry, so a saved line with id 0 is ignored.
            /// </summary>
            None,
            AltF4,
            AltR,
            AltD,
            AltP,
            AltL,
            CtrlG,
            AltN,
            AltU,
            CtrlShiftR,
            CtrlS,
            AltK,
            CtrlT,
            CtrlJ,
            CtrlD,
            CtrlH,
            AltO,
            AltB,
            CtrlF,
            CtrlShiftF,
            F1,
            F2,
            F11,
            CtrlShiftL,
            CtrlL,
            CtrlW,
            AltZ,
            CtrlOemplus,
            CtrlAdd,
            CtrlOemminus,
            CtrlSubstract,
            CtrlD0,
            CtrlNumpad0,
            Escape,
            CtrlAltUp,
            CtrlAltDown,
            AltD1,
            AltD2,
            AltD3,
            AltD4,
            AltD5,
            AltD6,
            AltD7,
            AltD8,
            AltD9,
            AltLeft,
            AltRight,
            CtrlAltLeft,
            CtrlAltRight,
            CtrlQ,
            CtrlN,
            CtrlM,
            CtrlAltM,
            CtrlE,
            CtrlB,
            CtrlK,
            CtrlShiftK,
            CtrlI,
            CtrlU,
            CtrlO,
            /// <summary>
            /// The Focus members and several later ones start unbound (Keys.None) in InitShortcuts
            /// and only get a key from the options text.
            /// </summary>
            FocusEditbox,
            FocusTreebar,
            FocusPrivateMonitor,
            FocusNoticeMonitor,
            FocusHighlightsMonitor,
            FocusNotifyMonitor,
            FocusUrlCatcherMonitor,
            FocusDccTransfersMonitor,
            FocusNicklistMonitor,
            AltX,
            CtrlR,
            AltUp,
            AltDown,
            CtrlUp,
            CtrlDown,
            AltJ,
            CtrlShiftT,
            PageUp,
            PageDown,
            ActivateNextCycle,
            ActivateNextCycleMin,
            ActivatePrevCycle,
            ActivatePrevCycleMin,
            CtrlEnter,
            AltEnter,
            AddStrikeOut,
            DebugScripts
        }

        /// <summary>
        /// Bit flags for a mouse binding: modifier bits and a wheel or extra-button trigger are
        /// OR'd together, so Ctrl|WheelForward is 0x9. The combined integer is what
        /// [ContextShortcuts] stores, so each bit's value is part of the saved format.
        /// </summary>
        [System.Flags]
        internal enum MouseKeyTypes {
            None = 0x0,
            Ctrl = 0x1,
            Alt = 0x2,
            Shift = 0x4,
            WheelForward = 0x8,
            WheelBackward = 0x10,
            ButtonForward = 0x20,
            ButtonBackward = 0x40
        }

        /// <summary>
        /// Mouse navigation actions. As with the keyboard ids, the integer position is what
        /// [ContextShortcuts] lines store, and InitMouseShortcuts creates one entry for every
        /// member.
        /// </summary>
        internal enum MouseShortcutsEnum {
            TreebarNext,
            TreebarNextMin,
            TreebarNextCycle,
            TreebarNextCycleMin,
            TreebarPrev,
            TreebarPrevMin,
            TreebarPrevCycle,
            TreebarPrevCycleMin,
            SwitchbarNext,
            SwitchbarNextMin,
            SwitchbarNextCycle,
            SwitchbarNextCycleMin,
            SwitchbarPrev,
            SwitchbarPrevMin,
            SwitchbarPrevCycle,
            SwitchbarPrevCycleMin,
            GlobalNext,
            GlobalNextMin,
            GlobalNextCycle,
            GlobalNextCycleMin,
            GlobalPrev,
            GlobalPrevMin,
            GlobalPrevCycle,
            GlobalPrevCycleMin
        }

        /// <summary>
        /// Where a custom shortcut applies. It is stored as the optional third '¦' part of a
        /// [Shortcuts] line, and 0 means Global.
        /// </summary>
        internal enum ShortcutContext {
            Global,
            Editbox,
            Editors
        }

        /// <summary>
        /// Maps each action to its key. InitShortcuts fills it with defaults, and [GlobalShortcuts]
        /// then overrides entries one by one; only actions already present can change, so the set
        /// of keys is fixed by InitShortcuts.
        /// </summary>
        internal static Dictionary<GlobalShortcutsEnum, Keys> GlobalShortcuts = new Dictionary<GlobalShortcutsEnum, Keys>();
        /// <summary>
        /// Display names for plain key codes without modifier bits. GetKeyText looks up the code
        /// that is left after it strips Ctrl, Alt and Shift.
        /// </summary>
        internal static Dictionary<Keys, string> ValidKeys = new Dictionary<Keys, string>();
        /// <summary>
        /// Loaded only from [Shortcuts]. LoadShortcuts keeps each Keys plus ShortcutContext pair
        /// unique by overwriting the command of an earlier duplicate instead of adding a second
        /// entry.
        /// </summary>
        internal static List<CustomShortcut> CustomShortcuts = new List<CustomShortcut>();
        /// <summary>
        /// After InitMouseShortcuts this has one entry for every MouseShortcutsEnum member, which
        /// is what lets the [ContextShortcuts] pass use ContainsKey as its validity check.
        /// </summary>
        internal static Dictionary<MouseShortcutsEnum, MouseKeyTypes> MouseShortcuts = new Dictionary<MouseShortcutsEnum, MouseKeyTypes>();

        /// <summary>
        /// Rebuilds the key-name table. Clear comes first because Dictionary.Add throws on an
        /// existing key, so a second call without it would fail. Keys missing from the table are
        /// still shown by GetKeyText, which falls back to their enum name.
        /// </summary>
        private static void InitValidKeys() {
            ValidKeys.Clear();
            ValidKeys.Add(Keys.Back, "Backspace");
            ValidKeys.Add(Keys.Tab, "Tab");
            ValidKeys.Add(Keys.Return, "Enter");
            ValidKeys.Add(Keys.Escape, "Escape");
            ValidKeys.Add(Keys.Space, "Space");
            ValidKeys.Add(Keys.Prior, "PageUp");
            ValidKeys.Add(Keys.Next, "PageDown");
            ValidKeys.Add(Keys.End, "End");
            ValidKeys.Add(Keys.Home, "Home");
            ValidKeys.Add(Keys.Left, "Left");
            ValidKeys.Add(Keys.Up, "Up");
            ValidKeys.Add(Keys.Right, "Right");
            ValidKeys.Add(Keys.Down, "Down");
            ValidKeys.Add(Keys.Insert, "Insert");
            ValidKeys.Add(Keys.Delete, "Delete");
            ValidKeys.Add(Keys.D0, "0");
            ValidKeys.Add(Keys.D1, "1");
            ValidKeys.Add(Keys.D2, "2");
            ValidKeys.Add(Keys.D3, "3");
            ValidKeys.Add(Keys.D4, "4");
            ValidKeys.Add(Keys.D5, "5");
            ValidKeys.Add(Keys.D6, "6");
            ValidKeys.Add(Keys.D7, "7");
            ValidKeys.Add(Keys.D8, "8");
            ValidKeys.Add(Keys.D9, "9");
            ValidKeys.Add(Keys.A, "A");
            ValidKeys.Add(Keys.B, "B");
            ValidKeys.Add(Keys.C, "C");
            ValidKeys.Add(Keys.D, "D");
            ValidKeys.Add(Keys.E, "E");
            ValidKeys.Add(Keys.F, "F");
            ValidKeys.Add(Keys.G, "G");
            ValidKeys.Add(Keys.H, "H");
            ValidKeys.Add(Keys.I, "I");
            ValidKeys.Add(Keys.J, "J");
            ValidKeys.Add(Keys.K, "K");
            ValidKeys.Add(Keys.L, "L");
            ValidKeys.Add(Keys.M, "M");
            ValidKeys.Add(Keys.N, "N");
            ValidKeys.Add(Keys.O, "O");
            ValidKeys.Add(Keys.P, "P");
            ValidKeys.Add(Keys.Q, "Q");
            ValidKeys.Add(Keys.R, "R");
            ValidKeys.Add(Keys.S, "S");
            ValidKeys.Add(Keys.T, "T");
            ValidKeys.Add(Keys.U, "U");
            ValidKeys.Add(Keys.V, "V");
            ValidKeys.Add(Keys.W, "W");
            ValidKeys.Add(Keys.X, "X");
            ValidKeys.Add(Keys.Y, "Y");
            ValidKeys.Add(Keys.Z, "Z");
            ValidKeys.Add(Keys.NumPad0, "Numpad 0");
            ValidKeys.Add(Keys.NumPad1, "Numpad 1");
            ValidKeys.Add(Keys.NumPad2, "Numpad 2");
            ValidKeys.Add(Keys.NumPad3, "Numpad 3");
            ValidKeys.Add(Keys.NumPad4, "Numpad 4");
            ValidKeys.Add(Keys.NumPad5, "Numpad 5");
            ValidKeys.Add(Keys.NumPad6, "Numpad 6");
            ValidKeys.Add(Keys.NumPad7, "Numpad 7");
            ValidKeys.Add(Keys.NumPad8, "Numpad 8");
            ValidKeys.Add(Keys.NumPad9, "Numpad 9");
            ValidKeys.Add(Keys.Multiply, "Num *");
            ValidKeys.Add(Keys.Add, "Num +");
            ValidKeys.Add(Keys.Subtract, "Num -");
            ValidKeys.Add(Keys.Decimal, "Num .");
            ValidKeys.Add(Keys.Divide, "Num /");
            ValidKeys.Add(Keys.F1, "F1");
            ValidKeys.Add(Keys.F2, "F2");
            ValidKeys.Add(Keys.F3, "F3");
            ValidKeys.Add(Keys.F4, "F4");
            ValidKeys.Add(Keys.F5, "F5");
            ValidKeys.Add(Keys.F6, "F6");
            ValidKeys.Add(Keys.F7, "F7");
            ValidKeys.Add(Keys.F8, "F8");
            ValidKeys.Add(Keys.F9, "F9");
            ValidKeys.Add(Keys.F10, "F10");
            ValidKeys.Add(Keys.F11, "F11");
            ValidKeys.Add(Keys.F12, "F12");
            // The OEM entries are fixed strings, so the label stays the same whatever keyboard
            // layout is active.
            ValidKeys.Add(Keys.Oemtilde, "~" );
            ValidKeys.Add(Keys.OemMinus, "-");
            ValidKeys.Add(Keys.Oemplus, "=");
            ValidKeys.Add(Keys.OemOpenBrackets, "[");
            ValidKeys.Add(Keys.OemCloseBrackets, "]");
            ValidKeys.Add(Keys.OemSemicolon, ";");
            ValidKeys.Add(Keys.OemQuotes, "'");
            ValidKeys.Add(Keys.OemPipe, "\\");
            ValidKeys.Add(Keys.Oemcomma, ",");
            ValidKeys.Add(Keys.OemPeriod, ".");
            ValidKeys.Add(Keys.OemQuestion, "/");
            ValidKeys.Add(Keys.OemBackslash, "<>");
        }

        /// <summary>
        /// Linear search for the entry whose full key value (modifiers included) and context both
        /// equal the arguments. It returns the first such entry, or null if there is none. Ctrl+R
        /// in Editbox and Ctrl+R in Global count as different entries.
        /// </summary>
        internal static CustomShortcut FindCustomShortcut(Keys keys, ShortcutContext shortcutContext) {
            for (int i = 0; i < CustomShortcuts.Count; i++) {
                if (CustomShortcuts[i].Keys == keys && shortcutContext == CustomShortcuts[i].ShortcutContext)
                    return CustomShortcuts[i];
            }
            return null;
        }

        /// <summary>
        /// Resets every table, then applies saved values, and the order matters. The defaults must
        /// be in place first because the [GlobalShortcuts] and [ContextShortcuts] passes only
        /// overwrite keys that already exist. InitMouseShortcuts reads Treebar, Switchbar and
        /// Options settings, so those must be set before this runs, and Options.FirstRunOptions
        /// must already hold the options lines.
        /// </summary>
        internal static void LoadShortcuts() {
            // reset shortcuts
            CustomShortcuts.Clear();
            // ValidKeys has to be rebuilt before anything calls GetKeyText, or bindings would be
            // shown with raw enum names.
            InitValidKeys();
            InitShortcuts(GlobalShortcuts);
            InitMouseShortcuts(MouseShortcuts);

            // load from file
            for (int i = 0; i < Options.FirstRunOptions.Count; i++) {
                if (Utils.Strings.Compare(Options.FirstRunOptions[i], "[GlobalShortcuts]", true)) {
                    int index = i + 1;
                    // The section ends at the last line, at an empty line, or at a line starting
                    // with '[' (the next header). The empty check also guards the [0] index.
                    while (index < Options.FirstRunOptions.Count && (!string.IsNullOrEmpty(Options.FirstRunOptions[index]) && Options.FirstRunOptions[index][0] != '[')) {
                        var line = Options.FirstRunOptions[index];
                        // The text before '=' is not used; the line only needs an '=' after its
                        // first character. A line such as n=9¦131154 yields the parts "9" and
                        // "131154".
                        var charPos = Utils.Strings.FindFirstChar(line, '=');
                        if (charPos > 0) {
                            var command = line.Substring(charPos + 1, line.Length - charPos - 1).Split('¦');
                            // Requires exactly two parts, an action id and a key value. For
                            // n=9¦131154, id 9 is CtrlShiftR, and 131154 is Keys.Control (131072)
                            // plus Keys.R (82), so CtrlShiftR becomes bound to Ctrl+R.
                            if (command.Length == 2) {
                                // Any exception while converting one line drops only that line,
                                // and the loop moves on to the next.
                                try {
                                    GlobalShortcutsEnum key = (GlobalShortcutsEnum)Utils.Num.ToInt(command[0], 0);
                                    Keys val = (Keys)Utils.Num.ToInt(command[1], 0);
                                    // Ids that InitShortcuts did not create, such as 0 (None) or
                                    // values past the last member, are skipped rather than added.
                                    if (GlobalShortcuts.ContainsKey(key))
                                        GlobalShortcuts[key] = val;
                                } catch { }
                            }
                        }
                        index++;
                    }
                    break;
                }
            }
            // load custom shortcuts
            for (int i = 0; i < Options.FirstRunOptions.Count; i++) {
                // [Shortcuts] holds custom commands as the command text, a key value, and an
                // optional context id separated by '¦'. It is found and bounded the same way as
                // [GlobalShortcuts].
                if (Utils.Strings.Compare(Options.FirstRunOptions[i], "[Shortcuts]", true)) {
                    int index = i + 1;
                    while (index < Options.FirstRunOptions.Count && (!string.IsNullOrEmpty(Options.FirstRunOptions[index]) && Options.FirstRunOptions[index][0] != '[')) {
                        var line = Options.FirstRunOptions[index];
                        var charPos = Utils.Strings.FindFirstChar(line, '=');
                        if (charPos > 0) {
                            // The split is on '¦', so a command containing that character is cut
                            // into several parts at it.
                            var command = line.Substring(charPos + 1, line.Length - charPos - 1).Split('¦');
                            // Accepts two or more parts; anything from the fourth part on is not
                            // read.
                            if (command.Length > 1) {
                                try {
                                    // The key value is cast without any check against ValidKeys,
                                    // so any integer becomes a binding.
                                    Keys key = (Keys)Utils.Num.ToInt(command[1], 0);
                                    CustomShortcut cs = new CustomShortcut();
                                    cs.Command = command[0];
                                    cs.Keys = key;
                                    // With no third part the context stays Global. For n=/say
                                    // hi¦131154¦1, the result is the command "/say hi", Ctrl+R, in
                                    // the Editbox context.
                                    if (command.Length > 2)
                                        cs.ShortcutContext = (ShortcutContext)Utils.Num.ToInt(command[2], 0);
                                    // A line with the same key and context as an earlier one
                                    // replaces that entry's command in place. The last line in the
                                    // file wins, and FindCustomShortcut never has two candidates.
                                    var dupCs = FindCustomShortcut(cs.Keys, cs.ShortcutContext);
                                    if (dupCs != null) {
                                        dupCs.Command = cs.Command;
                                    } else
                                        CustomShortcuts.Add(cs);
                                } catch { }
                            }
                        }
                        index++;
                    }
                    break;
                }
            }
            // [ContextShortcuts] carries mouse bindings as a mouse action id and a MouseKeyTypes
            // flags value. Its parsing mirrors the [GlobalShortcuts] pass, including stopping at
            // the first matching header.
            for (int i = 0; i < Options.FirstRunOptions.Count; i++) {
                if (Utils.Strings.Compare(Options.FirstRunOptions[i], "[ContextShortcuts]", true)) {
                    int index = i + 1;
                    while (index < Options.FirstRunOptions.Count && (!string.IsNullOrEmpty(Options.FirstRunOptions[index]) && Options.FirstRunOptions[index][0] != '[')) {
                        var line = Options.FirstRunOptions[index];
                        var charPos = Utils.Strings.FindFirstChar(line, '=');
                        if (charPos > 0) {
                            var command = line.Substring(charPos + 1, line.Length - charPos - 1).Split('¦');
                            if (command.Length == 2) {
                                try {
                                    MouseShortcutsEnum key = (MouseShortcutsEnum)Utils.Num.ToInt(command[0], 0);
                                    // The integer becomes the flag set directly; for example, 9
                                    // gives Ctrl|WheelForward.
                                    MouseKeyTypes val = (MouseKeyTypes)Utils.Num.ToInt(command[1], 0);
                                    // Only ids that InitMouseShortcuts created are updated.
                                    if (MouseShortcuts.ContainsKey(key))
                                        MouseShortcuts[key] = val;
                                } catch { }
                            }
                        }
                        index++;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Reverse lookup from a pressed key value to its action, scanning every binding. The
        /// comparison is on the full value, so Ctrl+R does not match an action bound to plain R.
        /// Returns None when no binding matches, and if two actions share a key only one of them is
        /// returned.
        /// </summary>
        internal static GlobalShortcutsEnum FindShortcut(Keys key) {
            foreach (GlobalShortcutsEnum globalKey in GlobalShortcuts.Keys) {
                if (GlobalShortcuts[globalKey] == key)
                    return globalKey;
            }
            return GlobalShortcutsEnum.None;
        }

        /// <summary>
        /// Fills the given dictionary with the built-in default bindings, clearing it first because
        /// Add throws on duplicates. The dictionary is a parameter, so this can fill a separate
        /// dictionary as well as GlobalShortcuts.
        /// </summary>
        internal static void InitShortcuts(Dictionary<GlobalShortcutsEnum, Keys> shortcuts) {
            shortcuts.Clear();
            shortcuts.Add(GlobalShortcutsEnum.AltF4, Keys.F4 | Keys.Alt);
            shortcuts.Add(GlobalShortcutsEnum.AltR, Keys.Alt | Keys.R);
            shortcuts.Add(GlobalShortcutsEnum.AltD, Keys.Alt | Keys.D);
            shortcuts.Add(GlobalShortcutsEnum.AltP, Keys.Alt | Keys.P);
            shortcuts.Add(GlobalShortcutsEnum.AltL, Keys.Alt | Keys.L);
            shortcuts.Add(GlobalShortcutsEnum.CtrlG, Keys.Control | Keys.G);
            shortcuts.Add(GlobalShortcutsEnum.AltN, Keys.Alt | Keys.N);
            shortcuts.Add(GlobalShortcutsEnum.AltU, Keys.Alt | Keys.U);
            shortcuts.Add(GlobalShortcutsEnum.CtrlShiftR, Keys.Control | Keys.Shift | Keys.R);
            shortcuts.Add(GlobalShortcutsEnum.CtrlS, Keys.Control | Keys.S);
            shortcuts.Add(GlobalShortcutsEnum.AltK, Keys.Alt | Keys.K);
            shortcuts.Add(GlobalShortcutsEnum.CtrlT, Keys.Control | Keys.T);
            shortcuts.Add(GlobalShortcutsEnum.CtrlJ, Keys.Control | Keys.J);
            shortcuts.Add(GlobalShortcutsEnum.CtrlD, Keys.Control | Keys.D);
            shortcuts.Add(GlobalShortcutsEnum.CtrlH, Keys.Control | Keys.H);
            shortcuts.Add(GlobalShortcutsEnum.AltO, Keys.Alt | Keys.O);
            shortcuts.Add(GlobalShortcutsEnum.AltB, Keys.Alt | Keys.B);
            shortcuts.Add(GlobalShortcutsEnum.CtrlF, Keys.Control | Keys.F);
            shortcuts.Add(GlobalShortcutsEnum.CtrlShiftF, Keys.Control | Keys.Shift | Keys.F);
            shortcuts.Add(GlobalShortcutsEnum.F1, Keys.F1);
            shortcuts.Add(GlobalShortcutsEnum.F2, Keys.F2);
            shortcuts.Add(GlobalShortcutsEnum.F11, Keys.F11);
            shortcuts.Add(GlobalShortcutsEnum.CtrlShiftL, Keys.Control | Keys.Shift | Keys.L);
            shortcuts.Add(GlobalShortcutsEnum.CtrlL, Keys.Control | Keys.L);
            shortcuts.Add(GlobalShortcutsEnum.CtrlW, Keys.Control | Keys.W);
            shortcuts.Add(GlobalShortcutsEnum.AltZ, Keys.Alt | Keys.Z);
            shortcuts.Add(GlobalShortcutsEnum.CtrlOemplus, Keys.Control | Keys.Oemplus);
            shortcuts.Add(GlobalShortcutsEnum.CtrlAdd, Keys.Control | Keys.Add);
            shortcuts.Add(GlobalShortcutsEnum.CtrlOemminus, Keys.Control | Keys.OemMinus);
            shortcuts.Add(GlobalShortcutsEnum.CtrlSubstract, Keys.Control | Keys.Subtract);
            shortcuts.Add(GlobalShortcutsEnum.CtrlD0, Keys.Control | Keys.D0);
            shortcuts.Add(GlobalShortcutsEnum.CtrlNumpad0, Keys.Control | Keys.NumPad0);

            shortcuts.Add(GlobalShortcutsEnum.Escape, Keys.Escape);
            // Some defaults are written as OR'd flag members instead of a key name. In WinForms,
            // Space (0x20) | MButton (0x04) | RButton (0x02) is 0x26, the Keys.Up code, so this
            // binding is Ctrl+Alt+Up. On the next line, Space | Back is 0x28, Keys.Down.
            shortcuts.Add(GlobalShortcutsEnum.CtrlAltUp, Keys.Control | Keys.Alt | Keys.Space | Keys.MButton | Keys.RButton);
            shortcuts.Add(GlobalShortcutsEnum.CtrlAltDown, Keys.Control | Keys.Alt | Keys.Space | Keys.Back);

            // The digits use the same approach: Space | LButton | ShiftKey is 0x20 + 0x01 + 0x10 =
            // 0x31, which is Keys.D1, so AltD1 is Alt+1. Each following line combines bits for
            // 0x32 through 0x39, which are D2 to D9.
            shortcuts.Add(GlobalShortcutsEnum.AltD1, Keys.Alt | Keys.Space | Keys.LButton | Keys.ShiftKey);
            shortcuts.Add(GlobalShortcutsEnum.AltD2, Keys.Alt | Keys.Space | Keys.RButton | Keys.ShiftKey);
            shortcuts.Add(GlobalShortcutsEnum.AltD3, Keys.Alt | Keys.Space | Keys.RButton | Keys.LButton | Keys.ShiftKey);
            shortcuts.Add(GlobalShortcutsEnum.AltD4, Keys.Alt | Keys.Space | Keys.MButton | Keys.ShiftKey);
            shortcuts.Add(GlobalShortcutsEnum.AltD5, Keys.Alt | Keys.Space | Keys.MButton | Keys.LButton | Keys.ShiftKey);
            shortcuts.Add(GlobalShortcutsEnum.AltD6, Keys.Alt | Keys.Space | Keys.MButton | Keys.RButton | Keys.ShiftKey);
            shortcuts.Add(GlobalShortcutsEnum.AltD7, Keys.Alt | Keys.Space | Keys.MButton | Keys.RButton | Keys.LButton | Keys.ShiftKey);
            shortcuts.Add(GlobalShortcutsEnum.AltD8, Keys.Alt | Keys.Space | Keys.Back | Keys.ShiftKey);
            shortcuts.Add(GlobalShortcutsEnum.AltD9, Keys.Alt | Keys.Space | Keys.Back | Keys.LButton | Keys.ShiftKey);

            // Space | MButton | LButton is 0x25 (Keys.Left), and adding RButton gives 0x27
            // (Keys.Right), so these are Alt and Ctrl+Alt with the left and right arrows.
            shortcuts.Add(GlobalShortcutsEnum.AltLeft, Keys.Alt | Keys.Space | Keys.MButton | Keys.LButton);
            shortcuts.Add(GlobalShortcutsEnum.AltRight, Keys.Alt | Keys.Space | Keys.MButton | Keys.RButton | Keys.LButton);
            shortcuts.Add(GlobalShortcutsEnum.CtrlAltLeft, Keys.Control | Keys.Alt | Keys.Space | Keys.MButton | Keys.LButton);
            shortcuts.Add(GlobalShortcutsEnum.CtrlAltRight, Keys.Control | Keys.Alt | Keys.Space | Keys.MButton | Keys.RButton | Keys.LButton);

            shortcuts.Add(GlobalShortcutsEnum.CtrlQ, Keys.Control | Keys.Q);
            shortcuts.Add(GlobalShortcutsEnum.CtrlN, Keys.Control | Keys.N);
            shortcuts.Add(GlobalShortcutsEnum.CtrlM, Keys.Control | Keys.M);
            shortcuts.Add(GlobalShortcutsEnum.CtrlAltM, Keys.Control | Keys.Alt | Keys.M);
            shortcuts.Add(GlobalShortcutsEnum.CtrlE, Keys.Control | Keys.E);
            shortcuts.Add(GlobalShortcutsEnum.CtrlB, Keys.Control | Keys.B);
            shortcuts.Add(GlobalShortcutsEnum.CtrlK, Keys.Control | Keys.K);
            shortcuts.Add(GlobalShortcutsEnum.CtrlShiftK, Keys.Control | Keys.Shift | Keys.K);
            shortcuts.Add(GlobalShortcutsEnum.CtrlI, Keys.Control | Keys.I);
            shortcuts.Add(GlobalShortcutsEnum.CtrlU, Keys.Control | Keys.U);
            shortcuts.Add(GlobalShortcutsEnum.CtrlO, Keys.Control | Keys.O);

            // The focus actions have no default key. GetShortcut shows them as an empty string
            // until a [GlobalShortcuts] line binds them.
            shortcuts.Add(GlobalShortcutsEnum.FocusEditbox, Keys.None);
            shortcuts.Add(GlobalShortcutsEnum.FocusTreebar, Keys.None);
            shortcuts.Add(GlobalShortcutsEnum.FocusPrivateMonitor, Keys.None);
            shortcuts.Add(GlobalShortcutsEnum.FocusNoticeMonitor, Keys.None);
            shortcuts.Add(GlobalShortcutsEnum.FocusHighlightsMonitor, Keys.None);
            shortcuts.Add(GlobalShortcutsEnum.FocusNotifyMonitor, Keys.None);
            shortcuts.Add(GlobalShortcutsEnum.FocusUrlCatcherMonitor, Keys.None);
            shortcuts.Add(GlobalShortcutsEnum.FocusDccTransfersMonitor, Keys.None);
            shortcuts.Add(GlobalShortcutsEnum.FocusNicklistMonitor, Keys.None);

            shortcuts.Add(GlobalShortcutsEnum.AltX, Keys.X | Keys.Alt);
            shortcuts.Add(GlobalShortcutsEnum.CtrlR, Keys.R | Keys.Control);
            // The 0x26 (Up) and 0x28 (Down) combinations again, giving Alt+Up, Alt+Down, Ctrl+Up
            // and Ctrl+Down.
            shortcuts.Add(GlobalShortcutsEnum.AltUp, Keys.Alt | Keys.Space | Keys.RButton | Keys.MButton);
            shortcuts.Add(GlobalShortcutsEnum.AltDown, Keys.Alt | Keys.Space | Keys.Back);
            shortcuts.Add(GlobalShortcutsEnum.CtrlUp, Keys.Control | Keys.Space | Keys.MButton | Keys.RButton);
            shortcuts.Add(GlobalShortcutsEnum.CtrlDown, Keys.Control | Keys.Space | Keys.Back);
            shortcuts.Add(GlobalShortcutsEnum.AltJ, Keys.Alt | Keys.J);
            shortcuts.Add(GlobalShortcutsEnum.CtrlShiftT, Keys.Control | Keys.Shift | Keys.T);

            // Prior and Next are the PageUp and PageDown codes, bound here with no modifier.
            shortcuts.Add(GlobalShortcutsEnum.PageUp, Keys.Prior);
            shortcuts.Add(GlobalShortcutsEnum.PageDown, Keys.Next);

            shortcuts.Add(GlobalShortcutsEnum.ActivateNextCycle, Keys.None);
            shortcuts.Add(GlobalShortcutsEnum.ActivateNextCycleMin, Keys.None);
            shortcuts.Add(GlobalShortcutsEnum.ActivatePrevCycle, Keys.None);
            shortcuts.Add(GlobalShortcutsEnum.ActivatePrevCycleMin, Keys.None);
            // Back | MButton | LButton is 0x08 + 0x04 + 0x01 = 0x0D, which is Keys.Return, so
            // these are Ctrl+Enter and Alt+Enter.
            shortcuts.Add(GlobalShortcutsEnum.CtrlEnter, Keys.Control | Keys.Back | Keys.MButton | Keys.LButton);
            shortcuts.Add(GlobalShortcutsEnum.AltEnter, Keys.Alt | Keys.Back | Keys.MButton | Keys.LButton);
            shortcuts.Add(GlobalShortcutsEnum.AddStrikeOut, Keys.None);
            shortcuts.Add(GlobalShortcutsEnum.DebugScripts, Keys.None);
        }

        /// <summary>
        /// Display text for an action's current binding. It is empty when the action has no entry,
        /// and also empty when the action is bound to Keys.None, because GetKeyText then adds
        /// nothing.
        /// </summary>
        internal static string GetShortcut(GlobalShortcutsEnum key) {
            if (!GlobalShortcuts.ContainsKey(key))
                return string.Empty;
            return GetKeyText(GlobalShortcuts[key]);
        }

        /// <summary>
        /// Fixed English label for each action. Any value not in the switch, such as None or an
        /// out-of-range cast, falls through to "Unknown".
        /// </summary>
        internal static string GetText(GlobalShortcutsEnum text) {
            switch (text) {
                case GlobalShortcutsEnum.AltF4: return "Exit AdiIRC";
                case GlobalShortcutsEnum.AltR: return "Open Script Editor";
                case GlobalShortcutsEnum.AltD: return "Open Edit Aliases";
                case GlobalShortcutsEnum.AltP: return "Open Edit Menus";
                case GlobalShortcutsEnum.AltL: return "Open Channel List";
                case GlobalShortcutsEnum.CtrlG: return "Show/Hide Treebar";
                case GlobalShortcutsEnum.AltN: return "Show/Hide Notify";
                case GlobalShortcutsEnum.AltU: return "Show/Hide Url Catcher";
                case GlobalShortcutsEnum.CtrlShiftR: return "Toggle Mute Sounds";
                case GlobalShortcutsEnum.CtrlS: return "Open Server List";
                case GlobalShortcutsEnum.AltK: return "Focus Toolbar Search box";
                case GlobalShortcutsEnum.CtrlT: return "Open new server window/tab";
                case GlobalShortcutsEnum.CtrlJ: return "Open Winamp playlist search";
                case GlobalShortcutsEnum.CtrlD: return "Toggle Show on Desktop";
                case GlobalShortcutsEnum.CtrlH: return "Cycle highlighted windows";
                case GlobalShortcutsEnum.AltO: return "Open Options";
                case GlobalShortcutsEnum.AltB: return "Open address book";
                case GlobalShortcutsEnum.CtrlF: return "Open search";
                case GlobalShortcutsEnum.CtrlShiftF: return "Open global search";
                case GlobalShortcutsEnum.F1: return "Open help";
                case GlobalShortcutsEnum.F2: return "Show/Hide all Monitor Panels";
                case GlobalShortcutsEnum.F11: return "Enter/Exit fullscreen";
                case GlobalShortcutsEnum.CtrlShiftL: return "Show/Hide Unread line marker";
                case GlobalShortcutsEnum.CtrlL: return "Scroll to Unread line marker";
                case GlobalShortcutsEnum.CtrlW: return "Close current window";
                case GlobalShortcutsEnum.AltZ: return "Close current window (2)";
                case GlobalShortcutsEnum.CtrlOemplus: return "Zoom in the text buffer font";
                case GlobalShortcutsEnum.CtrlAdd: return "Zoom in the text buffer font (2)";
                case GlobalShortcutsEnum.CtrlOemminus: return "Zoom out the text buffer font";
                case GlobalShortcutsEnum.CtrlSubstract: return "Zoom out the text buffer font (2)";
                case GlobalShortcutsEnum.CtrlD0: return "Reset the text buffer font zoom";
                case GlobalShortcutsEnum.CtrlNumpad0: return "Reset the text buffer font zoom (2)";
                case GlobalShortcutsEnum.Escape: return "Minimize windows";
                case GlobalShortcutsEnum.CtrlAltUp: return "Increase opacity to the window";
                case GlobalShortcutsEnum.CtrlAltDown: return "Decrease opacity to the window";
                case GlobalShortcutsEnum.AltD1: return "Activate window 1";
                case GlobalShortcutsEnum.AltD2: return "Activate window 2";
                case GlobalShortcutsEnum.AltD3: return "Activate window 3";
                case GlobalShortcutsEnum.AltD4: return "Activate window 4";
                case GlobalShortcutsEnum.AltD5: return "Activate window 5";
                case GlobalShortcutsEnum.AltD6: return "Activate window 6";
                case GlobalShortcutsEnum.AltD7: return "Activate window 7";
                case GlobalShortcutsEnum.AltD8: return "Activate window 8";
                case GlobalShortcutsEnum.AltD9: return "Activate window 9";
                case GlobalShortcutsEnum.AltLeft: return "Activate previous window, including minimized windows";
                case GlobalShortcutsEnum.AltRight: return "Activate next window, including minimized windows";
                case GlobalShortcutsEnum.CtrlAltLeft: return "Activate previous window, excluding minimized windows";
                case GlobalShortcutsEnum.CtrlAltRight: return "Activate next window, excluding minimized windows";
                case GlobalShortcutsEnum.CtrlQ: return "Activate next private window";
                case GlobalShortcutsEnum.CtrlN: return "Activate next channel window";
                case GlobalShortcutsEnum.CtrlM: return "Activate next unread window";
                case GlobalShortcutsEnum.CtrlAltM: return "Activate next unread window with unread messages";
                case GlobalShortcutsEnum.CtrlE: return "Add emoticon text to the Editbox";
                case GlobalShortcutsEnum.CtrlB: return "Add bold text to the Editbox";
                case GlobalShortcutsEnum.CtrlI: return "Add italic text to the Editbox";
                case GlobalShortcutsEnum.CtrlU: return "Add underline text to the Editbox";
                case GlobalShortcutsEnum.CtrlO: return "Add stop control code to the Editbox";
                case GlobalShortcutsEnum.CtrlK: return "Add color text to the Editbox";
                case GlobalShortcutsEnum.CtrlShiftK: return "Add rgb color text to the Editbox";
                case GlobalShortcutsEnum.FocusEditbox: return "Focus the Editbox in the current active window";
                case GlobalShortcutsEnum.FocusTreebar: return "Focus the Treebar";
                case GlobalShortcutsEnum.FocusPrivateMonitor: return "Focus the Private Monitor Panel";
                case GlobalShortcutsEnum.FocusNoticeMonitor: return "Focus the Notice Monitor Panel";
                case GlobalShortcutsEnum.FocusHighlightsMonitor: return "Focus the Highlights Monitor Panel";
                case GlobalShortcutsEnum.FocusNotifyMonitor: return "Focus the Notify Monitor Panel";
                case GlobalShortcutsEnum.FocusUrlCatcherMonitor: return "Focus the Url Catcher Monitor Panel";
                case GlobalShortcutsEnum.FocusDccTransfersMonitor: return "Focus the DCC Transfer Monitor Panel";
                case GlobalShortcutsEnum.FocusNicklistMonitor: return "Focus the Global Nicklist Monitor Panel";
                case GlobalShortcutsEnum.AltX: return "Toggle window normal/fullscreen mode";
                case GlobalShortcutsEnum.CtrlR: return "Add reverse control code to the Editbox";
                case GlobalShortcutsEnum.AltUp: return "Scrolls up in Editbox message history";
                case GlobalShortcutsEnum.AltDown: return "Scrolls down in Editbox message history";
                case GlobalShortcutsEnum.CtrlUp: return "Scrolls one message line up";
                case GlobalShortcutsEnum.CtrlDown: return "Scrolls one message line down";
                case GlobalShortcutsEnum.AltJ: return "Open Favorites";
                case GlobalShortcutsEnum.CtrlShiftT: return "Restore closed window";
                case GlobalShortcutsEnum.PageUp: return "Scrolls one message page up";
                case GlobalShortcutsEnum.PageDown: return "Scrolls one message page down";
                case GlobalShortcutsEnum.ActivateNextCycle: return "Activate next window in cycle order, excluding minimized windows";
                case GlobalShortcutsEnum.ActivateNextCycleMin: return "Activate next window in cycle order, including minimized windows";
                case GlobalShortcutsEnum.ActivatePrevCycle: return "Activate prev window in cycle order, excluding minimized windows";
                case GlobalShortcutsEnum.ActivatePrevCycleMin: return "Activate prev window in cycle order, including minimized windows";
                case GlobalShortcutsEnum.CtrlEnter: return "Send commands as plain the in the Editbox";
                case GlobalShortcutsEnum.AltEnter: return "Add newline in the Editbox";
                case GlobalShortcutsEnum.AddStrikeOut: return "Add strikethrough text to the Editbox";
                case GlobalShortcutsEnum.DebugScripts: return "Open debug scripts";
            }
            return "Unknown";
        }

        /// <summary>
        /// Every listed member, and any other value through the final return, yields
        /// Language.Global, so the result does not depend on the argument.
        /// </summary>
        internal static string GetContextText(GlobalShortcutsEnum text)
        {
            switch (text) {
                case GlobalShortcutsEnum.AltF4: return Language.Global;
                case GlobalShortcutsEnum.AltR: return Language.Global;
                case GlobalShortcutsEnum.AltD: return Language.Global;
                case GlobalShortcutsEnum.AltP: return Language.Global;
                case GlobalShortcutsEnum.AltL: return Language.Global;
                case GlobalShortcutsEnum.CtrlG: return Language.Global;
                case GlobalShortcutsEnum.AltN: return Language.Global;
                case GlobalShortcutsEnum.AltU: return Language.Global;
                case GlobalShortcutsEnum.CtrlShiftR: return Language.Global;
                case GlobalShortcutsEnum.CtrlS: return Language.Global;
                case GlobalShortcutsEnum.AltK: return Language.Global;
                case GlobalShortcutsEnum.CtrlT: return Language.Global;
                case GlobalShortcutsEnum.CtrlJ: return Language.Global;
                case GlobalShortcutsEnum.CtrlD: return Language.Global;
                case GlobalShortcutsEnum.CtrlH: return Language.Global;
                case GlobalShortcutsEnum.AltO: return Language.Global;
                case GlobalShortcutsEnum.AltB: return Language.Global;
                case GlobalShortcutsEnum.CtrlF: return Language.Global;
                case GlobalShortcutsEnum.CtrlShiftF: return Language.Global;
                case GlobalShortcutsEnum.F1: return Language.Global;
                case GlobalShortcutsEnum.F2: return Language.Global;
                case GlobalShortcutsEnum.F11: return Language.Global;
                case GlobalShortcutsEnum.CtrlShiftL: return Language.Global;
                case GlobalShortcutsEnum.CtrlL: return Language.Global;
                case GlobalShortcutsEnum.CtrlW: return Language.Global;
                case GlobalShortcutsEnum.AltZ: return Language.Global;
                case GlobalShortcutsEnum.CtrlOemplus: return Language.Global;
                case GlobalShortcutsEnum.CtrlAdd: return Language.Global;
                case GlobalShortcutsEnum.CtrlOemminus: return Language.Global;
                case GlobalShortcutsEnum.CtrlSubstract: return Language.Global;
                case GlobalShortcutsEnum.CtrlD0: return Language.Global;
                case GlobalShortcutsEnum.CtrlNumpad0: return Language.Global;
                case GlobalShortcutsEnum.Escape: return Language.Global;
                case GlobalShortcutsEnum.CtrlAltUp: return Language.Global;
                case GlobalShortcutsEnum.CtrlAltDown: return Language.Global;
                case GlobalShortcutsEnum.AltD1: return Language.Global;
                case GlobalShortcutsEnum.AltD2: return Language.Global;
                case GlobalShortcutsEnum.AltD3: return Language.Global;
                case GlobalShortcutsEnum.AltD4: return Language.Global;
                case GlobalShortcutsEnum.AltD5: return Language.Global;
                case GlobalShortcutsEnum.AltD6: return Language.Global;
                case GlobalShortcutsEnum.AltD7: return Language.Global;
                case GlobalShortcutsEnum.AltD8: return Language.Global;
                case GlobalShortcutsEnum.AltD9: return Language.Global;
                case GlobalShortcutsEnum.AltLeft: return Language.Global;
                case GlobalShortcutsEnum.AltRight: return Language.Global;
                case GlobalShortcutsEnum.CtrlAltLeft: return Language.Global;
                case GlobalShortcutsEnum.CtrlAltRight: return Language.Global;
                case GlobalShortcutsEnum.CtrlQ: return Language.Global;
                case GlobalShortcutsEnum.CtrlN: return Language.Global;
                case GlobalShortcutsEnum.CtrlM: return Language.Global;
                case GlobalShortcutsEnum.CtrlAltM: return Language.Global;
                case GlobalShortcutsEnum.CtrlE: return Language.Global;
                case GlobalShortcutsEnum.CtrlB: return Language.Global;
                case GlobalShortcutsEnum.CtrlI: return Language.Global;
                case GlobalShortcutsEnum.CtrlU: return Language.Global;
                case GlobalShortcutsEnum.CtrlO: return Language.Global;
                case GlobalShortcutsEnum.CtrlK: return Language.Global;
                case GlobalShortcutsEnum.CtrlShiftK: return Language.Global;
                case GlobalShortcutsEnum.FocusEditbox: return Language.Global;
                case GlobalShortcutsEnum.FocusTreebar: return Language.Global;
                case GlobalShortcutsEnum.FocusPrivateMonitor: return Language.Global;
                case GlobalShortcutsEnum.FocusNoticeMonitor: return Language.Global;
                case GlobalShortcutsEnum.FocusHighlightsMonitor: return Language.Global;
                case GlobalShortcutsEnum.FocusNotifyMonitor: return Language.Global;
                case GlobalShortcutsEnum.FocusUrlCatcherMonitor: return Language.Global;
                case GlobalShortcutsEnum.FocusDccTransfersMonitor: return Language.Global;
                case GlobalShortcutsEnum.FocusNicklistMonitor: return Language.Global;
                case GlobalShortcutsEnum.AltX: return Language.Global;
                case GlobalShortcutsEnum.CtrlR: return Language.Global;
                case GlobalShortcutsEnum.AltUp: return Language.Global;
                case GlobalShortcutsEnum.AltDown: return Language.Global;
                case GlobalShortcutsEnum.CtrlUp: return Language.Global;
                case GlobalShortcutsEnum.CtrlDown: return Language.Global;
                case GlobalShortcutsEnum.AltJ: return Language.Global;
                case GlobalShortcutsEnum.CtrlShiftT: return Language.Global;
                case GlobalShortcutsEnum.PageUp: return Language.Global;
                case GlobalShortcutsEnum.PageDown: return Language.Global;
                case GlobalShortcutsEnum.ActivateNextCycle: return Language.Global;
                case GlobalShortcutsEnum.ActivateNextCycleMin: return Language.Global;
                case GlobalShortcutsEnum.ActivatePrevCycle: return Language.Global;
                case GlobalShortcutsEnum.ActivatePrevCycleMin: return Language.Global;
                case GlobalShortcutsEnum.CtrlEnter: return Language.Global;
                case GlobalShortcutsEnum.AltEnter: return Language.Global;
                case GlobalShortcutsEnum.AddStrikeOut: return Language.Global;
                case GlobalShortcutsEnum.DebugScripts: return Language.Global;
            }
            return Language.Global;
        }

        /// <summary>
        /// Builds a readable binding string such as "Ctrl+Shift+R". Modifiers are written in the
        /// fixed order Ctrl, Alt, Shift, and each is cleared from key once written so that only the
        /// plain key code remains. A '+' is added only when str is already non-empty. For example,
        /// Keys.Control | Keys.Alt | Keys.M gives "Ctrl", then "Ctrl+Alt", and leaves Keys.M, which
        /// ValidKeys names "M", for "Ctrl+Alt+M".
        /// </summary>
        internal static string GetKeyText(Keys key) {
            string str = string.Empty;
            if ((key & Keys.Control) == Keys.Control) {
                str += "Ctrl";
                key &= ~Keys.Control;
            }
            if ((key & Keys.Alt) == Keys.Alt) {
                str += (!string.IsNullOrEmpty(str) ? "+" : "") + "Alt";
                key &= ~Keys.Alt;
            }
            if ((key & Keys.Shift) == Keys.Shift) {
                str += (!string.IsNullOrEmpty(str) ? "+" : "") + "Shift";
                key &= ~Keys.Shift;
            }
            // The right Alt key code itself (RMenu) is written as "Altgr" and its bits are
            // cleared, so it is not looked up in ValidKeys afterwards.
            if ((key & Keys.KeyCode) == Keys.RMenu) {
                str += (!string.IsNullOrEmpty(str) ? "+" : "") + "Altgr";
                key &= ~Keys.RMenu;
            }
            // The remaining code is looked up in ValidKeys, and codes without an entry fall back
            // to the Keys enum name. Keys.None adds nothing, so a binding with only modifiers
            // shows just those, and an unbound action shows an empty string.
            if (key != Keys.None) {
                if (ValidKeys.ContainsKey(key))
                    str += (!string.IsNullOrEmpty(str) ? "+" : "") + ValidKeys[key];
                else
                    str += (!string.IsNullOrEmpty(str) ? "+" : "") + key;
            }
            return str;
        }

        /// <summary>
        /// Turns UI check states into MouseKeyTypes flags, setting one bit for each true argument.
        /// All false gives None, and the result can be shown with MouseKeysToText.
        /// </summary>
        internal static MouseKeyTypes TextMouseToKeys(bool control, bool alt, bool shift, bool wheelForward, bool wheelBackward, bool buttonForward, bool buttonBackWord) {
            MouseKeyTypes keys = MouseKeyTypes.None;
            if (control) keys |= MouseKeyTypes.Ctrl;
            if (alt) keys |= MouseKeyTypes.Alt;
            if (shift) keys |= MouseKeyTypes.Shift;
            if (wheelForward) keys |= MouseKeyTypes.WheelForward;
            if (wheelBackward) keys |= MouseKeyTypes.WheelBackward;
            if (buttonForward) keys |= MouseKeyTypes.ButtonForward;
            if (buttonBackWord) keys |= MouseKeyTypes.ButtonBackward;
            return keys;
        }

        /// <summary>
        /// Relies on the flags enum's ToString, which joins the names of set members with ", ".
        /// Replacing that separator gives text such as "Ctrl+WheelForward", and None gives "None".
        /// </summary>
        internal static string MouseKeysToText(MouseKeyTypes keys) {
            return keys.ToString().Replace(", ", "+");
        }

        /// <summary>
        /// Builds a key value from modifier check states plus a key name. The name goes through
        /// Enum.Parse, which is case-sensitive in this overload and expects a Keys member name such
        /// as "R", "F5" or "PageUp", not ValidKeys labels like "Num +". Empty text returns only the
        /// modifiers, so TextToKeys(true, false, false, "R") is Ctrl+R and TextToKeys(true, false,
        /// false, "") is just Keys.Control.
        /// </summary>
        internal static Keys TextToKeys(bool control, bool alt, bool shift, string text) {
            Keys key = Keys.None;
            if (control) key |= Keys.Control;
            if (alt) key |= Keys.Alt;
            if (shift) key |= Keys.Shift;
            if (!string.IsNullOrEmpty(text)) {
                try {
                    Keys parsedKey = (Keys)Enum.Parse(typeof(Keys), text);
                    // A numeric string is taken as a raw value, so "0" parses to None. A None
                    // result, like a parse failure, returns Keys.None with the modifiers dropped.
                    if (parsedKey == Keys.None) return Keys.None;
                    key |= parsedKey;
                } catch { return Keys.None; }
            }
            return key;
        }

        /// <summary>
        /// Maps a window number from 1 to 9 to its AltD1 to AltD9 action. Any other number,
        /// including 0 and 10, gives None.
        /// </summary>
        internal static GlobalShortcutsEnum GetNumericShortcut(int n) {
            switch (n) {
                case 1: return GlobalShortcutsEnum.AltD1;
                case 2: return GlobalShortcutsEnum.AltD2;
                case 3: return GlobalShortcutsEnum.AltD3;
                case 4: return GlobalShortcutsEnum.AltD4;
                case 5: return GlobalShortcutsEnum.AltD5;
                case 6: return GlobalShortcutsEnum.AltD6;
                case 7: return GlobalShortcutsEnum.AltD7;
                case 8: return GlobalShortcutsEnum.AltD8;
                case 9: return GlobalShortcutsEnum.AltD9;
                default: return GlobalShortcutsEnum.None;
            }
        }

        /// <summary>
        /// Resets the given dictionary so that every MouseShortcutsEnum member exists with None,
        /// then applies defaults from the current scroll and extra-button settings. The Clear is
        /// required because Add would throw on a second call.
        /// </summary>
        internal static void InitMouseShortcuts(Dictionary<MouseShortcutsEnum, MouseKeyTypes> list) {
            list.Clear();
            // Enumerating the enum's values guarantees an entry for every member, which the
            // [ContextShortcuts] pass relies on when it checks ContainsKey.
            foreach (var item in (MouseShortcutsEnum[])Enum.GetValues(typeof(MouseShortcutsEnum))) {
                list.Add(item, MouseKeyTypes.None);
            }
            // The wheel defaults apply only to the plain Next and Prev actions; the Min and Cycle
            // variants stay None unless the options text sets them.
            if (GUI.Controls.Treebar.UseMouseScroll) {
                list[MouseShortcutsEnum.TreebarNext] = MouseKeyTypes.WheelForward;
                list[MouseShortcutsEnum.TreebarPrev] = MouseKeyTypes.WheelBackward;
            }
            if (GUI.Controls.Switchbar.UseMouseScroll) {
                list[MouseShortcutsEnum.SwitchbarNext] = MouseKeyTypes.WheelForward;
                list[MouseShortcutsEnum.SwitchbarPrev] = MouseKeyTypes.WheelBackward;
            }
            // When UseXButtons is off, both Global actions keep None. When SwapXButtons is set,
            // the two extra buttons trade places: ButtonBackward goes to GlobalNext and
            // ButtonForward to GlobalPrev.
            if (Options.UseXButtons) {
                list[MouseShortcutsEnum.GlobalNext] = Options.SwapXButtons ? MouseKeyTypes.ButtonBackward : MouseKeyTypes.ButtonForward;
                list[MouseShortcutsEnum.GlobalPrev] = Options.SwapXButtons ? MouseKeyTypes.ButtonForward : MouseKeyTypes.ButtonBackward;
            }
        }
    }
}
