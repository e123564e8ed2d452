/*
 * Puts the enhancement's localized name into the label, then shows the notification object.
 */
using UnityEngine;
using UnityEngine.UI;
using CyroNor.Utils;

public class EnhancementNotification : MonoBehaviour
{
    public Text textEnhancementName;

    public void SetData(Enhancement e)
    {
        textEnhancementName.text = LocaleManager.GetString(e.string_id);

        gameObject.SetActive(true);
    }
}
