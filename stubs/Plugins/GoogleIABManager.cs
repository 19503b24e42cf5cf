// Stands in for Prime31's GoogleIABManager (the Google Play In-App Billing plug-in's events).
// GoogleIAB queues its answers here; this component, created on GoogleIAB.init, raises them on
// the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each Raise method queues a closure that fires the matching static event, and Update on the one
/// component StartSession creates runs the queue until it is empty, so an answer queued by a
/// handler also runs that frame. StartSession drops all listeners and queued answers.
/// </summary>
public class GoogleIABManager : MonoBehaviour
{
    public static event Action billingSupportedEvent;
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
    public static event Action<string, int> purchaseFailedEvent;
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string> consumePurchaseFailedEvent;
    public static event Action<GooglePurchase> consumePurchaseSucceededEvent;

    private static GoogleIABManager s_pInstance;
    private static Queue<Action> s_kPending = new Queue<Action>();

    void Update()
    {
        while (s_kPending.Count > 0)
        {
            s_kPending.Dequeue()();
        }
    }

    // A new billing session (tests build many scenes in one process) drops the listeners and
    // answers of the previous one.
    internal static void StartSession()
    {
        billingSupportedEvent = null;
        queryInventorySucceededEvent = null;
        queryInventoryFailedEvent = null;
        purchaseFailedEvent = null;
        purchaseSucceededEvent = null;
        consumePurchaseFailedEvent = null;
        consumePurchaseSucceededEvent = null;
        s_kPending.Clear();

        if (s_pInstance == null)
        {
            s_pInstance = new GameObject("GoogleIABManager").AddComponent<GoogleIABManager>();
        }
    }

    internal static void RaiseBillingSupported()
    {
        s_kPending.Enqueue(() => billingSupportedEvent?.Invoke());
    }

    internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> kPurchases, List<GoogleSkuInfo> kInfos)
    {
        s_kPending.Enqueue(() => queryInventorySucceededEvent?.Invoke(kPurchases, kInfos));
    }

    internal static void RaisePurchaseFailed(string strError, int iResponse)
    {
        s_kPending.Enqueue(() => purchaseFailedEvent?.Invoke(strError, iResponse));
    }

    internal static void RaisePurchaseSucceeded(GooglePurchase pPurchase)
    {
        s_kPending.Enqueue(() => purchaseSucceededEvent?.Invoke(pPurchase));
    }

    internal static void RaiseConsumePurchaseFailed(string strError)
    {
        s_kPending.Enqueue(() => consumePurchaseFailedEvent?.Invoke(strError));
    }

    internal static void RaiseConsumePurchaseSucceeded(GooglePurchase pPurchase)
    {
        s_kPending.Enqueue(() => consumePurchaseSucceededEvent?.Invoke(pPurchase));
    }
}
