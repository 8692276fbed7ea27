// Part of the Unity engine stand-in: scenes built by host-registered builders, SceneManager and AsyncOperation.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
	/// <summary>
	/// Exposes only isDone; Unity's AsyncOperation also has progress, allowSceneActivation and a
	/// completed event.
	/// </summary>
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; private set; }

		internal void Complete()
		{
			isDone = true;
		}
	}
}

namespace UnityEngine.SceneManagement
{
	/// <summary>
	/// Only Single exists here; Unity also offers Additive loading, which keeps the open scenes
	/// loaded.
	/// </summary>
	public enum LoadSceneMode { Single }

	public struct Scene : IEquatable<Scene>
	{
		const int DontDestroyOnLoadHandle = -1;
		readonly int sceneHandle;
		readonly string sceneName;

		internal Scene(int handle, string name) { sceneHandle = handle; sceneName = name; }

		public int handle => sceneHandle;
		public string name => sceneName;
		public bool IsValid() => sceneHandle != 0;
		public bool isLoaded => sceneHandle == DontDestroyOnLoadHandle || (sceneHandle != 0 && sceneHandle == SceneManager.active.sceneHandle && SceneManager.activeLoaded);

		// The root objects of the scene, inactive ones included, in creation order.
		public GameObject[] GetRootGameObjects()
		{
			var roots = new List<GameObject>();
			if (IsValid())
				foreach (GameObject go in World.objects)
					if (!go.destroyed && go.transform._parent == null && (go.ddol ? DontDestroyOnLoadHandle : SceneManager.active.sceneHandle) == sceneHandle) roots.Add(go);
			return roots.ToArray();
		}

		internal static Scene DontDestroyOnLoad => new Scene(DontDestroyOnLoadHandle, "DontDestroyOnLoad");

		public static bool operator ==(Scene lhs, Scene rhs) => lhs.sceneHandle == rhs.sceneHandle;
		public static bool operator !=(Scene lhs, Scene rhs) => lhs.sceneHandle != rhs.sceneHandle;
		public bool Equals(Scene other) => sceneHandle == other.sceneHandle;
		public override bool Equals(object other) => other is Scene s && Equals(s);
		public override int GetHashCode() => sceneHandle;
		public override string ToString() => sceneName;
	}

	public static class SceneManager
	{
		internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		static readonly Queue<KeyValuePair<string, AsyncOperation>> pending = new Queue<KeyValuePair<string, AsyncOperation>>();
		static int nextHandle = 1;
		internal static Scene active = new Scene(nextHandle++, "");
		internal static bool activeLoaded = true;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		public static Scene GetActiveScene() => active;
		public static Scene GetSceneByName(string name) => active.name == name ? active : default(Scene);

		// Loads at once: the old scene's objects (not DontDestroyOnLoad) go, the builder runs, then Awake/OnEnable.
		public static void LoadScene(string sceneName) { if (Known(sceneName)) Load(sceneName); }

		// Loads at the start of the next frame.
		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			if (!Known(sceneName)) return null;
			var op = new AsyncOperation();
			pending.Enqueue(new KeyValuePair<string, AsyncOperation>(sceneName, op));
			return op;
		}

		static bool Known(string sceneName)
		{
			if (sceneName != null && builders.ContainsKey(sceneName)) return true;
			Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
			return false;
		}

		internal static void Register(string name, Action build)
		{
			builders[name] = build;
		}

		internal static void ProcessPending()
		{
			if (pending.Count == 0) return;
			KeyValuePair<string, AsyncOperation> next = pending.Dequeue();
			Load(next.Key);
			next.Value.Complete();
		}

		static void Load(string name)
		{
			World.DestroyRoots(true);

			active = new Scene(nextHandle++, name);
			activeLoaded = false;
			var created = new List<MonoBehaviour>();
			World.deferred = created;
			try { builders[name](); }
			finally
			{
				World.deferred = null;
				foreach (MonoBehaviour mb in created) mb.deferred = false;
			}
			foreach (MonoBehaviour mb in created) World.Wake(mb);
			activeLoaded = true;
			Scene loaded = active;
			if (sceneLoaded == null) return;
			foreach (UnityAction<Scene, LoadSceneMode> handler in sceneLoaded.GetInvocationList())
			{
				try { handler(loaded, LoadSceneMode.Single); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		internal static void Reset()
		{
			pending.Clear();
			sceneLoaded = null;
			active = new Scene(nextHandle++, "");
			activeLoaded = true;
		}
	}
}
