using RenviRel.Cars.DerbyCar;
using RenviRel.Gameplay.Boosts;
using RenviRel.Gui.Components;
using RenviRel.Gui.Menus.MessageBox.Contents;
using RenviRel.Management.Statistics;
using RenviRel.Management.CarManagement;
using RenviRel.Management.CarManagement.Upgrading;
using RenviRel.Shop;
using AwesomeEngine.Core;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gameplay.Mission;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Configurating;
using System.Collections.Generic;
using UnityEngine;
using System;
using RenviRel.Gui.MessageBox;


namespace RenviRel.Management
{
    /// <summary>
    /// Manages the player's car slots, storages and upgrade databases.
    /// This is the central class when it comes to anything car related,
    /// e.g. getting the player's current car prefabs, spawning it,
    /// applying upgrades, making a purchase and so on.
    /// </summary>
    public class GarageManager : Manager<GarageManager>
    {
        #region Constants

        /// <summary>
        /// These segments build the PlayerPrefs keys. Renaming any of them orphans saved slots, the
        /// selection and boosts.
        /// </summary>
        private const string ppKeySegGarage               = "GARAGE";
        private const string ppKeySegCarBoostStorage      = "CARBOOSTSTORAGE";
        private const string ppKeySegCarSlotsUnlocked     = "CARSLOT_TOTALUNLOCKED";
        private const string ppKeySegCarSlotID            = "CARSLOT_ID";
        private const string ppKeySegCarSlotIDSelected    = "CARSLOT_ID_SELECTED";

        #endregion
        #region Fields

        /// <summary>
        /// The available uncustomized car prefabs.
        /// </summary>
        public CarDatabase              CarDatabase;
        /// <summary>
        /// Database that contains possible upgrades.
        /// </summary>
        public CarUpgradeDatabase       CarUpgradeDatabase;
        /// <summary>
        /// Database that contains possible boosts.
        /// </summary>
        public CarBoostDatabase         CarBoostDatabase;

        private Dictionary<string, AdvancedCar> carPrefabsByID;
        private Dictionary<string, CarUpgrade>  carUpgradesByID;
        private Dictionary<string, CarBoost>    carBoostsByID;

        /// <summary>
        /// The car which is unlocked by default.
        /// </summary>
        public AdvancedCar DefaultUnlockedCar;
        /// <summary>
        /// Determines whether to use TestCarPrefab instead of the car in the garage.
        /// </summary>
        public bool ForceUseTestCar;
        /// <summary>
        /// The car uncustomized car prefab to use when "ForceUseTestCar" is set.
        /// Helpful for tests.
        /// </summary>
        public AdvancedCar TestCarPrefab;

        /// <summary>
        /// The price of a car slot in VC.
        /// </summary>
        public int CarSlotPriceVC = 250;
        /// <summary>
        /// The price of a car slot in coins.
        /// </summary>
        public int CarSlotPriceCoins = 10000;

        /// <summary>
        /// The maximum amont of boosts a player can use at the same time.
        /// </summary>
        public int MaxBoostSlots = 3;

        /// <summary>
        /// Determines whether to use both currencies (VC AND coins) to make purchases.
        /// </summary>
        public bool UseDualCurrency = true;

        /// <summary>
        /// The message box content that is shown when the player attempts to buy a car slot.
        /// </summary>
        public BuyCarMessageBoxContent BuyCarMessageBoxContent;

        #endregion
        #region Properties

        /// <summary>
        /// All of the player's unlocked/locked car slots.
        /// </summary>
        public List<CarSlot> CarSlots { get; protected set; }
        /// <summary>
        /// The amount of available car slots.
        /// </summary>
        public int MaxCarSlots { get; private set; }
        /// <summary>
        /// The amount of default unlocked car slots.
        /// </summary>
        public int DefaultUnlockedCarSlots { get; private set; }
        /// <summary>
        /// The player's currently selected car.
        /// </summary>
        public CarSlot SelectedCarSlot { get { return this.CarSlots[GetSelectedCarSlotID() - 1]; } }
        /// <summary>
        /// The player's boost storage.
        /// </summary>
        public CarBoostStorage BoostStorage { get; private set; }
        /// <summary>
        /// The car layer.
        /// </summary>
        public int VehicleLayer { get; private set; }

