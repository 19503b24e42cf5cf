using System;
using System.Linq;
using GooglePlayGames;
using UnityEngine;
using Xunit;

public class LoginTests
{
    /// <summary>The line of the screen for that element ("UIMain:", "UIGameMode/DUEL:"), or "".</summary>
    public static string Line(string strScreen, string strElement)
    {
        // Keeps the first line that is exactly the element or starts with the element and a colon.
        // "UIOptions" matches "UIOptions: +GPLoginLabel" but not "UIOptionsPanel: ...". When
        // nothing matches it returns "" rather than null, so a later Contains fails the assertion
        // instead of throwing.
        return strScreen.Split('\n').FirstOrDefault(s => s.StartsWith(strElement + ":") || s == strElement) ?? "";
    }

    [Fact]
    public void FirstLoginWithAClassReachesTheMainMenu()
    {
        using (Play p = new Play())
        {
            Assert.Contains("UILoginMenu", p.Show());
            // Clicks the priest button, waits for the main menu and dismisses the unlocked-potions
            // popup if it appears.
            p.Login("OnPriestClick");
            string strScreen = p.Show();
            Assert.Contains("SelectedClassText=PRIEST", strScreen);
            Assert.Contains("GoldText=100", strScreen);
            Assert.Contains("NicknameText=" + p.Game.Nickname, strScreen);
            // The server record stores the class as a number; this test pins PRIEST to 2, as the
            // second-start test pins WARLOCK to 3.
            Assert.Equal(2, p.Record().Class);
        }
    }

    // A later start logs in by itself, with the class picked before, on the server chosen before.
    [Fact]
    public void SecondStartLogsInByItselfWithTheClassChosenBefore()
    {
        // The server lives outside both Plays because Play.Dispose stops any server it owns; the
        // second start must find the record the first one made.
        GameServer.Server kServer = new GameServer.Server(new GameServer.Settings());
        kServer.Start();
        try
        {
            string strFolder;
            using (Play p = new Play(bServer: false))
            {
                // Reusing the folder makes the second Play read the same PlayerPrefs.txt, which
                // holds the saved class.
                strFolder = p.Folder;
                p.Login("OnWarlockClick");
            }

            using (Play p = new Play(bServer: false, strFolder: strFolder))
            {
                // Right after the build, with no click sent, the login screen must already show
                // its connecting state.
                Assert.Contains("+ConnectingStuff", Line(p.Show(), "UILoginMenu"));
                // Allows 12 seconds, more than Until's default of 10, for the automatic connect
                // and login.
                Assert.True(p.Until(p.InMainMenu, 12), "no login by itself:\n" + p.Show() + p.Log);
                Assert.Contains("SelectedClassText=WARLOCK", p.Show());
                Assert.Equal(3, kServer.FindPlayer(GameManager.UDID).Class);
            }
        }
        finally
        {
            kServer.Stop();
        }
    }

    // A class button of the main menu selects that class: shown, its skills in the slots, saved.
    [Fact]
    public void ClassButtonChangesTheClassInTheMainMenu()
    {
        using (Play p = new Play())
        {
            p.Login();
            p.Do("click ClassButton_SHAMAN OnClassButtonClick");
            // Runs frames for a tenth of a second so the class change reaches the screen before it
            // is read.
            p.Wait(0.1);
            string strScreen = p.Show();
            Assert.Contains("SelectedClassText=SHAMAN", strScreen);
            Assert.Contains("+Border", Line(strScreen, "UIMain/ClassButton_SHAMAN"));
            Assert.DoesNotContain("+Border", Line(strScreen, "UIMain/ClassButton_WIZARD"));
            // The shaman's first and fifth slots must hold FIREBOLT and ENTANGLING_ROOTS once the
            // class changes.
            Assert.Equal(Skill.SkillTypes.FIREBOLT, p.Game.GameHUD.SkillSlot_1.SkillType);
            Assert.Equal(Skill.SkillTypes.ENTANGLING_ROOTS, p.Game.GameHUD.SkillSlot_5.SkillType);
            Assert.Equal("SHAMAN", PlayerPrefs.GetString("LastSelectedClass", ""));
        }
    }

