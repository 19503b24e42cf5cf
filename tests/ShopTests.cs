// Shop jobs: gold purchases, skill upgrades, money purchases with the
// billing stand-in unpaid and paid, chests and free gold, through the start's commands.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using GameServer;
using Xunit;

/// <summary>
/// Each test runs a Play with its own server and reads the stored PlayerRecord to check what the
/// server really changed.
/// </summary>
public class ShopTests
{
    /// <summary>
    /// These are the keys of PlayerRecord.SkillLevels behind SkillItem_01 and SkillItem_02.
    /// </summary>
    const int FROSTBOLT = 1, ICE_LANCE = 4;

    /// <summary>The screen shows that exact text item (e.g. "GoldText=90", not "GoldText=900").</summary>
    internal static bool Shows(Play p, string strItem)
    {
        // The item must be followed by " |", a line end or the end of the text, so "GoldText=90"
        // does not match "GoldText=900".
        return Regex.IsMatch(p.Show(), Regex.Escape(strItem) + @"( \||\r?\n|$)");
    }

    internal static void Settle(Play p, string strItem, double fSeconds = 5)
    {
        // Polls for up to fSeconds and puts the screen into the failure message.
        Assert.True(p.Until(() => Shows(p, strItem), fSeconds), "not shown: " + strItem + "\n" + p.Show());
    }

    static void OpenShop(Play p)
    {
        p.Do("click MainMenu OnShopClick");
        // The XP potion title shows that the shop's items are filled in.
        Settle(p, "TitleText=XP Potion");
    }

    /// <summary>Each money purchase ends with the feedback popup; it is closed for the next.</summary>
    static void PurchaseFails(Play p, string strClick, string strMessage = "InfoText=purchase failed!")
    {
        p.Do(strClick);
        Settle(p, strMessage);
        // The popup is closed so that the next purchase's feedback is not confused with this one.
        p.Do("click InappFeedbackUI OnCloseClick");
    }

    [Fact]
    public void BuyingAnXpPotionWithGoldChargesItAndShowsThePot()
    {
        using (Play p = new Play())
        {
            p.Login();
            OpenShop(p);
            Assert.True(Shows(p, "GoldPriceText=10"));
            p.Do("click ShopItem_6 OnShopItemClick");
            // A login with default settings gives 100 gold, so the price of 10 leaves the 90
            // checked below.
            Settle(p, "PotXpCounterText=1");
            Assert.True(Shows(p, "GoldText=90"));
            Assert.Equal(90, p.Record().Gold);
            Assert.Equal(1, p.Record().PotXp);
        }
    }

    // The unlocked potions are announced once, over the main menu; a potion chosen for a match is used by it.
    [Fact]
    public void UnlockedPotionsAreAnnouncedOnceAndAChosenPotionIsUsed()
    {
        using (Play p = new Play())
        {
            // Logging in with a direct click, not Login, leaves the potion announcement on screen.
            p.Do("click GameManager OnFrostWizardClick");
            Settle(p, "+UnlockedPotions");
            p.Do("click UnlockedUI OnDismissClick");
            OpenShop(p);
            p.Do("click ShopItem_7 OnShopItemClick");
            Settle(p, "PotHpCounterText=1");
            p.Do("click ShopPanel OnCloseClick");
            p.Do("click MainMenu OnPlayClick");
            p.Wait(0.5);                                   // a potion owned is chosen by default
            p.StartMatch("PRACTICE");
            // The health potion bought above is back to 0, so the match used it.
            Assert.Equal(0, p.Record().PotHp);
            p.Do("click GameHUD LeaveMatchClick");
            Assert.True(p.Until(p.InMainMenu));
            // Back in the main menu, the announcement does not come back.
            Assert.False(Shows(p, "+UnlockedPotions"));
        }
    }