        #endregion
        #region Methods

        protected override void AwakeManager()
        {
            this.VehicleLayer = LayerMask.NameToLayer("Vehicles");

            // ShopManager must already be awake here, since its product database sets the slot
            // cap.
            ShopManager shopMgr = Manager<ShopManager>.Instance;
            // There is one car slot per shop product, so adding a product adds a slot on the next
            // load.
            this.MaxCarSlots = shopMgr.ProductDatabase.Products.Count;
            // The default equals the cap, so LoadCarSlots grows the saved count up to the product
            // count.
            this.DefaultUnlockedCarSlots = this.MaxCarSlots;
            Debug.Log ("Max car slots: " + this.MaxCarSlots);
        
            // LoadCarSlots runs last. It may create slots, which writes the stored count and the
            // selection.
            this.LoadCars();
            this.LoadCarUpgrades();
            this.LoadCarBoosts();
            this.LoadCarSlots();
        }

        private void LoadCars()
        {
            this.carPrefabsByID = new Dictionary<string, AdvancedCar>();
            // Add throws on a duplicate car ID.
            foreach (AdvancedCar car in this.CarDatabase.Cars)
                this.carPrefabsByID.Add(car.ID, car);
        }

        private void LoadCarUpgrades()
        {
            this.carUpgradesByID = new Dictionary<string, CarUpgrade>();
            // Add throws if an ID repeats within or across the five arrays, since they all share
            // one dictionary.
            foreach (CarUpgrade upgrade in this.CarUpgradeDatabase.Armor)
                this.carUpgradesByID.Add(upgrade.ID, upgrade);
            foreach (CarUpgrade upgrade in this.CarUpgradeDatabase.Brakes)
            this.carUpgradesByID.Add(upgrade.ID, upgrade);
            foreach (CarUpgrade upgrade in this.CarUpgradeDatabase.Engine)
                this.carUpgradesByID.Add(upgrade.ID, upgrade);
            foreach (CarUpgrade upgrade in this.CarUpgradeDatabase.Skins)
                this.carUpgradesByID.Add(upgrade.ID, upgrade);
            foreach (CarUpgrade upgrade in this.CarUpgradeDatabase.Wheels)
                this.carUpgradesByID.Add(upgrade.ID, upgrade);
        }

        private void LoadCarBoosts()
        {
            this.carBoostsByID = new Dictionary<string, CarBoost>();
            // The indexer lets a later boost with the same ID replace an earlier one instead of
            // throwing.
            foreach (CarBoost boost in this.CarBoostDatabase.Boosts)
                this.carBoostsByID[boost.ID] = boost;
            this.BoostStorage = new CarBoostStorage(this.GetCarBoostStorageKey());
            this.BoostStorage.LoadFromPlayerPrefs();
        }

