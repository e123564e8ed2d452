/// <summary>
/// Lists kinds of enhancement effect, grouped into income, weapon recharge and damage, bullet
/// speed, boss and mob tuning, prices, currency grants and skins.
/// </summary>
public enum EnhancementType
{
    /// <summary>
    /// Members take implicit values from 0 in declaration order, so inserting or reordering shifts
    /// the number behind every later name wherever it is stored as an integer.
    /// </summary>
    ActiveGoldMultiplyer,
    IdleGoldMultiplyer,
    AllMoneyMultiplyer,

    CommonWeaponsRechargeAccelerator,
    SuperWeaponsRechargeAccelerator,

    AllWeaponsDamageMultiplyer,
    CommonWeaponsDamageMultiplyer,
    RocketWeaponsDamageMultiplyer,
    LaserWeaponsDamageMultiplyer,
    ImpulseWeaponsDamageMultiplyer,
    SuperWeaponsDamageMultiplyer,
    MainGunDamageMultiplyer,
    WeaponDamageMultiplyer,

    BulletSpeedMultiplyer,

    BossSlower,
    BossHelthMultiplyer,

    LessLevelMobs,

    CommonWeaponsPriceMultiplyer,
    SuperWeaponsPriceMultiplyer,
    EnhancementsPriceMultiplyer,

    WeakMobProbability,
    NormalModeMobsHealthMultiplyer,
    WarpModeMobsHealthMultiplyer,
    WarpModeSphereMultiplyer,
    MoneyStormRewardMultiplyer,

    DailyMoneyGold,
    DailyMoneySphere,
    MoneyGold,
    MoneySphere,
    MoneyCrystal,

    Skin
}
