/// <summary>
/// A store product's details; price is display text, localizedPrice the number.
/// </summary>
public class InAppPurchaseProduct
{
    public string id;
    public string price;
    public string title;
    public string description;
    public string currencyCode;
    public string type;
    public bool isConsumable;
    public double localizedPrice;
}
