// Part of the Unity engine stand-in: the host API (the stand-in's own, not Unity's) that registers scenes, steps frames and feeds input.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
	public static class Host
	{
		public const float FrameSeconds = 1f / 60f;
		static bool inFrame;

		// build() creates the scene's objects; registering a name again replaces its builder.
		public static void RegisterScene(string name, Action build) => SceneManager.Register(name, build);

		// Every live object: the loaded scene's and DontDestroyOnLoad ones, inactive ones included.
		public static IEnumerable<GameObject> AllObjects => World.objects.FindAll(o => !o.destroyed);

		// A clean world: every object destroyed (OnDisable/OnDestroy run), no coroutines, no pending loads,
		// the empty start scene active, input cleared, time 0, and no subscribers to SceneManager.sceneLoaded or
		// Application.logMessageReceived. Registered scene builders and host settings (paths, platform) stay.
		public static void Reset()
		{
			Application.Reset();
			SceneManager.Reset();
			inFrame = false;
			World.Clear();
			Time.Reset();
			Input.Reset();
			EventSystem.current = null;
			AudioListener.volume = 1f;
			PlayerPrefs.Unload();
		}

		// One frame: clock; a pending LoadSceneAsync; input of the host becomes visible; Start; FixedUpdate;
		// WaitForFixedUpdate coroutines; Update; fades; other coroutines; LateUpdate; WaitForEndOfFrame
		// coroutines; pending Destroy; one-frame input cleared.
		public static void Frame()
		{
			if (inFrame) throw new InvalidOperationException("Host.Frame() called from inside a frame.");
			inFrame = true;
			try
			{
				Time.frameCount++;
				Time.clock += FrameSeconds;
				SceneManager.ProcessPending();
				Input.BeginFrame();
				World.StartNew();
				World.Each(World.FixedUpdate);
				Coroutines.Run(Coroutines.Fixed);
				World.Each(World.Update);
				World.Tick();
				Coroutines.Run(Coroutines.Next);
				World.Each(World.LateUpdate);
				Coroutines.Run(Coroutines.EndOfFrame);
				World.FlushDestroy();
				Input.EndFrame();
			}
			finally { inFrame = false; }
		}

		// Frames until that much game time has passed.
		public static void Run(float seconds)
		{
			double end = Time.clock + seconds;
			while (Time.clock < end - 1e-6) Frame();
		}

		// GetKeyDown is true for the next frame, GetKey until KeyUp.
		public static void KeyDown(KeyCode key) => Input.Press(key);

		// GetKeyUp is true for the next frame.
		public static void KeyUp(KeyCode key) => Input.Release(key);

		// Next frame: mousePosition is position, and mouse button 0 goes down and up (GetMouseButtonDown(0) and GetMouseButtonUp(0)).
		public static void Tap(Vector2 position)
		{
			Input.MoveMouse(position);
			Input.Press(KeyCode.Mouse0);
			Input.Release(KeyCode.Mouse0);
		}

		// If target is active in hierarchy and has an enabled, interactable Button: OnPointerDown, OnPointerUp and
		// OnPointerClick (Button: onClick.Invoke()) on its active components, exceptions logged. Returns whether it clicked.
		public static bool Click(GameObject target)
		{
			if (target == null || !target.activeInHierarchy) return false;
			Button button = target.GetComponent<Button>();
			if (button == null || !button.isActiveAndEnabled || !button.IsInteractable()) return false;
			var data = new PointerEventData(EventSystem.current)
			{
				position = target.transform.position, pointerId = -1,
			};
			ExecuteEvents.Execute(target, data, ExecuteEvents.pointerDownHandler);
			ExecuteEvents.Execute(target, data, ExecuteEvents.pointerUpHandler);
			ExecuteEvents.Execute(target, data, ExecuteEvents.pointerClickHandler);
			return true;
		}
	}
}
