using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace GameCommon {
/// <summary>Coroutines moving an alpha from its current value to a target over some seconds.</summary>
public static class FadeUtils {

    public static IEnumerator FadeOverTime(float alpha, float seconds, ScreenFade fade) {
        return Fade(() => fade.alpha, a => fade.alpha = a, alpha, seconds);
    }

    public static IEnumerator FadeOverTime(float alpha, float seconds, CanvasGroup group) {
        return Fade(() => group.alpha, a => group.alpha = a, alpha, seconds);
    }

    public static IEnumerator FadeOverTime(float alpha, float seconds, Graphic graphic) {
        return Fade(() => graphic.color.a, a => {
            var c = graphic.color;
            c.a = a;
            graphic.color = c;
        }, alpha, seconds);
    }

    /// <summary>
    /// Reads the start value at the first step, then sets one value a frame, ending on target.
    /// Stops without setting anything more once cancelled (if given) returns true.
    /// </summary>
    internal static IEnumerator Fade(Func<float> get, Action<float> set, float target, float seconds,
                                     Func<bool> cancelled = null) {
        float start = get();
        foreach (var t in LerpUtils.LerpOverTime(seconds)) {
            if (cancelled != null && cancelled()) {
                yield break;
            }
            set(Mathf.Lerp(start, target, t));
            if (t < 1) {
                yield return null;
            }
        }
    }
}
}
