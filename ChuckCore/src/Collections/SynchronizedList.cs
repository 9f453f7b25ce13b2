using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ChuckCore.Collections
{
    /// <summary>
    /// This smart list implements a listener (ListChanging) out-of-the-box to listen for changes in the list.
    /// Furthermore it supports "dynamic" access using SyncRoot.
    /// </summary>
    public class SynchronizedList<T> : IList<T>
    {
        /// <summary>
        /// All reads and writes of both collections happen under this lock; callers enumerating the
        /// list by hand should lock SyncRoot too.
        /// </summary>
        private readonly object _syncLock = new object();
        private readonly List<T> _lst;
        /// <summary>
        /// Keyed by each item's hash code, so two different items with the same hash share one
        /// entry and the last one added wins.
        /// </summary>
        private readonly Dictionary<int, T> _dict;

        public event EventHandler ListChanging;

        /// <summary>
        /// This method synchronously invokes ListChanging.
        /// </summary>
        public void InvokeListChangingSync(EventArgs e)
        {
            //---Thread-Safety-way
            EventHandler eventHanlder = ListChanging;
            if (eventHanlder != null)
            {
                eventHanlder(this, e);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="initSize">Initial size of allocated memory for list and dictionary</param>
        public SynchronizedList(int initSize = 0)
        {
            _lst = initSize > 0 ? new List<T>(initSize) : new List<T>();
            _dict = initSize > 0 ? new Dictionary<int, T>(initSize) : new Dictionary<int, T>();
        }

        /// <summary>
        /// Sync-Object for iteration over the list
        /// </summary>
        public object SyncRoot { get { return _syncLock; } }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (_syncLock)
            {
                _lst.CopyTo(array, arrayIndex);
            }
        }

        bool ICollection<T>.Remove(T item)
        {
            lock (_syncLock)
            {
                // A null item throws here before anything is removed.
                var hash = item.GetHashCode();
                if (_dict.ContainsKey(hash))
                {
                    _dict.Remove(hash);
                }
                return _lst.Remove(item);
            }
        }

        public int Count
        {
            get
            {
                    lock (_syncLock)
                    {
                        return _lst.Count;
                    }

            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            } // never
        }

        public void Remove(T obj)
        {
            lock (_syncLock)
            {
                var hash = obj.GetHashCode();
                if (_dict.ContainsKey(hash))
                {
                    _dict.Remove(hash);
                }
                _lst.Remove(obj);
            }

            // The event fires outside the lock so handlers can call back into the list without
            // deadlocking on this thread.
            InvokeListChangingSync(new EventArgs());
        }

        public bool Contains(T obj)
        {
            lock (_syncLock)
            {
                // Answered from the list, since the dictionary keeps one entry per hash code.
                return _lst.Contains(obj);
            }
        }

        public void Add(T obj)
        {

            lock (_syncLock)
            {
                // Items are added to the list before the hash check, so duplicates stay in the
                // list while the dictionary keeps only one entry.
                _lst.Add(obj);
                
                var hash = obj.GetHashCode();
                if (_dict.ContainsKey(hash))
                {
                    _dict.Remove(hash);
                }

                _dict.Add(obj.GetHashCode(), obj);
            }

            InvokeListChangingSync(new EventArgs());
        }
        public void Clear()
        {
            lock (_syncLock)
            {
                _lst.Clear();
                _dict.Clear();
            }

            InvokeListChangingSync(new EventArgs());
        }

        public void AddRange(List<T> objList)
        {

            lock (_syncLock)
            {
                _lst.AddRange(objList);

                foreach (var obj in objList)
                {
                    var hash = obj.GetHashCode();
                    if (_dict.ContainsKey(hash))
                    {
                        _dict.Remove(hash);
                    }

                    _dict.Add(obj.GetHashCode(), obj);
                }
            }

            InvokeListChangingSync(new EventArgs());
        }

        /// <summary>
        /// This method iterates over a copy of the list, made each time it is called.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            List<T> tmp;

            lock(_syncLock)
            {
                tmp = new List<T>(_lst.Count);
                tmp.AddRange(_lst);
                // The enumerator runs over the snapshot, so callers can iterate without holding
                // the lock while other threads change the list.
                return tmp.GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int IndexOf(T item)
        {
            lock (_syncLock)
            {
                return _lst.IndexOf(item);
            }
        }

        /// <summary>
        /// Unlike Add and Remove, Insert, RemoveAt and the indexer setter do not raise
        /// ListChanging.
        /// </summary>
        public void Insert(int index, T item)
        {
            lock (_syncLock)
            {
                _lst.Insert(index, item);

                var hash = item.GetHashCode();
                if (_dict.ContainsKey(hash))
                {
                    _dict.Remove(hash);
                }

                _dict.Add(item.GetHashCode(), item);
            }
        }

        public void RemoveAt(int index)
        {
            lock (_syncLock)
            {
                var obj = _lst[index];

                _lst.RemoveAt(index);
                _dict.Remove(obj.GetHashCode());
            }
        }

        public T this[int index]
        {

            get { lock (_syncLock) return _lst[index]; }
            set
            {
                lock (_syncLock)
                {
                    _lst[index] = value;

                    var hash = value.GetHashCode();
                    if (_dict.ContainsKey(hash))
                    {
                        _dict.Remove(hash);
                    }

                    _dict.Add(value.GetHashCode(), value);
                }
            }
        }

        /// <summary>
        /// Returns a new list of the items that are of type T1, taken under the lock.
        /// </summary>
        public List<T1> GetListOfType<T1>()
        {
            lock (_syncLock)
            {
                return _lst.OfType<T1>().ToList();
            }
        }

        public IEnumerable<T> GetCopyOfElements()
        {
            lock (_syncLock)
            {
                var retVal = new List<T>();
                retVal.AddRange(_lst);
                return retVal;
            }
        }
    }
}
