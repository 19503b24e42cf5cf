/*
 * Shows a score counter with up to four pips. Init shows as many pip slots as points needed to
 * win, Setup lights the pips for the current score, and Reset turns all pips off.
 */
using UnityEngine;

public class UIScoreCounter : MonoBehaviour
{
	[SerializeField]
	private GameObject One;
	[SerializeField]
	private GameObject Two;
	[SerializeField]
	private GameObject Three;
	[SerializeField]
	private GameObject Four;

	[SerializeField]
	private GameObject OneParent;
	[SerializeField]
	private GameObject TwoParent;
	[SerializeField]
	private GameObject ThreeParent;
	[SerializeField]
	private GameObject FourParent;



    void Start()
    {
        Reset();
    }

    public void Reset()
    {
        One.SetActive(false);
        Two.SetActive(false);
        Three.SetActive(false);
        Four.SetActive(false);
    }

    public void Init(int iPointsToWin)
    {
        OneParent.SetActive(iPointsToWin >= 1);
        TwoParent.SetActive(iPointsToWin >= 2);
        ThreeParent.SetActive(iPointsToWin >= 3);
        FourParent.SetActive(iPointsToWin >= 4);
    }

    /// <summary>
    /// Example: a value of 2 lights One and Two. Any value of 4 or more lights all four, and 0 or
    /// less lights none.
    /// </summary>
    public void Setup(int iVal)
    {
        One.SetActive(iVal >= 1);
		Two.SetActive(iVal >= 2);
		Three.SetActive(iVal >= 3);
		Four.SetActive(iVal >= 4);
    }
}
