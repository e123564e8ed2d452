/*
 * Tints meshes through vertex colors. Base meshes get the current RGB with the flash alpha, and
 * additive meshes get white with that alpha. SetFlash changes only the alpha, Colorize only the
 * RGB, and Awake starts at white with zero alpha.
 */
using UnityEngine;

public class MeshColor : MonoBehaviour
{
    private Color currentColor = Color.white;

    [SerializeField]
    private MeshFilter[] meshFiltersAdditive;

    [SerializeField]
    private MeshFilter[] meshFiltersBase;

    // Use this for initialization
    void Awake()
    {
        currentColor = new Color(1, 1, 1, 0);
        SetFlash(0f);
        Colorize(currentColor);
    }

    public void SetFlash(float val)
    {
        currentColor = new Color(currentColor.r, currentColor.g, currentColor.b, val);
        Colorize(meshFiltersAdditive, new Color(1, 1, 1, val));
        Colorize(meshFiltersBase, currentColor);
        Colorize(meshFiltersBase, currentColor);
    }

    public void Colorize( Color color )
    {
        currentColor = new Color(color.r, color.g, color.b, currentColor.a);
        Colorize(meshFiltersBase, currentColor);
    }

    void Colorize( MeshFilter[] filters, Color color )
    {
        for (int i = 0; i < filters.Length; i++)
        {
            MeshFilter ms = filters[i];
            if (ms != null && ms.mesh != null)
            {
                // Every vertex gets the same color, and null filters or meshes are skipped.
                Color[] colors = new Color[ms.mesh.vertices.Length];
                for (int j = 0; j < colors.Length; j++)
                {
                    colors[j] = color;
                }
                ms.mesh.colors = colors;
            }
        }
    }
}
