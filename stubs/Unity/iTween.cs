// Part of the Unity engine stand-in: iTween's MoveTo as a plain per-frame tween along a path (no splines).
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { easeOutExpo, linear }

	public enum LoopType { none, loop }

	[NonSerialized] Vector3[] points;
	[NonSerialized] float[] lengths;
	[NonSerialized] bool local, moveToPath;
	[NonSerialized] float duration, delay, elapsed;
	[NonSerialized] EaseType ease;
	[NonSerialized] LoopType loop;

	public static Hashtable Hash(params object[] args)
	{
		var table = new Hashtable(args.Length / 2);
		// An odd trailing argument is dropped silently; iTween's Hash logs an error and returns
		// null for an odd count.
		for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
		return table;
	}

	// Moves target along "path" (Vector3[] or Transform[]) or to "position" over "time" seconds (default 1), after
	// "delay"; "islocal", "easetype" (default easeOutExpo), "looptype", "movetopath" (default true: start from where it is).
	// Supports linear and easeOutExpo easing.
	public static void MoveTo(GameObject target, Hashtable args)
	{
		var a = new Hashtable();
		// Keys other than those named above, such as speed or oncomplete, are read nowhere; iTween
		// honours them.
		foreach (DictionaryEntry e in args) a[e.Key.ToString().ToLowerInvariant()] = e.Value;
		Vector3[] path = a["path"] as Vector3[];
		if (a["path"] is Transform[] transforms) { path = new Vector3[transforms.Length]; for (int i = 0; i < path.Length; i++) path[i] = transforms[i].position; }
		if (path == null && a["position"] != null) path = new[] { a["position"] is Transform t ? t.position : (Vector3)a["position"] };
		if (path == null || path.Length == 0) { Debug.LogError("iTween.MoveTo needs a path or a position."); return; }
		Stop(target);
		iTween tween = target.AddComponent<iTween>();
		tween.points = path;
		tween.duration = a["time"] != null ? Convert.ToSingle(a["time"]) : 1f;
		tween.delay = a["delay"] != null ? Convert.ToSingle(a["delay"]) : 0f;
		tween.local = a["islocal"] is bool l && l;
		tween.moveToPath = !(a["movetopath"] is bool m) || m;
		tween.ease = Parse(a["easetype"], EaseType.easeOutExpo);
		tween.loop = Parse(a["looptype"], LoopType.none);
	}

	static T Parse<T>(object value, T fallback) where T : struct
	{
		if (value is T t) return t;
		return value is string s && Enum.TryParse(s, true, out T parsed) ? parsed : fallback;
	}

	public static void Stop(GameObject target)
	{
		foreach (iTween t in target.GetComponents<iTween>()) Destroy(t);
	}

	/// <summary>
	/// Draws nothing; iTween's DrawPath draws the path with Gizmos.
	/// </summary>
	public static void DrawPath(Vector3[] path) { }

	void Update()
	{
		if (points == null) return;
		if (delay > 0) { delay -= Time.deltaTime; return; }
		if (lengths == null) Begin();
		elapsed += Time.deltaTime;
		if (elapsed >= duration)
		{
			if (loop == LoopType.none) { Place(1f); Destroy(this); return; }
			elapsed = duration > 0 ? elapsed % duration : 0;
		}
		Place(Ease(duration > 0 ? elapsed / duration : 1f));
	}

	void Begin()
	{
		Vector3 here = local ? transform.localPosition : transform.position;
		if (moveToPath && points[0] != here)
		{
			var withStart = new Vector3[points.Length + 1];
			withStart[0] = here;
			points.CopyTo(withStart, 1);
			points = withStart;
		}
		lengths = new float[points.Length];
		for (int i = 1; i < points.Length; i++) lengths[i] = lengths[i - 1] + Vector3.Distance(points[i - 1], points[i]);
	}

	void Place(float t)
	{
		float total = lengths[lengths.Length - 1], at = Mathf.Clamp01(t) * total;
		Vector3 p = points[points.Length - 1];
		for (int i = 1; i < points.Length; i++)
			if (at <= lengths[i])
			{
				float span = lengths[i] - lengths[i - 1];
				p = Vector3.Lerp(points[i - 1], points[i], span > 0 ? (at - lengths[i - 1]) / span : 1f);
				break;
			}
		if (local) transform.localPosition = p;
		else transform.position = p;
	}

	float Ease(float t)
	{
		switch (ease)
		{
			case EaseType.easeOutExpo: return t >= 1 ? 1 : 1 - Mathf.Pow(2, -10 * t);
			default: return t;
		}
	}
}