        private void LoadCarSlots()
        {
            this.CarSlots = new List<CarSlot>();
            int totalUnlockedCarSlots = this.GetCarSlotsUnlocked();
            // Grows the saved slots when products were added. Example: 3 saved slots and 5
            // products give diff 2, creating slots 4 and 5.
            if (totalUnlockedCarSlots < this.DefaultUnlockedCarSlots)
            {
                // Number of new car slots that need to be created:
                int diff = this.DefaultUnlockedCarSlots - totalUnlockedCarSlots;
                Debug.Log("Found new car(s). Assigning " + diff + " more CarSlot(s).");
                // Each CreateCarSlot call raises the stored count by one and returns null at the
                // cap.
                for (int i = 0; i < diff; i++)
                    this.CreateCarSlot();
                
                // After creating new car slots, select the first one.
                this.SetSelectedCarSlot(1);
                // Re-read because CreateCarSlot persisted the new count. The selection was reset
                // to slot 1 just above.
                totalUnlockedCarSlots = this.GetCarSlotsUnlocked();   
            }

            // CreateCarSlot also appended to this list. Clearing avoids duplicates, since every
            // slot is reloaded below.
            this.CarSlots.Clear();
            // Slot numbers are one-based, from 1 through the stored count.
            for(int i = 1; i <= totalUnlockedCarSlots; i++)
            {
                CarSlot carSlot = null;
                string keyCarSlotID = this.GetCarSlotKey(i);
                bool carSlotExists = PlayerPrefs.HasKey(keyCarSlotID);
                if (!carSlotExists)
                {
                    carSlot = new CarSlot(i, keyCarSlotID);
                    // Slot i takes Cars[i - 1]. Slots past the end of the car list stay without a
                    // car.
                    if (i <= this.CarDatabase.Cars.Count)
                        carSlot.Car = this.CarDatabase.Cars[i - 1];
                    // Only slot 1 starts unlocked.
                    carSlot.IsUnlocked = i == 1;
                    carSlot.SaveToPlayerPrefs();
                    Debug.LogWarning("Creating missing car slot. This should never happen.");
                }
                else
                {
                    carSlot = new CarSlot(i, keyCarSlotID);
                    carSlot.LoadFromPlayerPrefs();
                }
                        
                this.CarSlots.Add(carSlot);
            }

            Debug.Log ("Loaded " + this.CarSlots.Count + " car slot(s).");
        }

        /// <summary>
        /// Buys a car slot via buying confirmation message box.
        /// Uses dual currencies if specified.
        /// </summary>
        /// <param name="carSlot">The car slot to buy.</param>
        public void BuyCarSlot(CarSlot carSlot)
        {
            this.BuyCarSlot (carSlot, null);
        }
        
        /// <summary>
        /// Buys a car slot via buying confirmation message box.
        /// Uses dual currencies if specified. Calls the specified action with the parameter being a boolean indicating success.
        /// </summary>
        /// <param name="carSlot">The car slot to buy.</param>
        /// <param name="wasSuccessful">Called when the purchase transaction has been finished. Boolean is true when the car slot could be bought.</param>
        public void BuyCarSlot(CarSlot carSlot, Action<bool> wasSuccessful)
        {
            // With dual currency the player picks coins or VC in the box. Otherwise VC is always
            // used.
            if (this.UseDualCurrency)
            {   
                BuyCarMessageBoxContent c = MessageBox.Show<BuyCarMessageBoxContent>(this.BuyCarMessageBoxContent);
                c.SetCarSlot(carSlot);
                // wasSuccessful is passed only into these handlers, so it is not called unless one
                // of the buttons is clicked.
                c.OnBuyWithCoinsClicked += () => { this.BuyCarSlot(carSlot, CurrencyType.Dollars, wasSuccessful); };
                c.OnBuyWithVCClicked += () => { this.BuyCarSlot(carSlot, CurrencyType.VC, wasSuccessful); };
            }
            else
            {
                this.BuyCarSlot(carSlot, CurrencyType.VC, wasSuccessful);
            }
        }

        /// <summary>
        /// Buys a car slot for the specified currency type
        /// after the purchase has been confirmed.
        /// </summary>
        /// <param name="carSlot">The car slot to buy.</param>
        /// <param name="currencyType">The currency to buy the car slot with.</param>
        public void BuyCarSlot(CarSlot carSlot, CurrencyType currencyType)
        {
            this.BuyCarSlot (carSlot, currencyType, null);
        }

