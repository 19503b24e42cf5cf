// Match jobs played through the start's commands against the server stand-in.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GameServer;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Each test builds a Play from Settings, most often the Quiet bots. It logs in and starts a match
/// through text commands such as "click Owner Method" and "tap x z", then polls with Until or Wait.
/// It checks the text Show prints, the player's stored Record, the log, or scene objects found by
/// type. The helpers turn positions into invariant taps, retry a walk, pick the nearest enemy, and
/// cut one hero line or skill-slot line out of Show. Two tests add a raw Peer client that queues
/// for a duel, so a second player shares the room. Its messages are braced, underscore-separated
/// strings read with Next, and using blocks dispose every Play and Peer.
/// </summary>
public class MatchTests
{
    /// <summary>Bots that do no damage and cast at most once (their first cast comes 3 s in, 6 s in a deathmatch).</summary>
    static Settings Quiet(Action<Settings> pChange = null)
    {
        // pChange runs after the quiet values are set, so a test can override those values as well
        // as add its own.
        Settings s = new Settings { BotPowerPercent = 0, BotCastSeconds = 600 };
        if (pChange != null)
            pChange(s);
        return s;
    }

    static string Inv(float f)
    {
        // Always two decimals with the invariant culture, so a tap keeps '.' even under a
        // comma-decimal culture: 1.5f becomes "1.50" and -2f becomes "-2.00".
        return f.ToString("0.00", CultureInfo.InvariantCulture);
    }

    static void Tap(Play p, Vector3 v)
    {
        // Only x and z are sent, because the tap targets a point on the ground plane and y is
        // dropped.
        p.Do("tap " + Inv(v.x) + " " + Inv(v.z));
    }

    /// <summary>Taps the point again every second (a bot in the way, a fear) until done.</summary>
    static bool Walk(Play p, float x, float z, Func<bool> pDone, double fSeconds = 15)
    {
        // fSeconds is the whole budget. Each pass taps and then waits up to 1 s for pDone, so 15 s
        // gives about 15 taps. If the deadline passes first, the result is false.
        DateTime kEnd = DateTime.Now.AddSeconds(fSeconds);
        while (DateTime.Now < kEnd)
        {
            Tap(p, new Vector3(x, 0, z));
            if (p.Until(pDone, 1))
                return true;
        }
        return false;
    }

    static Hero Nearest(Play p)
    {
        Vector3 v = p.Game.ThePlayer.transform.position;
        // First throws when there is no enemy hero, so this is only called once a match with
        // enemies has started.
        return p.Game.GetEnemyHeroes().OrderBy(h => Vector3.Distance(h.transform.position, v)).First();
    }

    static string HeroLine(Play p, Hero h)
    {
        // The trailing space after the name keeps one hero's name from matching a longer name that
        // starts with it. First throws, failing the test, if the hero has no line.
        return p.Show().Split('\n').First(l => l.StartsWith("hero " + h.name + " "));
    }

    static string SlotLine(Play p, int iSlot)
    {
        // The colon ends the slot number, so only that slot's line matches. A missing slot makes
        // First throw.
        return p.Show().Split('\n').First(l => l.StartsWith("UIGameHUD/SkillSlot_" + iSlot + ":"));
    }

    static bool Hurt(Hero h)
    {
        // Hp > 0 rules out a dead hero, so a kill does not count as hurt. Hp < HpMax shows that
        // damage landed.
        return h.Hp > 0 && h.Hp < h.HpMax;
    }

    /// <summary>A raw client logged in and queued for a duel, then the player's duel request: both in one room.</summary>
    static Peer DuelWithPeer(Play p)
    {
        p.Login();
        Peer pPeer = Peer.Connect();
        // The peer logs in and queues before the player requests the duel, so the server pairs the
        // two. The callers set BotFillSeconds to 30 so that no bot takes Bob's place first.
        pPeer.Login("b1b2b3b4b5b6b7", "Bob", "B12345");
        pPeer.Send("{g" + pPeer.ID + "_DUEL_Bob_WIZARD_000}");
        p.StartMatch("DUEL");
        // Single fails if a bot joined as well, or if Bob did not.
        Assert.Equal("Bob", p.Game.GetEnemyHeroes().Single().Nickname);
        return pPeer;
    }

