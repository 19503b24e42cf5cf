/*
 * Connects the shop to a store backend. Initialize gathers the product names of shop items marked
 * IsInApp and adds the permanent packs. It then takes the AndroidInAppImplementation that
 * RequireComponent ensures, registers this object as its callbacks handler and calls Init. The
 * backend answers through the handler methods: the product list, the processing, failure and
 * success popups, the purchase outcome and restored packs. GameClient.AvoidDisconnection is raised
 * while a purchase processes and lowered on either outcome popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AndroidInAppImplementation))]
public class WoW_InAppManager : MonoBehaviour, InAppsCallbacksHandler
{
    public static WoW_InAppManager Instance;

    [NonSerialized]
    public bool isready;

    private static readonly string[] PERMANENT_PRODUCTS = { "warlock_pack", "sorcerer_pack" };

    private InAppImplementation m_pImplementation;
    private InAppPurchaseProduct[] m_aProducts = new InAppPurchaseProduct[0];
    private Action m_pOnPurchaseSuccess;

    void Awake()
    {
        Instance = this;
    }

    public void Initialize()
    {
        // Permanent IDs also go into the product list, without duplicates, so the backend gets
        // them even when no shop item names them.
        List<string> kPermanentIds = new List<string>(PERMANENT_PRODUCTS);
        List<string> kProductIds = new List<string>();
        foreach (GameManager.ShopItemInfo pInfo in GameManager.Instance.ShopItemsInfos)
        {
            if (pInfo.IsInApp)
            {
                kProductIds.Add(pInfo.ProductName);
            }
        }

        foreach (string strPermanentId in kPermanentIds)
        {
            if (!kProductIds.Contains(strPermanentId))
            {
                kProductIds.Add(strPermanentId);
            }
        }

        m_pImplementation = GetComponent<AndroidInAppImplementation>();
        m_pImplementation.SetCallbacksHandler(this);
        m_pImplementation.Init(kProductIds, kPermanentIds);
    }

    void OnApplicationPause(bool bPause)
    {
        if (!bPause)
        {
            // m_pImplementation stays null until Initialize has run.
            m_pImplementation.OnApplicationResumed();
        }
    }

    // The success callback waits until the store (and, for consumables, the server) confirms.
    public void PurchaseProduct(string strProductName, Action pOnSuccess)
    {
        // Only one pending success action is kept; starting another purchase replaces it.
        m_pOnPurchaseSuccess = pOnSuccess;
        m_pImplementation.PurchaseProduct(strProductName);
    }

    public void PurchaseProduct(int iShopItemID, Action pOnSuccess)
    {
        PurchaseProduct(GameManager.Instance.GetShopItemInfo(iShopItemID).ProductName, pOnSuccess);
    }

    // The store's price once known, the shop item's own price until then.
    public string GetPriceForPurchaseButton(int iShopItemID)
    {
        GameManager.ShopItemInfo pInfo = GameManager.Instance.GetShopItemInfo(iShopItemID);
        InAppPurchaseProduct pProduct = GetInAppProductInfo(pInfo.ProductName);
        if (pProduct == null)
        {
            return pInfo.ProductFakePrice;
        }

        return pProduct.price;
    }

    public InAppPurchaseProduct GetInAppProductInfo(string strProductName)
    {
        foreach (InAppPurchaseProduct pProduct in m_aProducts)
        {
            // Store IDs are matched by the part after their last dot: "a.b.warlock_pack" matches
            // "warlock_pack", and an ID without a dot is compared whole.
            if (pProduct.id.Substring(pProduct.id.LastIndexOf('.') + 1) == strProductName)
            {
                return pProduct;
            }
        }

        return null;
    }

    public void OnInappPurchaseProductsReady(InAppPurchaseProduct[] aProducts)
    {
        m_aProducts = aProducts;
        isready = true;
    }

    public void ShowProcessingPopup()
    {
        GameClient.AvoidDisconnection = true;
        GameManager.Instance.ShowWaitingPopup("processing...", false, true, true);
    }

    public void ShowPurchaseFailedPopup()
    {
        GameClient.AvoidDisconnection = false;
        m_pOnPurchaseSuccess = null;
        GameManager.Instance.InappFeedbackUI.TitleText.text = "Purchase";
        GameManager.Instance.ShowInAppFeedbackMenu("purchase failed!", true);
    }

    public void ShowPurchaseSuccessfulPopup()
    {
        GameClient.AvoidDisconnection = false;

        // After a consumable the popup already shows the server's validation answer.
        if (GameManager.Instance.InappFeedbackUI.gameObject.activeSelf)
        {
            return;
        }

        GameManager.Instance.InappFeedbackUI.TitleText.text = "Purchase";
        GameManager.Instance.ShowInAppFeedbackMenu("purchase successful!", true);
    }

    public void FinalizeInAppPurchase(bool bSuccess)
    {
        // Clearing before the call means a second finalize does nothing, and an action that starts
        // a new purchase keeps that purchase's own pending action.
        Action pOnSuccess = m_pOnPurchaseSuccess;
        m_pOnPurchaseSuccess = null;
        if (bSuccess && pOnSuccess != null)
        {
            pOnSuccess();
        }
    }

    // A permanent purchase the store still knows of (e.g. after a reinstall).
    public void OnPurchaseRestored(string strProductId)
    {
        // Uses the same last-dot stripping as GetInAppProductInfo; IDs other than the two packs
        // are ignored.
        string strProductName = strProductId.Substring(strProductId.LastIndexOf('.') + 1);
        if (strProductName == "warlock_pack")
        {
            GameManager.PlayerData.UnlockedWarlock = true;
        }
        else if (strProductName == "sorcerer_pack")
        {
            GameManager.PlayerData.UnlockedSorcerer = true;
        }
    }
}
