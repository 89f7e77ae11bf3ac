/*
 * Tutorial step for the mission select menu. On entry it clears the selected slot, turns off
 * deselecting and points the player at the slot at index 2. Clicking that slot unhooks the handler
 * and moves the tooltip to the start button of the mission details popup. Leaving hands over to
 * Step9CarSelect.
 */
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using RenviRel.Gui.Menus;

namespace RenviRel.Management.Tutorial.Steps
{
	public class Step8MissionSelect : TutorialStep
	{
        private MissionSlot ovalMissionSlot;

		public Step8MissionSelect() : base(typeof(RenviRel.Gui.Menus.MissionSelectMenu)) { }

        public override void OnEnteredContext()
        {
            base.OnEnteredContext();

            // Block selection of the first slot
            MissionSelectMenu missionSelectMenu = GetMenu<MissionSelectMenu>();
            missionSelectMenu.UnsetSelectedMissionSlot();
            missionSelectMenu.AllowDeselecting = false;

            // Hook up the slot input handlers
            ovalMissionSlot = missionSelectMenu.MissionSlots[2];
            ovalMissionSlot.OnClicked += OnMissionSlotClicked;

            string tip = "Select the next event!";
            TutorialManager.ShowToolTip(tip, ovalMissionSlot);
        }

        public override void OnLeftContext()
        {
            base.OnLeftContext();
            TutorialManager.SetStep(new Step9CarSelect());
        }

        private void OnMissionSlotClicked(GuiComponent sender)
        {
            // Unsubscribing first means the tooltip switch runs only once, even if the slot is
            // clicked again.
            ovalMissionSlot.OnClicked -= OnMissionSlotClicked;
            TutorialManager.RestoreComponent(ovalMissionSlot);

            MissionSelectMenu menu = GetMenu<MissionSelectMenu>();
            TutorialManager.ShowToolTip("Press start.", menu.MissionDetailsPopupBox.ButtonStart);
        }

        public override GuiComponent[] GetInteractableComponents()
        {
            MissionSelectMenu menu = GetMenu<MissionSelectMenu>();
            return new GuiComponent[] { ovalMissionSlot, menu.MissionDetailsPopupBox.ButtonStart };
        }
	}
}
