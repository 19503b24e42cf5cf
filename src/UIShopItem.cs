/*
 * Sets up one shop entry, using the item info looked up by ID once the in-app manager exists and
 * reports ready. Every price element is hidden first. Then either the in-app layout, with a gold
 * pack icon and store price, or the soft purchase layout, with a gold cost and potion type, is
 * turned on. A click checks gold for soft purchases and sends the matching request.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UIShopItem : MonoBehaviour
{
    public int ID;

    public Text TitleText;
    public Text PriceText;
    public Text AmountGoldInApp;
    public Text GoldPriceText;
    public Image Icon;
    public GameObject GoldPriceIcon;
    public GameObject IconsGold;
    public Transform PotionsTypes;
    public GameObject BonusObj;
    public Text BonusText;

    private GameManager.ShopItemInfo m_pData;

    IEnumerator Start()
    {
        while (WoW_InAppManager.Instance == null) yield return new WaitForEndOfFrame();
        while (!WoW_InAppManager.Instance.isready) yield return new WaitForEndOfFrame();

        m_pData = GameManager.Instance.GetShopItemInfo(ID);

        TitleText.text = m_pData.name;
        Icon.sprite = m_pData.Icon;
        Icon.preserveAspect = true;

        AmountGoldInApp.gameObject.SetActive(false);
        PriceText.gameObject.SetActive(false);
        GoldPriceText.gameObject.SetActive(false);
        GoldPriceIcon.SetActive(false);
        // Hiding everything first means each setup path only has to enable the elements it uses.
        GameUtils.DeactivateChildren(PotionsTypes);

        if (m_pData.IsInApp)
            SetupForInapp(m_pData.GoldInAppAmount);
        else
            SetupForSoftPurchase(m_pData.GoldCost);



        BonusText.text = "+" + m_pData.BonusAmount;
        BonusObj.SetActive(m_pData.BonusAmount > 0);
    }

    void SetupForInapp(int iGoldAmountInApp)
    {
        //gere os icones de gold na compra!!
        if (m_pData.GoldInAppAmount > 0)
        {
            Icon.gameObject.SetActive(false);
            // Gold packs show the IconsGold child whose name is this item's ID, in place of the
            // generic icon.
            GameUtils.ActivateChild(IconsGold.transform, m_pData.ID + "");
        }
        else
        {
            Icon.gameObject.SetActive(true);
            // Destroy takes effect at the end of the frame, so IconsGold is removed, not merely
            // hidden.
            Destroy(IconsGold); //desativa o icon gold da ui de compra [apenas da para comprar gold com inapp]
        }

        AmountGoldInApp.gameObject.SetActive(iGoldAmountInApp > 0);
        PriceText.gameObject.SetActive(true);
        AmountGoldInApp.text = iGoldAmountInApp + "";
        PriceText.text = WoW_InAppManager.Instance.GetPriceForPurchaseButton(ID);
        // In-app entries move the icon to a fixed local y of -9.4, keeping the icon's x and z.
        Icon.transform.localPosition = new Vector3(
            Icon.transform.localPosition.x,
            -9.4f,
            Icon.transform.localPosition.z);
    }

    void SetupForSoftPurchase(int iGoldCost)
    {
        Destroy(IconsGold);
        m_pData.GoldCost = iGoldCost;
        Icon.gameObject.SetActive(true);
        GoldPriceText.gameObject.SetActive(true);
        GoldPriceText.text = iGoldCost + "";
        GoldPriceIcon.SetActive(true);
        // Shows the child of PotionsTypes whose name matches the item name.
        GameUtils.ActivateChild(PotionsTypes, m_pData.name);
    }

    public void OnShopItemClick()
    {
        // Only soft purchases with a positive cost are checked against the player's gold. In-app
        // items go straight to the store.
        if (m_pData.GoldCost > 0)
            if (!m_pData.IsInApp)
                if (!GameManager.Instance.CanAfford(m_pData.GoldCost))
                {
                    GameManager.Instance.ShowWaitingPopup("not enough gold!", true, false, true);
                    return;
                }

        // Soft purchases are requested by product name, and in-app purchases by ID with
        // OnPurchaseSuccess as the callback.
        if (!m_pData.IsInApp)
            GameManager.Instance.SoftPurchaseRequest(m_pData.ProductName);
        else
            WoW_InAppManager.Instance.PurchaseProduct(m_pData.ID, OnPurchaseSuccess);
    }

    void OnPurchaseSuccess()
    {
        Debug.Log("editor purchase does nothing");
    }

    void Update()
    {
    }
}
