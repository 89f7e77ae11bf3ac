/*
 * Tutorial step on the mission select menu. It clears any selection, disables deselecting, and
 * points at the first mission slot. After that slot is clicked, it restores the slot and points at
 * the details popup's start button. Leaving the menu moves the tutorial to Step3CarSelect.
 */
using RenviRel.Gui.Menus;
using AwesomeEngine.Gui.Components;

namespace RenviRel.Management.Tutorial.Steps
{
	public class Step2MissionSelect : TutorialStep
    {
		private MissionSlot firstMissionSlot;

		public Step2MissionSelect() : base(typeof(MissionSelectMenu))
        {
        }

        public override void OnEnteredContext()
        {
            base.OnEnteredContext();

            MissionSelectMenu menu = GetMenu<MissionSelectMenu>();
            menu.UnsetSelectedMissionSlot();
            // This stops the player from clearing the selection while the tooltip waits on the
            // start button.
            menu.AllowDeselecting = false;

            // This requires at least one mission slot, since an empty list throws here.
            firstMissionSlot = menu.MissionSlots[0];
            firstMissionSlot.OnClicked += OnMissionSlotClicked;

            const string text = "Now select your first\nderby mission!";
            TutorialManager.ShowToolTip(text, firstMissionSlot);
        }

        public override void OnLeftContext()
        {
            base.OnLeftContext();
            TutorialManager.SetStep(new Step3CarSelect());
        }

		private void OnMissionSlotClicked(GuiComponent sender)
		{
			// Unsubscribing makes the tooltip move to the start button only on the first click.
			firstMissionSlot.OnClicked -= OnMissionSlotClicked;
			
			TutorialManager.RestoreComponent(firstMissionSlot);

			MissionSelectMenu menu = GetMenu<MissionSelectMenu>();
			TutorialManager.ShowToolTip("Press here to start.", menu.MissionDetailsPopupBox.ButtonStart);
		}

        public override GuiComponent[] GetInteractableComponents()
        {
            MissionSelectMenu menu = GetMenu<MissionSelectMenu>();
            // Both components are interactable from the start. The slot field is null if this runs
            // before OnEnteredContext.
            return new GuiComponent[]
                    {
                        firstMissionSlot,
                        menu.MissionDetailsPopupBox.ButtonStart
                    };
        }
    }
}
