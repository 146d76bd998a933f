// Stand-in for the engine's selectable UI controls: Selectable with its navigation, Button, Toggle, ToggleGroup, Slider, Scrollbar, Dropdown and InputField.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	/// <summary>Where a move from a selectable goes.</summary>
	[Serializable]
	public struct Navigation {
		[Flags]
		public enum Mode {
			None = 0,
			Horizontal = 1,
			Vertical = 2,
			Automatic = 3,
			Explicit = 4
		}

		public Mode mode { get; set; }
		public Selectable selectOnUp { get; set; }
		public Selectable selectOnDown { get; set; }
		public Selectable selectOnLeft { get; set; }
		public Selectable selectOnRight { get; set; }

		internal static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic }; } }
	}

	//--------------------------------------------------------------
	/// <summary>
	/// A control that can be selected and navigated: a move goes to the explicit target, or in
	/// automatic mode to the nearest interactable selectable that lies in that direction.
	/// </summary>
	public class Selectable : UIBehaviour, IMoveHandler {
		private static readonly List<Selectable> s_Selectables = new List<Selectable>();

		[SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
		[SerializeField] private bool m_Interactable = true;

		public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }

		/// <summary>Turning it off drops the selection if this object holds it.</summary>
		public bool interactable {
			get { return m_Interactable; }
			set {
				if (m_Interactable == value) {
					return;
				}
				m_Interactable = value;
				EventSystem es = EventSystem.current;
				if (!value && es != null && es.currentSelectedGameObject == gameObject) {
					es.SetSelectedGameObject(null);
				}
			}
		}

		/// <summary>
		/// The engine also returns false when a parent CanvasGroup blocks interaction, while this
		/// stub looks only at the control's own flag.
		/// </summary>
		public virtual bool IsInteractable() { return m_Interactable; }

		protected override void OnEnable() {
			base.OnEnable();
			s_Selectables.Add(this);
		}

		protected override void OnDisable() {
			s_Selectables.Remove(this);
			base.OnDisable();
		}

		/// <summary>The best selectable from this one's position in world direction dir.</summary>
		private Selectable findSelectable(Vector3 dir) {
			dir = dir.normalized;
			// The engine measures from the point on this control's rect edge in the move direction
			// to the centre of each candidate's rect, while this stub uses transform positions, so
			// large or close controls can rank differently.
			Vector3 pos = transform.position;
			float maxScore = float.NegativeInfinity;
			Selectable bestPick = null;
			s_Selectables.RemoveAll(s => s == null);
			foreach (Selectable sel in s_Selectables) {
				if (sel == this || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) {
					continue;
				}
				Vector3 toSel = sel.transform.position - pos;
				float dot = Vector3.Dot(dir, toSel);
				if (dot <= 0f) {
					continue;
				}
				// Favours near targets straight ahead: the score falls with distance and with angle.
				float score = dot / toSel.sqrMagnitude;
				if (score > maxScore) {
					maxScore = score;
					bestPick = sel;
				}
			}
			return bestPick;
		}

		private Selectable findOnAxis(Selectable explicitTarget, Navigation.Mode axis, Vector3 localDir) {
			if (m_Navigation.mode == Navigation.Mode.Explicit) {
				return explicitTarget;
			}
			if ((m_Navigation.mode & axis) != 0) {
				return findSelectable(transform.rotation * localDir);
			}
			return null;
		}

		public virtual Selectable FindSelectableOnLeft() { return findOnAxis(m_Navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector3.left); }
		public virtual Selectable FindSelectableOnRight() { return findOnAxis(m_Navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right); }
		public virtual Selectable FindSelectableOnUp() { return findOnAxis(m_Navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up); }
		public virtual Selectable FindSelectableOnDown() { return findOnAxis(m_Navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down); }

		/// <summary>Moves the event system's selection to the neighbour in the move's direction.</summary>
		public virtual void OnMove(AxisEventData eventData) {
			Selectable sel = null;
			switch (eventData.moveDir) {
				case MoveDirection.Right: sel = FindSelectableOnRight(); break;
				case MoveDirection.Up: sel = FindSelectableOnUp(); break;
				case MoveDirection.Left: sel = FindSelectableOnLeft(); break;
				case MoveDirection.Down: sel = FindSelectableOnDown(); break;
			}
			if (sel != null && sel.IsActive()) {
				eventData.selectedObject = sel.gameObject;
			}
		}
	}

	//--------------------------------------------------------------
	public class Button : Selectable, ISubmitHandler {
		[Serializable]
		public class ButtonClickedEvent : UnityEvent {}

		[SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		/// <summary>Submit clicks the button while it is active and interactable.</summary>
		public virtual void OnSubmit(BaseEventData eventData) {
			if (!IsActive() || !IsInteractable()) {
				return;
			}
			m_OnClick.Invoke();
		}
	}

	//--------------------------------------------------------------
	public class Toggle : Selectable, ISubmitHandler {
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> {}

		[SerializeField] private ToggleGroup m_Group;
		[SerializeField] private bool m_IsOn;

		public ToggleEvent onValueChanged = new ToggleEvent();

		/// <summary>Setting it on turns the other toggles of the group off; the change is announced.</summary>
		public bool isOn {
			get { return m_IsOn; }
			set {
				if (m_IsOn == value) {
					return;
				}
				m_IsOn = value;
				if (m_Group != null && IsActive()) {
					if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)) {
						m_IsOn = true;
						m_Group.NotifyToggleOn(this);
					}
				}
				onValueChanged.Invoke(m_IsOn);
			}
		}

		public ToggleGroup group {
			get { return m_Group; }
			set { setToggleGroup(value, true); }
		}

		private void setToggleGroup(ToggleGroup newGroup, bool setMemberValue) {
			if (m_Group != null) {
				m_Group.UnregisterToggle(this);
			}
			if (setMemberValue) {
				m_Group = newGroup;
			}
			if (newGroup != null && IsActive()) {
				newGroup.RegisterToggle(this);
				if (m_IsOn) {
					newGroup.NotifyToggleOn(this);
				}
			}
		}

		protected override void OnEnable() {
			base.OnEnable();
			setToggleGroup(m_Group, false);
		}

		protected override void OnDisable() {
			setToggleGroup(null, false);
			base.OnDisable();
		}

		/// <summary>Submit flips the toggle while it is active and interactable.</summary>
		public virtual void OnSubmit(BaseEventData eventData) {
			if (!IsActive() || !IsInteractable()) {
				return;
			}
			isOn = !isOn;
		}
	}

	/// <summary>Keeps at most one of its toggles on.</summary>
	public class ToggleGroup : UIBehaviour {
		[SerializeField] private bool m_AllowSwitchOff;

		[NonSerialized] private readonly List<Toggle> _toggles = new List<Toggle>();

		internal bool allowSwitchOff { get { return m_AllowSwitchOff; } }

		internal void RegisterToggle(Toggle toggle) {
			if (!_toggles.Contains(toggle)) {
				_toggles.Add(toggle);
			}
		}

		internal void UnregisterToggle(Toggle toggle) { _toggles.Remove(toggle); }

		internal bool AnyTogglesOn() { return _toggles.Exists(t => t.isOn); }

		/// <summary>
		/// The engine throws when the toggle is not part of this group, while this stub does no
		/// such check.
		/// </summary>
		internal void NotifyToggleOn(Toggle toggle) {
			foreach (Toggle t in _toggles.ToArray()) {
				if (t != toggle) {
					t.isOn = false;
				}
			}
		}

		public void SetAllTogglesOff() {
			bool oldAllowSwitchOff = m_AllowSwitchOff;
			m_AllowSwitchOff = true;
			foreach (Toggle t in _toggles.ToArray()) {
				t.isOn = false;
			}
			m_AllowSwitchOff = oldAllowSwitchOff;
		}
	}

	//--------------------------------------------------------------
	/// <summary>A value between minValue and maxValue; left and right moves step it, as in the engine.</summary>
	public class Slider : Selectable {
		[Serializable]
		public class SliderEvent : UnityEvent<float> {}

		[SerializeField] private float m_MinValue = 0f;
		[SerializeField] private float m_MaxValue = 1f;
		[SerializeField] private bool m_WholeNumbers;
		[SerializeField] private float m_Value;
		[SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

		public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; set(m_Value); } }

		public float minValue { get { return m_MinValue; } set { m_MinValue = value; set(m_Value); } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; set(m_Value); } }

		public float value {
			get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
			set { set(value); }
		}

		public float normalizedValue {
			get { return Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value); }
			set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
		}

		private float stepSize { get { return m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f; } }

		/// <summary>Clamps (and rounds) the value; a change is announced.</summary>
		private void set(float input) {
			float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			v = m_WholeNumbers ? Mathf.Round(v) : v;
			if (m_Value == v) {
				return;
			}
			m_Value = v;
			m_OnValueChanged.Invoke(v);
		}

		/// <summary>A horizontal slider takes left and right itself.</summary>
		public override Selectable FindSelectableOnLeft() {
			return navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnLeft();
		}

		public override Selectable FindSelectableOnRight() {
			return navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnRight();
		}

		public override void OnMove(AxisEventData eventData) {
			if (!IsActive() || !IsInteractable()) {
				base.OnMove(eventData);
				return;
			}
			// The engine's slider has a direction: only horizontal sliders step on left and right,
			// vertical ones step on up and down, and a reversed slider steps the other way; this
			// stub always acts as a left-to-right slider.
			if (eventData.moveDir == MoveDirection.Left && FindSelectableOnLeft() == null) {
				set(value - stepSize);
			} else if (eventData.moveDir == MoveDirection.Right && FindSelectableOnRight() == null) {
				set(value + stepSize);
			} else {
				base.OnMove(eventData);
			}
		}
	}

	public class Scrollbar : Selectable {
		[SerializeField] private float m_Value;
		[SerializeField] private float m_Size = 0.2f;

		/// <summary>
		/// The engine's Scrollbar announces a change through onValueChanged and can snap to a
		/// number of steps, while this stub only clamps and stores.
		/// </summary>
		public float value { get { return m_Value; } set { m_Value = Mathf.Clamp01(value); } }
		public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
	}

	//--------------------------------------------------------------
	/// <summary>A list of options with one chosen; the caption shows the chosen option's text, a change is announced.</summary>
	public class Dropdown : Selectable {
		[Serializable]
		public class DropdownEvent : UnityEvent<int> {}

		[Serializable]
		public class OptionData {
			[SerializeField] private string m_Text;

			public string text { get { return m_Text; } set { m_Text = value; } }
		}

		[SerializeField] private Text m_CaptionText;
		[SerializeField] private List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] private int m_Value;
		[SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

		[NonSerialized] private bool _shown;

		public List<OptionData> options { get { return m_Options; } set { m_Options = value; } }
		public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public int value {
			get { return m_Value; }
			set {
				if (value == m_Value || m_Options.Count == 0) {
					return;
				}
				m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
				RefreshShownValue();
				m_OnValueChanged.Invoke(m_Value);
			}
		}

		public void RefreshShownValue() {
			if (m_CaptionText != null) {
				m_CaptionText.text = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)].text : string.Empty;
			}
		}

		/// <summary>Opens the option list.</summary>
		public void Show() {
			if (IsActive() && IsInteractable()) {
				// The engine builds the option list from its template as child objects, while this
				// stub only records that it is shown.
				_shown = true;
			}
		}

		public void Hide() { _shown = false; }
	}

	/// <summary>A single line of editable text, shown in its text component; a change is announced, and the end of an edit.</summary>
	public class InputField : Selectable {
		[Serializable]
		public class OnChangeEvent : UnityEvent<string> {}

		[Serializable]
		public class SubmitEvent : UnityEvent<string> {}

		[SerializeField] private Text m_TextComponent;
		[SerializeField] private string m_Text = string.Empty;
		[SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		/// <summary>
		/// Nothing in this stub raises onEndEdit, while the engine raises it when editing ends.
		/// </summary>
		[SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();

		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }

		public string text {
			get { return m_Text; }
			set {
				string old = m_Text;
				// The engine also removes null characters, strips newlines and tabs on a
				// single-line field, and applies the character limit and validation, while this
				// stub stores the value as given, with null stored as empty.
				m_Text = value ?? string.Empty;
				if (m_TextComponent != null) {
					m_TextComponent.text = m_Text;
				}
				if (m_Text != old) {
					m_OnValueChanged.Invoke(m_Text);
				}
			}
		}
	}
}
