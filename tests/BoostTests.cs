/*
 * Sets up a returning player with chosen diamonds and stored boosts, then walks through mission
 * 1's menus into the boost shop. There it checks buying, refusing, getting a free boost and
 * removing boosts, and then what the stored boosts do to the player's car in the Dust Bowl derby.
 * InBoostShop writes the boost prefs into a device folder before the game starts, so each test
 * begins with its slots already filled. The checks read screen text, saved prefs and live game
 * objects through dynamic.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace DerbyTests
{
    /// <summary>Boosts: bought into the slots, removed, a free one after a video, applied to the player's car in the derby.</summary>
    public class BoostTests
    {
        /// <summary>
        /// These clicks go from the main menu through mission select, Mission1 and car selection to
        /// the boost shop.
        /// </summary>
        private static readonly string[] ToBoostShop = { "click ButtonStart", "click Mission1", "click ButtonStart", "click ButtonNext" };

        /// <summary>A returning player with the diamonds the served settings give a new one and these boosts stored
        /// (by ID, slot by slot), in the boost shop.</summary>
        private static TestGame InBoostShop(int diamonds, params string[] boosts)
        {
            // Each boost becomes a string pref for slot i. InBoostShop(5, "BOOST_ARMOR",
            // "BOOST_ATTACK") gives BOOST_0=BOOST_ARMOR and BOOST_1=BOOST_ATTACK.
            string[] prefs = boosts.Select((boost, i) => "s\tGARAGE_CARBOOSTSTORAGE_BOOST_" + i + "\t" + boost).ToArray();
            // Prepend puts each line in front, so the order is TutorialStarted, then the storage
            // flag set to 1, then the slots. The flag is written even when no boosts are given.
            string dir = TestGame.Device(prefs.Prepend("i\tGARAGE_CARBOOSTSTORAGE\t1").Prepend(TestGame.TutorialStarted).ToArray());
            TestGame game = new TestGame("sf-vc-start-amount=" + diamonds, true, dir);
            foreach (string command in ToBoostShop) game.Run(command);
            return game;
        }

        [Fact]
        public void BoughtBoostsTakeTheirDiamondsAndSlotsAndGoOnTheCarInTheDerby()
        {
            using (TestGame game = InBoostShop(20))
            {
                Assert.Contains("boosts: ButtonSlot1=- ButtonSlot2=- ButtonSlot3=-", game.Run("show"));
                game.Run("click ButtonBuyStats");
                string screen = game.Run("click ButtonBuyWheels");
                // The two buys take all 20 diamonds, and a bought type's buy button leaves the
                // shop.
                Assert.Contains("TextGears=\"0\"", screen);
                Assert.Contains("boosts: ButtonSlot1=Stats ButtonSlot2=Wheels ButtonSlot3=-", screen);
                Assert.DoesNotContain("ButtonBuyStats", screen);
                Assert.Equal("BOOST_WHEELS", game.PrefString("GARAGE_CARBOOSTSTORAGE_BOOST_1"));
                // Every slot display's icon is drawn fully opaque.
                foreach (dynamic display in game.Instance("AwesomeEngine.Gui.Menu.MenuManager").ActiveMenu.BoostDisplays)
                    Assert.Equal(1f, (float)display.SpriteRendererIcon.color.a);

                game.Run("click ButtonStart");
                // With Stats and Wheels on, the player's car reads 140 against the AI cars' 40.
                Assert.Contains("cars: Viper=40 Hammer=40 Rookie=40 Player=140", game.Run("wait 3"));
                Assert.Empty(game.Exceptions);
            }
        }

        [Fact]
        public void TooFewDiamondsOrFullSlotsStopABuyAndAFreeBoostFromAVideoIsOneNotActive()
        {
            using (TestGame game = InBoostShop(5, "BOOST_ARMOR", "BOOST_ATTACK"))
            {
                // 5 diamonds are too few for Nitro, so a message box opens over the shop. ButtonNo
                // closes it and leaves the slots unchanged.
                string screen = game.Run("click ButtonBuyNitro");
                Assert.Contains("menu: BoostShopMenu > MessageBox", screen);
                Assert.Contains("TextMessage=\"Insufficient diamonds.", screen);
                Assert.Contains("boosts: ButtonSlot1=Armor ButtonSlot2=Attack ButtonSlot3=-", game.Run("click ButtonNo"));

                screen = game.Run("click ButtonFreeBoost");
                Assert.Contains("earn_boost", (List<string>)game.Type("FuseSDK").GetField("ShownAds").GetValue(null));
                // The earn_boost video fills the last slot with one of Nitro, Wheels or Stats, so
                // the test reads which one from the screen.
                string free = Regex.Match(screen, "BoostNameText=\"(\\w+)\"").Groups[1].Value;
                Assert.Contains(free, new[] { "Nitro", "Wheels", "Stats" });
                Assert.Contains("boosts: ButtonSlot1=Armor ButtonSlot2=Attack ButtonSlot3=" + free, screen);
                game.Run("click ButtonOK");
                // The test buys a type other than the free one, because a stored type's buy button
                // is no longer offered. With all three slots full, the buy is refused.
                screen = game.Run(free == "Stats" ? "click ButtonBuyWheels" : "click ButtonBuyStats");
                Assert.Contains("TextMessage=\"No empty boost\\nslots left.\"", screen);

                screen = game.Run("click ButtonOK");
                // The free boost cost nothing: diamonds stay at 5, and the free button is gone.
                Assert.Contains("TextGears=\"5\"", screen);
                Assert.DoesNotContain("ButtonFreeBoost", screen);
                // Clicking a filled slot removes its boost, returns diamonds (5 to 15) and blanks
                // that slot's pref.
                screen = game.Run("click ButtonSlot1");
                Assert.Contains("TextGears=\"15\"", screen);
                Assert.Contains("boosts: ButtonSlot1=- ButtonSlot2=Attack ButtonSlot3=" + free, screen);
                Assert.Equal("", game.PrefString("GARAGE_CARBOOSTSTORAGE_BOOST_0"));
                Assert.Empty(game.Exceptions);
            }
        }

        [Fact]
        public void NitroAndWheelsBoostsGoOnTheCarAndTheDerbysEndClearsTheSlots()
        {
            // The boosts are stored directly rather than bought, so 0 diamonds suffice.
            using (TestGame game = InBoostShop(0, "NITRO_001", "BOOST_WHEELS"))
            {
                game.Run("click ButtonStart");
                game.Run("wait 3");
                dynamic car = game.GameMode.PlayerCar;
                Assert.True((bool)car.HasNitro);
                // The nitro boost gives the car nitro with a MaxNitroTime of 10.
                Assert.Equal(10f, (float)car.NitroBoost.MaxNitroTime);

                game.Run("crash Player/WheelRL Viper 30");
                // With the wheels boost, losing both rear wheels opens no menu, whereas
                // DerbyTests' unboosted car goes to GameOverCauseMenu. The slot still holds the
                // boost at this point.
                Assert.Contains("menu: -", game.Run("crash Player/WheelRR Hammer 30"));
                Assert.Equal("BOOST_WHEELS", game.PrefString("GARAGE_CARBOOSTSTORAGE_BOOST_1"));
                Assert.Contains("menu: EndPositionMenu", game.Run("crash Player Ground 500"));
                // Wrecking the player ends the derby, and the wheels slot is cleared by then.
                Assert.Equal("", game.PrefString("GARAGE_CARBOOSTSTORAGE_BOOST_1"));
                Assert.Empty(game.Exceptions);
            }
        }
    }
}
