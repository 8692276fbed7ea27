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
		public float pixelsPerUnit => 100f;

		// Stand-in helper for hosts: a named sprite of the given size.
		public static Sprite Create(string name, float width = 100, float height = 100)
		{
			return new Sprite { name = name, spriteRect = new Rect(0, 0, width, height) };
		}
	}

	public class Material : Object
	{
		public Material() { }
		public Material(Material source) { name = source.name; color = source.color; }
		public Color color { get; set; } = Color.white;
	}

	public class TextAsset : Object
	{
		readonly byte[] data;

		public TextAsset() : this("") { }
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
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public bool isPlaying => playing && clip != null && (loop || Time.clock - startedAt < clip.length);

		public void Play() { playing = clip != null; startedAt = Time.clock; }
		public void Stop() => playing = false;
		public void Pause() => playing = false;
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}

	public sealed class Animator : Behaviour
	{
		[NonSerialized] readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

		public float speed { get; set; } = 1f;
		public int GetInteger(string name) => parameters.TryGetValue(name, out object v) && v is int i ? i : 0;
		public void SetInteger(string name, int value) => parameters[name] = value;
		public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && v is bool b && b;
		public void SetBool(string name, bool value) => parameters[name] = value;
		public void SetTrigger(string name) => parameters[name] = true;
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}

	public sealed class Canvas : Behaviour
	{
		public int sortingOrder { get; set; }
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
		public bool ignoreParentGroups { get; set; }
	}

	public class PropertyAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }

	[AttributeUsage(AttributeTargets.Field)]
	public class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }

	[AttributeUsage(AttributeTargets.Field)]
	public class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	// Recorded only: the stand-in does not add required components (scenes built in code add them).
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
		public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) => m_Type1 = requiredComponent2;
		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) => m_Type2 = requiredComponent3;
	}
}
