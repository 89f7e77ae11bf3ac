using RenviRel.Management;
using RenviRel.Management.CarManagement;
using RenviRel.Management.CarManagement.Upgrading;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Props.Vehicles.Cars;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Components;
using UnityEngine;


namespace RenviRel.Gui.Menus.Garage.Components
{
  public class CarSlotBox : MonoBehaviour
  {
    private int carSlotNumber;
    public TextMesh TextHeader;
    public global::RenviRel.Gui.Menus.Garage.Components.CarDisplay CarDisplay;
    public global::RenviRel.Gui.Menus.Garage.Components.CarStatsDisplay CarStatsDisplay;
    public global::AwesomeEngine.Gui.Components.Button ButtonBuy;
    public global::AwesomeEngine.Gui.Components.Button ButtonSelect;
    public global::UnityEngine.SpriteRenderer SpriteRendererBackground;
    public global::UnityEngine.SpriteRenderer SpriteRendererPrice;

    public event CarSlotBox.ButtonClickedHandler OnUpgradeClicked;

    public event CarSlotBox.ButtonClickedHandler OnSelectClicked;

    public event CarSlotBox.ButtonClickedHandler OnBuyClicked;

    public global::RenviRel.Management.CarManagement.CarSlot CarSlot
    {
      get
      {
        global::RenviRel.Management.GarageManager instance = AwesomeEngine.Core.Managers.Manager<global::RenviRel.Management.GarageManager>.Instance;
        int index = this.carSlotNumber - 1;
        if (index < 0 || index > instance.CarSlots.Count - 1)
          return null;
        return instance.CarSlots[index];
      }
    }

    public global::UnityEngine.Bounds Bounds
    {
      get
      {
        return this.SpriteRendererBackground.bounds;
      }
    }

    private void Awake()
    {
      this.ButtonSelect.OnClicked += new GuiComponent.OnClickedHandler(this.OnButtonSelectClicked);
      this.ButtonBuy.OnClicked += new GuiComponent.OnClickedHandler(this.OnButtonBuyClicked);
    }

    private void OnButtonSelectClicked(global::AwesomeEngine.Gui.Components.GuiComponent sender)
    {
      if (this.OnSelectClicked == null)
        return;
      this.OnSelectClicked(this.carSlotNumber);
    }

    private void OnButtonUpgradeClicked(global::AwesomeEngine.Gui.Components.GuiComponent sender)
    {
      if (this.OnUpgradeClicked == null)
        return;
      this.OnUpgradeClicked(this.carSlotNumber);
    }

    private void OnButtonBuyClicked(global::AwesomeEngine.Gui.Components.GuiComponent sender)
    {
      if (this.OnBuyClicked == null)
        return;
      this.OnBuyClicked(this.carSlotNumber);
    }

    public void Refresh()
    {
      this.UpdateButtons();
      this.SpriteRendererPrice.gameObject.SetActive(this.CarSlot == null || !this.CarSlot.IsUnlocked);
      if (this.CarSlot != null)
      {
        if ((Object) this.CarSlot.Car != (Object) null)
        {
          this.TextHeader.text = this.CarSlot.Car.name;
          this.CarDisplay.SpawnCar(this.CarSlot);
          this.CarDisplay.ConfigureCamera();
          this.CarStatsDisplay.SetCarSlot(this.CarSlot);
        }
        else
          this.TextHeader.text = "Empty";
      }
      else
      {
        global::RenviRel.Management.GarageManager instance = AwesomeEngine.Core.Managers.Manager<global::RenviRel.Management.GarageManager>.Instance;
        global::AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.AdvancedCar spawnedCar = instance.CarDatabase.Cars[this.carSlotNumber - 1];
        this.CarDisplay.SpawnCar(spawnedCar);
        this.CarDisplay.ConfigureCamera();
        this.CarStatsDisplay.SetCar(spawnedCar);
        this.TextHeader.text = spawnedCar.name;
      }
    }

    public void SetCarSlot(int slotNumber)
    {
      this.carSlotNumber = slotNumber;
      this.Refresh();
    }

    public void UpdateButtons()
    {
      bool flag = this.CarSlot != null;
      this.ButtonBuy.gameObject.SetActive(!flag || !this.CarSlot.IsUnlocked);
      this.ButtonSelect.gameObject.SetActive(flag && this.CarSlot.IsUnlocked && this.OnSelectClicked != null);
    }

    public delegate void ButtonClickedHandler(int carSlotNumber);
  }
}
