using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace GameCommon.Dialogs {
/// <summary>
/// A message with an OK button (the first Button among its children, wired to OkPressed).
/// DisplayMessage shows the dialog, waits for OK and hides it again.
/// </summary>
public class MessageDialog : MonoBehaviour {
    public TextWrapper messageText;

    Button okButton;
    TextWrapper buttonLabel;
    string defaultButtonText;
    bool okPressed;

    void Awake() {
        Init();
    }

    void Init() {
        if (okButton != null) return;
        okButton = GetComponentInChildren<Button>(true);
        if (okButton == null) return;
        okButton.onClick.AddListener(OkPressed);
        buttonLabel = okButton.GetComponentInChildren<TextWrapper>(true);
        if (buttonLabel != null) defaultButtonText = buttonLabel.text;
    }

    /// <summary>buttonText replaces the OK label for this showing; null keeps the usual one.</summary>
    public IEnumerator DisplayMessage(string message, string buttonText = null) {
        okPressed = false;
        gameObject.SetActive(true);
        Init();
        if (messageText != null) messageText.text = message;
        if (buttonLabel != null) buttonLabel.text = buttonText ?? defaultButtonText;
        while (!okPressed) {
            yield return null;
        }
        gameObject.SetActive(false);
    }

    public void OkPressed() {
        okPressed = true;
    }
}
}
