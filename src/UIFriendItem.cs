/*
 * Shows one friend row and lets the player challenge or remove that friend. Setup fills the row
 * from a FriendData. Update calls Setup again every five seconds with the same data, unless a
 * match request was sent in the last ten seconds. The play click sends a match request, at most
 * once every three seconds, and not while the class is locked.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFriendItem : MonoBehaviour
{
    public Text NicknameText;
    public Text MottoText;
    public Text LevelText;
    public Text RatingText;
    public GameObject Online;
    public GameObject Offline;
    public GameObject PlayButton;
    public GameObject DeleteButton;

    public Transform Ranks;

    FriendData m_pData;

    public void Setup(FriendData pData)
    {
        m_pData = pData;
        NicknameText.text = pData.Nickname;
        // A nickname of "none" falls back to showing the friend token.
        if (pData.Nickname == "none")
            NicknameText.text = pData.FriendToken;
        MottoText.text = pData.Motto;

        // Online friends get the play button, offline ones the delete button; never both.
        Online.SetActive(pData.IsOnline);

        Offline.SetActive(!pData.IsOnline);

        PlayButton.SetActive(pData.IsOnline);

        DeleteButton.SetActive(!pData.IsOnline);

        string strRank = pData.Rank + string.Empty;

        RatingText.text = string.Empty;

        // Ranks of 100 or more show the child named by the rank number plus the rating. Lower
        // ranks show "default" with the rank in the level text.
        if (pData.Rank >= 100)
        {
            GameUtils.ActivateChild(Ranks, strRank);
            RatingText.text = string.Empty + pData.Rating;
        }

        if (pData.Rank < 100)
        {
            GameUtils.ActivateChild(Ranks, "default");
            LevelText.text = string.Empty + pData.Rank;
        }

        // Rank 0 has already passed the under-100 branch, and then switches the icon to "loading".
        if (pData.Rank == 0)
        {
            GameUtils.ActivateChild(Ranks, "loading");
        }
    }

    static float UPDATE_TIMEOUT = 5.0f;
    float updateTimer = 0.0f;
    float requestTime = 0.0f;

    void Update()
    {
        updateTimer += Time.deltaTime;
        if (updateTimer > UPDATE_TIMEOUT)
        {
            updateTimer = 0.0f;
            // The row is held unchanged for ten seconds after a play request before it is
            // refreshed again.
            if (Time.time - requestTime > 10.0f)
            {
                Setup(m_pData);
            }
        }
    }

    public void OnPlayClick()
    {
        // requestTime starts at 0, so this also blocks clicks during the first three seconds of
        // play time.
        if (Time.time - requestTime < 3.0f) 
            return;
        
        if (GameManager.Instance.MainMenu.LockedChar.activeSelf)
        {
            GameManager.Instance.ShowWaitingPopup("cannot play \nwith a locked class!", true, false, true);
            return;
        }

        requestTime = Time.time;

        GameManager.Instance.RequestFriendMatch(m_pData);
    }

    public void OnEraseClick()
    {
        GameManager.Instance.FriendsPanel.OnRemoveFriendClick(m_pData);
    }
}
