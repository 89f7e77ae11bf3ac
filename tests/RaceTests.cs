/*
 * Plays the Oval race through typed commands: a helper opens the race group, another starts the
 * race, and a third feeds checkpoint entries one by one. The tests check the lap and position
 * texts, the AI drivers' settings and path nodes, and which cars the ending ranks and in what
 * order. They also check the money, XP and best place saved to PlayerPrefs, and where the respawn
 * button puts the car. Start order matters: SpawnedCars lists Viper, Hammer and Rookie in that
 * order.
 */
using System.Linq;
using Xunit;

namespace DerbyTests
{
    /// <summary>The race: checkpoints and laps, positions, the AI on its path, finish, rankings and rewards, respawn.</summary>
    public class RaceTests
    {
        /// <summary>A returning player who has finished the destruction derbies, so the races' group is open.</summary>
        private static TestGame Racer()
        {
            // Each pref line has the form "i", key, value, split by tabs, and records highest
            // place 1 for derbies 1 to 4; Player puts the tutorial line first.
            return TestGame.Player(Enumerable.Range(1, 4).Select(i => "i\tMISSION_RANKING_HIGHESTPLACE_DERBY_" + i + "\t1").ToArray());
        }

        /// <summary>Starts the Oval (2 laps; Viper, Hammer and Rookie on the grid ahead of the player) and waits out the
        /// countdown; returns its game mode.</summary>
        private static dynamic StartOval(TestGame game)
        {
            game.Run("click ButtonStart");
            // Mission5 is the Oval, so its best place is saved under the key ending in 5.
            Assert.Contains("TextMissionName=\"Oval\" TextLaps=\"2\"", game.Run("click Mission5"));
            game.Run("click ButtonStart");
            game.Run("click ButtonNext");
            Assert.Contains("scene: Oval", game.Run("click ButtonStart"));
            // Three seconds cover the countdown, so cars and checkpoints are live when the test
            // goes on.
            game.Run("wait 3");
            return game.GameMode;
        }

        /// <summary>The car enters these checkpoints in turn; returns the last screen.</summary>
        private static string Enter(TestGame game, string car, params int[] checkpoints)
        {
            // Stays null when no checkpoint is given.
            string screen = null;
            foreach (int checkpoint in checkpoints) screen = game.Run("enter " + car + " Checkpoint" + checkpoint);
            return screen;
        }

        [Fact]
        public void ARaceIsDrivenOverTheMissionsLapsAndPaysByPlace()
        {
            using (TestGame game = Racer())
            {
                dynamic mode = StartOval(game);
                // "1   2" reads as lap 1 of 2, and the player starts fourth, behind the three AI
                // cars.
                Assert.Contains("TextRaceLap=\"1   2\" TextRacePosition=\"4\"", game.Run("show"));
                dynamic viper = mode.SpawnedCars[0].GetComponent("DerbyRacingCarAI");
                dynamic rookie = mode.SpawnedCars[2].GetComponent("DerbyRacingCarAI");
                // Each driver scales the same 1240: Viper by 1.25 to 1550, Rookie by 0.75 to 930,
                // compared to 2 decimal places.
                Assert.Equal(1240f * 1.25f, (float)viper.Settings.BrakeAtAggro, 2);
                Assert.Equal(1240f * 0.75f, (float)rookie.Settings.BrakeAtAggro, 2);
                Assert.Equal("Node1", (string)viper.Node.name);
                // After five seconds of driving, Viper has moved on from its first path node.
                game.Run("wait 5");
                Assert.Equal("Node2", (string)viper.Node.name);

                // Two laps of four checkpoints each bring Viper to the finish first.
                Enter(game, "Viper", 1, 2, 3, 4, 1, 2, 3, 4);
                Enter(game, "Player", 1, 2, 3, 4, 1, 2, 3);
                // Seven of the player's eight checkpoints still leave the race running, with no
                // menu shown.
                Assert.Contains("menu: -", game.Run("show"));
                Assert.Contains("menu: EndPositionMenu", Enter(game, "Player", 4));
                string screen = game.Run("click ButtonNext");
                Assert.Contains("TextPosition=\"2\" TextRankMoney=\"500\" TextCrashMoney=\"0\" TextXPGained=\"300\" RankingsEntryTemplate(Clone)=\"Viper\" RankingsEntryTemplate(Clone)=\"Player\" ", screen);
                // The starting 1000, less 300, plus the 500 paid for second place, comes to 1200.
                Assert.Equal(1000 - 300 + 500, game.PrefInt("PROFILE_DOLLARS"));
                Assert.Equal(300, game.PrefInt("PROFILE_XP"));
                Assert.Equal(2, game.PrefInt("MISSION_RANKING_HIGHESTPLACE_DERBY_5"));
                Assert.Empty(game.Exceptions);
            }
        }

