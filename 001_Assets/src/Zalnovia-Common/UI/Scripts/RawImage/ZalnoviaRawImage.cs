/*
 * Subclass of Unity's RawImage that adds no members, so it behaves exactly like RawImage.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZalnoviaRawImage : RawImage
{
}
