/*
 * Coordinates the garage upgrade menu. It builds four CarUpgradeDisplay rows from the garage's
 * upgrade database, tracks one selected slot across all of them, and drives the stats display, car
 * visuals and BuyBox from that selection. SetCarSlot is the entry point: it initializes lazily,
 * notifies displays through OnCarSlotChanged, then selects the first selectable slot. Purchases go
 * through the ShopManager, are recorded on the car slot and saved, and then decide whether the
 * selection stays or moves on. Paywall timer events from the displays return here to refresh,
 * reselect and, for fast buy, charge VC.
 */
using System.Collections.Generic;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Components;
using RenviRel.Gui.MessageBox;
using RenviRel.Management;
using RenviRel.Management.CarManagement;
using RenviRel.Management.CarManagement.Upgrading;
using RenviRel.Management.Statistics;
using RenviRel.Shop;
using UnityEngine;

namespace RenviRel.Gui.Menus.Garage.Components
{
    public class CarUpgradeSelector : MonoBehaviour
    {
        #region Variables



        public CarStatsDisplay CarStatsDisplay;
        public CarSelector CarSelector;
        public BuyBox BuyBox;
        public CarUpgradeDisplay EngineUpgradeDisplay;
        public CarUpgradeDisplay ArmorAndBrakesUpgradeDisplay;
        public CarUpgradeDisplay WheelUpgradeDisplay;
        public CarUpgradeDisplay SkinUpgradeDisplay;
        public PaywallTimer PaywallTimerPrefab;
        public GameObject SelectionHighlightPrefab;
        public GameObject EquippedHighlightPrefab;
        public CarUpgradeSlot UpgradeSlotPrefab;

        #region Public

        /// <summary>
        /// Read by each display's UpdateUi; when true, scrolling a selected slot out of view moves
        /// the selection to a visible slot of that display.
        /// </summary>
        public bool KeepSelectionInScrollRange;

        public delegate void CarSlotEventHandler(CarSlot carSlot);

        public delegate void UpgradeEventHandler(CarUpgrade upgrade);

        public event UpgradeEventHandler OnUpgradePurchased;

        public event CarSlotEventHandler OnCarSlotChanged;

        /// <summary>
        /// Keyed by upgrade instance; an upgrade present in two lists maps to the slot added last.
        /// </summary>
        private Dictionary<CarUpgrade, CarUpgradeSlot> upgradeSlotsByUpgrade;


        public CarUpgradeSlot SelectedUpgradeSlot
        {
            get { return selectedUpgradeSlot; }
            set { SetSelectedUpgradeSlot(value); }
        }

        public CarUpgrade SelectedUpgrade
        {
            get { return selectedUpgradeSlot != null ? selectedUpgradeSlot.Upgrade : null; }
        }

        public CarSlot SelectedCarSlot
        {
            get { return selectedCarSlot; }
            set { SetCarSlot(value); }
        }
        #endregion

        #region Private

        private List<CarUpgradeDisplay> upgradeDisplays;
        /// <summary>
        /// Holds all slots in configuration order: engine, wheels, skins, then armor and brakes.
        /// SelectNextAvailableUpgradeSlot searches in this order.
        /// </summary>
        private List<CarUpgradeSlot> upgradeSlots;

        private CarUpgradeSlot selectedUpgradeSlot;
        private CarSlot selectedCarSlot;

        private bool initialized;

        #endregion

        #endregion

        #region Methods

        #region API

