/*
 * Shows an unlock popup in one of three layouts: potions, skills or multiplayer. Each setup method
 * turns on its own group and hides the other two. Skill unlocks go through SetupGeneric, which
 * fills the icon, title, title color and description.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIUnlocked : MonoBehaviour
{
    public Image Icon;
    public Text TitleText;
    public Text DescText;


    public GameObject UnlockedPotions;
    public GameObject UnlockedSkills;
    public GameObject UnlockedMultiplayer;

    public void SetupUnlockedSkill(Skill pSkill)
    {
        SetupGeneric(pSkill.SkillIcon, pSkill.SkillName, pSkill.SkillDesc, pSkill.SkillNameColor);
    }

    public void SetupUnlockedPotions()
    {
        UnlockedSkills.SetActive(false);
        UnlockedMultiplayer.SetActive(false);
        UnlockedPotions.SetActive(true);
    }

    public void SetupUnlockedMultiplayer()
    {
        UnlockedSkills.SetActive(false);
        UnlockedPotions.SetActive(false);
        UnlockedMultiplayer.SetActive(true);
    }

    public void SetupGeneric(Sprite pIconSprite, string strTitle, string strDesc, Color kTitleColor )
    {
        UnlockedPotions.SetActive(false);
        UnlockedMultiplayer.SetActive(false);
        UnlockedSkills.SetActive(true);
        Icon.sprite = pIconSprite;
        TitleText.text = strTitle;
        DescText.text = strDesc;

        TitleText.color = kTitleColor;
    }

    /// <summary>
    /// Hides without the sound that OnDismissClick plays, and the back button takes the dismiss
    /// path.
    /// </summary>
    public void OnCloseClick()
    {
        this.gameObject.SetActive(false);
    }

    public void OnDismissClick()
    {
        GameAudioManager.Instance.PlaySound("click_close", 0.8f);
        this.gameObject.SetActive(false);
    }

    void OnBackButton()
    {
        OnDismissClick();
    }
}
