// Stand-in for Wintellect PowerCollections (PowerCollections.dll), not served by NuGet.
// Only the members the callers use: a dictionary with several values per key.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Wintellect.PowerCollections
{
    /// <summary>
    /// A dictionary that holds a collection of values under each key.
    /// </summary>
    public class MultiDictionary<TKey, TValue>
    {
        private readonly bool _AllowDuplicateValues;
        private readonly Dictionary<TKey, List<TValue>> _Items = new Dictionary<TKey, List<TValue>>();

        /// <param name="allowDuplicateValues">Whether the same value may stand twice under one key.</param>
        public MultiDictionary(bool allowDuplicateValues)
        {
            _AllowDuplicateValues = allowDuplicateValues;
        }

        /// <summary>
        /// Adds a value under a key; without duplicates allowed, an equal value replaces the one held.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            List<TValue> values;
            if (!_Items.TryGetValue(key, out values))
            {
                values = new List<TValue>();
                _Items.Add(key, values);
            }
            if (!_AllowDuplicateValues)
            {
                int index = values.IndexOf(value);
                if (index >= 0)
                {
                    values[index] = value;
                    return;
                }
            }
            values.Add(value);
        }

        public bool Contains(TKey key, TValue value)
        {
            List<TValue> values;
            return _Items.TryGetValue(key, out values) && values.Contains(value);
        }

        /// <summary>
        /// Removes one value from a key; the key goes when its last value goes.
        /// </summary>
        public bool Remove(TKey key, TValue value)
        {
            List<TValue> values;
            if (!_Items.TryGetValue(key, out values) || !values.Remove(value))
            {
                return false;
            }
            if (values.Count == 0)
            {
                _Items.Remove(key);
            }
            return true;
        }

        public bool ContainsKey(TKey key)
        {
            return _Items.ContainsKey(key);
        }

        /// <summary>
        /// The values under a key (empty when the key is absent).
        /// </summary>
        public ICollection<TValue> this[TKey key]
        {
            get
            {
                List<TValue> values;
                if (_Items.TryGetValue(key, out values))
                {
                    // A copy, so adding to or removing from it leaves the dictionary unchanged,
                    // unlike PowerCollections, whose indexer gives a live view that does change
                    // it.
                    return values.ToList();
                }
                return new List<TValue>();
            }
        }

        /// <summary>
        /// All values under all keys.
        /// </summary>
        public ICollection<TValue> Values
        {
            get { return _Items.Values.SelectMany(v => v).ToList(); }
        }

        public void Clear()
        {
            _Items.Clear();
        }
    }
}
