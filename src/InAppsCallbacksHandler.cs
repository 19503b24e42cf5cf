/// <summary>
/// Calls a store backend makes into the game: the product list, the purchase progress popups, the
/// outcome and restores.
/// </summary>
public interface InAppsCallbacksHandler
{
    void OnInappPurchaseProductsReady(InAppPurchaseProduct[] products);
    void ShowPurchaseFailedPopup();
    void OnPurchaseRestored(string productId);
    void FinalizeInAppPurchase(bool success);
    void ShowPurchaseSuccessfulPopup();
    void ShowProcessingPopup();
}
