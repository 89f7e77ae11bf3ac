/*
 * Message box body announcing a received reward. The single OK button goes through
 * FireButtonEvent, which closes the box if it shows this content. SetRewardedAmount hides both
 * plates, then reveals the coin plate for CurrencyType.Dollars and the VC plate for every other
 * currency, set to the rewarded amount.
 */
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using RenviRel.Management;
using RenviRel.Shop;
using RenviRel.Shop.Gui;
using UnityEngine;

namespace RenviRel.Gui.Menus.MessageBox.Contents
{
    public class RewardReceivedMessageBoxContent : MessageBoxContent
    {
        public CurrencyPlate CurrencyPlateCoins;
        public CurrencyPlate CurrencyPlateVC;
        public Button ButtonOK;

        public event ButtonClickedHandler OnOKClicked;

        private void Awake()
        {
            ButtonOK.OnClicked += (GuiComponent) => FireButtonEvent(OnOKClicked);
        }

        private void Start()
        {
            CurrencyPlateCoins.gameObject.SetLayer(0, true);
            CurrencyPlateVC.gameObject.SetLayer(0, true);
        }

        public void SetRewardedAmount(CurrencyType currencyType, int amountRewarded)
        {
            CurrencyPlateCoins.gameObject.SetActive(false);
            CurrencyPlateVC.gameObject.SetActive(false);

            var currencyPlate = currencyType == CurrencyType.Dollars ? CurrencyPlateCoins : CurrencyPlateVC;
            currencyPlate.gameObject.SetActive(true);
            currencyPlate.SetAmount(amountRewarded);
        }
    }
}
