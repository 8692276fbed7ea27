using System.Collections.Generic;

/// <summary>
/// What the server said about the player's session (its levels and progress, support contacts),
/// shared by every scene. Filled by SessionFiller at login, cleared before each validation.
/// </summary>
public class SessionInfo
{
	public static readonly SessionInfo instance = new SessionInfo();

	public List<LevelInfo> levels = new List<LevelInfo>();
	public string playerKey;
	public string sessionKey;
	public string supportEmail;
	public string surveyUrl;
	public bool? lastSessionUploadSuccessful;

	public int numLevels { get { return levels.Count; } }
	public int numCompletedLevels { get { return levels.FindAll(level => level.completed).Count; } }

	/// <summary>
	/// True when no level is left to play, which also holds when there are no levels.
	/// </summary>
	public bool allLevelsCompleted { get { return GetNextLevelId() == null; } }

	public LevelInfo levelInProgress { get { return levels.Find(level => level.inProgress && !level.completed); } }
	public bool hasStartedGame { get { return levels.Exists(level => level.completed || level.inProgress); } }

	/// <summary>
	/// True when the server's reply held no level that this game can play.
	/// </summary>
	public bool hasNoLevels { get { return levels.Count == 0; } }

	public bool hasPersonalityLevels { get { return levels.Exists(level => level.type == LevelType.PERSONALITY); } }
	public bool hasAptitudeLevels { get { return levels.Exists(level => level.type == LevelType.APTITUDE); } }

	/// <summary>
	/// Null when the session has no level with this id.
	/// </summary>
	public LevelInfo GetLevelInfo(string id)
	{
		return levels.Find(level => level.id == id);
	}

	/// <summary>
	/// The first level, in the server's order, that is not completed; null when there is none.
	/// </summary>
	public string GetNextLevelId()
	{
		LevelInfo next = levels.Find(level => !level.completed);
		return next == null ? null : next.id;
	}

	public void RecordLevelCompleted(string id)
	{
		LevelInfo level = GetLevelInfo(id);
		if (level != null)
		{
			level.completed = true;
			level.inProgress = false;
		}
	}

	public void Clear()
	{
		levels.Clear();
		playerKey = null;
		sessionKey = null;
		supportEmail = null;
		surveyUrl = null;
		lastSessionUploadSuccessful = null;
	}
}
