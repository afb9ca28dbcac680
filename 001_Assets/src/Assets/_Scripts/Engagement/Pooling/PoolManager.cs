/*
 * Hands out and takes back PoolItem objects using the Pool components found under this object in
 * Start, so no call works before Start has run. A PoolType's integer value picks a Pool by
 * hierarchy order, and out-of-range types are logged and rejected. Spare items sit as children of
 * their Pool's transform, with child 0 as the template for new copies.
 */
using UnityEngine;

public class PoolManager : MonoBehaviour
{
    Pool[] m_pools;

    void Start()
    {
        m_pools = GetComponentsInChildren<Pool>(true);
    }

    public PoolItem GetItem(PoolItem.PoolType itemType)
    {
        int type = (int)itemType;
        if (type < 0 || type >= m_pools.Length)
        {
            Debug.LogError("No pool found for item type: " + itemType);
            return null;
        }

        Transform poolRoot = m_pools[type].transform;

        //get from the tail of the list if available
        if (poolRoot.childCount > 1)
        {
            // Needs more than one child so that child 0 stays as the template; with 3 children,
            // child 2 is returned.
            return poolRoot.GetChild(poolRoot.childCount - 1).GetComponent<PoolItem>();
        }

        //looks like we're out of items
        //generate a new one based on the first child, it should be our prefab
        GameObject prefab = Instantiate(poolRoot.GetChild(0).gameObject);
        Debug.LogWarning("The " + itemType.ToString() + " Pool is empty! Instantiating new prefab!");
        return prefab.GetComponent<PoolItem>();
    }

    public T GetItem<T>(PoolItem.PoolType itemType) where T : PoolItem
    {
        return (T)GetItem(itemType);
    }

    public void ReturnItem(PoolItem item)
    {
        int type = (int)item.m_type;

        if (type < 0 || type >= m_pools.Length)
        {
            Debug.LogError("No pool found for item type: " + item.m_type);
            return;
        }

        Transform itemParent = item.transform.parent;
        Transform poolRoot = m_pools[type].transform;

        // Items already under this pool root are not reset a second time.
        if(itemParent != poolRoot)
        {
            item.Reset();
            item.transform.SetParent(poolRoot);
        }
    }
}
