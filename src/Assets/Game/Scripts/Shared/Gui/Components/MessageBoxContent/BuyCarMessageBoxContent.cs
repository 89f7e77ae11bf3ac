/*
 * Message box body offering a car for coins or VC, or a cancel. Each button is forwarded through
 * FireButtonEvent to its own event. SetCarSlot asks the GarageManager for the slot's shop product
 * and writes both prices onto the two plates. UnbindEvents clears the three events on top of the
 * base cleanup, so a reused box does not call earlier listeners.
 */
using System;
using AwesomeEngine.Core.Managers;
using RenviRel.Management;
using RenviRel.Management.CarManagement;
using RenviRel.Shop.Gui;
using UnityEngine;
using AwesomeEngine.Gui.Components;

namespace RenviRel.Gui.Menus.MessageBox.Contents
{
	public class BuyCarMessageBoxContent : MessageBoxContent
	{
		[Serializable]
		public struct CurrencySprite
		{
			public int Value;
			public Sprite Sprite;
		}

		public Button ButtonBuyWithCoins;
		public Button ButtonBuyWithVC;
		public Button ButtonCancel;

		public CurrencyPlate CurrencyPlateCoins;
		public CurrencyPlate CurrencyPlateVC;

		public event ButtonClickedHandler OnBuyWithCoinsClicked;
		public event ButtonClickedHandler OnBuyWithVCClicked;
		public event ButtonClickedHandler OnCancelClicked;

		private void Awake()
		{
			ButtonBuyWithCoins.OnClicked += (GuiComponent) => FireButtonEvent(OnBuyWithCoinsClicked);
			ButtonBuyWithVC.OnClicked += (GuiComponent) => FireButtonEvent(OnBuyWithVCClicked);
			ButtonCancel.OnClicked += (GuiComponent) => FireButtonEvent(OnCancelClicked);
		}

		private void Start()
		{
			CurrencyPlateCoins.gameObject.SetLayer(0, true);
			CurrencyPlateVC.gameObject.SetLayer(0, true);
		}

		public void SetCarSlot(CarSlot slot)
		{
			var garageManager = Manager<GarageManager>.Instance;
			var shopProduct = garageManager.GetCarShopProduct(slot);

			// With no shop product for the slot, the plates keep whatever amounts they already
			// showed.
			if (shopProduct == null)
				return;

			CurrencyPlateCoins.Amount = shopProduct.PriceDollars;
			CurrencyPlateVC.Amount = shopProduct.PriceVC;
		}

		public override void UnbindEvents()
		{
			base.UnbindEvents();

			OnBuyWithCoinsClicked = null;
			OnBuyWithVCClicked = null;
			OnCancelClicked = null;
		}
	}
}
