/*
 * Sets Fill's fill fraction to iValue/iMax; for example, 30 of 120 gives 0.25.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBar : MonoBehaviour
{
    public Image Fill;

    public void SetValue(int iValue, int iMax)
    {
        Fill.fillAmount = (float)iValue / iMax;
    }
}
