/*
 * Implements IDictionary over two public lists so Unity can serialize it. The key at index i
 * belongs to the value at index i, and every method keeps the two lists the same length. Lookups
 * scan the keys list with List.IndexOf, so each costs time in proportion to the count. New keys go
 * to the end and a removal shifts later entries down, which keeps entries in the order they were
 * first added.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MelriLor.Core.Collections
{
    /// <summary>
    /// A dictionary kept as two lists Unity can serialize: the keys and, at the same index, their
    /// values; entries run in the order they were added.
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        /// <summary>
        /// These are public so the engine serializes them. Code that edits them directly must keep
        /// both lists aligned by index.
        /// </summary>
        public List<TKey> m_keys = new List<TKey>();
        public List<TValue> m_values = new List<TValue>();

        public int Count
        {
            get { return m_keys.Count; }
        }

        /// <summary>
        /// Reading a missing key throws KeyNotFoundException; writing one adds it.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                int index = m_keys.IndexOf(key);
                if (index < 0)
                {
                    throw new KeyNotFoundException("No entry for " + key);
                }
                return m_values[index];
            }
            set
            {
                // Replacing an existing key's value keeps its position.
                int index = m_keys.IndexOf(key);
                if (index < 0)
                {
                    m_keys.Add(key);
                    m_values.Add(value);
                }
                else
                {
                    m_values[index] = value;
                }
            }
        }

        /// <summary>
        /// Adding a key that is already there throws ArgumentException, as a Dictionary does.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            if (m_keys.Contains(key))
            {
                throw new ArgumentException("An entry for " + key + " is already there");
            }
            m_keys.Add(key);
            m_values.Add(value);
        }

        public bool ContainsKey(TKey key)
        {
            return m_keys.Contains(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            int index = m_keys.IndexOf(key);
            // A missing key gives default(TValue) alongside false.
            value = index >= 0 ? m_values[index] : default(TValue);
            return index >= 0;
        }

        public ICollection<TKey> Keys
        {
            // The live list is returned, not a copy, so changes made through it change the
            // dictionary.
            get { return m_keys; }
        }

        public ICollection<TValue> Values
        {
            get { return m_values; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(TKey key)
        {
            int index = m_keys.IndexOf(key);
            if (index < 0)
            {
                return false;
            }
            // Both lists lose the same index, so they stay aligned.
            m_keys.RemoveAt(index);
            m_values.RemoveAt(index);
            return true;
        }

        public void Clear()
        {
            m_keys.Clear();
            m_values.Clear();
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // Count is read on every step and there is no version check, so editing during a loop
            // doesn't throw. A removal can make the loop skip the next entry.
            for (int i = 0; i < m_keys.Count; i++)
            {
                yield return new KeyValuePair<TKey, TValue>(m_keys[i], m_values[i]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
        {
            TValue value;
            // A pair counts only when the key is present and its value is equal by the default
            // comparer.
            return TryGetValue(item.Key, out value) && EqualityComparer<TValue>.Default.Equals(value, item.Value);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            // The pair is removed only when its value matches too.
            return ((ICollection<KeyValuePair<TKey, TValue>>)this).Contains(item) && Remove(item.Key);
        }

        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            foreach (KeyValuePair<TKey, TValue> item in this)
            {
                // There is no room check: an array too short throws IndexOutOfRangeException once
                // the index runs past its end.
                array[arrayIndex++] = item;
            }
        }
    }
}
