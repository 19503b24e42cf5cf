using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Globalization;
using UnityEngine.EventSystems;
using UnityEngine.Advertisements;

public class GameManager : MonoBehaviour {
   public static GameManager Instance = null;
   public static bool ENABLE_BOT_SESSION = false;
   public static string UDID = string.Empty;
   public static string FRIEND_TOKEN = string.Empty;
   public Hero ThePlayer;
   private string UNITY_SERVICES_GAME_ID = "YOUR_UNITY_GAME_ID";
   public Camera mainCam;
   public Camera uiCamera;
   public WowGooglePlay GooglePlayServices;
   public GameCamera GameCam;
   public UIGameHUD GameHUD;
   public UIRespawnMenu RespawnUI;
   public UIInappFeedback InappFeedbackUI;
   public UIUnlocked UnlockedUI;
   public UIStarterPack StarterPackUI;
   public UISurpriseChest ChestUI;
   public UIFriendMatchRequestPopup FriendMatchPopup;
   public UINoticePopup NoticePopup;
   public UILoginMenu LoginMenu;
   public UIGameResults GameResultsMenu;
   public UIMain MainMenu;
   public UIChestOpen ChestOpenMenu;
   public UIShop ShopPanel;
   public UISkills SkillsPanel;
   public UIOptions OptionsPanel;
   public UIGameMode GameModePanel;
   public UIFriends FriendsPanel;
   public UIQuests QuestsPanel;
   public UILeaderboards LeaderboardsPanel;

   public Sprite PlayerBarImageSprite;
   public Sprite FriendlyBarImageSprite;
   public Sprite EnemyBarImageSprite;

   [SerializeField] private GameObject Stage;
   [SerializeField] private GameObject HeroPrefab;
   [SerializeField] private GameObject BonusPrefab;
   [SerializeField] private GameObject Marker;
   [SerializeField] private GameObject MarkerCross;
   [SerializeField] private GameObject TargetMarker;
   [SerializeField] private GameObject Enviroment;
   public GameObject CastParticlesPrefab;
   public LayerMask BotsPosLayer;
   public LayerMask ObjectsLayer;
   public LayerMask HeroLayer;
   public LayerMask GroundLayer;
   public LayerMask InputsMask;
   public LayerMask InputsMask2;
   public LayerMask HeroAndObjectsMask;

   private GameClient m_pClient;
   private Dictionary<int, Bonus> m_kBonuses = new Dictionary<int, Bonus>();
   private List<Hero> m_kHeroes = new List<Hero>();
   private bool gameplayStarted = false;
   private Transform m_pSpawnPositions;
   private Transform m_pBonusPositions;
   private GameplayTypes m_eCurrentGameplay = GameplayTypes.Invalid;
   private const float DOWNSCALE_RATIO = 3.0f;

   private GameObject m_pCurrentMenu;
   private GameObject m_pLastHiddenMenu;
   private GameObject m_pCurrentActivePanel;
   private Quest[] m_aCurrentQuests;
   private float hideMenuTimer = -1;
   private float panelAnimDuration = -1;

   public GameObject ClientRejectMenu;
   public GameObject ClientBannedMenu;
   public Text UserIdBannedText;

   [SerializeField]
   private WoW_InAppManager m_InappsManager;
   private string[] m_aUdidLetters = { "a", "b", "c", "d", "e", "f", "g", "h", "i", "l", "m", "n", "o", "p", "q", "r", "s", "t", "u", "v", "z", "k", "y", "j", "x" };
   private string[] m_aFriendTokenLetters = { "A", "B", "C", "D", "E", "F", "G", "H", "Z" };
   string m_strCurrentNickname = string.Empty;
   string m_strMotto = string.Empty;

   string m_strCurrentEnv = string.Empty;
   public static int PLAYERS_BASE_HP = 0;
   public static int HP_PER_LEVEL = 0;
   public static int POWER_PER_LEVEL = 0;
   [SerializeField] private GameObject IngameCamera;
   [SerializeField] private GameObject OffgameCamera;
   [SerializeField] private GameObject OffgameEnv;
   private Transform m_pOffgameCamPosTo;
   public Transform CharaSelection;

   private float lastGameUpdateReceived = -1;
   private int myTeamScore = 0;
   private int otherTeamScore = 0;
   GameResultsTypes gameResult = GameResultsTypes.invalid;
   int gameRewardsGold = 0;
   int gameRewardsXp = 0;

   bool gameEndedReceived = false;
   bool gameEnded = false;
   Coroutine m_pGameEndedCoroutine;

   private static readonly System.Security.Cryptography.RNGCryptoServiceProvider m_kSecureRandom = new System.Security.Cryptography.RNGCryptoServiceProvider();

   public class PlayerData {
      public Dictionary<Hero.HeroClasses, ClassPlayerData> ClassesDatas;
      private Dictionary<Skill.SkillTypes, int> m_kSkillsLevels;
      public static int ExpNextRateBase = 0;

      public static bool UnlockedWarlock;
      public static bool UnlockedSorcerer;
      public static bool UnlockedPotions;
      public static bool DailyRewardAvailable;

      public static bool FreeGoldAvailable {
         get {
            return FreeGoldSecondsLeft <= 0;
         }
      }

      public static int FreeGoldSecondsLeft;
      public static int QuestsSecondsLeft;

      public static int PotXp = 0;
      public static int PotHp = 0;
      public static int PotPw = 0;
      public static int Gold = 0;
      public static int SurpriseChests = 0;
      public static int GamesCompleted = 0;
      public static int QuestPoints = 0;

      public static void Initialize() {
         m_pPlayerData = new PlayerData();
         m_pPlayerData.ClassesDatas = new Dictionary<Hero.HeroClasses, ClassPlayerData>();

         m_pPlayerData.ClassesDatas.Add(Hero.HeroClasses.WIZARD, new ClassPlayerData());
         m_pPlayerData.ClassesDatas.Add(Hero.HeroClasses.SHAMAN, new ClassPlayerData());
         m_pPlayerData.ClassesDatas.Add(Hero.HeroClasses.PRIEST, new ClassPlayerData());
         m_pPlayerData.ClassesDatas.Add(Hero.HeroClasses.SORCERER, new ClassPlayerData());
         m_pPlayerData.ClassesDatas.Add(Hero.HeroClasses.WARLOCK, new ClassPlayerData());

         m_pPlayerData.m_kSkillsLevels = new Dictionary<Skill.SkillTypes, int>();
         m_pPlayerData.AddClassDataSkillLevels(Hero.HeroClasses.WIZARD);
         m_pPlayerData.AddClassDataSkillLevels(Hero.HeroClasses.SHAMAN);
         m_pPlayerData.AddClassDataSkillLevels(Hero.HeroClasses.PRIEST);
         m_pPlayerData.AddClassDataSkillLevels(Hero.HeroClasses.WARLOCK);
         m_pPlayerData.AddClassDataSkillLevels(Hero.HeroClasses.SORCERER);
      }

      private void AddClassDataSkillLevels(Hero.HeroClasses eClass) {
         if (m_kSkillsLevels == null) {
            return;
         }

         ClassData pClassData = Instance.GetClassData(eClass);
         m_kSkillsLevels.Add(pClassData.Skill_01, 0);
         m_kSkillsLevels.Add(pClassData.Skill_02, 0);
         m_kSkillsLevels.Add(pClassData.Skill_03, 0);
         m_kSkillsLevels.Add(pClassData.Skill_04, 0);
         m_kSkillsLevels.Add(pClassData.Skill_05, 0);
      }

      public int GetSkillLevel(Skill.SkillTypes eSkill) {
         int iLevel;
         m_kSkillsLevels.TryGetValue(eSkill, out iLevel);
         return iLevel;
      }

      public void SetSkillLevel(Skill.SkillTypes eSkill, int iLevel) {
         if (!m_kSkillsLevels.ContainsKey(eSkill)) {
            return;
         }

         m_kSkillsLevels[eSkill] = iLevel;
      }
   }

   public class ClassPlayerData {
      public Hero.HeroClasses HeroClass;
      public int Level;
      public int Exp;

      public int ExpNext {
         get {
            return Level * PlayerData.ExpNextRateBase;
         }
      }
   }

   private static PlayerData m_pPlayerData = null;

   public static bool UNLOCK_ALL = false;

   public static int LEVEL_TO_UNLOCK_SKILL_3 = 99;
   public static int LEVEL_TO_UNLOCK_SKILL_4 = 99;
   public static int LEVEL_TO_UNLOCK_SKILL_5 = 99;

   public static int FREE_GOLD_AMOUNT = 0;

   public static int PRACTICE_GOLD_FEE = 99;
   public static int PRACTICE_GOLD_REWARD = 99;

   public static int DUEL_GOLD_FEE = 99;
   public static int DUEL_GOLD_REWARD = 99;
   public static int DUEL_REQUIRED_MATCHES = 99;

   public static int DEATHMATCH_GOLD_FEE = 99;
   public static int DEATHMATCH_GOLD_REWARD = 99;
   public static int DEATHMATCH_REQUIRED_MATCHES = 99;

   public static int WARSONG_GOLD_FEE = 99;
   public static int WARSONG_GOLD_REWARD = 99;
   public static int WARSONG_REQUIRED_MATCHES = 99;

   public static int MIN_LEVEL_FOR_PRACTICE = 99;

   public static int POT_COST_XP = 99;
   public static int POT_COST_HP = 99;
   public static int POT_COST_PW = 99;

   public static int SKILLS_UPGRADE_COST = 999;
   public static float SKILLS_POWER_ADD_PER_LEVEL = 999;
   public static float SKILLS_CD_REDUCTION_PER_LEVEL = 999;

   private static string[] DefaultNicknames = { "Cippo", "Teddy", "Momba", "Sorcer", "Humba", "Frosty", "Spark", "Silver", "Dood", "Hoobi", "Puppez", "Lolwut", "Granny", "Cipol", "Gordon", "Durax", "Fastum", "Trevor", "Giusy", "Elsea", "Poop", "Vincent", "Goku", "Hammer", "Mimmo", "Burns", "Pork", "Wooda", "Mommah", "Tuco", "Walter", "James" };

   public static bool InputsEnabled = true;
   private static bool clearDelayed = false;

   public List<Skill> SkillsList = new List<Skill>();
   private Dictionary<Skill.SkillTypes, Skill> m_kSkills = new Dictionary<Skill.SkillTypes, Skill>();

   public List<ClassData> ClassDataList = new List<ClassData>();
   private Dictionary<Hero.HeroClasses, ClassData> m_kClassDatas = new Dictionary<Hero.HeroClasses, ClassData>();

   public List<QuestData> QuestsDataList = new List<QuestData>();
   private Dictionary<string, QuestData> m_kQuestsDatas = new Dictionary<string, QuestData>();

   public List<RankData> RanksList = new List<RankData>();
   private Dictionary<string, RankData> m_kRankDatas = new Dictionary<string, RankData>();

   public static string CurrentHost = string.Empty;
   public static float GLOBAL_COOLDOWN = 99f;

   public static int QUESTS_SPECIAL_REWARD_REQUIRED_POINTS = -1;
   public static int QUESTS_SPECIAL_REWARD_AMOUNT = -1;

   public Color FriendColor = Color.white;
   public Color FriendTextColor = Color.white;
   public Color EnemyTextColor = Color.white;
   public Color FlagNoticeColor = Color.white;

   private Dictionary<Type, UIObject> m_kInterfaces = new Dictionary<Type, UIObject>();

   private T GetUI<T>() where T : MonoBehaviour {
      Type xType = typeof(T);
      return m_kInterfaces[xType].GetComponent<T>();
   }

   private UIObject GetUIObject<T>() where T : MonoBehaviour {
      Type xType = typeof(T);
      return m_kInterfaces[xType];
   }

   public T ShowMenu<T>() where T : MonoBehaviour {
      HideAll();
      T pUI = GetUI<T>();

      if (pUI.GetComponent<UIObject>().IsPanel) {
         Debug.LogError("is not a MENU!");
      }

      pUI.gameObject.SetActive(false);
      pUI.gameObject.SetActive(true);

      pUI.SendMessage("OnShow", SendMessageOptions.DontRequireReceiver);

      m_pCurrentMenu = pUI.gameObject;

      if (m_pCurrentMenu.GetComponent<UIObject>().PartToBeDisabledOnPanelShown != null) {
         m_pCurrentMenu.GetComponent<UIObject>().PartToBeDisabledOnPanelShown.SetActive(true);
      }

      return pUI;
   }

   public bool IsAnyOverlayOpen() {
      return FriendMatchPopup.gameObject.activeSelf || StarterPackUI.gameObject.activeSelf || UnlockedUI.gameObject.activeSelf || NoticePopup.gameObject.activeSelf;
   }

   private void HideAll() {
      foreach (KeyValuePair<Type, UIObject> pObj in m_kInterfaces) {
         pObj.Value.gameObject.SetActive(false);
      }

      WaitingPopup.SetActive(false);

      RespawnUI.gameObject.SetActive(false);
      InappFeedbackUI.gameObject.SetActive(false);
      UnlockedUI.gameObject.SetActive(false);
      StarterPackUI.gameObject.SetActive(false);
      FriendMatchPopup.gameObject.SetActive(false);
      NoticePopup.gameObject.SetActive(false);
      ChestUI.gameObject.SetActive(false);
   }

   private void HideAllMenus() {
      foreach (KeyValuePair<Type, UIObject> pObj in m_kInterfaces) {
         if (!pObj.Value.IsPanel) {
            pObj.Value.gameObject.SetActive(false);
         }
      }
   }

   public bool IsPanelOpen() {
      return m_pCurrentActivePanel != null && m_pCurrentActivePanel.activeSelf;
   }

   public void ShowPanel<T>() where T : MonoBehaviour {
      UIObject pUIObject = GetUIObject<T>();

      if (!pUIObject.IsPanel) {
         Debug.LogError("is not a panel!");
      }

      HideAllPanels();

      m_pCurrentActivePanel = pUIObject.gameObject;

      pUIObject.gameObject.SetActive(false);
      pUIObject.gameObject.SetActive(true);

      pUIObject.SendMessage("OnShow", SendMessageOptions.DontRequireReceiver);

      UIDisableParticlesOnPanelOpen.OnPanelOpen();

      Animation pAnim = pUIObject.GetComponentInChildren<Animation>();
      panelAnimDuration = pAnim[pAnim.clip.name].length;

      if (m_pLastHiddenMenu != null) {
         m_pLastHiddenMenu.SetActive(true);
         hideMenuTimer = -1;
      }

      GameObject pMenuToBeHidden = m_pCurrentMenu == null ? null : m_pCurrentMenu.GetComponent<UIObject>().PartToBeDisabledOnPanelShown;
      if (hideMenuTimer == -1 && pMenuToBeHidden != null && pMenuToBeHidden.activeSelf) {
         m_pLastHiddenMenu = pMenuToBeHidden;
         hideMenuTimer = Time.time;
      }

   }

   private void UpdatePanels() {
      if (m_pLastHiddenMenu != null && hideMenuTimer > 0 && Time.time - hideMenuTimer > panelAnimDuration) {
         m_pLastHiddenMenu.gameObject.SetActive(false);
         hideMenuTimer = -1;
      }
   }


   public void CloseCurrentPanel() {
      if (m_pCurrentActivePanel == null) {
         return;
      }

      if (m_pCurrentActivePanel.gameObject.activeSelf) {
         ClosePanel(m_pCurrentActivePanel.gameObject);
      }
   }

   public void ClosePanel(GameObject pPanel) {
      if (pPanel.GetComponent<UIObject>() == null) {
         Debug.LogError("close called in a non UIObject!");
         return;
      }

      if (!pPanel.GetComponent<UIObject>().IsPanel) {
         Debug.LogError("close called on a NON panel!");
         return;
      }

      if (hideMenuTimer > 0) {
         Debug.LogWarning("trick in progress , canceling operation");
         m_pLastHiddenMenu.gameObject.SetActive(false);
         hideMenuTimer = -1;
      }

      if (m_pLastHiddenMenu != null) {
         m_pLastHiddenMenu.gameObject.SetActive(true);
         m_pLastHiddenMenu = null;
      }

      pPanel.SetActive(false);
      UIDisableParticlesOnPanelOpen.OnPanelClose();
   }

   private void HideAllPanels() {
      foreach (KeyValuePair<Type, UIObject> pObj in m_kInterfaces) {
         if (pObj.Value.IsPanel) {
            pObj.Value.gameObject.SetActive(false);
         }
      }
   }

