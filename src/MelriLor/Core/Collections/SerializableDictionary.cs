using System;
using System.Collections.Generic;

namespace MelriLor.Core.Collections
{
    /// <summary>
    /// A dictionary kept as two lists Unity can serialize: the keys and, at the same index, their
    /// values.
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue>
    {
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
            value = index >= 0 ? m_values[index] : default(TValue);
            return index >= 0;
        }
    }
}
