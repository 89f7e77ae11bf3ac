/*
 * Lets the player browse garage car slots, buy locked ones, and go on to upgrades or the boost
 * shop. carSlotIndex is the single cursor: the arrow buttons, the carousel's page events and Reset
 * all go through SetCarSlotIndex. SetCarSlotIndex checks the bounds and then calls RefreshCarSlot,
 * which redraws the car, stats, name, price box, buttons and carousel page. Viewing an unlocked
 * slot also makes it the garage's selected slot. Each time the menu is enabled it returns to the
 * garage's selected slot; each time it is stacked, the Next button and headers are hidden until
 * SetNextButtonVisible or SetHeaderType turns them on.
 */
using System;
using System.Collections.Generic;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Menu;
using RenviRel.Gui.Components;
using RenviRel.Gui.Menus.BoostShop;
using RenviRel.Gui.Menus.Garage.Components;
using RenviRel.Gui.Menus.MessageBox.Contents;
using RenviRel.Management;
using RenviRel.Management.CarManagement;
using RenviRel.Shop;
using RenviRel.Tools;
using UnityEngine;
using Button = AwesomeEngine.Gui.Components.Button;
using Carousel = RenviRel.Gui.Components.Carousel;

namespace RenviRel.Gui.Menus.Garage {
    public class CarSelectionMenu : Menu {
        /// <summary>
        /// Chooses which header sprite SetHeaderType shows; None hides both.
        /// </summary>
        public enum HeaderType {
            None,
            Career,
            Endless
        }

        public bool UseDualCurrency = true; 

        public Button ButtonBack;

        public Button ButtonUpgrade;
        public Button ButtonNext;

        public SpriteRenderer HeaderCareer;
        public SpriteRenderer HeaderEndless;

        public Sprite PlayerProfileBarSprite;

        public CarDisplay CarDisplay;
        public CarStatsDisplay CarStatsDisplay;

        public Button ButtonPreviousCar;
        public Button ButtonNextCar;
        public TextMesh TextCarName;

        public BuyCarMessageBoxContent BuyCarMessageBoxContent;

        public PriceBox PriceBox;

        public Carousel Carousel;

        /// <summary>
        /// Zero-based index into GarageManager.CarSlots; SlotNumber is one higher, as Reset shows.
        /// </summary>
        private int carSlotIndex;
        /// <summary>
        /// Kept so RefreshCarSlot leaves Next hidden, even for unlocked cars, unless
        /// SetNextButtonVisible(true) was called.
        /// </summary>
        private bool showNextButton;

        public CarSlot CarSlot
        {
            get
            {
                // Looked up on each access, so it follows the garage's current slot list.
                return Manager<GarageManager>.Instance.CarSlots[carSlotIndex];
            }
        }

        private void Awake() {
            ButtonBack.OnClicked += OnButtonBackClicked;
            ButtonUpgrade.OnClicked += OnUpgradeClicked;
            ButtonNext.OnClicked += OnButtonNextClicked;

            ButtonPreviousCar.OnClicked += OnButtonPreviousCarClicked;
            ButtonNextCar.OnClicked += OnButtonNextCarClicked;

            // Holding an arrow repeats the step.
            ButtonPreviousCar.RapidFireWhenHeld = true;
            ButtonNextCar.RapidFireWhenHeld = true;

            // Each price box button buys the current slot with its own currency.
            PriceBox.BoxCoins.Button.OnClicked += (GuiComponent) => { OnBuyClicked(CurrencyType.Dollars); };
            PriceBox.BoxVC.Button.OnClicked += (GuiComponent) => { OnBuyClicked(CurrencyType.VC); };

            List<CarSlot> allCarSlots = Manager<GarageManager>.Instance.CarSlots;
            // The carousel has one page per slot, and choosing a page goes through SetCarSlotIndex
            // just like the arrows.
            Carousel.SetTotalPages(allCarSlots.Count);
            Carousel.OnPageSelected += SetCarSlotIndex;
        }

        public override void OnStacked() {
            SetNextButtonVisible(false);
            SetHeaderType(HeaderType.None);
        }

        private void OnEnable() {
            // The shared profile bar gets this menu's title each time the menu is enabled.
            PlayerProfileBar.Instance.SetTitleSprite(PlayerProfileBarSprite);
            Reset();
        }

        public void SetHeaderType(HeaderType headerType) {
            HeaderCareer.gameObject.SetActive(headerType == HeaderType.Career);
            HeaderEndless.gameObject.SetActive(headerType == HeaderType.Endless);
        }

