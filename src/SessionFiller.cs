using System;
using GameCommon;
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
		info.supportEmail = JsonUtils.GetStringProperty(reply, "support_email");
		info.surveyUrl = JsonUtils.GetStringProperty(reply, "survey_url");

		JsonData levels = JsonUtils.GetProperty(reply, "levels");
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
			string id = JsonUtils.GetStringProperty(levels[i], "id");
			if (id == null || !GlobalConsts.PERSONALITY_LEVEL_ID_TO_SCENE.ContainsKey(id))
			{
				Debug.Log("Dropping unknown level: " + id);
				continue;
			}

			LevelType type;
			if (!Enum.TryParse(JsonUtils.GetStringProperty(levels[i], "type"), true, out type))
			{
				type = LevelType.PERSONALITY;
			}
			info.levels.Add(new LevelInfo
			{
				id = id,
				type = type,
				completed = JsonUtils.GetBoolProperty(levels[i], "completed"),
				inProgress = JsonUtils.GetBoolProperty(levels[i], "in_progress")
			});
		}
	}

}
