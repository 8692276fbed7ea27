using System.Collections.Generic;
using UnityEngine;

namespace GameCommon {
public static class LerpUtils {

    /// <summary>
    /// 0, then Time.deltaTime/seconds more at each step, ending with exactly 1. The caller waits
    /// a frame between steps.
    /// </summary>
    public static IEnumerable<float> LerpOverTime(float seconds) {
        float elapsed = 0;
        while (elapsed < seconds) {
            yield return elapsed / seconds;
            elapsed += Time.deltaTime;
        }
        yield return 1;
    }

    /// <summary>Cubic easing, fast out of 0, slow through 0.5, fast into 1.</summary>
    public static float CubicOutIn(float t) {
        float u = 2 * t - 1;
        return (u * u * u + 1) / 2;
    }
}
}
