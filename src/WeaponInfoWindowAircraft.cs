/*
 * Shows an aircraft preview for a weapon info window. It picks the body for a level, moves the
 * model to that body's height, and sets up one gun from weapons as a copy of a given gun. OnEnable
 * first applies the player's body level, Init may raise it for the chosen weapon, and OnDisable
 * destroys the chosen gun's object.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeaponInfoWindowAircraft : MonoBehaviour
{
    public Transform airCraftModel;
    [Header("Graphics")]
    public List<GameObject> bodies = new List<GameObject>();
    /// <summary>
    /// One height per body index; CurBodyLevel reads yPosByBody[value], so every level used needs
    /// an entry.
    /// </summary>
    public List<float> yPosByBody = new List<float>();

    private int mCurBodyLevel;
    public int CurBodyLevel
    {
        get { return mCurBodyLevel; }
        // For example, a value of 2 activates only bodies[2] and sets the model's y to
        // yPosByBody[2]. A value of bodies.Count or more turns every body off.
        set
        {
            mCurBodyLevel = value;
            for (int i=0; i<bodies.Count; i++)
            {
                bodies[i].SetActive(i==value);
            }
            if(airCraftModel!=null)
            {
                airCraftModel.localPosition = new Vector3(airCraftModel.localPosition.x, yPosByBody[value], airCraftModel.localPosition.z);
            }
        }
    }


    public void OnEnable()
    {
        CurBodyLevel = MITPlayer.instance.curBodyLevel;
    }

    private void OnDisable()
    {
        if(gun!=null)
        {
            Destroy(gun.gameObject);
        }
    }        

    public List<MITBoosterUnit> weapons = new List<MITBoosterUnit>();
    public MITGun gun;     

    /// <summary>
    /// Does nothing for a null gun. It matches guns by id: the match becomes the active preview
    /// gun, and every other gun is switched off.
    /// </summary>
    public void Init(MITGun original_gun)
    {        
        if(original_gun==null)
        {
            return;
        }
        foreach (MITBoosterUnit item in weapons)
        {
            if (item != null && item.gun != null)
            {
                if (item.gun.id == original_gun.id)
                {
                    gun = item.gun;
                    // The shown body is never below the level the weapon needs. For example,
                    // needBodyLevel 3 with player level 1 shows body 3.
                    CurBodyLevel = Mathf.Max(item.needBodyLevel, MITPlayer.instance.curBodyLevel);
                    // A gun at Level 0 or below takes the level-1 parameters from gunData. The
                    // later edits apply to the result of Clone, not to original_gun.parameters.
                    if (original_gun.Level > 0)
                    {
                        item.gun.parameters = original_gun.parameters.Clone();
                    }
                    else
                    {
                        item.gun.parameters = original_gun.gunData.GetParametersByLevel(1).Clone();
                    }                
                    item.gun.parameters.name += " WeaponInfo";
                    // Sets the preview copy to AutoUse with a maximum charge time of 0, activates
                    // it, and refreshes its volley timer.
                    item.gun.parameters.useType = MITGunParameter.UseType.AutoUse;
                    item.gun.parameters.chargeTime.max = 0;
                    item.gun.isActive = true;
                    item.gun.parameters.volleyTime.Refresh();
                }
                else
                {
                    // Unmatched guns are deactivated and their volley timer is reset to 0.
                    item.gun.isActive = false;
                    item.gun.parameters.volleyTime.current = 0;
                }
            }
        }
    }




}
