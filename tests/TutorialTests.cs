/*
 * Drives a scripted game through text commands to check the first-run tutorial. Each command
 * returns a screen dump with the scene, menu path, visible buttons and arrow target, and the tests
 * match parts of it as substrings. Step checks that only the arrowed button is in reach at each
 * stop. The tests walk the whole tutorial, quit it at two points, and check the boost-shop step's
 * refunds, and the first two restart the game to confirm the tutorial is not shown again.
 */
using Xunit;

namespace DerbyTests
{
    /// <summary>The first run's tutorial: its steps in order, what ends it, shown once.</summary>
    public class TutorialTests
    {
        /// <summary>Runs the command; the step's menu shows, the arrow points at the one component in reach.</summary>
        private static string Step(TestGame game, string command, string menu, string arrow)
        {
            string screen = game.Run(command);
            // The trailing newline makes this match the whole menu path, so a MessageBox stacked
            // on the menu fails the check.
            Assert.Contains("menu: " + menu + "\n", screen);
            // A buttons line holding only the arrow target means every other button is hidden
            // while the tutorial waits.
            Assert.Contains("buttons: " + arrow + "\n", screen);
            Assert.Contains("arrow: " + arrow + "\n", screen);
            return screen;
        }

        [Fact]
        public void AFirstRunIsWalkedFromTheWelcomeThroughADerbyAndAnUpgradeToTheOutro()
        {
            TestGame game = new TestGame("sf-vc-start-amount=15");
            string screen = game.Run("show");
            Assert.Contains("menu: OcMainMenu > MessageBox\nbuttons: ButtonOK SoundToggle\n", screen);
            Assert.Contains("Let's start with the tutorial.", screen);
            // The started flag stays 0 while the welcome box is up and turns to 1 only once it is
            // dismissed.
            Assert.Equal(0, game.PrefInt("TUTORIAL_STARTED"));

            Assert.Contains("TextMesh=\"Press the Start button to\\nbegin!\"", game.Run("click ButtonOK"));
            Assert.Equal(1, game.PrefInt("TUTORIAL_STARTED"));
            Step(game, "click ButtonStart", "MissionSelectMenu", "Mission1");
            Step(game, "click Mission1", "MissionSelectMenu", "ButtonStart");
            Step(game, "click ButtonStart", "CarSelectionMenu", "ButtonNext");
            Step(game, "click ButtonNext", "BoostShopMenu", "ButtonBuyNitro");
            Assert.Contains("boosts: ButtonSlot1=Nitro", Step(game, "click ButtonBuyNitro", "BoostShopMenu", "ButtonStart"));

            Assert.Contains("scene: DustBowl", game.Run("click ButtonStart"));
            game.Run("wait 3");
            // After one second of holding, nitro must no longer read full, so the bought boost was
            // used.
            Assert.DoesNotContain("Nitro=100%", game.Run("hold ButtonNitro 1"));
            game.Run("crash Player Viper 40");
            // The race ends on the second crash, and only ButtonNext is offered on the result
            // menu.
            Assert.Contains("menu: EndPositionMenu\nbuttons: ButtonNext\n", game.Run("crash Hammer Rookie 60"));
            Step(game, "click ButtonNext", "GeneralGameOverMenu", "ButtonNext");
            Step(game, "click ButtonNext", "MissionSelectMenu", "Mission5");
            Step(game, "click Mission5", "MissionSelectMenu", "ButtonStart");
            Step(game, "click ButtonStart", "CarSelectionMenu", "ButtonUpgrade");
            Step(game, "click ButtonUpgrade", "CarUpgradeMenu", "ENGINE_001");
            Step(game, "click ENGINE_001", "CarUpgradeMenu", "ButtonBuy");
            Step(game, "click ButtonBuy", "CarUpgradeMenu", "ButtonAvertPaywall");
            // The gear count must read 0 once the paywall step is passed.
            Assert.Contains("TextGears=\"0\"", Step(game, "click ButtonAvertPaywall", "CarUpgradeMenu", "ButtonBack"));
            Step(game, "click ButtonBack", "CarSelectionMenu", "ButtonNextCar");

            screen = game.Run("click ButtonNextCar");
            Assert.Contains("menu: CarSelectionMenu > MessageBox", screen);
            Assert.Contains("You have finished the tutorial.", screen);
            screen = game.Run("click ButtonOK");
            Assert.Contains("scene: MainMenu\nmenu: OcMainMenu\nbuttons: ButtonGarage", screen);
            Assert.DoesNotContain("arrow", screen);
            // The run must log no exceptions, not even ones the screens hide.
            Assert.Empty(game.Exceptions);

            game = game.Restart();
            // The newline right after OcMainMenu rules out a welcome box on the restarted game.
            Assert.Contains("menu: OcMainMenu\n", game.Run("show"));
            game.Dispose();
        }