    [Theory]
    [InlineData("PRACTICE", 1, 2)]
    [InlineData("DUEL", 2, 2)]
    [InlineData("DEATHMATCH", 3, 3)]
    [InlineData("WARSONG", 4, 4)]
    public void EachModeStartsTheMatchAndTakesItsFee(string strMode, int iFee, int iHeroes)
    {
        // Each mode has a different fee, so the gold left after a start of 100 shows which fee was
        // charged. For DEATHMATCH that is 100 - 3 = 97, with three living heroes.
        using (Play p = new Play(Quiet(s => { s.PracticeFee = 1; s.DuelFee = 2; s.DeathmatchFee = 3; s.WarsongFee = 4; })))
        {
            p.Login();
            p.StartMatch(strMode);
            string strScreen = p.Show();
            Assert.Contains("UIGameHUD/PlayerLabel: NameText=" + p.Game.Nickname, strScreen);
            // Hero lines of dead heroes end in " dead", so only living heroes are counted.
            Assert.Equal(iHeroes, strScreen.Split('\n').Count(l => l.StartsWith("hero ") && !l.EndsWith(" dead")));
            Assert.DoesNotContain("UIMain", strScreen);
            Assert.Equal(100 - iFee, p.Record().Gold);
        }
    }

    [Fact]
    public void LeavingTheMatchFromTheHudGoesBackToTheMainMenu()
    {
        StringWriter kLog = new StringWriter();
        // Until reads the log while the match is still writing to it, so the writer is wrapped
        // with TextWriter.Synchronized.
        using (Play p = new Play(Quiet(s => s.Log = TextWriter.Synchronized(kLog))))
        {
            p.Login();
            p.StartMatch("DUEL");
            p.Do("click GameHUD LeaveMatchClick");
            Assert.True(p.Until(p.InMainMenu, 5), p.Show());
            Assert.DoesNotContain("UIGameHUD", p.Show());
            // The server logs the player's hero ID with " left" once the leave reaches it. This
            // checks that the leave went beyond the client's own menu change.
            Assert.True(p.Until(() => kLog.ToString().Contains(": " + p.Game.ThePlayer.HeroID + " left"), 3), kLog.ToString());
        }
    }

    [Fact]
    public void CancellingMatchmakingHidesTheSearchAndRefundsTheFee()
    {
        // BotFillSeconds of 60 keeps a bot from completing the duel during the test, so the player
        // is still searching when the cancel is clicked.
        using (Play p = new Play(Quiet(s => s.BotFillSeconds = 60)))
        {
            p.Login();
            p.Do("click MainMenu OnPlayClick");
            p.Do("click DUEL OnRequestClick");
            Assert.Contains("+FindingMatch", p.Show());
            // Gold of 95 means the DUEL fee of 5 has been taken. The fee is only charged once the
            // request reaches the server.
            Assert.True(p.Until(() => p.Record().Gold == 95, 10), "no duel request reached the server");
            p.Do("click GameManager OnLeaveClick");
            // Back to 100 means the refund was applied to the stored record, not only to the
            // screen.
            Assert.True(p.Until(() => p.Record().Gold == 100, 3), "the server kept the fee");
            Assert.True(p.Until(p.InMainMenu, 3));
            Assert.DoesNotContain("+FindingMatch", p.Show());
        }
    }

    [Fact]
    public void TappingTheGroundWalksTheHeroThereAndTheOtherPlayerSeesIt()
    {
        // The culture is saved here so the finally block restores it for the tests that run after
        // this one.
        CultureInfo kCulture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");   // a comma-decimal device: the wire keeps '.'
        try
        {
            Walk();
        }
        finally
        {
            CultureInfo.CurrentCulture = kCulture;
        }
    }

