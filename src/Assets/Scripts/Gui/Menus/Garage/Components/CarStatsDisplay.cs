using RenviRel.Management.CarManagement;
using RenviRel.Management.CarManagement.Upgrading;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Configurating;
using UnityEngine;


namespace RenviRel.Gui.Menus.Garage.Components
{
  public class CarStatsDisplay : MonoBehaviour
  {
    public global::AwesomeEngine.Gui.Components.SegmentedBar BarHealth;
    public global::AwesomeEngine.Gui.Components.SegmentedBar BarSpeed;
    public global::AwesomeEngine.Gui.Components.SegmentedBar BarControl;
    public global::AwesomeEngine.Gui.Components.SegmentedBar BarBrakes;
    public global::UnityEngine.Sprite SpriteBarGreen;
    public global::UnityEngine.Sprite SpriteBarYellow;
    public global::UnityEngine.Sprite SpriteBarRed;
    private global::AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Configurating.UpgradeLevels upgradeLevels;

    private global::RenviRel.Management.CarManagement.CarSlot SelectedCarSlot { get; set; }

    private global::AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.AdvancedCar Car { get; set; }

    private void Awake()
    {
      this.SetBarsSprite(this.SpriteBarGreen);
    }

    private void OnCarSlotSelectionChanged(global::RenviRel.Management.CarManagement.CarSlot newCarSlot)
    {
      this.Reset();
    }

    private void SetBarsSprite(Sprite sprite)
    {
      this.BarHealth.Sprite = sprite;
      this.BarSpeed.Sprite = sprite;
      this.BarControl.Sprite = sprite;
      this.BarBrakes.Sprite = sprite;
    }

    public void Reset()
    {
      this.RecalculateUpgradeLevels();
      this.ResetBars();
    }

    public void ResetBars()
    {
      this.SetBarsSprite(this.SpriteBarGreen);
      this.BarHealth.Segments = this.upgradeLevels.Armor - 1;
      this.BarSpeed.Segments = this.upgradeLevels.Engine - 1;
      this.BarControl.Segments = this.upgradeLevels.Handling - 1;
      this.BarBrakes.Segments = this.upgradeLevels.Brakes - 1;
    }

    public void SetCarSlot(global::RenviRel.Management.CarManagement.CarSlot carSlot)
    {
      this.SelectedCarSlot = carSlot;
      if ((Object) carSlot.Car != (Object) null)
        this.Car = carSlot.Car;
      this.Reset();
    }

    public void SetCar(global::AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.AdvancedCar car)
    {
      this.Car = car;
      this.Reset();
    }

    public void ShowUpgradeEffects(global::RenviRel.Management.CarManagement.Upgrading.CarUpgrade carUpgrade)
    {
      global::AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Configurating.UpgradeLevels levels = this.upgradeLevels;
      if ((Object) carUpgrade.Skin != (Object) null)
      {
        global::RenviRel.Management.CarManagement.Upgrading.CarUpgrade currentSkin = null;
        switch (carUpgrade.SkinTarget)
        {
          case global::RenviRel.Management.CarManagement.CarSkinTarget.Body:
            currentSkin = this.SelectedCarSlot.SelectedBodySkin;
            break;
          case global::RenviRel.Management.CarManagement.CarSkinTarget.Wheels:
            currentSkin = this.SelectedCarSlot.SelectedWheelsSkin;
            break;
        }
        if ((Object) currentSkin != (Object) null && (Object) carUpgrade != (Object) currentSkin)
        {
          levels -= currentSkin.Levels;
          levels += carUpgrade.Levels;
        }
      }
      else
        levels += carUpgrade.Levels;
      this.ResetBars();
      this.ShowUpgradeEffects(this.BarHealth, levels.Armor - 1);
      this.ShowUpgradeEffects(this.BarSpeed, levels.Engine - 1);
      this.ShowUpgradeEffects(this.BarControl, levels.Handling - 1);
      this.ShowUpgradeEffects(this.BarBrakes, levels.Brakes - 1);
    }

    private void RecalculateUpgradeLevels()
    {
      if ((Object) this.Car != (Object) null)
      {
        global::AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Configurating.CarConfigurator component = this.Car.GetComponent<global::AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Configurating.CarConfigurator>();
        this.upgradeLevels = component.UpgradeLevels;
        if (this.SelectedCarSlot != null && (Object) this.Car == (Object) this.SelectedCarSlot.Car)
          this.upgradeLevels += this.SelectedCarSlot.CalculateCombinedUpgradeLevels();
      }
      else
        this.upgradeLevels = new global::AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Configurating.UpgradeLevels();
    }

    private void ShowUpgradeEffects(global::AwesomeEngine.Gui.Components.SegmentedBar bar, int newLength)
    {
      newLength = Mathf.Clamp(newLength, 0, 15);
      int segments = bar.Segments;
      if (newLength > segments)
        bar.Segments = newLength;
      int difference = newLength - segments;
      int direction = difference >= 0 ? (difference <= 0 ? 0 : 1) : -1;
      int startIndex = direction == 1 ? segments : segments - 1;
      for (int index = 0; index < Mathf.Abs(difference); ++index)
      {
        int slotIndex = startIndex + index * direction;
        bar.Slots[slotIndex].sprite = direction == 1 ? this.SpriteBarYellow : this.SpriteBarRed;
      }
    }
  }
}
