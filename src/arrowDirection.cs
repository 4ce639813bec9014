/// <summary>
/// Which way arrowBounce moves: down bounces downward, any other value bounces upward.
/// </summary>
public enum arrowDirection { up, down }
