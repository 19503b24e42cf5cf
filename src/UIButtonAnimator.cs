/*
 * Plays a click sound and restarts the "Released" animator state each time the required Button is
 * clicked.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(Button))]
public class UIButtonAnimator : MonoBehaviour
{
    int ANIM_ID = Animator.StringToHash("Released");

    #region Private Methods
    Button m_Button;
    Animator m_Anim;

    void Awake()
    {
        m_Anim = GetComponent<Animator>();

        m_Button = GetComponent<Button>();
        m_Button.onClick.AddListener(OnClickEvent);
    }

    void OnClickEvent()
    {
        GameAudioManager.Instance.PlaySound("click");
        // Layer 0 and normalized time 0 restart the state from the beginning even if it is already
        // playing.
        m_Anim.Play(ANIM_ID, 0, 0f);
    }
    #endregion
}
