/*
 * One selectable touch input mode: clicking writes InputMode into the player profile and saves it,
 * and Refresh shows the status sprite only when the profile's mode equals this option's.
 */
using AwesomeEngine.Gui.Components;
using RenviRel.Input.Touch;
using RenviRel.Management.Statistics;
using UnityEngine;

namespace RenviRel.Gui.Components.TouchInputModeSelector
{
	public class TouchInputModeOption : MonoBehaviour
	{
		public TouchInputMode InputMode;
		public SpriteRenderer SpriteRendererStatus;
		public Button Button;

		private void Awake()
		{
			Button.OnClicked += OnButtonClicked;
		}

		public void Refresh()
		{
			var profile = PlayerProfile.Instance;
			SpriteRendererStatus.gameObject.SetActive(profile.TouchInputMode == InputMode);
		}

		private void OnButtonClicked(GuiComponent sender)
		{
			var profile = PlayerProfile.Instance;
			profile.TouchInputMode = InputMode;
			profile.Save();
		}
	}
}
