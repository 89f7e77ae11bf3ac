/*
 * Tutorial step for the general game over menu. On entry it stops the mission select menu from
 * auto-selecting its first slot and points a tooltip at the next button, which is the only
 * interactable component it lists. Each update closes the message box while it shows XP reward
 * content. Leaving moves on to Step8MissionSelect.
 */
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Menu;
using RenviRel.Gui.Menus;
using RenviRel.Gui.MessageBox;
using RenviRel.Gui.Menus.MessageBox.Contents;

namespace RenviRel.Management.Tutorial.Steps
{
    public class Step7GameOver : TutorialStep
    {
        public Step7GameOver() : base(typeof(RenviRel.Gui.Menus.GeneralGameOverMenu)) { }

        public override void OnLeftContext()
        {
            base.OnLeftContext();
            TutorialManager.SetStep(new Step8MissionSelect());
        }

        public override void OnEnteredContext()
        {
            base.OnEnteredContext();

            // Prevent slot from auto clicking itself. Unsafe code, mission select menu could have been closed
            MissionSelectMenu missionSelectMenu = AwesomeEngine.Core.Managers.Manager<AwesomeEngine.Gui.Menu.MenuManager>.Instance.GetMenu<MissionSelectMenu>();
            // Turning auto-select off here keeps the first slot from selecting itself before
            // Step8MissionSelect unsets the selection and steers the player to the slot at index
            // 2.
            if (missionSelectMenu != null)
                missionSelectMenu.AutoSelectFirstSlot = false;

            // Show tooltip
            GeneralGameOverMenu menu = GetMenu<GeneralGameOverMenu>();
            string tip = "You have earned some cash!\nLet's spend it on an upgrade.\nPress here.";
            TutorialManager.ShowToolTip(tip, menu.ButtonNext, new UnityEngine.Vector2(0.5f, 0.45f), new UnityEngine.Vector2(0.5f, 0.0f));
        }

        public override void Update()
        {
            // This is polled every frame, so an XP reward box is closed on the first frame it is
            // active. Message boxes with other content stay open.
            MessageBox messageBox = MessageBox.Instance;

            // Close the XP Reward box
            if (messageBox != null && messageBox.IsActive &&
                messageBox.MessageBoxContent is XPRewardMessageBoxContent)
            {
                messageBox.Close();
            }
        }

        public override GuiComponent[] GetInteractableComponents()
        {
            GeneralGameOverMenu menu = GetMenu<GeneralGameOverMenu>();
            return new GuiComponent[] { menu.ButtonNext };
        }
    }
}
