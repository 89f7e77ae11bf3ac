/*
 * Runs the quick game menu: each mission button sets its assigned Mission as current and loads the
 * "TheCity" scene, and the back button deactivates the menu.
 */
using AwesomeEngine.Core;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gameplay.Mission;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Menu;

namespace RenviRel.Gui.Menus
{
    /// <summary>
    ///     Menu which starts the quick game missions
    /// </summary>
    public class QuickGameMenu : Menu
    {
        public Button ButtonBankRobberClassic;
        public Button ButtonBankRobberEasy;
        public Button ButtonBack;

        public Mission BankRobberClassicMission;
        public Mission BankRobberEasyMission;

        /// <summary>
        /// Mission started by OnDestructionClicked, which runs through the same StartMission path
        /// as the other missions.
        /// </summary>
        public Mission DestructionMission;

        private void Awake()
        {
            ButtonBankRobberClassic.OnClicked += OnBankRobberClassicClicked;
            ButtonBankRobberEasy.OnClicked += OnBankRobberEasyClicked;

            ButtonBack.OnClicked += OnBackClicked;
        }

        private void OnBankRobberClassicClicked(GuiComponent sender)
        {
            StartMission(BankRobberClassicMission);
        }

        private void OnBankRobberEasyClicked(GuiComponent sender)
        {
            StartMission(BankRobberEasyMission);
        }

        private void OnDestructionClicked(GuiComponent sender)
        {
            StartMission(DestructionMission);
        }

        private void OnBackClicked(GuiComponent sender)
        {
            Manager<MenuManager>.Instance.DeactivateMenu();
        }

        private void StartMission(Mission mission)
        {
            // The mission is set before LoadLevel so that it is already current when "TheCity"
            // loads. Every mission started here uses that same scene.
            MissionManager.SetMission(mission, true);
            AwesomeCore.Instance.LoadLevel("TheCity");
        }
    }
}