        /// <summary>
        /// Buys a car slot for the specified currency type
        /// after the purchase has been confirmed.
        /// Calls the specified action with the parameter being a boolean indicating success.
        /// </summary>
        /// <param name="carSlot">The car slot to buy.</param>
        /// <param name="currencyType">The currency to buy the car slot with.</param>
        /// <param name="wasSuccessful">Called when the purchase transaction has been finished. Boolean is true when the car slot could be bought.</param>
        public void BuyCarSlot(CarSlot carSlot, CurrencyType currencyType, Action<bool> wasSuccessful)
        {
            ShopProduct shopProduct = this.GetCarShopProduct(carSlot);
            // A missing product reports failure at once, without any dialog.
            if (shopProduct == null)
            {
                Debug.LogWarning("Can't purchase CarSlot \"" + carSlot + "\" because the ShopProduct for its car with ID \"" + (carSlot != null && carSlot.Car != null ? carSlot.Car.ID : "null") + "\" could not be found.");
                if (wasSuccessful != null)
                    wasSuccessful(false);
                return;
            }

            int             price = shopProduct.GetPrice(currencyType);
            PlayerProfile     pp = PlayerProfile.Instance;
            bool     canAfford = pp.CanAfford(price, currencyType);
            
            // Failure is reported before the insufficient-currency box is shown.
            if (!canAfford)
            {   
                if (wasSuccessful != null)
                    wasSuccessful(false);

                MessageBox.ShowInsufficientCurrency(currencyType);
            }
            else
            {
                BuyConfirmationMessageBoxContent c = MessageBox.ShowPurchaseConfirmation(currencyType, price);
                // Success is reported only on Yes. Declining never calls wasSuccessful.
                c.OnYesClicked += 
                (delegate
                    {
                        // Currency is deducted and the profile saved before the slot is unlocked
                        // and saved.
                        pp.DeductCurrency (price, currencyType);
                        pp.Save ();
            
                        carSlot.IsUnlocked = true;
                        carSlot.SaveToPlayerPrefs();

                        if (wasSuccessful != null)
                            wasSuccessful(true);
                    });
            }
        }
        
        /// <summary>
        /// Returns the ShopProduct for the specified car slot.
        /// </summary>
        /// <param name="carSlot">The car slot to search for.</param>
        /// <returns>A ShopProduct.</returns>
        public ShopProduct GetCarShopProduct(CarSlot carSlot)
        {
            if (carSlot == null || carSlot.Car == null)
                return null;
            else
                return this.GetCarShopProduct(carSlot.Car.ID);
        }
        
        /// <summary>
        /// Returns the ShopProduct for the car with the specified ID.
        /// </summary>
        /// <param name="ID">The car ID to search for.</param>
        /// <returns>A ShopProduct.</returns>
        public ShopProduct GetCarShopProduct(string ID)
        {
            ShopManager shopMgr = Manager<ShopManager>.Instance;
            // Products are looked up by car ID, so each car's product must carry the same ID.
            return shopMgr.GetProductByID(ID);
        }
        
        public AdvancedCar GetCarPrefabByID(string carID)
        {
            // Unlike the upgrade and boost lookups, a missing car is logged.
            if (!this.carPrefabsByID.ContainsKey(carID))
            {
                Debug.LogWarning("Unable to find car with ID \"" + carID + "\".");
                return null;
            }

            return this.carPrefabsByID[carID];
        }

        public CarUpgrade GetCarUpgradeByID(string upgradeID)
        {
            if (!this.carUpgradesByID.ContainsKey(upgradeID))
                return null;

            return this.carUpgradesByID[upgradeID];
        }

        public CarBoost GetCarBoostByID(string boostID)
        {
            if (!this.carBoostsByID.ContainsKey(boostID))
                return null;
            
            return this.carBoostsByID[boostID];
        }

        private string GetCarBoostStorageKey()
        {
            // Yields "GARAGE_CARBOOSTSTORAGE".
            return ppKeySegGarage + "_" + ppKeySegCarBoostStorage;
        }

        /// <summary>
        /// Returns the CarSlot at the specified slot number (one based).
        /// </summary>
        /// <param name="slotNumber">The (one-based) index to search for.</param>
        /// <returns>A car slot.</returns>
        public CarSlot GetCarSlot(int slotNumber)
        {
            int index = slotNumber - 1;
            // Out-of-range numbers, including 0, return null rather than throwing.
            if (index < 0 || index > this.CarSlots.Count - 1)
                return null;
            else
                return this.CarSlots[index];
        }

