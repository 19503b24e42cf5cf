/*
 * Bridges the game's purchase flow to the GoogleIAB plugin on Android. Init copies the product
 * lists, starts the plugin and subscribes to its events. Once billing is reported as supported, an
 * inventory query builds the product array that later lookups and purchases rely on, and any
 * purchases it returns are replayed as restores. A purchase cuts the requested id down to its last
 * dot-separated segment, maps that back to a queried full id and asks the plugin to buy it. Plugin
 * callbacks send results to the callbacks handler, so SetCallbacksHandler must be called before
 * Init.
 */
using System.Collections.Generic;
using UnityEngine;

public class AndroidInAppImplementation : MonoBehaviour, InAppImplementation
{
    public const string ANDROID_PUBLIC_KEY = "YOUR_GOOGLE_PLAY_LICENSE_PUBLIC_KEY";
    private const bool LOGS_ARE_ENABLED = false;


    /// <summary>
    /// Full ids sent to the inventory query. Init copies them into a new list, so later changes to
    /// the caller's list have no effect here.
    /// </summary>
    private List<string> productIdsToQuery;
    /// <summary>
    /// Ids of non-consumable products. IsProductConsumable compares only their last dot-separated
    /// segment.
    /// </summary>
    private List<string> permanentProductIds;
    /// <summary>
    /// Null until an inventory query succeeds, and Init sets it back to null. GetProductFromName
    /// returns null while it is null.
    /// </summary>
    private InAppPurchaseProduct[] products;

    private bool googleIsBillingSupported;
    /// <summary>
    /// Set while an inventory query is in flight and cleared on success. Together with
    /// googleIsQueryInventoryOk it decides whether OnApplicationResumed starts another query.
    /// </summary>
    private bool googleIsQueryInventoryLocked;
    private bool googleIsQueryInventoryOk;
    private InAppsCallbacksHandler callbacksHandler;
    /// <summary>
    /// Short name of the product being bought: "com.game.gold" is stored as "gold".
    /// </summary>
    private string suspendedPurchaseProductId = string.Empty;

    #region InAppImplementation methods
    public void SetCallbacksHandler(InAppsCallbacksHandler callbacksHandler)
    {
        Log("AndroidInAppImplementation::SetCallbacksHandler");
        this.callbacksHandler = callbacksHandler;
    }

    public void Init(List<string> productIds, List<string> permanentIds)
    {
        Log("AndroidInAppImplementation::Init");
        products = null;

        this.productIdsToQuery = new List<string>();
        for (int i = 0, imax = productIds.Count; i < imax; i++)
        {
            this.productIdsToQuery.Add(productIds[i]);
        }

        this.permanentProductIds = new List<string>();
        for (int i = 0, imax = permanentIds.Count; i < imax; i++)
        {
            this.permanentProductIds.Add(permanentIds[i]);
        }

        // The plugin reports billing support through the event subscribed next, and the inventory
        // query waits for that event.
        GoogleIAB.init(ANDROID_PUBLIC_KEY);
        GoogleIABManager.billingSupportedEvent += BillingSupportedEvent;
        this.RegisterToGoogleIabManagerEvents();        
    }

    public void PurchaseProduct(string productId)
    {
        Log("PurchaseProduct: " + productId);
        // Requests made before billing support is reported are dropped without any callback.
        if (googleIsBillingSupported)
        {
            // LastIndexOf returns -1 when there is no dot, so adding 1 gives 0 and an id without
            // dots is kept whole.
            suspendedPurchaseProductId = productId.Substring(productId.LastIndexOf('.') + 1);
            BuyWithGoogle();
        }
    }

    public void OnApplicationResumed()
    {
        // A resume retries the query only when billing works, no query has succeeded yet and none
        // is marked in flight.
        if (googleIsBillingSupported && 
            !googleIsQueryInventoryOk && 
            !googleIsQueryInventoryLocked)
        {
            this.QueryInventory();
        }
    }

    public void RestorePurchases()
    {

    }
    #endregion

    private void OnApplicationQuit()
    {
        GoogleIAB.unbindService();
    }

