/*
 * Drives a login box with username and password fields. Awake wires up the field events and the
 * three buttons, and Update handles Enter and Tab navigation. The coroutines AwaitInput,
 * DisplaySuccess and DisplayFailure each poll the shared okPressed flag that OkPressed sets, then
 * clear it through Reset or directly, so each wait needs a new press. Typed username characters
 * are limited to letters, digits and colons until the text contains a colon, and after that
 * anything is accepted. Both field highlights change together to show focus, success or failure.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using GameCommon;
using System.Collections;
using UnityEngine.EventSystems;

public class TitleScreenLoginBox : MonoBehaviour 
{
	public TMP_InputField usernameInputField;
	public TMP_InputField passwordInputField;

	public TextMeshProUGUI validationOverlay;
	public Graphic usernameHighlight;
	public Graphic passwordHighlight;
	public TextWrapper waitText;
	public TextMeshProUGUI errorMessageHolder;

	public GameObject inputGraphicsHolder;

	public Button okButton;
	public Button desktopOkButton;
	public Button returnToTileButton;

	public TitleScreenController controller;

	/// <summary>
	/// Reset applies this limit only when hasCharacterLimit is true; otherwise it sets 0, which
	/// TMP_InputField treats as no limit.
	/// </summary>
	public int characterLimit = 16;

	/// <summary>
	/// Set by either OK button, by Enter or by OkPressed, and cleared by Reset or at the end of
	/// DisplayFailure.
	/// </summary>
	private bool okPressed = false;

	/// <summary>
	/// Fully transparent, so an inactive highlight is invisible.
	/// </summary>
	private readonly Color32 inactiveColour = new Color32(0,   0,   0, 0);
	private readonly Color32 activeColour   = new Color32(255, 255, 255, 255);
	private readonly Color32 failureColour  = new Color32(255, 141, 141, 154);
	private readonly Color32 successColour  = new Color32(199, 199, 251, 154);

	/// <summary>
	/// Matches a whole string made only of colons, ASCII letters and digits; it is applied one
	/// character at a time.
	/// </summary>
	private string charsToValidateAgainst = "^[:a-zA-Z0-9]*$";

	private enum inputHighlightState { InActive, Active, Success, Failure }

	private void Awake()
	{
		// TMP rejects a typed character when this returns '\0'.
		usernameInputField.onValidateInput += delegate (string input, int charIndex, char addedChar)
		{
			return OnCharValidate(input, addedChar);
		};

		// When editing ends, the whole username is filtered again through OnEditValidate.
		usernameInputField.onEndEdit.AddListener(delegate(string a)
		{
			OnEditValidate();
		});

		usernameInputField.onSelect.AddListener(delegate(string a)
		{
			OnInputFocus(usernameInputField, usernameHighlight);
		});

		passwordInputField.onSelect.AddListener(delegate(string a)
		{
			OnInputFocus(passwordInputField, passwordHighlight);
		});

		usernameInputField.onDeselect.AddListener(delegate(string a)
		{
			OnInputUnfocus(usernameInputField, usernameHighlight);
		});

		passwordInputField.onDeselect.AddListener(delegate(string a)
		{
			OnInputUnfocus(passwordInputField, passwordHighlight);
		});

		okButton.onClick.AddListener(OkPressed);
		desktopOkButton.onClick.AddListener(OkPressed);
		returnToTileButton.onClick.AddListener(controller.ReturnToTitleScreenPressed);
	}

	public void Update()
	{
		if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter))
		{
			// Enter with an empty username flashes the failure highlight instead of confirming;
			// otherwise it confirms and clears the UI selection.
			if (usernameInputField.text == string.Empty)
			{
				StartCoroutine(ShowUsernameValidation());
			}
			else
			{
				OkPressed();
				EventSystem.current.SetSelectedGameObject(null);
			}
		}

		// Tab from the username field without Shift moves to the password field, and Shift+Tab
		// from the password field moves back.
		if (usernameInputField.isFocused &&
			 Input.GetKeyUp(KeyCode.Tab) &&
			!Input.GetKey(KeyCode.LeftShift) &&
			!Input.GetKey(KeyCode.RightShift))
		{
			EventSystem.current.SetSelectedGameObject(passwordInputField.gameObject, null);
		}

		if (passwordInputField.isFocused && Input.GetKeyUp(KeyCode.Tab))
		{
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
			{
				EventSystem.current.SetSelectedGameObject(usernameInputField.gameObject, null);
			}
		}
	}

	public void ToggleOkButtons(bool enable)
	{
		okButton.interactable = enable;
		desktopOkButton.interactable = enable;
	}

	private void OnEditValidate()
	{
		string fullText = usernameInputField.text;
		if (fullText.Length == 0)
		{
			return;
		}

		// Index of the first ':'; only the text before it is filtered.
		int semicolonIndex = fullText.IndexOf(':');

		// only validate the input before the colon indicating a users id ...
		string usernamePart = semicolonIndex == -1 ? fullText : fullText.Substring(0, semicolonIndex);
		string newText = string.Empty;

		foreach(char c in usernamePart)
		{
			if (ValidateCharacterString(c.ToString()) != '\0')
				newText += c;
		}

		// add the id part of string;
		if (semicolonIndex != -1)
		{
			// usernamePart is exactly semicolonIndex characters long, so this takes everything
			// from the colon to the end. For example, "bob!:42" keeps "bob" and appends ":42",
			// giving "bob:42".
			newText += fullText.Substring(semicolonIndex, fullText.Length - usernamePart.Length);
		}

		// set new valid string ...
		usernameInputField.text = newText;
	}

	private char OnCharValidate(string input, char inputChar)
	{
		// input is the text before the new character, so once a colon is present every further
		// character is accepted.
		if (input.Contains(":"))
		{
			return inputChar;
		}

		// check if the new character fufils requirements ...
		return ValidateCharacterString(inputChar.ToString());
	}

	private char ValidateCharacterString(string inputChar)
	{
		var match = System.Text.RegularExpressions.Regex.Match(inputChar, charsToValidateAgainst);
		// '\0' signals rejection to both callers.
		return match.Success ? inputChar[0] : '\0';
	}

	/// <summary>
	/// Shows the prompt as the placeholder and polls each frame until OK. It passes the username to
	/// the callback, then Reset keeps the text but clears okPressed and the highlights and restores
	/// the character limit.
	/// </summary>
	public IEnumerator AwaitInput(string message, System.Action<string> onAnswered)
	{
		usernameInputField.placeholder.GetComponent<TextWrapper>().text = message;

		while (!okPressed)
		{
			yield return new WaitForEndOfFrame();
		}

		onAnswered(usernameInputField.text);

		Reset(usernameInputField.text);
	}

	public IEnumerator DisplaySuccess(string msg, float timeout)
	{
		// No character limit is set, and isValidation puts msg in the overlay without changing the
		// field text.
		Reset(msg, false, true);
		passwordInputField.placeholder.gameObject.SetActive(false);
		SetInputHighlight(inputHighlightState.Success);

		var startTime = Time.time;

		// Ends on an OK press or after timeout seconds; HideFields then calls Reset, which clears
		// okPressed.
		while (!okPressed && (Time.time - startTime) < timeout)
		{
			yield return new WaitForEndOfFrame();
		}

		HideFields();
	}

	public IEnumerator DisplayFailure(string errorMessage)
	{
		// HideFields resets the box, which also clears okPressed, so a press from earlier cannot
		// end this wait.
		HideFields();
		errorMessageHolder.text = errorMessage;

		while (!okPressed)
		{
			yield return new WaitForEndOfFrame();
		}

		ShowFields();
		errorMessageHolder.text = string.Empty;
		okPressed = false;
	}

	public void OkPressed() 
	{
		okPressed = true;
	}

	private void Reset(string text = "", bool hasCharacterLimit = true, bool isValidation = false)
	{
		// characterLimit 0 removes the limit.
		usernameInputField.characterLimit = hasCharacterLimit ? characterLimit : 0;
		waitText.enabled = false;
		SetInputHighlight(inputHighlightState.InActive);
		okPressed = false;

		if (isValidation)
		{
			validationOverlay.text = text;
		}
		else
		{
			usernameInputField.text = text;
			validationOverlay.text = string.Empty;
		}
	}

	private void OnInputFocus(TMP_InputField input, Graphic inputGraphic)
	{
		input.textComponent.color = Color.black;
		HighlightInput(inputGraphic, activeColour);
	}

	private void OnInputUnfocus(TMP_InputField input, Graphic inputGraphic)
	{
		input.textComponent.color = Color.white;
		HighlightInput(inputGraphic, inactiveColour);
	}

	private IEnumerator ShowUsernameValidation()
	{
		SetInputHighlight(inputHighlightState.Failure);
		yield return new WaitForSeconds(0.5f);
		SetInputHighlight(inputHighlightState.Active);
	}

	private void SetInputHighlight(inputHighlightState inputState)
	{
		switch (inputState)
		{
			// Default covers InActive and turns both highlights transparent.
			default:
				HighlightInput(usernameHighlight, inactiveColour);
				HighlightInput(passwordHighlight, inactiveColour);
				break;

			case inputHighlightState.Active:
				HighlightInput(usernameHighlight, activeColour);
				HighlightInput(passwordHighlight, activeColour);
				break;
		
			case inputHighlightState.Success:
				HighlightInput(usernameHighlight, successColour);
				HighlightInput(passwordHighlight, successColour);
				break;

			case inputHighlightState.Failure:
				HighlightInput(usernameHighlight, failureColour);
				HighlightInput(passwordHighlight, failureColour);
				break;
		}
	}

	private void HighlightInput(Graphic inputHighlight, Color32 colour)
	{
		inputHighlight.color = colour;
	}

	public void HideUI()
	{
		okButton.gameObject.SetActive(false);
		desktopOkButton.gameObject.SetActive(false);
		returnToTileButton.gameObject.SetActive(false);
	}

	private void HideFields()
	{
		passwordInputField.gameObject.SetActive(false);
		usernameInputField.gameObject.SetActive(false);
		inputGraphicsHolder.gameObject.SetActive(false);
		Reset();
	}

	private void ShowFields()
	{
		passwordInputField.gameObject.SetActive(true);
		usernameInputField.gameObject.SetActive(true);
		inputGraphicsHolder.gameObject.SetActive(true);

		// Off desktop, the selection is cleared after the fields reappear.
		if (!DeviceUtils.IsDesktopOS())
		{
			EventSystem.current.SetSelectedGameObject(null);
		}
	}
}
