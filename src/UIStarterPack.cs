/*
 * Shows the starter pack offer with a crossed-out earlier price derived from the store price, buys
 * it through WoW_InAppManager and stores a PlayerPrefs flag keyed by UDID and sku.
 */
using UnityEngine;

public class UIStarterPack : MonoBehaviour
{
	public UnityEngine.UI.Text PrevPriceText;
	public UnityEngine.UI.Text PriceText;
	float enableTimer;
	string sku = "starter_pack";
    
    void Start()
    {
		InAppPurchaseProduct ipp = WoW_InAppManager.Instance.GetInAppProductInfo(sku);
		float discount = 0.80f;
		// Divides the price by 1 - 0.8, which multiplies it by 5, then truncates: 4.99 becomes
		// 24.95, then 24, shown as "24.00".
		double prevPrice = ipp.localizedPrice / (1.0f - discount);
		int intPrice = (int)prevPrice;
		PrevPriceText.text = intPrice.ToString("F2") + "";
		PriceText.text = WoW_InAppManager.Instance.GetPriceForPurchaseButton(11);
	}



	void OnPurchaseSuccess()
	{
		Debug.LogWarning("Editor only : OnPurchaseSuccess --> " + sku);
		PlayerPrefs.SetInt(GameManager.UDID+sku,1);
		PlayerPrefs.Save();
		this.gameObject.SetActive(false);
	}

	public void OnClickPurchase()
	{
		WoW_InAppManager.Instance.PurchaseProduct(sku, OnPurchaseSuccess);
	}

	void OnEnable()
	{
		enableTimer = Time.time;
	}

	public void OnCloseClick()
    {
		// Closes are ignored for half a second after the panel is enabled.
		if( Time.time - enableTimer < 0.5f )
		{
			return;
		}

        GameAudioManager.Instance.PlaySound("click_close", 0.8f);
        this.gameObject.SetActive(false);
    }

    void OnBackButton()
    {
        OnCloseClick();
    }
}
