/*
 * A serializable layer name, defaulting to "UI"; LayerIndex looks it up and returns 0 for results
 * outside 0..31.
 */
using UnityEngine;

[System.Serializable]
public class ZalnoviaLayerName
{

    [SerializeField]
    private string m_layerName = "UI";

    public int LayerIndex
    {
        get
        {
            int layer = LayerMask.NameToLayer(m_layerName);

            // there are only 32 layers
            if (layer < 0 || layer > 31)
                layer = 0;

            return layer;
        }
    }
}
