/*
 * Holds the items behind a list widget, with an indexer and list operations over one private list.
 * None of the editing methods raise OnChanged, so after changing items a caller must call
 * NotifyChanged for listeners to redraw.
 */
using System;
using System.Collections.Generic;

namespace TaldaRio
{
    /// <summary>
    /// The data behind a list widget; NotifyChanged tells the widget to redraw it.
    /// </summary>
    public abstract class ListProvider<T>
    {
        protected readonly List<T> items = new List<T>();

        public event Action OnChanged;

        public T this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        }

        public int Count()
        {
            return items.Count;
        }

        public void Clear()
        {
            items.Clear();
        }

        public void Add(T item)
        {
            items.Add(item);
        }

        public void AddRange(IEnumerable<T> range)
        {
            items.AddRange(range);
        }

        public void Sort(IComparer<T> comparer)
        {
            // List.Sort is not stable, so items that compare equal may change order.
            items.Sort(comparer);
        }

        public List<T> GetListData()
        {
            // Returns a copy, so changes to it do not reach the provider.
            return new List<T>(items);
        }

        public void NotifyChanged()
        {
            // With no subscriber the call does nothing.
            if (OnChanged != null)
            {
                OnChanged();
            }
        }
    }
}
