// Rules the match jobs rest on, checked against a server of the test's own (exact frames): the users string of
// MATCH_START, the match request's refusals, a failed END_CAST.
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class MatchRulesTests
{
    const int ME = 7;
    const string FULL = "_00000000_00000_210_210_10_4_0_0}";

    /// <summary>Answers the game's login as the server would (client id 7, WIZARD level 1) and waits for the main menu.</summary>
    static void Login(Play p, Peer pServer, int iGold = 100, int iPracticeFee = 0, int iMinLevelForPractice = 0)
    {
        p.Do("click GameManager OnFrostWizardClick");
        Assert.True(pServer.Accept(p), "the game did not connect");
        pServer.Send("{a" + ME + "}");
        Assert.NotNull(pServer.Next('e', 5, p));
        pServer.Send("{f" + ME + "_Me_1_local_1_0_3600_50_" + iPracticeFee + "_5_10_10_10_10_5_20_30_" + iMinLevelForPractice + "_0_0_30_100_0_3600_10_30_0}");
        pServer.Send("{j" + ME + "_001000,101000,201000,301000,401000_50_" + iGold + "_200_10_2_1_1_3_5_7_1_0_0_0_0_0_0"
            + string.Concat(Enumerable.Repeat("_0$0$0$0$0", 5)) + "_20_5_3_-}");
        Assert.True(p.Until(p.InMainMenu, 5), "main menu not reached:\n" + p.Show());
    }

    static void StartMatch(Play p, Peer pServer, string strUsers)
    {
        pServer.Send("{m" + ME + "_7_MapForest01}");
        pServer.Send("{l" + ME + "_1_7_" + strUsers + "_3}");
        pServer.Send("{k" + ME + "_180_180_0}");
        Assert.True(p.Until(() => p.Game.ThePlayer.IsPlaying, 3), p.Log);
    }

    static string Describe(Hero h)
    {
        Vector3 v = h.transform.position;
        return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} r{4} ({5:0.0},{6:0.0})",
            h.Nickname, h.PlayerType, h.IsBot ? "bot" : "human", h.GetTeam(), h.Rank, v.x, v.z);
    }

    [Theory]
    // teams: the own entry (anywhere in the list) sets the player's team, rank and spawn (its nickname stays the local one);
    // an ally of that team, enemies on the other; rank <= -1 is a bot; spawns under SpawnPositions/<team>/<n>
    [InlineData("Ally$9$2$44$1$4|Other$7$1$44$0$3|Bot1$1001$0$66$0$-1|Bot2$1002$4$66$1$-7|",
        "Cippo Player human Blue r3 (-3.5,-3.0); Ally FriendlyPlayer human Blue r4 (-3.5,-1.0); Bot1 Enemy bot Red r-1 (3.5,-3.0); Bot2 Enemy bot Red r-7 (3.5,-1.0)")]
    // no teams: everyone else is an enemy, rank 0 is not a bot; spawns under SpawnPositions/<n>;
    // the element after the last '|' is ignored
    [InlineData("Rival$9$0$-1$0$0|Other$7$1$-1$1$12|Ghost$1001$3$-1$2$-1",
        "Cippo Player human None r12 (-3.5,0.0); Rival Enemy human None r0 (3.5,0.0)")]
    public void UsersStringOfMatchStartMakesTheHeroes(string strUsers, string strExpected)
    {
        using (Peer pServer = Peer.Listen())
        using (Play p = new Play(bServer: false))
        {
            Login(p, pServer);
            StartMatch(p, pServer, strUsers);
            string strHeroes = string.Join("; ", Object.FindObjectsOfType<Hero>().OrderBy(h => h != p.Game.ThePlayer).ThenBy(h => h.HeroID).Select(Describe));
            Assert.Equal(strExpected.Replace("Cippo", p.Game.Nickname), strHeroes);
        }
    }

    [Theory]
    [InlineData(10, 0, "not enough gold!")]       // the fee is above the gold
    [InlineData(0, 1, "Requires Level < 1")]      // practice is for levels below MIN_LEVEL_FOR_PRACTICE
    public void RefusedPracticeRequestShowsWhyAndSendsNothing(int iFee, int iMinLevel, string strWhy)
    {
        using (Peer pServer = Peer.Listen())
        using (Play p = new Play(bServer: false))
        {
            Login(p, pServer, 5, iFee, iMinLevel);
            p.Do("click MainMenu OnPlayClick");
            p.Do("click PRACTICE OnRequestClick");
            Assert.Contains(strWhy, p.Show());
            Assert.DoesNotContain("+FindingMatch", p.Show());
            Assert.Null(pServer.Next('g', 4.5, p));   // a practice request goes out 2-4 s after the click
            Assert.False(p.Game.IsMatchingOrPlaying());
        }
    }

    [Fact]
    public void ABotWithoutTeamsTargetsThePlayerAndItsChargeHitsWhereItLands()
    {
        using (Peer pServer = Peer.Listen())
        using (Play p = new Play(bServer: false))
        {
            Login(p, pServer);
            StartMatch(p, pServer, "Me$7$0$-1$0$3|Bot$1001$1$-1$1$-1|");
            pServer.Send("{w7" + FULL);
            pServer.Send("{w1001" + FULL);
            Assert.StartsWith("{M7_1001_7_", pServer.Next('M', 3, p));   // BOT_RANGE to the player, its only opponent
            // UNSTABLE_CHARGE of the bot (bxx): it lands beside the player, far from the player's aim (never set)
            int iCharge = (int)Skill.SkillTypes.UNSTABLE_CHARGE;
            pServer.Send("{u7_1001_1_" + iCharge + "_bxx_0_7_7_1_0}");
            Assert.Equal("{v7_1001_7_" + iCharge + "}", pServer.Next('v', 2, p));
        }
    }

    [Fact]
    public void AThunderboltFliesToItsTargetAndGoesOut()
    {
        using (Peer pServer = Peer.Listen())
        using (Play p = new Play(bServer: false))
        {
            Login(p, pServer);
            StartMatch(p, pServer, "Me$7$1$-1$0$3|Foe$9$0$-1$1$4|");
            pServer.Send("{w7" + FULL);
            pServer.Send("{w9" + FULL);
            pServer.Send("{v7_9_7_10_" + (int)Skill.SkillTypes.THUNDERBOLT + "_0_0_0000}");
            Assert.True(p.Until(() => Object.FindObjectsOfType<Thunderbolt>().Any(), 2), "no thunderbolt");
            Assert.True(p.Until(() => !Object.FindObjectsOfType<Thunderbolt>().Any(), 1), "the thunderbolt flies on");
        }
    }

    [Fact]
    public void FailedEndCastStopsOnlyTheCastersCast()
    {
        using (Peer pServer = Peer.Listen())
        using (Play p = new Play(bServer: false))
        {
            Login(p, pServer);
            StartMatch(p, pServer, "Me$7$1$-1$0$3|Foe$9$2$-1$1$4|");
            pServer.Send("{w7" + FULL);
            pServer.Send("{w9" + FULL);
            pServer.Send("{s7_7_9_1_2_0}");    // the player casts FROSTBOLT at Foe, 2 s
            pServer.Send("{s7_9_7_18_2_0}");   // Foe casts SHADOWBOLT at the player, 2 s
            Hero pMe = p.Game.ThePlayer, pFoe = p.Game.GetHero(9);
            Assert.True(p.Until(() => pMe.IsCastBarActive() && pFoe.IsCastBarActive(), 3), "casts not started");
            pServer.Send("{u7_7_0}");
            Assert.True(p.Until(() => !pMe.IsCastBarActive(), 2), "the player's cast goes on");
            p.Wait(0.3);
            Assert.True(pFoe.IsCastBarActive(), "Foe's cast stopped too");
            Assert.Equal(10, pMe.Mp);
            Assert.Empty(Object.FindObjectsOfType<SpellProjectile>());
        }
    }
}
