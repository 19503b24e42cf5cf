/*
 * Sends an invite message, built from GameManager.FRIEND_TOKEN and a store url, through
 * AppLauncherPlugin.AppLauncher.LaunchWhatsApp, and passes the launcher GameObject's name along
 * with it. OnSuccess and OnError log the outcome and show a waiting popup. AppLauncherEvent's
 * handlers do nothing.
 */
using UnityEngine;

namespace AppLauncherPlugin
{
	public class AppLauncherEvent : MonoBehaviour
	{
		private void OnSuccess(string message)
		{
		}

		private void OnError(string message)
		{
		}
	}
}

public class WhatsAppLauncher : MonoBehaviour
{
	public static WhatsAppLauncher Instance;

	private static string url = "https://play.google.com/store/apps/details?id=com.example.wizards";

	void Awake()
	{
		Instance = this;
	}

	private void OnSuccess(string message)
	{
		Debug.Log("WhatsAppLauncher::OnSuccess " + message);
		GameManager.Instance.ShowWaitingPopup("SI DIO CANE!", true, false, true);
	}

	private void OnError(string message)
	{
		Debug.LogError("WhatsAppLauncher::OnError " + message);
		GameManager.Instance.ShowWaitingPopup("whatsapp not found!", true, false, true);
	}

	/// <summary>
	/// Instance is set only in Awake, so calling this before a WhatsAppLauncher has woken
	/// dereferences null.
	/// </summary>
	public static void OpenWhatsApp()
	{
		AppLauncherPlugin.AppLauncher.LaunchWhatsApp("Play with me! (" + GameManager.FRIEND_TOKEN + ")\n" + url, Instance.gameObject.name);
	}
}
