// Part of the stand-in for the Unity engine: UnityEngine.UI components (state only, nothing is drawn).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
   public abstract class Graphic : UIBehaviour {
      public virtual Color color { get; set; } = Color.white;
   }

   public abstract class MaskableGraphic : Graphic { }

   public class Text : MaskableGraphic {
      public virtual string text { get; set; } = "";
   }

   public class Image : MaskableGraphic {
      public Sprite sprite { get; set; }
      public float fillAmount { get; set; } = 1f;
      public bool preserveAspect { get; set; }
   }

   public class Selectable : UIBehaviour {
      public bool interactable { get; set; } = true;
      /// <summary>
      /// Selects nothing here, unlike Unity, which makes this the event system's selected object.
      /// </summary>
      public virtual void Select() { }
   }

   public class Button : Selectable {
      [System.Serializable]
      public class ButtonClickedEvent : UnityEvent { }

      public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
   }

   public class InputField : Selectable {
      public string text { get; set; } = "";
   }

   public class ScrollRect : UIBehaviour {
      public float verticalNormalizedPosition { get; set; }
      public float horizontalNormalizedPosition { get; set; }
   }
}
