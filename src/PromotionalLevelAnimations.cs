using System.Collections;
using UnityEngine;

/// <summary>
/// Drives one BrochureIndicator for the brochure level: each call places, shows, fades or hides
/// it and waits for the animation to be seen.
/// </summary>
public class PromotionalLevelAnimations : MonoBehaviour, IPromotionalLevelAnimations
{
	public BrochureIndicator indicator;
	[Tooltip("Time the include marker's entrance takes before the sequence goes on")]
	public float includeShowSeconds = 0.25f;
	[Tooltip("Time the right or wrong marker is shown before the level goes on")]
	public float resultShowSeconds = 0.75f;
	[Tooltip("Pause after the active marker is hidden")]
	public float hideSeconds = 0.1f;

	public void SetupIntro()
	{
		indicator.Hide();
	}

	/// <summary>
	/// Fades out a marker still on screen over the indicator's fade time, then hides it.
	/// </summary>
	public IEnumerator FadeActiveIndicator()
	{
		if (indicator.gameObject.activeSelf)
		{
			indicator.FadeOut();
			yield return new WaitForSeconds(indicator.fadeTime);
			indicator.Hide();
		}
	}

	public IEnumerator ShowIncludeIndicator(int brochureNum, Transform pos)
	{
		indicator.ShowInclude(pos);
		yield return new WaitForSeconds(includeShowSeconds);
	}

	public IEnumerator HideActiveIndicator()
	{
		if (indicator.gameObject.activeSelf)
		{
			indicator.Hide();
			yield return new WaitForSeconds(hideSeconds);
		}
	}

	public IEnumerator ShowSequenceCorrect(int brochureNum, Transform pos)
	{
		indicator.ShowCorrect(pos);
		yield return new WaitForSeconds(resultShowSeconds);
	}

	public IEnumerator ShowSequenceIncorrect(int brochureNum, Transform pos)
	{
		indicator.ShowWrong(pos);
		yield return new WaitForSeconds(resultShowSeconds);
	}

	/// <summary>
	/// Hides the marker at once.
	/// </summary>
	public IEnumerator HideIndicator()
	{
		indicator.Hide();
		yield break;
	}
}
