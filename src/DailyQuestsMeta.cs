/// <summary>
/// One daily quest: its type (Values.dq_*) and how much of it completes the quest.
/// </summary>
public class DailyQuestsMeta
{
	public string objectId;
	public int questType;
	public int amountCompleted;
}
