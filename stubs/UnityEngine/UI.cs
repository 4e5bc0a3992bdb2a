// Stand-in for the Unity engine's UI, TextMeshPro, events and event system: the widgets keep their
// values as data (nothing is drawn); setting a value that changes fires onValueChanged, as in the
// engine, so the host can wire what the scene's inspector wired.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public abstract class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) => listeners.Add(call);
		public void Invoke(T0 arg0) { foreach (var call in listeners.ToArray()) call(arg0); }
	}

	[Serializable]
	public abstract class UnityEvent<T0, T1>
	{
		readonly List<UnityAction<T0, T1>> listeners = new List<UnityAction<T0, T1>>();
		public void AddListener(UnityAction<T0, T1> call) => listeners.Add(call);
		public void Invoke(T0 arg0, T1 arg1) { foreach (var call in listeners.ToArray()) call(arg0, arg1); }
	}
}

namespace UnityEngine.EventSystems
{
	public class PointerEventData { }

	public interface IPointerClickHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}
}

namespace UnityEngine.UI
{
	public class Selectable : Behaviour
	{
		public bool interactable = true;
		/// <summary>There is no focus to move.</summary>
		public void Select() { }
	}

	public class Image : Behaviour
	{
		public Sprite sprite;
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }

		public float minValue = 0, maxValue = 1;
		[SerializeField] float m_Value;
		public SliderEvent onValueChanged = new SliderEvent();

		/// <summary>Kept within minValue..maxValue.</summary>
		public float value
		{
			get => m_Value;
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (v == m_Value) return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class Toggle : Selectable
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] bool m_IsOn;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn
		{
			get => m_IsOn;
			set
			{
				if (value == m_IsOn) return;
				m_IsOn = value;
				onValueChanged.Invoke(value);
			}
		}
	}
}

namespace TMPro
{
	using UnityEngine;
	using UnityEngine.UI;

	public class TextMeshProUGUI : Behaviour
	{
		public string text = "";
		public Color color = Color.white;
	}

	public class TMP_InputField : Selectable
	{
		[Serializable] public class SubmitEvent : UnityEvent<string> { }

		public string text = "";
		/// <summary>Fired when editing ends (the host's `type` may fire it with the text).</summary>
		public SubmitEvent onEndEdit = new SubmitEvent();
	}

	public class TMP_Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			public string text;
			public OptionData(string text) { this.text = text; }
		}

		[Serializable] public class DropdownEvent : UnityEvent<int> { }

		public List<OptionData> options = new List<OptionData>();
		[SerializeField] int m_Value;
		public DropdownEvent onValueChanged = new DropdownEvent();

		/// <summary>Kept within the options.</summary>
		public int value
		{
			get => m_Value;
			set
			{
				int v = Mathf.Clamp(value, 0, Math.Max(0, options.Count - 1));
				if (v == m_Value) return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}
	}
}
