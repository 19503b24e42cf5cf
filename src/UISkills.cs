/*
 * Runs the skills panel for the player's current class. OnShow scrolls to the top, fills the class
 * icon, name and description, and sets up five skill items. The first two have no level
 * requirement, and the last three are gated by GameManager's unlock level constants. Closing goes
 * through GameManager, and back is ignored while an overlay is open.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISkills : MonoBehaviour
{
    public Image ClassIcon;
    public Text ClassNameText;
    public Text ClassDescText;
    public UISkillItem SkillItem_01;
    public UISkillItem SkillItem_02;
    public UISkillItem SkillItem_03;
    public UISkillItem SkillItem_04;
    public UISkillItem SkillItem_05;
    public ScrollRect SkillsScroller;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }

    public void OnShow()
    {
        // A vertical normalized position of 1 scrolls the list to the top each time the panel is
        // shown.
        SkillsScroller.verticalNormalizedPosition = 1;

        ClassData pClassData = GameManager.Instance.GetClassData(GameManager.Instance.ThePlayer.HeroClass);
        ClassIcon.sprite = pClassData.ClassIcon;
        ClassNameText.text = pClassData.ClassName;
        ClassDescText.text = pClassData.ClassDesc;

        // With the default required level of 0, these first two skills are never shown locked.
        SkillItem_01.Setup(pClassData.Skill_01);
        SkillItem_02.Setup(pClassData.Skill_02);
        // These three are locked while the class level is below the matching unlock constant.
        SkillItem_03.Setup(pClassData.Skill_03, GameManager.LEVEL_TO_UNLOCK_SKILL_3);
        SkillItem_04.Setup(pClassData.Skill_04, GameManager.LEVEL_TO_UNLOCK_SKILL_4);
        SkillItem_05.Setup(pClassData.Skill_05, GameManager.LEVEL_TO_UNLOCK_SKILL_5);

        ClassDescText.color = pClassData.ClassDescColor;
    }

    public void OnCloseClick()
    {
        GameAudioManager.Instance.PlaySound("click_close", 0.8f);
        GameManager.Instance.ClosePanel(gameObject);
    }

    void OnBackButton()
    {
        // Back closes the panel only when no overlay is open.
        if (!GameManager.Instance.IsAnyOverlayOpen())
            OnCloseClick();
    }
}
