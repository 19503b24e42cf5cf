using UnityEngine;

/// <summary>
/// Moves at SPEED units per second toward a point one unit above the target. It deactivates once
/// the target is null or that point is within 0.1 units.
/// </summary>
public class Thunderbolt : MonoBehaviour {
	private Transform m_pTarget;
	private float SPEED = 75f;//lower = slower

	public void SetTarget( Transform pTarget )	
	{
		m_pTarget = pTarget;
	}
	void Update () {

		if ( m_pTarget == null )
		{
			gameObject.SetActive(false);
			return;
		}

		if ( Vector3.Distance( transform.position, m_pTarget.transform.position + Vector3.up*1 ) < 0.1f )
        {
			gameObject.SetActive(false);
            return;
        }

        transform.position = Vector3.MoveTowards(transform.position, m_pTarget.transform.position + Vector3.up*1, Time.deltaTime * SPEED);

		
	}
}
