using System;
using System.Text.RegularExpressions;
using Xunit;

namespace DerbyTests
{
    /// <summary>The quick game in the streamed city, paused, restarted and quit; then the chunks seen from a position
    /// and heading, the distance past which chunks are unloaded, and the distance from the player at which traffic
    /// comes.</summary>
    public class CityTests
    {
        /// <summary>A returning player's run that starts on the quick game's scene.</summary>
        private static TestGame QuickGame()
        {
            return new TestGame("", true, TestGame.Device(TestGame.TutorialStarted), "QuickGame");
        }

        /// <summary>Puts the player's car at (x, z) of the city, heading as given (degrees from north).</summary>
        private static void Teleport(TestGame game, float x, float z, float heading)
        {
            dynamic world = game.Instance("AwesomeEngine.Core.Managers.WorldManager");
            dynamic car = world.MainPlayer.Controllable.transform;
            // Vector3 and Quaternion are reached through the game's own types, which is why
            // Activator and reflection are used here. y is always set to 0.
            car.position = (dynamic)Activator.CreateInstance(game.Type("UnityEngine.Vector3"), x, 0f, z);
            // Euler(0, heading, 0) turns only about the vertical axis, so a heading of 90 faces
            // east, as in the junction case.
            car.rotation = (dynamic)game.Type("UnityEngine.Quaternion").GetMethod("Euler", new[] { typeof(float), typeof(float), typeof(float) }).Invoke(null, new object[] { 0f, heading, 0f });
        }

        [Fact]
        public void TheQuickGameDrivesThroughTheStreamedCityWithTraffic()
        {
            using (TestGame game = QuickGame())
            {
                Assert.Contains("menu: QuickGameMenu", game.Run("show"));
                string screen = game.Run("click ButtonBankRobberClassic");
                Assert.Contains("scene: TheCity", screen);
                // The classic mission shows no HUD or car line right after the click. The easy
                // mission, by contrast, shows its car line at once.
                Assert.DoesNotContain("hud buttons", screen);
                Assert.DoesNotContain("car at", screen);

                screen = game.Run("wait 3");
                Assert.Contains("hud buttons: ButtonPause ButtonPedalAccel", screen);
                // At heading 0 the second number grows ahead, so 0:1 and 0:2 lie in front and 1:0
                // is to the east.
                Assert.Contains("city: chunk 0:0, car at (3, 0) heading 0\nchunks: 0:0 1:0 0:1 0:2\ntraffic: ", screen);
                Assert.DoesNotContain("traffic: -", screen);

                screen = game.Run("hold ButtonPedalAccel 10");
                Assert.Contains("city: chunk 0:2", screen);
                Assert.Contains("chunks: 0:1 0:2 1:2 0:3 0:4 asleep: 0:0 1:1\n", game.Run("wait 2"));

                // The pause menu holds the city still until resumed, restarts the city, and quits to the main menu
                screen = game.Run("click ButtonPause");
                Assert.Contains("menu: OcPauseMenu\nbuttons: buttonResume", screen);
                // Everything from "traffic: " to the end must come back unchanged a second later,
                // because paused traffic does not move.
                Assert.EndsWith(screen.Substring(screen.IndexOf("traffic: ")), game.Run("wait 1"));
                Assert.Contains("menu: -", game.Run("click buttonResume"));
                game.Run("click ButtonPause");
                game.Run("click buttonRestart");
                Assert.Contains("city: chunk 0:0, car at (3, 0) heading 0", game.Run("wait 3"));
                game.Run("click ButtonPause");
                Assert.Contains("scene: MainMenu\nmenu: OcMainMenu\n", game.Run("click buttonQuit"));
                Assert.Empty(game.Exceptions);
            }
        }

        [Fact]
        public void TheChunksSeenFollowPositionAndHeadingAndThoseFarBehindAreUnloaded()
        {
            using (TestGame game = QuickGame())
            {
                game.Run("click ButtonBankRobberClassic");
                game.Run("wait 3");

                // At the junction, facing east: two chunks ahead, one to each side; those left behind sleep, and
                // go once more than two chunks away (1:0 at 2.2)
                Teleport(game, 0f, 200f, 90f);
                Assert.Contains("chunks: 0:1 0:2 1:2 2:2 0:3 asleep: 0:0\n", game.Run("wait 3"));

                // At the north end, facing north: nothing ahead; only 0:2, two chunks back, still sleeps
                Teleport(game, 0f, 400f, 0f);
                // From 0:4, chunk 0:2 lies exactly two chunks back and sleeps. 1:2 (2.2 away), 2:2
                // (2.8) and 0:1 (3) are unloaded.
                Assert.Contains("chunks: 0:3 0:4 1:4 asleep: 0:2\n", game.Run("wait 3"));

                // Back at the junction, facing north: 0:2 wakes, and no placeholder collider of a chunk to load is left
                Teleport(game, 0f, 200f, 0f);
                Assert.Contains("chunks: 0:1 0:2 1:2 0:3 0:4\n", game.Run("wait 3"));
                // No placeholder collider may remain under "Colliders" once the chunks around the
                // car are loaded.
                Assert.Equal(0, game.Instance("RenviRel.World.Streaming.ChunkStreamingManager").transform.Find("Colliders").childCount);
                Assert.Empty(game.Exceptions);
            }
        }

        [Fact]
        public void TheEasyMissionSpawnsTheCarAtOnceAndTrafficComesOnlyFarFromIt()
        {
            using (TestGame game = QuickGame())
            {
                string screen = game.Run("click ButtonBankRobberEasy");
                // The car is placed before any chunk loads or any traffic spawns. Both of those
                // come during the wait.
                Assert.Contains("city: chunk 0:0, car at (3, 0) heading 0\nchunks: \ntraffic: -", screen);

                screen = game.Run("wait 3");
                Assert.Contains("chunks: 0:0 1:0 0:1 0:2\n", screen);
                MatchCollection cars = Regex.Matches(screen.Substring(screen.IndexOf("traffic: ")), @"at \((-?\d+), (-?\d+)\)");
                Assert.NotEmpty(cars);
                foreach (Match car in cars)
                    Assert.True(Math.Abs(int.Parse(car.Groups[2].Value)) >= 75, car.Value);
                Assert.Empty(game.Exceptions);
            }
        }
    }
}
