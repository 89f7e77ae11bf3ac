/*
 * Drives the garage menus through TestGame commands and checks both the screen text and the saved
 * preferences read with PrefInt and PrefString. Each test creates and disposes its own game.
 * Restart returns a fresh game on the same saved data, which is how persistence of the selection,
 * purchases and install timers is checked. The sf-vc-start-amount argument sets the diamonds
 * available, and the coin sums in these tests show a returning player starting with 1000 coins.
 * ButtonNextCar steps through Rusty, Tank and Hornet in that order.
 */
using Xunit;

namespace DerbyTests
{
    /// <summary>Select a car, buy a car, buy an upgrade, equip a skin; then affordability, the install
    /// timer and slot unlocking.</summary>
    public class GarageTests
    {
        [Fact]
        public void BrowsingShowsEachCarButOnlyAnUnlockedOneIsChosen()
        {
            TestGame game = TestGame.Returning();
            string screen = game.Run("click ButtonGarage");
            Assert.Contains("menu: CarSelectionMenu", screen);
            Assert.Contains("TextCarName=\"Rusty\"", screen);
            Assert.Contains("BarHealth=\"2 SpriteBarGreen\" BarSpeed=\"2 SpriteBarGreen\"", screen);
            // Rusty, the car shown first, is unlocked, so its upgrade button shows.
            Assert.Contains("ButtonUpgrade", screen);

            // Tank is locked: it lists a coin and a diamond price and has no upgrade button.
            screen = game.Run("click ButtonNextCar");
            Assert.Contains("TextPriceCoins=\"15000\" TextPriceVC=\"250\" TextCarName=\"Tank\"", screen);
            Assert.Contains("BarHealth=\"5 SpriteBarGreen\"", screen);
            Assert.DoesNotContain("ButtonUpgrade", screen);

            // The button named 2 brings up Hornet, priced in coins only. Browsing to locked cars
            // leaves the selected slot at 1.
            screen = game.Run("click 2");
            Assert.Contains("TextPriceCoins=\"900\" TextCarName=\"Hornet\"", screen);
            Assert.DoesNotContain("ButtonBuyVC", screen);
            Assert.Equal(1, game.PrefInt("GARAGE_CARSLOT_ID_SELECTED"));

            // After a restart the garage opens on Rusty again, because no locked car became the
            // selection.
            game = game.Restart();
            Assert.Contains("TextCarName=\"Rusty\"", game.Run("click ButtonGarage"));
            game.Dispose();
        }

        [Fact]
        public void LockedCarsAreBoughtWithDiamondsOrCoinsAndStayUnlocked()
        {
            TestGame game = TestGame.Returning("sf-vc-start-amount=300");
            game.Run("click ButtonGarage");
            game.Run("click ButtonNextCar");
            // With 300 diamonds, buying Tank asks for confirmation of 250 in a message box and
            // leaves 50. The unlocked car then shows its upgrade button instead of the diamond
            // price.
            string screen = game.Run("click ButtonBuyVC");
            Assert.Contains("menu: CarSelectionMenu > MessageBox", screen);
            Assert.Contains("TextAmount=\"250\"", screen);
            screen = game.Run("click ButtonYes");
            Assert.Contains("ButtonUpgrade", screen);
            Assert.DoesNotContain("ButtonBuyVC", screen);
            Assert.Equal(50, game.PrefInt("sf.vc.amount"));

            game.Run("click ButtonNextCar");
            // Hornet bought for coins: 1000 − 900 = 100.
            game.Run("click ButtonBuyCoins");
            Assert.Contains("ButtonUpgrade", game.Run("click ButtonYes"));
            Assert.Equal(100, game.PrefInt("PROFILE_DOLLARS"));

            // After a restart the garage opens on the last car bought, Hornet. Both purchases are
            // kept: the button named 1 shows an unlocked car, and slot 2 is saved as unlocked and
            // as the selection.
            game = game.Restart();
            screen = game.Run("click ButtonGarage");
            Assert.Contains("TextCarName=\"Hornet\"", screen);
            Assert.Contains("ButtonUpgrade", game.Run("click 1"));
            Assert.Equal(1, game.PrefInt("GARAGE_CARSLOT_ID_2_UNLOCKED"));
            Assert.Equal(2, game.PrefInt("GARAGE_CARSLOT_ID_SELECTED"));
            Assert.Empty(game.Exceptions);
            game.Dispose();
        }

