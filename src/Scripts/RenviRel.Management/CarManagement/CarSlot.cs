/*
 * Holds one garage slot: its unlocked flag, the car prefab in it, the upgrades owned for it and
 * the selected body and wheel skins, all saved to PlayerPrefs under keys built from
 * PlayerPrefsKey. Assigning a car through SetCar wipes the slot, buys the car's default skins at
 * no charge through the ShopManager under this slot's ShopID, and selects them. Selecting a skin
 * adds it to the owned upgrades if it is missing, so a selected skin is always saved among the
 * upgrades. Loading turns the stored IDs back into objects through the GarageManager.
 * CalculateCombinedUpgradeLevels sums the levels of the upgrades that are available and, for
 * skins, currently selected.
 */
using System.Collections.Generic;
using UnityEngine;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Configurating;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Components;
using RenviRel.Cars.DerbyCar.Components;
using RenviRel.Management.CarManagement.Upgrading;
using RenviRel.Shop;

namespace RenviRel.Management.CarManagement
{
    public class CarSlot
    {
        private const string ppKeySegUpgradeCount = "UPGRADECOUNT";
        private const string ppKeySegUpgradeEntry = "UPGRADE";
        private const string ppKeySegSlotNumber = "SLOTNUMBER";
        private const string ppKeySegUnlocked = "UNLOCKED";
        private const string ppKeySegCarID = "CARID";
        private const string ppKeySegSelectedBodySkin = "SELECTEDBODYSKIN";
        private const string ppKeySegSelectedWheelsSkin = "SELECTEDWHEELSSKIN";

        public string PlayerPrefsKey;

        private AdvancedCar car;
        private CarUpgrade selectedBodySkin;
        private CarUpgrade selectedWheelsSkin;

        public int SlotNumber;
        public AdvancedCar Car
        {
            get
            {
                return car;
            }
            set
            {
                SetCar(value);
            }
        }
        public bool IsUnlocked { get; set; }
        public CarUpgrade SelectedBodySkin
        {
            get
            {
                return selectedBodySkin;
            }
            set
            {
                SetSelectedBodySkin(value);
            }
        }

        public CarUpgrade SelectedWheelsSkin
        {
            get
            {
                return selectedWheelsSkin;
            }
            set
            {
                SetSelectedWheelsSkin(value);
            }
        }

        public string ShopID { get; private set; }

        /// <summary>
        /// Upgrades keeps the order used for saving, since each entry is stored under its index;
        /// hashedUpgrades mirrors it for quick HasUpgrade checks, and AddUpgrade and Clear keep
        /// both in step.
        /// </summary>
        public List<CarUpgrade> Upgrades = new List<CarUpgrade>();
        private HashSet<CarUpgrade> hashedUpgrades = new HashSet<CarUpgrade>();

        public CarSlot(int slotNumber, string PlayerPrefsKey)
        {
            SlotNumber = slotNumber;
            this.PlayerPrefsKey = PlayerPrefsKey;
            // Each slot gets its own shop scope, so slot 3 uses "CARSLOT3" and purchases are
            // tracked per slot.
            ShopID = "CARSLOT" + slotNumber;
        }

        public void SaveToPlayerPrefs()
        {
            // The marker key is what LoadFromPlayerPrefs checks before it reads anything else.
            PlayerPrefs.SetInt(PlayerPrefsKey, 1);

            PlayerPrefs.SetInt(GetPPKeyIsUnlocked(), IsUnlocked ? 1 : 0);
            if (Car != null)
                PlayerPrefs.SetString(GetPPKeyCarID(), Car.ID);

            SaveUpgrades();

            if(SelectedBodySkin != null)
                PlayerPrefs.SetString(GetPPKeySelectedBodySkin(), SelectedBodySkin.ID);

            if(SelectedWheelsSkin != null)
                PlayerPrefs.SetString(GetPPKeySelectedWheelsSkin(), SelectedWheelsSkin.ID);
                        
        }

        private void SaveUpgrades()
        {
            // The count is saved so LoadUpgrades knows how many indexed entries to read back.
            PlayerPrefs.SetInt(GetPPKeyUpgradeCount(), Upgrades.Count);

            for (int i = 0; i < Upgrades.Count; i++)
            {
                CarUpgrade upgrade = Upgrades[i];
                string ppKeyEntry = GetPPKeyUpgradeEntry(i);
                PlayerPrefs.SetString(ppKeyEntry, upgrade.ID);
            }
        }

        public void LoadFromPlayerPrefs()
        {
            if (!PlayerPrefs.HasKey(PlayerPrefsKey))
            {
                Debug.LogWarning("Trying to load CarSlot with key " + PlayerPrefsKey + " but no CarSlot was found.");
                return;
            }
            
            GarageManager manager = Manager<GarageManager>.Instance;

            IsUnlocked = PlayerPrefs.GetInt(GetPPKeyIsUnlocked()) == 1;

            string carID = PlayerPrefs.GetString(GetPPKeyCarID());
            // Assigns the field rather than the Car property, so loading skips SetCar, with its
            // Clear and its no-charge default purchases.
            car = manager.GetCarPrefabByID(carID);
            
            // Upgrades load before the skins so the skin setters find them already owned and don't
            // add them a second time.
            LoadUpgrades();
            
            string bodySkinID = PlayerPrefs.GetString(GetPPKeySelectedBodySkin());
            SelectedBodySkin = manager.GetCarUpgradeByID(bodySkinID);
            
            string wheelsSkinID = PlayerPrefs.GetString(GetPPKeySelectedWheelsSkin());
            SelectedWheelsSkin = manager.GetCarUpgradeByID(wheelsSkinID);
        }

