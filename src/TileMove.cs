//Меняет позицию спрайта для эффектов
using UnityEngine;

/// <summary>
/// Scrolls the main texture offset to make an animated tiled effect.
/// </summary>
public class TileMove : MonoBehaviour
{
    public float SpeedX;
    public float SpeedY;
    public bool Uniqueparam = false;

    private Material mMaterial;
    private Material mSharedMaterial;

    // Use this for initialization
    void Start()
    {
        var renderer = GetComponent<Renderer>();

        // Reading .material makes a per-renderer instance, which is needed when Uniqueparam is on
        // and would take the shared material's place otherwise.
        mSharedMaterial = renderer.sharedMaterial;
        if (Uniqueparam)
            mMaterial = renderer.material;
    }

    // Update is called once per frame
    void Update()
    {
        // Unique mode scrolls this renderer's own copy; otherwise every object using the shared
        // material scrolls.
        if(Uniqueparam)
        {
            var xDXP = Time.deltaTime * SpeedX;
            var xDYP = Time.deltaTime * SpeedY;

            var o = mMaterial.GetTextureOffset("_MainTex");

            // Repeat keeps the offset within 0..1, so it cannot grow without bound.
            var newOffsetP = new Vector2(Mathf.Repeat(o.x + xDXP, 1), Mathf.Repeat(o.y + xDYP, 1));

            mMaterial.SetTextureOffset("_MainTex", newOffsetP);
            return;
        }
        var xDX = Time.deltaTime * SpeedX;
        var xDY = Time.deltaTime * SpeedY;

        var offset = mSharedMaterial.GetTextureOffset("_MainTex");

        var newOffset = new Vector2(Mathf.Repeat(offset.x + xDX, 1), Mathf.Repeat(offset.y + xDY, 1));

        // Each user of the shared material adds its own step, so several users speed it up.
        mSharedMaterial.SetTextureOffset("_MainTex", newOffset);
    }
}