        [Fact]
        public void AnUpgradeIsPreviewedBoughtAndInstalledAfterItsTimerOrAtOnceForDiamonds()
        {
            // 20 diamonds cover the 5 that skipping an install timer costs.
            TestGame game = TestGame.Returning("sf-vc-start-amount=20");
            game.Run("click ButtonGarage");
            Assert.Contains("menu: CarUpgradeMenu", game.Run("click ButtonUpgrade"));
            string screen = game.Run("click WHEELS_1");
            Assert.Contains("TextName=\"Wheels I\" TextPrice=\"300\" TextPaywall=\"1:00 min\"", screen);
            Assert.Contains("BarControl=\"2 SpriteBarGreen, 1 SpriteBarYellow\"", screen);

            // Buying takes 300 coins (1000 to 700), records the purchase, stores WHEELS_1 as
            // upgrade 2 of car slot 1 and starts the timer. "0:5" matches any time left from 0:50
            // to 0:59, and the bought item leaves the list.
            screen = game.Run("click ButtonBuy");
            Assert.Contains("TextTimeLeft=\"0:5", screen);
            Assert.Equal(700, game.PrefInt("PROFILE_DOLLARS"));
            Assert.Equal(1, game.PrefInt("SHOP_PURCHASEINFO_CARSLOT1:WHEELS_1"));
            Assert.Equal("WHEELS_1", game.PrefString("GARAGE_CARSLOT_ID_1_UPGRADE_2"));
            Assert.Contains("no visible button WHEELS_1", game.Run("click WHEELS_1"));

            // Averting the paywall installs the upgrade at once for 5 diamonds (20 to 15), turns
            // the yellow segment green and records the aversion under its own key.
            screen = game.Run("click ButtonAvertPaywall");
            Assert.Contains("TextUpgradeInstalled=\"Upgrade installed\"", screen);
            Assert.DoesNotContain("ButtonAvertPaywall", screen);
            Assert.Contains("BarControl=\"3 SpriteBarGreen\"", screen);
            Assert.Equal(15, game.PrefInt("sf.vc.amount"));
            Assert.Equal(1, game.PrefInt("SHOP_PURCHASEINFO_CARSLOT1:WHEELS_1_PAYWALLAVERTED"));

            game.Run("click ENGINE_001");
            game.Run("click ButtonBuy");
            Assert.DoesNotContain("TextUpgradeInstalled", game.Run("wait 59"));
            Assert.Contains("TextUpgradeInstalled=\"Upgrade installed\"", game.Run("wait 2"));
            Assert.Equal(1, game.PrefInt("SHOP_PURCHASEINFO_CARSLOT1:ENGINE_001_PAYWALLEXPIRED"));
            Assert.Empty(game.Exceptions);
            game.Dispose();
        }

