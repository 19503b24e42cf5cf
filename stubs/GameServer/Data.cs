// Stand-in for the game's server (the real one can't be had): its settings, its own skill rules, the game data
// it reads from Data/*.json (src/Data, copied next to the executable) and the player record it keeps by UDID.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace GameServer
{
    /// <summary>The server's numbers. Plain defaults; Program overrides any field with "--Name value".</summary>
    public class Settings
    {
        public string Host = "127.0.0.1";
        public int Port = 15150;                 // 0 = any free port (see Server.Port)
        public int RequiredClientVersion = 11;
        public HashSet<string> BannedUdids = new HashSet<string>();
        public string DataFolder = null;         // null = <AppContext.BaseDirectory>/Data
        public TextWriter Log = null;            // null = silent
        public int RandomSeed = 0;               // 0 = random
        public string InstanceName = "local";
        public string MapName = "MapForest01";

        public int StartGold = 100;
        public float GlobalCooldown = 1;
        public int FreeGoldAmount = 50;
        public int FreeGoldSeconds = 3600;
        public int DailyChestSeconds = 86400;
        public int PracticeFee = 0, DuelFee = 5, DeathmatchFee = 10, WarsongFee = 10;
        public int PracticeReward = 5, DuelReward = 20, DeathmatchReward = 30, WarsongReward = 30;
        public int PotCostXp = 10, PotCostHp = 10, PotCostPw = 10;
        public int MinLevelForPractice = 10, DuelRequiredMatches = 0, DeathmatchRequiredMatches = 0, WarsongRequiredMatches = 0;
        public int QuestSpecialRewardPoints = 30, QuestSpecialRewardAmount = 100, QuestRefreshSeconds = 86400;
        public int ExpNextRateBase = 50, BaseHp = 200, HpPerLevel = 10, PowerPerLevel = 2;
        public bool UnlockedWarlock = true, UnlockedSorcerer = true, UnlockedPotions = true;
        public int LevelToUnlockSkill3 = 3, LevelToUnlockSkill4 = 5, LevelToUnlockSkill5 = 7;
        public int SkillsUpgradeCost = 20, SkillsPowerAddPerLevel = 5, SkillsCdReductionPerLevel = 3;
        public int XpWin = 40, XpDraw = 25, XpLose = 20, RatingWin = 10, RatingLose = 5;

        public int MatchSeconds = 180;
        public int PointsToWin = 3;
        public int RespawnSeconds = 5;
        public int BonusSeconds = 20;
        public int SpeedBonusSeconds = 10;
        public int FlagRespawnSeconds = 5;
        public float ManaRegenSeconds = 1;
        public float BotFillSeconds = 1.5f;
        public float BotCastSeconds = 2.5f;
        public int BotPowerPercent = 70;
        public int DeathmatchPlayers = 3;
        public int WarsongTeamSize = 2;

        /// <summary>Applies "--Name value" pairs to the public fields (BannedUdids: comma-separated).</summary>
        public void Apply(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string name = args[i].TrimStart('-');
                string value = args[i + 1];
                FieldInfo f = typeof(Settings).GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (f == null)
                    throw new ArgumentException("unknown setting " + args[i]);
                if (f.FieldType == typeof(HashSet<string>))
                    f.SetValue(this, new HashSet<string>(value.Split(',', StringSplitOptions.RemoveEmptyEntries)));
                else if (f.FieldType != typeof(TextWriter))
                    f.SetValue(this, Convert.ChangeType(value, f.FieldType, CultureInfo.InvariantCulture));
            }
        }
    }

    /// <summary>What the server remembers of a player (by UDID), in memory only.</summary>
    public class PlayerRecord
    {
        public string Udid, Nickname = "Player", Motto = "", FriendToken = "";
        public int Class = 1;                    // last class (Hero.HeroClasses int)
        public int Gold, PotXp, PotHp, PotPw, Chests, Rating, GamesCompleted, QuestPoints;
        public int[] Level = { 1, 1, 1, 1, 1 }, Xp = new int[5];   // by class int
        public Dictionary<int, int> SkillLevels = new Dictionary<int, int>();
        public List<QuestState> Quests = new List<QuestState>();
        public DateTime QuestsExpire, FreeGoldNext, DailyChestNext;
    }

    public class QuestState
    {
        public string Id;
        public int Progress, Status;             // 0 in progress, 1 completed, 2 collected
    }

    /// <summary>A skill as the server treats it: the data file's flags plus the server's own numbers.</summary>
    class SkillInfo
    {
        public int Type;
        public string Name;
        public string CastType, ShotType = "None";
        public int Mana;
        public bool HasCooldown, NeedActivation, CastableInCC, CastableInPolyFear, NotUpgradable;
        public bool PowerByLevel = true, CdByLevel = true;
        // own rules: resolved by the server (else by the caster's client through SKILL_HIT), target kind
        // (E enemy, A ally or self, S self, X any hero, N none/optional), damage, heal/absorb/amount, cast seconds,
        // cooldown seconds, effect seconds
        public bool ServerResolved;
        public char Target;
        public int Damage, Heal, CastTime, Cooldown;
        public float Effect;

        public bool Timed { get { return CastType == "Cast" || CastType == "CastNoEndCast"; } }
    }

    class QuestInfo
    {
        public string Id, Text;
        public int Amount, Points, Gold;
    }

    class GameData
    {
        public const int SHAMAN = 0, WIZARD = 1, PRIEST = 2, WARLOCK = 3, SORCERER = 4;
        public static readonly string[] ClassNames = { "SHAMAN", "WIZARD", "PRIEST", "WARLOCK", "SORCERER" };
        public static readonly string[] SkillNames = {
            "FIREBOLT", "FROSTBOLT", "FREEZE", "FLAME_BLAST", "ICE_LANCE", "MAGIC_BARRIER", "BLAZING_SPEED", "FROST_NOVA",
            "SILENCE", "POLYMORPH", "THUNDERBOLT", "REJUVENATION", "TELEPORT", "ITEM_LIFE_POTION", "ITEM_MANA_VIAL",
            "ITEM_MEDALLION", "ENTANGLING_ROOTS", "FLASH_OF_LIGHT", "SHADOWBOLT", "MANA_DRAIN", "HEAL", "CHAOS_BOLT",
            "DRAIN_LIFE", "FEAR", "INCINERATE", "IMMOLATE", "MAGIC_MISSILE", "ARCANE_BLAST", "MIND_ROT", "INVISIBILITY",
            "TOTEM", "ICE_BARRIER", "HOLY_SHIELD", "INFERNAL_METEOR", "UNSTABLE_CHARGE", "RING_OF_FROST", "BOLT_OF_LIGHT" };
        public const int FIREBOLT = 0, FROSTBOLT = 1, FREEZE = 2, FLAME_BLAST = 3, ICE_LANCE = 4, MAGIC_BARRIER = 5,
            BLAZING_SPEED = 6, FROST_NOVA = 7, SILENCE = 8, POLYMORPH = 9, THUNDERBOLT = 10, ITEM_LIFE_POTION = 13,
            ITEM_MANA_VIAL = 14, ENTANGLING_ROOTS = 16, FLASH_OF_LIGHT = 17, MANA_DRAIN = 19, HEAL = 20, DRAIN_LIFE = 22,
            FEAR = 23, INCINERATE = 24, IMMOLATE = 25, MAGIC_MISSILE = 26, ARCANE_BLAST = 27, MIND_ROT = 28,
            INVISIBILITY = 29, ICE_BARRIER = 31, HOLY_SHIELD = 32, UNSTABLE_CHARGE = 34, RING_OF_FROST = 35, BOLT_OF_LIGHT = 36;

        public readonly Dictionary<int, SkillInfo> Skills = new Dictionary<int, SkillInfo>();
        public readonly int[][] ClassSkills = {    // HUD order (Hero.SetupClassSkillsSlots) unless classes.json says otherwise
            new[] { FIREBOLT, FLAME_BLAST, THUNDERBOLT, BLAZING_SPEED, ENTANGLING_ROOTS },
            new[] { FROSTBOLT, ICE_LANCE, RING_OF_FROST, POLYMORPH, ICE_BARRIER },
            new[] { BOLT_OF_LIGHT, 18, MANA_DRAIN, HEAL, HOLY_SHIELD },
            new[] { 21, IMMOLATE, INCINERATE, DRAIN_LIFE, FEAR },
            new[] { MAGIC_MISSILE, ARCANE_BLAST, UNSTABLE_CHARGE, MAGIC_BARRIER, INVISIBILITY } };
        public readonly List<QuestInfo> Quests = new List<QuestInfo>();

        GameData()
        {
            // skill, target, damage, heal/amount, cast s, cooldown s, effect s, cast type, mana
            // (skills.json overrides the cast type, mana and flags; its cast type decides who resolves the skill:
            // Cast and InstantRequireEndCast by the clients' SKILL_HIT, Instant by the server)
            R(FIREBOLT, 'E', 30, 0, 2, 0, 0, "Cast", 2);
            R(FROSTBOLT, 'E', 26, 0, 2, 0, 3, "Cast", 2);               // slows
            R(FREEZE, 'E', 0, 0, 0, 10, 3, "Instant", 2);
            R(FLAME_BLAST, 'E', 20, 0, 0, 10, 1.5f, "Instant", 2);       // stuns
            R(ICE_LANCE, 'E', 15, 0, 0, 6, 0, "InstantRequireEndCast", 1); // double on frozen
            R(MAGIC_BARRIER, 'S', 0, 80, 0, 20, 10, "Instant", 3);       // absorbs 80
            R(BLAZING_SPEED, 'S', 0, 0, 0, 15, 4, "Instant", 2);
            R(FROST_NOVA, 'N', 10, 0, 0, 0, 2, "InstantRequireEndCast", 0); // freezes
            R(SILENCE, 'E', 0, 0, 0, 15, 3, "Instant", 2);
            R(POLYMORPH, 'E', 0, 0, 0, 15, 4, "InstantRequireEndCast", 3);
            R(THUNDERBOLT, 'E', 45, 0, 0, 0, 0, "Instant", 3);           // needs activation (FIREBOLT hit)
            R(11, 'A', 0, 30, 0, 10, 0, "Instant", 2);                   // REJUVENATION
            R(12, 'S', 0, 0, 0, 15, 0, "Instant", 2);                    // TELEPORT
            R(ITEM_LIFE_POTION, 'S', 0, 30, 0, 0, 0, "Instant", 0);      // bonus: +30% HP
            R(ITEM_MANA_VIAL, 'S', 0, 10, 0, 0, 0, "Instant", 0);        // bonus: full mana
            R(15, 'S', 0, 0, 0, 0, 0, "Instant", 0);                     // ITEM_MEDALLION
            R(ENTANGLING_ROOTS, 'E', 10, 0, 0, 12, 3, "Instant", 3);     // roots
            R(FLASH_OF_LIGHT, 'A', 20, 20, 0, 6, 0, "InstantRequireEndCast", 2);
            R(18, 'E', 30, 0, 2, 0, 0, "Cast", 2);                      // SHADOWBOLT
            R(MANA_DRAIN, 'E', 5, 3, 0, 10, 0, "Instant", 1);            // moves 3 mana
            R(HEAL, 'A', 0, 50, 0, 8, 0, "Instant", 3);
            R(21, 'E', 40, 0, 2, 0, 0, "Cast", 3);                      // CHAOS_BOLT
            R(DRAIN_LIFE, 'E', 20, 0, 0, 10, 0, "Instant", 2);           // heals the caster as much
            R(FEAR, 'E', 0, 0, 0, 15, 3, "InstantRequireEndCast", 3);
            R(INCINERATE, 'E', 45, 0, 0, 0, 0, "Instant", 2);            // needs activation (IMMOLATE hit)
            R(IMMOLATE, 'E', 20, 0, 0, 8, 0, "Instant", 2);
            R(MAGIC_MISSILE, 'E', 12, 0, 1, 0, 0, "Cast", 2);           // two missiles a cast
            R(ARCANE_BLAST, 'E', 15, 8, 0, 4, 0, "Instant", 1);          // +8 per arcane charge, adds one
            R(MIND_ROT, 'E', 10, 2, 0, 10, 0, "Instant", 2);
            R(INVISIBILITY, 'S', 0, 0, 0, 25, 5, "Instant", 3);
            R(30, 'N', 0, 0, 0, 20, 0, "InstantRequireEndCast", 0);     // TOTEM (FROST_NOVA hits)
            R(ICE_BARRIER, 'S', 0, 60, 0, 25, 6, "Instant", 3);          // absorbs 60, then FROST_NOVA
            R(HOLY_SHIELD, 'A', 0, 0, 0, 20, 5, "Instant", 3);           // absorbs all
            R(33, 'N', 40, 0, 0, 15, 0, "InstantRequireEndCast", 3);    // INFERNAL_METEOR
            R(UNSTABLE_CHARGE, 'N', 25, 0, 0, 12, 0, "InstantRequireEndCast", 3);
            R(RING_OF_FROST, 'N', 5, 0, 0, 15, 2, "InstantRequireEndCast", 3); // freezes
            R(BOLT_OF_LIGHT, 'X', 25, 25, 2, 0, 0, "Cast", 2);          // heals allies
        }

        void R(int type, char target, int dmg, int heal, int cast, int cd, float effect, string castType, int mana)
        {
            Skills[type] = new SkillInfo {
                Type = type, Name = SkillNames[type], ServerResolved = castType == "Instant", Target = target, Damage = dmg, Heal = heal,
                CastTime = cast, Cooldown = cd, Effect = effect, CastType = castType, Mana = mana, HasCooldown = cd > 0,
                NeedActivation = type == THUNDERBOLT || type == INCINERATE };
        }

        public static int ParseSkill(string s)
        {
            int i;
            if (int.TryParse(s, out i))
                return i;
            return Array.IndexOf(SkillNames, s);
        }

        public static int ParseClass(string s, int fallback)
        {
            int i = Array.IndexOf(ClassNames, s);
            if (i < 0 && (!int.TryParse(s, out i) || i > 4))
                i = -1;
            return i < 0 ? fallback : i;
        }

        public static GameData Load(string folder, TextWriter log)
        {
            var d = new GameData();
            foreach (JsonElement e in ReadArray(Path.Combine(folder, "skills.json"), log))
            {
                SkillInfo k;
                if (!d.Skills.TryGetValue(ParseSkill(Str(e, "SkillType", "0")), out k))
                    continue;
                string[] castTypes = { "Instant", "Cast", "InstantRequireEndCast", "CastNoEndCast" };
                string[] shotTypes = { "None", "DirectionalRadial", "Circle" };
                k.CastType = EnumName(Str(e, "SkillCastType", "Instant"), castTypes);
                k.ShotType = EnumName(Str(e, "SkillshotType", "None"), shotTypes);
                k.Mana = Int(e, "SkillManaCost", 0);
                k.HasCooldown = Bool(e, "HasCooldown");
                k.NeedActivation = Bool(e, "NeedActivation");
                k.CastableInCC = Bool(e, "CastableInCC");
                k.CastableInPolyFear = Bool(e, "CastableInCC_PolyAndFear");
                k.NotUpgradable = Bool(e, "NotUpgradable");
                k.PowerByLevel = Bool(e, "SkillLevelCountsForPower");
                k.CdByLevel = Bool(e, "SkillLevelCountsForCooldown");
                k.ServerResolved = k.CastType == "Instant";
                if (k.HasCooldown && k.Cooldown <= 0)
                    k.Cooldown = 5;
                if (k.Timed && k.CastTime <= 0)
                    k.CastTime = 1;
            }
            foreach (JsonElement e in ReadArray(Path.Combine(folder, "classes.json"), log))
            {
                int c = ParseClass(Str(e, "Class", ""), -1);
                if (c < 0)
                    continue;
                for (int i = 0; i < 5; i++)
                {
                    int s = ParseSkill(Str(e, "Skill_0" + (i + 1), ""));
                    if (s >= 0 && s < SkillNames.Length)
                        d.ClassSkills[c][i] = s;
                }
            }
            foreach (JsonElement e in ReadArray(Path.Combine(folder, "quests.json"), log))
            {
                var q = new QuestInfo { Id = Str(e, "name", "q00") };
                q.Text = (q.Id + " " + Str(e, "Title", "") + " " + Str(e, "Desc", "")).ToLowerInvariant();
                q.Amount = Math.Max(1, Int(e, "AmountToReach", 1));
                q.Points = Int(e, "RewardPoints", 0);
                q.Gold = Int(e, "RewardGold", 0);
                d.Quests.Add(q);
            }
            return d;
        }

        static string EnumName(string s, string[] names)
        {
            int i;
            return int.TryParse(s, out i) && i >= 0 && i < names.Length ? names[i] : s;
        }

        static List<JsonElement> ReadArray(string path, TextWriter log)
        {
            var list = new List<JsonElement>();
            if (!File.Exists(path))
            {
                log?.WriteLine("no data file " + path + ", using built-in defaults");
                return list;
            }
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
            {
                foreach (JsonElement e in doc.RootElement.EnumerateArray())
                    list.Add(e.Clone());
            }
            return list;
        }

        static string Str(JsonElement e, string key, string fallback)
        {
            JsonElement v;
            if (!e.TryGetProperty(key, out v))
                return fallback;
            return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
        }

        static int Int(JsonElement e, string key, int fallback)
        {
            double v;
            return double.TryParse(Str(e, key, ""), NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? (int)v : fallback;
        }

        static bool Bool(JsonElement e, string key)
        {
            JsonElement v;
            return e.TryGetProperty(key, out v) && v.ValueKind == JsonValueKind.True;
        }
    }
}
