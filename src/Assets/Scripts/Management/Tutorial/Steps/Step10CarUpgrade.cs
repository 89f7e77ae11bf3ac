/*
 * Walks the player through the car upgrade menu in stages: first the engine upgrade slot, then the
 * buy button, then the paywall timer's skip button, and last the back button. Each stage
 * subscribes to a GUI or shop event and unsubscribes inside its handler, so each handler runs once
 * and starts the next stage. The paywall stage ends on whichever comes first, the skip button
 * click or the shop's paywall-removed event, and either path removes both subscriptions. Leaving
 * the menu moves the tutorial on to Step11CarSelect.
 */
using UnityEngine;
using AwesomeEngine.Gui.Components;
using RenviRel.Gui.Menus;
using RenviRel.Gui.Menus.Garage;
using RenviRel.Gui.Menus.Garage.Components;
using AwesomeEngine.Core.Managers;
using RenviRel.Management.Statistics;
using RenviRel.Management.CarManagement.Upgrading;
using RenviRel.Shop;

namespace RenviRel.Management.Tutorial.Steps
{
    /// <summary>
    /// Shows player how to upgrade a car
    /// </summary>
    public class Step10CarUpgrade : TutorialStep
    {
        /// <summary>
        /// Buy car button.
        /// </summary>
        private Button buyButton;

        /// <summary>
        /// Slot of the upgrade with ID "ENGINE_001". CacheButtons looks it up again on every entry
        /// to the menu, and its button is the only interactable component when the step starts.
        /// </summary>
        private CarUpgradeSlot engineUpgradeSlot;

        /// <summary>
        /// Skip button of the purchased upgrade's paywall timer. It is kept as a field so that both
        /// paywall-ending handlers can unsubscribe from it.
        /// </summary>
        private Button paywallTimerButton;

        /// <summary>
        /// Set by the first call to EndPaywallLesson and never cleared, so later calls return
        /// before touching the tooltip or the interactable set.
        /// </summary>
        private bool paywallLessonCompleted;

        public Step10CarUpgrade() : base(typeof (CarUpgradeMenu))
        {
        }
            
        public override void OnLeftContext()
        {
            base.OnLeftContext();

            // Any exit from the upgrade menu, including the back button shown at the end of the
            // lesson, hands the tutorial to the car selection step.
            TutorialManager.SetStep(new Step11CarSelect());
        }

        public override void OnEnteredContext()
        {
            base.OnEnteredContext();

            // cache buttons
            CacheButtons();

            // This uses engineUpgradeSlot, so CacheButtons must run before it.
            TutorialManager.ShowToolTip("Select the first engine upgrade.", engineUpgradeSlot.Button, new Vector2(0.90f, 0.35f), new Vector2(1f, 0.5f));
        }

        private void OnEngineUpgradeButtonClicked(GuiComponent sender)
        {
            // Unsubscribing here keeps a second click from adding the purchase handler a second
            // time.
            engineUpgradeSlot.Button.OnClicked -= OnEngineUpgradeButtonClicked;

            CarUpgradeMenu menu = GetMenu<CarUpgradeMenu>();

            CarUpgradeSelector selector = menu.CarUpgradeSelector;
            selector.OnUpgradePurchased += OnEngineUpgradePurchased;

            buyButton = menu.BuyBox.ButtonBuy;
                       
            // Only the buy button stays interactable, so the player cannot leave the menu before
            // buying.
            TutorialManager.SetInteractableComponents(new[] { buyButton });
            TutorialManager.ShowToolTip("Press the BUY-button\nto purchase the upgrade!", buyButton, new Vector2(0.90f, 0.45f), new Vector2(1f, 0.5f));
        }

