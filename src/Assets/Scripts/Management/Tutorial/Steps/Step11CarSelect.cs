/*
 * Final tutorial step on the car selection menu. It points the player at the next-car button, and
 * on the first click it unsubscribes, restores the button, hides the tooltip and shows the
 * tutorial outro. Unlike the other steps, it sets no successor step.
 */
using AwesomeEngine.Gui.Components;
using RenviRel.Gui.Menus.Garage;
using UnityEngine;

namespace RenviRel.Management.Tutorial.Steps
{
	public class Step11CarSelect : TutorialStep
	{
		public Step11CarSelect() : base(typeof(CarSelectionMenu))
        {
        }

        public override void OnEnteredContext()
        {
            base.OnEnteredContext();

            CarSelectionMenu menu = GetMenu<CarSelectionMenu>();
            menu.ButtonNextCar.OnClicked += OnButtonNextCarClicked;

            const string text = "Press here to view the next bus!";
            TutorialManager.ShowToolTip(text, menu.ButtonNextCar, new Vector2(0.89f, 0.63f), new Vector2(1f, 1f));
        }

        private void OnButtonNextCarClicked(GuiComponent sender)
        {
            CarSelectionMenu menu = GetMenu<CarSelectionMenu>();
            // Unsubscribing on the first click makes the outro show only once.
            menu.ButtonNextCar.OnClicked -= OnButtonNextCarClicked;

            // Puts the button back from its tutorial state before the outro appears.
            TutorialManager.RestoreComponent(menu.ButtonNextCar);
            TutorialManager.HideToolTip();

            TutorialManager.ShowTutorialOutro();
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
            return new GuiComponent[]
            {
                menu.ButtonNextCar
            };
        }
    }
}
