/*
 * Message box body that asks the player to confirm a purchase. Yes and No clicks go through
 * FireButtonEvent, which also closes the box when it is the one open. SetInfo hides both currency
 * plates, then shows the coin plate for CurrencyType.Dollars and the VC plate for any other
 * currency, with the given price.
 */
using AwesomeEngine.Gui.Components;
using RenviRel.Management;
using RenviRel.Shop;
using RenviRel.Shop.Gui;
using UnityEngine;

namespace RenviRel.Gui.Menus.MessageBox.Contents
{
	public class BuyConfirmationMessageBoxContent : MessageBoxContent
	{
		public CurrencyPlate CurrencyPlateCoins;
		public CurrencyPlate CurrencyPlateVC;

		public Button ButtonYes;
		public Button ButtonNo;

		public event ButtonClickedHandler OnYesClicked;
		public event ButtonClickedHandler OnNoClicked;

		private void Awake()
		{
			ButtonNo.OnClicked += (GuiComponent) => FireButtonEvent(OnNoClicked);
			ButtonYes.OnClicked += (GuiComponent) => FireButtonEvent(OnYesClicked);
		}

		private void Start()
		{
			CurrencyPlateCoins.gameObject.SetLayer(0, true);
			CurrencyPlateVC.gameObject.SetLayer(0, true);
		}

		public void SetInfo(int price, CurrencyType currencyType)
		{
			CurrencyPlateCoins.gameObject.SetActive(false);
			CurrencyPlateVC.gameObject.SetActive(false);

			var currencyPlate = currencyType == CurrencyType.Dollars ? CurrencyPlateCoins : CurrencyPlateVC;
			currencyPlate.gameObject.SetActive(true);
			currencyPlate.SetAmount(price);
		}
	}
}
