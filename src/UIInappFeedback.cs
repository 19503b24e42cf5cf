using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Advertisements;

/// <summary>
/// Popup with a title and info text that only hides itself when closed.
/// </summary>
public class UIInappFeedback : MonoBehaviour
{
    public Text TitleText;
    public Text InfoText;

    // Use this for initialization
    void Start ()
    {

    }
	
	// Update is called once per frame
	void Update ()
    {

    }

    public void OnCloseClick()
    {
        GameAudioManager.Instance.PlaySound("click_close", 0.8f);
        gameObject.SetActive(false);
    }
}
