/*
 * Replaces the wrapped text with itself, formatted with the given arguments. A FormatException
 * leaves the text unchanged. The first overload always passes false for ignoreRTL.
 */
using UnityEngine;
using System;
using GameCommon;
using UnityEngine.UI;

public class InstructionBox : MonoBehaviour {
    private const string WARNING_FORMAT = "{0} formatting instruction \"{0}\" with {0}";

    public TextWrapper text;

    public void FormatText(params string[] arguments) {
        try {
            // This formats the current text, so a second call formats the result of the first.
            text.text = I18n.FormatString(text.text, false, arguments);
        } catch (FormatException) {
        }
    }

    public void FormatText(bool ignoreRTL = false, params string[] arguments) {
        try {
            text.text = I18n.FormatString(text.text, ignoreRTL, arguments);
        } catch (FormatException) {
        }
    }
}
