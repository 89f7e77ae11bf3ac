using RenviRel.Gui.Menus.Garage.Components;
using RenviRel.Gui.Menus.MessageBox.Contents;
using RenviRel.Gui.Menus.Shop;
using RenviRel.Management;
using RenviRel.Management.CarManagement;
using AwesomeEngine.Core;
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
  public class CarUpgradeMenu : global::AwesomeEngine.Gui.Menu.Menu
  {
    public global::RenviRel.Gui.Menus.Garage.Components.CarSelector CarSelector;
    public global::RenviRel.Gui.Menus.Garage.Components.CarUpgradeSelector CarUpgradeSelector;
    public global::RenviRel.Gui.Menus.Garage.Components.CarStatsDisplay CarStatsDisplay;
    public global::RenviRel.Gui.Menus.Garage.Components.BuyBox BuyBox;
    public global::AwesomeEngine.Gui.Components.Button ButtonBack;
    public global::AwesomeEngine.Gui.Components.Button ButtonNext;
    public global::AwesomeEngine.Gui.Components.Button ButtonShop;
    public global::UnityEngine.Sprite PlayerProfileBarSprite;
    public global::UnityEngine.Transform BuyCarOverlay;
    public global::RenviRel.Gui.Menus.Garage.Components.PriceBox BuyCarPriceBox;
    private int carSlotIndex;

    public global::RenviRel.Management.CarManagement.CarSlot CarSlot
    {
      get
      {
        return AwesomeEngine.Core.Managers.Manager<global::RenviRel.Management.GarageManager>.Instance.CarSlots[this.carSlotIndex];
      }
    }

    private System.Collections.Generic.List<global::RenviRel.Management.CarManagement.CarSlot> carSlots
    {
      get
      {
        return AwesomeEngine.Core.Managers.Manager<global::RenviRel.Management.GarageManager>.Instance.CarSlots;
      }
    }

    private void Awake()
    {
      this.ButtonBack.OnClicked += new global::AwesomeEngine.Gui.Components.GuiComponent.OnClickedHandler(this.OnButtonBackClicked);
      this.ButtonShop.OnClicked += new global::AwesomeEngine.Gui.Components.GuiComponent.OnClickedHandler(this.OnButtonShopClicked);
      this.ButtonNext.OnClicked += new global::AwesomeEngine.Gui.Components.GuiComponent.OnClickedHandler(this.OnButtonNextClicked);
      this.ButtonNext.gameObject.SetActive(false);
      this.CarSelector.ButtonPrevious.OnClicked += new global::AwesomeEngine.Gui.Components.GuiComponent.OnClickedHandler(this.OnButtonPreviousSlotClicked);
      this.CarSelector.ButtonNext.OnClicked += new global::AwesomeEngine.Gui.Components.GuiComponent.OnClickedHandler(this.OnButtonNextSlotClicked);
      global::RenviRel.Gui.Menus.Garage.Components.PriceBox buyCarPriceBox = this.BuyCarPriceBox;
      buyCarPriceBox.BoxCoins.Button.OnClicked += (global::AwesomeEngine.Gui.Components.GuiComponent.OnClickedHandler) (GuiComponent => this.BuyCarSlot(global::RenviRel.Shop.CurrencyType.Dollars));
      global::RenviRel.Gui.Menus.Garage.Components.PriceBox buyCarPriceBox2 = this.BuyCarPriceBox;
      buyCarPriceBox2.BoxVC.Button.OnClicked += (global::AwesomeEngine.Gui.Components.GuiComponent.OnClickedHandler) (GuiComponent => this.BuyCarSlot(global::RenviRel.Shop.CurrencyType.VC));
    }

    private void OnEnable()
    {
      PlayerProfileBar instance = PlayerProfileBar.Instance;
      if ((UnityEngine.Object) instance != (UnityEngine.Object) null)
        instance.SetTitleSprite(this.PlayerProfileBarSprite);
    }

    public override void OnUnstacked()
    {
      this.CarSelector.CarDisplay.DestroyCar();
    }

    public override void OnStacked()
    {
      this.SetCarSlot(0);
    }

    public void SetCarSlot(global::RenviRel.Management.CarManagement.CarSlot carSlot)
    {
      this.SetCarSlot(carSlot.SlotNumber - 1);
    }

    public void SetCarSlot(int carSlotIndex)
    {
      if (carSlotIndex < 0 || carSlotIndex > this.carSlots.Count - 1)
        return;
      this.carSlotIndex = carSlotIndex;
      this.CarStatsDisplay.SetCarSlot(this.CarSlot);
      this.CarUpgradeSelector.SetCarSlot(this.CarSlot);
      this.CarSelector.SetCarSlot(this.CarSlot);
      this.BuyCarOverlay.gameObject.SetActive(!this.CarSlot.IsUnlocked);
      this.BuyBox.gameObject.SetActive(this.CarSlot.IsUnlocked);
      global::RenviRel.Management.GarageManager instance = AwesomeEngine.Core.Managers.Manager<global::RenviRel.Management.GarageManager>.Instance;
      global::RenviRel.Shop.ShopProduct carShopProduct = instance.GetCarShopProduct(this.CarSlot);
      this.BuyCarPriceBox.SetProduct(carShopProduct);
    }

    private void OnButtonPreviousSlotClicked(global::AwesomeEngine.Gui.Components.GuiComponent sender)
    {
      this.SetCarSlot(this.carSlotIndex - 1);
    }

    private void OnButtonNextSlotClicked(global::AwesomeEngine.Gui.Components.GuiComponent sender)
    {
      this.SetCarSlot(this.carSlotIndex + 1);
    }

    private void OnButtonNextClicked(global::AwesomeEngine.Gui.Components.GuiComponent sender)
    {
      AwesomeEngine.Core.Managers.Manager<global::AwesomeEngine.Gui.Menu.MenuManager>.Instance.ActivateMenu<MissionSelectMenu>(true);
    }

    private void BuyCarSlot(global::RenviRel.Shop.CurrencyType currencyType)
    {
      if (this.CarSlot == null)
        return;
      global::RenviRel.Management.GarageManager gm = AwesomeEngine.Core.Managers.Manager<global::RenviRel.Management.GarageManager>.Instance;
      gm.BuyCarSlot(this.CarSlot, currencyType, (System.Action<bool>) (wasSuccessful =>
      {
        if (!wasSuccessful)
          return;
        gm.SetSelectedCarSlot(this.CarSlot);
        this.SetCarSlot(this.CarSlot);
      }));
    }

    [UnityEngine.ContextMenu("Set first CarSlot")]
    private void DeveloperTestCarSlot()
    {
      this.SetCarSlot(AwesomeEngine.Core.Managers.Manager<global::RenviRel.Management.GarageManager>.Instance.SelectedCarSlot);
    }

    private void OnButtonBackClicked(global::AwesomeEngine.Gui.Components.GuiComponent sender)
    {
      AwesomeEngine.Core.Managers.Manager<global::AwesomeEngine.Gui.Menu.MenuManager>.Instance.DeactivateMenu();
    }

    private void OnButtonShopClicked(global::AwesomeEngine.Gui.Components.GuiComponent sender)
    {
      AwesomeEngine.Core.Managers.Manager<global::AwesomeEngine.Gui.Menu.MenuManager>.Instance.ActivateMenu<ShopMenu>(true);
    }

    public void ShowNextButton()
    {
      this.ButtonNext.gameObject.SetActive(true);
    }
  }
}
