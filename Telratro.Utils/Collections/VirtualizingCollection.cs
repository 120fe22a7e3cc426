using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Telratro.Utils.Collections
{
    /// <summary>
    /// A read-only list that loads its items a page at a time, when an index of the page is first
    /// read, so a list control can show a long result without loading all of it. The count is
    /// fetched on first use. <see cref="Refresh"/> forgets what was loaded and tells bound
    /// controls to read the list again.
    /// </summary>
    public abstract class VirtualizingCollection<T> : IList<T>, IList, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly int _pageSize;
        private readonly Dictionary<int, IList<T>> _pages = new Dictionary<int, IList<T>>();
        private int? _count;

        protected VirtualizingCollection(int pageSize)
        {
            if (pageSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(pageSize));
            }
            _pageSize = pageSize;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The number of items, as <see cref="FetchItemCount"/> gave it after the last refresh.
        /// </summary>
        public int Count
        {
            get
            {
                if (!_count.HasValue)
                {
                    _count = FetchItemCount();
                }
                return _count.Value;
            }
        }

        /// <summary>
        /// The item at <paramref name="index"/>, loading its page if needed.
        /// </summary>
        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }

                int pageIndex = index / _pageSize;
                IList<T> page;
                if (!_pages.TryGetValue(pageIndex, out page))
                {
                    page = FetchItems(pageIndex * _pageSize, _pageSize) ?? new List<T>();
                    _pages[pageIndex] = page;
                }

                int offset = index % _pageSize;
                return offset < page.Count ? page[offset] : default(T);
            }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Forgets the loaded pages and the count, and raises a reset.
        /// </summary>
        public void Refresh()
        {
            _pages.Clear();
            _count = null;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Count"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Loads up to <paramref name="count"/> items starting at <paramref name="start"/>.
        /// </summary>
        protected abstract IList<T> FetchItems(int start, int count);

        /// <summary>
        /// Gives the total number of items.
        /// </summary>
        protected abstract int FetchItemCount();

        /// <summary>
        /// The index of the item among the pages loaded so far; -1 when it is not in them.
        /// </summary>
        public int IndexOf(T item)
        {
            var comparer = EqualityComparer<T>.Default;
            foreach (var entry in _pages)
            {
                for (int i = 0; i < entry.Value.Count; i++)
                {
                    if (comparer.Equals(entry.Value[i], item))
                    {
                        return entry.Key * _pageSize + i;
                    }
                }
            }
            return -1;
        }

        public bool Contains(T item)
        {
            return IndexOf(item) >= 0;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            for (int i = 0; i < Count; i++)
            {
                array[arrayIndex + i] = this[i];
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public void Add(T item)
        {
            throw new NotSupportedException();
        }

        public void Insert(int index, T item)
        {
            throw new NotSupportedException();
        }

        public bool Remove(T item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        #region IList

        object IList.this[int index]
        {
            get { return this[index]; }
            set { throw new NotSupportedException(); }
        }

        bool IList.IsFixedSize
        {
            get { return false; }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return this; }
        }

        int IList.Add(object value)
        {
            throw new NotSupportedException();
        }

        bool IList.Contains(object value)
        {
            return value is T && Contains((T)value);
        }

        int IList.IndexOf(object value)
        {
            return value is T ? IndexOf((T)value) : -1;
        }

        void IList.Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        void IList.Remove(object value)
        {
            throw new NotSupportedException();
        }

        void ICollection.CopyTo(Array array, int index)
        {
            for (int i = 0; i < Count; i++)
            {
                array.SetValue(this[i], index + i);
            }
        }

        #endregion
    }
}
