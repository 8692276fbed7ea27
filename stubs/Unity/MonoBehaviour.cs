// Part of the Unity engine stand-in: MonoBehaviour, yield instructions, the coroutine runner and the life cycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken, enableCalled, started, deferred;
		[NonSerialized] internal int running; // at least the number of its coroutines in Coroutines.all

		// Runs the routine at once up to its first yield; null (and an error) on an inactive object.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (destroyed || go == null || !go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutines.Start(this, routine);
		}

		public void StopAllCoroutines() => Coroutines.StopAll(this);
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) => this.seconds = seconds;
	}

	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
		public override bool keepWaiting => !predicate();
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal bool done, waited; // waited: some coroutine has waited on this one
		internal int kind, frame;
		internal long tick;
		internal double until;
		internal object on;

		internal Coroutine() { }
	}

	internal static class Coroutines
	{
		internal const int Next = 0, Seconds = 1, Fixed = 2, EndOfFrame = 3, Custom = 4, Child = 5, Async = 6;
		internal static readonly List<Coroutine> all = new List<Coroutine>();
		static long ticks;

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine { routine = routine, owner = owner };
			all.Add(co);
			owner.running++;
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			bool more;
			try { more = co.routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (co.done) return;
			if (more) Wait(co, co.routine.Current);
			else End(co, false);
		}

		static void Wait(Coroutine co, object y)
		{
			co.frame = Time.frameCount;
			co.tick = ++ticks;
			co.on = y;
			co.kind = Next;
			if (y is WaitForSeconds s) { co.kind = Seconds; co.until = Time.clock + s.seconds; }
			else if (y is WaitForFixedUpdate) co.kind = Fixed;
			else if (y is WaitForEndOfFrame) co.kind = EndOfFrame;
			else if (y is CustomYieldInstruction) co.kind = Custom;
			else if (y is AsyncOperation) co.kind = Async;
			else if (y is Coroutine c) { if (!c.done) { co.kind = Child; c.waited = true; } }
			else if (y is IEnumerator e)
			{
				// A nested routine runs as a child coroutine; the parent resumes when it ends.
				Coroutine child = Start(co.owner, e);
				if (!co.done && !child.done) { co.kind = Child; co.on = child; child.waited = true; }
			}
		}

		// A routine that ends resumes its waiting parents at once; a stopped one lets them go on next frame.
		static void End(Coroutine co, bool stopped)
		{
			co.done = true;
			if (all.Remove(co)) co.owner.running--;
			if (!co.waited) return; // nobody can wait on it now that it is done
			foreach (Coroutine w in all.ToArray())
			{
				if (w.done || w.kind != Child || !ReferenceEquals(w.on, co)) continue;
				if (stopped) { w.kind = Next; w.frame = Time.frameCount; w.tick = ++ticks; }
				else Step(w);
			}
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			if (owner.running == 0) return;
			foreach (Coroutine co in all.ToArray())
				if (!co.done && ReferenceEquals(co.owner, owner)) End(co, true);
		}

		// Resumes the coroutines whose wait is over in this phase (Fixed, Next or EndOfFrame).
		internal static void Run(int phase)
		{
			long start = ticks;
			int frame = Time.frameCount;
			foreach (Coroutine co in all.ToArray())
			{
				if (co.done || co.tick > start) continue;
				bool ready;
				try
				{
					switch (co.kind)
					{
						case Fixed: ready = phase == Fixed; break;
						case EndOfFrame: ready = phase == EndOfFrame; break;
						case Next: ready = phase == Next && co.frame < frame; break;
						case Seconds: ready = phase == Next && co.frame < frame && Time.clock >= co.until - 1e-6; break;
						case Custom: ready = phase == Next && co.frame < frame && !((CustomYieldInstruction)co.on).keepWaiting; break;
						case Async: ready = phase == Next && ((AsyncOperation)co.on).isDone; break;
						default: ready = false; break;
					}
				}
				catch (Exception e) { Debug.LogException(e); End(co, false); continue; }
				if (ready) Step(co);
			}
		}
	}

	// The one world of the process: live objects, life-cycle calls, pending destroys and per-frame tickers.
	internal static class World
	{
		internal const int Awake = 0, OnEnable = 1, Start = 2, FixedUpdate = 3, Update = 4, LateUpdate = 5, OnDisable = 6, OnDestroy = 7;
		static readonly string[] names = { "Awake", "OnEnable", "Start", "FixedUpdate", "Update", "LateUpdate", "OnDisable", "OnDestroy" };
		static readonly Dictionary<Type, MethodInfo[]> methods = new Dictionary<Type, MethodInfo[]>();

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<MonoBehaviour> unstarted = new List<MonoBehaviour>(); // behaviours not yet started, in the same order
		internal static readonly List<Object> toDestroy = new List<Object>();
		internal static readonly List<Func<bool>> tickers = new List<Func<bool>>();
		internal static List<MonoBehaviour> deferred; // set while a scene builder runs

		static MethodInfo[] Methods(Type type)
		{
			if (methods.TryGetValue(type, out MethodInfo[] found)) return found;
			found = new MethodInfo[names.Length];
			for (int i = 0; i < names.Length; i++)
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && found[i] == null; t = t.BaseType)
					found[i] = t.GetMethod(names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			return methods[type] = found;
		}

		internal static object Call(MonoBehaviour mb, int method) => Invoke(mb, Methods(mb.GetType())[method]);

		static object Invoke(MonoBehaviour mb, MethodInfo m)
		{
			if (m == null) return null;
			try { return m.Invoke(mb, null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
		}

		internal static void Added(Component c)
		{
			if (!(c is MonoBehaviour mb)) return;
			if (deferred != null) { mb.deferred = true; deferred.Add(mb); }
			else Wake(mb);
		}

		// Awake (once) and OnEnable for a behaviour on an active object.
		internal static void Wake(MonoBehaviour mb)
		{
			if (mb.deferred || mb.destroyed || !mb.go.activeInHierarchy) return;
			if (!mb.awoken) { mb.awoken = true; Call(mb, Awake); }
			if (mb.enabled && !mb.enableCalled && !mb.destroyed && mb.go.activeInHierarchy) { mb.enableCalled = true; Call(mb, OnEnable); }
		}

		static void Sleep(MonoBehaviour mb)
		{
			Coroutines.StopAll(mb);
			if (mb.enableCalled) { mb.enableCalled = false; Call(mb, OnDisable); }
		}

		internal static void Activate(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.components.ToArray()) if (c is MonoBehaviour mb) Wake(mb);
			foreach (Transform child in go.transform.children.ToArray()) if (child.go.active) Activate(child.go);
		}

		internal static void Deactivate(GameObject go)
		{
			foreach (Component c in go.components.ToArray()) if (c is MonoBehaviour mb) Sleep(mb);
			foreach (Transform child in go.transform.children.ToArray()) if (child.go.active) Deactivate(child.go);
		}

		internal static void EnabledChanged(MonoBehaviour mb)
		{
			if (mb.deferred || !mb.awoken || mb.destroyed || !mb.go.activeInHierarchy) return;
			if (mb.enabled) Wake(mb);
			else if (mb.enableCalled) { mb.enableCalled = false; Call(mb, OnDisable); }
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.destroyed) return;
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy) Deactivate(go);
				if (go.destroyed) return;
				Kill(go);
				go.transform.Link(null);
				objects.RemoveAll(o => o.destroyed);
				behaviours.RemoveAll(b => b.destroyed);
				unstarted.RemoveAll(b => b.destroyed);
			}
			else if (obj is Transform) Debug.LogError("Destroying the transform component is not allowed.");
			else if (obj is Component c)
			{
				if (c is MonoBehaviour mb)
				{
					Sleep(mb);
					if (mb.awoken) Call(mb, OnDestroy);
					behaviours.Remove(mb);
					unstarted.Remove(mb);
				}
				c.go?.components.Remove(c);
				c.destroyed = true;
			}
			else obj.destroyed = true;
		}

		static void Kill(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); if (mb.awoken) Call(mb, OnDestroy); }
			foreach (Transform child in go.transform.children.ToArray()) Kill(child.go);
			go.destroyed = true;
			foreach (Component c in go.components) c.destroyed = true;
		}

		internal static void FlushDestroy()
		{
			while (toDestroy.Count > 0)
			{
				Object o = toDestroy[0];
				toDestroy.RemoveAt(0);
				DestroyNow(o);
			}
		}

		internal static void Tick()
		{
			foreach (Func<bool> t in tickers.ToArray())
			{
				bool keep;
				try { keep = t(); }
				catch (Exception e) { Debug.LogException(e); keep = false; }
				if (!keep) tickers.Remove(t);
			}
		}

		// Start, before the first Update, for awoken and enabled behaviours on active objects.
		internal static void StartNew()
		{
			if (unstarted.Count == 0) return;
			foreach (MonoBehaviour mb in unstarted.ToArray())
			{
				if (mb.started || !mb.awoken || mb.destroyed || !mb.isActiveAndEnabled) continue;
				mb.started = true;
				if (Call(mb, Start) is IEnumerator routine) mb.StartCoroutine(routine);
			}
			unstarted.RemoveAll(b => b.started);
		}

		internal static void Each(int method)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (!mb.started || mb.destroyed || !mb.isActiveAndEnabled) continue;
				MethodInfo m = Methods(mb.GetType())[method];
				if (m != null) Invoke(mb, m);
			}
		}

		// Destroys the live root objects (keepDdol: but the DontDestroyOnLoad ones).
		internal static void DestroyRoots(bool keepDdol)
		{
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && go.transform._parent == null && !(keepDdol && go.ddol)) DestroyNow(go);
		}

		internal static void Clear()
		{
			deferred = null;
			DestroyRoots(false);
			objects.Clear();
			behaviours.Clear();
			unstarted.Clear();
			toDestroy.Clear();
			tickers.Clear();
			Coroutines.all.Clear();
		}
	}
}
