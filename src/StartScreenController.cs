using System;
using System.Collections;
using GameCommon;
using GameCommon.Dialogs;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The first scene: starts error reporting and translation, lets the player pick a language,
/// warns when the device is below this platform's minimum specification, then opens the title
/// screen.
/// </summary>
public class StartScreenController : MonoBehaviour
{
	[Serializable]
	public class PlatformRequirements
	{
		public DeviceUtils.Platform platform;
		public DeviceRequirements requirements;
	}

	private const string I18N_DOMAIN = "skyrisecity";
	// The object that I18n.Initialise keeps across scenes; it exists once I18n is initialised.
	private const string I18N_HOLDER_NAME = "I18nCoroutineHolder";

	public OptionSpinner languageSpinner;
	public MessageDialog messageDialog;

	private bool continuePressed = false;

	public void Start()
	{
		// Made first, so that errors from here on are reported.
		SCErrorReporter errorReporter = SCErrorReporter.instance;

		// The start screen opens again after a deep link for another player; I18n must be
		// initialised only once.
		if (GameObject.Find(I18N_HOLDER_NAME) == null)
		{
			I18n.Initialise(I18N_DOMAIN);
		}

		languageSpinner.optionDefs.Clear();
		foreach (StringStringInspectorPair language in GlobalConsts.LANGUAGES)
		{
			languageSpinner.optionDefs.Add(new OptionSpinner.OptionDef { label = language.value, value = language.key });
		}
		languageSpinner.RefreshOptions();
		languageSpinner.selectedValue = I18n.currentLocale;
	}

	public void ContinuePressed()
	{
		if (continuePressed)
		{
			return;
		}
		continuePressed = true;
		StartCoroutine(ContinueSequence());
	}

	private IEnumerator ContinueSequence()
	{
		try
		{
			I18n.ChangeLocale(languageSpinner.selectedValue);
		}
		catch (Exception e)
		{
			// A missing catalog leaves the previous language in effect.
			Debug.LogException(e);
		}

		PlatformRequirements minSpec = GlobalConsts.MIN_SPECS.Find(spec => spec.platform == DeviceUtils.GetPlatform());
		if (minSpec != null && !minSpec.requirements.IsMet())
		{
			yield return StartCoroutine(messageDialog.DisplayMessage(I18n._("msg", "This device is below the minimum specification for this assessment, so the assessment may not run well.")));
		}

		yield return SceneManager.LoadSceneAsync(GlobalConsts.SCENE_TITLE_SCREEN);
	}
}
