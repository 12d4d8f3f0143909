/*
 * Manages Hunspell spell checking with one default language and optional per-window languages.
 * SpellCheck keeps DefaultLang and a Windows map. Every Check, Add, Remove and GetSuggestions call
 * goes to the window's own SpellCheckItem when one is registered, and otherwise to DefaultLang.
 * Each SpellCheckItem loads <lang>.aff and <lang>.dic from DictFolder plus a user word list,
 * <lang>.exc, which Add and Remove keep in step with the in-memory dictionary. Until SetLang()
 * runs, DefaultLang is null and Check returns false for windows without their own language.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZensaLix.GUI;

namespace ZensaLix.Utils
{
    internal static class SpellCheck
    {
        internal static readonly List<string> Ignore = new List<string>();
        internal static readonly string DictFolder = Files.Combine(Program.ConfDir, "Dict");
        internal static SpellCheckItem DefaultLang;
        internal static string LastAddedWord = string.Empty;

        internal static Dictionary<FormWindow, SpellCheckItem> Windows = new Dictionary<FormWindow, SpellCheckItem>();

        internal static void RemoveWindow(FormWindow formWindow)
        {
            if (formWindow != null)
            {
                if (Windows.ContainsKey(formWindow))
                {
                    Windows.Remove(formWindow);
                }
            }
        }

        /// <summary>
        /// Any previous entry is dropped, and a new one is created only when the window names a
        /// language, so clearing SpellCheckLanguage sends the window back to DefaultLang.
        /// </summary>
        internal static void SetLang(FormWindow formWindow)
        {
            // Remove the old lang for window, if we did previously set one
            if (formWindow != null)
            {
                if (Windows.ContainsKey(formWindow))
                {
                    Windows.Remove(formWindow);
                }
            }

            // Create a new lang for custom window
            if (formWindow != null && !string.IsNullOrEmpty(formWindow.SpellCheckLanguage))
            {
                Windows.Add(formWindow, new SpellCheckItem(formWindow.SpellCheckLanguage));
            }
        }

        internal static void SetLang()
        {
            // The old default's Hunspell instance is released before the replacement loads.
            if (DefaultLang != null)
                DefaultLang.Dispose();
            DefaultLang = new SpellCheckItem(Options.Options.SpellCheckLang);
        }

        internal static bool WordExist(string word, FormWindow formWindow)
        {
            // Looks the word up in the language's .exc file, read from disk on every call, rather
            // than in the Hunspell dictionary; a missing file means false.
            string lang = Options.Options.SpellCheckLang;
            if (formWindow != null)
            {
                // If window has a custom spellchecklanguage use it instead
                if (!string.IsNullOrEmpty(formWindow.SpellCheckLanguage))
                {
                    lang = formWindow.SpellCheckLanguage;
                }
            }

            var excFile = Files.Combine(DictFolder, lang + ".exc");
            if (!File.Exists(excFile)) return false;
            var txt = Files.ReadFile(excFile);
            for (int i = 0; i < txt.Count; i++)
            {
                if (Strings.Compare(txt[i], word))
                {
                    return true;
                }
            }
            return false;
        }

        internal static void Add(string word, FormWindow formWindow)
        {
            // If this window has been set to a different language from the default...
            if (formWindow != null)
            {
                if (Windows.ContainsKey(formWindow) && Windows[formWindow] != null)
                {
                    Windows[formWindow].Add(word);
                    return;
                }
                
            }

            if (DefaultLang != null)
                DefaultLang.Add(word);
        }

        internal static void Remove(string word, FormWindow formWindow)
        {
            // If this window has been set to a different language from the default...
            if (formWindow != null)
            {
                if (Windows.ContainsKey(formWindow) && Windows[formWindow] != null)
                {
                    Windows[formWindow].Remove(word);
                    return;
                }
            }

            if (DefaultLang != null)
                DefaultLang.Remove(word);
        }

        /// <summary>
        /// With no window entry and no DefaultLang the word is reported as not found, whereas a
        /// SpellCheckItem with no dictionary loaded reports it as correct.
        /// </summary>
        internal static bool Check(string word, FormWindow formWindow)
        {
            // If this window has been set to a different language from the default...
            if (formWindow != null)
            {
                if (Windows.ContainsKey(formWindow) && Windows[formWindow] != null)
                {
                    return Windows[formWindow].Check(word);
                }
            }
            // Default to the default language...
            return DefaultLang != null && DefaultLang.Check(word);
        }

        internal static List<string> GetSuggestions(string word, FormWindow formWindow = null)
        {
            // Any exception is swallowed and an empty list is returned, as also happens when no
            // language is available.
            try
            {
                // If this window has been set to a different language from the default...
                if (formWindow != null)
                {
                    if (Windows.ContainsKey(formWindow) && Windows[formWindow] != null)
                    {
                        return Windows[formWindow].GetSuggestions(word);
                    }
                }
                // Default to the default language...
                if (DefaultLang != null)
                    return DefaultLang.GetSuggestions(word);
            }
            catch
            {
            }
            return new List<string>();
        }

        internal static void Dispose()
        {
            if (DefaultLang != null)
                DefaultLang.Dispose();

            // Window items are disposed but left in the map.
            foreach (var lang in Windows.Values)
            {
                lang.Dispose();
            }
        }
    }

    /// <summary>
    /// Wraps one Hunspell instance for one language. hunspell stays null when the .aff or .dic file
    /// is missing, and the other methods then do nothing or treat words as correct.
    /// </summary>
    internal class SpellCheckItem : IDisposable
    {
        private readonly string lang;
        private NHunspell.Hunspell hunspell;

        internal SpellCheckItem(string lang)
        {
            this.lang = lang;
            SetLang(this.lang);
        }

        internal bool Check(string word)
        {
            // Words in SpellCheck.Ignore pass, as does any word when no dictionary is loaded. An
            // empty word fails, and a Hunspell error is logged and the word passes.
            if (hunspell == null || SpellCheck.Ignore.Contains(word)) return true;
            try
            {
                return !string.IsNullOrEmpty(word) && hunspell.Spell(word);
            }
            catch (Exception ex)
            {
                Tools.SDebug("SpellCheck: " + ex.Message);
                return true;
            }
        }

        internal List<string> GetSuggestions(string word)
        {
            try
            {
                return hunspell == null ? new List<string>() : hunspell.Suggest(word);
            }
            catch (Exception ex)
            {
                Tools.SDebug("SpellCheck: " + ex.Message);
                return new List<string>();
            }
        }

        internal void Add(string word)
        {
            if (hunspell == null) return;
            // The word goes into the live dictionary first and is then appended to the .exc file
            // unless a line already matches under Strings.Compare. This keeps each word once in
            // the file, and SetLang reloads the file.
            SpellCheck.LastAddedWord = word;
            hunspell.Add(word);
            var excFile = Files.Combine(SpellCheck.DictFolder, lang + ".exc");
            var txt = new List<string>();
            if (File.Exists(excFile))
            {
                txt = Files.ReadFile(excFile);
                for (int i = 0; i < txt.Count; i++)
                {
                    if (Strings.Compare(word, txt[i]))
                    {
                        return;
                    }
                }
            }
            txt.Add(word);
            Files.WriteFileNoBom(excFile, string.Join(Environment.NewLine, txt.ToArray()), true);
        }

        internal void Remove(string word)
        {
            if (hunspell == null) return;
            if (Strings.Compare(word, SpellCheck.LastAddedWord, true))
                SpellCheck.LastAddedWord = string.Empty;
            hunspell.Remove(word);
            var excFile = Files.Combine(SpellCheck.DictFolder, lang + ".exc");
            var txt = new List<string>();
            if (File.Exists(excFile))
            {
                txt = Files.ReadFile(excFile);
            }
            // List.Remove drops only the first exact, case-sensitive match, and the file is
            // rewritten whether or not the word was in it.
            if (txt.Contains(word))
            {
                txt.Remove(word);
            }
            Files.WriteFileNoBom(excFile, string.Join(Environment.NewLine, txt.ToArray()), true);
        }

        internal void SetLang(string lang)
        {
            // Releases any current dictionary first, so calling SetLang again swaps languages. If
            // the .aff or .dic file is absent, the item is left with no dictionary.
            Dispose();
            var affFile = Files.Combine(SpellCheck.DictFolder, lang + ".aff");
            var dicFile = Files.Combine(SpellCheck.DictFolder, lang + ".dic");
            var excFile = Files.Combine(SpellCheck.DictFolder, lang + ".exc");
            if (!File.Exists(affFile) || !File.Exists(dicFile)) return;
            hunspell = new NHunspell.Hunspell(affFile, dicFile);

            if (!File.Exists(excFile)) return;
            // A failure while reading or adding the saved words is logged and leaves the already
            // loaded dictionary in use.
            try
            {
                var txt = Files.ReadFile(excFile);
                for (int i = 0; i < txt.Count; i++)
                {
                    hunspell.Add(txt[i]);
                }
            }
            catch (Exception ex)
            {
                Tools.SDebug("SpellCheck: " + ex.Message);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    if (hunspell != null)
                    {
                        hunspell.Dispose();
                        // Nulling the field makes a second Dispose do nothing and switches later
                        // calls to the no-dictionary behaviour.
                        hunspell = null;
                    }
                }
                catch (Exception ex)
                {
                    Tools.SDebug("SpellCheck: " + ex.Message);
                }
            }
        }
    }
}
