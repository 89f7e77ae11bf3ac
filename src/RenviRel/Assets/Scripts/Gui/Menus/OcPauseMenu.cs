/*
 * Runs the in-game pause menu for derby play. Stacking the menu sets audio volume to zero and
 * pauses the core, and unstacking restores volume from the sound setting and unpauses. The
 * sensitivity slider gets its range from OcInputManager and writes its value to PlayerProfile as
 * it moves, saving only when released. The buttons resume, restart the mission, quit to the main
 * menu (or ask first during a tutorial), or retire the player's car.
 */
using AwesomeEngine.Audio;
using AwesomeEngine.Core;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gameplay.GameMode;
using AwesomeEngine.Gui.Menu;

using RenviRel.Management.Statistics;
using RenviRel.Management.Tutorial;
using RenviRel.Cars.DerbyCar.Components;
using RenviRel.Gameplay.GameModes.Derby;
using RenviRel.Gui.Components;
using RenviRel.Input;

using GuiComponent = AwesomeEngine.Gui.Components.GuiComponent;

namespace RenviRel.Gui.Menus
{
	public class OcPauseMenu : Menu
	{
		public AwesomeEngine.Gui.Components.Button buttonResume;
		public AwesomeEngine.Gui.Components.Button buttonRestart;
		public AwesomeEngine.Gui.Components.Button buttonQuit;
		public AwesomeEngine.Gui.Components.Button buttonRetire;
		public Slider SensitivitySlider;

		private void Awake()
		{
			buttonResume.OnClicked += OnResumeClicked;
			buttonRestart.OnClicked += OnRestartClicked;
			buttonQuit.OnClicked += OnQuitClicked;
			buttonRetire.OnClicked += OnRetireClicked;

			// Slider handlers are bound in Awake and unbound in OnDestroy, so they stay attached
			// while the menu is hidden and re-shown.
			BindEvents();
		}

		private void OnDestroy()
		{
			UnbindEvents();
		}

		private void BindEvents()
		{
			SensitivitySlider.OnValueChanged += OnSensitivityChanged;
			SensitivitySlider.OnPressedUp += OnSensitivitySliderReleased;
		}

		private void UnbindEvents()
		{
			SensitivitySlider.OnValueChanged -= OnSensitivityChanged;
			SensitivitySlider.OnPressedUp -= OnSensitivitySliderReleased;
		}
		
		private void OnSensitivityChanged(float newValue)
		{
			// Applied on every slider change so steering uses the new value right away. Writing to
			// storage waits for the release handler.
			PlayerProfile.Instance.SteerSensitivity = newValue;
		}

		private void OnSensitivitySliderReleased(GuiComponent slider)
		{
			// Saving once on release avoids a write for every intermediate value during a drag.
			PlayerProfile.Instance.Save();
		}

		private void OnRetireClicked(GuiComponent sender)
		{
			var game = Manager<GameModeManager>.Instance.GameMode as DerbyGameMode;
			// Retiring does nothing without a derby game, after the race has finished, or without
			// a player car.
			if(game == null || game.HasFinished || game.PlayerCar == null)
				return;

			Manager<MenuManager>.Instance.DeactivateMenu();
			DerbyCarDamage damage = game.PlayerCar.VehicleDamage;
			// Break is only called while health is above zero, so a car that is already wrecked is
			// not broken again.
			if(damage.Health > 0)
			{
				damage.Break();
			}
		}

		private void OnResumeClicked(GuiComponent sender)
		{
		    // Unpauses directly as well as through the menu deactivation below.
		    AwesomeCore.Instance.IsPaused = false;
			Manager<MenuManager>.Instance.DeactivateMenu();
		}

		private void OnRestartClicked(GuiComponent sender)
		{
		    Management.OcMissionManager.RestartMission(true);
		}

		private void OnQuitClicked(GuiComponent sender)
		{
			TutorialManager tutorialManager = Manager<TutorialManager>.Instance;

			if(tutorialManager.IsTutorialActive)
			{
				tutorialManager.ShowQuitTutorialPrompt();
			}
			else
			{
				Quit();
			}
		}

		private void Quit()
		{
		    AwesomeCore.Instance.LoadLevel("MainMenu");
		}

		private void OnEnable()
		{
			var game = Manager<GameModeManager>.Instance.GameMode as DerbyGameMode;
			if(game != null)
			{
				// Retire is shown only while the race is unfinished and, when a countdown is used,
				// only after it has ended. Example: UseCountdown true and IsCountdownFinished
				// false hides the button.
				buttonRetire.gameObject.SetActive(!game.HasFinished && (game.UseCountdown ? game.IsCountdownFinished : true));
			}
		}

	    public override void OnStacked()
	    {
	        Manager<AudioManager>.Instance.Volume = 0.0f;

	        AwesomeCore.Instance.IsPaused = true;

	        float sensitivity = PlayerProfile.Instance.SteerSensitivity;

	        // The range is set before the value each time the menu is stacked, and the slider then
	        // starts at the profile's current sensitivity.
	        SensitivitySlider.MinValue = OcInputManager.MinSteerSensitivity;
	        SensitivitySlider.MaxValue = OcInputManager.MaxSteerSensitivity;
	        SensitivitySlider.Value = sensitivity;
	    }

	    public override void OnUnstacked()
	    {
	        var audioManager = Manager<AudioManager>.Instance;
            // Volume returns to 1 or 0 from SoundEnabled rather than to whatever level it had
            // before pausing.
            audioManager.Volume = audioManager.SoundEnabled ? 1.0f : 0.0f;

            AwesomeCore.Instance.IsPaused = false;
	    }
	}
}
