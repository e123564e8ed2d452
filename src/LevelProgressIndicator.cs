/*
 * Only holds references to the kill text, the progress image and three level labels; it has no
 * logic of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelProgressIndicator : MonoBehaviour
{
	public Text textKills;
	public Image imageProgress;
	public Text textPrevLevel;
	public Text textCurrentLevel;
	public Text textNextLevel;
	
}
