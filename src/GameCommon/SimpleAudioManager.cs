using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GameCommon {
/// <summary>
/// Plays each sound on its own AudioSource, on a child object made for it and destroyed when the
/// sound ends. Every frame each source gets AudioUtils.fadeLevel times its handle's volume and
/// fade, so scene fades never touch AudioListener.volume (the mute button's).
/// </summary>
public class SimpleAudioManager : MonoBehaviour {

    public class Handle {
        internal AudioSource source;
        internal float volume;
        internal float fade = 1;

        public bool isPlaying { get { return source != null && source.isPlaying; } }

        public void Stop() {
            if (source != null) {
                source.Stop();
            }
        }

        internal void Apply() {
            if (source != null) {
                source.volume = AudioUtils.fadeLevel * volume * fade;
            }
        }
    }

    readonly List<Handle> handles = new List<Handle>();

    public Handle PlayFancy(AudioClip clip, float targetVolume = 1, bool loopSound = false, float crossFadeTime = 0) {
        var handle = new Handle { volume = targetVolume };
        if (clip == null) {
            return handle;
        }
        var child = new GameObject("Sound " + clip.name);
        child.transform.SetParent(transform, false);
        handle.source = child.AddComponent<AudioSource>();
        handle.source.clip = clip;
        handle.source.loop = loopSound;
        if (crossFadeTime > 0) {
            handle.fade = 0;
            StartCoroutine(FadeHandle(handle, 1, crossFadeTime));
        }
        handle.Apply();
        handle.source.Play();
        handles.Add(handle);
        return handle;
    }

    public void Play(AudioClip clip, float volume = 1) {
        PlayFancy(clip, volume);
    }

    /// <summary>Moves a handle's fade from where it is to target over seconds.</summary>
    internal static IEnumerator FadeHandle(Handle handle, float target, float seconds) {
        return FadeUtils.Fade(() => handle.fade, f => {
            handle.fade = f;
            handle.Apply();
        }, target, seconds);
    }

    void Update() {
        for (int i = handles.Count - 1; i >= 0; i--) {
            var handle = handles[i];
            if (handle.isPlaying) {
                handle.Apply();
                continue;
            }
            if (handle.source != null) {
                Destroy(handle.source.gameObject);
                handle.source = null;
            }
            handles.RemoveAt(i);
        }
    }
}
}
