/*
 * Drives the derby HUD: the lap counter, a lap-time readout that fades and pulses, score and
 * score-buffer text fed by a ScoreTracker, a fading notification, and the camera and pause
 * buttons. SetDisplayMode chooses which detail roots show for race, destruction or endless play.
 * Every coroutine here is started on the current GameMode from GameModeManager, so it runs under
 * that object rather than under this HUD. Once SetScoreTracker has been called, Update ticks the
 * tracker each frame, and its events push new values into the text meshes.
 */
using UnityEngine;
using System.Collections;
using AwesomeEngine.Gameplay.GameMode;
using AwesomeEngine.Gui.Hud.Components;
using RenviRel.Gameplay.GameModes.Derby;
using AwesomeEngine.Gui.Components;
using RenviRel.Gui.Hud.Components;
using AwesomeEngine.Gui.Hud.Parts;
using AwesomeEngine.Gui.Menu;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Audio;
using RenviRel.Tools;
using RenviRel.Gameplay;

namespace RenviRel.Gui.Hud.Parts {
	public class DerbyHudPart : HudPart {
		public enum DisplayMode {
			Race,
			Destruction,
			Endless
		};
	
		public CarHealthIndicator CarHealthIndicator;

		public Minimap Minimap;

		public CollisionFeedbackDisplay CollisionFeedbackDisplay;

		public SpriteRenderer NotificationSmashAll;

		public Bar HealthBar;
		public Bar ArmorBar;
		public TextMesh HealthText;

		public Transform RaceDetailsRoot;
		public Transform DestructionDetailsRoot;
		
		public TextMesh TextRaceLap;
		public TextMesh TextRacePosition;
		public TextMesh TextDestructionPosition;
		
		public BoostBar BoostBar;

		public Button ButtonSwitchCamera;
		public Button ButtonPause;
		
		// Grab center time root object and inner sprite renderer for lap time
		public Transform LapTimeRoot;
		public SpriteRenderer SpriteRendererLapTime;
		public TextMesh TextLapTime;

		// Score stuff
		public Transform ScoreRoot;
		public TextMesh TextScore;
		public TextMesh TextScoreBuffer;
		public TextMesh TextWave;

		public float LapTimePulsateTime = 1;
		public Vector3 LapTimeTargetScale = new Vector3(1, 1, 1);

		private Vector3 lapTimeDefaultScale = Vector3.one;

		// Score keeping
		private ScoreTracker scoreTracker;
		
		/// <summary>
		/// Either setter rewrites the whole label, so Lap and TotalLaps can be set in any order.
		/// </summary>
		public int Lap {
			get {
				return lap;
			}
			set {
				lap = value;
				UpdateLapInfo();
			}
		}
		
		public int TotalLaps {
			get {
				return totalLaps;
			}
			set {
				totalLaps = value;
				UpdateLapInfo();
			}
		}

		private int lap;
		private int totalLaps;

		private IEnumerator scoreRollRoutine;

		void Awake() {
			// Hide
			SetScoreEnabled(false);

			// Captured before any pulse so UpdateLapTimePulsate lerps from the authored scale.
			lapTimeDefaultScale = LapTimeRoot.transform.localScale;

			ButtonSwitchCamera.OnClicked += OnButtonSwitchCameraClicked;
			ButtonPause.OnClicked += OnButtonPauseClicked;

			TextScore.text = "0";
			TextScoreBuffer.text = string.Empty;
		}

		void Update() {
			if(scoreTracker != null) {
				scoreTracker.Update();
			}
		}

		void UpdateLapInfo() {
			// Lap 2 of 5 shows as "2   5".
			TextRaceLap.text = string.Format("{0}   {1}", lap, totalLaps);
		}
		
		void OnButtonSwitchCameraClicked(GuiComponent sender) {
			DerbyGameMode gameMode = GameModeManager.Instance.GameMode as DerbyGameMode;
			gameMode.SwitchCamera();
		}

		void OnButtonPauseClicked(GuiComponent sender) {
			MenuManager.Instance.ActivatePauseMenu();
		}

		[ContextMenu("Test smash all cars notification")]
		public void FadeSmashAllCars() {
			GameMode gm = GameModeManager.Instance.GameMode;
			gm.StartCoroutine(UpdateSmashAllCarsFade());
		}

		IEnumerator UpdateSmashAllCarsFade() {
			const float fadeTime = 0.5f;
			float currentTime = 0;

			// One frame passes before the first alpha step.
			yield return null;

			// Time is added before the test: with a deltaTime of 0.1 the alphas run 0.8, 0.6, 0.4
			// and 0.2, then the loop ends and the alpha is set to 0.
			while((currentTime += Time.deltaTime) < fadeTime) {
				float perc = currentTime / fadeTime;
				
				NotificationSmashAll.SetAlpha(1-perc);
				
				yield return null;
			}
			
			NotificationSmashAll.SetAlpha(0);
		}

		/// <summary>
		/// Destruction shows the destruction root, Race shows the race root and the lap time text,
		/// and Endless shows the wave text; in every mode the lap time is hidden at alpha 0.
		/// </summary>
		public void SetDisplayMode(DisplayMode displayMode) {
			DestructionDetailsRoot.gameObject.SetActive(displayMode == DisplayMode.Destruction);
			RaceDetailsRoot.gameObject.SetActive(displayMode == DisplayMode.Race);
			TextLapTime.gameObject.SetActive(displayMode == DisplayMode.Race);
			TextWave.gameObject.SetActive(displayMode == DisplayMode.Endless);
			SetLapTimeAlpha(0);

		}

