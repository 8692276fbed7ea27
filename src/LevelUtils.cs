/*
 * Builds session uploaders for the personality and aptitude APIs, each with its own data
 * subdirectory and the shared connectivity checker's StartChecks. It also maps the active scene
 * name back to a personality level.
 */
using System.Collections;
using GameCommon;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class LevelUtils
{
	const string SESSION_SUBDIR_PERSONALITY = null; // root app directory
	const string SESSION_SUBDIR_APTITUDE = "aptitude";

	public static SessionUploader PersonalitySessionUploader()
	{
		var api = SCAPI.personalityInstance;
		var dataDirectory = DeviceUtils.GetDataDirectory(SESSION_SUBDIR_PERSONALITY);
		var checker = SCConnectivityChecker.instance;
		return new SessionUploader(api, dataDirectory, null, checker.StartChecks);
	}

	public static SessionUploader AptitudeSessionUploader()
	{
		var api = SCAPI.aptitudeInstance;
		var dataDirectory = DeviceUtils.GetDataDirectory(SESSION_SUBDIR_APTITUDE);
		var checker = SCConnectivityChecker.instance;
		return new SessionUploader(api, dataDirectory, null, checker.StartChecks);
	}

	public static IEnumerator ReturnToTitleScreen()
	{
		yield return SceneManager.LoadSceneAsync("TitleScreen");
	}

	public static LevelType? GetCurrentLevelType()
	{
		var sceneName = SceneManager.GetActiveScene().name;
		// The map goes from level id to scene, so it is inverted to search by scene name, and it
		// is rebuilt on every call.
		var sceneToLevelId = GlobalConsts.PERSONALITY_LEVEL_ID_TO_SCENE.Inverse();
		if (sceneToLevelId.ContainsKey(sceneName))
		{
			// Only scenes in the personality map are recognised; any other scene yields null.
			return LevelType.PERSONALITY;
		}
		else
		{
			return null;
		}
	}

	public static string GetCurrentLevelId()
	{
		var sceneName = SceneManager.GetActiveScene().name;
		var sceneToLevelId = GlobalConsts.PERSONALITY_LEVEL_ID_TO_SCENE.Inverse();
		if (sceneToLevelId.ContainsKey(sceneName))
		{
			return sceneToLevelId[sceneName];
		}
		else
		{
			return null;
		}
	}
}
