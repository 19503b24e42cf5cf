/*
 * Fills one leaderboard row from a hyphen-separated record. Setup splits it into name, rating,
 * games completed, five per-class ratings and a player flag. It then sets the texts, the rank icon
 * from the rating, and the class icons, showing classes rated 10 in full colour and the rest grey
 * and faded. A row whose record is empty or has the wrong field count is hidden. A flagged row
 * stores its rank in a static field that UILeaderboards reads to scroll.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using System;


public class UILeaderboardItem : MonoBehaviour
{
	/// <summary>
	/// Rank of the row flagged as the player, 1-based. It is -1 until some row sets it, and Setup
	/// never sets it back.
	/// </summary>
	public static int PlayerLeaderboardIndex = -1;

	public Image RankIcon;
	public Text OrderText;
	public Text NicknameText;
	public Text RatingText;
	public Text GamesCompletedText;

	public Image WizardIcon; 
	public Text WizardText;
	public Image ShamanIcon;
	public Text ShamanText;
	public Image PriestIcon;
	public Text PriestText;
	public Image WarlockIcon;
	public Text WarlockText;
	public Image SorcererIcon;
	public Text SorcererText;

    public GameObject IsPlayerObj;
    private bool IsPlayer;

	public void Setup(int iIndex, string strData)
	{
		// Cleared first, so the early returns below never leave the player marker showing.
		IsPlayerObj.SetActive(false);

        if (string.IsNullOrEmpty(strData))
        {
            gameObject.SetActive(false);
            return;
        }

		OrderText.text = "#" + iIndex;

		string[] aFields = strData.Split(new char[] {'-'});
		if (aFields.Length <= 0)
		{
			gameObject.SetActive(false);
			return;
		}
		// A name that contains a hyphen splits into more than five fields, so such records are
		// hidden as well.
		if (aFields.Length != 5)
		{
			gameObject.SetActive(false);
			return;
		}

		string strName = aFields[0];
		int rating = int.Parse(aFields[1]);
		int gamesCompleted = int.Parse(aFields[2]);
		// Each character of the fourth field is one class rating, a digit or 'A' for 10. For
		// example, "9A35A" gives wizard 9, shaman 10, priest 3, warlock 5 and sorcerer 10.
		int wizardRating = aFields[3][0] == 'A' ? 10 : int.Parse("" + aFields[3][0]);
		int shamanRating = aFields[3][1] == 'A' ? 10 : int.Parse("" + aFields[3][1]);
		int priestRating = aFields[3][2] == 'A' ? 10 : int.Parse("" + aFields[3][2]);
		int warlockRating = aFields[3][3] == 'A' ? 10 : int.Parse("" + aFields[3][3]);
		int sorcererRating = aFields[3][4] == 'A' ? 10 : int.Parse("" + aFields[3][4]);

		// Only a rating of exactly 10 gets the coloured icon, and anything lower gets the grey
		// one.
		WizardIcon.sprite = wizardRating == 10 ? GameManager.Instance.GetClassData(Hero.HeroClasses.WIZARD).ClassIcon : GameManager.Instance.GetClassData(Hero.HeroClasses.WIZARD).ClassIconGrey; 
		ShamanIcon.sprite = shamanRating == 10 ? GameManager.Instance.GetClassData(Hero.HeroClasses.SHAMAN).ClassIcon : GameManager.Instance.GetClassData(Hero.HeroClasses.SHAMAN).ClassIconGrey; 
		PriestIcon.sprite = priestRating == 10 ? GameManager.Instance.GetClassData(Hero.HeroClasses.PRIEST).ClassIcon : GameManager.Instance.GetClassData(Hero.HeroClasses.PRIEST).ClassIconGrey; 
		WarlockIcon.sprite = warlockRating == 10 ? GameManager.Instance.GetClassData(Hero.HeroClasses.WARLOCK).ClassIcon : GameManager.Instance.GetClassData(Hero.HeroClasses.WARLOCK).ClassIconGrey; 
		SorcererIcon.sprite = sorcererRating == 10 ? GameManager.Instance.GetClassData(Hero.HeroClasses.SORCERER).ClassIcon : GameManager.Instance.GetClassData(Hero.HeroClasses.SORCERER).ClassIconGrey; 

		// Below 10, icon and text stay white but drop to 0.2 alpha.
		WizardIcon.color = wizardRating == 10 ? Color.white : new Color(Color.white.r, Color.white.g, Color.white.b, 0.2f); 
		ShamanIcon.color = shamanRating == 10 ? Color.white : new Color(Color.white.r, Color.white.g, Color.white.b, 0.2f); 
		PriestIcon.color = priestRating == 10 ? Color.white : new Color(Color.white.r, Color.white.g, Color.white.b, 0.2f); 
		WarlockIcon.color = warlockRating == 10 ? Color.white : new Color(Color.white.r, Color.white.g, Color.white.b, 0.2f); 
		SorcererIcon.color = sorcererRating == 10 ? Color.white : new Color(Color.white.r, Color.white.g, Color.white.b, 0.2f); 

		WizardText.color = wizardRating == 10 ? Color.white : new Color(Color.white.r, Color.white.g, Color.white.b, 0.2f); 
		ShamanText.color = shamanRating == 10 ? Color.white : new Color(Color.white.r, Color.white.g, Color.white.b, 0.2f); 
		PriestText.color = priestRating == 10 ? Color.white : new Color(Color.white.r, Color.white.g, Color.white.b, 0.2f); 
		WarlockText.color = warlockRating == 10 ? Color.white : new Color(Color.white.r, Color.white.g, Color.white.b, 0.2f); 
		SorcererText.color = sorcererRating == 10 ? Color.white : new Color(Color.white.r, Color.white.g, Color.white.b, 0.2f); 

		RankIcon.sprite = GameManager.Instance.GetRankDataFromRating(rating).RankIcon;

        // The fifth field marks the player when it parses to a number above zero.
        IsPlayer = int.Parse(aFields[4]) > 0;
        if (IsPlayer)
        {
            PlayerLeaderboardIndex = iIndex;
        }
		IsPlayerObj.SetActive(IsPlayer);

		NicknameText.text = strName;
		RatingText.text = "" + rating;
		GamesCompletedText.text = "" + gamesCompleted;

		WizardText.text = "" + wizardRating;
		ShamanText.text = "" + shamanRating;
		PriestText.text = "" + priestRating;
		WarlockText.text = "" + warlockRating;
		SorcererText.text = "" + sorcererRating;
	}
}
