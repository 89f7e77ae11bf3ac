/*
 * Runs the derby side of the game through text commands. It covers the AI race playing behind the
 * main menu, mission selection with entry fees and group unlocks, and the Dust Bowl destruction
 * derby with its payouts, rankings, wheel loss, armor and attack. It also covers the XP levels and
 * the saved profile. Players come from TestGame.Returning or from TestGame.Player with pref lines.
 * StartDustBowl walks the menus into the first mission and past its countdown, and the checks read
 * screen text, saved prefs and the live game mode. A returning player starts with 1000 dollars and
 * Dust Bowl costs 100, which the sums below build on.
 */
using System;
using Xunit;

namespace DerbyTests
{
    /// <summary>The race behind the main menu; career missions; the destruction derby; progression.</summary>
    public class DerbyTests
    {
        [Fact]
        public void AnAIRaceRunsBehindTheMainMenuWhileMenusOpenAndClose()
        {
            using (TestGame game = TestGame.Returning())
            {
                // Before any click, the main menu's game mode runs a race of four AI cars, with no
                // player car and no countdown.
                dynamic mode = game.GameMode;
                Assert.Equal("DerbyRaceMenuGameMode", mode.GetType().Name);
                Assert.Equal(4, (int)mode.SpawnedCars.Count);
                Assert.Null(mode.PlayerCar);
                Assert.False((bool)mode.IsCountdownStarted);
                dynamic car = mode.SpawnedCars[0];
                // The first car's z and the camera name are kept. After 5 seconds with the mission
                // menu open, they show that the race went on and the camera switched.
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
                // Only the first two missions are listed. Mission2 is Scrapyard, with a 250 fee.
                Assert.Contains("Mission1 Mission2", screen);
                Assert.DoesNotContain("Mission3", screen);
                screen = game.Run("click Mission2");
                Assert.Contains("TextMissionName=\"Scrapyard\"", screen);
                Assert.Contains("TextEntryFee=\"250\"", screen);
                // Start leads through car selection and the boost shop into the arena.
                Assert.Contains("menu: CarSelectionMenu", game.Run("click ButtonStart"));
                Assert.Contains("menu: BoostShopMenu", game.Run("click ButtonNext"));

                screen = game.Run("click ButtonStart");
                Assert.Contains("scene: Scrapyard", screen);
                // Scrapyard fields four AI cars at 70 health each. 1000 - 250 leaves 750 dollars.
                Assert.Contains("cars: Viper=70 Hammer=70 Rookie=70 Crusher=70 Player=", screen);
                Assert.Equal(750, game.PrefInt("PROFILE_DOLLARS"));
                Assert.Empty(game.Exceptions);
            }
        }

