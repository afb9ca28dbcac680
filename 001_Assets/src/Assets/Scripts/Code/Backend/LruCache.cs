using System.Collections.Generic;

/// <summary>
/// A cache holding at most a given number of entries; adding past the limit drops the least recently used.
/// </summary>
public class LruCache<TKey, TValue>
{
    private readonly int m_capacity;
    private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> m_entries = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>();
    private readonly LinkedList<KeyValuePair<TKey, TValue>> m_order = new LinkedList<KeyValuePair<TKey, TValue>>();

    public LruCache(int capacity)
    {
        m_capacity = capacity;
    }

    public void Add(TKey key, TValue value)
    {
        LinkedListNode<KeyValuePair<TKey, TValue>> node;
        if (m_entries.TryGetValue(key, out node))
        {
            m_order.Remove(node);
        }
        else if (m_entries.Count >= m_capacity && m_order.Last != null)
        {
            m_entries.Remove(m_order.Last.Value.Key);
            m_order.RemoveLast();
        }
        m_entries[key] = m_order.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
    }

    public bool TryGetValue(TKey key, out TValue value)
    {
        LinkedListNode<KeyValuePair<TKey, TValue>> node;
        if (m_entries.TryGetValue(key, out node))
        {
            m_order.Remove(node);
            m_order.AddFirst(node);
            value = node.Value.Value;
            return true;
        }
        value = default(TValue);
        return false;
    }

    public void Clear()
    {
        m_entries.Clear();
        m_order.Clear();
    }
}
