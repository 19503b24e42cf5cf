/*
 * Fills item slots from a comma-separated prize string and shows a 3D chest. Closing hides the
 * panel and chest and returns to the main menu, and disabling the panel also hides the chest.
 */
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
        // The prize text lists its parts separated by ',', one part a slot.
        string[] aPrizes = strResponse.Split(',');
        for (int i = 0; i < TestSlots.Length; i++)
        {
            // Slots past the prize count are hidden, for example "a,b" with three slots shows
            // slots 0 and 1 and hides slot 2.
            TestSlots[i].gameObject.SetActive(i < aPrizes.Length);
            if (i < aPrizes.Length)
                TestSlots[i].DebugText.text = aPrizes[i];
        }

        Chest3d.SetActive(true);
    }

    void OnDisable()
    {
        // The check skips the call when the reference is unset or its object is already destroyed.
        if (Chest3d != null)
            Chest3d.SetActive(false);
    }

    public void OnCloseClick()
    {
        gameObject.SetActive(false);
        Chest3d.SetActive(false);
        GameManager.Instance.ShowMenu<UIMain>();
    }
}
