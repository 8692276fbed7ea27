/*
 * Fills an image from the timer's progress at each physics step for time seconds, then destroys
 * its own object. Run must be started as a coroutine.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using GameCommon;

public class BlinkTimer : MonoBehaviour {
    public float time;
    public Image fill;

    public IEnumerator Run() {
        TimeLimit timer = new TimeLimit(time);
        timer.StartTimer();

        while (!timer.elapsed) {
            fill.fillAmount = timer.progress;
            yield return new WaitForFixedUpdate();
        }

        Destroy(gameObject);
    }
}