        [Fact]
        public void AnEntryFeeTooHighForThePlayerOffersTheShop()
        {
            using (TestGame game = TestGame.Player("i\tPROFILE_DOLLARS\t50"))
            {
                game.Run("click ButtonStart");
                // With 50 dollars, the second Start on the preselected mission is refused for its
                // fee. Yes goes to the shop, and nothing is charged.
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
            // Missions 1 and 2 form the first group: mission 1 finished first, and mission 2
            // finished at secondBest. A 4 keeps missions 3 and 4 locked, while a 3 unlocks them.
            // Mission 5's second place doesn't unlock them by itself.
            using (TestGame game = TestGame.Player("i\tMISSION_RANKING_HIGHESTPLACE_DERBY_1\t1", "i\tMISSION_RANKING_HIGHESTPLACE_DERBY_2\t" + secondBest, "i\tMISSION_RANKING_HIGHESTPLACE_DERBY_5\t2"))
            {
                string screen = game.Run("click ButtonStart");
                // The preselected mission is the last one unlocked: Scrapyard while the next group
                // is locked, Night Pit once it opens.
                Assert.Contains("TextMissionName=\"" + (unlocked ? "Night Pit" : "Scrapyard") + "\"", screen);
                Assert.Equal(unlocked, screen.Contains("Mission3 Mission4"));
            }
        }
    
        /// <summary>Starts the first mission (Dust Bowl: Viper, Hammer and Rookie, 40 health each) and waits out the countdown.</summary>
        private static dynamic StartDustBowl(TestGame game)
        {
            game.Run("click ButtonStart");
            game.Run("click Mission1");
            game.Run("click ButtonStart");
            game.Run("click ButtonNext");
            Assert.Contains("scene: DustBowl", game.Run("click ButtonStart"));
            dynamic mode = game.GameMode;
            Assert.False((bool)mode.IsCountdownFinished);
            // The first AI car stays disabled until the countdown ends, and the 3-second wait
            // finishes it.
            Assert.False((bool)mode.AICars[0].enabled);
            game.Run("wait 3");
            Assert.True((bool)mode.IsCountdownFinished);
            return mode;
        }

        [Fact]
        public void ADestructionDerbyIsWonByTheLastCarAndPaysByPlace()
        {
            using (TestGame game = TestGame.Returning())
            {
                dynamic mode = StartDustBowl(game);
                dynamic viper = mode.AICars[0];
                // Viper is attacking as soon as the countdown is over.
                Assert.Equal("AttackState", viper.StateMachine.CurrentState.GetType().Name);
                string screen = game.Run("crash Player Viper 30");
                // A head-on crash pays 30 and takes Viper from 40 to 10. The rear hit of 10 that
                // follows wrecks it.
                Assert.Contains("TextMessage=\"Head-on\" TextRewardMoney=\"30\"", screen);
                Assert.Contains("cars: Viper=10 Hammer=40 Rookie=40", screen);
                Assert.Contains("TextDestructionPosition=\"3\"", game.Run("crash Player Viper/Rear 10"));
                game.Run("crash Hammer Rookie 40");

                screen = game.Run("click ButtonNext");
                Assert.Contains("menu: GeneralGameOverMenu\n", screen);
                // Winning pays 1000 - 100 fee + 800 rank money + 130 crash money = 1830, plus 500
                // XP, and records a best place of 1.
                Assert.Contains("TextPosition=\"1\" TextRankMoney=\"800\" TextCrashMoney=\"130\" TextXPGained=\"500\"", screen);
                Assert.Contains("=\"Player\" RankingsEntryTemplate(Clone)=\"Rookie\" RankingsEntryTemplate(Clone)=\"Hammer\" RankingsEntryTemplate(Clone)=\"Viper\"", screen);
                Assert.Equal(1830, game.PrefInt("PROFILE_DOLLARS"));
                Assert.Equal(500, game.PrefInt("PROFILE_XP"));
                Assert.Equal(1, game.PrefInt("MISSION_RANKING_HIGHESTPLACE_DERBY_1"));

                Assert.Contains("menu: MissionSelectMenu", game.Run("click ButtonNext"));
                Assert.Contains("menu: GeneralGameOverMenu", game.Run("click ButtonBack"));
                // Going to mission select and back returns to the game over menu. Restart reloads
                // Dust Bowl at full health without taking a second fee, so dollars stay at 1830.
                screen = game.Run("click ButtonRestart");
                Assert.Contains("scene: DustBowl", screen);
                Assert.Contains("cars: Viper=40 Hammer=40 Rookie=40", screen);
                Assert.Equal(1830, game.PrefInt("PROFILE_DOLLARS"));
            }
        }

        /// <summary>
        /// Each row wrecks some AI cars first and then the player. With none wrecked, the player is
        /// 4th and earns nothing. With Viper wrecked, the player is 3rd for 300 coins and 150 XP.
        /// With Viper and Hammer wrecked, the player is 2nd for 500 coins and 300 XP.
        /// </summary>
        [Theory]
        [InlineData("", 4, 0, 0, "Rookie Hammer Viper Player")]
        [InlineData("crash Viper Hammer 20;crash Viper Rookie 20", 3, 300, 150, "Rookie Hammer Player Viper")]
        [InlineData("crash Viper Hammer 40", 2, 500, 300, "Rookie Player Hammer Viper")]
        public void AWreckedPlayerRanksBehindTheCarsStillRunning(string wrecks, int place, int coins, int xp, string ranking)
        {
            using (TestGame game = TestGame.Returning())
            {
                StartDustBowl(game);
                // Split with RemoveEmptyEntries turns the empty first row into no commands.
                foreach (string wreck in wrecks.Split(';', System.StringSplitOptions.RemoveEmptyEntries)) game.Run(wreck);
                game.Run("crash Player Ground 500");
                string screen = game.Run("click ButtonNext");
                Assert.Contains("TextPosition=\"" + place + "\"", screen);
                Assert.Contains("RankingsEntryTemplate(Clone)=\"" + ranking.Replace(" ", "\" RankingsEntryTemplate(Clone)=\"") + "\"", screen);
                // 900 is the 1000 start less the 100 fee.
                Assert.Equal(900 + coins, game.PrefInt("PROFILE_DOLLARS"));
                Assert.Equal(xp, game.PrefInt("PROFILE_XP"));
                Assert.Equal(place, game.PrefInt("MISSION_RANKING_HIGHESTPLACE_DERBY_1"));
            }
        }

        [Fact]
        public void LosingBothRearWheelsPutsThePlayerOutAndKeepsTheBestPlace()
        {
            // The player's recorded best for mission 1 is already 1.
            using (TestGame game = TestGame.Player("i\tMISSION_RANKING_HIGHESTPLACE_DERBY_1\t1"))
            {
                StartDustBowl(game);
                game.Run("crash Player/WheelRL Viper 30");
                Assert.Contains("menu: -", game.Run("show"));
                // One lost rear wheel leaves the player racing. The second puts the player out
                // through GameOverCauseMenu, and EndPositionMenu follows after 3 seconds.
                Assert.Contains("menu: GameOverCauseMenu", game.Run("crash Player/WheelRR Hammer 30"));
                Assert.Contains("menu: EndPositionMenu", game.Run("wait 3"));
                Assert.Contains("TextPosition=\"4\"", game.Run("click ButtonNext"));
                // Finishing 4th doesn't overwrite the saved best of 1.
                Assert.Equal(1, game.PrefInt("MISSION_RANKING_HIGHESTPLACE_DERBY_1"));
                Assert.Contains("scene: MainMenu", game.Run("click ButtonHome"));
            }
        }
    
        [Fact]
        public void ArmorTakesTheDamageFirstAndAnAttackBoostMultipliesTheDamageDealt()
        {
            using (TestGame game = TestGame.Player("i\tGARAGE_CARBOOSTSTORAGE\t1", "s\tGARAGE_CARBOOSTSTORAGE_BOOST_0\tBOOST_ARMOR", "s\tGARAGE_CARBOOSTSTORAGE_BOOST_1\tBOOST_ATTACK"))
            {
                dynamic damage = StartDustBowl(game).PlayerCar.VehicleDamage;
                float health = damage.Health, armor = damage.Armor;
                // Armor starts at a fifth of max health, compared to 3 decimal places.
                Assert.Equal(0.2f * (float)damage.MaxHealth, armor, 3);

                // The attack boost multiplies damage dealt: Viper takes 20 × 1.2 = 24 and drops
                // from 40 to 16. The player's 20 comes off armor, leaving health untouched.
                Assert.Contains("cars: Viper=16", game.Run("crash Player Viper 20"));
                Assert.Equal(health, (float)damage.Health);
                Assert.Equal(armor - 20f, (float)damage.Armor, 3);
                string screen = game.Run("crash Player Hammer 20");
                Assert.Equal(0f, (float)damage.Armor);
                // Once armor runs out, the rest reaches health. With armor 30, for example, the
                // first 20 leaves 10, and the second hit takes that 10 plus 10 of health, which is
                // health - 40 + 30. The screen shows the result rounded.
                Assert.Contains("HealthText=\"" + Math.Round(health - 40f + armor) + "\"", screen);
            }
        }
    
        [Fact]
        public void EveryFifthLevelPaysDiamondsWithItsBoxAndTheProfileIsThereOnTheNextStart()
        {
            TestGame game = TestGame.Player("i\tPROFILE_XP\t4900");
            // 4900 XP reads as level 4, and this derby's XP lifts it to level 5.
            Assert.Contains("TextXP=\"4\"", game.Run("show"));
            StartDustBowl(game);
            game.Run("crash Player Viper 40");
            game.Run("crash Hammer Rookie 40");
            string screen = game.Run("click ButtonNext");
            Assert.Contains("menu: GeneralGameOverMenu > MessageBox", screen);
            // Level 5, as a fifth level, comes with a box of 20 diamonds and names level 10 as the
            // next.
            Assert.Contains("TextCurrentLevel=\"level 5\" TextNextLevel=\"level 10\" TextAmount=\"20\"", screen);
            Assert.Contains("menu: GeneralGameOverMenu\n", game.Run("click ButtonNext"));

            // Restart returns a new game on the same saved profile. The variable is reassigned, so
            // it is disposed by hand instead of by using. Level 5 and the 20 diamonds are still
            // there.
            game = game.Restart();
            Assert.Contains("TextXP=\"5\" TextCoins=\"1800\" TextVC=\"20\"", game.Run("show"));
            game.Dispose();
        }

        [Theory]
        [InlineData(499, 1)]
        [InlineData(500, 2)]
        [InlineData(300000, 30)]
        public void TheLevelFollowsTheXPCurveUpToItsLastLevel(int xp, int level)
        {
            using (TestGame game = TestGame.Player("i\tPROFILE_XP\t" + xp))
            {
                Assert.Contains("TextXP=\"" + level + "\"", game.Run("show"));
            }
        }
    
        [Fact]
        public void TheCareersAchievementIsMetOnceEveryListedMissionWasCompleted()
        {
            // Missions 2 to 6 have completions on record, and mission 4's count is 2.
            using (TestGame game = TestGame.Player("i\tMISSION_COMPLETIONS_DERBY_2\t1", "i\tMISSION_COMPLETIONS_DERBY_3\t1", "i\tMISSION_COMPLETIONS_DERBY_4\t2", "i\tMISSION_COMPLETIONS_DERBY_5\t1", "i\tMISSION_COMPLETIONS_DERBY_6\t1"))
            {
                game.Run("click ButtonStart");
                // Car selection shows the car still locked.
                Assert.Contains("CarUnlockIndicator=locked", game.Run("click ButtonStart"));
                game.Run("click ButtonNext");
                game.Run("click ButtonStart");
                game.Run("wait 3");
                // The run ends with the player wrecked, and it still counts: back in car
                // selection, the car shows as unlocked.
                game.Run("crash Player Ground 500");
                game.Run("click ButtonNext");
                game.Run("click ButtonNext");
                Assert.Contains("CarUnlockIndicator=unlocked", game.Run("click ButtonStart"));
            }
        }
    }
}
