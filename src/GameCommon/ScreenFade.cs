using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace GameCommon {
/// <summary>
/// A full-screen cover: a CanvasGroup, or else a Graphic (Image), on this object. FadeIn reveals
/// the scene (alpha 1 to 0), FadeOut covers it (0 to 1). The cover stops catching input while
/// fully clear.
/// </summary>
public class ScreenFade : MonoBehaviour {
    public float fadeInSeconds = 1;
    public float fadeOutSeconds = 1;

    public float alpha {
        get {
            var group = GetComponent<CanvasGroup>();
            if (group != null) {
                return group.alpha;
            }
            var graphic = GetComponent<Graphic>();
            return graphic != null ? graphic.color.a : 0;
        }
        set {
            var group = GetComponent<CanvasGroup>();
            if (group != null) {
                group.alpha = value;
                group.blocksRaycasts = value > 0;
            }
            var graphic = GetComponent<Graphic>();
            if (graphic != null && group == null) {
                var c = graphic.color;
                c.a = value;
                graphic.color = c;
                graphic.enabled = value > 0;
            }
        }
    }

    public IEnumerator FadeIn() {
        alpha = 1;
        var en = FadeUtils.FadeOverTime(0, fadeInSeconds, this);
        while (en.MoveNext()) {
            yield return en.Current;
        }
    }

    public IEnumerator FadeOut() {
        var en = FadeUtils.FadeOverTime(1, fadeOutSeconds, this);
        while (en.MoveNext()) {
            yield return en.Current;
        }
    }
}
}
