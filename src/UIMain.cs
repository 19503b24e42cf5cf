/*
 * Drives the main menu screen from GameManager's player and user data. OnShow picks a hero class
 * when none is set and highlights its button. It then fills the nickname, gold, experience,
 * potion, chest and badge widgets and hides the matchmaking and quit overlays. RefreshUserData
 * calls UpdateCharStats, which calls RefreshCharLocked, which calls RefreshSkillsBadge. The badge
 * reads LockedChar's active state, so the lock must be decided first. Most button handlers open a
 * GameManager panel only if it isn't already open, then send an analytics event. Update rewrites
 * the online count and class name every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using UnityEngine.SocialPlatforms;
using System;
using System.Text;

public class UIMain : MonoBehaviour
{
    /// <summary>
    /// The class selected ui buttons.
    /// </summary>
    public UIClassButton[] ClassButtons;

	[SerializeField]
	private Text NicknameText;

	[SerializeField]
	private Text UserIDText;
	[SerializeField]
	private Text UsersOnlineText;
	[SerializeField]
	private Text SelectedClassText;

	[SerializeField]
	private UIBar ExpBar;
	[SerializeField]
	private Text LevelText;
	[SerializeField]
	private Text ExpText;

	[SerializeField]
	private Text GoldText;

	[SerializeField]
	private Text ClassHpText;
	[SerializeField]
	private Text ClassPowerText;

    [SerializeField]
    private GameObject GameSelection;
    /// <summary>
    /// Shown in place of GameSelection when the current class is WARLOCK or SORCERER and its unlock
    /// flag is false. RefreshSkillsBadge hides the skills badge while this is active.
    /// </summary>
    public GameObject LockedChar;
    [SerializeField]
    private GameObject CurrencyPotions;
    [SerializeField]
    private Text RatingText;
    [SerializeField]
    private GameObject LevelStuff;
    [SerializeField]
    private GameObject RatingStuff;
    [SerializeField]
    private GameObject FreeChest;
    [SerializeField]
    private GameObject SurpriseChest;
    [SerializeField]
    private Text PotXpCounterText;
    [SerializeField]
    private Text PotHpCounterText;
    [SerializeField]
    private Text PotPwCounterText;

    [SerializeField]
    private Transform CharsRotator;
    Vector3 prevMousePos;
    Quaternion charRot;

	public GameObject BadgeNewShop;
	public GameObject BadgeNewSkills;

    [System.NonSerialized]
    public bool SelectedPot1 = false;
    [System.NonSerialized]
    public bool SelectedPot2 = false;
    [System.NonSerialized]
    public bool SelectedPot3 = false;

    /// <summary>
    /// Class a purchase was started for. It is written before PurchaseProduct is called because
    /// OnSuccessPurchase reads it to know which unlock flag to set.
    /// </summary>
    Hero.HeroClasses m_WantToUnlock;

    /// <summary>
    /// Purchase callback. It sets the flag for the class held in m_WantToUnlock. For any other
    /// class no flag changes, but the sound and the refresh still run. RefreshCharLocked then hides
    /// the lock if the current class is now unlocked.
    /// </summary>
    void OnSuccessPurchase()
    {
        Debug.Log("editor only -> class unlocked " + m_WantToUnlock);
        if (m_WantToUnlock == Hero.HeroClasses.WARLOCK)
        {
            GameManager.PlayerData.UnlockedWarlock = true;
        }
        else if (m_WantToUnlock == Hero.HeroClasses.SORCERER)
        {
            GameManager.PlayerData.UnlockedSorcerer = true;
        }

        GameAudioManager.Instance.PlaySound("char_levelup", false);
        RefreshCharLocked();
    }

    /// <summary>
    /// Only WARLOCK and SORCERER have a product here; for any other current class the click does
    /// nothing.
    /// </summary>
    public void OnUnlockClassClick()
    {
        if (GameManager.Instance.ThePlayer.HeroClass == Hero.HeroClasses.WARLOCK)
        {
            m_WantToUnlock = Hero.HeroClasses.WARLOCK;
            WoW_InAppManager.Instance.PurchaseProduct("warlock_pack", OnSuccessPurchase);
        }
        else if (GameManager.Instance.ThePlayer.HeroClass == Hero.HeroClasses.SORCERER)
        {
            m_WantToUnlock = Hero.HeroClasses.SORCERER;
            WoW_InAppManager.Instance.PurchaseProduct("sorcerer_pack", OnSuccessPurchase);
        }
    }

    /// <summary>
    /// Starts from the unlocked view and switches to the locked one only for a purchasable class
    /// whose flag is false. It ends with RefreshSkillsBadge because the badge depends on the lock
    /// just decided.
    /// </summary>
    void RefreshCharLocked()
    {
        GameSelection.SetActive(true);
        LockedChar.SetActive(false);
        if (GameManager.Instance.ThePlayer.HeroClass == Hero.HeroClasses.WARLOCK)
        {
            if (!GameManager.PlayerData.UnlockedWarlock)
            {
                GameSelection.SetActive(false);
                LockedChar.SetActive(true);
            }
        }
        if (GameManager.Instance.ThePlayer.HeroClass == Hero.HeroClasses.SORCERER)
        {
            if (!GameManager.PlayerData.UnlockedSorcerer)
            {
                GameSelection.SetActive(false);
                LockedChar.SetActive(true);
            }
        }
        RefreshSkillsBadge();
    }

	public void OnShow()
	{
        QuestsBadge.SetActive(false);
        FriendsBadge.SetActive(false);
        this.QuitMenu.gameObject.SetActive(false);
        AcceptedInvitation.SetActive(false);

        // The random class is only the fallback string for PlayerPrefs, so a saved
        // "LastSelectedClass" always wins. Enum.Parse throws if the saved string is not a
        // HeroClasses member name.
        if (GameManager.Instance.ThePlayer.HeroClass == Hero.HeroClasses.NO_CLASS)
        {
            Hero.HeroClasses iRandomClass = GameUtils.Random<Hero.HeroClasses>(Hero.HeroClasses.ALL_CLASSES);

            Hero.HeroClasses iSelectedClass =
                (Hero.HeroClasses)System.Enum.Parse(
                typeof(Hero.HeroClasses),
                PlayerPrefs.GetString("LastSelectedClass", iRandomClass.ToString()));

            GameManager.Instance.ThePlayer.HeroClass = iSelectedClass;
        }


        // The class choice above still happens when the UI references are not wired. Only the UI
        // updates below are skipped.
        if (NicknameText == null)
            return;

        GameManager.Instance.CharaSelection.gameObject.SetActive(true);

		// Both matchmaking overlays and AcceptedInvitation are hidden each time the menu is shown.
		HideFindingMatch();
		HideFindingMatchFriend();

        CurrencyPotions.SetActive(GameManager.PlayerData.UnlockedPotions);

        RefreshCharLocked();
		NicknameText.text = GameManager.Instance.Nickname;

        NicknameInput.text = GameManager.Instance.Nickname;

		UserIDText.text = "id : [ " + GameManager.UDID +" ] --- connected to : "+GameManager.CurrentHost;
		
		Debug.Log(GameManager.Instance.ThePlayer.HeroClass.ToString().ToUpper());
		for(int i=0; i<ClassButtons.Length; i++)
		{
			if (ClassButtons[i].HeroClass == GameManager.Instance.ThePlayer.HeroClass)
			{
                ClassButtons[i].SelectButton();	
			}
			else
			{
                ClassButtons[i].DeselectButton();
			}
		}

		Debug.Log("UIMain::OnShow " + GameManager.Instance.ThePlayer.HeroClass.ToString());

		SelectedClassText.text = GameManager.Instance.ThePlayer.HeroClass.ToString();

		RefreshSkillsBadge();

        // UpdateGold without animation also writes the value back into PlayerData.Gold.
        RefreshUserData();

        UpdateGold(GameManager.PlayerData.Gold);
	}

    /// <summary>
    /// Checked in priority order. A normal match search is left first, then a friend match is
    /// declined. Only when no panel or overlay is open does the quit menu toggle.
    /// </summary>
    private void OnBackButton()
    {
        if (FindingMatch.activeSelf)
        {
            GameManager.Instance.OnLeaveClick();
            return;
        }
            
        if (FindingMatchFriend.activeSelf)
        {
            OnCancelMatchFriendClick();
            return;
        }

        if (!GameManager.Instance.IsPanelOpen()
           && !GameManager.Instance.IsAnyOverlayOpen())
        {
            GameAudioManager.Instance.PlaySound("click", false);

            if (!QuitMenu.gameObject.activeSelf)
            {
                QuitMenu.gameObject.SetActive(false);
                QuitMenu.gameObject.SetActive(true);
            }
            else
            {
                QuitMenu.gameObject.SetActive(false);
			}
        }
    }

	public void ShowFindingMatch()
	{
		// Disabling before enabling makes Unity fire OnDisable and OnEnable even when the overlay
		// was already visible. This restarts whatever it does on enable.
		FindingMatch.SetActive(false);
		FindingMatch.SetActive(true);
	}

	/// <summary>
	/// Also hides the friend overlay, but leaves AcceptedInvitation as it is.
	/// </summary>
	public void HideFindingMatch()
	{
		FindingMatch.SetActive(false);
		FindingMatchFriend.SetActive(false);
	}

    public UIQuit QuitMenu;

	[SerializeField]
	private GameObject FindingMatch;

	[SerializeField]
	private GameObject FindingMatchFriend;

	[SerializeField]
	private Text FindingMatchFriendNicknameText;

	/// <summary>
	/// Friend passed to the latest ShowFindingMatchFriend; OnCancelMatchFriendClick sends the
	/// decline for this friend.
	/// </summary>
	FriendData m_pFriend;

	public GameObject AcceptedInvitation;

    [SerializeField]
    private Image RankIcon;
    [SerializeField]
    private Text RankNameText;


    /// <summary>
    /// OnKeybindsSelected casts a selector index straight to this enum: 0 is Default, 1 is Moba, 2
    /// is Numbers.
    /// </summary>
    public enum KeybindsTypes
    {
        Default,
        Moba,
        Numbers,
    }
    [System.NonSerialized]
    public KeybindsTypes KeybindsType;

    public InputField NicknameInput;

    public GameObject ChestsCounterBadge;
    public Text ChestsOwnedText;

    public GameObject FriendsBadge;
    public Text FriendsOnlineText;

    public GameObject QuestsBadge;
    public Text QuestsBadgeText;
    
    public void ShowFindingMatchFriend(FriendData pFriend)
	{
		AcceptedInvitation.SetActive(false);

		m_pFriend = pFriend;
		FindingMatchFriend.SetActive(false);
		FindingMatchFriend.SetActive(true);

		// The open panel is closed first, and FriendsPanel is then closed by name as well.
		if (GameManager.Instance.IsPanelOpen())
		{
			GameManager.Instance.CloseCurrentPanel();
		}

		FindingMatchFriendNicknameText.text = pFriend.Nickname;
		GameManager.Instance.ClosePanel(GameManager.Instance.FriendsPanel.gameObject);
    }


	public void HideFindingMatchFriend()
	{
		AcceptedInvitation.SetActive(false);
		FindingMatchFriend.SetActive(false);
	}



	/// <summary>
	/// The overlay is hidden before the decline is sent, so the UI clears even if the send fails.
	/// </summary>
	public void OnCancelMatchFriendClick()
	{
		HideFindingMatchFriend();
        GameAudioManager.Instance.PlaySound("click_close", 0.8f);

        GameManager.Instance.SendFriendMatchDecline(m_pFriend);
	}


	public bool IsFindingMatchFriendActive()
	{
		return (FindingMatchFriend.activeSelf);
	}


    /// <summary>
    /// True for either overlay, unlike IsFindingMatchFriendActive, which checks only the friend
    /// one.
    /// </summary>
    public bool IsFindingMatchActive()
    {
        return (FindingMatchFriend.activeSelf || FindingMatch.activeSelf);
    }



    public void OnPlayClick()
	{
		GameManager.Instance.ShowPanel<UIGameMode>();

	}


    /// <summary>
    /// Rewriting the class name every frame picks up changes made elsewhere, such as
    /// UpdateCharStats replacing NO_CLASS with WIZARD.
    /// </summary>
    void Update()
    {
        this.UsersOnlineText.text = "Players online : " + GameManager.USERS_ONLINE_TOTAL;
        SelectedClassText.text = GameManager.Instance.ThePlayer.HeroClass.ToString();
    }

    /// <summary>
    /// HP is iBaseHp + iHpPerLevel × level, and power is iPowerPerLevel × level + 18. For example,
    /// base 100, 10 HP per level, 2 power per level at level 5 gives HP 150 and power 28.
    /// </summary>
    public void UpdateCharStats(int iBaseHp, int iHpPerLevel, int iPowerPerLevel)
    {
        // ALL_CLASSES and NO_CLASS are replaced with WIZARD before ClassesDatas is indexed by the
        // class, and the replacement is stored on the player.
        if (GameManager.Instance.ThePlayer.HeroClass == Hero.HeroClasses.ALL_CLASSES
            || GameManager.Instance.ThePlayer.HeroClass == Hero.HeroClasses.NO_CLASS)
        {
            GameManager.Instance.ThePlayer.HeroClass = Hero.HeroClasses.WIZARD;
        }

        int iLevel = GameManager.Instance.UserData.ClassesDatas[GameManager.Instance.ThePlayer.HeroClass].Level;
        ClassHpText.text = "" + (iBaseHp + iHpPerLevel * iLevel);
        ClassPowerText.text = "" + (iPowerPerLevel * iLevel + 18);

        RefreshCharLocked();
        RatingText.text = GameManager.Instance.ThePlayer.PlayerRating + "";

        var pRankData = GameManager.Instance.GetThePlayerRankData();
        this.RankIcon.sprite = pRankData.RankIcon;
        this.RankNameText.text = pRankData.RankName;
        this.RankNameText.color = pRankData.RankNameColor;

        // Below level 10 the level widgets show; from level 10 the rating widgets do. Level 9
        // shows level, level 10 shows rating.
        if (iLevel < 10)
        {
            LevelStuff.SetActive(true);
            RatingStuff.SetActive(false);
        }else
        {
            LevelStuff.SetActive(false);
            RatingStuff.SetActive(true);
        }
    }

	/// <summary>
	/// A skill counts when Skill.IsUpgradable is true and its required level is at most the current
	/// class level. The badge shows if any of the five counts, unless the class is locked.
	/// </summary>
	private void RefreshSkillsBadge()
	{
		BadgeNewSkills.SetActive(false);

        ClassData pClassData = GameManager.Instance.GetClassData(GameManager.Instance.ThePlayer.HeroClass);
        bool bUpgradable1 = Skill.IsUpgradable(pClassData.Skill_01) && Skill.GetRequiredPlayerLevel(pClassData.Skill_01) <= GameManager.Instance.UserData.ClassesDatas[GameManager.Instance.ThePlayer.HeroClass].Level;
        bool bUpgradable2 = Skill.IsUpgradable(pClassData.Skill_02) && Skill.GetRequiredPlayerLevel(pClassData.Skill_02) <= GameManager.Instance.UserData.ClassesDatas[GameManager.Instance.ThePlayer.HeroClass].Level;
        bool bUpgradable3 = Skill.IsUpgradable(pClassData.Skill_03) && Skill.GetRequiredPlayerLevel(pClassData.Skill_03) <= GameManager.Instance.UserData.ClassesDatas[GameManager.Instance.ThePlayer.HeroClass].Level;
        bool bUpgradable4 = Skill.IsUpgradable(pClassData.Skill_04) && Skill.GetRequiredPlayerLevel(pClassData.Skill_04) <= GameManager.Instance.UserData.ClassesDatas[GameManager.Instance.ThePlayer.HeroClass].Level;
        bool bUpgradable5 = Skill.IsUpgradable(pClassData.Skill_05) && Skill.GetRequiredPlayerLevel(pClassData.Skill_05) <= GameManager.Instance.UserData.ClassesDatas[GameManager.Instance.ThePlayer.HeroClass].Level;
        bool bAnyUpgradable = bUpgradable1 || bUpgradable2 || bUpgradable3 || bUpgradable4 || bUpgradable5;
  
        if (LockedChar.activeSelf)
            bAnyUpgradable = false;
        
		BadgeNewSkills.SetActive(bAnyUpgradable);
	}

    /// <summary>
    /// Negative amounts display as "0", but the unclamped value is what gets stored. With -5 and no
    /// animation, PlayerData.Gold becomes -5.
    /// </summary>
    public void UpdateGold(int iAmount, bool bPlayAnim = false)
    {
        if (iAmount >= 0)
        {
            GoldText.text = iAmount + "";
        }
        else
        {
            GoldText.text = "0";
        }

        if (bPlayAnim)
        {
            GoldText.GetComponent<Animation>().Rewind();
            GoldText.GetComponent<Animation>().Play();
        }

        // Reported on every call at 500 or more: 499 reports nothing, 500 reports.
        if (iAmount >= 500)
        {
            GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_got_my_mind_on_money");
        }

        // With animation only the label changes; PlayerData.Gold keeps its earlier value.
        if (!bPlayAnim)
            GameManager.PlayerData.Gold = iAmount;
    }


    /// <summary>
    /// Any index is cast and saved to PlayerPrefs "KeybindsType", including values outside 0–2.
    /// </summary>
    public void OnKeybindsSelected(int iIndex)
    {
        KeybindsType = (KeybindsTypes)iIndex;
        Debug.Log("KeybindsType changed to " + KeybindsType);
        PlayerPrefs.SetInt("KeybindsType", iIndex);
    }

	public void OnItemsClick()
	{
	}


	public void OnShareClick()
	{
		WhatsAppLauncher.OpenWhatsApp();

		GameManager.Instance.SendClientAnalytics("share-click", 1);
	}

	public void OnLeaderboardsClick()
	{
		if (GameManager.Instance.LeaderboardsPanel.gameObject.activeSelf)
		{
			return;
		}

		GameManager.Instance.ShowPanel<UILeaderboards>();

		GameManager.Instance.SendClientAnalytics("leaderboards-click", 1);
	}

	/// <summary>
	/// Returns early when the shop is already open. OnShopClickGold, OnShopClickPotions and
	/// OnShopClickOffers snap after calling this, so their snap still runs in that case.
	/// </summary>
	public void OnShopClick()
	{
        if (GameManager.Instance.ShopPanel.gameObject.activeSelf)
        {
            return;
        }

		GameManager.Instance.ShowPanel<UIShop>();
        GameManager.Instance.ShopPanel.SnapToPotionsSection();

		GameManager.Instance.SendClientAnalytics("shop-click", 1);
	}

    public void OnQuestsClick()
    {
        if (GameManager.Instance.QuestsPanel.gameObject.activeSelf)
        {
            return;
        }

        GameManager.Instance.ShowPanel<UIQuests>();

        GameManager.Instance.SendClientAnalytics("quests-click", 1);
    }


    public void OnShopClickGold()
    {
        OnShopClick();
        GameManager.Instance.ShopPanel.SnapToGoldSection();
    }

    public void OnShopClickPotions()
    {
        OnShopClick();
        GameManager.Instance.ShopPanel.SnapToPotionsSection();
    }
    public void OnShopClickOffers()
    {
        OnShopClick();
        GameManager.Instance.ShopPanel.SnapToOffersSection();
    }

    /// <summary>
    /// Toggling off then on restarts ChestUI's enable logic even if it is already shown.
    /// </summary>
    public void OnFreeChestClick()
    {
        UIDisableParticlesOnPanelOpen.OnPanelOpen();
        GameManager.Instance.ChestUI.gameObject.SetActive(false);
        GameManager.Instance.ChestUI.gameObject.SetActive(true);
    }

    /// <summary>
    /// With one or more surprise chests owned, a spin request is sent instead of opening the chest
    /// UI.
    /// </summary>
    public void OnSurpriseChestClick()
    {
        if (GameManager.PlayerData.SurpriseChests > 0)
            GameManager.Instance.SpinRequest(false);
        else
        {
            UIDisableParticlesOnPanelOpen.OnPanelOpen();
            GameManager.Instance.ChestUI.gameObject.SetActive(false);
            GameManager.Instance.ChestUI.gameObject.SetActive(true);
        }
    }

	/// <summary>
	/// Unlike the other buttons, this one also refuses while any panel is open.
	/// </summary>
	public void OnSkillsClick()
	{
        if (GameManager.Instance.IsPanelOpen())
            return;

		if (GameManager.Instance.SkillsPanel.gameObject.activeSelf)
        {
            return;
        }

		GameManager.Instance.ShowPanel<UISkills>();

		GameManager.Instance.SendClientAnalytics("skills-click", 1);
	}

	public void OnTalentsClick()
	{
		GameManager.Instance.ShowWaitingPopup("coming soon!", true, false, true);
	}

	public void OnOptionsClick()
	{
		if (GameManager.Instance.OptionsPanel.gameObject.activeSelf)
		{
			return;
		}

		GameManager.Instance.ShowPanel<UIOptions>();

		GameManager.Instance.SendClientAnalytics("options-click", 1);
	}

	public void OnAchievementsClick()
	{
		GameManager.Instance.GooglePlayServices.ShowAchievements();

		GameManager.Instance.SendClientAnalytics("achievements-click", 1);
	}

	public void OnFriendsClick()
	{
		if (GameManager.Instance.FriendsPanel.gameObject.activeSelf)
		{
			return;
		}

		GameManager.Instance.ShowPanel<UIFriends>();

		GameManager.Instance.SendClientAnalytics("friends-click", 1);
	}



	/// <summary>
	/// The raw input text is passed on, and the achievement is reported on every confirm.
	/// </summary>
	public void ConfirmNickname()
	{
        UIDebug.Log("nickname changed to "+NicknameInput.text);
		GameManager.Instance.SetNickname(NicknameInput.text);
		GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_call_me_bond");
	}

    public void OnChangeNickClick()
    {
        NicknameInput.Select();
    }

    /// <summary>
    /// Re-runs OnShow each time the menu is enabled, provided NicknameText is wired and at least
    /// one class button exists.
    /// </summary>
    void OnEnable()
    {
        if (NicknameText == null)
            return; 

        if (NicknameText != null && ClassButtons.Length > 0)
        {
            OnShow();
        }        
    }

    public void RefreshQuestsBadge()
    {
        QuestsBadgeText.text = "" + GameManager.Instance.GetCollectableQuestsCount();
        QuestsBadge.SetActive(GameManager.Instance.GetCollectableQuestsCount() > 0);
    }

	/// <summary>
	/// Does nothing while UserData is null or the class is ALL_CLASSES or NO_CLASS.
	/// </summary>
	public void RefreshUserData()
	{
		if (GameManager.Instance.UserData != null)
		{
            if (GameManager.Instance.ThePlayer.HeroClass != Hero.HeroClasses.ALL_CLASSES
                && GameManager.Instance.ThePlayer.HeroClass != Hero.HeroClasses.NO_CLASS)
            {
                int iLevel = GameManager.Instance.UserData.ClassesDatas[GameManager.Instance.ThePlayer.HeroClass].Level;
                int iExp = GameManager.Instance.UserData.ClassesDatas[GameManager.Instance.ThePlayer.HeroClass].Exp;
                int iExpNext = GameManager.Instance.UserData.ClassesDatas[GameManager.Instance.ThePlayer.HeroClass].ExpNext;
                this.ExpBar.SetValue(iExp, iExpNext);
                ExpText.text = iExp + "/" + iExpNext;
                LevelText.text = iLevel + "";
                UpdateCharStats(GameManager.PLAYERS_BASE_HP, GameManager.HP_PER_LEVEL, GameManager.POWER_PER_LEVEL);

                CurrencyPotions.SetActive(GameManager.PlayerData.UnlockedPotions);
                PotXpCounterText.text = GameManager.PlayerData.PotXp + "";
                PotHpCounterText.text = GameManager.PlayerData.PotHp + "";
                PotPwCounterText.text = GameManager.PlayerData.PotPw + "";
                RefreshQuestsBadge();

                FreeChest.SetActive(false);
                SurpriseChest.SetActive(false);

                // ChestUI shows the free chest when the daily reward is available and the paid
                // chest otherwise.
                GameManager.Instance.ChestUI.ChestPay.SetActive(!GameManager.PlayerData.DailyRewardAvailable);
                GameManager.Instance.ChestUI.ChestFree.SetActive(GameManager.PlayerData.DailyRewardAvailable);

                ChestsCounterBadge.SetActive(false);
                if (GameManager.PlayerData.SurpriseChests > 0)
                {
                    ChestsCounterBadge.SetActive(true);
                    ChestsOwnedText.text = "" + GameManager.PlayerData.SurpriseChests;
                }


                // The potions popup shows while the "UnlockedPotionsShown" pref is 0 or below.
                // This method never writes that key.
                if (GameManager.PlayerData.UnlockedPotions
                    && PlayerPrefs.GetInt("UnlockedPotionsShown", 0) <= 0)
                {
                    GameManager.Instance.ShowUnlockedPotions();
                }
            }
		}
	}

    public void OnResetDataClick()
    {
        GameManager.Instance.ResetGameData();
    }
}