    [Fact]
    public void UpgradingASkillRaisesItsLevelAndChargesGold()
    {
        using (Play p = new Play())
        {
            p.Login();
            p.Do("click MainMenu OnSkillsClick");
            // At level 0 the upgrade costs 20, so one upgrade takes the gold from 100 to 80.
            Settle(p, "SkillUpgradeCostText=20");
            p.Do("click SkillItem_01 OnUpgradeClick");
            Assert.True(p.Until(() => p.Record().SkillLevels.GetValueOrDefault(FROSTBOLT) == 1));
            Settle(p, "GoldText=80");
            // After the upgrade the cost doubles to 40, and the panel shows the new level 1 as 2.
            Assert.True(p.Until(() => Regex.IsMatch(p.Show(), @"SkillItem_01: .*SkillUpgradeCostText=40 .*SkillLevelText=2 ")), p.Show());
            Assert.Equal(80, p.Record().Gold);
        }
    }

    [Fact]
    public void SkillCostGrowsWithLevelStopsAtNineAndLackingGoldOpensTheShop()
    {
        using (Play p = new Play(new Settings { StartGold = 190 }))
        {
            p.Login();
            // Changing the record alone changes nothing on screen; the potion bought below makes
            // the server send player data carrying level 8.
            p.Record().SkillLevels[FROSTBOLT] = 8;   // bought earlier; the next player data brings it
            OpenShop(p);
            p.Do("click ShopItem_6 OnShopItemClick");
            Settle(p, "PotXpCounterText=1");
            p.Do("click ShopPanel OnCloseClick");
            p.Do("click MainMenu OnSkillsClick");
            // Gold is now 190 - 10 = 180, and the cost is 20 × (8 + 1) = 180, so this upgrade
            // spends every coin.
            Assert.True(Shows(p, "SkillUpgradeCostText=180"), p.Show());
            Assert.True(Skill.IsUpgradable(Skill.SkillTypes.FROSTBOLT));

            p.Do("click SkillItem_01 OnUpgradeClick");
            Settle(p, "GoldText=0");
            Assert.Equal(9, p.Record().SkillLevels[FROSTBOLT]);
            Assert.True(p.Until(() => Skill.GetSkillLevel(Skill.SkillTypes.FROSTBOLT) == 9));
            // Level 9 is the highest, so the skill is no longer upgradable.
            Assert.False(Skill.IsUpgradable(Skill.SkillTypes.FROSTBOLT));
            // The formula still reports 20 × (9 + 1) = 200 at the top level.
            Assert.Equal(200, Skill.GetUpgradeCost(Skill.SkillTypes.FROSTBOLT));
            Assert.True(p.Until(() => Regex.IsMatch(p.Show(), @"SkillItem_01: .*SkillLevelText=10")));
            Assert.DoesNotMatch(@"SkillItem_01: .*\+UpgradableState", p.Show());

            // With no gold left the click opens the shop and charges nothing.
            p.Do("click SkillItem_02 OnUpgradeClick");   // 20 gold needed, none left
            Settle(p, "TitleText=XP Potion");
            Assert.False(p.Game.SkillsPanel.gameObject.activeSelf);
            p.Wait(0.5);
            // The short wait gives any late server change time to land before the level is
            // checked.
            Assert.Equal(0, p.Record().SkillLevels.GetValueOrDefault(ICE_LANCE));
        }
    }

    [Fact]
    public void UnpaidMoneyPurchasesFailAndChangeNothing()
    {
        // Keeping the warlock locked makes the class pack purchase available.
        using (Play p = new Play(new Settings { UnlockedWarlock = false }))
        {
            p.Login();
            OpenShop(p);
            PurchaseFails(p, "click ShopItem_1 OnShopItemClick");        // gold pack
            PurchaseFails(p, "click ShopItem_10 OnShopItemClick");       // surprise chest
            p.Do("click ShopPanel OnCloseClick");
            p.Do("click GameManager ShowStarterPack");
            Settle(p, "PriceText=$0.99");
            PurchaseFails(p, "click StarterPackUI OnClickPurchase");
            p.Do("click ClassButton_WARLOCK OnClassButtonClick");
            Settle(p, "+LockedChar");
            PurchaseFails(p, "click MainMenu OnUnlockClassClick");       // class pack

            p.Wait(0.5);
            // The wait above lets any late change arrive; class, gold and potions must all be as
            // they were.
            Assert.True(Shows(p, "+LockedChar"));
            Assert.True(Shows(p, "GoldText=100"));
            Assert.True(Shows(p, "PotXpCounterText=0"));
            PlayerRecord r = p.Record();
            Assert.Equal(new[] { 100, 0, 0, 0, 0 }, new[] { r.Gold, r.Chests, r.PotXp, r.PotHp, r.PotPw });
        }
    }

