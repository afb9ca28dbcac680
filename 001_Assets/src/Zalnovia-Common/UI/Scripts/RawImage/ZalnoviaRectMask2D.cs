/*
 * Subclass of Unity's RectMask2D that adds no members, so it behaves exactly like RectMask2D.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZalnoviaRectMask2D : RectMask2D
{
}
