/*
 * Puts the attached LineRenderer into the configured sorting layer and order once, at Start.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class LineRendererOrder : MonoBehaviour
{
    public string layerName;
    public int order;

    void Start()
    {
        LineRenderer renderer = GetComponent<LineRenderer>();

        renderer.sortingLayerName = layerName;
        renderer.sortingOrder = order;
    }
}
