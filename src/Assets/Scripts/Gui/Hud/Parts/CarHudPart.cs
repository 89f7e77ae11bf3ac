/*
 * Shows the on-screen driving controls that match the player profile's touch input mode, drives
 * the nitro bar through a material cutoff, and shows a respawn button with a pulsing fade. Awake
 * subscribes to the profile's mode-change event, applies the current mode and hides the respawn
 * button. OnDestroy unsubscribes unless the application is quitting.
 */
using UnityEngine;
using AwesomeEngine.Gui.Hud.Parts;
using RenviRel.Gui.Hud.Components;
using AwesomeEngine.Gui.Hud.Components;
using RenviRel.Input.Touch;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Camera;
using AwesomeEngine.Input;
using AwesomeEngine.Props.Vehicles.Cars.BaseCar;
using RenviRel.Management.Statistics;
using CameraType = AwesomeEngine.Camera.CameraType;

namespace RenviRel.Gui.Hud.Parts {
	public class CarHudPart : HudPart {
		private bool isShuttingDown;
		
		public Button ButtonArrowLeft;
		public Button ButtonArrowRight;
		public Button ButtonNitro;
		public Button ButtonPedalAccel;
		public Button ButtonPedalReverse;
		public Button ButtonPedalAccelGyro;
		public Button ButtonPedalReverseGyro;
		public Button ButtonRespawn;
		public AccelerationSlider SliderAccel;
		public SteeringWheel SteeringWheel;
		
		public Transform AccelPedalsRoot;
		public Transform AccelPedalsGyroRoot;
		public Transform AccelSliderRoot;
		public Transform SteeringButtonsRoot;
		public Transform SteeringWheelRoot;

		public Transform NitroRoot;
		public float NitroAlphaMin = 0.1f, NitroAlphaMax = 1.0f;
		public MeshRenderer NitroRenderer;
		/// <summary>
		/// -1 means no progress yet, so the first SetNitroBarProgress call jumps straight to its
		/// value instead of easing.
		/// </summary>
		private float nitroProgress = -1f;
		public bool IsRespawnButtonEnabled { get; private set; }
		
		public float NitroLerpSpeed = 5f;

		void Awake() {
			BindEvents();
			UpdateControls();
			SetRespawnButtonEnabled(false);
		}

		[ContextMenu("Update controls")]
		public void UpdateControls() {
			var profile = PlayerProfile.Instance;

			TouchInputMode mode = profile.TouchInputMode;
			// Each root is active only in its mode: ArrowPedals shows the buttons and pedals,
			// SteeringWheelSlider the wheel and slider, and AccelerometerSliders the gyro pedals;
			// any other mode hides all five.
			SteeringButtonsRoot.gameObject.SetActive(mode == TouchInputMode.ArrowPedals);
			SteeringWheelRoot.gameObject.SetActive(mode == TouchInputMode.SteeringWheelSlider);
			AccelPedalsRoot.gameObject.SetActive(mode == TouchInputMode.ArrowPedals);
			AccelSliderRoot.gameObject.SetActive(mode == TouchInputMode.SteeringWheelSlider);
			AccelPedalsGyroRoot.gameObject.SetActive(mode == TouchInputMode.AccelerometerSliders);
		}

		public void SetNitroBarProgress(float newProgress) {
			if (nitroProgress == -1) {
				// Start the bar at max nitro initially
				nitroProgress = newProgress;
			} else {
				// At a deltaTime of 0.02 and a NitroLerpSpeed of 5, each call covers a tenth of
				// the remaining gap.
				nitroProgress = Mathf.Lerp(nitroProgress, newProgress, Time.deltaTime * NitroLerpSpeed);
			}

			// Progress 0 gives NitroAlphaMax and progress 1 gives NitroAlphaMin; Lerp clamps
			// progress to that range.
			float alpha = Mathf.Lerp(NitroAlphaMax, NitroAlphaMin, nitroProgress);
			
			NitroRenderer.material.SetFloat("_Cutoff", alpha);
		}

		#region Event Handling

		//Problem with these messages, is that object will get destroyed before it is disconnected from
		//the PlayerProfile event! QUIT messages SHOULD be top level only!
		void OnApplicationQuit() {
			// OnDestroy checks this flag to skip unbinding from PlayerProfile while the
			// application shuts down.
			isShuttingDown = true;
		}

		void OnDestroy() {
			// This is a hack to prevent destroy errors on Level 3.
			if(isShuttingDown) return;
			UnbindEvents();
		}

		void BindEvents() {
			var profile = PlayerProfile.Instance;
			profile.OnTouchInputModeChanged += OnTouchInputModeChanged;
		}

		void UnbindEvents() {
			var profile = PlayerProfile.Instance;
			profile.OnTouchInputModeChanged -= OnTouchInputModeChanged;
		}

		void OnTouchInputModeChanged(TouchInputMode newMode) {
			UpdateControls();
		}

		#endregion

		void OnButtonSwitchCameraClicked(GuiComponent sender) {
			var cameraManager = CameraManager.Instance;
			var cameraInterface = cameraManager.CameraInterface;

			CameraType newCameraType;
			// Toggles between Chase and Pilot; any other current type switches to Chase.
			if(cameraInterface.CameraType == CameraType.Chase) newCameraType = CameraType.Pilot;
			else newCameraType = CameraType.Chase;

			cameraInterface.SetCameraByType(newCameraType);
		}

		public void SetRespawnButtonEnabled(bool enabled) {
			ButtonRespawn.gameObject.SetActive(enabled);
			// Alpha is zeroed on every call, and only a change from disabled to enabled raises it
			// again.
			SetRespawnButtonAlpha(0);

			if(!IsRespawnButtonEnabled && enabled) {
				// Was not enabled, but is now
				if(gameObject.activeInHierarchy) {
					StartCoroutine(Tools.MotionTools.Pulsate(1, 0.5f, t => {
						SetRespawnButtonAlpha(t);
					}));
				} else {
					// Is not active - cannot use coroutine, because coroutine starting is unsupported
					SetRespawnButtonAlpha(1);
				}
			}

			// Stored last so the check above compares against the previous state.
			IsRespawnButtonEnabled = enabled;
		}

		void SetRespawnButtonAlpha(float alpha) {
			var sr = ButtonRespawn.GetComponent<SpriteRenderer>();
			sr.SetAlpha(alpha);
		}
	}
}
