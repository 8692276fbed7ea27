using TMPro;
using UnityEngine;

namespace GameCommon {
/// <summary>
/// Forwards text and colour to the TextMeshProUGUI on this object (looked up each time, so copies
/// made by Instantiate find their own). Disabling the wrapper hides the text.
/// </summary>
public class TextWrapper : MonoBehaviour {

    TextMeshProUGUI tmp { get { return GetComponent<TextMeshProUGUI>(); } }

    public string text {
        get { var t = tmp; return t != null ? t.text : null; }
        set { var t = tmp; if (t != null) t.text = value; }
    }

    public Color color {
        get { var t = tmp; return t != null ? t.color : Color.clear; }
        set { var t = tmp; if (t != null) t.color = value; }
    }

    void OnEnable() {
        var t = tmp;
        if (t != null) t.enabled = true;
    }

    void OnDisable() {
        var t = tmp;
        if (t != null) t.enabled = false;
    }
}
}
