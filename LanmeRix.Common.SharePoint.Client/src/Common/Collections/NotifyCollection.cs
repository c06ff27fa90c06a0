using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LanmeRix.Common.Collections
{
    /// <summary>
    /// A collection that raises OnItemAdded for every item added and OnItemRemoved for every item
    /// removed, with the item as the event argument.
    /// </summary>
    public class NotifyCollection<T> : Collection<T>
    {
        public event EventHandler<T> OnItemAdded;
        public event EventHandler<T> OnItemRemoved;

        /// <summary>
        /// Adds the items in order, one OnItemAdded each.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                Add(item);
            }
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            OnItemAdded?.Invoke(this, item);
        }

        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            OnItemRemoved?.Invoke(this, item);
        }
    }
}
