// Quests, leaderboards and friends through the start's commands; friends with a
// second player as a raw client of the server stand-in.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives the game client through scripted clicks and checks both its shown UI text and the
/// server's player records for quests, leaderboards and friends. Most tests log in through Play,
/// edit the server's PlayerRecord directly, then poll with Until or Settle until the shown text
/// matches. A second player is a Peer that logs in on its own connection and trades brace-wrapped
/// messages whose first letter picks the kind. This lets a test send invites and read what the
/// client sent back. Restart tests reuse the first session's Folder so the second Play starts from
/// the same saved state.
/// </summary>
public class SocialTests
{
    /// <summary>
    /// Index into a player record's Level array; the friend row's LevelText is read from this slot,
    /// so setting it to 4 must show LevelText=4.
    /// </summary>
    const int WIZARD = 1;

    /// <summary>
    /// Delegates to ShopTests so both test classes match shown UI text the same way.
    /// </summary>
    static bool Shows(Play p, string strItem)
    {
        return ShopTests.Shows(p, strItem);
    }

    /// <summary>
    /// Delegates to ShopTests, passing the wait through unchanged (5 seconds unless given).
    /// </summary>
    static void Settle(Play p, string strItem, double fSeconds = 5)
    {
        ShopTests.Settle(p, strItem, fSeconds);
    }

    /// <summary>
    /// The returned Peer belongs to the caller, which disposes it through using so the second login
    /// lasts exactly as long as the test.
    /// </summary>
    static Peer Player2(string strUdid, string strNickname, string strToken, string strMotto = "hi")
    {
        Peer pPeer = Peer.Connect();
        pPeer.Login(strUdid, strNickname, strToken, "WIZARD", strMotto);
        return pPeer;
    }

    static void AddFriend(Play p, string strToken)
    {
        // The menu click is skipped when the panel is already open, so AddFriend can be called
        // several times in a row.
        if (!p.Game.FriendsPanel.gameObject.activeSelf)
            p.Do("click MainMenu OnFriendsClick");
        p.Do("click FriendsPanel OnAddFriendClick");
        // The token is passed as the key argument before confirming.
        p.Do("click AddFriendPopup OnKeyClick " + strToken);
        p.Do("click AddFriendPopup OnConfirmClick");
    }

    // ---------------------------------------------------------------- quests

    [Fact]
    public void QuestsAreRefreshedWhenTheirTimeIsUp()
    {
        // A 2-second refresh period lets the quests expire well within the 6-second wait below.
        using (Play p = new Play(new Settings { QuestRefreshSeconds = 2 }))
        {
            p.Login();
            p.Do("click MainMenu OnQuestsClick");
            Settle(p, "SpecialRewardProgressText=0/30");
            // A timer reading of 1 or 2 shows the short refresh setting reached the client.
            Assert.True(p.Until(() => Regex.IsMatch(p.Show(), @"QuestItem01: .*NewQuestsTimerText=[12]''")), p.Show());
            // A later expiry than this snapshot proves the client asked the server for new quests.
            DateTime kExpire = p.Record().QuestsExpire;
            Assert.True(p.Until(() => p.Record().QuestsExpire > kExpire, 6), "no refresh asked");
            // Each record quest must be titled in its own slot: Quests[0] maps to QuestItem01,
            // Quests[1] to QuestItem02, and so on.
            Assert.True(p.Until(() => p.Record().Quests.Select((q, i) => "QuestItem0" + (i + 1) + ": TitleText="
                + p.Game.GetQuestData(q.Id).Title + " ").All(s => p.Show().Contains(s))), p.Show());
        }
    }