    [Fact]
    public void PaidGoldPackIsRefusedByTheServerAndGrantsNothing()
    {
        using (Play p = new Play())
        {
            p.Login();
            // The flag is set after login, so only the purchase below is paid; the server still
            // refuses it, and the feedback names the product.
            GoogleIAB.TestPaysPurchases = true;
            OpenShop(p);
            PurchaseFails(p, "click ShopItem_1 OnShopItemClick", "InfoText=purchase failed! gold_pack_02");
            p.Wait(1);
            Assert.True(Shows(p, "GoldText=100"));
            Assert.Equal(100, p.Record().Gold);
        }
    }

    [Fact]
    public void FreeDailyChestAndAnOwnedChestShowTheirPrize()
    {
        using (Play p = new Play())
        {
            p.Login();
            PlayerRecord r = p.Record();
            // The chest is only in the record until the next player data reaches the game.
            r.Chests = 1;                                  // owned; shown with the next player data
            p.Do("click MainMenu OnSurpriseChestClick");
            Settle(p, "+ChestFree");
            p.Do("click ChestUI OnFREEChestClick");
            Assert.True(p.Until(() => p.Game.ChestOpenMenu.gameObject.activeSelf), p.Show());
            string strPrize = p.Game.ChestOpenMenu.TestSlots[0].DebugText.text;
            Assert.Matches(@"^(25|50|100) gold$|^1 (xp|health|power) potion$", strPrize);
            Assert.True(Shows(p, "DebugText=" + strPrize));
            Assert.True(r.Gold > 100 || r.PotXp + r.PotHp + r.PotPw == 1);
            // Taking the free chest sets the next daily chest in the future, which blocks a second
            // one.
            Assert.True(r.DailyChestNext > System.DateTime.UtcNow);

            p.Do("click ChestOpenMenu OnCloseClick");
            // The count of 1 shows the player data from the free spin carried the owned chest.
            Settle(p, "ChestsOwnedText=1");
            int iGold = r.Gold, iPots = r.PotXp + r.PotHp + r.PotPw;
            p.Do("click MainMenu OnSurpriseChestClick");   // owned: spins at once
            // An owned chest spins without the chest menu and is used up.
            Assert.True(p.Until(() => r.Chests == 0 && p.Game.ChestOpenMenu.gameObject.activeSelf), p.Show());
            Assert.True(r.Gold > iGold || r.PotXp + r.PotHp + r.PotPw == iPots + 1);
            p.Do("click ChestOpenMenu OnCloseClick");
            p.Do("click MainMenu OnSurpriseChestClick");   // no chest left, daily chest taken
            // With no chest owned and the daily one taken, only the paid option is shown.
            Settle(p, "+ChestPay");
            Assert.False(Shows(p, "+ChestFree"));
        }
    }

    [Fact]
    public void FreeGoldIsCreditedOnceAndThenWaitsForItsTimer()
    {
        using (Play p = new Play())
        {
            p.Login();
            OpenShop(p);
            Assert.True(Shows(p, "FreeGoldAmountText=50"));
            p.Do("click FreeGoldButton OnFreeGoldClick");
            // The record is credited at once with 50 gold, so 100 becomes 150.
            Assert.True(p.Until(() => p.Record().Gold == 150), p.Show());
            // The timer starts just under an hour, at 59 minutes and some 50-odd seconds.
            Assert.True(p.Until(() => Regex.IsMatch(p.Show(), @"FreeGoldButton: \+NotAvailablePart .*TimerText=59' 5\d''")), p.Show());
            p.Wait(1.5);                                   // the coins land on the counter
            Assert.True(Shows(p, "GoldText=150"), p.Show());

            p.Do("click FreeGoldButton OnFreeGoldClick");
            // A second click only shows the waiting popup with the remaining time.
            Assert.Matches(@"WaitingPopupText=next in 59' 5\d''", p.Show());
            p.Wait(0.5);
            // The wait lets any late credit arrive; gold must stay at 150.
            Assert.Equal(150, p.Record().Gold);
        }
    }
}
