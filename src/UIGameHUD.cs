/*
 * Drives the in-match heads-up display: team score counters, match clock, mana readout, skill
 * slots, target panel and notice banners. Game code pushes state in through public calls such as
 * PlayerDied, FlagCaptured, UpdateGameStatus and ShowTarget, and button handlers pass taps on to
 * GameManager and its player. Update does two jobs each frame: it shows the start notice once
 * after ShowGameStarted sets a flag, and it refreshes the tracked target's health fill.
 * pointsPlayer and pointsEnemy are held only here and the results screen reads them back, so
 * ResetPoints must run before a match for the score to start from zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIGameHUD : MonoBehaviour
{
    [SerializeField]
	public GameObject ChatsGroup;

    [SerializeField]
	public GameObject Notice;
    [SerializeField]
	public Text NoticeText;

    [SerializeField]
	public GameObject NoticeGlobal;
    [SerializeField]
	public Text NoticeGlobalText;

    [SerializeField]
    private GameObject TargetObject;
    [SerializeField]
    private Text TargetNameText;
    [SerializeField]
    private Image TargetHpBar;

    [SerializeField]
    private Text GameTimeText;
    [SerializeField]
    private Text GamePlacesText;

    [SerializeField]
    private UIBar ManaBar;
    [SerializeField]
    private Text ManaText;

    [SerializeField]
    private GameObject DamageEffect;

    public Transform Radar;
    public Transform statusEffects;

    public UIScoreCounter ScoreCounterPlayer;
    public UIScoreCounter ScoreCounterEnemy;

    public UIUserInfoLabel PlayerLabel;
    public UIUserInfoLabel[] AllyLabels;
    public UIUserInfoLabel[] EnemyLabels;

    public GameObject CycleTargetButton;

    /// <summary>
    /// Score from the local player's side. Only ResetPoints, PlayerDied and FlagCaptured change it,
    /// and each of them copies the value to the counters through UpdatePoints.
    /// </summary>
    private int pointsPlayer;
    private int pointsEnemy;

    /// <summary>
    /// Set by ShowGameStarted and cleared by the next Update, so each call produces the start
    /// notice exactly once.
    /// </summary>
    private bool willShowNotice;

    public UISkillSlot SkillSlot_1;
    public UISkillSlot SkillSlot_2;
    public UISkillSlot SkillSlot_3;
    public UISkillSlot SkillSlot_4;
    public UISkillSlot SkillSlot_5;
    public UISkillSlot SkillSlot_6;

    /// <summary>
    /// The target whose health fill UpdateCurrentTarget refreshes every frame; only ShowTarget
    /// assigns it.
    /// </summary>
    private Hero m_pCurrentTarget;

    public GameObject FriendlyBg;
    public GameObject EnemyBg;

    public static int numTimesClickedLeave = 0;

    /// <summary>
    /// Does nothing while the player is casting or dead. With no target it picks the nearest one,
    /// otherwise it moves on to the next.
    /// </summary>
    public void OnCycleTargetClick()
    {
        if (GameManager.Instance.ThePlayer.IsCasting)
            return;

        if (GameManager.Instance.ThePlayer.IsDead())
            return;

        if (GameManager.Instance.ThePlayer.GetTarget() == null)
        {
            GameManager.Instance.TargetNearestTarget();
            return;
        }

        if (GameManager.Instance.ThePlayer.GetTarget() != null)
        {
            GameManager.Instance.CycleTarget();
            return;
        }
    }


    public void LeaveMatchClick()
    {
        GameManager.Instance.LeaveMatch();
    }

    public void ShowDamageEffect()
    {
        // Turning the object off before turning it on makes a repeat hit restart the effect even
        // while it is still showing.
        DamageEffect.SetActive(false);
        DamageEffect.SetActive(true);
        DamageEffect.GetComponent<DeactivateAfter>().Init(0.31f);
    }

    public void ResetPoints()
    {
        Notice.SetActive(false);
        NoticeGlobal.SetActive(false);

        pointsPlayer = pointsEnemy = 0;
        UpdatePoints();
        // The cycle-target button is shown only when there are at least two enemies.
        CycleTargetButton.SetActive(GameManager.Instance.GetEnemiesCount() >= 2);
    }

    public int GetPlayerPoints()
    {
        return pointsPlayer;
    }

    public int GetEnemyPoints()
    {
        return pointsEnemy;
    }

    public void PlayerDied(Hero.PlayerTeams eTeam)
    {
        // In WARSONG a death scores nothing and the score moves only through FlagCaptured. In
        // other modes a death on the player's team is a point for the enemy and any other death is
        // a point for the player. The counters are refreshed in both cases.
        if (GameManager.Instance.GetCurrentGameplay() != GameManager.GameplayTypes.WARSONG)
        {
            if (GameManager.Instance.ThePlayer.GetTeam() == eTeam)
            {
                ++pointsEnemy;
            }
            else
            {
                ++pointsPlayer;
            }
        }

        UpdatePoints();
    }

    public void FlagCaptured(Hero pWhoCaptured)
    {
        // A capture by anyone on the player's team counts for the player; any other capture counts
        // for the enemy.
        if (GameManager.Instance.ThePlayer.GetTeam() == pWhoCaptured.GetTeam())
        {
            ++pointsPlayer;
        }
        else
        {
            ++pointsEnemy;
        }
        UpdatePoints();
    }

    public void ShowGameStarted()
    {
        this.willShowNotice = true;
    }

    public void ShowNotice(string strText)
    {
        // Off then on restarts the banner even if it is already visible.
        Notice.SetActive(false);
        Notice.SetActive(true);
        NoticeText.text = strText;
    }

    public void ShowNoticeGlobal(string strText)
    {
        // Unlike ShowNotice, this banner's DeactivateAfter is initialised again with 3 on every
        // call before the off-on restart.
        NoticeGlobal.GetComponent<DeactivateAfter>().Init(3);
        NoticeGlobal.SetActive(false);
        NoticeGlobal.SetActive(true);
        NoticeGlobalText.text = strText;
    }

    void UpdatePoints()
    {
        ScoreCounterPlayer.Setup(pointsPlayer);
        ScoreCounterEnemy.Setup(pointsEnemy);
    }

    public void ResetCooldowns()
    {
        SkillSlot_1.ResetCooldown();
        SkillSlot_2.ResetCooldown();
        SkillSlot_3.ResetCooldown();
        SkillSlot_4.ResetCooldown();
        SkillSlot_5.ResetCooldown();
    }

    /// <summary>
    /// Checks slots 1 to 6 in order and returns the first whose SkillType matches, or null when
    /// none does.
    /// </summary>
    public UISkillSlot FindSlotOfSkill(Skill.SkillTypes eSkill)
    {
        if (SkillSlot_1.SkillType == eSkill)
            return SkillSlot_1;

        if (SkillSlot_2.SkillType == eSkill)
            return SkillSlot_2;

        if (SkillSlot_3.SkillType == eSkill)
            return SkillSlot_3;

        if (SkillSlot_4.SkillType == eSkill)
            return SkillSlot_4;

        if (SkillSlot_5.SkillType == eSkill)
            return SkillSlot_5;

        if (SkillSlot_6.SkillType == eSkill)
            return SkillSlot_6;

        return null;
    }

    public void UpdateManaBar(int iMp, int iMpMax)
    {
        ManaBar.SetValue(iMp, 10);
        ManaText.text = "" + iMp;
    }
    

    public void UpdateGameStatus(int iSeconds, int iTotalDuration)
    {
        // Splits the total into minutes and a zero-padded remainder. For example, 125 gives 2
        // minutes and 5 seconds, shown as 2:05, and 600 shows 10:00.
        int iMinutes = iSeconds / 60;
        iSeconds -= (iMinutes * 60);

        int iSec = iSeconds;
        string strSec = (iSec > 9) ? iSec + "" : "0" + iSec;
        GameTimeText.text = "" + iMinutes + ":" + strSec;
        
    }

    public void ShowTarget(Hero pTarget)
    {
        // A null or uninitialised target leaves the panel as it was; a dead target hides it.
        if (pTarget == null)
            return;

        if (!pTarget.IsInitialized())
            return;

        if (pTarget.IsDead())
        {
            HideTarget();
            return;
        }
        // Clearing targetHidden lets UpdateCurrentTarget hide the panel again once
        // m_pCurrentTarget is null.
        targetHidden = false;
        this.TargetObject.SetActive(true);

        m_pCurrentTarget = pTarget;

        TargetNameText.text = pTarget.Nickname;
        // The cast to float comes before the division so the result is not truncated. For example,
        // Hp 30 of HpMax 120 fills 0.25.
        TargetHpBar.fillAmount = (float)pTarget.Hp / pTarget.HpMax;

        // The friendly background is the default. Only a target that is neither Player nor
        // FriendlyPlayer switches to the enemy background and bar.
        FriendlyBg.SetActive(true);
        EnemyBg.SetActive(false);

        if (pTarget.PlayerType == Hero.PlayerTypes.Player)
        {
            TargetHpBar.sprite = GameManager.Instance.PlayerBarImageSprite;
        }
        else
        {
            if (pTarget.PlayerType == Hero.PlayerTypes.FriendlyPlayer)
            {
                TargetHpBar.sprite = GameManager.Instance.FriendlyBarImageSprite;
            }
            else
            {
                FriendlyBg.SetActive(false);
                EnemyBg.SetActive(true);

                TargetHpBar.sprite = GameManager.Instance.EnemyBarImageSprite;
            }
        }
    }
/// <summary>
/// Lets UpdateCurrentTarget hide the panel once when the target is null, not every frame.
/// </summary>
bool targetHidden = false;
    void UpdateCurrentTarget()
    {
		if (m_pCurrentTarget == null && !targetHidden) 
		{
            targetHidden = true; 
			HideTarget();
			return;
		}

		if (m_pCurrentTarget == null)
			return;

		TargetHpBar.fillAmount = (float)m_pCurrentTarget.Hp / m_pCurrentTarget.HpMax;
	}

    /// <summary>
    /// Reports whether the panel is visible, not whether m_pCurrentTarget is set; HideTarget
    /// changes the first without touching the second.
    /// </summary>
    public bool IsTargeting()
    {
        return TargetObject.activeSelf;
    }

    /// <summary>
    /// Unlike HideTarget, this also clears the player's own target.
    /// </summary>
    public void HideTargetClick()
    {
        HideTarget();
        GameManager.Instance.ThePlayer.SetTarget(null);
    }

    public void HideTarget()
    {
        this.TargetObject.SetActive(false);
    }
    
    
    
    public void OnChatToggle()
    {
        ChatsGroup.SetActive(!ChatsGroup.activeSelf);
    }

    public void OnChatPress(int id)
    {
        GameManager.Instance.ThePlayer.Chat(id);
    }

    void Start()
    {
        // The chat group, both banners and the target panel all start hidden.
        ChatsGroup.SetActive(false);
        Notice.SetActive(false);
        NoticeGlobal.SetActive(false);
        HideTarget();
    }

    void Update()
    {
        if (this.willShowNotice)
        {
            this.willShowNotice = false;
            ShowNotice("Match Started!");
            // The cycle-target button is checked again at the same moment, using the same
            // two-enemy rule as ResetPoints.
            CycleTargetButton.SetActive(GameManager.Instance.GetEnemiesCount() >= 2);
        }

        UpdateCurrentTarget();
    }
}
