/*
 * Shows whether free gold can be claimed, the amount, and a countdown until it can. Refresh
 * toggles the available and unavailable parts from PlayerData. UpdateTimerText formats the
 * remaining seconds, stores them in a static string for other readers, refreshes, and shows the
 * shop badge once the time has run out.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFreeGoldButton : MonoBehaviour
{
    [SerializeField]GameObject AvailablePart;
    [SerializeField]GameObject NotAvailablePart;
    [SerializeField]Text FreeGoldAmountText;
    [SerializeField]Text TimerText;

    public static string RemainingTimerString = string.Empty;

    public void OnFreeGoldClick()
    {
        GameManager.Instance.FreeGoldRequestClick();
    }

    void OnEnable()
    {
        Refresh();
    }

    void Start()
    {
        Refresh();
    }

    public void Refresh()
    {
        FreeGoldAmountText.text = GameManager.FREE_GOLD_AMOUNT + string.Empty;

        AvailablePart.SetActive(GameManager.PlayerData.FreeGoldAvailable);

        NotAvailablePart.SetActive(!GameManager.PlayerData.FreeGoldAvailable);

    }

    public void UpdateTimerText(int iRemainingSeconds)
    {
        // Splits seconds into hours, minutes and seconds, for example 3725 gives 1h, 2' and 5''.
        int iHours = iRemainingSeconds / 3600;
        int iMinutes = (iRemainingSeconds - (3600 * iHours)) / 60;
        int iSeconds = iRemainingSeconds - (3600 * iHours) - (60 * iMinutes);

        // Zero parts are left out, so 3600 shows "1h " and 0 shows an empty string.
        string strHours = iHours > 0 ? iHours + "h " : string.Empty;
        string strMinutes = iMinutes > 0 ? iMinutes + "' " : string.Empty;
        string strSeconds = iSeconds > 0 ? iSeconds + "''" : string.Empty;

        TimerText.text = strHours + strMinutes + strSeconds;
        RemainingTimerString = strHours + strMinutes + strSeconds;
        Refresh();

        // The badge turns on once no time remains, including for negative input.
        GameManager.Instance.MainMenu.BadgeNewShop.SetActive(iRemainingSeconds <= 0);
    }
}
