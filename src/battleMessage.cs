/// <summary>
/// A battle text from the server; type 3 marks a defeat message.
/// </summary>
public class battleMessage
{
	public int type;
	public string message;
}
