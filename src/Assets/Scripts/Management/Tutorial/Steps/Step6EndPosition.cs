/*
 * Tutorial step for the end position menu shown after the race. Until the menu is entered, each
 * update keeps the GUI blockade off and the hardware buttons on, as the race step did. Entering
 * reverses both, which leaves only the next button usable. Leaving hands over to Step7GameOver.
 */
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Menu;
using RenviRel.Gui.Menus;

namespace RenviRel.Management.Tutorial.Steps
{
    public class Step6EndPosition : TutorialStep
    {
        private bool menuEntered = false;

        public Step6EndPosition() : base(typeof(RenviRel.Gui.Menus.EndPositionMenu)) { }

        public override void OnLeftContext()
        {
            base.OnLeftContext();
            TutorialManager.SetStep(new Step7GameOver());
        }

        public override void Update()
        {
            // Check if tutorial blockade was disabled by the race-end events
            if (menuEntered == false && TutorialManager.IsGuiBlockadeEnabled == true)
                TutorialManager.SetBlockadeEnabled(false);

            // Prevent back into race end
            MenuManager manager = Manager<MenuManager>.Instance;
            // OnEnteredContext sets menuEntered once and nothing clears it, so after entry Update
            // no longer touches the blockade or the hardware buttons.
            if (manager != null && menuEntered == false)
                manager.UseHardwareButtons = true;
        }

        public override void OnEnteredContext()
        {
            base.OnEnteredContext();

            // Prevent back into race end
            menuEntered = true;
            MenuManager manager = Manager<MenuManager>.Instance;
            manager.UseHardwareButtons = false;

            // Re-enable GUI blockade
            TutorialManager.SetBlockadeEnabled(true);
        }

        public override GuiComponent[] GetInteractableComponents()
        {
            EndPositionMenu menu = GetMenu<EndPositionMenu>();
            return new GuiComponent[] { menu.ButtonNext };
        }
    }
}
