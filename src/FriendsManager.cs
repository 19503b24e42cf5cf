using System.Collections.Generic;
using UnityEngine;

public class FriendsManager : MonoBehaviour
{
    public static FriendsManager Instance;

    public const int MAX_FRIENDS = 10;
    private const float STATUS_REQUEST_INTERVAL = 5.0f;

    private List<FriendData> m_kFriends = new List<FriendData>();
    private List<FriendData> m_kMatchRequests = new List<FriendData>();
    private float m_fStatusTimer = STATUS_REQUEST_INTERVAL;

    void Awake()
    {
        Instance = this;

        // The friend list is kept as comma-separated tokens.
        string[] aTokens = PlayerPrefs.GetString("Friends", string.Empty).Split(',');
        for (int i = 0; i < aTokens.Length; i++)
        {
            if (!string.IsNullOrEmpty(aTokens[i]))
            {
                m_kFriends.Add(new FriendData(aTokens[i]));
            }
        }
    }

    void Update()
    {
        if (!GameManager.Instance.IsConnected())
        {
            return;
        }

        m_fStatusTimer += Time.deltaTime;
        if (m_fStatusTimer >= STATUS_REQUEST_INTERVAL)
        {
            m_fStatusTimer = 0.0f;
            for (int i = 0; i < m_kFriends.Count; i++)
            {
                GameManager.Instance.SendFriendStatusRequest(m_kFriends[i].FriendToken);
            }
        }

        // A request waits for its requester's status, so the popup can name him.
        if (m_kMatchRequests.Count > 0 && m_kMatchRequests[0].Nickname != "none" && !GameManager.Instance.IsAnyOverlayOpen() && !GameManager.Instance.ThePlayer.IsPlaying)
        {
            FriendData pRequester = m_kMatchRequests[0];
            m_kMatchRequests.RemoveAt(0);
            GameManager.Instance.ShowFriendMatchPopup(pRequester);
        }
    }

    // FRIEND_STATUS reply: {N<recipientId>_<friendToken>_<online 0|1>_<nickname>_<motto>_<rank>_<rating>}
    // nickname is "none" when the server knows no player with that token; motto may be empty;
    // rank is the friend's level in its last class (0 = still loading); rating is an int.
    public void UpdateFriendInfo(MsgPacket kData)
    {
        FriendData pFriend = GetFriend(kData.GetField(1));
        if (pFriend == null)
        {
            return;
        }

        pFriend.IsOnline = kData.GetBool(2);
        pFriend.Nickname = kData.GetField(3);
        pFriend.Motto = kData.GetField(4);
        pFriend.Rank = kData.GetInt(5);
        pFriend.Rating = kData.GetInt(6);

        // A friend we are waiting for who went offline cancels the friend match.
        if (!pFriend.IsOnline)
        {
            GameManager.Instance.CheckFriendMatch(pFriend.FriendToken);
        }

        if (GameManager.Instance.FriendsPanel.gameObject.activeSelf)
        {
            GameManager.Instance.FriendsPanel.RefreshItems();
        }
    }

    public FriendData GetFriend(string strToken)
    {
        for (int i = 0; i < m_kFriends.Count; i++)
        {
            if (m_kFriends[i].FriendToken == strToken)
            {
                return m_kFriends[i];
            }
        }

        return null;
    }

    public List<FriendData> GetFriends()
    {
        return m_kFriends;
    }

    public int GetFriendsCount()
    {
        return m_kFriends.Count;
    }

    public FriendData AddNewFriend(string strToken)
    {
        FriendData pFriend = new FriendData(strToken);
        m_kFriends.Add(pFriend);
        SaveFriends();
        GameManager.Instance.SendFriendStatusRequest(strToken);
        return pFriend;
    }

    public void RemoveFriend(FriendData pFriend)
    {
        m_kFriends.Remove(pFriend);
        m_kMatchRequests.Remove(pFriend);
        SaveFriends();
    }

    void SaveFriends()
    {
        List<string> kTokens = new List<string>();
        for (int i = 0; i < m_kFriends.Count; i++)
        {
            kTokens.Add(m_kFriends[i].FriendToken);
        }

        PlayerPrefs.SetString("Friends", string.Join(",", kTokens.ToArray()));
        PlayerPrefs.Save();
    }

    public void PushMatchRequest(FriendData pRequester)
    {
        if (!m_kMatchRequests.Contains(pRequester))
        {
            m_kMatchRequests.Add(pRequester);
        }
    }

    // The requester cancelled (or was declined) before its request was shown: drop it.
    public void AddDeclinedMatch(string strToken)
    {
        m_kMatchRequests.RemoveAll(pRequest => pRequest.FriendToken == strToken);
    }

    public void ClearRequests()
    {
        m_kMatchRequests.Clear();
    }
}
