/// <summary>
/// Values of CardMeta.type for the two kinds compared as an enum (artifacts are 3).
/// </summary>
public enum CardType
{
	HERO = 1,
	ABILITY = 2
}
