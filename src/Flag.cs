using UnityEngine;

// The warsong flag. Its trigger collider is also what the bots' line-of-sight raycasts look for.
public class Flag : MonoBehaviour
{
    void OnTriggerEnter(Collider kCollider)
    {
        // The local player ("TheHero") reports the pick-up, and so does a bot, which every client
        // runs; the server validates it.
        Hero pHero = kCollider.name.Contains("TheHero") ? GameManager.Instance.ThePlayer : kCollider.GetComponent<Hero>();
        if (pHero != null && (pHero == GameManager.Instance.ThePlayer || pHero.IsBot))
        {
            GameManager.Instance.SendFlagTaken(pHero.HeroID);
        }
    }
}
