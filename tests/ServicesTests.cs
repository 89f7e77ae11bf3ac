/*
 * Checks sign-in to the game services, the endless leaderboard and the career achievement through
 * typed commands. The game reads static switches on the services and billing types by reflection,
 * and each TestGame loads the game into a fresh load context, so a switch set in one test never
 * reaches another. The leaderboard test plays an endless game to its game over. It then reads the
 * score from that screen and expects the same number back on the leaderboard.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace DerbyTests
{
    /// <summary>Game services: sign-in, leaderboards, the login-failed paths.</summary>
    public class ServicesTests
    {
        /// <summary>
        /// The two login-failed messages share this opening and end differently: "Please try again
        /// later." from the service button, "Continue offline?" from the endless prompt.
        /// </summary>
        private const string LoginFailed = "TextMessage=\"There was a problem\\nsigning in to Google Play Games.\\n\\n";

        [Fact]
        public void TheGameServiceButtonSignsInAndShowsTheEndlessLeaderboard()
        {
            using (TestGame game = TestGame.Returning())
            {
                Assert.Contains("play games: leaderboard ENDLESS_LEVEL_1: no scores", game.Run("click ButtonGameService"));
                // The FuseSDK type keeps a static list of the events it was sent, and opening the
                // leaderboard adds one.
                Assert.Contains("sf.showLeaderboards", (List<string>)game.Type("FuseSDK").GetField("Events").GetValue(null));

                // An endless game's score goes to the endless leaderboard at its game over.
                Assert.Contains("menu: CarSelectionMenu", game.Run("click ButtonEndless"));
                EndlessTests.StartWave(game);
                game.Run("crash Player OpponentCar1 5");
                // The capture group keeps only the digits of TextHighscore, so the leaderboard
                // line can be matched exactly.
                string score = Regex.Match(EndlessTests.GameOver(game), "TextHighscore=\"(\\d+)\"").Groups[1].Value;
                Assert.Contains("scene: MainMenu", game.Run("click ButtonMainMenu"));
                Assert.Contains("play games: leaderboard ENDLESS_LEVEL_1: player " + score + "\n", game.Run("click ButtonGameService"));
                Assert.Empty(game.Exceptions);
            }
        }

        [Fact]
        public void ARefusedSignInShowsTheLoginFailedBoxAndTheGameGoesOnOffline()
        {
            using (TestGame game = TestGame.Returning())
            {
                // While this switch is on, every sign-in fails.
                game.Type("Prime31.PlayGameServices").GetField("RefusesSignIn").SetValue(null, true);
                string screen = game.Run("click ButtonGameService");
                Assert.Contains(LoginFailed + "Please try again later.\"", screen);
                // A failed sign-in shows no leaderboard at all.
                Assert.DoesNotContain("play games:", screen);
                Assert.Contains("menu: OcMainMenu\n", game.Run("click ButtonOK"));

                Assert.Contains("to Google Play Games to upload", game.Run("click ButtonEndless"));
                Assert.Contains(LoginFailed + "Continue offline?\"", game.Run("click ButtonYes"));
                // The second Yes answers "Continue offline?", so the endless mode opens without
                // signing in.
                Assert.Contains("menu: CarSelectionMenu", game.Run("click ButtonYes"));

                game.Type("Prime31.PlayGameServices").GetField("RefusesSignIn").SetValue(null, false);
                game.Run("click ButtonBack");
                game.Run("click ButtonEndless");
                Assert.Contains("Successfully signed in!", game.Run("click ButtonYes"));
                Assert.Contains("menu: CarSelectionMenu", game.Run("click ButtonOK"));
                game.Run("click ButtonBack");
                // Once signed in, the endless button goes straight to the garage and shows no
                // prompt.
                Assert.Contains("menu: CarSelectionMenu", game.Run("click ButtonEndless"));
                Assert.Empty(game.Exceptions);
            }
        }

        [Fact]
        public void TheCarSelectionShowsTheCareerAchievementUnlockedOnceEveryMissionIsFinished()
        {
            // Five finished missions leave the career unlock locked; the sixth unlocks it and
            // records the achievement as 1.
            using (TestGame game = CareerPlayer(5))
                Assert.Contains("unlocks: CarUnlockIndicator=locked", game.Run("click ButtonGarage"));
            using (TestGame game = CareerPlayer(6))
            {
                Assert.Contains("unlocks: CarUnlockIndicator=unlocked", game.Run("click ButtonGarage"));
                Assert.Equal(1, game.PrefInt("ACHIEVEMENT_CAREER"));
            }
        }

        /// <summary>A returning player who has finished the first missions of the career.</summary>
        private static TestGame CareerPlayer(int missionsFinished)
        {
            // Marks missions 1 to n as completed once each, one int line per mission.
            return TestGame.Player(Enumerable.Range(1, missionsFinished).Select(i => "i\tMISSION_COMPLETIONS_DERBY_" + i + "\t1").ToArray());
        }
    }
}