        private void OnEngineUpgradePurchased(CarUpgrade upgrade)
        {
            CarUpgradeMenu menu = GetMenu<CarUpgradeMenu>();

            CarUpgradeSelector selector = menu.CarUpgradeSelector;
            selector.OnUpgradePurchased -= OnEngineUpgradePurchased;
            // Gets the slot of the upgrade that was actually bought, because its display holds the
            // paywall timer.
            CarUpgradeSlot slot = selector.GetUpgradeSlot(upgrade);

            PaywallTimer timer = slot.Display.PaywallTimer;
            // Without a timer, the lesson goes straight to the back-button stage.
            if (timer == null)
            {
                Debug.LogWarning("No paywall timer found. Skipping paywall lesson.");

                EndPaywallLesson();
                return;
            }

            paywallTimerButton = timer.ButtonAvertPaywall;
            paywallTimerButton.OnClicked += OnPaywallButtonClicked;

            TutorialManager.SetInteractableComponents(new[] { paywallTimerButton });
            const string text = "Upgrading your bus takes time.\nUse diamonds to skip the wait!";
            TutorialManager.ShowToolTip(text, paywallTimerButton, new Vector2(0.90f, 0.35f), new Vector2(1f, 0.5f));

			ShopManager shopManager = ShopManager.Instance;
			// This second subscription lets the lesson also end when the shop removes the paywall
			// without the skip button being pressed.
			shopManager.OnPaywallRemoved += OnPaywallExpired;
        }

		private void OnPaywallExpired(PurchaseInformation purchaseInfo)
		{
			ShopManager shopManager = ShopManager.Instance;
			shopManager.OnPaywallRemoved -= OnPaywallExpired;
			// The click handler is removed too, so a later click cannot end the lesson again.
			paywallTimerButton.OnClicked -= OnPaywallButtonClicked;

            EndPaywallLesson();
        }

		/// <summary>
		/// Raises the paywall timer button clicked event.
		/// </summary>
		/// <param name='sender'>
		/// Sender.
		/// </param>
        private void OnPaywallButtonClicked(GuiComponent sender)
        {
            paywallTimerButton.OnClicked -= OnPaywallButtonClicked;
            // This mirrors OnPaywallExpired: whichever handler runs first removes the other's
            // subscription.
            ShopManager.Instance.OnPaywallRemoved -= OnPaywallExpired;

            EndPaywallLesson();
        }

        private void EndPaywallLesson()
        {
            if (paywallLessonCompleted)
            {
                return;
            }

            paywallLessonCompleted = true;

            CarUpgradeMenu menu = GetMenu<CarUpgradeMenu>();
                        
            // Only the back button stays interactable. Pressing it leaves the context, which
            // triggers OnLeftContext and moves to the next step.
            TutorialManager.SetInteractableComponents(new[] { menu.ButtonBack });
            const string text = "Press back to return\nto the bus selection.";
            TutorialManager.ShowToolTip(text, menu.ButtonBack, new Vector2(0.1f, 0.32f), new Vector2(0f, 1f));
        }

        /// <summary>
        /// All the components in this context that the user can interact with.
        /// </summary>
        /// <returns>
        /// An array of GuiComponents.
        /// </returns>
        public override GuiComponent[] GetInteractableComponents()
        {
            // Needs engineUpgradeSlot to be cached already. Later stages replace this set through
            // SetInteractableComponents.
            return new GuiComponent[]
            {
                engineUpgradeSlot.Button
            };
        }

        private void CacheButtons()
        {
            CarUpgradeMenu carUpgradeMenu = GetMenu<CarUpgradeMenu>();
            CarUpgradeSelector selector = carUpgradeMenu.CarUpgradeSelector;

            GarageManager manager = GarageManager.Instance;
            // The upgrade is found by a fixed ID, so the upgrade data must contain "ENGINE_001".
            CarUpgrade engineUpgrade = manager.GetCarUpgradeByID("ENGINE_001");
            engineUpgradeSlot = selector.GetUpgradeSlot(engineUpgrade);
            engineUpgradeSlot.Button.OnClicked += OnEngineUpgradeButtonClicked;
        }
    }
}
