// Stand-in for Unity's UI and event packages: UnityEvent, Button (the host can click it), Text,
// Slider (a changed value raises onValueChanged) and the pointer-event interfaces.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent
	{
		List<UnityAction> mListeners = new List<UnityAction>();
		public void AddListener(UnityAction call) { mListeners.Add(call); }
		public void RemoveListener(UnityAction call) { mListeners.Remove(call); }
		public void RemoveAllListeners() { mListeners.Clear(); }
		public void Invoke() { foreach (UnityAction a in mListeners.ToArray()) a(); }
	}

	public class UnityEvent<T0>
	{
		List<UnityAction<T0>> mListeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { mListeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { mListeners.Remove(call); }
		public void RemoveAllListeners() { mListeners.Clear(); }
		public void Invoke(T0 arg) { foreach (UnityAction<T0> a in mListeners.ToArray()) a(arg); }
	}
}

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public class EventSystem : MonoBehaviour { }
	public class BaseEventData { public BaseEventData(EventSystem eventSystem) { } }
	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
		public Vector2 position { get; set; }
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Text : MonoBehaviour
	{
		public string text { get; set; } = string.Empty;
		public Color color { get; set; } = Color.black;
	}

	public class Button : MonoBehaviour
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
		public bool interactable { get; set; } = true;
	}

	public class Slider : MonoBehaviour
	{
		public class SliderEvent : UnityEvent<float> { }
		float mValue;
		public SliderEvent onValueChanged { get; set; } = new SliderEvent();
		/// <summary>
		/// Changing minValue or maxValue here leaves the stored value as it is, whereas Unity's
		/// Slider re-clamps its value when either bound changes. This stub also has no whole-number
		/// rounding.
		/// </summary>
		public float minValue { get; set; }
		public float maxValue { get; set; } = 1f;
		public float value
		{
			get { return mValue; }
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (v == mValue) return;
				mValue = v;
				onValueChanged.Invoke(v);
			}
		}
	}
}
