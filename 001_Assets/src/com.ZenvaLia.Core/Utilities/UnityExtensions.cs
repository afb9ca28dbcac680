/*
 * Tests whether a layer's bit is set in a LayerMask, given the layer by index or by name.
 */
using UnityEngine;

public static class UnityExtensions
{
	public static bool Contains(this LayerMask layerMask, int layer)
	{
		// OR-ing the bit leaves the mask unchanged only if it was set: mask 10 with layer 1 stays
		// 10 (true), but with layer 2 becomes 14 (false).
		return layerMask == (layerMask | (1 << layer));
	}

	public static bool Contains(this LayerMask layerMask, string layer)
	{
		return layerMask == (layerMask | (1 << LayerMask.NameToLayer(layer)));
	}
}
