/*
 * Asset holding one rank's ID, icon, name, rating requirement text and colour.
 */
using UnityEngine;

public class RankData : ScriptableObject
{
	public int ID;
	public Sprite RankIcon;
	public string RankName;
	public string RankRatingReq;
	public Color RankNameColor = Color.white;
} //END RankData
