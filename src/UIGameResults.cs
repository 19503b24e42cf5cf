/*
 * Shows the end-of-match screen: outcome banner, gold and XP rewards, an animated XP count with
 * level-ups, rank and rating, and achievements. SaveInfoForReward must be called first with the
 * player's pre-match XP, XP threshold, level and rating, because SetResults and GiveExpCoroutine
 * start their display from those stored values. SetResults picks the banner, moves the gold reward
 * out of PlayerData.Gold into m_iGoldToCollect, and then either starts the coroutine or draws the
 * progress panel once. OnLeaveClick stops any running count, plays gold feedback for the held
 * amount and returns to the main menu.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class UIGameResults : MonoBehaviour
{
    [SerializeField]
	private GameObject YouWin;
    [SerializeField]
	private GameObject GoldReward;
    [SerializeField]
	private GameObject YouWinOtherTeamLeft;
    [SerializeField]
	private GameObject YouLose;
    [SerializeField]
	private GameObject Draw;
    [SerializeField]
	private GameObject Invalid;
    [SerializeField]
	private GameObject LeaveButton;
    [SerializeField]
    private GameObject CollectButton;

    [SerializeField]
    private GameObject CharProgress;
    [SerializeField]
    private Text XpText;
    [SerializeField]
    private Text LevelText;
    [SerializeField]
    private UIBar ExpBar;
    [SerializeField]
	private Text XpRewardText;

    [SerializeField]
    private Text GoldRewardText;

    [SerializeField]
	private Image ClassIcon;
    

    /// <summary>
    /// Gold that SetResults took out of PlayerData.Gold, held here for OnLeaveClick. It is zeroed
    /// once its feedback is shown.
    /// </summary>
    int m_iGoldToCollect = 0;
    
    /// <summary>
    /// Pre-match progress from SaveInfoForReward. GiveExpCoroutine advances these values in place,
    /// so after it runs they hold the values after the reward.
    /// </summary>
    int m_iOldCurrentXp;
    int m_iOldNextExp;
    int m_iOldLevel;
    int m_iOldRating;

    public Text HpStatText;
    public Text PowStatText;

    public GameObject LevelUpStuff;
    public Text StatsIncreaseLifeText;
    public Text StatsIncreasePowText;

    public GameObject RatedStuff;
    public GameObject NonRatedStuff;
    public Image RankIcon;
    public Text RankNameText;
    public Text RatingText;

    /// <summary>
    /// Kept so OnLeaveClick can stop the count partway through.
    /// </summary>
    Coroutine m_pGiveExpCo;

    bool hasWon;

    public void OnShow()
    {
    }

    /// <summary>
    /// Examines only the single highest threshold the class level has reached. At the skill 5
    /// level, the skill 3 and 4 popups are not checked in this call. HaveShownUnlockedSkillUI keeps
    /// each popup from repeating. The level comes from the class data, not from m_iOldLevel.
    /// </summary>
    void CheckForUnlockedSkills()
    {
        GameManager.ClassPlayerData pPlayerClassData = GameManager.Instance.GetCurrentHeroClassData();

        // The highest skill unlocked is checked first.
        if (pPlayerClassData.Level >= GameManager.LEVEL_TO_UNLOCK_SKILL_5)
        {
            Skill pSkill5 = GameManager.Instance.GameHUD.SkillSlot_5.GetSkill();

            if (!GameManager.Instance.HaveShownUnlockedSkillUI(pSkill5))
            {
                GameManager.Instance.ShowUnlockedSkill(pSkill5);
            }
        }
        else
        {
            if (pPlayerClassData.Level >= GameManager.LEVEL_TO_UNLOCK_SKILL_4)
            {
                Skill pSkill4 = GameManager.Instance.GameHUD.SkillSlot_4.GetSkill();

                if (!GameManager.Instance.HaveShownUnlockedSkillUI(pSkill4))
                {
                    GameManager.Instance.ShowUnlockedSkill(pSkill4);
                }
            }
            else
            {
                if (pPlayerClassData.Level >= GameManager.LEVEL_TO_UNLOCK_SKILL_3)
                {
                    Skill pSkill3 = GameManager.Instance.GameHUD.SkillSlot_3.GetSkill();

                    if (!GameManager.Instance.HaveShownUnlockedSkillUI(pSkill3))
                    {
                        GameManager.Instance.ShowUnlockedSkill(pSkill3);
                    }
                }
            }
        }

    }

    public void SaveInfoForReward(int iCurrentXp, int iNextExp, int iLevel, int iOldRating)
    {
        m_iOldCurrentXp = iCurrentXp;
        m_iOldNextExp = iNextExp;
        m_iOldLevel = iLevel;

        m_iOldRating = iOldRating;
    }

    void RefreshRating()
    {
        // The rated panel shows at level 10 and above, the unrated one below. The check uses the
        // stored level, which the coroutine raises, so reaching level 10 during the count switches
        // panels.
        RatedStuff.SetActive(m_iOldLevel >= 10);
        NonRatedStuff.SetActive(m_iOldLevel < 10);

        int rating = GameManager.Instance.ThePlayer.PlayerRating;
        RatingText.text = "" + rating;

        RankData rankData = GameManager.Instance.GetThePlayerRankData();

        RankIcon.sprite = rankData.RankIcon;
        RankNameText.text = rankData.RankName;
        RankNameText.color = rankData.RankNameColor;
    }

    IEnumerator GiveExpCoroutine(int iExp)
    {
        int iExpToGive = iExp;

        CollectButton.SetActive(false);

        int iClassLevel = m_iOldLevel;
        // Stats come from the level: HP is the base plus HP_PER_LEVEL per level, and power is
        // POWER_PER_LEVEL per level plus 18. The static branch of SetResults uses the same
        // formulas, so the two must change together.
        int iCurrentHp = GameManager.PLAYERS_BASE_HP + (iClassLevel * GameManager.HP_PER_LEVEL);
        int iCurrentPow = GameManager.POWER_PER_LEVEL * iClassLevel + 18;

        HpStatText.text = ""+iCurrentHp;
        PowStatText.text = "" + iCurrentPow;

        XpText.text = "" + m_iOldCurrentXp + "/" + m_iOldNextExp;
        ExpBar.SetValue(m_iOldCurrentXp, m_iOldNextExp);
        XpRewardText.text = "+" + iExp + " xp";
        LevelText.text = "" + m_iOldLevel;

        // The starting state is shown for half a second before counting begins.
        yield return new WaitForSeconds(0.5f);

        // Moves one XP per step at 0.04 seconds each, so 50 XP with no level-up takes about two
        // seconds.
        while(iExpToGive > 0)
        {
            iExpToGive--;
            m_iOldCurrentXp++;

            XpRewardText.text = "+" + iExpToGive + " xp";
            XpText.text = "" + m_iOldCurrentXp + "/" + m_iOldNextExp;
            
            RefreshRating();

            ExpBar.SetValue(m_iOldCurrentXp, m_iOldNextExp);

            // On rollover the next threshold is the new level's requirement (level times the
            // rate, as ClassPlayerData.ExpNext), so each level of a multi-level award has its own.
            if (m_iOldCurrentXp >= m_iOldNextExp)
            {
                m_iOldCurrentXp = 0;
                m_iOldNextExp = (m_iOldLevel + 1) * GameManager.PlayerData.ExpNextRateBase;
                m_iOldLevel++;

                LevelText.text = "" + m_iOldLevel;
                XpText.text = "" + m_iOldCurrentXp + "/" + m_iOldNextExp;
                ExpBar.SetValue(m_iOldCurrentXp, m_iOldNextExp);
                RefreshRating();

                GameAudioManager.Instance.PlaySound("char_levelup", false);

                LevelUpStuff.SetActive(false);
                LevelUpStuff.SetActive(true);

                yield return new WaitForSeconds(0.3f);

                // Each level-up then counts HP up by one every 0.08 seconds and power by one every
                // 0.1 seconds, matching the per-level gains in the stat formulas.
                int iHpToGive = GameManager.HP_PER_LEVEL;
                int iPowToGive = GameManager.POWER_PER_LEVEL;

                StatsIncreaseLifeText.gameObject.SetActive(false);
                StatsIncreaseLifeText.gameObject.SetActive(true);
                StatsIncreaseLifeText.text = "+" + iHpToGive;

                yield return new WaitForSeconds(0.1f);
                
                StatsIncreasePowText.gameObject.SetActive(false);
                StatsIncreasePowText.gameObject.SetActive(true);
                StatsIncreasePowText.text = "+" + iPowToGive;

                while(iHpToGive > 0)
                {
                    if (iHpToGive > 0)
                    {
                        iHpToGive--;
                        iCurrentHp++;

                        HpStatText.text = "" + iCurrentHp;
                        StatsIncreaseLifeText.text = "+" + iHpToGive;

                        GameAudioManager.Instance.PlaySoundWithPitch("xp_gain", 1f, 1.2f);

                        yield return new WaitForSeconds(0.08f);
                    }
                }
                StatsIncreaseLifeText.text = "";

                while(iPowToGive > 0)
                {
                    if (iPowToGive > 0)
                    {
                        iPowToGive--;
                        iCurrentPow++;

                        PowStatText.text = "" + iCurrentPow;
                        StatsIncreasePowText.text = "+" + iPowToGive;

                        GameAudioManager.Instance.PlaySoundWithPitch("xp_gain", 1f, 1.2f);

                        yield return new WaitForSeconds(0.1f);
                    }
                }
                StatsIncreasePowText.text = "";
            }

            // The tick sound plays only below level 10.
            if (m_iOldLevel < 10)
            {
                GameAudioManager.Instance.PlaySoundWithPitch("xp_gain", 0.4f, 0.9f);
            }
    
            yield return new WaitForSeconds(0.04f);
        }

        XpRewardText.text = "";

        CheckForUnlockedSkills();

        // Collect appears only if gold is waiting, otherwise Leave, so exactly one of them is
        // offered when the count ends.
        CollectButton.SetActive(m_iGoldToCollect > 0);
        LeaveButton.SetActive(m_iGoldToCollect <= 0);
    }

    public void SetResults(GameManager.GameResultsTypes gameResults, int iGoldReward,int iXpReward)
    {
        // Both buttons start hidden and are shown again below once the outcome is known.
        CollectButton.SetActive(false);
        LeaveButton.SetActive(false);

        RefreshRating();
        
        ClassData classData = GameManager.Instance.GetClassData(GameManager.Instance.ThePlayer.HeroClass);
        ClassIcon.sprite = classData.ClassIcon;
        
        LevelUpStuff.SetActive(false);
        StatsIncreaseLifeText.gameObject.SetActive(false);
        StatsIncreasePowText.gameObject.SetActive(false);

        // The reward is removed from the saved gold and from the menu display, and held in
        // m_iGoldToCollect for OnLeaveClick.
        GameManager.PlayerData.Gold -= iGoldReward;
        GameManager.Instance.MainMenu.UpdateGold(GameManager.PlayerData.Gold, false);

        
        m_iGoldToCollect = iGoldReward;

        XpRewardText.text = "+" + iXpReward + " xp";
        GoldRewardText.text = "+" + iGoldReward + "";

        Debug.Log("gameResults ======== " + gameResults);

        YouWin.SetActive(false);
        YouLose.SetActive(false);
        Draw.SetActive(false);
        Invalid.SetActive(false);
        YouWinOtherTeamLeft.SetActive(gameResults == GameManager.GameResultsTypes.winotherteamleft);
        GoldReward.SetActive(iGoldReward > 0);

        if (gameResults == GameManager.GameResultsTypes.win || gameResults == GameManager.GameResultsTypes.winotherteamleft)
        {
            YouWin.SetActive(true);
        }
        else
        {
            YouLose.SetActive(true);
        }

        // Any result other than winotherteamleft with a 0 to 0 score is shown as a draw. For
        // example, a win reported with no points scored shows Draw instead of YouWin.
        bool bScoreless = (gameResults != GameManager.GameResultsTypes.winotherteamleft) && ((GameManager.Instance.GameHUD.GetEnemyPoints() == 0) && (GameManager.Instance.GameHUD.GetPlayerPoints() == 0));

        if (bScoreless || (gameResults == GameManager.GameResultsTypes.draw))
        {
            YouWin.SetActive(false);
            YouLose.SetActive(false);
            Draw.SetActive(true);
        }

        // Invalid overrides every other banner and zeroes the local rewards, so neither the
        // collect button nor the XP count follows.
        if (gameResults == GameManager.GameResultsTypes.invalid)
        {
            YouWin.SetActive(false);
            YouLose.SetActive(false);
            Draw.SetActive(false);
            YouWinOtherTeamLeft.SetActive(false);
            Invalid.SetActive(true);
            iGoldReward = 0;
            iXpReward = 0;
        }
        
        CollectButton.SetActive(iGoldReward > 0);
        LeaveButton.SetActive(!CollectButton.activeSelf);

        CharProgress.SetActive(true);
        
        // Achievements
        if (YouWin.activeSelf)
        {
            // YouWin is read after the draw and invalid overrides, so a scoreless or invalid game
            // earns none of these. A 3 to 0 score adds a second achievement, and the same score
            // with no deaths adds a third.
            GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_apprentice_wizard");
            
            if (GameManager.Instance.GameHUD.GetPlayerPoints() == 3 && GameManager.Instance.GameHUD.GetEnemyPoints() == 0)
            {
                GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_pawnage");

                if (GameManager.Instance.ThePlayer.GetDeaths() <= 0)
                {
                    GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_world_of_pawncraft");
                }
            }
        }

        // The animated count runs only for a positive reward below level 10. Otherwise the panel
        // is drawn once: stats use the class's current level, while the XP and level text use the
        // stored pre-match values.
        if (iXpReward > 0 && m_iOldLevel < 10)
        {
            // Leave stays hidden while counting; the coroutine shows Collect or Leave when it
            // finishes.
            LeaveButton.SetActive(false);

            m_pGiveExpCo = StartCoroutine(GiveExpCoroutine(iXpReward));
        }
        else
        {
            int iClassLevel = GameManager.Instance.GetCurrentHeroClassData().Level;
            int iCurrentHp = GameManager.PLAYERS_BASE_HP + (iClassLevel * GameManager.HP_PER_LEVEL);
            int iCurrentPow = GameManager.POWER_PER_LEVEL * iClassLevel + 18;
            
            HpStatText.text = "" + iCurrentHp;
            PowStatText.text = "" + iCurrentPow;
            
            XpText.text = "" + m_iOldCurrentXp + "/" + m_iOldNextExp;
            ExpBar.SetValue(m_iOldCurrentXp, m_iOldNextExp);
            XpRewardText.text = "";
            LevelText.text = "" + m_iOldLevel;

            LeaveButton.SetActive(!CollectButton.activeSelf);
        }
    }
    
    void OnBackButton()
    {
        // Back acts only when a button is offered, so it is ignored while the XP count runs with
        // both buttons hidden.
        if (LeaveButton.activeSelf || CollectButton.activeSelf)
        {
            OnLeaveClick();
        }
    }

    public void OnLeaveClick()
    {
        if (m_pGiveExpCo != null)
        {
            StopCoroutine(m_pGiveExpCo);
        }

        // The starter pack offer needs both gold to collect and at least 5 completed games.
        if (m_iGoldToCollect > 0 && GameManager.PlayerData.GamesCompleted >= 5)
        {
            GameManager.Instance.ShowStarterPack();
        }

        if (m_iGoldToCollect > 0)
        {
            // Rewards over 10 are shown in chunks of 5 and the remainder in single coins. For
            // example, 23 shows as 4 chunks of 5 and 3 coins of 1.
            if (m_iGoldToCollect <= 10)
            {
                GameManager.Instance.GoldFeedback.ShowGoldFeedback(m_iGoldToCollect, this.GoldReward.GetComponent<RectTransform>(), 1);
            }
            else
            {
                GameManager.Instance.GoldFeedback.ShowGoldFeedback(m_iGoldToCollect / 5, this.GoldReward.GetComponent<RectTransform>(), 5);
                GameManager.Instance.GoldFeedback.ShowGoldFeedback(m_iGoldToCollect % 5, this.GoldReward.GetComponent<RectTransform>(), 1);
            }

            // Zeroed so a later leave or back press does not show the feedback again.
            m_iGoldToCollect = 0;
        }

        GameManager.Instance.ShowMenu<UIMain>();
    }
}