    static void Walk()
    {
        using (Play p = new Play(Quiet(s => s.BotFillSeconds = 30)))
        using (Peer pBob = DuelWithPeer(p))
        {
            p.Wait(0.6);
            p.Do("tap 0 3");
            Vector3 vSpot = new Vector3(0, 0, 3), vSeen = Vector3.zero;
            Assert.True(p.Until(() => Vector3.Distance(p.Game.ThePlayer.transform.position, vSpot) < 0.1f, 5), p.Show());
            DateTime kEnd = DateTime.Now.AddSeconds(3);
            while (DateTime.Now < kEnd && Vector3.Distance(vSeen, vSpot) >= 0.1f)
            {
                // Next gives null when no 'o' message arrives within 1 s. The fallback has an
                // empty ID that never matches, so the loop simply retries until the 3 s deadline.
                // For example, "{o7_1.50_-2.00_0}" is trimmed and split into "o7", "1.50", "-2.00"
                // and "0", with x at index 1 and z at index 2.
                string[] aMove = (pBob.Next('o', 1, p) ?? "{o_0_0_0}").Trim('{', '}').Split('_');
                if (aMove[0] == "o" + p.Game.ThePlayer.HeroID)
                    vSeen = new Vector3(float.Parse(aMove[1], CultureInfo.InvariantCulture), 0, float.Parse(aMove[2], CultureInfo.InvariantCulture));
            }
            Assert.True(Vector3.Distance(vSeen, vSpot) < 0.1f, "Bob last saw the hero at " + vSeen);
            Hero pBobHero = p.Game.GetEnemyHeroes().Single();
            // Bob reports his own position in the same format. The player's client must then move
            // Bob's hero to within 0.3 of (1.5, -2) on the ground plane, with y ignored.
            pBob.Send("{o" + pBob.ID + "_1.50_-2.00_0}");
            Assert.True(p.Until(() => Vector2.Distance(new Vector2(pBobHero.transform.position.x, pBobHero.transform.position.z), new Vector2(1.5f, -2)) < 0.3f, 5), HeroLine(p, pBobHero));
        }
    }

    [Fact]
    public void TargetsAreChosenByTapOrCycledAndHidden()
    {
        using (Play p = new Play(Quiet()))
        {
            p.Login();
            p.StartMatch("DEATHMATCH");
            p.Wait(0.6);
            // Tapping the farthest enemy first means the cycle's switch to the nearest enemy is a
            // visible change of target.
            Hero pFar = p.Game.GetEnemyHeroes().OrderByDescending(h => Vector3.Distance(h.transform.position, p.Game.ThePlayer.transform.position)).First();
            Tap(p, pFar.transform.position);
            Assert.Contains("TargetNameText=" + pFar.Nickname, p.Show());
            p.Do("click GameHUD OnCycleTargetClick");
            Assert.Contains("TargetNameText=" + Nearest(p).Nickname, p.Show());
            p.Do("click GameHUD HideTargetClick");
            // Hiding may take effect a frame later, so the check is polled for up to 1 s.
            Assert.True(p.Until(() => !p.Show().Contains("TargetNameText="), 1), p.Show());
        }
    }

    [Fact]
    public void FrostboltShowsTheCastBarThenItsProjectileHurtsTheBot()
    {
        using (Play p = new Play(Quiet()))
        {
            p.Login();
            p.StartMatch("DEATHMATCH");
            Hero pBot = Nearest(p);
            // With the default class, slot 1 is Frostbolt. The cast bar, the projectile and the
            // damage are awaited in that order.
            p.Do("click SkillSlot_1 OnSkillSlotClick");
            Assert.True(p.Until(() => p.Game.ThePlayer.IsCastBarActive(), 3), "no cast bar");
            Assert.True(p.Until(() => Object.FindObjectsOfType<SpellProjectile>().Any(), 4), "no projectile");
            Assert.True(p.Until(() => Hurt(pBot), 3), HeroLine(p, pBot));
            // The hero line prints health as "hp current/max", and it must agree with the hero's
            // own values.
            Assert.Contains(" hp " + pBot.Hp + "/" + pBot.HpMax, HeroLine(p, pBot));
            // Once the projectile has landed, the cast bar must be gone.
            Assert.False(p.Game.ThePlayer.IsCastBarActive());
        }
    }

