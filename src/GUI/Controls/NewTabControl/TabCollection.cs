using System.Collections;
using System.Collections.Generic;

namespace ZensaLix.GUI.Controls.NewTabControl
{
    /// <summary>
    /// The ordered tabs of a NewTabControl. Each tab is also a child control of the owner, so
    /// adding a tab to another parent takes it out of this list. Enumeration runs over a copy, so
    /// a loop may move or remove the tabs it visits.
    /// </summary>
    internal sealed class TabCollection : IEnumerable<Tab>
    {
        private readonly NewTabControl owner;
        private readonly List<Tab> tabs = new List<Tab>();
        private int insertIndex = -1;

        internal TabCollection(NewTabControl owner)
        {
            this.owner = owner;
        }

        public int Count { get { return tabs.Count; } }

        public Tab this[int index] { get { return tabs[index]; } }

        public void Add(Tab tab)
        {
            owner.Controls.Add(tab);
        }

        /// <summary>
        /// A tab already in the list moves to the index; the others are added there.
        /// </summary>
        public void Insert(int index, Tab tab)
        {
            int current = tabs.IndexOf(tab);
            if (current > -1)
            {
                tabs.RemoveAt(current);
                tabs.Insert(System.Math.Min(index, tabs.Count), tab);
                owner.UpdateTabs();
                return;
            }
            insertIndex = index;
            try
            {
                owner.Controls.Add(tab);
            }
            finally
            {
                insertIndex = -1;
            }
        }

        public void Remove(Tab tab)
        {
            if (tabs.Contains(tab)) owner.Controls.Remove(tab);
        }

        public void Clear()
        {
            foreach (var tab in tabs.ToArray()) owner.Controls.Remove(tab);
        }

        public bool Contains(Tab tab)
        {
            return tabs.Contains(tab);
        }

        public int IndexOf(Tab tab)
        {
            return tabs.IndexOf(tab);
        }

        public IEnumerator<Tab> GetEnumerator()
        {
            return ((IEnumerable<Tab>)tabs.ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Called by the owner when a tab becomes its child, before ControlAdded is raised.
        /// </summary>
        internal void Attach(Tab tab)
        {
            if (tabs.Contains(tab)) return;
            if (insertIndex > -1 && insertIndex < tabs.Count) tabs.Insert(insertIndex, tab);
            else tabs.Add(tab);
        }

        /// <summary>
        /// Called by the owner once ControlRemoved has been raised.
        /// </summary>
        internal void Detach(Tab tab)
        {
            tabs.Remove(tab);
        }
    }
}
