/*
 * Static helpers for switching, destroying and finding child transforms, picking random items or
 * enum values, and rewinding an animation; none keeps state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GameUtils
{
    public static Transform ActivateChild(Transform pParent, string strChildName)
    {
        if (pParent == null)
        {
            return null;
        }

        // Every child is switched: exact-name matches on, all others off. With several matches the
        // last one is returned; with none, all children are hidden and null comes back.
        Transform pActivated = null;
        foreach (Transform pChild in pParent)
        {
            bool bMatch = pChild.name == strChildName;
            pChild.gameObject.SetActive(bMatch);
            if (bMatch)
            {
                pActivated = pChild;
            }
        }

        return pActivated;
    }

    public static void DeactivateChildren(Transform pParent)
    {
        foreach (Transform pChild in pParent)
        {
            pChild.gameObject.SetActive(false);
        }
    }

    public static void DestroyChildren(Transform pParent)
    {
        DestroyChildren(pParent, false);
    }

    public static void DestroyChildren(Transform pParent, bool bImmediate)
    {
        // The loop runs from the last index down because DestroyImmediate detaches each child at
        // once, which would shift later indices in a forward loop.
        for (int i = pParent.childCount - 1; i >= 0; i--)
        {
            GameObject pChild = pParent.GetChild(i).gameObject;
            if (bImmediate)
            {
                UnityEngine.Object.DestroyImmediate(pChild);
            }
            else
            {
                UnityEngine.Object.Destroy(pChild);
            }
        }
    }

    public static Transform FindChildRecursive(Transform pRoot, string strName)
    {
        // Depth-first: each child is checked before its own descendants, and pRoot itself is never
        // compared.
        foreach (Transform pChild in pRoot)
        {
            if (pChild.name == strName)
            {
                return pChild;
            }

            Transform pFound = FindChildRecursive(pChild, strName);
            if (pFound != null)
            {
                return pFound;
            }
        }

        return null;
    }

    public static T[] GetAllComponents<T>(Transform pRoot) where T : Component
    {
        // The true argument includes inactive objects, and the result also holds pRoot's own
        // components.
        return pRoot.GetComponentsInChildren<T>(true);
    }

    public static T Random<T>(T[] aItems)
    {
        // Random.Range with ints excludes the maximum, so every index can be picked; an empty
        // array throws.
        return aItems[UnityEngine.Random.Range(0, aItems.Length)];
    }

    public static T Random<T>(List<T> kItems)
    {
        return kItems[UnityEngine.Random.Range(0, kItems.Count)];
    }

    // A random value of the enum from 0 up to (not including) the given sentinel, e.g. ALL_CLASSES.
    public static T Random<T>(T eEnd) where T : struct, Enum
    {
        // For example, A=0, B=1, C=2, ALL_CLASSES=3 with eEnd ALL_CLASSES picks among A, B and C;
        // negative values are skipped.
        List<T> kValues = new List<T>();
        foreach (T eValue in Enum.GetValues(typeof(T)))
        {
            int iValue = Convert.ToInt32(eValue);
            if (iValue >= 0 && iValue < Convert.ToInt32(eEnd))
            {
                kValues.Add(eValue);
            }
        }

        return Random(kValues);
    }

    public static void Reset(Animation pAnim)
    {
        pAnim[pAnim.clip.name].time = 0.0f;
        pAnim.Sample();
    }
}
