using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace GameCommon.Dialogs {
/// <summary>
/// A message with yes and no buttons. DisplayChoice shows the dialog, waits for a button, hides
/// the dialog and passes true (yes) or false (no) to the callback.
/// </summary>
public class YesNoDialog : MonoBehaviour {
    public TextWrapper messageText;
    public Button yesButton;
    public Button noButton;

    TextWrapper yesLabel, noLabel;
    string defaultYes, defaultNo;
    bool wired;
    bool? choice;

    void Awake() {
        Init();
    }

    void Init() {
        if (wired) return;
        wired = true;
        if (yesButton != null) {
            yesButton.onClick.AddListener(() => choice = true);
            yesLabel = yesButton.GetComponentInChildren<TextWrapper>(true);
            if (yesLabel != null) defaultYes = yesLabel.text;
        }
        if (noButton != null) {
            noButton.onClick.AddListener(() => choice = false);
            noLabel = noButton.GetComponentInChildren<TextWrapper>(true);
            if (noLabel != null) defaultNo = noLabel.text;
        }
    }

    /// <summary>yes and no replace the button labels for this showing; null keeps the usual ones.</summary>
    public IEnumerator DisplayChoice(Action<bool> result, string message, string yes = null, string no = null) {
        choice = null;
        gameObject.SetActive(true);
        Init();
        if (messageText != null) messageText.text = message;
        if (yesLabel != null) yesLabel.text = yes ?? defaultYes;
        if (noLabel != null) noLabel.text = no ?? defaultNo;
        while (!choice.HasValue) {
            yield return null;
        }
        gameObject.SetActive(false);
        if (result != null) result(choice.Value);
    }
}
}
