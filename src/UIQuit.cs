/*
 * Backs the quit dialog: one button exits the application, the other plays a close sound and hides
 * the dialog.
 */
using UnityEngine;

public class UIQuit : MonoBehaviour
{
    public void OnQuitClick()
    {
        Application.Quit();
    }

    public void OnCloseClick()
    {
        GameAudioManager.Instance.PlaySound("click_close", 0.8f);
        base.gameObject.SetActive(false);
    }
}
