/*
 * Maps keys to values through two parallel lists. The key at index i owns the value at the same
 * index of the other list. Every lookup is a linear scan of the keys using the default equality
 * comparer. Adding appends to both lists and removing cuts the same index from both, so the lists
 * stay equal in length and enumeration follows insertion order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A dictionary the inspector can fill: keys and values are serialized as two lists, and entries
/// keep their insertion order.
/// </summary>
[System.Serializable]
public class GenericDictionary<TKey, TValue> : IDictionary<TKey, TValue>
{
    [SerializeField] private List<TKey> keys = new List<TKey>();
    [SerializeField] private List<TValue> values = new List<TValue>();

    /// <summary>
    /// Returns -1 when the key is absent, and every caller tests the result with &lt; 0. The cost
    /// grows with the number of entries.
    /// </summary>
    private int IndexOf(TKey key) => keys.FindIndex(k => EqualityComparer<TKey>.Default.Equals(k, key));

    public TValue this[TKey key]
    {
        get
        {
            int i = IndexOf(key);
            if (i < 0) throw new KeyNotFoundException(key.ToString());
            return values[i];
        }
        // Assigning a missing key appends a new entry at the end. An existing key keeps its place
        // and only its value changes.
        set
        {
            int i = IndexOf(key);
            if (i < 0) Add(key, value);
            else values[i] = value;
        }
    }

    /// <summary>
    /// Each read makes a new list, so editing the returned collection never changes the dictionary.
    /// </summary>
    public ICollection<TKey> Keys => keys.ToList();
    public ICollection<TValue> Values => values.ToList();
    public int Count => keys.Count;
    public bool IsReadOnly => false;

    public void Add(TKey key, TValue value)
    {
        // Duplicate keys are refused, because IndexOf stops at the first match and could never
        // reach a second entry with the same key.
        if (ContainsKey(key)) throw new System.ArgumentException("An item with the same key has already been added: " + key);
        keys.Add(key);
        values.Add(value);
    }

    public bool ContainsKey(TKey key) => IndexOf(key) >= 0;

    public bool Remove(TKey key)
    {
        int i = IndexOf(key);
        if (i < 0) return false;
        keys.RemoveAt(i);
        values.RemoveAt(i);
        return true;
    }

    public bool TryGetValue(TKey key, out TValue value)
    {
        int i = IndexOf(key);
        value = i < 0 ? default : values[i];
        return i >= 0;
    }

    public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);
    public void Clear() { keys.Clear(); values.Clear(); }
    public bool Contains(KeyValuePair<TKey, TValue> item) => TryGetValue(item.Key, out var v) && EqualityComparer<TValue>.Default.Equals(v, item.Value);
    public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => this.ToList().CopyTo(array, arrayIndex);
    /// <summary>
    /// A pair is removed only when its key exists and the stored value equals the pair's value; a
    /// pair with a different value returns false and removes nothing.
    /// </summary>
    public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
    {
        for (int i = 0; i < keys.Count; i++)
            yield return new KeyValuePair<TKey, TValue>(keys[i], values[i]);
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
