/*
 * Builds a debug panel of weapon buttons. On first enable it pairs the player's weapons with this
 * object's child buttons by index, labels each button with the weapon name, and colours it green
 * when the weapon is active and red otherwise. ActivateGun, wired to a button with that button's
 * index, toggles the weapon and recolours its label.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GunsTEST : MonoBehaviour
{
    #region Fields
    public List<Button> gunsButton = new List<Button>();
    public List<Text> buttonTexts = new List<Text>();
    bool inited;
    public List<MITBoosterUnit> guns = new List<MITBoosterUnit>();
    /// <summary>
    /// Maps button index to weapon. Only indices below both the weapon count and the child count
    /// get an entry, so ActivateGun ignores any other index.
    /// </summary>
    public Dictionary<int, MITBoosterUnit> buttonsDict = new Dictionary<int, MITBoosterUnit>();

    #endregion
    #region LifeCycle
    void OnEnable()
    {
        if (!inited)
            Init();
    }
    void Subscribe()
	{

	}
    #endregion
    #region Additional methods

    void Init()
    {
        guns = MITPlayer.instance.weapons;
        for (int i = 0; i < transform.childCount; ++i)
            gunsButton.Add(transform.GetChild(i).GetComponent<Button>());

        for (int i = 0; i < guns.Count; ++i)
        {
            if (gunsButton.Count <= i)
                break;

            buttonsDict.Add(i, guns[i]);
            // buttonTexts is filled in the same loop order as buttonsDict, so buttonTexts[i]
            // always belongs to the weapon at key i.
            buttonTexts.Add(gunsButton[i].transform.Find("Text").GetComponent<Text>());
            buttonTexts[i].text = guns[i].name;
            buttonTexts[i].color = (!guns[i].gun.isActive) ? Color.red : Color.green;
        }
        inited = true;
    }
    public void ActivateGun(int butt)
    {
        MITBoosterUnit unit;
        if (buttonsDict.ContainsKey(butt))
        {
            unit = buttonsDict[butt];
            // The colour shows the state after the toggle below: an active gun turns red because
            // it is about to be deactivated.
            buttonTexts[butt].color = (unit.gun.isActive) ? Color.red : Color.green;
            Debug.Log((unit.gun.isActive) ? "Deactivate: " + unit.name : "Activate: " + unit.name);
            MITPlayer.ChangeBody(unit.needBodyLevel);
        }
        else
            return;

        if (unit.gun.Level < 1)
            unit.gun.LevelUp();

        unit.gun.Activate(!unit.gun.isActive);
    }
    void OnDataInited()
	{
        // Init expects the lists and dictionary to be empty, since Dictionary.Add throws on a key
        // already present.
        Init();
    }
	#endregion
}
