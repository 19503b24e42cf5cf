/*
 * Drives a pressed/released animation on a UI element from pointer input. Awake registers
 * pointer-down and pointer-up listeners on the required EventTrigger. A press plays the "Pressed@"
 * clip and records where the pointer went down. A release, or the pointer moving too far from that
 * point, plays "Released@". The pressed flag, press position and cancel radius are shared between
 * the handlers and Update, so a release only acts after a matching press.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(EventTrigger))]
[RequireComponent(typeof(Animation))]
[RequireComponent(typeof(RectTransform))]
public class UIButtonAnim : MonoBehaviour
{
	private EventTrigger m_Trigger;
	private Animation m_Anim;

	private void Awake()
	{
		m_Anim = GetComponent<Animation>();

		m_Trigger = GetComponent<EventTrigger>();

		// Entries are built at runtime and appended to any already configured on the EventTrigger,
		// so both sets fire.
		EventTrigger.Entry kEntryPress = new EventTrigger.Entry();
		kEntryPress.eventID = EventTriggerType.PointerDown;
		EventTrigger.TriggerEvent kEventPress = new EventTrigger.TriggerEvent();
		kEventPress.AddListener(this.OnPressed);
		kEntryPress.callback = kEventPress;
		m_Trigger.triggers.Add(kEntryPress);

		EventTrigger.Entry kEntryRelease = new EventTrigger.Entry();
		kEntryRelease.eventID = EventTriggerType.PointerUp;
		EventTrigger.TriggerEvent kEventRelease = new EventTrigger.TriggerEvent();
		kEventRelease.AddListener(this.OnReleased);
		kEntryRelease.callback = kEventRelease;
		m_Trigger.triggers.Add(kEntryRelease);
	}

	/// <summary>
	/// Puts the pressed clip back at its start whenever the object is enabled again.
	/// </summary>
	private void OnEnable()
	{
		if (m_Anim != null)
		{
			m_Anim.clip = m_Anim["Pressed@"].clip;
			GameUtils.Reset(m_Anim);
			m_Anim.Rewind();
		}
	}

	/// <summary>
	/// True between an accepted press and its release; it blocks a second press and any release
	/// without a press.
	/// </summary>
	bool pressed = false;
	Vector2 pressedPos = Vector2.zero;
	float cancelRadius;
	
	private void OnPressed(BaseEventData kData)
	{
		if (pressed)
			return;

		m_Anim.clip = m_Anim["Pressed@"].clip;
		GameUtils.Reset(m_Anim);
		m_Anim.Rewind();

		GameUtils.Reset(m_Anim);

		// Half the diagonal of the rect's size, for example a 200x100 button gives about 223.6 / 2
		// = 111.8 units of allowed drift.
		cancelRadius = this.GetComponent<RectTransform>().sizeDelta.magnitude / 2.0f;
		m_Anim.Rewind();
		m_Anim.Play("Pressed@");

		// Pointer-down data carries the screen position that Update measures drift against.
		pressedPos = ((PointerEventData)kData).position;

		pressed = true;
	}

	private void OnReleased(BaseEventData kData)
	{
		if (!pressed)
			return;

		// A null argument marks a cancel coming from Update, so no click sound plays for a
		// drag-off.
		if (kData != null)
			GameAudioManager.Instance.PlaySound("click");

		m_Anim.clip = m_Anim["Released@"].clip;
		GameUtils.Reset(m_Anim);
		m_Anim.Rewind();
		m_Anim.Play("Released@");

		pressed = false;
	}

	private void Update()
	{
		if (pressed)
		{
			// Once the pointer leaves the cancel radius, the button plays its release animation
			// without the click sound, even while still held.
			if (Vector2.Distance(pressedPos, (Vector2)Input.mousePosition) > cancelRadius)
			{
				OnReleased(null);
			}
		}
	}
}
