// Part of the stand-in for the Unity engine: Component, Behaviour, MonoBehaviour and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
   public class Component : Object {
      internal GameObject m_kGameObject;

      public GameObject gameObject { get { return m_kGameObject; } }
      public Transform transform { get { return m_kGameObject.transform; } }
      public override string name { get { return m_kGameObject.name; } set { m_kGameObject.name = value; } }

      public Component GetComponent(Type type) { return m_kGameObject.GetComponent(type); }
      public T GetComponent<T>() { return m_kGameObject.GetComponent<T>(); }
      public T[] GetComponents<T>() { return m_kGameObject.GetComponents<T>(); }
      public T GetComponentInChildren<T>() { return m_kGameObject.GetComponentInChildren<T>(false); }
      public T GetComponentInChildren<T>(bool includeInactive) { return m_kGameObject.GetComponentInChildren<T>(includeInactive); }
      public T[] GetComponentsInChildren<T>() { return m_kGameObject.GetComponentsInChildren<T>(false); }
      public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_kGameObject.GetComponentsInChildren<T>(includeInactive); }

      public void SendMessage(string methodName) { m_kGameObject.SendMessage(methodName); }
      public void SendMessage(string methodName, object value) { m_kGameObject.SendMessage(methodName, value); }
      public void SendMessage(string methodName, SendMessageOptions options) { m_kGameObject.SendMessage(methodName, options); }
      public void SendMessage(string methodName, object value, SendMessageOptions options) { m_kGameObject.SendMessage(methodName, value, options); }
      public void BroadcastMessage(string methodName) { m_kGameObject.BroadcastMessage(methodName); }
      public void BroadcastMessage(string methodName, SendMessageOptions options) { m_kGameObject.BroadcastMessage(methodName, options); }
      public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { m_kGameObject.BroadcastMessage(methodName, parameter, options); }
   }

   public class Behaviour : Component {
      internal bool m_bEnabled = true;

      public bool enabled {
         get { return m_bEnabled; }
         set {
            if (m_bEnabled == value) return;
            m_bEnabled = value;
            if (this is MonoBehaviour mb && m_kGameObject.activeInHierarchy) {
               if (value) Engine.ActivateBehaviour(mb);
               else Engine.DeactivateBehaviour(mb, false);
            }
         }
      }
      public bool isActiveAndEnabled { get { return m_bEnabled && m_kGameObject.activeInHierarchy; } }
   }

   public class MonoBehaviour : Behaviour {
      internal bool m_bAwoken;
      internal bool m_bOnEnabled;
      internal bool m_bStarted;
      internal List<Coroutine> m_kCoroutines = new List<Coroutine>();

      public Coroutine StartCoroutine(IEnumerator routine) {
         if (!m_kGameObject.activeInHierarchy) {
            Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
            return null;
         }
         Coroutine c = new Coroutine(this, routine);
         m_kCoroutines.Add(c);
         Engine.s_kCoroutines.Add(c);
         Engine.Step(c);
         return c;
      }

      public void StopCoroutine(Coroutine routine) {
         if (routine != null) Engine.Finish(routine);
      }

      public static void print(object message) { Debug.Log(message); }
   }

   public class YieldInstruction { }

   public sealed class Coroutine : YieldInstruction {
      internal enum Wait { NextFrame, Seconds, EndOfFrame, Other }

      internal MonoBehaviour m_kOwner;
      internal IEnumerator m_kRoutine;
      internal bool m_bDone;
      internal Wait m_eWait;
      internal int m_iFrame;
      internal long m_iStamp;
      internal float m_fUntil;
      internal Coroutine m_kOther;

      internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_kOwner = owner; m_kRoutine = routine; }
   }

   public sealed class WaitForSeconds : YieldInstruction {
      internal float m_Seconds;
      public WaitForSeconds(float seconds) { m_Seconds = seconds; }
   }

   public sealed class WaitForEndOfFrame : YieldInstruction { }

   public class AsyncOperation : YieldInstruction {
      /// <summary>
      /// This stub always reports the operation as done at full progress, unlike Unity, which
      /// reports false and a partial progress until the operation has finished.
      /// </summary>
      public bool isDone { get { return true; } }
      public float progress { get { return 1f; } }
   }
}
