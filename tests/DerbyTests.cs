using System.IO;
using System.Reflection;
using Xunit;

namespace DerbyTests
{
    /// <summary>J19 the race behind the main menu; J15 career missions.</summary>
    public class DerbyTests
    {
        private static dynamic Manager(TestGame game, string type)
        {
            return game.Type(type).GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null);
        }

        private static dynamic GameMode(TestGame game)
        {
            return Manager(game, "AwesomeEngine.Gameplay.GameMode.GameModeManager").GameMode;
        }

        /// <summary>A returning player whose PlayerPrefs also hold these lines (type, key and value by tabs).</summary>
        private static TestGame Player(params string[] prefs)
        {
            string dir = Directory.CreateTempSubdirectory("derby").FullName;
            File.WriteAllText(Path.Combine(dir, "playerprefs.txt"), "i\tTUTORIAL_STARTED\t1\n" + string.Join("\n", prefs) + "\n");
            return new TestGame("", true, dir);
        }

        [Fact]
        public void AnAIRaceRunsBehindTheMainMenuWhileMenusOpenAndClose()
        {
            using (TestGame game = TestGame.Returning())
            {
                dynamic mode = GameMode(game);
                Assert.Equal("DerbyRaceMenuGameMode", mode.GetType().Name);
                Assert.Equal(4, (int)mode.SpawnedCars.Count);
                Assert.Null(mode.PlayerCar);
                Assert.False((bool)mode.IsCountdownStarted);
                dynamic car = mode.SpawnedCars[0];
                float z = car.transform.position.z;
                string camera = mode.CurrentCamera.name;

                Assert.Contains("menu: MissionSelectMenu", game.Run("click ButtonStart"));
                string screen = game.Run("wait 5");
                Assert.DoesNotContain("hud", screen);
                Assert.NotEqual(camera, (string)mode.CurrentCamera.name);
                Assert.True((float)car.transform.position.z - z > 20f);
                Assert.Contains("menu: OcMainMenu", game.Run("click ButtonBack"));
                Assert.Empty(game.Exceptions);
            }
        }

        [Fact]
        public void ACareerMissionPaysItsEntryFeeAndLoadsItsArena()
        {
            using (TestGame game = TestGame.Returning())
            {
                string screen = game.Run("click ButtonStart");
                Assert.Contains("Mission1 Mission2", screen);
                Assert.DoesNotContain("Mission3", screen);
                screen = game.Run("click Mission2");
                Assert.Contains("TextMissionName=\"Scrapyard\"", screen);
                Assert.Contains("TextEntryFee=\"250\"", screen);
                Assert.Contains("menu: CarSelectionMenu", game.Run("click ButtonStart"));
                Assert.Contains("menu: BoostShopMenu", game.Run("click ButtonNext"));

                screen = game.Run("click ButtonStart");
                Assert.Contains("scene: Scrapyard", screen);
                Assert.Contains("cars: Viper=70 Hammer=70 Rookie=70 Crusher=70 Player=", screen);
                Assert.Equal(750, game.PrefInt("PROFILE_DOLLARS"));
                Assert.Empty(game.Exceptions);
            }
        }

        [Fact]
        public void AnEntryFeeTooHighForThePlayerOffersTheShop()
        {
            using (TestGame game = Player("i\tPROFILE_DOLLARS\t50"))
            {
                game.Run("click ButtonStart");
                string screen = game.Run("click ButtonStart");
                Assert.Contains("menu: MissionSelectMenu > MessageBox", screen);
                Assert.Contains("Insufficient funds", screen);
                Assert.Contains("menu: ShopMenu", game.Run("click ButtonYes"));
                Assert.Equal(50, game.PrefInt("PROFILE_DOLLARS"));
            }
        }

        [Theory]
        [InlineData(4, false)]
        [InlineData(3, true)]
        public void AGroupUnlocksWhenEveryMissionOfThePreviousOneFinishedThirdOrBetter(int secondBest, bool unlocked)
        {
            using (TestGame game = Player("i\tMISSION_RANKING_HIGHESTPLACE_DERBY_1\t1", "i\tMISSION_RANKING_HIGHESTPLACE_DERBY_2\t" + secondBest))
            {
                string screen = game.Run("click ButtonStart");
                Assert.Contains("TextMissionName=\"" + (unlocked ? "Night Pit" : "Scrapyard") + "\"", screen);
                Assert.Equal(unlocked, screen.Contains("Mission3 Mission4"));
            }
        }
    }
}
