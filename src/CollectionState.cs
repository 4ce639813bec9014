/// <summary>
/// Names four states, implicitly numbered 0 through 3 in declaration order.
/// </summary>
public enum CollectionState
{
	LOCKED,
	AVAILABLE,
	COMPLETED,
	CLAIMED
};
