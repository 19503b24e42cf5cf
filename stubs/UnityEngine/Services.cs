// Part of the stand-in for the Unity engine: Time, Input, Screen, Application, Debug, PlayerPrefs, Resources, enums and attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine {
   public static class Time {

      public static float time { get; private set; }
      public static float deltaTime { get; private set; }
      public static float unscaledTime { get; private set; }
      public static float unscaledDeltaTime { get; private set; }
      public static float timeScale { get; set; } = 1f;
      public static int frameCount { get; private set; }

      internal static void Advance(float dt) {
         frameCount++;
         unscaledDeltaTime = dt;
         unscaledTime += dt;
         deltaTime = dt * timeScale;
         time += deltaTime;
      }

      internal static void Reset() {
         time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
         timeScale = 1f;
         frameCount = 0;
      }
   }

   public enum KeyCode {
      None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
      Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
      A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
      UpArrow = 273, DownArrow, RightArrow, LeftArrow,
      Mouse0 = 323, Mouse1, Mouse2
   }

   public static class Input {
      static Vector3 s_kMousePosition;
      static readonly bool[] s_bHeld = new bool[3], s_bDown = new bool[3], s_bUp = new bool[3];
      static readonly HashSet<KeyCode> s_kKeysDown = new HashSet<KeyCode>();

      public static Vector3 mousePosition { get { return s_kMousePosition; } }
      public static bool GetMouseButton(int button) { return s_bHeld[button]; }
      public static bool GetMouseButtonDown(int button) { return s_bDown[button]; }
      public static bool GetMouseButtonUp(int button) { return s_bUp[button]; }
      public static bool GetKeyDown(KeyCode key) { return s_kKeysDown.Contains(key); }

      // Stand-in only: set by the start (or a test) between frames.
      public static void SetMousePosition(Vector3 position) { s_kMousePosition = position; }
      public static void SetMouseButton(int button, bool held) {
         if (s_bHeld[button] == held) return;
         s_bHeld[button] = held;
         if (held) s_bDown[button] = true;
         else s_bUp[button] = true;
      }
      public static void PressKey(KeyCode key) { s_kKeysDown.Add(key); }

      internal static void EndFrame() {
         Array.Clear(s_bDown);
         Array.Clear(s_bUp);
         s_kKeysDown.Clear();
      }

      internal static void Reset() {
         EndFrame();
         Array.Clear(s_bHeld);
         s_kMousePosition = Vector3.zero;
      }
   }

   public static class SleepTimeout {
      public const int NeverSleep = -1;
      public const int SystemSetting = -2;
   }

   public static class Screen {
      /// <summary>
      /// Fixed at 1280 by 720 in this stub; Unity reports the real window or screen size.
      /// </summary>
      public static int width { get { return 1280; } }
      public static int height { get { return 720; } }
      public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
   }

   public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

   public static class Application {
      /// <summary>
      /// Always the local network here, unlike Unity, which reports the device's real network
      /// state.
      /// </summary>
      public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
      /// <summary>
      /// Only raises Engine.QuitRequested; Unity ends the player itself.
      /// </summary>
      public static void Quit() { Engine.QuitRequested = true; }
   }

   public static class Debug {
      static readonly object s_kLock = new object();

      // Stand-in only: where the log goes, and how many errors and warnings were logged since the last Engine.Reset.
      public static TextWriter Output { get; set; } = Console.Error;
      public static int ErrorCount { get; set; }
      public static int WarningCount { get; set; }

      static void Write(string strPrefix, object message) {
         lock (s_kLock) {
            Output.WriteLine(strPrefix + (message == null ? "Null" : message.ToString()));
            Output.Flush();
         }
      }

      public static void Log(object message) { Write("", message); }
      public static void LogWarning(object message) { lock (s_kLock) WarningCount++; Write("Warning: ", message); }
      public static void LogError(object message) { lock (s_kLock) ErrorCount++; Write("Error: ", message); }
      public static void LogException(Exception exception) {
         lock (s_kLock) ErrorCount++;
         Write("Exception: ", exception);
      }
      /// <summary>
      /// Draws nothing, unlike Unity, which shows the line in the Scene view for duration seconds.
      /// </summary>
      public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
   }

   // Kept in a text file, one "<s|i|f> <key> <value>" a line (tab-separated, with \\, \t, \n, \r escaped).
   public static class PlayerPrefs {
      static readonly object s_kLock = new object();
      static Dictionary<string, (char, string)> s_kValues;
      static string s_strLoadedPath;

      // Stand-in only.
      public static string StoragePath { get; set; } = "PlayerPrefs.txt";

      static Dictionary<string, (char, string)> Values {
         get {
            if (s_kValues == null || s_strLoadedPath != StoragePath) {
               s_strLoadedPath = StoragePath;
               s_kValues = new Dictionary<string, (char, string)>();
               if (File.Exists(s_strLoadedPath)) {
                  foreach (string strLine in File.ReadAllLines(s_strLoadedPath)) {
                     string[] a = strLine.Split('\t');
                     if (a.Length == 3 && a[0].Length == 1) s_kValues[Unescape(a[1])] = (a[0][0], Unescape(a[2]));
                  }
               }
            }
            return s_kValues;
         }
      }

      static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
      static string Unescape(string s) {
         StringBuilder b = new StringBuilder();
         for (int i = 0; i < s.Length; i++) {
            if (s[i] != '\\' || i + 1 == s.Length) { b.Append(s[i]); continue; }
            char c = s[++i];
            b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
         }
         return b.ToString();
      }

      static void Set(string key, char type, string value) { lock (s_kLock) Values[key] = (type, value); }
      static string Get(string key, char type) {
         lock (s_kLock) return Values.TryGetValue(key, out (char, string) v) && v.Item1 == type ? v.Item2 : null;
      }

      public static void SetString(string key, string value) { Set(key, 's', value); }
      public static void SetInt(string key, int value) { Set(key, 'i', value.ToString(CultureInfo.InvariantCulture)); }
      public static void SetFloat(string key, float value) { Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture)); }
      public static string GetString(string key) { return GetString(key, ""); }
      public static string GetString(string key, string defaultValue) { return Get(key, 's') ?? defaultValue; }
      public static int GetInt(string key) { return GetInt(key, 0); }
      public static int GetInt(string key, int defaultValue) {
         string s = Get(key, 'i');
         return s == null ? defaultValue : int.Parse(s, CultureInfo.InvariantCulture);
      }
      public static float GetFloat(string key) { return GetFloat(key, 0f); }
      public static float GetFloat(string key, float defaultValue) {
         string s = Get(key, 'f');
         return s == null ? defaultValue : float.Parse(s, CultureInfo.InvariantCulture);
      }
      public static bool HasKey(string key) { lock (s_kLock) return Values.ContainsKey(key); }
      public static void DeleteKey(string key) { lock (s_kLock) Values.Remove(key); }
      public static void DeleteAll() { lock (s_kLock) Values.Clear(); }

      public static void Save() {
         lock (s_kLock) {
            List<string> k = new List<string>();
            foreach (KeyValuePair<string, (char, string)> kv in Values) k.Add(kv.Value.Item1 + "\t" + Escape(kv.Key) + "\t" + Escape(kv.Value.Item2));
            File.WriteAllLines(s_strLoadedPath, k);
         }
      }
   }

   public static class Resources {
      // Stand-in: there are no assets, so this returns a blank asset named after the last path segment.
      public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
      public static Object Load(string path) { return Load(path, typeof(Object)); }
      /// <summary>
      /// Never returns null here; Unity gives null when no resource lies at the path.
      /// </summary>
      public static Object Load(string path, Type systemTypeInstance) {
         Object o = (Object)Activator.CreateInstance(systemTypeInstance, true);
         o.name = path.Substring(path.LastIndexOf('/') + 1);
         return o;
      }
      /// <summary>
      /// Unloads nothing and hands back a new AsyncOperation, where Unity frees assets that nothing
      /// references.
      /// </summary>
      public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
   }

   [AttributeUsage(AttributeTargets.Field)]
   public sealed class SerializeField : Attribute { }

   [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
   public sealed class RequireComponent : Attribute {
      public Type m_Type0, m_Type1, m_Type2;
      public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
      public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
      public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) {
         m_Type0 = requiredComponent;
         m_Type1 = requiredComponent2;
         m_Type2 = requiredComponent3;
      }
   }
}
