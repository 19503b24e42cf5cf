/*
 * Drives a hero's health bar and name label. Init picks the bar sprite by player type and fills
 * all three bars. SetName cleans the nickname, and Update lets one bar trail the main fill while
 * another copies it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using System;
using System.Text.RegularExpressions;

public class UIHeroBar : MonoBehaviour
{
	public Image HpBar;
	public Image HpBarActive;
	public Image HpBarEfc;

	public GameObject CastBarObj;
	public Image CastBar;

	public Text NameText;
	public Text ArcaneChargesText;

	public GameObject Bars;
	public GameObject ArcaneCharges;
	public GameObject FriendIcon;

	public void Init(Hero pHero)
	{
		if (pHero.PlayerType == Hero.PlayerTypes.Player)
		{
			HpBar.sprite = GameManager.Instance.PlayerBarImageSprite;
		}
		else if (pHero.PlayerType == Hero.PlayerTypes.FriendlyPlayer)
		{
			HpBar.sprite = GameManager.Instance.FriendlyBarImageSprite;
		}
		else
		{
			HpBar.sprite = GameManager.Instance.EnemyBarImageSprite;
		}

		FriendIcon.SetActive(false);

		SetName(pHero);

		HpBar.fillAmount = 1;
		HpBarActive.fillAmount = 1;
		HpBarEfc.fillAmount = 1;
	}

	public void SetName(Hero pHero)
	{
		// Every digit and hyphen is stripped, and the case steps then turn "dARK-42" into "Dark".
		string result = Regex.Replace(pHero.Nickname, "[\\d-]", string.Empty);

		result = result.ToLower();
		if (result.Length > 0)
		{
			result = ((result[0] + "").ToUpper()) + result.Substring(1, result.Length - 1);
		}

		NameText.text = result.Trim();
	}

	private void Update()
	{
		// Trails at 0.1 fill per second in either direction, so a drop from 1 to 0.5 stays visible
		// for 5 seconds.
		HpBarActive.fillAmount = Mathf.MoveTowards(HpBarActive.fillAmount, HpBar.fillAmount, Time.deltaTime * 0.1f);
		HpBarEfc.fillAmount = HpBar.fillAmount;
	}
}
