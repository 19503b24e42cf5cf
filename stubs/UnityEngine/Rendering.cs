// Part of the stand-in for the Unity engine: drawing, animation, particles, sound and the camera keep state and show nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine {
   public class Texture : Object { }
   public class Sprite : Object { }
   public class RuntimeAnimatorController : Object { }

   public class Material : Object {
      public Material() { }
      public Color color { get; set; } = Color.white;
   }

   public sealed class MaterialPropertyBlock {
      [NonSerialized] Dictionary<string, object> m_kValues = new Dictionary<string, object>();
      public void SetFloat(string name, float value) { m_kValues[name] = value; }
      public void SetColor(string name, Color value) { m_kValues[name] = value; }
   }

   public enum SkinQuality { Auto, Bone1, Bone2, Bone4 }

   public class Renderer : Component {
      Material m_kMaterial;
      MaterialPropertyBlock m_kBlock;

      public bool enabled { get; set; } = true;
      public Material material {
         get {
            if (m_kMaterial == null) m_kMaterial = new Material();
            return m_kMaterial;
         }
         set { m_kMaterial = value; }
      }
      public void SetPropertyBlock(MaterialPropertyBlock properties) { m_kBlock = properties; }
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
   }

   public sealed class Animation : Behaviour {
      [NonSerialized] Dictionary<string, AnimationState> m_kStates = new Dictionary<string, AnimationState>();
      [NonSerialized] AnimationState m_kPlaying;

      public AnimationClip clip { get; set; }

      // Stand-in: every name has a state; its clip is the named clip, else a blank one of that name.
      public AnimationState this[string name] {
         get {
            if (!m_kStates.TryGetValue(name, out AnimationState s)) {
               AnimationClip c = new AnimationClip();
               c.name = name;
               s = new AnimationState { clip = c, name = name };
               m_kStates[name] = s;
            }
            if (clip != null && clip.name == name) s.clip = clip;
            return s;
         }
      }

      public bool isPlaying { get { return m_kPlaying != null && Time.time - m_kPlaying.m_fStart < m_kPlaying.length; } }

      public bool Play() { return clip != null && Play(clip.name); }
      public bool Play(string animation) {
         m_kPlaying = this[animation];
         m_kPlaying.m_fStart = Time.time;
         m_kPlaying.time = 0f;
         return true;
      }
      public void Rewind() {
         foreach (AnimationState s in m_kStates.Values) {
            s.time = 0f;
            s.m_fStart = Time.time;
         }
      }
      /// <summary>
      /// Does nothing in this stub, unlike Unity, which applies the current animation states to the
      /// object.
      /// </summary>
      public void Sample() { }
      public void Stop() { m_kPlaying = null; }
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

      public void Play(string stateName) { Play(StringToHash(stateName), -1, float.NegativeInfinity); }
      public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
      /// <summary>
      /// Ignores layer and normalizedTime here and only records the hash, where Unity starts the
      /// state on that layer at that point.
      /// </summary>
      public void Play(int stateNameHash, int layer, float normalizedTime) { currentStateHash = stateNameHash; }
      /// <summary>
      /// Switches at once with no blend, unlike Unity, which fades over the given share of the
      /// state's length.
      /// </summary>
      public void CrossFade(string stateName, float normalizedTransitionDuration) { Play(stateName); }
      /// <summary>
      /// Empty here, so nothing advances; in Unity this evaluates the controller by deltaTime.
      /// </summary>
      public void Update(float deltaTime) { }
   }

   public sealed class ParticleSystem : Component {
      public bool isPlaying { get; private set; }
      public void Play() { isPlaying = true; }
      public void Stop() { isPlaying = false; }
      /// <summary>
      /// Empty, since this stub holds no particles; Unity removes all live particles.
      /// </summary>
      public void Clear() { }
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
      public bool isPlaying { get { return m_bPlaying && clip != null && (loop || Time.unscaledTime - m_fStart < clip.length); } }

      public void Play() {
         m_bPlaying = true;
         m_fStart = Time.unscaledTime;
      }
      public void Stop() { m_bPlaying = false; }
      /// <summary>
      /// Plays nothing here, unlike Unity, which plays the clip once through this source.
      /// </summary>
      public void PlayOneShot(AudioClip clip) { }
      public void PlayOneShot(AudioClip clip, float volumeScale) { }
   }

   // Stand-in: a fixed mapping that ignores the camera's transform. World x = (screenX - 640) / 20,
   // world z = (screenY - 360) / 20; rays start at height 50 and point straight down.
   public class Camera : Behaviour {
      public Ray ScreenPointToRay(Vector3 pos) {
         return new Ray(new Vector3((pos.x - 640f) / 20f, 50f, (pos.y - 360f) / 20f), Vector3.down);
      }
      public Vector3 WorldToScreenPoint(Vector3 position) {
         return new Vector3(position.x * 20f + 640f, position.z * 20f + 360f, 50f - position.y);
      }
   }
}