		public void SetDestructionPositionEnabled(bool enabled){
			DestructionDetailsRoot.gameObject.SetActive(enabled);
		}

		string FormatLapTime(float seconds) {
			var time = System.TimeSpan.FromSeconds(seconds);
			// Formats minutes, seconds and hundredths: 75 seconds gives "01:15.00";
			// TimeSpan.Minutes excludes hours, so 3700 seconds gives "01:40.00".
			return string.Format("{0:00}:{1:00}.{2:00}", time.Minutes, time.Seconds, time.Milliseconds / 10);
		}

		public void FadeInLapTime(float seconds) {
			// An inactive HUD skips both the text update and the fade.
			if(!gameObject.activeInHierarchy) return;
			SetLapTime(seconds);
			GameMode gm = GameModeManager.Instance.GameMode;
			gm.StartCoroutine(UpdateLapTimeFade(0, 1, 0.3f));

		}
		
		public void FadeOutLapTime(float seconds) {
			if(!gameObject.activeInHierarchy) return;
			SetLapTime(seconds);
			PulsateLapTime();
			GameMode gm = GameModeManager.Instance.GameMode;
			// The fade-out waits 1.5 seconds, which leaves time for the pulse to play at full
			// alpha.
			gm.StartCoroutine(UpdateLapTimeFade(1.5f, 0, 0.3f));
		}
		
		IEnumerator UpdateLapTimeFade(float initialDelay, float endAlpha, float fadeTime) {
			// Only an end alpha of exactly 1 fades from 0; any other end alpha fades from 1.
			float startAlpha = (endAlpha == 1) ? 0 : 1;

			SetLapTimeAlpha(startAlpha);
			
			yield return new WaitForSeconds(initialDelay);
			
			float currentTime = 0;

			yield return null;
			while((currentTime += Time.deltaTime) < fadeTime) {
				float perc = currentTime / fadeTime;

				SetLapTimeAlpha(Mathf.Lerp(startAlpha, endAlpha, perc));
				
				yield return null;
			}

			SetLapTimeAlpha(endAlpha);
		}

		void PulsateLapTime() {
			GameMode gm = GameModeManager.Instance.GameMode;
			gm.StartCoroutine(Tools.MotionTools.PulsateOnce(LapTimePulsateTime, UpdateLapTimePulsate));
		}

		void UpdateLapTimePulsate(float t) {
			LapTimeRoot.transform.localScale = Vector3.Lerp(lapTimeDefaultScale, LapTimeTargetScale, t);
		}

		public void SetLapTime(float seconds) {
			TextLapTime.text = FormatLapTime(seconds);
		}

		// Fades out both the bottom lap number and the center text lap
		void SetLapTimeAlpha(float alpha) {
			Color color;

			// Center Text
			color = TextLapTime.color;
			color.a = alpha;
			TextLapTime.color = color;

			// Sprite Renderer
			color = SpriteRendererLapTime.color;
			color.a = alpha;
			SpriteRendererLapTime.color = color;
		}

		[ContextMenu("Test lap time pulsate")]
		void TestLapTimePulsate() {
			PulsateLapTime();
		}

		[ContextMenu("Test fade in lap completed")]
		void TestFadeInLapCompleted() {
			FadeInLapTime(75f);
		}

		[ContextMenu("Test fade out lap completed")]
		void TestFadeOutLapCompleted() {
			FadeOutLapTime(75f);
		}

		public void SetScoreEnabled(bool enabled) {
			ScoreRoot.gameObject.SetActive(enabled);
		}

		public void SetScoreTracker(ScoreTracker scoreTracker) {
			SetScoreEnabled(true);

			this.scoreTracker = scoreTracker;

			scoreTracker.OnScoreChanged += SetScore;
			scoreTracker.OnScoreBufferChanged += SetScoreBuffer;
			// Buffer and multiplier changes both go to SetScoreBuffer, which ignores its argument
			// and reads the text from the tracker.
			scoreTracker.OnMultiplierChanged += SetScoreBuffer;
		}

		void SetScore(int score) {
			GameMode gm = GameModeManager.Instance.GameMode;

			// Stopping a routine needs the same enumerator that was started, so it is kept; as a
			// result only one roll updates TextScore at a time.
			if(scoreRollRoutine != null) {
				gm.StopCoroutine(scoreRollRoutine);
			}

			scoreRollRoutine = UpdateScoreRoll(score);
			gm.StartCoroutine(scoreRollRoutine);
		}

		void SetScoreBuffer(int score) {
			if(scoreTracker == null) return;

			TextScoreBuffer.text = scoreTracker.GetScoreBufferText();

			GameMode gm = GameModeManager.Instance.GameMode;

			gm.StartCoroutine(TextMeshTools.Pulsate(TextScoreBuffer,
			                                        Vector3.one,
			                                        Vector3.one * 0.75f,
			                                        0.3f));
		}



		IEnumerator UpdateScoreRoll(int score) {
			// Returns RollCounter's enumerator itself, so this method is not an iterator, and
			// SetScore holds the exact routine the game mode runs.
			return TextMeshTools.RollCounter(TextScore, score, 0.5f);
		}
	}
}
