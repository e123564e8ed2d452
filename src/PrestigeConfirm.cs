/*
 * Turns AnimObject on every time this object is enabled.
 */
using UnityEngine;

public class PrestigeConfirm : MonoBehaviour
{
    public GameObject AnimObject;

    void OnEnable()
    {
        AnimObject.SetActive(true);
    }
}
