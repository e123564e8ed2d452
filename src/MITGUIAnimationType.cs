/*
 * Selects which property a GUI animation drives: position, rotation, scale, color or a custom one.
 */
using UnityEngine;

public enum MITGUIAnimationType
{
    Position,
    Rotation,
    Scale,
    Color,
    Custom
}
