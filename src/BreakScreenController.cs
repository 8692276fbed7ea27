/*
 * Runs a break screen once, started from Awake: music and screen fade in, a dialog offers to
 * continue or return to the title screen, then all fades out and the next scene loads. The
 * title-screen button sets quitGame and closes the dialog. GetNextScene reads that flag only after
 * the dialog ends, so it picks the title screen, the game summary when all levels are complete, or
 * the next level's scene.
 */
using System.Collections;
using System.Collections.Generic;
using GameCommon;
using GameMetricsApi;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class BreakScreenController : MonoBehaviour
{
	[Header("Object References")]
	public ScreenFade screenFade;

	public GameCommon.Dialogs.MessageDialog messageDialog;
	public GameObject titleScreenButton;
	public GameObject loadingIndicator;
	[Header("Audio")]
	public SimpleAudioManager audioManager;
	public AudioClip backgroundLoop;
	[Range(0, 1)]
	public float backgroundVolume = 0.1f;

	private bool quitGame = false;

	// Use this for initialization
	public void Awake()
	{
		StartCoroutine(DoScreen());
	}

	public IEnumerator DoScreen()
	{
		if (backgroundLoop)
		{
			audioManager.PlayFancy(backgroundLoop, targetVolume: backgroundVolume, loopSound: true, crossFadeTime: 1);
		}
		StartCoroutine(AudioUtils.FadeAudioIn(1f));
		yield return StartCoroutine(screenFade.FadeIn());

		yield return new WaitForSeconds(1);

		// Hooking the first Button under the dialog means pressing Continue also fades the
		// title-screen button out.
		messageDialog.gameObject.GetComponentInChildren<Button>().onClick.AddListener(okButtonPressed);
		StartCoroutine(FadeButton(0.0f, 1.0f));
		string message = I18n._("msg", "We recommend that you now take a short break. Your progress has been saved so you may leave the assessment and resume again later. Otherwise, press continue.");
		// Waits until the dialog closes, whether by Continue or by TitleScreenButtonPressed
		// calling OkPressed.
		yield return messageDialog.DisplayMessage(message, I18n._("btn", "Continue"));

		yield return new WaitForSeconds(1);

		StartCoroutine(AudioUtils.FadeAudioOut(1f));
		yield return StartCoroutine(screenFade.FadeOut());

		loadingIndicator.SetActive(true);
		yield return SceneManager.LoadSceneAsync(GetNextScene());
	}


	/// <summary>
	/// Shows the button, then steps its CanvasGroup alpha from 'from' to 'to' once per fixed
	/// update; (0, 1) fades it in and (1, 0) fades it out, leaving it active but transparent.
	/// </summary>
	public IEnumerator FadeButton(float from, float to)
	{
		titleScreenButton.SetActive(true);

		foreach (var v in LerpUtils.LerpOverTime(1))
		{
			var s = Mathf.Lerp(from, to, v);
			titleScreenButton.GetComponent<CanvasGroup>().alpha = s;
			yield return new WaitForFixedUpdate();
		}
	}

	public void TitleScreenButtonPressed()
	{
		// Set before OkPressed so the flag is already true when the sequence goes on to
		// GetNextScene.
		quitGame = true;
		StartCoroutine(FadeButton(1.0f, 0.0f));
		messageDialog.OkPressed();
	}

	public void okButtonPressed()
	{
		StartCoroutine(FadeButton(1.0f, 0.0f));
	}

	public string GetNextScene()
	{
		if (quitGame == true)
			return GlobalConsts.SCENE_TITLE_SCREEN;
		if (SessionInfo.instance.allLevelsCompleted)
		{
			return GlobalConsts.SCENE_GAME_SUMMARY;
		}
		else
		{
			var nextLevelId = SessionInfo.instance.GetNextLevelId();
			return GlobalConsts.PERSONALITY_LEVEL_ID_TO_SCENE[nextLevelId];
		}
	}
}
