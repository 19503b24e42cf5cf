/*
 * Pauses and clears every registered particle system while a panel is open, then resumes them when
 * it closes. Each instance adds itself to a static map keyed by its transform's instance ID in
 * Awake and removes itself in OnDestroy. The static methods walk that map.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIDisableParticlesOnPanelOpen : MonoBehaviour
{
    public static void OnPanelOpen()
    {
        foreach (var item in m_kInstances)
        {
            item.Value.particles.Clear();
            item.Value.particles.Stop();
        }
    }

    public static void OnPanelClose()
    {
        foreach (var item in m_kInstances)
        {
            // Only systems whose own object is active resume, so ones hidden meanwhile stay
            // stopped.
            if (item.Value.particles.gameObject.activeSelf)
                item.Value.particles.Play();
        }
    }

    /// <summary>
    /// Keyed by transform instance ID; Dictionary.Add throws if the same key is added twice.
    /// </summary>
    static Dictionary<int, UIDisableParticlesOnPanelOpen> m_kInstances = new Dictionary<int, UIDisableParticlesOnPanelOpen>();

    private ParticleSystem particles;
    void Awake()
    {
        m_kInstances.Add(transform.GetInstanceID(), this);
        particles = GetComponent<ParticleSystem>();
    }

    void OnDestroy()
    {
        m_kInstances.Remove(transform.GetInstanceID());
    }
}
