/*
 * Shows one row of car upgrades as instantiated slot objects. The slots scroll through a window of
 * at most MaxSlotsOnDisplay, and a paywall timer is kept for the first purchased but not yet
 * available upgrade. A CarUpgradeSelector calls Configure, which hands over the upgrade list and
 * subscribes to car slot changes; each upgrade gets a slot under a generated child transform.
 * UpdateUi is the single refresh path: it hides or shows slots by scroll range, lays out the
 * visible ones, pulls the selection back into range when asked, and rebuilds the paywall timer.
 * Scroll buttons move the range one slot at a time.
 */
using System;
using System.Collections.Generic;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using RenviRel.Management.CarManagement;
using RenviRel.Shop;
using RenviRel.Tools;
using RenviRel.Gui.MessageBox;
using RenviRel.Management.CarManagement.Upgrading;
using RenviRel.Management.Statistics;
using UnityEngine;

namespace RenviRel.Gui.Menus.Garage.Components
{
    public class CarUpgradeDisplay : MonoBehaviour
    {
        #region Variables

        #region Public

        /// <summary>
        /// Set while a timer object exists; HasPaywall reads it, and both scroll buttons ignore
        /// clicks while it is true.
        /// </summary>
        public PaywallTimer PaywallTimer { get; private set; }
        public bool HasPaywall
        {
            get { return PaywallTimer != null; }
        }

        /// <summary>
        /// Generated parent of every slot object, so slots can be laid out and destroyed without
        /// touching other children of this display.
        /// </summary>
        private Transform upgradeSlotsRoot;

        public Button ScrollBackwardButton;
        public Button ScrollForwardButton;

        /// <summary>
        /// Distance between consecutive visible slots along the normalized LayoutDirection, in
        /// local units of the slots root.
        /// </summary>
        public float Spacing = 0.2f;

        /// <summary>
        /// Normalized before use, so only its direction matters; (1,0) lays slots out along local
        /// x.
        /// </summary>
        public Vector2 LayoutDirection = new Vector2(1, 0);

        /// <summary>
        /// Size of the scroll window; with 8 slots and 5 on display, the start index runs from 0 to
        /// 3.
        /// </summary>
        public int MaxSlotsOnDisplay = 5;

        public Transform PaywallTimerRoot;

        /// <summary>
        /// Keyed by upgrade ID; a duplicate ID overwrites the earlier entry, though each upgrade
        /// still gets its own slot.
        /// </summary>
        private Dictionary<string, CarUpgrade> upgradesById;

        private List<CarUpgrade> upgrades;
        public List<CarUpgradeSlot> UpgradeSlots { get; private set; }
        /// <summary>
        /// Assigning a list rebuilds all slots through SetUpgrades rather than just storing the
        /// list.
        /// </summary>
        public List<CarUpgrade> Upgrades
        {
            get { return upgrades; }
            set { SetUpgrades(value); }
        }

        public int ScrollStartIndex { get; private set; }
        /// <summary>
        /// Derived on each read from the start index, the window size and the current slot count.
        /// </summary>
        public int ScrollEndIndex { get { return GetScrollEndIndex(ScrollStartIndex); } }

        /// <summary>
        /// Reads through UpgradeSelector, which is only set by Configure, so this needs Configure
        /// to have run.
        /// </summary>
        public CarSlot CarSlot
        {
            get { return UpgradeSelector.SelectedCarSlot; }
        }

        public CarUpgradeSelector UpgradeSelector { get; private set; }

        #endregion

        #region Private

        private bool initialized;

        private Coroutine scrollButtonsPulsateCoroutine;
        /// <summary>
        /// +1 or -1 from the last real change of the start index; slots receive it so they can
        /// react in the matching direction.
        /// </summary>
        private int lastScrollDirectionSign;
        /// <summary>
        /// Set only when the start index actually changes, so visible slots get OnScrolled once per
        /// change and not on plain refreshes.
        /// </summary>
        private bool isScrollDirty;
        #endregion

        #endregion

        #region Methods

        private void Awake()
        {
            Initialize();
        }

