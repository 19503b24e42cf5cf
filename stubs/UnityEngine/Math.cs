// Part of the stand-in for the Unity engine: Mathf, vectors, Quaternion, Color, Random, Ray, Plane, LayerMask.
using System;
using System.Globalization;

namespace UnityEngine {
   public static class Mathf {
      public const float PI = (float)Math.PI;
      public const float Deg2Rad = PI / 180f;
      public const float Rad2Deg = 180f / PI;
      public static readonly float Epsilon = float.Epsilon;

      public static float Abs(float f) { return Math.Abs(f); }
      public static float Min(float a, float b) { return a < b ? a : b; }
      public static float Max(float a, float b) { return a > b ? a : b; }
      public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
      public static float Acos(float f) { return (float)Math.Acos(f); }
      public static float Round(float f) { return (float)Math.Round(f); }
      public static int RoundToInt(float f) { return (int)Math.Round(f); }
      public static float Sign(float f) { return f >= 0f ? 1f : -1f; }
      public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
      public static int Clamp(int value, int min, int max) { return value < min ? min : value > max ? max : value; }
      public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }
      public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
      public static float MoveTowards(float current, float target, float maxDelta) {
         if (Abs(target - current) <= maxDelta) return target;
         return current + Sign(target - current) * maxDelta;
      }
      public static bool Approximately(float a, float b) {
         return Abs(b - a) < Max(1E-06f * Max(Abs(a), Abs(b)), Epsilon * 8f);
      }
   }

   public struct Vector2 : IEquatable<Vector2> {
      public float x;
      public float y;

      public Vector2(float x, float y) { this.x = x; this.y = y; }

      public static Vector2 zero { get { return new Vector2(0f, 0f); } }

      public float sqrMagnitude { get { return x * x + y * y; } }
      public float magnitude { get { return Mathf.Sqrt(sqrMagnitude); } }

      public static float Distance(Vector2 a, Vector2 b) { return (a - b).magnitude; }

      public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
      public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
      public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
      public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }
      public static bool operator ==(Vector2 a, Vector2 b) { return (a - b).sqrMagnitude < 9.99999944E-11f; }
      public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
      public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
      public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }

      public bool Equals(Vector2 o) { return x == o.x && y == o.y; }
      public override bool Equals(object o) { return o is Vector2 v && Equals(v); }
      public override int GetHashCode() { return HashCode.Combine(x, y); }
      public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y); }
   }

   public struct Vector3 : IEquatable<Vector3> {
      public float x;
      public float y;
      public float z;

      public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

      public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
      public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
      public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
      public static Vector3 down { get { return new Vector3(0f, -1f, 0f); } }
      public static Vector3 left { get { return new Vector3(-1f, 0f, 0f); } }
      public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
      public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
      public static Vector3 back { get { return new Vector3(0f, 0f, -1f); } }

      public float sqrMagnitude { get { return x * x + y * y + z * z; } }
      public float magnitude { get { return Mathf.Sqrt(sqrMagnitude); } }
      public Vector3 normalized { get { float m = magnitude; return m > 1E-05f ? this / m : zero; } }

      public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }
      public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
      public static Vector3 Cross(Vector3 a, Vector3 b) {
         return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
      }
      public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
      public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }
      public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta) {
         Vector3 d = target - current;
         float m = d.magnitude;
         if (m <= maxDistanceDelta || m == 0f) return target;
         return current + d / m * maxDistanceDelta;
      }

      public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
      public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
      public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
      public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
      public static Vector3 operator *(float d, Vector3 a) { return new Vector3(a.x * d, a.y * d, a.z * d); }
      public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
      public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).sqrMagnitude < 9.99999944E-11f; }
      public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

      public bool Equals(Vector3 o) { return x == o.x && y == o.y && z == o.z; }
      public override bool Equals(object o) { return o is Vector3 v && Equals(v); }
      public override int GetHashCode() { return HashCode.Combine(x, y, z); }
      public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z); }
   }

   public struct Quaternion : IEquatable<Quaternion> {
      public float x;
      public float y;
      public float z;
      public float w;

      public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

      public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

      public static Quaternion operator *(Quaternion a, Quaternion b) {
         return new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
      }

      public static Vector3 operator *(Quaternion q, Vector3 v) {
         float x2 = q.x * 2f, y2 = q.y * 2f, z2 = q.z * 2f;
         float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2;
         float xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
         float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
         return new Vector3(
            (1f - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
            (xy + wz) * v.x + (1f - (xx + zz)) * v.y + (yz - wx) * v.z,
            (xz - wy) * v.x + (yz + wx) * v.y + (1f - (xx + yy)) * v.z);
      }

      public static bool operator ==(Quaternion a, Quaternion b) { return Dot(a, b) > 0.999999f; }
      public static bool operator !=(Quaternion a, Quaternion b) { return !(a == b); }

      public static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }
      public static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

      public static Quaternion AngleAxis(float angle, Vector3 axis) {
         axis = axis.normalized;
         float h = angle * Mathf.Deg2Rad * 0.5f, s = (float)Math.Sin(h);
         return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(h));
      }

      // Unity applies z, then x, then y.
      public static Quaternion Euler(float x, float y, float z) {
         return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
      }
      public static Quaternion Euler(Vector3 e) { return Euler(e.x, e.y, e.z); }

      public static Quaternion LookRotation(Vector3 forward) { return LookRotation(forward, Vector3.up); }
      public static Quaternion LookRotation(Vector3 forward, Vector3 up) {
         // A zero forward gives identity silently in this stub, while Unity also gives identity
         // but logs that the viewing vector is zero.
         if (forward.sqrMagnitude < 1E-10f) return identity;
         Vector3 f = forward.normalized;
         Vector3 r = Vector3.Cross(up, f);
         if (r.sqrMagnitude < 1E-10f) return FromToRotation(Vector3.forward, f);
         r = r.normalized;
         Vector3 u = Vector3.Cross(f, r);
         // rotation matrix columns: r, u, f
         float m00 = r.x, m01 = u.x, m02 = f.x;
         float m10 = r.y, m11 = u.y, m12 = f.y;
         float m20 = r.z, m21 = u.z, m22 = f.z;
         float trace = m00 + m11 + m22;
         Quaternion q;
         if (trace > 0f) {
            float s = Mathf.Sqrt(trace + 1f) * 2f;
            q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
         } else if (m00 > m11 && m00 > m22) {
            float s = Mathf.Sqrt(1f + m00 - m11 - m22) * 2f;
            q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
         } else if (m11 > m22) {
            float s = Mathf.Sqrt(1f + m11 - m00 - m22) * 2f;
            q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
         } else {
            float s = Mathf.Sqrt(1f + m22 - m00 - m11) * 2f;
            q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
         }
         return Normalize(q);
      }

      public static Quaternion FromToRotation(Vector3 from, Vector3 to) {
         from = from.normalized;
         to = to.normalized;
         float d = Vector3.Dot(from, to);
         if (d < -0.999999f) {
            Vector3 axis = Vector3.Cross(Vector3.right, from);
            if (axis.sqrMagnitude < 1E-06f) axis = Vector3.Cross(Vector3.up, from);
            return AngleAxis(180f, axis);
         }
         Vector3 c = Vector3.Cross(from, to);
         return Normalize(new Quaternion(c.x, c.y, c.z, 1f + d));
      }

      public static float Angle(Quaternion a, Quaternion b) {
         float d = Mathf.Min(Mathf.Abs(Dot(a, b)), 1f);
         return d > 0.999999f ? 0f : Mathf.Acos(d) * 2f * Mathf.Rad2Deg;
      }

      public static Quaternion Lerp(Quaternion a, Quaternion b, float t) { return LerpUnclamped(a, b, Mathf.Clamp01(t)); }
      static Quaternion LerpUnclamped(Quaternion a, Quaternion b, float t) {
         if (Dot(a, b) < 0f) b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
         return Normalize(new Quaternion(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t));
      }

      public static Quaternion Slerp(Quaternion a, Quaternion b, float t) { return SlerpUnclamped(a, b, Mathf.Clamp01(t)); }
      static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t) {
         float d = Dot(a, b);
         if (d < 0f) { b = new Quaternion(-b.x, -b.y, -b.z, -b.w); d = -d; }
         if (d > 0.9995f) return LerpUnclamped(a, b, t);
         float th = (float)Math.Acos(d), s = (float)Math.Sin(th);
         float wa = (float)Math.Sin((1f - t) * th) / s, wb = (float)Math.Sin(t * th) / s;
         return Normalize(new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb));
      }

      public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta) {
         float angle = Angle(from, to);
         if (angle == 0f) return to;
         return SlerpUnclamped(from, to, Mathf.Min(1f, maxDegreesDelta / angle));
      }

      static Quaternion Normalize(Quaternion q) {
         float m = Mathf.Sqrt(Dot(q, q));
         return m < Mathf.Epsilon ? identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
      }

      public bool Equals(Quaternion o) { return x == o.x && y == o.y && z == o.z && w == o.w; }
      public override bool Equals(object o) { return o is Quaternion q && Equals(q); }
      public override int GetHashCode() { return HashCode.Combine(x, y, z, w); }
      public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w); }
   }

   public struct Color : IEquatable<Color> {
      public float r;
      public float g;
      public float b;
      public float a;

      public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
      public Color(float r, float g, float b) : this(r, g, b, 1f) { }

      public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
      public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
      public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
      public static Color blue { get { return new Color(0f, 0f, 1f, 1f); } }
      public static Color cyan { get { return new Color(0f, 1f, 1f, 1f); } }
      public static Color magenta { get { return new Color(1f, 0f, 1f, 1f); } }

      /// <summary>
      /// Compares the four channels exactly in this stub, while Unity converts both colors to
      /// Vector4 and counts them as equal within a small tolerance.
      /// </summary>
      public static bool operator ==(Color x, Color y) { return x.Equals(y); }
      public static bool operator !=(Color x, Color y) { return !x.Equals(y); }
      public bool Equals(Color o) { return r == o.r && g == o.g && b == o.b && a == o.a; }
      public override bool Equals(object o) { return o is Color c && Equals(c); }
      public override int GetHashCode() { return HashCode.Combine(r, g, b, a); }
      public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
   }

   public static class Random {
      static System.Random s_kRandom = new System.Random();


      // [0, 1], both ends included, as Unity's.
      public static float value { get { lock (s_kRandom) return s_kRandom.Next(0, 16777217) / 16777216f; } }

      public static float Range(float minInclusive, float maxInclusive) { return minInclusive + (maxInclusive - minInclusive) * value; }

      public static int Range(int minInclusive, int maxExclusive) {
         if (minInclusive == maxExclusive) return minInclusive;
         lock (s_kRandom) {
            return minInclusive < maxExclusive ? s_kRandom.Next(minInclusive, maxExclusive) : s_kRandom.Next(maxExclusive + 1, minInclusive + 1);
         }
      }
   }

   public struct Ray {
      Vector3 m_kOrigin;
      Vector3 m_kDirection;

      public Ray(Vector3 origin, Vector3 direction) { m_kOrigin = origin; m_kDirection = direction.normalized; }

      public Vector3 origin { get { return m_kOrigin; } set { m_kOrigin = value; } }
      public Vector3 direction { get { return m_kDirection; } set { m_kDirection = value.normalized; } }
      public Vector3 GetPoint(float distance) { return m_kOrigin + m_kDirection * distance; }
      public override string ToString() { return "Origin: " + m_kOrigin + ", Dir: " + m_kDirection; }
   }

   public struct Plane {
      Vector3 m_kNormal;
      float m_fDistance;

      public Plane(Vector3 inNormal, Vector3 inPoint) {
         m_kNormal = inNormal.normalized;
         m_fDistance = -Vector3.Dot(m_kNormal, inPoint);
      }

      public Vector3 normal { get { return m_kNormal; } set { m_kNormal = value; } }
      public float distance { get { return m_fDistance; } set { m_fDistance = value; } }

      public bool Raycast(Ray ray, out float enter) {
         float vdot = Vector3.Dot(ray.direction, m_kNormal);
         float ndot = -Vector3.Dot(ray.origin, m_kNormal) - m_fDistance;
         if (Mathf.Approximately(vdot, 0f)) {
            enter = 0f;
            return false;
         }
         enter = ndot / vdot;
         return enter > 0f;
      }
   }

   public struct LayerMask {
      int m_Mask;

      public int value { get { return m_Mask; } set { m_Mask = value; } }
      public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
      public static implicit operator LayerMask(int i) { LayerMask m; m.m_Mask = i; return m; }
   }
}
