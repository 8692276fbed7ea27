// Part of the Unity engine stand-in: UnityEvent, the event system (pointer, select and scroll handlers) and the UI components.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	// Listeners are kept in a list; Instantiate copies them as if set in the inspector.
	public abstract class UnityEventBase
	{
		List<Delegate> calls = new List<Delegate>();

		protected void AddCall(Delegate call) => calls.Add(call);
		protected Delegate[] Calls() => calls.ToArray();

		internal UnityEventBase Clone()
		{
			var copy = (UnityEventBase)MemberwiseClone();
			copy.calls = new List<Delegate>(calls);
			return copy;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => AddCall(call);
		public void Invoke() { foreach (Delegate d in Calls()) ((UnityAction)d)(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => AddCall(call);
		public void Invoke(T0 arg0) { foreach (Delegate d in Calls()) ((UnityAction<T0>)d)(arg0); }
	}
}

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

	public class BaseEventData
	{
		/// <summary>
		/// The event system argument is dropped; Unity's BaseEventData keeps it and reads the
		/// current input module and selected object through it.
		/// </summary>
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		public Vector2 position { get; set; }
		public Vector2 scrollDelta { get; set; }
		public int pointerId { get; set; } = -1;
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
	}

	// Sends an event to the handlers on the target object's active and enabled components; handler exceptions are logged.
	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static EventFunction<IPointerDownHandler> pointerDownHandler => (h, e) => h.OnPointerDown((PointerEventData)e);
		public static EventFunction<IPointerUpHandler> pointerUpHandler => (h, e) => h.OnPointerUp((PointerEventData)e);
		public static EventFunction<IPointerClickHandler> pointerClickHandler => (h, e) => h.OnPointerClick((PointerEventData)e);
		public static EventFunction<ISelectHandler> selectHandler => (h, e) => h.OnSelect(e);
		public static EventFunction<IDeselectHandler> deselectHandler => (h, e) => h.OnDeselect(e);

		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			if (target == null) return false;
			bool handled = false;
			foreach (Component c in target.components.ToArray())
			{
				if (!(c is T handler) || (c is Behaviour b && !b.isActiveAndEnabled)) continue;
				handled = true;
				try { functor(handler, eventData); }
				catch (Exception e) { Debug.LogException(e); }
			}
			return handled;
		}
	}

	public abstract class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() => isActiveAndEnabled;
	}

	public abstract class BaseRaycaster : UIBehaviour
	{
		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
	}

	public class EventSystem : UIBehaviour
	{
		[NonSerialized] GameObject selected;
		[NonSerialized] bool selecting;

		// Set by an EventSystem when it is enabled (hosts create one); settable.
		public static EventSystem current { get; set; }

		public bool alreadySelecting => selecting;

		void OnEnable() => current = this;
		/// <summary>
		/// Disabling the current EventSystem leaves current null even if another one is enabled;
		/// Unity keeps a list of enabled systems and falls back to the next.
		/// </summary>
		void OnDisable() { if (ReferenceEquals(current, this)) current = null; }

		public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, null);
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (selecting) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
			if (ReferenceEquals(selected, this.selected)) return;
			selecting = true;
			try
			{
				BaseEventData data = pointer ?? new BaseEventData(this);
				GameObject old = this.selected;
				ExecuteEvents.Execute(old, data, ExecuteEvents.deselectHandler);
				this.selected = selected;
				ExecuteEvents.Execute(selected, data, ExecuteEvents.selectHandler);
			}
			finally { selecting = false; }
		}
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		[NonSerialized] readonly CanvasRenderer renderer = new CanvasRenderer();
		[NonSerialized] int fade;

		public virtual Color color { get; set; } = Color.white;
		public bool raycastTarget { get; set; } = true;
		public CanvasRenderer canvasRenderer => renderer;
		public RectTransform rectTransform => transform as RectTransform;

		// Fades canvasRenderer's alpha (not color) over duration game seconds; at once when 0 or inactive.
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			// ignoreTimeScale is never read here; Unity picks scaled or unscaled time by it.
			int id = ++fade;
			float from = renderer.GetAlpha();
			if (duration <= 0 || go == null || !go.activeInHierarchy) { renderer.SetAlpha(alpha); return; }
			double start = Time.clock;
			World.tickers.Add(() =>
			{
				if (id != fade || destroyed || !go.activeInHierarchy) return false;
				float p = Mathf.Clamp01((float)((Time.clock - start) / duration));
				renderer.SetAlpha(Mathf.Lerp(from, alpha, p));
				return p < 1f;
			});
		}

		public virtual void SetNativeSize() { }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		float fill = 1f;

		public Sprite sprite { get; set; }
		public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }
		/// <summary>
		/// The sprite rect is used as is; Unity divides it by a pixels-per-unit ratio of the sprite
		/// and canvas.
		/// </summary>
		public override void SetNativeSize() { if (sprite != null) rectTransform.sizeDelta = sprite.rect.size; }
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler
	{
		public bool interactable { get; set; } = true;

		// Interactable, and no enabled CanvasGroup above says otherwise.
		public virtual bool IsInteractable()
		{
			if (!interactable) return false;
			for (Transform t = transform; t != null; t = t.parent)
				foreach (Component c in t.gameObject.components)
					if (c is CanvasGroup g && g.enabled && !g.interactable) return false;
			return true;
		}

		public virtual void Select()
		{
			EventSystem es = EventSystem.current;
			if (es != null && !es.alreadySelecting) es.SetSelectedGameObject(gameObject);
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			// No pointer button is checked; Unity's Selectable only reacts to the left button
			// here.
			if (IsActive() && IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
		}

		public virtual void OnPointerUp(PointerEventData eventData) { }
		public virtual void OnSelect(BaseEventData eventData) { }
		public virtual void OnDeselect(BaseEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) onClick.Invoke(); }
	}

	// Returns the active, enabled raycastTarget Graphics under this object, topmost first (no hit test).
	public class GraphicRaycaster : BaseRaycaster
	{

		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			Graphic[] graphics = GetComponentsInChildren<Graphic>();
			for (int i = graphics.Length - 1; i >= 0; i--)
			{
				Graphic g = graphics[i];
				if (!g.enabled || !g.raycastTarget) continue;
				resultAppendList.Add(new RaycastResult { gameObject = g.gameObject });
			}
		}
	}
}
