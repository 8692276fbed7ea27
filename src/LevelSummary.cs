/*
 * Fades a summary panel in through its CanvasGroup when it starts. Once the finish button is
 * pressed, it fades the panel back out and then disables this component.
 */
using System.Collections;
using GameCommon;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

[RequireComponent(typeof(CanvasGroup))]
public class LevelSummary : MonoBehaviour
{
	private const float PUNCH_WOBBLE_DAMPENING = 1.25f;
	private const float PUNCH_FADE_TIME = 0.4f;
	private const float PUNCH_SCALE_DOWN_TIME = 0.1f;
	private const float SUMMARY_FADE_TIME = 0.65f;
	private const float CIRCLE_WIPE_TIME = 0.5f;
	private const float ALPHA_ONE = 1f;
	public Button finishButton;
	private CanvasGroup canvasGroup;

	[Range(0, 1), Tooltip("The speed at which the whole summary screen initially scales in")]
	public float summaryScaleSpeed = 0.15f;
	[Range(0, 1), Tooltip("How fast the circle behind the level icon wipes in (like a clock hand)")]
	public float radialWipeSpeed = 0.05f;

	/// <summary>
	/// Field initializers run when the component is constructed, so both counts are read from
	/// SessionInfo at that moment, before Start.
	/// </summary>
	private readonly int totalLevelsComplete = SessionInfo.instance.numCompletedLevels + 1; // offset by 1 because levelsCompleted doesn't get updated until after the GameMechanics completes
	private readonly int totalLevels = SessionInfo.instance.numLevels;

	void Start()
	{
		canvasGroup = GetComponent<CanvasGroup>();
		AnimateIn();
	}

	public void OnButtonPress()
	{
		// Disabling the button first stops repeated presses from starting overlapping fade-out
		// coroutines.
		finishButton.enabled = false;
		StartCoroutine(AnimateOut());
	}

	private void AnimateIn()
	{
		StartCoroutine(FadeUtils.FadeOverTime(ALPHA_ONE, SUMMARY_FADE_TIME, canvasGroup));
		finishButton.enabled = true;
	}

	private IEnumerator AnimateOut()
	{
		// Yielding on the fade coroutine means the component is disabled only after that coroutine
		// ends.
		yield return StartCoroutine(FadeUtils.FadeOverTime(0, SUMMARY_FADE_TIME, canvasGroup));
		enabled = false;
	}
}
