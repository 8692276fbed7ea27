// Part of the Unity engine stand-in: Transform and RectTransform (every GameObject gets a RectTransform).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform _parent;
		[NonSerialized] internal readonly List<Transform> children = new List<Transform>();

		internal Transform() { }

		public Transform parent { get { return _parent; } set { SetParent(value, true); } }
		public Transform root { get { Transform t = this; while (t._parent != null) t = t._parent; return t; } }
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];

		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = Vector3.one;
		public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

		// World position: the parent's position plus the local position scaled by the parent's scale (no rotation).
		public Vector3 position
		{
			get { return _parent == null ? localPosition : _parent.position + Vector3.Scale(_parent.lossyScale, localPosition); }
			set
			{
				if (_parent == null) { localPosition = value; return; }
				Vector3 d = value - _parent.position, s = _parent.lossyScale;
				localPosition = new Vector3(s.x != 0 ? d.x / s.x : 0, s.y != 0 ? d.y / s.y : 0, s.z != 0 ? d.z / s.z : 0);
			}
		}

		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, _parent)) return;
			bool wasActive = go.activeInHierarchy;
			Vector3 world = position;
			Link(p);
			// Only the world position is kept; Unity also keeps world rotation and scale here,
			// while this stub leaves localScale unchanged.
			if (worldPositionStays) position = world;
			bool nowActive = go.activeInHierarchy;
			if (wasActive && !nowActive) World.Deactivate(go);
			else if (!wasActive && nowActive) World.Activate(go);
		}

		// Re-links without life-cycle calls (used by SetParent and Instantiate).
		internal void Link(Transform p)
		{
			_parent?.children.Remove(this);
			_parent = p;
			if (p == null) return;
			p.children.Add(this);
			go.ddol = false;
		}

		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < children.Count; i++) yield return children[i];
		}
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

		// Bottom-left, top-left, top-right, bottom-right, from position, sizeDelta, pivot and lossyScale.
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			Vector3 p = position, s = lossyScale;
			// Size comes straight from sizeDelta, which in Unity equals the rect size only when
			// the anchors coincide.
			float w = sizeDelta.x * s.x, h = sizeDelta.y * s.y;
			float x0 = p.x - pivot.x * w, y0 = p.y - pivot.y * h;
			fourCornersArray[0] = new Vector3(x0, y0, p.z);
			fourCornersArray[1] = new Vector3(x0, y0 + h, p.z);
			fourCornersArray[2] = new Vector3(x0 + w, y0 + h, p.z);
			fourCornersArray[3] = new Vector3(x0 + w, y0, p.z);
		}
	}
}
