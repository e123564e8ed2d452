/*
 * Applies the configured sorting layer name and order to the attached MeshRenderer once, at Start.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class MeshRendererOrder : MonoBehaviour
{
    public string layerName;
    public int order;

	// Use this for initialization
	void Start ()
    {
        MeshRenderer renderer = GetComponent<MeshRenderer>();

        renderer.sortingLayerName = layerName;
        renderer.sortingOrder = order;
    }
	
}
