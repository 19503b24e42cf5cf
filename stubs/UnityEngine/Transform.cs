// Part of the stand-in for the Unity engine: Transform and RectTransform.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
   public class Transform : Component, IEnumerable {
      internal Transform m_kParent;
      internal List<Transform> m_kChildren = new List<Transform>();
      Vector3 m_kLocalPosition;
      Quaternion m_kLocalRotation = Quaternion.identity;
      Vector3 m_kLocalScale = Vector3.one;

      public Vector3 localPosition { get { return m_kLocalPosition; } set { m_kLocalPosition = value; } }
      public Quaternion localRotation { get { return m_kLocalRotation; } set { m_kLocalRotation = value; } }
      public Vector3 localScale { get { return m_kLocalScale; } set { m_kLocalScale = value; } }

      public Vector3 position {
         get { return m_kParent == null ? m_kLocalPosition : m_kParent.TransformPoint(m_kLocalPosition); }
         set { m_kLocalPosition = m_kParent == null ? value : m_kParent.InverseTransformPoint(value); }
      }
      public Quaternion rotation {
         get { return m_kParent == null ? m_kLocalRotation : m_kParent.rotation * m_kLocalRotation; }
         set { m_kLocalRotation = m_kParent == null ? value : Quaternion.Inverse(m_kParent.rotation) * value; }
      }
      public Vector3 lossyScale { get { return m_kParent == null ? m_kLocalScale : Vector3.Scale(m_kParent.lossyScale, m_kLocalScale); } }

      public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

      public Vector3 TransformPoint(Vector3 p) {
         Vector3 v = m_kLocalPosition + m_kLocalRotation * Vector3.Scale(m_kLocalScale, p);
         return m_kParent == null ? v : m_kParent.TransformPoint(v);
      }
      public Vector3 InverseTransformPoint(Vector3 p) {
         if (m_kParent != null) p = m_kParent.InverseTransformPoint(p);
         Vector3 v = Quaternion.Inverse(m_kLocalRotation) * (p - m_kLocalPosition);
         return new Vector3(Div(v.x, m_kLocalScale.x), Div(v.y, m_kLocalScale.y), Div(v.z, m_kLocalScale.z));
      }
      static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

      public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
         Vector3 d = worldPosition - position;
         if (d.sqrMagnitude > 1E-10f) rotation = Quaternion.LookRotation(d, worldUp);
      }

      public Transform parent { get { return m_kParent; } set { SetParent(value, true); } }

      // Unity's parent setter keeps the world position, rotation and scale.
      internal void SetParent(Transform p, bool worldPositionStays) {
         if (ReferenceEquals(p, m_kParent)) return;
         Vector3 kPos = position;
         Quaternion kRot = rotation;
         Vector3 kScale = lossyScale;
         bool bWas = gameObject.activeInHierarchy;
         if (m_kParent != null) m_kParent.m_kChildren.Remove(this);
         m_kParent = p;
         if (p != null) p.m_kChildren.Add(this);
         if (worldPositionStays) {
            position = kPos;
            rotation = kRot;
            if (p != null) {
               Vector3 s = p.lossyScale;
               kScale = new Vector3(Div(kScale.x, s.x), Div(kScale.y, s.y), Div(kScale.z, s.z));
            }
            m_kLocalScale = kScale;
         }
         Engine.ActiveChanged(gameObject, bWas);
      }

      public int childCount { get { return m_kChildren.Count; } }
      public Transform GetChild(int index) { return m_kChildren[index]; }

      public Transform Find(string n) {
         Transform t = this;
         foreach (string strPart in n.Split('/')) {
            Transform kFound = null;
            foreach (Transform c in t.m_kChildren) {
               if (c.name == strPart) { kFound = c; break; }
            }
            if (kFound == null) return null;
            t = kFound;
         }
         return t;
      }

      public IEnumerator GetEnumerator() { return m_kChildren.ToArray().GetEnumerator(); }

      // RectTransform replaces the plain Transform of its GameObject, keeping its place in the hierarchy.
      internal void ReplaceWith(Transform t) {
         t.m_kLocalPosition = m_kLocalPosition;
         t.m_kLocalRotation = m_kLocalRotation;
         t.m_kLocalScale = m_kLocalScale;
         t.m_kParent = m_kParent;
         t.m_kChildren = m_kChildren;
         t.m_kGameObject = m_kGameObject;
         if (m_kParent != null) m_kParent.m_kChildren[m_kParent.m_kChildren.IndexOf(this)] = t;
         foreach (Transform c in m_kChildren) c.m_kParent = t;
         m_kGameObject.m_kComponents[0] = t;
         m_kChildren = new List<Transform>();
         m_bDestroyed = true;
      }
   }

   public sealed class RectTransform : Transform {
      public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
      /// <summary>
      /// Only stored in this stub and never moves position, unlike Unity, where it places the pivot
      /// relative to the anchors.
      /// </summary>
      public Vector2 anchoredPosition { get; set; }
   }
}
