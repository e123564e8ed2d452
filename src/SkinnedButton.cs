/*
 * Switches a button between skins by reverting every BoosterButtonSkin on the object and then
 * applying those whose type matches the requested one.
 */
using UnityEngine;

public class SkinnedButton : MonoBehaviour
{
    private BoosterButtonSkin[] mSkins;

    private BoosterButtonSkinType mCurrentSkin;

    // Use this for initialization
    void Start ()
	{
	    if (this.mSkins == null)
	    {
	        this.mSkins = GetComponents<BoosterButtonSkin>();
	    }
	}
	
	public void ApplySkin(BoosterButtonSkinType skin_type)
	{
	    if (this.mSkins == null)
	    {
	        this.mSkins = GetComponents<BoosterButtonSkin>();
	    }

	    // All skins are reverted before any is applied, so a revert cannot undo the new skin.
	    // mCurrentSkin starts at the enum's default value, so a first request for that value does
	    // nothing.
	    if (this.mSkins != null && this.mCurrentSkin != skin_type)
	    {
	        foreach (BoosterButtonSkin skin in this.mSkins)
	        {
                skin.Revert();	    
	        }
            foreach (BoosterButtonSkin skin in this.mSkins)
            {
                if (skin.type == skin_type)
                {
                    skin.Apply();
                }
            }
	        this.mCurrentSkin = skin_type;
	    }
	}
}
