// Part of the stand-in for the Unity engine: namespaces the scripts import but use nothing from.
namespace UnityEngine.SceneManagement {
   public static class SceneManagementPlaceholder { }
}

namespace UnityEngine.SocialPlatforms {
   public static class SocialPlatformsPlaceholder { }
}
