/*
 * Shakes Cam around the local rest pose saved in Awake. StartShake stores its parameters and sets
 * m_fShakeTime to 0, which starts the shake. Each LateUpdate then advances that clock, turns it
 * into a 0–1 strength and moves Cam by a fresh random offset. A negative clock means idle, so Cam
 * is left alone between shakes, and a new StartShake restarts from zero even in the middle of a
 * shake.
 */
using UnityEngine;

// Owns the match camera (Cam, a child of the GameCamera rig) and shakes it locally.
public class CameraManager : MonoBehaviour
{
    public static CameraManager Instance;

    public enum ShakeTypes
    {
        Random
    }

    public Camera Cam;

    private float m_fMagnitude;
    private float m_fDuration;
    private float m_fFadeIn;
    private float m_fFadeOut;
    private bool m_bAffectPosition;
    private bool m_bAffectRotation;
    private float m_fShakeTime = -1.0f;
    private Vector3 m_vRestPosition;
    private Quaternion m_kRestRotation;

    void Awake()
    {
        Instance = this;
        // The pose Cam has at Awake is the one every shake returns to; local moves made to Cam
        // later are overwritten while a shake runs.
        m_vRestPosition = Cam.transform.localPosition;
        m_kRestRotation = Cam.transform.localRotation;
    }

    public void StartShake(ShakeTypes eType, float fMagnitude, float fDuration, float fFadeIn, float fFadeOut, bool bAffectPosition, bool bAffectRotation)
    {
        m_fMagnitude = fMagnitude;
        m_fDuration = fDuration;
        m_fFadeIn = fFadeIn;
        m_fFadeOut = fFadeOut;
        m_bAffectPosition = bAffectPosition;
        m_bAffectRotation = bAffectRotation;
        m_fShakeTime = 0.0f;
    }

    void LateUpdate()
    {
        if (m_fShakeTime < 0.0f)
        {
            return;
        }

        m_fShakeTime += Time.deltaTime;

        // Fades in, holds for the duration, then fades out.
        float fStrength = 0.0f;
        // For example, a fade-in of 0.5 s with 0.25 s elapsed gives strength 0.5. A fade of zero
        // length fails its range check, so its division is never reached.
        if (m_fShakeTime < m_fFadeIn)
        {
            fStrength = m_fShakeTime / m_fFadeIn;
        }
        else if (m_fShakeTime < m_fFadeIn + m_fDuration)
        {
            fStrength = 1.0f;
        }
        else if (m_fShakeTime < m_fFadeIn + m_fDuration + m_fFadeOut)
        {
            fStrength = 1.0f - (m_fShakeTime - m_fFadeIn - m_fDuration) / m_fFadeOut;
        }
        else
        {
            // This last frame still runs the code below with strength 0, which puts Cam back
            // exactly at rest.
            m_fShakeTime = -1.0f;
        }

        float fAmount = m_fMagnitude * fStrength;
        Cam.transform.localPosition = m_vRestPosition;
        Cam.transform.localRotation = m_kRestRotation;

        if (m_bAffectPosition)
        {
            Cam.transform.localPosition = m_vRestPosition + RandomVector() * fAmount;
        }

        if (m_bAffectRotation)
        {
            // An amount of 0.1 turns Cam by up to ±1 degree per axis.
            Cam.transform.localRotation = m_kRestRotation * Quaternion.Euler(RandomVector() * fAmount * 10.0f);
        }
    }

    Vector3 RandomVector()
    {
        return new Vector3(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f));
    }
}
