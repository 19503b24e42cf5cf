// Part of the stand-in for the Unity engine: the player loop (stand-in-only Engine hooks) and message dispatch.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
   public static class Engine {
      internal static List<GameObject> s_kObjects = new List<GameObject>();
      internal static List<MonoBehaviour> s_kBehaviours = new List<MonoBehaviour>();
      internal static List<Coroutine> s_kCoroutines = new List<Coroutine>();
      internal static List<KeyValuePair<Object, float>> s_kPendingDestroy = new List<KeyValuePair<Object, float>>();
      static long s_iStamp;

      public static bool QuitRequested { get; set; }

      public static void Frame(float deltaTime) {
         Time.Advance(deltaTime);
         Physics.Step();

         foreach (MonoBehaviour mb in s_kBehaviours.ToArray()) {
            if (mb.m_bOnEnabled && !mb.m_bStarted && !mb.m_bDestroyed) {
               mb.m_bStarted = true;
               object r = Call(mb, Messages.Of(mb.GetType()).Start, null);
               if (r is IEnumerator e && mb.m_kGameObject.activeInHierarchy) mb.StartCoroutine(e);
            }
         }
         foreach (MonoBehaviour mb in s_kBehaviours.ToArray()) {
            if (mb.m_bOnEnabled && mb.m_bStarted && !mb.m_bDestroyed) Call(mb, Messages.Of(mb.GetType()).Update, null);
         }
         foreach (Coroutine c in s_kCoroutines.ToArray()) {
            if (c.m_bDone || c.m_iFrame >= Time.frameCount) continue;
            if (c.m_eWait == Coroutine.Wait.NextFrame || c.m_eWait == Coroutine.Wait.Seconds && Time.time >= c.m_fUntil ||
                c.m_eWait == Coroutine.Wait.Other && (c.m_kOther == null || c.m_kOther.m_bDone)) {
               Step(c);
            }
         }
         foreach (MonoBehaviour mb in s_kBehaviours.ToArray()) {
            if (mb.m_bOnEnabled && mb.m_bStarted && !mb.m_bDestroyed) Call(mb, Messages.Of(mb.GetType()).LateUpdate, null);
         }
         long iStamp = ++s_iStamp;
         foreach (Coroutine c in s_kCoroutines.ToArray()) {
            if (!c.m_bDone && c.m_eWait == Coroutine.Wait.EndOfFrame && c.m_iStamp < iStamp) Step(c);
         }
         s_kCoroutines.RemoveAll(c => c.m_bDone);

         List<KeyValuePair<Object, float>> kDue = s_kPendingDestroy.FindAll(kv => kv.Value <= Time.time);
         s_kPendingDestroy.RemoveAll(kv => kv.Value <= Time.time);
         foreach (KeyValuePair<Object, float> kv in kDue) DestroyNow(kv.Key);
         Input.EndFrame();
      }

      public static void Reset() {
         foreach (GameObject go in s_kObjects.ToArray()) {
            if (go.transform.m_kParent == null && go != null) DestroyNow(go);
         }
         s_kObjects.Clear();
         s_kBehaviours.Clear();
         s_kCoroutines.Clear();
         s_kPendingDestroy.Clear();
         Physics.s_kContacts.Clear();
         Time.Reset();
         Input.Reset();
         Debug.ErrorCount = 0;
         Debug.WarningCount = 0;
         QuitRequested = false;
      }

      public static void ApplicationPause(bool pause) { Broadcast("OnApplicationPause", pause); }

      public static void ApplicationQuit() {
         Broadcast("OnApplicationQuit", null);
         PlayerPrefs.Save();
      }

      static void Broadcast(string strMessage, object arg) {
         foreach (MonoBehaviour mb in s_kBehaviours.ToArray()) {
            if (!mb.m_bDestroyed && mb.m_bAwoken && mb.m_kGameObject.activeInHierarchy) SendMessageTo(mb, strMessage, arg);
         }
      }

      // ---- activation ----

      internal static List<GameObject> Subtree(GameObject root, bool onlyActiveSelf) {
         List<GameObject> k = new List<GameObject>();
         AddSubtree(root.transform, onlyActiveSelf, k);
         return k;
      }
      static void AddSubtree(Transform t, bool onlyActiveSelf, List<GameObject> k) {
         k.Add(t.gameObject);
         foreach (Transform c in t.m_kChildren) {
            if (!onlyActiveSelf || c.gameObject.m_bActiveSelf) AddSubtree(c, onlyActiveSelf, k);
         }
      }

      internal static void ActiveChanged(GameObject go, bool bWasActive) {
         bool bNow = go.activeInHierarchy;
         if (bNow == bWasActive) return;
         foreach (GameObject o in Subtree(go, true)) {
            foreach (Component c in o.m_kComponents.ToArray()) {
               if (!(c is MonoBehaviour mb) || mb.m_bDestroyed) continue;
               if (bNow && o.activeInHierarchy) ActivateBehaviour(mb);
               else if (!bNow) DeactivateBehaviour(mb, true);
            }
         }
      }

      internal static void ActivateBehaviour(MonoBehaviour mb) {
         if (!mb.m_bAwoken) {
            mb.m_bAwoken = true;
            Call(mb, Messages.Of(mb.GetType()).Awake, null);
         }
         if (mb.m_bEnabled && !mb.m_bOnEnabled && !mb.m_bDestroyed && mb.m_kGameObject.activeInHierarchy) {
            mb.m_bOnEnabled = true;
            Call(mb, Messages.Of(mb.GetType()).OnEnable, null);
         }
      }

      internal static void DeactivateBehaviour(MonoBehaviour mb, bool bStopCoroutines) {
         if (bStopCoroutines) {
            foreach (Coroutine c in mb.m_kCoroutines.ToArray()) Finish(c);
         }
         if (mb.m_bOnEnabled) {
            mb.m_bOnEnabled = false;
            Call(mb, Messages.Of(mb.GetType()).OnDisable, null);
         }
      }

      // ---- destruction ----

      internal static void DestroyNow(Object obj) {
         if (obj.m_bDestroyed) return;
         if (obj is GameObject go) {
            List<GameObject> kAll = Subtree(go, false);
            foreach (GameObject o in kAll) {
               foreach (Component c in o.m_kComponents.ToArray()) {
                  if (c is MonoBehaviour mb) DeactivateBehaviour(mb, true);
               }
            }
            foreach (GameObject o in kAll) {
               foreach (Component c in o.m_kComponents.ToArray()) {
                  if (c is MonoBehaviour mb && mb.m_bAwoken) Call(mb, Messages.Of(mb.GetType()).OnDestroy, null);
               }
            }
            Transform t = go.transform;
            if (t.m_kParent != null) t.m_kParent.m_kChildren.Remove(t);
            foreach (GameObject o in kAll) {
               foreach (Component c in o.m_kComponents) {
                  c.m_bDestroyed = true;
                  if (c is MonoBehaviour mb) s_kBehaviours.Remove(mb);
               }
               o.m_bDestroyed = true;
               s_kObjects.Remove(o);
            }
         } else if (obj is Component comp) {
            if (comp is MonoBehaviour mb) {
               DeactivateBehaviour(mb, true);
               if (mb.m_bAwoken) Call(mb, Messages.Of(mb.GetType()).OnDestroy, null);
               s_kBehaviours.Remove(mb);
            }
            comp.m_kGameObject.m_kComponents.Remove(comp);
            comp.m_bDestroyed = true;
         } else {
            // Other objects, ScriptableObjects among them, are only flagged destroyed in this
            // stub, unlike Unity, which also sends a destroyed ScriptableObject OnDisable and
            // OnDestroy.
            obj.m_bDestroyed = true;
         }
      }

      // ---- coroutines ----

      internal static void Step(Coroutine c) {
         if (c.m_bDone) return;
         bool bMore;
         try {
            bMore = c.m_kRoutine.MoveNext();
         } catch (Exception ex) {
            Debug.LogException(ex);
            bMore = false;
         }
         if (c.m_bDone) return;
         if (!bMore) {
            Finish(c);
            return;
         }
         object y = c.m_kRoutine.Current;
         c.m_iFrame = Time.frameCount;
         c.m_iStamp = ++s_iStamp;
         c.m_kOther = null;
         if (y is WaitForSeconds w) {
            c.m_eWait = Coroutine.Wait.Seconds;
            c.m_fUntil = Time.time + w.m_Seconds;
         } else if (y is WaitForEndOfFrame) {
            c.m_eWait = Coroutine.Wait.EndOfFrame;
         } else if (y is Coroutine other) {
            c.m_eWait = Coroutine.Wait.Other;
            c.m_kOther = other;
         } else {
            // Any other yielded value, such as null, an AsyncOperation or an IEnumerator, just
            // resumes the routine on the next frame in this stub, unlike Unity, which runs a
            // yielded IEnumerator as a nested coroutine and resumes only after it ends.
            c.m_eWait = Coroutine.Wait.NextFrame;
         }
      }

      internal static void Finish(Coroutine c) {
         c.m_bDone = true;
         c.m_kOwner.m_kCoroutines.Remove(c);
      }

      // ---- messages ----

      internal static object Call(object target, MethodInfo m, object[] args) {
         if (m == null) return null;
         try {
            return m.Invoke(target, args);
         } catch (TargetInvocationException ex) {
            Debug.LogException(ex.InnerException);
         } catch (Exception ex) {
            Debug.LogException(ex);
         }
         return null;
      }

      internal static void SendLoadMessages(ScriptableObject o) {
         SendMessageTo(o, "Awake", null);
         SendMessageTo(o, "OnEnable", null);
      }

      internal static bool SendMessage(GameObject go, string strMethod, object arg) {
         bool bReceived = false;
         foreach (Component c in go.m_kComponents.ToArray()) {
            if (c is MonoBehaviour && !c.m_bDestroyed && SendMessageTo(c, strMethod, arg)) bReceived = true;
         }
         return bReceived;
      }

      internal static bool SendMessageTo(object target, string strMethod, object arg) {
         MethodInfo kNoArg = null;
         foreach (MethodInfo m in Messages.Find(target.GetType(), strMethod)) {
            ParameterInfo[] p = m.GetParameters();
            if (p.Length == 1 && arg != null && p[0].ParameterType.IsInstanceOfType(arg)) {
               Call(target, m, new object[] { arg });
               return true;
            }
            if (p.Length == 0 && kNoArg == null) kNoArg = m;
         }
         if (kNoArg == null) return false;
         Call(target, kNoArg, null);
         return true;
      }

      internal sealed class Messages {
         static readonly Dictionary<Type, Messages> s_kByType = new Dictionary<Type, Messages>();
         static readonly Dictionary<(Type, string), MethodInfo[]> s_kByName = new Dictionary<(Type, string), MethodInfo[]>();

         public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnTriggerEnter, OnTriggerStay, OnTriggerExit;

         public static Messages Of(Type t) {
            lock (s_kByType) {
               if (!s_kByType.TryGetValue(t, out Messages m)) {
                  m = new Messages {
                     Awake = NoArg(t, "Awake"), OnEnable = NoArg(t, "OnEnable"), Start = NoArg(t, "Start"), Update = NoArg(t, "Update"),
                     LateUpdate = NoArg(t, "LateUpdate"), OnDisable = NoArg(t, "OnDisable"), OnDestroy = NoArg(t, "OnDestroy"),
                     OnTriggerEnter = OneArg(t, "OnTriggerEnter"), OnTriggerStay = OneArg(t, "OnTriggerStay"), OnTriggerExit = OneArg(t, "OnTriggerExit")
                  };
                  s_kByType[t] = m;
               }
               return m;
            }
         }

         static MethodInfo NoArg(Type t, string n) { return Array.Find(Find(t, n), m => m.GetParameters().Length == 0); }
         static MethodInfo OneArg(Type t, string n) { return Array.Find(Find(t, n), m => m.GetParameters().Length == 1); }

         // Methods of that name declared on the type or its bases below MonoBehaviour/ScriptableObject, most derived first.
         public static MethodInfo[] Find(Type t, string n) {
            lock (s_kByName) {
               if (!s_kByName.TryGetValue((t, n), out MethodInfo[] a)) {
                  List<MethodInfo> k = new List<MethodInfo>();
                  for (Type b = t; b != null && b != typeof(MonoBehaviour) && b != typeof(ScriptableObject) && b != typeof(object); b = b.BaseType) {
                     foreach (MethodInfo m in b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        if (m.Name == n && !m.IsGenericMethodDefinition && !k.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition())) k.Add(m);
                     }
                  }
                  a = k.ToArray();
                  s_kByName[(t, n)] = a;
               }
               return a;
            }
         }
      }
   }
}
