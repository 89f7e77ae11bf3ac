/*
 * Drives a derby match through TestGame text commands and checks the screen text that comes back:
 * HUD buttons and bars, the minimap, the touch control modes, the respawn button, rollover
 * recovery, the pause menu, the waypoint arrow and retiring. Every test but the arrow test enters
 * the arena through StartDustBowl. Positions and headings are read off the minimap line with Car
 * and compared with Turn. Where the screen says too little, tests reach into the running game
 * through dynamic calls on game.GameMode and through types looked up with game.Type.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace DerbyTests
{
    /// <summary>Driving with the HUD; the pause menu.</summary>
    public class DrivingTests
    {
        /// <summary>Chooses the touch controls in the main menu's Settings (unless null), starts Dust Bowl and waits out
        /// the countdown.</summary>
        private static string StartDustBowl(TestGame game, string controls = null)
        {
            // With controls null the Settings visit is skipped and the current touch mode stays.
            // Otherwise the mode button is clicked inside Settings before the menu walk below.
            if (controls != null)
            {
                game.Run("click ButtonSettings");
                game.Run("click " + controls);
            }
            // Start, Mission1, Start again to reach the car selection, Next, then Start to enter
            // the arena. Each click needs the button of the menu the previous click opened, so the
            // order matters.
            foreach (string command in new[] { "click ButtonStart", "click Mission1", "click ButtonStart", "click ButtonNext", "click ButtonStart" })
                game.Run(command);
            return game.Run("wait 3");
        }

        /// <summary>The player's car on the minimap: x, z and heading.</summary>
        private static int[] Car(string screen)
        {
            // Matches an entry such as "Player (-30, 0) heading 90". The coordinates may be
            // negative; the heading is digits only. On failure the whole screen is printed as the
            // assert message.
            Match m = Regex.Match(screen, @"Player \((-?\d+), (-?\d+)\) heading (\d+)");
            Assert.True(m.Success, screen);
            return new[] { int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value) };
        }

        /// <summary>How far the car turned right (negative: left), in degrees.</summary>
        private static int Turn(int[] from, int[] to)
        {
            // Adding 540 keeps the left operand positive, since the difference is at least -359,
            // so % gives 0..359 and the result lies in -180..179. Example: 350 to 10 gives (10 -
            // 350 + 540) % 360 - 180 = 20, a right turn; 10 to 350 gives 160 - 180 = -20.
            return (to[2] - from[2] + 540) % 360 - 180;
        }

        private static int Nitro(string screen)
        {
            // Takes the digits between "Nitro=" and the percent sign, so "Nitro=100%" gives 100.
            return int.Parse(Regex.Match(screen, @"Nitro=(\d+)%").Groups[1].Value);
        }

        [Fact]
        public void TheHudDrivesThePlayersCarAndShowsTheDamage()
        {
            // The three tab-separated entries passed to TestGame.Player are what this test adds to
            // the default player. With them the HUD shows a Nitro button and an ArmorBar.
            using (TestGame game = TestGame.Player("i\tGARAGE_CARBOOSTSTORAGE\t1", "s\tGARAGE_CARBOOSTSTORAGE_BOOST_0\tNITRO_001", "s\tGARAGE_CARBOOSTSTORAGE_BOOST_1\tBOOST_ARMOR"))
            {
                string screen = StartDustBowl(game);
                Assert.Contains("hud buttons: ButtonSwitchCamera ButtonPause ButtonPedalAccel ButtonPedalReverse ButtonArrowLeft ButtonArrowRight ButtonNitro\n", screen);
                Assert.Contains("hud bars: HealthBar=100% ArmorBar=100% Nitro=100%", screen);
                // The four cars start 30 units from the origin, the player at (-30, 0) with
                // heading 90. The later checks read driving forward as a rise in x.
                Assert.Matches(@"minimap: Viper \(0, 30\).*, Hammer \(30, 0\).*, Rookie \(0, -30\).*, Player \(-30, 0\) heading 90", screen);

                // Two seconds of nitro must carry the car more than 5 units from x = -30 and use
                // between 10 and 50 points of the bar.
                screen = game.Run("hold ButtonNitro 2");
                Assert.True(Car(screen)[0] > -25);
                int nitro = Nitro(screen);
                Assert.InRange(nitro, 50, 90);
                // Viper starts at 40 health (the restart test shows Viper=40), so 30 damage leaves
                // 10, the 25% on its indicator. The player's armor drops to 0 while health only
                // falls to 97%, and the nitro bar refills above the earlier reading.
                screen = game.Run("crash Player Viper 30");
                Assert.Contains("TextRewardMoney=\"30\"", screen);
                Assert.Contains("HealthBar=97% ArmorBar=0%", screen);
                Assert.Contains("health indicators: Viper=25% Hammer=100% Rookie=100%", screen);
                Assert.True(Nitro(screen) > nitro);

                int[] car = Car(game.Run("wait 3"));
                // The accelerator alone must add more than 5 to x with the heading exactly
                // unchanged. One second of left arrow must then give a negative Turn between -179
                // and -20.
                int[] moved = Car(game.Run("hold ButtonPedalAccel 2"));
                Assert.True(moved[0] > car[0] + 5);
                Assert.Equal(car[2], moved[2]);
                Assert.InRange(Turn(moved, Car(game.Run("hold ButtonArrowLeft 1"))), -179, -20);
                Assert.Empty(game.Exceptions);
            }
        }

        [Theory]
        [InlineData("SteeringWheelSlider", "hold SliderAccel 2 0.5,1", "hold SteeringWheel 1 0.5,1 1,0.5", "hold SliderAccel 2 0.5,0")]
        [InlineData("AccelerometerSliders", "hold ButtonPedalAccelGyro 2", "tilt 0.3", "hold ButtonPedalReverseGyro 2")]
        public void EachTouchModeDrivesWithItsOwnControls(string controls, string forward, string right, string reverse)
        {
            using (TestGame game = TestGame.Player())
            {
                int[] start = Car(StartDustBowl(game, controls));
                // The trailing space matches only the standard pedal and not ButtonPedalAccelGyro,
                // so this checks that the default pedals are gone in both modes.
                Assert.DoesNotContain("ButtonPedalAccel ", game.Run("show"));
                int[] car = Car(game.Run(forward));
                Assert.True(car[0] > start[0] + 3);
                Assert.InRange(Turn(car, Car(game.Run(right))), 10, 179);
                // tilt 0 ends the steering input of the accelerometer row; it is sent for the
                // slider row as well.
                game.Run("tilt 0");
                game.Run("wait 5");
                car = Car(game.Run("show"));
                int[] back = Car(game.Run(reverse));
                // After the right turn the car no longer points along x, so reversing is checked
                // as a distance of more than 2 summed over x and z. The unchanged heading shows
                // that the car backed up without turning.
                Assert.True(System.Math.Abs(back[0] - car[0]) + System.Math.Abs(back[1] - car[1]) > 2);
                Assert.Equal(car[2], back[2]);
            }
        }

        [Fact]
        public void TheRespawnButtonShowsOnceTheCarStandsStillAndNotAgainForTenSeconds()
        {
            using (TestGame game = TestGame.Player())
            {
                StartDustBowl(game);
                // StartDustBowl already waited 3 s after the match began. The button is absent 3 s
                // later and present 1 s after that, so it appears between 3 and 4 s after the
                // countdown.
                Assert.DoesNotContain("ButtonRespawn", game.Run("wait 3"));
                Assert.Contains("ButtonRespawn", game.Run("wait 1"));
                // Driving hides the button. It stays hidden 5 s after the pedal is released and is
                // back 4 s later.
                Assert.DoesNotContain("ButtonRespawn", game.Run("hold ButtonPedalAccel 2"));
                int[] driven = Car(game.Run("wait 5"));
                Assert.DoesNotContain("ButtonRespawn", game.Run("show"));
                string screen = game.Run("wait 4");
                Assert.Contains("ButtonRespawn", screen);

                screen = game.Run("click ButtonRespawn");
                Assert.DoesNotContain("ButtonRespawn", screen);
                int[] spawned = Car(screen);
                Assert.NotEqual(driven[0], spawned[0]);
                // The respawn point must differ in x from where the car stood and be one of the
                // four listed x,z pairs. Each pair lies within a unit of a start position seen on
                // the minimap.
                Assert.Contains(spawned[0] + "," + spawned[1], "-29,1 31,1 1,31 1,-29");
                // After a respawn the button stays away for 9 s and returns by 10 s, even though
                // the car is not moving.
                Assert.DoesNotContain("ButtonRespawn", game.Run("wait 9"));
                Assert.Contains("ButtonRespawn", game.Run("wait 1"));
            }
        }

        [Fact]
        public void ACarRolledOverIsPutBackOnItsWheelsAfterTwoSeconds()
        {
            using (TestGame game = TestGame.Player())
            {
                StartDustBowl(game);
                dynamic car = game.GameMode.PlayerCar;
                // Quaternion.Euler is found by reflection on the type game.Type resolves and
                // invoked statically. The result is assigned to the car through dynamic.
                MethodInfo euler = game.Type("UnityEngine.Quaternion").GetMethod("Euler", new[] { typeof(float), typeof(float), typeof(float) });
                // Euler(0, 90, 180) rolls the car onto its roof about z and keeps the start
                // heading of 90, so transform.up.y starts near -1.
                car.transform.rotation = (dynamic)euler.Invoke(null, new object[] { 0f, 90f, 180f });
                game.Run("wait 1");
                Assert.True((float)car.transform.up.y < 0f);
                game.Run("wait 1.5");
                // The car is still on its roof after 1 s and upright (up.y above 0.99) 1.5 s
                // later, with its yaw of 90 kept to two decimals. Recovery therefore happens
                // between the 1 s and 2.5 s marks.
                Assert.True((float)car.transform.up.y > 0.99f);
                Assert.Equal(90f, (float)car.transform.eulerAngles.y, 2);
            }
        }

        [Fact]
        public void ThePauseMenuResumesSetsTheSensitivityRestartsWithoutAFeeAndQuits()
        {
            using (TestGame game = TestGame.Player())
            {
                StartDustBowl(game);
                string screen = game.Run("click ButtonPause");
                Assert.Contains("menu: OcPauseMenu\nbuttons: buttonResume buttonRestart buttonQuit buttonRetire SensitivitySlider", screen);
                Assert.Contains("ValueText=\"5.00\"", screen);
                // The minimap line is captured while paused. Finding it unchanged after 2 s shows
                // the match is frozen; not finding it after Resume shows play moved on.
                string minimap = Regex.Match(screen, "minimap: .*").Value;
                Assert.Contains(minimap, game.Run("wait 2"));

                // Holding the slider at point 0,0.5 for 0.1 s brings the value to 1.00. The
                // PlayerPrefs key is already written before the menu closes.
                Assert.Contains("ValueText=\"1.00\"", game.Run("hold SensitivitySlider 0.1 0,0.5"));
                MethodInfo getFloat = game.Type("UnityEngine.PlayerPrefs").GetMethod("GetFloat", new[] { typeof(string) });
                Assert.Equal(1f, (float)getFloat.Invoke(null, new object[] { "PROFILE_STEERSENSITIVITY" }));
                screen = game.Run("click buttonResume");
                Assert.Contains("menu: -", screen);
                Assert.DoesNotContain(minimap, screen);
                // At sensitivity 1 the arrow turns the wheels to half their lock in half a second
                game.Run("hold ButtonArrowRight 0.5");
                Assert.InRange((float)game.GameMode.PlayerCar.SteerInput, 0.4f, 0.5f);

                game.Run("click ButtonPause");
                screen = game.Run("click buttonRestart");
                Assert.Contains("scene: DustBowl\nmenu: -", screen);
                // Restart reloads DustBowl with every car at full health: 40 for each opponent and
                // 130 for the player. PROFILE_DOLLARS stays at 900 and the sensitivity is still
                // 1.00.
                Assert.Contains("cars: Viper=40 Hammer=40 Rookie=40 Player=130", screen);
                Assert.Equal(900, game.PrefInt("PROFILE_DOLLARS"));
                Assert.Contains("ValueText=\"1.00\"", game.Run("click ButtonPause"));
                screen = game.Run("click buttonQuit");
                Assert.Contains("scene: MainMenu\nmenu: OcMainMenu", screen);
                Assert.Empty(game.Exceptions);
            }
        }

        [Fact]
        public void TheHudsArrowPointsAtTheCitysWaypointsInTurn()
        {
            // Built directly, without StartDustBowl: a device state from
            // TestGame.Device(TestGame.TutorialStarted) and the QuickGame entry, then the
            // ButtonBankRobberClassic mode.
            using (TestGame game = new TestGame("", true, TestGame.Device(TestGame.TutorialStarted), "QuickGame"))
            {
                game.Run("click ButtonBankRobberClassic");
                game.Run("wait 3");
                // GetHudPart is a static generic method, so it is closed over ArrowHudPart with
                // MakeGenericMethod and invoked with no arguments. Pointer.target is the waypoint
                // object the arrow aims at, named "0", "1" and so on.
                dynamic pointer = ((dynamic)game.Type("AwesomeEngine.Gui.Hud.HudManager").GetMethod("GetHudPart")
                    .MakeGenericMethod(game.Type("RenviRel.Gui.Hud.Parts.ArrowHudPart")).Invoke(null, null)).Pointer;
                Assert.Equal("0", (string)pointer.target.name);
                // Within 70 m of the junction it points on at the next waypoint; within 30 m that one is current
                game.Run("hold ButtonPedalAccel 10");
                Assert.Equal("1", (string)pointer.target.name);
                game.Run("wait 1");
                Assert.True((bool)game.GameMode.HasReachedLastWaypoint);
                Assert.Empty(game.Exceptions);
            }
        }

        /// <summary>
        /// With nothing done before it, retiring breaks the car (Player=0) and opens
        /// EndPositionMenu. After the two 40-damage crashes, the click reports that buttonRetire is
        /// not visible, the pause menu stays open and the player keeps 90 of its 130.
        /// </summary>
        [Theory]
        [InlineData("click ButtonPause", "menu: EndPositionMenu", "Player=0")]
        [InlineData("crash Player Viper 40;crash Hammer Rookie 40;click ButtonPause", "no visible button buttonRetire\nscene: DustBowl\nmenu: OcPauseMenu", "Player=90")]
        public void RetiringBreaksThePlayersCarUnlessTheDerbyIsOver(string before, string menu, string player)
        {
            using (TestGame game = TestGame.Player())
            {
                StartDustBowl(game);
                // Splitting on ';' lets one row run several commands. Empty pieces are dropped
                // rather than sent.
                foreach (string command in before.Split(';', System.StringSplitOptions.RemoveEmptyEntries)) game.Run(command);
                // The click's own reply, such as a "no visible button" message, is searched
                // together with a fresh show. The appended newline means the expected menu text
                // must end the line.
                string screen = game.Run("click buttonRetire") + game.Run("show");
                Assert.Contains(menu + "\n", screen);
                Assert.Contains(player, screen);
            }
        }
    }
}
