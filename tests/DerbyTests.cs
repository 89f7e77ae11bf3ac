using System.Reflection;
using Xunit;

namespace DerbyTests
{
    /// <summary>J19 the race behind the main menu.</summary>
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
    }
}
