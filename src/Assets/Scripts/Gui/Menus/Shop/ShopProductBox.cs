/*
 * Displays one virtual product in the shop. A VirtualProduct prefab assigned in the inspector is
 * cloned under ContentRoot, and its title sprite, remove-ads flag and price fill the box's
 * renderers and price text. A click on the Buy button is raised again as OnBuyClicked with the box
 * itself, which ShopMenu uses to buy the product. Refresh hides the remove-ads marker once ads are
 * already removed.
 */
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using RenviRel.Ads;
using RenviRel.Shop;
using RenviRel.Shop.VirtualProducts;
using UnityEngine;

namespace RenviRel.Gui.Menus.Shop
{
    public class ShopProductBox : MonoBehaviour
    {
        #region Inspector fields

        /// <summary>
        /// The sprite renderer to show the box background.
        /// </summary>
        public SpriteRenderer SpriteRendererBackground;
        /// <summary>
        /// The sprite renderer to show the product title.
        /// </summary>
        public SpriteRenderer SpriteRendererTitle;
        /// <summary>
        /// The sprite renderer to indicate whether the product remove ads.
        /// </summary>
        public SpriteRenderer SpriteRendererRemoveAds;
        /// <summary>
        /// The buy button.
        /// </summary>
        public Button ButtonBuy;
        /// <summary>
        /// The price label.
        /// </summary>
        public TextMesh TextPrice;
        /// <summary>
        /// The content root.
        /// </summary>
        public Transform ContentRoot;

        #endregion



        #region Non-inspector fields

        /// <summary>
        /// The prefab reference the box represents. productInstance is the displayed clone, which
        /// is destroyed and replaced on each SetVirtualProduct.
        /// </summary>
        [SerializeField]
        private VirtualProduct virtualProduct;
        private VirtualProduct productInstance;

        #endregion



        #region Events

        public delegate void BuyEventHandler(ShopProductBox productBox);
        public event BuyEventHandler OnBuyClicked;

        #endregion



        #region Properties

        /// <summary>
        /// Setting this rebuilds the displayed clone, not just the field.
        /// </summary>
        public VirtualProduct VirtualProduct
        {
            get { return virtualProduct; }
            set { SetVirtualProduct(value); }
        }

        public Bounds Bounds
        {
            get
            {
                return SpriteRendererBackground.bounds;
            }
        }

        #endregion



        #region Unity methods

        private void Awake()
        {
            // Subscribed once in Awake. The null check means a click with no subscribers does
            // nothing.
            ButtonBuy.OnClicked += (GuiComponent) =>
            {
                if (OnBuyClicked != null)
                    OnBuyClicked(this);
            };

            SetVirtualProduct(this.virtualProduct);
        }

        #endregion



        #region Non-interface methods

        public void SetVirtualProduct(VirtualProduct virtualProduct)
        {
            if (productInstance != null)
            {
                // Unity's Destroy is deferred to the end of the frame, so the old and new clones
                // coexist briefly.
                Destroy(productInstance.gameObject);
            }
            VirtualProduct instance = Instantiate(virtualProduct) as VirtualProduct;
            productInstance = instance;
            Transform productTransform = instance.transform;
            productTransform.parent = ContentRoot;
            // Keeps the prefab's local position but resets scale and rotation relative to
            // ContentRoot.
            productTransform.localPosition = virtualProduct.transform.localPosition;
            productTransform.localScale = Vector3.one;
            productTransform.localRotation = Quaternion.identity;

            if (SpriteRendererTitle != null)
            {
                SpriteRendererTitle.sprite = instance.SpriteTitle;
            }
            if (SpriteRendererRemoveAds != null)
            {
                SpriteRendererRemoveAds.enabled = instance.RemovesAds;
            }
            TextPrice.text = instance.Price;

            this.virtualProduct = virtualProduct;

            // Refresh runs last, so the remove-ads marker also takes AdManager.AdsRemoved into
            // account and overrides the value set just above.
            Refresh();
        }

        public void Refresh()
        {
            if (SpriteRendererRemoveAds != null)
            {
                // The marker shows only for products that remove ads while ads are still active.
                SpriteRendererRemoveAds.enabled = (virtualProduct.RemovesAds && !AdManager.Instance.AdsRemoved);
            }
        }

        #endregion
    }
}
