using UnityEngine;

public class QuestData : ScriptableObject
{
	public string Title;
	public string Desc;
	public int AmountToReach;
	public int RewardPoints;
	public int RewardGold;

	/// <summary>
	/// ID is the asset's name, so renaming the asset changes the ID.
	/// </summary>
	public string ID
	{
		get 
		{
			return name;
		} //END GET
	} //END STRING ID
} //END QuestData
