using GameMetricsApi;

/// <summary>
/// The game's two metrics API instances, one per game id, built from GlobalConsts on first use
/// and shared by every scene.
/// </summary>
public static class SCAPI
{
	public delegate void MetricsLogger(string eventName, params object[] args);

	private static IAPI _personalityInstance;
	private static IAPI _aptitudeInstance;

	public static IAPI personalityInstance
	{
		get
		{
			if (_personalityInstance == null)
			{
				_personalityInstance = new API(GlobalConsts.GAME_ID_PERSONALITY, GlobalConsts.VERSION_NUMBER, GlobalConsts.DEBUG_API_URL, GlobalConsts.HTTP_PROXY);
			}
			return _personalityInstance;
		}
	}

	public static IAPI aptitudeInstance
	{
		get
		{
			if (_aptitudeInstance == null)
			{
				_aptitudeInstance = new API(GlobalConsts.GAME_ID_APTITUDE, GlobalConsts.VERSION_NUMBER, GlobalConsts.DEBUG_API_URL, GlobalConsts.HTTP_PROXY);
			}
			return _aptitudeInstance;
		}
	}

	/// <summary>
	/// For events that belong to no level, such as the title screen's: both sessions get them.
	/// </summary>
	public static void LogBoth(string eventName, params object[] args)
	{
		personalityInstance.Log(eventName, args);
		aptitudeInstance.Log(eventName, args);
	}

	/// <summary>
	/// The logger of the active scene's level type; a scene that is no level logs to both.
	/// </summary>
	public static MetricsLogger GetLoggerForScene()
	{
		switch (LevelUtils.GetCurrentLevelType())
		{
			case LevelType.PERSONALITY:
				return personalityInstance.Log;
			case LevelType.APTITUDE:
				return aptitudeInstance.Log;
			default:
				return LogBoth;
		}
	}
}
