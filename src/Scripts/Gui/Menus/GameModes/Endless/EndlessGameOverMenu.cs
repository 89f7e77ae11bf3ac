/*
 * Endless-mode game-over screen: Fill writes the rewards, wave reached and highscore into text
 * meshes and hooks up the buttons. The game-service button opens the current derby mission's
 * leaderboard, signing in first if needed. After a successful sign-in the stored highscore is
 * submitted before the leaderboard is shown; a failed sign-in shows a login-failed message box.
 */
using UnityEngine;

using AwesomeEngine.Gui.Components;
using RenviRel.Gameplay.GameModes.Derby;
using RenviRel.Social;
using RenviRel.Tools;
using Managers = AwesomeEngine.Core.Managers;
using RenviRel.Management.Statistics;

namespace RenviRel.Gui.Menus.GameModes.Endless {
	public class EndlessGameOverMenu : GameOverMenu {
		public Button ButtonRestart;
		public Button ButtonGarage;
		public Button ButtonMainMenu;
		public Button ButtonGameService;

		public TextMesh TextRewardCrashMoney;
		public TextMesh TextRewardWaveMoney;
		public TextMesh TextRewardXP;
		public TextMesh TextWaveReached;
		public TextMesh TextHighscore;

		/// <summary>
		/// Kept from Fill so it can be submitted after a later sign-in.
		/// </summary>
		private int highscore;

		public void Fill(DerbyGameMode.PlayerRewards rewards, int waveReached, int highscore) {
			this.highscore = highscore;
			TextRewardCrashMoney.text = rewards.CrashMoney.ToString();
			TextRewardWaveMoney.text = rewards.CompletionMoney.ToString();
			TextRewardXP.text = rewards.XPGained.ToString();
			TextWaveReached.text = waveReached.ToString();
			TextHighscore.text = highscore.ToString();
			
			// Each Fill call adds these handlers again, so a second call makes every click run its
			// handler twice.
			ButtonRestart.OnClicked += OnButtonRestartClicked;
			ButtonGarage.OnClicked += OnButtonGarageClicked;
			ButtonMainMenu.OnClicked += OnButtonHomeClicked;
			ButtonGameService.OnClicked += OnButtonGameServiceClicked;
		}
		
		private void OnEnable() {
			Vector3 targetScale = Vector3.one * 1.2f;
			
			// The game-service button's scale pulses between 1 and 1.2 for as long as the
			// coroutine runs.
			StartCoroutine(MotionTools.Pulsate(1.0f, float.PositiveInfinity, t =>
				ButtonGameService.transform.localScale = Vector3.Lerp(Vector3.one, targetScale, t)));
		}

		private void OnButtonGarageClicked(GuiComponent sender) {
			var carSelectionMenu = this.SafeActivateMenu<Garage.CarSelectionMenu>();
			carSelectionMenu.SetHeaderType(Garage.CarSelectionMenu.HeaderType.Endless);
		}

		private void OnButtonGameServiceClicked(GuiComponent sender) {
			GameServiceManager gsManager = Managers.Manager<GameServiceManager>.Instance;
			Social.Services.GameService gameService = gsManager.GameService;
			
			// No connection to game services (different platform, ios, google play etc).
			if (gameService == null) {
				Debug.LogWarning("Can't show leaderboard because no GameService is available.");
				return;
			}
			
			// If we're not signed in yet, try to sign in. Continue if we are already signed in in
			// the callback LeaderboardSignInCallback. 
			if (!gameService.IsSignedIn) {
				gameService.Authenticate(LeaderboardSignInCallback);
			} else {
				ShowLeaderboard();
			}
		}

		
		private void LeaderboardSignInCallback(bool wasSuccessful) {
			GameServiceManager gsManager = Managers.Manager<GameServiceManager>.Instance;
			Social.Services.GameService gameService = gsManager.GameService;

			if (wasSuccessful) {
				// The leaderboard comes from the current mission cast to DerbyMission.
				Gameplay.Missions.DerbyMission mission = AwesomeEngine.Gameplay.Mission.MissionManager.Mission as Gameplay.Missions.DerbyMission;
				gameService.SubmitScore(highscore, mission.Leaderboard);
				ShowLeaderboard();
			} else {
				Gui.MessageBox.MessageBox.ShowGameServiceLoginFailed(false);
			}
		}

		private void ShowLeaderboard() {
			GameServiceManager gsManager = Managers.Manager<GameServiceManager>.Instance;
			Social.Services.GameService gameService = gsManager.GameService;

			// Checked again because this is reached both directly and from the sign-in callback.
			if (gameService == null || !gameService.IsSignedIn)
				return;
			
			Gameplay.Missions.DerbyMission mission = AwesomeEngine.Gameplay.Mission.MissionManager.Mission as Gameplay.Missions.DerbyMission;
			gameService.ShowLeaderboard(mission.Leaderboard);
		}
	}
}
