// Stand-in for NHunspell, the .NET wrapper around the native hunspell library that the program
// ships for Windows only. It hands every call on to the NuGet package WeCantSpell.Hunspell, a
// managed port of hunspell that reads the same .aff/.dic dictionaries. Only the members the
// program calls (Utils/SpellCheck.cs).

using System;
using System.Collections.Generic;
using System.Linq;
using WeCantSpell.Hunspell;

namespace NHunspell
{
    /// <summary>
    /// One loaded dictionary.
    /// </summary>
    internal sealed class Hunspell : IDisposable
    {
        private WordList wordList;

        internal Hunspell(string affFile, string dicFile)
        {
            wordList = WordList.CreateFromFiles(dicFile, affFile);
        }

        internal bool Spell(string word)
        {
            return wordList.Check(word);
        }

        internal List<string> Suggest(string word)
        {
            return wordList.Suggest(word).ToList();
        }

        /// <summary>
        /// Adds a word to the loaded dictionary only; the files are left as they are.
        /// </summary>
        internal bool Add(string word)
        {
            return wordList.Add(word);
        }

        internal bool Remove(string word)
        {
            return wordList.Remove(word) > 0;
        }

        public void Dispose()
        {
            wordList = null;
        }
    }
}
