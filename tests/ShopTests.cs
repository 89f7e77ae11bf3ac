/*
 * Tests the shop's currency packs and the remove-ads deal through the game's purchase path.
 * Purchases fail until a test sets the static Paid switch on the billing type, so each test first
 * shows the failure, then the payment. Diamonds are kept in sf.vc.amount, while coins are added to
 * PROFILE_DOLLARS.
 */
using Xunit;

namespace DerbyTests
{
    /// <summary>Currency packs, remove ads: purchases through Sparrow's biller and the store stand-in.</summary>
    public class ShopTests
    {
        /// <summary>The test's own call: the store stand-in answers the next purchases paid.</summary>
        private static void StorePays(TestGame game)
        {
            // The switch stays on for the rest of this game; every purchase after it succeeds.
            game.Type("SfLibBillerIntegrationGooglePlay").GetField("Paid").SetValue(null, true);
        }

        [Fact]
        public void ACurrencyPackIsBoughtThroughTheStore()
        {
            using (TestGame game = TestGame.Returning())
            {
                string screen = game.Run("click ButtonShop");
                Assert.Contains("TextPriceCoins5000=\"$0.99\"", screen);
                Assert.Contains("TextPriceDiamonds100=\"$1.99\"", screen);

                Assert.Contains("TextMessage=\"Purchase failed.\"", game.Run("click ButtonBuyDiamonds100"));
                screen = game.Run("click ButtonOK");
                Assert.Contains("menu: ShopMenu\n", screen);
                // A failed purchase leaves both balances at 1000 and 0.
                Assert.Contains("TextMoney=\"1000\" TextGears=\"0\"", screen);

                StorePays(game);
                screen = game.Run("click ButtonBuyDiamonds100");
                Assert.Contains("Added 100", screen);
                Assert.Contains("TextGears=\"100\"", screen);
                // The diamonds shown as TextGears are stored under sf.vc.amount.
                Assert.Equal(100, game.PrefInt("sf.vc.amount"));
                Assert.Empty(game.Exceptions);
            }
        }

        [Fact]
        public void AdsAreRemovedThroughTheRemoveAdsProduct()
        {
            // Restart replaces the instance, so the game is disposed by hand at the end.
            TestGame game = TestGame.Returning();
            Assert.Contains("TextDeal=\"Remove all ads for $2.99\\nand get 2000 coins!\"", game.Run("click ButtonRemoveAds"));
            Assert.Contains("Purchase failed.", game.Run("click ButtonYes"));
            Assert.Contains("ButtonRemoveAds", game.Run("click ButtonOK"));
            Assert.Equal(0, game.PrefInt("ADS_REMOVED"));

            StorePays(game);
            game.Run("click ButtonRemoveAds");
            Assert.Contains("+Removed ads!", game.Run("click ButtonYes"));
            string screen = game.Run("click ButtonOK");
            Assert.DoesNotContain("ButtonRemoveAds", screen);
            // The deal adds 2000 coins to the starting 1000.
            Assert.Contains("TextCoins=\"3000\"", screen);
            Assert.Equal(1, game.PrefInt("ADS_REMOVED"));

            game = game.Restart();
            // After the restart no ad is shown, because the saved ADS_REMOVED flag is read again.
            Assert.Empty((System.Collections.IList)game.Type("FuseSDK").GetField("ShownAds").GetValue(null));
            Assert.DoesNotContain("ButtonRemoveAds", game.Run("show"));
            // With ads removed, Escape quits at once; with ads still on, the quit waits for an ad
            // first.
            Assert.Contains("quit", game.Run("key Escape"));
            game.Dispose();
        }

        [Fact]
        public void ACoinPackIsCreditedByTheProductNotTheStore()
        {
            using (TestGame game = TestGame.Returning())
            {
                game.Run("click ButtonShop");
                game.Run("click ButtonBack");
                game.Run("click ButtonShop");
                // After the shop is opened a second time, its free-currency button is drawn at
                // scale 0.9.
                Assert.Equal(0.9f, (float)game.Instance("AwesomeEngine.Gui.Menu.MenuManager").ActiveMenu.ButtonFreeVC.transform.localScale.x, 2);
                StorePays(game);
                string screen = game.Run("click ButtonBuyCoins5000");
                Assert.Contains("Added 5000", screen);
                Assert.Contains("TextMoney=\"6000\" TextGears=\"0\"", screen);
                Assert.Equal(6000, game.PrefInt("PROFILE_DOLLARS"));
                // 1000 plus 5000 makes 6000 coins in the profile, and the diamond balance stays at
                // 0.
                Assert.Equal(0, game.PrefInt("sf.vc.amount"));
            }
        }
    }
}