   void Awake() {
      if (ENABLE_BOT_SESSION) {
         gameObject.AddComponent<BotTest>();
      }

      GoldFeedback.gameObject.SetActive(true);

      InitShopItemInfos();

      ClientRejectMenu.SetActive(false);
      WaitingPopup.gameObject.SetActive(false);

      m_kInterfaces.Add(typeof(UILoginMenu), LoginMenu.GetComponent<UIObject>());
      m_kInterfaces.Add(typeof(UIGameResults), GameResultsMenu.GetComponent<UIObject>());
      m_kInterfaces.Add(typeof(UIMain), MainMenu.GetComponent<UIObject>());
      m_kInterfaces.Add(typeof(UIChestOpen), ChestOpenMenu.GetComponent<UIObject>());
      m_kInterfaces.Add(typeof(UIShop), ShopPanel.GetComponent<UIObject>());
      m_kInterfaces.Add(typeof(UISkills), SkillsPanel.GetComponent<UIObject>());
      m_kInterfaces.Add(typeof(UIOptions), OptionsPanel.GetComponent<UIObject>());
      m_kInterfaces.Add(typeof(UIGameMode), GameModePanel.GetComponent<UIObject>());
      m_kInterfaces.Add(typeof(UIFriends), FriendsPanel.GetComponent<UIObject>());
      m_kInterfaces.Add(typeof(UIQuests), QuestsPanel.GetComponent<UIObject>());
      m_kInterfaces.Add(typeof(UILeaderboards), LeaderboardsPanel.GetComponent<UIObject>());

      bool byPass = false;
#if UNITY_STANDALONE_OSX
      byPass = true;
#endif

      if (!byPass && !GameManager.ENABLE_BOT_SESSION) {
         GameManager.UDID = PlayerPrefs.GetString("UDID", "none");
         if (GameManager.UDID == "none") {
            GameManager.UDID = GenerateUDID();
            PlayerPrefs.SetString("UDID", GameManager.UDID);
            PlayerPrefs.Save();
         }

         GameManager.FRIEND_TOKEN = PlayerPrefs.GetString("FRIEND_TOKEN", "none");
         if (GameManager.FRIEND_TOKEN == "none") {
            GameManager.FRIEND_TOKEN = GenerateFriendToken();
            PlayerPrefs.SetString("FRIEND_TOKEN", GameManager.FRIEND_TOKEN);
            PlayerPrefs.Save();
         }
      } else {
         GameManager.UDID = "Test" + UnityEngine.Random.Range(0, 99999999);
         GameManager.FRIEND_TOKEN = this.GenerateFriendToken();
      }

      GameManager.Instance = this;
      Screen.sleepTimeout = SleepTimeout.NeverSleep;

      // load player quests
      LoadQuestsDatas();
      LoadRanksDatas();
      LoadSkills();
      LoadClassDatas();

      PlayerData.Initialize();

      ThePlayer.gameObject.SetActive(false);
      HideAll();

      ChangeEnvironment(GameplayTypes.PRACTICE, "MapForest01");

      PlayerPrefs.SetInt("StarterPackShownForSession", 0);
   }

   private void LoadSkills() {
      // create skillslist
      for (int i = 0; i < SkillsList.Count; i++) {
         m_kSkills.Add(SkillsList[i].SkillType, SkillsList[i]);
      }
   }

   public Skill GetSkill(Skill.SkillTypes eSkill) {
      return m_kSkills[eSkill];
   }

   private void LoadClassDatas() {
      // create classlist
      for (int i = 0; i < ClassDataList.Count; i++) {
         m_kClassDatas.Add(ClassDataList[i].Class, ClassDataList[i]);
      }
   }

   public ClassData GetClassData(Hero.HeroClasses eClass) {
      ClassData pClass = null;
      m_kClassDatas.TryGetValue(eClass, out pClass);
      if (pClass != null) {
         return pClass;
      }

      return m_kClassDatas[Hero.HeroClasses.WIZARD];
   }

   public Quest[] GetQuests() {
      return m_aCurrentQuests;
   }

   private void LoadQuestsDatas() {
      for (int i = 0; i < QuestsDataList.Count; i++) {
         m_kQuestsDatas.Add(QuestsDataList[i].ID, QuestsDataList[i]);
      }

      m_aCurrentQuests = new Quest[3];
      m_aCurrentQuests[0] = new Quest();
      m_aCurrentQuests[1] = new Quest();
      m_aCurrentQuests[2] = new Quest();
   }

   public QuestData GetQuestData(string strQuestID) {
      QuestData pQuest = null;
      m_kQuestsDatas.TryGetValue(strQuestID, out pQuest);
      if (pQuest != null) {
         return pQuest;
      }

      return m_kQuestsDatas["q00"];
   }

   private void LoadRanksDatas() {
      for (int i = 0; i < RanksList.Count; i++) {
         m_kRankDatas.Add(RanksList[i].name, RanksList[i]);
      }
   }

   public RankData GetRankData(string id) {
      RankData pRankData = null;
      m_kRankDatas.TryGetValue(id, out pRankData);
      if (pRankData != null) {
         return pRankData;
      }

      return m_kRankDatas["rk01"];
   }

   void OnClientReconnect() {
      UIDebug.Log("OnClientReconnect");
      LoginMenu.ShowConnecting();
   }

   private void OnClientVersionReject(MsgPacket kData) {
      if (kData.ClientID() == m_pClient.ID) {
         Disconnect();
         ClientRejectMenu.SetActive(true);
         UIDebug.Log("Client is outdated! update it !");

         GameClient.AutoReconnect = false;
      }
   }

   private void OnClientBanned(MsgPacket kData) {
      Debug.Log("OnClientBanned !!");
      if (kData.ClientID() == m_pClient.ID) {
         UserIdBannedText.text = GameManager.UDID;
         Disconnect();
         ClientBannedMenu.SetActive(true);
         UIDebug.Log("Client is banned! motherfucker!");
         GameClient.AutoReconnect = false;
      }
   }

