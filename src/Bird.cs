/*
 * Moves a bird along a looping path of local waypoints and drives its flap animation. Clicking the
 * bird plays a squawk, with a cooldown between squawks. Animation events count the flaps down from
 * a random number that is set when a soar starts.
 */
using UnityEngine;
using System;
using GameCommon;

public class Bird : MonoBehaviour {
    public Vector3[] path;
    public float flyTime;
    public Animator animator;

    [Header("Optional")]
    public SimpleAudioManager audioManager;
    [Tooltip("Optional, only give the bird a squawk if you want it to squawk when clicked")]
    public AudioClip squawk;
    [Tooltip("Number of secons between each squack")]
    public float squackCoodown;

    SimpleAudioManager.Handle handle;
    float lastSquack;

	void Start () {
        // Linear easing with a loop type of loop replays the whole path at constant speed, taking
        // flyTime seconds per pass. Setting islocal makes the waypoints local positions.
        iTween.MoveTo(gameObject, iTween.Hash("path", path, "time", flyTime, "islocal", true, "easetype", iTween.EaseType.linear, "looptype", iTween.LoopType.loop));
        // A random speed between 0.7 and 1.2 gives each bird its own flap rate.
        animator.speed = UnityEngine.Random.Range(0.7f, 1.2f);
	}

    void OnDrawGizmosSelected() {
        iTween.DrawPath(path);
        Gizmos.color = Color.red;
        foreach (Vector3 point in path) {
            Gizmos.DrawCube(point, new Vector3(10f, 10f, 10f));
        }
    }

	void Update () {}

    public void OnClick() {
        if (squawk == null) {
            return;
        }

        // This reads as null or (stopped and cooled down). The first click always plays. Later
        // clicks play only once the last squawk has ended and more than squackCoodown seconds have
        // passed.
        if (handle == null || !handle.isPlaying && Time.time - lastSquack > squackCoodown) {
            handle = audioManager.PlayFancy(squawk);
            lastSquack = Time.time;
        }
    }

    public void OnFlapComplete() {
        animator.SetInteger("numFlaps", animator.GetInteger("numFlaps") - 1);
    }

    public void OnSoarStart() {
        // The integer form of Range excludes its maximum, so this picks 0 to 4 flaps.
        animator.SetInteger("numFlaps", UnityEngine.Random.Range(0, 5));
    } 
}
