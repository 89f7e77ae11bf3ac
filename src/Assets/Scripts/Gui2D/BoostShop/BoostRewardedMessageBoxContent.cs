/*
 * Message box content naming a boost the player was given and showing its icon, with the OK click
 * forwarded to OnOKClicked through FireButtonEvent.
 */
using UnityEngine;

using RenviRel.Gameplay.Boosts;
using RenviRel.Gui.Menus.MessageBox.Contents;

namespace RenviRel.Gui.Menus.BoostShop {
	public class BoostRewardedMessageBoxContent : MessageBoxContent {
		public TextMesh BoostNameText;
		public SpriteRenderer BoostSpriteRenderer;

		public AwesomeEngine.Gui.Components.Button ButtonOK;
		public ButtonClickedHandler OnOKClicked;


		private void Awake() {
			ButtonOK.OnClicked += OnButtonOKClicked;
		}

		private void OnButtonOKClicked(AwesomeEngine.Gui.Components.GuiComponent sender) {
			FireButtonEvent(OnOKClicked);
		}

		public void SetRewardedBoost(CarBoost boost) {
			BoostNameText.text = boost.Name;
			BoostSpriteRenderer.sprite = boost.Icon;
		}
	}

}