        /// <summary>
        /// One case quits with Escape right after the welcome, the other from the race's pause
        /// menu, through a button named buttonQuit.
        /// </summary>
        [Theory]
        [InlineData("", "key Escape")]
        [InlineData("click ButtonStart;click Mission1;click ButtonStart;click ButtonNext;click ButtonBuyNitro;click ButtonStart;wait 3;click ButtonPause", "click buttonQuit")]
        public void QuittingIsAskedFirstAndAQuitTutorialIsNotShownAgain(string before, string quit)
        {
            TestGame game = new TestGame();
            game.Run("click ButtonOK");
            // The garage is hidden while the tutorial runs.
            Assert.Contains("no visible button ButtonGarage", game.Run("click ButtonGarage"));
            // RemoveEmptyEntries turns the empty first case into no commands at all.
            foreach (string command in before.Split(';', System.StringSplitOptions.RemoveEmptyEntries)) game.Run(command);

            string screen = game.Run(quit);
            Assert.Contains("> MessageBox\n", screen);
            Assert.Contains("Are you sure you want\\nto quit the tutorial?", screen);
            // ButtonNo only closes the box, so the quit is asked again before ButtonYes ends the
            // tutorial.
            Assert.DoesNotContain("> MessageBox", game.Run("click ButtonNo"));
            game.Run(quit);
            screen = game.Run("click ButtonYes");
            Assert.Contains("scene: MainMenu\nmenu: OcMainMenu\nbuttons: ButtonGarage", screen);
            // After quitting, mission select shows ButtonBack and ButtonGarage as well, so nothing
            // stays locked.
            Assert.Contains("menu: MissionSelectMenu\nbuttons: ButtonBack ButtonGarage", game.Run("click ButtonStart"));

            game = game.Restart();
            Assert.Contains("menu: OcMainMenu\n", game.Run("show"));
            game.Dispose();
        }

        /// <summary>
        /// With 0 diamonds plus stored armor and nitro, TextGears reads 20. With 5 diamonds and no
        /// stored boosts, it reads 15.
        /// </summary>
        [Theory]
        [InlineData(0, "s\tGARAGE_CARBOOSTSTORAGE_BOOST_0\tBOOST_ARMOR\ns\tGARAGE_CARBOOSTSTORAGE_BOOST_1\tNITRO_001\n", 20)]
        [InlineData(5, "", 15)]
        public void TheBoostStepRefundsTheBoostsHeldAndTopsUpTooFewDiamonds(int diamonds, string boosts, int after)
        {
            using (TestGame game = new TestGame("sf-vc-start-amount=" + diamonds, true, TestGame.Device("i\tGARAGE_CARBOOSTSTORAGE\t1", boosts)))
            {
                foreach (string command in new[] { "click ButtonOK", "click ButtonStart", "click Mission1", "click ButtonStart" }) game.Run(command);
                string screen = Step(game, "click ButtonNext", "BoostShopMenu", "ButtonBuyNitro");
                Assert.Contains("TextGears=\"" + after + "\"", screen);
                // The refunded boosts leave all three slots empty, and the saved first slot is
                // cleared to an empty string.
                Assert.Contains("boosts: ButtonSlot1=- ButtonSlot2=- ButtonSlot3=-", screen);
                Assert.Equal(string.Empty, game.PrefString("GARAGE_CARBOOSTSTORAGE_BOOST_0"));
            }
        }
    }
}
