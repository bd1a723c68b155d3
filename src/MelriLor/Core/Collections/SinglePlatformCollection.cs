using System;
using System.Collections;
using System.Collections.Generic;

namespace MelriLor.Core.Collections
{
    /// <summary>
    /// The items set up for one platform, in order.
    /// </summary>
    [Serializable]
    public class SinglePlatformCollection<T> : IEnumerable<T>
    {
        public List<T> Items = new List<T>();

        public IEnumerator<T> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
