using UnityEngine;


public enum MITUpgradeStatus
{
	Locked,				// Недоступен
	Unlocked,			// Доступен к покупке
	Installed			// Установлен
}

public enum MITUpgradeType {
	Primary,			// Основное оружие
	Secondary,			// Второстепенное оружие
	Super1,				// Суп-повуер 1
	Super2,				// Суп-повуер 2
	Super3,				// Суп-повуер 3
	Super4,				// Суп-повуер 4
	Super5,				// Суп-повуер 5
	Super6,				// Суп-повуер 6
	Body,				// Корпус
	Main = Primary,
	MainWeapon = Primary
}
