/*
 * Fills a rank entry's icon, name, name colour and rating requirement at Start, using rank data
 * looked up by this GameObject's name.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRankItem : MonoBehaviour
{

    public Image RankIcon;
    public Text RankText;
    public Text RankRatingReq;

    // Use this for initialization
	void Start ()
    {
        RankData data = GameManager.Instance.GetRankData(gameObject.name);

        RankIcon.sprite = data.RankIcon;
        RankText.text = data.RankName;
        RankText.color = data.RankNameColor;
        RankRatingReq.text = data.RankRatingReq;
	}
}
