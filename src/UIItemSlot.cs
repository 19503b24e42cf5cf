/*
 * Holds the icon and debug text of one item slot.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class UIItemSlot : MonoBehaviour
{
    public Image    Icon;
    public Text     DebugText;
}
