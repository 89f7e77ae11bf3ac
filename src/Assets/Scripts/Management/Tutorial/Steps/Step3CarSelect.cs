/*
 * Tutorial step on the car selection menu. It points at the next button over the starting bus,
 * keeps only that button interactable, and moves the tutorial to Step4BoostSelect when the menu is
 * left.
 */
using RenviRel.Gui.Menus.Garage;
using AwesomeEngine.Gui.Components;
using UnityEngine;

namespace RenviRel.Management.Tutorial.Steps
{
    public class Step3CarSelect : TutorialStep
	{
        public Step3CarSelect() : base(typeof(CarSelectionMenu))
        {
        }

        public override void OnLeftContext()
        {
            base.OnLeftContext();

            // Leaving the menu, which the next button does, advances to boost selection.
            TutorialManager.SetStep(new Step4BoostSelect());
        }

        public override void OnEnteredContext()
        {
            base.OnEnteredContext();

            CarSelectionMenu menu = GetMenu<CarSelectionMenu>();
            const string text = "This is your starting bus.\nPress next.";
            TutorialManager.ShowToolTip(text, menu.ButtonNext, new Vector2(0.88f, 0.16f), new Vector2(1f, 1f));
        }

        /// <summary>
        /// All the components in this context that the user can interact with.
        /// </summary>
        /// <returns>
        /// An array of GuiComponents.
        /// </returns>
        public override GuiComponent[] GetInteractableComponents()
        {
            CarSelectionMenu menu = GetMenu<CarSelectionMenu>();
            // Only the next button stays usable, so the player can take no other route out of this
            // menu during the tutorial.
            return new GuiComponent[]
            {
                menu.ButtonNext
            };
        }
    }
}