        [Fact]
        public void CarsAreOrderedByLapThenCheckpointThenDistanceToTheNext()
        {
            using (TestGame game = Racer())
            {
                StartOval(game);
                Enter(game, "Player", 1);
                // After checkpoint 1 the player is ahead of the three cars that have passed none.
                Assert.Contains("TextRacePosition=\"1\"", game.Run("wait 1"));
                Enter(game, "Viper", 1, 2);
                // Viper has passed two checkpoints on the same lap, so it moves ahead.
                Assert.Contains("TextRacePosition=\"2\"", game.Run("wait 1"));
                Enter(game, "Player", 2, 3, 4);
                // Passing checkpoint 4 closes lap 1, and a later lap outranks any checkpoint count
                // on lap 1.
                Assert.Contains("TextRaceLap=\"2   2\" TextRacePosition=\"1\"", game.Run("wait 1"));
            }
        }

        [Fact]
        public void OnlyTheNextCheckpointCountsAndTheLastOneClosesALap()
        {
            using (TestGame game = Racer())
            {
                StartOval(game);
                // The next checkpoint expected is 1, so 4, 2 and 3 are ignored: no lap is closed
                // and the position stays 4.
                Enter(game, "Player", 4, 2, 3);
                string screen = game.Run("wait 1");
                Assert.Contains("TextRaceLap=\"1   2\" TextRacePosition=\"4\"", screen);
                Assert.DoesNotContain("TextLapTime", screen);
                Assert.Contains("TextLapTime=", Enter(game, "Player", 1, 2, 3));
                Assert.Contains("TextRaceLap=\"2   2\"", Enter(game, "Player", 4));
                // After lap 1 closes, 1 is expected again, so this 4, 2, 3, 4 counts for nothing
                // and the race goes on.
                Assert.Contains("menu: -", Enter(game, "Player", 4, 2, 3, 4));
                Assert.Contains("menu: EndPositionMenu", Enter(game, "Player", 1, 2, 3, 4));
                // First place pays 800, compared with 500 for second and 300 for third.
                Assert.Contains("TextPosition=\"1\" TextRankMoney=\"800\"", game.Run("click ButtonNext"));
            }
        }

        [Fact]
        public void AWreckedRacerRanksBehindTheFinishedAndTheRunningCars()
        {
            using (TestGame game = Racer())
            {
                StartOval(game);
                Enter(game, "Viper", 1, 2, 3, 4, 1, 2, 3, 4);
                game.Run("crash Rookie Ground 500");
                // The race ends for the player when its own car is wrecked, even though Hammer is
                // still running.
                Assert.Contains("menu: EndPositionMenu", game.Run("crash Player Ground 500"));
                string screen = game.Run("click ButtonNext");
                Assert.Contains("TextPosition=\"3\" TextRankMoney=\"300\" TextCrashMoney=\"0\" TextXPGained=\"150\"", screen);
                // Viper finished, and Hammer is still running when the player is wrecked; Rookie
                // was wrecked before the player, so it ranks last.
                Assert.Contains("=\"Viper\" RankingsEntryTemplate(Clone)=\"Hammer\" RankingsEntryTemplate(Clone)=\"Player\" RankingsEntryTemplate(Clone)=\"Rookie\"", screen);
                Assert.Equal(3, game.PrefInt("MISSION_RANKING_HIGHESTPLACE_DERBY_5"));
            }
        }

        [Fact]
        public void TheRespawnButtonPutsTheCarBackAtTheLastCheckpointItPassed()
        {
            using (TestGame game = Racer())
            {
                dynamic player = StartOval(game).PlayerCar;
                Enter(game, "Player", 1, 2);
                // The respawn button shows only after the car has been still for a few seconds.
                Assert.Contains("ButtonRespawn", game.Run("wait 4"));
                game.Run("click ButtonRespawn");
                // Checkpoint2 is at (-50, 0, 0), across the track; the car faces along it
                Assert.Equal(-49f, (float)player.transform.position.x, 1);
                // The car is set 1 to the side of the checkpoint on each axis, and its forward z
                // of -1 faces it along the track.
                Assert.Equal(1f, (float)player.transform.position.z, 1);
                Assert.Equal(-1f, (float)player.transform.forward.z, 2);
                Assert.Contains("TextRaceLap=\"1   2\"", game.Run("show"));
            }
        }
    }
}
