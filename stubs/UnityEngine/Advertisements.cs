// Part of the stand-in for the Unity engine: UnityEngine.Advertisements, the ad service (an ad is always ready and finishes at once).
using System;

namespace UnityEngine.Advertisements {
   public enum ShowResult { Failed, Skipped, Finished }

   public class ShowOptions {
      public Action<ShowResult> resultCallback { get; set; }
   }

   public static class Advertisement {
      public static bool IsReady(string placementId) { return true; }
      public static void Show(string placementId, ShowOptions showOptions) {
         if (showOptions != null && showOptions.resultCallback != null) showOptions.resultCallback(ShowResult.Finished);
      }
   }
}
