/*
 * Runs the shop panel. After one frame it checks whether any offer under the offers container is
 * still active. If none is, it shows the no more offers message and updates the free gold timer.
 * The snap methods scroll to fixed sections of the list. Closing goes through GameManager, and the
 * back button closes the panel only when no overlay is open.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class UIShop : MonoBehaviour
{
    public GameObject NoMoreOffers;
    public Transform offers;
    public UIFreeGoldButton FreeGoldButton;
    [SerializeField]
    private ScrollRect m_Scroller;

    IEnumerator Start()
    {           // waits a frame because spawning UIShopItem into an inactive ScrollRect container is buggy. SHOULD check on every new Unity version
        yield return new WaitForEndOfFrame();
        NoMoreOffers.SetActive(false);
        OnShow();
    }

    public void OnShow()
    {
        // Any active offer child means offers remain, so the method returns early and skips the
        // message and the timer update.
        foreach (Transform child in offers)
        {
            if (child != offers && child.gameObject.activeSelf)
            {
                return;
            }
        }

        NoMoreOffers.SetActive(true);
        FreeGoldButton.UpdateTimerText(GameManager.PlayerData.FreeGoldSecondsLeft);
    }

    public void SnapToPotionsSection()
    {
        // A vertical normalized position of 1 is the top of the scroll content and 0 is the
        // bottom. The values in these snap methods place each section in view.
        m_Scroller.verticalNormalizedPosition = 1;
    }

    public void SnapToGoldSection()
    {
        m_Scroller.verticalNormalizedPosition = 0.635f;
    }

    public void SnapToOffersSection()
    {
        m_Scroller.verticalNormalizedPosition = 0.07f;
    }

    void Update()
    {
    }

    public void OnCloseClick()
    {
        GameAudioManager.Instance.PlaySound("click_close", 0.8f);
        GameManager.Instance.ClosePanel(gameObject);
    }

    void OnBackButton()
    {
        // Back is ignored while an overlay is open.
        if (!GameManager.Instance.IsAnyOverlayOpen())
            OnCloseClick();
    }
}
