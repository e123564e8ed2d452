//Модель для одного отдельного усиления

using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class MITUpgrade
{	
	public enum  UpgradeType
	{
		Undifined = 0,
		Weapon,
		Player,
		Money
	}

    public string name = "new_upgrade";//Название

    /// <summary>
    /// Also serves as the lookup key in MITUpgrades.
    /// </summary>
    public int needLevel;//Уровень, который надо закупить для открытия улучшения

    public UpgradeType type;

    /// <summary>
    /// Zero returns a clone, so each upgrade gets its own price object.
    /// </summary>
    public MITNumberValue price = MITNumberValue.Zero;//Цена

    [Header("Parameters for weapon (%)")]
    public float damage;//Множитель увеличения урона
    public float rate;//Множитель увеличения скорострельности

    [Header("Parameters for player (%)")]
    public float income;//Множитель увеличения дохода
    public float commonDamage;//Множитель увеличения урона

    [NonSerialized]
    public bool bought;//Куплен?

    /// <summary>
    /// Добавляем свойства
    /// </summary>
    public void Buy()
    {
        switch (type)
        {
            case UpgradeType.Weapon:

                for (int i = 0; i < guns.Count; i++)
                {
                    guns[i].Damage += guns[i].Damage * damage;
                    // Truncated to int, so small rates on a low Rate can add nothing.
                    guns[i].Rate += (int) (guns[i].Rate * rate);
                    guns[i].Refresh();
                }

                break;

            // A player upgrade raises the income as a money one does.
            case UpgradeType.Player:
            case UpgradeType.Money:
                MITGameController.instance.incomeFactor += income;
                break;
        }
    }

	public List<MITGun> guns = new List<MITGun>();
}
