/*
 * Shows one skill's card and handles its upgrade. Setup records the required player level, fills
 * the texts from the skill data and shows the locked, unlocked and upgradable states.
 * OnUpgradeClick either opens the shop at the gold section or sends a purchase request and queues
 * this item on GameManager. OnSkillPurchaseSuccess and OnSkillPurchaseFail then finish the request
 * only if one is pending. On success the level is raised and a short effect runs before the card
 * is set up again.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class UISkillItem : MonoBehaviour
{
    public Image SkillIcon;
    public Text SkillNameText;
    public Text SkillDescText;
    public Text SkillDescBottomText;
    public Text LockedText;
    public GameObject UnlockedState;
    public GameObject LockedState;
    public GameObject LevelStuff;
    public Text SkillUpgradeCostText;
    public Text SkillPowAndCDIncreasesText;
    public Text SkillLevelText;
    public GameObject UpgradableState;
    public GameObject UpgradeEffect;

    private Skill.SkillTypes m_eSkill;
    private bool waitingForResponse;
    
    Coroutine m_pUpgradeCo;

	// Use this for initialization
	void Start ()
    {
	    
	}

    // Update is called once per frame
    void Update ()
    {
	
	}

    public void Setup(Skill.SkillTypes eSkill, int iRequiredLevel = 0)
    {
        UpgradeEffect.SetActive(false);
        // The required level is stored before the skill is read, so Skill's checks use the new
        // value.
        Skill.SetRequiredPlayerLevel(eSkill, iRequiredLevel);

        m_eSkill = eSkill;
        Skill pSkill = GameManager.Instance.GetSkill(eSkill);

        // The unlocked state is reset here because Setup runs again on the same item after each
        // upgrade.
        UnlockedState.SetActive(true);
        LockedState.SetActive(false);

        SkillIcon.sprite = pSkill.SkillIcon;
        SkillNameText.text = pSkill.SkillName;
        SkillDescText.text = pSkill.SkillDesc;
        SkillDescBottomText.text = pSkill.SkillDescBottom;

        UpgradableState.SetActive(Skill.IsUpgradable(eSkill));
        SkillUpgradeCostText.text = "" + Skill.GetUpgradeCost(eSkill);

        int iSkillLevel = Skill.GetSkillLevel(eSkill);

        // Stored levels start at 0, so the shown level is one higher.
        SkillLevelText.text = (iSkillLevel + 1) + "";

        // Bonuses scale with the shown level. At stored level 2 the power bonus is three times the
        // per-level constant. F0 formats it as a whole number.
        float powAdd = GameManager.SKILLS_POWER_ADD_PER_LEVEL * (iSkillLevel + 1);
        float cdReduction = GameManager.SKILLS_CD_REDUCTION_PER_LEVEL * (iSkillLevel + 1);
        string finalText = "";

        if (pSkill.SkillLevelCountsForPower)
            finalText += "POWER +" + powAdd.ToString("F0") + "%";

        // The space separator is added only when both the power part and the cooldown part are
        // written.
        if (pSkill.HasCooldown)
            if (pSkill.SkillLevelCountsForCooldown)
                if (pSkill.SkillLevelCountsForPower)
                    finalText += " ";

        if (pSkill.HasCooldown)
            if (pSkill.SkillLevelCountsForCooldown)
                finalText += "CD REDUCED " + cdReduction.ToString("F0") + "%";

        SkillPowAndCDIncreasesText.text = finalText;

        SkillNameText.color = pSkill.SkillNameColor;      

        bool bLocked = false;

        // A required level of 0 never locks the skill, because the check below also requires
        // iRequiredLevel > 0.
        if (GameManager.Instance.UserData.ClassesDatas[GameManager.Instance.ThePlayer.HeroClass].Level < iRequiredLevel)
            bLocked = true;

        if (iRequiredLevel > 0)
            if (bLocked)
            {
                UnlockedState.SetActive(false);
                LockedState.SetActive(true);
                UpgradableState.SetActive(false);
                LockedText.text = "Locked - Requires LV " + iRequiredLevel;
                SkillNameText.text = "???";
            }

        // The bonus line is hidden on locked cards and at stored level 0.
        SkillPowAndCDIncreasesText.gameObject.SetActive(!LockedState.activeSelf && iSkillLevel >= 1);
        LevelStuff.SetActive(!LockedState.activeSelf);
    }

    public void OnUpgradeClick()
    {
        // A pending request blocks further clicks until success or failure clears the flag.
        if (waitingForResponse)
            return;

        if (Skill.GetUpgradeCost(m_eSkill) > GameManager.PlayerData.Gold)
        {
            GameManager.Instance.ShowPanel<UIShop>();
            GameManager.Instance.ShopPanel.SnapToGoldSection();
            return;
        }

        waitingForResponse = true;
        // The product name is the skill type name with underscores removed and lowercased, so a
        // name like Ab_Cd becomes abcd.
        GameManager.Instance.SoftPurchaseRequest(m_eSkill.ToString().Replace("_", "").ToLower());
        GameManager.Instance.RequestedSkill = true;
        // The item is queued on GameManager so the purchase response can be routed back to it.
        GameManager.Instance.ClickedSkillItemQueue.Enqueue(this);
        UpgradableState.SetActive(false);
    }

    public void OnSkillPurchaseFail()
    {
        if (waitingForResponse)
        {
            waitingForResponse = false;
            // On failure the upgrade button comes back only if the skill can still be upgraded.
            UpgradableState.SetActive(Skill.IsUpgradable(m_eSkill));
        }
    }

    public void OnSkillPurchaseSuccess()
    {
        if (waitingForResponse)
        {
            waitingForResponse = false;
            Skill.SetSkillLevel(m_eSkill, Skill.GetSkillLevel(m_eSkill) + 1);
            // A running upgrade effect is stopped before a new one starts, so two coroutines never
            // call Setup on the same item.
            if (m_pUpgradeCo != null)
                StopCoroutine(m_pUpgradeCo);
            m_pUpgradeCo = StartCoroutine(UpgradeCoroutine());
        }
    }

    private IEnumerator UpgradeCoroutine()
    {
        // Turning the effect off and then on restarts it even if it is already active.
        UpgradeEffect.SetActive(false);
        UpgradeEffect.SetActive(true);
        SkillLevelText.text = (Skill.GetSkillLevel(m_eSkill) + 1) + "";
        GameAudioManager.Instance.PlaySound("artifact_unlock", false);
        yield return new WaitForSeconds(0.8f);
        // Setup is called with the default required level of 0, which also stores 0 as the skill's
        // required level.
        Setup(m_eSkill);
    }
}