    [Theory]
    [InlineData("OnFiremageClick")]      // SHAMAN FLAME_BLAST: resolved by the server
    [InlineData("OnFrostWizardClick")]   // WIZARD ICE_LANCE: the client's projectile reports the hit
    public void AnInstantSpellHurtsTheBotAndStartsTheSlotCooldown(string strClass)
    {
        using (Play p = new Play(Quiet()))
        {
            p.Login(strClass);
            p.StartMatch("DEATHMATCH");
            Hero pBot = Nearest(p);
            p.Do("click SkillSlot_2 OnSkillSlotClick");
            p.Wait(0.6);
            Assert.True(UISkillSlot.IsInGlobalCD(), "the 1 s global cooldown is over within 0.6 s");
            Assert.True(p.Until(() => Hurt(pBot), 3), HeroLine(p, pBot));
            // The slot line shows the cooldown as a percentage, and any digits are accepted.
            Assert.Matches("Cooldown=\\d+%", SlotLine(p, 2));
            Assert.False(p.Game.ThePlayer.IsCastBarActive());
        }
    }

    [Fact]
    public void RingOfFrostPlacedByTapFreezesTheBotInIt()
    {
        // Unlocking skill 3 at level 0 lets a new level-1 player use slot 3. The missing
        // +LockedState confirms it.
        using (Play p = new Play(Quiet(s => s.LevelToUnlockSkill3 = 0)))
        {
            p.Login();
            p.StartMatch("DEATHMATCH");
            p.Wait(0.6);
            Hero pBot = Nearest(p);
            Assert.DoesNotContain("+LockedState", SlotLine(p, 3));
            p.Do("click SkillSlot_3 OnSkillSlotClick");
            // Slot 3 waits for a ground tap to place its ring, and the tap lands on the bot. The
            // ring must then sit within 0.5 of the bot.
            Tap(p, pBot.transform.position);
            Assert.True(p.Until(() => Object.FindObjectsOfType<SpellAOE>().Any(), 3), "no ring");
            Assert.True(Vector3.Distance(Object.FindObjectsOfType<SpellAOE>().First().transform.position, pBot.transform.position) < 0.5f);
            // The bot counts as frozen only when it is hurt and its FrozenBlock is active.
            Assert.True(p.Until(() => Hurt(pBot) && pBot.FrozenBlock.activeSelf, 4), HeroLine(p, pBot));
        }
    }

    [Fact]
    public void UnstableChargeHitsEveryEnemyInItsArea()
    {
        using (Play p = new Play(Quiet(s => s.LevelToUnlockSkill3 = 0)))
        {
            p.Login("OnSorcererClick");
            p.StartMatch("DEATHMATCH");
            p.Wait(0.6);
            Hero[] aBots = p.Game.GetEnemyHeroes().ToArray();
            p.Do("click SkillSlot_3 OnSkillSlotClick");
            // The charge is aimed at the midpoint of the two bots of the deathmatch, so both stand
            // in the area. All(Hurt) needs every enemy damaged.
            Tap(p, (aBots[0].transform.position + aBots[1].transform.position) / 2);
            Assert.True(p.Until(() => aBots.All(Hurt), 4), p.Show());
        }
    }

    [Fact]
    public void IceBarrierShieldsThePlayer()
    {
        using (Play p = new Play(Quiet(s => s.LevelToUnlockSkill5 = 0)))
        {
            p.Login();
            p.StartMatch("DEATHMATCH");
            p.Do("click SkillSlot_5 OnSkillSlotClick");
            // The barrier is found by its name prefix among the player's child objects.
            Assert.True(p.Until(() => p.Game.ThePlayer.GetComponentsInChildren<Transform>().Any(t => t.name.StartsWith("IceBarrier")), 3), "no barrier");
            Assert.Matches("Cooldown=\\d+%", SlotLine(p, 5));
        }
    }

