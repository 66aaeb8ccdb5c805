// Stand-in for UnityEngine.UI selectables (Button, Toggle, Slider, Scrollbar, InputField): they hold their values and raise their events.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public enum Transition
		{
			None,
			ColorTint,
			SpriteSwap,
			Animation
		}

		Image m_Image;

		public bool interactable { get; set; } = true;

		public Transition transition { get; set; } = Transition.ColorTint;

		// A prefab's selectable draws through the Image on its own object.
		public Image image
		{
			get
			{
				if (m_Image == null)
					m_Image = GetComponent<Image>() ?? gameObject.AddComponent<Image>();
				return m_Image;
			}
			set { m_Image = value; }
		}
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		public ToggleEvent onValueChanged = new ToggleEvent();

		bool m_IsOn;

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value)
					return;
				m_IsOn = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class Slider : Selectable
	{
		float m_MinValue;
		float m_MaxValue = 1f;
		float m_Value;

		public float minValue
		{
			get { return m_MinValue; }
			set { m_MinValue = value; this.value = m_Value; }
		}

		public float maxValue
		{
			get { return m_MaxValue; }
			set { m_MaxValue = value; this.value = m_Value; }
		}

		// As Unity: the value stays within minValue..maxValue.
		public virtual float value
		{
			get { return m_Value; }
			// Unity's Slider also raises onValueChanged when the value changes; this stub has no
			// such event.
			set { m_Value = Mathf.Clamp(value, m_MinValue, m_MaxValue); }
		}
	}

	public class Scrollbar : Selectable
	{
		float m_Value;

		public float value
		{
			get { return m_Value; }
			set { m_Value = Mathf.Clamp01(value); }
		}
	}

	public class InputField : Selectable
	{
		string m_Text = string.Empty;

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}
	}
}
