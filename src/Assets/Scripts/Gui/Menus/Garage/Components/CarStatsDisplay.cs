/*
 * Shows a car's armor, engine, handling and brake levels as four segmented bars, and can preview
 * how an upgrade changes them. Levels come from the car's CarConfigurator. The slot's combined
 * upgrades are added only when the shown car is the slot's car; with no car, default levels are
 * used. Each bar shows its level minus one. ShowUpgradeEffects redraws the current bars, then
 * marks gained segments yellow and lost segments red. When a skin of the same target is already
 * chosen, the new skin replaces its levels instead of adding to them.
 */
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
    public SegmentedBar BarHealth;
    public SegmentedBar BarSpeed;
    public SegmentedBar BarControl;
    public SegmentedBar BarBrakes;
    public Sprite SpriteBarGreen;
    public Sprite SpriteBarYellow;
    public Sprite SpriteBarRed;
    /// <summary>
    /// Levels of the shown car as last computed by Reset; ShowUpgradeEffects previews from these.
    /// </summary>
    private UpgradeLevels upgradeLevels;

    private CarSlot SelectedCarSlot { get; set; }

    private AdvancedCar Car { get; set; }

    private void Awake()
    {
      this.SetBarsSprite(this.SpriteBarGreen);
    }

    private void OnCarSlotSelectionChanged(CarSlot newCarSlot)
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
      // Example: armor level 3 draws 2 segments.
      this.BarHealth.Segments = this.upgradeLevels.Armor - 1;
      this.BarSpeed.Segments = this.upgradeLevels.Engine - 1;
      this.BarControl.Segments = this.upgradeLevels.Handling - 1;
      this.BarBrakes.Segments = this.upgradeLevels.Brakes - 1;
    }

    public void SetCarSlot(CarSlot carSlot)
    {
      this.SelectedCarSlot = carSlot;
      // A slot without a car keeps the previous Car. Because that car is not the slot's car, its
      // stats are then shown without the slot's upgrades.
      if (carSlot.Car != null)
        this.Car = carSlot.Car;
      this.Reset();
    }

    public void SetCar(AdvancedCar car)
    {
      this.Car = car;
      this.Reset();
    }

    public void ShowUpgradeEffects(CarUpgrade carUpgrade)
    {
      UpgradeLevels levels = this.upgradeLevels;
      // Skin upgrades swap levels with the current skin of the same target. With no current skin,
      // or the same upgrade, the preview shows no change.
      if (carUpgrade.Skin != null)
      {
        CarUpgrade currentSkin = null;
        switch (carUpgrade.SkinTarget)
        {
          case CarSkinTarget.Body:
            currentSkin = this.SelectedCarSlot.SelectedBodySkin;
            break;
          case CarSkinTarget.Wheels:
            currentSkin = this.SelectedCarSlot.SelectedWheelsSkin;
            break;
        }
        if (currentSkin != null && carUpgrade != currentSkin)
        {
          levels -= currentSkin.Levels;
          levels += carUpgrade.Levels;
        }
      }
      else
        levels += carUpgrade.Levels;
      // Redraws the current levels first, so the coloured segments below describe only the
      // difference.
      this.ResetBars();
      this.ShowUpgradeEffects(this.BarHealth, levels.Armor - 1);
      this.ShowUpgradeEffects(this.BarSpeed, levels.Engine - 1);
      this.ShowUpgradeEffects(this.BarControl, levels.Handling - 1);
      this.ShowUpgradeEffects(this.BarBrakes, levels.Brakes - 1);
    }

    private void RecalculateUpgradeLevels()
    {
      if (this.Car != null)
      {
        CarConfigurator configurator = this.Car.GetComponent<CarConfigurator>();
        this.upgradeLevels = configurator.UpgradeLevels;
        if (this.SelectedCarSlot != null && this.Car == this.SelectedCarSlot.Car)
          this.upgradeLevels += this.SelectedCarSlot.CalculateCombinedUpgradeLevels();
      }
      else
        this.upgradeLevels = new UpgradeLevels();
    }

    private void ShowUpgradeEffects(SegmentedBar bar, int newLength)
    {
      // Keeps the preview between 0 and 15 segments.
      newLength = Mathf.Clamp(newLength, 0, 15);
      int segments = bar.Segments;
      if (newLength > segments)
        bar.Segments = newLength;
      int difference = newLength - segments;
      int direction = difference >= 0 ? (difference <= 0 ? 0 : 1) : -1;
      // Example: 3 segments and newLength 5 grow the bar to 5, and slots 3 and 4 turn yellow. 3
      // segments and newLength 1 leave the bar at 3, and slots 2 and 1 turn red, so lost segments
      // stay visible but marked.
      int startIndex = direction == 1 ? segments : segments - 1;
      for (int index = 0; index < Mathf.Abs(difference); ++index)
      {
        int slotIndex = startIndex + index * direction;
        bar.Slots[slotIndex].sprite = direction == 1 ? this.SpriteBarYellow : this.SpriteBarRed;
      }
    }
  }
}
