using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gameplay;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Menu;
using RenviRel.Gameplay.Boosts;
using RenviRel.Gui.Menus;
using RenviRel.Gui.Menus.BoostShop;
using RenviRel.Management;
using RenviRel.Management.CarManagement;
using RenviRel.Management.Settings;
using RenviRel.Management.Statistics;
using RenviRel.Management.Tutorial;
using RenviRel.Shop;
using System;
using UnityEngine;

namespace RenviRel.Management.Tutorial.Steps
{
    /// <summary>
    /// Tutorial step in the boost shop. It refunds any boosts already bought, makes sure the player
    /// can afford one boost, and allows input only on the nitro buy button. Leaving the menu moves
    /// on to Step5Nitro.
    /// </summary>
    public class Step4BoostSelect : TutorialStep
    {
        // Cached reference to the nitro boost buy button as other boosts get bought otherwise
        private AwesomeEngine.Gui.Components.Button buttonBuyNitro;

        public Step4BoostSelect() : base(typeof(RenviRel.Gui.Menus.BoostShop.BoostShopMenu)) { }

        public override void OnEnteredContext()
        {
            base.OnEnteredContext();

            // Must run before the tooltip and GetInteractableComponents, which both use
            // buttonBuyNitro. If the nitro boost or its display is not found, the field stays
            // null.
            CacheButtons();

            // Check if we have enough currency for buying the nitro
            PlayerProfile profile = PlayerProfile.Instance;
            GarageManager garage = Manager<GarageManager>.Instance;
            CarBoostStorage boostStorage = garage.BoostStorage;

            // Remove old boosts and refund them
            if (boostStorage.BoostCount > 0)
            {
                // Clear boost storage
                ShopManager shopManager = Manager<ShopManager>.Instance;
                // Every boost is refunded at the same flat price, e.g. 3 boosts at a price of 100
                // give back 300.
                int refund = boostStorage.BoostCount * BoostShopMenu.BoostPrice;
                Debug.Log("Refunding " + refund + " " + shopManager.VCNamePlural + " for clearing boosts.");
                boostStorage.Clear();
                // Persist the emptied storage so the refunded boosts are not loaded again next
                // session.
                boostStorage.SaveToPlayerPrefs(); // save after clear

                // Refund VC
                profile.VCAmount += refund;
                profile.Save();

                // Refresh boost shop
                BoostShopMenu boostShopMenu = GetMenu<RenviRel.Gui.Menus.BoostShop.BoostShopMenu>();
                // Redraw the shop so its displays match the emptied storage.
                boostShopMenu.Refresh();
            }

            // Give the player some free starting VC
            if (profile.VCAmount < BoostShopMenu.BoostPrice)
            {
                profile.VCAmount += BoostShopMenu.BoostPrice;
                profile.Save();
            }

            // ToolTip
            string tip = "This is the boost shop.\nPress the BUY-Button to\nbuy the NITRO boost.";
            TutorialManager.ShowToolTip(tip, buttonBuyNitro, new Vector2(0.1f, 0.73f), new Vector2(0.0f, 0.0f));
        }

        public override void OnLeftContext()
        {
            base.OnLeftContext();
            TutorialManager.SetStep(new Step5Nitro());
        }

        private void OnBuyNitroButtonClicked(GuiComponent sender)
        {
            // Unhook so the handler runs once. From here on, only the start button stays
            // interactable.
            buttonBuyNitro.OnClicked -= OnBuyNitroButtonClicked;
            BoostShopMenu shopMenu = GetMenu<BoostShopMenu>();
            TutorialManager.SetInteractableComponents(new GuiComponent[] { shopMenu.ButtonStart });
            string tip = "Press start to begin the derby!";
            TutorialManager.ShowToolTip(tip, shopMenu.ButtonStart, new Vector2(0.95f, 0.25f), new Vector2(1.0f, 1.0f));
        }

        public override GuiComponent[] GetInteractableComponents()
        {
            return new GuiComponent[] { buttonBuyNitro };
        }

        /// <summary>
        /// Cache references to clickable buttons here and hook up the interaction delegates.
        /// </summary>
        private void CacheButtons()
        {
            // References
            BoostShopMenu boostShop = GetMenu<BoostShopMenu>();
            GarageManager garage = Manager<GarageManager>.Instance;
            // A null result ends setup early, as does a missing display below. Either way, no
            // click handler is hooked.
            CarBoost nitroBoost = garage.GetCarBoostByID("NITRO_001");

            // No boost no nitro
            if (nitroBoost == null)
            {
                return;
            }

            // Find the display that displays the nitro boost
            BoostDisplay[] boostDisplays = boostShop.BoostDisplays;
            // Displays are matched by reference to the exact boost instance.
            int nitroDisplayIndex = Array.FindIndex(boostDisplays, (BoostDisplay d) => { return d.Boost == nitroBoost; });

            // Verify search result
            if (nitroDisplayIndex == -1)
            {
                return;
            }

            // Hook it up
            BoostDisplay nitroDisplay = boostDisplays[nitroDisplayIndex];
            buttonBuyNitro = nitroDisplay.ButtonBuy;
            buttonBuyNitro.OnClicked += OnBuyNitroButtonClicked;
        }
    }
}
