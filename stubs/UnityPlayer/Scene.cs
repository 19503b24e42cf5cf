// Stands in for the Unity scene the player loads, its prefabs and its data assets: builds, blank, every
// object the game's scripts reference (a null serialized reference gets a blank object of its type, named
// after the field), the children they find by name, the map, and fills GameManager's data lists from Data/*.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Builds an inactive Scene root and an inactive Prefabs root, adds GameManager, fills its lists
/// from JSON and sets its layer masks, then adds the singletons, the effect prefabs, the camera rig
/// and GameManager's menus and panels. Root is activated last, so components wake on a complete
/// tree. Wire uses reflection to walk each game component's serialized fields, going up its base
/// classes inside the game assembly. Make names and parents each new object through Nest and the
/// naming rules, and ExtraType and Extra add the children the scripts look for. Lengths sets array
/// sizes, and LeaveNull fields stay null. Map lays out the ground, the spawns, the flag bases, a
/// three-unit grid of bot points and two obstacles.
/// </summary>
public static class Scene
{
    public const int GroundLayer = 8, ObjectsLayer = 9, HeroLayer = 10, BotPosLayer = 11, FlagLayer = 12;
    public static GameObject Root, Prefabs;
    /// <summary>Names of the blank objects made for GameObject fields (state markers shown by `show`).</summary>
    public static readonly HashSet<string> Markers = new HashSet<string>();

    static readonly Assembly Game = typeof(GameManager).Assembly;
    static GameManager gm;
    static readonly string[] Menus = { "UILoginMenu", "UIGameResults", "UIMain", "UIChestOpen" };
    static readonly string[] Panels = { "UIShop", "UISkills", "UIOptions", "UIGameMode", "UIFriends", "UIQuests", "UILeaderboards" };
    static readonly Type[] Singletons = { typeof(GameAudioManager), typeof(EffectsManager), typeof(FriendsManager), typeof(WhatsAppLauncher) };
    static readonly string[] Effects = { "AbsorbText", "ArcaneBlast", "BoltOfLight", "ChaosBolt", "ChaosBoltImpact", "ChatBaloon", "CriticalText",
        "DamageText", "DrainLife", "FireBlastImpact", "Firebolt", "FireboltImpact", "FlagCaptureFx", "FlashOfLight", "FrostNova", "Frostbolt",
        "FrostboltImpact", "Heal", "HealText", "HolyShield", "IceBarrier", "IceLance", "IceLanceImpact", "Immolate", "Incinerate", "Invisibility",
        "MagicBarrier", "MagicMissile", "MagicMissileImpact", "ManaDrain", "MindRot", "RingOfFrost", "Shadowbolt", "ShadowboltImpact",
        "Thunderbolt", "ThunderboltImpact", "UnstableCharge" };
    static readonly Dictionary<string, SpellProjectile.ProjectileTypes> Projectiles = new Dictionary<string, SpellProjectile.ProjectileTypes> {
        ["Firebolt"] = SpellProjectile.ProjectileTypes.FollowTarget, ["Frostbolt"] = SpellProjectile.ProjectileTypes.FollowTarget,
        ["Shadowbolt"] = SpellProjectile.ProjectileTypes.FollowTarget, ["ChaosBolt"] = SpellProjectile.ProjectileTypes.FollowTarget,
        ["IceLance"] = SpellProjectile.ProjectileTypes.StraightPath, ["MagicMissile"] = SpellProjectile.ProjectileTypes.FollowTargetAccelerate,
        ["BoltOfLight"] = SpellProjectile.ProjectileTypes.SkillshotDirectional };
    static readonly Dictionary<string, int> Lengths = new Dictionary<string, int> { ["ClassButtons"] = 5, ["AllyLabels"] = 5, ["EnemyLabels"] = 5, ["TestSlots"] = 3, ["TokenItems"] = 6 };
    static readonly HashSet<string> LeaveNull = new HashSet<string> { "PartToBeDisabledOnPanelShown", "m_pCurrentClassModel", "CastParticlesR", "CastParticlesL" };
    // "Owner.Field" -> the field whose object holds it in the scene (a Text field Xyz... also nests under a GameObject field Xyz).
    static readonly Dictionary<string, string> Nest = new Dictionary<string, string> {
        ["GameManager.WaitingPopupWheel"] = "WaitingPopup", ["GameManager.UserIdBannedText"] = "ClientBannedMenu",
        ["UIGameHUD.TargetNameText"] = "TargetObject", ["UIGameHUD.TargetHpBar"] = "TargetObject", ["UIGameHUD.FriendlyBg"] = "TargetObject",
        ["UIGameHUD.EnemyBg"] = "TargetObject", ["UIMain.ChestsOwnedText"] = "ChestsCounterBadge", ["UIMain.FriendsOnlineText"] = "FriendsBadge",
        ["UIMain.LevelText"] = "LevelStuff", ["UIMain.ExpText"] = "LevelStuff", ["UIMain.RatingText"] = "RatingStuff", ["UIMain.RankNameText"] = "RatingStuff",
        ["UIMain.PotXpCounterText"] = "CurrencyPotions", ["UIMain.PotHpCounterText"] = "CurrencyPotions", ["UIMain.PotPwCounterText"] = "CurrencyPotions",
        ["UIGameRoomButton.LockedText"] = "locked", ["UIGameRoomButton.FeeGoldText"] = "fee" };

