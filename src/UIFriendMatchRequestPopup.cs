/*
 * Popup for an incoming friend match request. Setup stores the requester and shows their nickname.
 * Accept or decline sends the reply for that requester through GameManager, plays a sound and
 * hides the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFriendMatchRequestPopup : MonoBehaviour
{
    public Text NicknameText;

    FriendData m_pRequester;

    /// <summary>
    /// Returns an empty string when no requester is stored, so callers can compare tokens without a
    /// null check.
    /// </summary>
    public string GetRequesterToken()
    {
        if (m_pRequester == null)
            return string.Empty;

        return m_pRequester.FriendToken;
    }

    public void Setup(FriendData pRequester)
    {
        m_pRequester = pRequester;
        NicknameText.text = pRequester.Nickname;
    }

    public void OnAcceptClick()
    {
        GameManager.Instance.SendFriendMatchAccept(m_pRequester);
        GameAudioManager.Instance.PlaySound("friend_online", 0.8f);
        this.gameObject.SetActive(false);
    }

    public void OnDeclineClick()
    {
        GameManager.Instance.SendFriendMatchDecline(m_pRequester);
        GameAudioManager.Instance.PlaySound("click_close", 0.8f);
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Back counts as declining, so the requester still gets a reply.
    /// </summary>
    void OnBackButton()
    {
        OnDeclineClick();
    }
}
