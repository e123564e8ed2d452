using UnityEngine;
using UnityEngine.UI;
using CyroNor.Utils;

public class LanguageWindowButton : MonoBehaviour
{
	public string locale;
	
	private Button mButton;
	
	void OnEnable()
	{
		// Buttons without a locale are left untouched and get no listener.
		if (string.IsNullOrEmpty(locale))
			return;
			
		// The listener is added only once, even though OnEnable runs on every activation.
		if (mButton == null)
		{
			mButton = GetComponent<Button>();
			if (mButton != null)
			{
				mButton.onClick.AddListener(OnButtonPressed);
			}
		}
		
		if (mButton != null)
		{
			string current_locale = LocaleManager.GetString("STRINGS_LOADED_LOCALE").ToLower();
			locale = locale.ToLower();
			mButton.interactable = (locale != current_locale);
		}
	}

	void OnButtonPressed()
	{
		// Disables this Button and enables every other one in the scene, so the chosen language
		// cannot be pressed again and the others can.
		foreach (Button button in GameObject.FindObjectsOfType<Button>())
		{
			button.interactable = (button != mButton);
		}
	}
}
