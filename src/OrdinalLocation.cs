using UnityEngine;

public class OrdinalLocation : MonoBehaviour
{
    Transform mTransform;
    Transform mOriginalParent;

    void OnEnable()
    {
        mTransform = transform;
        mOriginalParent = mTransform.parent;

        mTransform.parent = null;
    }

    public void Reset()
    {
        mTransform.parent = mOriginalParent;
    }
}
