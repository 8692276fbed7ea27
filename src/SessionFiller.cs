using System;
using GameMetricsApi;
using LitJson;
using UnityEngine;

/// <summary>
/// Fills SessionInfo from the server's reply to a session validation.
/// </summary>
public static class SessionFiller
{
	/// <summary>
	/// Levels keep the server's order; a level this game has no scene for is dropped. A reply
	/// without a "levels" array gets the default level order, with nothing started. The api code
	/// adds nothing: the reply's own progress flags already tell a resumed session from a new one.
	/// </summary>
	public static void FillSessionInfo(INetworkResponse response, int apiCode, string playerKey, string sessionKey)
	{
		SessionInfo info = SessionInfo.instance;
		info.Clear();
		info.playerKey = playerKey;
		info.sessionKey = sessionKey;

		JsonData reply = response.serverResponse;
		info.supportEmail = GetString(reply, "support_email");
		info.surveyUrl = GetString(reply, "survey_url");

		JsonData levels = Get(reply, "levels");
		if (levels == null || !levels.IsArray)
		{
			foreach (string id in GlobalConsts.DEFAULT_PERSONALITY_LEVEL_ORDER)
			{
				info.levels.Add(new LevelInfo { id = id, type = LevelType.PERSONALITY });
			}
			return;
		}

		for (int i = 0; i < levels.Count; i++)
		{
			string id = GetString(levels[i], "id");
			if (id == null || !GlobalConsts.PERSONALITY_LEVEL_ID_TO_SCENE.ContainsKey(id))
			{
				Debug.Log("Dropping unknown level: " + id);
				continue;
			}

			LevelType type;
			if (!Enum.TryParse(GetString(levels[i], "type"), true, out type))
			{
				type = LevelType.PERSONALITY;
			}
			info.levels.Add(new LevelInfo
			{
				id = id,
				type = type,
				completed = GetBool(levels[i], "completed"),
				inProgress = GetBool(levels[i], "in_progress")
			});
		}
	}

	private static JsonData Get(JsonData data, string key)
	{
		return data != null && data.IsObject && data.Keys.Contains(key) ? data[key] : null;
	}

	private static string GetString(JsonData data, string key)
	{
		JsonData value = Get(data, key);
		return value != null && value.IsString ? (string)value : null;
	}

	private static bool GetBool(JsonData data, string key)
	{
		JsonData value = Get(data, key);
		return value != null && value.IsBoolean && (bool)value;
	}
}
