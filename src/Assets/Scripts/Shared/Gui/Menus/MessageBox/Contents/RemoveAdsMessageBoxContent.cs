/*
 * Message box body offering to remove ads for a currency product. Yes and No clicks go through
 * FireButtonEvent. OnYesClicked and OnNoClicked are plain delegate fields rather than events, so
 * callers assign or replace them directly, and the base cleanup does not clear them. SetProduct
 * stores the product and fills the deal text and the currency plate.
 */
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using RenviRel.Management;
using RenviRel.Shop;
using RenviRel.Shop.Gui;
using RenviRel.Shop.VirtualProducts;
using UnityEngine;

namespace RenviRel.Gui.Menus.MessageBox.Contents
{
    public class RemoveAdsMessageBoxContent : MessageBoxContent
    {
        public Button ButtonYes;
        public Button ButtonNo;
        public TextMesh TextDeal;

        private CurrencyProduct product;

        public CurrencyPlate CurrencyPlate;

        public ButtonClickedHandler OnYesClicked;
        public ButtonClickedHandler OnNoClicked;

        private void Awake()
        {
            ButtonYes.OnClicked += OnButtonYesClicked;
            ButtonNo.OnClicked += OnButtonNoClicked;
        }

        private void Start()
        {
            CurrencyPlate.gameObject.SetLayer(0, true);
        }

        private void OnButtonYesClicked(GuiComponent sender)
        {
           FireButtonEvent(OnYesClicked);
        }

        private void OnButtonNoClicked(GuiComponent sender)
        {
            FireButtonEvent(OnNoClicked);
        }

        public void SetProduct(CurrencyProduct product)
        {
            this.product = product;

            UpdateText();
        }

        private void UpdateText()
        {
            string price = product.Price;
            if (string.IsNullOrEmpty(price))
                price = "$-.--";

            // The current text serves as the format string: {0} gets the price and {1} the
            // DollarAmount. The result replaces the template, so a later call finds no
            // placeholders and keeps the first values.
            TextDeal.text = string.Format(TextDeal.text, price, product.DollarAmount);

            // Update icons
            int coins = product.DollarAmount;
            // Both the starting amount and the shown amount are set to the product's DollarAmount.
            CurrencyPlate.InitialAmount = coins;
            CurrencyPlate.SetAmount(coins);
        }
    }
}
