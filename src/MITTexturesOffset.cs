/*
 * Each frame, runs every offset setting against this renderer's material with the frame's delta
 * time, so several texture properties can scroll at once.
 */
using UnityEngine;

public class MITTexturesOffset : MonoBehaviour
{
	private void Start()
	{
		// Renderer.material gives this renderer its own material instance, so the scrolling does
		// not reach other objects that share the asset.
		this.material = base.GetComponent<Renderer>().material;
	}

	private void Update()
	{
		float deltaTime = Time.deltaTime;
		for (int i = 0; i < this.settings.Length; i++)
		{
			this.settings[i].Move(this.material, deltaTime);
		}
	}

	public MITOffsetSettings[] settings;

	private Material material;
}
