/*
 * Shows one boost slot's title, background and boost icon, and can play a single shrink-and-return
 * pulse on the icon. Pulsate resets a timer that UpdateComponent advances each update, and the
 * icon scale follows a sine curve until the timer passes the wave length, then stays at its
 * starting scale.
 */
using UnityEngine;

using RenviRel.Gameplay.Boosts;
using RenviRel.Management;
using RenviRel.Management.CarManagement;

namespace RenviRel.Gui.Menus.BoostShop {
	public class BoostSlotDisplay : AwesomeEngine.Gui.Components.GuiComponent {
		private const float pulsateFullWaveTime = 2.0f;

		public float PulsateTime = 1.0f;
		public Vector3 PulsateMinimumScale = new Vector3(0.8f, 0.8f, 0.8f);

		public SpriteRenderer SpriteRendererTitle;
		public SpriteRenderer SpriteRenderereBackground;
		public SpriteRenderer SpriteRendererIcon;

		public AwesomeEngine.Gui.Components.Button Button;

		private Vector3 startScale;
		private float currentPulsateTime;


		public CarBoost CarBoost { get; private set; }

		private void Awake() {
			startScale = SpriteRendererIcon.transform.localScale;
			// Starting past the wave length keeps the icon still until Pulsate is called.
			currentPulsateTime = pulsateFullWaveTime;
		}

		public void SetCarBoost(CarBoost boost) {
			SpriteRendererIcon.sprite = boost.Icon;
			CarBoost = boost;
		}

		protected override void UpdateComponent() {
			UpdatePulsate();
		}

		private void UpdatePulsate() {
			// Time is scaled so that one pulse lasts PulsateTime seconds: with PulsateTime 1 the
			// factor is 2, and newPulsateTime reaches the 2.0 limit after 1 second.
			float waveTimeFraction = pulsateFullWaveTime / PulsateTime;
			currentPulsateTime += Time.deltaTime;
			float newPulsateTime = currentPulsateTime * waveTimeFraction;

			if (newPulsateTime <= pulsateFullWaveTime) {
				float pulsateZeroToOne = GetPulsateValue(newPulsateTime);
				SpriteRendererIcon.transform.localScale = Vector3.Lerp(startScale, PulsateMinimumScale, pulsateZeroToOne);
			} else {
				SpriteRendererIcon.transform.localScale = startScale;
			}
		}

		private float GetPulsateValue(float time) {
			// The sine is shifted by -π/2, so time 0 gives 0, time 1 gives 1 and time 2 gives 0
			// again; the icon shrinks to PulsateMinimumScale and returns.
			return (Mathf.Sin(Mathf.PI * -0.5f + time * Mathf.PI) + 1) / 2.0f;
		}

		public void Pulsate() {
			currentPulsateTime = 0f;
		}
	}
}
