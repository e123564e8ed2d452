/// <summary>
/// Sorts sound effects into common, shot, hit, explosion and engine sounds.
/// </summary>
public enum MITSoundEffectType
{
    Common,
    Shot,
    Hit,
    Explosion,
    Engine
}
