/*
 * Shows a message whose title colour the caller picks; closing by button or back button plays a
 * sound and deactivates the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class UINoticePopup : MonoBehaviour
{
	public Color ErrorColor;
	public Color WarningColor;
	public Color GreenColor;
	public Color BlueColor;
	public Text TitleText;
	public Text DescText;

	public void Setup(string strTitle, string strDesc, Color kTitleColor)
	{
		TitleText.color = kTitleColor;
		TitleText.text = strTitle; 
		DescText.text = strDesc;
	}

	public void OnCloseClick()
	{
        GameAudioManager.Instance.PlaySound("click_close", 0.8f);
		gameObject.SetActive(false);
	}


    void OnBackButton()
    {
        OnCloseClick();
    }
}
