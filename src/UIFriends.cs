/*
 * Friends panel: shows the player's six-character friend token, motto and a sorted list of
 * friends, with add and remove popups. Rows come from a fixed pool of MAX_FRIENDS items built on
 * first use and reused on each refresh. OnRemoveFriendClick remembers the friend, and
 * OnEraseConfirm removes that same friend and refreshes. OnBackButton closes whichever popup is
 * open, or the panel when none is.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class UIFriends : MonoBehaviour
{
    public Text TokenLetterText_01;
    public Text TokenLetterText_02;
    public Text TokenLetterText_03;
    public Text TokenLetterText_04;
    public Text TokenLetterText_05;
    public Text TokenLetterText_06;
    public Text NumFriendsText;

    public GameObject AddFriendPopup;
    public GameObject RemoveFriendPopup;
    public Text RemoveFriendPopupText;

    public Transform FriendItemsParent;
    public GameObject FriendItemPrefab;
    List<UIFriendItem> m_kUIFriendItems;

    public InputField MottoInput;

    FriendData friendToErase;

    public void OnChangeMottoClick()
    {
        MottoInput.Select();
    }

    /// <summary>
    /// Tokens shorter than six characters return before the motto and the list are filled.
    /// </summary>
    void OnShow()
    {
        AddFriendPopup.SetActive(false);
        RemoveFriendPopup.SetActive(false);

        if (string.IsNullOrEmpty(GameManager.FRIEND_TOKEN))
            return;

        if (GameManager.FRIEND_TOKEN.Length < 6)
            return;

        TokenLetterText_01.text = string.Empty + GameManager.FRIEND_TOKEN[0];
        TokenLetterText_02.text = string.Empty + GameManager.FRIEND_TOKEN[1];
        TokenLetterText_03.text = string.Empty + GameManager.FRIEND_TOKEN[2];
        TokenLetterText_04.text = string.Empty + GameManager.FRIEND_TOKEN[3];
        TokenLetterText_05.text = string.Empty + GameManager.FRIEND_TOKEN[4];
        TokenLetterText_06.text = string.Empty + GameManager.FRIEND_TOKEN[5];

        MottoInput.text = GameManager.Instance.Motto;

        SetupFriendItems();
    }

    public void RefreshItems()
    {
        SetupFriendItems();
    }

    void SetupFriendItems()
    {
        // The pool is built once, and any existing children of the parent are destroyed first so
        // only pooled rows remain.
        if (m_kUIFriendItems == null)
        {
            GameUtils.DestroyChildren(FriendItemsParent);

            m_kUIFriendItems = new List<UIFriendItem>();
            int iNumFriends = FriendsManager.MAX_FRIENDS;
            for (int i = 0; i < iNumFriends; i++)
            {
                UIFriendItem pItem = Instantiate(FriendItemPrefab, FriendItemsParent).GetComponent<UIFriendItem>();
                // Rows are spaced 180 units apart going down.
                pItem.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.6f, -180.0f * i);
                m_kUIFriendItems.Add(pItem);
            }
        }

        List<FriendData> friends = FriendsManager.Instance.GetFriends();
        List<FriendData> sortedFriends = new List<FriendData>();
        for (int i = 0; i < friends.Count; i++)
            sortedFriends.Add(friends[i]);

        // Online friends come first, then higher rank first within each group.
        sortedFriends = sortedFriends.OrderByDescending(f => f.IsOnline)
                                      .ThenByDescending(f => f.Rank)
                                      .ToList();

        for (int i = 0; i < m_kUIFriendItems.Count; i++)
        {
            UIFriendItem pItem = m_kUIFriendItems[i];
            // Pool rows beyond the friend count are hidden instead of destroyed.
            if (i >= sortedFriends.Count)
            {
                pItem.gameObject.SetActive(false);
                continue;
            }

            pItem.gameObject.SetActive(true);
            pItem.Setup(sortedFriends[i]);
        }

        // Content height is 170 per friend plus one extra row, for example 3 friends gives 680.
        FriendItemsParent.GetComponent<RectTransform>().sizeDelta = new Vector2(FriendItemsParent.GetComponent<RectTransform>().sizeDelta.x, 170.0f * (friends.Count + 1));

        NumFriendsText.text = "friends " + FriendsManager.Instance.GetFriendsCount() + "/" + FriendsManager.MAX_FRIENDS;
    }

    public void ConfirmMotto()
    {
        GameManager.Instance.SetMotto(MottoInput.text);

        // Reads back the stored motto, so the field shows what GameManager accepted.
        MottoInput.text = GameManager.Instance.Motto;
    }

    public void OnAddFriendClick()
    {
        // Refuses once adding one more would go past MAX_FRIENDS.
        if (FriendsManager.Instance.GetFriendsCount()+1 > FriendsManager.MAX_FRIENDS)
        {
            GameManager.Instance.ShowWaitingPopup("no more slots!", true, false, true);
            return;
        }
        // Turning it off and on makes the popup's disable and enable handlers run even if it was
        // already open.
        AddFriendPopup.SetActive(false);
        AddFriendPopup.SetActive(true);
        AddFriendPopup.GetComponent<UIAddFriend>().Clear();
    }

    public void OnRemoveFriendClick(FriendData pFriend)
    {
        if (pFriend == null)
            return;

        // Kept until OnEraseConfirm, which removes this friend.
        friendToErase = pFriend;

        RemoveFriendPopup.SetActive(false);
        RemoveFriendPopup.SetActive(true);
        RemoveFriendPopupText.text = pFriend.Nickname + " - " + pFriend.FriendToken;
    }

    public void OnCloseClick()
    {
        GameAudioManager.Instance.PlaySound("click_close", 0.8f);
        GameManager.Instance.ClosePanel(this.gameObject);
    }

    public void OnEraseConfirm()
    {
        FriendsManager.Instance.RemoveFriend(friendToErase);
        GameAudioManager.Instance.PlaySound("concussion", 0.8f);
        RemoveFriendPopup.gameObject.SetActive(false);
        GameManager.Instance.FriendsPanel.RefreshItems();
    }

    /// <summary>
    /// With no popup open, back closes the panel; otherwise it closes whichever popup is open.
    /// </summary>
    void OnBackButton()
    {
        if (!RemoveFriendPopup.gameObject.activeSelf && !AddFriendPopup.activeSelf)
            OnCloseClick();

        if (AddFriendPopup.gameObject.activeSelf)
            AddFriendPopup.GetComponent<UIAddFriend>().OnCloseClick();

        if (RemoveFriendPopup.gameObject.activeSelf)
            OnCloseRemoveFriendPopup();
    }

    public void OnCloseRemoveFriendPopup()
    {
        GameAudioManager.Instance.PlaySound("click_close", 0.8f);
        RemoveFriendPopup.gameObject.SetActive(false);
    }
}
