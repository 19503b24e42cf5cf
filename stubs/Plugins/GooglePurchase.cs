// Stands in for Prime31's GooglePurchase (Google Play In-App Billing plug-in): a purchase the store reports.
public class GooglePurchase
{
    public string productId;
    public string purchaseToken;

    public GooglePurchase(string strProductId, string strPurchaseToken)
    {
        productId = strProductId;
        purchaseToken = strPurchaseToken;
    }

    public override string ToString()
    {
        return "<GooglePurchase> productId: " + productId + ", purchaseToken: " + purchaseToken;
    }
}
