// Part of the stand-in for the Unity engine: UnityEngine.Events.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
   public delegate void UnityAction();
   public delegate void UnityAction<T0>(T0 arg0);

   // Listeners added in code are not serialized, so an Instantiate clone starts without them (as in Unity).
   [Serializable]
   public class UnityEvent {
      [NonSerialized] List<UnityAction> m_kCalls = new List<UnityAction>();

      public void AddListener(UnityAction call) { m_kCalls.Add(call); }
      public void Invoke() {
         foreach (UnityAction a in m_kCalls.ToArray()) a();
      }
   }

   [Serializable]
   public class UnityEvent<T0> {
      [NonSerialized] List<UnityAction<T0>> m_kCalls = new List<UnityAction<T0>>();

      public void AddListener(UnityAction<T0> call) { m_kCalls.Add(call); }
      public void Invoke(T0 arg0) {
         foreach (UnityAction<T0> a in m_kCalls.ToArray()) a(arg0);
      }
   }
}
