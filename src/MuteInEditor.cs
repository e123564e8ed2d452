/*
 * Has no code of its own. Adding it makes Unity require an AudioListener on the same object.
 */
using UnityEngine;

[RequireComponent(typeof(AudioListener))]
public class MuteInEditor : MonoBehaviour
{
}