        /// <summary>
        /// Returns the PlayerPrefs key for the car slot at the given index (one-based).
        /// </summary>
        /// <param name="slotNumber">The (one-based) index to search for.</param>
        /// <returns>A PlayerPrefs key.</returns>
        private string GetCarSlotKey(int slotNumber)
        {
            // Example: slot 2 gives "GARAGE_CARSLOT_ID_2".
            return ppKeySegGarage + "_" + ppKeySegCarSlotID + "_" + slotNumber;
        }

        private int GetCarSlotsUnlocked()
        {
            // PlayerPrefs.GetInt returns 0 for a missing key, so a first run reads 0 slots.
            return PlayerPrefs.GetInt(ppKeySegGarage + "_" + ppKeySegCarSlotsUnlocked);
        }

        private void SetCarSlotsUnlocked(int slots)
        {
            PlayerPrefs.SetInt(ppKeySegGarage + "_" + ppKeySegCarSlotsUnlocked, slots);
        }

        /// <summary>
        /// Determines the ID of the player's currently selected car. The ID is one-based.
        /// </summary>
        /// <returns>A car ID.</returns>
        private int GetSelectedCarSlotID()
        {
            // Returns 0 when nothing has been stored. SelectedCarSlot subtracts one from this
            // value, so a selection must be stored before that property is read.
            return PlayerPrefs.GetInt(ppKeySegGarage + "_" + ppKeySegCarSlotIDSelected);
        }

        /// <summary>
        /// Makes the specified car slot active.
        /// </summary>
        /// <param name="carSlot">The car slot to select.</param>
        public void SetSelectedCarSlot(CarSlot carSlot)
        {
            this.SetSelectedCarSlot(carSlot.SlotNumber);
        }

        /// <summary>
        /// Makes the car slot with the specified slot number (one-based) active.
        /// </summary>
        /// <param name="slotNumber">The (one-based) slot number to select.</param>
        public void SetSelectedCarSlot(int slotNumber)
        {
            // Only stores the number. It is not checked against CarSlots.
            PlayerPrefs.SetInt(ppKeySegGarage + "_" + ppKeySegCarSlotIDSelected, slotNumber);
        }

        /// <summary>
        /// Creates a CarSlot and increases the total amount of unlocked car slots.
        /// </summary>
        /// <returns>A car slot.</returns>
        public CarSlot CreateCarSlot()
        {
            int slotsUnlocked = this.GetCarSlotsUnlocked();
            int nextSlotUnlocked = slotsUnlocked + 1;
            // Example: with 5 products and 5 saved slots, the next number would be 6, so the slot
            // is refused.
            if (nextSlotUnlocked > this.MaxCarSlots)
            {
                Debug.LogWarning("Tried to create a CarSlot but the cap (" + this.MaxCarSlots + ") has already been reached.");
                return null;
            }
            else
            {
                Debug.Log("Increasing unlocked car slots from " + slotsUnlocked + " to " + nextSlotUnlocked + ".");
                // The count is persisted before the slot itself, and the new count becomes the
                // slot key's suffix.
                this.SetCarSlotsUnlocked(nextSlotUnlocked);

                // Create a new car slot after increasing the total unlocked slots
                string key = this.GetCarSlotKey(nextSlotUnlocked);
                CarSlot result = new CarSlot(nextSlotUnlocked, key);

                // Automatically assign a new car to the slot, if available:
                int index = result.SlotNumber - 1;
                // Only index 0 is unlocked here, so later slots that have a car need a purchase.
                // Slots past the car list are saved with no car.
                if (index <= this.CarDatabase.Cars.Count - 1)
                {
                    AdvancedCar newCar = this.CarDatabase.Cars[index];
                    result.Car = newCar;
        
                    // Determine whether the car should be unlocked
                    // or whether the player needs to make a purchase:
                    result.IsUnlocked = index == 0;
                }
                
                // The slot is also appended to CarSlots, which must already exist.
                result.SaveToPlayerPrefs();
                
                // Store the new car slot in the list:
                this.CarSlots.Add(result);
                
                return result;
            }
        }

