/*
 * Handles a set of server toggle buttons that share GameClient.Server. At Start, the button marked
 * SelectedByDefault restores the last server saved in PlayerPrefs and marks the matching button. A
 * click selects this server, saves it and unmarks every other button, or just unmarks this button
 * if it was already selected.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIServerButton : MonoBehaviour
{
    [SerializeField]
    public bool SelectedByDefault;
    [SerializeField]
    private Text ButtonText;
    [SerializeField]
    private GameObject Selected;
    [SerializeField]
    private GameClient.Servers ServerType;

	// Use this for initialization
	void Start ()
    {
        Refresh(SelectedByDefault);

        // Only the default button restores the saved choice, so that work happens once, not once
        // per button.
        if (SelectedByDefault)
        {
            UIServerButton[] serverButtons = FindObjectsOfType<UIServerButton>();

            // Falls back to "Local" when nothing is saved. Enum.Parse throws if the stored string
            // is not a member name.
            GameClient.Servers iLastServer = (GameClient.Servers)System.Enum.Parse(typeof(GameClient.Servers), PlayerPrefs.GetString("LastServerType", "Local"));
            GameClient.Server = iLastServer;

            foreach (UIServerButton button in serverButtons)
            {
                if (button.ServerType == iLastServer)
                    button.Refresh(true);
                else
                    button.Refresh(false);
            }
        }
	}

    void Refresh(bool selected)
    {
        Selected.SetActive(selected);
    }

    public void OnServerButtonClick()
    {
        // Deselecting only hides the mark. GameClient.Server keeps its value.
        if (Selected.activeSelf)
        {
            Selected.SetActive(false);
        }
        else
        {
            Selected.SetActive(true);
            GameClient.Server = ServerType;
            Debug.LogWarning("Server Changed to " + GameClient.Server);
            Debug.LogWarning("HOST = " + GameClient.GetServerHost());
            // Saved as the enum name, which is the form Start parses back.
            PlayerPrefs.SetString("LastServerType", "" + GameClient.Server);
            UIServerButton[] serverButtons = FindObjectsOfType<UIServerButton>();

            foreach (UIServerButton button in serverButtons)
            {
                if (button != this)
                    button.Refresh(false);
            }
        }
    }

    void Update()
    {
        // The label is rewritten from the enum name every frame.
        ButtonText.text = ServerType.ToString();
    }
}
