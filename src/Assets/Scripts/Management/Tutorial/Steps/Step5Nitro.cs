/*
 * Tutorial step for the derby race itself. Rather than matching a menu, it counts as in context
 * while the game mode is a derby whose countdown is finished or not used, and it stops counting
 * once the end position menu is activated. While it is active, every update keeps the GUI blockade
 * off and the hardware buttons on. Leaving hands over to Step6EndPosition.
 */
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gameplay;
using AwesomeEngine.Gameplay.GameMode;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Menu;
using RenviRel.Gameplay.Boosts;
using RenviRel.Gameplay.GameModes.Derby;
using RenviRel.Gui.Menus;
using RenviRel.Gui.Menus.BoostShop;

namespace RenviRel.Management.Tutorial.Steps
{
    public class Step5Nitro : TutorialStep
    {
        private bool pauseButtonDisabled = false;
        private bool endMenuOpened = false;

        /// <summary>
        /// This runs when the previous step creates this one, so the blockade is already off before
        /// the race begins.
        /// </summary>
        public Step5Nitro() : base(typeof(RenviRel.Gui.Menus.BoostShop.BoostShopMenu))
        {
            // GUI blockade stops any input, even to menus
            Manager<TutorialManager>.Instance.SetBlockadeEnabled(false);
        }

        public override void Update()
        {
            // Prevent "back" into boost shop
            MenuManager manager = Manager<MenuManager>.Instance;
            if (manager != null)
                manager.UseHardwareButtons = true;

            // Check if tutorial blockade was disabled by the race-end events
            if (TutorialManager.IsGuiBlockadeEnabled == true)
                TutorialManager.SetBlockadeEnabled(false);
        }

        public override void OnEnteredContext()
        {
            base.OnEnteredContext();
        }

        public override GuiComponent[] GetInteractableComponents()
        {
            return null;
        }

        public override bool IsInCorrectContext()
        {
            // OnMenuActivated sets this and nothing clears it, so once the end position menu has
            // shown, this returns false from then on.
            if (endMenuOpened == true)
                return false;

            GameModeManager manager = Manager<GameModeManager>.Instance;
            if (manager == null)
                return false;

            // Check if we are in a derby race
            DerbyGameMode derbyMode = manager.GameMode as DerbyGameMode;
            if (derbyMode == null)
                return false;

            // Check of we are in level and the countdown is finished
            if ((derbyMode.UseCountdown == true && derbyMode.IsCountdownFinished == true) ||
                derbyMode.UseCountdown == false)
                return true;

            return false;
        }

        /// <summary>
        /// This does not call the base, so isInCorrectMenu is never set and only the end position
        /// menu matters here.
        /// </summary>
        public override void OnMenuActivated(Menu menu)
        {
            if (menu is EndPositionMenu)
                endMenuOpened = true;
        }

        public override void OnLeftContext()
        {
            TutorialManager.SetStep(new Step6EndPosition());
        }
    }
}
