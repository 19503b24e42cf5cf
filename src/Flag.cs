using UnityEngine;

// The warsong flag. Its trigger collider is also what the bots' line-of-sight raycasts look for.
public class Flag : MonoBehaviour
{
    void OnTriggerEnter(Collider kCollider)
    {
        // Only the local player ("TheHero") reports the pick-up; the server validates it.
        if (kCollider.name.Contains("TheHero"))
        {
            GameManager.Instance.SendFlagTaken(GameManager.Instance.ThePlayer.HeroID);
        }
    }
}
