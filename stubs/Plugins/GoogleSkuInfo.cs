// Stands in for Prime31's GoogleSkuInfo (Google Play In-App Billing plug-in): a product the store offers.
public class GoogleSkuInfo
{
    public string productId;
    public string price;
    public string title;
    public string description;
    public string priceCurrencyCode;
    public string type;
    public long priceAmountMicros;
}
