/*
 * Drives an automated test session when GameManager.ENABLE_BOT_SESSION is set. Once connected, it
 * waits a second, logs in with a random hero class, and then keeps requesting random matches
 * whenever the player is not playing. A single countdown paces every step, so each Update does at
 * most one action.
 */
using UnityEngine;

public class BotTest : MonoBehaviour
{
    bool selectedClass = false; 
    float timeToWait;

	void Start () 
    {
        timeToWait = 1.0f;
  		
	}
	
	void Update () 
    {
        if (!GameManager.ENABLE_BOT_SESSION)
            return;
        if (!GameManager.Instance.IsConnected())
            return;
        
        if (timeToWait > 0.0f)
        {
            timeToWait -= Time.deltaTime;
            return;
        }

        if (!selectedClass)
        {
            selectedClass = true;
            // Random.Range with ints excludes the upper bound, so class values 0 to 4 are chosen.
            GameManager.Instance.SendMessage("OnLoginWithPlayerClass", (Hero.HeroClasses)Random.Range(0,5));
            timeToWait = Random.Range(3.0f, 5.0f);
            return;
        }

        if (!GameManager.Instance.ThePlayer.IsPlaying)
        {
            // The value is 0 to 3: 0 asks for DUEL, 1 for DEATHMATCH, and 2 or 3 for WARSONG, so
            // WARSONG comes up half the time.
            var iNumber = Random.Range(0, 4);
            if (iNumber == 0)
                GameManager.Instance.RequestMatchClick(GameManager.GameplayTypes.DUEL);
            else
                if (iNumber == 1)
                    GameManager.Instance.RequestMatchClick(GameManager.GameplayTypes.DEATHMATCH);
                else
                    GameManager.Instance.RequestMatchClick(GameManager.GameplayTypes.WARSONG);

            GameManager.Instance.ThePlayer.ForceBot();
            timeToWait = 10.0f; 
        }
        else
            timeToWait = 3.0f;
	}
}
