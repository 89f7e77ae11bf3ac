/*
 * Tutorial step for the car selection menu: it points a tooltip at the upgrade button, lists that
 * button as the only interactable component, and hands over to Step10CarUpgrade when the menu is
 * left.
 */
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using RenviRel.Gui.Menus.Garage;

namespace RenviRel.Management.Tutorial.Steps
{
	public class Step9CarSelect : TutorialStep
	{
		public Step9CarSelect() : base(typeof(RenviRel.Gui.Menus.Garage.CarSelectionMenu)) { }

		public override void OnLeftContext()
		{
			base.OnLeftContext();
            TutorialManager.SetStep(new Step10CarUpgrade());
        }

        public override void OnEnteredContext()
        {
            base.OnEnteredContext();

            CarSelectionMenu menu = GetMenu<CarSelectionMenu>();
            string tip = "Press the UPGRADE-Button.";
            TutorialManager.ShowToolTip(tip, menu.ButtonUpgrade, new UnityEngine.Vector2(0.88f, 0.16f), new UnityEngine.Vector2(1.0f, 1.0f));
        }

        public override GuiComponent[] GetInteractableComponents()
        {
            // This reads from the cached Menu, which is set only between OnEnteredContext and
            // OnLeftContext. Outside that window GetMenu gives null.
            CarSelectionMenu menu = GetMenu<CarSelectionMenu>();
            return new GuiComponent[] { menu.ButtonUpgrade };
        }
	}
}
