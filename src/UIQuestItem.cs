/*
 * Renders one quest row from a Quest whose Status is 0 in progress, 1 completed or 2 collected.
 * Setup clamps progress and sets every widget from that status. A collect click sends the
 * completion request and hides the button. CompletedQuestFeedback marks the quest collected, plays
 * the reward feedback and re-runs Setup. Update refreshes the new-quests timer text once a second.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIQuestItem : MonoBehaviour
{
    const int QUEST_IN_PROGRESS = 0;
    const int QUEST_COMPLETED = 1;
    const int QUEST_COLLECTED = 2;

    public Text TitleText;
    public Text DescText;
    public Text ProgressText;
    public Text NewQuestsTimerText;
    public UIBar ProgressBar;
    public GameObject InProgress;
    public GameObject Completed;
    public GameObject Collected;
    public Text GoldRewardText;
    public Text PointsRewardText;
    public GameObject CollectGlow;
    public Button CollectButton;
    public Color DisabledColor = Color.white;
    public Color EnabledColor = Color.white;

    Quest m_pQuest;

    public Quest GetQuest()
    {
        return m_pQuest;
    }

    public void Setup(Quest pData)
    {
        m_pQuest = pData;

        // A value of 30 is past the 1-second threshold, so the next Update refreshes the timer
        // text at once.
        updateTimer = 30f; 

        // The clamp writes into the Quest object itself. Progress 12 of 10 becomes 10 and shows
        // "10/10".
        if (pData.Progress > pData.Data.AmountToReach)
            pData.Progress = pData.Data.AmountToReach;

        TitleText.text = pData.Data.Title;
        DescText.text = pData.Data.Desc.Replace("$", pData.Data.AmountToReach + "");
        ProgressText.text = pData.Progress + "/" + pData.Data.AmountToReach;
        ProgressBar.SetValue(pData.Progress, pData.Data.AmountToReach);

        // A completed quest keeps the in-progress view and adds the completed marker; only status
        // 0 shows the progress text.
        InProgress.SetActive(pData.Status == QUEST_IN_PROGRESS || pData.Status == QUEST_COMPLETED);
        Completed.SetActive(pData.Status == QUEST_COMPLETED);
        Collected.SetActive(pData.Status == QUEST_COLLECTED);

        ProgressText.gameObject.SetActive(pData.Status == QUEST_IN_PROGRESS);

        CollectGlow.SetActive(pData.Status == QUEST_COMPLETED);
        CollectButton.GetComponent<Image>().color = (pData.Status == QUEST_IN_PROGRESS  || pData.Status == QUEST_COLLECTED) ? DisabledColor : EnabledColor;
        CollectButton.interactable = (pData.Status == QUEST_COMPLETED);
        CollectButton.gameObject.SetActive(pData.Status != QUEST_COLLECTED);

        GoldRewardText.text = pData.Data.RewardGold + "";
        PointsRewardText.text = pData.Data.RewardPoints + "";
    }

    public void CompletedQuestFeedback()
    {
        Debug.LogError("CompletedQuestFeedback");
        m_pQuest.Status = QUEST_COLLECTED;

        int iTotalGold = m_pQuest.Data.RewardGold;

        // Up to 10 gold is passed as that many with 5 used only above it. For 23 gold, integer
        // division passes 4 and 5, and the remainder 3 is not in the first argument.
        if (iTotalGold <= 10)
        {
            GameManager.Instance.GoldFeedback.ShowGoldFeedback(iTotalGold, GoldRewardText.GetComponent<RectTransform>(), 1);
        }
        else
        {
            GameManager.Instance.GoldFeedback.ShowGoldFeedback(iTotalGold / 5, GoldRewardText.GetComponent<RectTransform>(), 5);
        }
        
        GameManager.Instance.GoldFeedback.ShowQuestPointsFeedback(m_pQuest.Data.RewardPoints, PointsRewardText.GetComponent<RectTransform>());

        Setup(m_pQuest);
    }

	public void OnCompleteReqClick()
	{
        // Collection is blocked while quest points already meet the special-reward requirement.
        if (GameManager.PlayerData.QuestPoints >= GameManager.QUESTS_SPECIAL_REWARD_REQUIRED_POINTS)
        {
            GameManager.Instance.ShowWaitingPopup("collect special prize first!", true, false, true);
            return;
        }

		Debug.LogError("CompletedQuest request " + m_pQuest.Data.ID);
		GameManager.Instance.SendQuestComplete(m_pQuest.Data.ID);
        this.CollectButton.gameObject.SetActive(false);
	}

    float updateTimer = 0;

	void Update()
	{
        updateTimer += Time.deltaTime;

        if (updateTimer >= 1f)
        {
            updateTimer = 0;
            NewQuestsTimerText.text = "" + UIQuests.RemainingQuestsTimerString;
        }
	}
}
