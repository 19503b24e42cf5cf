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

		// Press and release are registered in code, so the EventTrigger needs no entries set in
		// the inspector.
		EventTrigger.Entry _kEntry = new EventTrigger.Entry();
		_kEntry.eventID = EventTriggerType.PointerDown;
		EventTrigger.TriggerEvent _kEvent = new EventTrigger.TriggerEvent();
		_kEvent.AddListener(this.OnPressed);
		_kEntry.callback = _kEvent;
		m_Trigger.triggers.Add(_kEntry);

		EventTrigger.Entry _kEntryRelease = new EventTrigger.Entry();
		_kEntryRelease.eventID = EventTriggerType.PointerUp;
		EventTrigger.TriggerEvent _kEventRelease = new EventTrigger.TriggerEvent();
		_kEventRelease.AddListener(this.OnReleased);
		_kEntryRelease.callback = _kEventRelease;
		m_Trigger.triggers.Add(_kEntryRelease);
	}

	private void OnEnable()
	{
		if (m_Anim != null)
		{
			// Resets to the start of the pressed clip so a button re-enabled mid-animation does
			// not show a stale pose.
			m_Anim.clip = m_Anim["Pressed@"].clip;
			GameUtils.Reset(m_Anim);
			m_Anim.Rewind();
		}
	}

	bool pressed = false;
	Vector2 pressedPos = Vector2.zero;
	float size;
	
	private void OnPressed(BaseEventData kData)
	{
		// Ignores repeated PointerDown while a press is in progress so the press point and
		// animation are not restarted.
		if (pressed)
			return;

		m_Anim.clip = m_Anim["Pressed@"].clip;
		GameUtils.Reset(m_Anim);
		m_Anim.Rewind();

		GameUtils.Reset(m_Anim);

		// Half the diagonal of the rect, used by Update as the drag radius that cancels a press.
		size = this.GetComponent<RectTransform>().sizeDelta.magnitude / 2.0f;
		m_Anim.Rewind();
		m_Anim.Play("Pressed@");

		pressedPos = ((PointerEventData)kData).position;

		pressed = true;
	}

	private void OnReleased(BaseEventData kData)
	{
		if (!pressed)
			return;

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
			// Treats dragging the pointer further than half the button's diagonal from the press
			// point as a release; the null argument suppresses the click sound.
			if (Vector2.Distance(pressedPos, (Vector2)Input.mousePosition) > size)
			{
				OnReleased(null);
			}
		}
	}
}
