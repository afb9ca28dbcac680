using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A raycast target that draws nothing: gives a control or a blocker an area to catch touches in.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class InvisibleHitZone : Graphic
{
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }
}
