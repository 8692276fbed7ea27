// Part of the Unity engine stand-in: TextMeshPro text and input field (plain state, no rendering).
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_Text : MaskableGraphic
	{
		string shown = "";

		public virtual string text { get { return shown; } set { shown = value ?? ""; } }
		public bool isRightToLeftText { get; set; }
	}

	public class TextMeshProUGUI : TMP_Text { }

	public class TMP_InputField : Selectable
	{
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class SelectionEvent : UnityEvent<string> { }

		TMP_Text label;
		Graphic hint;
		string m_Text = "";
		int m_CharacterLimit;
		[NonSerialized] bool focused;

		public TMP_Text textComponent { get { return label; } set { label = value; UpdateLabel(); } }
		public Graphic placeholder { get { return hint; } set { hint = value; UpdateLabel(); } }
		public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Math.Max(0, value); } }
		public OnValidateInput onValidateInput { get; set; }
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public SelectionEvent onSelect { get; set; } = new SelectionEvent();
		public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
		public bool isFocused => focused;

		// Cut to characterLimit; shown in textComponent; the placeholder is enabled while empty.
		public string text { get { return m_Text; } set { SetText(value); } }

		void SetText(string value)
		{
			value = value ?? "";
			if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
			m_Text = value;
			UpdateLabel();
		}

		void UpdateLabel()
		{
			if (label != null) label.text = m_Text;
			if (hint != null) hint.enabled = m_Text.Length == 0;
		}

		// Selects through EventSystem.current; without one it focuses the field directly.
		public override void Select()
		{
			if (EventSystem.current != null) base.Select();
			else if (!focused) OnSelect(null);
		}

		public void ActivateInputField() => focused = true;

		// Ends editing: raises onEndEdit if the field was focused.
		public void DeactivateInputField(bool clearSelection = false)
		{
			if (!focused) return;
			focused = false;
			onEndEdit.Invoke(m_Text);
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			focused = true;
			onSelect.Invoke(m_Text);
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
			base.OnDeselect(eventData);
			onDeselect.Invoke(m_Text);
		}

		void OnDisable() => focused = false;

		// Stand-in for hosts: the user types s into the field. Focuses it, passes each character through
		// onValidateInput ('\0' drops it) and characterLimit ('\b' deletes one), then raises onEndEdit.
		// Does nothing when the field is inactive or not interactable.
		public void TypeText(string s)
		{
			if (!IsActive() || !IsInteractable()) return;
			if (!focused) Select();
			focused = true;
			foreach (char typed in s ?? "")
			{
				if (typed == '\b') { if (m_Text.Length > 0) SetText(m_Text.Substring(0, m_Text.Length - 1)); continue; }
				if (m_CharacterLimit > 0 && m_Text.Length >= m_CharacterLimit) break;
				char c = onValidateInput != null ? onValidateInput(m_Text, m_Text.Length, typed) : typed;
				if (c != '\0') SetText(m_Text + c);
			}
			onEndEdit.Invoke(m_Text);
		}
	}
}
