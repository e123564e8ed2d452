/// <summary>
/// Chooses between common and mirrored cannon rotation.
/// </summary>
public enum MITGunCannonRotationType
{
	Common,
	Mirrored
}