        /// <summary>
        /// Spawns a car at the specified position and rotation.
        /// </summary>
        /// <param name="car">The car to spawn.</param>
        /// <param name="spawnPoint">SpawnPoint transform specifying where to spawn the car.</param>
        public AdvancedCar SpawnCar(AdvancedCar car, Transform spawnPoint)
        {
            AdvancedCar spawnedCar = Instantiate(car, spawnPoint.position, spawnPoint.rotation) as AdvancedCar;
            return spawnedCar;
        }

        /// <summary>
        /// Spawns a car at the specified transform with the given upgrade levels applied.
        /// </summary>
        /// <param name="car">The car to spawn.</param>
        /// <param name="spawnPoint">SpawnPoint transform specifying where to spawn the car.</param>
        /// <param name="upgradeLevels">The upgrade level collection to apply to the car.</param>
        public AdvancedCar SpawnCar(AdvancedCar car, Transform spawnPoint, UpgradeLevels upgradeLevels)
        {
            AdvancedCar spawnedCar = this.SpawnCar (car, spawnPoint);
            Transform playerTransform = AwesomeCore.GetTransform (CoreTransforms.Player);
            // The spawned car is parented under the core Player transform.
            spawnedCar.transform.parent = playerTransform;
            // The given levels are added to the car's own configured levels, and the sum is then
            // applied.
            CarConfigurator configurator = spawnedCar.Configurator;
            // Add the upgrade levels to the car's configuration:
            configurator.UpgradeLevels += upgradeLevels;
            configurator.ApplyUpgrades ();
            return spawnedCar;
        }

        /// <summary>
        /// Spawns the player's currently selected car.
        /// </summary>
        public AdvancedCar SpawnPlayerCar(Transform spawnPoint)
        {
            AdvancedCar carPrefab = null;
            // ForceUseTestCar always wins. Otherwise TestCarPrefab only serves as a fallback for a
            // slot without a car.
            if (this.ForceUseTestCar)
                carPrefab = this.TestCarPrefab;
            else
            {
                carPrefab = this.SelectedCarSlot.Car;
                if (carPrefab == null)
                    carPrefab = this.TestCarPrefab;
            }

            if (carPrefab == null)
            {
                Debug.LogWarning("Unable to spawn player car. No suitable prefab found.");
                return null;
            }

            // Upgrades come from the selected slot and are applied during the spawn, before boosts
            // and skins.
            UpgradeLevels upgradeLevels = this.SelectedCarSlot.CalculateCombinedUpgradeLevels();
            AdvancedCar spawnedCar = this.SpawnCar(carPrefab, spawnPoint, upgradeLevels);
            
            // Apply boost, if any is installed:
            for(int i = 0; i < this.BoostStorage.MaxSlots; i++)
            {
                // Empty boost slots return null and are skipped.
                CarBoost boost = this.BoostStorage.GetBoost(i);
                if (boost == null)
                    continue;
    
                // The cast yields null when the spawned car is not a DerbyCar.
                boost.ApplyToCar (spawnedCar as DerbyCar);
                Debug.Log ("Applied boost to player: " + boost.Name);
            }
            
            // Apply the player's previously selected body skin:
            CarUpgrade bodySkin = this.SelectedCarSlot.SelectedBodySkin;
            // A missing skin only logs a warning. The car is still returned.
            if (bodySkin != null)
                spawnedCar.VehicleVisuals.SetBodySkin(bodySkin.Skin);
            else
                Debug.LogWarning("Unable to find body skin for the player car.");
    
            // Apply the player's previously selected wheels skin:
            CarUpgrade wheelsSkin = this.SelectedCarSlot.SelectedWheelsSkin;
            if (wheelsSkin != null)
                spawnedCar.VehicleVisuals.SetWheelSkin(wheelsSkin.Skin);
            else
                Debug.LogWarning("Unable to find wheels skin for the player car.");
    
            return spawnedCar;
        }
        #endregion
    }
}
