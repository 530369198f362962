using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Autodesk.AutoCAD.MacroRecorder
{
    /// <summary>
    /// A list whose changes all go through the virtual Insert and RemoveAt, so a subclass sees
    /// every item that comes and goes: Add inserts at the end and Clear removes one by one.
    /// </summary>
    [Serializable]
    public class ListImp<T> : IList<T>, ISerializable, IDeserializationCallback
    {
        List<T> m_items = new List<T>();
        T[] m_loadedItems;

        public ListImp()
        {
        }

        protected ListImp(SerializationInfo info, StreamingContext context)
        {
            m_loadedItems = (T[])info.GetValue("m_items", typeof(T[]));
        }

        /// <summary>
        /// The items of a loaded list are only complete once the whole stream is read.
        /// </summary>
        void IDeserializationCallback.OnDeserialization(object sender)
        {
            m_items.AddRange(m_loadedItems);
            m_loadedItems = null;
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("m_items", m_items.ToArray());
        }

        public virtual void Insert(int index, T item)
        {
            m_items.Insert(index, item);
        }

        public virtual void RemoveAt(int index)
        {
            m_items.RemoveAt(index);
        }

        public void Add(T item)
        {
            Insert(Count, item);
        }

        public void Clear()
        {
            for (int i = Count - 1; i >= 0; --i)
            {
                RemoveAt(i);
            }
        }

        public bool Remove(T item)
        {
            int index = IndexOf(item);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }

        public T this[int index]
        {
            get { return m_items[index]; }
            set { m_items[index] = value; }
        }

        public int Count { get { return m_items.Count; } }
        public bool IsReadOnly { get { return false; } }
        public int IndexOf(T item) { return m_items.IndexOf(item); }
        public bool Contains(T item) { return m_items.Contains(item); }
        public void CopyTo(T[] array, int arrayIndex) { m_items.CopyTo(array, arrayIndex); }
        public IEnumerator<T> GetEnumerator() { return m_items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>
    /// Raises ItemAdded and ItemRemoved for each item that comes and goes.
    /// </summary>
    public class ListWithEvents<T> : ListImp<T>
    {
        public event CollectionEventHandler<T> ItemAdded;
        public event CollectionEventHandler<T> ItemRemoved;

        public override void Insert(int index, T item)
        {
            base.Insert(index, item);
            if (ItemAdded != null)
                ItemAdded(this, new CollectionEventArgs<T>(item));
        }

        public override void RemoveAt(int index)
        {
            T item = this[index];
            base.RemoveAt(index);
            if (ItemRemoved != null)
                ItemRemoved(this, new CollectionEventArgs<T>(item));
        }
    }
}