   void Start() {
      m_InappsManager.Initialize();

      m_pClient = gameObject.AddComponent<GameClient>();

      GameClient.AutoReconnect = true;
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.START), OnPlayerInitialize);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.CLASS_CONFIRM), OnClassDataReceived);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.DISCONNECT), OnDisconnect);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.WAITING_FOR_MATCH), OnWaitingForMatch);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.MATCH_START), OnMatchStart);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.MATCH_LEFT), OnMatchLeft);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.START_CAST), OnStartCast);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.STOP_CAST), OnStopCast);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.END_CAST), OnEndCast);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.SKILL_HIT), OnSkillHit);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.MOVE), OnMove);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.CHAT), OnChat);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.BONUS_SPAWNED), OnBonusSpawned);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.BONUS_COLLECTED), OnBonusCollected);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.STATUS_UPDATE), OnStatusUpdate);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.GAME_UPDATE), OnGameUpdate);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.RESTORE_HP), OnRestoreHp);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.RESPAWN), OnRespawn);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.UPDATE_PLAYER_DATA), OnUpdatePlayerData);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.CLIENT_VERSION_REJECT), OnClientVersionReject);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.CLIENT_BANNED), OnClientBanned);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.VALIDATE_PURCHASE), OnValidatePurchase);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.SOFT_PURCHASE), OnSoftPurchase);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.SPIN_AND_WIN), OnSpinRequest);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.FREE_GOLD), OnFreeGoldRequest);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.USERS_ONLINE_INFO), OnUserOnlineInfo);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.FRIEND_STATUS), OnFriendsStatus);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.FRIEND_MATCH_REQUEST), OnFriendMatchRequest);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.FRIEND_MATCH_REQUEST_ACCEPT), OnFriendMatchRequestAccepted);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.FRIEND_MATCH_REQUEST_DECLINE), OnFriendMatchDeclined);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.QUEST_COMPLETE), OnQuestCompleted);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.QUEST_REFRESH), OnQuestRefresh);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.QUEST_SPECIAL_REWARD), OnQuestSpecialReward);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.LEADERBOARDS), OnLeaderboardsData);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.GPSTOKEN), OnGoogleData);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.FLAG_TAKEN), OnFlagTaken);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.FLAG_RESPAWN), OnFlagRespawn);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.FLAG_DROPPED), OnFlagDropped);
      m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.FLAG_CAPTURED), OnFlagCaptured);

      if (GameManager.Instance.ThePlayer.HeroClass == Hero.HeroClasses.ALL_CLASSES || GameManager.Instance.ThePlayer.HeroClass == Hero.HeroClasses.NO_CLASS) {
         Instance.ThePlayer.HeroClass = Hero.HeroClasses.WIZARD;
      }

      SetupCamera(true);
      this.Stage.SetActive(false);
      ChestOpenMenu.Chest3d.SetActive(false);

      GameClient.Server = GameClient.Servers.Live;
      SetNickname(this.Nickname);
      SetMotto(this.Motto);

      ShowMenu<UILoginMenu>();

      if (FirstLogin) {
         Debug.LogWarning("first login ever ");
      } else {
         Hero.HeroClasses eClass = (Hero.HeroClasses)System.Enum.Parse(typeof(Hero.HeroClasses), PlayerPrefs.GetString("LastSelectedClass", Hero.HeroClasses.WIZARD.ToString()));
         SelectClass(eClass);
         OnLoginWithPlayerClass(eClass);
         UIDebug.Log(">>> auto connecting with last class " + eClass + " on server " + GameClient.Server);
         LoginMenu.ShowConnecting();
      }
   }

   public PlayerData UserData {
      get {
         return m_pPlayerData;
      }
   }

   public ClassPlayerData GetCurrentHeroClassData() {
      ClassPlayerData pData = null;
      Instance.UserData.ClassesDatas.TryGetValue(GameManager.Instance.ThePlayer.HeroClass, out pData);
      if (pData == null) {
         Debug.LogError("GetCurrentHeroClassData error");
         return Instance.UserData.ClassesDatas[Hero.HeroClasses.SHAMAN];
      }

      return pData;
   }

   private void UpdateSkillLevels(string strData, Hero.HeroClasses eClass) {
      if (string.IsNullOrEmpty(strData)) {
         return;
      }

      string[] pSkillsData = strData.Split(new char[] { '$' });
      ClassData pClassData = GetClassData(eClass);

      Debug.Log(eClass + " ---------- " + strData);
      for (int i = 0; i < pSkillsData.Length; i++) {
         Skill.SkillTypes eType;
         if (i == 0) {
            eType = pClassData.Skill_01;
         } else if (i == 1) {
            eType = pClassData.Skill_02;
         } else if (i == 2) {
            eType = pClassData.Skill_03;
         } else if (i == 3) {
            eType = pClassData.Skill_04;
         } else if (i == 4) {
            eType = pClassData.Skill_05;
         } else {
            continue;
         }

         int iLevel = 0;
         int.TryParse(pSkillsData[i], out iLevel);
         Skill.SetSkillLevel(eType, iLevel);         
      }
   }

   void OnUpdatePlayerData(MsgPacket kData) {
      if (kData.ClientID() != m_pClient.ID) {
         return;
      }

      playerDataReceived = true;

      Debug.LogWarning("============== UPDATE PLAYER DATA");

      string strData = kData.GetField(1);
      PlayerData.ExpNextRateBase = kData.GetInt(2);
      int iGold = kData.GetInt(3);
      PLAYERS_BASE_HP = kData.GetInt(4);
      HP_PER_LEVEL = kData.GetInt(5);
      POWER_PER_LEVEL = kData.GetInt(6);
      PlayerData.Gold = iGold;
      PlayerData.UnlockedWarlock = kData.GetBool(7);
      PlayerData.UnlockedSorcerer = kData.GetBool(8);
      PlayerData.UnlockedPotions = kData.GetBool(12);
      PlayerData.PotXp = kData.GetInt(13);
      PlayerData.PotHp = kData.GetInt(14);
      PlayerData.PotPw = kData.GetInt(15);
      ThePlayer.PlayerRating = kData.GetInt(16);
      PlayerData.SurpriseChests = kData.GetInt(17);
      PlayerData.GamesCompleted = kData.GetInt(18);
      UpdateSkillLevels(kData.GetField(19), Hero.HeroClasses.WIZARD);
      UpdateSkillLevels(kData.GetField(20), Hero.HeroClasses.SHAMAN);
      UpdateSkillLevels(kData.GetField(21), Hero.HeroClasses.PRIEST);
      UpdateSkillLevels(kData.GetField(22), Hero.HeroClasses.WARLOCK);
      UpdateSkillLevels(kData.GetField(23), Hero.HeroClasses.SORCERER);
      SKILLS_UPGRADE_COST = kData.GetInt(24);
      SKILLS_POWER_ADD_PER_LEVEL = kData.GetFloat(25);
      SKILLS_CD_REDUCTION_PER_LEVEL = kData.GetFloat(26);
      string strQuestsData = kData.GetField(27);
      ParseQuests(strQuestsData);

      LEVEL_TO_UNLOCK_SKILL_3 = kData.GetInt(9);
      LEVEL_TO_UNLOCK_SKILL_4 = kData.GetInt(10);
      LEVEL_TO_UNLOCK_SKILL_5 = kData.GetInt(11);
      if (UNLOCK_ALL) {
         LEVEL_TO_UNLOCK_SKILL_5 = LEVEL_TO_UNLOCK_SKILL_4 = LEVEL_TO_UNLOCK_SKILL_3 = 0;
      }

      MainMenu.UpdateCharStats(PLAYERS_BASE_HP, HP_PER_LEVEL, POWER_PER_LEVEL);       
      Debug.Log("BASE_HP " + PLAYERS_BASE_HP);
      Debug.Log("HP_PER_LEVEL " + HP_PER_LEVEL);
      Debug.Log("UnlockedWarlock " + PlayerData.UnlockedWarlock);
      Debug.Log("UnlockedSorcerer " + PlayerData.UnlockedSorcerer);

      MainMenu.UpdateGold(iGold, false);

      string[] strClassesData = strData.Split(new char[] { ',' });
      for (int i = 0; i < strClassesData.Length; i++) {
         if (string.IsNullOrEmpty(strClassesData[i])) {
            continue;
         }

         Hero.HeroClasses eClass = (Hero.HeroClasses)int.Parse(strClassesData[i][0] + string.Empty);
         string strLevel = strClassesData[i][1] + string.Empty + strClassesData[i][2];
         string strXp = strClassesData[i][3] + string.Empty + strClassesData[i][4] + string.Empty + strClassesData[i][5];
         int iLevel = int.Parse(strLevel);
         int iXp = int.Parse(strXp);

         Debug.Log(eClass + " level=" + iLevel + " xp=" + iXp);

         ClassPlayerData pClassData = null;
         m_pPlayerData.ClassesDatas.TryGetValue(eClass, out pClassData);
         if (pClassData != null) {
            pClassData.Level = iLevel;
            pClassData.Exp = iXp;
         }
      }

      int iMaxLevelCount = 0;
      if (m_pPlayerData.ClassesDatas[Hero.HeroClasses.WIZARD].Level >= 10) {
         iMaxLevelCount++;
         GooglePlayServices.AchievementCompleted("achievement_wizard_mastery");
      }
      if (m_pPlayerData.ClassesDatas[Hero.HeroClasses.SHAMAN].Level >= 10) {
         iMaxLevelCount++;
         GooglePlayServices.AchievementCompleted("achievement_shaman_mastery");
      }
      if (m_pPlayerData.ClassesDatas[Hero.HeroClasses.WARLOCK].Level >= 10) {
         iMaxLevelCount++;
         GooglePlayServices.AchievementCompleted("achievement_warlock_mastery");
      }
      if (m_pPlayerData.ClassesDatas[Hero.HeroClasses.PRIEST].Level >= 10) {
         iMaxLevelCount++;
         GooglePlayServices.AchievementCompleted("achievement_priest_mastery");
      }
      if (m_pPlayerData.ClassesDatas[Hero.HeroClasses.SORCERER].Level >= 10) {
         iMaxLevelCount++;
         GooglePlayServices.AchievementCompleted("achievement_sorcerer_mastery");
      }

      if (iMaxLevelCount >= 5) {
         GooglePlayServices.AchievementCompleted("achievement_world_of_wizards");
      }


      MainMenu.RefreshUserData();

      ThePlayer.SetupClassSkillsSlots();

      Debug.LogWarning("==============");
   }

   public void ResetGameData() {
      StartCoroutine(ResetGame());
   }

   public IEnumerator ResetGame() {
      Disconnect();
      PlayerPrefs.DeleteAll();
      PlayerPrefs.Save();
      ResetNickname();
      yield return new WaitForSeconds(0.1f);
      ClearStage();
      Resources.UnloadUnusedAssets();
      ShowMenu<UILoginMenu>();
   }

   public bool FirstLogin {
      get {
         return PlayerPrefs.GetInt("FirstLogin", 1) > 0 ? true : false;
      }
   }

   public void SetNickname(string strCustomName) {
      Debug.Log("nickname changed to " + strCustomName);
      m_strCurrentNickname = strCustomName;
      ThePlayer.SetName(strCustomName);

      PlayerPrefs.SetString("Nickname", strCustomName);
      PlayerPrefs.Save();
   }

   public void SetMotto(string strMotto) {
      string strRes = strMotto;
      string[] invalids = new string[] { "@", ",", ".", ";", "'", "_", "$", "£", "(", ")", "=", "-", "*" };
      foreach (string invalid in invalids) {
         strRes = strRes.Replace(invalid, string.Empty);
      }

      m_strMotto = strRes;
      Debug.Log("motto changed to " + m_strMotto);

      PlayerPrefs.SetString("Motto", m_strMotto);
      PlayerPrefs.Save();
   }

   public void ResetNickname() {
      SetNickname(GameUtils.Random<string>(DefaultNicknames));
   }

   public string Nickname {
      get {
         m_strCurrentNickname = PlayerPrefs.GetString("Nickname", GameUtils.Random<string>(DefaultNicknames));
         return m_strCurrentNickname;
      }
   }

   public string Motto {
      get {
         m_strMotto = PlayerPrefs.GetString("Motto", "Hello There!");
         return m_strMotto;
      }
   }
   
   void SetupCamera(bool bOffgame) {
      if (bOffgame) {
         if (!GameAudioManager.Instance.IsPlayingMusic("menu_main")) {
            GameAudioManager.Instance.PlayMusic("menu_main", 0.5f);
         }

      } else {
         int iIndex = UnityEngine.Random.Range(1, 5);
         GameAudioManager.Instance.PlayMusic("battle0" + iIndex, 0.5f);
      }

      OffgameEnv.SetActive(bOffgame);
      OffgameCamera.SetActive(bOffgame);
      IngameCamera.SetActive(!bOffgame);

      if (bOffgame) {
         ShowMenu<UIMain>();
      } else {
         HideAll();
      }

      GameHUD.gameObject.SetActive(!bOffgame);
   }

   void UpdateOffgameCamera() {
      if (!OffgameCamera.activeSelf) {
         return;
      }

      if (m_pOffgameCamPosTo == null) {
         return;
      }

      OffgameCamera.transform.position = Vector3.Lerp(OffgameCamera.transform.position, m_pOffgameCamPosTo.position, Time.deltaTime * 4);
      OffgameCamera.transform.rotation = Quaternion.RotateTowards(OffgameCamera.transform.rotation, m_pOffgameCamPosTo.rotation, Time.deltaTime * 4);
   }

   public void SelectClass(Hero.HeroClasses eClass) {
      if (eClass == Hero.HeroClasses.NO_CLASS || eClass == Hero.HeroClasses.ALL_CLASSES) {
         eClass = Hero.HeroClasses.WIZARD;
      }

      Debug.Log("SelectClass " + eClass);
      ThePlayer.HeroClass = eClass;
      ThePlayer.SetupClassSkillsSlots();
      GameUtils.ActivateChild(CharaSelection, eClass + "_Offgame");
      MainMenu.RefreshUserData();
      PlayerPrefs.SetString("LastSelectedClass", eClass.ToString());
      PlayerPrefs.Save();
   }

   public string GetUsersMatchingString() {
      return m_pClient.GetUsersMatchingString();
   }

   public void SetStageActive(bool bValue) {
      this.Stage.SetActive(bValue);
   }

   public float GetRTT() {
      if (m_pClient == null) {
         return 0.0f;
      }

      return m_pClient.RTT;
   }

   public int GetBPS() {
      if (m_pClient == null) {
         return 0;
      }

      return m_pClient.Bps();
   }

   private int SecureRandomRange(int iMin, int iMaxExclusive) {
      byte[] aBytes = new byte[4];
      m_kSecureRandom.GetBytes(aBytes);
      uint uValue = BitConverter.ToUInt32(aBytes, 0);
      return iMin + (int)(uValue % (uint)(iMaxExclusive - iMin));
   }

   private string GenerateUDID() {
      string strRes = m_aUdidLetters[SecureRandomRange(0, m_aUdidLetters.Length)];
      strRes += SecureRandomRange(0, 9);
      strRes += m_aUdidLetters[SecureRandomRange(0, m_aUdidLetters.Length)];
      strRes += SecureRandomRange(0, 9);
      strRes += m_aUdidLetters[SecureRandomRange(0, m_aUdidLetters.Length)];
      strRes += SecureRandomRange(0, 9);
      strRes += m_aUdidLetters[SecureRandomRange(0, m_aUdidLetters.Length)];
      strRes += SecureRandomRange(0, 9);
      strRes += m_aUdidLetters[SecureRandomRange(0, m_aUdidLetters.Length)];
      strRes += SecureRandomRange(0, 9);
      strRes += m_aUdidLetters[SecureRandomRange(0, m_aUdidLetters.Length)];
      strRes += SecureRandomRange(0, 9);
      strRes += m_aUdidLetters[SecureRandomRange(0, m_aUdidLetters.Length)];
      strRes += SecureRandomRange(0, 9);
      return strRes;
   }

   private string GenerateFriendToken() {
      string strRes = GameUtils.Random<string>(m_aFriendTokenLetters);
      strRes += UnityEngine.Random.Range(0, 10);
      strRes += UnityEngine.Random.Range(0, 10);
      strRes += UnityEngine.Random.Range(0, 10);
      strRes += UnityEngine.Random.Range(0, 10);
      strRes += UnityEngine.Random.Range(0, 10);
      return strRes;
   }

   private void OnRestoreHp(MsgPacket kData) {
      int iWho = kData.GetInt(1);
      int iAmount = kData.GetInt(2);
      if (iWho == m_pClient.ID) {
         UIDebug.Log("Player health was restored " + iAmount);
         ThePlayer.RestoreHp(iAmount);
      } else {
         UIDebug.Log("another hero was healed by " + iAmount);
         Hero pHero = GetHero(iWho);
         if (pHero != null) {
            pHero.RestoreHp(iAmount);
         }
      }
   }

   void OnGameUpdate(MsgPacket kData) {
      if (gameEndedReceived) {
         return;
      }

      lastGameUpdateReceived = Time.time;

      int iPlayerPoints = kData.GetInt(1);
      int iEnemyPoints = kData.GetInt(2);
      bool bGameEnded = kData.GetBool(3);

      GameHUD.UpdateGameStatus(iPlayerPoints, iEnemyPoints);

      if (bGameEnded) {
         gameResult = (GameResultsTypes)kData.GetInt(4);
         gameRewardsGold = kData.GetInt(5);
         gameRewardsXp = kData.GetInt(6);
         ThePlayer.Rank = kData.GetInt(7);
         Debug.LogWarning("============= gameResult " + gameResult + " GOLD +" + gameRewardsGold + " , xp +" + gameRewardsXp + " current rating is :" + ThePlayer.Rank);
         gameEndedReceived = true;
         GameEnded();
      }
   }

   public bool IsGameEnded() {
      return gameEnded;
   }

   void GameEnded() {
      gameEnded = true;

      if (!gameplayStarted) {
         return;
      }

      UIDebug.Log("----- GAME ENDED !");
      InputsEnabled = false;

      HideRespawnMenu();

      if (m_pGameEndedCoroutine == null) {
         m_pGameEndedCoroutine = StartCoroutine(GameEndedDelayed());
      }
   }

   IEnumerator GameEndedDelayed() {
      Time.timeScale = 0.2f;
      yield return new WaitForSeconds(0.3f);
      Time.timeScale = 1;

      GameHUD.ShowNotice("Match Ended!");
      yield return new WaitForSeconds(2.0f);

      ClearStage();
      ShowMenu<UIGameResults>().SetResults(gameResult, gameRewardsGold, gameRewardsXp);
   }

   private void OnStatusUpdate(MsgPacket kData) {
      int iWho = kData.ClientID();
      string strSkillLevels = kData.GetField(1);
      int iCurrentHp = kData.GetInt(3);
      int iCurrentMp = kData.GetInt(4);
      int iStatus = kData.GetInt(5);
      float fSpeedMult = kData.GetFloat(6);
      float fPanicTime = kData.GetInt(7);
      int iAbsorbAmount = kData.GetInt(8);
      string strStatus = kData.GetField(2);

      bool isFlyOn = strStatus[0] == '1';
      bool isThunderOn = strStatus[1] == '1';
      bool isIncinerateOn = strStatus[2] == '1';
      bool isIceBarrierOn = strStatus[3] == '1';
      bool isHolyShieldOn = strStatus[4] == '1';

      if (iWho == m_pClient.ID) {
         ThePlayer.UpdateStatus(iCurrentHp, iCurrentMp, iStatus, fSpeedMult, strSkillLevels);

         if (ThePlayer.IsDead() && RespawnUI.gameObject.activeSelf) {
            RespawnUI.UpdateTimer(fPanicTime);
         }

         if (iAbsorbAmount <= 0) {
            ThePlayer.RemoveMagicBarrier();
         }

         if (!isIceBarrierOn) {
            ThePlayer.RemoveIceBarrier();
         }

         if (!isHolyShieldOn) {
            ThePlayer.RemoveHolyShield();
         }

         if (!isFlyOn) {
            ThePlayer.BlazingSpeedExpired();
         }

         if (isThunderOn) {
            ThePlayer.ThunderboltActive();
         } else {
            ThePlayer.ThunderboltExpired();
         }

         if (isIncinerateOn) {
            ThePlayer.IncinerateActive();
         } else {
            ThePlayer.IncinerateExpired();
         }

      } else {
         Hero pHero = GetHero(iWho);
         if (pHero != null) {
            pHero.UpdateStatus(iCurrentHp, iCurrentMp, iStatus, fSpeedMult, strSkillLevels);

            if (iAbsorbAmount <= 0) {
               pHero.RemoveMagicBarrier();
            }

            if (!isIceBarrierOn) {
               pHero.RemoveIceBarrier();
            }

            if (!isHolyShieldOn) {
               pHero.RemoveHolyShield();
            }

            if (!isFlyOn) {
               pHero.BlazingSpeedExpired();
            }

            if (isThunderOn) {
               pHero.ThunderboltActive();
            } else {
               pHero.ThunderboltExpired();
            }

            if (isIncinerateOn) {
               pHero.IncinerateActive();
            } else {
               pHero.IncinerateExpired();
            }
         }
      }
   }

   private void OnBonusSpawned(MsgPacket kData) {
      Skill.SkillTypes eType = (Skill.SkillTypes)kData.GetInt(0);
      int iPos = kData.GetInt(1);
      int iBonusID = kData.GetInt(2);
      UIDebug.Log("OnBonusSpawned --> bonus_type = " + eType + ", bonus_pos = " + iPos + " bonus_id=" + iBonusID);

      SpawnBonus(eType, iPos, iBonusID);
   }

   private void SpawnBonus(Skill.SkillTypes eType, int iPos, int iBonusID, bool bInstant = false) {
      StartCoroutine(SpawnBonusSafe(m_pBonusPositions.Find(iPos + string.Empty).position, eType, iPos, iBonusID, bInstant));
   }

   IEnumerator SpawnBonusSafe(Vector3 kPos, Skill.SkillTypes eBonusType, int iPos, int iBonusID, bool bInstant) {
      if (!bInstant) {
         float fTimetoWait = 2.0f - GameManager.Instance.GetRTT() / 1000.0f;
         if (fTimetoWait < 0.01f) {
            fTimetoWait = 0.01f;
         }

         yield return new WaitForSeconds(fTimetoWait);
      }

      Bonus pBonus = GameObject.Instantiate(BonusPrefab, kPos, Quaternion.identity).GetComponent<Bonus>();
      pBonus.Setup((Bonus.BonusTypes)eBonusType, iPos, iBonusID);
      m_kBonuses[iBonusID] = pBonus;
   }

   public void SendBonusCollect(Bonus pCollectedBonus) {
      m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.BONUS_COLLECTED, m_pClient.ID + "_" + pCollectedBonus.BonusID));
   }

   private void OnBonusCollected(MsgPacket kData) {
      int iWho = kData.GetInt(0);
      int iBonusID = kData.GetInt(1);
      UIDebug.Log("OnBonusCollected --> who collected = " + iWho + ", bonus_id = " + iBonusID);
      Debug.Log("OnBonusCollected --> who collected = " + iWho + ", bonus_id = " + iBonusID);

      Bonus pCollectedBonus = null;
      GameManager.Instance.m_kBonuses.TryGetValue(iBonusID, out pCollectedBonus);
      if (pCollectedBonus == null) {
         UIDebug.Log("BONUS NOT FOUND!!!!!!!!!!!!!!!!!!!!!!");
         return;
      }

      Hero pWhoCollectedIt = GetHero(iWho);
      if (pWhoCollectedIt != null && iWho == m_pClient.ID) {
         ThePlayer.OnBonusCollected(pCollectedBonus);
      } else if (pWhoCollectedIt != null) {
         pWhoCollectedIt.OnBonusCollected(pCollectedBonus);
      }

      m_kBonuses.Remove(iBonusID);

      GameObject.Destroy(pCollectedBonus.gameObject);
   }

   private void ClearBonuses() {
      foreach (KeyValuePair<int, Bonus> pBonus in m_kBonuses) {
         if (pBonus.Value != null) {
            GameObject.Destroy(pBonus.Value.gameObject);
         }
      }

      m_kBonuses.Clear();
   }

   public void SendSkillHit(Skill.SkillTypes eSkill, Hero pTarget, Hero pCaster) {
      string data = m_pClient.ID +
          "_" + pCaster.HeroID +
          "_" + pTarget.HeroID +
          "_" + (int)eSkill;

      MsgPacket kHit = new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.SKILL_HIT, data);
      m_pClient.SendToServer(kHit);

      UIDebug.Log("sending skill hit " + eSkill + " target = " + pTarget.name + " target id = " + pTarget.HeroID);
   }

   private void OnSkillHit(MsgPacket kData) {
      int iCaster = kData.GetInt(1);
      int iTarget = kData.GetInt(2);
      Skill.SkillTypes eSkill = (Skill.SkillTypes)kData.GetInt(4);
      string skill_cast_data = kData.GetField(7);
      bool isFreeCast = skill_cast_data[0] == '1';

      float fCooldown = kData.GetFloat(6);
      Debug.Log("fCooldown = " + fCooldown);

      Skill pSkill = GetSkill(eSkill);

      UIDebug.Log("OnSkillHit --> id_caster " + iCaster + ", id_target = " + iTarget + " skill = " + eSkill);
      Debug.Log("OnSkillHit --> id_caster " + iCaster + ", id_target = " + iTarget + " skill = " + eSkill);
      if (iCaster == m_pClient.ID) {
         if (fCooldown > 0) {
            UISkillSlot pSlot = GameHUD.FindSlotOfSkill(eSkill);
            if (pSlot != null) {
               pSlot.TriggerCooldown(fCooldown);
            }
         }

         UISkillSlot.WaitingForServer = false;
      }

      if (iCaster != m_pClient.ID && GetHero(iCaster) != null && pSkill.SkillCastType != Skill.SkillCastTypes.Cast && pSkill.SkillCastType != Skill.SkillCastTypes.CastNoEndCast && pSkill.SkillCastType != Skill.SkillCastTypes.InstantRequireEndCast) {
         GetHero(iCaster).PlayCastEndEnemy(eSkill, GetHero(iTarget));
      }

      if (iTarget == m_pClient.ID) {
         ThePlayer.OnSkillHit(kData, pSkill);
      } else {
         Hero pHero = GetHero(iTarget);
         if (pHero != null) {
            pHero.OnSkillHit(kData, pSkill);
         }
      }
   }

   public void SendStopCast() {
      Debug.Log("SendStopCast");
      MsgPacket kCast = new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.STOP_CAST, m_pClient.ID + string.Empty);
      m_pClient.SendToServer(kCast);
      UIDebug.Log("sending stop cast");

      UISkillSlot.WaitingForServer = false;
   }

   private void OnStopCast(MsgPacket kData) {
      int iWho = kData.ClientID();
      if (iWho == m_pClient.ID) {
         return;
      }

      UIDebug.Log("OnStopCast --> id " + iWho);
      Hero pHero = GetHero(iWho);
      if (pHero != null) {
         pHero.StopCasting();

         if (pHero == ThePlayer) {
            UISkillSlot.WaitingForServer = false;
         }
      }
   }

   public void SendStartCast(Skill.SkillTypes eSpell, Hero pTarget, bool bRequireTarget, string skill_pos, string skill_dir, string hero_pos) {
      int iTarget = -1;
      if (pTarget != null) {
         iTarget = pTarget.HeroID;
      }

      UIDebug.Log("sending start cast " + eSpell + " target is " + iTarget);

      if (pTarget == null && bRequireTarget) {
         UIDebug.Log("SendStartCast -> target is null !!! , is required for skill --> " + eSpell);
         return;
      }

      string strData = m_pClient.ID + "_" +
                       iTarget + "_" + (int)eSpell + "_" + skill_pos + "_" + skill_dir + "_" + hero_pos;

      MsgPacket kCast = new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.START_CAST, strData);
      m_pClient.SendToServer(kCast);
   }

   private void OnStartCast(MsgPacket kData) {
      int iCaster = kData.GetInt(1);
      int iTarget = kData.GetInt(2);
      Skill.SkillTypes eSkill = (Skill.SkillTypes)kData.GetInt(3);
      float castTime = kData.GetFloat(4);
      string skillshot_position_data = kData.GetField(5);

      Vector3 skillshot_position = Vector3.zero;
      if (!string.IsNullOrEmpty(skillshot_position_data)) {
         if (skillshot_position_data.Contains("$")) {
            string[] aCoords = skillshot_position_data.Split(new char[] {'$'});
            float px = float.Parse(aCoords[0], CultureInfo.InvariantCulture);
            float py = float.Parse(aCoords[1], CultureInfo.InvariantCulture);
            float pz = float.Parse(aCoords[2], CultureInfo.InvariantCulture);
            skillshot_position = new Vector3(px, py, pz);
         }
      }

      UIDebug.Log("OnStartCast --> skill = " + eSkill + " id_caster " + iCaster + ", id_target = " + iTarget + "cast_time = " + castTime);
      Debug.Log("OnStartCast --> skill = " + eSkill + " id_caster " + iCaster + ", id_target = " + iTarget + "cast_time = " + castTime);
      if (iCaster == m_pClient.ID) {
         Hero pTarget = GetHero(iTarget);
         UIDebug.Log("Player start casting -> " + eSkill);
         ThePlayer.StartCast(eSkill, pTarget, castTime, skillshot_position);

         UISkillSlot.WaitingForServer = false;
      } else {
         UIDebug.Log("another hero start casting -> " + eSkill);
         Debug.Log("another hero start casting -> " + eSkill);
         Hero pCaster = GetHero(iCaster);
         if (pCaster != null) {
            Hero pTarget = GetHero(iTarget);
            if (pTarget != null) {
               pCaster.StartCast(eSkill, pTarget, castTime, skillshot_position);
            }
         }
      }
   }

   private void OnEndCast(MsgPacket kData) {

      int iWho = kData.GetInt(1);
      bool bSuccessful = kData.GetBool(2);

      if (iWho == m_pClient.ID) {
         UISkillSlot.WaitingForServer = false;
      }

      if (!bSuccessful && iWho == m_pClient.ID) {
         UIDebug.Log("cannot cast ");
         ThePlayer.StopCasting();
         return;
      }

      Skill.SkillTypes eSkill = (Skill.SkillTypes)kData.GetInt(3);
      string skill_pos = kData.GetField(4);
      string skill_dir = kData.GetField(5);

      int energy = kData.GetInt(6);
      int iTarget = kData.GetInt(7);
      bool requireTarget = kData.GetBool(8);

      Skill pSkill = GetSkill(eSkill);

      if (iWho == m_pClient.ID) {
         Hero pTarget = GetHero(iTarget);
         if (pSkill.HasCooldown) {
            float serverCooldown = kData.GetFloat(9);
            UISkillSlot pSlot = GameHUD.FindSlotOfSkill(eSkill);
            if (pSlot != null) {
               pSlot.TriggerCooldown(serverCooldown);
            }
         }

         UIDebug.Log("Player end cast spell -> " + eSkill + " require_target = " + requireTarget + " id target = " + iTarget);
         ThePlayer.CastSkill(eSkill, pTarget, requireTarget, skill_pos, skill_dir);
         ThePlayer.StopCasting();

         ThePlayer.UpdateMp(energy);
      } else {
         UIDebug.Log("another hero end cast spell -> " + eSkill + " against " + iTarget);
         Hero pHero = GetHero(iWho);
         if (pHero != null) {
            pHero.CastSkill(eSkill, GetHero(iTarget), requireTarget, skill_pos, skill_dir);
            pHero.StopCasting();
         }
      }
   }

   public void OnFiremageClick() {
      OnLoginWithPlayerClass(Hero.HeroClasses.SHAMAN);
   }

   public void OnFrostWizardClick() {
      OnLoginWithPlayerClass(Hero.HeroClasses.WIZARD);
   }

   public void OnPriestClick() {
      OnLoginWithPlayerClass(Hero.HeroClasses.PRIEST);
   }

   public void OnWarlockClick() {
      OnLoginWithPlayerClass(Hero.HeroClasses.WARLOCK);
   }

   public void OnSorcererClick() {
      OnLoginWithPlayerClass(Hero.HeroClasses.SORCERER);
   }

   private void OnLoginWithPlayerClass(Hero.HeroClasses eClass) {
      SelectClass(eClass);
      LoginMenu.ShowConnecting();
      m_pClient.Connect(null);
   }

   private void OnDisconnect(MsgPacket kData) {
      int iWho = kData.ClientID();
      if (iWho == m_pClient.ID) {
         UIDebug.Log("disconnected ... packet= = " + kData);
         gameplayStarted = false;
         ThePlayer.PlayerDisconnected();
         ClearSafeOnMainThread();
      } else {
         DestroyPlayer(iWho);
      }
   }

   public void ShowInAppFeedbackMenu(string strMessage, bool bContinueButton) {
      InappFeedbackUI.gameObject.SetActive(true);
      InappFeedbackUI.InfoText.text = strMessage;
   }

   public Hero GetHero(int id) {
      if (id == m_pClient.ID) {
         return ThePlayer;
      }

      for (int i = 0; i < m_kHeroes.Count; i++) {
         Hero hero = m_kHeroes[i];
         if (hero.HeroID == id) {
            return hero;
         }
      }

      return null;
   }

   void ClearTowers() {
   }

   void ClearSafeOnMainThread() {
      clearDelayed = true;
   }

   void ClearStage() {
      ClearPlayers();
      ClearBonuses();
      ClearTowers();
      EffectsManager.Instance.ClearEffects();
      HideAll();
      gameplayStarted = false;
      ThePlayer.IsPlaying = false;
      ThePlayer.gameObject.SetActive(false);
      UIDebug.ClearClassIcons();
      SetupCamera(true);
      ChestOpenMenu.Chest3d.SetActive(false);
   }

   void ClearPlayers() {
      for (int i = 0; i < m_kHeroes.Count; i++) {
         GameObject.Destroy(m_kHeroes[i].gameObject);
      }

      m_kHeroes.Clear();
   }

   void DestroyPlayer(int id) {
      for (int i = 0; i < m_kHeroes.Count; i++) {
         Hero hero = m_kHeroes[i];
         if (hero.HeroID == id) {
            m_kHeroes.Remove(hero);
            GameObject.Destroy(hero.gameObject);
            return;
         }
      }
   }

   public bool IsConnected() {
      return m_pClient != null && m_pClient.IsConnected;
   }

   public void Disconnect() {
      if (m_pClient == null) {
         return;
      }

      if (m_pShowMenu != null) {
         StopCoroutine(m_pShowMenu);
      }

      playerDataReceived = false;

      FriendsManager.Instance.ClearRequests();
      m_pClient.Disconnect("disconnect request from game");
      ClearStage();
      ShowMenu<UILoginMenu>();
      LoginMenu.ShowConnecting();
      RequestedSkill = false;
      ENABLE_BOT_SESSION = false;
   }

   public bool IsMatchingOrPlaying() {
      return gameplayStarted;
   }

   private void OnPlayerInitialize(MsgPacket kData) {
      if (m_pClient.ID == kData.ClientID()) {
         if (ThePlayer.IsInitialized()) {
            return;
         }

         Debug.Log("OnPlayerInitialize");
         Debug.Log("Initializing player");

         SendClass();

         if (!GameManager.ENABLE_BOT_SESSION) {
            PlayerPrefs.SetString("UDID", GameManager.UDID);
            PlayerPrefs.Save();
         }
      }
   }

   bool playerDataReceived = false;

   private void OnClassDataReceived(MsgPacket kData) {
      Hero.HeroClasses eClass = (Hero.HeroClasses)kData.GetInt(2);
      CurrentHost = kData.GetField(3);
      UIDebug.Log("Connected to instance " + CurrentHost);
      GLOBAL_COOLDOWN = kData.GetFloat(4);

      bool bDailyRewardAvailable = kData.GetInt(5) > 0;
      int iFreeGoldSecondsLeft = kData.GetInt(6);

      FREE_GOLD_AMOUNT = kData.GetInt(7);
      PRACTICE_GOLD_FEE = kData.GetInt(8);
      DUEL_GOLD_FEE = kData.GetInt(9);
      DEATHMATCH_GOLD_FEE = kData.GetInt(10);
      POT_COST_XP = kData.GetInt(11);
      POT_COST_HP = kData.GetInt(12);
      POT_COST_PW = kData.GetInt(13);
      GetShopItemInfo(6).GoldCost = POT_COST_XP;
      GetShopItemInfo(7).GoldCost = POT_COST_HP;
      GetShopItemInfo(8).GoldCost = POT_COST_PW;
      PRACTICE_GOLD_REWARD = kData.GetInt(14);
      DUEL_GOLD_REWARD = kData.GetInt(15);
      DEATHMATCH_GOLD_REWARD = kData.GetInt(16);
      MIN_LEVEL_FOR_PRACTICE = kData.GetInt(17);
      DUEL_REQUIRED_MATCHES = kData.GetInt(18);
      DEATHMATCH_REQUIRED_MATCHES = kData.GetInt(19);
      QUESTS_SPECIAL_REWARD_REQUIRED_POINTS = kData.GetInt(20);
      QUESTS_SPECIAL_REWARD_AMOUNT = kData.GetInt(21);
      PlayerData.QuestPoints = kData.GetInt(22);
      PlayerData.QuestsSecondsLeft = kData.GetInt(23);      
      QuestsPanel.UpdateTimerText(PlayerData.QuestsSecondsLeft);
      WARSONG_GOLD_FEE = kData.GetInt(24);
      WARSONG_GOLD_REWARD = kData.GetInt(25);
      WARSONG_REQUIRED_MATCHES = kData.GetInt(26);

      PlayerData.DailyRewardAvailable = bDailyRewardAvailable;
      PlayerData.FreeGoldSecondsLeft = iFreeGoldSecondsLeft;
      ShopPanel.FreeGoldButton.UpdateTimerText(PlayerData.FreeGoldSecondsLeft);

      if (bDailyRewardAvailable) {
         Debug.LogWarning(">>>>>>>>>>>>> DAILY REWARD IS AVAILABLE!");
      }

      if (PlayerData.FreeGoldAvailable) {
         Debug.LogWarning(">>>>>>>>>>>>> FREE GOLD IS AVAILABLE!");
      }

      Debug.LogWarning("OnClassDataReceived ----> " + eClass);
      SelectClass(eClass);
      PlayerPrefs.SetInt("FirstLogin", 0);

      Stage.SetActive(true);
      ThePlayer.InitializeThePlayer(kData);

      GooglePlayServices.LogInAtStart();

      requestUsersOnlineTimer = Time.time - USERS_ONLINE_REQUEST_TIMEOUT;
      if (m_pShowMenu != null) {
         StopCoroutine(m_pShowMenu);
      }
      m_pShowMenu = StartCoroutine(ShowMenuAfterPlayerDataReceived());
   }

   Coroutine m_pShowMenu = null;
   IEnumerator ShowMenuAfterPlayerDataReceived() {
      while (!playerDataReceived) {
         yield return null;
      }

      ShowMenu<UIMain>();
   }

   private void SendClass() {
      Debug.Log("m_pClient.ID " + m_pClient.ID);

      if (GameManager.Instance.ThePlayer.HeroClass == Hero.HeroClasses.ALL_CLASSES || GameManager.Instance.ThePlayer.HeroClass == Hero.HeroClasses.NO_CLASS) {
         Instance.ThePlayer.HeroClass = Hero.HeroClasses.WIZARD;
      }

      MsgPacket kPacket = new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.CLASS_SELECT,
            m_pClient.ID + "_" + GameClient.CLIENT_VERSION + "_" + GameManager.UDID + "_" + Nickname + "_" + GameManager.Instance.ThePlayer.HeroClass.ToString() + "_" + GameManager.FRIEND_TOKEN + "_" + GameManager.Instance.Motto);
      m_pClient.SendToServer(kPacket);
      UIDebug.Log("sending my class ... " + GameManager.Instance.ThePlayer.HeroClass);
   }

   private void OnWaitingForMatch(MsgPacket kData) {
      if (kData.ClientID() != m_pClient.ID) {
         return;
      }

      gameplayStarted = true;

      GameplayTypes eGameplay = (GameplayTypes)kData.GetInt(1);
      string strEnvName = kData.GetField(2);

      UIDebug.Log("OnWaitingForMatch ---> gameplay=" + eGameplay + " map=" + strEnvName);
      ChangeEnvironment(eGameplay, strEnvName);
   }
   
   public enum GameplayTypes {
      Invalid,
      PRACTICE = 5,
      DUEL = 6,
      DEATHMATCH = 7,
      WARSONG = 8,
   }

   public enum GameResultsTypes {
      invalid,
      win,
      lose,
      draw,
      winotherteamleft
   }

   public string GetCurrentMapName() {
      return m_strCurrentEnv;
   }

   public void ChangeEnvironment(GameplayTypes eGameplay, string strEnv) {
      if (eGameplay == m_eCurrentGameplay && strEnv == m_strCurrentEnv) {
         return;
      }

      m_eCurrentGameplay = eGameplay;
      m_strCurrentEnv = strEnv;
      m_pCurrentEnv = GameUtils.ActivateChild(Enviroment.transform, m_strCurrentEnv);
      m_pSpawnPositions = m_pCurrentEnv.Find("SpawnPositions");
      m_pBonusPositions = m_pCurrentEnv.Find("BonusPositions");
      m_pCurrentMaxDistEnv = m_pCurrentEnv.Find("MaxDistance");
      m_pFlagBaseBlue = m_pCurrentEnv.Find("FlagBase_Blue/flagbase");
      m_pFlagBaseRed = m_pCurrentEnv.Find("FlagBase_Red/flagbase");
   }

   Transform m_pCurrentEnv;
   Transform m_pCurrentMaxDistEnv;
   public Transform GetCurrentEnvTransform() {
      return m_pCurrentEnv;
   }

   public Transform GetCurrentEnvMaxDistanceTransform() {
      return m_pCurrentMaxDistEnv;
   }

   public GameplayTypes GetCurrentGameplay() {
      return m_eCurrentGameplay;
   }

   void SetStartPosition(Hero pHero, int iPos) {
      Debug.Log("m_eCurrentGameplay " + m_eCurrentGameplay);

      UIDebug.Log(pHero.HeroID + " pos is " + iPos);

      string team = (pHero.GetTeam() == Hero.PlayerTeams.None ? string.Empty : (pHero.GetTeam().ToString() + "/"));
      Debug.Log(pHero.Nickname + " SetStartPosition team is " + team + string.Empty + iPos);
      
      Transform pSpawnObj = m_pSpawnPositions.Find(team + string.Empty + iPos);
      
      if (pSpawnObj == null) {
         Debug.LogError("DIO CANE POS " + team + " " + iPos + " NOT FOUND!");
         pSpawnObj = m_pSpawnPositions.Find("Blue/0");
      }

      Vector3 vRealStartPos = pSpawnObj.position;
      pHero.SetStartPosition(iPos, vRealStartPos);     
   }

   private void CreateHeroesFromString(string strMatchUsers) {
      m_kHeroes.Clear();

      string[] users = strMatchUsers.Split(new char[] { '|' });
      for (int i = 0; i < users.Length - 1; i++) {
         string[] userdata = users[i].Split(new char[] { '$' });
         string strNickname = userdata[0];
         int iUserID = int.Parse(userdata[1]);
         Hero.HeroClasses eClass = (Hero.HeroClasses)int.Parse(userdata[2]);
         Hero.PlayerTeams eTeam = (Hero.PlayerTeams)int.Parse(userdata[3]);
         int iPositionIndex = int.Parse(userdata[4]);
         int iRank = int.Parse(userdata[5]);

         Debug.LogWarning("player team is " + eTeam);
         if (iUserID == m_pClient.ID) {
            ThePlayer.Rank = iRank;
            ThePlayer.SetTeam(eTeam);
            ThePlayer.SetName(Nickname);
            UIDebug.Log("!!!!! you are in team " + eTeam);
            ThePlayer.Revive();
            ThePlayer.IsPlaying = true;           
            SetStartPosition(ThePlayer, iPositionIndex);
         } else {
            Hero pHero = GameObject.Instantiate(HeroPrefab, Vector3.zero, Quaternion.identity).GetComponent<Hero>();
            pHero.Initialize(strNickname, iUserID, eClass, eTeam, iRank);
            m_kHeroes.Add(pHero);            
            SetStartPosition(pHero, iPositionIndex);

            UIDebug.Log("added hero with id " + iUserID + " class = " + eClass + " team = " + eTeam);
         }
      }

      for (int i = 0; i < m_kHeroes.Count; i++) {
         Hero pHero = m_kHeroes[i];
         pHero.RefreshPlayerType();
         pHero.Revive();
         pHero.IsPlaying = true;
      }

      GameHUD.PlayerLabel.Init(ThePlayer);
      for (int i = 0; i < GameHUD.AllyLabels.Length; i++) {
         GameHUD.AllyLabels[i].gameObject.SetActive(false);
      }
      for (int i = 0; i < GameHUD.EnemyLabels.Length; i++) {
         GameHUD.EnemyLabels[i].gameObject.SetActive(false);
      }

      List<Hero> pAllies = GetAlliedHeroes();
      for (int i = 0; i < pAllies.Count; i++) {
         GameHUD.AllyLabels[i].gameObject.SetActive(true);
         GameHUD.AllyLabels[i].Init(pAllies[i]);
      }

      List<Hero> pEnemies = GetEnemyHeroes();
      for (int i = 0; i < pEnemies.Count; i++) {
         GameHUD.EnemyLabels[i].gameObject.SetActive(true);
         GameHUD.EnemyLabels[i].Init(pEnemies[i]);
      }

      ThePlayer.RotateImmediately(GetRandomOpponent().transform.position);
   }

   public List<Hero> GetAlliedHeroes() {
      List<Hero> pAllies = new List<Hero>();

      for (int i = 0; i < m_kHeroes.Count; i++) {
         Hero hero = m_kHeroes[i];
         if (hero != null && hero.PlayerType == Hero.PlayerTypes.FriendlyPlayer) {
            pAllies.Add(hero);
         }
      }

      return pAllies;
   }

   public List<Hero> GetEnemyHeroes() {
      List<Hero> pEnemies = new List<Hero>();

      for (int i = 0; i < m_kHeroes.Count; i++) {
         Hero hero = m_kHeroes[i];
         if (hero != null && hero.PlayerType == Hero.PlayerTypes.Enemy) {
            pEnemies.Add(hero);
         }
      }

      return pEnemies;
   }

   public bool IsGameplayStarted() {
      return gameplayStarted;
   }

   private Transform m_pFlagBaseBlue;
   private Transform m_pFlagBaseRed;
   private void SetupFlagBases() {
      if (m_eCurrentGameplay != GameplayTypes.WARSONG) {
         return;
      }

      if (m_pFlagBaseBlue == null) {
         return;
      }

      if (m_pFlagBaseRed == null) {
         return;
      }
      
      if (ThePlayer.GetTeam() == Hero.PlayerTeams.Blue) {
         GameUtils.ActivateChild(m_pFlagBaseBlue, "Blue");
         GameUtils.ActivateChild(m_pFlagBaseRed, "Red");
      } else {
         GameUtils.ActivateChild(m_pFlagBaseBlue, "Red");
         GameUtils.ActivateChild(m_pFlagBaseRed, "Blue");
      }
   }

   public GameObject CenterFlag;
   private void OnMatchStart(MsgPacket kData) {
      UILeaderboards.DontReload = false;
      CenterFlag.SetActive(false);
      lastGameUpdateReceived = Time.time;
      gameEndedReceived = false;
      gameEnded = false;
      int iRoomID = kData.GetInt(1);
      GameplayTypes eGameplay = (GameplayTypes)kData.GetInt(2);
      string strHeroes = kData.GetField(3);
      int iPointsToWin = kData.GetInt(4);
      GameHUD.ScoreCounterPlayer.Init(iPointsToWin);
      GameHUD.ScoreCounterEnemy.Init(iPointsToWin);
      GameHUD.ResetPoints();
      ThePlayer.ResetKillsAndDeaths();
      GameResultsMenu.SaveInfoForReward(GetCurrentHeroClassData().Exp, GetCurrentHeroClassData().ExpNext, GetCurrentHeroClassData().Level ,ThePlayer.Rank);
      Instance.ChangeEnvironment(eGameplay, m_strCurrentEnv);

      ThePlayer.gameObject.SetActive(true);
      Debug.LogWarning("OnMatchStart id_room =" + iRoomID + " gameplay = " + eGameplay + " users = " + strHeroes);
      UIDebug.Log("OnMatchStart id_room =" + iRoomID + " gameplay = " + eGameplay + " users = " + strHeroes);

      if (m_pGameEndedCoroutine != null) {
         StopCoroutine(m_pGameEndedCoroutine);
         m_pGameEndedCoroutine = null;
      }

      HideRespawnMenu();
      AvoidInputFor(0.5f);
      InputsEnabled = true;

      CreateHeroesFromString(strHeroes);
      gameplayStarted = true;

      SetupCamera(false);

      ThePlayer.RefreshClass();

      TargetMarker.SetActive(false);
      GameHUD.HideTarget();
      ThePlayer.SetTarget(null);
      GameCam.SnapInstant();

      if (MainMenu.SelectedPot1 == true || MainMenu.SelectedPot2 == true || MainMenu.SelectedPot3 == true) {
         if (MainMenu.SelectedPot1 == true && MainMenu.SelectedPot2 == true && MainMenu.SelectedPot3 == true) {
            GooglePlayServices.AchievementCompleted("achievement_uberboosted");
         }
         GooglePlayServices.AchievementCompleted("achievement_magic_alchemy");
      }

      GameHUD.ShowGameStarted();
      GameAudioManager.Instance.PlaySound("recharged", 0.5f);

      UIGameHUD.numTimesClickedLeave = 0;

      SetupFlagBases();
   }

   public void RequestMatch() {
      Debug.Log("RequestMatch : " + m_eCurrentGameplay + " with nick " + ThePlayer.Nickname);

      string[] aPotFlags = new string[3];

      MainMenu.SelectedPot1 = GameModePanel.PotSelection_Xp.IsSelected() && PlayerData.PotXp > 0;
      MainMenu.SelectedPot2 = GameModePanel.PotSelection_Hp.IsSelected() && PlayerData.PotHp > 0;
      MainMenu.SelectedPot3 = GameModePanel.PotSelection_Pw.IsSelected() && PlayerData.PotPw > 0;

      if (MainMenu.SelectedPot1) {
         aPotFlags[0] = "1";
      } else {
         aPotFlags[0] = "0";
      }

      if (MainMenu.SelectedPot2) {
         aPotFlags[1] = "1";
      } else {
         aPotFlags[1] = "0";
      }

      if (MainMenu.SelectedPot3) {
         aPotFlags[2] = "1";
      } else {
         aPotFlags[2] = "0";
      }

      string data = aPotFlags[0] + aPotFlags[1] + aPotFlags[2];

      MsgPacket kCast = new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.MATCH_REQUEST,
            m_pClient.ID + "_" + m_eCurrentGameplay + "_" + ThePlayer.Nickname + "_" + ThePlayer.HeroClass + "_" + data);
      m_pClient.SendToServer(kCast);
   }

   public void LeaveMatch() {
      m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.MATCH_LEAVE, m_pClient.ID + string.Empty));
      gameplayStarted = false;
      UIDebug.Log("leaving match..");
      ClearStage();
   }

   private void OnMatchLeft(MsgPacket kData) {
      int iWhoLeft = kData.ClientID();
      Debug.Log("OnMatchLeft -> id_whoLeft = " + iWhoLeft);
      if (iWhoLeft == m_pClient.ID) {
         gameplayStarted = false;
         Debug.Log("You have left the match! " + iWhoLeft);
         if (ThePlayer.IsPlaying) {
            ClearStage();
         }
      } else {
         Debug.Log("Your opponent left the match! " + iWhoLeft);
         DestroyPlayer(iWhoLeft);
      }
   }

   public void SendChat(int iHeroID, int iChatID) {
      MsgPacket kPacket = new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.CHAT, m_pClient.ID + "_" + iChatID);
      m_pClient.SendToServer(kPacket);
   }

   private void OnChat(MsgPacket kData) {
      int iWho = kData.ClientID();
      int iRandomChat = kData.GetInt(1);

      if (iWho == m_pClient.ID) {
         return;
      }

      Hero pHero = GetHero(iWho);
      if (pHero != null) {
         pHero.Chat(iRandomChat);
      }
   }

   public void SendRespawnRequest() {
      MsgPacket kData = new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.RESPAWN, m_pClient.ID + string.Empty);
      m_pClient.SendToServer(kData);
   }

   private void OnRespawn(MsgPacket kData) {
      int iWho = kData.ClientID();
      bool bSuccess = kData.GetBool(1);

      if (iWho == m_pClient.ID & !bSuccess) {
         UIDebug.Log(kData.ToString());
         UIDebug.LogError("my respawn denied!");
         return;
      }

      Hero pHero = GetHero(iWho);
      if (pHero != null) {
         int iPositionIndex = kData.GetInt(2);
         SetStartPosition(pHero, iPositionIndex);
         pHero.Respawn();
      }

      if (iWho == m_pClient.ID) {
         HideRespawnMenu();
      }
   }

   public void SendBotRange(bool bTargetInRange, int iBotID, int iTargetID) {
      if (m_pClient == null) {
         return;
      }

      MsgPacket kMove = new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.BOT_RANGE, m_pClient.ID + "_" + iBotID + "_" + iTargetID + "_" + (bTargetInRange ? 1 : 0));
      m_pClient.SendToServer(kMove);
   }

   public void SendPosition(Vector3 kPos) {
      if (m_pClient == null) {
         return;
      }

      string x = kPos.x.ToString("F2", CultureInfo.InvariantCulture);
      string z = kPos.z.ToString("F2", CultureInfo.InvariantCulture);

      string data = m_pClient.ID + "_";
      data += x + "_";
      data += z + "_";
      data += m_pClient.RTT;

      MsgPacket kMove = new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.MOVE, data);
      m_pClient.SendToServer(kMove);
   }

   private void OnMove(MsgPacket kData) {
      int iWho = kData.ClientID();
      if (iWho == m_pClient.ID) {
         return;
      }

      float fX = float.Parse(kData.GetField(1), CultureInfo.InvariantCulture);
      float fZ = float.Parse(kData.GetField(2), CultureInfo.InvariantCulture);
      int iMSDeltaTime = kData.GetInt(3);
      Hero pHero = GetHero(iWho);
      if (pHero != null) {
         pHero.Move(new Vector3(fX, pHero.transform.position.y, fZ), iMSDeltaTime);
      }
   }

   private float m_fQuestsSecondsTimer = 99.0f;
   void UpdateQuestsTimer() {
      if (!IsConnected()) {
         return;
      }

      m_fQuestsSecondsTimer += Time.deltaTime;
      if (m_fQuestsSecondsTimer >= 1.0f) {
         m_fQuestsSecondsTimer = 0.0f;
         PlayerData.QuestsSecondsLeft--;
         QuestsPanel.UpdateTimerText(PlayerData.QuestsSecondsLeft);
      }
   }

   float m_fFreeGoldSecondsTimer = 99.0f;
   void UpdateFreeGoldTimer() {
      if (!IsConnected()) {
         return;
      }

      m_fFreeGoldSecondsTimer += Time.deltaTime;
      if (m_fFreeGoldSecondsTimer >= 1.0f) {
         m_fFreeGoldSecondsTimer = 0.0f;
         PlayerData.FreeGoldSecondsLeft--;
         ShopPanel.FreeGoldButton.UpdateTimerText(PlayerData.FreeGoldSecondsLeft);
      }
   }

   private void OnBackButtonManager() {
      if (UIRoot != null) {
         foreach (Transform child in UIRoot.transform) {
            if (child != UIRoot.transform && child.name.StartsWith("UI") && child.gameObject.activeSelf) {
               child.SendMessage("OnBackButton", SendMessageOptions.DontRequireReceiver);
            }
         }
      }
   }   

   void Update() {
      if (Input.GetKeyDown(KeyCode.Escape)) {
         OnBackButtonManager();
      }

      if (clearDelayed) {
         ClearStage();
         Stage.SetActive(false);
         ShowMenu<UILoginMenu>();
         LoginMenu.ShowConnecting();
         clearDelayed = false;
         return;
      }

      UpdateQuestsTimer();
      UpdateFreeGoldTimer();
      UpdateRequestUsersOnline();
      UpdatePanels();
      UpdateInput();

      if (ThePlayer != null) {
         GameHUD.gameObject.SetActive(ThePlayer.IsPlaying);
      }

      if(m_pClient != null && IsConnected()) {
         if (m_pClient.RTT > MAX_LAG_AMOUNT) {
            Debug.LogWarning("disconnected for lag!");
            Disconnect();
         }

         if (ThePlayer.gameObject.activeSelf && ThePlayer.IsPlaying && Time.time - lastGameUpdateReceived > 4.0f) {
            Debug.LogWarning("disconnected room is broken!");
            Disconnect();
         }

         if (Application.internetReachability == NetworkReachability.NotReachable) {
            Debug.LogWarning("network not reachable!");
            Disconnect();
         }
      }
   }

   static float MAX_LAG_AMOUNT = 3500.0f;

   public UIGoldFeedback GoldFeedback;
   public GameObject UIRoot;

   public static bool WaitForMouseDown = false;
   private float fearPosTimer = -1.0f;
   private float fearPosNext = 0.0f;

   private UISkillSlot m_pSkillshot = null;
   public static bool WaitForSkillshotInput = false;
   public static bool SkillshotReady = false;
   private Vector3 m_SkillShotPosition = Vector3.zero;
   public GameObject Skillshot_Circle_Ok;
   public GameObject Skillshot_Circle_TooFar;
   public GameObject Skillshot_Directional;

   public void WaitForSkillshot(UISkillSlot pSelectedSkillSlot) {
      m_pSkillshot = pSelectedSkillSlot;
      WaitForSkillshotInput = true;

      if (pSelectedSkillSlot.GetSkill().SkillshotType == Skill.SkillShotTypes.DirectionalRadial) {
         ThePlayer.StopCasting();
         ThePlayer.StopMoving(true);
      }
   }

   public Vector3 GetSkillShotPosition() {
      return m_SkillShotPosition;
   }

   public void ResetSkillshotIfDifferent(UISkillSlot pSelectedSkillSlot) {
      if (m_pSkillshot != null && pSelectedSkillSlot != m_pSkillshot) {
         WaitForSkillshotInput = false;
         m_pSkillshot = null;
      }
   }

   public void SkillshotInputDone() {
      if (m_pSkillshot == null) {
         return;
      }

      if (m_pSkillshot.GetSkill().SkillshotType != Skill.SkillShotTypes.DirectionalRadial) {
         float dist = Vector3.Distance(m_SkillShotPosition, ThePlayer.transform.position);
         bool tooFar = dist > m_pSkillshot.GetSkill().SkillRangeForSkillshot;
         if (tooFar) {
            return;
         }
      }

      UnityEngine.Debug.Log("SkillshotInputDone!");

      WaitForSkillshotInput = false;
      Skillshot_Circle_Ok.SetActive(false);
      SkillshotReady = true;
      m_pSkillshot.OnSkillSlotClick();
      m_pSkillshot = null;
      SkillshotReady = false;
      ThePlayer.AoeRange.SetActive(false);
      Skillshot_Circle_TooFar.SetActive(false);
      Skillshot_Directional.SetActive(false);

      AvoidInputFor(0.2f);
      UISkillSlot.TriggerGlobalCD();
   }

   void LateUpdate() {
      if (ThePlayer == null) {
         return;
      }

      bool tooFar = false;
      if (m_pSkillshot != null) {
         float dist = Vector3.Distance(m_SkillShotPosition, ThePlayer.transform.position);
         tooFar = dist > m_pSkillshot.GetSkill().SkillRangeForSkillshot;
      }

      if (m_pSkillshot != null) {
         if (m_pSkillshot.GetSkill().SkillshotType == Skill.SkillShotTypes.DirectionalRadial) {
            tooFar = false;
         }
      }

      if (!tooFar && Input.GetMouseButtonUp(0) && WaitForSkillshotInput && m_pSkillshot != null) { 
         SkillshotInputDone();
      } else if (Input.GetMouseButtonUp(1) && m_pSkillshot != null && tooFar) {
         ResetSkillshotIfDifferent(null);
         ThePlayer.AoeRange.SetActive(false);
         Skillshot_Circle_TooFar.SetActive(false);
         Skillshot_Directional.SetActive(false);
      } else {         

         if (m_pSkillshot != null && !ThePlayer.IsDead()) {
            Marker.SetActive(false);

            if (m_pSkillshot.GetSkill().SkillshotType == Skill.SkillShotTypes.Circle) {
               Skillshot_Directional.SetActive(false);
               ThePlayer.AoeRange.SetActive(true);
               if (tooFar) {
                  Skillshot_Circle_Ok.SetActive(false);
                  Skillshot_Circle_TooFar.SetActive(true);
               } else {
                  Skillshot_Circle_Ok.SetActive(true);
                  Skillshot_Circle_TooFar.SetActive(false);
               }

               RaycastHit hit;
               Ray ray = mainCam.ScreenPointToRay(Input.mousePosition);
               if (Physics.Raycast(ray, out hit, 100f, InputsMask2)) {
                  if (hit.transform.name.Contains("Ground")) {
                     Vector3 pos = hit.point + Vector3.up * 0.2f;

                     Skillshot_Circle_Ok.transform.position = pos;
                     Skillshot_Circle_TooFar.transform.position = pos;
                     m_SkillShotPosition = pos;
                  }
               }
            } else if (m_pSkillshot.GetSkill().SkillshotType == Skill.SkillShotTypes.DirectionalRadial) {
               Skillshot_Directional.SetActive(true);
               Plane groundPlane = new Plane(Vector3.up, ThePlayer.HeroContainer.transform.position);
               Ray cameraRay = CameraManager.Instance.Cam.ScreenPointToRay(Input.mousePosition); 
               float rayLength = 20f;
               if (groundPlane.Raycast(cameraRay, out rayLength)) {
                  Vector3 pointToLook = cameraRay.GetPoint(rayLength);
                  Skillshot_Directional.transform.position = ThePlayer.HeroContainer.transform.position;
                  Quaternion targetRot = Quaternion.LookRotation(pointToLook - ThePlayer.HeroContainer.transform.position);

                  Vector3 flatPointToLook = new Vector3(pointToLook.x, Skillshot_Directional.transform.position.y, pointToLook.z);
                  Vector3 dir = (Skillshot_Directional.transform.position - flatPointToLook) * -1;

                  Quaternion rot = Skillshot_Directional.transform.rotation;

                  if (dir.magnitude > 0) {
                     rot = Quaternion.LookRotation(dir);
                     rot = new Quaternion(Skillshot_Directional.transform.rotation.x, rot.y, Skillshot_Directional.transform.rotation.z, rot.w);
                  }

                  ThePlayer.HeroContainer.transform.rotation = targetRot;
                  Skillshot_Directional.transform.rotation = rot;
                  m_SkillShotPosition = pointToLook;
               }
            }

         } else {
            Skillshot_Circle_Ok.SetActive(false);
            ThePlayer.AoeRange.SetActive(false);
            Skillshot_Directional.SetActive(false);
         }
      }
   }

   public void AvoidInputFor(float fSeconds) {
      dontTakeInputTimer = Time.time;
      dontTakeInputTimeAmount = fSeconds;
   }

   float dontTakeInputTimer = -1;
   float dontTakeInputTimeAmount = 0;
   bool canReactivateMarker = true;

   void UpdateInput() {
      if (!InputsEnabled) {
         return;
      }

      if (!gameplayStarted) {
         return;
      }

      if (Input.GetMouseButtonUp(0)) {
         canReactivateMarker = true;
      }

      if (dontTakeInputTimer > 0 && dontTakeInputTimeAmount > 0 && Time.time - dontTakeInputTimer < dontTakeInputTimeAmount) {
         return;
      }
      dontTakeInputTimer = -1;
      dontTakeInputTimeAmount = 0;

      if (ThePlayer == null) {
         return;
      }

      if (ThePlayer.GetTarget() != null) {
         TargetMarker.SetActive(true);
         TargetMarker.transform.position = ThePlayer.GetTarget().transform.position;
         GameUtils.ActivateChild(TargetMarker.transform, ThePlayer.GetTarget().PlayerType.ToString());
         ThePlayer.GetTarget().ShowTargetFeedback();
      } else {
         TargetMarker.SetActive(GameHUD.IsTargeting());
      }

      if (ThePlayer.IsFeared()) {
         if (Time.time - fearPosTimer > fearPosNext) {
            fearPosTimer = Time.time;
            fearPosNext = UnityEngine.Random.Range(0.6f, 1.5f);

            Vector3 vFearDestination = ThePlayer.transform.position;
            vFearDestination = vFearDestination + new Vector3(UnityEngine.Random.Range(-5.0f, 5.0f), 0.0f, UnityEngine.Random.Range(-5.0f, 5.0f));

            ThePlayer.Move(vFearDestination, -1.0f);
         }

         return;
      }

      if (Input.GetMouseButtonDown(0)) {
         WaitForMouseDown = false;
      }

      if (WaitForMouseDown) {
         return;
      }

      bool tap = Input.GetMouseButtonDown(0);
      if (Input.GetMouseButton(0)) {
         PointerEventData pPointerData = new PointerEventData(EventSystem.current);
         pPointerData.position = Input.mousePosition;
         List<RaycastResult> pUIHits = new List<RaycastResult>();
         EventSystem.current.RaycastAll(pPointerData, pUIHits);
         if (pUIHits.Count > 0) {           
            AvoidInputFor(0.05f);
            return;
         }

         RaycastHit hit;
         Ray ray = mainCam.ScreenPointToRay(Input.mousePosition);
         if (Physics.Raycast(ray, out hit, 100f, InputsMask)) {
            if (tap) {
               Hero pHero = hit.collider.GetComponent<Hero>();
               if (pHero != null) {
                  if (pHero != ThePlayer && !pHero.IsDead() && !pHero.IsInvisible()) {
                     ThePlayer.SetTarget(pHero);
                     GameHUD.ShowTarget(pHero);
                     return;
                  }
               }        
            }
                       
            if (hit.transform.name.Contains("Ground") && !Skillshot_Directional.activeSelf) {
               Vector3 pos = hit.point + Vector3.up * 0.2f;
               Marker.transform.position = pos;

               if (canReactivateMarker) {
                  canReactivateMarker = false;
                  Marker.SetActive(false);
                  Marker.SetActive(true);
                  Marker.GetComponent<DeactivateAfter>().Init(0.7f);
               }

               ThePlayer.Move(pos, -1);
               return;
            }                           
         }        
         MarkerCross.SetActive(false);
      }
   }

   [SerializeField] private GameObject[] stuff;
   public void ShowStuff() { 
      foreach (GameObject g in stuff) {
         g.SetActive(true);
      }
   }

   public void HideStuff() {
      foreach (GameObject g in stuff) {
         g.SetActive(false);
      }
   }

   public void DisableDebugText() {
      UIDebug.ToggleDebugText();
   }

   public void ShowRespawnMenu() {
      if (m_eCurrentGameplay == GameplayTypes.DUEL) {
         return;
      }

      if (RespawnUI.gameObject.activeSelf) {
         return;
      }

      this.RespawnUI.gameObject.SetActive(false);
      this.RespawnUI.gameObject.SetActive(true);
   }

   public void HideRespawnMenu() {
      if (RespawnUI != null) {
         this.RespawnUI.gameObject.SetActive(false);
      }
   }

   void ValidateRequest(string strProduct, string strToken) {
      string res = string.Empty;
      for (int i = 0; i < strProduct.Length; i++) {
         string tmp = strProduct[i] + string.Empty;
         if (strProduct[i] == '_') {
            tmp = "-";
         }

         res += tmp;
      }

      UIDebug.Log("ValidateRequest for product " + res);
      MsgPacket kPacket = new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.VALIDATE_PURCHASE, m_pClient.ID + "_" + res + "_" + strToken);
      m_pClient.SendToServer(kPacket);
   }

   private string ConvertUnderscoresToDollars(string strToken) {
      string res = string.Empty;
      for (int i = 0; i < strToken.Length; i++) {
         string tmp = strToken[i] + string.Empty;
         if (strToken[i] == '_') {
            UIDebug.Log("there were underscores in the token !!");
            tmp = "$";
         }

         res += tmp;
      }

      return res;
   }

   public void ValidatePurchase(GooglePurchase kPurchase) {
      string strProductId = kPurchase.productId;
      string strPurchaseTokenFixed = ConvertUnderscoresToDollars(kPurchase.purchaseToken);

      ValidateRequest(strProductId, strPurchaseTokenFixed);
      UIDebug.Log("sending ValidatePurchase request... " + strProductId);
      InappFeedbackUI.TitleText.text = "Validate Request";
      ShowInAppFeedbackMenu("Validating Purchase...", false);
   }

   public void SendPurchaseStarted() {
      m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.PURCHASE_START, m_pClient.ID + string.Empty));
   }
   public void SendPurchaseAborted() {
      m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.PURCHASE_ABORTED, m_pClient.ID + string.Empty));
   }

   private void OnValidatePurchase(MsgPacket kData) {
      if (kData.ClientID() != m_pClient.ID) {
         return;
      }

      int isValidPurchase = kData.GetInt(1);
      string strProductWithoutUnderscore = kData.GetField(2);

      string strProduct = string.Empty;
      for (int i = 0; i < strProductWithoutUnderscore.Length; i++) {
         string tmp = strProductWithoutUnderscore[i] + string.Empty;
         if (strProductWithoutUnderscore[i] == '-') {
            tmp = "_";
         }

         strProduct += tmp;
      }

      GameClient.AvoidDisconnection = false;

      Debug.Log("purchase validation response " + kData);
      InappFeedbackUI.TitleText.text = "Validate Response";

      GoogleIAB.consumeProduct(strProduct);

      if (isValidPurchase == -1) {
         InappFeedbackUI.InfoText.text = "purchase failed! " + strProduct;
      } else if (isValidPurchase == 0) {
         InappFeedbackUI.InfoText.text = "not valid token " + strProduct;
      } else if (isValidPurchase == 1) {
         InappFeedbackUI.InfoText.text = "purchase from server success! " + strProduct;
         if (strProduct.Contains("gold_pack_02")) {
            GoldFeedback.ShowGoldFeedback(5, InappFeedbackUI.InfoText.GetComponent<RectTransform>(), 100);
         } else if (strProduct.Contains("gold_pack_03")) {
            GoldFeedback.ShowGoldFeedback(15, InappFeedbackUI.InfoText.GetComponent<RectTransform>(), 100);
         } else if (strProduct.Contains("gold_pack_04")) {
            GoldFeedback.ShowGoldFeedback(14, InappFeedbackUI.InfoText.GetComponent<RectTransform>(), 250);
         } else if (strProduct.Contains("gold_pack_05")) {
            GoldFeedback.ShowGoldFeedback(16, InappFeedbackUI.InfoText.GetComponent<RectTransform>(), 500);
         } else if (strProduct.Contains("gold_pack_06")) {
            GoldFeedback.ShowGoldFeedback(20, InappFeedbackUI.InfoText.GetComponent<RectTransform>(), 1000);
         } else if (strProduct.Contains("starter_pack")) {
            GoldFeedback.ShowGoldFeedback(10, InappFeedbackUI.InfoText.GetComponent<RectTransform>(), 20);
            GoldFeedback.ShowPotFeedback(3, InappFeedbackUI.InfoText.GetComponent<RectTransform>(), "growth");
            GoldFeedback.ShowPotFeedback(1, InappFeedbackUI.InfoText.GetComponent<RectTransform>(), "chan");
            GoldFeedback.ShowPotFeedback(1, InappFeedbackUI.InfoText.GetComponent<RectTransform>(), "power");
         } else if (strProduct.Contains("potions_pack")) {
            GoldFeedback.ShowPotFeedback(5, InappFeedbackUI.InfoText.GetComponent<RectTransform>(), "growth");
            GoldFeedback.ShowPotFeedback(5, InappFeedbackUI.InfoText.GetComponent<RectTransform>(), "chan");
            GoldFeedback.ShowPotFeedback(5, InappFeedbackUI.InfoText.GetComponent<RectTransform>(), "power");
         }
      }
   }

   [Serializable]
   public class ShopItemInfo {
      public string name;
      public int ID;
      public bool IsInApp;
      public string ProductName;
      public string ProductFakePrice;
      public Sprite Icon;
      public int GoldCost;
      public int GoldInAppAmount;
      public int BonusAmount;
   }

   public ShopItemInfo[] ShopItemsInfos;
   private Dictionary<int, ShopItemInfo> m_kShopItemInfos = new Dictionary<int, ShopItemInfo>();
   private void InitShopItemInfos() {
      for (int i = 0; i < ShopItemsInfos.Length; i++) {
         m_kShopItemInfos.Add(ShopItemsInfos[i].ID, ShopItemsInfos[i]);
      }
   }

   public ShopItemInfo GetShopItemInfo(int id) {
      ShopItemInfo pInfo = null;
      m_kShopItemInfos.TryGetValue(id, out pInfo);
      return pInfo;
   }

   public void OnWaitingPopupClick() {
      if (waitingPopupClosesOnClick) {
         WaitingPopup.SetActive(false);
      }
   }

   private bool waitingPopupClosesOnClick = false;
   [SerializeField] private GameObject WaitingPopup;
   [SerializeField] private GameObject WaitingPopupWheel;
   [SerializeField] private Text WaitingPopupText;
   public void ShowWaitingPopup(string strInfo, bool enableClickToExit, bool showWheel, bool showText) {
      WaitingPopup.SetActive(false);
      WaitingPopup.SetActive(true);
      WaitingPopup.GetComponent<DeactivateAfter>().Init(1.5f);
      WaitingPopupWheel.SetActive(showWheel);
      waitingPopupClosesOnClick = enableClickToExit;
      WaitingPopupText.text = strInfo;
      WaitingPopupText.gameObject.SetActive(false);
      WaitingPopupText.gameObject.SetActive(showText);
   }

   private string m_strProductRequested = string.Empty;
   private bool waitingForSoftPurchaseResponse = false;

   bool wasPot = false;
   public RectTransform PotXpPos;
   public RectTransform PotHpPos;
   public RectTransform PotPowPos;


   public void SoftPurchaseRequest(string strProduct) {
      if (waitingForSoftPurchaseResponse) {
         return;
      }

      wasPot = strProduct.Contains("Pot");
      m_strProductRequested = strProduct;
      ShowWaitingPopup("purchasing...", false, false, false);
      m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.SOFT_PURCHASE, m_pClient.ID + "_" + strProduct));
   }

   public Queue<UISkillItem> ClickedSkillItemQueue = new Queue<UISkillItem>();
   public bool RequestedSkill { get; set; }

   private void OnSoftPurchase(MsgPacket kData) {
      if (kData.ClientID() != m_pClient.ID) {
         return;
      }

      int isValidPurchase = kData.GetInt(1);
      int newAmount = kData.GetInt(2);

      waitingForSoftPurchaseResponse = false;
      if (isValidPurchase == 0) {
         ShowWaitingPopup("not enough gold!", true, false, true);
         if (RequestedSkill) {
            UISkillItem item = ClickedSkillItemQueue.Dequeue();
            if (item != null) {
               item.OnSkillPurchaseFail();
            }
         }
      } else if (isValidPurchase == 1) {
         WaitingPopup.SetActive(false);
         Debug.LogWarning("purchase success! " + m_strProductRequested);
         if (RequestedSkill) {
            UISkillItem item = ClickedSkillItemQueue.Dequeue();
            if (item != null) {
               item.OnSkillPurchaseSuccess();
            }
         }

         if (wasPot) {
            GooglePlayServices.AchievementCompleted("achievement_shopper");
            PlayerData.Gold = newAmount;

            if (m_strProductRequested.Contains("Xp")) {
               GoldFeedback.ShowPotFeedback(1, PotXpPos, "growth");
            } else if (m_strProductRequested.Contains("Hp")) {
               GoldFeedback.ShowPotFeedback(1, PotHpPos, "chan");
            } else if (m_strProductRequested.Contains("Pw")) {
               GoldFeedback.ShowPotFeedback(1, PotPowPos, "power");
            }
         }

         MainMenu.UpdateGold(newAmount, false);

      }

      wasPot = false;
      RequestedSkill = false;
   }

   void OnSurpriseChestPurchased() {
      Debug.LogWarning("OnSurpriseChestPurchased");
      PlayerData.SurpriseChests++;
      MainMenu.RefreshUserData();
      SpinRequest(false);
   }

   public void SpinRequestClick() {
      m_eCurrentRequestedVideoRewardType = VideoWatchRewardsTypes.SurpriseChest;
      Instance.ShowRewardedAd();
   }

   private bool waitingForSpinResponse = false;
   bool wasFreeSpin = false;
   public void SpinRequest(bool bFree) {
      if (waitingForSpinResponse) {
         return;
      }
      waitingForSpinResponse = true;

      if (!bFree && PlayerData.SurpriseChests <= 0) {
         WoW_InAppManager.Instance.PurchaseProduct("surprise_chest", OnSurpriseChestPurchased);
         waitingForSpinResponse = false;
         return;
      }

      wasFreeSpin = bFree;

      ShowWaitingPopup("spin request ...", false, false, false);
      int free = bFree ? 1 : 0;
      m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.SPIN_AND_WIN, m_pClient.ID + "_" + (free)));
   }

   void OnSpinRequest(MsgPacket kData) {
      if (kData.ClientID() != m_pClient.ID) {
         return;
      }

      waitingForSpinResponse = false;
      string result = kData.GetField(1);

      if (result.Contains("fail")) {
         ShowWaitingPopup("request failed!", true, false, true);
      } else if (result.Contains("full")) {
         ShowWaitingPopup("inventory is full!\n sell something!", true, false, true); 
      } else {
         ShowWaitingPopup("!!! YAY !!! \n" + result, true, false, true);         
         UIDebug.Log("spin result = " + result);
         Debug.Log("spin result = " + result);

         if (wasFreeSpin) {
            PlayerData.DailyRewardAvailable = false;
         } else {
            PlayerData.SurpriseChests--;
         }

         MainMenu.RefreshUserData();
         
         ShowMenu<UIChestOpen>();
         ChestOpenMenu.Setup(result);
      }

      ChestUI.gameObject.SetActive(false);

      wasFreeSpin = false;
   }

   public static int USERS_ONLINE_TOTAL = 0;
   public static int USERS_ONLINE_PRACTICE = 0;
   public static int USERS_ONLINE_DUEL = 0;
   public static int USERS_ONLINE_DEATHMATCH = 0;

   float requestUsersOnlineTimer = 0;
   const float USERS_ONLINE_REQUEST_TIMEOUT = 15;
   private void UpdateRequestUsersOnline() {
      if (ThePlayer == null) {
         return;
      }

      if (ThePlayer.IsPlaying) {
         return;
      }

      if (Time.time - requestUsersOnlineTimer > USERS_ONLINE_REQUEST_TIMEOUT) {
         RequestUsersOnlineInfo();
      }
   }

   private void RequestUsersOnlineInfo() {
      if (Time.time - requestUsersOnlineTimer < USERS_ONLINE_REQUEST_TIMEOUT) {
         return;
      }

      requestUsersOnlineTimer = Time.time;

      m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.USERS_ONLINE_INFO, m_pClient.ID + string.Empty));
   }
   private void OnUserOnlineInfo(MsgPacket kData) {
      if (kData.ClientID() != m_pClient.ID) {
         return;
      }

      USERS_ONLINE_TOTAL = kData.GetInt(1);
      USERS_ONLINE_PRACTICE = kData.GetInt(2);
      USERS_ONLINE_DUEL = kData.GetInt(3);
      USERS_ONLINE_DEATHMATCH = kData.GetInt(4);
   }

   private bool waitingForFreeGoldResponse = false;
   bool waitingForVideoAd = false;
   VideoWatchRewardsTypes m_eCurrentRequestedVideoRewardType = GameManager.VideoWatchRewardsTypes.None;
   public enum VideoWatchRewardsTypes {
      None,
      FreeGold,
      SurpriseChest
   }

   public void CheckFriendMatch(string strToken) {
      if (MainMenu.IsFindingMatchFriendActive() && m_strFriendRequestedOrAccepted == strToken) {
         MainMenu.HideFindingMatchFriend();
         ShowNoticePopup("CANCELED", "match was canceled or user is not available to play", NoticePopup.ErrorColor);
      }
   }

   public void SendFriendStatusRequest(string strToken) {
      if (m_pClient == null) {
         return;
      }

      if (!m_pClient.IsConnected) {
         return;
      }

      m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.FRIEND_STATUS, (m_pClient.ID + "_" + strToken)));
   }

   private void OnFriendsStatus(MsgPacket kData) {
      if (kData.ClientID() != m_pClient.ID) {
         return;
      }

      FriendsManager.Instance.UpdateFriendInfo(kData);
   }

   public void RequestFriendMatch(FriendData pFriend) {
      MainMenu.ShowFindingMatchFriend(pFriend);
      m_strFriendRequestedOrAccepted = pFriend.FriendToken;
      m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.FRIEND_MATCH_REQUEST, (m_pClient.ID + "_" + pFriend.FriendToken + "_" + GameManager.Instance.ThePlayer.HeroClass)));
   }

   void OnFriendMatchRequest(MsgPacket kData) {
      string strToken = kData.GetField(1);
      FriendData pRequester = FriendsManager.Instance.GetFriend(strToken);

      if (pRequester == null) {
         if (FriendsManager.Instance.GetFriendsCount() < FriendsManager.MAX_FRIENDS) {
            pRequester = FriendsManager.Instance.AddNewFriend(strToken);
         } else {
            if (m_pClient != null) {
               m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.FRIEND_MATCH_REQUEST_DECLINE, (m_pClient.ID + "_" + strToken + "_" + GameManager.FRIEND_TOKEN)));
            }
            return;
         }
      }

      if (pRequester == null) {
         Debug.LogError("problems with friend request");
         return;
      }

      Debug.Log("OnFriendMatchRequest " + strToken);
      FriendsManager.Instance.PushMatchRequest(pRequester);
      GameManager.Instance.FriendsPanel.RefreshItems();
   }

   public void ShowFriendMatchPopup(FriendData pRequester) {
      FriendMatchPopup.gameObject.SetActive(false);
      FriendMatchPopup.gameObject.SetActive(true);

      m_strFriendRequestedOrAccepted = pRequester.FriendToken;
      FriendMatchPopup.Setup(pRequester);

      GameAudioManager.Instance.PlaySound("achi_complete", false);
   }

   public void SendFriendMatchAccept(FriendData pRequester) {
      m_strFriendRequestedOrAccepted = pRequester.FriendToken;
      MainMenu.ShowFindingMatchFriend(pRequester);

      Debug.Log("SendFriendMatchAccept");

      m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.FRIEND_MATCH_REQUEST_ACCEPT, (m_pClient.ID + "_" + pRequester.FriendToken + "_" + GameManager.FRIEND_TOKEN + "_" + GameManager.Instance.ThePlayer.HeroClass)));
   }
   public void SendFriendMatchDecline(FriendData pRequester) {
      Debug.Log("SendFriendMatchDecline");
      m_strFriendRequestedOrAccepted = string.Empty;
      gameplayStarted = false;

      if (pRequester == null) {
         return;
      }
      if (m_pClient != null) {
         m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.FRIEND_MATCH_REQUEST_DECLINE, (m_pClient.ID + "_" + pRequester.FriendToken + "_" + GameManager.FRIEND_TOKEN)));
      }
   }

   private string m_strFriendRequestedOrAccepted = string.Empty;
   private void OnFriendMatchRequestAccepted(MsgPacket kData) {
      if (m_pClient.ID != kData.ClientID()) {
         return;
      }

      string strToken = kData.GetField(1);
      FriendData pAccepter = FriendsManager.Instance.GetFriend(strToken);

      if (pAccepter != null && pAccepter.FriendToken == m_strFriendRequestedOrAccepted && MainMenu.IsFindingMatchFriendActive()) {
         Debug.Log(pAccepter.Nickname + " accepted your invitation!");
         MainMenu.AcceptedInvitation.SetActive(false);
         MainMenu.AcceptedInvitation.SetActive(true);
      }
   }

   void OnFriendMatchDeclined(MsgPacket kData) {
      Debug.Log("-------- OnFriendMatchDeclined " + kData);
      Debug.Log("current waiting friend is " + m_strFriendRequestedOrAccepted);

      if (m_pClient.ID != kData.ClientID()) {
         return;
      }

      if (ThePlayer.IsPlaying) {
         return;
      }

      string strWhoDeclined = kData.GetField(1);
      FriendData pFriend = FriendsManager.Instance.GetFriend(strWhoDeclined);

      if (strWhoDeclined != m_strFriendRequestedOrAccepted) {
         FriendsManager.Instance.AddDeclinedMatch(strWhoDeclined);
         Debug.Log("user declined is different from accepted or reqeusted .. ignoring ...");
         return;
      }

      if (MainMenu.IsFindingMatchFriendActive() || (FriendMatchPopup.gameObject.activeSelf && FriendMatchPopup.GetRequesterToken() == strWhoDeclined)) {
         if (FriendMatchPopup.gameObject.activeSelf) {
            FriendMatchPopup.gameObject.SetActive(false);
         }

         if (pFriend != null && pFriend.Nickname != null) {
            ShowNoticePopup("CANCELED", pFriend.Nickname + " canceled the match or is not available to play", NoticePopup.ErrorColor);
         } else {
            ShowNoticePopup("OFFLINE", "player is unavailable at the moment", NoticePopup.ErrorColor);
         }


         MainMenu.HideFindingMatchFriend();
         gameplayStarted = false;
         m_strFriendRequestedOrAccepted = string.Empty;
      }
   }

   public void RequestLeaderboardsDelayed() {
      StartCoroutine(RequestDelayed());
   }

   IEnumerator RequestDelayed() {
      yield return new WaitForSeconds(0.5f);

      Debug.LogError("dio cane request di nuovo!");

      RequestLeaderboardsData();
   }

   public void RequestLeaderboardsData() {
      if (m_pClient == null) {
         return;
      }

      if (!m_pClient.IsConnected) {
         return;
      }

      Debug.Log("RequestLeaderboardsData");
      m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.LEADERBOARDS, m_pClient.ID + string.Empty));
   }

   private void OnLeaderboardsData(MsgPacket kData) {
      if (m_pClient == null) {
         return;
      }

      if (!m_pClient.IsConnected) {
         return;
      }

      if (kData.ClientID() != m_pClient.ID) {
         return;
      }

      Debug.Log("OnLeaderboardsData ----> " + kData);
      string strDataPacket = kData.GetField(1);
      string[] strDatas = strDataPacket.Split(new char[] { '$' });

      LeaderboardsPanel.SetupLeaderboardItems(strDatas);
   }

   public void SendWatchingAchievementMenu() {
      if (waitingForSoftPurchaseResponse) {
         return;
      }

      if (m_pClient == null) {
         return;
      }

      if (!m_pClient.IsConnected) {
         return;
      }

      UIDebug.Log("SendWatchingAchievementMenu to server...");
      m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.WATCH_ACHIEVEMENTS, m_pClient.ID + string.Empty));
   }

   public void ShowUnlockedMultiplayer() {
   }

   void GooglePlayTest() {
      string strGoogleID = "googletest22";
      m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.GPSTOKEN, m_pClient.ID + "_" + strGoogleID));
   }

   public bool OnGooglePlayDataReceived(string strGoogleID) {
      if (m_pClient == null) {
         return false;
      }

      if (!m_pClient.IsConnected) {
         return false;
      }

      Debug.Log("OnGooglePlayDataReceived - strGoogleID = " + strGoogleID);
      m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.GPSTOKEN, m_pClient.ID + "_" + strGoogleID));
      return true;
   }

   void OnGoogleData(MsgPacket kData) {
      Debug.Log("OnGoogleData");
      string strDataPacket = kData.GetField(1);
      string strStoredNickname = kData.GetField(2);

      GameManager.UDID = strDataPacket;
      PlayerPrefs.SetString("UDID", GameManager.UDID);
      SetNickname(strStoredNickname);
      MainMenu.NicknameInput.text = strStoredNickname;
      Disconnect();
   }

   private void ParseQuests(string strQuests) {
      string[] aQuests = strQuests.Split(new char[] { '-' });
      Debug.LogError("QUESTS : " + strQuests);
      for (int i = 0; i < aQuests.Length; i++) {
         string strQuest = aQuests[i];
         if (string.IsNullOrEmpty(strQuest)) {
            continue;
         }

         string[] aFields = strQuest.Split(new char[] { '=' });
         string strID = aFields[0];
         int iProgress = int.Parse(aFields[1]);
         int iStatus = int.Parse(aFields[2]);
         m_aCurrentQuests[i].Progress = iProgress;
         m_aCurrentQuests[i].Status = iStatus;
         m_aCurrentQuests[i].Data = GetQuestData(strID);
      }
   }

   private void OnQuestRefresh(MsgPacket kData) {
      if (m_pClient == null) {
         return;
      }

      if (!m_pClient.IsConnected) {
         return;
      }

      if (kData.ClientID() != m_pClient.ID) {
         return;
      }

      Debug.Log("OnQuestRefresh ----> " + kData);
      string strDataPacket = kData.GetField(1);
      int iSecondsLeft = kData.GetInt(2);

      ParseQuests(strDataPacket);
      PlayerData.QuestsSecondsLeft = iSecondsLeft;

      if (GameManager.Instance.QuestsPanel.gameObject.activeSelf) {
         GameManager.Instance.QuestsPanel.OnShow();
      }
   }

   public void RequestQuestsRefresh() {
      Debug.Log("RequestQuestsRefresh");

      if (m_pClient == null) {
         return;
      }

      if (!m_pClient.IsConnected) {
         return;
      }

      m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.QUEST_REFRESH, m_pClient.ID + string.Empty));
   }

   private void OnQuestCompleted(MsgPacket kData) {
      Debug.Log("OnQuestCompleted " + kData);
      if (kData.ClientID() != m_pClient.ID) {
         return;
      }

      string strQuestID = kData.GetField(1);
      QuestsPanel.OnQuestCompleted(strQuestID);
   }
   public void SendQuestComplete(string strQuestID) {
      Debug.Log("SendQuestComplete " + strQuestID);
      if (m_pClient == null) {
         return;
      }

      if (!m_pClient.IsConnected) {
         return;
      }

      m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.QUEST_COMPLETE, m_pClient.ID + "_" + strQuestID));
   }

   private void OnQuestSpecialReward(MsgPacket kData) {
      Debug.Log(">>>> OnQuestSpecialReward " + kData);

      if (kData.ClientID() != m_pClient.ID) {
         return;
      }

      PlayerData.QuestPoints = 0;
      int iRetVal = kData.GetInt(1);
      if (iRetVal == 1) {
         QuestsPanel.OnSpecialRewardCollected();
      }
   }
   public void RequestSpecialReward() {
      Debug.Log("RequestSpecialReward ...");
      if (m_pClient == null) {
         return;
      }

      if (!m_pClient.IsConnected) {
         return;
      }

      m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.QUEST_SPECIAL_REWARD, m_pClient.ID + string.Empty));
   }

   public void ShowNoticePopup(string strTitle, string strDesc, Color kTitleColor) {
      NoticePopup.gameObject.SetActive(false);
      NoticePopup.gameObject.SetActive(true);
      GameAudioManager.Instance.PlaySound("fizzle_02", 0.8f);
      NoticePopup.Setup(strTitle, strDesc, kTitleColor);
   }

   public void FreeGoldRequestClick() {
      if (!PlayerData.FreeGoldAvailable) {
         ShowWaitingPopup("next in " + UIFreeGoldButton.RemainingTimerString, true, false, true);
         return;
      }

      m_eCurrentRequestedVideoRewardType = GameManager.VideoWatchRewardsTypes.FreeGold;
      ShowRewardedAd();
   }

   private void FreeGoldRequest() {
      if (waitingForFreeGoldResponse) {
         return;
      }
      waitingForFreeGoldResponse = true;

      ShowWaitingPopup("free gold request ...", false, false, false);
      m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.FREE_GOLD, m_pClient.ID + string.Empty));
   }

   private void OnFreeGoldRequest(MsgPacket kData) {
      if (kData.ClientID() != m_pClient.ID) {
         return;
      }

      waitingForFreeGoldResponse = false;
      string result = kData.GetField(1);

      if (result.Contains("fail")) {
         ShowWaitingPopup("request failed!", true, false, true);
      } else {
         int iGoldAmount = int.Parse(result);
         int iTime = kData.GetInt(2);
         PlayerData.FreeGoldSecondsLeft = iTime;
         ShopPanel.FreeGoldButton.UpdateTimerText(PlayerData.FreeGoldSecondsLeft);

         ShowWaitingPopup("!!! YAY !!! \n" + result, true, false, true);
         UIDebug.Log("FREE GOLD result = " + result);
         Debug.Log("FREE GOLD result = " + result);

         if (iGoldAmount <= 10) {
            GoldFeedback.ShowGoldFeedback(iGoldAmount, ShopPanel.FreeGoldButton.GetComponent<RectTransform>(), 1);
         } else {
            GoldFeedback.ShowGoldFeedback(iGoldAmount / 5, ShopPanel.FreeGoldButton.GetComponent<RectTransform>(), 5);
         }

         MainMenu.RefreshUserData();
      }
   }

   private Hero GetTeammateOf(Hero pHero) {
      for (int i = 0; i < m_kHeroes.Count; i++) {
         Hero hero = m_kHeroes[i];
         if (hero != null && hero.GetTeam() == pHero.GetTeam() && pHero != hero) {
            return hero;
         }
      }

      return null;
   }

   private bool CanSeeBase(Hero pHero) {
      if (pHero == null) {
         return false;
      }

      Vector3 vBasePos = pHero.GetTeam() == Hero.PlayerTeams.Blue ? m_pFlagBaseBlue.transform.position : m_pFlagBaseRed.transform.position;
      RaycastHit hit;
      Vector3 vDir = (vBasePos - pHero.transform.position).normalized;
      Debug.DrawRay(pHero.transform.position, vDir * 10.0f, Color.magenta, 2.0f);
      if (Physics.Raycast(pHero.transform.position, vDir * 10.0f, out hit, 10.0f, Instance.HeroAndObjectsMask)) {
         return hit.collider.GetComponent<FlagBase>() != null;
      }

      return false;
   }

   private bool CanSeeFlag(Hero pHero) {
      if (pHero == null) {
         return false;
      }

      RaycastHit hit;
      Vector3 vDir = (CenterFlag.transform.position - pHero.transform.position).normalized;
      Debug.DrawRay(pHero.transform.position, vDir * 10.0f, Color.magenta, 2.0f);
      if (Physics.Raycast(pHero.transform.position, vDir * 10.0f, out hit, 10.0f, Instance.HeroAndObjectsMask)) {
         return hit.collider.GetComponent<Flag>() != null;
      }

      return false;
   }

   private Hero GetEnemyFlagCarrierOf(Hero pHero) {
      for (int i = 0; i < m_kHeroes.Count; i++) {
         Hero hero = m_kHeroes[i];
         if (hero != null && hero.HasFlag && hero.GetTeam() != pHero.GetTeam() && pHero != hero) {
            return hero;
         }
      }

      return null;
   }

   public Vector3 FindNearestMoveBotPosition(Hero pBot, bool fixingPos = false) {
      Vector3 vDestination = pBot.transform.position;
      if (!fixingPos) {
         if (pBot.GetTarget() != null && Vector3.Distance(pBot.transform.position, pBot.GetTarget().transform.position) > 8.0f) {
            vDestination = pBot.GetTarget().transform.position;
         }
      } else {
         vDestination = pBot.transform.position;
      }

      float fMinDistance = 1.0f;
      float fSearchRadius = 5.0f;

      if (m_eCurrentGameplay == GameplayTypes.WARSONG && !fixingPos) {
         Hero pTeammate = GetTeammateOf(pBot);
         if (!pBot.HasFlag) {
            if (ThePlayer.HasFlag) {
               vDestination = ThePlayer.transform.position;
               if (pBot.GetTeam() != ThePlayer.GetTeam()) {
                  pBot.SetTarget(ThePlayer);
               }
            } else {
               Hero pFlagCarrier = GetEnemyFlagCarrierOf(pBot);
               if (pFlagCarrier != null) {
                  pBot.SearchingForFlag = false;
                  pBot.SetTarget(pFlagCarrier);
               }

               if (pTeammate != null && !pTeammate.HasFlag) {
                  if (UnityEngine.Random.Range(0, 3) == 0) {
                     pBot.SearchingForFlag = true;
                     vDestination = CenterFlag.transform.position;
                  } else if (pBot.GetTarget() != null) {
                     vDestination = pBot.GetTarget().transform.position;
                  }

                  if (CanSeeFlag(pBot)) {
                     return new Vector3(CenterFlag.transform.position.x, pBot.transform.position.y, CenterFlag.transform.position.z);
                  }
               } else if (pBot.GetTarget() != null) {
                  vDestination = pBot.GetTarget().transform.position;
               }
            }
         } else {
            Debug.LogError(pBot.Nickname + " wanna cap flag...");
            vDestination = pBot.GetTeam() == Hero.PlayerTeams.Blue ? m_pFlagBaseBlue.transform.position : m_pFlagBaseRed.transform.position;
            if (CanSeeBase(pBot)) {
               return new Vector3(vDestination.x, pBot.transform.position.y, vDestination.z);
            }
         }
      }

      Collider[] aCandidates = Physics.OverlapSphere(pBot.transform.position, fSearchRadius, BotsPosLayer);
      if (aCandidates.Length <= 0) {
         return pBot.transform.position;
      }

      float fBestDistance = 999.0f;
      Collider pBest = null;
      for (int i = 0; i < aCandidates.Length; i++) {
         Collider pCandidate = aCandidates[i];
         float fDist = Vector3.Distance(vDestination, pCandidate.transform.position);
         if (fDist > fMinDistance && fDist < fBestDistance && pBot.GetLastChosenBotPos() != pCandidate) {
            fBestDistance = fDist;
            pBest = pCandidate;
            pBot.SetLastChosenBotPos(pCandidate);
         }
      }

      if (pBest == null) {
         return pBot.transform.position;
      }

      return new Vector3(pBest.transform.position.x + UnityEngine.Random.Range(-0.5f, 0.5f), pBot.transform.position.y, pBest.transform.position.z + UnityEngine.Random.Range(-0.5f, 0.5f));
   }

   public bool StarterPackTriggered { get; set; }

   IEnumerator ShowStarterPackCo() {
      StarterPackTriggered = true;
      yield return new WaitForSeconds(0.65f);

      while (IsAnyOverlayOpen()) {
         yield return new WaitForEndOfFrame();
      }

      while (ThePlayer.IsPlaying) {
         yield return new WaitForEndOfFrame();
      }

      while (MainMenu.IsFindingMatchActive()) {
         yield return new WaitForEndOfFrame();
      }

      ShowStarterPackInternal();
      StarterPackTriggered = false;
   }

   private void ShowStarterPackInternal() {
      if (PlayerPrefs.GetInt("StarterPackShownForSession", 0) > 0) {
         Debug.LogError("starter pack already shown in this session");
         return;
      }

      int iShownCount = PlayerPrefs.GetInt("StarterPackShown", 0);
      if (iShownCount > 5) {
         Debug.LogError("starter pack shown already 5 times");
         return;
      }

      Debug.LogError("showing starter pack");
      PlayerPrefs.SetInt("StarterPackShown", iShownCount + 1);
      PlayerPrefs.SetInt("StarterPackShownForSession", 1);
      PlayerPrefs.Save();

      StarterPackUI.gameObject.SetActive(false);
      StarterPackUI.gameObject.SetActive(true);
      GameAudioManager.Instance.PlaySound("artifact_unlock", false);
   }

   public void ShowStarterPack() {
      StartCoroutine(ShowStarterPackCo());
   }

   public void ShowUnlockedPotions() {
      // Shown over the main menu once the player's data is in: an earlier call waits for the menu's own refresh.
      if (!playerDataReceived || !MainMenu.gameObject.activeSelf) {
         return;
      }

      PlayerPrefs.SetInt("UnlockedPotionsShown", 1);
      PlayerPrefs.Save();

      UnlockedUI.gameObject.SetActive(false);
      UnlockedUI.gameObject.SetActive(true);
      GameAudioManager.Instance.PlaySound("artifact_unlock", false);
      UnlockedUI.SetupUnlockedPotions();
   }

   public void ShowUnlockedSkill(Skill pSkill) {
      if (HaveShownUnlockedSkillUI(pSkill)) {
         Debug.LogWarning("ShowUnlockedSkill ---> already shown");
         return;
      }

      PlayerPrefs.SetInt("shown" + pSkill.SkillType, 1);
      PlayerPrefs.Save();

      UnlockedUI.gameObject.SetActive(false);
      UnlockedUI.gameObject.SetActive(true);
      GameAudioManager.Instance.PlaySound("artifact_unlock", false);
      UnlockedUI.SetupUnlockedSkill(pSkill);
   }

   public bool HaveShownUnlockedSkillUI(Skill pSkill) {
      return PlayerPrefs.GetInt("shown" + pSkill.SkillType, 0) > 0;
   }

   public bool CanAfford(int iCost) {
      Debug.Log("CanAfford " + iCost + " have (" + PlayerData.Gold + ")");
      return PlayerData.Gold >= iCost;
   }

   public Hero GetRandomOpponentOf(Hero pHero) {
      if (pHero.IsBot) {
         if (m_eCurrentGameplay == GameplayTypes.DUEL || m_eCurrentGameplay == GameplayTypes.PRACTICE) {
            pHero.SetTarget(ThePlayer);
            return ThePlayer;
         }
      }

      List<Hero> pOpponents = new List<Hero>();
      if (Hero.IsEnemyOf(pHero, Instance.ThePlayer) && Instance.ThePlayer != pHero) {
         pOpponents.Add(Instance.ThePlayer);
      }

      for (int i = 0; i < m_kHeroes.Count; i++) {
         Hero hero = m_kHeroes[i];
         if (hero == null) {
            continue;
         }

         Debug.Log(hero.Nickname);
         if (hero.IsDead()) {
            continue;
         }

         if (Hero.IsEnemyOf(pHero, hero) && hero != pHero) {
            Debug.LogError(pHero.Nickname + "target chosen >>>>>>>>>>>>> " + hero.Nickname);
            pOpponents.Add(hero);
         }
      }

      if (pOpponents.Count <= 0) {
         return null;
      }

      return GameUtils.Random<Hero>(pOpponents);
   }

   public Hero GetRandomOpponent() {
      for (int i = 0; i < m_kHeroes.Count; i++) {
         if (m_kHeroes[i] != null && m_kHeroes[i].PlayerType == Hero.PlayerTypes.Enemy) {
            return m_kHeroes[i];
         }
      }

      return null;
   }

   public void ShowRewardedAd() {
      if (waitingForVideoAd) {
         return;
      }

      if (Advertisement.IsReady("rewardedVideo")) {
         waitingForVideoAd = true;
         GameClient.AvoidDisconnection = true;
         SendPurchaseStarted();
         ShowOptions kOptions = new ShowOptions { resultCallback = HandleShowResult };
         Advertisement.Show("rewardedVideo", kOptions);
      }
   }

   private void HandleShowResult(ShowResult result) {
      GameClient.AvoidDisconnection = false;
      SendPurchaseAborted();
      waitingForVideoAd = false;

      switch (result) {
         case ShowResult.Finished:
            Debug.Log("The ad was successfully shown.");
            if (m_eCurrentRequestedVideoRewardType == VideoWatchRewardsTypes.SurpriseChest) {
               SpinRequest(true);
            } else if (m_eCurrentRequestedVideoRewardType == VideoWatchRewardsTypes.FreeGold) {
               FreeGoldRequest();
            }
            break;
         case ShowResult.Skipped:
            Debug.Log("The ad was skipped before reaching the end.");
            break;
         case ShowResult.Failed:
            Debug.LogError("The ad failed to be shown.");
            break;
      }

      ChestUI.gameObject.SetActive(false);
      m_eCurrentRequestedVideoRewardType = VideoWatchRewardsTypes.None;
   }

   private bool finishedCoroutine = false;
   private Coroutine m_pMatchmakingCoroutine;

   public void RequestMatchClick(GameplayTypes eGameplay) {
      if (eGameplay == GameplayTypes.PRACTICE && MIN_LEVEL_FOR_PRACTICE > 0 && GetCurrentHeroClassData().Level >= MIN_LEVEL_FOR_PRACTICE) {
         ShowWaitingPopup("Requires Level < " + MIN_LEVEL_FOR_PRACTICE, true, false, true);
         return;
      }

      int iFee = PRACTICE_GOLD_FEE;
      if (eGameplay == GameplayTypes.DUEL) {
         iFee = DUEL_GOLD_FEE;
      } else if (eGameplay == GameplayTypes.DEATHMATCH) {
         iFee = DEATHMATCH_GOLD_FEE;
      } else if (eGameplay == GameplayTypes.WARSONG) {
         iFee = WARSONG_GOLD_FEE;
      }

      if (PlayerData.Gold < iFee) {
         Instance.ShowWaitingPopup("not enough gold!", true, false, true);
         return;
      }

      finishedCoroutine = false;
      if (m_pMatchmakingCoroutine != null) {
         StopCoroutine(m_pMatchmakingCoroutine);
      }

      ClosePanel(GameModePanel.gameObject);
      Debug.Log("RequestMatchClick " + eGameplay);
      MainMenu.ShowFindingMatch();
      ChangeEnvironment(eGameplay, Instance.GetCurrentMapName());
      m_pMatchmakingCoroutine = StartCoroutine(MatchmakingDelayed());
   }

   IEnumerator MatchmakingDelayed() {
      float fWait = 2.8f + UnityEngine.Random.Range(0.0f, 4.5f);
      if (m_eCurrentGameplay == GameplayTypes.PRACTICE) {
         fWait = 2.0f + UnityEngine.Random.Range(0.0f, 2.0f);
      } else if (m_eCurrentGameplay == GameplayTypes.DUEL) {
         fWait = 3.0f + UnityEngine.Random.Range(0.0f, 3.5f);
      } else if (m_eCurrentGameplay == GameplayTypes.DEATHMATCH) {
         fWait = 4.0f + UnityEngine.Random.Range(0.0f, 5.5f);
      } else if (m_eCurrentGameplay == GameplayTypes.WARSONG) {
         fWait = 4.0f + UnityEngine.Random.Range(0.0f, 5.5f);
      }

      yield return new WaitForSeconds(fWait);

      RequestMatch();
      finishedCoroutine = true;
   }

   public void OnLeaveClick() {
      LeaveMatch();
      if (m_pMatchmakingCoroutine != null) {
         StopCoroutine(m_pMatchmakingCoroutine);
      }

      GameAudioManager.Instance.PlaySound("click_close", 0.8f);
      m_pMatchmakingCoroutine = null;
      MainMenu.HideFindingMatch();
   }

   public void TargetNearestTarget() {
      if (ThePlayer == null) {
         return;
      }

      if (ThePlayer.IsDead()) {
         return;
      }

      Hero pNearest = null;
      float fMinDist = 999.0f;
      for (int i = 0; i < m_kHeroes.Count; i++) {
         Hero hero = m_kHeroes[i];
         if (hero == null) {
            continue;
         }

         if (hero.IsDead()) {
            continue;
         }

         if (Hero.IsAlliedWith(hero, ThePlayer)) {
            continue;
         }

         float fDist = Vector3.Distance(ThePlayer.transform.position, hero.transform.position);
         if (fDist < fMinDist) {
            pNearest = hero;
            fMinDist = fDist;
         }
      }

      if (pNearest != null) {
         ThePlayer.SetTarget(pNearest);
         GameHUD.ShowTarget(pNearest);
      }
   }

   public void CycleTarget() {
      if (ThePlayer == null) {
         return;
      }

      if (ThePlayer.IsDead()) {
         return;
      }

      Hero pCurrentTarget = ThePlayer.GetTarget();
      if (pCurrentTarget == null) {
         return;
      }

      Hero pNewTarget = null;
      for (int i = 0; i < m_kHeroes.Count; i++) {
         Hero hero = m_kHeroes[i];
         if (hero == null) {
            continue;
         }

         if (hero.IsDead()) {
            continue;
         }

         if (hero == pCurrentTarget) {
            continue;
         }

         if (Hero.IsAlliedWith(hero, ThePlayer)) {
            continue;
         }

         pNewTarget = hero;
      }

      if (pNewTarget != null) {
         ThePlayer.SetTarget(pNewTarget);
         GameHUD.ShowTarget(pNewTarget);
      }
   }

   public int GetEnemiesCount() {
      int iCount = 0;
      for (int i = 0; i < m_kHeroes.Count; i++) {
         Hero hero = m_kHeroes[i];
         if (hero == null) {
            continue;
         }

         if (Hero.IsEnemyOf(hero, ThePlayer)) {
            iCount++;
         }
      }

      return iCount;
   }

   public RankData GetRankDataFromRating(int iRating) {
      string strRank = "rk01";
      if (iRating > 50 && iRating <= 150) {
         strRank = "rk02";
      } else if (iRating > 150 && iRating <= 250) {
         strRank = "rk03";
      } else if (iRating > 250 && iRating <= 350) {
         strRank = "rk04";
      } else if (iRating > 350 && iRating <= 500) {
         strRank = "rk05";
      } else if (iRating > 500 && iRating <= 900) {
         strRank = "rk06";
      } else if (iRating > 900 && iRating <= 1600) {
         strRank = "rk07";
      } else if (iRating > 1600 && iRating <= 3000) {
         strRank = "rk08";
      } else if (iRating > 3000) {
         strRank = "rk09";
      }

      return GetRankData(strRank);
   }

   public RankData GetThePlayerRankData() {
      return GetRankDataFromRating(Instance.ThePlayer.PlayerRating);
   }

   public int GetCollectableQuestsCount() {
      int iCount = 0;
      for (int i = 0; i < m_aCurrentQuests.Length; i++) {
         if (m_aCurrentQuests[i].Status == 1) {
            iCount++;
         }
      }

      return iCount;
   }

   public void SendFlagTaken(int iWho) {
      if (m_pClient == null) {
         return;
      }

      if (!m_pClient.IsConnected) {
         return;
      }

      Debug.Log("SendFlagTaken");
      m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.FLAG_TAKEN, m_pClient.ID + "_" + iWho));
   }

   private void OnFlagTaken(MsgPacket kData) {
      int iWho = kData.GetInt(1);
      Hero pHero = GetHero(iWho);
      if (pHero != null) {
         Debug.Log("OnFlagTaken --> who? " + pHero.Nickname);
         CenterFlag.SetActive(false);
         pHero.HasFlag = true;

         Color kColor = pHero.GetTeam() == ThePlayer.GetTeam() ? FriendTextColor : EnemyTextColor;
         string strNotice = RichTextTag.AddRichTextTags(pHero.Nickname, new RichTextTag[] { RichTextTag.Color(kColor) }) + " picked up the flag!";
         GameHUD.ShowNoticeGlobal(strNotice);
         GameAudioManager.Instance.PlaySound("flag_taken", false);
      }
   }

   public void SendFlagCaptured(int iWho) {
      if (m_pClient == null) {
         return;
      }

      if (!m_pClient.IsConnected) {
         return;
      }

      Debug.Log("SendFlagCaptured");
      m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.FLAG_CAPTURED, m_pClient.ID + "_" + iWho));
   }

   private void OnFlagCaptured(MsgPacket kData) {
      int iWho = kData.GetInt(1);
      Hero pHero = GetHero(iWho);
      if (pHero != null) {
         Debug.Log("OnFlagCaptured --> who? " + pHero.Nickname);
         pHero.HasFlag = false;

         Vector3 vBasePos;
         if (pHero.GetTeam() == Hero.PlayerTeams.Blue) {
            vBasePos = m_pFlagBaseBlue.transform.position;
         } else {
            vBasePos = m_pFlagBaseRed.transform.position;
         }

         EffectsManager.Instance.AddEffect("FlagCaptureFx", vBasePos + Vector3.up * 0.5f);

         Color kColor = pHero.GetTeam() == ThePlayer.GetTeam() ? FriendTextColor : EnemyTextColor;
         string strNotice = RichTextTag.AddRichTextTags(pHero.Nickname, new RichTextTag[] { RichTextTag.Color(kColor) }) + " captured the flag!";
         GameHUD.ShowNoticeGlobal(strNotice);
         GameHUD.FlagCaptured(pHero);
         GameAudioManager.Instance.PlaySound("flag_captured", false);
      }
   }

   private void OnFlagDropped(MsgPacket kData) {
      int iWho = kData.GetInt(1);
      Hero pHero = GetHero(iWho);
      if (pHero != null) {
         Debug.Log("OnFlagDropped --> who? " + pHero.Nickname);
         pHero.HasFlag = false;

         Color kColor = pHero.GetTeam() == ThePlayer.GetTeam() ? FriendTextColor : EnemyTextColor;
         string strNotice = RichTextTag.AddRichTextTags(pHero.Nickname, new RichTextTag[] { RichTextTag.Color(kColor) }) + " lost the flag!";
         GameHUD.ShowNoticeGlobal(strNotice);
      }
   }

   private void OnFlagRespawn(MsgPacket kData) {
      Debug.Log("OnFlagRespawn !!!!");
      CenterFlag.SetActive(true);
      GameAudioManager.Instance.PlaySound("flag_respawn", 0.5f);

      string strNotice = RichTextTag.AddRichTextTags("Flag", new RichTextTag[] { RichTextTag.Color(FlagNoticeColor) }) + " has spawned";
      GameHUD.ShowNoticeGlobal(strNotice);
   }

   private float m_fAnalyticsTimer = 0.0f;
   public void SendClientAnalytics(string strKey, int iValue = 1) {
      if (Time.time - m_fAnalyticsTimer < 5.0f) {
         return;
      }

      string strValue = string.Empty;
      if (iValue > 1) {
         strValue = "_" + iValue;
      }

      m_fAnalyticsTimer = Time.time;
      m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.ANALYTICS, m_pClient.ID + "_" + strKey + strValue));
   }
}
