// Part of the stand-in for the Unity engine: UnityEngine.EventSystems (no UI is under the pointer here).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems {
   public abstract class UIBehaviour : MonoBehaviour {
      public virtual bool IsActive() { return isActiveAndEnabled; }
   }

   public class EventSystem : UIBehaviour {
      static EventSystem s_kCurrent;

      // Created on demand, so it is never null.
      public static EventSystem current {
         get {
            if (s_kCurrent == null) s_kCurrent = new GameObject("EventSystem").AddComponent<EventSystem>();
            return s_kCurrent;
         }
         set { s_kCurrent = value; }
      }

      /// <summary>
      /// Only empties the list in this stub, unlike Unity, which fills it with hits from the active
      /// raycasters.
      /// </summary>
      public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { raycastResults.Clear(); }

      void OnEnable() { s_kCurrent = this; }
   }

   public class BaseEventData {
      /// <summary>
      /// The argument is dropped in this stub, while Unity keeps it for the event's selection and
      /// input-module properties.
      /// </summary>
      public BaseEventData(EventSystem eventSystem) { }
   }

   public class PointerEventData : BaseEventData {
      public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
      public Vector2 position { get; set; }
   }

   public struct RaycastResult {
      public GameObject gameObject { get; set; }
   }

   public enum EventTriggerType {
      PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll, UpdateSelected, Select, Deselect, Move,
      InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel
   }

   public class EventTrigger : MonoBehaviour {
      [Serializable]
      public class TriggerEvent : UnityEvent<BaseEventData> { }

      [Serializable]
      public class Entry {
         public EventTriggerType eventID = EventTriggerType.PointerClick;
         public TriggerEvent callback = new TriggerEvent();
      }

      [SerializeField] List<Entry> m_Delegates;

      public List<Entry> triggers {
         get {
            if (m_Delegates == null) m_Delegates = new List<Entry>();
            return m_Delegates;
         }
         set { m_Delegates = value; }
      }

      void Execute(EventTriggerType id, BaseEventData eventData) {
         foreach (Entry e in triggers.ToArray()) {
            if (e.eventID == id && e.callback != null) e.callback.Invoke(eventData);
         }
      }

      public virtual void OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
      public virtual void OnPointerUp(PointerEventData eventData) { Execute(EventTriggerType.PointerUp, eventData); }
   }
}
