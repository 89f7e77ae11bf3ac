/*
 * Shows one car boost's icon and description, and raises its own OnClicked, carrying itself, when
 * its buy button is clicked. RefreshDisplay asks the garage's boost storage whether the boost is
 * already held; if so it greys the icon and hides the buy button. SetCarBoost must be called
 * first, since RefreshDisplay does nothing while Boost is null.
 */
using UnityEngine;

using RenviRel.Gameplay.Boosts;
using RenviRel.Management;
using RenviRel.Management.CarManagement;

namespace RenviRel.Gui.Menus.BoostShop {
	public class BoostDisplay : AwesomeEngine.Gui.Components.GuiComponent {
		public delegate void ClickedEventHandler(BoostDisplay boostDisplay);

		public SpriteRenderer SpriteRendererIcon;
		public SpriteRenderer SpriteRendererDescription;

		public AwesomeEngine.Gui.Components.Button ButtonBuy;

		private Color availableColor = Color.white;
		private Color unavailableColor = Color.gray;

		public event ClickedEventHandler OnClicked;

		public CarBoost Boost { get; private set; }

		protected override void AwakeComponent() {
			ButtonBuy.OnClicked += OnButtonBuyClicked;
		}

		public void SetCarBoost(CarBoost boost) {
			Boost = boost;
		}

		public void RefreshDisplay() {
			if (Boost == null)
				return;

			SpriteRendererIcon.sprite = Boost.Icon;
			SpriteRendererDescription.sprite = Boost.Description;

			CarBoostStorage boostStorage = AwesomeEngine.Core.Managers.Manager<GarageManager>.Instance.BoostStorage;
			bool containsBoost = boostStorage.ContainsBoost(Boost);
			// With the button hidden, a boost that is already stored cannot be bought again from
			// this display.
			ButtonBuy.gameObject.SetActive(!containsBoost);
			SpriteRendererIcon.color = boostStorage.ContainsBoost(Boost) ? unavailableColor : availableColor;
		}

		private void OnButtonBuyClicked(AwesomeEngine.Gui.Components.GuiComponent sender) {
			if (OnClicked != null)
				OnClicked(this);
		}
	}
}
