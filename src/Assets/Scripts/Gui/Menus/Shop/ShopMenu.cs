/*
 * Runs the shop screen. It finds every ShopProductBox under BoxesRoot once, sends their buy clicks
 * to the product's Buy, and refreshes the boxes when the menu is enabled or an in-app purchase
 * completes. While enabled it listens to ShopManager purchase events and to the free-currency ad's
 * reward event, removing both handlers in OnDisable. It also pulses the free-currency button,
 * whose visibility follows the ad's readiness. When stacked it checks that the first product has a
 * price and caches the free-currency ad.
 */
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Menu;
using RenviRel.Ads;
using RenviRel.Gui.MessageBox;
using RenviRel.Gui.Menus.MessageBox.Contents;
using RenviRel.Shop;
using RenviRel.Shop.VirtualProducts;
using RenviRel.Tools;
using System.Collections.Generic;
using UnityEngine;

namespace RenviRel.Gui.Menus.Shop
{
    public class ShopMenu : Menu
    {
        #region Inspector fields

        public Button ButtonBack;
        public Button ButtonFreeVC;
        public Transform BoxesRoot;
        public Sprite PlayerProfileBarSprite;

        #endregion

        #region Non-inspector fields

        /// <summary>
        /// Filled once by CacheBoxes. Boxes added under BoxesRoot later are not picked up.
        /// </summary>
        private ShopProductBox[] productBoxes;
        /// <summary>
        /// Captured in Awake so each OnEnable pulses from the original scale and not from a scale
        /// left halfway through a previous pulse.
        /// </summary>
        private Vector3 freeVCButtonScale;

        #endregion



        #region Unity methods

        private void Awake()
        {
            ButtonBack.OnClicked += OnButtonBackClicked;
            ButtonFreeVC.OnClicked += OnButtonFreeVCClicked;
            freeVCButtonScale = ButtonFreeVC.transform.localScale;

            CacheBoxes();
            foreach (var box in productBoxes)
            {
                box.OnBuyClicked += OnButtonBuyClicked;
            }
        }

        private void CacheBoxes()
        {
            // The guard lets UpdateBoxes call this safely before or after Awake without searching
            // the children again.
            if (productBoxes != null) return;
            productBoxes = BoxesRoot.GetComponentsInChildren<ShopProductBox>();
        }

        private void OnEnable()
        {
            RefreshFreeVCButton();
            UpdateBoxes();

            Vector3 startingScale = freeVCButtonScale;
            // The pulse goes between the captured scale and 90 percent of it; a scale of 1 reaches
            // 0.9. An infinite count keeps the coroutine running until Unity stops it, which it
            // does when the GameObject is deactivated.
            Vector3 endScale = startingScale * 0.9f;
            StartCoroutine(MotionTools.Pulsate(duration: 1.2f, count: Mathf.Infinity, callback: t =>
                {
                    ButtonFreeVC.transform.localScale = Vector3.Lerp(startingScale, endScale, t);
                }));

            ShopManager shopManager = ShopManager.Instance;
            // These subscriptions are paired with removals in OnDisable, so repeated openings do
            // not stack duplicate handlers.
            shopManager.OnInAppPurchaseCompleted += OnInAppPurchaseCompleted;

            AdManager adManager = AdManager.Instance;
            adManager.FreeVCAd.OnRewarded += OnFreeVCRewarded;

            PlayerProfileBar profileBar = PlayerProfileBar.Instance;
            // The profile bar may not exist in the scene; its title sprite is only set when it
            // does.
            if (profileBar != null)
            {
                profileBar.SetTitleSprite(PlayerProfileBarSprite);
            }
        }

        private void OnDisable()
        {
            ShopManager shopManager = ShopManager.Instance;
            shopManager.OnInAppPurchaseCompleted -= OnInAppPurchaseCompleted;

            AdManager adManager = AdManager.Instance;
            adManager.FreeVCAd.OnRewarded -= OnFreeVCRewarded;
        }

        #endregion



        #region Event handling

        private void OnFreeVCRewarded(CurrencyType currencyType, int rewardedAmount)
        {
            // A reward can change the ad's readiness, so the button's visibility is checked again.
            RefreshFreeVCButton();
        }

        private void OnInAppPurchaseCompleted(VirtualProduct virtualProduct)
        {
            // A hidden menu skips the refresh; OnEnable refreshes the boxes on its next opening
            // anyway.
            if (!gameObject.activeInHierarchy) return;
            UpdateBoxes();
        }

        #endregion



        #region Menu overrides

        public override void OnStacked()
        {
            Sparrow sfLibScript = Sparrow.GetInstance();
            // Check for Sparrow sanity.
            ShopManager storeManager = ShopManager.Instance;
            List<VirtualProduct> virtualProducts = storeManager.VirtualProductDatabase.Products;
            // The first product's price serves as a probe: a null or empty price means the store
            // data did not load. The message box is shown but the menu stays open. With no
            // products, nothing is checked.
            if (sfLibScript != null && virtualProducts.Count > 0)
            {
                VirtualProduct firstVP = virtualProducts[0];
                string firstProductPrice = sfLibScript.GetPurchasePrice(firstVP.ID);
                if (firstProductPrice == null || firstProductPrice.Length == 0) // null or empty string
                {
                    RenviRel.Gui.MessageBox.MessageBox.Show("Could not load store\nproducts.\n\nPlease try again later.", DefaultMessageBoxContent.MessageBoxOptions.OK);
                }
            }

            AdManager ad = AdManager.Instance;
            // Each link is checked for null, and the ad is cached only once its provider reports
            // ready.
            if (ad != null && ad.FreeVCAd != null && ad.FreeVCAd.IsProviderReady())
            {
                ad.FreeVCAd.Cache();
            }
        }

        #endregion



        #region Button event handling

        private void OnButtonFreeVCClicked(GuiComponent sender)
        {
            var ad = AdManager.Instance;
            ad.FreeVCAd.Show(true);
        }

        private void OnButtonBackClicked(GuiComponent sender)
        {
            MenuManager.Instance.DeactivateMenu();
        }

        private void OnButtonBuyClicked(ShopProductBox productBox)
        {
            productBox.VirtualProduct.Buy();
        }

        #endregion

        #region Non-interface methods

        private void RefreshFreeVCButton()
        {
            var ad = AdManager.Instance;
            ButtonFreeVC.gameObject.SetActive(ad.FreeVCAd.IsReady());
        }

        /// <summary>
        /// Turns off the whole GuiManager, so every GUI control stops responding, not only this
        /// menu. The back button is disabled at the same time.
        /// </summary>
        public void SetUserControlEnabled(bool enabled)
        {
            GuiManager gui = GuiManager.Instance;
            gui.enabled = enabled;

            disableBackButton = !enabled;
        }

        public void UpdateBoxes()
        {
            // Covers calls that arrive before Awake has cached the boxes.
            if (productBoxes == null)
            {
                CacheBoxes();
            }

            // Update the VC box appearances.
            foreach (var box in productBoxes)
            {
                box.Refresh();
            }
        }

        #endregion
    }
}
