/*
 * Drives the game's wire protocol against a test server (Peer) while the game runs in a scripted
 * session (Play). The protocol parts covered are MsgPacket parsing and building, GameClient's
 * length-prefixed framing, the login handshake, player data reaching the menus, motto filtering
 * and retrying a failed connection. LogIn scripts the handshake that most tests start with. Frame
 * builds raw frames for tests that must split or join socket writes. Every test opens its own Peer
 * and Play in using blocks, so both are disposed even when an assertion throws.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;
using MsgTypes = MsgPacket.MsgTypeInfo.MsgTypes;

/// <summary>
/// Tests that touch the network create their own listening Peer, so no test depends on a running
/// game server.
/// </summary>
public class ProtocolTests
{
    // CLASS_CONFIRM: WIZARD; fees practice 1, duel 2, deathmatch 3, warsong 7; pot costs 11 12 13;
    // rewards 4 5 6 and warsong 8; no level or match requirements.
    public const string CONFIRM = "{f5_Cippo_1_local_1_1_0_50_1_2_3_11_12_13_4_5_6_0_0_0_100_500_0_3600_7_8_0}";
    // UPDATE_PLAYER_DATA: WIZARD level 5 xp 120, PRIEST level 3 xp 45; xp rate 50; gold 777; hp 100 + 10 a level;
    // warlock locked, sorcerer unlocked; potions unlocked, 4 5 6 owned; skill levels 1..5 by the wire order.
    public const string DATA = "{j5_105120,203045,001000,301000,401000_50_777_100_10_2_0_1_3_5_7_1_4_5_6_0_2_0"
        + "_1$1$1$1$1_2$2$2$2$2_3$3$3$3$3_4$4$4$4$4_5$5$5$5$5_100_5_5_q01=0=0-q02=0=0-q03=0=0}";

    /// <summary>The game logs in (wizard button) on the test's own server as client 5 with exact packets.</summary>
    internal static void LogIn(Play p, Peer kServer, string strConfirm = CONFIRM, string strData = DATA)
    {
        p.Do("click GameManager OnFrostWizardClick");
        Assert.True(kServer.Accept(p), "the game did not connect");
        // "{a5}" gives the game client id 5; every later packet to it must carry 5 as field 0, or
        // the game drops it (see BadFramesAreDroppedAndTheNextOneIsRead).
        kServer.Send("{a5}");
        // CONFIRM and DATA go out only after the game's 'e' packet, the class select, arrives
        // within 3 seconds, so the handshake keeps its order.
        Assert.NotNull(kServer.Next('e', 3, p));
        kServer.Send(strConfirm);
        kServer.Send(strData);
        // The screen dump goes into the failure message, so a stalled login shows where it
        // stopped.
        Assert.True(p.Until(p.InMainMenu, 5), "main menu not reached:\n" + p.Show());
    }

    static byte[] Frame(string strMessage)
    {
        // Non-ASCII characters become '?' here, so tests pass only ASCII text.
        byte[] aData = Encoding.ASCII.GetBytes(strMessage);
        // The prefix is the 4-byte int from BitConverter, in the machine's byte order, followed by
        // the payload; "{a5}" becomes 04 00 00 00 and then 4 bytes, 8 bytes in all.
        return BitConverter.GetBytes(aData.Length).Concat(aData).ToArray();
    }

    // ---------------------------------------------------------------- MsgPacket

    [Theory]
    [InlineData("{j7_abc_5}", MsgTypes.UPDATE_PLAYER_DATA, "7_abc_5")]
    [InlineData("{S7_q{0}1}", MsgTypes.QUEST_COMPLETE, "7_q01")]       // braces anywhere are removed
    [InlineData("{T7_q01=0=0_}", MsgTypes.QUEST_REFRESH, "7_q01=0=0")] // a trailing _ is cut
    [InlineData("{?7_1}", null, null)]                                 // unknown type char
    public void ReceivedPayloadGivesTypeAndData(string strPayload, MsgTypes? eType, string strData)
    {
        // The payload is given whole, with its braces, as it comes off the wire.
        MsgPacket kPacket = new MsgPacket(strPayload);
        // Only the row with the unknown type char '?' is expected to be invalid.
        Assert.Equal(eType == null, kPacket.invalidPacket);
        if (eType != null)
        {
            Assert.Equal(eType.Value, kPacket.Type);
            Assert.Equal(strData, kPacket.Data);
            // ClientID reads field 0, which is 7 in every valid row.
            Assert.Equal(7, kPacket.ClientID());
        }
    }

    [Fact]
    public void BuiltPacketCutsATrailingUnderscoreButKeepsItsFields()
    {
        // CLASS_SELECT with an empty motto: the friend token keeps its last character on the wire.
        MsgPacket kPacket = new MsgPacket(MsgTypes.CLASS_SELECT, "7_11_a1b2c3d4e5f6g7_Merlin_WIZARD_B12345_");
        // ToString puts the type char and the braces around the data and cuts only the one
        // trailing '_'.
        Assert.Equal("{e7_11_a1b2c3d4e5f6g7_Merlin_WIZARD_B12345}", kPacket.ToString());
        // Fields count from 0 after splitting on '_': 7, 11, the token, Merlin, WIZARD, then
        // B12345 at index 5.
        Assert.Equal("B12345", kPacket.GetField(5));
        Assert.Equal("{b7_40}", new MsgPacket(MsgTypes.PING, "7_40").ToString());
    }

    [Fact]
    public void MissingFieldsReadAsZeroEmptyAndFalse()
    {
        // "{L7_3}" has only fields 0 and 1, so index 2 exercises the missing-field defaults.
        MsgPacket kPacket = new MsgPacket("{L7_3}");
        Assert.Equal(3, kPacket.GetInt(1));
        Assert.True(kPacket.GetBool(1));
        Assert.Equal(0, kPacket.GetInt(2));
        Assert.Equal(0f, kPacket.GetFloat(2));
        Assert.False(kPacket.GetBool(2));
        Assert.Equal("", kPacket.GetField(2));
        // GetBool is false for -1, so it is not simply "any nonzero value".
        Assert.False(new MsgPacket("{L7_-1}").GetBool(1));
        Assert.Equal(0, new MsgPacket("{L}").GetInt(1));   // no fields at all
    }

    [Fact]
    public void FloatsAreReadWithADotOnACommaLocale()
    {
        // The current culture is saved because the test changes it for the whole thread.
        CultureInfo kCulture = CultureInfo.CurrentCulture;
        // de-DE uses a comma as its decimal separator, so a culture-sensitive parse would misread
        // "1.5".
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Equal(1.5f, new MsgPacket("{w7_1.5}").GetFloat(1));
        }
        finally
        {
            // Restoring the culture in finally keeps later tests on this thread unaffected when
            // the assertion fails.
            CultureInfo.CurrentCulture = kCulture;
        }
    }

    // ---------------------------------------------------------------- GameClient framing

    [Fact]
    public void FirstStartSetsTheIdALaterOneDoesNot()
    {
        using (Peer kServer = Peer.Listen())
        using (Play p = new Play(bServer: false))
        {
            p.Do("click GameManager OnFrostWizardClick");
            Assert.True(kServer.Accept(p));
            // Both frames arrive in one read, so the reader must split them by their length
            // prefixes; the second start, "{a9}", must not replace id 5.
            kServer.SendRaw(Frame("{a5}").Concat(Frame("{a9}")).ToArray());   // two frames in one write
            string strSelect = kServer.Next('e', 3, p);
            Assert.StartsWith("{e5_11_" + GameManager.UDID + "_", strSelect);
            Assert.StartsWith("{b5_", kServer.Next('b', 3, p));
            Assert.Equal(5, p.Game.GetComponent<GameClient>().ID);
            // No second 'e' within half a second shows that the later start did not repeat the
            // class select.
            Assert.Null(kServer.Next('e', 0.5, p));
        }
    }

    [Fact]
    public void BadFramesAreDroppedAndTheNextOneIsRead()
    {
        using (Peer kServer = Peer.Listen())
        using (Play p = new Play(bServer: false))
        {
            LogIn(p, kServer);
            // The next four frames are each rejected for a different reason, and none of them may
            // end the connection.
            kServer.Send("{?5_50_0_0_0}");    // unknown type
            kServer.Send("{L}");              // no data
            kServer.Send("{Lx_60_0_0_0}");    // field 0 not an integer
            kServer.Send("{L7_70_0_0_0}");    // another client's
            kServer.Send("{L5_42_1_2_3}");
            // Frames are handled in order, so seeing 42 proves the reader got past all four bad
            // frames.
            Assert.True(p.Until(() => p.Show().Contains("UsersOnlineText=Players online : 42"), 3), p.Show());
            // Still being in the main menu shows no bad frame caused a disconnect.
            Assert.True(p.InMainMenu());
        }
    }

    [Fact]
    public void FramesSplitInPiecesOrOver8KbAreReadWhole()
    {
        using (Peer kServer = Peer.Listen())
        using (Play p = new Play(bServer: false))
        {
            LogIn(p, kServer);
            byte[] aFrame = Frame("{L5_42_1_2_3}");
            // The split falls inside the 4-byte length, and the 0.3-second wait lets the game read
            // the first piece on its own.
            kServer.SendRaw(aFrame.Take(2).ToArray());    // the length arrives in two pieces
            p.Wait(0.3);
            kServer.SendRaw(aFrame.Skip(2).ToArray());
            Assert.True(p.Until(() => p.Show().Contains("UsersOnlineText=Players online : 42"), 3), p.Show());
            // This frame is over 9000 bytes; the next frame's 44 can appear only if the reader
            // consumed the large one whole by its length.
            kServer.Send("{L5_43_1_2_3_" + new string('x', 9000) + "}");
            kServer.Send("{L5_44_1_2_3}");
            Assert.True(p.Until(() => p.Show().Contains("UsersOnlineText=Players online : 44"), 3), p.Show());
        }
    }

    [Fact]
    public void ServerEndingTheConnectionSendsTheGameBackToTheLogin()
    {
        using (Peer kServer = Peer.Listen())
        using (Play p = new Play(bServer: false))
        {
            LogIn(p, kServer);
            // With the server's sending side closed, the game's read reaches end of stream.
            kServer.StopSending();     // the game's reads end, its writes still go through
            // Reaching end of stream must bring back the login menu within 3 seconds.
            Assert.True(p.Until(() => p.Game.LoginMenu.gameObject.activeSelf, 3), p.Show());
            Assert.False(p.InMainMenu());
        }
    }

    [Fact]
    public void PangForThisClientUpdatesTheRtt()
    {
        using (Peer kServer = Peer.Listen())
        using (Play p = new Play(bServer: false))
        {
            LogIn(p, kServer);
            // Waiting for the game's ping first means a ping is outstanding when the pangs arrive.
            Assert.NotNull(kServer.Next('b', 3, p));
            p.Wait(0.3);
            // A pang carrying client id 9 must be ignored, so the RTT stays 0.
            kServer.Send("{c9}");
            p.Wait(0.4);
            Assert.Equal(0f, p.Game.GetRTT());
            kServer.Send("{c5}");
            Assert.True(p.Until(() => p.Game.GetRTT() > 0, 2));
            // The waits after the ping arrived keep the measured RTT above zero and inside this
            // window.
            Assert.InRange(p.Game.GetRTT(), 150f, 1500f);
        }
    }

    // ---------------------------------------------------------------- CLASS_CONFIRM and UPDATE_PLAYER_DATA

    [Fact]
    public void PlayerDataAndClassConfirmFieldsReachTheMenus()
    {
        using (Peer kServer = Peer.Listen())
        using (Play p = new Play(bServer: false))
        {
            LogIn(p, kServer);
            string strMain = LoginTests.Line(p.Show(), "UIMain");
            // The expected values come from DATA: xp rate 50 × level 5 gives the 250 cap, and hp
            // 100 + 10 × 5 levels gives 150.
            foreach (string strItem in new[] { "SelectedClassText=WIZARD", "LevelText=5", "ExpText=120/250", "GoldText=777",
                "ClassHpText=150", "PotXpCounterText=4", "PotHpCounterText=5", "PotPwCounterText=6" })
                Assert.Contains(strItem, strMain);

            p.Do("click ClassButton_PRIEST OnClassButtonClick");
            // The same rule for the priest at level 3: 50 × 3 gives 150.
            Assert.Contains("LevelText=3 | ExpText=45/150", p.Show());
            p.Do("click ClassButton_WARLOCK OnClassButtonClick");
            Assert.Contains("+LockedChar", LoginTests.Line(p.Show(), "UIMain"));
            p.Do("click ClassButton_SORCERER OnClassButtonClick");
            Assert.DoesNotContain("+LockedChar", LoginTests.Line(p.Show(), "UIMain"));

            // skill levels come in the order WIZARD, SHAMAN, PRIEST, WARLOCK, SORCERER
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, new[] { Skill.SkillTypes.FROSTBOLT, Skill.SkillTypes.FIREBOLT, Skill.SkillTypes.BOLT_OF_LIGHT,
                Skill.SkillTypes.CHAOS_BOLT, Skill.SkillTypes.MAGIC_MISSILE }.Select(Skill.GetSkillLevel));
            p.Do("click ClassButton_WIZARD OnClassButtonClick");
            p.Do("click MainMenu OnSkillsClick");
            // The panel shows the stored level plus one: wizard skill level 1 appears as 2.
            Assert.Contains("SkillLevelText=2", LoginTests.Line(p.Show(), "UISkills/SkillItem_01"));
            Assert.Contains("SkillUpgradeCostText=200", LoginTests.Line(p.Show(), "UISkills/SkillItem_01"));
            p.Do("click SkillsPanel OnCloseClick");

            // The short wait lets the game mode panel fill in before the screen is read.
            p.Do("click MainMenu OnPlayClick");
            p.Wait(0.1);
            string strModes = p.Show();
            // Each mode's fee and prize must match its position in CONFIRM.
            Assert.Contains("FeeGoldText=1 | PrizeGoldText=4", LoginTests.Line(strModes, "UIGameMode/PRACTICE"));
            Assert.Contains("FeeGoldText=2 | PrizeGoldText=5", LoginTests.Line(strModes, "UIGameMode/DUEL"));
            Assert.Contains("FeeGoldText=3 | PrizeGoldText=6", LoginTests.Line(strModes, "UIGameMode/DEATHMATCH"));
            Assert.Contains("FeeGoldText=7 | PrizeGoldText=8", LoginTests.Line(strModes, "UIGameMode/WARSONG"));
            p.Do("click GameModePanel OnCloseClick");
            p.Do("click MainMenu OnShopClick");
            p.Wait(0.1);
            string strShop = p.Show();
            // Shop items 6, 7 and 8 are the xp, health and power potions, priced 11, 12 and 13 by
            // CONFIRM.
            Assert.Contains("GoldPriceText=11", LoginTests.Line(strShop, "UIShop/ShopItem_6"));
            Assert.Contains("GoldPriceText=12", LoginTests.Line(strShop, "UIShop/ShopItem_7"));
            Assert.Contains("GoldPriceText=13", LoginTests.Line(strShop, "UIShop/ShopItem_8"));
        }
    }

    // ---------------------------------------------------------------- motto

    [Theory]
    [InlineData("a_b$c-d=e", "abcde")]
    [InlineData("x@y.z;w*v,u", "xyzwvu")]
    [InlineData("£(I'm) ok!", "Im ok!")]
    public void MottoLosesTheProtocolsSeparators(string strTyped, string strKept)
    {
        using (Play p = new Play(bServer: false))
        {
            // The input holds the protocol's separators _ $ - = along with @ . ; * , £ ( ' ), all
            // of which must go; letters, spaces and '!' stay.
            p.Do("type MottoInput " + strTyped);
            p.Do("click FriendsPanel ConfirmMotto");
            Assert.Equal(strKept, p.Game.Motto);
            Assert.Equal(strKept, p.Game.FriendsPanel.MottoInput.text);
        }
    }

    // ---------------------------------------------------------------- failed connection

    [Fact]
    public void HostThatDoesNotResolveKeepsTheGameRetrying()
    {
        using (Play p = new Play())
        {
            p.Do("click Server_Live OnServerButtonClick");
            p.Do("click GameManager OnFrostWizardClick");
            // The first failure shows that the unresolvable host made the connection fail.
            Assert.True(p.Until(() => p.Log.Contains("connection failed"), 5), p.Log);
            // More than two pieces after the split means at least two failures were logged, so the
            // game tried again.
            Assert.True(p.Until(() => p.Log.Split("connection failed").Length > 2, 8), "no retry:\n" + p.Log);
            Assert.Contains("+ConnectingStuff", LoginTests.Line(p.Show(), "UILoginMenu"));
            // The newline in front lets an exception on the log's first line match as well.
            Assert.DoesNotContain("\nException: ", "\n" + p.Log);
            p.Do("click Server_Local OnServerButtonClick");
            // Switching to the local server must complete a login, so the retry loop picks up the
            // newly chosen server.
            Assert.True(p.Until(p.InMainMenu, 8), "no login after choosing the local server:\n" + p.Show());
        }
    }
}
