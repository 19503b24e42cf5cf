/*
 * Defines a skill as a Unity asset of casting, targeting, range and display settings, along with
 * the enums that classify skills. Static helpers take a skill type and resolve it through
 * GameManager.Instance, either to the skill object GameManager returns or to per-user level data,
 * so GameManager must be set up before any of them is called. The required player level is stored
 * on that skill object rather than in user data. Upgrade checks combine the asset's NotUpgradable
 * flag, class unlock state and the current skill level.
 */
using UnityEngine;

public class Skill : ScriptableObject
{
	public SkillTypes SkillType;

	public enum SkillCastTypes
	{
		Instant,
		Cast,
		InstantRequireEndCast,
		CastNoEndCast
	} //ENUM SkillCastTypes
	public SkillCastTypes SkillCastType;

	public enum SlotBorderTypes
	{
		Offensive,
		Defensive,
		Status
	} //ENUM SlotBorderTypes
	public SlotBorderTypes SkillSlotBorderType;

	public enum SkillElements
	{
		None,
		Fire,
		Frost,
		Arcane,
		Shadow,
		Holy
	} //ENUM SkillElements
	public SkillElements SkillElement;

	public enum SkillShotTypes
	{
		None,
		DirectionalRadial,
		Circle
	} //ENUM SkillshotTypes
	public SkillShotTypes SkillshotType;

	public int SkillManaCost;
	public float SkillProjectileSpeed;
	public float SkillRangeAOE;
	public float SkillRangeForSkillshot;
	/// <summary>
	/// Defaults to 8 when the asset does not override it.
	/// </summary>
	public float SkillRange = 8f;

	public string SkillName;
	public string SkillDesc;
	public string SkillDescBottom;
	public Color SkillNameColor = Color.white;
	public bool HasCooldown;
	public bool NeedActivation;
	public bool CastableInCC;
	public bool CastableInCC_PolyAndFear;
	public bool CastOnSelf;
	public bool CastOnFriendlyTargets;
	public bool IsAOE;
	public bool AutoTargetEnemyTargets;
	public bool AutoTargetFriendlyTargets;
	public bool RotatesTowardsTargetImmediately;
	public bool SkillLevelCountsForPower;
	public bool SkillLevelCountsForCooldown;
	public bool NotUpgradable;
	public bool CastableWithNoVisibilty;

	public Sprite SkillIcon;

	/// <summary>
	/// Always reads as true, because the setter discards any assigned value.
	/// </summary>
	public bool DontTriggerGlobalCDOnHit
	{
		get{ return true;}
		set{}
	} //END DontTriggerGlobalCDOnHit

	/// <summary>
	/// An auto-property rather than a field, so Unity does not serialize it with the asset;
	/// SetRequiredPlayerLevel fills it at runtime.
	/// </summary>
	public int RequiredPlayerLevel
	{
		get;
		set;
	} //END RequiredPlayerLevel

	//Load from server config - not used
	public void LoadFromServerConfig (string strData)
	{
	} //END LoadFromServerConfig

	//Types ==================================================
	public enum SkillTypes
	{
		FIREBOLT,
		FROSTBOLT,
		FREEZE,
		FLAME_BLAST,
		ICE_LANCE,
		MAGIC_BARRIER,
		BLAZING_SPEED,
		FROST_NOVA,
		SILENCE,
		POLYMORPH,
		THUNDERBOLT,
		REJUVENATION,
		TELEPORT,
		ITEM_LIFE_POTION,
		ITEM_MANA_VIAL,
		ITEM_MEDALLION,
		ENTANGLING_ROOTS,
		FLASH_OF_LIGHT,
		SHADOWBOLT,
		MANA_DRAIN,
		HEAL,
		CHAOS_BOLT,
		DRAIN_LIFE,
		FEAR,
		INCINERATE,
		IMMOLATE,
		MAGIC_MISSILE,
		ARCANE_BLAST,
		MIND_ROT,
		INVISIBILITY,
		TOTEM,
		ICE_BARRIER,
		HOLY_SHIELD,
		INFERNAL_METEOR,
		UNSTABLE_CHARGE,
		RING_OF_FROST,
		BOLT_OF_LIGHT
	} //END ENUM SkillTypes

	// Static functions =================================================
	public static Skill GetSkill(SkillTypes eType)
	{
		return GameManager.Instance.GetSkill(eType);
	} //END GetSkill

	public static Sprite GetSkillIcon (SkillTypes eType)
	{
		return GameManager.Instance.GetSkill (eType).SkillIcon;
	} //END GetSkillIcon


	//Get Skills user data (from PersistentUserData)
	public static int GetSkillLevel (SkillTypes eType)
	{
		// Levels are per-user data held in UserData, not on the skill asset.
		return GameManager.Instance.UserData.GetSkillLevel (eType);
	} //END GetSkillLevel

	//Set Skills user data (from PersistentUserData)
	public static void SetSkillLevel (SkillTypes eType, int iLevel)
	{
		Debug.Log ("SetSkillLevel " + eType + " --- LV " + iLevel);

		GameManager.Instance.UserData.SetSkillLevel (eType, iLevel);
	} //END SetSkillLevel

	//Set required Charcter Level
	public static void SetRequiredPlayerLevel (SkillTypes eType, int iRequiredLevel)
	{
		// A zero or negative level is ignored, leaving the previous requirement in place.
		if (iRequiredLevel <= 0)
			return;

		GameManager.Instance.GetSkill (eType).RequiredPlayerLevel = iRequiredLevel;
	} //END SetRequiredPlayerLevel

	//Get required Character Level
	public static int GetRequiredPlayerLevel (SkillTypes eType)
	{
		return GameManager.Instance.GetSkill (eType).RequiredPlayerLevel;
	} //END GetRequiredPlayerLevel

	//Upgrades
	public static bool IsUpgradable (SkillTypes eType)
	{
		// Skills flagged NotUpgradable are rejected before any class or level check.
		if (GameManager.Instance.GetSkill (eType).NotUpgradable)
			return false;

		// Each unlock flag defaults to true and is read from PlayerData only when the current hero
		// is that class, so other classes pass this check.
		bool bUnlockedWarlock = true;
		if (GameManager.Instance.ThePlayer.HeroClass == Hero.HeroClasses.WARLOCK)
			bUnlockedWarlock = GameManager.PlayerData.UnlockedWarlock;

		bool bUnlockedSorcerer = true;
		if (GameManager.Instance.ThePlayer.HeroClass == Hero.HeroClasses.SORCERER)
			bUnlockedSorcerer = GameManager.PlayerData.UnlockedSorcerer;

		bool bClassUnlocked = bUnlockedWarlock && bUnlockedSorcerer;

		// Levels 0 through 8 can still be upgraded; a skill at 9 or above cannot.
		return bClassUnlocked && GetSkillLevel (eType) < 9; //Cap at 9
	} //END IsUpgradable

	//Get upgrade cost
	public static int GetUpgradeCost (SkillTypes eType)
	{
		// Cost grows linearly with level: a skill at level 2 costs three times
		// SKILLS_UPGRADE_COST.
		return GameManager.SKILLS_UPGRADE_COST * (1 + GetSkillLevel(eType));
	} //END GetUpgradeCost
} //END Skill
