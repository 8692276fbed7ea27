using UnityEngine;

namespace GameCommon {
/// <summary>A span of game time (Time.time) started by StartTimer.</summary>
public class TimeLimit {
    readonly float seconds;
    float startTime;
    bool started;

    public TimeLimit(float seconds) {
        this.seconds = seconds;
    }

    public void StartTimer() {
        startTime = Time.time;
        started = true;
    }

    public bool elapsed { get { return started && Time.time - startTime >= seconds; } }

    /// <summary>0 at StartTimer, 1 once elapsed.</summary>
    public float progress {
        get {
            if (!started) return 0;
            return seconds > 0 ? Mathf.Clamp01((Time.time - startTime) / seconds) : 1;
        }
    }
}
}