        /// <summary>
        /// Runs once, and SetCarSlot calls it when needed. Each display gets a new list copied from
        /// the database, so rebuilding a display leaves the database lists untouched.
        /// </summary>
        public void Initialize()
        {
            if (initialized)
                return;

            upgradeSlotsByUpgrade = new Dictionary<CarUpgrade, CarUpgradeSlot>();
            upgradeSlots = new List<CarUpgradeSlot>();
            upgradeDisplays = new List<CarUpgradeDisplay>();

            CarUpgradeDatabase database = Manager<GarageManager>.Instance.CarUpgradeDatabase;
            // configure upgrade displays
            Configure(EngineUpgradeDisplay, new List<CarUpgrade>(database.Engine));
            Configure(WheelUpgradeDisplay, new List<CarUpgrade>(database.Wheels));
            Configure(SkinUpgradeDisplay, new List<CarUpgrade>(database.Skins));

            // Armor and brakes share one display, armor first, so that display's slot indices
            // continue from armor into brakes.
            List<CarUpgrade> bodyUpgrades = new List<CarUpgrade>();
            bodyUpgrades.AddRange(database.Armor);
            bodyUpgrades.AddRange(database.Brakes);
            Configure(ArmorAndBrakesUpgradeDisplay, bodyUpgrades);

            BuyBox.BindBuyEvent(OnBuyClicked);

            initialized = true;
        }

        /// <summary>
        /// Slots are read only after display.Configure, because that call creates them.
        /// </summary>
        private void Configure(CarUpgradeDisplay display, List<CarUpgrade> upgrades)
        {
            display.Configure(this, upgrades);
            upgradeDisplays.Add(display);
            // display
            List<CarUpgradeSlot> slots = display.UpgradeSlots;
            for (int i = 0; i < slots.Count; ++i)
            {
                CarUpgradeSlot upgradeSlot = slots[i];
                upgradeSlots.Add(upgradeSlot);
                upgradeSlotsByUpgrade[upgradeSlot.Upgrade] = upgradeSlot;
            }
        }

        /// <summary>
        /// Passing null only clears. Passing the current slot again re-applies stats and the
        /// BuyBox, which the purchase path uses to refresh. The flag is forwarded to both the old
        /// and the new slot.
        /// </summary>
        public void SetSelectedUpgradeSlot(CarUpgradeSlot newUpgradeSlot, bool changedByPlayerInput = false)
        {
            if (selectedUpgradeSlot != null)
            {
                selectedUpgradeSlot.SetIsSelected(false, changedByPlayerInput);
            }

            // Reset the car's visuals and stats
            CarSelector.ResetBodySkin();
            CarStatsDisplay.Reset();

            // Clear the BuyBox
            BuyBox.Clear();

            selectedUpgradeSlot = newUpgradeSlot;

            if (selectedUpgradeSlot != null)
            {
                selectedUpgradeSlot.SetIsSelected(true, changedByPlayerInput);
                CarStatsDisplay.Reset();

                CarStatsDisplay.ShowUpgradeEffects(SelectedUpgrade);

                // Owned skins show their name and "Owned" with the buy button hidden; every other
                // upgrade, purchased or not, gets the normal product information.
                if (SelectedUpgradeSlot.IsPurchased && SelectedUpgradeSlot.Upgrade.IsSkin)
                {
                    BuyBox.SetDisplayMode(BuyBox.DisplayMode.LargeVertical);
                    BuyBox.BuyBoxDisplay display = BuyBox.GetDisplay(BuyBox.DisplayMode.LargeVertical);
                    display.TextName.text = SelectedUpgrade.Name;
                    display.TextPrice.text = "Owned";
                    BuyBox.ButtonBuy.gameObject.SetActive(false);
                }
                else
                {
                    BuyBox.SetProductInformation(SelectedUpgrade);
                }
            }
        }
        private void ClearSelection()
        {
            SetSelectedUpgradeSlot(null);
        }

        public void SetCarSlot(CarSlot carSlot)
        {
            // Stored before Initialize, because configuring the displays refreshes them and they
            // read the car slot through CarSlot. Displays then refresh through the event before a
            // slot is selected.
            selectedCarSlot = carSlot;
            if (!initialized)
                Initialize();
            if (OnCarSlotChanged != null)
                OnCarSlotChanged(selectedCarSlot);
            SelectNextAvailableUpgradeSlot();
        }

