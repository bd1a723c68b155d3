using System.Collections.Generic;

namespace Multiversal.Preferences
{
    /// <summary>
    /// Makes preference keys from a prefix and one key part; each key is built once and kept, so
    /// asking for it again makes no new string.
    /// </summary>
    public class KeyCache<T>
    {
        private readonly Dictionary<T, string> m_keys = new Dictionary<T, string>();
        private readonly string m_prefix;

        public KeyCache(string prefix)
        {
            m_prefix = prefix;
        }

        public string GetKey(T part)
        {
            string key;
            if (!m_keys.TryGetValue(part, out key))
            {
                key = m_prefix + part;
                m_keys[part] = key;
            }
            return key;
        }
    }

    /// <summary>
    /// Makes preference keys from a prefix and two key parts joined by the separator, e.g. "20:3".
    /// </summary>
    public class KeyCache<T1, T2>
    {
        private readonly Dictionary<(T1, T2), string> m_keys = new Dictionary<(T1, T2), string>();
        private readonly string m_prefix;
        private readonly string m_separator;

        public KeyCache(string prefix, string separator)
        {
            m_prefix = prefix;
            m_separator = separator;
        }

        public string GetKey(T1 first, T2 second)
        {
            string key;
            if (!m_keys.TryGetValue((first, second), out key))
            {
                key = m_prefix + first + m_separator + second;
                m_keys[(first, second)] = key;
            }
            return key;
        }
    }

    /// <summary>
    /// Makes preference keys from a prefix and three key parts joined by the separator, e.g.
    /// "ov:13:cg:sf".
    /// </summary>
    public class KeyCache<T1, T2, T3>
    {
        private readonly Dictionary<(T1, T2, T3), string> m_keys = new Dictionary<(T1, T2, T3), string>();
        private readonly string m_prefix;
        private readonly string m_separator;

        public KeyCache(string prefix, string separator)
        {
            m_prefix = prefix;
            m_separator = separator;
        }

        public string GetKey(T1 first, T2 second, T3 third)
        {
            string key;
            if (!m_keys.TryGetValue((first, second, third), out key))
            {
                key = m_prefix + first + m_separator + second + m_separator + third;
                m_keys[(first, second, third)] = key;
            }
            return key;
        }
    }
}
