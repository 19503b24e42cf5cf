/*
 * Shows the respawn countdown while the player is dead. The player respawns automatically when the
 * timer goes negative, or by clicking if the respawn button is interactable. The panel closes
 * itself whenever the player is alive.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRespawnMenu : MonoBehaviour
{
    [SerializeField]
    private Text DeadText;
    [SerializeField]
    private Text ResTimerText;
    [SerializeField]
    private Button RespawnButton;
    [SerializeField]
    private Button LeaveButton;


	// Use this for initialization
	void Start ()
    {
        // The button starts non-interactable, so OnRespawnClick does nothing until something
        // enables it.
        RespawnButton.interactable = false;
	}
	
    public void UpdateTimer(float fSeconds)
    {
        int iSecondsInt;
        // Adding 1 before truncating rounds the display up: 2.3 shows 3 and 0.4 shows 1. A
        // negative value shows 0 and triggers the respawn below.
        if (fSeconds < 0)
            iSecondsInt = 0;
        else
            iSecondsInt = (int)(fSeconds + 1);

        ResTimerText.text = "Respawning in " + iSecondsInt;

        if (fSeconds < 0)
        {
            GameManager.Instance.SendRespawnRequest();
            this.gameObject.SetActive(false);
        }
    }

	public void OnRespawnClick ()
    {
        if (!RespawnButton.interactable)
            return;
        GameManager.Instance.SendRespawnRequest();
        this.gameObject.SetActive(false);
    }

    public void OnLeaveClick()
    {
        GameManager.Instance.LeaveMatch();
        this.gameObject.SetActive(false);
    }

    void Update()
    {
        if (!GameManager.Instance.ThePlayer.IsDead())
            this.gameObject.SetActive(false);
    }
}
