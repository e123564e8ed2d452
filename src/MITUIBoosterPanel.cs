/*
 * Drives one upgrade-shop row for a booster unit. Init hides the row, collects its
 * BoosterButtonSkin components, wires the buttons and subscribes to controller events. SetLevel,
 * DisableCurButton and UpdateMultipliers then pick which skin shows, based on the unit's level,
 * affordability, the super-level flag and whether a bulk upgrade is affordable. ApplySkin turns a
 * skin type into visible changes and caches it, so a repeated request does nothing. The methods
 * share the fields mCurrentSkin, multipState, mSuperLevel and ButtonEnabled. Money and panel-open
 * events re-check affordability, and the row stays registered in MITUIBoosterPanelList until it is
 * destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using CyroNor.Utils;

using System.Collections.Generic;

public class MITUIBoosterPanel : MITUIWidjet
{
	/// <summary>
	/// Filled by Init from GetComponents. While it is null, ApplySkin returns before changing
	/// anything, so skin calls made before Init leave the look unchanged.
	/// </summary>
	BoosterButtonSkin[] mSkins;
	/// <summary>
	/// Starts at None, so the first ApplySkin with any other type takes effect, while
	/// ApplySkin(None) is skipped as already current.
	/// </summary>
	BoosterButtonSkinType mCurrentSkin = BoosterButtonSkinType.None;


	public Button emptyButton;
    public Transform multiplierButtons;
    public Button multiplierButton10;
    public Button multiplierButton100;
    public Animator multipliersAnimator;
	//
	public MITBoosterUnit booster;
	public LocalizableText nameText;
    public Text levelText;
    public Text priceText;
    public Text damageText;
	public Text levelUpDeltaText;
	public LocalizableText levelUpDescriptionText;
	public Button button;
	public Button levelUpButtonX1;
	public LocalizableText buttonText;
    public Text levelLable;
    public Text noteText;

    public Slider levelProgressSlider;
    public Text levelProgressNextText;

    [Header("Multipliers")]

    public Text price10xText;
    public Text price100xText;
    public Text delta10xText;
    public Text delta100xText;

    [Header("Icons")]

    public Image weaponIcon;
    public Image weaponRank;
    public Sprite[] weaponRanks = new Sprite[0];


    /// <summary>
    /// Set only by DisableCurButton, as the inverse of its argument. SetLevel reads it, so the skin
    /// SetLevel picks reflects the last affordability check.
    /// </summary>
    internal bool ButtonEnabled { get; private set; }

	/// <summary>
	/// The initial skin depends on level and mode. Level 0 gets None and a buy caption. Otherwise
	/// the row gets the multiple, super or plain upgrade-available skin with an upgrade caption.
	/// </summary>
	public void Init()
	{

		// Starts hidden; MITUIBoosterPanelList.UpdateBoostersState later switches each registered
		// row on or off.
		gameObject.SetActive(false);

		mSkins = GetComponents<BoosterButtonSkin>();

		if (booster != null)
		{
		    if (booster.unitLevel > 0)
		    {
		        // multipState is still x1 here unless UpdateMultipliers ran before Init.
		        if (multipState != MultiplierState.x1)
		        {
		            ApplySkin(BoosterButtonSkinType.MultipleUpgradeAvailable);
		        }
		        else
		        {
		            ApplySkin(mSuperLevel ? BoosterButtonSkinType.SuperUpgradeAvailable  : BoosterButtonSkinType.UpgradeAvailable);
		        }

		        buttonText.SetValue("PANEL_UPGRADES_UPGRADE");

		    }
		    else
		    {
		        ApplySkin(BoosterButtonSkinType.None);
		        buttonText.SetValue("PANEL_UPGRADES_BUY");
		    }

		    // The GameObject takes the booster's name, which also appears in UpdateMultipliers'
		    // missing-animator error.
		    name = booster.name;
		}

		button.onClick.AddListener(OnButtonPressed);
		levelUpButtonX1.onClick.AddListener(() => { OnButton(MITBoosterButtonType.LevelUp); });
        emptyButton.onClick.AddListener(() => { OnButton(MITBoosterButtonType.Empty); });

        multiplierButton10.onClick.AddListener(() => { OnMultiplier(10); });
        // The x100 button requests 25 levels, matching the 25-level price and damage delta that
        // UpdateMultipliers shows beside it.
        multiplierButton100.onClick.AddListener( () => { OnMultiplier(25); });

        if (weaponIcon != null)
            {
                weaponIcon.raycastTarget = true;
                var b = weaponIcon.gameObject.GetComponent<Button>();
                if (b != null)
                {
                    b.onClick.AddListener(() =>
                    {
                        // booster and the sprites are read at tap time, so they reflect current
                        // values rather than those at Init.
                        WeaponInfoWindow.Show(booster.gun, weaponIcon.sprite, weaponRank != null ? weaponRank.sprite : null);
                    });
                }
            }

		if( noteText != null )
		{
		    var _locText = noteText.GetComponent<LocalizableText>();
		    // Adds a LocalizableText when none exists, so the key built from the booster's
		    // stringID plus "_SHORT_NOTE" can be localized.
		    if (_locText == null) _locText = noteText.gameObject.AddComponent<LocalizableText>();
		    _locText.SetValue(booster.stringID + "_SHORT_NOTE");
	    }
		
		// Subscribe adds this row to MITUIBoosterPanelList.instance, so that list's Awake must
		// already have run.
		Subscribe();
	}

    /// <summary>
    /// Whether the next level (current + 1) is a super level. SetLevel sets it only for Primary and
    /// Secondary boosters. It turns UpgradeInavailable into SuperUpgradeInavailable and stops
    /// OnButton from offering bulk upgrades.
    /// </summary>
    bool mSuperLevel = false;


    /// <summary>
    /// IsSuperLevel is asked about value + 1 and also returns the level bracket around it. Example:
    /// lastLevel 10, nextLevel 25 and value 16 give a slider value of (16 - 10) / (25 - 10) = 0.4.
    /// </summary>
    public void SetLevel(int value)
    {
        levelText.text = value.ToString();

		if( booster.type == MITUpgradeType.Primary || booster.type == MITUpgradeType.Secondary)
		{
            int lastLevel;
            int nextLevel;
            mSuperLevel = MITGun.IsSuperLevel(value + 1, out lastLevel, out nextLevel);

		    if( levelProgressSlider != null)
		    {
		        // Guards the division: an empty or inverted bracket shows 0 instead of dividing by
		        // zero or going negative.
		        if (nextLevel > lastLevel)
		        {
		            levelProgressSlider.value = ((float)(value - lastLevel)) / ((float)(nextLevel - lastLevel));
		        }
		        else
		        {
		            levelProgressSlider.value = 0;
		        }
		        

            }

            if (levelProgressNextText != null)
		    {
		        levelProgressNextText.text = nextLevel.ToString();
		    }
        }


        // Level 0 means not bought yet, so a buy skin is used. Otherwise an upgrade skin is used,
        // and a pending bulk state selects the multiple-upgrade skin.
        if (value < 1 )
		{
		    ApplySkin(ButtonEnabled ? BoosterButtonSkinType.BuyAvailable : BoosterButtonSkinType.BuyInavailable);
		}
		else
		{
		    ApplySkin(!ButtonEnabled ? BoosterButtonSkinType.UpgradeInavailable : multipState != MultiplierState.x1 ? BoosterButtonSkinType.MultipleUpgradeAvailable : BoosterButtonSkinType.UpgradeAvailable);
		}
    }

	/// <summary>
	/// Order matters here. The super substitution happens before the cache check. The body-level
	/// substitution happens after it, so that substitution needs its own cache check below.
	/// </summary>
	public void ApplySkin(BoosterButtonSkinType skin_type)
	{

        if (skin_type == BoosterButtonSkinType.UpgradeInavailable && mSuperLevel)
        {
            skin_type = BoosterButtonSkinType.SuperUpgradeInavailable;
        }

        if ( mSkins == null || mCurrentSkin == skin_type)
			return;

		// Buy skins become BodyUpgradeNeeded while the player's curBodyLevel is below the
		// booster's needBodyLevel.
		if(( skin_type == BoosterButtonSkinType.BuyAvailable || skin_type == BoosterButtonSkinType.BuyInavailable) && 
			MITPlayer.instance.curBodyLevel < booster.needBodyLevel )
		{
			skin_type = BoosterButtonSkinType.BodyUpgradeNeeded;
			if( mCurrentSkin == skin_type)
				return;
		}
		

		// Every skin is reverted first, then every skin of the requested type is applied, so
		// nothing from the previous type stays applied.
		foreach( BoosterButtonSkin skin in mSkins)
		{
			skin.Revert();
		}

		foreach( BoosterButtonSkin skin in mSkins)
		{
			if( skin.type == skin_type )
				skin.Apply();
		}

		mCurrentSkin = skin_type;

		// The bulk-upgrade buttons are visible only while the multiple-upgrade skin is current.
		multiplierButtons.gameObject.SetActive(skin_type == BoosterButtonSkinType.MultipleUpgradeAvailable);

    }

    /// <summary>
    /// x1 means single upgrades. x10 and x100 mean at least the 10-level or 25-level bulk price was
    /// affordable at the last check. Only UpdateMultipliers raises it above x1.
    /// </summary>
    MultiplierState multipState = MultiplierState.x1;

    enum MultiplierState
    {
        x1,
        x10,
        x100
    }

    /// <summary>
    /// Returns true only when hide is false and at least one bulk price is affordable; the bulk
    /// buttons are shown first. An inactive row returns false without touching any state. A maxed
    /// booster resets the mode to x1. Example: with money for 10 levels but not 25, the state ends
    /// at x10, only the 10 button is interactable, and the method returns true.
    /// </summary>
    public bool UpdateMultipliers(bool hide = false)
    {

        if (!gameObject.activeInHierarchy)
        {
            return false;
        }
        
        if (booster.maxUpgraded)
        {
            multipState = MultiplierState.x1;
            return false;
        }

        if (!hide)
        {
            multipState = MultiplierState.x1;
            // Each bulk button is enabled below only while its price is affordable.
            multiplierButton10.interactable = multiplierButton100.interactable = false;


            MITNumberValue price = null;

            price = booster.GetMultiPrice(10);
            price10xText.text = price.ToRoundedString();
            delta10xText.text = "+" + booster.GetMultiDeltaDamage(10).ToRoundedString();

            if (MITGameController.HaveMoney(price))
            {
                if (multiplierButton10 != null)
                {
                    multiplierButton10.interactable = true;
                }
                multipState = MultiplierState.x10;
            }

            // A second affordable check overrides x10 with x100, so the last affordable tier wins.
            price = booster.GetMultiPrice(25); // x25
            price100xText.text = price.ToRoundedString();
            delta100xText.text = "+" + booster.GetMultiDeltaDamage(25).ToRoundedString(); // x25

            if (MITGameController.HaveMoney(price))
            {
                if (multiplierButton100 != null)
                {
                    multiplierButton100.interactable = true;
                }
                multipState = MultiplierState.x100;
            }

            if( multipState != MultiplierState.x1)
            {
                multiplierButtons.gameObject.SetActive(true);
                ApplySkin(BoosterButtonSkinType.MultipleUpgradeAvailable);
                return true;
            }
            // set btn activity
            ApplySkin(MITGameController.HaveMoney(booster.GetPrice()) ? BoosterButtonSkinType.UpgradeAvailable : BoosterButtonSkinType.UpgradeInavailable);
            
        }
        else
        {

            // A missing animator is logged with the row's name, and execution continues.
            if (multipliersAnimator == null)
            {
                Debug.LogError("multipliersAnimator == null, " + name);
            }
            
            // Hiding only changes anything when a bulk state was pending; it drops back to single
            // mode with an affordability-based skin.
            if (multipState != MultiplierState.x1)
            {
                multipState = MultiplierState.x1;

                ApplySkin(MITGameController.HaveMoney(booster.GetPrice()) ? BoosterButtonSkinType.UpgradeAvailable : BoosterButtonSkinType.UpgradeInavailable);
            }
            
        }

        return false;
    }

    public void ChangeRankImage(int rank)
    {
        if (weaponRank != null)
        {
            // rank indexes weaponRanks directly and must lie between 0 and Length - 1.
            weaponRank.sprite = weaponRanks[rank];
        }
    }

    void OnButtonPressed()
    {
        if (booster == null)
        {
            return;
        }

        // Level 0 means the unit is not owned, so the main button buys it; otherwise the press is
        // a level-up.
        if (booster.unitLevel < 1)
        {
            OnButton( MITBoosterButtonType.SetUp );
        }
        else
        {
            OnButton( MITBoosterButtonType.LevelUp );
        }
    }

    /// <summary>
    /// In single mode, a LevelUp tap first counts as an empty tap. Unless the next level is super,
    /// it then tries to offer bulk options; if UpdateMultipliers shows them, the tap ends there
    /// with no upgrade. When bulk mode is already on, LevelUp upgrades one level directly. SetUp
    /// upgrades once, and Empty only records the tap.
    /// </summary>
    void OnButton(MITBoosterButtonType type)
    {
        if (type == MITBoosterButtonType.LevelUp)
        {
            if (multipState == MultiplierState.x1) {
                MITGameController.OnEmptyTap();
                if(!mSuperLevel && UpdateMultipliers()) {
                    return;
                }
            }
        }
        else
            if (type == MITBoosterButtonType.Empty)
        {
            MITGameController.OnEmptyTap();
            return;
        }
        booster.Upgrade(false, false);
    }

    protected override void OnDisable()
    {
        // Hides the bulk buttons whenever the row is disabled. OnEnable restores them only if the
        // multiple-upgrade skin is still current.
        if(multiplierButtons != null)
            multiplierButtons.gameObject.SetActive(false);
    }


    protected override void OnEnable()
    {
        base.OnEnable();

        if(multiplierButtons != null && mCurrentSkin == BoosterButtonSkinType.MultipleUpgradeAvailable)
        {
            multiplierButtons.gameObject.SetActive(true);
        }
        // Refreshes the booster's price text each time the row is shown, so booster must be
        // assigned by then.
        booster.UpdateTextPrice();
    }

    public Animator animBuy;
    
    /// <summary>
    /// val true means the next purchase is unaffordable. A maxed booster ignores val false
    /// entirely, leaving both skin and ButtonEnabled as they were. With val true, a maxed owned
    /// unit gets MaxLevel. An unowned unit gets a buy skin, which ApplySkin may turn into
    /// BodyUpgradeNeeded.
    /// </summary>
    public void DisableCurButton(bool val)
    {
        if ( booster.maxUpgraded && !val)
        {
            return;
        }

        if (booster.unitLevel > 0)
        {
            if (booster.maxUpgraded)
            {
                ApplySkin(BoosterButtonSkinType.MaxLevel);
            }
            else
            {
                if (val)
                {
                    ApplySkin(BoosterButtonSkinType.UpgradeInavailable);

                }
                else
                if (multipState != MultiplierState.x1)
                {
                    ApplySkin(BoosterButtonSkinType.MultipleUpgradeAvailable);
                }
                else
                {
                    ApplySkin(mSuperLevel ? BoosterButtonSkinType.SuperUpgradeAvailable : BoosterButtonSkinType.UpgradeAvailable);
                }
            }
        }
        else
        {
            ApplySkin(val ? BoosterButtonSkinType.BuyInavailable : BoosterButtonSkinType.BuyAvailable);
        }

        ButtonEnabled = !val;
    }

    void OnMultiplier(int val)
    {
        // val is the level count passed to MultiUpgrade: 10 or 25, from the wiring in Init.
        booster.MultiUpgrade(val, false);   
    }

    /// <summary>
    /// Depth-first search. It first tries Transform.Find on the direct children, then recurses into
    /// each child in order. It returns the first match, or null when no descendant has that name.
    /// </summary>
    public Transform FindInChildren(Transform parent, string name)
    {
        Transform res = parent.Find(name);
        if (res == null)
        {
            foreach (Transform child in parent)
            {
                res = FindInChildren(child, name);
                if (res != null)
                {
                    break;
                }
            }
        }

        return res;
    }


	void OnBoosterPanelChange(bool active)
	{
		// Only the panel opening re-checks affordability; a closing event is ignored.
		if(active)
		{
			DisableCurButton(!MITGameController.HaveMoney(booster.GetPrice()));
		}
	}

	void OnMoneyChange()
	{
		// Money changes matter only while the upgrade panel is open; otherwise the skin is
		// refreshed on the next panel-open event.
		if(MITGameController.instance.upgradePanelIsActive)
		{

			DisableCurButton(!MITGameController.HaveMoney(booster.GetPrice()));
		}
	}

	void Subscribe()
	{
		MITGameController.OnBoosterPanelEvent += OnBoosterPanelChange;
		MITGameController.MoneyChangeEvent += OnMoneyChange;
		// Adding the row to the list is how UpdateBoostersState finds it for sorting and
		// visibility.
		MITUIBoosterPanelList.instance.boosters.Add(this);

	}

	void UnSubscribe()
	{
		MITGameController.OnBoosterPanelEvent -= OnBoosterPanelChange;
		MITGameController.MoneyChangeEvent -= OnMoneyChange;
		MITUIBoosterPanelList.instance.boosters.Remove(this);
	}

	void OnDestroy()
	{
		// Removes the static event handlers and the list entry, so later events and list updates
		// no longer reach a destroyed row.
		UnSubscribe();
	}

	
}
