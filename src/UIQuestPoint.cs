/*
 * Moves a quest point token each frame toward its destination, easing its scale toward 1 and its
 * speed toward a random target. When it arrives it hides itself, adds its Value to the player's
 * quest points and refreshes the quests panel. Init must run before the first Update.
 */
using UnityEngine;

public class UIQuestPoint : MonoBehaviour
{
    RectTransform m_pDestination;
    
    float m_fSpeed;
    float m_fScaledSpeed;
    

    Vector3 scaleToReach = new Vector3(1, 1, 1);

    [System.NonSerialized]
    public int Value = 1;

    public void Init(RectTransform pDest, float fSpeed)
    {
        m_pDestination = pDest;
        // The target speed is picked at random between half of fSpeed and fSpeed, so tokens
        // spawned together arrive at different times.
        m_fSpeed = Random.Range(fSpeed * 0.5f, fSpeed);
        // Vector3.Lerp clamps its factor at 0, so the token stays still until this ramps above
        // zero.
        m_fScaledSpeed = -1;
    }

    void Update()
    {
        if (Vector3.Distance(transform.position, m_pDestination.position) < 0.1f)
        {
			gameObject.SetActive(false);
			
            GameManager.PlayerData.QuestPoints += Value;
            GameManager.Instance.QuestsPanel.UpdateQuestPoints();
			
            return;
        }

        m_fScaledSpeed = Mathf.Lerp(m_fScaledSpeed, m_fSpeed, Time.deltaTime * 1);

        transform.localScale = Vector3.Lerp(transform.localScale, scaleToReach, Time.deltaTime * m_fSpeed);
        transform.position = Vector3.Lerp(transform.position, m_pDestination.position, Time.deltaTime * m_fScaledSpeed);
    }
}
