/*
 * Keeps two dictionaries in step: forward serves lookups and enumeration, backward only catches
 * duplicate values. Add is the only way in, and nothing is ever removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GameCommon {
/// <summary>A one-to-one map: keys and values are both unique, so it can be inverted.</summary>
public class BiDictionary<K, V> : IEnumerable<KeyValuePair<K, V>> {
    readonly Dictionary<K, V> forward = new Dictionary<K, V>();
    readonly Dictionary<V, K> backward = new Dictionary<V, K>();

    public void Add(K key, V value) {
        // Both checks run before either Add, so a duplicate key or value leaves both maps
        // unchanged rather than half-updated.
        if (forward.ContainsKey(key) || backward.ContainsKey(value)) {
            throw new ArgumentException("Duplicate key or value in BiDictionary");
        }
        forward.Add(key, value);
        backward.Add(value, key);
    }

    /// <summary>
    /// A missing key throws, as Dictionary's indexer does.
    /// </summary>
    public V this[K key] { get { return forward[key]; } }

    public bool ContainsKey(K key) {
        return forward.ContainsKey(key);
    }

    /// <summary>A new map from values to keys.</summary>
    public BiDictionary<V, K> Inverse() {
        var inverse = new BiDictionary<V, K>();
        foreach (var kv in forward) {
            // This cannot throw, since forward's values are already unique.
            inverse.Add(kv.Value, kv.Key);
        }
        return inverse;
    }

    public IEnumerator<KeyValuePair<K, V>> GetEnumerator() {
        return forward.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
        return GetEnumerator();
    }
}
}
