/*
 * Moves the object at SPEED units per second toward a point one unit above the target given to
 * SetTarget, and hides the object once that target is null.
 */
using UnityEngine;

public class Incinerate : MonoBehaviour 
{
	private Transform m_pTarget;
	private float SPEED = 19f;//lower = slower

	public void SetTarget( Transform pTarget )	
	{
		m_pTarget = pTarget;

	}
	
	// Update is called once per frame
	void Update () 
	{
		if ( m_pTarget == null )
		{
			gameObject.SetActive(false);
			return;
		}

		// The stop distance is measured to the target's origin, not to the raised point it moves
		// toward.
		if ( Vector3.Distance( transform.position, m_pTarget.transform.position ) < 0.1f )
            return;
        transform.position = Vector3.MoveTowards(transform.position, m_pTarget.transform.position + Vector3.up*1, Time.deltaTime * SPEED);


	}
}
