/// <summary>
/// Reward for reaching one level; doNotRefill skips the energy and blood point refill.
/// </summary>
public class LeveledUpIncentiveMeta
{
	public int levelUpGold;
	public int levelUpSilver;
	public bool doNotRefill;
}
