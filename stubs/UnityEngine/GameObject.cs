// Part of the stand-in for the Unity engine: GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine {
   public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

   public sealed class GameObject : Object {
      internal List<Component> m_kComponents = new List<Component>();
      internal bool m_bActiveSelf = true;

      public GameObject() : this("New Game Object") { }
      public GameObject(string name, params Type[] components) {
         base.name = name;
         Attach(new Transform());
         Engine.s_kObjects.Add(this);
         foreach (Type t in components) AddComponent(t);
      }

      public Transform transform { get { return (Transform)m_kComponents[0]; } }
      public GameObject gameObject { get { return this; } }
      /// <summary>
      /// Any integer is stored in this stub, while Unity logs an error for a layer outside 0 to 31.
      /// </summary>
      public int layer { get; set; }

      public bool activeSelf { get { return m_bActiveSelf; } }
      public bool activeInHierarchy {
         get {
            for (Transform t = transform; t != null; t = t.m_kParent) {
               if (!t.gameObject.m_bActiveSelf) return false;
            }
            return true;
         }
      }

      public void SetActive(bool value) {
         if (m_bActiveSelf == value) return;
         bool bWas = activeInHierarchy;
         m_bActiveSelf = value;
         Engine.ActiveChanged(this, bWas);
      }

      /// <summary>
      /// Compares the whole name only, so a path with slashes never matches here, unlike Unity,
      /// which follows such a path through the hierarchy.
      /// </summary>
      public static GameObject Find(string name) {
         foreach (GameObject go in Engine.s_kObjects) {
            if (go.name == name && go.activeInHierarchy) return go;
         }
         return null;
      }

      internal void Attach(Component c) {
         c.m_kGameObject = this;
         m_kComponents.Add(c);
         if (c is MonoBehaviour mb) Engine.s_kBehaviours.Add(mb);
      }

      public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
      public Component AddComponent(Type componentType) {
         foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true)) {
            foreach (Type t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 }) {
               if (t != null && GetComponent(t) == null) AddComponent(t);
            }
         }
         if (typeof(Transform).IsAssignableFrom(componentType)) {
            if (componentType == typeof(RectTransform) && !(transform is RectTransform)) transform.ReplaceWith(new RectTransform());
            return transform;
         }
         Component c = (Component)Activator.CreateInstance(componentType, true);
         Attach(c);
         if (c is MonoBehaviour mb && activeInHierarchy) Engine.ActivateBehaviour(mb);
         return c;
      }

      public Component GetComponent(Type type) {
         foreach (Component c in m_kComponents) {
            if (type.IsInstanceOfType(c) && !c.m_bDestroyed) return c;
         }
         return null;
      }
      public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
      public T[] GetComponents<T>() {
         List<T> k = new List<T>();
         foreach (Component c in m_kComponents) {
            if (c is T t && !c.m_bDestroyed) k.Add(t);
         }
         return k.ToArray();
      }

      public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
      public T GetComponentInChildren<T>(bool includeInactive) {
         T[] a = GetComponentsInChildren<T>(includeInactive);
         return a.Length > 0 ? a[0] : default(T);
      }
      public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
      public T[] GetComponentsInChildren<T>(bool includeInactive) {
         List<T> k = new List<T>();
         if (includeInactive || activeInHierarchy) CollectInChildren(transform, includeInactive, k);
         return k.ToArray();
      }
      static void CollectInChildren<T>(Transform t, bool includeInactive, List<T> k) {
         foreach (Component c in t.gameObject.m_kComponents) {
            if (c is T tc && !c.m_bDestroyed) k.Add(tc);
         }
         foreach (Transform child in t.m_kChildren) {
            if (includeInactive || child.gameObject.m_bActiveSelf) CollectInChildren(child, includeInactive, k);
         }
      }

      public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
      public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
      public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
      public void SendMessage(string methodName, object value, SendMessageOptions options) {
         bool bReceived = activeInHierarchy && Engine.SendMessage(this, methodName, value);
         if (!bReceived && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
      }

      public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
      public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
      public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
      public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) {
         bool bReceived = false;
         if (activeInHierarchy) {
            foreach (GameObject go in Engine.Subtree(this, false)) {
               if (go.activeInHierarchy && Engine.SendMessage(go, methodName, parameter)) bReceived = true;
            }
         }
         if (!bReceived && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
      }
   }
}
