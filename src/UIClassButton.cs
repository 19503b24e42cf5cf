/*
 * Selects a hero class from a main-menu button and updates the look of every class button to
 * match. A click is ignored while matching or playing. Otherwise it selects the class, then walks
 * the main menu's button list to highlight each button with the same class and dim the rest.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIClassButton : MonoBehaviour
{
    public Hero.HeroClasses HeroClass;
    public Sprite SelectedSprite;
    public Sprite DisabledSprite;
    public GameObject Border;

    [SerializeField]Image Icon;
    [SerializeField]Color DeselectedColor = Color.white;

    public void OnClassButtonClick()
    {
        if (GameManager.Instance.IsMatchingOrPlaying())
            return;
        
        GameManager.Instance.SelectClass(HeroClass);

        // Buttons with an equal HeroClass are all selected, so duplicates of one class light up
        // together.
        for (int i = 0; i < GameManager.Instance.MainMenu.ClassButtons.Length; i++)
        {
            if (GameManager.Instance.MainMenu.ClassButtons[i].HeroClass == HeroClass)
                GameManager.Instance.MainMenu.ClassButtons[i].SelectButton();

            else
                GameManager.Instance.MainMenu.ClassButtons[i].DeselectButton();
        }
    }

    public void SelectButton()
    {
        // Only selection resets the tint to white; deselection swaps the sprite and border but
        // leaves the colour as it is.
        Icon.color = Color.white;

        Icon.sprite = SelectedSprite;

        Border.SetActive(true);
    }

    public void DeselectButton()
    {
        Icon.sprite = DisabledSprite;

        Border.SetActive(false);
    }

	void Start()
	{
	}
	void Update() 
	{
	}
}
