/*
 * Manages system-wide hotkeys registered on the main form's window handle. GlobalKeysCmd parses a
 * /globalkeys script command to add, update, remove or list entries. Entries live in a
 * case-insensitive dictionary from key text to GlobalKey, which holds the bound command and the
 * hotkey id passed to RegisterHotKey. Ids come from a counter that only grows, and FindGlobalKey
 * maps an id back to its entry. Registration and unregistration both use the main form's handle,
 * so they target the same window.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;

namespace ZensaLix.Utils
{
    internal static class GlobalHotkeys
    {
        #region Public Classes

        /// <summary>
        /// One registered hotkey: the key text as typed, its registration id and the script command
        /// bound to it.
        /// </summary>
        internal class GlobalKey
        {
            internal string Key;
            internal int Index;
            internal string Command;
        }

        #endregion Public Classes

        #region Public Fields

        /// <summary>
        /// Maps key text to entry; OrdinalIgnoreCase makes "Ctrl+F5" and "ctrl+f5" the same key.
        /// The text is compared as written, so "F5+Ctrl" is a separate entry even though it
        /// describes the same combination.
        /// </summary>
        private static readonly Dictionary<string, GlobalKey> GlobalKeys =
            new Dictionary<string, GlobalKey>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Last id handed out. It is incremented before each registration attempt, including failed
        /// ones, so ids are not reused within a run.
        /// </summary>
        private static int currentIndex;

        #endregion Public Fields

        #region Public Methods

        /// <summary>
        /// Handles /globalkeys. param[1] may be a switch group starting with '-', whose letters a,
        /// u and d choose add, update or delete; other letters are ignored. When several are given,
        /// add wins over update and update over delete. Without a switch, every key and its command
        /// is listed. Add and update read the key and command from the next two params, and delete
        /// reads only the key.
        /// </summary>
        internal static void GlobalKeysCmd(string[] param, string window, bool quiet, Script script, int line)
        {
            var inspIndex = 1;
            var addNew = false;
            var removeKey = false;
            var updateKey = false;
            if (inspIndex < param.Length && !string.IsNullOrEmpty(param[inspIndex]) && param[inspIndex][0] == '-')
            {
                for (var i = 0; i < param[inspIndex].Length; i++)
                {
                    switch (param[inspIndex][i])
                    {
                        case 'a':
                            addNew = true;
                            break;

                        case 'u':
                            updateKey = true;
                            break;

                        case 'd':
                            removeKey = true;
                            break;
                    }
                }
                // Arguments after the switch group start one position later.
                inspIndex++;
            }
            if (addNew)
            {
                // Needs both the key and the command: with param {"/globalkeys", "-a", "ctrl+f5"},
                // inspIndex is 2 and 3 >= 3, so missing parameters are reported.
                if (inspIndex + 1 >= param.Length)
                {
                    Scripting.ShowScriptError(script, "/globalkeys: " + Language.InsufficientParameters, line);
                }
                else
                {
                    var key = param[inspIndex];
                    ++inspIndex;
                    // Only this one param becomes the command; later params are not joined to it.
                    var command = param[inspIndex];
                    if (GlobalKeys.ContainsKey(key))
                    {
                        Scripting.ShowScriptError(script, "/globalkeys: " + string.Format("key '{0}' already exists", key), line);
                    }
                    else
                    {
                        ++currentIndex;
                        if (!RegisterGlobalHotkey(key, currentIndex))
                        {
                            Scripting.ShowScriptError(script, "/globalkeys: " + string.Format("unable to register the key '{0}'", key), line);
                        }
                        else
                        {
                            // An entry is added only after RegisterHotKey succeeds, so every entry
                            // in the dictionary was registered when it was added.
                            GlobalKeys.Add(key, new GlobalKey()
                            {
                                Key = key,
                                Index = currentIndex,
                                Command = command
                            });
                            Scripting.ClientMessage("/globalkeys: " + string.Format("registered key '{0}'", key), window, false, quiet);
                        }
                    }
                }
            }
            else if (updateKey)
            {
                if (inspIndex + 1 >= param.Length)
                {
                    Scripting.ShowScriptError(script, "/globalkeys: " + Language.InsufficientParameters, line);
                }
                else
                {
                    var str = param[inspIndex];
                    ++inspIndex;
                    string command = param[inspIndex];
                    if (!GlobalKeys.ContainsKey(str))
                    {
                        Scripting.ShowScriptError(script, "/globalkeys: " + string.Format("no such key '{0}'", str), line);
                    }
                    else
                    {
                        // Only the bound command changes; the system registration and its id stay
                        // as they are.
                        GlobalKeys[str].Command = command;
                        Scripting.ClientMessage("/globalkeys: " + string.Format("updated command for '{0}'", str), window, false, quiet);
                    }
                }
            }
            else if (removeKey)
            {
                if (inspIndex >= param.Length)
                {
                    Scripting.ShowScriptError(script, "/globalkeys: " + Language.InsufficientParameters, line);
                }
                else
                {
                    var str = param[inspIndex];
                    if (!GlobalKeys.ContainsKey(str))
                    {
                        Scripting.ShowScriptError(script, "/globalkeys: " + string.Format("no such key '{0}'", str), line);
                    }
                    else
                    {
                        // The id is unregistered before the entry is removed, while the id is
                        // still known.
                        UnregisterHotkey(GlobalKeys[str].Index);
                        GlobalKeys.Remove(str);
                        Scripting.ClientMessage("/globalkeys: " + string.Format("removed key '{0}'", str), window, false, quiet);
                    }
                }
            }
            else
            {
                foreach (var key in GlobalKeys.Keys)
                    Scripting.ClientMessage("/globalkeys: " + key + " = " + GlobalKeys[key].Command, window, false, quiet);
            }
        }

        /// <summary>
        /// Turns text like "ctrl+shift+f5" into RegisterHotKey arguments, splitting on '+' or
        /// '&amp;'. Empty tokens are skipped. A token that is neither a modifier nor a Keys name
        /// returns false without registering. Key text with only modifiers registers with key code
        /// 0.
        /// </summary>
        internal static bool RegisterGlobalHotkey(string globalkey, int index)
        {
            if (string.IsNullOrEmpty(globalkey))
            {
                return false;
            }
            var shift = false;
            var alt = false;
            var ctrl = false;
            var keyCode = 0;
            var keys = globalkey.Split('+', '&');
            for (var i = 0; i < keys.Length; i++)
            {
                if (keys[i].Trim().Length < 1)
                {
                    continue;
                }
                // Modifier and key names ignore case, so "f5" gives F5. A later key token replaces
                // an earlier one.
                switch (keys[i].ToLower())
                {
                    case "shift":
                        shift = true;
                        break;

                    case "alt":
                        alt = true;
                        break;

                    case "ctrl":
                        ctrl = true;
                        break;

                    default:
                        Keys k;
                        try
                        {
                            k = (Keys)Enum.Parse(typeof(Keys), keys[i], true);
                        }
                        catch (Exception)
                        {
                            return false;
                        }
                        // For an enum, GetHashCode yields the underlying value, so Keys.F5 gives
                        // 116, its virtual-key code.
                        keyCode = k.GetHashCode();
                        break;
                }
            }

            // Modifier bits as RegisterHotKey expects: alt 1, ctrl 2, shift 4, so ctrl+shift gives
            // 6.
            byte flags = 0;
            if (ctrl)
            {
                flags += 2;
            }
            if (alt)
            {
                flags += 1;
            }
            if (shift)
            {
                flags += 4;
            }
            Tools.SDebug("GlobalHotKey: registering new " + globalkey + " - " + index);
            // RegisterHotKey returns false when the combination is already registered elsewhere.
            var ret = NativeMethods.RegisterHotKey(Options.Options.MainForm.Handle, index, flags, keyCode);
            Tools.SDebug("GlobalHotKey: register result is " + ret + " - " + globalkey + " - " + index);
            return ret;
        }

        /// <summary>
        /// Releases the id on the main form's window; the dictionary is not touched.
        /// </summary>
        internal static void UnregisterHotkey(int index)
        {
            Tools.SDebug("GlobalHotKey: unregistered, handle is " + Options.Options.MainForm.IsHandleCreated + " - " + index);
            NativeMethods.UnregisterHotKey(Options.Options.MainForm.Handle, index);
        }

        /// <summary>
        /// Unregisters every id but keeps all entries, so FindGlobalKey still resolves them
        /// afterwards.
        /// </summary>
        internal static void UnregisterAll()
        {
            foreach (var key in GlobalKeys.Keys) {
                UnregisterHotkey(GlobalKeys[key].Index);
            }
        }

        /// <summary>
        /// Linear search by registration id; returns null if no entry has that id.
        /// </summary>
        internal static GlobalKey FindGlobalKey(int index)
        {
            foreach (var key in GlobalKeys.Keys) {
                if (GlobalKeys[key].Index == index) {
                    return GlobalKeys[key];
                }
            }
            return null;
        }
        #endregion Public Methods
    }
}
