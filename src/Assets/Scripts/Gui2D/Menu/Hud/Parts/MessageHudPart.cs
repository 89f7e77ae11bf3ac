/*
 * Shows a text message on a HUD TextMesh that fades in, stays, then fades out, after
 * FontProperties have set its colour, size, style and screen position. routinesByTextMesh holds at
 * most one fade coroutine per TextMesh, so a new message stops the running fade and restarts from
 * fully transparent.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

using AwesomeEngine.Gui.Hud.Parts;

namespace RenviRel.Gui.Hud.Parts {
	public class MessageHudPart : HudPart {
		private Dictionary<TextMesh, IEnumerator> routinesByTextMesh;

		public TextMesh TextMedium;


		private void Awake() {
			routinesByTextMesh = new Dictionary<TextMesh, IEnumerator>();
		}

		public void ShowMessage(string text) {
			// Defaults are a 0.3 s fade-in, a 2 s stay and a 1 s fade-out.
			ShowMessage(text, 0.3f, 2.0f, 1.0f);
		}

		public void ShowMessage(string text, float fadeInTime, float stayTime, float fadeOutTime) {
			ShowMessage(text, fadeInTime, stayTime, fadeOutTime, FontProperties.Default);
		}

		public void ShowMessage(string text, float fadeInTime, float stayTime, float fadeOutTime, FontProperties fontProperties) {
			TextMedium.text = text;
			// ApplyTo sets the whole colour, but StartAlphaChange then resets alpha to 0 for the
			// fade-in.
			fontProperties.ApplyTo(TextMedium);
			StartAlphaChange(TextMedium, fadeInTime, stayTime, fadeOutTime);
		}

		public void StartAlphaChange(TextMesh tm, float fadeInTime, float stayTime, float fadeOutTime) {
			// When a new StartAlphaChange is called, and we are already fading, stop the current
			// coroutine.
			if (routinesByTextMesh.ContainsKey(tm)) {
				IEnumerator oldRoutine = routinesByTextMesh[tm];
				StopCoroutine(oldRoutine);
			}
			SetAlpha(tm, 0f);

			IEnumerator routine = UpdateAlpha(tm, fadeInTime, stayTime, fadeOutTime);
			StartCoroutine(routine);
			// The stored enumerator is the handle StopCoroutine needs to stop this fade later.
			routinesByTextMesh[tm] = routine;
		}

		#region Coroutines
		private IEnumerator UpdateAlpha(TextMesh tm, float fadeInTime, float stayTime, float fadeOutTime) {
			// Fade in
			float curTime = 0f;
			// Ends only when alpha is exactly 1, which the clamp reaches once curTime is at least
			// fadeInTime.
			while (tm.color.a != 1f) {
				SetAlpha(tm, Mathf.Clamp(curTime / fadeInTime, 0f, 1f));
				curTime += Time.deltaTime;
				yield return null;
			}

			// Stay for given time
			yield return new WaitForSeconds(stayTime);

			// Fade it out
			curTime = 0.0f;
			// Same as the fade-in: alpha hits exactly 0 once curTime reaches fadeOutTime.
			while (tm.color.a != 0f) {
				SetAlpha(tm, 1.0f - Mathf.Clamp(curTime / fadeOutTime, 0.0f, 1.0f));
				curTime += Time.deltaTime;
				yield return null;
			}

			// Coroutine routine will stop, docs state it will dispose itself.
			// Remove TextMesh from the routine dictionary.
			routinesByTextMesh.Remove(tm);
		}
		#endregion Coroutines


		private void SetAlpha(TextMesh target, float alpha) {
			Color tempColor = target.color;
			tempColor.a = alpha;
			target.color = tempColor;
		}

		private void OnEnable() {
			// The message stays invisible on each enable until ShowMessage fades it in.
			SetAlpha(TextMedium, 0f);
		}
		
		
		public struct FontProperties {
			public Color Color;
			public int FontSize;
			public FontStyle FontStyle;
			public float CharacterSize;
			public Vector2 ViewportPosition;
			
			/// <summary>
			/// FontStyle is left at its default value 0, which is FontStyle.Normal.
			/// </summary>
			public static FontProperties Default = new MessageHudPart.FontProperties() {
				Color = Color.white,
				FontSize = 40,
				CharacterSize = 0.25f,
				ViewportPosition = new Vector2(0.5f, 0.5f)
			};
			
			public void ApplyTo(TextMesh textMesh) {
				textMesh.color = Color;
				textMesh.fontSize = FontSize;
				textMesh.fontStyle = FontStyle;
				textMesh.characterSize = CharacterSize;

				// Position is set by transform
				AwesomeEngine.Gui.GuiManager guiManager = AwesomeEngine.Core.Managers.Manager<AwesomeEngine.Gui.GuiManager>.Instance;
				Camera guiCamera = guiManager.GuiCamera;
				// Only x and y come from the viewport point through the GUI camera, and z keeps
				// the TextMesh's depth, so (0.5, 0.5) centres the text on screen.
				Vector3 viewportPosition = guiCamera.ViewportToWorldPoint(ViewportPosition);
				Vector3 position = textMesh.transform.position;
				position.x = viewportPosition.x;
				position.y = viewportPosition.y;
				textMesh.transform.position = position;
			}
		}
	}
}
