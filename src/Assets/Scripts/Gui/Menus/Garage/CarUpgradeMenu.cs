/*
 * Drives a garage screen that shows one car slot at a time from GarageManager's slot list, tracked
 * by a zero-based index. SetCarSlot pushes the chosen slot to the stats display, the upgrade
 * selector and the car selector. It then shows either the buy-car overlay (locked slot) or the
 * upgrade BuyBox (unlocked slot). Stacking the menu starts at index 0, and unstacking destroys the
 * preview car. Buying a locked slot goes through GarageManager with a callback; on success that
 * slot becomes the selected one and the view is rebuilt. Back, shop and next hand control to
 * MenuManager.
 */
using RenviRel.Gui.Menus.Garage.Components;
using RenviRel.Gui.Menus.MessageBox.Contents;
using RenviRel.Gui.Menus.Shop;
using RenviRel.Management;
using RenviRel.Management.CarManagement;
using RenviRel.Shop;
using AwesomeEngine.Core;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Menu;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Components;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Configurating;
using System;
using UnityEngine;


namespace RenviRel.Gui.Menus.Garage
{
  public class CarUpgradeMenu : Menu
  {
    public CarSelector CarSelector;
    public CarUpgradeSelector CarUpgradeSelector;
    public CarStatsDisplay CarStatsDisplay;
    public BuyBox BuyBox;
    public Button ButtonBack;
    public Button ButtonNext;
    public Button ButtonShop;
    public Sprite PlayerProfileBarSprite;
    public Transform BuyCarOverlay;
    public PriceBox BuyCarPriceBox;
    /// <summary>
    /// Zero-based index into GarageManager.CarSlots; SetCarSlot(int) changes it only after a range
    /// check.
    /// </summary>
    private int carSlotIndex;

    /// <summary>
    /// Reads the manager's list on every access rather than caching a slot, so it always reflects
    /// the list as it is now.
    /// </summary>
    public CarSlot CarSlot
    {
      get
      {
        return Manager<GarageManager>.Instance.CarSlots[this.carSlotIndex];
      }
    }

    private System.Collections.Generic.List<CarSlot> carSlots
    {
      get
      {
        return Manager<GarageManager>.Instance.CarSlots;
      }
    }

    /// <summary>
    /// The Next button starts hidden and appears only through ShowNextButton. Both price-box
    /// buttons route to BuyCarSlot and differ only in the currency passed.
    /// </summary>
    private void Awake()
    {
      this.ButtonBack.OnClicked += this.OnButtonBackClicked;
      this.ButtonShop.OnClicked += this.OnButtonShopClicked;
      this.ButtonNext.OnClicked += this.OnButtonNextClicked;
      this.ButtonNext.gameObject.SetActive(false);
      this.CarSelector.ButtonPrevious.OnClicked += this.OnButtonPreviousSlotClicked;
      this.CarSelector.ButtonNext.OnClicked += this.OnButtonNextSlotClicked;
      this.BuyCarPriceBox.BoxCoins.Button.OnClicked += (GuiComponent) => this.BuyCarSlot(CurrencyType.Dollars);
      this.BuyCarPriceBox.BoxVC.Button.OnClicked += (GuiComponent) => this.BuyCarSlot(CurrencyType.VC);
    }

    private void OnEnable()
    {
      PlayerProfileBar profileBar = PlayerProfileBar.Instance;
      if (profileBar != null)
        profileBar.SetTitleSprite(this.PlayerProfileBarSprite);
    }

    public override void OnUnstacked()
    {
      // The spawned preview car belongs to CarDisplay, so it is removed here when the menu leaves
      // the stack.
      this.CarSelector.CarDisplay.DestroyCar();
    }

    public override void OnStacked()
    {
      // Each push of the menu starts again from the first slot.
      this.SetCarSlot(0);
    }

    public void SetCarSlot(CarSlot carSlot)
    {
      // Slot numbers are 1-based, so SlotNumber 3 becomes index 2.
      this.SetCarSlot(carSlot.SlotNumber - 1);
    }

    public void SetCarSlot(int carSlotIndex)
    {
      // Out-of-range indices are ignored, so the previous/next handlers can step past either end
      // with no effect. For example, with 4 slots an index of -1 or 4 returns and keeps the
      // current slot shown.
      if (carSlotIndex < 0 || carSlotIndex > this.carSlots.Count - 1)
        return;
      // Stored before the calls below because the CarSlot property reads this index.
      this.carSlotIndex = carSlotIndex;
      this.CarStatsDisplay.SetCarSlot(this.CarSlot);
      this.CarUpgradeSelector.SetCarSlot(this.CarSlot);
      this.CarSelector.SetCarSlot(this.CarSlot);
      // Exactly one of the overlay and the BuyBox is visible, chosen by whether the slot is
      // unlocked.
      this.BuyCarOverlay.gameObject.SetActive(!this.CarSlot.IsUnlocked);
      this.BuyBox.gameObject.SetActive(this.CarSlot.IsUnlocked);
      GarageManager garageManager = Manager<GarageManager>.Instance;
      // The price box is filled even for unlocked slots; it is then simply hidden with the
      // overlay.
      ShopProduct carShopProduct = garageManager.GetCarShopProduct(this.CarSlot);
      this.BuyCarPriceBox.SetProduct(carShopProduct);
    }

    private void OnButtonPreviousSlotClicked(GuiComponent sender)
    {
      this.SetCarSlot(this.carSlotIndex - 1);
    }

    private void OnButtonNextSlotClicked(GuiComponent sender)
    {
      this.SetCarSlot(this.carSlotIndex + 1);
    }

    private void OnButtonNextClicked(GuiComponent sender)
    {
      Manager<MenuManager>.Instance.ActivateMenu<MissionSelectMenu>(true);
    }

    private void BuyCarSlot(CurrencyType currencyType)
    {
      if (this.CarSlot == null)
        return;
      GarageManager garageManager = Manager<GarageManager>.Instance;
      // The purchase result arrives through the callback, and nothing changes on this screen when
      // it reports failure.
      garageManager.BuyCarSlot(this.CarSlot, currencyType, wasSuccessful =>
      {
        if (!wasSuccessful)
          return;
        garageManager.SetSelectedCarSlot(this.CarSlot);
        // Re-running SetCarSlot re-reads IsUnlocked, which swaps the overlay for the BuyBox after
        // a purchase.
        this.SetCarSlot(this.CarSlot);
      });
    }

    /// <summary>
    /// Editor context-menu entry that shows GarageManager's currently selected slot.
    /// </summary>
    [ContextMenu("Set first CarSlot")]
    private void DeveloperTestCarSlot()
    {
      this.SetCarSlot(Manager<GarageManager>.Instance.SelectedCarSlot);
    }

    private void OnButtonBackClicked(GuiComponent sender)
    {
      Manager<MenuManager>.Instance.DeactivateMenu();
    }

    private void OnButtonShopClicked(GuiComponent sender)
    {
      Manager<MenuManager>.Instance.ActivateMenu<ShopMenu>(true);
    }

    public void ShowNextButton()
    {
      // The only place the Next button is made visible after Awake hides it.
      this.ButtonNext.gameObject.SetActive(true);
    }
  }
}
