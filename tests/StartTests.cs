/*
 * Boots the game and checks the startup paths: the main menu with the player's profile, online
 * settings kept for a boot with the server down, and a startup message confirmed before the menu.
 * The last test checks that Escape on the main menu quits only after an ad. The server-down and
 * Escape tests replace or keep their game outside a using block, so they dispose it by hand.
 */
using System.Linq;
using Xunit;

namespace DerbyTests
{
    /// <summary>Boot, startup message, main menu.</summary>
    public class StartTests
    {
        [Fact]
        public void BootsToTheMainMenuWithThePlayersProfile()
        {
            using (TestGame game = TestGame.Returning())
            {
                string screen = game.Run("show");
                Assert.Contains("scene: MainMenu", screen);
                Assert.Contains("menu: OcMainMenu", screen);
                Assert.Contains("ButtonStart", screen);
                Assert.Contains("ButtonGarage", screen);
                Assert.Contains("TextXP=\"1\" TextCoins=\"1000\" TextVC=\"0\"", screen);
                Assert.Contains("TextVersion=\"v 1.0.0\"", screen);
                // Without a url_multiplayer setting, the main menu shows no multiplayer button.
                Assert.DoesNotContain("ButtonMultiplayer", screen);
                // A first boot counts 1, creates a user id and requests the server root once.
                Assert.Equal(1, game.PrefInt("sf.bootcnt"));
                Assert.NotEqual(string.Empty, game.PrefString("sf.uid"));
                Assert.Equal(1, game.Server.Hits["/"]);
                Assert.Empty(game.Exceptions);
            }
        }

        [Fact]
        public void OnlineSettingsAreKeptAndServeWhenTheServerIsDown()
        {
            TestGame game = TestGame.Returning("url_multiplayer=http://multiplayer.test/\nsf_gmg_link=http://gmg.test/");
            Assert.Contains("ButtonMultiplayer", game.Run("show"));
            // The served settings are stored in PlayerPrefs, so a later boot can fall back on
            // them.
            Assert.Contains("url_multiplayer", game.PrefString("sf.onlinesettings"));

            // With the server stopped, the multiplayer link still comes from the stored settings,
            // and the boot count rises to 2.
            game = game.Restart(serverUp: false);
            string screen = game.Run("click ButtonMultiplayer");
            Assert.Contains("opened: http://multiplayer.test/", screen);
            // The bundled offline settings go first and leave the kept ones in place: the served link, not the bundled one.
            Assert.Contains("opened: http://gmg.test/", game.Run("click ButtonMoreGames"));
            Assert.Equal(2, game.PrefInt("sf.bootcnt"));
            game.Dispose();
        }

        [Fact]
        public void AStartupMessageIsConfirmedBeforeTheMainMenu()
        {
            // A new device, with the message text and its more-info link served as settings.
            using (TestGame game = new TestGame("cx_msg_text=Terms changed\ncx_msg_moreurl=http://terms.test/"))
            {
                string screen = game.Run("show");
                Assert.Contains("menu: StartupMessageMenu", screen);
                Assert.Contains("Terms changed", screen);
                Assert.Contains("opened: http://terms.test/", game.Run("click ButtonMoreInfo"));

                screen = game.Run("click ButtonOK");
                Assert.Contains("scene: MainMenu", screen);
                // OK leads on to the main menu and records one confirmation.
                Assert.Equal(1, game.PrefInt("STARTUP_MESSAGE_CONFIRM_COUNT"));
            }
        }

        [Fact]
        public void EscapeOnTheMainMenuQuitsAfterTheQuitAd()
        {
            TestGame game = TestGame.Returning();
            Assert.DoesNotContain("MessageBox", game.Run("show"));

            string screen = game.Run("key Escape");
            // Escape doesn't quit at once; two seconds later it does, after one interstitial ad
            // has been shown.
            Assert.DoesNotContain("quit", screen);
            Assert.Contains("quit", game.Run("wait 2"));
            object ads = game.Type("AppLift.AppBrain").GetMethod("GetAds").Invoke(null, null);
            Assert.Equal(1, (int)ads.GetType().GetProperty("InterstitialsShown").GetValue(ads));
            game.Dispose();
        }
    }
}
