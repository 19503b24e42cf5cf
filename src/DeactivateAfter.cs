/*
 * Hides its GameObject once the seconds given to Init have passed; -1 marks the timer idle, so
 * nothing happens before Init.
 */
using UnityEngine;

public class DeactivateAfter : MonoBehaviour 
{
	float m_fStartTime = -1f;
	float m_fDeactivateTime = -1f;
	
	public void Init( float fTime )
	{
		m_fStartTime = Time.time;
		m_fDeactivateTime = fTime;
	}
	
	void Update () 
	{
		if ( m_fDeactivateTime <= -1f )
			return;
		
		if ( (Time.time - m_fStartTime) > m_fDeactivateTime )
		{
			m_fDeactivateTime = -1f;
			gameObject.SetActive( false );
		}
	}
}
