using UnityEngine;

/// <summary>
/// Plain data record tying a player's progress and status to a QuestData.
/// </summary>
public class Quest {

	public int Progress; // The amount of this quest the user has done
	public int Status; // See QuestData.Status
	public QuestData Data; // This quest's data.
	
}
