// Stands in for Prime31's GoogleIAB (the Google Play In-App Billing plug-in). There is no store here:
// it knows no earlier purchases, offers every SKU asked at a plain price, and answers every purchase
// "not paid" unless a test has set TestPaysPurchases. Its answers come as GoogleIABManager events
// on the next frame, as the real plug-in answers asynchronously.
using System;
using System.Collections.Generic;

public static class GoogleIAB
{
    // For tests only: when true, purchases are paid and succeed with a made-up token.
    public static bool TestPaysPurchases;

    private static Dictionary<string, string> s_kOwned = new Dictionary<string, string>();

    public static void init(string publicKey)
    {
        s_kOwned.Clear();
        GoogleIABManager.StartSession();
        GoogleIABManager.RaiseBillingSupported();
    }

    public static void unbindService()
    {
    }

    public static void queryInventory(string[] skus)
    {
        List<GoogleSkuInfo> kInfos = new List<GoogleSkuInfo>();
        foreach (string strSku in skus)
        {
            GoogleSkuInfo pInfo = new GoogleSkuInfo();
            pInfo.productId = strSku;
            pInfo.price = "$0.99";
            pInfo.priceAmountMicros = 990000;
            pInfo.priceCurrencyCode = "USD";
            pInfo.title = strSku;
            pInfo.description = strSku;
            pInfo.type = "inapp";
            kInfos.Add(pInfo);
        }

        GoogleIABManager.RaiseQueryInventorySucceeded(new List<GooglePurchase>(), kInfos);
    }

    public static void purchaseProduct(string sku)
    {
        if (!TestPaysPurchases)
        {
            // 1 = USER_CANCELED: the purchase was not paid.
            GoogleIABManager.RaisePurchaseFailed("purchase not paid (billing stand-in)", 1);
            return;
        }

        string strToken = "test" + Guid.NewGuid().ToString("N");
        s_kOwned[sku] = strToken;
        GoogleIABManager.RaisePurchaseSucceeded(new GooglePurchase(sku, strToken));
    }

    public static void consumeProduct(string sku)
    {
        string strToken;
        if (!s_kOwned.TryGetValue(sku, out strToken))
        {
            GoogleIABManager.RaiseConsumePurchaseFailed("item not owned: " + sku);
            return;
        }

        s_kOwned.Remove(sku);
        GoogleIABManager.RaiseConsumePurchaseSucceeded(new GooglePurchase(sku, strToken));
    }
}
