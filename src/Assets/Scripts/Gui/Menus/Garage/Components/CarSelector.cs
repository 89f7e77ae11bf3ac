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
    public global::RenviRel.Gui.Menus.Garage.Components.CarDisplay CarDisplay;
    public global::RenviRel.Gui.Menus.Garage.Components.CarStatsDisplay CarStatsDisplay;
    public global::RenviRel.Gui.Menus.Garage.Components.CarUpgradeSelector CarUpgradeSelector;
    public global::UnityEngine.TextMesh TextCarName;
    public global::AwesomeEngine.Gui.Components.Button ButtonPrevious;
    public global::AwesomeEngine.Gui.Components.Button ButtonNext;
    private global::RenviRel.Management.CarManagement.CarSlot carSlot;

    public global::AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.AdvancedCar SpawnedCar
    {
      get
      {
        return this.CarDisplay.SpawnedCar;
      }
    }

    public global::RenviRel.Management.CarManagement.CarSlot CarSlot
    {
      get
      {
        return this.carSlot;
      }
      set
      {
        this.SetCarSlot(value);
      }
    }

    private void Awake()
    {
      this.ButtonPrevious.RapidFireWhenHeld = true;
      this.ButtonNext.RapidFireWhenHeld = true;
    }

    public void SetCarSlot(global::RenviRel.Management.CarManagement.CarSlot carSlot)
    {
      this.carSlot = carSlot;
      int slotIndex = carSlot.SlotNumber - 1;
      this.ButtonPrevious.gameObject.SetActive(slotIndex > 0);
      this.ButtonNext.gameObject.SetActive(slotIndex < AwesomeEngine.Core.Managers.Manager<global::RenviRel.Management.GarageManager>.Instance.CarSlots.Count - 1);
      AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.AdvancedCar car = this.CarSlot.Car;
      this.CarDisplay.SpawnCar(car);
      this.ResetBodySkin();
      this.TextCarName.text = this.SpawnedCar.name;
    }

    private void UnlockCarSlot(global::RenviRel.Management.CarManagement.CarSlot carSlot)
    {
      global::RenviRel.Shop.ShopManager shopManager = AwesomeEngine.Core.Managers.Manager<global::RenviRel.Shop.ShopManager>.Instance;
      global::RenviRel.Shop.ShopProduct productById = shopManager.GetProductByID(carSlot.Car.ID);
      if ((Object) productById == (Object) null)
        return;
      if (!shopManager.CanPlayerAfford(productById, global::RenviRel.Shop.CurrencyType.Dollars))
      {
        global::RenviRel.Gui.MessageBox.MessageBox.ShowInsufficientCurrency(global::RenviRel.Shop.CurrencyType.Dollars);
      }
      else
      {
        global::RenviRel.Gui.Menus.MessageBox.Contents.BuyConfirmationMessageBoxContent confirmationMessageBoxContent = global::RenviRel.Gui.MessageBox.MessageBox.ShowPurchaseConfirmation(global::RenviRel.Shop.CurrencyType.Dollars, productById.PriceDollars);
        confirmationMessageBoxContent.OnYesClicked += (global::RenviRel.Gui.Menus.MessageBox.Contents.MessageBoxContent.ButtonClickedHandler) (() =>
        {
          carSlot.IsUnlocked = true;
          carSlot.SaveToPlayerPrefs();
        });
      }
    }

    private void SetCarEnabled(global::AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.AdvancedCar car, bool enabled)
    {
      car.gameObject.SetActive(enabled);
    }

    public global::AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Components.AdvancedCarVisuals GetCarVisuals()
    {
      if (!this.SpawnedCar)
        return null;
      return this.SpawnedCar.VehicleVisuals;
    }

    public void ResetBodySkin()
    {
      if (!((Object) this.SpawnedCar != (Object) null))
        return;
      global::RenviRel.Management.CarManagement.Upgrading.CarUpgrade selectedBodySkin = this.CarSlot.SelectedBodySkin;
      if ((Object) selectedBodySkin != (Object) null)
        this.SpawnedCar.VehicleVisuals.SetBodySkin(selectedBodySkin.Skin);
      global::RenviRel.Management.CarManagement.Upgrading.CarUpgrade selectedWheelsSkin = this.CarSlot.SelectedWheelsSkin;
      if (!((Object) selectedWheelsSkin != (Object) null))
        return;
      this.SpawnedCar.VehicleVisuals.SetWheelSkin(selectedWheelsSkin.Skin);
    }
  }
}
