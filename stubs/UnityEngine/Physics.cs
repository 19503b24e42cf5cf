// Part of the stand-in for the Unity engine: colliders as plain shapes, raycasts, overlaps and trigger callbacks.
using System.Collections.Generic;

namespace UnityEngine {
   public abstract class Collider : Component {
      public bool enabled { get; set; } = true;
      public bool isTrigger { get; set; }

      internal abstract Vector3 ClosestPoint(Vector3 position);
      internal abstract bool RayDistance(Vector3 origin, Vector3 dir, out float distance);
   }

   public class SphereCollider : Collider {
      public Vector3 center { get; set; }
      public float radius { get; set; } = 0.5f;

      internal Vector3 WorldCenter { get { return transform.TransformPoint(center); } }
      internal float WorldRadius {
         get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); }
      }

      internal override Vector3 ClosestPoint(Vector3 p) {
         Vector3 c = WorldCenter, d = p - c;
         float r = WorldRadius;
         return d.sqrMagnitude <= r * r ? p : c + d.normalized * r;
      }

      // A ray starting inside misses, as in Unity.
      internal override bool RayDistance(Vector3 o, Vector3 dir, out float distance) {
         Vector3 m = o - WorldCenter;
         float r = WorldRadius, b = Vector3.Dot(m, dir), cc = m.sqrMagnitude - r * r, disc = b * b - cc;
         distance = 0f;
         if (cc <= 0f || b > 0f || disc < 0f) return false;
         distance = -b - Mathf.Sqrt(disc);
         return true;
      }
   }

   // World-axis-aligned box around the transform position (rotation is ignored).
   public class BoxCollider : Collider {
      public Vector3 center { get; set; }
      public Vector3 size { get; set; } = Vector3.one;

      internal Vector3 Min { get { return WorldCenter - HalfSize; } }
      internal Vector3 Max { get { return WorldCenter + HalfSize; } }
      Vector3 WorldCenter { get { return transform.position + Vector3.Scale(transform.lossyScale, center); } }
      Vector3 HalfSize {
         get { Vector3 s = Vector3.Scale(transform.lossyScale, size) * 0.5f; return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)); }
      }

      internal override Vector3 ClosestPoint(Vector3 p) {
         Vector3 a = Min, b = Max;
         return new Vector3(Mathf.Clamp(p.x, a.x, b.x), Mathf.Clamp(p.y, a.y, b.y), Mathf.Clamp(p.z, a.z, b.z));
      }

      internal override bool RayDistance(Vector3 o, Vector3 dir, out float distance) {
         Vector3 a = Min, b = Max;
         float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
         distance = 0f;
         for (int i = 0; i < 3; i++) {
            float fO = i == 0 ? o.x : i == 1 ? o.y : o.z, fD = i == 0 ? dir.x : i == 1 ? dir.y : dir.z;
            float fA = i == 0 ? a.x : i == 1 ? a.y : a.z, fB = i == 0 ? b.x : i == 1 ? b.y : b.z;
            if (Mathf.Abs(fD) < 1E-12f) {
               if (fO < fA || fO > fB) return false;
               continue;
            }
            float t1 = (fA - fO) / fD, t2 = (fB - fO) / fD;
            if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
            if (t1 > tMin) tMin = t1;
            if (t2 < tMax) tMax = t2;
            if (tMin > tMax) return false;
         }
         if (tMin < 0f) return false;
         distance = tMin;
         return true;
      }
   }

   public class Rigidbody : Component {
      public Vector3 velocity { get; set; }
      public bool useGravity { get; set; } = true;
      /// <summary>
      /// Setting this moves the transform at once in this stub, while in Unity the transform
      /// follows only after the next physics step.
      /// </summary>
      public Vector3 position { get { return transform.position; } set { transform.position = value; } }
   }

   public struct RaycastHit {
      internal Collider m_kCollider;

      public Collider collider { get { return m_kCollider; } }
      /// <summary>
      /// Always the collider's own transform here, while Unity gives the transform of the attached
      /// Rigidbody when there is one.
      /// </summary>
      public Transform transform { get { return m_kCollider == null ? null : m_kCollider.transform; } }
      public Vector3 point { get; set; }
      public float distance { get; set; }
   }

   public static class Physics {
      public const int AllLayers = -1;

      internal static HashSet<(Collider, Collider)> s_kContacts = new HashSet<(Collider, Collider)>();

      static List<Collider> Colliders(int layerMask) {
         List<Collider> k = new List<Collider>();
         foreach (GameObject go in Engine.s_kObjects) {
            if ((layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy) continue;
            foreach (Component c in go.m_kComponents) {
               if (c is Collider col && col.enabled && !col.m_bDestroyed) k.Add(col);
            }
         }
         return k;
      }

      public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) {
         return Raycast(origin, direction, out RaycastHit h, maxDistance, layerMask);
      }
      public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) {
         return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
      }

      public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) {
         hitInfo = new RaycastHit();
         Vector3 dir = direction.normalized;
         if (dir == Vector3.zero) return false;
         bool bHit = false;
         foreach (Collider c in Colliders(layerMask)) {
            if (c.RayDistance(origin, dir, out float d) && d <= maxDistance && (!bHit || d < hitInfo.distance)) {
               bHit = true;
               hitInfo = new RaycastHit { m_kCollider = c, point = origin + dir * d, distance = d };
            }
         }
         return bHit;
      }

      public static Collider[] OverlapSphere(Vector3 position, float radius) { return OverlapSphere(position, radius, AllLayers); }
      public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) {
         List<Collider> k = new List<Collider>();
         foreach (Collider c in Colliders(layerMask)) {
            if ((c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius) k.Add(c);
         }
         return k.ToArray();
      }

      static bool Overlap(Collider a, Collider b) {
         if (a is SphereCollider sa) return (b.ClosestPoint(sa.WorldCenter) - sa.WorldCenter).sqrMagnitude < sa.WorldRadius * sa.WorldRadius;
         if (b is SphereCollider) return Overlap(b, a);
         BoxCollider ba = (BoxCollider)a, bb = (BoxCollider)b;
         Vector3 a0 = ba.Min, a1 = ba.Max, b0 = bb.Min, b1 = bb.Max;
         return a0.x < b1.x && b0.x < a1.x && a0.y < b1.y && b0.y < a1.y && a0.z < b1.z && b0.z < a1.z;
      }

      // Each frame: OnTriggerEnter on the first overlapping step, OnTriggerStay on every step, OnTriggerExit on separation.
      internal static void Step() {
         List<Collider> k = Colliders(AllLayers);
         HashSet<(Collider, Collider)> kNow = new HashSet<(Collider, Collider)>();
         for (int i = 0; i < k.Count; i++) {
            for (int j = i + 1; j < k.Count; j++) {
               Collider a = k[i], b = k[j];
               // Pairs qualify with no Rigidbody at all in this stub, unlike Unity, which raises
               // trigger messages only when at least one of the two colliders has a Rigidbody.
               if ((a.isTrigger || b.isTrigger) && !ReferenceEquals(a.gameObject, b.gameObject) && Overlap(a, b)) kNow.Add((a, b));
            }
         }
         HashSet<(Collider, Collider)> kOld = s_kContacts;
         s_kContacts = kNow;
         foreach ((Collider a, Collider b) in kNow) {
            string strMessage = kOld.Remove((a, b)) ? "OnTriggerStay" : "OnTriggerEnter";
            Send(a, b, strMessage);
            Send(b, a, strMessage);
         }
         foreach ((Collider a, Collider b) in kOld) {
            if (a != null && b != null && a.enabled && b.enabled && a.gameObject.activeInHierarchy && b.gameObject.activeInHierarchy) {
               Send(a, b, "OnTriggerExit");
               Send(b, a, "OnTriggerExit");
            }
         }
      }

      // Sent to every MonoBehaviour of the collider's GameObject, enabled or not, as Unity does.
      static void Send(Collider kTo, Collider kOther, string strMessage) {
         if (kTo == null || kOther == null) return;
         foreach (Component c in kTo.gameObject.m_kComponents.ToArray()) {
            if (!(c is MonoBehaviour mb) || mb.m_bDestroyed) continue;
            Engine.Messages m = Engine.Messages.Of(mb.GetType());
            Engine.Call(mb, strMessage == "OnTriggerEnter" ? m.OnTriggerEnter : strMessage == "OnTriggerStay" ? m.OnTriggerStay : m.OnTriggerExit, new object[] { kOther });
         }
      }
   }
}
