using UnityEngine;

// The match camera rig: follows the local player at a fixed offset.
public class GameCamera : MonoBehaviour
{
    public Vector3 Offset = new Vector3(0.0f, 14.0f, -9.0f);
    public float FollowSpeed = 6.0f;

    void LateUpdate()
    {
        transform.position = Vector3.Lerp(transform.position, GetTargetPosition(), Time.deltaTime * FollowSpeed);
    }

    public void SnapInstant()
    {
        transform.position = GetTargetPosition();
    }

    Vector3 GetTargetPosition()
    {
        return GameManager.Instance.ThePlayer.transform.position + Offset;
    }
}
