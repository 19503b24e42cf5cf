/*
 * Shows a 100-row leaderboard. OnShow requests data and shows the loading state.
 * SetupLeaderboardItems builds the rows once, fills them and sizes the scroll content, then
 * SnapToPlayerItem scrolls to the stored player rank. An incomplete data set keeps loading visible
 * and asks GameManager for a delayed re-request.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using System.Collections.Generic;


public class UILeaderboards : MonoBehaviour
{
    public Transform LeaderboardItemsParent;
    public GameObject LeadrboardItemPrefab;

    private List<UILeaderboardItem> m_kUILeaderboardItems;

    /// <summary>
    /// Once a full set has been shown, reopening only re-snaps and does not request the data
    /// again. A new panel starts without rows, so Awake clears it.
    /// </summary>
    public static bool DontReload = false;

    public GameObject Loading;
    public GameObject NotLoading;

    public ScrollRect Scroller;

    [SerializeField] private GameObject InfoPanel;

    void Awake()
    {
        GameUtils.DestroyChildren(LeaderboardItemsParent, true);
        DontReload = false;
    }

    void OnShow()
    {
        if (DontReload)
        {
            SnapToPlayerItem();
            return;
        }

        InfoPanel.SetActive(false);
        Loading.SetActive(true);
        NotLoading.SetActive(false);
        GameManager.Instance.RequestLeaderboardsData();
    }

    void SnapToPlayerItem()
    {
        if (UILeaderboardItem.PlayerLeaderboardIndex < 0)
        {
            return;
        }

        // The full range assumes 100 rows of 150 units. Rank 1 maps to 1.0 (top), and rank 51 maps
        // to 1 - 150*50/15000 = 0.5.
        float MAX_SCROLLER_RANGE = 100.0f * 150.0f;
        Scroller.verticalNormalizedPosition = 1.0f - 150.0f * (UILeaderboardItem.PlayerLeaderboardIndex - 1) / MAX_SCROLLER_RANGE;
        Debug.Log(Scroller.verticalNormalizedPosition);
    }

    public void SetupLeaderboardItems(string[] aData)
    {
        Debug.Log("SetupLeaderboardItems " + aData.Length);
        // Anything but exactly 100 entries counts as incomplete. DontReload is cleared so that the
        // delayed retry is not dropped below.
        if (aData.Length != 100)
        {
            Debug.LogError("DIO CANEEEEEEEEEEEEEEE " + aData.Length);
            Loading.SetActive(true);
            NotLoading.SetActive(false);
            DontReload = false;
            GameManager.Instance.RequestLeaderboardsDelayed();
            return;
        }

        // A full set that arrives after one was already shown is ignored.
        if (DontReload)
        {
            return;
        }

		DontReload = true;

        Loading.SetActive(false);
        NotLoading.SetActive(true);

        if (m_kUILeaderboardItems == null)
        {
            // Rows are created only on the first full set and placed 150 units apart downward, the
            // spacing SnapToPlayerItem assumes.
            int ITEMS_COUNT = 100;
            GameUtils.DestroyChildren(LeaderboardItemsParent, true);

            m_kUILeaderboardItems = new List<UILeaderboardItem>();

            for (int i = 0; i < ITEMS_COUNT; i++)
            {
                UILeaderboardItem pLeaderboardItem = Instantiate(LeadrboardItemPrefab, LeaderboardItemsParent).GetComponent<UILeaderboardItem>();
                pLeaderboardItem.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.6f, -150.0f * i);
                m_kUILeaderboardItems.Add(pLeaderboardItem);
            }
        }

        for (int i = 0; i < aData.Length; i++)
        {
            UILeaderboardItem pLeaderboardItem = m_kUILeaderboardItems[i];
            pLeaderboardItem.Setup(i + 1, aData[i]);
        }

        // Content height is one row more than the entry count, so 100 entries give 15150.
        LeaderboardItemsParent.GetComponent<RectTransform>().sizeDelta = new Vector2(LeaderboardItemsParent.GetComponent<RectTransform>().sizeDelta.x, 150.0f * (aData.Length + 1));

        SnapToPlayerItem();
    }

    public void OnCloseClick()
    {
        InfoPanel.SetActive(false);
        GameAudioManager.Instance.PlaySound("click_close", 0.8f);
        GameManager.Instance.ClosePanel(gameObject);
    }

    private void OnBackButton()
    {
        // Back closes the info panel first and closes the leaderboard only when the info panel is
        // not open.
        if (InfoPanel.activeSelf)
        {
            InfoPanel.SetActive(false);
        }
        else
        {
            OnCloseClick();
        }
    }

    public void OnInfoClick()
    {
        // Switching it off first means a click while it is open deactivates and reactivates it, so
        // its enable callbacks run again.
        InfoPanel.SetActive(false);
        InfoPanel.SetActive(true);
    }

    public void OnInfoCloseClick()
    {
        GameAudioManager.Instance.PlaySound("click_close", 0.7f);
        InfoPanel.SetActive(false);
    }
}