        private void LoadUpgrades()
        {
            int upgradeCount = PlayerPrefs.GetInt(GetPPKeyUpgradeCount());
            Upgrades = new List<CarUpgrade>(upgradeCount);
            // Clearing the set keeps it matching the freshly created list.
            hashedUpgrades.Clear();
            GarageManager manager = Manager<GarageManager>.Instance;
            ShopManager shopManager = Manager<ShopManager>.Instance;

            for (int i = 0; i < upgradeCount; i++)
            {
                string ppKeyEntry = GetPPKeyUpgradeEntry(i);
                string upgradeID = PlayerPrefs.GetString(ppKeyEntry);

                CarUpgrade upgrade = manager.GetCarUpgradeByID(upgradeID);
                AddUpgrade(upgrade);

                shopManager.GetPurchaseInformation(upgrade, ShopID);
            }
        }

        public void Clear()
        {
            Upgrades.Clear();
            hashedUpgrades.Clear();
            car = null;
            selectedBodySkin = null;
            selectedWheelsSkin = null;
        }

        public bool HasUpgrade(CarUpgrade upgrade)
        {
            return hashedUpgrades.Contains(upgrade);
        }

        /// <summary>
        /// No duplicate check is made here; EnsureHasUpgrade is the path that adds an upgrade only
        /// when it is missing.
        /// </summary>
        public void AddUpgrade(CarUpgrade upgrade)
        {
            Upgrades.Add(upgrade);
            hashedUpgrades.Add(upgrade);
        }

        public void SetSelectedBodySkin(CarUpgrade skinUpgrade)
        {
            EnsureHasUpgrade(skinUpgrade);
            selectedBodySkin = skinUpgrade;
        }

        public void SetSelectedWheelsSkin(CarUpgrade skinUpgrade)
        {
            EnsureHasUpgrade(skinUpgrade);
            selectedWheelsSkin = skinUpgrade;
        }

        private void EnsureHasUpgrade(CarUpgrade upgrade)
        {
            // A null skin becomes the selection without touching the upgrades.
            if (upgrade != null && !HasUpgrade(upgrade))
                AddUpgrade(upgrade);
        }

        public void SetCar(AdvancedCar car)
        {
            // Clear drops the previous car's upgrades and skins before the new defaults are added.
            Clear();

            this.car = car;
            // The car must be non-null and carry a DerbyCarVisuals component, which supplies the
            // default body and wheel upgrades.
            DerbyCarVisuals derbyCarVisuals = car.GetComponent<DerbyCarVisuals>();
            CarUpgrade bodySkinUpgrade = derbyCarVisuals.DefaultBodyUpgrade;
            CarUpgrade wheelSkinUpgrade = derbyCarVisuals.DefaultWheelsUpgrade;

            Manager<ShopManager>.Instance.PurchaseNoCharge(bodySkinUpgrade, ShopID, true);
            Manager<ShopManager>.Instance.PurchaseNoCharge(wheelSkinUpgrade, ShopID, true);

            // Going through the properties adds both defaults to Upgrades through
            // EnsureHasUpgrade.
            SelectedBodySkin = bodySkinUpgrade;
            SelectedWheelsSkin = wheelSkinUpgrade;
        }

        /// <summary>
        /// Example: an available engine upgrade with no skin, a selected red body skin and an
        /// unselected blue body skin give the engine's levels plus the red skin's levels.
        /// </summary>
        public UpgradeLevels CalculateCombinedUpgradeLevels()
        {
            UpgradeLevels total = new UpgradeLevels();
            ShopManager shopManager = Manager<ShopManager>.Instance;
            for (int i = 0; i < Upgrades.Count; i++)
            {
                CarUpgrade upgrade = Upgrades[i];
                Material skin = upgrade.Skin;

                // An upgrade the shop reports as not available for this slot adds nothing.
                if (!shopManager.IsAvailable(upgrade, ShopID))
                    continue;
                
                // Both selected skins are dereferenced whenever an available upgrade has a skin,
                // so both must be set by then.
                bool isActive = skin != null && (skin == selectedBodySkin.Skin || skin == selectedWheelsSkin.Skin);
                if (isActive || (skin == null))
                {
                    total += upgrade.Levels;
                }
            }
            return total;
        }




        private string GetPPKeySlotNumber()
        {
            return GetPPKey(ppKeySegSlotNumber);
        }
        
        private string GetPPKeyUpgradeCount()
        {
            return GetPPKey(ppKeySegUpgradeCount);
        }

        private string GetPPKeyUpgradeEntry(int entryNumber)
        {
            return GetPPKey(ppKeySegUpgradeEntry + "_" + entryNumber.ToString());
        }

        private string GetPPKeyCarID()
        {
            return GetPPKey(ppKeySegCarID);
        }

        private string GetPPKeyIsUnlocked()
        {
            return GetPPKey(ppKeySegUnlocked);
        }

        private string GetPPKeySelectedBodySkin()
        {
            return GetPPKey(ppKeySegSelectedBodySkin);
        }

        private string GetPPKeySelectedWheelsSkin()
        {
            return GetPPKey(ppKeySegSelectedWheelsSkin);
        }

        private string GetPPKey(string segment)
        {
            return PlayerPrefsKey + "_" + segment;
        }

        public override string ToString()
        {
            // Only the body skin is reported among the selections.
            return string.Format("[CarSlot] Car: {0}, upgrades: {1}, selected skin: {2}",
                Car != null ? Car.name : "null",
                Upgrades != null ? Upgrades.Count : 0,
                SelectedBodySkin != null ? SelectedBodySkin.Name : "null");
        }
    }
}
