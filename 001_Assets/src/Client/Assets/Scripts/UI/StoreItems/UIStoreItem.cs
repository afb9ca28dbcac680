using System;
using UnityEngine;

/// <summary> Generic Store item </summary>
public class UIStoreItem : MonoBehaviour
{
    /// <summary>
    /// Receives the current item when ClickPurchase runs. When unset, clicking does nothing.
    /// </summary>
    public Action<StoreItem> OnClickPurchase = null;
    
    /// <summary> Store item instance</summary>
    protected StoreItem item;

    /// <summary> Update the store item instance</summary>
    public virtual void SetItem(StoreItem item) {
        // Subclasses call this first, so item is set before they fill their UI.
        this.item = item;
    }

    /// <summary> Called when player clicks purchase for this item</summary>
    public virtual void ClickPurchase() {
        OnClickPurchase?.Invoke(item);
    }
}
