using System.Collections.Generic;
using ErrorReports;
using GameCommon;
using UnityEngine;

/// <summary>
/// Sends every error, exception and failed assertion logged by the game to the error-report
/// service, tagged with the game's version and environment and, once the player has logged in,
/// with the player and session keys.
/// </summary>
public class SCErrorReporter : PersistentSingleton<SCErrorReporter>
{
	private string playerKey;
	private string sessionKeys;
	private bool sending = false;

	public void Awake()
	{
		Application.logMessageReceived += OnLogMessageReceived;
	}

	public void OnDestroy()
	{
		Application.logMessageReceived -= OnLogMessageReceived;
	}

	/// <summary>
	/// sessionKeys holds the personality and aptitude keys joined by "|".
	/// </summary>
	public void SetSessionInfo(string playerKey, string sessionKeys)
	{
		this.playerKey = playerKey;
		this.sessionKeys = sessionKeys;
	}

	private void OnLogMessageReceived(string condition, string stackTrace, LogType type)
	{
		// The guard keeps an error logged while sending from being reported in turn.
		if (sending || (type != LogType.Error && type != LogType.Exception && type != LogType.Assert))
		{
			return;
		}

		var tags = new Dictionary<string, string>
		{
			{ "version", GlobalConsts.VERSION_NUMBER },
			{ "environment", GlobalConsts.ENVIRONMENT }
		};
		if (playerKey != null)
		{
			tags["player_key"] = playerKey;
			tags["session_keys"] = sessionKeys;
		}

		sending = true;
		try
		{
			ErrorReportService.Send(condition, stackTrace, type.ToString(), tags);
		}
		finally
		{
			sending = false;
		}
	}
}
