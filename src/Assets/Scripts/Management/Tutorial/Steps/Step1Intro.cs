/*
 * First tutorial step on the main menu. It points at the Start button, keeps Start and the sound
 * toggle interactable, and hands over to Step2MissionSelect when the menu is left.
 */
using System.Linq;
using AwesomeEngine.Gui.Components;
using RenviRel.Gui.Menus;
using UnityEngine;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Menu;

namespace RenviRel.Management.Tutorial.Steps
{
	public class Step1Intro : TutorialStep
	{
        private OcMainMenu mainMenu;

		public Step1Intro() : base(typeof(OcMainMenu))
        {
        }

        public override GuiComponent[] GetInteractableComponents()
        {
            OcMainMenu menu = GetMenu<OcMainMenu>();
            return new GuiComponent[]
            {
                menu.ButtonStart,
                menu.SoundToggle
            };
        }

        public override void OnEnteredContext()
        {
            base.OnEnteredContext();

            // never autoselect when starting from the main menu
            MissionSelectMenu menu = MenuManager.Instance.GetMenu<MissionSelectMenu>();
            // The mission menu may not be found, so it is changed only when present. Turning off
            // auto-select goes with Step2MissionSelect, which clears the selection and asks for
            // the first slot.
            if (menu != null)
            {
                menu.AutoSelectFirstSlot = false;
            }

            mainMenu = GetMenu<OcMainMenu>();

            TutorialManager.ShowToolTip("Press the Start button to\nbegin!", mainMenu.ButtonStart, new Vector2(0.99f, 0.65f), Vector3.right * 1f + Vector3.up * 0.5f);
        }

        public override void OnLeftContext()
        {
            base.OnLeftContext();
            // Any exit from the main menu moves the tutorial to mission selection.
            TutorialManager.SetStep(new Step2MissionSelect());
        }
    }
}
