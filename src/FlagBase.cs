using UnityEngine;

// A team's flag base. Its trigger collider is also what the bots' line-of-sight raycasts look for.
public class FlagBase : MonoBehaviour
{
    public Hero.PlayerTeams Team;

    void OnTriggerEnter(Collider kCollider)
    {
        // The local player ("TheHero"), or a bot, which every client runs, reports a capture on
        // reaching its own team's base with the flag; the server validates it.
        Hero pHero = kCollider.name.Contains("TheHero") ? GameManager.Instance.ThePlayer : kCollider.GetComponent<Hero>();
        if (pHero == null || (pHero != GameManager.Instance.ThePlayer && !pHero.IsBot))
        {
            return;
        }

        if (pHero.HasFlag && pHero.GetTeam() == Team)
        {
            GameManager.Instance.SendFlagCaptured(pHero.HeroID);
        }
    }
}