        public CarUpgradeSlot GetUpgradeSlot(CarUpgrade upgrade)
        {
            CarUpgradeSlot upgradeSlot;
            // Returns null for an upgrade that no display shows.
            return upgradeSlotsByUpgrade.TryGetValue(upgrade, out upgradeSlot)
                ? upgradeSlot
                : null;
        }

        /// <summary>
        /// Selects the first upgrade slot that can be selected.
        /// Clears the selection if the CarSlot is still locked or no slot can be selected.
        /// </summary>
        public void SelectNextAvailableUpgradeSlot()
        {
            if (SelectedCarSlot.IsUnlocked)
            {
                // Takes the first selectable slot in configuration order, so an engine slot wins
                // over any later row.
                for (int i = 0; i < upgradeSlots.Count; ++i)
                {
                    CarUpgradeSlot upgradeSlot = upgradeSlots[i];
                    if (!upgradeSlot.CanBeSelected)
                        continue;
                    SetSelectedUpgradeSlot(upgradeSlot);
                    return;
                }
            }
            ClearSelection();
        }
        private void OnBuyClicked()
        {
            // Clicks with no selection or on an already purchased upgrade are ignored.
            if (SelectedUpgradeSlot == null || SelectedUpgradeSlot.IsPurchased)
                return;
            CarUpgrade upgrade = SelectedUpgrade;

            ShopManager shopManager = Manager<ShopManager>.Instance;
            if (!shopManager.CanPlayerAfford(upgrade, RenviRel.Shop.CurrencyType.Dollars))
            {
                Gui.MessageBox.MessageBox.ShowInsufficientCurrency(RenviRel.Shop.CurrencyType.Dollars);
                return;
            }

            // Affordability is checked first so the player sees the insufficient-funds message; if
            // the purchase still fails, only a warning is logged and nothing changes locally.
            bool purchaseSuccessful = shopManager.Purchase(upgrade, SelectedCarSlot.ShopID, RenviRel.Shop.CurrencyType.Dollars);
            if (!purchaseSuccessful)
            {
                Debug.LogWarning("Purchase of upgrade with id \"" + upgrade.ID + "\" was unsuccessful.");
                return;
            }

            Debug.Log("Bought " + SelectedUpgrade.Name + " for " + SelectedUpgrade.PriceDollars);

            SelectedCarSlot.AddUpgrade(upgrade);

            bool shouldSetNextAvailableSlot = true;
            // If the upgrade is usable right away, it goes into the car slot's skin field matching
            // its SkinTarget (other targets change nothing) and stays selected. Otherwise the
            // selection moves on to the first selectable slot.
            if (shopManager.IsAvailable(upgrade, SelectedCarSlot.ShopID))
            {
                switch (upgrade.SkinTarget)
                {
                    case CarSkinTarget.Body:
                        SelectedCarSlot.SelectedBodySkin = SelectedUpgrade;
                        break;
                    case CarSkinTarget.Wheels:
                        SelectedCarSlot.SelectedWheelsSkin = SelectedUpgrade;
                        break;
                }
                shouldSetNextAvailableSlot = false;
            }

            // Saved before the display refresh, which creates a paywall timer when the purchased
            // upgrade is not yet available.
            SelectedCarSlot.SaveToPlayerPrefs();

            CarStatsDisplay.Reset();
            CarSelector.ResetBodySkin();
            SelectedUpgradeSlot.Display.UpdateUi();
            if (shouldSetNextAvailableSlot)
                SelectNextAvailableUpgradeSlot();
            else
                SetSelectedUpgradeSlot(SelectedUpgradeSlot);
            if (OnUpgradePurchased != null)
                OnUpgradePurchased(upgrade);
        }