    /// <summary>Builds the scene under an inactive root, wires it, then activates it (Awake/OnEnable run, GameManager first).</summary>
    public static GameManager Build(string dataDir = null)
    {
        dataDir = dataDir ?? Path.Combine(AppContext.BaseDirectory, "Data");
        Commands.Quit = false;
        Markers.Clear();
        Root = new GameObject("Scene");
        Root.SetActive(false);
        Prefabs = new GameObject("Prefabs");
        Prefabs.SetActive(false);
        gm = (GameManager)Add(Child(Root.transform, "GameManager"), typeof(GameManager));
        gm.UIRoot = Child(Root.transform, "UIRoot");
        LoadData(gm, dataDir);
        gm.BotsPosLayer = Mask(BotPosLayer);
        gm.ObjectsLayer = Mask(ObjectsLayer);
        gm.HeroLayer = Mask(HeroLayer);
        gm.GroundLayer = Mask(GroundLayer);
        gm.InputsMask = Mask(GroundLayer, HeroLayer);
        gm.InputsMask2 = Mask(GroundLayer);
        gm.HeroAndObjectsMask = Mask(HeroLayer, ObjectsLayer, FlagLayer);
        foreach (Type t in Singletons)
            AddWired(Child(Root.transform, t.Name), t);
        Transform fx = Child(Prefabs.transform, "Effects").transform;
        Root.GetComponentInChildren<EffectsManager>(true).EffectPrefabs = Effects.Select(e => Effect(fx, e)).ToArray();
        // the in-match camera rig: CameraManager and GameCamera, its child camera is also GameManager.mainCam
        GameObject rig = Child(Root.transform, "IngameCamera");
        gm.mainCam = Child(rig.transform, "mainCam", typeof(Camera)).GetComponent<Camera>();
        ((CameraManager)AddWired(rig, typeof(CameraManager))).Cam = gm.mainCam;
        gm.GameCam = (GameCamera)AddWired(rig, typeof(GameCamera));
        Set(gm, "IngameCamera", rig);
        // menus and panels first: a popup drawn over them comes after them under UIRoot (the back button's order)
        foreach (FieldInfo f in Serialized(typeof(GameManager)).Where(f => Menus.Contains(f.FieldType.Name) || Panels.Contains(f.FieldType.Name)))
            Ensure(gm, f);
        Wire(gm);
        Root.SetActive(true);
        return gm;
    }

    static LayerMask Mask(params int[] layers)
    {
        LayerMask m = new LayerMask();
        m.value = layers.Sum(l => 1 << l);
        return m;
    }

