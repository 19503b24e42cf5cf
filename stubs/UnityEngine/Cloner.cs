// Part of the stand-in for the Unity engine: Object.Instantiate (copies what Unity's serializer would copy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
   static class Cloner {
      static readonly Assembly s_kEngine = typeof(Object).Assembly;

      internal static Object Clone(Object original, Transform parent, bool bPlace, Vector3 position, Quaternion rotation) {
         Dictionary<object, object> kMap = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
         if (!(original is GameObject) && !(original is Component)) {
            Object o = (Object)CreateDefault(original.GetType());
            CopyFields(original, o, kMap);
            o.name = original.name + "(Clone)";
            if (o is ScriptableObject so) Engine.SendLoadMessages(so);
            return o;
         }

         GameObject kSource = original as GameObject ?? ((Component)original).gameObject;
         GameObject kRoot = CloneTree(kSource, kMap);
         kRoot.name = kSource.name + "(Clone)";
         foreach (KeyValuePair<object, object> kv in new List<KeyValuePair<object, object>>(kMap)) {
            if (kv.Key is Component c) CopyFields(c, kv.Value, kMap);
         }

         Transform t = kRoot.transform;
         if (parent != null) {
            t.m_kParent = parent;
            parent.m_kChildren.Add(t);
         } else if (!bPlace) {
            t.localPosition = kSource.transform.position;
            t.localRotation = kSource.transform.rotation;
         }
         if (bPlace) {
            t.position = position;
            t.rotation = rotation;
         }
         if (kRoot.activeInHierarchy) Engine.ActiveChanged(kRoot, false);
         return (Object)kMap[original];
      }

      static GameObject CloneTree(GameObject src, Dictionary<object, object> kMap) {
         GameObject go = new GameObject(src.name);
         go.m_bActiveSelf = src.m_bActiveSelf;
         go.layer = src.layer;
         kMap[src] = go;
         Transform st = src.transform;
         if (st is RectTransform) go.transform.ReplaceWith(new RectTransform());
         kMap[st] = go.transform;
         foreach (Component c in src.m_kComponents) {
            if (c is Transform || c.m_bDestroyed) continue;
            Component n = (Component)Activator.CreateInstance(c.GetType(), true);
            go.Attach(n);
            kMap[c] = n;
         }
         foreach (Transform child in st.m_kChildren) {
            Transform ct = CloneTree(child.gameObject, kMap).transform;
            ct.m_kParent = go.transform;
            go.transform.m_kChildren.Add(ct);
         }
         return go;
      }

      // Transforms and the stand-in's own components are copied entirely; game scripts as Unity serializes them.
      static void CopyFields(object src, object dst, Dictionary<object, object> kMap) {
         if (src is Transform st) {
            Transform dt = (Transform)dst;
            dt.localPosition = st.localPosition;
            dt.localRotation = st.localRotation;
            dt.localScale = st.localScale;
         }
         if (src is Behaviour b) ((Behaviour)dst).m_bEnabled = b.m_bEnabled;
         for (Type k = src.GetType(); k != null && k != typeof(object) && k != typeof(Object) && k != typeof(Component) && k != typeof(Behaviour) &&
              k != typeof(MonoBehaviour) && k != typeof(ScriptableObject) && k != typeof(Transform); k = k.BaseType) {
            bool bAll = k.Assembly == s_kEngine;
            foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
               if (bAll ? !f.IsDefined(typeof(NonSerializedAttribute), false) : IsSerialized(f)) f.SetValue(dst, CopyValue(f.GetValue(src), kMap, 0));
            }
         }
      }

      static bool IsSerialized(FieldInfo f) {
         return !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType, true);
      }

      static bool IsSerializable(Type t, bool bCollection) {
         if (bCollection && t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), false);
         if (bCollection && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0], false);
         if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
         if (t.Assembly == s_kEngine) return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
         return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericType && !t.IsArray && !typeof(Delegate).IsAssignableFrom(t) &&
            t.Assembly != typeof(object).Assembly && !(t.Namespace ?? "").StartsWith("System");
      }

      static object CopyValue(object v, Dictionary<object, object> kMap, int iDepth) {
         // A null field value stays null in this stub, unlike Unity, whose serializer gives a
         // clone's serialized custom-class, array or List field a new empty instance.
         if (v == null) return null;
         if (v is Object o) return kMap.TryGetValue(o, out object m) ? m : o;
         Type t = v.GetType();
         if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || t.IsValueType && t.Assembly == s_kEngine) return v;
         if (iDepth > 10) return null;
         if (v is Array a) {
            Array r = Array.CreateInstance(t.GetElementType(), a.Length);
            for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), kMap, iDepth + 1), i);
            return r;
         }
         if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
            IList r = (IList)Activator.CreateInstance(t);
            foreach (object e in (IList)v) r.Add(CopyValue(e, kMap, iDepth + 1));
            return r;
         }
         object n = CreateDefault(t);
         for (Type k = t; k != null && k != typeof(object) && k != typeof(ValueType); k = k.BaseType) {
            bool bAll = k.Assembly == s_kEngine;
            foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
               if (bAll ? !f.IsDefined(typeof(NonSerializedAttribute), false) : IsSerialized(f)) f.SetValue(n, CopyValue(f.GetValue(v), kMap, iDepth + 1));
            }
         }
         return n;
      }

      static object CreateDefault(Type t) {
         if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) {
            return Activator.CreateInstance(t, true);
         }
         return RuntimeHelpers.GetUninitializedObject(t);
      }
   }
}