        /// <summary>
        /// Idempotent. Configure calls it too, so a display configured before its Awake has run,
        /// for example while inactive, still has its collections and slots root.
        /// </summary>
        private void Initialize()
        {
            if (initialized)
                return;
            upgradesById = new Dictionary<string, CarUpgrade>();
            upgrades = new List<CarUpgrade>();
            UpgradeSlots = new List<CarUpgradeSlot>();

            GameObject upgradeSlotsRootObject = new GameObject("UpgradeSlots");
            upgradeSlotsRoot = upgradeSlotsRootObject.transform;
            upgradeSlotsRoot.parent = transform;
            upgradeSlotsRoot.localPosition = Vector3.zero;
            upgradeSlotsRoot.localScale = Vector3.one;
            upgradeSlotsRoot.localRotation = Quaternion.identity;

            // Held buttons repeat their click, so holding one scrolls continuously, one slot per
            // fire.
            if (ScrollBackwardButton != null & ScrollForwardButton != null)
            {
                ScrollBackwardButton.OnClicked += OnButtonPreviousClicked;
                ScrollForwardButton.OnClicked += OnButtonNextClicked;
                ScrollBackwardButton.RapidFireWhenHeld = true;
                ScrollForwardButton.RapidFireWhenHeld = true;
            }

            initialized = true;
        }

        /// <summary>
        /// Pulsing restarts every time the display is enabled, even after a scroll click stopped
        /// it.
        /// </summary>
        void OnEnable()
        {
            SetScrollButtonsPulsateEnabled(true);
        }

        void OnDisable()
        {
            SetScrollButtonsPulsateEnabled(false);
        }

        void Update()
        {
        }

        #region API

        /// <summary>
        /// The selector must be stored before SetUpgrades, because slot creation reads its slot
        /// prefab and UpdateUi reads its settings and car slot.
        /// </summary>
        public void Configure(CarUpgradeSelector upgradeSelector, List<CarUpgrade> newUpgrades)
        {
            Initialize();
            UpgradeSelector = upgradeSelector;
            UpgradeSelector.OnCarSlotChanged += OnCarSlotChanged;
            SetUpgrades(newUpgrades);
        }

