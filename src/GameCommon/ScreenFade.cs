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

    // Looked up on first use, and again while missing or destroyed (Unity null). Private, so
    // copies made by Instantiate find their own.
    CanvasGroup cachedGroup;
    Graphic cachedGraphic;

    CanvasGroup group {
        get {
            if (cachedGroup == null) {
                cachedGroup = GetComponent<CanvasGroup>();
            }
            return cachedGroup;
        }
    }

    Graphic graphic {
        get {
            if (cachedGraphic == null) {
                cachedGraphic = GetComponent<Graphic>();
            }
            return cachedGraphic;
        }
    }

    public float alpha {
        get {
            var group = this.group;
            if (group != null) {
                return group.alpha;
            }
            var graphic = this.graphic;
            return graphic != null ? graphic.color.a : 0;
        }
        set {
            var group = this.group;
            if (group != null) {
                group.alpha = value;
                group.blocksRaycasts = value > 0;
            }
            var graphic = group == null ? this.graphic : null;
            if (graphic != null) {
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
