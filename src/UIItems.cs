/*
 * Shows an item panel whose class portrait can be browsed. Start gathers the slot components under
 * both slot parents, and OnShow starts from the player's hero class. The arrow handlers step that
 * class and redraw the portrait from GameManager class data.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Advertisements;


public class UIItems : MonoBehaviour
{
    public Transform EquippedSlots;
    public Transform Slots;
	public Image ClassPortrait;

    	private UIItemSlot[] m_kSlots;
	private UIItemSlot[] m_kEquippedSlots;
	private Hero.HeroClasses m_eClass; 

	void Start ()
	{
	  	InitSlots();
	}

    public void OnShow()
    {
		Debug.Log("UIItems::OnShow");

		m_eClass = GameManager.Instance.ThePlayer.HeroClass;	
		RefreshSelectedClass();
	}

	private void InitSlots()
	{
		// Only active slot objects are collected, because the default call skips inactive
		// children.
		m_kSlots = Slots.GetComponentsInChildren<UIItemSlot>();
		m_kEquippedSlots = EquippedSlots.GetComponentsInChildren<UIItemSlot>();
	}

	public void OnLeftArrowClick()
	{
		 // The class enum is stepped as a plain number, and whatever value results goes straight
		 // to GetClassData.
		 m_eClass--;
		 RefreshSelectedClass();
	}

	public void OnRightArrowClick()
	{
		 m_eClass++;
		 RefreshSelectedClass();
	}

	public bool IsInventoryAlmostFull() 
	{		
		return false;
	}

	public bool IsInventoryFull() 
	{
		return true;
	}

	void Update ()
	{

	}
	
	public void RefreshSelectedClass()
	{
		ClassData data = GameManager.Instance.GetClassData(m_eClass);
		ClassPortrait.sprite = data.ClassIcon;
	}

    public void OnCloseClick()
    {
        GameAudioManager.Instance.PlaySound("click_close", 0.8f);
        GameManager.Instance.ClosePanel(gameObject);
    }

    private void OnBackButton()
    {
        // Back closes this panel only when no overlay is open.
        if (!GameManager.Instance.IsAnyOverlayOpen())
        {
            OnCloseClick();
        }
    }
}
