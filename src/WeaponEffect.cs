/*
 * Returns a weapon's effect for a level, either from a stored table or computed from the level 1
 * entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponEffect
{
    public string string_id;
    public Dictionary<int, EnhancementEffect> effectsByLevel = new Dictionary<int, EnhancementEffect>();

    public EnhancementEffect GetEffectByLevel( int level, MITGunLevelParameters weapon_params )
    {
        if (effectsByLevel.ContainsKey(level) == true)
        {
            // Stored levels return the shared instance, not a copy.
            return effectsByLevel[level];
        }
        else
        {
            return CalculateEffectByLevel(level, weapon_params);
        }
    }

    EnhancementEffect CalculateEffectByLevel( int level, MITGunLevelParameters weapon_params )
    {
        // Requires a level 1 entry. value = dmg_k*(1+dmg_grow*grade)+dmg_pow*(level-1), so dmg_k
        // 10, dmg_grow 0.5, grade 2, dmg_pow 3 and level 4 give 29.
        EnhancementEffect eff = effectsByLevel[1].Clone();
        eff.value = (float)(weapon_params.dmg_k * (1.0 + weapon_params.dmg_grow * MITGun.GetGradeNumber(level)) + weapon_params.dmg_pow * (level - 1));
        return eff;
    }
}
