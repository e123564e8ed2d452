/*
 * Sets the attached TrailRenderer's sorting layer and order from the inspector fields once, at
 * Start.
 */
using UnityEngine;

[RequireComponent(typeof(TrailRenderer))]
public class TrailRendererOrder : MonoBehaviour
{
    public string layerName;
    public int order;

    void Start()
    {
        TrailRenderer trailRenderer = GetComponent<TrailRenderer>();

        trailRenderer.sortingLayerName = layerName;
        trailRenderer.sortingOrder = order;
    }
}
