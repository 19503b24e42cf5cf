/*
 * Spawns effect prefabs by name and tracks the spawned instances so ClearEffects can destroy them
 * all at once. Awake maps each prefab's object name to it, so names must be unique: a duplicate
 * makes Dictionary.Add throw, and an unknown name in AddEffect throws KeyNotFoundException.
 */
using System.Collections.Generic;
using UnityEngine;

public class EffectsManager : MonoBehaviour
{
    public static EffectsManager Instance;

    // The effect prefabs, looked up by their names (e.g. "Firebolt", "DamageText").
    public GameObject[] EffectPrefabs;

    private Dictionary<string, GameObject> m_kPrefabs = new Dictionary<string, GameObject>();
    private List<GameObject> m_kEffects = new List<GameObject>();

    void Awake()
    {
        Instance = this;
        for (int i = 0; i < EffectPrefabs.Length; i++)
        {
            m_kPrefabs.Add(EffectPrefabs[i].name, EffectPrefabs[i]);
        }
    }

    public GameObject AddEffect(string strEffectName, Vector3 vPosition)
    {
        // Unity's == null is true for destroyed objects, so effects that have already gone are
        // pruned here.
        m_kEffects.RemoveAll(pEffect => pEffect == null);

        GameObject pNewEffect = Instantiate(m_kPrefabs[strEffectName], vPosition, Quaternion.identity);
        m_kEffects.Add(pNewEffect);
        return pNewEffect;
    }

    public void ClearEffects()
    {
        for (int i = 0; i < m_kEffects.Count; i++)
        {
            if (m_kEffects[i] != null)
            {
                Destroy(m_kEffects[i]);
            }
        }

        m_kEffects.Clear();
    }
}