    #region Billing related methods
    private void BillingSupportedEvent()
    {
        Log("BillingSupportedEvent");
        googleIsBillingSupported = true;
        this.QueryInventory();
    }

    private void QueryInventory()
    {
        Log("Query Inventory");
        googleIsQueryInventoryLocked = true;

        // Handlers are added for each query and removed by RemoveQueryInventoryEvents after either
        // outcome, so repeated queries do not stack handlers.
        GoogleIABManager.queryInventorySucceededEvent += QueryInventorySucceded;
        GoogleIABManager.queryInventoryFailedEvent += QueryInventoryFailed;

        GoogleIAB.queryInventory(productIdsToQuery.ToArray());
    }

    private void QueryInventorySucceded(List<GooglePurchase> purchases, List<GoogleSkuInfo> infos)
    {
        Log("Query inventory - SUCCESS - purchases.count: " + purchases.Count + " - infos.count: " + infos.Count);
        googleIsQueryInventoryLocked = false;
        googleIsQueryInventoryOk = true;

        // The product array must be built before purchases are replayed, because PurchaseSucceeded
        // looks products up in it.
        this.SetInventory(infos);
        this.RestorePurchases(purchases);

        // The handler receives the products only after restored purchases have been reported.
        callbacksHandler.OnInappPurchaseProductsReady(products);
        RemoveQueryInventoryEvents();
    }

    private void QueryInventoryFailed(string error)
    {
        Log("Query inventory - FAILED - " + error);

        googleIsQueryInventoryOk = false;
        RemoveQueryInventoryEvents();
    }

    private void RemoveQueryInventoryEvents()
    {
        GoogleIABManager.queryInventorySucceededEvent -= QueryInventorySucceded;
        GoogleIABManager.queryInventoryFailedEvent -= QueryInventoryFailed;
    }

    private void RegisterToGoogleIabManagerEvents()
    {
        Log("RegisterToGoogleIabManagerEvents");
        // Purchase and consume outcomes from the plugin. Failures show the failure popup, a live
        // purchase goes through PurchaseSucceeded with popups enabled, and a successful consume
        // finishes the purchase.
        GoogleIABManager.purchaseFailedEvent += ((string str, int response) =>
        {
            Log("purchaseFailedEvent " + response);
            callbacksHandler.ShowPurchaseFailedPopup();
        });

        GoogleIABManager.purchaseSucceededEvent += ((GooglePurchase purchase) =>
        {
            Log("purchaseSucceededEvent");
            this.PurchaseSucceeded(true, purchase);
        });

        GoogleIABManager.consumePurchaseFailedEvent += (str =>
        {
            Log("ConsumePurchaseFailedEcent - " + str);
            callbacksHandler.ShowPurchaseFailedPopup();
        });

        GoogleIABManager.consumePurchaseSucceededEvent += ((GooglePurchase purchase) =>
        {
            Log("ConsumePurchaseSucceededvcent - productId: " + purchase.productId);
            this.FinalizeSuccessfulPurchase();
        });
    }
    #endregion

    private void SetInventory(List<GoogleSkuInfo> infos)
    {
        products = new InAppPurchaseProduct[infos.Count];

        int i = 0;
        foreach(GoogleSkuInfo skuInfo in infos)
        {
            InAppPurchaseProduct product = new InAppPurchaseProduct();
            product.id = skuInfo.productId;
            product.price = skuInfo.price;
            product.title = skuInfo.title;
            product.description = skuInfo.description;
            product.currencyCode = skuInfo.priceCurrencyCode;
            product.type = skuInfo.type;
            product.isConsumable = this.IsProductConsumable(skuInfo.productId);
            // Micros are millionths of the currency unit: 1990000 becomes 1.99.
            product.localizedPrice = (double)skuInfo.priceAmountMicros / 1000000;
            Log("SetInventory - PRODUCT - id: " + product.id + 
                                    " - price: " + product.price +
                                    " - trackablePrice: " + product.localizedPrice +
                                    " - currencyCode: " + product.currencyCode +
                                    " - isConsumable: " + product.isConsumable);

            products[i++] = product;
        }
    }