        private void OnButtonBackClicked(GuiComponent sender) {
            Manager<MenuManager>.Instance.DeactivateMenu();
        }

        private void OnBuyClicked(CurrencyType currencyType) {
            GarageManager garageManager = Manager<GarageManager>.Instance;
            CarSlot carSlot = CarSlot;
            // Redraws only on success, which swaps the price box for the upgrade button once the
            // slot is unlocked.
            garageManager.BuyCarSlot(carSlot, currencyType, delegate(bool wasSuccessful) {
                if (wasSuccessful) {
                    RefreshCarSlot();
                }
            });
        }

        private void OnButtonPreviousCarClicked(GuiComponent sender) {
            SetCarSlotIndex(carSlotIndex - 1);
        }

        private void OnButtonNextCarClicked(GuiComponent sender) {
            SetCarSlotIndex(carSlotIndex + 1);
        }

        private void SetCarSlotIndex(int index) {
            // Out-of-range indices are ignored, and so is the current index, so nothing is
            // redrawn. For example, with 5 slots, the next-car step at index 4 does nothing.
            if (index < 0 || index >= Manager<GarageManager>.Instance.CarSlots.Count || index == carSlotIndex) {
                return;
            }

            carSlotIndex = index;
            RefreshCarSlot();
        }

        private void OnUpgradeClicked(GuiComponent sender) {
            CarUpgradeMenu carUpgradeMenu = Manager<MenuManager>.Instance.ActivateMenu<CarUpgradeMenu>();
            carUpgradeMenu.SetCarSlot(CarSlot);
        }

        private void OnSlotSelectClicked(int carSlotNumber) {
            GarageManager garageManager = Manager<GarageManager>.Instance;
            garageManager.SetSelectedCarSlot(carSlotNumber);

            Manager<MenuManager>.Instance.ActivateMenu<BoostShopMenu>();
        }

        private void RefreshCarSlot() {
            GarageManager garageManager = Manager<GarageManager>.Instance;

            if (CarSlot.IsUnlocked) {
                // Browsing to an unlocked car selects it in the garage at once; a locked car
                // leaves the selection unchanged.
                garageManager.SetSelectedCarSlot(CarSlot);
            }

            CarDisplay.SpawnCar(CarSlot);
            CarStatsDisplay.SetCarSlot(CarSlot);

            TextCarName.text = CarSlot.Car.name;

            PriceBox.gameObject.SetActive(!CarSlot.IsUnlocked);
            ButtonUpgrade.gameObject.SetActive(CarSlot.IsUnlocked);
            // Next needs both the flag from SetNextButtonVisible and an unlocked car.
            ButtonNext.gameObject.SetActive(showNextButton && CarSlot.IsUnlocked);
            PriceBox.gameObject.SetActive(!CarSlot.IsUnlocked);

            if (!CarSlot.IsUnlocked) {
                ShopProduct shopProduct = garageManager.GetCarShopProduct(CarSlot);

                // The price box is filled only when the garage returns a shop product for the
                // slot.
                if (shopProduct != null) {
                    PriceBox.SetProduct(shopProduct);
                }
            }

            // The arrows hide at the ends of the list: index 0 hides Previous, and the last index
            // hides Next.
            ButtonPreviousCar.gameObject.SetActive(carSlotIndex > 0);
            ButtonNextCar.gameObject.SetActive(
                carSlotIndex < Manager<GarageManager>.Instance.CarSlots.Count - 1);

            // Keeps the carousel page in step when the change came from the arrows or from Reset.
            Carousel.SetPage(carSlotIndex);
        }

        private void SetPriceBox(PriceBox priceBox, ShopProduct shopProduct) {
            priceBox.gameObject.SetActive(true);
            priceBox.SetProduct(shopProduct);
        }

        private void OnButtonNextClicked(GuiComponent sender) {
            Manager<MenuManager>.Instance.ActivateMenu<BoostShopMenu>();
        }

        public void SetNextButtonVisible(bool enabled) {
            showNextButton = enabled;

            ButtonNext.gameObject.SetActive(enabled);
        }

        public void Reset() {
            CarSlot carSlot = Manager<GarageManager>.Instance.SelectedCarSlot;
            // SlotNumber is one-based, so slot 3 maps to index 2. If that index already equals
            // carSlotIndex, SetCarSlotIndex returns early, so RefreshCarSlot is called explicitly
            // afterwards.
            SetCarSlotIndex(carSlot.SlotNumber - 1);
            RefreshCarSlot();
        }
    }
}
