/*
 * Plays the SparrowExample scene through its buttons and reads back the debug GUI line,
 * PlayerPrefs and the static lists on the FuseSDK type. These cover earning and spending diamonds,
 * buying, winning and losing levels, restoring purchases and quitting. One test bypasses the
 * command runner and drives Input and Engine frames by reflection. It does so to watch the
 * example's private touch and mouse resolvers move through their phases.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace DerbyTests
{
    /// <summary>Sparrow's API (the README's example and Sparrow's parts in the game's scenes), debug GUI and input.</summary>
    public class SparrowTests
    {
        /// <summary>
        /// Boots on a new device with no tutorial line, straight into the example scene.
        /// </summary>
        private static TestGame Example() { return new TestGame(firstScene: "SparrowExample"); }

        /// <summary>
        /// The named list is a static field on the FuseSDK type, read from this game's load
        /// context.
        /// </summary>
        private static List<string> Fuse(TestGame game, string list) { return (List<string>)game.Type("FuseSDK").GetField(list).GetValue(null); }

        [Fact]
        public void TheExampleEarnsSpendsPlaysRestoresAndQuitsThroughSparrow()
        {
            using (TestGame game = Example())
            {
                Assert.Contains("gui: diamonds 0, shields 0, stars 0 | levels world1-1 0/3, world1-2 locked", game.Run("show"));
                Assert.Contains("diamonds 0 -> 20 | reward: bonus", game.Run("click Bonus"));
                // The Bonus gave 20, so adding 100 makes 120.
                Assert.Contains("diamonds 120, shields 0", game.Run("click Add 100"));
                // A shield costs 30 diamonds: 120 less 30 leaves 90.
                Assert.Contains("diamonds 90, shields 1, ", game.Run("click Buy shield"));
                // Winning world1-1 unlocks the next level and rewards 10 diamonds: 90 becomes 100.
                Assert.Contains("unlocked world1-2 | diamonds 90 -> 100 | reward: level", game.Run("click Win"));
                Assert.Contains("lost world1-2", game.Run("click Lose"));
                Assert.Contains("purchases restored", game.Run("click Restore"));
                Assert.Contains(1, (List<int>)game.Type("FuseSDK").GetField("Levels").GetValue(null));
                Assert.Contains("level-lost", Fuse(game, "Events"));

                Assert.Contains("alert: Quit | Leave the game? | Yes | No", game.Run("click Quit"));
                game.Run("click Yes");
                // The quit shows only after a frame has run.
                Assert.Contains("quit", game.Run("wait 1"));
                Assert.Empty(game.Exceptions);
            }
        }

        [Fact]
        public void SparrowsPartsInTheGamesScenesTrackTheSceneAndOpenTheFacebookPage()
        {
            using (TestGame game = TestGame.Returning())
            {
                Assert.Contains("MainMenu", Fuse(game, "Events"));
                Assert.Contains("opened: https://www.facebook.com/demolitionderby", game.Run("click ButtonFacebook"));
            }
        }

        [Fact]
        public void DebugGuiShowsTheTapsAndClicksInputResolverResolves()
        {
            using (TestGame game = Example())
            {
                string screen = game.Run("click Add 100");
                Assert.Contains("gui: diamonds 100, shields 0, stars 0 | ", screen);
                // A click at (95, 50) resolves to both a tap and a click at the same point.
                Assert.Contains("| tap at (95.0, 50.0) | click at (95.0, 50.0) |", screen);
            }
        }

        [Fact]
        public void LevelsUnlockInTurnAndCountTheirStars()
        {
            using (TestGame game = Example())
            {
                game.Run("click Lose");
                game.Run("click Lose");
                game.Run("click Lose");
                // Three losses on world1-1 are counted under sf.failed.world1.0; the win that
                // follows scores 1 of 3 stars and unlocks world1-2.
                Assert.Contains("levels world1-1 1/3, world1-2 0/3, world2-1 locked", game.Run("click Win"));
                Assert.Contains("unlocked world2-1", game.Run("click Win"));
                game.Run("click Win");
                // The total of 7 is 1 + 3 + 3 stars across both worlds.
                Assert.Contains("stars 7 | levels world1-1 1/3, world1-2 3/3, world2-1 3/3, world2-2 0/3; playing world2-2", game.Run("show"));
                // Only world1 counts here: its levels scored 1 and 3 stars, which makes 4.
                Assert.Equal(4, game.PrefInt("sf.stars.world1"));
                Assert.Equal(3, game.PrefInt("sf.failed.world1.0"));
            }
        }

        [Fact]
        public void SpendingMoreThanTheBalanceTakesNothing()
        {
            using (TestGame game = Example())
            {
                game.Run("click Bonus");
                // Spending 50 from 20 takes nothing and prints no "from -> to" change.
                string screen = game.Run("click Spend 50");
                Assert.Contains("gui: diamonds 20, ", screen);
                Assert.DoesNotContain("->", screen);
                screen = game.Run("click Buy shield");
                Assert.Contains("gui: diamonds 20, shields 0, ", screen);
                // The 30-diamond shield is refused at a balance of 20.
                Assert.Contains("not enough diamonds", screen);
                Assert.Equal(20, game.PrefInt("sf.vc.amount"));
            }
        }

        [Fact]
        public void InputResolverFollowsAFingerAndTheMouseThroughTheirPhases()
        {
            using (TestGame game = Example())
            {
                Type input = game.Type("UnityEngine.Input"), engine = game.Type("UnityEngine.Internal.Engine");
                object example = game.Type("UnityEngine.GameObject").GetMethod("Find").Invoke(null, new object[] { "Game" });
                // The example is the SparrowExample component on the object named "Game", fetched
                // through the generic GetComponent.
                example = example.GetType().GetMethod("GetComponent", Type.EmptyTypes).MakeGenericMethod(game.Type("DerbyStart.SparrowExample")).Invoke(example, null);
                dynamic touch = Field(example, "touch"), mouse = Field(example, "mouse");
                List<string> phases = new List<string>();
                Action<float, bool> step = (x, pressed) =>
                {
                    // A negative x skips Press, so no input reaches that frame.
                    if (x >= 0) input.GetMethod("Press").Invoke(null, new[] { Activator.CreateInstance(game.Type("UnityEngine.Vector2"), x, 100f), pressed });
                    engine.GetMethod("Frame").Invoke(null, null);
                    phases.Add(touch.Phase + "/" + mouse.Phase + " " + touch.PixelMovement + "/" + mouse.PixelMovement);
                };
                step(100, true);
                // With no input, a press from the previous frame reads as Stationary.
                step(-1, false);
                step(130, true);
                // A release at the same point ends the gesture with no movement.
                step(130, false);
                step(-1, false);
                // The move from 100 to 130 shows as a PixelMovement of (30, 0), and one empty
                // frame after Ended the phase drops to Void.
                Assert.Equal(new[]
                {
                    "Began/Began (0.0, 0.0)/(0.0, 0.0)", "Stationary/Stationary (0.0, 0.0)/(0.0, 0.0)",
                    "Moved/Moved (30.0, 0.0)/(30.0, 0.0)", "Ended/Ended (0.0, 0.0)/(0.0, 0.0)", "Void/Void (0.0, 0.0)/(0.0, 0.0)",
                }, phases);
            }
        }

        private static object Field(object target, string name)
        {
            // Reads a non-public instance field such as touch or mouse.
            return target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);
        }
    }
}
