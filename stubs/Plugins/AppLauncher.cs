// Stands in for the AppLauncher plug-in (opens WhatsApp with a message). There is no WhatsApp here,
// so it answers OnError to the named object, as the plug-in does when the app is missing.
using UnityEngine;

namespace AppLauncherPlugin
{
    public class AppLauncher
    {
        public static void LaunchWhatsApp(string message, string objectName)
        {
            GameObject.Find(objectName).SendMessage("OnError", "WhatsApp is not installed");
        }
    }
}
