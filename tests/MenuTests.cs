/*
 * Drives the main menu, its buttons, Escape and the settings through typed commands, then checks
 * the printed screen and the saved PlayerPrefs. A screen names its menu stack as "menu: A > B", so
 * a match that ends in a newline passes only when nothing is stacked on top. The touch-control and
 * settings tests replace their game with Restart, which quits and disposes the old run and boots a
 * new one on the same PlayerPrefs file, so they dispose the last instance by hand.
 */
using Xunit;

namespace DerbyTests
{
    /// <summary>Main menu, touch controls and settings.</summary>
    public class MenuTests
    {
        [Fact]
        public void MainMenuButtonsOpenWhatTheirHandlersOpen()
        {
            using (TestGame game = TestGame.Returning())
            {
                // Remove Ads opens its offer as a message box over the main menu rather than as a
                // menu of its own.
                string screen = game.Run("click ButtonRemoveAds");
                Assert.Contains("menu: OcMainMenu > MessageBox", screen);
                Assert.Contains("TextDeal=\"Remove all ads for $2.99\\nand get 2000 coins!\"", screen);
                // No pops the box: the trailing newline fails the match while "> MessageBox" is
                // still stacked.
                Assert.Contains("menu: OcMainMenu\n", game.Run("click ButtonNo"));

                Assert.Contains("play games: leaderboard ENDLESS_LEVEL_1", game.Run("click ButtonGameService"));
                Assert.Empty(game.Exceptions);

                screen = game.Run("click ButtonGarage");
                Assert.Contains("menu: CarSelectionMenu\n", screen);
                // A returning player's profile starts at XP 1, 1000 money and 0 gears.
                Assert.Contains("TextXP=\"1\" TextMoney=\"1000\" TextGears=\"0\"", screen);
                Assert.Contains("menu: OcMainMenu\n", game.Run("click ButtonBack"));
            }
        }

        [Fact]
        public void EndlessOpensTheGarageAfterItsSignInPrompt()
        {
            using (TestGame game = TestGame.Returning())
            {
                Assert.Contains("to Google Play Games to upload", game.Run("click ButtonEndless"));
                string screen = game.Run("click ButtonNo");
                Assert.Contains("menu: CarSelectionMenu\n", screen);
                Assert.Contains(" ButtonNext ", screen);
                // No on the sign-in prompt still leads to the garage, and the click is recorded as
                // 1 in PlayerPrefs.
                Assert.Equal(1, game.PrefInt("MAINMENU_ENDLESS_CLICKED"));

                game.Run("click ButtonBack");
                game.Run("click ButtonEndless");
                // The prompt comes back on the second visit; Yes signs in and shows a
                // confirmation, and OK goes on to the garage.
                Assert.Contains("TextMessage=\"Successfully signed in!\"", game.Run("click ButtonYes"));
                Assert.Contains("menu: CarSelectionMenu\n", game.Run("click ButtonOK"));
            }
        }

        [Fact]
        public void EscapeGoesBackOneMenuWithoutQuitting()
        {
            using (TestGame game = TestGame.Returning())
            {
                game.Run("click ButtonShop");
                Assert.Contains("menu: OcMainMenu\n", game.Run("key Escape"));
                // Escape over the shop only pops one menu, and two seconds later nothing has quit.
                Assert.DoesNotContain("quit", game.Run("wait 2"));
            }
        }

        [Fact]
        public void TheChosenTouchControlsAreSavedAndShownAgainAfterARestart()
        {
            // Restart hands back a new instance, so this one can't sit in a using block.
            TestGame game = TestGame.Returning();
            Assert.DoesNotContain("SteeringWheelSlider", game.Run("show"));
            string screen = game.Run("click ButtonSettings");
            Assert.Contains("ArrowPedals SteeringWheelSlider AccelerometerSliders", screen);
            Assert.Contains("touch input: ArrowPedals\n", screen);
            game.Run("click SteeringWheelSlider");
            // The choice is written to PlayerPrefs as soon as it is clicked, before any restart.
            Assert.Equal("SteeringWheelSlider", game.PrefString("PROFILE_TOUCHINPUTMODE"));
            Assert.DoesNotContain("SteeringWheelSlider", game.Run("wait 1"));

            game = game.Restart();
            Assert.Contains("touch input: SteeringWheelSlider\n", game.Run("click ButtonSettings"));
            game.Dispose();
        }

        [Fact]
        public void SettingsServeTheDatabaseDefaultsOverlaidByTheFuseConfiguration()
        {
            TestGame game = new TestGame("sf_fuse_appid=derby");
            // An empty string rather than the "none" fallback means the defaults know the key and
            // hold it empty.
            Assert.Equal(string.Empty, Setting(game, "url_multiplayer"));

            // With the server stopped, the value comes from the settings file given to the host;
            // it is served but not written to PlayerPrefs.
            game = game.Restart("sf_fuse_appid=derby\nurl_multiplayer=http://multiplayer.test/", serverUp: false);
            Assert.Equal("http://multiplayer.test/", Setting(game, "url_multiplayer"));
            Assert.Equal(string.Empty, game.PrefString("url_multiplayer"));
            game.Dispose();
        }

        private static string Setting(TestGame game, string key)
        {
            // "none" comes back only for a key that SettingsManager doesn't know.
            return game.Instance("RenviRel.Management.Settings.SettingsManager").GetString(key, "none");
        }
    }
}
