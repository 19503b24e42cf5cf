// Part of the stand-in for the Unity engine: UnityEngine.Advertisements, the ad service (an ad is always ready and finishes at once).
using System;

namespace UnityEngine.Advertisements {
   public enum ShowResult { Failed, Skipped, Finished }

   public class ShowOptions {
      public Action<ShowResult> resultCallback { get; set; }
      public string gamerSid { get; set; }
   }

   public static class Advertisement {
      public static bool isInitialized { get { return true; } }
      public static bool isSupported { get { return true; } }
      public static void Initialize(string gameId) { }
      public static void Initialize(string gameId, bool testMode) { }
      public static bool IsReady() { return true; }
      public static bool IsReady(string placementId) { return true; }
      public static void Show() { }
      public static void Show(string placementId) { }
      public static void Show(ShowOptions showOptions) { Show(null, showOptions); }
      public static void Show(string placementId, ShowOptions showOptions) {
         if (showOptions != null && showOptions.resultCallback != null) showOptions.resultCallback(ShowResult.Finished);
      }
   }
}
