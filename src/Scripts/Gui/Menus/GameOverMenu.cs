/*
 * Base game-over screen. On Awake it builds its own profile bar under the MenuManager's transform
 * and keeps it hidden, and outside the tutorial it adds a rewarded-ad button. OnStacked reads the
 * derby game mode's rewards, shows the bar, and opens an XP reward message box when a level-up
 * reward was earned. It then caches the main-menu ad and shows the game-over ad. Subclasses use
 * the protected restart, home and SafeActivateMenu helpers and the gameMode field set in
 * OnStacked.
 */
using AwesomeEngine.Core;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gameplay.GameMode;
using AwesomeEngine.Gameplay.Mission;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Menu;
using RenviRel.Ads;
using RenviRel.Gameplay.GameModes.Derby;
using RenviRel.Gui.MessageBox;
using RenviRel.Gui.Menus.MessageBox.Contents;
using RenviRel.Management.Statistics;
using RenviRel.Management.Tutorial;
using RenviRel.Tools;
using UnityEngine;
using RewardedAdButton = RenviRel.Gui.Components.RewardedAdButton;

namespace RenviRel.Gui.Menus {
    public class GameOverMenu : Menu {
        public PlayerProfileBar PlayerProfileBar;
        private PlayerProfileBar playerProfileBarInst;

        public Sprite PlayerProfileBarSprite;

        public Transform RewardedAdButtonRoot;
        private Button rewardedAdButton;
        public RewardedAdButton RewardedAdButtonPrefab;

        protected DerbyGameMode gameMode;
        public XPRewardMessageBoxContent XPRewardMessageBoxContent;
        private XPRewardMessageBoxContent xpRewardMessageBoxContentInst;

        protected virtual void Awake()
        {
            playerProfileBarInst = Instantiate(PlayerProfileBar) as PlayerProfileBar;
            // Parented to the menu root rather than to this menu, with the prefab's local position
            // copied so the bar sits where the prefab places it.
            playerProfileBarInst.transform.parent = Manager<MenuManager>.Instance.MenuTransform;
            playerProfileBarInst.transform.localPosition = PlayerProfileBar.transform.localPosition;
            playerProfileBarInst.transform.localRotation = Quaternion.identity;
            playerProfileBarInst.SetTitleSprite(PlayerProfileBarSprite);

            // Hidden until OnStacked, so it appears only once the game-over screen is shown.
            playerProfileBarInst.gameObject.SetActive(false);

            ConfigureRewardedAdButton();
        }

        private void ConfigureRewardedAdButton()
        {
            // Without a prefab this menu gets no rewarded-ad button.
            if (RewardedAdButtonPrefab == null)
            {
                return;
            }

            TutorialManager tutorialManager = Manager<TutorialManager>.Instance;

            // No rewarded-ad button is created while the tutorial is active; this is checked only
            // once, in Awake.
            if (tutorialManager.IsTutorialActive)
            {
                return;
            }

            rewardedAdButton = Instantiate(RewardedAdButtonPrefab) as Button;
            rewardedAdButton.transform.parent = RewardedAdButtonRoot;
            rewardedAdButton.transform.localPosition = Vector3.zero;
            rewardedAdButton.transform.localRotation = Quaternion.identity;
            // The instantiated button gets a uniform local scale of 1.1 under
            // RewardedAdButtonRoot.
            rewardedAdButton.transform.localScale = Vector3.one * 1.1f;
        }

        public override void OnStacked() {
            // Stored in the protected field so subclasses can read the same game mode after this
            // runs.
            gameMode = Manager<GameModeManager>.Instance.GameMode as DerbyGameMode;
            DerbyGameMode.PlayerRewards rewards = gameMode.Rewards;

            playerProfileBarInst.gameObject.SetActive(true);

            if (rewards.ReceivedLevelUpReward)
            {
                int nextRewardLevel = Manager<PlayerProfileManager>.Instance.GetNextLevelForReward();
                xpRewardMessageBoxContentInst = Gui.MessageBox.MessageBox.Show<XPRewardMessageBoxContent>(XPRewardMessageBoxContent);
                
                // Below level 100 the box is also given the next reward level; from 100 on, the
                // overload without it is used.
                if (rewards.RewardLevel < 100)
                {
                    xpRewardMessageBoxContentInst.Show(rewards.RewardLevel, nextRewardLevel, rewards.VCGained);
                }
                else
                {
                    xpRewardMessageBoxContentInst.Show(rewards.RewardLevel, rewards.VCGained);
                }
            }

            AdManager adManager = Manager<AdManager>.Instance;
            // The main-menu ad is cached before the game-over ad is shown.
            adManager.adInstMainMenu.CacheAd();
            adManager.ShowGameOverAd();
        }

        protected void OnButtonRestartClicked(GuiComponent sender) {
            // Makes the mission that just ended the current one again before reloading, so the
            // restart replays it.
            MissionManager.Mission = MissionManager.CompletedMission;
            AwesomeCore.Instance.RestartLevel();
        }

        protected void OnButtonHomeClicked(GuiComponent sender) {
            AwesomeCore.Instance.LoadMainMenu();
        }

        /// <summary>
        /// Closes any open message box, such as the XP reward box opened in OnStacked, before
        /// activating menu T, and returns the activated menu.
        /// </summary>
        protected T SafeActivateMenu<T>() where T : Menu {
            Gui.MessageBox.MessageBox messageBox = Gui.MessageBox.MessageBox.Instance;

            if (messageBox != null && messageBox.IsActive)
            {
                messageBox.Close();
            }

            return Manager<MenuManager>.Instance.ActivateMenu<T>();
        }
    }
}
