/*
 * A hit region with a radius and screen-space fields. Its world position is cached and read from
 * the transform at most once per physics step.
 */
using UnityEngine;


public class MITDamagableRegion : MonoBehaviour
{

    bool mCachedPositionDirty = true;
    Vector3 mCachedPosition;

    /// <summary>
    /// Hides the inherited transform property and is filled in Awake.
    /// </summary>
    public Transform transform;

    public int group;
    public bool dirty;

    public Vector3 position
    {
        get
        {
            if (mCachedPositionDirty)
            {
                mCachedPosition = transform.position;
                mCachedPositionDirty = false;
            }
            return mCachedPosition;
        }
    }

    public float radius = 3;
    public Vector2 screenPosition;
    public float screenRadius;

    void Awake()
    {
        transform = GetComponent<Transform>();
        dirty = true;
    }

    void FixedUpdate()
    {
        // dirty is raised here every physics step, for other code to clear.
        dirty = true;
        mCachedPositionDirty = true;
    }
}
