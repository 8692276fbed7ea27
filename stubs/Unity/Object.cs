// Part of the Unity engine stand-in: Object, GameObject, Component, Behaviour and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
#pragma warning disable SYSLIB0050 // reads [Serializable]/[NonSerialized] as Unity's serialiser does

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		[NonSerialized] internal bool destroyed;
		[NonSerialized] int id = ++nextId;
		[NonSerialized] string objectName = "";

		public virtual string name { get { return objectName; } set { objectName = value; } }

		public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";
		public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
		public override int GetHashCode() => id;

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = (object)x == null || x.destroyed, yNull = (object)y == null || y.destroyed;
			return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) => !(x == y);
		public static implicit operator bool(Object exists) => exists != null;

		// Destroys the object at the end of the frame.
		public static void Destroy(Object obj)
		{
			if (obj == null) return;
			if (!World.toDestroy.Contains(obj)) World.toDestroy.Add(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			if (go.transform.parent != null)
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
			else
				go.ddol = true;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (GameObject go in World.objects.ToArray())
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components) if (c is T t) return t;
			}
			return null;
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent); }

		// Instantiate: a deep copy of the object tree. Components are created by type and get the
		// fields Unity would serialise; references into the copied tree point at the copies.
		static Object Clone(Object original, Transform parent)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject root = CloneTree(source, map);
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map, 0);
			root.name = source.name + "(Clone)";
			if (parent != null) root.transform.Link(parent);
			if (World.deferred != null)
				foreach (Object o in map.Values) { if (o is MonoBehaviour mb) World.Added(mb); }
			else
				World.Activate(root);
			return map[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			var go = new GameObject(source.name) { active = source.active };
			map[source] = go;
			map[source.transform] = go.transform;
			foreach (Component c in source.components)
			{
				if (c is Transform) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(copy);
				map[c] = copy;
			}
			foreach (Transform child in source.transform.children)
				CloneTree(child.gameObject, map).transform.Link(go.transform);
			return go;
		}

		static readonly Dictionary<Type, FieldInfo[]> serialisedFields = new Dictionary<Type, FieldInfo[]>();
		static readonly object Skip = new object();

		static FieldInfo[] SerialisedFields(Type type)
		{
			if (serialisedFields.TryGetValue(type, out FieldInfo[] fields)) return fields;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsNotSerialized && !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType)
						&& (f.IsPublic || t.Assembly == typeof(Object).Assembly || f.IsDefined(typeof(SerializeField), false)))
						list.Add(f);
			return serialisedFields[type] = list.ToArray();
		}

		static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in SerialisedFields(source.GetType()))
			{
				object value = CopyValue(f.GetValue(source), map, depth);
				if (value != Skip) f.SetValue(target, value);
			}
		}

		static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null) return null;
			if (value is Object o) return map.TryGetValue(o, out Object copy) ? copy : o;
			Type t = value.GetType();
			if (t.IsValueType || value is string) return value;
			if (value is Events.UnityEventBase e) return e.Clone();
			if (depth > 10) return Skip;
			if (t.IsArray && t.GetArrayRank() == 1)
			{
				var array = (Array)value;
				var result = Array.CreateInstance(t.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					object item = CopyValue(array.GetValue(i), map, depth + 1);
					if (item != Skip) result.SetValue(item, i);
				}
				return result;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value)
				{
					object copied = CopyValue(item, map, depth + 1);
					list.Add(copied == Skip ? null : copied);
				}
				return list;
			}
			if ((t.Attributes & TypeAttributes.Serializable) != 0 && !(t.Namespace ?? "").StartsWith("System"))
			{
				object copy;
				try { copy = Activator.CreateInstance(t, true); }
				catch (MissingMethodException) { copy = RuntimeHelpers.GetUninitializedObject(t); }
				CopyFields(value, copy, map, depth + 1);
				return copy;
			}
			return Skip;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true, ddol;
		readonly Transform ownTransform;

		public GameObject(string name)
		{
			this.name = name;
			// Every GameObject here gets a RectTransform as its transform, whereas Unity gives a
			// new GameObject a plain Transform and only UI objects get a RectTransform.
			ownTransform = new RectTransform();
			Attach(ownTransform);
			World.objects.Add(this);
		}

		public Transform transform => ownTransform;
		public GameObject gameObject => this;
		public bool activeSelf => active;
		public bool activeInHierarchy => active && !destroyed && (ownTransform._parent == null || ownTransform._parent.go.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (active == value || destroyed) return;
			bool was = activeInHierarchy;
			active = value;
			if (was == activeInHierarchy) return;
			if (value) World.Activate(this);
			else World.Deactivate(this);
		}

		public T AddComponent<T>() where T : Component
		{
			if (typeof(Transform).IsAssignableFrom(typeof(T))) return (T)(Component)ownTransform;
			if (typeof(T).IsAbstract)
			{
				Debug.LogError("AddComponent: cannot add " + typeof(T) + " to " + name);
				return null;
			}
			var c = (T)Activator.CreateInstance(typeof(T), true);
			Attach(c);
			World.Added(c);
			return c;
		}

		internal void Attach(Component c)
		{
			c.go = this;
			components.Add(c);
			if (c is MonoBehaviour mb) { World.behaviours.Add(mb); World.unstarted.Add(mb); }
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components) if (c is T t) return t;
			return default(T);
		}
		public T[] GetComponents<T>()
		{
			var found = new List<T>();
			foreach (Component c in components) if (c is T t) found.Add(t);
			return found.ToArray();
		}

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			var found = new List<T>();
			Collect(this, found, includeInactive, true);
			return found.Count > 0 ? found[0] : default(T);
		}
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var found = new List<T>();
			Collect(this, found, includeInactive, false);
			return found.ToArray();
		}

		static bool Collect<T>(GameObject go, List<T> found, bool includeInactive, bool first)
		{
			if (!includeInactive && !go.activeInHierarchy) return false;
			foreach (Component c in go.components)
				if (c is T t) { found.Add(t); if (first) return true; }
			foreach (Transform child in go.ownTransform.children)
				if (Collect(child.go, found, includeInactive, first) && first) return true;
			return false;
		}

		// The first active object of that name, in the loaded scene or kept by DontDestroyOnLoad.
		public static GameObject Find(string name)
		{
			// Only whole names are compared, so a path such as "Parent/Child" finds nothing here,
			// unlike Unity's Find, which accepts a slash-separated hierarchy path.
			foreach (GameObject go in World.objects)
				if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject go;

		public GameObject gameObject => go;
		public Transform transform => go?.transform;
		public override string name { get { return go != null ? go.name : base.name; } set { if (go != null) go.name = value; else base.name = value; } }

		public T GetComponent<T>() => go.GetComponent<T>();
		public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (this is MonoBehaviour mb) World.EnabledChanged(mb);
			}
		}
		public bool isActiveAndEnabled => m_Enabled && go != null && go.activeInHierarchy;
	}
}