    // Nickname, motto and the sound and music switches are kept after a restart; the server learns
    // the nickname and motto from the next CLASS_SELECT.
    [Fact]
    public void NicknameMottoAndSwitchesAreKeptAfterARestart()
    {
        GameServer.Server kServer = new GameServer.Server(new GameServer.Settings());
        kServer.Start();
        try
        {
            string strFolder;
            using (Play p = new Play(bServer: false))
            {
                strFolder = p.Folder;
                p.Login();
                p.Do("type NicknameInput Merlin");
                p.Do("click MainMenu ConfirmNickname");
                p.Do("click MainMenu OnFriendsClick");
                // The motto includes a comma, an apostrophe and parentheses. The next assertion
                // expects them stripped to "Hi Im Merlin", and the server record checked after the
                // restart expects the same.
                p.Do("type MottoInput Hi, I'm (Merlin)");
                p.Do("click FriendsPanel ConfirmMotto");
                Assert.Contains("MottoInput=[Hi Im Merlin]", p.Show());
                p.Do("click FriendsPanel OnCloseClick");
                p.Do("click MainMenu OnOptionsClick");
                // Each switch is clicked once from its starting state, so both end disabled.
                p.Do("click OptionsPanel OnSoundsToggleClick");
                p.Do("click OptionsPanel OnMusicsToggleClick");
                string strScreen = p.Show();
                Assert.Contains("NicknameInput=[Merlin]", strScreen);
                Assert.Contains("+SoundDisabledIcon", strScreen);
                Assert.Contains("+MusicDisabledIcon", strScreen);
            }

            using (Play p = new Play(bServer: false, strFolder: strFolder))
            {
                // No login click is sent: the restart must log in by itself from the saved data.
                Assert.True(p.Until(p.InMainMenu, 12), "no login after restart:\n" + p.Show());
                Assert.Contains("NicknameText=Merlin", p.Show());
                GameServer.PlayerRecord kRecord = kServer.FindPlayer(GameManager.UDID);
                Assert.Equal("Merlin", kRecord.Nickname);
                Assert.Equal("Hi Im Merlin", kRecord.Motto);
                p.Do("click MainMenu OnOptionsClick");
                string strOptions = Line(p.Show(), "UIOptions");
                Assert.Contains("+SoundDisabledIcon", strOptions);
                Assert.Contains("+MusicDisabledIcon", strOptions);
                // Neither the sound nor the music enabled icon may still show beside the disabled
                // ones.
                Assert.DoesNotContain("EnabledIcon", strOptions);
            }
        }
        finally
        {
            kServer.Stop();
        }
    }

    // Reset data goes back to the login screen with the saved data cleared and a default nickname.
    [Fact]
    public void ResetDataGoesBackToLoginWithDataCleared()
    {
        using (Play p = new Play())
        {
            p.Login("OnPriestClick");
            p.Do("type NicknameInput Merlin");
            p.Do("click MainMenu ConfirmNickname");
            p.Do("click MainMenu OnResetDataClick");
            Assert.True(p.Until(() => p.Game.LoginMenu.gameObject.activeSelf, 2), p.Show());
            Assert.DoesNotContain("UIMain", p.Show());
            Assert.True(p.Game.FirstLogin);
            Assert.Equal("none", PlayerPrefs.GetString("LastSelectedClass", "none"));
            Assert.NotEqual("Merlin", p.Game.Nickname);
            // The reset nickname must be one of these default names, not the Merlin set before the
            // reset.
            Assert.Contains(p.Game.Nickname, "Cippo Teddy Momba Sorcer Humba Frosty Spark Silver Dood Hoobi Puppez Lolwut Granny Cipol Gordon Durax Fastum Trevor Giusy Elsea Poop Vincent Goku Hammer Mimmo Burns Pork Wooda Mommah Tuco Walter James".Split(' '));
        }
    }

    // Google Play sign-in from the options (shown state, logs out and in), achievements earned in play
    // are unlocked, and the achievements screen tells the server and lists them.
    [Fact]
    public void GooglePlaySignInAndAchievements()
    {
        // The listener takes the game's port before Play builds the scene, so the game connects to
        // this test's peer.
        using (Peer kServer = Peer.Listen())
        using (Play p = new Play(bServer: false))
        {
            ProtocolTests.LogIn(p, kServer);
            p.Do("click MainMenu OnOptionsClick");
            Assert.Contains("+GPLoginLabel", Line(p.Show(), "UIOptions"));
            p.Do("click OptionsPanel OnLogClick");
            Assert.Contains("+GPLogoutLabel", Line(p.Show(), "UIOptions"));
            // Next is given the Play so frames keep running while it waits. The id after "g" has
            // the shape GetUserId builds.
            Assert.Equal("{J5_g" + GameManager.UDID + "}", kServer.Next('J', 3, p));
            p.Do("click OptionsPanel OnLogClick");
            Assert.Contains("+GPLoginLabel", Line(p.Show(), "UIOptions"));
            // The third click signs in again, because UnlockAchievement answers false without
            // unlocking while signed out.
            p.Do("click OptionsPanel OnLogClick");
            p.Do("click OptionsPanel OnCloseClick");

            p.Do("type NicknameInput Merlin");
            p.Do("click MainMenu ConfirmNickname");
            // Confirming a nickname earns call_me_bond, and it must be the only achievement
            // unlocked so far.
            Assert.Equal(new[] { "achievement_call_me_bond" }, PlayGamesPlatform.Instance.UnlockedAchievements);

            p.Do("click MainMenu OnAchievementsClick");
            // ShowAchievementsUI writes the list through Debug.Log, which Play captures in Log, so
            // the next two assertions read it there.
            Assert.Equal("{H5}", kServer.Next('H', 3, p));
            Assert.Contains("[x] achievement_call_me_bond", p.Log);
            Assert.Contains("[ ] achievement_first_blood", p.Log);
            Assert.True(p.InMainMenu(), "the achievements screen disconnected the game:\n" + p.Show());
        }
    }

