/// <summary>
/// Defines widget states for down, up, enable and disable, and the widget kinds; MITWidjetType
/// starts at 1, so 0 matches no kind.
/// </summary>
public enum MITWidjetState
{
    OnDown,
    OnUp,
    OnEnable,
    OnDisable
}

public enum MITWidjetType
{
    Button = 1,
    EnemyIndicator = 2,
    BoosterPanel = 3
}
