/// <summary>
/// One level of the session and the player's progress in it.
/// </summary>
public class LevelInfo
{
	public string id;
	public LevelType type;
	public bool completed;
	public bool inProgress;
}
