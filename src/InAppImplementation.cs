/*
 * A store backend: it is given a callbacks handler, then Init with product and permanent IDs, then
 * purchases or restores.
 */
using System.Collections.Generic;

public interface InAppImplementation
{
    void SetCallbacksHandler(InAppsCallbacksHandler callbacksHandler);
    void Init(List<string> productIds, List<string> permanentIds);
    void PurchaseProduct(string productId);
    void OnApplicationResumed();
    void RestorePurchases();
}