        private void SetScrollButtonsPulsateEnabled(bool isEnabled)
        {
            if (ScrollBackwardButton == null || ScrollForwardButton == null)
                return;
            // enable animation
            if (isEnabled && scrollButtonsPulsateCoroutine == null)
            {
                // The callback scales both buttons between full size and 85% by t; the coroutine
                // handle is kept until this method is called with false.
                Vector3 minScale = Vector3.one*0.85f;
                scrollButtonsPulsateCoroutine = StartCoroutine(MotionTools.Pulsate(1, float.PositiveInfinity, t =>
                {
                    Vector3 pulsateScale = Vector3.Lerp(Vector3.one,
                        minScale, t);
                    ScrollBackwardButton.transform.localScale = pulsateScale;
                    ScrollForwardButton.transform.localScale = pulsateScale;
                }));
            }
                // disable animation
            else if (!isEnabled && scrollButtonsPulsateCoroutine != null)
            {
                StopCoroutine(scrollButtonsPulsateCoroutine);
                scrollButtonsPulsateCoroutine = null;
                // A button that is held down keeps its current scale instead of being reset to
                // one.
                if (!ScrollBackwardButton.IsDown)
                    ScrollBackwardButton.transform.localScale = Vector3.one;
                if (!ScrollForwardButton.IsDown)
                    ScrollForwardButton.transform.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// Subscribed in Configure; the argument is not used, since UpdateUi reads the new car slot
        /// through CarSlot.
        /// </summary>
        public void OnCarSlotChanged(CarSlot newCarSlot)
        {
            UpdateUi();
        }
        /// <summary>
        /// Adds an upgrade to the menu.
        /// </summary>
        /// <param name="newCarUpgrades"></param>
        public void SetUpgrades(List<CarUpgrade> newCarUpgrades)
        {
            ClearUpgrades();
            // The caller's list is kept by reference, not copied; later changes to it show in
            // Upgrades but create no slots.
            upgrades = newCarUpgrades;
            for (int i = 0; i < upgrades.Count; ++i)
            {
                CarUpgrade upgrade = upgrades[i];
                upgradesById[upgrade.ID] = upgrade;
                AddUpgradeSlot(upgrade);
            }
            UpdateUi();
        }

        /// <summary>
        /// Removes all displayed upgrades and content.
        /// </summary>
        public void ClearUpgrades()
        {
            for (int i = 0; i < UpgradeSlots.Count; i++)
            {
                // Unity defers the destruction to the end of the frame, while the list itself is
                // cleared right away.
                Destroy(UpgradeSlots[i].gameObject);
            }
            upgrades = new List<CarUpgrade>();
            upgradesById.Clear();
            UpgradeSlots.Clear();
            ScrollStartIndex = 0;
        }

        private void AddUpgradeSlot(CarUpgrade upgrade)
        {
            CarUpgradeSlot upgradeSlot = (CarUpgradeSlot) Instantiate(UpgradeSelector.UpgradeSlotPrefab);
            upgradeSlot.name = upgrade.ID;
            // Index equals the slot's position in UpgradeSlots; ScrollTo and the range checks in
            // UpdateUi depend on this.
            upgradeSlot.Index = UpgradeSlots.Count;
            upgradeSlot.Transform.parent = upgradeSlotsRoot;
            upgradeSlot.Transform.localPosition = Vector3.zero;
            upgradeSlot.Transform.localScale = Vector3.one;
            upgradeSlot.Transform.localRotation = Quaternion.identity;
            upgradeSlot.Display = this;
            upgradeSlot.Upgrade = upgrade;
            UpgradeSlots.Add(upgradeSlot);
        }
        [ContextMenu("Update UI")]
        /// <summary>
        /// Updates the UI and displays the upgrade items accoding to their current state.
        /// </summary>
        public void UpdateUi()
        {
            // Normalized so Spacing is the real distance; a zero LayoutDirection normalizes to
            // zero and stacks all visible slots at the origin.
            Vector3 layoutDirection = new Vector3(LayoutDirection.x, LayoutDirection.y, 0).normalized;
            for (int i = 0; i < UpgradeSlots.Count; i++)
            {
                CarUpgradeSlot upgradeSlot = UpgradeSlots[i];

                bool isInScrollRange = i >= ScrollStartIndex && i <= ScrollEndIndex;
                if (!isInScrollRange)
                {
                    // deactivate
                    upgradeSlot.gameObject.SetActive(false);
                    // Called for every out-of-range slot on each refresh, not only when the slot
                    // first leaves the range.
                    upgradeSlot.OnLeftScrollRange(lastScrollDirectionSign);
                    continue;
                }
                // activate
                if (!upgradeSlot.gameObject.activeSelf)
                {
                    upgradeSlot.gameObject.SetActive(true);
                    // The entry callback fires only on the transition from hidden to shown.
                    upgradeSlot.OnEnteredScrollRange(lastScrollDirectionSign);
                }
                bool isFirst = i == ScrollStartIndex;
                if (isScrollDirty)
                    upgradeSlot.OnScrolled(lastScrollDirectionSign);

                // Offset
                Vector3 pos = (isFirst) ? Vector3.zero : UpgradeSlots[i - 1].Transform.localPosition + layoutDirection*Spacing;
                // The first visible slot sits at the origin, and each following one is one step
                // past the previous slot, which this loop has just placed. With direction (1,0),
                // Spacing 0.2 and start 2, slots 2, 3 and 4 get x of 0, 0.2 and 0.4.
                upgradeSlot.Transform.localPosition = pos;
                upgradeSlot.UpdateUi();
            }

            // Keep the current selection in the scroll range. If the player scrolled out of the
            // range of the current upgrade selection, the closest upgrade to the scroll range is selected instead.
            if (UpgradeSelector.KeepSelectionInScrollRange)
            {
                // Get the selected upgrade slot
                for (int i = 0; i < UpgradeSlots.Count; i++)
                {
                    CarUpgradeSlot upgradeSlot = UpgradeSlots[i];
                    if (!upgradeSlot.IsSelected)
                        continue;
                    bool isInScrollRange = i >= ScrollStartIndex && i <= ScrollEndIndex;
                    if (isInScrollRange)
                        break;
                    // An out-of-range selection jumps to the nearest visible edge. With range
                    // 2..6, a selected slot 7 moves to 6 and a selected slot 0 moves to 2. Only
                    // this display's slots are searched.
                    int nextIndex = i > ScrollEndIndex ? ScrollEndIndex : ScrollStartIndex;
                    CarUpgradeSlot nextUpgradeSlot = UpgradeSlots[nextIndex];
                    if (nextUpgradeSlot != upgradeSlot)
                    {
                        UpgradeSelector.SetSelectedUpgradeSlot(nextUpgradeSlot);
                    }
                    else
                    {
                        // Falls back to the selector's first selectable slot across all displays.
                        UpgradeSelector.SelectNextAvailableUpgradeSlot();
                    }
                    break;
                }
            }
            // Cleared after the pass, so later refreshes without a scroll do not trigger
            // OnScrolled again.
            isScrollDirty = false;
            UpdatePaywallUi();
        }

        #region Paywall
        /// <summary>
        /// Setting Paywall related UI.
        /// </summary>
        private void UpdatePaywallUi()
        {
            // The paywall will be shown on the first purchased, but locked item
            bool hasPaywallSlot = false;
            CarUpgradeSlot paywallSlot = null;
            for (int i = 0; i < UpgradeSlots.Count; ++i)
            {
                CarUpgradeSlot upgradeSlot = UpgradeSlots[i];
                // Only the first match in slot order gets the timer; the search stops there.
                if (upgradeSlot.IsPurchased && !upgradeSlot.IsAvailable)
                {
                    hasPaywallSlot = true;
                    paywallSlot = upgradeSlot;
                    break;
                }
            }

            if (hasPaywallSlot)
            {
                // Rebuilt on every refresh, since CreatePaywallTimer destroys any existing timer
                // first.
                CreatePaywallTimer(paywallSlot);
            }
            else if (PaywallTimer != null)
            {
                DestroyPaywallTimer();
            }
        }

        private void CreatePaywallTimer(CarUpgradeSlot upgradeSlot)
        {
            DestroyPaywallTimer();
            PaywallTimer = (PaywallTimer)Instantiate(UpgradeSelector.PaywallTimerPrefab);
            Transform timerTransform = PaywallTimer.transform;
            timerTransform.parent = PaywallTimerRoot;
            timerTransform.localPosition = Vector3.zero;
            timerTransform.localScale = Vector3.one;
            timerTransform.localRotation = Quaternion.identity;

            // The purchase record is looked up for this upgrade under the current car slot's shop
            // ID.
            PurchaseInformation info = Manager<ShopManager>.Instance.GetPurchaseInformation(upgradeSlot.Upgrade, CarSlot.ShopID);
            PaywallTimer.SetUpgrade(info, upgradeSlot);
            PaywallTimer.OnTimeReached += OnPaywallTimeReached;
            PaywallTimer.OnFastBuyClicked += OnPaywallFastBuyClicked;
        }

        private void DestroyPaywallTimer()
        {
            if (PaywallTimer == null)
                return;
            // Unity destroys the object at the end of the frame. After that, PaywallTimer compares
            // equal to null and HasPaywall turns false.
            Destroy(PaywallTimer.gameObject);
        }

        private void OnPaywallTimeReached(PaywallTimer timer)
        {
            // The timer is removed before the selector reselects and refreshes; that refresh
            // creates a new timer only if a slot is still purchased but unavailable.
            DestroyPaywallTimer();
            UpgradeSelector.OnPaywallTimeReached(timer);
        }

        private void OnPaywallFastBuyClicked(PaywallTimer timer)
        {
            PlayerProfile profile = PlayerProfile.Instance;
            int vcPrice = timer.Upgrade.PaywallSettings.SkipPriceVC;
            // Checking here keeps the timer and only shows the message when the player cannot pay;
            // the selector checks again before deducting.
            if (profile.VCAmount < vcPrice)
            {
                Gui.MessageBox.MessageBox.ShowInsufficientCurrency(CurrencyType.VC);
                return;
            }
            DestroyPaywallTimer();
            UpgradeSelector.OnPaywallFastBuyClicked(timer);
        }
        #endregion
        #region Scrolling

        /// <summary>
        /// Sets the start index of the scrolling range. This scrolls the upgrade slots.
        /// </summary>
        /// <param name="index"></param>
        private void SetScrollStartIndex(int index)
        {
            // Largest start that still fills the window. For example, 8 slots with 5 on display
            // give 3, and fewer slots than the window give 0.
            int maxIndex = Mathf.Max(UpgradeSlots.Count - MaxSlotsOnDisplay, 0);
            int clampedIndex = Mathf.Clamp(index, 0, maxIndex);
            if (ScrollStartIndex != clampedIndex)
            {
                // Direction and the dirty flag change only on a real move; clamped requests at
                // either end leave them as they were, though the UI still refreshes.
                lastScrollDirectionSign = (int)Mathf.Sign(clampedIndex - ScrollStartIndex);
                isScrollDirty = true;
            }
            ScrollStartIndex = clampedIndex;
            UpdateUi();
        }

        public void ScrollTo(CarUpgradeSlot slot)
        {
            // do only scroll if out of bounds
            int slotIndex = slot.Index;
            bool isWithinScrollRange = slotIndex >= ScrollStartIndex && slotIndex <= ScrollEndIndex;
            if (isWithinScrollRange)
                return;
            // Scrolls the minimum distance that puts the slot on the nearest edge. With range
            // 0..4, slot 6 gives offset 2 and start 2, so the range becomes 2..6. With start 3,
            // slot 1 gives offset -2 and start 1.
            int selectedScrollOffset = 0;
            if (slotIndex > ScrollEndIndex)
                selectedScrollOffset = slotIndex - ScrollEndIndex;
            else if (slotIndex < ScrollStartIndex)
                selectedScrollOffset = slotIndex - ScrollStartIndex;
            int nextScrollIndex = ScrollStartIndex + selectedScrollOffset;
            SetScrollStartIndex(nextScrollIndex);
        }

        /// <summary>
        /// Calculates and returns the end index of the scroll range through its start index.
        /// </summary>
        /// <param name="startIndex">The index of the first upgrade slot, which is visible.</param>
        /// <returns></returns>
        private int GetScrollEndIndex(int startIndex)
        {
            // With start 3, window 5 and 8 slots this is min(7, 7) = 7. With 3 slots from start 0
            // it is 2. With no slots, the -1 is raised to 0.
            int endIndex = Mathf.Min(startIndex + MaxSlotsOnDisplay - 1, UpgradeSlots.Count - 1);
            return Mathf.Max(endIndex, 0);
        }

        #region Button Events
        /// <summary>
        /// Scrolls one element forward
        /// </summary>
        /// <param name="sender"></param>
        private void OnButtonNextClicked(GuiComponent sender)
        {
            // Ignored while the car slot is locked or a paywall timer is shown; a successful click
            // also stops the pulsing hint.
            if (!CarSlot.IsUnlocked)
                return;
            if (HasPaywall)
                return;
            SetScrollStartIndex(ScrollStartIndex + 1);
            SetScrollButtonsPulsateEnabled(false);
        }

        /// <summary>
        /// Scrolls one element backward
        /// </summary>
        /// <param name="sender"></param>
        private void OnButtonPreviousClicked(GuiComponent sender)
        {
            if (!CarSlot.IsUnlocked)
                return;
            if (HasPaywall)
                return;
            SetScrollStartIndex(ScrollStartIndex - 1);
            SetScrollButtonsPulsateEnabled(false);
        }
        #endregion

        #endregion

        #endregion

        #endregion

    }
}