    [Fact]
    public void CompletingAQuestPaysItThenTheSpecialRewardPays()
    {
        // This server is started by hand so it outlives both Play sessions below; the finally
        // block stops it even when an assert fails.
        Server pServer = new Server(new Settings { QuestSpecialRewardPoints = 20 });
        pServer.Start();
        try
        {
            string strFolder, strTitle;
            int iAmount;
            using (Play p = new Play(null, false))
            {
                p.Login();
                strFolder = p.Folder;
                // The first session only reads quest slot 1's title and target amount before
                // closing.
                QuestData pData = p.Game.GetQuestData(pServer.FindPlayer(GameManager.UDID).Quests[1].Id);
                strTitle = pData.Title;
                iAmount = pData.AmountToReach;
            }
            PlayerRecord r = pServer.FindPlayer(GameManager.UDID);   // the quest was done meanwhile
            // Progress at the target with Status 1 makes the quest complete but not yet collected
            // when the client returns.
            r.Quests[1].Progress = iAmount;
            r.Quests[1].Status = 1;

            // Same folder, and no Login call: the restarted client must reach the main menu from
            // its saved state.
            using (Play p = new Play(null, false, strFolder))
            {
                Assert.True(p.Until(p.InMainMenu), p.Show());
                int iReward = p.Game.GetQuestData(r.Quests[1].Id).RewardGold;
                p.Do("click MainMenu OnQuestsClick");
                Settle(p, "SpecialRewardProgressText=0/20");
                Assert.Matches("QuestItem02: TitleText=" + strTitle + " .*\\+Completed .*\\+CollectButton", p.Show());
                p.Do("click QuestItem02 OnCompleteReqClick");
                Assert.True(p.Until(() => Regex.IsMatch(p.Show(), @"QuestItem02: .*\+Collected")), p.Show());
                Assert.Equal(2, r.Quests[1].Status);
                // Gold starts at 100 here, so a quest reward of, say, 50 must leave exactly 150;
                // Status 2 marks the quest collected.
                Assert.Equal(100 + iReward, r.Gold);
                // Collecting one quest filled the whole 20-point bar.
                Settle(p, "SpecialRewardProgressText=20/20");

                p.Do("click QuestsPanel OnSpecialRewardCollectClick");
                // The special reward adds another 100 gold and empties QuestPoints.
                Assert.True(p.Until(() => r.Gold == 200 + iReward && r.QuestPoints == 0), "special reward not paid");
                Settle(p, "SpecialRewardProgressText=0/20");
            }
        }
        finally
        {
            pServer.Stop();
        }
    }

    /// <summary>UPDATE_PLAYER_DATA's quest string from a server of the test's own: slot by slot ("-" = none).</summary>
    [Theory]
    [InlineData("q01=1=0-qzz=1=1-q03=3=2", "q01 1 0|q00 1 1|q03 3 2")]
    public void QuestStringFillsThreeSlotsUnknownIdsBecomeQ00(string strQuests, string strSlots)
    {
        // Peer.Listen plays the server itself, so the test writes every message the client
        // receives.
        using (Peer pServer = Peer.Listen())
        using (Play p = new Play(null, false))
        {
            p.Do("click GameManager OnFrostWizardClick");
            Assert.True(pServer.Accept(p));
            pServer.Send("{a1}");
            // The client's 'e' message must arrive, within 5 seconds, before the player data is
            // sent.
            Assert.NotNull(pServer.Next('e', 5, p));
            pServer.Send("{f1_Cippo_1_local_1_1_0_50_0_5_10_10_10_10_0_10_20_5_3_5_100_500_0_3600_10_30_10}");
            // Only the trailing quest string varies between cases; the rest of the f and j
            // messages is fixed.
            pServer.Send("{j1_001000,101000,201000,301000,401000_100_500_100_10_2_1_1_3_5_7_1_2_2_2_0_0_0_0$0$0$0$0_0$0$0$0$0"
                + "_0$0$0$0$0_0$0$0$0$0_0$0$0$0$0_100_5_5_" + strQuests + "}");
            Assert.True(p.Until(p.InMainMenu), p.Show());
            Quest[] aQuests = p.Game.GetQuests();
            // Each slot prints as name, progress and status, so "qzz=1=1" with an unknown id
            // becomes "q00 1 1"; a slot without data prints "none".
            Assert.Equal(strSlots, string.Join("|", aQuests.Select(q => q.Data == null ? "none" : q.Data.name + " " + q.Progress + " " + q.Status)));

            p.Do("click MainMenu OnQuestsClick");        // the quests there are shown, the empty slots are not
            Settle(p, "SpecialRewardProgressText=0/100");
            for (int i = 0; i < 3; i++)
                if (aQuests[i].Data != null)
                    Assert.Contains("QuestItem0" + (i + 1) + ": TitleText=" + aQuests[i].Data.Title + " ", p.Show());
        }
    }

