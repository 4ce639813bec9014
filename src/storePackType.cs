/// <summary>
/// Kinds of store pack; cardpack is 0 and each following value counts up by one.
/// </summary>
public enum storePackType
{
	cardpack=0,
	gold,
	silver,
	bp,
	energy,
	locks,
	powerUp,
	hidden,
	featured
};