    /// <summary>
    /// A product is consumable unless its short name matches the short name of a permanent id. For
    /// example, "com.game.noads" counts as permanent if the list holds "other.prefix.noads".
    /// </summary>
    private bool IsProductConsumable(string productId)
    {
        string productName = productId.Substring(productId.LastIndexOf('.') + 1);
        for (int i = 0, imax = permanentProductIds.Count; i < imax; i++)
        {
            string permanentProductName = permanentProductIds[i].Substring(permanentProductIds[i].LastIndexOf('.') + 1);
            if (permanentProductName.Equals(productName))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Purchases returned by the inventory query are replayed without popups. Permanent ones are
    /// reported as restored, and consumables are sent for validation again.
    /// </summary>
    private void RestorePurchases(List<GooglePurchase> purchases)
    {
        Log("Restore Purchases - count: " + (null == purchases ? "NULL" : (purchases.Count + "")));
        foreach (GooglePurchase p in purchases)
        {
            this.PurchaseSucceeded(false, p);
        }
    }

    private void PurchaseSucceeded(bool showPopup, GooglePurchase purchase)
    {
        Log("PurchaseSucceeded - showPopup: " + showPopup + " - purchase: " + purchase.ToString());

        string productName = purchase.productId.Substring(purchase.productId.LastIndexOf('.') + 1);
        Log("PurchaseSucceeded - productName: " + productName);

        // Purchases for products missing from the queried inventory are ignored, and so is every
        // purchase before the first successful query.
        InAppPurchaseProduct product = GetProductFromName(productName);
        
        if(null == product)
        {
            return;
        }
        Log("PurchaseSucceeded - product.id: " + product.id + " - product.isConsumable: " + product.isConsumable);

        // Consumables are not finalized here. They go to GameManager.Instance.ValidatePurchase,
        // and FinalizeSuccessfulPurchase runs when the plugin reports a successful consume.
        if (product.isConsumable)
        {
            UIDebug.Log("PurchaseSucceeded " + product.id + " token=" + purchase.purchaseToken);
            GameManager.Instance.ValidatePurchase(purchase);
            
        }
        else
        {
            // Live purchases of permanent products finish at once, while replayed ones only report
            // the product id as restored.
            if (showPopup)
            {
                this.FinalizeSuccessfulPurchase();               
            }
            else
            {
                callbacksHandler.OnPurchaseRestored(product.id);
            }
        }
    }



    private void FinalizeSuccessfulPurchase()
    {
        Log("FinalizeSuccessfulPurchase");
        callbacksHandler.FinalizeInAppPurchase(true);
        callbacksHandler.ShowPurchaseSuccessfulPopup();
    }

    private void BuyWithGoogle()
    {
        Log("BuyWithGoogle " + suspendedPurchaseProductId);
        callbacksHandler.ShowProcessingPopup();

        // Maps the short name back to a queried full id. An empty result means there was no match,
        // and no purchase request is sent.
        string productId = GetFullyQualifiedProductIdForProduct(suspendedPurchaseProductId);
        if (!string.IsNullOrEmpty(productId))
        {
            GoogleIAB.purchaseProduct(productId);
        }
    }

    private string GetFullyQualifiedProductIdForProduct(string productName)
    {
        foreach(InAppPurchaseProduct p in products)
        {
            if(productName.Equals(p.id.Substring(p.id.LastIndexOf('.') + 1)))
            {
                return p.id;
            }
        }
        Log("productName " + productName);
        return string.Empty;
    }

    /// <summary>
    /// Looks a product up by short name, and the first product whose id ends in that segment wins.
    /// </summary>
    public InAppPurchaseProduct GetProductFromName(string productName)
    {
        Log("GetProductFromName - productName: " + productName);
        if(null == products)
        {
            Log("#################### GetProductFromName - null == products");
            return null;
        }

        foreach(InAppPurchaseProduct p in products)
        {
             string tmp = p.id.Substring(p.id.LastIndexOf('.') + 1);
            if(productName == tmp)
            {
                return p;
            }
        }
        Log("GetProductFromName - returning null");
        return null;
    }


    #region Logs
    private void Log(string logStr)
    {
    }
    #endregion
}
