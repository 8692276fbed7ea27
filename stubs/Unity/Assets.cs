// Part of the Unity engine stand-in: assets (Sprite, Material, TextAsset, AudioClip), audio, Animator, Gizmos, canvas parts and attributes.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public sealed class Sprite : Object
	{
		Rect spriteRect = new Rect(0, 0, 100, 100);

		public Rect rect => spriteRect;

		// Stand-in helper for hosts: a named sprite of the given size.
		public static Sprite Create(string name, float width = 100, float height = 100)
		{
			return new Sprite { name = name, spriteRect = new Rect(0, 0, width, height) };
		}
	}

	public class Material : Object { }

	public class TextAsset : Object
	{
		readonly byte[] data;

		public TextAsset(string text) => data = Encoding.UTF8.GetBytes(text ?? "");
		internal TextAsset(byte[] bytes) => data = bytes;

		public string text { get { string s = Encoding.UTF8.GetString(data); return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s; } }
		public byte[] bytes => data;
		public override string ToString() => text;
	}

	public sealed class AudioClip : Object
	{
		public float length { get; private set; }

		// Stand-in helper for hosts: a silent clip of the given length in seconds.
		public static AudioClip Create(string name, float seconds) { return new AudioClip { name = name, length = seconds }; }
	}

	// Plays nothing: tracks clip, volume and loop; a non-looping clip stops after clip.length game seconds.
	public sealed class AudioSource : Behaviour
	{
		float sourceVolume = 1f;
		[NonSerialized] bool playing;
		[NonSerialized] double startedAt;

		public AudioClip clip { get; set; }
		public float volume { get { return sourceVolume; } set { sourceVolume = Mathf.Clamp01(value); } }
		public bool loop { get; set; }
		public bool isPlaying => playing && clip != null && (loop || Time.clock - startedAt < clip.length);

		public void Play() { playing = clip != null; startedAt = Time.clock; }
		public void Stop() => playing = false;
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}

	public sealed class Animator : Behaviour
	{
		[NonSerialized] readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

		public float speed { get; set; } = 1f;
		public int GetInteger(string name) => parameters.TryGetValue(name, out object v) && v is int i ? i : 0;
		public void SetInteger(string name, int value) => parameters[name] = value;
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawCube(Vector3 center, Vector3 size) { }
	}

	// The alpha that Graphic.CrossFadeAlpha fades (kept apart from Graphic.color, as in Unity).
	public sealed class CanvasRenderer
	{
		float alpha = 1f;
		public float GetAlpha() => alpha;
		public void SetAlpha(float alpha) => this.alpha = alpha;
	}

	public sealed class CanvasGroup : Behaviour
	{
		float groupAlpha = 1f;
		public float alpha { get { return groupAlpha; } set { groupAlpha = Mathf.Clamp01(value); } }
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}

	public class PropertyAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }

	[AttributeUsage(AttributeTargets.Field)]
	public class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }

	[AttributeUsage(AttributeTargets.Field)]
	public class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	// Ignored: the stand-in does not add required components (scenes built in code add them).
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public RequireComponent(Type requiredComponent) { }
	}
}
