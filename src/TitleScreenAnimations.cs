using System.Collections;
using GameCommon;
using GameCommon.Dialogs;
using UnityEngine;

/// <summary>
/// Shows and hides the title screen's parts as the player goes from the title to the login box
/// and on to the terms. The plaque and terms buttons are the controller's own references.
/// </summary>
public class TitleScreenAnimations : MonoBehaviour
{
	[Tooltip("The logo with the Play, Credits and Quit buttons")]
	public GameObject titleGroup;
	[Tooltip("The login box")]
	public GameObject loginGroup;
	public MessageDialog creditsDialog;

	public void TitleIntroAnimation()
	{
		titleGroup.SetActive(true);
		loginGroup.SetActive(false);
		SetTermsVisible(false);
	}

	public IEnumerator ShowCredits()
	{
		string credits = I18n.FormatString(I18n._("msg", GlobalConsts.CREDITS_TEXT), GlobalConsts.GAME_NAME, GlobalConsts.VERSION_NUMBER);
		yield return StartCoroutine(creditsDialog.DisplayMessage(credits));
	}

	/// <summary>
	/// Stepped by hand: the first step hides the title, the second shows the login box.
	/// </summary>
	public IEnumerator TitleScreenTransitionToLoginAnimation()
	{
		titleGroup.SetActive(false);
		yield return null;
		loginGroup.SetActive(true);
	}

	public IEnumerator TermsAndConditionsIntroAnimation()
	{
		loginGroup.SetActive(false);
		SetTermsVisible(true);
		yield return null;
	}

	private void SetTermsVisible(bool visible)
	{
		TitleScreenController controller = GetComponent<TitleScreenController>();
		controller.plaque.SetActive(visible);
		foreach (GameObject termsButton in controller.termsButtons)
		{
			termsButton.SetActive(visible);
		}
	}
}
