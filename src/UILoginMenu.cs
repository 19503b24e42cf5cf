/*
 * Watches the connecting overlay. While it is active a timer runs, and Update disconnects through
 * GameManager once the timer passes two seconds without a connection, or five seconds regardless.
 * OnEnable and ShowConnecting show the overlay and restart the timer.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILoginMenu : MonoBehaviour
{
    [SerializeField] private GameObject ConnectingStuff;
    [SerializeField] private Text VersionText;

    private float waitConnectTimer = 0.0f;

    // Use this for initialization
    void Start()
	{
        ConnectingStuff.SetActive(true);
        VersionText.text = "welnovik 2017-2018 © - version " + GameClient.CLIENT_VERSION_NAME;
	}
	
	// Update is called once per frame
	void Update()
	{
        if (ConnectingStuff.gameObject.activeSelf)
        {
            waitConnectTimer += Time.deltaTime;
            // Past five seconds, Disconnect is called every frame for as long as the overlay stays
            // active.
            if (waitConnectTimer > 5)
            {
                GameManager.Instance.Disconnect();
            }
            else if (waitConnectTimer > 2)
            {
                if (!GameManager.Instance.IsConnected())
                {
                    GameManager.Instance.Disconnect();
                }
            }
        }
	}

    void OnEnable()
    {
        ConnectingStuff.SetActive(true);
        waitConnectTimer = 0.0f;
    }

    public void ShowConnecting()
    {
        ConnectingStuff.SetActive(true);
        waitConnectTimer = 0.0f;
    }
}
