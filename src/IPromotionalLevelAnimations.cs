using System.Collections;
using UnityEngine;

/// <summary>
/// The brochure level's indicator animations: the marker on each brochure of a sequence being
/// shown, and the right or wrong marker after the player's answer.
/// </summary>
public interface IPromotionalLevelAnimations
{
	void SetupIntro();
	IEnumerator FadeActiveIndicator();
	IEnumerator ShowIncludeIndicator(int brochureNum, Transform pos);
	IEnumerator HideActiveIndicator();
	IEnumerator ShowSequenceCorrect(int brochureNum, Transform pos);
	IEnumerator ShowSequenceIncorrect(int brochureNum, Transform pos);
	IEnumerator HideIndicator();
}
