// Engine stand-in: uGUI's controls (Selectable, Button, Slider, Scrollbar, InputField, Dropdown,
// ScrollRect) as values and events: Button.onClick.Invoke() clicks; setting a Slider's or Dropdown's
// value clamps it and fires onValueChanged as Unity does.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;

		public virtual bool IsInteractable() => interactable;

		public virtual void Select()
		{
			var es = Object.FindObjectOfType<EventSystem>();
			if (es != null) es.SetSelectedGameObject(gameObject);
		}
	}

	public class Button : Selectable
	{
		[System.Serializable] public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class Slider : Selectable
	{
		[System.Serializable] public class SliderEvent : UnityEvent<float> { }

		float current;

		public float minValue { get; set; }
		public float maxValue { get; set; } = 1f;
		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		public virtual float value
		{
			get => current;
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (current == v) return;
				current = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class Scrollbar : Selectable
	{
		float current;

		public float value { get => current; set => current = Mathf.Clamp01(value); }
	}

	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		public Scrollbar verticalScrollbar { get; set; }

		float vertical = 1f;

		/// 1 at the top, 0 at the bottom; moves the vertical scrollbar with it.
		public float verticalNormalizedPosition
		{
			get => vertical;
			set
			{
				vertical = Mathf.Clamp01(value);
				if (verticalScrollbar != null) verticalScrollbar.value = vertical;
			}
		}
	}

	public class InputField : Selectable
	{
		string value = "";
		bool focused;

		public int characterLimit { get; set; }

		/// The text, cut to characterLimit when it is above 0.
		public string text
		{
			get => value;
			set
			{
				string v = value ?? "";
				if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
				if (this.value == v) return;
				this.value = v;
				onValueChanged.Invoke(v);
			}
		}

		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[Serializable] public class SubmitEvent : UnityEvent<string> { }

		public OnChangeEvent onValueChanged = new OnChangeEvent();
		public SubmitEvent onEndEdit = new SubmitEvent();

		public bool isFocused => focused;

		public void ActivateInputField() { if (isActiveAndEnabled && IsInteractable()) focused = true; }

		public void DeactivateInputField() => focused = false;
	}

	public class Dropdown : Selectable
	{
		[System.Serializable]
		public class OptionData
		{
			public string text;
			public OptionData() { }
			public OptionData(string text) => this.text = text;
		}

		[System.Serializable] public class DropdownEvent : UnityEvent<int> { }

		int current;

		public List<OptionData> options { get; set; } = new List<OptionData>();
		public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

		/// The chosen option's index, clamped to the options; a change fires onValueChanged (with
		/// no options nothing changes).
		public int value
		{
			get => current;
			set
			{
				if (value == current || options.Count == 0) return;
				current = Mathf.Clamp(value, 0, options.Count - 1);
				onValueChanged.Invoke(current);
			}
		}
	}
}