        /// <summary>
        /// Triggered when the paywall timer has reached end time.
        /// </summary>
        /// <param name="timer"></param>
        public void OnPaywallTimeReached(PaywallTimer timer)
        {
            // Removes the skins and skin related text from the UI
            CarStatsDisplay.Reset();
            // Only the body skin is reset through the CarSelector before any reselection.
            ResetCarSkin();

            CarUpgradeSlot upgradeSlot = timer.UpgradeSlot;
            CarUpgrade upgrade = upgradeSlot.Upgrade;

            // setting new active upgrade slot
            // (only for skins because they have a visual representation that shall be presented to the player)
            if (upgrade.IsSkin)
            {
                // Only skins are selected, so the newly available skin is previewed; this
                // selection is flagged as player input.
                SetSelectedUpgradeSlot(upgradeSlot,changedByPlayerInput:true);
            }
            // Refreshing the slot's display also removes or rebuilds the paywall timer according
            // to the slot's new state.
            upgradeSlot.Display.UpdateUi();
            if (SelectedUpgradeSlot == null)
                SelectNextAvailableUpgradeSlot();
        }

        /// <summary>
        /// Purchase via fast buy button -> direct remove of the paywall in VC.
        /// </summary>
        /// <param name="timer"></param>
        public void OnPaywallFastBuyClicked(PaywallTimer timer)
        {
            PlayerProfile profile = PlayerProfile.Instance;
            // Checks if the player has enough VC for direct buying
            int vcPrice = timer.Upgrade.PaywallSettings.SkipPriceVC;
            // Checked again here, so this path stays guarded even when reached without the
            // display's own check.
            if (profile.VCAmount < vcPrice)
            {
                Gui.MessageBox.MessageBox.ShowInsufficientCurrency(RenviRel.Shop.CurrencyType.VC);
                return;
            }

            // handle purchase
            profile.VCAmount -= vcPrice;
            // VC is deducted and the profile saved before the purchase record is marked; the
            // normal timer-end path then refreshes and reselects.
            profile.Save();

            // Save info
            CarUpgradeSlot upgradeSlot = timer.UpgradeSlot;
            CarUpgrade upgrade = upgradeSlot.Upgrade;
            PurchaseInformation purchaseInformation = Manager<ShopManager>.Instance.GetPurchaseInformation(upgrade, SelectedCarSlot.ShopID);
            // The purchase record for the selected car slot is flagged as having skipped the
            // paywall and saved separately.
            purchaseInformation.PaywallAverted = true;
            purchaseInformation.Save();

            OnPaywallTimeReached(timer);
        }

        public void ResetCarSkin()
        {
            CarSelector.ResetBodySkin();
        }
        /// <summary>
        /// Sets the current skin.
        /// </summary>
        /// <param name="upgrade"></param>
        /// <param name="saveToCarSlot">Saves the skin to the car slot. This enables the auto-save feature when <see cref="CarSelector.SetCar"/> is called again.</param>
        public void SetCarSkin(CarUpgrade upgrade, bool saveToCarSlot)
        {
            // Upgrades without a skin leave the car unchanged and save nothing.
            if (upgrade.Skin == null)
                return;

            // overwrite car skin
            ResetCarSkin();
            // Without car visuals the preview is skipped, but saving to the car slot still
            // happens.
            AdvancedCarVisuals carVisuals = CarSelector.GetCarVisuals();
            if (carVisuals != null)
            {
                switch (upgrade.SkinTarget)
                {
                    case CarSkinTarget.Body:
                        carVisuals.SetBodySkin(upgrade.Skin);
                        break;
                    case CarSkinTarget.Wheels:
                        carVisuals.SetWheelSkin(upgrade.Skin);
                        break;
                }
            }

            // set skin in selected car slot
            if (saveToCarSlot)
            {
                switch (upgrade.SkinTarget)
                {
                    case CarSkinTarget.Body:
                        SelectedCarSlot.SetSelectedBodySkin(upgrade);
                        break;
                    case CarSkinTarget.Wheels:
                        SelectedCarSlot.SetSelectedWheelsSkin(upgrade);
                        break;
                }
                // Persists the choice to PlayerPrefs through the car slot, so it survives the next
                // time the car is set.
                SelectedCarSlot.SaveToPlayerPrefs();
                Debug.Log("Saved selected skin to " + upgrade.Name + ".");
            }
        }
        #endregion

        #endregion

    }
}
