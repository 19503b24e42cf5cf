/*
 * Drives one hero in an online arena match, whether the local player, a remote ally or enemy, or a
 * bot, with the same component. Server state comes in through Initialize, UpdateStatus, StartCast,
 * CastSkill and OnSkillHit. The local player's input goes out through PlayerStartCastClick, its
 * instant variant and Move, which call GameManager to send cast, stop and position messages. Each
 * frame Update runs target feedback, animation speed, movement, position sending, the cast bar and
 * bot AI in that order, all reading the shared crowd-control flags, cast timestamps and
 * m_kDestination. SetupClass must have assigned the Animator before Start calls Revive, because
 * Revive drives it.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
public class Hero: MonoBehaviour
{
	/// <summary>
	/// The code tests this value to decide which hero sends network messages, drives the HUD, skill
	/// slots and mana bar, and gets the strongest camera shake.
	/// </summary>
	public enum PlayerTypes
	{
		Player, // Me
		Enemy, // Other enemies
		FriendlyPlayer,
	}
	/// <summary>
	/// Chooses the model and animator in SetupClass and, for the local player, the five skills
	/// placed on the HUD; NO_CLASS and ALL_CLASSES match no branch there, so slots keep whatever
	/// they held before.
	/// </summary>
	public enum HeroClasses
	{
		NO_CLASS = -1,
		SHAMAN = 0,
		WIZARD = 1,
		PRIEST = 2,
		WARLOCK = 3,
		SORCERER = 4,
		ALL_CLASSES = 99,
	}
	/// <summary>
	/// None is never allied with anything, not even another None, in IsAlliedWith.
	/// </summary>
	public enum PlayerTeams
	{
		None = -1, // NONE
		Blue = 44,
		Red = 66,
	}

	/// <summary>
	/// Overwritten by SetupClass; RefreshClass rebuilds the model and renderers from whatever value
	/// this holds.
	/// </summary>
	[NonSerialized]
	public HeroClasses HeroClass = HeroClasses.NO_CLASS;

	[NonSerialized]
	public int HeroID;
	[NonSerialized]
	public string Nickname; // The nickname of the player in time of the match
	[NonSerialized]
	public PlayerTypes PlayerType;
	[NonSerialized]
	public int PlayerRating;
	/// <summary>
	/// Initialize also derives IsBot from this value: -1 or lower marks the hero as a bot.
	/// </summary>
	[NonSerialized]
	public int Rank = 1;
	/// <summary>
	/// Gates Move, CanMove and position sending; while false the hero neither walks nor reports its
	/// position, though remote snapping in Move still happens.
	/// </summary>
	[NonSerialized]
	public bool IsPlaying;
	[NonSerialized]
	public int StartPositionID = -1;
	public UIHeroBar HeroBar;
	public Transform HeroContainer;
	Animator Anim;
	public Animator SheepAnim;
	public Collider HeroCollider;
	public Rigidbody HeroRigidBody;
	public GameObject Grave;
	/// <summary>
	/// Set true at the end of both initialize paths and cleared again by PlayerDisconnected.
	/// </summary>
	bool m_bInitialized = false;
	/// <summary>
	/// Set by UpdateMovement while walking and cleared by StopMoving; PlayCastEnd reads it to pick
	/// the running cast-end animation.
	/// </summary>
	bool moving = false;
	bool attacking = false;
	/// <summary>
	/// Point the hero walks toward each frame. Move keeps its y at the hero's current height, and
	/// StopMoving resets it to the current position so the walk loop finds nothing left to cover.
	/// </summary>
	Vector3 m_kDestination;
    /// <summary>
    /// Units per second. Every UpdateStatus overwrites it, and a speed bonus sets it to 4 until the
    /// next status arrives.
    /// </summary>
    float MoveSpeed;
	/// <summary>
	/// Seconds between position messages from the local player; UpdateSendMovement also uses it as
	/// part of how far ahead the sent position is projected.
	/// </summary>
	float SEND_POSITION_RATE = 0.2f;
	/// <summary>
	/// A remote hero further than this from a newly received destination is placed there at once
	/// instead of walking.
	/// </summary>
	const float SNAP_DISTANCE = 3;	
	/// <summary>
	/// Height captured in Start; StopMoving puts the rigidbody back at this y so the hero stays on
	/// one plane.
	/// </summary>
	float STATIC_Y;
	float ROLL_SPEED;
	bool ROLL_ENABLED = false;
	/// <summary>
	/// Time.time of the last position message; StartCast also resets it so the next send waits a
	/// full interval after a server correction.
	/// </summary>
	float m_fSendPosTimer = 0.0f;
	[NonSerialized]
	public float otherHeroRTT = 0.0f;

	private PlayerTeams m_ePlayerTeam = PlayerTeams.None;
	private int m_iHpMax;
	/// <summary>
	/// Denominator of the local mana bar; nothing in this class reassigns it, so the bar always
	/// treats 10 as full.
	/// </summary>
	private int m_iMpMax = 10;
	/// <summary>
	/// Created in Start; the outline methods return early until it exists.
	/// </summary>
	private MaterialPropertyBlock m_kMaterialBlock = null;

	[SerializeField]
	private SkinnedMeshRenderer[] m_Renderers = null;

	[SerializeField] GameObject m_pCurrentClassModel = null;
	/// <summary>
	/// Maps each skill type on the local HUD to its slot; filled by SetupClassSkillsSlots.
	/// </summary>
	private Dictionary<Skill.SkillTypes, UISkillSlot> m_kSkillSlots = new Dictionary<Skill.SkillTypes, UISkillSlot>();

	/// <summary>
	/// Crowd-control flags. UpdateStatus overwrites all seven from the server each time, and the
	/// Set methods below pair each flag with its visual and side effects.
	/// </summary>
	bool frozen = false, stunned = false, polymorph = false, silenced = false, rooted = false, feared = false, invisible = false;
	/// <summary>
	/// A single digit taken from the status string, shown on the hero bar when above zero.
	/// </summary>
	int arcane_charges = 0;
	public GameObject FrozenBlock;
	public GameObject StunnedStatus;
	public GameObject SilencedStatus;
	public GameObject PolymorphStatus;
	public GameObject RootedStatus;
	public GameObject FearedStatus;
	public GameObject TargetedFeedback;
	public GameObject PlayerLight;
	public GameObject PlayerMarker;
	public GameObject PlayerMarker_Friendly;
	public GameObject PlayerMarker_Enemy;
	public GameObject BlazingSpeedFx;
	public GameObject UIObjects;
	public GameObject AoeRange;

	private int m_iHp = 0;
	private int m_iMp = 0;

	/// <summary>
	/// Full length of the current cast in seconds; the cast bar divides elapsed time by it.
	/// </summary>
	private float m_fCastToReachValue = 0.0f;
	/// <summary>
	/// Time.time at which the current cast began. Any value at or below zero means no cast, which
	/// is why StopCasting and Revive write -1.
	/// </summary>
	private float m_fStartCastTime = 0.0f;

	/// <summary>
	/// Time.time of the last chat balloon; Chat refuses a new one within 2 seconds, and bot chat
	/// chances need more than 5.
	/// </summary>
	private float chatTimer = 0.0f;

	/// <summary>
	/// Set from the rank in Initialize or by ForceBot; bot heroes run UpdateBotAI and can chat
	/// automatically.
	/// </summary>
	public bool IsBot { get; private set; }
	private class DamageData
	{
		public int Damage;
		public int Hp;
	}
	/// <summary>
	/// Current target. Casts store it here, and bots pick a random opponent when it is empty or
	/// dead.
	/// </summary>
	private Hero m_pTarget = null;
	private Queue<DamageData> m_kDamages = new Queue<DamageData>();

	/// <summary>
	/// Active barrier effects parented to this hero; the Add methods skip creation while one is
	/// still active.
	/// </summary>
	GameObject m_pMagicBarrier = null;
	GameObject m_pIceBarrier = null;
	GameObject m_pHolyShield = null;
	UIRadarEntity m_pMyRadar = null;

	/// <summary>
	/// Counts freezes landed by the local player; the second one triggers a further achievement,
	/// and SetFrozen(false) on an enemy lowers it, never below zero.
	/// </summary>
	int numFrozenEnemiesAtOnceForAchi = 0;
	/// <summary>
	/// Kills are counted on the local player in OnSkillHit; deaths are counted in Die only when the
	/// grave was not already showing.
	/// </summary>
	int kills = 0, deaths = 0;

	/// <summary>
	/// True only while a cast started in PlayerStartCastClick or StartCast is running, since the
	/// idle value is -1.
	/// </summary>
	public bool IsCasting
	{
		get
		{
			return m_fStartCastTime > 0;
		}
	}

	public int HpMax
	{
		get
		{
			return m_iHpMax;
		}

		set
		{
			m_iHpMax = value;
		}
	}

	public int Hp
	{
		get
		{
			return m_iHp;
		}
	}

	public int Mp
	{
		get
		{
			return m_iMp;
		}
	}

	float oldSpeed = 1.0f;
	bool casting_end = false;
	[SerializeField] Transform CastLoopSounds;
	/// <summary>
	/// Skill of the cast in progress; UpdateCasting stops the cast when Mp drops below its mana
	/// cost.
	/// </summary>
	Skill m_pCastSkill;
	/// <summary>
	/// Particle anchor built by SetupClass on a hand joint of the model; each child is named after
	/// a skill element, and StartCast switches on only the child for the casting element.
	/// </summary>
	[SerializeField] Transform CastParticlesR;
	[SerializeField] Transform CastParticlesL;

	/// <summary>
	/// Time.time of the local player's last Firebolt cast, or -1. Update clears it after one
	/// second, and Chat checks it to grant an achievement.
	/// </summary>
	float castingFireBoltForAchiTimer = -1;

	/// <summary>
	/// Sets outline width and glow color on every renderer of the model. The color starts red,
	/// turns cyan when the local player is allied with this hero, and the local player's own hero
	/// always gets green, which overrides the ally check.
	/// </summary>
	public void ShowOutline()
	{
		if (m_kMaterialBlock == null)
		{
			return;
		}
		Color kColor = Color.red;
		if (Hero.IsAlliedWith(GameManager.Instance.ThePlayer, this) == true)
		{
			kColor = Color.cyan;
		}
		
		if (PlayerType == PlayerTypes.Player)
		{
			kColor = Color.green;
		}

		// A MaterialPropertyBlock changes these values only on the renderers it is applied to,
		// leaving the shared materials untouched.
		m_kMaterialBlock.SetFloat("_Outline", 0.18f);
		m_kMaterialBlock.SetColor("_GlowColor", kColor);
		for (int i = 0; i < m_Renderers.Length; i++)
		{
			m_Renderers[i].SetPropertyBlock(m_kMaterialBlock);
		}
	}

	/// <summary>
	/// Setting the width to zero hides the outline; the glow color is left as it was and reused the
	/// next time ShowOutline runs.
	/// </summary>
	public void HideOutline()
	{
		if(m_kMaterialBlock == null)
		{
			return;
		}

		m_kMaterialBlock.SetFloat("_Outline", 0.0f);
		for (int i = 0; i < m_Renderers.Length; i++)
		{
			m_Renderers[i].SetPropertyBlock(m_kMaterialBlock);
		}
	}

	public void SetTeam( PlayerTeams eTeam )
	{
		m_ePlayerTeam = eTeam;
	}

	public PlayerTeams GetTeam()
	{
		return m_ePlayerTeam;
	}

	/// <summary>
	/// Unity start-up: builds the property block, records the ground height and the initial
	/// destination, then resets the hero through Revive.
	/// </summary>
	void Start ()
	{
		m_kMaterialBlock = new MaterialPropertyBlock();
		STATIC_Y = this.transform.position.y;
		m_kDestination = this.transform.position;
		moving = false;

		// The block exists only from the line above, so an outline requested earlier returned
		// without effect.
		ShowOutline();

		Revive();
	}

	public bool IsInitialized()
	{
		return m_bInitialized;
	}

	/// <summary>
	/// Recomputes ally or enemy status for a non-local hero from the local player's current team,
	/// for example after teams change; the local player's type is never changed here.
	/// </summary>
	public void RefreshPlayerType()
	{
		if (PlayerType == PlayerTypes.Player)
		{
			return;
		}

		PlayerType = PlayerTypes.Enemy;

		if (Hero.IsAlliedWith(GameManager.Instance.ThePlayer.GetTeam(), this.m_ePlayerTeam))
		{
			PlayerType = PlayerTypes.FriendlyPlayer;
		}

		// Pushes the nickname to the hero bar again after the type may have changed.
		SetName(Nickname);
	}

	public void RefreshClass()
	{
		SetupClass(HeroClass);
	}

	/// <summary>
	/// Swaps in the model for a class: destroys the previous model and particle anchors,
	/// instantiates the class model under HeroContainer at zero offset, rebuilds the anchors on the
	/// named hand joints, and rebinds the Animator and renderer list to the new model.
	/// </summary>
	void SetupClass(HeroClasses eClass)
	{
		HeroClass = eClass;
		if(m_pCurrentClassModel != null)
		{
			// Without this, each class change would leave the old model alive under the container.
			GameObject.Destroy(m_pCurrentClassModel);
		}
		ClassData kClassData = GameManager.Instance.GetClassData(HeroClass);
		// Instantiate the class
		m_pCurrentClassModel = GameObject.Instantiate(kClassData.ClassModel, HeroContainer);
		m_pCurrentClassModel.transform.localPosition = Vector3.zero;
		m_pCurrentClassModel.transform.localRotation = Quaternion.Euler(Vector3.zero);

		// The old anchors live on the old model's joints, so they are destroyed and rebuilt for
		// the new skeleton.
		if(CastParticlesR != null)
		{
			GameObject.Destroy(CastParticlesR.gameObject);
		}
		if(CastParticlesL != null)
		{
			GameObject.Destroy(CastParticlesL.gameObject);
		}

		// A class with no joint name gets no new anchor on that side.
		if(!string.IsNullOrEmpty(kClassData.RightParticlesJointName))
		{
			Transform joint = GameUtils.FindChildRecursive(m_pCurrentClassModel.transform, kClassData.RightParticlesJointName);
			CastParticlesR = GameObject.Instantiate(GameManager.Instance.CastParticlesPrefab, joint).transform;
			CastParticlesR.transform.localPosition = Vector3.zero;
			CastParticlesR.transform.localRotation = Quaternion.Euler(Vector3.zero);
			// All element children start off; StartCast turns on only the one that matches the
			// cast.
			GameUtils.DeactivateChildren(CastParticlesR);
		}

		if(!string.IsNullOrEmpty(kClassData.LeftParticlesJointName))
		{
			Transform joint = GameUtils.FindChildRecursive(m_pCurrentClassModel.transform, kClassData.LeftParticlesJointName);
			CastParticlesL = GameObject.Instantiate(GameManager.Instance.CastParticlesPrefab, joint).transform;
			CastParticlesL.transform.localPosition = Vector3.zero;
			CastParticlesL.transform.localRotation = Quaternion.Euler(Vector3.zero);
			GameUtils.DeactivateChildren(CastParticlesL);
		}

		
		// The Animator comes from the new model, which is why nothing can animate before
		// SetupClass has run once.
		Anim = m_pCurrentClassModel.GetComponent<Animator>();
		Anim.runtimeAnimatorController = kClassData.ClassAnimatorController;

		m_Renderers = GameUtils.GetAllComponents<SkinnedMeshRenderer>(m_pCurrentClassModel.transform);
		for (int i = 0; i < m_Renderers.Length; i++)
		{
			// Bone2 limits skinning to two bone influences per vertex on each renderer.
			m_Renderers[i].quality = SkinQuality.Bone2;
		}
	}

	/// <summary>
	/// Turns the hero into a bot only when bot sessions are enabled globally; otherwise the call
	/// has no effect.
	/// </summary>
	public void ForceBot()
	{
		if(GameManager.ENABLE_BOT_SESSION)
		{
			IsBot = true;
		}
	}

	/// <summary>
	/// Sets up a hero received from the server: rank and bot status, team and ally or enemy type
	/// relative to the local player, class model, name, hero bar and marker. The team must be
	/// assigned before the type check and the type before InitMarker, which depends on it.
	/// </summary>
	public void Initialize( string strNickname, int id, HeroClasses eClass, PlayerTeams eTeam, int iLevelOrRank )
	{
		PlayerLight.SetActive(false);
		Rank = iLevelOrRank;
		Debug.Log("rank from server -----------------------------> " + iLevelOrRank);
		// A rank of -1 or lower marks a bot, so -1 gives IsBot true and 0 gives false.
		IsBot = iLevelOrRank <= -1;

		m_ePlayerTeam = eTeam;
		PlayerType = PlayerTypes.Enemy;
		if (Hero.IsAlliedWith(GameManager.Instance.ThePlayer.GetTeam(), this.m_ePlayerTeam))
		{
			PlayerType = PlayerTypes.FriendlyPlayer;
		}

		UIDebug.Log("Initialize a player --> "+id+" team "+eTeam+" PlayerType "+PlayerType);

		// Runs before HeroBar.Init so the bar binds to a fully built hero.
		SetupClass(eClass);

		// The GameObject name includes the server id, so log lines name heroes by id.
		name = "User_" + id;
		SetName(strNickname);
		HeroID = id;
		UIDebug.Log(PlayerType+" class is "+HeroClass);
		m_bInitialized = true;

		HeroBar.Init(this);

		InitMarker();

		// Stops a bot chat coroutine that may still be waiting from an earlier use of this object.
		if(m_pBotChatCo != null)
		{
			StopCoroutine(m_pBotChatCo);
		}
	}

	/// <summary>
	/// Sets up the local hero from a server packet whose field 0 is the hero id, field 1 the
	/// nickname and field 2 the class number; the team starts as None until set elsewhere.
	/// </summary>
	public void InitializeThePlayer(MsgPacket kServerData)
	{
		PlayerLight.SetActive(true);
		// With team None this hero is allied with nobody in IsAlliedWith until SetTeam assigns a
		// real team.
		m_ePlayerTeam = PlayerTeams.None;
		PlayerType = PlayerTypes.Player;

		SetupClass((HeroClasses)kServerData.GetInt(2));

		int iPlayingwithheroId = kServerData.GetInt(0);
		string strHeroName = kServerData.GetField(1);

		UIDebug.Log("InitializePlayer ===> " + iPlayingwithheroId + " nickname = " + strHeroName);

		name = "TheHero";
		HeroID = iPlayingwithheroId;
		SetName(strHeroName);

		GameManager.Instance.ThePlayer.gameObject.SetActive(true);
		UIDebug.Log(PlayerType + " class is " + HeroClass);
		m_bInitialized = true;

		// Runs after PlayerType is set to Player above; otherwise SetupClassSkillsSlots would
		// return at once.
		SetupClassSkillsSlots();
		HeroBar.Init(this);
		InitMarker();
	}

	/// <summary>
	/// Shows the friendly marker for the local player and allies, and the enemy marker for everyone
	/// else.
	/// </summary>
	private void InitMarker()
	{
		if(PlayerType == PlayerTypes.FriendlyPlayer || PlayerType == PlayerTypes.Player)
		{
			PlayerMarker_Friendly.SetActive(true);
			PlayerMarker_Enemy.SetActive(false);
		}
		else
		{
			PlayerMarker_Friendly.SetActive(false);
			PlayerMarker_Enemy.SetActive(true);
		}
	}

	/// <summary>
	/// Writes one of three key layouts onto the five HUD skill slots; any other keybind type leaves
	/// the labels unchanged.
	/// </summary>
	private void RefreshKeybinds()
	{
		if(GameManager.Instance.MainMenu.KeybindsType == UIMain.KeybindsTypes.Default)
		{
			GameManager.Instance.GameHUD.SkillSlot_1.SetupKeybind("w");
			GameManager.Instance.GameHUD.SkillSlot_2.SetupKeybind("a");
			GameManager.Instance.GameHUD.SkillSlot_3.SetupKeybind("s");
			GameManager.Instance.GameHUD.SkillSlot_4.SetupKeybind("d");
			GameManager.Instance.GameHUD.SkillSlot_5.SetupKeybind("q");
		}
		else if(GameManager.Instance.MainMenu.KeybindsType == UIMain.KeybindsTypes.Moba)
		{
			GameManager.Instance.GameHUD.SkillSlot_1.SetupKeybind("q");
			GameManager.Instance.GameHUD.SkillSlot_2.SetupKeybind("w");
			GameManager.Instance.GameHUD.SkillSlot_3.SetupKeybind("e");
			GameManager.Instance.GameHUD.SkillSlot_4.SetupKeybind("r");
			GameManager.Instance.GameHUD.SkillSlot_5.SetupKeybind("f");
		}
		else if(GameManager.Instance.MainMenu.KeybindsType == UIMain.KeybindsTypes.Numbers)
		{
			GameManager.Instance.GameHUD.SkillSlot_1.SetupKeybind("1");
			GameManager.Instance.GameHUD.SkillSlot_2.SetupKeybind("2");
			GameManager.Instance.GameHUD.SkillSlot_3.SetupKeybind("3");
			GameManager.Instance.GameHUD.SkillSlot_4.SetupKeybind("4");
			GameManager.Instance.GameHUD.SkillSlot_5.SetupKeybind("5");
		}
	}

	/// <summary>
	/// Fills the five HUD slots with the class's skills and rebuilds the type-to-slot map; only the
	/// local player owns HUD slots, so other heroes return at once.
	/// </summary>
	public void SetupClassSkillsSlots()
	{
		if (PlayerType != PlayerTypes.Player)
		{
			return;
		}

		RefreshKeybinds();

		if (HeroClass == HeroClasses.SHAMAN)
		{
			GameManager.Instance.GameHUD.SkillSlot_1.Setup(Skill.GetSkill(Skill.SkillTypes.FIREBOLT));
			GameManager.Instance.GameHUD.SkillSlot_2.Setup(Skill.GetSkill(Skill.SkillTypes.FLAME_BLAST));
			GameManager.Instance.GameHUD.SkillSlot_3.Setup(Skill.GetSkill(Skill.SkillTypes.THUNDERBOLT));
			GameManager.Instance.GameHUD.SkillSlot_4.Setup(Skill.GetSkill(Skill.SkillTypes.BLAZING_SPEED));
			GameManager.Instance.GameHUD.SkillSlot_5.Setup(Skill.GetSkill(Skill.SkillTypes.ENTANGLING_ROOTS));
		}
		else if (HeroClass == HeroClasses.WIZARD)
		{
			GameManager.Instance.GameHUD.SkillSlot_1.Setup(Skill.GetSkill(Skill.SkillTypes.FROSTBOLT));
			GameManager.Instance.GameHUD.SkillSlot_2.Setup(Skill.GetSkill(Skill.SkillTypes.ICE_LANCE));
			GameManager.Instance.GameHUD.SkillSlot_3.Setup(Skill.GetSkill(Skill.SkillTypes.RING_OF_FROST));
			GameManager.Instance.GameHUD.SkillSlot_4.Setup(Skill.GetSkill(Skill.SkillTypes.POLYMORPH));
			GameManager.Instance.GameHUD.SkillSlot_5.Setup(Skill.GetSkill(Skill.SkillTypes.ICE_BARRIER));
		}
		else if (HeroClass == HeroClasses.PRIEST)
		{
			GameManager.Instance.GameHUD.SkillSlot_1.Setup(Skill.GetSkill(Skill.SkillTypes.BOLT_OF_LIGHT));
			GameManager.Instance.GameHUD.SkillSlot_2.Setup(Skill.GetSkill(Skill.SkillTypes.SHADOWBOLT));
			GameManager.Instance.GameHUD.SkillSlot_3.Setup(Skill.GetSkill(Skill.SkillTypes.MANA_DRAIN));
			GameManager.Instance.GameHUD.SkillSlot_4.Setup(Skill.GetSkill(Skill.SkillTypes.HEAL));
			GameManager.Instance.GameHUD.SkillSlot_5.Setup(Skill.GetSkill(Skill.SkillTypes.HOLY_SHIELD));
		}
		else if (HeroClass == HeroClasses.WARLOCK)
		{
			GameManager.Instance.GameHUD.SkillSlot_1.Setup(Skill.GetSkill(Skill.SkillTypes.CHAOS_BOLT));
			GameManager.Instance.GameHUD.SkillSlot_2.Setup(Skill.GetSkill(Skill.SkillTypes.IMMOLATE));
			GameManager.Instance.GameHUD.SkillSlot_3.Setup(Skill.GetSkill(Skill.SkillTypes.INCINERATE));
			GameManager.Instance.GameHUD.SkillSlot_4.Setup(Skill.GetSkill(Skill.SkillTypes.DRAIN_LIFE));
			GameManager.Instance.GameHUD.SkillSlot_5.Setup(Skill.GetSkill(Skill.SkillTypes.FEAR));
		}
		else if (HeroClass == HeroClasses.SORCERER)
		{
			GameManager.Instance.GameHUD.SkillSlot_1.Setup(Skill.GetSkill(Skill.SkillTypes.MAGIC_MISSILE));
			GameManager.Instance.GameHUD.SkillSlot_2.Setup(Skill.GetSkill(Skill.SkillTypes.ARCANE_BLAST));
			GameManager.Instance.GameHUD.SkillSlot_3.Setup(Skill.GetSkill(Skill.SkillTypes.UNSTABLE_CHARGE));
			GameManager.Instance.GameHUD.SkillSlot_4.Setup(Skill.GetSkill(Skill.SkillTypes.MAGIC_BARRIER));
			GameManager.Instance.GameHUD.SkillSlot_5.Setup(Skill.GetSkill(Skill.SkillTypes.INVISIBILITY));
		}

		// The map is rebuilt from the slots as they now stand. When two slots hold the same skill
		// type the first one is kept, and slot 6 is included even though this method does not set
		// it up.
		m_kSkillSlots.Clear();

		if(!m_kSkillSlots.ContainsKey(GameManager.Instance.GameHUD.SkillSlot_1.SkillType))
		{
			m_kSkillSlots.Add(GameManager.Instance.GameHUD.SkillSlot_1.SkillType, GameManager.Instance.GameHUD.SkillSlot_1);
		}
		if(!m_kSkillSlots.ContainsKey(GameManager.Instance.GameHUD.SkillSlot_2.SkillType))
		{
			m_kSkillSlots.Add(GameManager.Instance.GameHUD.SkillSlot_2.SkillType, GameManager.Instance.GameHUD.SkillSlot_2);
		}
		if(!m_kSkillSlots.ContainsKey(GameManager.Instance.GameHUD.SkillSlot_3.SkillType))
		{
			m_kSkillSlots.Add(GameManager.Instance.GameHUD.SkillSlot_3.SkillType, GameManager.Instance.GameHUD.SkillSlot_3);
		}
		if(!m_kSkillSlots.ContainsKey(GameManager.Instance.GameHUD.SkillSlot_4.SkillType))
		{
			m_kSkillSlots.Add(GameManager.Instance.GameHUD.SkillSlot_4.SkillType, GameManager.Instance.GameHUD.SkillSlot_4);
		}
		if(!m_kSkillSlots.ContainsKey(GameManager.Instance.GameHUD.SkillSlot_5.SkillType))
		{
			m_kSkillSlots.Add(GameManager.Instance.GameHUD.SkillSlot_5.SkillType, GameManager.Instance.GameHUD.SkillSlot_5);
		}
		if(!m_kSkillSlots.ContainsKey(GameManager.Instance.GameHUD.SkillSlot_6.SkillType))
		{
			m_kSkillSlots.Add(GameManager.Instance.GameHUD.SkillSlot_6.SkillType, GameManager.Instance.GameHUD.SkillSlot_6);
		}
	}

	/// <summary>
	/// Marks the hero as gone: it stops moving and sending, and its id becomes -1 so it no longer
	/// matches server ids.
	/// </summary>
	public void PlayerDisconnected()
	{
		IsPlaying = false;
		m_bInitialized = false;
		HeroID = -1;
	}

	/// <summary>
	/// Returns a point 8 units ahead along the model's facing as "x$y$z" with two decimals in
	/// invariant culture; a hero at (1,0,2) facing +z gives "1.00$0.00$10.00".
	/// </summary>
	public string GetTeleportFuturePos()
	{
		Vector3 kFuturePos = HeroContainer.transform.position + HeroContainer.transform.forward * 8.0f;
		return kFuturePos.x.ToString("F2", CultureInfo.InvariantCulture) + "$" + kFuturePos.y.ToString("F2", CultureInfo.InvariantCulture) + "$" + kFuturePos.z.ToString("F2", CultureInfo.InvariantCulture);
	}

	public void Teleport( float x, float y, float z )
	{

	}

	/// <summary>
	/// Plays the sound for a collected bonus; only the speed bonus also changes state here.
	/// </summary>
	public void OnBonusCollected( Bonus pBonus )
	{
		if (pBonus.BonusType == Bonus.BonusTypes.SPEED)
		{
			GameAudioManager.Instance.PlaySound("rush");
			// This value lasts only until the next UpdateStatus replaces MoveSpeed with the
			// server's speed.
			MoveSpeed = 4.0f;
		}
		else if (pBonus.BonusType == Bonus.BonusTypes.POWER)
		{
			GameAudioManager.Instance.PlaySound("buff_01");
		}
		else if (pBonus.BonusType == Bonus.BonusTypes.LIFE)
		{
			GameAudioManager.Instance.PlaySound("heal_impact_02");
		}
	}

	/// <summary>
	/// Turns on the Blazing Speed visual, which UpdateBotAI also reads to cancel a bot's
	/// stand-still pause.
	/// </summary>
	public void BlazingSpeedActivated()
	{
		BlazingSpeedFx.SetActive(true);
		GameAudioManager.Instance.PlaySound("fire_impact_03");
		EffectsManager.Instance.AddEffect("FireBlastImpact", this.transform.position);
	}

	public void BlazingSpeedExpired()
	{
		BlazingSpeedFx.SetActive(false);
	}

	/// <summary>
	/// Lights the Incinerate slot on the local player's HUD; other heroes, or a HUD without that
	/// skill, are skipped.
	/// </summary>
	public void IncinerateActive()
	{
		if(PlayerType == PlayerTypes.Player)
		{
			UISkillSlot slot = GameManager.Instance.GameHUD.FindSlotOfSkill(Skill.SkillTypes.INCINERATE);
			if(slot != null)
			{
				slot.SkillActivate();
			}
		}
	}

	public void IncinerateExpired()
	{
		if(PlayerType == PlayerTypes.Player)
		{
			UISkillSlot slot = GameManager.Instance.GameHUD.FindSlotOfSkill(Skill.SkillTypes.INCINERATE);
			if(slot != null)
			{
				slot.SkillActivateExpired();
			}
		}
	}

	public void ThunderboltActive()
	{
		if(PlayerType == PlayerTypes.Player)
		{
			UISkillSlot slot = GameManager.Instance.GameHUD.FindSlotOfSkill(Skill.SkillTypes.THUNDERBOLT);
			if(slot != null)
			{
				slot.SkillActivate();
			}
		}
	}

	public void ThunderboltExpired()
	{
		if(PlayerType == PlayerTypes.Player)
		{
			UISkillSlot slot = GameManager.Instance.GameHUD.FindSlotOfSkill(Skill.SkillTypes.THUNDERBOLT);
			if(slot != null)
			{
				slot.SkillActivateExpired();
			}
		}
	}

	public void RejuvenationActive()
	{
		
	}

	public void RejuvenationExpired()
	{
		
	}

	/// <summary>
	/// Spawns the barrier 0.4 above the hero and parents it so it follows the hero; while an active
	/// barrier exists a second one is not created.
	/// </summary>
	public void AddMagicBarrier()
	{
		if(m_pMagicBarrier != null && m_pMagicBarrier.activeSelf == true)
		{
			return;
		}

		UIDebug.Log("++ adding magic barrier on " + this.name);
		m_pMagicBarrier = EffectsManager.Instance.AddEffect("MagicBarrier", this.transform.position + Vector3.up * 0.4f);
		m_pMagicBarrier.transform.parent = this.transform;
		
	}

	/// <summary>
	/// Destroys the barrier only if it is still active; an inactive or missing one is left alone.
	/// </summary>
	public void RemoveMagicBarrier()
	{
		if(m_pMagicBarrier != null && m_pMagicBarrier.activeSelf == true)
		{
			UIDebug.Log("-- removing magic barrier from " + this.name);
			GameObject.Destroy(m_pMagicBarrier.gameObject);
		}
	}

	public void AddIceBarrier()
	{
		if(m_pIceBarrier != null && m_pIceBarrier.activeSelf == true)
		{
			return;
		}

		UIDebug.Log("++ adding ICE barrier on " + this.name);
		m_pIceBarrier = EffectsManager.Instance.AddEffect("IceBarrier", this.transform.position + Vector3.up * 0.4f);
		m_pIceBarrier.transform.parent = this.transform;
		
	}

	/// <summary>
	/// When an active ice barrier ends, it spawns a Frost Nova area effect owned by this hero
	/// before destroying the barrier.
	/// </summary>
	public void RemoveIceBarrier()
	{
		if(m_pIceBarrier != null && m_pIceBarrier.activeSelf == true)
		{
			GameAudioManager.Instance.PlaySound("frost_nova");
			SpellAOE pAOE = EffectsManager.Instance.AddEffect("FrostNova", this.transform.position).GetComponent<SpellAOE>();
			pAOE.Init(Skill.SkillTypes.FROST_NOVA, this, true);

			UIDebug.Log("-- removing ICE barrier from " + this.name);
			GameObject.Destroy(m_pIceBarrier.gameObject);
		}
	}

	public void AddHolyShield()
	{
		if(m_pHolyShield != null && m_pHolyShield.activeSelf == true)
		{
			return;
		}

		UIDebug.Log("++ adding HOLY SHIELD on " + this.name);
		m_pHolyShield = EffectsManager.Instance.AddEffect("HolyShield", this.transform.position);
		m_pHolyShield.transform.parent = this.transform;
		
	}

	public void RemoveHolyShield()
	{
		if(m_pHolyShield != null && m_pHolyShield.activeSelf == true)
		{
			UIDebug.Log("-- removing HOLY SHIELD from " + this.name);
			GameObject.Destroy(m_pHolyShield.gameObject);
		}
	}

	/// <summary>
	/// Sets mana from the server and refreshes the bars, so the mana bar moves only for the local
	/// player.
	/// </summary>
	public void UpdateMp(int iRemaining)
	{
		m_iMp = iRemaining;
		this.UpdateBars();
	}

	public void SetTarget( Hero pTargetHero )
	{
		m_pTarget = pTargetHero;
	}

	public Hero GetTarget()
	{
		return m_pTarget;
	}

	/// <summary>
	/// Subtracts damage, clamps HP at zero, and plays hit feedback: camera shake (stronger for the
	/// local player and for critical hits), floating damage text and the hero bar animation. Dying
	/// is left to Die, called by UpdateStatus when the server reports zero HP.
	/// </summary>
	public void Damage( int iAmount, bool bCritical )
	{
		// Zero or negative amounts do nothing, so heals must go through RestoreHp.
		if (iAmount <= 0)
		{
			return;
		}

		m_iHp -= iAmount;
		GameAudioManager.Instance.PlaySoundRangeMinMax("suffer_", 6, 0.45f);
		if (m_iHp <= 0)
		{
			m_iHp = 0;
		}

		// Shake strength is 0.12 for a critical hit on the local player, 0.09 for a normal hit and
		// 0.055 when any other hero is hit.
		if(PlayerType == PlayerTypes.Player)
		{
			if(bCritical)
			{
				CameraManager.Instance.StartShake(CameraManager.ShakeTypes.Random, 0.12f, 0.1f, 0.1f, 0.1f, true, true);
			}
			else
			{
				CameraManager.Instance.StartShake(CameraManager.ShakeTypes.Random, 0.09f, 0.1f, 0.1f, 0.1f, true, true);
			}

			GameManager.Instance.GameHUD.ShowDamageEffect();
		}
		else
		{
			CameraManager.Instance.StartShake(CameraManager.ShakeTypes.Random, 0.055f, 0.1f, 0.1f, 0.1f, true, true);
		}
		

		ShowDamage(iAmount, bCritical);
		// Rewinding before playing restarts the bar animation even when a previous hit's animation
		// is still running.
		Animation anim = this.HeroBar.Bars.GetComponent<Animation>();
		anim.Rewind();
		anim.Play();

		this.UpdateBars();
	}

	/// <summary>
	/// Adds HP capped at HpMax. The floating text shows the amount requested, so 50 healing at 980
	/// of 1000 HP shows "+50" but adds only 20.
	/// </summary>
	public void RestoreHp( int iAmount )
	{
		ShowHealing(iAmount);
		m_iHp += iAmount;
		if (m_iHp > m_iHpMax)
		{
			m_iHp = m_iHpMax;
		}
		this.UpdateBars();
	}

	/// <summary>
	/// Each frame while casting, fills the cast bar with elapsed time over total cast time and
	/// turns the model toward the target; with no cast it resets and hides the bar.
	/// </summary>
	void UpdateCasting()
	{
		if (this.IsCasting == false)
		{
			HeroBar.CastBar.fillAmount = 0.0f;
			HeroBar.CastBarObj.SetActive(false);
			return;
		}

		// A cast whose bar is hidden gets no progress, mana check or facing update here.
		if(HeroBar.CastBarObj.activeSelf == false)
		{
			return;
		}

		// A cast is dropped once mana falls below the skill's cost, for example when mana is
		// drained mid-cast.
		if(m_pCastSkill != null)
		{
			if(Mp < m_pCastSkill.SkillManaCost)
			{
				StopCasting();
				HeroBar.CastBar.fillAmount = 0.0f;
				HeroBar.CastBarObj.SetActive(false);
				return;
			}
		}

		// Elapsed time is clamped to the cast length, so a 2-second cast started 0.5 seconds ago
		// fills 0.25 and stays at 1 once finished.
		float fValue = Time.time - m_fStartCastTime;
		fValue = Mathf.Clamp(fValue, 0.0f, m_fCastToReachValue);
		HeroBar.CastBar.fillAmount = fValue / m_fCastToReachValue;

		if(m_pTarget != null)
		{
			Quaternion rot = this.HeroContainer.transform.rotation;
			Vector3 dir =  (HeroContainer.transform.position - m_pTarget.transform.position) * -1;
			if(dir.magnitude > 0)
			{
				rot = Quaternion.LookRotation(dir);
				// Mixes the current x and z quaternion components with the look rotation's y and
				// w, which for an upright model keeps the turn about the vertical axis.
				rot = new Quaternion(HeroContainer.transform.rotation.x, rot.y, HeroContainer.transform.rotation.z, rot.w);
			}
			// Lerp by 8 times deltaTime turns gradually, taking a few frames to face the target.
			HeroContainer.rotation = Quaternion.Lerp(HeroContainer.transform.rotation, rot, Time.deltaTime * 8.0f);
		}
	}

	/// <summary>
	/// Checks whether the player may start a cast on click: not dead, not silenced, mana above
	/// zero, and unless bWhileInCC is true, not frozen, stunned, polymorphed or feared. Unlike
	/// CanCast it allows a cast already in progress.
	/// </summary>
	public bool CanCastClick(bool bWhileInCC = false)
	{
		if(IsDead() == true)
		{
			return false;
		}

		if(bWhileInCC == false)
		{
			if (frozen == true)
			{
				return false;
			}

			if (stunned == true)
			{
				return false;
			}

			if (polymorph == true)
			{
				return false;
			}

			if (feared == true)
			{
				return false;
			}
		}

		if (silenced == true)
		{
			return false;
		}

		if(m_iMp <= 0)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Like CanCastClick but also refuses while casting, and bWhileInFearOrPoly lets a skill pass
	/// polymorph and fear while frozen and stunned still block it; bWhileInCC skips all four.
	/// </summary>
	bool CanCast(bool bWhileInCC, bool bWhileInFearOrPoly)
	{
		if(IsDead() == true)
		{
			return false;
		}

		if(IsCasting == true)
		{
			return false;
		}

		if(bWhileInCC == false)
		{
			if (frozen == true)
			{
				return false;
			}

			if (stunned == true)
			{
				return false;
			}

			if(bWhileInFearOrPoly == false)
			{
				if (polymorph == true)
				{
					return false;
				}

				if (feared == true)
				{
					return false;
				}
			}
		}

		if (silenced == true)
		{
			return false;
		}

		if(m_iMp <= 0)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Starts a timed cast for the local player: checks the target and cast rules, marks the cast
	/// as started, stops walking, then sends the start message with this hero's position, an
	/// optional aim direction and the hero's position again, all as "x$y$z".
	/// </summary>
	public bool PlayerStartCastClick( Skill.SkillTypes eCastSkill, Hero pTarget )
	{
		if(pTarget == null)
		{
			UIDebug.Log("target is null");
			return false;
		}

		if(CanCast(false, false) == false)
		{
			return false;
		}

		if(PlayerType != PlayerTypes.Player)
		{
			return false;
		}

		// Marking the start locally makes IsCasting true at once, so a second click is refused by
		// CanCast before the server answers.
		m_fStartCastTime = Time.time;
		StopMoving(true);

		Skill pSkill = Skill.GetSkill( eCastSkill );
		string skill_data_pos = base.transform.position.x.ToString("F2", CultureInfo.InvariantCulture) +"$"+ base.transform.position.y.ToString("F2", CultureInfo.InvariantCulture) +"$"+ base.transform.position.z.ToString("F2", CultureInfo.InvariantCulture);
		string skill_data_dir = "0";
		// For radial directional skillshots the direction is normalized from the aim point toward
		// the hero; every other type sends "0", which CastSkill treats as no direction.
		if(pSkill.SkillshotType == Skill.SkillShotTypes.DirectionalRadial)
		{
			Vector3 skillDir = (base.transform.position - GameManager.Instance.GetSkillShotPosition()).normalized;
			skill_data_dir = skillDir.x.ToString("F2", CultureInfo.InvariantCulture) +"$"+ skillDir.y.ToString("F2", CultureInfo.InvariantCulture) +"$"+ skillDir.z.ToString("F2", CultureInfo.InvariantCulture);
		}

		string heropos = base.transform.position.x.ToString("F2", CultureInfo.InvariantCulture) +"$"+ base.transform.position.y.ToString("F2", CultureInfo.InvariantCulture) +"$"+ base.transform.position.z.ToString("F2", CultureInfo.InvariantCulture);

		// Send a castStart message
		GameManager.Instance.SendStartCast( eCastSkill, pTarget, false, skill_data_pos, skill_data_dir, heropos );

		return true;
	}

	/// <summary>
	/// Casts a skill without a cast bar for the local player, optionally without a target, then
	/// plays the cast-end animation straight away.
	/// </summary>
	public bool PlayerStartCastClick_Instant(Skill.SkillTypes eInstantSkill, Hero pTarget, bool bSkipTarget)
	{
		if(bSkipTarget == false)
		{
			if(pTarget == null)
			{
				UIDebug.Log("target is null");
				return false;
			}
		}

		// Clearing the cast start first lets CanCast pass its IsCasting check, so an instant skill
		// can interrupt a cast in progress.
		m_fStartCastTime = -1;
		
		Debug.Log("PlayerStartCastClick_Instant");

		Skill pSkill = Skill.GetSkill(eInstantSkill);
		bool canCast = CanCast(pSkill.CastableInCC, pSkill.CastableInCC_PolyAndFear);
		if (canCast == false)
		{
			UIDebug.LogError("NON POSSO CASTARE!");
			return false;
		}

		if(PlayerType != PlayerTypes.Player)
		{
			return false;
		}

		// Send a castStart message

		string skill_data_pos = base.transform.position.x.ToString("F2", CultureInfo.InvariantCulture) +"$"+ base.transform.position.y.ToString("F2", CultureInfo.InvariantCulture) +"$"+ base.transform.position.z.ToString("F2", CultureInfo.InvariantCulture);
		string skill_data_dir = "0";
		if(pSkill.SkillshotType == Skill.SkillShotTypes.DirectionalRadial)
		{
			Vector3 skillDir = (base.transform.position - GameManager.Instance.GetSkillShotPosition()).normalized;
			skill_data_dir = skillDir.x.ToString("F2", CultureInfo.InvariantCulture) +"$"+ skillDir.y.ToString("F2", CultureInfo.InvariantCulture) +"$"+ skillDir.z.ToString("F2", CultureInfo.InvariantCulture);
		}
		// Circle skillshots send the aim point as their position instead of the hero's, so the
		// effect lands where the player aimed.
		if(pSkill.SkillshotType == Skill.SkillShotTypes.Circle)
		{
			Vector3 skillCircle = GameManager.Instance.GetSkillShotPosition();
			skill_data_pos = skillCircle.x.ToString("F2", CultureInfo.InvariantCulture) +"$"+ skillCircle.y.ToString("F2", CultureInfo.InvariantCulture) +"$"+ skillCircle.z.ToString("F2", CultureInfo.InvariantCulture);
		}

		string heropos = base.transform.position.x.ToString("F2", CultureInfo.InvariantCulture) +"$"+ base.transform.position.y.ToString("F2", CultureInfo.InvariantCulture) +"$"+ base.transform.position.z.ToString("F2", CultureInfo.InvariantCulture);

		// The third argument tells the server whether the skill needs a target, the opposite of
		// bSkipTarget.
		GameManager.Instance.SendStartCast( eInstantSkill, pTarget, (bSkipTarget == false), skill_data_pos, skill_data_dir, heropos );

		// The animation turns toward the stored m_pTarget, which may differ from the pTarget
		// passed in.
		PlayCastEnd(Skill.GetSkill(eInstantSkill).RotatesTowardsTargetImmediately, m_pTarget);

		return true;
	}

	/// <summary>
	/// Plays the cast-end animation for a skill cast by another hero, facing the given target when
	/// the skill rotates instantly.
	/// </summary>
	public void PlayCastEndEnemy(Skill.SkillTypes eSkill, Hero pTarget)
	{
		PlayCastEnd(Skill.GetSkill(eSkill).RotatesTowardsTargetImmediately, pTarget);
	}

	/// <summary>
	/// Plays the cast-end clip on animator layer 1 from the start, using the running version only
	/// when the hero is moving and the skill does not turn instantly.
	/// </summary>
	public void PlayCastEnd(bool bRotateInstant, Hero pTarget)
	{
		Debug.Log("PlayCastEnd >>>>> "+"bRotateInstant == "+bRotateInstant);

		if(moving == true && bRotateInstant == false)
		{
			Anim.Play("CastEnd_Run", 1, 0.0f);	
		}
		else
		{
			Anim.Play("CastEnd", 1, 0.0f);	
		}

		// Instant-facing skills stop the hero and snap it toward the target; with no target the
		// snap is skipped after the animation starts.
		if(bRotateInstant == true)
		{
			if (pTarget == null)
			{
				return;
			}

			StopMoving(true);
			this.RotateImmediately(pTarget.transform.position);
		}
	}

	/// <summary>
	/// Applies a server-reported skill hit to this hero. Packet fields are 1 caster id, 2 target
	/// id, 3 damage, 4 skill type, 5 amount and 7 a flag string. It plays per-skill sounds, effects
	/// and crowd control, applies damage, then handles kill bookkeeping, bot chat and achievements
	/// for the local player.
	/// </summary>
	public void OnSkillHit( MsgPacket kData, Skill pSkill)
	{
		UIDebug.Log("OnSkillHit "+kData.Data);
		Debug.Log("OnSkillHit "+kData.Data);

		int iFrom = kData.GetInt(1);
		int iTarget = kData.GetInt(2);
		int iDamage = kData.GetInt(3);
		Skill.SkillTypes eSkill = (Skill.SkillTypes)kData.GetInt(4);
		int iAmount = kData.GetInt(5);
		string strBools = kData.GetField(7);

		Debug.Log("strBools = " + strBools);

		// The flag string needs at least four characters: index 0 powerful, 1 critical, 2
		// reflected, 3 poison, each true when the character is '1'; for example "0100" is a plain
		// critical hit.
		bool bCritical = (strBools[1] == '1');
		bool bPoison = (strBools[3] == '1');
		bool bPowerful = (strBools[0] == '1');
		bool bReflected = (strBools[2] == '1');

		Hero pFromHero = GameManager.Instance.GetHero(iFrom);
		Hero pTargetHero = GameManager.Instance.GetHero(iTarget);

		// Read before damage is applied, so the checks below can detect that this hit turned a
		// living target into a dead one.
		bool bTargetWasAlive = (pTargetHero.Hp > 0);

		// DATA FOR ACHI:
		bool bTargetWasFearOrPoly = IsFeared() || polymorph;
		// Crowd control is recorded before damage, because damage breaks polymorph further down.
		bool bTargetHasCCBeforeTakingDMG = pTargetHero.feared || pTargetHero.rooted || pTargetHero.frozen || pTargetHero.stunned;

		// Crowd control, shields and effects in these branches go on this hero, while achievement
		// checks look at the caster.
		if (eSkill == Skill.SkillTypes.FREEZE)
		{
			GameAudioManager.Instance.PlaySound("freeze_impact");
			this.SetFrozen(true);

			if(pFromHero.PlayerType == PlayerTypes.Player)
			{
				GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_chillbrains");
				numFrozenEnemiesAtOnceForAchi++;
				if(numFrozenEnemiesAtOnceForAchi >= 2)
				{
					GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_its_cold_outside");
				}
			}
		}
		else if (eSkill == Skill.SkillTypes.FLASH_OF_LIGHT)
		{
			if(Hero.IsAlliedWith(pFromHero, pTargetHero))
			{
				if(pFromHero.PlayerType == PlayerTypes.Player)
				{
					GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_support_healer");
				}
				this.ShowHealing(iAmount);
				GameAudioManager.Instance.PlaySoundRangeMinMax("heal_impact_", 1, 3);
			}
			else
			{
				GameAudioManager.Instance.PlaySound("holy_impact");
			}
		}
		else if (eSkill == Skill.SkillTypes.BOLT_OF_LIGHT)
		{
			if(Hero.IsAlliedWith(pFromHero, pTargetHero))
			{
				if(pFromHero.PlayerType == PlayerTypes.Player)
				{
					GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_support_healer");
				}
				this.ShowHealing(iAmount);
				GameAudioManager.Instance.PlaySoundRangeMinMax("heal_impact_", 1, 3);
			}
		}
		else if (eSkill == Skill.SkillTypes.FLAME_BLAST)
		{
			GameAudioManager.Instance.PlaySoundRangeMinMax("fire_impact_", 1, 3); // FLAME_01
			GameAudioManager.Instance.PlaySoundRangeMinMax("fire_impact_", 4, 5); // FIRE_IMPACT_02, 03
			EffectsManager.Instance.AddEffect("FireBlastImpact", this.transform.position);
			this.SetStunned(true);
		}
		else if (eSkill == Skill.SkillTypes.ARCANE_BLAST)
		{	
			if(pFromHero.PlayerType == PlayerTypes.Player)
			{
				// Checked before the hit is processed, so the achievement needs the target to hold
				// 9 charges when the blast lands.
				if(pTargetHero.arcane_charges == 9)
				{
					GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_blasted");
				}
			}
			GameAudioManager.Instance.PlaySoundRangeMinMax("arcane_impact_", 1, 6);
			EffectsManager.Instance.AddEffect("ArcaneBlast", this.transform.position);
		}
		else if (eSkill == Skill.SkillTypes.MAGIC_BARRIER)
		{
			GameAudioManager.Instance.PlaySound("shield_01");
			this.AddMagicBarrier();
		}
		else if (eSkill == Skill.SkillTypes.ICE_BARRIER)
		{
			GameAudioManager.Instance.PlaySound("shield_02");
			this.AddIceBarrier();
		}
		else if (eSkill == Skill.SkillTypes.HOLY_SHIELD)
		{
			GameAudioManager.Instance.PlaySound("shield_03");
			this.AddHolyShield();
		}
		else if (eSkill == Skill.SkillTypes.BLAZING_SPEED)
		{
            this.BlazingSpeedActivated();
        }
		else if (eSkill == Skill.SkillTypes.POLYMORPH)
		{
			if(pFromHero.PlayerType == PlayerTypes.Player)
			{
				GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_cute_is_better");
			}
			this.SetPolymorph(true);
		}
		else if (eSkill == Skill.SkillTypes.ENTANGLING_ROOTS)
		{
			GameAudioManager.Instance.PlaySound("roots");
			this.SetRooted(true);
		}
		else if (eSkill == Skill.SkillTypes.FEAR)
		{
			this.SetFeared(true);
		}
		else if (eSkill == Skill.SkillTypes.INVISIBILITY)
		{
			GameAudioManager.Instance.PlaySound("invisibility");
			EffectsManager.Instance.AddEffect("Invisibility", this.transform.position + Vector3.up * 0.65f);
			this.SetInvisible(true);
		}
		else if (eSkill == Skill.SkillTypes.THUNDERBOLT)
		{
			GameAudioManager.Instance.PlaySoundRangeMinMax("thunder_impact_", 1, 2);
			EffectsManager.Instance.AddEffect("ThunderboltImpact", this.transform.position);
			// The bolt effect starts one unit above the caster and is given this hero as its
			// target.
			Thunderbolt pThunderBolt = EffectsManager.Instance.AddEffect("Thunderbolt", pFromHero.transform.position + Vector3.up * 1.0f).GetComponent<Thunderbolt>();
			pThunderBolt.SetTarget(this.transform);
		}
		else if (eSkill == Skill.SkillTypes.TELEPORT)
		{
			GameAudioManager.Instance.PlaySound("teleport");
		}
		else if (eSkill == Skill.SkillTypes.HEAL)
		{
			GameAudioManager.Instance.PlaySoundRangeMinMax("heal_impact_", 1, 3);
			GameObject pHealEfc =  EffectsManager.Instance.AddEffect("Heal", this.transform.position + Vector3.down * 0.25f);
			pHealEfc.transform.parent = this.transform;
			this.ShowHealing(iAmount);

			if(pFromHero.PlayerType == PlayerTypes.Player)
			{
				GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_support_healer");
			}
		}
		else if (eSkill == Skill.SkillTypes.MANA_DRAIN)
		{
			GameAudioManager.Instance.PlaySoundRangeMinMax("haunt_", 1, 3);
			GameObject pEfc = EffectsManager.Instance.AddEffect("ManaDrain", this.transform.position + Vector3.up * 0.5f);
			pEfc.transform.parent = this.transform;
		}
		else if (eSkill == Skill.SkillTypes.DRAIN_LIFE)
		{
			GameAudioManager.Instance.PlaySoundRangeMinMax("haunt_", 1, 3);
			GameObject pEfc = EffectsManager.Instance.AddEffect("DrainLife", this.transform.position + Vector3.up * 0.5f);
			pEfc.transform.parent = this.transform;
			// The caster shows healing equal to the damage dealt; its HP itself comes from the
			// server.
			pFromHero.ShowHealing(iDamage);
		}
		else if (eSkill == Skill.SkillTypes.MIND_ROT)
		{
			GameAudioManager.Instance.PlaySoundRangeMinMax("haunt_", 1, 3);
			GameObject pEfc = EffectsManager.Instance.AddEffect("MindRot", this.transform.position + Vector3.up * 0.5f);
			pEfc.transform.parent = this.transform;
		}
		else if (eSkill == Skill.SkillTypes.IMMOLATE)
		{
			GameAudioManager.Instance.PlaySound("immolate");
			GameObject pEfc = EffectsManager.Instance.AddEffect("Immolate", this.transform.position + Vector3.up * 0.5f);
			pEfc.transform.parent = this.transform;
		}
		else if (eSkill == Skill.SkillTypes.INCINERATE)
		{
			GameAudioManager.Instance.PlaySound("fire_cast");
			Incinerate incinerate = EffectsManager.Instance.AddEffect("Incinerate", pFromHero.transform.position + Vector3.up * 1).GetComponent<Incinerate>();
			incinerate.SetTarget(this.transform);
		}
		else if (eSkill == Skill.SkillTypes.SILENCE)
		{
			GameAudioManager.Instance.PlaySoundRangeMinMax("silence_", 1, 2);
		}

		// Any damaging hit ends polymorph locally before the damage is shown.
		if(iDamage > 0)
		{
			this.SetPolymorph(false);
		}

		if (iDamage > 0)
		{
			if(pFromHero.PlayerType == PlayerTypes.Player)
			{
				if(iDamage > 400)
				{
					GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_wrecking_ball");
				}
			}
			this.Damage(iDamage, bCritical);
		}

		// Pushing both timers past 2.0 makes a bot's next UpdateBotAI send a fresh range report at
		// once.
		if(bTargetWasAlive == true && pTargetHero.IsDead() == true)
		{
			pFromHero.sendRangeTimer = 2.5f;
			sendRangeTimer = 2.5f;
		}

		// After a kill by a bot whose last chat here was more than 5 seconds ago, there is a 1 in
		// 4 chance the bot chats, choosing balloon 1 or 3 equally.
		if(bTargetWasAlive == true && pTargetHero.IsDead() == true && pFromHero.IsBot == true && Time.time - chatTimer > 5 && UnityEngine.Random.Range(0,4) == 0)
		{
			if(UnityEngine.Random.Range(0,2) == 0)
			{
				pFromHero.ChatDelayed(1);
			}
			else
			{
				pFromHero.ChatDelayed(3);
			}
		}

		// Kill achievements and the kill count apply only when the local player dealt the killing
		// hit.
		if(bTargetWasAlive == true && pTargetHero.IsDead() == true && pFromHero.PlayerType == PlayerTypes.Player)
		{
			pFromHero.kills += 1;
			if(pFromHero.kills >= 2 && pFromHero.deaths <= 0)
			{
				GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_killing_spree");
			}
			GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_first_blood");
			if(pSkill.SkillElement == Skill.SkillElements.Fire)
			{
				GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_fire_and_brimstone");
			}
			if(bTargetWasFearOrPoly == true)
			{
				GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_fearsome");
			}
			if(eSkill == Skill.SkillTypes.THUNDERBOLT)
			{
				GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_shocking");
			}
			if(bTargetHasCCBeforeTakingDMG == true)
			{
				GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_no_escape");
			}
		}

		// A negative amount that is neither poison nor normal, but reflected, shows absorb
		// feedback.
		if(iAmount < 0)
		{
			if(bPoison == false)
			{
				if(bReflected == true)
				{
					GameAudioManager.Instance.PlaySoundRangeMinMax("absorb_", 1, 3);
					EffectsManager.Instance.AddEffect("AbsorbText", this.transform.position);
				}
			}
		}
	}

	public int GetKills()
	{
		return kills;
	}

	public int GetDeaths()
	{
		return deaths;
	}

	public void ResetKillsAndDeaths()
	{
		kills = 0;
		deaths = 0;
	}

	/// <summary>
	/// Two teams are allied only when both are set and equal; Blue with Blue is allied, Blue with
	/// None is not.
	/// </summary>
	public static bool IsAlliedWith(PlayerTeams eTeam1, PlayerTeams eTeam2)
	{
		if (eTeam1 == PlayerTeams.None)
		{
			return false;
		}
		if (eTeam2 == PlayerTeams.None)
		{
			return false;
		}

		if (eTeam1 == eTeam2)
		{
			return true;
		}
		return false;
	}

	public static bool IsAlliedWith(Hero pHeroLeft, Hero pHeroRight)
	{
		return IsAlliedWith(pHeroLeft.GetTeam(), pHeroRight.GetTeam());
	}

	/// <summary>
	/// Any pair involving team None counts as enemies, because None is never allied.
	/// </summary>
	public static bool IsEnemyOf(Hero pHeroLeft, Hero pHeroRight)
	{
		return !IsAlliedWith(pHeroLeft.GetTeam(), pHeroRight.GetTeam());
	}

	/// <summary>
	/// Plays a cast the server confirmed: resolves the cast position and direction from their
	/// strings, stores the target when one is required, spawns the projectile, area effect or hit
	/// message for the skill, then plays the cast-end animation.
	/// </summary>
	public void CastSkill(Skill.SkillTypes eSkill, Hero pTarget, bool bRequireTarget, string skill_pos, string skill_dir)
	{
		Vector3 castPos = base.transform.position;
		// Special case for CIRCLE skillshots :D
		if(skill_pos.Contains("bxx"))
		{
			// A position containing "bxx" carries no coordinates. The cast starts at this hero,
			// and Ring of Frost or Unstable Charge land within 1.8 units on x and z of the current
			// target, or of the local player when there is none.
			castPos = base.transform.position;
			if(eSkill == Skill.SkillTypes.RING_OF_FROST || eSkill == Skill.SkillTypes.UNSTABLE_CHARGE)
			{
				var who = (m_pTarget == null) ? GameManager.Instance.ThePlayer.transform : m_pTarget.transform;
				castPos = who.position + new Vector3(UnityEngine.Random.Range(-1.8f, 1.8f), 0, UnityEngine.Random.Range(-1.8f, 1.8f));
			}
		}
		else if(skill_pos != null)
		{
			// Parses the "x$y$z" format written by the cast methods with invariant culture, so
			// "1.50$0.00$-2.25" becomes (1.5, 0, -2.25).
			string[] skill_data_pos = skill_pos.Split('$');
			float x = float.Parse(skill_data_pos[0], CultureInfo.InvariantCulture);
			float y = float.Parse(skill_data_pos[1], CultureInfo.InvariantCulture);
			float z = float.Parse(skill_data_pos[2], CultureInfo.InvariantCulture);
			castPos = new Vector3(x,y,z);
		}

		// Without a direction string this stays the hero's position; of the branches below only
		// Bolt of Light passes it on.
		Vector3 castDir = base.transform.position;
		// The "bxx" marker aims from this hero toward the local player; "0" is one character long
		// and is skipped below.
		if(skill_dir.Contains("bxx"))
		{
			castDir = (GameManager.Instance.ThePlayer.transform.position - base.transform.position).normalized;
		}
		else if(skill_dir != null && skill_dir.Length > 1)
		{
			string[] skill_data_dir = skill_dir.Split('$');
			float x = float.Parse(skill_data_dir[0], CultureInfo.InvariantCulture);
			float y = float.Parse(skill_data_dir[1], CultureInfo.InvariantCulture);
			float z = float.Parse(skill_data_dir[2], CultureInfo.InvariantCulture);
			castDir = new Vector3(x,y,z);
			Debug.Log("SKILL DIR = "+castDir);
		}

		// A skill needing a target is abandoned when the target is missing or dead, before any
		// effect spawns.
		if(bRequireTarget == true)
		{
			if (pTarget == null)
			{
				UIDebug.Log("no target ");
				return;
			}

			if (pTarget.IsDead())
			{
				UIDebug.Log("target is dead ");
				return;
			}

			UIDebug.Log(this.PlayerType + " cast " + eSkill + " aginst " + pTarget.name + " pos "+castPos);

			SetTarget(pTarget);
		}

		if (eSkill == Skill.SkillTypes.FIREBOLT)
		{
			GameAudioManager.Instance.PlaySound("fire_cast");
			SpellProjectile pProjectile = EffectsManager.Instance.AddEffect("Firebolt", castPos + Vector3.up * 1).GetComponent<SpellProjectile>();
			pProjectile.Init(eSkill, pTarget, this, Vector3.zero);

			if(this.PlayerType == PlayerTypes.Player)
			{
				castingFireBoltForAchiTimer = Time.time;
			}
		}
		else if (eSkill == Skill.SkillTypes.FROSTBOLT)
		{
			GameAudioManager.Instance.PlaySound("frost_cast");
			SpellProjectile pProjectile = EffectsManager.Instance.AddEffect("Frostbolt", castPos + Vector3.up * 1).GetComponent<SpellProjectile>();
			pProjectile.Init(eSkill, pTarget, this, Vector3.zero);
		}
		else if (eSkill == Skill.SkillTypes.ICE_LANCE)
		{
			GameAudioManager.Instance.PlaySound("frost_cast");
			SpellProjectile pProjectile = EffectsManager.Instance.AddEffect("IceLance", castPos + Vector3.up * 1).GetComponent<SpellProjectile>();
			pProjectile.Init(eSkill, pTarget, this, Vector3.zero);
		}
		else if (eSkill == Skill.SkillTypes.FROST_NOVA)
		{
			GameAudioManager.Instance.PlaySound("frost_nova");
			SpellAOE pAOE = EffectsManager.Instance.AddEffect("FrostNova", castPos).GetComponent<SpellAOE>();
			pAOE.Init(eSkill, this, false);
		}
		else if (eSkill == Skill.SkillTypes.RING_OF_FROST)
		{
			GameAudioManager.Instance.PlaySound("frost_cast");
			SpellAOE pAOE = EffectsManager.Instance.AddEffect("RingOfFrost", castPos).GetComponent<SpellAOE>();
			pAOE.InitPermanent(1.0f, eSkill, this, true);

			// The area prefab is shared by both teams, so its enemy-colored part is switched on
			// only for an enemy caster.
			pAOE.transform.Find("anim/EnemyFire").gameObject.SetActive(this.PlayerType == PlayerTypes.Enemy);   // because it's shared for both teams :)
		}
		else if (eSkill == Skill.SkillTypes.UNSTABLE_CHARGE)
		{
			GameAudioManager.Instance.PlaySound("unstable_charge");
			GameAudioManager.Instance.PlaySoundRangeMinMax("arcane_impact_", 1, 6);
			SpellAOE pAOE = EffectsManager.Instance.AddEffect("UnstableCharge", castPos).GetComponent<SpellAOE>();
			pAOE.Init(eSkill, this, false);
		}
		else if (eSkill == Skill.SkillTypes.POLYMORPH)
		{
			GameAudioManager.Instance.PlaySound("poly_sheep");

			// Only the local player's hero or a bot sends the hit message for this skill; other
			// copies of the caster just play the sound.
			if(this.PlayerType == PlayerTypes.Player || this.IsBot == true)
			{
				GameManager.Instance.SendSkillHit(Skill.SkillTypes.POLYMORPH, m_pTarget, this);
			}
		}
		else if (eSkill == Skill.SkillTypes.FEAR)
		{
			GameAudioManager.Instance.PlaySound("fear");

			if(this.PlayerType == PlayerTypes.Player || this.IsBot == true)
			{
				GameManager.Instance.SendSkillHit(Skill.SkillTypes.FEAR, m_pTarget, this);
			}
		}
		else if (eSkill == Skill.SkillTypes.FLASH_OF_LIGHT)
		{
			if(this.PlayerType == PlayerTypes.Player || this.IsBot == true)
			{
				GameManager.Instance.SendSkillHit(Skill.SkillTypes.FLASH_OF_LIGHT, m_pTarget, this);
			}

			// The flash is drawn at the stored target, set above when a target is required.
			EffectsManager.Instance.AddEffect("FlashOfLight", m_pTarget.transform.position);
		}
		else if (eSkill == Skill.SkillTypes.BOLT_OF_LIGHT)
		{
			GameAudioManager.Instance.PlaySound("holy_cast");
			SpellProjectile pProjectile = EffectsManager.Instance.AddEffect("BoltOfLight", castPos + Vector3.up * 1).GetComponent<SpellProjectile>();
			pProjectile.Init(eSkill, pTarget, this, castDir);
		}
		else if (eSkill == Skill.SkillTypes.SHADOWBOLT)
		{
			GameAudioManager.Instance.PlaySound("shadow_cast");
			SpellProjectile pProjectile = EffectsManager.Instance.AddEffect("Shadowbolt", castPos + Vector3.up * 1).GetComponent<SpellProjectile>();
			pProjectile.Init(eSkill, pTarget, this, Vector3.zero);
		}
		else if (eSkill == Skill.SkillTypes.CHAOS_BOLT)
		{
			GameAudioManager.Instance.PlaySound("shadow_cast");
			SpellProjectile pProjectile = EffectsManager.Instance.AddEffect("ChaosBolt", castPos + Vector3.up * 1).GetComponent<SpellProjectile>();
			pProjectile.Init(eSkill, pTarget, this, Vector3.zero);
		}
		else if (eSkill == Skill.SkillTypes.INCINERATE)
		{
			GameAudioManager.Instance.PlaySound("fire_cast");
			// It's instant
		}
		else if (eSkill == Skill.SkillTypes.IMMOLATE)
		{
			GameAudioManager.Instance.PlaySound("fire_cast");
			// It's instant
		}
		else if (eSkill == Skill.SkillTypes.MAGIC_MISSILE)
		{
			// Always casts 2 missiles on THE SAME target
			GameAudioManager.Instance.PlaySound("shadow_cast");

			// Two projectiles with the same target and origin are spawned on each cast.
			SpellProjectile pProjectile = EffectsManager.Instance.AddEffect("MagicMissile", castPos + Vector3.up * 1).GetComponent<SpellProjectile>();
			pProjectile.Init(eSkill, pTarget, this, Vector3.zero);

			SpellProjectile pProjectile2 = EffectsManager.Instance.AddEffect("MagicMissile", castPos + Vector3.up * 1).GetComponent<SpellProjectile>();
			pProjectile2.Init(eSkill, pTarget, this, Vector3.zero);
		}
		else if(eSkill == Skill.SkillTypes.TOTEM)
		{
			// This skill reuses the Frost Nova area effect and its type at the cast position.
			GameAudioManager.Instance.PlaySound("frost_nova");
			SpellAOE pAOE = EffectsManager.Instance.AddEffect("FrostNova", castPos).GetComponent<SpellAOE>();
			pAOE.Init(Skill.SkillTypes.FROST_NOVA, this, false);
		}

		PlayCastEnd(Skill.GetSkill(eSkill).RotatesTowardsTargetImmediately, m_pTarget);
	}


	/// <summary>
	/// Begins a server-confirmed timed cast: snaps the hero to the server's position unless it is
	/// zero, stops movement, stores the target, starts the cast timer and bar, and lights the loop
	/// sound and hand particles named after the skill's element.
	/// </summary>
	public void StartCast(Skill.SkillTypes eSkill, Hero pTarget, float fCastTime, Vector3 hero_pos)
	{
		if(PlayerType == PlayerTypes.Player)
		{
			// WaitForMouseDown is read by Move and SendStopCastForMovement; with it set, a feared
			// local player ignores movement and casts are not cancelled by walking.
			GameManager.WaitForMouseDown = true;
		}
		casting_end = false;
		m_pCastSkill = Skill.GetSkill( eSkill );

		// Vector3.zero means no position correction; otherwise only x and z are taken, keeping the
		// hero's height.
		if(hero_pos != Vector3.zero)
		{
			this.transform.position = new Vector3(hero_pos.x, this.transform.position.y, hero_pos.z);
			m_kDestination = this.transform.position;

			// Resetting the last sent position and the send timer keeps the next position message
			// from arriving before the corrected spot has settled.
			lastPosSent = this.transform.position;
			m_fSendPosTimer = Time.time;
		}

		StopMoving(true);

		SetTarget(pTarget);

		// Only timed cast types start the bar and timer; any other type is logged and leaves the
		// hero stopped with no cast running.
		if (m_pCastSkill.SkillCastType == Skill.SkillCastTypes.Cast || m_pCastSkill.SkillCastType == Skill.SkillCastTypes.CastNoEndCast)
		{
			m_fStartCastTime = Time.time;
			m_fCastToReachValue = fCastTime;

			// Turn on casting loop sound

			// Play the right casting particle (colored by element)
			if(m_pCastSkill.SkillElement != Skill.SkillElements.None)
			{
				// Each container is looked up by the element's name, so an element without a
				// matching child simply shows nothing there.
				if(CastLoopSounds.Find(m_pCastSkill.SkillElement.ToString()) != null)
				{
					GameUtils.ActivateChild(CastLoopSounds, m_pCastSkill.SkillElement.ToString());
				}

				// Play the particle, colored :)
				if(CastParticlesR.Find(m_pCastSkill.SkillElement.ToString()) != null)
				{
					GameUtils.ActivateChild(CastParticlesR, m_pCastSkill.SkillElement.ToString());
				}

				if(CastParticlesL.Find(m_pCastSkill.SkillElement.ToString()) != null)
				{
					GameUtils.ActivateChild(CastParticlesL, m_pCastSkill.SkillElement.ToString());
				}
			}

			// Show bar
			HeroBar.CastBarObj.SetActive(true);
			HeroBar.CastBar.fillAmount = 0.0f;

			// Turn casting ON
			Anim.SetBool("casting", true);

			UIDebug.Log("StartCast " + eSkill + " against " + pTarget.name +" fCastTime "+fCastTime);
			Debug.Log("StartCast " + eSkill + " against " + pTarget.name +" fCastTime "+fCastTime);
		}
		else
		{
			UIDebug.Log("Error ! skill should be cast "+eSkill);
		}
	}

	/// <summary>
	/// Handle of the pending bot chat coroutine, so Initialize can stop it.
	/// </summary>
	Coroutine m_pBotChatCo = null;
	/// <summary>
	/// Makes Die report a death to the HUD score once per life; Revive clears it.
	/// </summary>
	bool pointsCounted = false;
	/// <summary>
	/// Shows a chat balloon after a short delay, only for bots.
	/// </summary>
	private void ChatDelayed(int iChatID)
	{
		if(IsBot == false)
		{
			return;
		}
		m_pBotChatCo = StartCoroutine(ChatDelayedCo(iChatID));
	}

	/// <summary>
	/// Waits 0.3 to 0.45 seconds before chatting.
	/// </summary>
	IEnumerator ChatDelayedCo(int iChatID)
	{
		var fWait = UnityEngine.Random.Range(0.3f, 0.45f);
		yield return new WaitForSeconds(fWait);
		Chat(iChatID);
	}

	/// <summary>
	/// Shows chat balloon number iChatID above the hero, at most once every 2 seconds. For the
	/// local player it also sends the chat message, hides the chat menu and grants chat
	/// achievements; laugh chats play a class-specific sound.
	/// </summary>
	public void Chat(int iChatID)
	{
		if(Time.time - chatTimer < 2)
		{
			return;
		}

		chatTimer = Time.time;
		GameObject pChat = EffectsManager.Instance.AddEffect("ChatBaloon", this.transform.position + Vector3.up * 2.9f + Vector3.left * 1.1f);
		pChat.transform.parent = this.transform;
		// Show only one ID to hero!
		Transform pContainer = pChat.transform.Find("ChatBaloons");
		// Every balloon child is hidden first so only the requested one shows.
		for(int i =0; i < pContainer.childCount; i++)
		{
			pContainer.GetChild(i).gameObject.SetActive(false);
		}

		pContainer.Find("ChatBaloon_" + iChatID).gameObject.SetActive(true);

		// Only the local player's chat is sent, which keeps received chats from being echoed back.
		if(PlayerType == PlayerTypes.Player)
		{
			// LOL ACHIEVEMENT
			if(castingFireBoltForAchiTimer > 0)
			{
				GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_terrific");
			}
			GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_lolwut");
			if(Grave.activeSelf == true)
			{
				GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_the_talking_dead");
			}

			GameManager.Instance.GameHUD.ChatsGroup.SetActive(false);
			GameManager.Instance.SendChat(HeroID, iChatID); // Send the network message
		}

		// Chat id 1 plays a laugh; the warlock draws from its own set of three sounds.
		if(iChatID == 1) // Laugh
		{
			if(HeroClass == HeroClasses.WIZARD)
			{
				GameAudioManager.Instance.PlaySoundRangeMinMax("laugh_", 1, 2);
			}
			else if(HeroClass == HeroClasses.SHAMAN)
			{
				GameAudioManager.Instance.PlaySoundRangeMinMax("laugh_", 1, 2);
			}
			else if(HeroClass == HeroClasses.PRIEST)
			{
				GameAudioManager.Instance.PlaySoundRangeMinMax("laugh_", 1, 2);
			}
			else if(HeroClass == HeroClasses.WARLOCK)
			{
				GameAudioManager.Instance.PlaySoundRangeMinMax("warlock_laugh_", 1, 3);
			}
			else if(HeroClass == HeroClasses.SORCERER)
			{
				GameAudioManager.Instance.PlaySoundRangeMinMax("laugh_", 1, 2);
			}
		}
	}
	
	/// <summary>
	/// Places the hero on a spawn point and clears its destination so it does not walk back to its
	/// old spot.
	/// </summary>
	public void SetStartPosition( int iPos, Vector3 kPos )
	{
		StartPositionID = iPos;
		this.transform.position = kPos;
		m_kDestination = kPos;
		StopMoving(true);
	}

	/// <summary>
	/// Uses activeInHierarchy, so a bar whose parent is hidden counts as inactive.
	/// </summary>
	public bool IsCastBarActive()
	{
		return HeroBar.CastBarObj.activeInHierarchy;
	}

	public GameObject PlayerFlag;
	public GameObject PlayerFlagSheep;

	public bool HasFlag
	{
		get;set;
	}

	public bool SearchingForFlag
	{
		get;set;
	}

	/// <summary>
	/// Returns the hero to a fresh living state: clears flag carrying, crowd control, casting,
	/// outline and effects, resets bot timers, refills HP to HpMax, shows the model and bars, and
	/// turns toward a random opponent. For the local player it also blocks input briefly and resets
	/// HUD cooldowns.
	/// </summary>
	public void Revive()
	{
		SearchingForFlag = false;
		HasFlag = false;
		PlayerFlag.SetActive(false);
		PlayerFlagSheep.SetActive(false);
		// BOT
		botMoveTimer = Time.time;
		// A revived bot waits 2 to 4 seconds before choosing its first move point.
		botMoveTimeout = UnityEngine.Random.Range(2.0f, 4.0f);
		Anim.enabled = true;
		pointsCounted = false;
		GameUtils.DeactivateChildren(GameManager.Instance.GameHUD.statusEffects);
		HeroBar.CastBar.fillAmount = 0.0f;
		HeroBar.CastBarObj.SetActive(false);
		GameUtils.DeactivateChildren(CastParticlesL);
		GameUtils.DeactivateChildren(CastParticlesR);
		GameUtils.DeactivateChildren(CastLoopSounds);
		// The 0.6-second input block keeps clicks made around respawn from moving or casting at
		// once.
		if(PlayerType == PlayerTypes.Player)
		{
			GameManager.Instance.AvoidInputFor(0.6f);
			m_kDestination = this.transform.position;
			StopMoving(true);
			UISkillSlot.HideGlobalCd();
			GameManager.Instance.GameHUD.ResetCooldowns();
		}
		AoeRange.SetActive(false);
		HideOutline();
		SheepAnim.Play("Idle");
		Anim.SetBool("casting", false);
		// Cancels any cast left from before death without sending a stop message.
		m_fStartCastTime = -1.0f;
		// Each Set call also clears its visual, so no status icon survives a respawn.
		this.SetStunned(false);
		this.SetFrozen(false);
		this.SetSilenced(false);
		this.SetPolymorph(false);
		this.SetRooted(false);
		this.SetFeared(false);
		this.SetInvisible(false);
		arcane_charges = 0;
		this.ShowArcaneCharges();
		TargetedFeedback.SetActive(false);

		Grave.SetActive(false);
		HeroContainer.gameObject.SetActive(true);
		HeroBar.Bars.SetActive(true);
		HeroBar.Bars.GetComponent<Animation>().Rewind();
		HeroBar.Bars.transform.Find("HpBar/bar/hpbar_efc").GetComponent<ImageColor>().ImgColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
		// If HpMax is still zero, HP stays zero and IsDead stays true, so Update skips the hero
		// until a status arrives.
		m_iHp = m_iHpMax;
		UpdateBars();

		if (PlayerType != PlayerTypes.Player)
		{
			if (m_pMyRadar != null)
			{
				m_pMyRadar.gameObject.SetActive(true);
			}
		}

		RefreshKeybinds();

		HeroBar.Init(this);

		// Turns toward a random opponent when one exists; otherwise the facing stays as it was.
		Hero pRandomEnemy = GameManager.Instance.GetRandomOpponent();
		if(pRandomEnemy != null)
		{
			RotateImmediately(pRandomEnemy.transform.position);
		}
	}

	/// <summary>
	/// Updates the HP bar from current and maximum HP, skipping it while the maximum is zero to
	/// avoid dividing by zero; only the local player updates the HUD mana bar.
	/// </summary>
	void UpdateBars()
	{
		if (m_iHpMax > 0)
		{
			HeroBar.HpBar.fillAmount = (float)m_iHp / m_iHpMax;
		}

		if (PlayerType == PlayerTypes.Player)
		{
			GameManager.Instance.GameHUD.UpdateManaBar(m_iMp, m_iMpMax);
		}
	}

	/// <summary>
	/// Stores the nickname and refreshes the hero bar's name display.
	/// </summary>
	public void SetName( string strName )
	{
		Nickname = strName;
		HeroBar.SetName(this);
	}

	/// <summary>
	/// Spawns floating damage text. Critical hits appear 0.5 to 0.8 units up with a random side
	/// shift: 0 goes right, 1 goes left, 2 stays centered.
	/// </summary>
	public void ShowDamage( int iDamage, bool bCritical )
	{
		GameObject pDamage = null;
		if (bCritical)
		{
			Vector3 kOffset = Vector3.up * UnityEngine.Random.Range(0.5f, 0.8f);
			int iSide = UnityEngine.Random.Range(0, 3);
			if (iSide == 0)
			{
				kOffset += Vector3.right * UnityEngine.Random.Range(0.01f, 0.3f);
			}
			else if (iSide == 1)
			{
				kOffset += Vector3.left * UnityEngine.Random.Range(0.01f, 0.3f);
			}
			pDamage = EffectsManager.Instance.AddEffect("CriticalText", this.transform.position + kOffset);
		}
		else
		{
			pDamage = EffectsManager.Instance.AddEffect("DamageText", this.transform.position + Vector3.up * 0.3f);
		}

		// The text prefab is expected to hold at least two TextMesh children, and both get the
		// same number.
		TextMesh[] pTexts = pDamage.GetComponentsInChildren<TextMesh>();
		pTexts[0].text = "" + iDamage;
		pTexts[1].text = "" + iDamage;
	}

	/// <summary>
	/// Spawns floating healing text 0.25 above the hero, with the amount prefixed by "+".
	/// </summary>
	public void ShowHealing( int iAmount )
	{
		GameObject pHealing = EffectsManager.Instance.AddEffect("HealText", this.transform.position + Vector3.up * 0.25f);
		TextMesh[] pTexts = pHealing.GetComponentsInChildren<TextMesh>();
		pTexts[0].text = "+"+iAmount;
		pTexts[1].text = "+"+iAmount;
	}

	/// <summary>
	/// Zero HP counts as dead, which also stops Update from running for the hero.
	/// </summary>
	public bool IsDead()
	{
		return m_iHp <= 0;
	}

	/// <summary>
	/// Revives the hero and plays the invisibility effect at its position as the respawn visual.
	/// </summary>
	public void Respawn()
	{
		UIDebug.Log(this.name + " respawned !");
		this.Revive();
		EffectsManager.Instance.AddEffect("Invisibility", this.transform.position + Vector3.up * 0.65f);
	}

	/// <summary>
	/// Puts the hero into the dead state: drops the flag, clears cast effects, crowd control and
	/// arcane charges, hides the model and bars, shows the grave, and for the local player opens
	/// the respawn menu.
	/// </summary>
	public void Die()
	{
		HasFlag = false;

		GameUtils.DeactivateChildren(CastParticlesL);
		GameUtils.DeactivateChildren(CastParticlesR);
		GameUtils.DeactivateChildren(CastLoopSounds);

		UIDebug.Log(this.PlayerType + " is dead");
		// The target click indicator is hidden when the local player dies, or when the dying hero
		// is the local player's target.
		if (PlayerType == PlayerTypes.Player || (PlayerType != PlayerTypes.Player && this == GameManager.Instance.ThePlayer.GetTarget()))
		{
			GameManager.Instance.GameHUD.HideTargetClick();
		}

		if (PlayerType == PlayerTypes.Player)
		{
			GameManager.Instance.ShowRespawnMenu();
		}

		// UpdateStatus calls Die on every update that reports zero HP; checking the grave first
		// keeps the death sound and death count to one per death.
		if(Grave.activeSelf == false)
		{
			if(PlayerType == PlayerTypes.Player)
			{
				GameAudioManager.Instance.PlaySound("death");
			}
			else
			{
				GameAudioManager.Instance.PlaySound("death", 0.5f);
			}
			deaths++;
		}

		// A dying bot that has not chatted for 5 seconds has a 1 in 4 chance to chat, choosing
		// balloon 2 or 4 equally.
		if(IsBot == true)
		{
			if(Time.time - chatTimer > 5 && UnityEngine.Random.Range(0,4) == 0)
			{
				if(UnityEngine.Random.Range(0,2) == 0)
				{
					ChatDelayed(2);
				}
				else
				{
					ChatDelayed(4);
				}
			}
		}

		this.SetStunned(false);
		this.SetFrozen(false);
		this.SetSilenced(false);
		this.SetPolymorph(false);
		this.SetRooted(false);
		this.SetFeared(false);
		this.SetInvisible(false);

		// StopCasting runs before HP is zeroed so the animator and cast effects are reset on the
		// dead hero.
		StopCasting();
		m_iHp = 0;
		arcane_charges = 0;
		this.ShowArcaneCharges();
	
		HeroBar.Bars.SetActive(false);
		Grave.SetActive(true);
		HeroContainer.gameObject.SetActive(false);
		UpdateBars();

		// The team's death is reported to the HUD only once until Revive resets the flag.
		if(pointsCounted == false)
		{
			GameManager.Instance.GameHUD.PlayerDied(this.m_ePlayerTeam);
			pointsCounted = true;
		}
	}

	/// <summary>
	/// Applies an authoritative status from the server: HP, max HP, mana, speed, the seven
	/// crowd-control flags and arcane charges. It rebuilds the local HUD status icons, reapplies
	/// each state with its side effects, and moves the hero to dead or alive visuals.
	/// </summary>
	public void UpdateStatus(int iHp, int iHpMax, int iMp, float fSpeed, string strStatusString)
	{
		m_iHp = iHp;
		m_iMp = iMp;
		m_iHpMax = iHpMax;
		MoveSpeed = fSpeed;

		// The status string needs eight digit characters: frozen, stunned, polymorph, silenced,
		// rooted, feared, invisible, then the arcane charge count; "00100003" means polymorphed
		// with 3 charges.
		frozen = int.Parse("" + strStatusString[0]) > 0;
		stunned = int.Parse("" + strStatusString[1]) > 0;
		polymorph = int.Parse("" + strStatusString[2]) > 0;
		silenced = int.Parse("" + strStatusString[3]) > 0;
		rooted = int.Parse("" + strStatusString[4]) > 0;
		feared = int.Parse("" + strStatusString[5]) > 0;
		invisible = int.Parse("" + strStatusString[6]) > 0;
		arcane_charges = int.Parse("" + strStatusString[7]);

		// Every icon is cleared before the active ones are shown, so icons for expired states
		// disappear.
		if (PlayerType == PlayerTypes.Player)
		{
			GameUtils.DeactivateChildren(GameManager.Instance.GameHUD.statusEffects);
			if (silenced == true)
			{
				GameUtils.ActivateChild(GameManager.Instance.GameHUD.statusEffects, "silenced");
			}
			if (rooted == true)
			{
				GameUtils.ActivateChild(GameManager.Instance.GameHUD.statusEffects, "rooted");
			}
			if (polymorph == true)
			{
				GameUtils.ActivateChild(GameManager.Instance.GameHUD.statusEffects, "polymorph");
			}
			if (feared == true)
			{
				GameUtils.ActivateChild(GameManager.Instance.GameHUD.statusEffects, "feared");
			}
			if (stunned == true)
			{
				GameUtils.ActivateChild(GameManager.Instance.GameHUD.statusEffects, "stunned");
			}
			if (frozen == true)
			{
				GameUtils.ActivateChild(GameManager.Instance.GameHUD.statusEffects, "frozen");
			}
		}
		// These run on every update, so a state that stays true repeats its side effects, such as
		// SetFrozen(true) stopping the cast and movement again.
		SetFrozen(frozen);
		SetStunned(stunned);
		SetSilenced(silenced);
		SetPolymorph(polymorph);
		SetRooted(rooted);
		SetFeared(feared);
		SetInvisible(invisible);
		ShowArcaneCharges();

		// Zero HP from the server triggers Die; the grave check inside Die keeps repeats harmless.
		if (m_iHp <= 0)
		{
			m_iHp = 0;
			Die();
		}

		// A living hero gets its grave removed and bars shown; the model appears only when neither
		// polymorphed nor invisible.
		if(m_iHp > 0)
		{
			Grave.SetActive(false);
			HeroContainer.gameObject.SetActive(!polymorph && !invisible);
			HeroBar.Bars.SetActive(true);
		}

		UpdateBars();
	}

	/// <summary>
	/// Hides the charge counter at zero or below, otherwise shows the count as text.
	/// </summary>
	private void ShowArcaneCharges()
	{
		if (arcane_charges <= 0)
		{
			this.HeroBar.ArcaneCharges.SetActive(false);
		}
		else
		{
			this.HeroBar.ArcaneCharges.SetActive(true);
			this.HeroBar.ArcaneChargesText.text = "" + arcane_charges;
		}
	}

	/// <summary>
	/// Freezing cancels cast and movement, shows the ice block and pauses the Animator so the pose
	/// holds. Thawing resumes the Animator and plays the end sound only when the block was showing,
	/// so repeated false calls stay silent.
	/// </summary>
	public void SetFrozen( bool bFrozen )
	{
		frozen = bFrozen;
		if(bFrozen)
		{
			StopCasting();
			StopMoving(true);
			FrozenBlock.SetActive(true);
			Anim.enabled = false;
		}
		else
		{
			if(FrozenBlock.activeSelf == true)
			{
				Anim.enabled = true;
				GameAudioManager.Instance.PlaySound("frost_nova_end");
			}
			FrozenBlock.SetActive(false);
			// Only enemies lower the freeze counter when they thaw; it is floored at zero.
			if(this.PlayerType == PlayerTypes.Enemy)
			{
				numFrozenEnemiesAtOnceForAchi--;
				if(numFrozenEnemiesAtOnceForAchi < 0)
				{
					numFrozenEnemiesAtOnceForAchi = 0;
				}
			}
		}
	}

	/// <summary>
	/// Stunning cancels cast and movement and shows the stun icon; clearing only hides the icon.
	/// </summary>
	public void SetStunned( bool bValue )
	{
		stunned = bValue;
		if(bValue) 
		{
			StopCasting();
			StopMoving(true);
			StunnedStatus.SetActive(true);
		}
		else 
		{
			StunnedStatus.SetActive(false);
		}
	}

	/// <summary>
	/// Silence cancels a cast but not movement.
	/// </summary>
	public void SetSilenced( bool bValue )
	{
		silenced = bValue;
		if(bValue) 
		{
			StopCasting();
			SilencedStatus.SetActive(true);
		}
		else 
		{
			SilencedStatus.SetActive(false);
		}
	}

	public bool IsPolymorph()
	{
		return polymorph;
	}

	/// <summary>
	/// Polymorph cancels the cast and hides the model. Clearing it hides only the status and does
	/// not show the model again; UpdateStatus or Revive does that.
	/// </summary>
	public void SetPolymorph( bool bValue )
	{
		polymorph = bValue;
		if(bValue) 
		{
			StopCasting();
			PolymorphStatus.SetActive(true);
			HeroContainer.gameObject.SetActive(false);
		}
		else 
		{
			PolymorphStatus.SetActive(false);
		}
	}

	/// <summary>
	/// Rooting stops movement but not casting. The end sound plays only if the roots were showing.
	/// </summary>
	public void SetRooted( bool bValue )
	{
		rooted = bValue;
		if(bValue) 
		{
			StopMoving(true);
			RootedStatus.SetActive(true);
		}
		else 
		{
			if(RootedStatus.activeSelf == true)
			{
				GameAudioManager.Instance.PlaySound("roots_end");
			}
			RootedStatus.SetActive(false);
		}
	}

	public bool IsFeared()
	{
		return feared;
	}

	/// <summary>
	/// Fear cancels the cast; for a bot, UpdateBotAI then wanders randomly while the flag is set.
	/// </summary>
	public void SetFeared(bool bValue)
	{
		feared = bValue;
		if (bValue)
		{
			StopCasting();
			FearedStatus.SetActive(true);
		}
		else 
		{
			FearedStatus.SetActive(false);
		}
	}

	public bool IsInvisible()
	{
		return invisible;
	}

	public GameObject InvisibleStatus;
	bool showInvisibleExpiredEfc = false;

	/// <summary>
	/// Invisibility hides the model and overhead UI. If this hero is the local player's target, the
	/// target is dropped. The invisible overlay shows only for the local player, and enemies also
	/// lose their marker. Ending it shows the UI and marker again and plays the reveal effect once.
	/// </summary>
	public void SetInvisible( bool bValue )
	{
		invisible = bValue;
		// The UI is switched on before the dead check, so a dead hero still ends with its overhead
		// objects active.
		UIObjects.SetActive(true);

		if(IsDead() == true)
		{
			return;
		}

		if (bValue)
		{
			if(this.PlayerType != PlayerTypes.Player && this == GameManager.Instance.ThePlayer.GetTarget())
			{
				GameManager.Instance.ThePlayer.SetTarget(null);
				GameManager.Instance.GameHUD.HideTarget();
			}
			UIObjects.SetActive(false);
			HeroContainer.gameObject.SetActive(false);
			InvisibleStatus.SetActive(this.PlayerType == PlayerTypes.Player);
			showInvisibleExpiredEfc = false;

			if(this.PlayerType != PlayerTypes.Enemy)
			{
				PlayerMarker.SetActive(true);
			}
			else
			{
				PlayerMarker.SetActive(false);
			}
		}
		else
		{
			// The reveal effect plays only when the model is hidden and no reveal has played since
			// the hero last went invisible.
			if(showInvisibleExpiredEfc == false && HeroContainer.gameObject.activeSelf == false)
			{
				showInvisibleExpiredEfc = true;
				EffectsManager.Instance.AddEffect("Invisibility", this.transform.position + Vector3.up * 0.65f);
			}
			UIObjects.SetActive(true);
			PlayerMarker.SetActive(true);
			InvisibleStatus.SetActive(false);
		}
	}

	/// <summary>
	/// Bot timing state: botMoveTimer and botMoveTimeout set how often a new move point is chosen,
	/// and the stand-still values schedule short pauses.
	/// </summary>
	float botMoveTimer = 0.0f;
	Vector3 botMovePos = new Vector3();
	float botMoveTimeout = 3.0f;
	float botStandStillTimeout = 1.0f;
	float botStandStillDuration = 1.0f;
	/// <summary>
	/// Held for callers through the two accessors below; nothing else in this class reads it.
	/// </summary>
	Collider lastChosenBotPos = null;

	float botStandStillTimer = 0.0f;
	float obstaclesCheckTimer = 0.0f;

	public Collider GetLastChosenBotPos()
	{
		return lastChosenBotPos;
	}

	public void SetLastChosenBotPos(Collider pBotPos)
	{
		lastChosenBotPos = pBotPos;
	}

	/// <summary>
	/// Seconds since a bot last reported range; kills set it to 2.5 so the next report goes out at
	/// once.
	/// </summary>
	float sendRangeTimer = 2.5f;

	/// <summary>
	/// True when the target is within 8 units; with no target it returns false.
	/// </summary>
	public bool IsTargetPlayerInRange()
	{
		if(m_pTarget == null)
		{
			return false;
		}

		var distanceInMeters = Vector3.Distance(m_pTarget.transform.position, transform.position);
		Debug.Log(distanceInMeters);
		const float hackAiForBehindTree = 8.0f;
		return distanceInMeters < hackAiForBehindTree;
	}

	/// <summary>
	/// Sets a new walk destination, for a remote hero from a network update or for the local player
	/// from input. A remote hero 3 or more units off is snapped into place first. A local move
	/// cancels the cast on the server and hides cast effects, and any move cancels the cast locally
	/// when the destination is far enough.
	/// </summary>
	public void Move(Vector3 kDestination, float rtt = -1.0f)
	{
		if(PlayerType != PlayerTypes.Player)
		{
			// Snapping happens before the IsPlaying and frozen checks, so even a frozen remote
			// hero is corrected.
			float snapDist = Vector3.Distance(kDestination, this.transform.position);
			// Do not lerp, just go on position (it's a snap map...!)
			if( snapDist >= SNAP_DISTANCE )
			{
				UIDebug.Log("snapping pos because of lag of " + this.name);
				this.transform.position = kDestination;
				lastPosSent = this.transform.position;
				m_kDestination = new Vector3(kDestination.x, this.transform.position.y, kDestination.z);
			}
		}

		if(IsPlaying == false)
		{
			return;
		}

		if(frozen == true)
		{
			return;
		}

		// While feared and waiting for a mouse release, the local player's move requests are
		// ignored.
		if(feared == true)
		{
			if(PlayerType == PlayerTypes.Player && GameManager.WaitForMouseDown == true)
			{
				return;
			}
		}

		// Stop casting shit :) -----------------------
		if(PlayerType == PlayerTypes.Player)
		{
			// The stop request is sent only while a cast is running; the particles and sounds are
			// hidden at once without waiting for the server.
			SendStopCastForMovement();
			GameUtils.DeactivateChildren(CastParticlesL);
			GameUtils.DeactivateChildren(CastParticlesR);
			GameUtils.DeactivateChildren(CastLoopSounds);
		}

		// Tiny moves keep the cast: a destination within 0.3 units for the local player, or 1.5
		// for remote heroes, does not cancel it.
		float dist = Vector3.Distance(kDestination, transform.position);
		var castingLimit = (PlayerType == PlayerTypes.Player) ? 0.3f : 1.5f;
		if (dist > castingLimit)
		{
			StopCasting();
		}

		// ---------------------------------------------
		m_kDestination = new Vector3(kDestination.x, this.transform.position.y, kDestination.z);
		// The destination keeps the hero's current height, and the RTT given with this move is
		// stored for the catch-up logic in UpdateMovement.
		this.otherHeroRTT = rtt;
	}

	
	/// <summary>
	/// Halts the hero where it stands: zeroes rigidbody velocity, makes the destination the current
	/// position, puts the rigidbody back at ground height and idles the sheep model. bStopAnim
	/// false leaves the running flag as it is.
	/// </summary>
	public void StopMoving( bool bStopAnim = true )
	{
		HeroRigidBody.velocity = Vector3.zero;

		if(bStopAnim == true)
		{
			Anim.SetBool("running", false);	
		}
		SheepAnim.CrossFade("Idle",0.2f);
		m_kDestination = transform.position;
		// Keeps the hero at the height recorded in Start, whatever vertical drift has occurred.
		HeroRigidBody.position = new Vector3(transform.position.x, STATIC_Y, transform.position.z);
		moving = false;
	}

	/// <summary>
	/// Sends a stop-cast message only for a living local player with a cast running and no mouse
	/// release pending.
	/// </summary>
	private void SendStopCastForMovement()
	{
		if(PlayerType == PlayerTypes.Player)
		{
			if(IsDead() == false)
			{
				if(m_fStartCastTime > 0)
				{
					if(GameManager.WaitForMouseDown == false)
					{
						GameManager.Instance.SendStopCast();
					}
				}
			}
		}
	}

	/// <summary>
	/// Cancels the cast locally: hides element effects, sets both cast times to -1 so IsCasting
	/// becomes false, and turns off the casting animation. No network message is sent.
	/// </summary>
	public void StopCasting()
	{
		GameUtils.DeactivateChildren(CastParticlesL);
		GameUtils.DeactivateChildren(CastParticlesR);
		GameUtils.DeactivateChildren(CastLoopSounds);
		GameUtils.DeactivateChildren(CastLoopSounds);
		m_fCastToReachValue = -1.0f;
		m_fStartCastTime = -1.0f;
		Anim.SetBool("casting", false);
	}

	/// <summary>
	/// Movement needs the hero to be playing and free of freeze, stun and root; fear and polymorph
	/// do not block it.
	/// </summary>
	public bool CanMove()
	{
		if (IsPlaying == false)
		{
			return false;
		}

		if(frozen == true)
		{
			return false;
		}

		if (stunned == true)
		{
			return false;
		}

		if (rooted == true)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Moves the hero each frame by stepping its transform toward m_kDestination. The speed is
	/// adjusted for network lag: remote heroes catch up, the local player slows at high ping, and
	/// bots are scaled down. It also updates the running animations and turns the model toward the
	/// destination.
	/// </summary>
	void UpdateMovement()
	{
		// Physics is not used for walking, so velocity and gravity are cleared each frame and
		// position changes come only from MoveTowards below.
		HeroRigidBody.velocity = Vector3.zero; 
		HeroRigidBody.useGravity = false;
		SheepAnim.transform.rotation = this.HeroContainer.transform.rotation;
		if (CanMove() == false)
		{
			StopMoving(false);
			return;
		}

		if (IsCasting == true)
		{
			StopMoving(true);
			return;
		}

		// Closer than 0.18 units for a remote hero, or 0.08 for the local player, counts as
		// arrived; StopMoving then makes the destination equal the position.
		float fDist = Vector3.Distance(transform.position, m_kDestination);
		const float fDistMin = 0.08f;
		if (PlayerType != PlayerTypes.Player)
		{
			const float fDistMinRemote = 0.18f;
			if (fDist < fDistMinRemote)
			{
				StopMoving(false);
			}
		}
		else
		{
			if (fDist < fDistMin)
			{
				StopMoving(false);
			}
		}

		float currentSpeed = MoveSpeed;

		// Converts milliseconds to seconds; the local player uses GameManager's RTT and remote
		// heroes their last reported one.
		float rtt = (PlayerType == PlayerTypes.Player ? GameManager.Instance.GetRTT() / 1000.0f : otherHeroRTT / 1000.0f);
		// speed hack
		if (PlayerType != PlayerTypes.Player)
		{
			// A remote hero with RTT above 60 ms speeds up to arrive by the time the lag has
			// passed. With 3 units left, speed 4 and 100 ms RTT: 0.75 seconds needed, 0.65 left
			// after lag, 3 / 0.65 = 4.6, inside the clamp to 4..5.
			float timeNeeded = fDist / (MoveSpeed);
			if (otherHeroRTT > 60.0f && timeNeeded > rtt)
			{
				float timeDiff = (timeNeeded - rtt);
				currentSpeed = fDist / (timeDiff);
				currentSpeed = Mathf.Clamp(currentSpeed, MoveSpeed, MoveSpeed * 1.25f);
			}

			// Bots move at 0.6 times speed in practice and 0.8 otherwise, while the last mode
			// check replaces the result with 0.9 times base speed, dropping any catch-up.
			if(IsBot == true)
			{
				// make the game a little bit easier :D
				if(GameManager.Instance.GetCurrentGameplay() == GameManager.GameplayTypes.PRACTICE)
				{
					currentSpeed = currentSpeed * 0.6f;
				}
				else
				{
					currentSpeed = currentSpeed * 0.8f;
				}

				// keep in ctf mode at all times
				if(GameManager.Instance.GetCurrentGameplay() == GameManager.GameplayTypes.WARSONG)
				{
					currentSpeed = MoveSpeed * 0.9f;
				}
			}
		}
		else
		{
			// Above 30 ms ping the local player slows linearly between 20 and 150 ms, up to 25%.
			// At 85 ms: x = 65 / 130 = 0.5, so speed is 0.875 of MoveSpeed; at 150 ms or more it
			// is 0.75.
			if(GameManager.Instance.GetRTT() > 30)
			{
				float ping = GameManager.Instance.GetRTT();
				float moveSpeedReductionAtHighLatencyMin = 20.0f;
				const float moveSpeedReductionAtHighLatencyMax = 150.0f;
				float moveSpeedReductionFactor = 0.25f;
				float x = (ping - moveSpeedReductionAtHighLatencyMin) / (moveSpeedReductionAtHighLatencyMax - moveSpeedReductionAtHighLatencyMin);
				if(ping > moveSpeedReductionAtHighLatencyMin && ping < moveSpeedReductionAtHighLatencyMax)
				{
					currentSpeed = MoveSpeed - MoveSpeed * moveSpeedReductionFactor * x;
				}
				if(ping >= moveSpeedReductionAtHighLatencyMax)
				{
					currentSpeed = MoveSpeed - MoveSpeed * moveSpeedReductionFactor;
				}
			}
		}

		// A negative result, for example from a negative MoveSpeed, falls back to the base speed.
		if(currentSpeed < 0)
		{
			currentSpeed = MoveSpeed;
		}

		// The run animation starts only beyond a small tolerance, 0.06 for remote heroes and 0.1
		// for the local player, so tiny corrections move the hero without visibly running.
		if (m_kDestination != this.transform.position)
		{
			var moveTolerance = (PlayerType != PlayerTypes.Player) ? 0.06f : 0.1f;
			if(Vector3.Distance(m_kDestination, this.transform.position) > moveTolerance)
			{
				Anim.SetBool("running", true);
				SheepAnim.Play("Run");
			}
			moving = true;
			transform.position = Vector3.MoveTowards(transform.position, m_kDestination, currentSpeed * Time.deltaTime);
			timeInPos = 0.0f;
		}
		else
		{
			// Remote heroes keep running for 0.2 seconds after arriving, so short gaps between
			// position updates do not flicker the run animation.
			if (PlayerType != PlayerTypes.Player)
			{
				timeInPos += Time.deltaTime;
				if (timeInPos > 0.2f)
				{
					Anim.SetBool("running", false);
				}
			}
			else
			{
				Anim.SetBool("running", false);
			}
		}

		// Face to direction :)
		if(GameManager.Instance.Skillshot_Directional.activeSelf == false)
		{
			// The model turns toward the destination only while the directional skillshot
			// indicator is hidden and more than 0.1 units remain; Slerp at 4 times deltaTime turns
			// gradually.
			Quaternion rot = this.HeroContainer.transform.rotation;
			var dir = (this.HeroContainer.transform.position - m_kDestination) * -1;
			if(fDist > 0.1f && dir.magnitude > 0)
			{
				rot = Quaternion.LookRotation(dir);
				rot = new Quaternion(this.HeroContainer.transform.rotation.x, rot.y, this.HeroContainer.transform.rotation.z, rot.w);
			}
			HeroContainer.rotation = Quaternion.Slerp(HeroContainer.transform.rotation, rot, Time.deltaTime * 4.0f);
		}
	}

	/// <summary>
	/// Seconds a remote hero has stood at its destination; reset whenever it moves.
	/// </summary>
	float timeInPos = 0.0f;
	/// <summary>
	/// Position included in the last message; StartCast and snapping in Move also update it.
	/// </summary>
	Vector3 lastPosSent;
	/// <summary>
	/// For the living, playing local player, sends a position every 0.2 seconds. While walking it
	/// sends a point projected ahead along the path, otherwise the actual position.
	/// </summary>
	void UpdateSendMovement()
	{
		if(IsPlaying == false)
		{
			return;
		}

		if(IsDead() == true)
		{
			return;
		}

		if (PlayerType == PlayerTypes.Player)
		{
			if (Time.time - m_fSendPosTimer > SEND_POSITION_RATE)
			{
				float rtt = (PlayerType == PlayerTypes.Player ? GameManager.Instance.GetRTT() / 1000.0f : otherHeroRTT / 1000.0f);

				m_fSendPosTimer = Time.time;
				// Lag adds at most half a second to the projection window.
				float to_add = Mathf.Clamp(rtt, 0, 0.5f);
				
				// 0.5f %  polling normal (tempo fixo entre os envios)
				// 0 a 1 fator % rtt/2 , (toolt para coordenada prevista)
				Vector3 pos = this.transform.position + (m_kDestination - this.transform.position).normalized * MoveSpeed * 
					(SEND_POSITION_RATE + to_add);
				
				// If the hero moved at least 0.08 units since the last send, the point ahead is
				// sent. At speed 4 with 0.1 seconds RTT it lies 4 x (0.2 + 0.1) = 1.2 units ahead,
				// or exactly here when already at the destination.
				if(Vector3.Distance(this.transform.position, lastPosSent) >= 0.08f)
				{
					GameManager.Instance.SendPosition(pos);
					lastPosSent = this.transform.position;
				}
				else
				{
					GameManager.Instance.SendPosition(this.transform.position);
					lastPosSent = this.transform.position;
				}
			}
		}
	}

	/// <summary>
	/// Animation speed grows with move speed: 0.6 + 0.15 x speed, so speed 4 plays at 1.2.
	/// </summary>
	void UpdateAnimSpeed()
	{
		Anim.speed = 0.6f + (MoveSpeed * 0.15f);
	}

	public void SetTargeted( bool bValue )
	{
		if (PlayerType == PlayerTypes.Player)
		{
			return;
		}
	}

	void UpdateCheats()
	{

	}

	/// <summary>
	/// Time.time of the last targeting feedback request.
	/// </summary>
	float m_fStartShowFeedbackTime = 0.0f;

	/// <summary>
	/// Shows the targeted marker and outline, and restarts the 0.6-second window that
	/// UpdateTargetedFeedback checks.
	/// </summary>
	public void ShowTargetFeedback()
	{
		m_fStartShowFeedbackTime = Time.time;
		if (!TargetedFeedback.activeSelf)
		{
			TargetedFeedback.SetActive(true);
			this.ShowOutline();
		}
	}

	/// <summary>
	/// Once 0.6 seconds pass without another ShowTargetFeedback, hides the marker and outline; it
	/// keeps doing so every frame after that.
	/// </summary>
	void UpdateTargetedFeedback()
	{
		if (Time.time - m_fStartShowFeedbackTime > 0.6f)
		{
			TargetedFeedback.SetActive(false);
			this.HideOutline();
			return;
		}
	}

	/// <summary>
	/// Turns the model toward a point at once, keeping the current x and z quaternion components as
	/// UpdateCasting does; a point at the model's own position leaves the rotation unchanged.
	/// </summary>
	public void RotateImmediately(Vector3 kPos)
	{
		Quaternion rot = this.HeroContainer.transform.rotation;
		Vector3 dir = (this.HeroContainer.transform.position - kPos) * -1;
		if (dir.magnitude > 0)
		{
			rot = Quaternion.LookRotation(dir);
			rot = new Quaternion(this.HeroContainer.transform.rotation.x, rot.y, this.HeroContainer.transform.rotation.z, rot.w);
		}
		HeroContainer.rotation = rot;
	}

	/// <summary>
	/// Per-frame driver, skipped entirely while the hero is dead.
	/// </summary>
	void Update()
	{
		if(IsDead() == true)
		{
			return;
		}

		// 1 second of window for the LOL achi
		if(PlayerType == PlayerTypes.Player && castingFireBoltForAchiTimer > 0)
		{
			// The Firebolt chat achievement window closes one second after the cast.
			if(Time.time - castingFireBoltForAchiTimer > 1)
			{
				castingFireBoltForAchiTimer = -1;
			}
		}

		// Flag visibility follows HasFlag every frame on both the normal and sheep models.
		PlayerFlag.SetActive(HasFlag);
		PlayerFlagSheep.SetActive(HasFlag);
		UpdateTargetedFeedback();
		UpdateAnimSpeed();
		// Movement runs before sending, so the position sent reflects this frame's step.
		UpdateMovement();
		UpdateSendMovement();
		UpdateCasting();
		UpdateBotAI();
	}

	/// <summary>
	/// True when a target exists and is more than 10 units away.
	/// </summary>
	bool IsTargetTooFar()
	{
		if(m_pTarget == null)
		{
			return false;
		}

		var dist = Vector3.Distance(m_pTarget.transform.position, transform.position);
		return dist > 10.0f;
	}

	/// <summary>
	/// Timers for random wandering while a bot is feared.
	/// </summary>
	float fearPosTimerBot = -1;
	float fearPosNextBot = 0;

	/// <summary>
	/// Bot behavior each frame, in priority order: stop when the game has ended; wander randomly
	/// while feared; pick a living random opponent as target; report range and line of sight every
	/// 2 seconds; dodge walls; pause briefly now and then; pick a new move point every 1 to 2
	/// seconds.
	/// </summary>
	void UpdateBotAI()
	{
		if(IsBot == false)
		{
			return;
		}

		if(GameManager.Instance.IsGameEnded())
		{
			StopMoving(true);
			return;
		}

		// A feared bot picks a random point within 5 units on x and z every 0.6 to 1.5 seconds and
		// ignores everything else.
		if(IsFeared() == true)
		{
			if(Time.time - fearPosTimerBot > fearPosNextBot)
			{
				fearPosTimerBot = Time.time;
				fearPosNextBot = UnityEngine.Random.Range(0.6f, 1.5f);
				var newPos = transform.position;
				newPos = newPos + new Vector3(UnityEngine.Random.Range(-5.0f, 5.0f), 0, UnityEngine.Random.Range(-5.0f, 5.0f));
				m_kDestination = newPos;
			}
			return;
		}

		// A target is chosen on one frame and acted on from the next, because the method returns
		// right after choosing.
		if(m_pTarget == null)
		{
			m_pTarget = GameManager.Instance.GetRandomOpponentOf(this);
			return;
		}

		if(m_pTarget.IsDead())
		{
			m_pTarget = GameManager.Instance.GetRandomOpponentOf(this);
			return;
		}

		// The report pairs the 8-unit range check with a line-of-sight ray, so a target behind an
		// obstacle reports as out of range.
		sendRangeTimer += Time.deltaTime;
		if(sendRangeTimer > 2.0f && m_pTarget != null)
		{
			sendRangeTimer = 0.0f;
			bool isTargetInRange = IsTargetPlayerInRange() && CanSeeTarget(this, m_pTarget);
			GameManager.Instance.SendBotRange(isTargetInRange, HeroID, m_pTarget.HeroID);
		}

		// MOVEMENT LOGIC
		obstaclesCheckTimer += Time.deltaTime;
		// The wall check runs every 0.6 seconds, or every 1.5 seconds when carrying or seeking the
		// flag.
		var obstaclesTimeout = (HasFlag == true || SearchingForFlag == true) ? 1.5f : 0.6f;
		if(obstaclesCheckTimer > obstaclesTimeout)
		{
			obstaclesCheckTimer = 0.0f;
			// An obstacle within 1.5 units ahead makes the bot pick a new nearby point at once and
			// shortens its next repath to 1 to 2 seconds.
			if(Physics.Raycast(this.transform.position, this.HeroContainer.transform.forward, 1.5f, GameManager.Instance.ObjectsLayer))
			{
				UnityEngine.Debug.Log("!!!!!!!!!!!!!! fixing wall stuck checking another pos");
				botMoveTimer = Time.time;
				botMoveTimeout = UnityEngine.Random.Range(1.0f, 2.0f);
				botMovePos = GameManager.Instance.FindNearestMoveBotPosition(this, true);
				m_kDestination = botMovePos;
			}
		}

		// While casting, the repath timer keeps restarting, so a bot never picks a new move point
		// mid-cast.
		botStandStillTimer += Time.deltaTime;
		if(IsCasting == true)
		{
			botMoveTimer = Time.time;
			return;
		}

		// Blazing Speed ends any stand-still pause at once.
		if(BlazingSpeedFx.activeSelf == true)
		{
			botStandStillDuration = 0;
		}

		bool AvoidStandingStill = false;
		if(HasFlag == true || SearchingForFlag == true)
		{
			AvoidStandingStill = true;
		}

		// stand still?
		if(botStandStillDuration > 0)
		{
			// During a pause the bot skips repathing, so it stays where StopMoving left it.
			botStandStillDuration -= Time.deltaTime;
			return;
		}

		// Unless the bot is busy with the flag, every 2 to 7 seconds it stops for 0.1 to 0.7
		// seconds.
		if(AvoidStandingStill == false && botStandStillTimer > botStandStillTimeout)
		{
			botStandStillTimer = 0.0f;
			botStandStillTimeout = UnityEngine.Random.Range(2.0f, 7.0f);
			botStandStillDuration = UnityEngine.Random.Range(0.1f, 0.7f);
			StopMoving(true);
		}

		// When the move timeout expires, a new nearby point becomes the destination.
		if(Time.time - botMoveTimer > botMoveTimeout)
		{
			botMovePos = GameManager.Instance.FindNearestMoveBotPosition(this, false);
			botMoveTimer = Time.time;
			botMoveTimeout = UnityEngine.Random.Range(1.0f, 2.0f);
			m_kDestination = botMovePos;
		}
	}

	/// <summary>
	/// Casts a 10-unit ray from pWho toward pTarget on the hero and objects mask. It returns true
	/// when the first collider hit carries a Hero component, which may be a hero other than
	/// pTarget, and false on a miss or when an object is hit first.
	/// </summary>
	public static bool CanSeeTarget(Hero pWho, Hero pTarget)
	{
		if(pTarget == null)
		{
			return false;
		}

		RaycastHit hitInfo;
		var dir = (pTarget.transform.position - pWho.transform.position).normalized;
		Debug.DrawRay(pWho.transform.position, dir * 10.0f, Color.blue, 2.0f);
		if(Physics.Raycast(pWho.transform.position, dir * 10.0f, out hitInfo, 10.0f, GameManager.Instance.HeroAndObjectsMask))
		{
			var pHitHero = hitInfo.collider.GetComponent<Hero>();
			if(pHitHero != null)
			{
				return true;
			}

			return false;
		}
		return false;
	} 
}
