/*
 * Lists and comparers for ordering strings and nicklist entries. The two comparers hand each pair
 * to a script alias by building a call of the form $alias(x, y) and reading the result as an
 * integer. While Sorted is true, SortedNickList keeps its NicklistItem entries in the order of a
 * NicklistSorting2 comparer, placing new names at their position instead of resorting. It looks
 * names up by text using IgnoreCase.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Scripting;

namespace ZensaLix.Utils
{
    internal sealed class FilterScriptSorting : IComparer<string>
    {
        private readonly string alias;

        internal FilterScriptSorting(string alias)
        {
            this.alias = alias;
        }

        public int Compare(string x, string y)
        {
            // Each comparison builds a fresh Script and parses the call again, so a sort costs one
            // script run per comparison; a non-numeric result reads as 0, meaning equal.
            var script = new Script(new CoreScript(string.Empty));

            var tokens = MetaIdentifiers.ParseIdentifiers("$" + alias + "(" + x + ", " + y + ")", false, false, null, 1, false);
            var result = Scripting.ExecuteIdentifiersWrapper(script, 1, tokens);
            return Num.ToInt(result, 0);
        }
    }

    internal sealed class FilterScriptSortingArr : IComparer<NicklistItem>
    {
        private readonly string alias;

        internal FilterScriptSortingArr(string alias)
        {
            this.alias = alias;
        }

        public int Compare(NicklistItem x, NicklistItem y)
        {
            var script = new Script(new CoreScript(string.Empty));

            // Works like FilterScriptSorting but passes the Text of each item.
            var tokens = MetaIdentifiers.ParseIdentifiers("$" + alias + "(" + x.Text + ", " + y.Text + ")", false, false, null, 1, false);
            var result = Scripting.ExecuteIdentifiersWrapper(script, 1, tokens);
            return Num.ToInt(result, 0);
        }
    }

    internal sealed class SortedIntList : List<int>
    {
        internal new void Add(int item)
        {
            // Only Add re-sorts; other inherited members such as Insert or AddRange leave the
            // order as they find it.
            base.Add(item);
            Sort();
        }
    }

    internal sealed class SortedNickList : List<NicklistItem>
    {
        private readonly NicklistSorting2 nicklistSorting = new NicklistSorting2();

        private bool sorted = true;
        internal bool Sorted
        {
            get { return sorted; }
            set { sorted = value; }
        }

        internal NicklistBox NicklistBox
        {
            set { nicklistSorting.NicklistBox = value; }
        }

        private bool ignorecase = true;
        internal bool IgnoreCase
        {
            set { ignorecase = value; }
        }

        internal void CopyTo(string[] items)
        {
            var result = new List<string>();
            for (var i = 0; i < Count; i++)
            {
                result.Add(this[i].Text);
            }
            // items must hold at least Count entries, or Array.Copy throws.
            Array.Copy(result.ToArray(), 0, items, 0, result.Count);
        }

        /// <summary>
        /// Appends the new items without sorting even when Sorted is true, as AddNoSort does.
        /// </summary>
        internal void AddRange(List<string> items)
        {
            var newList = new List<NicklistItem>();
            for (int i = 0; i < items.Count; i++)
            {
                var item = new NicklistItem {Text = items[i], NickColor = -1, RgbNickColor = Color.Empty};
                newList.Add(item);
            }
            base.AddRange(newList);
        }

        internal void AddNoSort(NicklistItem item)
        {
            base.Add(item);
        }

        internal void Add(string item)
        {
            var nickItem = new NicklistItem {Text = item, NickColor = -1, RgbNickColor = Color.Empty};

            // The end and start checks cover appending and prepending with one comparison each.
            // Otherwise BinarySearch, which assumes the list is already in comparer order, returns
            // the complement of the insertion point when the name is absent.
            if (sorted)
            {
                if (Count == 0)
                {
                    base.Add(nickItem);
                    return;
                }
                
                if (nicklistSorting.Compare(this[Count - 1], nickItem) <= 0)
                {
                    base.Add(nickItem);
                    return;
                }
                
                if (nicklistSorting.Compare(this[0], nickItem) >= 0)
                {
                    base.Insert(0, nickItem);
                    return;
                }

                var index = BinarySearch(nickItem, nicklistSorting);
                if (index < 0)
                    index = ~index;

                base.Insert(index, nickItem);
            }
            else
            {
                base.Add(nickItem);
            }
        }

        internal void Insert(int index, string item)
        {
            var nickItem = new NicklistItem {Text = item, NickColor = -1, RgbNickColor = Color.Empty};
            // After the insert a sorted list is fully resorted, so index only decides the position
            // when Sorted is false.
            base.Insert(index, nickItem);
            if (sorted)
                base.Sort(nicklistSorting);
        }

        internal void Remove(string item)
        {
            var id = ContainsPos(item);
            if (id > -1)
                RemoveAt(id);
        }

        internal bool Contains(string item)
        {
            return ContainsPos(item) > -1;
        }

        internal int ContainsPos(string item)
        {
            // Linear scan by text using IgnoreCase, returning the index of the first match or -1.
            for (int i = 0; i < Count; i++)
            {
                if (Strings.Compare(item, this[i].Text, ignorecase))
                    return i;
            }

            return -1;
        }
    }
}