    // ---------------------------------------------------------------- leaderboards

    [Fact]
    public void LeaderboardsShowAHundredRowsWithThePlayersMarked()
    {
        using (Play p = new Play())
        using (Peer pAnn = Player2("ann00000000000", "Ann", "A11111"))
        using (Peer pBob = Player2("bob00000000000", "Bob", "B22222"))
        {
            p.Login();
            p.Server.FindPlayer("ann00000000000").Rating = 300;
            p.Server.FindPlayer("bob00000000000").Rating = 200;
            p.Record().Rating = 250;
            UILeaderboards.DontReload = false;             // a new process: nothing loaded yet
            p.Do("click MainMenu OnLeaderboardsClick");
            // The leaderboard counts are only checked once the panel reports it has stopped
            // loading.
            Assert.True(p.Until(() => Shows(p, "+NotLoading")), p.Show());
            // All 100 rows exist under the parent, but only the three with data appear in the
            // shown text.
            Assert.Equal(100, p.Game.LeaderboardsPanel.LeaderboardItemsParent.childCount);
            string[] aRows = Regex.Matches(p.Show(), @"LeadrboardItemPrefab\(Clone\): (.*)").Select(m => m.Groups[1].Value).ToArray();
            Assert.Equal(3, aRows.Length);
            // Rows are ordered by rating 300, 250, 200, so the logged-in player, set to 250, must
            // be second and the only row marked as the player.
            Assert.StartsWith("OrderText=#1 | NicknameText=Ann | RatingText=300", aRows[0]);
            Assert.StartsWith("OrderText=#2 | NicknameText=" + p.Game.Nickname + " | RatingText=250", aRows[1]);
            Assert.EndsWith("+IsPlayerObj", aRows[1]);
            Assert.StartsWith("OrderText=#3 | NicknameText=Bob | RatingText=200", aRows[2]);
            Assert.DoesNotContain("IsPlayerObj", aRows[0] + aRows[2]);
        }
    }

    // ---------------------------------------------------------------- friends

    [Fact]
    public void AFriendAddedByTokenShowsOnlineWithNicknameMottoAndRank()
    {
        using (Play p = new Play())
        using (Peer pBob = Player2("bob00000000000", "Bob", "B12345", "wizards rule"))
        {
            p.Login();
            // The friend's level is set on the server before adding, and the row must show it.
            p.Server.FindPlayer("bob00000000000").Level[WIZARD] = 4;
            AddFriend(p, "B12345");
            Assert.True(p.Until(() => Regex.IsMatch(p.Show(),
                @"FriendItemPrefab\(Clone\): NicknameText=Bob \| MottoText=wizards rule \| LevelText=4 \| \+Online \| \+PlayButton")), p.Show());
            // One friend out of a cap of 10.
            Assert.True(Shows(p, "NumFriendsText=friends 1/10"));
        }
    }

