/*
 * Holds what an animation clip drives; type picks whether color changes go to the text or the
 * image.
 */
using UnityEngine;
using UnityEngine.UI;

public class MITUIElement : MonoBehaviour
{
	public MITUIElementType type = MITUIElementType.Text;

	public RectTransform rect;

	public Text text;
	public Image image;
}