    [Fact]
    public void WalkingOntoABonusTakesItAndTheServerAppliesIt()
    {
        // BonusSeconds of 1 makes bonuses appear soon. ManaRegenSeconds of 600 keeps mana from
        // coming back, so only a POWER bonus can raise it from 9 back to 10.
        using (Play p = new Play(Quiet(s => { s.BonusSeconds = 1; s.ManaRegenSeconds = 600; })))
        {
            p.Login();
            p.StartMatch("DEATHMATCH");
            p.Do("click SkillSlot_2 OnSkillSlotClick");   // ICE_LANCE: 1 mana, not regained in this match
            Assert.True(p.Until(() => p.Game.ThePlayer.Mp == 9, 3), "mana " + p.Game.ThePlayer.Mp);
            Assert.True(p.Until(() => Object.FindObjectsOfType<Bonus>().Any(), 6), "no bonus");
            Bonus pBonus = Object.FindObjectsOfType<Bonus>().OrderBy(b => Vector3.Distance(b.transform.position, p.Game.ThePlayer.transform.position)).First();
            Bonus.BonusTypes eType = pBonus.BonusType;
            // BonusPos names a child of BonusPositions, and the bonus must stand on that point.
            Vector3 vSpot = p.Game.GetCurrentEnvTransform().Find("BonusPositions/" + pBonus.BonusPos).position;
            Assert.True(Vector3.Distance(vSpot, pBonus.transform.position) < 0.1f);
            // pBonus == null becomes true once the Unity object is destroyed, which happens when
            // it is collected.
            Assert.True(Walk(p, vSpot.x, vSpot.z, () => pBonus == null, 10), "the bonus is still there");
            Assert.Contains("OnBonusCollected --> who collected = " + p.Game.ThePlayer.HeroID + ", bonus_id = ", p.Log);
            if (eType == Bonus.BonusTypes.POWER)
                Assert.True(p.Until(() => p.Game.ThePlayer.Mp == 10, 2), "power bonus: mana " + p.Game.ThePlayer.Mp);
            else
                Assert.True(p.Game.ThePlayer.Mp < 10);
        }
    }

    [Fact]
    public void TheBotKillsThePlayerWhoSeesTheTimerAndRespawnsAtItsSpawnPoint()
    {
        // A huge bot power and 1 s casts let the bot kill quickly. A 3 s respawn makes the timer
        // read between 1 and 3.
        using (Play p = new Play(new Settings { BotPowerPercent = 100000, BotCastSeconds = 1, RespawnSeconds = 3 }))
        {
            p.Login();
            p.StartMatch("PRACTICE");
            Hero pMe = p.Game.ThePlayer;
            Assert.True(p.Until(() => pMe.IsDead(), 20), "the bot never killed the player");
            string strScreen = p.Show();
            // The added "\n" makes " dead" match only at the end of the line.
            Assert.Contains(" dead\n", HeroLine(p, pMe) + "\n");
            Assert.True(System.Text.RegularExpressions.Regex.IsMatch(strScreen, "UIRespawnMenu: .*ResTimerText=Respawning in [1-3]"), strScreen + p.Log);
            Assert.True(p.Until(() => !pMe.IsDead(), 6), "no respawn");
            // (3.5, 0, 0) is SpawnPositions/0 of the built map, where i = 0 gives x = 3.5 and z =
            // 0.
            Assert.True(Vector3.Distance(pMe.transform.position, new Vector3(3.5f, 0, 0)) < 0.1f, pMe.transform.position.ToString());
            Assert.DoesNotContain("UIRespawnMenu", p.Show());
        }
    }

    [Fact]
    public void TheCentreFlagCarriedToTheOwnBaseScoresAPip()
    {
        // A one-second FlagRespawnSeconds brings the flag back soon after the capture, so the bots
        // can race for it.
        using (Play p = new Play(Quiet(s => s.FlagRespawnSeconds = 1)))
        {
            p.Login();
            p.StartMatch("WARSONG");
            Hero pMe = p.Game.ThePlayer;
            // The Blue base sits at x = -12 in the built map, which is where the second walk goes.
            Assert.Equal(Hero.PlayerTeams.Blue, pMe.GetTeam());
            Assert.True(Walk(p, 0, 0.5f, () => pMe.HasFlag), "no FLAG_TAKEN:\n" + p.Show());
            p.Wait(0.1);
            Assert.True(pMe.PlayerFlag.activeSelf && !p.Game.CenterFlag.activeSelf, "the hero does not carry the flag");
            Assert.Contains(pMe.Nickname + "</color> picked up the flag!", p.Show());
            Assert.True(Walk(p, -12, 0, () => p.Show().Contains("ScoreCounterPlayer: +One |")), "no capture:\n" + p.Show());
            Assert.Contains("captured the flag!", p.Show());
            Assert.False(pMe.HasFlag);
            // the bots run to the flag: the one that takes it carries it to its own base and scores
            Hero pCarrier = null;
            Assert.True(p.Until(() => (pCarrier = Object.FindObjectsOfType<Hero>().FirstOrDefault(h => h.IsBot && h.HasFlag)) != null, 20), "no bot took the flag");
            // If the carrier is an ally, the player's team reaches a second pip. If it is an
            // enemy, the enemy team gets its first.
            string strScore = pCarrier.GetTeam() == pMe.GetTeam() ? "ScoreCounterPlayer: +One | +Two |" : "ScoreCounterEnemy: +One |";
            Assert.True(p.Until(() => p.Show().Contains(strScore), 20), "no capture by the bot:\n" + p.Show());
        }
    }

