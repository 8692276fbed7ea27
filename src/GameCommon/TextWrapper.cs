using TMPro;
using UnityEngine;

namespace GameCommon {
/// <summary>
/// Forwards text and colour to the TextMeshProUGUI on this object (looked up on first use and
/// kept in a private field, which Instantiate does not copy, so copies find their own). Disabling
/// the wrapper hides the text.
/// </summary>
public class TextWrapper : MonoBehaviour {

    TextMeshProUGUI cachedTmp;

    // Looked up again while missing or destroyed (Unity null).
    TextMeshProUGUI tmp {
        get {
            if (cachedTmp == null) {
                cachedTmp = GetComponent<TextMeshProUGUI>();
            }
            return cachedTmp;
        }
    }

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
