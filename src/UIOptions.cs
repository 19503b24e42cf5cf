/*
 * Options panel. OnShow fills the user id, host and client version. Each toggle flips the sound,
 * music or Google Play login state and then calls RefreshIcons. RefreshIcons redraws every
 * enabled/disabled pair from the current state rather than from what the toggle asked for. Closing
 * goes through GameManager.ClosePanel.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIOptions : MonoBehaviour
{
	public Text UserIDText;
	public Text ConnectionInfoText;
	public Text ClientVersionText;
    public GameObject SoundEnabledIcon;
    public GameObject SoundDisabledIcon;
    public GameObject MusicEnabledIcon;
    public GameObject MusicDisabledIcon;
    public GameObject GPLoginLabel;
    public GameObject GPLogoutLabel;


	void OnShow()
	{
		UserIDText.text = "user id : " + GameManager.UDID;
		ConnectionInfoText.text = "connected to " + GameManager.CurrentHost;
		ClientVersionText.text = "client v." + GameClient.CLIENT_VERSION_NAME;

        RefreshIcons();
	}

    public void RefreshIcons()
    {
        SoundEnabledIcon.SetActive(GameAudioManager.Instance.SoundsEnabled);
        SoundDisabledIcon.SetActive(!GameAudioManager.Instance.SoundsEnabled);

        MusicEnabledIcon.SetActive(GameAudioManager.Instance.MusicsEnabled);
        MusicDisabledIcon.SetActive(!GameAudioManager.Instance.MusicsEnabled);

        GPLoginLabel.SetActive(!WowGooglePlay.IsLogged);
        GPLogoutLabel.SetActive(WowGooglePlay.IsLogged);
    }

	/// <summary>
	/// Logs out when logged in, otherwise forces a login. The labels are then redrawn from
	/// WowGooglePlay.IsLogged as read right after the call.
	/// </summary>
	public void OnLogClick()
	{
        if (WowGooglePlay.IsLogged)
        {
            GameManager.Instance.GooglePlayServices.Logout();
        }
        else
        {
            GameManager.Instance.GooglePlayServices.LogInForced();
        }

        RefreshIcons();
	}

	public void OnCloseClick()
	{
        GameAudioManager.Instance.PlaySound("click_close", 0.8f);
		GameManager.Instance.ClosePanel(gameObject);
	}


    /// <summary>
    /// The back button closes the panel only when no overlay is open, so an overlay on top is not
    /// left orphaned.
    /// </summary>
    void OnBackButton()
    {
        if(!GameManager.Instance.IsAnyOverlayOpen())
        OnCloseClick();
    }

    public void OnSoundsToggleClick()
    {
        if (GameAudioManager.Instance.SoundsEnabled)
        {
            GameAudioManager.Instance.DisableSounds();
        }
        else
        {
            GameAudioManager.Instance.EnableSounds();
        }

        RefreshIcons();
    }

    public void OnMusicsToggleClick()
    {
        if (GameAudioManager.Instance.MusicsEnabled)
        {
            GameAudioManager.Instance.DisableMusics();
        }
        else
        {
            GameAudioManager.Instance.EnableMusics();
        }

        RefreshIcons();
    }


}