        [Fact]
        public void OnlyAnUnlockedCarGoesIntoAMissionAndItGoesWithItsInstalledUpgrade()
        {
            // 5 diamonds is exactly the price of skipping Armor I's timer, so the upgrade is
            // installed before the mission.
            TestGame game = TestGame.Returning("sf-vc-start-amount=5");
            game.Run("click ButtonGarage");
            game.Run("click ButtonUpgrade");
            game.Run("click ARMOR_1");
            game.Run("click ButtonBuy");
            game.Run("click ButtonAvertPaywall");
            game.Run("click ButtonBack");
            game.Run("click ButtonBack");

            game.Run("click ButtonStart");
            game.Run("click Mission1");
            // The trailing space keeps ButtonNextCar from matching: unlocked Rusty offers
            // ButtonNext, locked Tank does not.
            Assert.Contains("ButtonNext ", game.Run("click ButtonStart"));
            string screen = game.Run("click ButtonNextCar");
            Assert.Contains("TextCarName=\"Tank\"", screen);
            Assert.DoesNotContain("ButtonNext ", screen);
            game.Run("click ButtonPreviousCar");
            game.Run("click ButtonNext");
            screen = game.Run("click ButtonStart");
            Assert.Contains("scene: DustBowl", screen);
            // Rusty's 100 health with its own armor level 3 and Armor I: 100 * (1 + 0.1 * 4).
            Assert.Contains("Player=140", screen);
            Assert.Empty(game.Exceptions);
            game.Dispose();
        }

        [Fact]
        public void ChoosingAnOwnedSkinEquipsAndSavesIt()
        {
            TestGame game = TestGame.Returning();
            game.Run("click ButtonGarage");
            game.Run("click ButtonUpgrade");
            // Buying Gold rims for 600 (1000 to 400) marks them Owned and saves them at once as
            // the car's wheel skin.
            Assert.Contains("TextName=\"Gold rims\" TextPrice=\"600\"", game.Run("click SKIN_WHEELS_GOLD"));
            Assert.Contains("TextName=\"Gold rims\" TextPrice=\"Owned\"", game.Run("click ButtonBuy"));
            Assert.Equal(400, game.PrefInt("PROFILE_DOLLARS"));
            Assert.Equal("SKIN_WHEELS_GOLD", game.PrefString("GARAGE_CARSLOT_ID_1_SELECTEDWHEELSSKIN"));

            // Flames is not owned, so selecting it only previews it; the saved body skin stays
            // SKIN_BODY_RUST.
            Assert.Contains("TextName=\"Flames\" TextPrice=\"800\"", game.Run("click SKIN_BODY_FLAMES"));
            Assert.Equal("SKIN_BODY_RUST", game.PrefString("GARAGE_CARSLOT_ID_1_SELECTEDBODYSKIN"));

            // Steel rims are already owned, so selecting them replaces the gold rims in the saved
            // wheel skin.
            Assert.Contains("TextName=\"Steel rims\" TextPrice=\"Owned\"", game.Run("click SKIN_WHEELS_STEEL"));
            Assert.Equal("SKIN_WHEELS_STEEL", game.PrefString("GARAGE_CARSLOT_ID_1_SELECTEDWHEELSSKIN"));
            game.Dispose();
        }

        [Fact]
        public void WhatCantBeAffordedIsNotBoughtAndTheShopIsOffered()
        {
            TestGame game = TestGame.Returning();
            game.Run("click ButtonGarage");
            game.Run("click ButtonNextCar");
            // Without sf-vc-start-amount the player is short of Tank's 250 diamonds. Declining the
            // prompt leaves the slot locked.
            Assert.Contains("Insufficient diamonds.", game.Run("click ButtonBuyVC"));
            game.Run("click ButtonNo");
            Assert.Equal(0, game.PrefInt("GARAGE_CARSLOT_ID_2_UNLOCKED"));

            game.Run("click ButtonPreviousCar");
            game.Run("click ButtonUpgrade");
            game.Run("click ENGINE_2");
            // Engine II costs more than the coins on hand, so the purchase is refused and not
            // recorded.
            Assert.Contains("Insufficient funds.", game.Run("click ButtonBuy"));
            game.Run("click ButtonNo");
            Assert.Equal(0, game.PrefInt("SHOP_PURCHASEINFO_CARSLOT1:ENGINE_2"));

            game.Run("click WHEELS_1");
            game.Run("click ButtonBuy");
            Assert.Contains("Insufficient diamonds.", game.Run("click ButtonAvertPaywall"));
            Assert.Contains("menu: ShopMenu", game.Run("click ButtonYes"));
            Assert.Equal(700, game.PrefInt("PROFILE_DOLLARS"));
            Assert.Equal(0, game.PrefInt("SHOP_PURCHASEINFO_CARSLOT1:WHEELS_1_PAYWALLAVERTED"));
            game.Dispose();
        }

