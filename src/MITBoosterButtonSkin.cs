/*
 * Defines the visual states a booster button can show, and the kinds of component property a skin
 * item changes, such as active state, colors or canvas group alpha.
 */
using UnityEngine;

[System.Serializable]
public enum BoosterButtonSkinType
{
    None,
    BuyAvailable,
    BuyInavailable,
    UpgradeAvailable,
    UpgradeInavailable,
    SuperUpgradeAvailable,
    MaxLevel,
    MultipleUpgradeAvailable,
    BodyUpgradeNeeded,
    SuperUpgradeInavailable,
    Gold,
    Ferrum
}


[System.Serializable]
public enum BoosterButtonSkinItemType
{
    SetActive,
    ImageColor,
    ButtonColors,
    TextColor,
    CanvasGroupAlpha
}
