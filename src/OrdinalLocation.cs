/*
 * Moves its object to the scene root whenever it is enabled, remembering the previous parent.
 * Reset puts it back under that parent.
 */
using UnityEngine;

public class OrdinalLocation : MonoBehaviour
{
    Transform mTransform;
    Transform mOriginalParent;

    void OnEnable()
    {
        mTransform = transform;
        if (mTransform.parent != null)
        {
            // If the object has no parent when enabled, the parent remembered from an earlier
            // enable is kept.
            mOriginalParent = mTransform.parent;
        }

        mTransform.parent = null;
    }

    public void Reset()
    {
        if (mTransform != null)
        {
            mTransform.parent = mOriginalParent;
        }
    }
}