    [Fact]
    public void ChatShowsABalloonOnTheHeroAndReachesTheOtherPlayer()
    {
        using (Play p = new Play(Quiet(s => s.BotFillSeconds = 30)))
        using (Peer pBob = DuelWithPeer(p))
        {
            // Argument 1 picks balloon 1, whose child ChatBaloon_1 must show on the player's hero.
            // Bob must receive the same choice as "{p<HeroID>_1}".
            p.Do("click GameHUD OnChatPress 1");
            p.Wait(0.1);
            Assert.Contains(p.Game.ThePlayer.GetComponentsInChildren<Transform>(), t => t.name == "ChatBaloon_1" && t.gameObject.activeInHierarchy);
            Assert.Equal("{p" + p.Game.ThePlayer.HeroID + "_1}", pBob.Next('p', 3, p));
        }
    }

    [Fact]
    public void TheResultsShowTheRewardsAndTheMenuThenMatchesTheServer()
    {
        // the draw's 13 gold is not a multiple of 5; its XP takes the wizard from level 1 to 3 (10 + 20), the level of skill 4
        using (Play p = new Play(Quiet(s => { s.MatchSeconds = 6; s.DuelReward = 26; s.XpDraw = 30; s.ExpNextRateBase = 10; s.LevelToUnlockSkill3 = 2; s.LevelToUnlockSkill4 = 3; })))
        {
            p.Login();
            p.StartMatch("DUEL");
            Assert.True(p.Until(() => p.Show().Contains("UIGameResults"), 15), p.Show());
            string strScreen = p.Show();
            Assert.Contains("+Draw", strScreen);
            Assert.Contains("GoldRewardText=+13", strScreen);
            Assert.Contains("XpRewardText=+30 xp", strScreen);
            Assert.True(p.Until(() => p.Show().Contains("+CollectButton"), 10), p.Show());
            // Stats, level and XP are read from the results screen before leaving, so they can be
            // compared with the main menu afterwards.
            string strStats = Regex.Match(p.Show(), "HpStatText=\\d+ \\| PowStatText=\\d+").Value;
            string strXp = Regex.Match(p.Show(), "XpText=\\d+/\\d+").Value, strLevel = Regex.Match(p.Show(), "LevelText=\\d+").Value;
            Assert.True(p.Game.HaveShownUnlockedSkillUI(p.Game.GameHUD.SkillSlot_4.GetSkill()), "skill 4 not announced");
            p.Do("click GameResultsMenu OnLeaveClick");
            PlayerRecord r = p.Record();
            // 108 = the starting 100 minus the duel fee of 5 plus the draw's 13 gold.
            Assert.Equal(108, r.Gold);
            Assert.True(p.Until(() => p.InMainMenu() && p.Show().Contains("GoldText=" + r.Gold + " "), 8), p.Show());
            // The menu's XP bar shows the stored XP against Level × 10, which is the next-level
            // need under ExpNextRateBase of 10.
            Assert.Contains("ExpText=" + r.Xp[1] + "/" + r.Level[1] * 10 + " ", p.Show());
            Assert.Contains(strLevel + " | " + strXp.Replace("XpText", "ExpText"), p.Show());   // the results end at the new level
            Assert.Contains(strStats.Replace("HpStat", "ClassHp").Replace("PowStat", "ClassPower"), p.Show());   // the new level's stats
        }
    }
}
