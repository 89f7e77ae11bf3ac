/*
 * Plays the endless mode through TestGame commands: car selection, the first-time tutorial, the
 * spawn cutscene, waves whose opponents gain health, the score buffer, the wave result, and game
 * over with its rewards. StartWave and GameOver are internal, so they can be used from elsewhere
 * in the test assembly. StartWave expects the car selection menu to be open, and GameOver expects
 * a wave in progress. The multiplier test skips play entirely: it builds EndlessWaveResult and
 * multiplier objects by reflection, sets their fields directly and reads Passed and GetMultiplier.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

namespace DerbyTests
{
    /// <summary>Endless waves; the cutscenes that bring each wave in.</summary>
    public class EndlessTests
    {
        /// <summary>A returning player who has also seen the endless tutorial.</summary>
        private static TestGame Veteran()
        {
            // The tab-separated entry adds ENDLESS_TUTORIAL_COMPLETED = 1 to what TestGame.Player
            // sets up. Clicking Start in the car selection then leads straight to the cutscene.
            return TestGame.Player("i\tENDLESS_TUTORIAL_COMPLETED\t1");
        }

        /// <summary>From the endless car selection into the arena, through the tutorial when it shows, the first wave's
        /// cutscene skipped; returns the screen of the wave.</summary>
        internal static string StartWave(TestGame game)
        {
            game.Run("click ButtonNext");
            // Start opens either the tutorial, which three more clicks get through, or the
            // cutscene directly. Checking the reply lets one helper serve both kinds of player.
            if (game.Run("click ButtonStart").Contains("menu: EndlessTutorialMenu"))
                foreach (string button in new[] { "ButtonNext", "ButtonNext", "ButtonStart" }) game.Run("click " + button);
            // Escape skips the first wave's cutscene, and its reply is the screen of the running
            // wave.
            return game.Run("key Escape");
        }

        /// <summary>The player wrecked: the wave's result, then the game over; returns the game over's screen.</summary>
        internal static string GameOver(TestGame game)
        {
            // 500 damage against the ground exceeds any player health seen in these tests (130 at
            // most), so the wave ends and its result menu opens.
            Assert.Contains("menu: EndlessWaveResultMenu", game.Run("crash Player Ground 500"));
            game.Run("wait 1.5");
            game.Run("click ButtonNext");
            string screen = game.Run("wait 2");
            Assert.Contains("menu: EndlessGameOverMenu", screen);
            return screen;
        }

        [Fact]
        public void WavesComeUntilThePlayerIsWreckedAndPayByTheWaveReached()
        {
            using (TestGame game = TestGame.Returning())
            {
                game.Run("click ButtonEndless");
                Assert.Contains("menu: CarSelectionMenu", game.Run("click ButtonNo"));
                game.Run("click ButtonNext");
                string screen = game.Run("click ButtonStart");
                Assert.Contains("scene: EndlessArena", screen);
                // A returning player without ENDLESS_TUTORIAL_COMPLETED gets the three-step
                // tutorial. The cutscene that follows is left to run out during the 5 s wait
                // instead of being skipped.
                Assert.Contains("menu: EndlessTutorialMenu", screen);
                Assert.Contains("TextCurrentStep=\"1/3\"", screen);
                game.Run("click ButtonNext");
                game.Run("click ButtonNext");
                Assert.Contains("menu: CutsceneControlMenu", game.Run("click ButtonStart"));

                // Wave 1: opponents of 10 health, hitting at 0.3; a smash scores 10 a point, a wreck 500.
                screen = game.Run("wait 5");
                Assert.Contains("TextWave=\"1\"", screen);
                Assert.Contains("cars: Player=130 OpponentCar1=10 OpponentCar2=10 OpponentCar3=10", screen);
                // 130 − 5 × 0.3 = 128.5, shown as 128.
                Assert.Contains("HealthText=\"128\"", game.Run("crash Player OpponentCar1 5"));
                // A hit through the rear-left wheel collider breaks that wheel, seen as
                // WheelData[2]. The same 100-point hit wrecks OpponentCar1, which had 5 health
                // left.
                game.Run("crash Player/WheelRL OpponentCar1 100");
                dynamic player = game.GameMode.PlayerCar;
                Assert.True((bool)player.WheelData[2].IsBroken);
                game.Run("crash Player OpponentCar2 100");
                screen = game.Run("crash Player OpponentCar3 100");
                // With all three opponents wrecked, the cars line ends after the player: 130 − (5
                // + 100 + 100 + 100) × 0.3 = 38.5, shown as 38. The buffer holds 5 × 10 for the
                // first hit plus 3 × 500 for the wrecks, which is 1550.
                Assert.Contains("cars: Player=38\n", screen);
                Assert.Contains("TextScoreBuffer=\"+1550\"", screen);

                screen = game.Run("wait 4");
                Assert.Contains("menu: EndlessWaveResultMenu", screen);
                Assert.Contains("TextWaveScore=\"1550\"", screen);
                // The best smash was 5 points, so 5 / 15 × 0.3 = 0.1 gives x1.10. Wave 1 gives (1
                // − 1) × 0.25 = 0, which is x1.00.
                Assert.Contains("\"Best smash bonus\" TextMultiplication=\"x1.10\" TextMultiplier=\"Round bonus\" TextMultiplication=\"x1.00\"", screen);
                game.Run("click ButtonNext");
                Assert.Contains("menu: CutsceneControlMenu", game.Run("wait 2"));
                game.Run("click ButtonSkip");
                // Between waves the cutscene takes two ButtonSkip clicks before the wave is live.
                screen = game.Run("click ButtonSkip");

                // Wave 2: a quarter of the health back, the wheels on again, opponents of 20 health hitting at 0.35.
                Assert.Contains("TextWave=\"2\"", screen);
                // 38.5 + 130 / 4 = 71 for the player, and each opponent's 10 becomes 20.
                Assert.Contains("cars: Player=71 OpponentCar1=20 OpponentCar2=20 OpponentCar3=20", screen);
                Assert.False((bool)player.WheelData[2].IsBroken);
                // The hit costs the player 10 × 0.35 = 3.5, taking 71 to 67.5, shown as 68. The
                // opponent loses 10 of its 20.
                Assert.Contains("cars: Player=68 OpponentCar1=10 ", game.Run("crash OpponentCar1 Player 10"));

                // Coins: 15 a wreck and the opponent's 10 points of the last hit, 200 a wave; XP 150 a wave. The player, not
                // signed in so far, signs in from the game over to put the score on the leaderboard.
                screen = GameOver(game);
                // Crash money 55 = 3 wrecks × 15 + 10. Wave money 400 = 2 × 200 and XP 300 = 2 ×
                // 150, with wave 2 counted as reached though it was not finished. The 455 coins
                // earned leave PROFILE_DOLLARS at 1455.
                Assert.Contains("TextRewardCrashMoney=\"55\" TextRewardWaveMoney=\"400\" TextRewardXP=\"300\" TextWaveReached=\"2\"", screen);
                Assert.Equal(1455, game.PrefInt("PROFILE_DOLLARS"));
                Assert.Equal(300, game.PrefInt("PROFILE_XP"));
                // The high score is read off the screen, not computed. The leaderboard reply must
                // list exactly that value followed by a newline.
                string score = Regex.Match(screen, "TextHighscore=\"(\\d+)\"").Groups[1].Value;
                Assert.Contains("leaderboard ENDLESS_LEVEL_1: player " + score + "\n", game.Run("click ButtonGameService"));

                // The garage and back; a restart, without the tutorial (it was for the first time only).
                Assert.Contains("menu: CarSelectionMenu", game.Run("click ButtonGarage"));
                Assert.Contains("menu: EndlessGameOverMenu", game.Run("click ButtonBack"));
                // Restart from game over goes straight to the cutscene, with no tutorial. One skip
                // shows wave 1 again: the player back at 130 and opponents at 10.
                Assert.Contains("menu: CutsceneControlMenu", game.Run("click ButtonRestart"));
                Assert.Contains("cars: Player=130 OpponentCar1=10", game.Run("click ButtonSkip"));
                Assert.Empty(game.Exceptions);
            }
        }

        /// <summary>The camera's distance to an opponent car.</summary>
        private static float CameraTo(TestGame game, dynamic car)
        {
            // Camera.main and Vector3.Distance are static members of Unity types, so both are
            // reached by reflection through game.Type. The two positions are passed as boxed
            // Vector3 values.
            dynamic camera = game.Type("UnityEngine.Camera").GetProperty("main").GetValue(null);
            return (float)game.Type("UnityEngine.Vector3").GetMethod("Distance").Invoke(null, new object[] { camera.transform.position, car.transform.position });
        }

        [Fact]
        public void TheSpawnCutsceneShowsEachOpponentInTurnWhileTheWaveWaitsAndEscapeSkipsIt()
        {
            using (TestGame game = Veteran())
            {
                game.Run("click ButtonEndless");
                game.Run("click ButtonNo");
                game.Run("click ButtonNext");
                string screen = game.Run("click ButtonStart");
                Assert.Contains("menu: CutsceneControlMenu", screen);
                Assert.DoesNotContain("hud", screen);
                dynamic mode = game.GameMode;
                // SpawnedCars[1] and [2] are expected to be the opponents the cutscene shows first
                // and second.
                dynamic first = mode.SpawnedCars[1], second = mode.SpawnedCars[2];
                Assert.Equal("OpponentCar1", (string)first.name);
                // While an opponent is shown, the camera is 8 to 9 units from it and its AI
                // component is disabled. A 30-point hit from it leaves the player at 130, so the
                // wave does not run during the cutscene.
                Assert.InRange(CameraTo(game, first), 8f, 9f);
                Assert.False((bool)first.GetComponent(game.Type("RenviRel.AI.Agents.Derby.Endless.DerbyEndlessCarAI")).enabled);
                game.Run("crash OpponentCar1 Player 30");
                Assert.Equal(130f, (float)mode.PlayerCar.VehicleDamage.Health);

                game.Run("wait 1.5");
                Assert.InRange(CameraTo(game, second), 8f, 9f);
                // Escape ends the cutscene: the menu closes, the HUD appears and the AI is on. The
                // same 30-point hit now costs 30 × 0.3 = 9, taking the player from 130 to 121.
                screen = game.Run("key Escape");
                Assert.Contains("menu: -", screen);
                Assert.Contains("hud texts:", screen);
                Assert.True((bool)second.GetComponent(game.Type("RenviRel.AI.Agents.Derby.Endless.DerbyEndlessCarAI")).enabled);
                Assert.Contains("cars: Player=121", game.Run("crash OpponentCar1 Player 30"));
                Assert.Empty(game.Exceptions);
            }
        }

        [Fact]
        public void PointsWaitInTheBufferUntilThreeSecondsPassWithoutMore()
        {
            using (TestGame game = Veteran())
            {
                game.Run("click ButtonEndless");
                game.Run("click ButtonNo");
                StartWave(game);
                // 6 damage gives 6 × 10 = 60, held in the buffer while TextScore stays 0.
                Assert.Contains("TextScore=\"0\" TextScoreBuffer=\"+60\"", game.Run("crash Player OpponentCar1 6"));
                game.Run("wait 2");
                // A hit 2 s later adds 5 × 10 and restarts the three-second wait. Nothing is
                // committed 2 s after that hit; by 3.5 s the 110 has moved into the score and the
                // buffer text is gone.
                Assert.Contains("TextScore=\"0\" TextScoreBuffer=\"+110\"", game.Run("crash Player OpponentCar2 5"));
                Assert.Contains("TextScore=\"0\" TextScoreBuffer=\"+110\"", game.Run("wait 2"));
                string screen = game.Run("wait 1.5");
                Assert.Contains("TextScore=\"110\"", screen);
                Assert.DoesNotContain("TextScoreBuffer", screen);
            }
        }

        /// <summary>A score multiplier of that name for a wave with that share of health left, time taken, best smash
        /// and wave number.</summary>
        private static object Multiplier(TestGame game, string name, float health, float time, float smash, int wave)
        {
            Type type = game.Type("RenviRel.Gameplay.GameModes.Derby.Endless.EndlessWaveResult");
            // The result and the multiplier are made with parameterless constructors and filled
            // through public fields and the Result property. Each multiplier's rule can then be
            // checked without playing a wave.
            object result = Activator.CreateInstance(type);
            type.GetField("HealthLeftNormalized").SetValue(result, health);
            type.GetField("ElapsedTime").SetValue(result, time);
            type.GetField("HighestSmashDamage").SetValue(result, smash);
            type.GetField("WaveReached").SetValue(result, wave);
            object multiplier = Activator.CreateInstance(game.Type("RenviRel.Gameplay.GameModes.Derby.Endless.Multipliers." + name));
            multiplier.GetType().GetProperty("Result").SetValue(multiplier, result);
            return multiplier;
        }

        [Fact]
        public void EachWaveMultiplierFollowsItsRuleAndOnlyThosePassedCombine()
        {
            using (TestGame game = Veteran())
            {
                // Health left x 0.5; (120 - seconds) / 120 under 120 s; best smash / 15 x 0.3 (at most 0.3) once there
                // was one; (wave - 1) x 0.25.
                object[][] rows =
                {
                    new object[] { "HealthScoreMultiplier", 0.6f, 0f, 0f, 1, true, 0.3f },
                    new object[] { "TimeScoreMultiplier", 1f, 30f, 0f, 1, true, 0.75f },
                    new object[] { "TimeScoreMultiplier", 1f, 120f, 0f, 1, false, 0f },
                    new object[] { "BestSmashScoreMultiplier", 1f, 0f, 6f, 1, true, 0.12f },
                    new object[] { "BestSmashScoreMultiplier", 1f, 0f, 30f, 1, true, 0.3f },
                    new object[] { "BestSmashScoreMultiplier", 1f, 0f, 0f, 1, false, 0f },
                    new object[] { "WaveScoreMultiplier", 1f, 0f, 0f, 3, true, 0.5f },
                };
                // Each row is the multiplier name, health share, seconds, best smash and wave,
                // then the expected Passed and value. Worked: 0.6 × 0.5 = 0.3; (120 − 30) / 120 =
                // 0.75; 6 / 15 × 0.3 = 0.12; 30 / 15 × 0.3 = 0.6, capped to 0.3; (3 − 1) × 0.25 =
                // 0.5. 120 s and a smash of 0 do not pass and give 0.
                foreach (object[] row in rows)
                {
                    dynamic multiplier = Multiplier(game, (string)row[0], (float)row[1], (float)row[2], (float)row[3], (int)row[4]);
                    Assert.Equal((bool)row[5], (bool)multiplier.Passed);
                    Assert.Equal((float)row[6], (float)multiplier.GetMultiplier(), 3);
                }

                // A wave with 60% health left, over 120 s, a best smash of 6, the third: 1 + 0.3 + 0.12 + 0.5.
                Type type = game.Type("RenviRel.Gameplay.GameModes.Derby.Endless.Multipliers.ScoreMultiplier");
                // ScoreMultiplier is only known at run time, so List<ScoreMultiplier> is made with
                // MakeGenericType and filled through dynamic. The static GetCombinedMultiplier
                // receives the whole list.
                dynamic all = Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(type));
                foreach (string name in new[] { "HealthScoreMultiplier", "TimeScoreMultiplier", "BestSmashScoreMultiplier", "WaveScoreMultiplier" })
                    all.Add((dynamic)Multiplier(game, name, 0.6f, 150f, 6f, 3));
                Assert.Equal(1.92f, (float)type.GetMethod("GetCombinedMultiplier").Invoke(null, new object[] { all }), 3);
            }
        }
    }
}
