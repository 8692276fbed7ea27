/*
 * Ends the game: Start creates personality and aptitude sessions only when neither has started,
 * then Sequence logs the game end and uploads each assessment type the session includes. Uploads
 * are retried behind an error dialog until they succeed, after which the saved login and the
 * aptitude image folder are deleted. Office sound and optional music then play with a fade in, a
 * thank-you dialog waits to be dismissed, and the scene fades out to the title screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using GameCommon;
using GameCommon.Dialogs;
using GameMetricsApi;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// This is a template scene controller for the end of game scene. It makes sure that sessions get uploaded and provides basic nice to haves.
/// </summary>
/// <seealso cref="MonoBehaviour" />
public class GameSummaryController : MonoBehaviour
{
	[Header("Object References")]
	public ScreenFade screenFade;

	public MessageDialog messageDialog;
	public GameObject savingIndicator;
	public GameObject continueButton;
	public GameObject SurveyDialog;
	public MessageDialog thankYouDialog;


	[Header("Sounds")]
	[Range(0, 1)]
	public float backgroundVolume;

	public AudioClip officeSound;
	public SimpleAudioManager audioManager;
	public AudioClip bgmSound;
	[Header("Settings")]
	public float surveyDialogFadeTime = 1f;

	private IAPI apiPrs;
	private IAPI apiApt;

	private bool doSurvey = false;
	private bool continueButtonPressed;
	private bool surveyContinueButtonPressed;
	private SimpleAudioManager.Handle bgSoundHandle;

	public void Start()
	{
		apiPrs = SCAPI.personalityInstance;
		apiApt = SCAPI.aptitudeInstance;

		if (apiPrs.gameStarted == false && apiApt.gameStarted == false) // Both are same app exec, don't have more than two sessions.
		{
			apiPrs.CreateSession();
			apiApt.CreateSession();
		}

		StartCoroutine(Sequence());
	}

	public void ContinueButton()
	{
		SCAPI.LogBoth("continue_pressed");
		continueButtonPressed = true;
	}

	public void SurveyContinueButton()
	{
		if (doSurvey == true)
		{
			Application.OpenURL(SessionInfo.instance.surveyUrl);
		}
		surveyContinueButtonPressed = true;
	}

	private IEnumerator Sequence()
	{
		// uploadSuccessful is compared against this constant, so the retry loop below keeps going
		// while it is false.
		const bool success = true;

		yield return new WaitForSeconds(0.2f);

		savingIndicator.SetActive(true);
		apiPrs.Log("gameend");

		// One uploader per assessment type in the session; with neither type the list is empty and
		// no upload runs.
		var sessionUploaders = new List<SessionUploader>();
		if (SessionInfo.instance.hasPersonalityLevels)
		{
			sessionUploaders.Add(LevelUtils.PersonalitySessionUploader());
		}
		if (SessionInfo.instance.hasAptitudeLevels)
		{
			sessionUploaders.Add(LevelUtils.AptitudeSessionUploader());
		}

		foreach (var sessionUploader in sessionUploaders)
		{
			yield return StartCoroutine(sessionUploader.UploadSession());

			// The only way out of this loop is a successful upload: each failure shows a message,
			// waits for it to be dismissed and retries with UploadSavedSessions.
			while (sessionUploader.uploadSuccessful != success)
			{
				string message = null;
				// Connectivity errors ask the player to check their connection; other failures
				// show the error code from the last failure response, plus the support email when
				// one is set.
				if (sessionUploader.uploadResult == SessionUploader.Result.ConnectivityError)
				{
					message = I18n._("msg", "There was a problem sending your results. Please check your internet connection.");
				}
				else if (!string.IsNullOrEmpty(SessionInfo.instance.supportEmail))
				{
					message = I18n.FormatString(
						format: I18n._("msg", "There was a problem sending your results (code {0}). Please contact support on {1}."),
						args: new[]
						{
							MetricsApiUtils.FormatErrorCode(sessionUploader.lastFailureResponse),
							SessionInfo.instance.supportEmail
						});
				}
				else
				{
					message = I18n.FormatString(
						format: I18n._("msg", "There was a problem sending your results (code {0}). Please contact the support email address provided in your invitation."),
						args: MetricsApiUtils.FormatErrorCode(sessionUploader.lastFailureResponse)
					);
				}
				yield return StartCoroutine(messageDialog.DisplayMessage(message));
				yield return StartCoroutine(sessionUploader.UploadSavedSessions());
			}
			// Reached only after this uploader has succeeded.
			SessionInfo.instance.lastSessionUploadSuccessful = true;
		}

		// Local saved data is cleared only once every upload in the list has succeeded.
		SCSavedLogin.Delete(DeviceUtils.GetDataDirectory());
		Directory.Delete(DeviceUtils.GetDataDirectory("aptitude_images"), true);

		savingIndicator.SetActive(false);

		bgSoundHandle = audioManager.PlayFancy(officeSound, backgroundVolume, loopSound: true, crossFadeTime: 1);
		if (bgmSound != null)
		{
			audioManager.Play(bgmSound);
		}

		StartCoroutine(AudioUtils.FadeAudioIn(1f));
		yield return StartCoroutine(screenFade.FadeIn());
		// The thank-you dialog blocks until dismissed; the scene then fades out and the title
		// screen loads.
		yield return StartCoroutine(thankYouDialog.DisplayMessage(I18n._("msg", "You have completed the practice task. \nYou may retake this assessment by clicking below, otherwise please close the app now. ")));

		yield return new WaitForSeconds(0.75f);
		StartCoroutine(AudioUtils.FadeAudioOut(1f));
		yield return StartCoroutine(screenFade.FadeOut());

		yield return SceneManager.LoadSceneAsync("TitleScreen");
	}
}