    public static GameObject Child(Transform parent, string name, params Type[] components)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.parent = parent;
        foreach (Type t in components)
            Add(go, t);
        return go;
    }

    static Component Add(GameObject go, Type t)
    {
        Component c = go.AddComponent(t);
        if (c is Button)
            Add(go, typeof(Image));
        return c;
    }

    static T Add<T>(GameObject go) where T : Component
    {
        return (T)Add(go, typeof(T));
    }

    static IEnumerable<FieldInfo> Serialized(Type t)
    {
        for (; t != null && t.Assembly == Game; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized)
                    yield return f;
    }

    static bool IsRef(Type t)
    {
        return t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t);
    }

    /// <summary>Gives every null GameObject/Component field (and empty array of them) of a game component a blank object.</summary>
    public static void Wire(Component c)
    {
        if (c.GetType().Assembly != Game)
            return;
        foreach (FieldInfo f in Serialized(c.GetType()))
            Ensure(c, f);
    }

    /// <summary>
    /// In a Unity scene, an unassigned serialized reference stays unassigned. Here a null field, or
    /// an empty array of references, is filled with newly made objects, and the new component is
    /// wired in turn.
    /// </summary>
    static object Ensure(Component owner, FieldInfo f)
    {
        Type t = f.FieldType;
        object v = f.GetValue(owner);
        if (t.IsArray && IsRef(t.GetElementType()))
        {
            if (v != null && ((Array)v).Length > 0)
                return v;
            int n;
            Lengths.TryGetValue(f.Name, out n);
            Array a = Array.CreateInstance(t.GetElementType(), n);
            f.SetValue(owner, a);
            for (int i = 0; i < n; i++)
                a.SetValue(Make(owner, f.Name, t.GetElementType(), i), i);
            return a;
        }
        if (!IsRef(t) || (v as Object) != null || LeaveNull.Contains(f.Name))
            return v;
        object made = Make(owner, f.Name, t, -1);
        f.SetValue(owner, made);
        Component mc = made as Component;
        if (mc != null)
            Wire(mc);
        return made;
    }

    static object Make(Component owner, string field, Type t, int index)
    {
        string name = index >= 0 ? field + "_" + index : owner is GameManager && t.Name.StartsWith("UI") ? t.Name : field;
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.parent = Parent(owner, field, t);
        Component c = t == typeof(GameObject) ? null : Add(go, t);
        ExtraType(go, c);
        Extra(owner, field, index, go, c);
        if (index >= 0 && c != null)
            Wire(c);
        if (t == typeof(GameObject) && !field.EndsWith("Prefab"))
        {
            Markers.Add(go.name);
            if (go.transform.childCount == 0)
                go.SetActive(false);
        }
        return (object)c ?? go;
    }

    static Transform Parent(Component owner, string field, Type t)
    {
        string holder;
        if (!Nest.TryGetValue(owner.GetType().Name + "." + field, out holder) && (t == typeof(Text) || t == typeof(InputField)))
            holder = Serialized(owner.GetType()).Where(f => f.FieldType == typeof(GameObject) && f.Name != field && field.StartsWith(f.Name))
                .Select(f => f.Name).OrderByDescending(n => n.Length).FirstOrDefault();
        if (holder != null)
        {
            object h = Ensure(owner, owner.GetType().GetField(holder, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));
            return h is GameObject ? ((GameObject)h).transform : ((Component)h).transform;
        }
        if (field.EndsWith("Prefab"))
            return Prefabs.transform;
        if (owner is GameManager)  // menus, panels, popups and HUD go under UIRoot, named after their type
            return t.Name.StartsWith("UI") || field == "WaitingPopup" || field.StartsWith("Client") || field.StartsWith("Pot") ? gm.UIRoot.transform : Root.transform;
        return owner.transform;
    }

    static void Set(object o, string field, object value)
    {
        o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(o, value);
    }

    static void Names(Transform parent, IEnumerable<string> names)
    {
        foreach (string n in names)
            Child(parent, n);
    }

    static SphereCollider Sphere(GameObject go, int layer, float radius, bool trigger)
    {
        go.layer = layer;
        SphereCollider s = Add<SphereCollider>(go);
        s.radius = radius;
        s.isTrigger = trigger;
        return s;
    }

    static Component AddWired(GameObject go, Type t)
    {
        Component c = Add(go, t);
        ExtraType(go, c);
        Wire(c);
        return c;
    }

    /// <summary>What the scripts take from particular objects (by component type, then by field name): the specifics.</summary>
    static void ExtraType(GameObject go, Component c)
    {
        string type = c == null ? "" : c.GetType().Name;
        if (Menus.Contains(type) || Panels.Contains(type))
        {
            Add<UIObject>(go).IsPanel = Panels.Contains(type);
            Add<Animation>(go).clip = new AnimationClip { name = "show" };
        }
        switch (type)
        {
            case "Hero":
                Hero h = (Hero)c;
                h.HeroCollider = Sphere(go, HeroLayer, 0.6f, false);
                ((SphereCollider)h.HeroCollider).center = new Vector3(0, 0.5f, 0);
                h.HeroRigidBody = Add<Rigidbody>(go);
                h.HeroRigidBody.useGravity = false;
                break;
            case "UILoginMenu":
                foreach (GameClient.Servers s in Enum.GetValues(typeof(GameClient.Servers)))
                {
                    UIServerButton b = (UIServerButton)AddWired(Child(go.transform, "Server_" + s), typeof(UIServerButton));
                    b.SelectedByDefault = s == GameClient.Servers.Local;
                    Set(b, "ServerType", s);
                }
                break;
            case "UIShop":  // gold packs 1-5 and potions 6-8 in the list, packs 9-11 in the offers section
                Wire(c);
                foreach (GameManager.ShopItemInfo info in gm.ShopItemsInfos.Where(i => i.ID <= 11))
                {
                    GameObject item = Child(info.ID >= 9 ? ((UIShop)c).offers : go.transform, "ShopItem_" + info.ID);
                    UIShopItem si = (UIShopItem)AddWired(item, typeof(UIShopItem));
                    si.ID = info.ID;
                    Names(si.PotionsTypes, gm.ShopItemsInfos.Where(i => !i.IsInApp).Select(i => i.name));
                    Names(si.IconsGold.transform, gm.ShopItemsInfos.Where(i => i.GoldInAppAmount > 0).Select(i => "" + i.ID));
                }
                break;
            case "UIGameRoomButton":
                Add<Animator>(go);
                break;
        }
    }

    static void Extra(Component owner, string field, int index, GameObject go, Component c)
    {
        switch (field)
        {
            case "ClassButtons":
                ((UIClassButton)c).HeroClass = (Hero.HeroClasses)index;
                go.name = "ClassButton_" + (Hero.HeroClasses)index;
                break;
            case "PotSelection_Xp":
            case "PotSelection_Hp":
            case "PotSelection_Pw":
                UIPotionSlot p = (UIPotionSlot)c;
                p.Id = field.EndsWith("Xp") ? 6 : field.EndsWith("Hp") ? 7 : 8;
                p.SelectedParent = Child(Child(go.transform, "anim").transform, "selectedState").transform;
                p.UnselectedParent = Child(p.SelectedParent.parent, "unselectedState").transform;
                foreach (int id in new[] { 6, 7, 8 })
                {
                    Child(p.SelectedParent, gm.ShopItemsInfos.First(i => i.ID == id).ProductName);
                    Child(p.UnselectedParent, gm.ShopItemsInfos.First(i => i.ID == id).ProductName);
                }
                break;
            case "SkillSlot_6":
                go.SetActive(false);
                break;
            case "ScrollerContent":
                foreach (GameManager.GameplayTypes g in new[] { GameManager.GameplayTypes.PRACTICE, GameManager.GameplayTypes.DUEL, GameManager.GameplayTypes.DEATHMATCH, GameManager.GameplayTypes.WARSONG })
                {
                    ((UIGameRoomButton)AddWired(Child(go.transform, g.ToString()), typeof(UIGameRoomButton))).GameplayType = g;
                }
                break;
            case "Enviroment":
                Map(Child(go.transform, "MapForest01").transform);
                break;
            case "CharaSelection":
                Names(go.transform, Enumerable.Range(0, 5).Select(i => (Hero.HeroClasses)i + "_Offgame"));
                break;
            case "TargetMarker":
                Names(go.transform, Enum.GetNames(typeof(Hero.PlayerTypes)));
                break;
            case "statusEffects":
                Names(go.transform, new[] { "silenced", "rooted", "polymorph", "feared", "stunned", "frozen" });
                break;
            case "SkillSlotBorderTypes":
                Names(go.transform, Enum.GetNames(typeof(Skill.SlotBorderTypes)));
                break;
            case "CastParticlesPrefab":
            case "CastLoopSounds":
                Names(go.transform, Enum.GetNames(typeof(Skill.SkillElements)));
                break;
            case "Ranks":
                Names(go.transform, new[] { "default", "loading" });
                break;
            case "Icons":
                Names(go.transform, Enum.GetNames(typeof(Bonus.BonusTypes)));
                break;
            case "Bars":
                Add<Animation>(go).clip = new AnimationClip { name = "show" };
                Transform bar = Child(Child(go.transform, "HpBar").transform, "bar").transform;
                Child(bar, "hpbar_efc", typeof(ImageColor));
                break;
            case "Marker":
            case "WaitingPopup":
            case "NoticeGlobal":
            case "DamageEffect":
                Add(go, typeof(DeactivateAfter));
                break;
            case "GoldText":
                Add<Animation>(go).clip = new AnimationClip { name = "show" };
                break;
            case "AddFriendPopup":
                AddWired(go, typeof(UIAddFriend));
                break;
            case "InfoPanel":
                if (owner is UILeaderboards)
                    foreach (RankData r in gm.RanksList)
                        AddWired(Child(go.transform, r.name), typeof(UIRankItem));
                break;
            case "ClientBannedMenu":
            case "Stage":
                go.SetActive(false);
                break;
            case "PotPrefab":
                Names(go.transform, new[] { "growth", "chan", "power" });
                break;
            case "QuestPointPrefab":
                AddWired(go, typeof(UIQuestPoint));
                break;
            case "CenterFlag":
                Add(go, typeof(Flag));
                Sphere(go, FlagLayer, 1f, true);
                go.SetActive(false);
                break;
            case "HeroPrefab":
                AddWired(go, typeof(Hero));
                break;
            case "BonusPrefab":
                AddWired(go, typeof(Bonus));
                Sphere(go, ObjectsLayer, 0.8f, true);
                break;
            case "LeadrboardItemPrefab":
                AddWired(go, typeof(UILeaderboardItem));
                break;
            case "FriendItemPrefab":
                AddWired(go, typeof(UIFriendItem));
                break;
        }
    }

    static void Map(Transform map)
    {
        GameObject ground = Child(map, "Ground");
        ground.layer = GroundLayer;
        BoxCollider box = Add<BoxCollider>(ground);
        box.center = new Vector3(0, -0.5f, 0);
        box.size = new Vector3(100, 1, 100);
        Transform spawns = Child(map, "SpawnPositions").transform;
        Transform blue = Child(spawns, "Blue").transform, red = Child(spawns, "Red").transform;
        Transform bonus = Child(map, "BonusPositions").transform;
        for (int i = 0; i < 4; i++)
        {
            Child(spawns, "" + i).transform.position = new Vector3(i < 2 ? 3.5f - 7 * i : 0, 0, i < 2 ? 0 : 10.5f - 7 * i);
            Child(blue, "" + i).transform.position = new Vector3(-3.5f, 0, 2 * i - 3);
            Child(red, "" + i).transform.position = new Vector3(3.5f, 0, 2 * i - 3);
            Child(bonus, "" + i).transform.position = new Vector3(i % 2 == 0 ? -6 : 6, 0, i < 2 ? -6 : 6);
        }
        Child(map, "MaxDistance").transform.position = new Vector3(30, 0, 0);
        foreach (string team in new[] { "Blue", "Red" })
        {
            GameObject fb = Child(Child(map, "FlagBase_" + team).transform, "flagbase", typeof(FlagBase));
            fb.GetComponent<FlagBase>().Team = team == "Blue" ? Hero.PlayerTeams.Blue : Hero.PlayerTeams.Red;
            fb.transform.parent.position = new Vector3(team == "Blue" ? -12 : 12, 0, 0);
            Sphere(fb, FlagLayer, 1.5f, true);
            Names(fb.transform, new[] { "Blue", "Red" });
        }
        Transform bots = Child(map, "BotPositions").transform;
        for (int x = -15; x <= 15; x += 3)
            for (int z = -12; z <= 12; z += 3)
            {
                GameObject b = Child(bots, x + "_" + z);
                b.transform.position = new Vector3(x, 0, z);
                Sphere(b, BotPosLayer, 0.3f, true);
            }
        foreach (int z in new[] { -8, 8 })
        {
            GameObject o = Child(map, "Obstacle_" + z, typeof(Obstacle));
            o.layer = ObjectsLayer;
            o.transform.position = new Vector3(0, 0, z);
            Add<BoxCollider>(o).size = new Vector3(4, 2, 1);
        }
    }

    /// <summary>An effect prefab named as EffectsManager.AddEffect names it, with what its callers take from it.</summary>
    static GameObject Effect(Transform parent, string name)
    {
        GameObject go = Child(parent, name);
        SpellProjectile.ProjectileTypes pt;
        if (Projectiles.TryGetValue(name, out pt))
        {
            Set(Add<SpellProjectile>(go), "ProjectileType", pt);
            Sphere(go, 0, 0.3f, true);
        }
        else if (name == "FrostNova" || name == "UnstableCharge" || name == "RingOfFrost")
        {
            Add<SpellAOE>(go);
            if (name == "RingOfFrost")
            {
                Sphere(go, 0, 2.5f, true);
                Child(Child(go.transform, "anim").transform, "EnemyFire");
            }
        }
        else if (name == "Thunderbolt")
            Add<Thunderbolt>(go);
        else if (name == "Incinerate")
            Add<Incinerate>(go);
        else if (name.EndsWith("Text"))
            for (int i = 0; i < 2; i++)
                Child(go.transform, "Text" + i, typeof(TextMesh));
        else if (name == "ChatBaloon")
            Names(Child(go.transform, "ChatBaloons").transform, Enumerable.Range(0, 8).Select(i => "ChatBaloon_" + i));
        return go;
    }

    // ---------------------------------------------------------------- data

    static readonly JsonSerializerOptions Json = new JsonSerializerOptions
    {
        IncludeFields = true,
        Converters = { new JsonStringEnumConverter() },
        TypeInfoResolver = new DefaultJsonTypeInfoResolver
        {
            Modifiers = { ti =>
            {
                if (ti.Kind != JsonTypeInfoKind.Object)
                    return;
                if (typeof(ScriptableObject).IsAssignableFrom(ti.Type))
                    ti.CreateObject = () => ScriptableObject.CreateInstance(ti.Type);
                // Fields of UnityEngine.Object type are dropped before deserializing, so asset
                // references in the JSON are never read. Placeholders then fills them with a blank
                // model or with whatever Resources.Load returns under the field's name. A Unity
                // build would keep the assets it serialized.
                foreach (JsonPropertyInfo p in ti.Properties.Where(p => typeof(Object).IsAssignableFrom(p.PropertyType)).ToList())
                    ti.Properties.Remove(p);
            } }
        }
    };

    static List<T> Load<T>(string dir, string file)
    {
        List<T> list = JsonSerializer.Deserialize<List<T>>(File.ReadAllText(Path.Combine(dir, file)), Json);
        foreach (T item in list)
            Placeholders(item);
        return list;
    }

    /// <summary>Fills null asset references (sprites, textures, controllers, models) with blank placeholders.</summary>
    static void Placeholders(object o)
    {
        foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (!typeof(Object).IsAssignableFrom(f.FieldType) || (f.GetValue(o) as Object) != null)
                continue;
            if (f.FieldType == typeof(GameObject))
                f.SetValue(o, Model((ClassData)o));
            else
                f.SetValue(o, Resources.Load(f.Name, f.FieldType));
        }
    }

    static GameObject Model(ClassData d)
    {
        GameObject m = Child(Prefabs.transform, "Model_" + d.Class, typeof(Animator));
        Names(m.transform, new[] { d.RightParticlesJointName, d.LeftParticlesJointName }.Where(n => !string.IsNullOrEmpty(n)).Distinct());
        return m;
    }

    static void LoadData(GameManager gm, string dir)
    {
        gm.SkillsList = Load<Skill>(dir, "skills.json");
        gm.ClassDataList = Load<ClassData>(dir, "classes.json");
        gm.QuestsDataList = Load<QuestData>(dir, "quests.json");
        gm.RanksList = Load<RankData>(dir, "ranks.json");
        gm.ShopItemsInfos = Load<GameManager.ShopItemInfo>(dir, "shop.json").ToArray();
    }
}
