/*
 * Runs the mode-selection screen: a horizontal scroller of match tiers that snaps to one of four
 * fixed stops, plus three potion slots. OnShow restores the last stop from PlayerPrefs, then
 * refreshes the slots and the lock state of every child that handles RefreshLock. Update snaps the
 * scroller once the pointer has been released. SaveScrollerPos writes the stop back and runs when
 * the panel closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIGameMode : MonoBehaviour
{
    public UIPotionSlot PotSelection_Xp;
    public UIPotionSlot PotSelection_Hp;
    public UIPotionSlot PotSelection_Pw;
	
	public GameObject PotionsSelection;

    public ScrollRect Scroller;
    public GameObject ScrollerContent;

    /// <summary>
    /// Normalized horizontal positions of the four tier stops, where 0 is the left edge and 1 the
    /// right edge.
    /// </summary>
    const float PRACTICE_POS = 0f;
    const float POS_1v1 = 0.3171f;
    const float POS_2v2 = 0.633f;

    const float BOSS_POS = 0.954f;


    float m_fScrollPos;
    float m_fLastPos;

    float timePassedFromRelease;

	void Awake()
	{
		// Only 3:4 and 2:3 screens shrink the scroller and the potion panel; any other ratio keeps
		// the scene's scale.
		Vector2 ratio= AspectRatio.GetAspectRatio(Screen.width, Screen.height);
		
		bool is3by4 = ratio.x == 3 && ratio.y == 4;
		bool is2by3 = ratio.x == 2 && ratio.y == 3;
		
		Debug.LogWarning("ratio ==== " + ratio);
		
		if (is3by4) 
		{
            this.Scroller.transform.localScale = new Vector3(0.75f, 0.75f, 1f);
            this.PotionsSelection.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
		} 
		else 
		{
			if (is2by3)
			{
                this.Scroller.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
                this.PotionsSelection.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
			}
		}
	}
    
    void Start()
    {
    }

    
    public void OnShow()
    {
        // A saved stop takes priority; with none saved, the scroller's current position is kept.
        m_fScrollPos = PlayerPrefs.GetFloat("scrollPosTiers", Scroller.horizontalNormalizedPosition);
        m_fLastPos = m_fScrollPos;
        Scroller.horizontalNormalizedPosition = m_fScrollPos;

        PotSelection_Xp.Refresh();
        PotSelection_Hp.Refresh();
        PotSelection_Pw.Refresh();    

        ScrollerContent.BroadcastMessage("RefreshLock", SendMessageOptions.DontRequireReceiver);
    }

    void Update()
    {
        float fPos = Scroller.horizontalNormalizedPosition;

        if (m_fScrollPos == Scroller.horizontalNormalizedPosition)
            return;

        // Later checks override earlier ones. For example, 0.14 passes both the first and second
        // tests and ends at POS_1v1, so 0.13 is the real upper edge of the practice band.
        if (fPos < 0.15855f)
        {
            m_fScrollPos = PRACTICE_POS;
            m_fLastPos = m_fScrollPos;
        }

        if (fPos > 0.13f && fPos < 0.46f)
        {
            m_fScrollPos = POS_1v1;
            m_fLastPos = m_fScrollPos;
        }

        if (fPos >= 0.46f && fPos < 0.785f)
        {
            m_fScrollPos = POS_2v2;
            m_fLastPos = m_fScrollPos;
        }

        if (fPos >= 0.785f)
        {
            m_fScrollPos = BOSS_POS;
            m_fLastPos = m_fScrollPos;
        }

        if (Input.GetMouseButtonDown(0))
        {
            timePassedFromRelease = 0f;
        }

        // Snapping waits until the pointer has been up for more than 0.3 seconds. It then closes
        // deltaTime times 12 of the remaining gap each frame, about a fifth per frame at 60 frames
        // per second.
        if (!Input.GetMouseButton(0))
        {
            timePassedFromRelease += Time.deltaTime;

            if (timePassedFromRelease > 0.3f)
            {
                Scroller.horizontalNormalizedPosition = Mathf.Lerp(fPos, m_fScrollPos, Time.deltaTime * 12);
            }
        }
    }

    public void SaveScrollerPos()
    {
        PlayerPrefs.SetFloat("scrollPosTiers", m_fLastPos);
        PlayerPrefs.Save();
    }
    
    public void OnCloseClick()
    {
        SaveScrollerPos();

        GameAudioManager.Instance.PlaySound("click_close", 0.8f);

        GameManager.Instance.ClosePanel(gameObject);
    }

    /// <summary>
    /// Back closes the panel only when no overlay is open above it.
    /// </summary>
    void OnBackButton()
    {
        if (!GameManager.Instance.IsAnyOverlayOpen())
        {
            OnCloseClick();
        }
    }    
}
