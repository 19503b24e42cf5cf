// Part of the stand-in for the Unity engine: drawing, animation, particles, sound and the camera keep state and show nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine {
   public class Texture : Object { }
   public class Texture2D : Texture { }
   public class Sprite : Object { }
   public class RuntimeAnimatorController : Object { }

   public class Material : Object {
      public Material() { }
      public Material(Material source) { color = source.color; name = source.name; }
      public Color color { get; set; } = Color.white;
      public Texture mainTexture { get; set; }
   }

   public sealed class MaterialPropertyBlock {
      [NonSerialized] Dictionary<string, object> m_kValues = new Dictionary<string, object>();
      public void SetFloat(string name, float value) { m_kValues[name] = value; }
      public void SetColor(string name, Color value) { m_kValues[name] = value; }
      public float GetFloat(string name) { return m_kValues.TryGetValue(name, out object v) && v is float f ? f : 0f; }
      public Color GetColor(string name) { return m_kValues.TryGetValue(name, out object v) && v is Color c ? c : new Color(0f, 0f, 0f, 0f); }
      public void Clear() { m_kValues.Clear(); }
   }

   public enum SkinQuality { Auto, Bone1, Bone2, Bone4 }

   public class Renderer : Component {
      Material m_kMaterial;
      MaterialPropertyBlock m_kBlock;

      public bool enabled { get; set; } = true;
      public Material sharedMaterial { get { return m_kMaterial; } set { m_kMaterial = value; } }
      public Material material {
         get {
            if (m_kMaterial == null) m_kMaterial = new Material();
            return m_kMaterial;
         }
         set { m_kMaterial = value; }
      }
      public void SetPropertyBlock(MaterialPropertyBlock properties) { m_kBlock = properties; }
      public void GetPropertyBlock(MaterialPropertyBlock dest) { }
   }

   public class MeshRenderer : Renderer { }

   public class SkinnedMeshRenderer : Renderer {
      public SkinQuality quality { get; set; }
   }

   public sealed class TextMesh : Component {
      public string text { get; set; } = "";
      public Color color { get; set; } = Color.white;
   }

   public sealed class AnimationClip : Object {
      // Stand-in: settable, since there are no assets to take it from.
      public float length { get; set; } = 0.25f;
   }

   public sealed class AnimationState {
      internal float m_fStart;

      public AnimationClip clip { get; internal set; }
      public string name { get; set; }
      public float length { get { return clip.length; } }
      public float time { get; set; }
      public float speed { get; set; } = 1f;
      public bool enabled { get; set; }
      public float weight { get; set; }
      public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
   }

   public sealed class Animation : Behaviour {
      [NonSerialized] Dictionary<string, AnimationState> m_kStates = new Dictionary<string, AnimationState>();
      [NonSerialized] AnimationState m_kPlaying;
      List<AnimationClip> m_kClips = new List<AnimationClip>();

      public AnimationClip clip { get; set; }
      public bool playAutomatically { get; set; } = true;

      // Stand-in: every name has a state; its clip is the named clip, else a blank one of that name.
      public AnimationState this[string name] {
         get {
            if (!m_kStates.TryGetValue(name, out AnimationState s)) {
               AnimationClip c = GetClip(name);
               if (c == null) {
                  c = new AnimationClip();
                  c.name = name;
               }
               s = new AnimationState { clip = c, name = name };
               m_kStates[name] = s;
            }
            return s;
         }
      }

      public void AddClip(AnimationClip clip, string newName) {
         m_kClips.Add(clip);
         m_kStates.Remove(newName);
      }
      public AnimationClip GetClip(string name) {
         if (clip != null && clip.name == name) return clip;
         return m_kClips.Find(c => c != null && c.name == name);
      }

      public bool isPlaying { get { return m_kPlaying != null && Time.time - m_kPlaying.m_fStart < m_kPlaying.length; } }
      public bool IsPlaying(string name) { return isPlaying && m_kPlaying.name == name; }

      public bool Play() { return clip != null && Play(clip.name); }
      public bool Play(string animation) {
         m_kPlaying = this[animation];
         m_kPlaying.m_fStart = Time.time;
         m_kPlaying.time = 0f;
         m_kPlaying.enabled = true;
         return true;
      }
      public void Rewind() {
         foreach (AnimationState s in m_kStates.Values) {
            s.time = 0f;
            s.m_fStart = Time.time;
         }
      }
      public void Rewind(string name) { this[name].time = 0f; this[name].m_fStart = Time.time; }
      public void Sample() { }
      public void Stop() {
         if (m_kPlaying != null) m_kPlaying.enabled = false;
         m_kPlaying = null;
      }
   }

   public class Animator : Behaviour {
      [NonSerialized] Dictionary<int, object> m_kParameters = new Dictionary<int, object>();

      public RuntimeAnimatorController runtimeAnimatorController { get; set; }
      public float speed { get; set; } = 1f;
      internal int currentStateHash { get; private set; }

      public static int StringToHash(string name) {
         uint h = 2166136261;
         foreach (char c in name) h = (h ^ c) * 16777619;
         return (int)h;
      }

      public void SetBool(string name, bool value) { m_kParameters[StringToHash(name)] = value; }
      public bool GetBool(string name) { return m_kParameters.TryGetValue(StringToHash(name), out object v) && v is bool b && b; }
      public void SetFloat(string name, float value) { m_kParameters[StringToHash(name)] = value; }
      public void SetInteger(string name, int value) { m_kParameters[StringToHash(name)] = value; }
      public void SetTrigger(string name) { m_kParameters[StringToHash(name)] = true; }
      public void ResetTrigger(string name) { m_kParameters.Remove(StringToHash(name)); }

      public void Play(string stateName) { Play(StringToHash(stateName), -1, float.NegativeInfinity); }
      public void Play(string stateName, int layer) { Play(StringToHash(stateName), layer, float.NegativeInfinity); }
      public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
      public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
      public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }
      public void Play(int stateNameHash, int layer, float normalizedTime) { currentStateHash = stateNameHash; }
      public void CrossFade(string stateName, float normalizedTransitionDuration) { Play(stateName); }
      public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { Play(stateName, layer); }
      public void Update(float deltaTime) { }
      public void Rebind() { }
   }

   public sealed class ParticleSystem : Component {
      public bool isPlaying { get; private set; }
      public bool isStopped { get { return !isPlaying; } }
      public void Play() { isPlaying = true; }
      public void Play(bool withChildren) { isPlaying = true; }
      public void Stop() { isPlaying = false; }
      public void Stop(bool withChildren) { isPlaying = false; }
      public void Clear() { }
      public void Clear(bool withChildren) { }
   }

   public sealed class AudioClip : Object {
      // Stand-in: blank clips last one second.
      public float length { get { return 1f; } }
   }

   public sealed class AudioSource : Behaviour {
      float m_fStart;
      bool m_bPlaying;

      public AudioClip clip { get; set; }
      public float volume { get; set; } = 1f;
      public float pitch { get; set; } = 1f;
      public bool loop { get; set; }
      public bool mute { get; set; }
      public bool playOnAwake { get; set; } = true;
      public bool isPlaying { get { return m_bPlaying && clip != null && (loop || Time.unscaledTime - m_fStart < clip.length); } }

      public void Play() {
         m_bPlaying = true;
         m_fStart = Time.unscaledTime;
      }
      public void Stop() { m_bPlaying = false; }
      public void Pause() { m_bPlaying = false; }
      public void PlayOneShot(AudioClip clip) { }
      public void PlayOneShot(AudioClip clip, float volumeScale) { }
   }

   // Stand-in: a fixed mapping that ignores the camera's transform. World x = (screenX - 640) / 20,
   // world z = (screenY - 360) / 20; rays start at height 50 and point straight down.
   public class Camera : Behaviour {
      public static Camera main {
         get {
            foreach (Camera c in FindObjectsOfType<Camera>()) {
               if (c.enabled) return c;
            }
            return null;
         }
      }

      public float fieldOfView { get; set; } = 60f;

      public Ray ScreenPointToRay(Vector3 pos) {
         return new Ray(new Vector3((pos.x - 640f) / 20f, 50f, (pos.y - 360f) / 20f), Vector3.down);
      }
      public Vector3 WorldToScreenPoint(Vector3 position) {
         return new Vector3(position.x * 20f + 640f, position.z * 20f + 360f, 50f - position.y);
      }
   }
}
