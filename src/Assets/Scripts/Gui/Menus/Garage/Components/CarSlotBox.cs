/*
 * Card for one garage slot, named by a 1-based slot number, showing a preview car, stats, a header
 * and buy/select buttons. The slot is looked up from GarageManager on every access and is null
 * when the number falls outside the slot list. In that case the card shows the car at the same
 * position in the car database, as something to buy. Button clicks are re-raised as events
 * carrying the slot number. The select button appears only for unlocked slots that have a
 * listener, so handlers should be attached before SetCarSlot or Refresh.
 */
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
    /// <summary>
    /// 1-based. The default of 0 maps to index -1, so CarSlot stays null until SetCarSlot is
    /// called.
    /// </summary>
    private int carSlotNumber;
    public TextMesh TextHeader;
    public CarDisplay CarDisplay;
    public CarStatsDisplay CarStatsDisplay;
    public Button ButtonBuy;
    public Button ButtonSelect;
    public SpriteRenderer SpriteRendererBackground;
    public SpriteRenderer SpriteRendererPrice;

    public event CarSlotBox.ButtonClickedHandler OnUpgradeClicked;

    public event CarSlotBox.ButtonClickedHandler OnSelectClicked;

    public event CarSlotBox.ButtonClickedHandler OnBuyClicked;

    public CarSlot CarSlot
    {
      get
      {
        GarageManager garageManager = Manager<GarageManager>.Instance;
        int index = this.carSlotNumber - 1;
        // Example with 3 slots: numbers 1 to 3 map to indexes 0 to 2, while 0 or 4 give null.
        if (index < 0 || index > garageManager.CarSlots.Count - 1)
          return null;
        return garageManager.CarSlots[index];
      }
    }

    public Bounds Bounds
    {
      get
      {
        return this.SpriteRendererBackground.bounds;
      }
    }

    private void Awake()
    {
      this.ButtonSelect.OnClicked += this.OnButtonSelectClicked;
      this.ButtonBuy.OnClicked += this.OnButtonBuyClicked;
    }

    private void OnButtonSelectClicked(GuiComponent sender)
    {
      if (this.OnSelectClicked == null)
        return;
      this.OnSelectClicked(this.carSlotNumber);
    }

    private void OnButtonUpgradeClicked(GuiComponent sender)
    {
      if (this.OnUpgradeClicked == null)
        return;
      this.OnUpgradeClicked(this.carSlotNumber);
    }

    private void OnButtonBuyClicked(GuiComponent sender)
    {
      if (this.OnBuyClicked == null)
        return;
      this.OnBuyClicked(this.carSlotNumber);
    }

    public void Refresh()
    {
      this.UpdateButtons();
      // The price sprite shows for a missing slot or a locked one.
      this.SpriteRendererPrice.gameObject.SetActive(this.CarSlot == null || !this.CarSlot.IsUnlocked);
      if (this.CarSlot != null)
      {
        if (this.CarSlot.Car != null)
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
        GarageManager garageManager = Manager<GarageManager>.Instance;
        // Fallback when the slot list is shorter than the slot number; the database must hold at
        // least carSlotNumber cars.
        AdvancedCar car = garageManager.CarDatabase.Cars[this.carSlotNumber - 1];
        this.CarDisplay.SpawnCar(car);
        this.CarDisplay.ConfigureCamera();
        this.CarStatsDisplay.SetCar(car);
        this.TextHeader.text = car.name;
      }
    }

    public void SetCarSlot(int slotNumber)
    {
      // Refresh re-reads everything from the new number, including button visibility.
      this.carSlotNumber = slotNumber;
      this.Refresh();
    }

    public void UpdateButtons()
    {
      bool hasCarSlot = this.CarSlot != null;
      this.ButtonBuy.gameObject.SetActive(!hasCarSlot || !this.CarSlot.IsUnlocked);
      // Tied to a subscriber so a card with nobody handling selection never offers a dead button.
      this.ButtonSelect.gameObject.SetActive(hasCarSlot && this.CarSlot.IsUnlocked && this.OnSelectClicked != null);
    }

    public delegate void ButtonClickedHandler(int carSlotNumber);
  }
}
