using System;
using System.Collections;
using UnityEngine;

namespace GameCommon {
/// <summary>
/// Scene-wide audio fades. They move fadeLevel, which SimpleAudioManager multiplies into every
/// sound, and leave AudioListener.volume to the mute button. A newer fade stops an older one.
/// </summary>
public static class AudioUtils {

    public static float fadeLevel { get; private set; } = 1;
    static int fadeNumber;

    public static IEnumerator FadeAudioIn(float seconds) {
        return FadeLevel(0, 1, seconds);
    }

    public static IEnumerator FadeAudioOut(float seconds) {
        return FadeLevel(null, 0, seconds);
    }

    // The fade takes its number at its first step, as the start level is read then too.
    static IEnumerator FadeLevel(float? from, float to, float seconds) {
        int number = ++fadeNumber;
        var en = FadeUtils.Fade(() => from ?? fadeLevel, f => fadeLevel = f, to, seconds, () => number != fadeNumber);
        while (en.MoveNext()) {
            yield return en.Current;
        }
    }

    /// <summary>
    /// Starts `to` looping and fades it in to volume while `from` (may be null) fades out and stops.
    /// onNewHandle gets the new handle at once.
    /// </summary>
    public static IEnumerator CrossFadeLoops(SimpleAudioManager.Handle from, AudioClip to, SimpleAudioManager manager,
                                             float seconds, float volume, Action<SimpleAudioManager.Handle> onNewHandle) {
        var handle = manager.PlayFancy(to, volume, true, seconds);
        if (onNewHandle != null) {
            onNewHandle(handle);
        }
        if (from != null) {
            var en = SimpleAudioManager.FadeHandle(from, 0, seconds);
            while (en.MoveNext()) {
                yield return en.Current;
            }
            from.Stop();
        } else {
            yield return new WaitForSeconds(seconds);
        }
    }
}
}
