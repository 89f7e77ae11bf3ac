/*
 * An in-app product that, once ShopManager relays a completed purchase, adds its dollar amount to
 * the PlayerProfile, saves it and shows a summary message box. The summary lists each non-zero
 * amount using ShopManager's coin and VC plural names and colors. It adds an ad-removal line when
 * the base class reports that this purchase removed ads.
 */
using UnityEngine;
using RenviRel.Shop.Gui;
using AwesomeEngine.Core.Managers;
using RenviRel.Gui.Menus.MessageBox.Contents;
using RenviRel.Gui.MessageBox;

namespace RenviRel.Shop.VirtualProducts
{
    public class CurrencyProduct : VirtualProduct
    {
        public CurrencyPlate CurrencyPlate;
        public int DollarAmount;
        public int VCAmount;

        void Awake()
        {
            // Shows the VC amount on the assigned plate at Awake; if no plate is assigned, nothing
            // is displayed.
            if (CurrencyPlate)
            {
                CurrencyPlate.Amount = VCAmount;
            }
        }

        public override void OnPurchaseCompleted()
        {
            // The base call must run first because it sets removedAds, which the message below
            // reads.
            base.OnPurchaseCompleted();

            Management.Statistics.PlayerProfile profile = Management.Statistics.PlayerProfile.Instance;
            // Only positive amounts are added, but the profile is saved either way.
            if (DollarAmount > 0)
            {
                profile.Dollars += DollarAmount;
            }
            profile.Save();

            Debug.Log(string.Format("Added {0} coins and {1} diamonds.", DollarAmount, VCAmount));
                      
            System.Text.StringBuilder messageBuilder = new System.Text.StringBuilder();
            messageBuilder.AppendLine("Purchase completed!\n");
            ShopManager shopManager = Manager<ShopManager>.Instance;
            if (DollarAmount != 0)
            {
                // Builds a rich-text line such as Added 500 coins, with the plural name wrapped in
                // a color tag from CoinsColor.
                messageBuilder.AppendLine(string.Format("Added {0} <color=\"{1}\">{2}</color>", DollarAmount, shopManager.CoinsColor.ToHex(), shopManager.CoinsNamePlural));
            }

            if (VCAmount != 0)
            {
                messageBuilder.AppendLine(string.Format("Added {0} <color=\"{1}\">{2}</color>", VCAmount, shopManager.VCColor.ToHex(), shopManager.VCNamePlural));
            }

            if (removedAds)
            {
                messageBuilder.Append("+Removed ads!");
            }

            // Shown with a single OK option; the text size is reduced afterwards so the longer
            // summary fits.
            DefaultMessageBoxContent messageBox = MessageBox.Show(messageBuilder.ToString(), DefaultMessageBoxContent.MessageBoxOptions.OK);
            messageBox.TextMessage.characterSize = 0.08f;
        }
    }
}
