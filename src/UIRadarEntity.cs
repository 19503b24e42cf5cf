/*
 * Rotates a radar arrow on the UI's z axis so it points from the player toward one hero, taking
 * the player's facing into account. The arrow is destroyed if its hero is gone, deactivated if the
 * hero is dead, and hidden while the hero is near or invisible.
 */
using UnityEngine;

public class UIRadarEntity : MonoBehaviour 
{
    private Camera cameraRef;
    private Hero target;
	[SerializeField]
	private UnityEngine.UI.Image img;
	static float MIN_DIST = 6.8f;

    private bool initialized = false;

    /// <summary>
    /// Only the hero is stored. Update does nothing until this has been called.
    /// </summary>
    public void Initialize(Hero pHero, Camera pCam)
    {
        target = pHero;
        initialized = true;
    }

    void Update()
    {
        if (!initialized)
            return;
        
		if(target == null)
		{
			Destroy(gameObject);
			return;
		}

        if (target.IsDead())
        {
            gameObject.SetActive(false);
            return;
        }

		float dist = Vector3.Distance(GameManager.Instance.ThePlayer.transform.position, target.transform.position);
		
		// Within MIN_DIST the arrow image is turned off but the object stays active, so it
		// reappears once the hero moves away.
		if(dist < MIN_DIST || target.IsInvisible())
		{
			img.enabled = false;
			return;
		}
		else
			img.enabled = true;
		
		
		Vector3 forward = new Vector3(
			GameManager.Instance.ThePlayer.transform.forward.x,
			GameManager.Instance.ThePlayer.transform.forward.y,
			GameManager.Instance.ThePlayer.transform.forward.z).normalized;
			
		Vector3 pointer = (target.transform.position - 
						GameManager.Instance.ThePlayer.transform.position
							).normalized;

		
		// The clamp keeps rounding error in the dot product inside Acos's domain, which would
		// otherwise return NaN.
		float angle = Mathf.Acos( Mathf.Clamp(Vector3.Dot(forward,pointer), -1f, 1f) ) * Mathf.Rad2Deg;
		
		// The sign of the cross product's y picks the side. With forward (0,0,1) and the target to
		// the right (1,0,0), y is 1 and the angle is 90, so the arrow rotates to z = -90.
		if(Vector3.Cross(forward,pointer).y < 0.0f)
			transform.rotation = Quaternion.Euler(new Vector3(0,0,angle));
		else
			transform.rotation = Quaternion.Euler(new Vector3(0,0,-angle));
    }
}
