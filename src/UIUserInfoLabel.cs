/*
 * Name, rank and health label over a hero. Init sets the rank text and badge, with overrides for
 * negative ranks, duels and deathmatch bots. Update then tracks health, and shows an offline state
 * once the hero is gone.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIUserInfoLabel : MonoBehaviour
{
    public Text NameText;
    public Text RankText;
    public Image HpBar;

    Hero m_pHero;

    public Transform Ranks;

    public void Init(Hero pHero)
    {
        m_pHero = pHero;

        NameText.text = pHero.Nickname;
        HpBar.fillAmount = 1;

        RankText.text = "" + pHero.Rank;

        string rankKey = "" + pHero.Rank;

        // Ranks of 100 or more activate the badge child named after the rank, and lower ranks use
        // "default".
        if( pHero.Rank >= 100 )
        {
            GameUtils.ActivateChild( Ranks, rankKey );
        }

        if ( pHero.Rank < 100 )
        {
            GameUtils.ActivateChild(Ranks, "default");

            if (pHero.Rank <= -1)
            {
                // Random.Range with ints excludes the max, so a negative rank shows the player's
                // rank plus 0 or 1, capped at MIN_LEVEL_FOR_PRACTICE.
                int randomDifference = Random.Range(0, 2);
                int botRandRank = randomDifference + GameManager.Instance.ThePlayer.Rank;

                if( botRandRank > GameManager.MIN_LEVEL_FOR_PRACTICE )
                {
                    botRandRank = GameManager.MIN_LEVEL_FOR_PRACTICE;
                }
                RankText.text = "" + botRandRank;

            }

        }


        if (GameManager.Instance.GetCurrentGameplay() == GameManager.GameplayTypes.DUEL)
        {

            // In duels the text shows the player's own rank capped at 9, not this hero's rank.
            if (GameManager.Instance.ThePlayer.Rank <= 9)
            { 
               RankText.text = "" + GameManager.Instance.ThePlayer.Rank;
            }else
            {
                RankText.text = "9";
            }


            if (pHero.Rank > 9 && GameManager.Instance.ThePlayer.Rank < 9)
            {
                GameUtils.ActivateChild(Ranks, "default");
                RankText.text = "" + GameManager.Instance.ThePlayer.Rank;
            }
        }

        if (GameManager.Instance.GetCurrentGameplay() == GameManager.GameplayTypes.DEATHMATCH && pHero.IsBot)
        {
            // The int Random.Range gives -4 to 3, so a player rank of 5 yields 1 to 8, which the
            // clamp turns into 3 to 8.
            int botRank = GameManager.Instance.ThePlayer.Rank + Random.Range(-4, 4);
            botRank = Mathf.Clamp(botRank, 3, 9);
            GameUtils.ActivateChild(Ranks, "default");
            RankText.text = "" + botRank;

        }
    }

    void Update()
    {
        // Unity's null check also holds after the hero object is destroyed.
        if (m_pHero == null)
        {
            RankText.text = ":(";
            NameText.text = "Offline";
            HpBar.fillAmount = 0;
            return;
        }

        // The cast makes the division fractional, so 30 of 120 gives 0.25.
        HpBar.fillAmount = (float)m_pHero.Hp / m_pHero.HpMax;
    }
}
