using System;
using System.Collections;
using System.Collections.Generic;
using GameCommon;
using GameCommon.Dialogs;
using GameMetricsApi;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// This is a template game level class that handles the crossover between SessionInfo and the client api for personality games.
/// You may attach this to a scene controller to make use of the level start and end features.
/// </summary>
/// <seealso cref="MonoBehaviour" />
public abstract class GameLevel : MonoBehaviour
{
	public const float LOADING_WAIT_SECONDS = 2;

	public MessageDialog LevelErrorDialog;
	public LevelSummary levelSummary;

	/// <summary>
	/// The level identifier
	/// </summary>
	protected string levelId;

	protected abstract IAPI GetApi();
	protected abstract SessionUploader GetSessionUploader();

	public virtual void Start()
	{
		levelId = LevelUtils.GetCurrentLevelId();
	}

	protected IEnumerator DoLevelStart()
	{
		var api = GetApi();

		// A session is only validated and created when the API has no game started. A later level
		// reuses the existing session.
		if (!api.gameStarted)
		{
			var response = api.ValidateSession("hello", string.Empty, string.Empty);

			while (!response.isFinished)
				yield return new WaitForSeconds(0.1f);

			// If validation fails, no session is created, but level start is still logged below.
			if (response.ok)
			{
				api.CreateSession(
					playerId: "hello",
					completionCode: (string)response.serverResponse["session_key"]
				);
			}
		}

		LogLevelStart();

		yield return null;
	}

	protected abstract void LogLevelStart();

	/// <summary>
	/// Logs level finish, uploads the session, then fades out and loads the game summary scene.
	/// </summary>
	protected IEnumerator DoLevelEnd(GameObject loadingIndicator, ScreenFade screenFade)
	{
		StartCoroutine(AudioUtils.FadeAudioOut(1f));
		yield return StartCoroutine(FadeUtils.FadeOverTime(0.5f, 1f, screenFade));

		levelSummary.gameObject.SetActive(true);
		levelSummary.enabled = true;

		var api = GetApi();
		LogLevelEnd();
		// The level is recorded as completed before the upload, so it counts as completed even
		// when the upload throws.
		SessionInfo.instance.RecordLevelCompleted(levelId);

		var sessionUploader = GetSessionUploader();
		Exception exceptionThrown = null;
		// An exception from the upload is captured through the callback instead of being thrown,
		// so this coroutine goes on to show the error dialog.
		yield return CoroutineUtils.StartCoroutine(this, sessionUploader.UploadSession(), exception => exceptionThrown = exception);
		if (exceptionThrown != null)
		{
			Debug.LogException(exceptionThrown);
			var errorMessage = string.IsNullOrEmpty(SessionInfo.instance.supportEmail)
				? string.Format(I18n._("msg", "An error has occurred (code {0}). Please contact the support email address provided in your invitation."), "U001")
				: string.Format(I18n._("msg", "An error has occurred (code {0}). Please contact support on {1}."), "U001", SessionInfo.instance.supportEmail);
			// Execution continues below once the error and title-screen coroutine has finished.
			yield return StartCoroutine(DisplayErrorAndReturnToTitleScreen(errorMessage));
		}
		SessionInfo.instance.lastSessionUploadSuccessful = sessionUploader.uploadSuccessful;

		// Blocks until the level summary disables itself. If it never does, the summary scene is
		// never loaded.
		while (levelSummary.enabled)
		{
			yield return new WaitForEndOfFrame();
		}

		yield return StartCoroutine(FadeUtils.FadeOverTime(1f, 1f, screenFade));
		loadingIndicator.SetActive(true);
		// A fixed pause of LOADING_WAIT_SECONDS (2 s) while the loading indicator is visible.
		yield return new WaitForSeconds(LOADING_WAIT_SECONDS);
		yield return SceneManager.LoadSceneAsync(GlobalConsts.SCENE_GAME_SUMMARY);
	}

	protected abstract void LogLevelEnd();

	protected IEnumerator DisplayErrorAndReturnToTitleScreen(string errorMessage)
	{
		if (LevelErrorDialog != null)
		{
			yield return StartCoroutine(LevelErrorDialog.DisplayMessage(errorMessage));
		}

		yield return StartCoroutine(LevelUtils.ReturnToTitleScreen());
	}
}
