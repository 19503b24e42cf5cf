using UnityEngine;
using UnityEngine.UI;

public class UIChestOpen : MonoBehaviour
{
    public UIItemSlot[] TestSlots;

    public GameObject Chest3d;

    void Update()
    {
    }

    public void Setup(string strResponse)
    {
        
    }

    void OnDisable()
    {
        // Null check because OnDisable can run with no chest assigned, for example on teardown.
        if (Chest3d != null)
            Chest3d.SetActive(false);
    }

    public void OnCloseClick()
    {
        gameObject.SetActive(false);
        Chest3d.SetActive(false);
        // The main menu is shown only after this panel is hidden.
        GameManager.Instance.ShowMenu<UIMain>();
    }
}
