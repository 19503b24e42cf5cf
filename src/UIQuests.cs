/*
 * Runs the quests panel. OnShow fills three quest slots and the special reward section.
 * UpdateQuestPoints runs after each flying quest point lands: it replays the point animation, caps
 * the shared point total and refreshes the bar and the collect button. Collecting the reward sends
 * a request and disables the button. OnSpecialRewardCollected then plays gold feedback and
 * refreshes the texts. UpdateTimerText formats the refresh countdown into a static string that
 * other code can read.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIQuests : MonoBehaviour
{
    public Text SpecialRewardProgressText;
    public Text SpecialRewardDescText;
    public Text SpecialRewardAmountText;
    public UIBar SpecialRewardProgressBar;
    public UIQuestItem QuestItem01;
    public UIQuestItem QuestItem02;
    public UIQuestItem QuestItem03;
    public Button SpecialRewardButton;
    public Animation QuestPointAnim;

    public Color SpecialRewardButtonDisabledColor = Color.white;
    public Color SpecialRewardButtonEnabledColor = Color.white;

    public void OnShow()
    {
        Quest[] pQuests = GameManager.Instance.GetQuests();
        // With fewer than three quests nothing is filled in, not even the special reward section.
        if (pQuests.Length < 3) return;

        QuestItem01.Setup(pQuests[0]);
        QuestItem02.Setup(pQuests[1]);
        QuestItem03.Setup(pQuests[2]);

        RefreshTexts();
        RefreshSpecialReward();
    }

    void RefreshTexts()
    {
        // The cap is written back into player data, so points beyond the requirement are
        // discarded, not just hidden.
        if (GameManager.PlayerData.QuestPoints >= GameManager.QUESTS_SPECIAL_REWARD_REQUIRED_POINTS)
            GameManager.PlayerData.QuestPoints = GameManager.QUESTS_SPECIAL_REWARD_REQUIRED_POINTS;

        SpecialRewardProgressText.text = GameManager.PlayerData.QuestPoints + "/" + GameManager.QUESTS_SPECIAL_REWARD_REQUIRED_POINTS;
        // After the first call no "$" remains in the text, so later calls leave the description
        // unchanged.
        SpecialRewardDescText.text = SpecialRewardDescText.text.Replace("$", GameManager.QUESTS_SPECIAL_REWARD_REQUIRED_POINTS + "");
        SpecialRewardProgressBar.SetValue(GameManager.PlayerData.QuestPoints, GameManager.QUESTS_SPECIAL_REWARD_REQUIRED_POINTS);
        SpecialRewardAmountText.text = GameManager.QUESTS_SPECIAL_REWARD_AMOUNT + "";
    }

    public void OnSpecialRewardCollectClick()
    {
        if (GameManager.PlayerData.QuestPoints < GameManager.QUESTS_SPECIAL_REWARD_REQUIRED_POINTS)
            return;
        GameManager.Instance.RequestSpecialReward();
        // The button stays disabled until RefreshSpecialReward runs again from OnShow or
        // UpdateQuestPoints.
        SpecialRewardButton.interactable = false;
        SpecialRewardButton.GetComponent<Image>().color = SpecialRewardButtonDisabledColor;
    }

    public void OnSpecialRewardCollected()
    {
        // Passes a tenth of the reward amount, along with the button's RectTransform as the
        // feedback origin.
        GameManager.Instance.GoldFeedback.ShowGoldFeedback(GameManager.QUESTS_SPECIAL_REWARD_AMOUNT / 10, SpecialRewardButton.GetComponent<RectTransform>(), 10);
        RefreshTexts();
    }

    void RefreshSpecialReward()
    {
        bool canCollect = GameManager.PlayerData.QuestPoints >= GameManager.QUESTS_SPECIAL_REWARD_REQUIRED_POINTS;
        SpecialRewardButton.interactable = canCollect;
        SpecialRewardButton.GetComponent<Image>().color = canCollect ? SpecialRewardButtonEnabledColor : SpecialRewardButtonDisabledColor;
    }

    /// <summary>
    /// Unlike RefreshTexts, this does not touch the description or amount texts, and it also
    /// re-evaluates the collect button.
    /// </summary>
    public void UpdateQuestPoints()
    {
        QuestPointAnim.Rewind();
        QuestPointAnim.Play();

        if (GameManager.PlayerData.QuestPoints >= GameManager.QUESTS_SPECIAL_REWARD_REQUIRED_POINTS)
            GameManager.PlayerData.QuestPoints = GameManager.QUESTS_SPECIAL_REWARD_REQUIRED_POINTS;

        SpecialRewardProgressText.text = GameManager.PlayerData.QuestPoints + "/" + GameManager.QUESTS_SPECIAL_REWARD_REQUIRED_POINTS;
        SpecialRewardProgressBar.SetValue(GameManager.PlayerData.QuestPoints, GameManager.QUESTS_SPECIAL_REWARD_REQUIRED_POINTS);
        GameAudioManager.Instance.PlaySoundWithPitch("collect", 1, Random.Range(1.01f, 1.2f));
        RefreshSpecialReward();
    }

    /// <summary>
    /// Each slot is checked on its own, so a null quest in one slot does not stop the others from
    /// being matched.
    /// </summary>
    public void OnQuestCompleted(string strQuestID)
    {
        if (QuestItem01.GetQuest() != null)
            if (QuestItem01.GetQuest().Data.ID == strQuestID)
                QuestItem01.CompletedQuestFeedback();

        if (QuestItem02.GetQuest() != null)
            if (QuestItem02.GetQuest().Data.ID == strQuestID)
                QuestItem02.CompletedQuestFeedback();

        if (QuestItem03.GetQuest() != null)
            if (QuestItem03.GetQuest().Data.ID == strQuestID)
                QuestItem03.CompletedQuestFeedback();

        GameManager.Instance.MainMenu.RefreshQuestsBadge();
    }

    void OnBackButton()
    {
        OnCloseClick();
    }

    public void OnCloseClick()
    {
        GameAudioManager.Instance.PlaySound("click_close", 0.8f);
        GameManager.Instance.ClosePanel(gameObject);
    }

    public static string RemainingQuestsTimerString = "";

    /// <summary>
    /// Example: 3725 seconds gives 1 hour, 2 minutes and 5 seconds, shown as "1h 2' 5''". Zero
    /// parts are left out, so 0 seconds gives an empty string.
    /// </summary>
    public void UpdateTimerText(int iRemainingSeconds)
    {
        int hours = iRemainingSeconds / 3600;
        int minutes = (iRemainingSeconds - (3600 * hours)) / 60;
        int seconds = (iRemainingSeconds - (3600 * hours)) - (60 * minutes);

        string hoursString = hours > 0 ? hours + "h " : "";
        string minutesString = minutes > 0 ? minutes + "\' " : "";
        string secondsString = seconds > 0 ? seconds + "\'\'" : "";

        RemainingQuestsTimerString = hoursString + "" + minutesString + "" + secondsString;

        // The refresh check reads QuestsSecondsLeft, not the argument. Resetting it to 30 keeps
        // the refresh request from being sent again on every following call.
        if (GameManager.PlayerData.QuestsSecondsLeft <= 0)
        {
            GameManager.Instance.RequestQuestsRefresh();
            GameManager.PlayerData.QuestsSecondsLeft = 30;
        }
    }
}
