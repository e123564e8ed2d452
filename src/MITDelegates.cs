//Делегаты
using UnityEngine;

/// <summary>
/// Only groups delegate types. The class holds no fields and no methods.
/// </summary>
public class MITDelegates
{
    public delegate void DataInit();
    public delegate void EnemyState(MITEnemy enemy);
    public delegate void StageState(MITBattleStage stage);
    public delegate void EnemyVisible(MITEnemy enemy, bool val);
    public delegate void BossState();
    public delegate void MoneyState();
    /// <summary>
    /// The single parameter is the booster unit that was upgraded.
    /// </summary>
    public delegate void Upgrade(MITBoosterUnit gunsGroup);
    public delegate void BoosterPanelState(bool active);
    public delegate void DisplayTouch(bool val);
}