    // Sharing on WhatsApp where there is none tells the player so.
    [Fact]
    public void WhatsAppShareWithoutWhatsAppSaysNotFound()
    {
        using (Play p = new Play())
        {
            p.Login();
            p.Do("click MainMenu OnShareClick");
            p.Wait(0.1);
            Assert.Contains("WaitingPopupText=whatsapp not found!", p.Show());
        }
    }

    // A too old client gets the reject screen, a banned one the banned screen with its id; neither reconnects.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void RejectedOrBannedClientStopsAtItsScreen(bool bBanned)
    {
        // A required version of 12 must reject this client. With 11 the version passes, so only
        // the ban can stop it.
        GameServer.Settings kSettings = new GameServer.Settings { RequiredClientVersion = bBanned ? 11 : 12 };
        using (Play p = new Play(kSettings))
        {
            kSettings.BannedUdids.Add(bBanned ? GameManager.UDID : "nobody");
            p.Do("click GameManager OnFrostWizardClick");
            string strMenu = bBanned ? "ClientBannedMenu" : "ClientRejectMenu";
            Assert.True(p.Until(() => p.Show().Contains(strMenu), 3), p.Show());
            // Waits six seconds so any reconnect attempt would happen and show up in the log.
            p.Wait(6);
            string strScreen = p.Show();
            Assert.Contains(strMenu, strScreen);
            if (bBanned)
                Assert.Contains("UserIdBannedText=" + GameManager.UDID, strScreen);
            Assert.False(p.Game.IsConnected());
            // Exactly one "Connecting to" line proves the game never retried after its stop
            // screen.
            Assert.Single(p.Log.Split('\n'), s => s.StartsWith("Connecting to"));
        }
    }

    // The server going away brings the game back to the login screen, connecting; it logs in by itself
    // once the server is back.
    [Fact]
    public void ServerLostAndBackLogsInAgainByItself()
    {
        using (Play p = new Play())
        {
            p.Login("OnPriestClick");
            // Stops Play's own server. The same object is started again below, and Dispose still
            // stops it at the end.
            p.Server.Stop();
            Assert.True(p.Until(() => p.Game.LoginMenu.gameObject.activeSelf, 5), p.Show());
            Assert.Contains("+ConnectingStuff", Line(p.Show(), "UILoginMenu"));
            Assert.DoesNotContain("UIMain", p.Show());
            p.Server.Start();
            Assert.True(p.Until(p.InMainMenu, 12), "no login after the server came back:\n" + p.Show());
            Assert.Contains("SelectedClassText=PRIEST", p.Show());
        }
    }

    // No server at the first login: the game keeps trying and logs in once a server is started.
    [Fact]
    public void NoServerAtStartKeepsRetryingUntilOneStarts()
    {
        using (Play p = new Play(bServer: false))
        {
            p.Do("click GameManager OnFrostWizardClick");
            // The first failed attempt must be logged before the test checks that the login screen
            // keeps its connecting state.
            Assert.True(p.Until(() => p.Log.Contains("connection failed"), 3), p.Log);
            p.Wait(0.5);
            Assert.Contains("+ConnectingStuff", Line(p.Show(), "UILoginMenu"));
            GameServer.Server kServer = new GameServer.Server(new GameServer.Settings());
            kServer.Start();
            try
            {
                Assert.True(p.Until(p.InMainMenu, 12), "no login once the server started:\n" + p.Show());
                // The record exists only if the retried login actually reached this newly started
                // server.
                Assert.NotNull(kServer.FindPlayer(GameManager.UDID));
            }
            finally
            {
                kServer.Stop();
            }
        }
    }

    // The players-online counter, and the back key on the main menu opening the quit menu that quits.
    [Fact]
    public void BackKeyOpensTheQuitMenuThatQuits()
    {
        using (Play p = new Play())
        {
            p.Login();
            // Only this client is connected, so the online counter must read 1.
            Assert.True(p.Until(() => p.Show().Contains("UsersOnlineText=Players online : 1"), 3), p.Show());
            p.Do("key escape");
            Assert.True(p.Until(() => p.Show().Contains("UIMain/QuitMenu"), 1), p.Show());
            // The escape key only opens the quit menu; quitting waits for the menu's own button.
            Assert.False(Engine.QuitRequested);
            p.Do("click QuitMenu OnQuitClick");
            Assert.True(Engine.QuitRequested);
        }
    }
}
