// Stand-in for the Unity engine API: UnityEngine.UI (Graphic, Image, RawImage, Text, Button, Dropdown,
// InputField), UnityEngine.EventSystems (pointer handlers, PointerEventData), UnityEngine.Events
// (UnityEvent, UnityAction) and UnityEngine.Sprites.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	/// <summary>
	/// Imitates Unity's UI, event and pointer types as plain data holders: listeners run in the
	/// order they were added, and a dropdown shows and reports its selection through captionText
	/// and onValueChanged.
	/// </summary>
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase { }

	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> _listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) { _listeners.Add(call); }
		public void Invoke() { foreach (var l in _listeners.ToArray()) l(); }
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { _listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { _listeners.Remove(call); }
		public void Invoke(T0 arg0) { foreach (var l in _listeners.ToArray()) l(arg0); }
	}
}

namespace UnityEngine.EventSystems
{
	// The host fills it in when it plays a pointer event.
	public class PointerEventData
	{
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
	}

	public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
}

namespace UnityEngine.Sprites
{
	// Nothing from this namespace is used; the type only makes the namespace exist.
	static class Namespace { }
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class Graphic : MonoBehaviour
	{
		[SerializeField] Color m_Color = Color.white;
		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public class Image : Graphic { }

	public class RawImage : Graphic
	{
		public Texture texture { get; set; }
	}

	public class Text : Graphic
	{
		public virtual string text { get; set; } = "";
	}

	[RequireComponent(typeof(RectTransform))]
	public class Button : MonoBehaviour
	{
		/// <summary>
		/// Nothing here invokes onClick on a pointer click, as Unity's Button does, so it fires
		/// only when code calls Invoke.
		/// </summary>
		public UnityEvent onClick { get; set; } = new UnityEvent();
	}

	[RequireComponent(typeof(RectTransform))]
	public class InputField : MonoBehaviour
	{
		public string text { get; set; } = "";
	}

	[RequireComponent(typeof(RectTransform))]
	public class Dropdown : MonoBehaviour
	{
		public class OptionData
		{
			public OptionData(string text) { this.text = text; }
			public string text { get; set; }
		}

		int _value;
		List<OptionData> _options = new List<OptionData>();

		// Setting the list shows the current option's text.
		public List<OptionData> options
		{
			get { return _options; }
			set
			{
				_options = value;
				RefreshShownValue();
			}
		}

		public UnityEvent<int> onValueChanged { get; set; } = new UnityEvent<int>();
		public Text captionText { get; set; }

		public void AddOptions(List<string> optionTexts)
		{
			foreach (var t in optionTexts) options.Add(new OptionData(t));
			RefreshShownValue();
		}

		// Setting a new value shows the option's text and tells the listeners.
		public int value
		{
			get { return _value; }
			set
			{
				if (options.Count == 0) return;
				value = Mathf.Clamp(value, 0, options.Count - 1);
				if (value == _value) return;
				_value = value;
				RefreshShownValue();
				onValueChanged.Invoke(_value);
			}
		}

		public void RefreshShownValue()
		{
			if (captionText != null) captionText.text = _value < _options.Count ? _options[_value].text : "";
		}
	}
}
