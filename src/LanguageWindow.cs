/*
 * Window for choosing the language. SetLocale reloads strings only when the lower-cased, trimmed
 * locale differs from the loaded one, then refreshes all localized texts, stores the choice and
 * reports it to statistics. Escape closes the window, and while it is enabled the options window
 * ignores the back button.
 */
using UnityEngine;
using UnityEngine.UI;
using CyroNor.Utils;

public class LanguageWindow : MonoBehaviour
{
	public void SetLocale(string locale)
	{
		locale = locale.ToLower().Trim();
		if (LocaleManager.GetString("STRINGS_LOADED_LOCALE").ToLower().Trim() != locale)
		{
			LocaleManager.LoadFromResources("Locale/" + locale + "_strings");
			LocalizableText.UpdateAll();
			PlayerPrefs.SetString("com.cyronor.tapodyssey.Locale", locale);
			Statistics.TrackEvent("Locale changed", locale);
			Statistics.SetUserProperty("Locale", locale);
		}
	}

	public void OnHideAnimationFinished()
	{
		gameObject.SetActive(false);
	}

	public void CloseWindow()
	{
		gameObject.SetActive(false);
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			CloseWindow();
		}
	}

	void OnEnable()
	{
		OptionsWindow.ignoreBackButton = true;
	}

	void OnDisable()
	{
		OptionsWindow.ignoreBackButton = false;
	}
}
