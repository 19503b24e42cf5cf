/*
 * Signs in to Google Play Games, either silently or with the sign-in UI. Both routes end in
 * OnAuthenticated, which stores the result in the static IsLogged and, on success, passes the
 * player's user ID to GameManager. Achievements are unlocked by ID and shown through the
 * platform's own UI.
 */
using UnityEngine;
using GooglePlayGames;

public class WowGooglePlay : MonoBehaviour
{
    public static bool IsShowingAchies;
    public static bool IsLogged;

    // Silent: succeeds only for a player who signed in before.
    public void LogInAtStart()
    {
        PlayGamesPlatform.Instance.Authenticate(OnAuthenticated, true);
    }

    public void LogInForced()
    {
        PlayGamesPlatform.Instance.Authenticate(OnAuthenticated, false);
    }

    public void Logout()
    {
        PlayGamesPlatform.Instance.SignOut();
        IsLogged = false;
    }

    void OnAuthenticated(bool bSuccess)
    {
        IsLogged = bSuccess;
        if (bSuccess)
        {
            GameManager.Instance.OnGooglePlayDataReceived(PlayGamesPlatform.Instance.GetUserId());
        }
    }

    public void ShowAchievements()
    {
        IsShowingAchies = true;
        GameClient.AvoidDisconnection = true;
        GameManager.Instance.SendWatchingAchievementMenu();
        PlayGamesPlatform.Instance.ShowAchievementsUI();
    }

    // The names ("achievement_first_blood", ...) are the achievement IDs.
    public void AchievementCompleted(string strName)
    {
        // The empty callback discards the outcome of the unlock.
        PlayGamesPlatform.Instance.UnlockAchievement(strName, bSuccess => { });
    }
}
