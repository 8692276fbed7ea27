// Part of the Unity engine stand-in: Time, Input, Application, Debug, PlayerPrefs, Resources, Screen and SystemInfo.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class Time
	{
		internal static double clock;

		public static float time => (float)clock;
		public static float deltaTime => Host.FrameSeconds;
		public static int frameCount { get; internal set; }

		internal static void Reset() { clock = 0; frameCount = 0; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadEnter = 271,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
	}

	// Input fed by Host: what the host sends is seen from the next frame; edges last one frame.
	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> nextDown = new HashSet<KeyCode>(), nextUp = new HashSet<KeyCode>();
		static Vector3 mouse, nextMouse;

		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => up.Contains(key);
		public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
		public static Vector3 mousePosition => mouse;
		public static Touch[] touches => new Touch[0];

		internal static void Press(KeyCode key) => nextDown.Add(key);
		internal static void Release(KeyCode key) => nextUp.Add(key);
		internal static void MoveMouse(Vector3 position) => nextMouse = position;

		internal static void BeginFrame()
		{
			down.UnionWith(nextDown);
			up.UnionWith(nextUp);
			held.UnionWith(nextDown);
			held.ExceptWith(nextUp);
			nextDown.Clear();
			nextUp.Clear();
			mouse = nextMouse;
		}

		internal static void EndFrame() { down.Clear(); up.Clear(); }

		internal static void Reset()
		{
			held.Clear(); down.Clear(); up.Clear(); nextDown.Clear(); nextUp.Clear();
			mouse = nextMouse = Vector3.zero;
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
		LinuxPlayer = 13,
	}

	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;

		/// <summary>
		/// Settable and defaulting to a folder under the temp path, while Unity's is read-only and
		/// chosen per platform and product.
		/// </summary>
		public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-standin");
		/// <summary>
		/// Always false, while Unity returns true when running inside the Editor.
		/// </summary>
		public static bool isEditor => false;
		public static RuntimePlatform platform { get; set; } =
			OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

		// Stand-in: the last URL given to OpenURL, and whether Quit was called.
		public static string lastOpenedUrl { get; set; }
		public static bool quitRequested { get; set; }

		/// <summary>
		/// Nothing is opened: the URL is only recorded and printed, while Unity hands it to the
		/// system's handler.
		/// </summary>
		public static void OpenURL(string url)
		{
			if (string.IsNullOrEmpty(url)) return;
			lastOpenedUrl = url;
			Console.WriteLine("[OpenURL] " + url);
		}
		/// <summary>
		/// Only sets the flag; Unity shuts the player down.
		/// </summary>
		public static void Quit() => quitRequested = true;

		internal static bool hasLogHandlers => logMessageReceived != null;
		internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

		internal static void Reset()
		{
			logMessageReceived = null;
			lastOpenedUrl = null;
			quitRequested = false;
		}
	}

	// Writes "[LogType] message" to the console and raises Application.logMessageReceived.
	public static class Debug
	{
		static readonly object gate = new object();
		[ThreadStatic] static bool inHandler;

		public static bool isDebugBuild { get; set; }

		public static void Log(object message) => Write(LogType.Log, message);
		public static void LogWarning(object message) => Write(LogType.Warning, message);
		public static void LogError(object message) => Write(LogType.Error, message);
		public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
		public static void LogException(Exception exception)
		{
			Emit(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
		}

		static void Write(LogType type, object message) => Emit(type, message == null ? "Null" : message.ToString(), null);

		static void Emit(LogType type, string text, string stackTrace)
		{
			lock (gate)
			{
				Console.WriteLine("[" + type + "] " + text + (type == LogType.Exception && stackTrace != "" ? "\n" + stackTrace : ""));
				if (!Application.hasLogHandlers || inHandler) return;
				inHandler = true;
				try { Application.RaiseLog(text, stackTrace ?? new System.Diagnostics.StackTrace(3, false).ToString(), type); }
				catch (Exception e) { Console.WriteLine("[Error] logMessageReceived handler failed: " + e.Message); }
				finally { inHandler = false; }
			}
		}
	}

	// Kept as JSON in the file "playerprefs" in Application.persistentDataPath; loaded lazily, written on every set.
	public static class PlayerPrefs
	{
		static Dictionary<string, string> prefs;
		static string loadedFrom;

		static Dictionary<string, string> Prefs
		{
			get
			{
				string path = Path.Combine(Application.persistentDataPath, "playerprefs");
				if (prefs != null && loadedFrom == path) return prefs;
				prefs = new Dictionary<string, string>();
				loadedFrom = path;
				try
				{
					if (File.Exists(path)) prefs = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? prefs;
				}
				catch (Exception e) when (e is IOException || e is JsonException || e is UnauthorizedAccessException) { Debug.LogWarning("PlayerPrefs: " + e.Message); }
				return prefs;
			}
		}

		static string Get(string key, string type) => Prefs.TryGetValue(key, out string v) && v.StartsWith(type) ? v.Substring(type.Length) : null;
		/// <summary>
		/// Every set rewrites the whole file at once, whereas Unity keeps changes in memory until
		/// Save is called or the application quits.
		/// </summary>
		static void Set(string key, string value) { Prefs[key] = value; Save(); }

		public static int GetInt(string key, int defaultValue) => int.TryParse(Get(key, "i:"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : defaultValue;
		public static void SetInt(string key, int value) => Set(key, "i:" + value.ToString(CultureInfo.InvariantCulture));

		public static void Save()
		{
			if (prefs == null) return;
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(loadedFrom));
				File.WriteAllText(loadedFrom, JsonSerializer.Serialize(prefs));
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { Debug.LogWarning("PlayerPrefs: " + e.Message); }
		}

		internal static void Unload() => prefs = null;
	}

	// Loads TextAssets from files under rootPath: "path" itself, or with .bytes/.txt/.json/.xml/.csv.
	public static class Resources
	{
		static readonly string[] extensions = { "", ".bytes", ".txt", ".json", ".xml", ".csv" };

		public static string rootPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static T Load<T>(string path) where T : Object
		{
			// Only TextAsset can be loaded; any other type gives null here, where Unity loads any
			// asset type found under a Resources folder.
			if (path == null || !typeof(T).IsAssignableFrom(typeof(TextAsset))) return null;
			foreach (string extension in extensions)
			{
				string file = Path.Combine(rootPath, path + extension);
				if (File.Exists(file)) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) } as T;
			}
			return null;
		}
		/// <summary>
		/// Does nothing, unlike Unity, which frees the asset from memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed, settable defaults; Unity reports the actual screen size.
		/// </summary>
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
	}

	public static class SystemInfo
	{
		public static int systemMemorySize { get; set; } = 8192;
		public static int processorFrequency { get; set; } = 2400;
		public static string operatingSystem { get; set; } = "Linux 6.1";
		public static string deviceModel { get; set; } = "PC";
	}
}
