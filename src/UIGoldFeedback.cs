/*
 * Spawns icons under this object and moves them to a target rect. Coins and potions move through
 * the FlyIcon coroutine, each launched 0.05 s after the one before. Quest points are placed at the
 * start and passed to UIQuestPoint.Init with the same speed. Potions pass 0 gold, so they credit
 * nothing here.
 */
using System.Collections;
using UnityEngine;

// Flies coin, potion and quest-point icons from a UI rect to their counters. Each coin credits its
// gold when it arrives; quest points credit themselves (UIQuestPoint).
public class UIGoldFeedback : MonoBehaviour
{
    public GameObject CoinPrefab;
    public GameObject PotPrefab;
    public GameObject QuestPointPrefab;
    public RectTransform GoldTarget;
    public RectTransform PotTarget;
    public RectTransform QuestPointsTarget;

    private const float FLY_SPEED = 6.0f;
    private const float LAUNCH_INTERVAL = 0.05f;

    public void ShowGoldFeedback(int iCoins, RectTransform pFrom, int iGoldPerCoin)
    {
        for (int i = 0; i < iCoins; i++)
        {
            StartCoroutine(FlyIcon(Instantiate(CoinPrefab, transform), pFrom, GoldTarget, iGoldPerCoin, i * LAUNCH_INTERVAL));
        }
    }

    // strPotion: "growth" (xp), "chan" (hp) or "power", the name of the icon's child to show.
    public void ShowPotFeedback(int iCount, RectTransform pFrom, string strPotion)
    {
        for (int i = 0; i < iCount; i++)
        {
            GameObject pPot = Instantiate(PotPrefab, transform);
            GameUtils.ActivateChild(pPot.transform, strPotion);
            StartCoroutine(FlyIcon(pPot, pFrom, PotTarget, 0, i * LAUNCH_INTERVAL));
        }
    }

    public void ShowQuestPointsFeedback(int iPoints, RectTransform pFrom)
    {
        for (int i = 0; i < iPoints; i++)
        {
            GameObject pPoint = Instantiate(QuestPointPrefab, transform);
            pPoint.transform.position = pFrom.position;
            pPoint.GetComponent<UIQuestPoint>().Init(QuestPointsTarget, FLY_SPEED);
        }
    }

    IEnumerator FlyIcon(GameObject pIcon, RectTransform pFrom, RectTransform pTarget, int iGold, float fDelay)
    {
        pIcon.transform.position = pFrom.position;
        // The icon is placed at the start before the wait, so it sits there during its delay; 10
        // coins launch over 0.45 s.
        yield return new WaitForSeconds(fDelay);

        while (Vector3.Distance(pIcon.transform.position, pTarget.position) > 0.1f)
        {
            // Each frame closes deltaTime × 6 of the remaining distance, about 10% at 60 fps. The
            // target position is read again every frame, so a moving counter is followed.
            pIcon.transform.position = Vector3.Lerp(pIcon.transform.position, pTarget.position, Time.deltaTime * FLY_SPEED);
            yield return null;
        }

        // Coroutines stop if this object is disabled or destroyed, so coins still in flight at
        // that moment never credit their gold.
        Destroy(pIcon);

        if (iGold > 0)
        {
            GameManager.PlayerData.Gold += iGold;
            GameManager.Instance.MainMenu.UpdateGold(GameManager.PlayerData.Gold, false);
            GameAudioManager.Instance.PlaySoundWithPitch("collect", 0.6f, Random.Range(1.01f, 1.2f));
        }
    }
}