    [Fact]
    public void InvitingAFriendReachesHimAndHisRefusalIsShown()
    {
        using (Play p = new Play())
        using (Peer pBob = Player2("bob00000000000", "Bob", "B12345"))
        {
            p.Login();
            AddFriend(p, "B12345");
            Settle(p, "NicknameText=Bob");
            p.Until(() => Time.time > 3);                  // invites are held for 3 s after the game starts
            p.Do("click FriendItemPrefab(Clone) OnPlayClick");
            // The invite must reach the friend as an 'O' message carrying his ID and FRIEND_TOKEN.
            Assert.Equal("{O" + pBob.ID + "_" + GameManager.FRIEND_TOKEN + "}", pBob.Next('O', 5, p));
            Assert.True(Shows(p, "FindingMatchFriendNicknameText=Bob"));

            // The friend's 'Q' reply, ending in his own token, must close the finding-match view
            // and raise a notice naming him.
            pBob.Send("{Q" + pBob.ID + "_" + GameManager.FRIEND_TOKEN + "_B12345}");
            Assert.True(p.Until(() => p.Game.NoticePopup.gameObject.activeSelf), p.Show());
            Assert.Contains("Bob canceled the match", p.Show());
            Assert.DoesNotContain("FindingMatchFriendNicknameText", p.Show());
        }
    }

    [Fact]
    public void AFriendsInviteDeclinedTellsHimAndAcceptedStartsTheMatchForBoth()
    {
        using (Play p = new Play())
        using (Peer pBob = Player2("bob00000000000", "Bob", "B12345"))
        {
            p.Login();
            // The same invite is sent twice: once to be declined, once to be accepted.
            string strInvite = "{O" + pBob.ID + "_" + GameManager.FRIEND_TOKEN + "_WIZARD}";
            pBob.Send(strInvite);
            Assert.True(p.Until(() => p.Game.FriendMatchPopup.gameObject.activeSelf), p.Show());
            Assert.True(p.Until(() => Shows(p, "NicknameText=Bob")), p.Show());
            p.Do("click FriendMatchPopup OnDeclineClick");
            // Declining answers with a 'Q' that carries no token after FRIEND_TOKEN.
            Assert.Equal("{Q" + pBob.ID + "_" + GameManager.FRIEND_TOKEN + "}", pBob.Next('Q', 5, p));

            pBob.Send(strInvite);
            Assert.True(p.Until(() => p.Game.FriendMatchPopup.gameObject.activeSelf), p.Show());
            p.Do("click FriendMatchPopup OnAcceptClick");
            // Accepting must send the friend an 'l' message and put the client into a match whose
            // enemy hero is named after him.
            Assert.NotNull(pBob.Next('l', 10, p));
            Assert.True(p.Until(() => p.Game.ThePlayer.IsPlaying, 10), p.Show());
            Assert.Matches(@"hero .* ""Bob"" Enemy", p.Show());
        }
    }

    [Fact]
    public void FriendsAddedStayAndFriendsRemovedAreGoneAfterARestart()
    {
        string strFolder;
        using (Play p = new Play())
        {
            p.Login();
            strFolder = p.Folder;
            // No Peer holds these two tokens, so both friends stay offline.
            AddFriend(p, "C11111");
            AddFriend(p, "D22222");
            Settle(p, "NumFriendsText=friends 2/10");
            p.Do("click FriendItemPrefab(Clone) OnEraseClick");    // C11111: offline, so it can be erased
            // The confirm popup must name C11111, proving the erase click hit that row.
            Settle(p, "RemoveFriendPopupText=none - C11111");
            p.Do("click FriendsPanel OnEraseConfirm");
            Settle(p, "NumFriendsText=friends 1/10");
        }
        // The restart must still list D22222 and no longer mention C11111.
        using (Play p = new Play(null, true, strFolder))
        {
            Assert.True(p.Until(p.InMainMenu), p.Show());
            p.Do("click MainMenu OnFriendsClick");
            Settle(p, "NumFriendsText=friends 1/10");
            Assert.True(Shows(p, "NicknameText=D22222"));
            Assert.DoesNotContain("C11111", p.Show());
        }
    }
}
