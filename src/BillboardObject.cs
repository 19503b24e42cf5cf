/*
 * Each frame turns the object to face along the main camera's forward direction, using the
 * camera's up vector.
 */
using UnityEngine;

public class BillboardObject : MonoBehaviour {

	Transform m_pCamera;
	
	void Update () {
		if ( m_pCamera == null )
			m_pCamera = GameManager.Instance.mainCam.transform;

		transform.LookAt( transform.position + m_pCamera.rotation * -Vector3.back,m_pCamera.rotation * Vector3.up);
	}
}
