/*
 * Sets up one match-type button on the mode-selection screen: the mode's fee and prize, a
 * players-online label, and a lock shown until enough matches are completed. The online figure is
 * a GameManager count plus a random offset per button that drifts now and then, and Update
 * rewrites the label every half second. RefreshLock runs at Start and again whenever the mode
 * screen broadcasts it on show, so the lock follows GamesCompleted. A tap saves the mode screen's
 * scroller position, then asks GameManager for a match of this button's type.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIGameRoomButton : MonoBehaviour
{
    public GameManager.GameplayTypes GameplayType;

    public Text FeeGoldText;
    public Text PrizeGoldText;
    public Text UsersOnlineText;
    public Text PracticeDesc;

    public GameObject fee;
    public GameObject locked;

    /// <summary>
    /// Offsets added to the online counts, one per mode; only the one matching GameplayType is
    /// displayed.
    /// </summary>
    int m_iPracticeOffset;
    int m_iDuelOffset;
    int m_iDeathmatchOffset;
    int m_iWarsongOffset;

    public Text LockedText;

    void Start()
    {
        if (GameplayType == GameManager.GameplayTypes.PRACTICE)
        {
            FeeGoldText.text = "" + GameManager.PRACTICE_GOLD_FEE + "";
            PrizeGoldText.text = "" + GameManager.PRACTICE_GOLD_REWARD + "";
            // The fee badge is shown only when the fee is above zero.
            fee.SetActive(GameManager.PRACTICE_GOLD_FEE > 0);
            PracticeDesc.text = "Practice your skills\n( Only for lv < " + GameManager.MIN_LEVEL_FOR_PRACTICE + " )";
        }
        else if (GameplayType == GameManager.GameplayTypes.DUEL)
        {
            FeeGoldText.text = "" + GameManager.DUEL_GOLD_FEE + "";
            PrizeGoldText.text = "" + GameManager.DUEL_GOLD_REWARD + "";
            fee.SetActive(GameManager.DUEL_GOLD_FEE > 0);
        }
        else if (GameplayType == GameManager.GameplayTypes.DEATHMATCH)
        {
            FeeGoldText.text = "" + GameManager.DEATHMATCH_GOLD_FEE + "";
            PrizeGoldText.text = "" + GameManager.DEATHMATCH_GOLD_REWARD + "";
            fee.SetActive(GameManager.DEATHMATCH_GOLD_FEE > 0);
        }else if (GameplayType == GameManager.GameplayTypes.WARSONG)
        {
            FeeGoldText.text = "" + GameManager.WARSONG_GOLD_FEE + "";
            PrizeGoldText.text = "" + GameManager.WARSONG_GOLD_REWARD + "";
            fee.SetActive(GameManager.WARSONG_GOLD_FEE > 0);
        }

        // Random.Range on integers excludes the upper bound. For example, m_iPracticeOffset starts
        // between 1 and 4.
        m_iPracticeOffset = Random.Range(1, 5);
        m_iDuelOffset = Random.Range(2, 7);
        m_iDeathmatchOffset = Random.Range(4, 8);
        m_iWarsongOffset = Random.Range(5, 7);

        // refreshTimer starts at 1, above the 0.5 threshold, so this direct call fills the online
        // label at once rather than half a second later.
        Update();

        RefreshLock();
    }

    void RefreshLock()
    {
        if (LockedText == null)
            return;
        
        int iCompleted = GameManager.PlayerData.GamesCompleted;

        // PRACTICE matches no branch, so its remaining count stays 0 and it is never locked.
        int iRemaining = 0;

        if (GameplayType == GameManager.GameplayTypes.DUEL)
        {
            iRemaining = GameManager.DUEL_REQUIRED_MATCHES - iCompleted;
        }else if (GameplayType == GameManager.GameplayTypes.DEATHMATCH)
        {
            iRemaining = GameManager.DEATHMATCH_REQUIRED_MATCHES - iCompleted;
        }else if (GameplayType == GameManager.GameplayTypes.WARSONG)
        {
            iRemaining = GameManager.WARSONG_REQUIRED_MATCHES - iCompleted;
        }

        // The singular "match" is used only when exactly one is left. For example, with 3 required
        // and 1 completed the text reads play 2 more matches. A negative count, once more than
        // enough matches are completed, hides the lock just as zero does.
        var strMatches = iRemaining == 1 ? "match" : "matches";

        LockedText.text = "play <color=yellow>" + iRemaining + "</color> more " + strMatches + " to unlock";
        locked.SetActive(iRemaining > 0);

        // When LockedText is null the method returns early, so btn keeps whatever interactable
        // state it already had.
        btn.interactable = iRemaining <= 0;
    }

    /// <summary>
    /// Starts above the 0.5 threshold so the first Update writes the label.
    /// </summary>
    float refreshTimer = 1f;
    public Button btn;
    void Update()
    {
        refreshTimer += Time.deltaTime;

        if (refreshTimer > 0.5f)
        {
            refreshTimer = 0f;

            if (GameplayType == GameManager.GameplayTypes.DUEL)
            {
                UsersOnlineText.text = "Players online : " + (GameManager.USERS_ONLINE_DUEL + m_iDuelOffset);
            }
            else if (GameplayType == GameManager.GameplayTypes.DEATHMATCH)
            {
                UsersOnlineText.text = "Players online : " + (GameManager.USERS_ONLINE_DEATHMATCH + m_iDeathmatchOffset);
            }
            else if (GameplayType == GameManager.GameplayTypes.PRACTICE)
            {
                UsersOnlineText.text = "Players online : " + (GameManager.USERS_ONLINE_PRACTICE + m_iPracticeOffset);
            }else if (GameplayType == GameManager.GameplayTypes.WARSONG)
            {
                UsersOnlineText.text = "Players online : " + (GameManager.USERS_ONLINE_PRACTICE + m_iWarsongOffset);
            }

            // About a 1 in 20 chance every half second to drift each offset by -1, 0 or +1. Each
            // offset is clamped from below, for example m_iPracticeOffset never drops under 3 after
            // a drift.
            if (Random.Range(0, 20) == 5)
            {
                if (m_iPracticeOffset > 2)
                {
                    m_iPracticeOffset += Random.Range(-1, 2);
                }
                if (m_iPracticeOffset <= 2)
                {
                    m_iPracticeOffset = 3;
                }

                if (m_iDuelOffset > 3)
                {
                    m_iDuelOffset += Random.Range(-1, 2);
                }
                if (m_iDuelOffset <= 3)
                {
                    m_iDuelOffset = 4;
                }

                if (m_iDeathmatchOffset > 4)
                {
                    m_iDeathmatchOffset += Random.Range(-1, 2);
                }
                if (m_iDeathmatchOffset <= 4)
                {
                    m_iDeathmatchOffset = 5;
                }

                if (m_iWarsongOffset > 4)
                {
                    m_iWarsongOffset += Random.Range(-1, 2);
                }
                if (m_iWarsongOffset <= 4)
                {
                    m_iWarsongOffset = 5;
                }
            }
        }
    }

    public void OnRequestClick()
    {
        UIDebug.Log("OnRequestClick " + this.GameplayType);

        var anim = this.transform.GetComponent<Animator>();
        // Jumps the Animator to the end of its Released state and evaluates it immediately, so the
        // button shows its released pose in this frame.
        anim.Play("Released", -1, 1f);
        anim.Update(0f);

        // The scroller stop is saved before the request so the mode screen reopens at this tier.
        GameManager.Instance.GameModePanel.SaveScrollerPos();
        GameManager.Instance.RequestMatchClick(GameplayType);
        // The event name is the lower-cased mode name followed by -click; for example, DUEL sends
        // duel-click.
        GameManager.Instance.SendClientAnalytics(GameplayType.ToString().ToLower() + "-click", 1);
    }
}
