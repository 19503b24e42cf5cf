using UnityEngine;

// A team's flag base. Its trigger collider is also what the bots' line-of-sight raycasts look for.
public class FlagBase : MonoBehaviour
{
    public Hero.PlayerTeams Team;

    void OnTriggerEnter(Collider kCollider)
    {
        // The local player ("TheHero") reports a capture on reaching its own team's base with the
        // flag; the server validates it.
        if (!kCollider.name.Contains("TheHero"))
        {
            return;
        }

        Hero pPlayer = GameManager.Instance.ThePlayer;
        if (pPlayer.HasFlag && pPlayer.GetTeam() == Team)
        {
            GameManager.Instance.SendFlagCaptured(pPlayer.HeroID);
        }
    }
}
