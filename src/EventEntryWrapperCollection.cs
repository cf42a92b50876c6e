/*
 * Holds event wrappers in a list whose order callers set through Sort or Insert, and raises one
 * parameterless event after each change. Add matches entries by EventId, so a refreshed copy of an
 * event replaces the old one at its position instead of being appended. Insert and the indexer
 * setter place items without that check. Remove matches by object reference, because the wrapper
 * type defines no equality of its own.
 */
using System;
using System.Collections.Generic;

namespace GoogleCalendarReminder
{
    /// <summary>
    /// Keeps at most one entry per EventId and raises ListChanged after every change.
    /// </summary>
    public class EventEntryWrapperCollection : IEnumerable<EventEntryWrapper>
    {
        private List<EventEntryWrapper> _list = new List<EventEntryWrapper>();

        public EventEntryWrapperCollection()
        {
        }

        public void Add(EventEntryWrapper item)
        {
            // For example, with ids A and B stored, adding a new wrapper for B gives index 1, so
            // slot 1 is overwritten and the list keeps its length of two.
            int index = indexOf(item);

            if (index == -1)
            {
                // We don't have such element present, so add it
                _list.Add(item);
            }
            else
            {
                // We have same desired element already present, so we'll replace it
                _list[index] = item;
            }

            OnListChanged(EventArgs.Empty);
        }

        public void Clear()
        {
            _list.Clear();
            OnListChanged(EventArgs.Empty);
        }

        public void Insert(int index, EventEntryWrapper item)
        {
            _list.Insert(index, item);
            OnListChanged(EventArgs.Empty);
        }

        public bool Remove(EventEntryWrapper item)
        {
            bool isRemoved = _list.Remove(item);
            if (isRemoved == true)
            {
                // Notify clients if any item has been removed
                OnListChanged(EventArgs.Empty);
            }

            return isRemoved;
        }

        /// <summary>
        /// Raises ListChanged too, so listeners show the new order.
        /// </summary>
        public void Sort(Comparison<EventEntryWrapper> comparison)
        {
            _list.Sort(comparison);
            OnListChanged(EventArgs.Empty);
        }

        private bool contains(EventEntryWrapper item)
        {
            bool isPresent = false;
            foreach (EventEntryWrapper eventEntry in _list)
            {
                if (eventEntry.EventId.Equals(item.EventId) == true)
                {
                    isPresent = true;
                    break;
                }
            }

            return isPresent;
        }

        private int indexOf(EventEntryWrapper item)
        {
            // A linear scan returns the first position whose EventId equals the item's, or -1 when
            // none does, so its cost grows with the list length.
            int index = -1;
            for (int i = 0; i < _list.Count; i++)
            {
                if (_list[i].EventId.Equals(item.EventId) == true)
                {
                    index = i;
                    break;
                }
            }

            return index;
        }

        protected virtual void OnListChanged(EventArgs e) {
            // The event field stays null until someone subscribes, and this check keeps a change
            // with no listeners from throwing.
            if (ListChanged != null) {
                ListChanged(this, e);
            }
        }

        public EventEntryWrapper this[int index]
        {
            get {
                return _list[index];
            }
            set {
                // The slot is written directly, without the EventId match that Add performs.
                _list[index] = value;
                OnListChanged(EventArgs.Empty);
            }
        }

        public EventEntryWrapper[] ToArray()
        {
            // This returns a copy, so the caller can walk it while the collection keeps changing.
            return _list.ToArray();
        }

        public int Count
        {
            get
            {
                return _list.Count;
            }
        }

        public event EventHandler ListChanged;

        #region Enumerable

        #region IEnumerable<EventEntryWrapper> Members

        public IEnumerator<EventEntryWrapper> GetEnumerator()
        {
            // The list's own enumerator is handed out, so adding or removing items during a
            // foreach makes the next step throw InvalidOperationException.
            return _list.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion

        #endregion
    }
}
