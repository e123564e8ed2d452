/*
 * Currency exchange window that converts crystals to spheres, spheres to gold, and crystals to
 * gold by way of spheres. While it is enabled, the game runs at timeScale 0.001 and popups are
 * locked; both are restored when it is disabled. Init sets each slider's range from the floored
 * current balance. Slider handlers preview the result and enable the matching button. Button
 * handlers credit the converted amount, debit the spent amount, then call Init to rebuild the
 * sliders from the new balances.
 */
using UnityEngine;
using CyroNor.Utils;

using UnityEngine.UI;
using System;

public class MoneyConverter : MonoBehaviour
{
	/// <summary>
	/// Tuning constants for the formulas below. They are public and static, so a change affects
	/// every caller of the conversion methods.
	/// </summary>
	static public double crystals_to_spheres_pow = 0.66;
	static public double iap_spheres_grow = .13;
	static public double iap_sphere_pow = 1.13;

	static public int stairs = 5;
	static public int stair_shift = 4;

	static public double spheres_to_gold_k = 146.5;
	static public double spheres_to_gold_pow = 1.238;


	public Text textMoneyGold;
	public Text textMoneySphere;
	public Text textMoneyCrystal;

	public Slider	sliderCrystalToGold;
	public Button	buttonCrystalToGold;
	public Text		textCrystalToGoldCrystals;
	public Text		textCrystalToGoldGold;
	
	public Slider 	sliderCrystalToSphere;
	public Button 	buttonCrystalToSphere;
	public Text 	textCrystalToSphereCrystals;
	public Text 	textCrystalToSphereSpheres;
	
	public Slider	sliderSphereToGold;
	public Button	buttonSphereToGold;
	public Text		textSphereToGoldSpheres;
	public Text		textSphereToGoldGold;
	
	/// <summary>
	/// The stage index, read from PlayerPrefs with a default of 1, is rounded down to a multiple of
	/// stairs, so the rate changes every five stages. Example: stage 13 becomes 10, and 100
	/// crystals give round(100^0.66 * (0.13 * (10 + 4))^1.13) = round(20.89 * 1.97) = 41 spheres.
	/// </summary>
	static public double SpheresFromCrystals( double crystals )
	{
		int stage = PlayerPrefs.GetInt("com.cyronor.tapodyssey.StageIndex", 1 );
		stage /= stairs;
		stage *= stairs;

		return Math.Round( Math.Pow(crystals, crystals_to_spheres_pow) * Math.Pow(iap_spheres_grow * ( stage + stair_shift), iap_sphere_pow));
	}
	
	/// <summary>
	/// Example: 41 spheres give round(146.5 * 41^1.238), about 14,500 gold.
	/// </summary>
	static public double GoldFromSpheres( double spheres )
	{
		return Math.Round(spheres_to_gold_k * Math.Pow(spheres, spheres_to_gold_pow));
	}
	
	static public double GoldFromCrystals( double crystals )
	{
		// Rounds twice: gold is computed from the already rounded sphere count.
		return GoldFromSpheres( SpheresFromCrystals(crystals) );
    }

	float mTimeScale = 1.0f;
	
	void OnEnable()
	{
		// Saves the current timeScale so OnDisable can restore it; time is nearly paused rather
		// than stopped.
		mTimeScale = Time.timeScale;
		Time.timeScale = 0.001f;
		
		MITUI.LockPopups();
		
		Init();
	}

	void OnDisable()
	{
		Time.timeScale = mTimeScale;
		MITUI.UnlockPopups();
	}

