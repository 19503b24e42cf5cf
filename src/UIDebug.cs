/*
 * Shows a debug overlay with an FPS counter, user counts, player info, class icons of users in
 * matchmaking, an audio toggle and a scrolling log. It destroys itself in Awake unless
 * DEBUG_ENABLED is set, and it publishes itself as Instance in Start. The static helpers do
 * nothing until then. LogAsync queues text from any thread, and Update drains that queue onto the
 * text on the main thread before refreshing the rest of the panel.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections.Concurrent;

public class UIDebug : MonoBehaviour
{
    public static bool DEBUG_ENABLED = false;

    public static UIDebug Instance = null;

    public GameObject BotFlag;

    public Text FPSText;
    int frameCount = 0;
    float totalTime = 0.0f;
    int fps = 0;

    /// <summary>
    /// Each child of IconSlots is a slot whose own children are hidden, leaving every slot empty.
    /// </summary>
    public static void ClearClassIcons()
    {
        if (Instance == null)
            return;

        for (int i = 0; i < Instance.IconSlots.childCount; i++)
        {
            GameUtils.DeactivateChildren(Instance.IconSlots.GetChild(i));
        }
    }

    /// <summary>
    /// ConcurrentQueue lets other threads enqueue log lines without locking, because Unity UI text
    /// may only be changed on the main thread.
    /// </summary>
    static ConcurrentQueue<string> logsQueue = new ConcurrentQueue<string>();

    public Text DebugText;
    public Text UsersOnlineText;
    public Text UsersInMatchmakingText;
    public Text UsersPlayingText;
    public Text UserInfoText;
    public Transform IconSlots;
    public Button DisconnectButton;
    [SerializeField]GameObject Buttons;
    public Text AudioText;

    void Awake()
    {
        if (!DEBUG_ENABLED)
            Destroy(this.gameObject);
    }

    void Start()
    {
        UIDebug.Instance = this;
        AudioText.text = GameAudioManager.Instance.SoundsEnabled ? "Audio ON" : "Audio OFF";
        ClearClassIcons();
    }

    /// <summary>
    /// Averages over windows a little longer than a second, for example 61 frames in 1.016 s gives
    /// round(60.04) = 60.
    /// </summary>
    void UpdateFPS()
    {
        frameCount++;
        totalTime += Time.deltaTime;

        if (totalTime > 1.0f)
        {
            fps = (int)Mathf.Round(frameCount / totalTime);
            frameCount = 0;
            totalTime = 0;
            FPSText.text = "FPS " + fps;
        }
    }

    float updateUserSlotsTimer = 0.0f;
    /// <summary>
    /// Each character of the users string is read as one digit and becomes a class id. A non-digit
    /// makes int.Parse throw.
    /// </summary>
    void RefreshUserSlots()
    {
        
        string users = GameManager.Instance.GetUsersMatchingString();
        if (string.IsNullOrEmpty(users))
            return;

        ClearClassIcons();

        // A stack reverses the order, so "012" puts class 2 in ClassSlot_0, class 1 in ClassSlot_1
        // and class 0 in ClassSlot_2.
        Stack<Hero.HeroClasses> kClasses = new Stack<Hero.HeroClasses>();
        for (int i = 0; i < users.Length; i++)
        {
            int id = int.Parse(string.Empty+users[i]);

            kClasses.Push((Hero.HeroClasses)id);
        }

        int iSlot = 0;
        while(kClasses.Count > 0)
        {
            // Shows the child of the numbered slot whose name equals the class enum's name.
            GameUtils.ActivateChild(IconSlots.Find("ClassSlot_" + iSlot), kClasses.Pop().ToString());
            iSlot++;
        }
    }

    /// <summary>
    /// Music and sounds are switched together based only on SoundsEnabled, and the label is flipped
    /// to match.
    /// </summary>
    public void ToggleAudio()
    {
        if (GameAudioManager.Instance.SoundsEnabled)
        {
            AudioText.text = "Audio OFF";
            GameAudioManager.Instance.DisableMusics();
            GameAudioManager.Instance.DisableSounds();
        }
        else
        {
            AudioText.text = "Audio ON";
            GameAudioManager.Instance.EnableMusics();
            GameAudioManager.Instance.EnableSounds();
        }
    }

    float updateDebugTimer;
    public void Update()
    {
        string strLog;
        // Queued lines are written here on the main thread before anything else in the frame.
        while (logsQueue.TryDequeue(out strLog))
            Log(strLog);

        BotFlag.SetActive(GameManager.ENABLE_BOT_SESSION);

        UpdateFPS();

        // Instance is only set in Start, and everything below reads GameManager state through the
        // panel.
        if (Instance == null)
            return;

        // Slots refresh at most about every 0.3 s, and only while matching or playing but before
        // the player is in play.
        if (GameManager.Instance.IsMatchingOrPlaying() && !GameManager.Instance.ThePlayer.IsPlaying)
        {
            updateUserSlotsTimer += Time.deltaTime;
            if (updateUserSlotsTimer > 0.3f)
            {
                updateUserSlotsTimer = 0.0f;
                RefreshUserSlots();
            }
        }

        updateDebugTimer = Time.time;
        if (GameManager.Instance.ThePlayer.IsInitialized())
        {
            UserInfoText.text = "my id = " + GameManager.Instance.ThePlayer.HeroID + "\n rtt = " + GameManager.Instance.GetRTT();
            Buttons.SetActive(true);
            DisconnectButton.interactable = GameManager.Instance.IsConnected();
        }
        else
        {
            Buttons.SetActive(false);
        }

        UsersOnlineText.text = "Players online : " + GameManager.USERS_ONLINE_TOTAL;
    }

    /// <summary>
    /// Shows or hides the log text based on its current state, and calls the matching GameManager
    /// show or hide.
    /// </summary>
    public static void ToggleDebugText()
    {
        if (Instance == null)
            return;

        if (Instance.DebugText.gameObject.activeSelf)
        {
            GameManager.Instance.HideStuff();
            HideDebugText();
        }
        else
        {
            GameManager.Instance.ShowStuff();
            ShowDebugText();
        }
    }

    public static void HideDebugText()
    {
        if (Instance == null)
            return;
        
        Instance.DebugText.gameObject.SetActive(false);
    }

    public static void ShowDebugText()
    {

        if (Instance == null)
            return;

        Instance.DebugText.gameObject.SetActive(true);
    }

    public static void LogAsync(string strText)
    {
        logsQueue.Enqueue(strText);
    }

    
    static int lines = 0;
    /// <summary>
    /// The first 14 calls append. The 15th clears the text and resets the counter before appending
    /// its own line, so the text never grows without bound.
    /// </summary>
    public static void Log(string strText)
    {
        if (Instance == null)
            return;

        lines++;
        if (lines >= 15)
        {
            lines = 0;
            Instance.DebugText.text = string.Empty;
        }

        Instance.DebugText.text += "\n" + strText;
    }

    public static void LogError(string strText)
    {
        if (Instance == null)
            return;

        // The line is wrapped in red rich-text tags and then passes through the same line counting
        // as Log.
        Log(RichTextTag.AddRichTextTags(strText, RichTextTag.Color(Color.red)));
    }
}
