/*
 * Shows one slot's car through a CarDisplay. Its previous/next buttons repeat while held and
 * appear only when a slot exists in that direction. Setting a slot respawns the car, reapplies the
 * slot's chosen body and wheel skins, and shows the spawned car's name. An unlock flow checks in
 * the shop whether the player can afford the car in dollars. It then asks for confirmation and, on
 * yes, marks the slot unlocked and saves it.
 */
using RenviRel.Management;
using RenviRel.Management.CarManagement;
using RenviRel.Management.CarManagement.Upgrading;
using RenviRel.Shop;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Menu;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Components;
using UnityEngine;


namespace RenviRel.Gui.Menus.Garage.Components
{
  public class CarSelector : MonoBehaviour
  {
    public CarDisplay CarDisplay;
    public CarStatsDisplay CarStatsDisplay;
    public CarUpgradeSelector CarUpgradeSelector;
    public TextMesh TextCarName;
    public Button ButtonPrevious;
    public Button ButtonNext;
    private CarSlot carSlot;

    public AdvancedCar SpawnedCar
    {
      get
      {
        return this.CarDisplay.SpawnedCar;
      }
    }

    public CarSlot CarSlot
    {
      get
      {
        return this.carSlot;
      }
      set
      {
        // Assigning the property runs the full refresh, including the respawn.
        this.SetCarSlot(value);
      }
    }

    private void Awake()
    {
      this.ButtonPrevious.RapidFireWhenHeld = true;
      this.ButtonNext.RapidFireWhenHeld = true;
    }

    public void SetCarSlot(CarSlot carSlot)
    {
      this.carSlot = carSlot;
      // Example with 3 slots: SlotNumber 1 (index 0) hides Previous, and SlotNumber 3 (index 2)
      // hides Next.
      int slotIndex = carSlot.SlotNumber - 1;
      this.ButtonPrevious.gameObject.SetActive(slotIndex > 0);
      this.ButtonNext.gameObject.SetActive(slotIndex < Manager<GarageManager>.Instance.CarSlots.Count - 1);
      AdvancedCar car = this.CarSlot.Car;
      this.CarDisplay.SpawnCar(car);
      // Runs after the spawn because skins are applied to the newly spawned instance.
      this.ResetBodySkin();
      // Matches the prefab name, because CarDisplay renames the clone.
      this.TextCarName.text = this.SpawnedCar.name;
    }

    private void UnlockCarSlot(CarSlot carSlot)
    {
      ShopManager shopManager = Manager<ShopManager>.Instance;
      ShopProduct product = shopManager.GetProductByID(carSlot.Car.ID);
      // A car with no matching shop product cannot be unlocked here, and no message is shown.
      if (product == null)
        return;
      if (!shopManager.CanPlayerAfford(product, CurrencyType.Dollars))
      {
        Gui.MessageBox.MessageBox.ShowInsufficientCurrency(CurrencyType.Dollars);
      }
      else
      {
        MessageBox.Contents.BuyConfirmationMessageBoxContent confirmationMessageBoxContent = Gui.MessageBox.MessageBox.ShowPurchaseConfirmation(CurrencyType.Dollars, product.PriceDollars);
        // The slot is unlocked and saved only when the player confirms; closing the box any other
        // way leaves it locked.
        confirmationMessageBoxContent.OnYesClicked += () =>
        {
          carSlot.IsUnlocked = true;
          carSlot.SaveToPlayerPrefs();
        };
      }
    }

    private void SetCarEnabled(AdvancedCar car, bool enabled)
    {
      car.gameObject.SetActive(enabled);
    }

    public AdvancedCarVisuals GetCarVisuals()
    {
      if (!this.SpawnedCar)
        return null;
      return this.SpawnedCar.VehicleVisuals;
    }

    public void ResetBodySkin()
    {
      // Each missing selection is skipped, so that part keeps the skin the prefab spawned with.
      if (this.SpawnedCar == null)
        return;
      CarUpgrade selectedBodySkin = this.CarSlot.SelectedBodySkin;
      if (selectedBodySkin != null)
        this.SpawnedCar.VehicleVisuals.SetBodySkin(selectedBodySkin.Skin);
      CarUpgrade selectedWheelsSkin = this.CarSlot.SelectedWheelsSkin;
      if (selectedWheelsSkin == null)
        return;
      this.SpawnedCar.VehicleVisuals.SetWheelSkin(selectedWheelsSkin.Skin);
    }
  }
}
