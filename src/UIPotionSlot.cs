/*
 * One potion slot for the shop item given by Id. Start hides every child of both state parents,
 * then finds the selected and unselected objects named after the product. It loads the count and
 * restores the selection saved under "potsel" plus Id. Refresh reads the count matching
 * ProductName and forces unselection at zero. Toggling with none owned opens the shop's potions
 * section instead.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPotionSlot : MonoBehaviour
{
    public int Id;
    GameObject m_SelectedState;
    GameObject m_UnselectedState;
    public Image Icon;
    public Text AmountText;
    public Text TypeText;
    GameManager.ShopItemInfo m_Info;

    int m_iAmount;

    public Transform SelectedParent;
	public Transform UnselectedParent;
	
    void Start()
    {
		GameUtils.DeactivateChildren(SelectedParent);
		GameUtils.DeactivateChildren(UnselectedParent);

        m_Info = GameManager.Instance.GetShopItemInfo(Id);
		m_SelectedState = transform.Find("anim/selectedState/" + m_Info.ProductName).gameObject;
		m_UnselectedState = transform.Find("anim/unselectedState/" + m_Info.ProductName).gameObject;
        Refresh();

        // With nothing saved the default is 1, so the slot starts selected, but only when at least
        // one potion is owned.
        int iSel = PlayerPrefs.GetInt("potsel" + Id, 1);
        if (iSel == 1 && m_iAmount > 0)
        {
            Select();
        }
        else
        {
            Unselect();
        }
    }

    public void Refresh()
    {
        if (m_Info == null)
        {
            return;
        }

        Icon.sprite = m_Info.Icon;

        // Any product name other than these three leaves m_iAmount at its previous value.
        if (m_Info.ProductName == "PotXp")
        {
            m_iAmount = GameManager.PlayerData.PotXp;
        }else if (m_Info.ProductName == "PotHp")
        {
            m_iAmount = GameManager.PlayerData.PotHp;
        }
        else if (m_Info.ProductName == "PotPw")
        {
            m_iAmount = GameManager.PlayerData.PotPw;
        }

        AmountText.text = m_iAmount + "";
        TypeText.text =  m_Info.name;

        // The null check lets Refresh run before Start has found the state objects.
        if (m_SelectedState != null && m_iAmount <= 0)
        {
            Unselect();
        }
    }

    bool selected = false;

    public bool IsSelected()
    {
        return selected;
    }

    void Select()
    {
        m_UnselectedState.SetActive(false);
        m_SelectedState.SetActive(false);
        m_SelectedState.SetActive(true);

        selected = true;
    }

    void Unselect()
    {
        m_SelectedState.SetActive(false);
        m_UnselectedState.SetActive(true);

        selected = false;
    }

    public void TogglePotionSelection()
    {
        if (m_iAmount <= 0)
        {
            GameManager.Instance.ShowPanel<UIShop>();
            GameManager.Instance.ShopPanel.SnapToPotionsSection();
            return;
        }

        if (selected)
        {
            Unselect();
        }
        else
        {
            Select();
        }

        PlayerPrefs.SetInt("potsel" + Id, selected ? 1 : 0);
    }
}