	public void Init()
	{
		// Balances are floored and cast to float, so the sliders never exceed the whole units
		// held.
		float crystals = Mathf.Floor((float)MITGameController.instance.moneyCrystal.Value);
		float spheres = Mathf.Floor((float)MITGameController.instance.moneySphere.Value);
		
		sliderCrystalToGold.minValue = 0;
		sliderCrystalToGold.maxValue = crystals;
		sliderCrystalToGold.value = 0;
		// A zero balance makes the slider non-interactive.
		sliderCrystalToGold.interactable = (crystals > 0);
		
		sliderCrystalToSphere.minValue = 0;
		sliderCrystalToSphere.maxValue = crystals;
		sliderCrystalToSphere.value = 0;
		sliderCrystalToSphere.interactable = (crystals > 0);
		
		sliderSphereToGold.minValue = 0;
		sliderSphereToGold.maxValue = spheres;
		sliderSphereToGold.value = 0;
		sliderSphereToGold.interactable = (spheres > 0);

		textMoneyGold.text = MITGameController.instance.money.ToRoundedString();
		textMoneySphere.text = MITGameController.instance.moneySphere.ToRoundedString();
		textMoneyCrystal.text = MITGameController.instance.moneyCrystal.ToRoundedString();
    }

	public void OnSliderCrystalToGoldChange()
	{
		double val = sliderCrystalToGold.value;
		textCrystalToGoldCrystals.text = MITNumberValue.ToRoundedString(val);
		textCrystalToGoldGold.text = MITNumberValue.ToRoundedString(GoldFromCrystals(val));
		
		// The button is enabled for any value above 0, but the click handlers do nothing below 1.
		if( buttonCrystalToGold != null)
			buttonCrystalToGold.interactable = (val > 0);
	}

	public void OnSliderCrystalToSphereChange()
	{
		double val = sliderCrystalToSphere.value;
		textCrystalToSphereCrystals.text = MITNumberValue.ToRoundedString(val);
		textCrystalToSphereSpheres.text = MITNumberValue.ToRoundedString(SpheresFromCrystals(val));
		
		if( buttonCrystalToSphere != null)
			buttonCrystalToSphere.interactable = (val > 0);
	}

	public void OnSliderSphereToGoldChange()
	{
		double val = sliderSphereToGold.value;
		textSphereToGoldSpheres.text = MITNumberValue.ToRoundedString(val);
		textSphereToGoldGold.text = MITNumberValue.ToRoundedString(GoldFromSpheres(val));
		
		if( buttonSphereToGold != null)
			buttonSphereToGold.interactable = (val > 0);
	}
	
	/// <summary>
	/// Under one unit nothing converts. The spent currency is taken, the gained one paid; Init
	/// afterwards rebuilds sliders from the new balances.
	/// </summary>
	public void OnButtonCrystalToGoldClick()
	{
		float val = sliderCrystalToGold.value;
		
		if(val < 1)
			return;

		double gold = GoldFromCrystals(val );

		// Gold is credited before crystals are debited.
		MITGameController.instance.ChangeMoney( new MITNumberValue( gold ) , MITGameController.Currency.Gold);
		MITGameController.instance.ChangeMoney( new MITNumberValue( -val ), MITGameController.Currency.Crystal);

		Init();
	}
	
	/// <summary>
	/// Same flow as the crystal-to-gold exchange, but it pays out spheres.
	/// </summary>
	public void OnButtonCrystalToSphereClick()
	{
		float val = sliderCrystalToSphere.value;
		
		if(val < 1)
			return;

		double spheres = SpheresFromCrystals( val );
		
		MITGameController.instance.ChangeMoney( new MITNumberValue( spheres ), MITGameController.Currency.Sphere);
		MITGameController.instance.ChangeMoney( new MITNumberValue( -val ), MITGameController.Currency.Crystal);

		Init();
	}

	/// <summary>
	/// Same flow again: spheres are spent and gold is paid.
	/// </summary>
	public void OnButtonSphereToGoldClick()
	{
		float val = sliderSphereToGold.value;

		if(val < 1)
			return;

		double gold = GoldFromSpheres( val );

		MITGameController.instance.ChangeMoney( new MITNumberValue( gold ), MITGameController.Currency.Gold);
		MITGameController.instance.ChangeMoney( new MITNumberValue( -val ), MITGameController.Currency.Sphere);

		Init();
	}
}
