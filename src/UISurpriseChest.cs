/*
 * Chest popup whose buttons forward paid and free spin requests to GameManager. Closing notifies
 * UIDisableParticlesOnPanelOpen, plays a sound and hides the panel.
 */
using UnityEngine;

public class UISurpriseChest : MonoBehaviour
{
    public GameObject ChestPay;
    public GameObject ChestFree;

    

    public void OnPayChestClick()
    {
        GameManager.Instance.SpinRequest(false);
    }

    public void OnFREEChestClick()
    {
        GameManager.Instance.SpinRequestClick();
    }

    public void OnCloseClick()
    {
        UIDisableParticlesOnPanelOpen.OnPanelClose();
        GameAudioManager.Instance.PlaySound("click_close", 0.8f);
        this.gameObject.SetActive(false);
    }

    void Start()
    {
    }

    void Update()
    {
    }
}
