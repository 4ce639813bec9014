/// <summary>
/// Memory deal layouts; the value is the MemoryController state that deals it (1 is the unnamed arc).
/// </summary>
public enum layoutName
{
	DEFAULT = 0,
	CROSS = 2
}
