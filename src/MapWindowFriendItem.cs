/*
 * Holds the avatar image and name label of one friend marker on the map; it has no logic.
 */
using UnityEngine;
using UnityEngine.UI;
using CyroNor.Social;

public class MapWindowFriendItem : MonoBehaviour
{
	public Image imageAvatar;
	public Text labelName;
}
