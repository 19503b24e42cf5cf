// Part of the stand-in for the Unity engine: UnityEngine.Object and ScriptableObject.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine {
   public class Object {
      static int s_iNextId;
      readonly int m_iId = Interlocked.Increment(ref s_iNextId);
      internal volatile bool m_bDestroyed;
      string m_strName = "";

      public virtual string name { get { return m_strName; } set { m_strName = value; } }

      public int GetInstanceID() { return m_iId; }

      static bool IsNull(Object o) { return (object)o == null || o.m_bDestroyed; }

      public static bool operator ==(Object x, Object y) {
         bool xn = IsNull(x), yn = IsNull(y);
         if (xn || yn) return xn && yn;
         return ReferenceEquals(x, y);
      }
      public static bool operator !=(Object x, Object y) { return !(x == y); }
      public static implicit operator bool(Object o) { return !IsNull(o); }

      public override bool Equals(object other) {
         if (other != null && !(other is Object)) return false;
         return this == (Object)other;
      }
      public override int GetHashCode() { return m_iId; }
      public override string ToString() { return name + " (" + GetType().FullName + ")"; }

      public static void Destroy(Object obj) { Destroy(obj, 0f); }
      public static void Destroy(Object obj, float t) {
         if (obj is Transform) {
            RefuseTransform(obj);
            return;
         }
         if (!IsNull(obj)) Engine.s_kPendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
      }
      public static void DestroyImmediate(Object obj) {
         if (obj is Transform) {
            RefuseTransform(obj);
            return;
         }
         if (!IsNull(obj)) Engine.DestroyNow(obj);
      }
      static void RefuseTransform(Object obj) {
         Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead. Destroying the transform component is not allowed.");
      }

      public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, false, Vector3.zero, Quaternion.identity); }
      public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, false, Vector3.zero, Quaternion.identity); }
      public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Clone(original, null, true, position, rotation); }

      public static T[] FindObjectsOfType<T>() where T : Object {
         List<T> kResult = new List<T>();
         foreach (GameObject go in Engine.s_kObjects.ToArray()) {
            if (!go.activeInHierarchy) continue;
            if (go is T t) kResult.Add(t);
            foreach (Component c in go.m_kComponents) {
               if (c is T tc) kResult.Add(tc);
            }
         }
         return kResult.ToArray();
      }
   }

   public class ScriptableObject : Object {
      public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
      public static ScriptableObject CreateInstance(Type type) {
         ScriptableObject o = (ScriptableObject)Activator.CreateInstance(type, true);
         Engine.SendLoadMessages(o);
         return o;
      }
   }
}
