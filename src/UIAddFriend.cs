/*
 * Keeps the typed token in m_strToken, capped at the number of TokenItems, and redraws the slots
 * after each change. OnConfirmClick checks, in order, the format, a match with
 * GameManager.FRIEND_TOKEN and an existing friend. On the first failure it shows a popup and keeps
 * the panel open. Only a token that passes all three is added through FriendsManager; the panel
 * then hides and the friends panel refreshes.
 */
using UnityEngine;

// The add-friend popup: a keypad fills the six token slots (a letter and five digits).
public class UIAddFriend : MonoBehaviour
{
    public UITokenItem[] TokenItems;

    private string m_strToken = string.Empty;

    public void Clear()
    {
        m_strToken = string.Empty;
        RefreshTokenItems();
    }

    // A keypad key: adds its character(s) to the token, up to six.
    public void OnKeyClick(string strKey)
    {
        // Input is uppercased, so lowercase letters compare as capitals. The cap is the TokenItems
        // count: "12" typed onto five characters keeps only "1".
        m_strToken += strKey.ToUpper();
        if (m_strToken.Length > TokenItems.Length)
        {
            m_strToken = m_strToken.Substring(0, TokenItems.Length);
        }

        RefreshTokenItems();
    }

    public void OnDeleteClick()
    {
        if (m_strToken.Length > 0)
        {
            m_strToken = m_strToken.Substring(0, m_strToken.Length - 1);
            RefreshTokenItems();
        }
    }

    public void OnConfirmClick()
    {
        if (!IsValidToken(m_strToken))
        {
            GameManager.Instance.ShowWaitingPopup("invalid token!", true, false, true);
            return;
        }

        if (m_strToken == GameManager.FRIEND_TOKEN)
        {
            GameManager.Instance.ShowWaitingPopup("this is your own token!", true, false, true);
            return;
        }

        if (FriendsManager.Instance.GetFriend(m_strToken) != null)
        {
            GameManager.Instance.ShowWaitingPopup("already in your friends!", true, false, true);
            return;
        }

        FriendsManager.Instance.AddNewFriend(m_strToken);
        GameAudioManager.Instance.PlaySound("friend_online", 0.8f);
        gameObject.SetActive(false);
        GameManager.Instance.FriendsPanel.RefreshItems();
    }

    public void OnCloseClick()
    {
        GameAudioManager.Instance.PlaySound("click_close", 0.8f);
        gameObject.SetActive(false);
    }

    bool IsValidToken(string strToken)
    {
        // "A12345" passes; "AB1234" and "A1234" fail. char.IsLetter and IsDigit also accept
        // non-Latin letters and Unicode digits.
        if (strToken.Length != 6 || !char.IsLetter(strToken[0]))
        {
            return false;
        }

        for (int i = 1; i < strToken.Length; i++)
        {
            if (!char.IsDigit(strToken[i]))
            {
                return false;
            }
        }

        return true;
    }

    void RefreshTokenItems()
    {
        for (int i = 0; i < TokenItems.Length; i++)
        {
            TokenItems[i].TokenText.text = i < m_strToken.Length ? m_strToken[i].ToString() : string.Empty;
            // The selection marker sits on the next empty slot; when every slot is filled, none
            // shows.
            TokenItems[i].Selection.SetActive(i == m_strToken.Length);
        }
    }
}