        [Fact]
        public void AnInstallTimerOutlastsARestartAndItsEndIsKept()
        {
            TestGame game = TestGame.Returning();
            game.Run("click ButtonGarage");
            game.Run("click ButtonUpgrade");
            game.Run("click WHEELS_1");
            game.Run("click ButtonBuy");

            game = game.Restart();
            game.Run("click ButtonGarage");
            string screen = game.Run("click ButtonUpgrade");
            // Right after the purchase the timer continues from its saved end, still in the 0:5x
            // range. The bar shows only the two green segments because the upgrade is not in yet.
            Assert.Contains("TextTimeLeft=\"0:5", screen);
            Assert.Contains("BarControl=\"2 SpriteBarGreen\"", screen);
            // 55 s and then 5 s more cross the minute, so the install falls between the two waits.
            Assert.DoesNotContain("TextUpgradeInstalled", game.Run("wait 55"));
            Assert.Contains("TextUpgradeInstalled", game.Run("wait 5"));

            game = game.Restart();
            game.Run("click ButtonGarage");
            screen = game.Run("click ButtonUpgrade");
            // Another restart shows the upgrade installed, with no timer and the third green
            // segment.
            Assert.DoesNotContain("TextTimeLeft", screen);
            Assert.Contains("BarControl=\"3 SpriteBarGreen\"", screen);
            game.Dispose();
        }

        [Fact]
        public void ASlotSavedWithoutSelectedSkinsKeepsTheUpgradesBoughtForIt()
        {
            TestGame game = TestGame.Player("i\tGARAGE_CARSLOT_TOTALUNLOCKED\t1", "i\tGARAGE_CARSLOT_ID_1\t1",
                "i\tGARAGE_CARSLOT_ID_1_UNLOCKED\t1", "s\tGARAGE_CARSLOT_ID_1_CARID\tCAR_RUSTY");
            game.Run("click ButtonGarage");
            game.Run("click ButtonUpgrade");
            game.Run("click WHEELS_1");
            game.Run("click ButtonBuy");
            Assert.Equal("WHEELS_1", game.PrefString("GARAGE_CARSLOT_ID_1_UPGRADE_0"));
            game.Dispose();
        }

        [Fact]
        public void ALockedCarsUpgradesWaitUntilItIsBoughtInTheUpgradeMenu()
        {
            TestGame game = TestGame.Returning();
            game.Run("click ButtonGarage");
            game.Run("click ButtonUpgrade");
            game.Run("click ButtonNextCar");
            string screen = game.Run("click ButtonNextCar");
            // Two ButtonNextCar steps in the upgrade menu reach Hornet, locked at 900 coins, and
            // no upgrade ids or item names are listed for it.
            Assert.Contains("TextCarName=\"Hornet\" TextPriceCoins=\"900\"", screen);
            Assert.DoesNotContain("ENGINE_001", screen);
            Assert.DoesNotContain("TextName=", screen);

            game.Run("click ButtonBuyCoins");
            screen = game.Run("click ButtonYes");
            // Buying Hornet with coins from the upgrade menu lists its upgrades and makes slot 3
            // both unlocked and selected.
            Assert.Contains("ENGINE_001", screen);
            Assert.Contains("TextName=\"Engine I\"", screen);
            Assert.Equal(3, game.PrefInt("GARAGE_CARSLOT_ID_SELECTED"));
            Assert.Equal(1, game.PrefInt("GARAGE_CARSLOT_ID_3_UNLOCKED"));
            game.Dispose();
        }
    }
}
